/*
 * Wraps a few Twitter REST endpoints over HTTPS with WebClient and user credentials: reading a
 * user's timeline, reading followers and friends page by page, and following or unfollowing a
 * handle. Each read method downloads XML as a string and passes it to ParseStatusList.
 * ParseStatusList walks the XML with a forward-only XmlReader, collects fields into locals and
 * emits one TwitterStatus, with its TwitterUser, per record. Its statusFirst flag says which
 * element encloses a record: status for the timeline, user for follower and friend lists. Read
 * methods return null on any failure, write methods return false, and no state is kept between
 * calls.
 */
using System;
using System.Net;
using System.Text;
using System.Collections.Specialized;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Schema;
using System.IO;
using System.Web;
using System.Globalization;
using Renterix.Utils.Twitter;

namespace DorlaTec
{
    // http://apiwiki.twitter.com/REST+API+Documentation

    public class TwitterClient
    {
        private const int HourlyRequestLimit = 100;

        public TwitterClient()
        {
            
        }

        // count indicates how many statuses to return, sinceId indicates the complete timeline will be returned since the status with the id indicated,
        // zero or negative values are no-op
        // http://apiwiki.twitter.com/REST+API+Documentation#usertimeline
        public List<TwitterStatus> UserTimeline(string user, string password, int count, long sinceId)
        {
            List<TwitterStatus> statuses = null;
            // Each call builds its own WebClient with credentials, UTF-8 decoding and a user-agent
            // header, so separate calls share nothing.
            WebClient request = new WebClient();
            
            try
            {
                request.Credentials = new NetworkCredential(user, password);
                request.Encoding = Encoding.UTF8;
                request.Headers.Add("user-agent", "Renterix Twitter/0.1");
                
                // custom query string
                NameValueCollection qs = new NameValueCollection();
                // Example: count 20 and sinceId 0 add only count=20. With both at 0 the collection
                // stays empty, QueryString is left alone and the bare URL is requested.
                if (count > 0)
                {
                    qs.Add("count", count.ToString());
                }
                if (sinceId > 0)
                {
                    qs.Add("since_id", sinceId.ToString());

                }
                if (qs.Count > 0)
                    request.QueryString = qs;

                // Download the user timeline
                string result = request.DownloadString("https://twitter.com/statuses/user_timeline.xml");
                // statusFirst is true here because in timeline XML each status element encloses
                // its user.
                statuses = this.ParseStatusList(result, true);
            }
            catch (Exception ex)
            {
                // Null covers network, HTTP, malformed XML and unparsable id failures alike. It is
                // also returned for an empty body, because ParseStatusList gives null for empty
                // input.
                statuses = null;
            }

            return statuses;
        }

        public List<TwitterStatus> Followers(string user, string password)
        {
                       
            List<TwitterStatus> statuses = null;
            
            try
            {
                WebClient request = new WebClient();
                request.Credentials = new NetworkCredential(user, password);
                request.Encoding = Encoding.UTF8;
                request.Headers.Add("user-agent", "Renterix Twitter/0.1");

				// The first page is requested with no page parameter. statusFirst is false because
				// each user element encloses that user's latest status.
				string result = request.DownloadString("https://twitter.com/statuses/followers.xml");
                statuses = this.ParseStatusList(result, false);

                // handle paging for downloading more than 100 results
                int count = statuses.Count;
                int page = 1;
                // Paging stops at the first page with no records. Example: page 1 holds 100, page
                // 2 holds 100 and page 3 holds none, so three requests give 200 entries. If page 1
                // is already empty the loop never runs.
                while (count > 0)
                {
                    page++;
                    NameValueCollection qs = new NameValueCollection();
                    qs.Add("page", page.ToString());
                    // Only the query string is replaced on each pass, so the same WebClient keeps
                    // its credentials and headers for every page.
                    request.QueryString = qs;
                    result = request.DownloadString("https://twitter.com/statuses/followers.xml");

                    List<TwitterStatus> moreStatuses = this.ParseStatusList(result, false);
                    count = moreStatuses.Count;
                    // The empty last page is added too, which leaves the list unchanged.
                    statuses.AddRange(moreStatuses);
                }
            }
            catch (Exception ex)
            {
                // A failure on any page throws away the pages already collected, so the caller
                // gets null rather than a partial list.
                statuses = null;
            }       
            return statuses;
        }

