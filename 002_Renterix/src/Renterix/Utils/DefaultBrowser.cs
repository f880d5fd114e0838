using System.Diagnostics;

namespace Renterix.Utils
{
    /// <summary>
    /// Opens pages in the user's default browser.
    /// </summary>
    public static class DefaultBrowser
    {
        public static void OpenUrl(string url)
        {
            Process.Start(url);
        }
    }
}
