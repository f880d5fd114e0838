/*
 * Holds one Twitter user's profile as a read-only object. The constructor stores each argument in
 * a private field, and each property returns its field unchanged. No member of the class assigns
 * the fields after construction, so the values stay as given.
 */
namespace Renterix.Utils.Twitter
{
    public class TwitterUser
    {
        /// <summary>
        /// Nothing is checked here, so null strings or a negative follower count are stored as
        /// passed. Several string parameters sit next to each other, so passing name and screenName
        /// in swapped order still compiles.
        /// </summary>
        public TwitterUser(ulong id, string name, string screenName, string description, string location, string profileImageUrl,
            string url, bool isProtected, int followersCount, TwitterStatus status)
        {
            _id = id;
            _name = name;
            _screenName = screenName;
            _description = description;
            _location = location;
            _profileImageUrl = profileImageUrl;
            _url = url;
            _isProtected = isProtected;
            _followersCount = followersCount;
            _status = status;
        }

        #region Props

        private ulong _id;
        public ulong Id
        {
            get { return _id; }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
        }

        private string _screenName;
        public string ScreenName
        {
            get { return _screenName; }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
        }

        private string _location;
        public string Location
        {
            get { return _location; }
        }

        private string _profileImageUrl;
        public string ProfileImageUrl
        {
            get { return _profileImageUrl; }
        }

        private string _url;
        public string Url
        {
            get { return _url; }
        }

        private bool _isProtected;
        public bool IsProtected
        {
            get { return _isProtected; }
        }

        private int _followersCount;
        public int FollowersCount
        {
            get { return _followersCount; }
        }

        /// <summary>
        /// This field has no access modifier, so it is private by default, like the fields declared
        /// above it.
        /// </summary>
        TwitterStatus _status;
        public TwitterStatus Status
        {
            get { return _status; }
        }

        #endregion
    }
}