        /// <summary>
        /// Same flow as Followers, step for step, but against the friends endpoint: a first request
        /// without a page, then pages 2, 3 and so on until one parses to no records. Any failure
        /// returns null.
        /// </summary>
        public List<TwitterStatus> Friends(string user, string password)
        {
                        List<TwitterStatus> statuses = null;
            
            try
            {
                WebClient request = new WebClient();
                request.Credentials = new NetworkCredential(user, password);
                request.Encoding = Encoding.UTF8;
                request.Headers.Add("user-agent", "Renterix Twitter/0.1");

				string result = request.DownloadString("https://twitter.com/statuses/friends.xml");
                statuses = this.ParseStatusList(result, false);

                // handle paging for downloading more than 100 results
                int count = statuses.Count;
                int page = 1;
                while (count > 0)
                {
                    page++;
                    NameValueCollection qs = new NameValueCollection();
                    qs.Add("page", page.ToString());
                    request.QueryString = qs;
                    result = request.DownloadString("https://twitter.com/statuses/friends.xml");

                    List<TwitterStatus> moreStatuses = this.ParseStatusList(result, false);
                    count = moreStatuses.Count;
                    statuses.AddRange(moreStatuses);
                }
            }
            catch (Exception ex)
            {
                statuses = null;
            }       
            return statuses;

        }

        public bool RemoveFriend(string username, string password, string handle)
        {          
            
            try
            {
                WebClient request = new WebClient();
                request.Credentials = new NetworkCredential(username, password);
                request.Encoding = Encoding.UTF8;
                request.Headers.Add("user-agent", "Renterix Twitter/0.1");   
    
                
                // The handle goes into the path as given. For example "bob" yields
                // .../friendships/destroy/bob.xml.
                string url = string.Format("https://twitter.com/friendships/destroy/{0}.xml", handle);
                // UploadString with an empty body sends a POST. Errors are swallowed and give
                // false, so the caller can tell whether the follow state changed.
                request.UploadString(url, string.Empty);
                // True means only that UploadString returned without throwing. The response body
                // is discarded and not checked.
                return true;
            }
            catch (Exception ex)
            {
                // reported as false
                return false;
            }
        }

        public bool AddFriend(string username, string password, string handle)
        {   
               
            
            try
            {
                WebClient request = new WebClient();
                request.Credentials = new NetworkCredential(username, password);
                request.Encoding = Encoding.UTF8;
                request.Headers.Add("user-agent", "Renterix Twitter/0.1");   
    
                
                // Built the same way as in RemoveFriend: "bob" yields
                // .../friendships/create/bob.xml. Success again means only that no exception was
                // thrown.
                string url = string.Format("https://twitter.com/friendships/create/{0}.xml", handle);
                // Sent as a POST with an empty body. Errors are swallowed here too and give
                // false.
                request.UploadString(url, string.Empty);
                return true;
            }
            catch (Exception ex)
            {
                // reported as false
                return false;
            }
        }

