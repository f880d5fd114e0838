using System;
using System.Globalization;
using System.Net;

namespace Renterix.Utils
{
    /// <summary>
    /// Asks the Renterix web site whether a newer version of a product is out. The site answers
    /// "available" followed by the download link, or "current".
    /// </summary>
    public static class RenterixWebServiceProxy
    {
        private const string UpgradeUrl = "http://www.renterix.example/upgrade.asp?product={0}&version={1}.{2:00}&instance={3}";

        /// <summary>
        /// Returns the link to the newer version, or null when there is none or the site can't be
        /// reached.
        /// </summary>
        public static string CheckForUpdates(string product, string instanceId, int versionMajor, int versionMinor)
        {
            try
            {
                using (var webClient = new WebClient())
                {
                    string result = webClient.DownloadString(string.Format(CultureInfo.InvariantCulture, UpgradeUrl,
                        Uri.EscapeDataString(product), versionMajor, versionMinor, Uri.EscapeDataString(instanceId ?? string.Empty))).Trim();
                    if (result.StartsWith("available", StringComparison.OrdinalIgnoreCase))
                    {
                        return result.Substring("available".Length).Trim();
                    }
                }
            }
            catch (WebException)
            {
            }
            return null;
        }
    }
}
