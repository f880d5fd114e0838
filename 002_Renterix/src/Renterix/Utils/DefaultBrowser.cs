using System.ComponentModel;
using System.Diagnostics;

namespace Renterix.Utils
{
    /// <summary>
    /// Opens pages in the user's default browser.
    /// </summary>
    public static class DefaultBrowser
    {
        /// <summary>
        /// The shell opens the URL; where it can't (Mono on Linux), the desktop's xdg-open does.
        /// </summary>
        public static void OpenUrl(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Win32Exception)
            {
                Process.Start("xdg-open", "\"" + url + "\"");
            }
        }
    }
}
