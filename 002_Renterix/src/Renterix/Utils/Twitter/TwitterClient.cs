/*
 * Wraps the Twitter v1 REST service, using XML responses, over HttpWebRequest, with each request
 * signed through OAuthBuilder. A caller first obtains an access token pair, either through
 * GetOAuthAuthorizeUrl followed by GetOAuthToken with the user's PIN, or through GetXAuthToken
 * with a username and password; every data method checks that pair before calling out. Each data
 * method fills an OAuthBuilder with its parameters and hands it to ApiCallWithRetry, which signs
 * and sends the request, records the rate-limit headers into shared fields, and waits and retries
 * on failure. Paged methods loop on cursors from -1 until the service returns 0, and status pages
 * are read by ParseStatusList. Long operations poll the optional BackgroundWorker for cancellation
 * and report progress through the TwitterClientMessage event.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Renterix.Utils.OAuth;
using Renterix.Utils.Properties;

// Twitter API docs:   http://dev.twitter.com/doc

namespace Renterix.Utils.Twitter {

    /// <summary>
    /// Twitter API client.
    /// </summary>
    public class TwitterClient {

        /// <summary>
        /// Event handler fired in response to messages posted about API activity.
        /// Can be used to echo to the trace log for diagnostics.
        /// </summary>
        public event EventHandler<TwitterClientMessageEventArgs> TwitterClientMessage;

        /// <summary>
        /// The request token, authorize and access token URLs drive the two-step PIN authorization;
        /// the remaining URLs are the v1 XML endpoints called through ApiCallWithRetry.
        /// </summary>
        private const string ApiUrlRequestToken = "https://api.twitter.com/oauth/request_token";
        private const string ApiUrlAuthorize = "https://api.twitter.com/oauth/authorize";
        private const string ApiUrlAccessToken = "https://api.twitter.com/oauth/access_token";
        private const string ApiUrlCreateFriendship = "https://api.twitter.com/1/friendships/create.xml";
        private const string ApiUrlDestroyFriendship = "https://api.twitter.com/1/friendships/destroy.xml";
        private const string ApiUrlUpdateStatus = "https://api.twitter.com/1/statuses/update.xml";
        private const string ApiUrlFriendStatuses = "https://api.twitter.com/1/statuses/friends.xml";
        private const string ApiUrlFollowerStatuses = "https://api.twitter.com/1/statuses/followers.xml";
        private const string ApiUrlFollowerIds = "https://api.twitter.com/1/followers/ids.xml";
        private const string ApiUrlFriendIds = "https://api.twitter.com/1/friends/ids.xml";
        private const string ApiUrlUserLookup = "https://api.twitter.com/1/users/lookup.xml";
        private const string ApiUrlGetLists = "https://api.twitter.com/1/lists.xml";
        private const string ApiUrlGetListMembers = "https://api.twitter.com/1/lists/members.xml";
        /// <summary>
        /// These names are sent as request parameters; "id" also doubles as the XML element name
        /// read from lookup, list and ids responses.
        /// </summary>
        private const string ApiParameterId = "id";
        private const string ApiParameterUserId = "user_id";
        private const string ApiParameterStatus = "status";
        private const string ApiParameterLatitude = "lat";
        private const string ApiParameterLongitude = "long";
        private const string ApiParameterCursor = "cursor";
        private const string ApiParameterScreenName = "screen_name";
        private const string ApiParameterListId = "list_id";
        /// <summary>
        /// Passed as the realm to every GetSignedHeader call in this class.
        /// </summary>
        private const string OAuthRealm = "Twitter API";
        /// <summary>
        /// Keys looked up in the form-encoded token responses after CrackResponse splits them;
        /// ScreenNameKey has the same text as ApiParameterScreenName but is read from token
        /// responses, not sent.
        /// </summary>
        private const string OAuthTokenKey = "oauth_token";
        private const string OAuthTokenSecretKey = "oauth_token_secret";
        private const string ScreenNameKey = "screen_name";
        private const string AuthorizationHeader = "Authorization";
        /// <summary>
        /// The xAuth parameters are used only by GetXAuthToken, where they are both signed and
        /// posted as the request body.
        /// </summary>
        private const string XAuthParameterUsername = "x_auth_username";
        private const string XAuthParameterPassword = "x_auth_password";
        private const string XAuthParameterMode = "x_auth_mode";
        private const string XAuthModeClientAuth = "client_auth";
        /// <summary>
        /// Sending oauth_callback=oob asks for out-of-band authorization: the user is shown a PIN,
        /// which comes back into GetOAuthToken as the oauth_verifier parameter.
        /// </summary>
        private const string OAuthCallback = "oauth_callback";
        private const string OAuthParameterOOB = "oob";
        private const string OAuthVerifier = "oauth_verifier";
        /// <summary>
        /// ApiCallWithRetry reads the Remaining and Reset headers from each successful response to
        /// decide how long to wait before a retry.
        /// </summary>
        private const string XRateLimitLimit = "X-RateLimit-Limit";
        private const string XRateLimitRemaining = "X-RateLimit-Remaining";
        private const string XRateLimitReset = "X-RateLimit-Reset";
        /// <summary>
        /// Minutes added to the reported reset time before retrying; for example, a reset at 10:00
        /// means waiting until 10:02. The long value applies when that padded time has already
        /// passed, giving now plus 20 minutes.
        /// </summary>
        private const int ResetExtraMinsShort = 2;
        private const int ResetExtraMinsLong = 20;
        private const int RemainingApiCallsDefault = 350;        // arbitrary count of API calls remaining to use as default
        /// <summary>
        /// With one attempt, a failed call is thrown at once, with no waiting and no retry.
        /// </summary>
        private const int ApiRetryCountDefault = 1;
        /// <summary>
        /// -5000 lies outside both the latitude range (-90..90) and the longitude range
        /// (-180..180), so the range check in Post drops the coordinates.
        /// </summary>
        private const double GeoInvalid = -5000D;

        /// <summary>
        /// Sent as the User-Agent header on every request built by CreateHttpWebRequest.
        /// </summary>
        private string _userAgent;
        /// <summary>
        /// The consumer key and secret take part in every signature, including the token requests
        /// made before any user token exists.
        /// </summary>
        private string _consumerKey;
        private string _consumerSecret;
        private string _accessToken;
        private string _accessTokenSecret;
        /// <summary>
        /// Number of attempts ApiCallWithRetry makes per call; read both to gate the pre-call wait
        /// and to bound the retry loop.
        /// </summary>
        private int _retryCount;
        /// <summary>
        /// Optional; when set, the paging loops and WaitFor poll CancellationPending and abort with
        /// a TwitterClientException.
        /// </summary>
        private BackgroundWorker _worker;
        /// <summary>
        /// Last X-RateLimit-Remaining value seen. It starts at 350 so the first call never waits,
        /// and falls back to 350 whenever the headers cannot be parsed.
        /// </summary>
        private int _remainingApiCalls;
        /// <summary>
        /// Local time at which the quota is expected to reset, taken from X-RateLimit-Reset; it is
        /// compared against DateTime.Now when computing waits.
        /// </summary>
        private DateTime _nextReset;

        /// <summary>
        /// Initializes a new instance of the TwitterClient class.
        /// </summary>
        /// <param name="userAgent">application defined App-Agent</param>
        /// <param name="consumerKey">the application OAuth consumer key</param>
        /// <param name="consumerSecret">the application OAuth consumer secret</param>
        public TwitterClient(string userAgent, string consumerKey, string consumerSecret)
            : this(userAgent, consumerKey, consumerSecret, null, null) {
        }

        /// <summary>
        /// Initializes a new instance of the TwitterClient class.
        /// </summary>
        /// <param name="userAgent">application defined App-Agent</param>
        /// <param name="consumerKey">the application OAuth consumer key</param>
        /// <param name="consumerSecret">the application OAuth consumer secret</param>
        /// <param name="accessToken">user OAuth access token</param>
        /// <param name="accessTokenSecret">user OAth access token secret</param>
        public TwitterClient(string userAgent, string consumerKey, string consumerSecret, string accessToken, string accessTokenSecret) {
            // Only the application values are required; the access token pair may be null so that
            // a client can be built before the user has authorized it.
            if (string.IsNullOrEmpty(userAgent))
                throw new ArgumentException("Parameter may not be null or empty", "userAgent");
            if (string.IsNullOrEmpty(consumerKey))
                throw new ArgumentException("Parameter may not be null or empty", "consumerKey");
            if (string.IsNullOrEmpty(consumerSecret))
                throw new ArgumentException("Parameter may not be null or empty", "consumerSecret");

            // Starting with a positive quota and a reset time of now means ApiCallWithRetry does
            // not wait before its first call.
            this._remainingApiCalls = TwitterClient.RemainingApiCallsDefault;
            this._nextReset = DateTime.Now;
            this._userAgent = userAgent;
            this._consumerKey = consumerKey;
            this._consumerSecret = consumerSecret;
            // These setters only store the values; if they are null, every API method throws a
            // TwitterClientException until one of the authorization methods fills them.
            this.AccessToken = accessToken;
            this.AccessTokenSecret = accessTokenSecret;
            // The default of one attempt turns off retries; callers that want rate-limit waiting
            // must raise RetryCount above 1.
            this.RetryCount = TwitterClient.ApiRetryCountDefault;
        }

        /// <summary>
        /// Posts a simple tweet.  Does not include location in the tweet.  Use another overload for that.
        /// </summary>
        /// <param name="plainTweet">the text of the tweet to post</param>
        public void Post(string plainTweet) {
            // The sentinel fails the range check in the main overload, so the tweet goes out
            // without lat and long parameters.
            this.Post(plainTweet, GeoInvalid, GeoInvalid);
        }

        /// <summary>
        /// Posts a simple tweet with location.  To post without location use another overload.
        /// </summary>
        /// <param name="plainTweet">the text of the tweet to post</param>
        /// <param name="longitude">the geographic longitude of the tweet (use -5000 to omit, with latitude)</param>
        /// <param name="latitude">the geographic latitude of the tweet (use -5000 to omit, with longitude)</param>
        public void Post(string plainTweet, double longitude, double latitude) {
            // Text is required; both halves of the token pair must be set, otherwise the call is
            // refused before any network traffic.
            if (string.IsNullOrEmpty(plainTweet))
                throw new ArgumentException("Parameter may not be null or empty", "plainTweet");
            if (this.AccessToken == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);
            if (this.AccessTokenSecret == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);

            HttpWebResponse response = null;
            try {
                // The builder is created with the same URL and method later given to
                // ApiCallWithRetry; under OAuth the signature covers the method and URL, so the
                // two should match.
                OAuthBuilder builder = new OAuthBuilder(TwitterClient.ApiUrlUpdateStatus, "POST");

                // add standard status post parameters
                builder.AddParameter(TwitterClient.ApiParameterStatus, plainTweet);

                // if coordinates are provided, add them
                if (longitude >= -180 && longitude <= 180 && latitude >= -90 && latitude <= 90) {
                    // Both values must be in range, or neither is sent. Invariant culture with six
                    // decimals keeps a '.' separator whatever the host culture, so 51.5 is sent as
                    // "51.500000".
                    builder.AddParameter(TwitterClient.ApiParameterLatitude, latitude.ToString("0.000000", CultureInfo.InvariantCulture));
                    builder.AddParameter(TwitterClient.ApiParameterLongitude, longitude.ToString("0.000000", CultureInfo.InvariantCulture));
                }

                // make the API call
                response = this.ApiCallWithRetry(TwitterClient.ApiUrlUpdateStatus, "POST", true, builder);
            } finally {
                // The response body is never read; closing it releases the connection. Any
                // exception from ApiCallWithRetry still propagates after this block runs.
                if (response != null) {
                    response.Close();
                    response = null;
                }
            }
        }

        /// <summary>
        /// Collects the statuses of everyone the authorized user follows, page by page, using
        /// ParseStatusList in user-first mode, so that each returned TwitterStatus wraps one user
        /// and that user's latest status.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public List<TwitterStatus> Friends() {
            // Authorization is checked before any request, so a client without tokens fails fast
            // with a TwitterClientException.
            if (this.AccessToken == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);
            if (this.AccessTokenSecret == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);

            // Accumulates every page; if a later page fails, the exception escapes and the partial
            // list is lost.
            List<TwitterStatus> retval = new List<TwitterStatus>();

            // Used only in the progress log messages.
            int page = 1;               // start at page 1 and keep loading until no more results
            // Starts at 1 so the loop body runs at least once; it is then set from each page's
            // parsed record count.
            int pageSize = 1;           // results per page
            // A cursor of -1 asks the service for the first page; the response's next_cursor feeds
            // the following request.
            long nextCursor = -1L;      // initial cursor request value
            long parsedNextCursor;      // cursor from result page
            long parsedPreviousCursor;  // cursor from result page
            string xml = string.Empty;  // API result xml

            // Example: if page 1 reports next_cursor 123 and page 2 reports 0, exactly two
            // requests are made. A page that parses to no records also ends the loop.
            while (pageSize > 0 && nextCursor != 0L) {

                // abort if the background worker thread has asked us to
                if (this._worker != null && this._worker.CancellationPending) {
                    // Cancellation is checked once per page, before its request, and surfaces as
                    // an exception rather than as a partial result.
                    this.Log("TwitterClient: Cancel requested, aborting");
                    throw new TwitterClientException(Resources.TwitterErrorUserCancel);
                }

                // Progress is reported through the TwitterClientMessage event, so a host can show
                // which page is loading.
                this.Log(string.Format(CultureInfo.CurrentCulture, "TwitterClient: Loading friends page {0:n0}", page));
                HttpWebResponse response = null;

                try {
                    // A fresh builder is made for each page so that only the current cursor is
                    // signed and sent.
                    OAuthBuilder builder = new OAuthBuilder(TwitterClient.ApiUrlFriendStatuses, "GET");
                    // Invariant formatting keeps the cursor free of group separators, so -1 is
                    // sent as "-1".
                    builder.AddParameter(TwitterClient.ApiParameterCursor, nextCursor.ToString(CultureInfo.InvariantCulture));

                    // get the next results page
                    response = this.ApiCallWithRetry(TwitterClient.ApiUrlFriendStatuses, "GET", true, builder);

                    // load the raw XML results
                    using (Stream inputStream = response.GetResponseStream())
                    using (StreamReader sr = new StreamReader(inputStream)) {
                        // The whole page is read into a string because ParseStatusList parses from
                        // text.
                        xml = sr.ReadToEnd();
                    }

                    // parse the results
                    List<TwitterStatus> statuses = TwitterClient.ParseStatusList(xml, false, out parsedNextCursor, out parsedPreviousCursor);

                    // ParseStatusList returns null only for empty text; an empty list or a null
                    // result both give pageSize 0, which stops the loop.
                    if (statuses != null) {
                        pageSize = statuses.Count;
                        retval.AddRange(statuses);
                    } else {
                        pageSize = 0;
                    }
                } finally {
                    // The response is closed even when reading or parsing throws, so a failing
                    // page does not leave a connection open.
                    if (response != null) {
                        response.Close();
                        response = null;
                    }
                }

                // ParseStatusList defaults next_cursor to 0 when the element is missing or
                // unreadable, which also ends the loop.
                nextCursor = parsedNextCursor;
                page++;
            }

            return retval;
        }

        /// <summary>
        /// Returns every list owned by screenName as TwitterList objects holding each list's name
        /// and id, following next_cursor from -1 until the service returns 0.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public List<TwitterList> Lists(string screenName) {
            if (this.AccessToken == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);
            if (this.AccessTokenSecret == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);
            // A null name is rejected; an empty one is passed to the service as is.
            if (screenName == null)
                throw new ArgumentNullException("screenName");

            List<TwitterList> retval = new List<TwitterList>();

            int page = 1;               // start at page 1 and keep loading until no more results
            int resultCount = 1;        // result count on current page
            long nextCursor = -1L;      // initial cursor request value
            long parsedCursor;          // cursor from result page
            string xml = string.Empty;  // API result xml

            // The requests stop once a page's next_cursor is 0, starting from the first page
            // requested with -1.
            while (resultCount > 0 && nextCursor != 0L) {

                // abort if the background worker thread has asked us to
                if (this._worker != null && this._worker.CancellationPending) {
                    // Checked before each page request; the exception discards any lists gathered
                    // so far.
                    this.Log("TwitterClient: Cancel requested, aborting");
                    throw new TwitterClientException(Resources.TwitterErrorUserCancel);
                }

                this.Log(string.Format(CultureInfo.CurrentCulture, "TwitterClient: Loading lists page {0:n0}", page));
                HttpWebResponse response = null;

                try {
                    // A fresh builder is made for each page, carrying the current cursor plus the
                    // screen name.
                    OAuthBuilder builder = new OAuthBuilder(TwitterClient.ApiUrlGetLists, "GET");
                    builder.AddParameter(TwitterClient.ApiParameterCursor, nextCursor.ToString(CultureInfo.InvariantCulture));
                    builder.AddParameter(TwitterClient.ApiParameterScreenName, screenName);

                    // get the next results page
                    response = this.ApiCallWithRetry(TwitterClient.ApiUrlGetLists, "GET", true, builder);

                    // load the raw XML results
                    using (Stream inputStream = response.GetResponseStream())
                    using (StreamReader sr = new StreamReader(inputStream)) {
                        xml = sr.ReadToEnd();
                    }

                    // parse the XML
                    XDocument doc = XDocument.Parse(xml);
                    // The response root must contain a numeric next_cursor element; if it is
                    // missing or non-numeric, an exception leaves the loop.
                    parsedCursor = Convert.ToInt64(doc.Root.Element("next_cursor").Value, CultureInfo.InvariantCulture);
                    // Lists are expected at root/lists/list; each entry needs name and id
                    // children, or the constructor call below throws.
                    var lists = doc.Root.Element("lists").Elements("list");

                    // extract list ID / name info and add to the internal list
                    foreach (XElement listElement in lists) {
                        // The constructor takes the name first and the id second, both as raw
                        // strings.
                        retval.Add(new TwitterList(listElement.Element("name").Value, listElement.Element(TwitterClient.ApiParameterId).Value));
                    }
                } finally {
                    if (response != null) {
                        response.Close();
                        response = null;
                    }
                }

                // The cursor is assigned only after a page parses successfully; a parsing
                // exception leaves the method instead.
                nextCursor = parsedCursor;
                page++;
            }

            return retval;
        }

        /// <summary>
        /// Returns the user id strings of every member of the given list, in the order the pages
        /// deliver them, following cursors from -1 to 0.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public List<string> ListMemberIds(string listId) {
            if (this.AccessToken == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);
            if (this.AccessTokenSecret == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);
            // The list id is usually taken from a TwitterList returned by Lists; it is sent
            // unvalidated as list_id.
            if (listId == null)
                throw new ArgumentNullException("listId");

            List<string> retval = new List<string>();

            int page = 1;               // start at page 1 and keep loading until no more results
            int resultCount = 1;        // result count on current page
            long nextCursor = -1L;      // initial cursor request value
            long parsedCursor;          // cursor from result page
            string xml = string.Empty;  // API result xml

            // The loop ends when a page's next_cursor is 0.
            while (resultCount > 0 && nextCursor != 0L) {

                // abort if the background worker thread has asked us to
                if (this._worker != null && this._worker.CancellationPending) {
                    // Cancellation is polled once per page, before the request is made.
                    this.Log("TwitterClient: Cancel requested, aborting");
                    throw new TwitterClientException(Resources.TwitterErrorUserCancel);
                }

                this.Log(string.Format(CultureInfo.CurrentCulture, "TwitterClient: Loading list member ids page {0:n0}", page));
                HttpWebResponse response = null;

                try {
                    OAuthBuilder builder = new OAuthBuilder(TwitterClient.ApiUrlGetListMembers, "GET");
                    builder.AddParameter(TwitterClient.ApiParameterCursor, nextCursor.ToString(CultureInfo.InvariantCulture));
                    // The list is selected by list_id alone, with no owner parameter.
                    builder.AddParameter(TwitterClient.ApiParameterListId, listId);

                    // get the next results page
                    response = this.ApiCallWithRetry(TwitterClient.ApiUrlGetListMembers, "GET", true, builder);

                    // load the raw XML results
                    using (Stream inputStream = response.GetResponseStream())
                    using (StreamReader sr = new StreamReader(inputStream)) {
                        xml = sr.ReadToEnd();
                    }

                    // parse the XML
                    XDocument doc = XDocument.Parse(xml);
                    // next_cursor must be present and numeric under the root, or parsing throws
                    // and ends the call.
                    parsedCursor = Convert.ToInt64(doc.Root.Element("next_cursor").Value, CultureInfo.InvariantCulture);
                    // Members appear as root/users/user, and each must carry an id child.
                    var users = doc.Root.Element("users").Elements("user");

                    // extract id / screen name info and add to the internal lists
                    foreach (XElement userElement in users) {
                        // Only the id text is kept; no other user fields are read, and ids are not
                        // converted to numbers.
                        retval.Add(userElement.Element(TwitterClient.ApiParameterId).Value);
                    }
                } finally {
                    if (response != null) {
                        response.Close();
                        response = null;
                    }
                }

                // The loop continues with the cursor the service returned.
                nextCursor = parsedCursor;
                page++;
            }

            return retval;
        }

        /// <summary>
        /// Returns the ids of the accounts following screenName as raw strings, gathered across
        /// every cursor page.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public List<string> FollowersById(string screenName) {
            if (this.AccessToken == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);
            if (this.AccessTokenSecret == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);
            // Only null is rejected; the name is otherwise sent unchanged.
            if (screenName == null)
                throw new ArgumentNullException("screenName");

            List<string> retval = new List<string>();

            int page = 1;               // start at page 1 and keep loading until no more results
            int resultCount = 1;        // result count on current page
            long nextCursor = -1L;      // initial cursor request value
            long parsedCursor;          // cursor from result page
            string xml = string.Empty;  // API result xml

            // Pagination stops when the service reports a next_cursor of 0.
            while (resultCount > 0 && nextCursor != 0L) {

                // abort if the background worker thread has asked us to
                if (this._worker != null && this._worker.CancellationPending) {
                    // Cancellation is checked before each page and raised as a
                    // TwitterClientException.
                    this.Log("TwitterClient: Cancel requested, aborting");
                    throw new TwitterClientException(Resources.TwitterErrorUserCancel);
                }

                this.Log(string.Format(CultureInfo.CurrentCulture, "TwitterClient: Loading follower Ids page {0:n0}", page));
                HttpWebResponse response = null;

                try {
                    OAuthBuilder builder = new OAuthBuilder(TwitterClient.ApiUrlFollowerIds, "GET");
                    builder.AddParameter(TwitterClient.ApiParameterCursor, nextCursor.ToString(CultureInfo.InvariantCulture));
                    // The account is chosen by screen_name; the ids endpoint needs both the cursor
                    // and the name on every page.
                    builder.AddParameter(TwitterClient.ApiParameterScreenName, screenName);

                    // get the next results page
                    response = this.ApiCallWithRetry(TwitterClient.ApiUrlFollowerIds, "GET", true, builder);

                    // load the raw XML results
                    using (Stream inputStream = response.GetResponseStream())
                    using (StreamReader sr = new StreamReader(inputStream)) {
                        xml = sr.ReadToEnd();
                    }

                    // parse the XML
                    XDocument doc = XDocument.Parse(xml);
                    // A missing or non-numeric next_cursor throws and abandons the whole
                    // collection.
                    parsedCursor = Convert.ToInt64(doc.Root.Element("next_cursor").Value, CultureInfo.InvariantCulture);
                    // Ids are read from root/ids/id elements.
                    var ids = doc.Root.Element("ids").Elements(TwitterClient.ApiParameterId);

                    foreach (XElement idElement in ids) {
                        // Values are stored as strings without parsing, so nothing limits their
                        // numeric range here.
                        retval.Add(idElement.Value);
                    }
                } finally {
                    if (response != null) {
                        response.Close();
                        response = null;
                    }
                }

                // The next request uses the returned cursor.
                nextCursor = parsedCursor;
                page++;
            }

            return retval;
        }

        /// <summary>
        /// Same flow as FollowersById, but against the friends ids endpoint: it returns the ids of
        /// the accounts screenName follows.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public List<string> FriendsById(string screenName) {
            if (this.AccessToken == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);
            if (this.AccessTokenSecret == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);
            // A null screen name is rejected; it is not checked for emptiness.
            if (screenName == null)
                throw new ArgumentNullException("screenName");

            List<string> retval = new List<string>();

            int page = 1;               // start at page 1 and keep loading until no more results
            int resultCount = 1;        // result count on current page
            long nextCursor = -1L;      // initial cursor request value
            long parsedCursor;          // cursor from result page
            string xml = string.Empty;  // API result xml

            // Requests continue until next_cursor is 0.
            while (resultCount > 0 && nextCursor != 0L) {

                // abort if the background worker thread has asked us to
                if (this._worker != null && this._worker.CancellationPending) {
                    // Cancellation is polled before every page.
                    this.Log("TwitterClient: Cancel requested, aborting");
                    throw new TwitterClientException(Resources.TwitterErrorUserCancel);
                }

                this.Log(string.Format(CultureInfo.CurrentCulture, "TwitterClient: Loading friends Ids page {0:n0}", page));
                HttpWebResponse response = null;

                try {
                    OAuthBuilder builder = new OAuthBuilder(TwitterClient.ApiUrlFriendIds, "GET");
                    builder.AddParameter(TwitterClient.ApiParameterCursor, nextCursor.ToString(CultureInfo.InvariantCulture));
                    // The screen name is sent on every page request along with the cursor.
                    builder.AddParameter(TwitterClient.ApiParameterScreenName, screenName);

                    // get the next results page
                    response = this.ApiCallWithRetry(TwitterClient.ApiUrlFriendIds, "GET", true, builder);

                    // load the raw XML results
                    using (Stream inputStream = response.GetResponseStream())
                    using (StreamReader sr = new StreamReader(inputStream)) {
                        xml = sr.ReadToEnd();
                    }

                    // parse the XML
                    XDocument doc = XDocument.Parse(xml);
                    // The response must hold a numeric next_cursor element under the root, or an
                    // exception is thrown.
                    parsedCursor = Convert.ToInt64(doc.Root.Element("next_cursor").Value, CultureInfo.InvariantCulture);
                    // Ids come from root/ids/id elements.
                    var ids = doc.Root.Element("ids").Elements(TwitterClient.ApiParameterId);

                    foreach (XElement idElement in ids) {
                        // Each id is stored as returned, as text.
                        retval.Add(idElement.Value);
                    }
                } finally {
                    if (response != null) {
                        response.Close();
                        response = null;
                    }
                }

                // The returned cursor drives the next page.
                nextCursor = parsedCursor;
                page++;
            }

            return retval;
        }

        /// <summary>
        /// Same flow as Friends but for the followers statuses endpoint: each TwitterStatus wraps
        /// one follower and that follower's latest status.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public List<TwitterStatus> Followers() {
            if (this.AccessToken == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);
            if (this.AccessTokenSecret == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);

            List<TwitterStatus> retval = new List<TwitterStatus>();

            int page = 1;               // start at page 1 and keep loading until no more results
            // Starts at 1 so the first page is requested; an empty or unparseable page sets it to
            // 0 and stops the loop.
            int pageSize = 1;           // results per page
            long nextCursor = -1L;      // initial cursor request value
            long parsedNextCursor;      // cursor from result page
            long parsedPreviousCursor;  // cursor from result page
            string xml = string.Empty;  // API result xml

            // Both conditions must hold to continue: the last page had records, and the returned
            // cursor is not 0.
            while (pageSize > 0 && nextCursor != 0L) {

                // abort if the background worker thread has asked us to
                if (this._worker != null && this._worker.CancellationPending) {
                    // Cancellation is checked per page, before any network call for that page.
                    this.Log("TwitterClient: Cancel requested, aborting");
                    throw new TwitterClientException(Resources.TwitterErrorUserCancel);
                }

                this.Log(string.Format(CultureInfo.CurrentCulture, "TwitterClient: Loading followers page {0:n0}", page));
                HttpWebResponse response = null;

                try {
                    OAuthBuilder builder = new OAuthBuilder(TwitterClient.ApiUrlFollowerStatuses, "GET");
                    // A new builder is made per page, carrying only the cursor.
                    builder.AddParameter(TwitterClient.ApiParameterCursor, nextCursor.ToString(CultureInfo.InvariantCulture));

                    // get the next results page
                    response = this.ApiCallWithRetry(TwitterClient.ApiUrlFollowerStatuses, "GET", true, builder);

                    // load the raw XML results
                    using (Stream inputStream = response.GetResponseStream())
                    using (StreamReader sr = new StreamReader(inputStream)) {
                        // The full body is buffered as text for ParseStatusList.
                        xml = sr.ReadToEnd();
                    }

                    // parse the results
                    List<TwitterStatus> statuses = TwitterClient.ParseStatusList(xml, false, out parsedNextCursor, out parsedPreviousCursor);

                    // A null result means the response text was empty.
                    if (statuses != null) {
                        pageSize = statuses.Count;
                        retval.AddRange(statuses);
                    } else {
                        pageSize = 0;
                    }
                } finally {
                    // The response is closed whether parsing succeeds or not.
                    if (response != null) {
                        response.Close();
                        response = null;
                    }
                }

                // A cursor of 0 from a missing next_cursor element ends the paging.
                nextCursor = parsedNextCursor;
                page++;
            }

            return retval;
        }

        /// <summary>
        /// Resolves screen names to ids in a single POST lookup and returns a dictionary keyed by
        /// lowercase screen name, so callers must lowercase a name before looking it up.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        public Dictionary<string, string> GetIdsForScreenNames(List<string> screenNamesToLookup) {
            // A null list throws; an empty list still makes one request, with an empty screen_name
            // value.
            if (screenNamesToLookup == null)
                throw new ArgumentNullException("screenNamesToLookup");
            if (this.AccessToken == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);
            if (this.AccessTokenSecret == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);

            // Names the service does not return are simply absent from the result.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            HttpWebResponse response = null;

            this.Log(string.Format(CultureInfo.CurrentCulture, "TwitterClient: Looking up {0:n0} Ids", screenNamesToLookup.Count));

            try {
                // lookup up to 100 at a time only
                // http://dev.twitter.com/doc/get/users/lookup
                string xml;
                // The names are joined with commas and no trailing comma: ["a","b","c"] becomes
                // "a,b,c".
                StringBuilder screenNames = new StringBuilder();
                for (int i = 0; i < screenNamesToLookup.Count; i++) {
                    screenNames.Append(screenNamesToLookup[i]);
                    if (i < screenNamesToLookup.Count - 1)
                        screenNames.Append(",");
                }

                // POST puts the joined names in the request body rather than in the URL, and they
                // are still signed.
                OAuthBuilder builder = new OAuthBuilder(TwitterClient.ApiUrlUserLookup, "POST");
                builder.AddParameter(TwitterClient.ApiParameterScreenName, screenNames.ToString());

                // make call
                response = this.ApiCallWithRetry(TwitterClient.ApiUrlUserLookup, "POST", true, builder);

                // load the raw XML results
                using (Stream inputStream = response.GetResponseStream())
                using (StreamReader sr = new StreamReader(inputStream)) {
                    xml = sr.ReadToEnd();
                }

                // parse the xml
                XDocument doc = XDocument.Parse(xml);
                // Users are direct children of the response root; each must have id and
                // screen_name elements, or a NullReferenceException is thrown.
                var users = doc.Root.Elements("user");
                foreach (XElement user in users) {
                    string idValue = user.Element(TwitterClient.ApiParameterId).Value;
                    // Lowercasing with the invariant culture gives the same key for "Abc" and
                    // "ABC" on any host culture.
                    string screenNameValue = user.Element("screen_name").Value.ToLowerInvariant();     // key in dictionary is lowercase (very important)
                    // If the same name comes back twice, the first id is kept and later ones are
                    // ignored, rather than Add throwing.
                    if (!dict.ContainsKey(screenNameValue))
                        dict.Add(screenNameValue, idValue);
                }
            } finally {
                if (response != null) {
                    response.Close();
                    response = null;
                }
            }
            return dict;
        }

        /// <summary>
        /// The reverse of GetIdsForScreenNames: resolves ids to screen names in one POST lookup and
        /// returns id → screen name, with the name in the case the service returned.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public Dictionary<string, string> GetScreenNamesForIds(List<string> idsToLookup) {
            // A null list throws; an empty list still makes a single lookup call, with an empty
            // user_id value.
            if (idsToLookup == null)
                throw new ArgumentNullException("idsToLookup");
            if (this.AccessToken == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);
            if (this.AccessTokenSecret == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);

            Dictionary<string, string> dict = new Dictionary<string, string>();
            HttpWebResponse response = null;

            this.Log(string.Format(CultureInfo.CurrentCulture, "TwitterClient: Looking up {0:n0} screen names", idsToLookup.Count));

            try {
                // lookup up to 100 at a time only
                // http://dev.twitter.com/doc/get/users/lookup
                string xml;
                // The ids are joined as "1,2,3" with no trailing comma.
                StringBuilder ids = new StringBuilder();
                for (int i = 0; i < idsToLookup.Count; i++) {
                    ids.Append(idsToLookup[i]);
                    if (i < idsToLookup.Count - 1)
                        ids.Append(",");
                }

                OAuthBuilder builder = new OAuthBuilder(TwitterClient.ApiUrlUserLookup, "POST");
                // The ids go in user_id rather than screen_name; everything else matches the
                // screen-name lookup.
                builder.AddParameter(TwitterClient.ApiParameterUserId, ids.ToString());

                // make call
                response = this.ApiCallWithRetry(TwitterClient.ApiUrlUserLookup, "POST", true, builder);

                // load the raw XML results
                using (Stream inputStream = response.GetResponseStream())
                using (StreamReader sr = new StreamReader(inputStream)) {
                    xml = sr.ReadToEnd();
                }

                // parse the xml
                XDocument doc = XDocument.Parse(xml);
                // Each user element directly under the root must carry id and screen_name
                // children.
                var users = doc.Root.Elements("user");
                foreach (XElement user in users) {
                    string idValue = user.Element(TwitterClient.ApiParameterId).Value;
                    string screenNameValue = user.Element("screen_name").Value;
                    // Duplicate ids keep their first screen name.
                    if (!dict.ContainsKey(idValue))
                        dict.Add(idValue, screenNameValue);
                }
            } finally {
                if (response != null) {
                    response.Close();
                    response = null;
                }
            }
            return dict;
        }

        /// <summary>
        /// Follows the given user id through the create-friendship endpoint; the response is closed
        /// unread, so success is signalled only by not throwing.
        /// </summary>
        public void Follow(string userIdToFollow) {
            // An empty id is rejected here; the token pair must be present as for every other
            // call.
            if (string.IsNullOrEmpty(userIdToFollow))
                throw new ArgumentException("Parameter may not be null or empty", "userIdToFollow");
            if (this.AccessToken == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);
            if (this.AccessTokenSecret == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);

            HttpWebResponse response = null;
            try {
                // The user is identified by numeric id (user_id), not by screen name.
                OAuthBuilder builder = new OAuthBuilder(TwitterClient.ApiUrlCreateFriendship, "POST");

                // add standard status post parameters
                builder.AddParameter(TwitterClient.ApiParameterUserId, userIdToFollow);

                // make the API call
                response = this.ApiCallWithRetry(TwitterClient.ApiUrlCreateFriendship, "POST", true, builder);
            } finally {
                // Closing releases the connection; an error from the call has already propagated
                // as an exception.
                if (response != null) {
                    response.Close();
                    response = null;
                }
            }
        }

        /// <summary>
        /// Unfollows the given user id through the destroy-friendship endpoint, mirroring Follow.
        /// </summary>
        public void Remove(string userIdToRemove) {
            // The id and both token halves are validated before any request.
            if (string.IsNullOrEmpty(userIdToRemove))
                throw new ArgumentException("Parameter may not be null or empty", "userIdToRemove");
            if (this.AccessToken == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);
            if (this.AccessTokenSecret == null)
                throw new TwitterClientException(Resources.TwitterErrorAuthorization);

            HttpWebResponse response = null;
            try {
                // Only user_id is sent; the response body is discarded.
                OAuthBuilder builder = new OAuthBuilder(TwitterClient.ApiUrlDestroyFriendship, "POST");

                // add standard status post parameters
                builder.AddParameter(TwitterClient.ApiParameterUserId, userIdToRemove);

                // make the API call
                response = this.ApiCallWithRetry(TwitterClient.ApiUrlDestroyFriendship, "POST", true, builder);
            } finally {
                // The response is closed regardless of outcome.
                if (response != null) {
                    response.Close();
                    response = null;
                }
            }
        }

        /// <summary>
        /// First step of PIN authorization: obtains a request token and returns the authorize URL
        /// for the user to open, with the token also handed back through the out parameter for
        /// GetOAuthToken.
        /// </summary>
        public string GetOAuthAuthorizeUrl(out string token) {
            string authorizeUrl = null;
            token = null;
            HttpWebResponse response = null;
            try {
                // This request does not go through ApiCallWithRetry, so it is not retried, does
                // not update the rate-limit fields, and lets a WebException propagate directly.
                OAuthBuilder oauthParameters = new OAuthBuilder(TwitterClient.ApiUrlRequestToken, "POST");
                // The out-of-band callback makes the service show the user a PIN instead of
                // redirecting.
                oauthParameters.AddParameter(TwitterClient.OAuthCallback, TwitterClient.OAuthParameterOOB);

                // Only the consumer credentials sign this request, because no user token exists
                // yet.
                string authString = oauthParameters.GetSignedHeader(this._consumerKey, this._consumerSecret, null, null, TwitterClient.OAuthRealm);
                // Only the Authorization header carries data; no body is written, and the callback
                // travels inside the signed header.
                HttpWebRequest request = CreateHttpWebRequest(TwitterClient.ApiUrlRequestToken, "POST", authString);

                // make the API call
                response = (HttpWebResponse)request.GetResponse();
                string responseText;

                // The response is read as form-encoded text, such as
                // oauth_token=...&oauth_token_secret=....
                using (var stream = response.GetResponseStream()) {
                    using (StreamReader sr = new StreamReader(stream)) {
                        responseText = sr.ReadToEnd();
                    }
                }

                // CrackResponse turns the text into a case-insensitive StringDictionary of
                // key/value pairs.
                StringDictionary responseParameters = CrackResponse(responseText);

                // Only oauth_token is required; the request token secret is not read, and
                // GetOAuthToken later signs with the token and a null secret.
                if (responseParameters.ContainsKey(TwitterClient.OAuthTokenKey)) {
                    token = responseParameters[TwitterClient.OAuthTokenKey];
                } else {
                    throw new TwitterClientException(string.Format(CultureInfo.CurrentCulture, Resources.TwitterErrorResponseParameterMissing, TwitterClient.OAuthTokenKey));
                }

                // The token is appended unescaped: a token "abc" yields ApiUrlAuthorize followed
                // by "?oauth_token=abc".
                authorizeUrl = string.Format(CultureInfo.InvariantCulture, "{0}?oauth_token={1}", TwitterClient.ApiUrlAuthorize, token);
            } finally {
                if (response != null) {
                    response.Close();
                    response = null;
                }
            }

            // The URL stays null only if an exception left the try block, in which case this line
            // is never reached.
            return authorizeUrl;
        }

        /// <summary>
        /// Plain storage, read freshly by ApiCallWithRetry on every attempt, so changing it affects
        /// the next request's signature; null makes the API methods refuse to run.
        /// </summary>
        public string AccessToken {
            get { return this._accessToken; }
            set { this._accessToken = value; }
        }

        /// <summary>
        /// The token secret is paired with AccessToken; both must be non-null for the API methods.
        /// </summary>
        public string AccessTokenSecret {
            get { return this._accessTokenSecret; }
            set { this._accessTokenSecret = value; }
        }

        /// <summary>
        /// Second step of PIN authorization: exchanges the request token from GetOAuthAuthorizeUrl
        /// and the user's PIN for an access token pair and screen name, and stores the pair on this
        /// client for later calls.
        /// </summary>
        public void GetOAuthToken(string pin, string token, out string accessToken, out string accessTokenSecret, out string screenName) {
            if (string.IsNullOrEmpty(pin))
                throw new ArgumentException("Parameter may not be null or empty", "pin");
            if (string.IsNullOrEmpty(token))
                throw new ArgumentException("Parameter may not be null or empty", "token");

            // The out values start as null, so a caller that catches an exception sees null for
            // any value not yet read.
            accessToken = null;
            accessTokenSecret = null;
            screenName = null;
            HttpWebResponse response = null;
            try {
                OAuthBuilder oauthBuilder = new OAuthBuilder(TwitterClient.ApiUrlAccessToken, "POST");
                // The PIN is sent as oauth_verifier and is included in the signature.
                oauthBuilder.AddParameter(TwitterClient.OAuthVerifier, pin);

                // Signed with the consumer credentials plus the request token, with no token
                // secret.
                string authString = oauthBuilder.GetSignedHeader(this._consumerKey, this._consumerSecret, token, null, TwitterClient.OAuthRealm);
                // This call bypasses ApiCallWithRetry, so it is made exactly once.
                HttpWebRequest request = CreateHttpWebRequest(TwitterClient.ApiUrlAccessToken, "POST", authString);

                // add the pin to the post part of the request
                AddPostToRequest(oauthBuilder.EncodeNonOAuthParameters(), ref request);

                // make the API call
                response = (HttpWebResponse)request.GetResponse();
                string responseText;

                // The body is form-encoded, like the request-token response.
                using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
                    responseText = sr.ReadToEnd();
                }

                // The response must contain oauth_token, oauth_token_secret and screen_name; any
                // missing key throws.
                StringDictionary responseParameters = CrackResponse(responseText);

                // Values are read in order, so a failure on a later key can leave earlier out
                // parameters set while the properties stay unchanged.
                if (responseParameters.ContainsKey(TwitterClient.OAuthTokenKey)) {
                    accessToken = responseParameters[TwitterClient.OAuthTokenKey];
                } else {
                    throw new TwitterClientException(string.Format(CultureInfo.CurrentCulture, Resources.TwitterErrorResponseParameterMissing, TwitterClient.OAuthTokenKey));
                }

                if (responseParameters.ContainsKey(TwitterClient.OAuthTokenSecretKey)) {
                    accessTokenSecret = responseParameters[TwitterClient.OAuthTokenSecretKey];
                } else {
                    throw new TwitterClientException(string.Format(CultureInfo.CurrentCulture, Resources.TwitterErrorResponseParameterMissing, TwitterClient.OAuthTokenSecretKey));
                }

                // remember the user's screen name to return to the caller
                if (responseParameters.ContainsKey(TwitterClient.ScreenNameKey)) {
                    // The screen name is returned to the caller but is not stored on the client.
                    screenName = responseParameters[TwitterClient.ScreenNameKey];
                } else {
                    throw new TwitterClientException(string.Format(CultureInfo.CurrentCulture, Resources.TwitterErrorResponseParameterMissing, ScreenNameKey));
                }

                // The pair is stored only after all three keys have been found, so a partial
                // response never replaces existing credentials.
                this.AccessToken = accessToken;
                this.AccessTokenSecret = accessTokenSecret;
            } finally {
                // The response is closed even when a required key is missing.
                if (response != null) {
                    response.Close();
                    response = null;
                }
            }
        }

        /// <summary>
        /// Exchanges a username and password directly for an access token pair and screen name
        /// using xAuth client_auth mode, then stores the pair on this client; there is no PIN step.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "4#")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "3#")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "2#")]
        public void GetXAuthToken(string username, string password, out string accessToken, out string accessTokenSecret, out string screenName) {
            // Both credentials must be non-empty before any request is made.
            if (string.IsNullOrEmpty(username))
                throw new ArgumentException("Parameter may not be null or empty", "username");
            if (string.IsNullOrEmpty(password))
                throw new ArgumentException("Parameter may not be null or empty", "password");

            // The out parameters start null, so an exception part-way leaves any unread values
            // null.
            accessToken = null;
            accessTokenSecret = null;
            screenName = null;
            HttpWebResponse response = null;
            try {
                OAuthBuilder builder = new OAuthBuilder(TwitterClient.ApiUrlAccessToken, "POST");
                builder.AddParameter(TwitterClient.XAuthParameterUsername, username);
                builder.AddParameter(TwitterClient.XAuthParameterPassword, password);
                // The mode value "client_auth" selects the xAuth username/password exchange on the
                // access token endpoint.
                builder.AddParameter(TwitterClient.XAuthParameterMode, TwitterClient.XAuthModeClientAuth);

                // The signature uses only the consumer credentials, since no token exists yet, and
                // it covers the username, password and mode parameters.
                string authString = builder.GetSignedHeader(this._consumerKey, this._consumerSecret, null, null, TwitterClient.OAuthRealm);
                HttpWebRequest request = CreateHttpWebRequest(TwitterClient.ApiUrlAccessToken, "POST", authString);
                // The same parameters are also written as the form body, so they appear both in
                // the signature and in the POST.
                AddPostToRequest(builder.EncodeNonOAuthParameters(), ref request);

                // make the API call
                response = (HttpWebResponse)request.GetResponse();
                string responseText;

                // The reply is the same form-encoded token text that GetOAuthToken parses.
                using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
                    responseText = sr.ReadToEnd();
                }

                // CrackResponse drops any pair that does not split into exactly two parts on '='.
                StringDictionary responseParameters = CrackResponse(responseText);

                // As with GetOAuthToken, each of the three keys must be present, or a
                // TwitterClientException names the missing one.
                if (responseParameters.ContainsKey(TwitterClient.OAuthTokenKey)) {
                    accessToken = responseParameters[TwitterClient.OAuthTokenKey];
                } else {
                    throw new TwitterClientException(string.Format(CultureInfo.CurrentCulture, Resources.TwitterErrorResponseParameterMissing, TwitterClient.OAuthTokenKey));
                }

                if (responseParameters.ContainsKey(TwitterClient.OAuthTokenSecretKey)) {
                    accessTokenSecret = responseParameters[TwitterClient.OAuthTokenSecretKey];
                } else {
                    throw new TwitterClientException(string.Format(CultureInfo.CurrentCulture, Resources.TwitterErrorResponseParameterMissing, TwitterClient.OAuthTokenSecretKey));
                }

                // The screen name is required even though it is only returned to the caller, not
                // stored.
                if (responseParameters.ContainsKey(TwitterClient.ScreenNameKey)) {
                    screenName = responseParameters[TwitterClient.ScreenNameKey];
                } else {
                    throw new TwitterClientException(string.Format(CultureInfo.CurrentCulture, Resources.TwitterErrorResponseParameterMissing, ScreenNameKey));
                }

                // Credentials are stored only after every key has been read successfully.
                this.AccessToken = accessToken;
                this.AccessTokenSecret = accessTokenSecret;
            } finally {
                // The response is closed on both the success and the failure path.
                if (response != null) {
                    response.Close();
                    response = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of attempts made for an individual Twitter API call.
        /// A failed call is retried after a delay if this value is greater than one.
        /// </summary>
        public int RetryCount {
            // No range check is made: values of 1 or less mean a single pass with no rate-limit
            // waiting.
            get { return this._retryCount; }
            set { this._retryCount = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="BackgroundWorker"/> to query for cancel requests in lengthy operations.
        /// </summary>
        public BackgroundWorker Worker {
            // May be null, in which case cancellation is never checked and waits run to
            // completion.
            get { return this._worker; }
            set { this._worker = value; }
        }

        /// <summary>
        /// Makes an arbitrary Twitter API call and handles common errors.
        /// </summary>
        /// <param name="url">the stub url of the API, excluding query parameters</param>
        /// <param name="method">the HTTP method to use, such as GET or POST</param>
        /// <param name="addAuthorization">indictes if an Authorization header be added to the request</param>
        /// <param name="builder">the OAuthBuilder to use to get query parameters or Authorization header information</param>
        /// <returns>the HttpWebResponse for the API call</returns>
        /// <remarks>This method also handles retrying, where appropriate.</remarks>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        private HttpWebResponse ApiCallWithRetry(string url, string method, bool addAuthorization, OAuthBuilder builder) {
            // Stays null until a request succeeds; a response that arrives is returned open and
            // must be closed by the caller.
            HttpWebResponse retval = null;
            
            // if we know this one will fail because we're over the API limit and we're
            // going to retry it anyway, just wait until the API limit is likely to reset
            if (_remainingApiCalls <= 0 && _retryCount > 1) {
                // Example: a reset recorded at 10:00 leads to a wait until 10:02; if that time has
                // already passed, WaitFor returns at once.
                DateTime waitUntil = _nextReset.AddMinutes(ResetExtraMinsShort);
                WaitFor(waitUntil);
            }
            
            Exception lastError = null;     // we'll rethrow this once we run out of retries
            // Each pass rebuilds and resends the whole request; success breaks out, and a
            // WebException is either retried after a wait or ends the loop.
            for (int i = 0; i < _retryCount; i++) {
                try {
                    // Cleared at the start of each attempt, so a retry that succeeds returns
                    // normally even after earlier failures.
                    lastError = null;

                    // Re-encoded on each attempt; for GET the string becomes the query string, and
                    // for POST it becomes the form body.
                    string nonOAuthParameters = builder.EncodeNonOAuthParameters();
                    // Example: for GET, url becomes "url?cursor=-1&…"; for POST, the URL stays
                    // bare and the parameters travel in the body.
                    string queryUrl = (method == "GET") ? string.Format(CultureInfo.InvariantCulture, "{0}?{1}", url, nonOAuthParameters) : url;
                    // The header is signed again on every attempt rather than reusing a header,
                    // and it uses the current AccessToken and AccessTokenSecret values.
                    string authHeader = addAuthorization ? builder.GetSignedHeader(this._consumerKey, this._consumerSecret, this.AccessToken, this.AccessTokenSecret, TwitterClient.OAuthRealm) : null;
                    HttpWebRequest request = CreateHttpWebRequest(queryUrl, method, authHeader);

                    // The body has to be written before GetResponse; the form content type is set
                    // only for POST.
                    if (method == "POST")
                        AddPostToRequest(nonOAuthParameters, ref request);

                    // HttpWebRequest throws a WebException for non-success HTTP statuses, which
                    // sends failures into the catch below. Exceptions of any other type are not
                    // caught and leave the method at once.
                    retval = (HttpWebResponse)request.GetResponse();

                    try {
                        // These headers are read from every successful response, so the wait logic
                        // always uses the most recent quota. A missing or non-numeric header
                        // throws and is caught below.
                        _remainingApiCalls = int.Parse(retval.Headers[XRateLimitRemaining], CultureInfo.InvariantCulture);
                        // The reset header holds seconds since the Unix epoch in UTC; adding it to
                        // the epoch and converting to local time makes it comparable with
                        // DateTime.Now in the wait logic.
                        _nextReset = (new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddSeconds(Convert.ToDouble(retval.Headers[XRateLimitReset], CultureInfo.InvariantCulture)).ToLocalTime();
                    } catch {
                        // ignore parsing errors for now, assume we have "enough" API calls left and continue...
                        _remainingApiCalls = RemainingApiCallsDefault;
                        // The fallback treats the quota as available and the reset as now, so no
                        // pre-call wait happens next time.
                        _nextReset = DateTime.Now;
                    }

                    // Success: the loop ends with lastError null, and the open response is
                    // returned.
                    break;
                } catch (WebException wex) {
                    // failure
                    lastError = wex;

                    // Unused stands for "no HTTP response"; the switch below treats it as not
                    // worth retrying.
                    HttpStatusCode hsc = HttpStatusCode.Unused;     // "Unused" is used to represent an unknown - i.e. no web response obtained
                    string responseText = null;
                    // Disposing the error response releases its connection; its body text is kept
                    // only for the log line.
                    using (HttpWebResponse hwsr = wex.Response as HttpWebResponse) {
                        if (hwsr != null) {
                            hsc = hwsr.StatusCode;
                            using (var stream = hwsr.GetResponseStream()) {
                                if (stream != null) {
                                    using (StreamReader sr = new StreamReader(stream)) {
                                        responseText = sr.ReadToEnd();
                                    }
                                }
                            }
                        } else {
                            // With no response (for example, a name resolution failure or a
                            // timeout), this text replaces the body in the log.
                            responseText = "Failed to get HttpWebResponse - status is Unknown";
                        }
                    }

                    // Attempts are logged 1-based: the second of three attempts logs "2/3",
                    // followed by the body text and the exception.
                    Log(string.Format(CultureInfo.CurrentCulture, "TwitterClient: API call attempt {0}/{1} failed: {2} - {3}", i + 1, this._retryCount, responseText, wex));

                    // if it was an authorized or other error we don't want to waste the user's
                    // time by trying again - it'll never work, so bail out
                    if (i < this._retryCount - 1) {
                        // The wait-or-stop decision applies only when another attempt remains;
                        // after the last attempt the loop just ends and lastError is thrown.
                        bool retry = true;
                        switch (hsc) {
                            // 401, 403, 404, 406 and "no response" stop the retries at once,
                            // because repeating the same request would give the same result.
                            case HttpStatusCode.Unauthorized:
                            case HttpStatusCode.Forbidden:
                            case HttpStatusCode.NotFound:
                            case HttpStatusCode.Unused:         // an unknown error, display to user
                            case HttpStatusCode.NotAcceptable:
                                Log(string.Format(CultureInfo.CurrentCulture, "TwitterClient: API call won't retry ({0})", hsc));
                                retry = false;
                                break;
                            // Any other status, such as 400, 500 or 503, waits for the rate-limit
                            // window and then tries again.
                            default:
                                // ok, it looks like we can retry now, so figure out when
                                // twitter will let us again - add a few minutes just to be safe and wait until then

                                // The documentation for account/rate_limit_status indicates we can get the reset time directly from that
                                // call: http://dev.twitter.com/doc/get/account/rate_limit_status.
                                // However the rate_limit_status call is itself rate limited, so it's not that useful and we don't
                                // want to make more calls. It does seem to be a non-hour-aligned time, see that page for some more info.

                                DateTime waitUntil = _nextReset.AddMinutes(ResetExtraMinsShort);
                                // Example: reset at 10:00, now 10:05, padded time 10:02 is past,
                                // so the wait runs until 10:25 instead.
                                if (DateTime.Now >= waitUntil)
                                    waitUntil = DateTime.Now.AddMinutes(ResetExtraMinsLong);

                                // The wait blocks the calling thread but can be cancelled through
                                // the worker.
                                WaitFor(waitUntil);
                                break;
                        }
                        // A non-retryable status leaves the loop with lastError still set.
                        if (!retry)
                            break;
                    }
                }
            }

            // Example: with RetryCount 3 and three 503 replies, the client waits twice and then
            // throws the third WebException.
            if (lastError != null)
                throw lastError;

            // Reached only after a successful attempt, with retval holding the open response.
            return retval;
        }

        /// <summary>
        /// Blocks until the given local time, polling for cancellation; if the time has already
        /// passed it returns without logging.
        /// </summary>
        private void WaitFor(DateTime waitUntil) {
            if (DateTime.Now < waitUntil) {
                // The target time is logged once, in short form, so a host can tell the user how
                // long the pause will last.
                this.Log(string.Format(CultureInfo.CurrentCulture, "TwitterClient: Twitter API call limit reached, waiting until {0} to retry", waitUntil.ToShortTimeString()));
                while (DateTime.Now < waitUntil) {
                    // Sleeping in 250 ms steps lets a cancellation request take effect within
                    // about a quarter of a second.
                    Thread.Sleep(250);
                    if (_worker != null && _worker.CancellationPending) {
                        this.Log("TwitterClient: Cancel requested, aborting");
                        // Cancelling during a wait surfaces as the same TwitterClientException the
                        // paging loops use.
                        throw new TwitterClientException(Resources.TwitterErrorUserCancel);
                    }
                }
            }
        }

        /// <summary>
        /// Convenience method to log messages.
        /// </summary>
        /// <param name="message">the message to log</param>
        private void Log(string message) {
            // Handlers run synchronously on the calling thread, so when a BackgroundWorker drives
            // the client they run on the worker thread. With no subscribers, messages are dropped.
            if (TwitterClientMessage != null)
                TwitterClientMessage(this, new TwitterClientMessageEventArgs(message));
        }

        private static void AddPostToRequest(string postData, ref HttpWebRequest request) {
            // ContentLength has to count UTF-8 bytes, not characters: "é" is one character but two
            // bytes.
            byte[] postDataBytes = Encoding.UTF8.GetBytes(postData);
            // Both headers are set before GetRequestStream, because HttpWebRequest does not allow
            // header changes once the request stream has been opened.
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = postDataBytes.Length;

            // Disposing the stream finishes the body; GetResponse can then be called on the
            // request.
            using (Stream stream = request.GetRequestStream()) {
                stream.Write(postDataBytes, 0, postDataBytes.Length);
            }
        }

        /// <summary>
        /// Parses form-encoded text such as "a=1&amp;b=2" into a StringDictionary; its keys are
        /// case-insensitive, and an empty or null input gives an empty dictionary.
        /// </summary>
        private static StringDictionary CrackResponse(string response) {

            StringDictionary dict = new StringDictionary();

            if (!string.IsNullOrEmpty(response)) {
                // Empty segments are dropped, so "a=1&&b=2" still gives two parameters.
                string[] parameters = response.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                // Splitting non-empty text like "&&" with RemoveEmptyEntries yields no parts; the
                // whole text is then tried as a single pair, and it is dropped below.
                if (parameters == null || parameters.Length == 0)
                    parameters = new string[] { response };
                char[] keyValueDelim = new char[] { '=' };

                foreach (string parameter in parameters) {
                    // Only exact pairs are kept: "a=b" is kept, while "a=" (one part) and "a=b=c"
                    // (three parts) are skipped.
                    string[] pair = parameter.Split(keyValueDelim, StringSplitOptions.RemoveEmptyEntries);
                    if (pair != null && pair.Length == 2) {
                        // StringDictionary.Add throws on a repeated key, so a response listing the
                        // same key twice fails the whole parse.
                        dict.Add(pair[0], pair[1]);
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// Builds a request with the method, user agent and optional Authorization header; the
        /// body, if any, is added separately by AddPostToRequest.
        /// </summary>
        private HttpWebRequest CreateHttpWebRequest(string url, string method, string authorization) {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // Turns off the Expect: 100-continue handshake, so a POST body is sent without waiting
            // for an interim reply. The setting belongs to the shared ServicePoint, so it applies
            // to other requests to the same host too.
            request.ServicePoint.Expect100Continue = false;
            request.UserAgent = this._userAgent;
            // A null or empty value, as with an unauthenticated call, adds no Authorization
            // header.
            if (!string.IsNullOrEmpty(authorization))
                request.Headers.Add(TwitterClient.AuthorizationHeader, authorization);

            return request;
        }

        /// <summary>
        /// Streams status XML into TwitterStatus objects and returns the next and previous cursors.
        /// With statusFirst, one record is emitted per &lt;/status&gt; and a nested &lt;user&gt;
        /// marks user fields. Without it, one record is emitted per &lt;/user&gt; and a nested
        /// &lt;status&gt; marks status fields. Callers in this class pass false.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static List<TwitterStatus> ParseStatusList(string xml, bool statusFirst, out long nextCursor, out long previousCursor) {
            // Cursors default to 0, which the paging loops treat as "no more pages" when the XML
            // has no cursor elements.
            nextCursor = 0L;
            previousCursor = 0L;

            // Empty text returns null rather than an empty list; the callers use either one to
            // stop paging.
            if (string.IsNullOrEmpty(xml))
                return null;

            // May come back empty if no record-closing tag is seen.
            List<TwitterStatus> results = new List<TwitterStatus>();

            // used to track whether an <id> belongs to the <user> or the <status> part
            bool isUser = !statusFirst;

            // mapping xml to status properties
            bool isPlaceElement = false;
            // These locals collect the fields of the record being read; they are reset at each
            // record start tag and read when the matching end tag arrives.
            ulong id = 0UL;
            string sId = null;
            ulong parsedId = 0UL;
            string name = null;
            string screenName = null;
            string description = null;
            string location = null;
            string imageUrl = null;
            string userUrl = null;
            bool isProtected = false;
            int followersCount = 0;
            System.DateTime createdAt = DateTime.MinValue;
            ulong idStatus = 0UL;
            string text = null;
            string source = null;
            bool truncated = false;
            ulong inReplyTo = 0UL;
            ulong inReplyToUser = 0UL;
            bool favorited = false;
            // Tracked outside the reader so the finally block can dispose it if creating the
            // reader fails.
            StringReader sr = null;

            try {
                // Comments, processing instructions and whitespace are skipped, so Read visits
                // only elements and text.
                XmlReaderSettings xmlSettings = new XmlReaderSettings();
                xmlSettings.CheckCharacters = true;
                // CloseInput makes disposing the XmlReader also close the StringReader.
                xmlSettings.CloseInput = true;
                xmlSettings.ConformanceLevel = ConformanceLevel.Document;
                xmlSettings.IgnoreComments = true;
                xmlSettings.IgnoreProcessingInstructions = true;
                xmlSettings.IgnoreWhitespace = true;

                sr = new StringReader(xml);
                using (XmlReader reader = XmlReader.Create(sr, xmlSettings)) {
                    // Every node, start or end tag, reaches the switch by name. Malformed XML
                    // throws an XmlException out of the method, because only individual field
                    // conversions are caught.
                    while (reader.Read()) {
                        switch (reader.Name) {
                            // Cursor elements are read only on their start tag; the end tag hits
                            // continue and is skipped.
                            case "next_cursor":
                                if (!reader.IsStartElement())
                                    continue;
                                try {
                                    // A non-numeric or empty cursor becomes 0, which stops paging
                                    // in the callers.
                                    nextCursor = Convert.ToInt64(reader.ReadString(), CultureInfo.InvariantCulture);
                                } catch {
                                    // just ignore if we can't convert, probably empty
                                    nextCursor = 0L;
                                }
                                break;
                            case "previous_cursor":
                                if (!reader.IsStartElement())
                                    continue;
                                try {
                                    previousCursor = Convert.ToInt64(reader.ReadString(), CultureInfo.InvariantCulture);
                                } catch {
                                    // just ignore if we can't convert, probably empty
                                    previousCursor = 0L;
                                }
                                break;
                            // True between <place> and </place>, so the id, name and url elements
                            // of a place do not overwrite the user's fields.
                            case "place":
                                isPlaceElement = reader.IsStartElement();
                                break;
                            // In status-first mode, <status> resets all fields and </status> emits
                            // a record; in user-first mode, it only flips isUser so that ids
                            // inside it go to idStatus.
                            case "status":
                                if (statusFirst) {
                                    if (reader.IsStartElement()) {
                                        // reset values that are made up from the xml so we don't get stale values
                                        parsedId = 0UL;
                                        id = 0UL;
                                        name = null;
                                        screenName = null;
                                        description = null;
                                        location = null;
                                        imageUrl = null;
                                        userUrl = null;
                                        isProtected = false;
                                        followersCount = 0;
                                        createdAt = DateTime.MinValue;
                                        idStatus = 0UL;
                                        text = null;
                                        source = null;
                                        truncated = false;
                                        inReplyTo = 0UL;
                                        inReplyToUser = 0UL;
                                        favorited = false;
                                    } else {
                                        // the </status> end tag - we need to create the object
                                        results.Add(new TwitterStatus(createdAt, idStatus, text, source, truncated, inReplyTo, inReplyToUser, favorited,
                                            new TwitterUser(id, name, screenName, description, location, imageUrl, userUrl, isProtected, followersCount, null)));
                                    }
                                } else {
                                    // Entering <status> makes isUser false, so the status id is
                                    // stored as idStatus; leaving it restores user mode.
                                    isUser = !reader.IsStartElement();
                                }
                                break;
                            case "user":
                                if (statusFirst) {
                                    // In status-first mode, the nested <user> only marks which id
                                    // field receives the values.
                                    isUser = reader.IsStartElement();
                                } else {
                                    // In user-first mode, each <user> begins a new record, and its
                                    // end tag emits the TwitterStatus that wraps it.
                                    if (reader.IsStartElement()) {
                                        // reset values that are made up from the xml so we don't get stale values
                                        id = 0UL;
                                        name = null;
                                        screenName = null;
                                        description = null;
                                        location = null;
                                        imageUrl = null;
                                        userUrl = null;
                                        isProtected = false;
                                        followersCount = 0;
                                        createdAt = DateTime.MinValue;
                                        idStatus = 0UL;
                                        text = null;
                                        source = null;
                                        truncated = false;
                                        inReplyTo = 0UL;
                                        inReplyToUser = 0UL;
                                        favorited = false;
                                    } else {
                                        // the </user> end tag - we need to create the object
                                        results.Add(new TwitterStatus(createdAt, idStatus, text, source, truncated, inReplyTo, inReplyToUser, favorited,
                                            new TwitterUser(id, name, screenName, description, location, imageUrl, userUrl, isProtected, followersCount, null)));
                                    }
                                }
                                break;
                            // created_at exists in both user and status; whichever appears later
                            // in the record overwrites the earlier one.
                            case "created_at":      // <status> and <user>
                                try {
                                    string createdAtString = reader.ReadString();
                                    // Twitter returns: "Tue Apr 07 22:52:51 +0000 2009"  but host apps might expect a different culture, so we need to convert
                                    createdAt = DateTime.ParseExact(createdAtString, "ddd MMM dd HH:mm:ss zzzzz yyyy", CultureInfo.InvariantCulture);
                                } catch {
                                    // just ignore if we can't convert, probably empty
                                    createdAt = DateTime.MinValue;
                                }
                                break;
                            // The same tag appears in user, status and place; place ids are
                            // skipped, and isUser decides whether the value becomes the user id or
                            // the status id.
                            case "id":              // <status> and <user>
                                if (isPlaceElement)
                                    break;
                                try {
                                    sId = reader.ReadString();
                                    parsedId = Convert.ToUInt64(sId, CultureInfo.InvariantCulture);
                                } catch {
                                    // just ignore if we can't convert, probably empty
                                    parsedId = 0UL;
                                }
                                // An unparseable id becomes 0 in whichever field is active at the
                                // time.
                                if (isUser)
                                    id = parsedId;
                                else
                                    idStatus = parsedId;
                                break;
                            case "text":            // <status>
                                try {
                                    // HTML entities are decoded, so "&amp;" in tweet text becomes
                                    // "&".
                                    text = System.Web.HttpUtility.HtmlDecode(reader.ReadString());
                                } catch {
                                    // just ignore if we can't convert, probably empty
                                    text = string.Empty;
                                }
                                break;
                            case "source":          // <status>
                                // The source is kept as returned, without decoding.
                                source = reader.ReadString();
                                break;
                            case "truncated":       // <status>
                                try {
                                    // Convert.ToBoolean accepts "true" or "false" in any case;
                                    // anything else falls back to false.
                                    truncated = Convert.ToBoolean(reader.ReadString(), CultureInfo.InvariantCulture);
                                } catch {
                                    truncated = false;
                                }
                                break;
                            case "in_reply_to_status_id":       // <status>
                                // A self-closing element leaves the reset value 0 in place,
                                // meaning "not a reply".
                                if (reader.IsEmptyElement)
                                    break;
                                try {
                                    sId = reader.ReadString();
                                    // An empty value also leaves the field at 0.
                                    if (!string.IsNullOrEmpty(sId))
                                        inReplyTo = Convert.ToUInt64(sId, CultureInfo.InvariantCulture);
                                } catch {
                                    inReplyTo = 0UL;
                                }
                                break;
                            case "in_reply_to_user_id":       // <status>
                                // Same handling as the reply-to status id: an empty element means
                                // no reply target.
                                if (reader.IsEmptyElement)
                                    break;
                                try {
                                    sId = reader.ReadString();
                                    if (!string.IsNullOrEmpty(sId))
                                        inReplyToUser = Convert.ToUInt64(sId, CultureInfo.InvariantCulture);
                                } catch {
                                    // just ignore if we can't convert, probably empty
                                    inReplyToUser = 0UL;
                                }
                                break;
                            case "favorited":       // <status>
                                try {
                                    // Anything unparseable is treated as not favorited.
                                    favorited = Convert.ToBoolean(reader.ReadString(), CultureInfo.InvariantCulture);
                                } catch {
                                    favorited = false;
                                }
                                break;
                            case "name":            // <user>
                                // Place names and empty elements are skipped, so the user's name
                                // is not replaced.
                                if (isPlaceElement || reader.IsEmptyElement)
                                    break;
                                name = reader.ReadString();
                                break;
                            case "screen_name":     // <user>
                                // The screen name is read without decoding and without an
                                // emptiness check.
                                screenName = reader.ReadString();
                                break;
                            case "description":     // <user>
                                if (reader.IsEmptyElement)
                                    break;
                                // Descriptions and locations are HTML-decoded like tweet text;
                                // empty elements keep the reset null.
                                description = System.Web.HttpUtility.HtmlDecode(reader.ReadString());
                                break;
                            case "location":        // <user>
                                if (reader.IsEmptyElement)
                                    break;
                                location = System.Web.HttpUtility.HtmlDecode(reader.ReadString());
                                break;
                            case "profile_image_url":   // <user>
                                if (reader.IsEmptyElement)
                                    break;
                                // The image URL is stored as raw text, or stays null if the
                                // element is empty.
                                imageUrl = reader.ReadString();
                                break;
                            case "url":             // <user>
                                // A place's url is skipped so that it does not overwrite the
                                // user's url.
                                if (isPlaceElement || reader.IsEmptyElement)
                                    break;
                                userUrl = reader.ReadString();
                                break;
                            case "protected":       // <user>
                                try {
                                    // Unparseable values mean "not protected".
                                    isProtected = Convert.ToBoolean(reader.ReadString(), CultureInfo.InvariantCulture);
                                } catch {
                                    isProtected = false;
                                }
                                break;
                            case "followers_count": // <user>
                                try {
                                    // A value that is not an Int32 becomes 0.
                                    followersCount = Convert.ToInt32(reader.ReadString(), CultureInfo.InvariantCulture);
                                } catch {
                                    followersCount = 0;
                                }
                                break;
                        }
                    }
                }
                // The reader has already closed the StringReader through CloseInput, so clearing
                // the reference prevents a second dispose in finally.
                sr = null;
            } finally {
                // This runs only when an exception occurred before the reader took ownership of
                // the StringReader.
                if (sr != null)
                    sr.Dispose();
            }

            // Records come back in document order; the cursors have already been written to the
            // out parameters.
            return results;
        }
    }
}
