using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Renterix.Utils.OAuth
{
    /// <summary>
    /// Collects the parameters of one request and signs them as OAuth 1.0a HMAC-SHA1 (RFC 5849).
    /// Parameters whose name starts with "oauth_" travel in the Authorization header, all others
    /// in the query string or the form body. The optional oauth_version is left out.
    /// </summary>
    public class OAuthBuilder
    {
        private const string OAuthPrefix = "oauth_";
        private const string UnreservedChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-._~";
        private static readonly Random NonceRandom = new Random();

        private readonly string _url;
        private readonly string _method;
        private readonly List<KeyValuePair<string, string>> _parameters = new List<KeyValuePair<string, string>>();

        public OAuthBuilder(string url, string method)
        {
            if (string.IsNullOrEmpty(url))
                throw new ArgumentException("Parameter may not be null or empty", "url");
            if (string.IsNullOrEmpty(method))
                throw new ArgumentException("Parameter may not be null or empty", "method");

            _url = url;
            _method = method.ToUpperInvariant();
        }

        public void AddParameter(string name, string value)
        {
            _parameters.Add(new KeyValuePair<string, string>(name, value ?? string.Empty));
        }

        /// <summary>
        /// The non-OAuth parameters as "name=value&amp;name=value", percent-encoded per RFC 3986.
        /// </summary>
        public string EncodeNonOAuthParameters()
        {
            var encoded = new List<string>();
            foreach (KeyValuePair<string, string> p in _parameters)
            {
                if (!p.Key.StartsWith(OAuthPrefix, StringComparison.Ordinal))
                    encoded.Add(Encode(p.Key) + "=" + Encode(p.Value));
            }
            return string.Join("&", encoded.ToArray());
        }

        /// <summary>
        /// Builds the Authorization header value with a fresh nonce and timestamp. Token and token
        /// secret may be null, as in the request token step.
        /// </summary>
        public string GetSignedHeader(string consumerKey, string consumerSecret, string token, string tokenSecret, string realm)
        {
            string nonce;
            lock (NonceRandom)
            {
                nonce = NonceRandom.Next(123400, 9999999).ToString(CultureInfo.InvariantCulture) + Guid.NewGuid().ToString("N");
            }
            long timestamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            return GetSignedHeader(consumerKey, consumerSecret, token, tokenSecret, realm, nonce, timestamp.ToString(CultureInfo.InvariantCulture));
        }

        internal string GetSignedHeader(string consumerKey, string consumerSecret, string token, string tokenSecret, string realm, string nonce, string timestamp)
        {
            var oauth = new List<KeyValuePair<string, string>>();
            oauth.Add(new KeyValuePair<string, string>("oauth_consumer_key", consumerKey));
            oauth.Add(new KeyValuePair<string, string>("oauth_nonce", nonce));
            oauth.Add(new KeyValuePair<string, string>("oauth_signature_method", "HMAC-SHA1"));
            oauth.Add(new KeyValuePair<string, string>("oauth_timestamp", timestamp));
            if (!string.IsNullOrEmpty(token))
                oauth.Add(new KeyValuePair<string, string>("oauth_token", token));

            // Signature base string: method, base URL and the sorted, encoded parameters.
            var encoded = new List<KeyValuePair<string, string>>();
            foreach (KeyValuePair<string, string> p in _parameters)
            {
                if (p.Key.StartsWith(OAuthPrefix, StringComparison.Ordinal))
                    oauth.Add(p);
                else
                    encoded.Add(new KeyValuePair<string, string>(Encode(p.Key), Encode(p.Value)));
            }
            foreach (KeyValuePair<string, string> p in oauth)
            {
                encoded.Add(new KeyValuePair<string, string>(Encode(p.Key), Encode(p.Value)));
            }
            encoded.Sort(new Comparison<KeyValuePair<string, string>>(CompareParameters));
            var pairs = new List<string>();
            foreach (KeyValuePair<string, string> p in encoded)
            {
                pairs.Add(p.Key + "=" + p.Value);
            }
            string normalized = string.Join("&", pairs.ToArray());
            string baseString = _method + "&" + Encode(NormalizeUrl(_url)) + "&" + Encode(normalized);
            string key = Encode(consumerSecret) + "&" + Encode(tokenSecret ?? string.Empty);

            string signature;
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {
                signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
            }
            oauth.Add(new KeyValuePair<string, string>("oauth_signature", signature));

            var header = new StringBuilder("OAuth ");
            if (!string.IsNullOrEmpty(realm))
                header.AppendFormat(CultureInfo.InvariantCulture, "realm=\"{0}\", ", Encode(realm));
            var fields = new List<string>();
            foreach (KeyValuePair<string, string> p in oauth)
            {
                fields.Add(Encode(p.Key) + "=\"" + Encode(p.Value) + "\"");
            }
            header.Append(string.Join(", ", fields.ToArray()));
            return header.ToString();
        }

        /// <summary>
        /// Orders encoded parameters by name, then by value, comparing bytes (RFC 5849 3.4.1.3.2).
        /// </summary>
        private static int CompareParameters(KeyValuePair<string, string> x, KeyValuePair<string, string> y)
        {
            int result = string.CompareOrdinal(x.Key, y.Key);
            return result != 0 ? result : string.CompareOrdinal(x.Value, y.Value);
        }

        /// <summary>
        /// Scheme and host in lower case, default ports dropped, query and fragment left out.
        /// </summary>
        private static string NormalizeUrl(string url)
        {
            Uri uri = new Uri(url);
            string port = uri.IsDefaultPort ? string.Empty : ":" + uri.Port.ToString(CultureInfo.InvariantCulture);
            return uri.Scheme.ToLowerInvariant() + "://" + uri.Host.ToLowerInvariant() + port + uri.AbsolutePath;
        }

        /// <summary>
        /// RFC 3986 percent-encoding of the UTF-8 bytes: unreserved characters stay, all else is %XX.
        /// </summary>
        private static string Encode(string value)
        {
            var result = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? string.Empty))
            {
                if (UnreservedChars.IndexOf((char)b) >= 0)
                    result.Append((char)b);
                else
                    result.AppendFormat(CultureInfo.InvariantCulture, "%{0:X2}", b);
            }
            return result.ToString();
        }
    }
}
