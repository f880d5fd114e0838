using System;
using System.Globalization;
using System.Net;
using System.Xml.Linq;

namespace Renterix.Utils.Klout
{
    /// <summary>
    /// A user's Klout score; negative when none could be had.
    /// </summary>
    public class KloutScore
    {
        public KloutScore(double klout)
        {
            Klout = klout;
        }

        public double Klout { get; private set; }
    }

    /// <summary>
    /// Reads Klout scores by Twitter user id.
    /// </summary>
    public static class KloutApi
    {
        private const string ApiUrlScore = "http://api.klout.com/1/klout.xml?twitter_id={0}";

        /// <summary>
        /// Any failure (network, unknown user, bad answer) gives a score of -1.
        /// </summary>
        public static KloutScore KloutForId(string twitterId, string userAgent)
        {
            try
            {
                using (var webClient = new WebClient())
                {
                    webClient.Headers.Add("user-agent", userAgent);
                    XDocument doc = XDocument.Parse(webClient.DownloadString(string.Format(CultureInfo.InvariantCulture, ApiUrlScore, Uri.EscapeDataString(twitterId))));
                    return new KloutScore(Convert.ToDouble(doc.Root.Element("user").Element("kscore").Value, CultureInfo.InvariantCulture));
                }
            }
            catch (Exception)
            {
                return new KloutScore(-1.0);
            }
        }
    }
}
