using System;

namespace Renterix.Utils.Twitter
{
    /// <summary>
    /// Raised by <see cref="TwitterClient"/> when a call can't be made or its answer is incomplete.
    /// </summary>
    [Serializable]
    public class TwitterClientException : Exception
    {
        public TwitterClientException(string message)
            : base(message)
        {
        }
    }
}
