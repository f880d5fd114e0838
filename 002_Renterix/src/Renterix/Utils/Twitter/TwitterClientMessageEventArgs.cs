using System;
using System.Web;
using System.Diagnostics.CodeAnalysis;

namespace Renterix.Utils.Twitter
{
    /// <summary>
    /// Carries a message raised by the Twitter client.
    /// </summary>
    public class TwitterClientMessageEventArgs : EventArgs
    {
        public string Message { get; private set; }

        public TwitterClientMessageEventArgs(string message)
        {
            // Null is rejected here, so handlers can read Message without a null check.
            if (message == null) { throw new ArgumentNullException("message"); }

            Message = message;
        }
    }
}