        /// <summary>
        /// Parses a Twitter status or user list into TwitterStatus objects in document order. Null
        /// or empty input returns null. Well-formed XML with no records returns an empty list. A
        /// malformed document throws an XmlException to the caller.
        /// </summary>
        private List<TwitterStatus> ParseStatusList(string xml, bool statusFirst)
        {
            if (string.IsNullOrEmpty(xml))
                return null;

            List<TwitterStatus> statuses = new List<TwitterStatus>();

            // CloseInput makes disposing the reader close the StringReader as well.
            // ConformanceLevel.Document requires a single root element, and any other shape
            // throws.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.CheckCharacters = true;
            settings.CloseInput = true;
            settings.ConformanceLevel = ConformanceLevel.Document;
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;
            settings.IgnoreWhitespace = true;

            StringReader sr = new StringReader(xml);   

            // Decides where an <id> is stored: true stores it as the user id, false as the status
            // id. With statusFirst it is true only between <user> and </user>. Otherwise it is
            // true from the start, false between <status> and </status> and true after each
            // </status>, so the first user's id is not taken for a status id.
            bool first = !statusFirst;

            // Scratch holder for each parsed id before the first flag decides whether it is a user
            // id or a status id.
            ulong statusId = 0;
            // Holds the raw created_at text only for the parse below.
            string createdAtString = null;
            ulong userId = 0;
            string userName = null;
            string userScreenname = null;
            string userDescription = null;
            string userLocation = null;
            string userProfileImageUrl = null;
            string userUrl = null;
            bool userProtected = false;
            int userFollowersCount = 0;
            
            // Per-record accumulators. They are reset when each record opens so that a field
            // missing from one record does not keep the previous record's value.
            DateTime createdAt = DateTime.MinValue;
            ulong id = 0;
            string text = null;
            string source = null;
            bool truncated = false;
            ulong inReplyToStatusId = 0;
            ulong inReplyToUserId = 0;
            bool favorited = false;
            
            using (XmlReader reader = XmlReader.Create(sr, settings))
            {
                // Dispatch is by element name only, at any depth. Only id and created_at consult
                // first; other names such as text or screen_name are assigned wherever they
                // appear.
                while (reader.Read())
                {
                    switch (reader.Name)
                    {
                        case "status":

                            if (statusFirst)
                            {
                                // IsStartElement is true on the opening tag. On the closing status
                                // tag it is false and the else branch emits the record.
                                if (reader.IsStartElement())
                                {
                                    userId = 0;
                                    userName = null;
                                    userScreenname = null;
                                    userDescription = null;
                                    userLocation = null;
                                    userProfileImageUrl = null;
                                    userUrl = null;
                                    userProtected = false;
                                    userFollowersCount = 0;

                                    createdAt = DateTime.MinValue;
                                    id = 0;
                                    text = null;
                                    source = null;
                                    truncated = false;
                                    inReplyToStatusId = 0;
                                    inReplyToUserId = 0;
                                    favorited = false;
                                }
                                else
                                {
                                    // Emitting at the closing tag of the enclosing element means
                                    // every nested user field has been read. The TwitterUser gets
                                    // null as its last argument.
                                    statuses.Add(new TwitterStatus(createdAt, id, text, source, truncated,
                                        inReplyToStatusId, inReplyToUserId, favorited,
                                        new TwitterUser(userId, userName, userScreenname,
                                            userDescription, userLocation, userProfileImageUrl,
                                            userUrl, userProtected, userFollowersCount,
                                            null)));
                                }
                            }
                            else
                            {
                                // In user lists the status element only switches first, so the
                                // nested status's id and created_at go to the status fields.
                                if (reader.IsStartElement())
                                    first = false;
                                else
                                    first = true;
                            }

                          
                            break;

                        case "user":

                            if (statusFirst)
                            {
                                if (reader.IsStartElement())
                                    first = true;
                                else
                                    first = false;
                            }
                            else
                            {
                                // Mirror of the timeline branch with the roles swapped: user opens
                                // and closes the record and resets every accumulator.
                                if (reader.IsStartElement())
                                {
                                    userId = 0;
                                    userName = null;
                                    userScreenname = null;
                                    userDescription = null;
                                    userLocation = null;
                                    userProfileImageUrl = null;
                                    userUrl = null;
                                    userProtected = false;
                                    userFollowersCount = 0;

                                    createdAt = DateTime.MinValue;
                                    id = 0;
                                    text = null;
                                    source = null;
                                    truncated = false;
                                    inReplyToStatusId = 0;
                                    inReplyToUserId = 0;
                                    favorited = false;
                                }
                                else
                                {
                                    statuses.Add(new TwitterStatus(createdAt, id, text, source, truncated,
                                        inReplyToStatusId, inReplyToUserId, favorited,
                                        new TwitterUser(userId, userName, userScreenname,
                                            userDescription, userLocation, userProfileImageUrl,
                                            userUrl, userProtected, userFollowersCount,
                                            null)));
                                }
                            }                            

                            break;

                        // created_at is routed by first, as id is: only the status's own date
                        // lands in createdAt, the date of its user is skipped.
                        case "created_at":
                            // While first is true the date belongs to the user and is skipped.
                            // createdAt keeps its current value, which is MinValue after a reset.
                            if (first)
                                break;
                            try
                            {
                                createdAtString = reader.ReadString();
                                // Invariant culture lets English day and month names parse
                                // whatever the thread culture is. Any text that does not match the
                                // pattern leaves createdAt at MinValue instead of failing the
                                // record.
                                createdAt = DateTime.ParseExact(createdAtString, "ddd MMM dd HH:mm:ss zzzzz yyyy", CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                createdAt = DateTime.MinValue;
                            }
                            break;

                        case "id":
                            // This conversion is not guarded. Empty or non-numeric id text throws
                            // out of the parser, and the public method then returns null for the
                            // whole list.
                            statusId = Convert.ToUInt64(reader.ReadString());
                            if (first)
                                userId = statusId;
                            else
                                id = statusId;                            

                            break;

                        case "text":
                            try
                            {
                                // XmlReader has already undone one level of entity escaping, and
                                // HtmlDecode undoes a second. For example, raw "&amp;amp;" becomes
                                // "&amp;" and then "&". Description and location get the same
                                // treatment; name, url and source do not.
                                text = HttpUtility.HtmlDecode(reader.ReadString());
                            }
                            catch
                            {
                                text = string.Empty;
                            }
                            break;

                        case "source":
                            source = reader.ReadString();
                            break;

                        case "truncated":
                            try
                            {
                                // Convert.ToBoolean accepts "true" or "false" in any letter case.
                                // Any other text throws and is read as false, and the same holds
                                // for favorited and protected.
                                truncated = Convert.ToBoolean(reader.ReadString());
                            }
                            catch
                            {
                                truncated = false;
                            }
                            break;

                        case "in_reply_to_status_id":
                            // An empty element is skipped, and empty text is ignored. Either way
                            // the value stays at 0 from the reset, so 0 means the status is not a
                            // reply.
                            if (!reader.IsEmptyElement)
                            {
                                try
                                {
                                    string itrsidString = reader.ReadString();
                                    if (itrsidString != string.Empty)
                                        inReplyToStatusId = Convert.ToUInt64(itrsidString);
                                }
                                catch
                                {
                                    inReplyToStatusId = 0;
                                }
                            }
                            break;

                        case "in_reply_to_user_id":
                            // Same rule as in_reply_to_status_id: an empty element or empty text
                            // leaves 0.
                            if (!reader.IsEmptyElement)
                            {
                                try
                                {
                                    string itruidString = reader.ReadString();
                                    if (itruidString != string.Empty)
                                        inReplyToUserId = Convert.ToUInt64(itruidString);
                                }
                                catch
                                {
                                    inReplyToUserId = 0;
                                }
                            }
                            break;

                        case "favorited":
                            try
                            {
                                favorited = Convert.ToBoolean(reader.ReadString());
                            }
                            catch
                            {
                                favorited = false;
                            }
                            break;

                        case "name":
                            // An empty element leaves the value null rather than an empty string.
                            // Description, location, profile image and url follow the same rule.
                            if (!reader.IsEmptyElement)
                                userName = reader.ReadString();
                            break;

                        case "screen_name":
                            // No empty-element check here, so an empty screen_name gives an empty
                            // string, since ReadString returns an empty string for an empty
                            // element.
                            userScreenname = reader.ReadString();
                            break;

                        case "description":
                            if (!reader.IsEmptyElement)
                                userDescription = HttpUtility.HtmlDecode(reader.ReadString());
                            break;

                        case "location":
                            if (!reader.IsEmptyElement)
                                userLocation = HttpUtility.HtmlDecode(reader.ReadString());
                            break;

                        case "profile_image_url":
                            if (!reader.IsEmptyElement)
                                userProfileImageUrl = reader.ReadString();
                            break;

                        case "url":
                            if (!reader.IsEmptyElement)
                                userUrl = reader.ReadString();
                            break;

                        case "protected":
                            try
                            {
                                userProtected = Convert.ToBoolean(reader.ReadString());
                            }
                            catch
                            {
                                userProtected = false;
                            }
                            break;

                        case "followers_count":
                            try
                            {
                                // Text outside the Int32 range throws and gives 0. For example
                                // "3000000000" overflows and is stored as 0, as is non-numeric
                                // text.
                                userFollowersCount = Convert.ToInt32(reader.ReadString());
                            }
                            catch
                            {
                                userFollowersCount = 0;
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
           
            // Records are emitted only at the closing tag of each enclosing element. A document
            // cut off inside a record therefore fails in the reader rather than yielding a partial
            // entry.
            return statuses;

        }

       


    }
}
