using System;
using System.Net;
using System.Text;

namespace Tests
{
    /// <summary>
    /// Reads and sets the state of the stand-in server (stubs/standin.py) that run-tests.sh starts.
    /// </summary>
    public static class StandIn
    {
        public static string Url
        {
            get { return Environment.GetEnvironmentVariable("STANDIN_URL") ?? "http://127.0.0.1:8899"; }
        }

        public static void Reset()
        {
            Call("/_control/reset", "");
        }

        public static string State()
        {
            return Call("/_control/state", null);
        }

        /// <summary>Replaces top-level parts of the state, e.g. {"down": {"all": true}}.</summary>
        public static void Set(string json)
        {
            Call("/_control/state", json);
        }

        private static string Call(string path, string body)
        {
            using (var client = new WebClient())
            {
                client.Proxy = null;
                client.Encoding = Encoding.UTF8;
                return body == null ? client.DownloadString(Url + path) : client.UploadString(Url + path, body);
            }
        }
    }
}
