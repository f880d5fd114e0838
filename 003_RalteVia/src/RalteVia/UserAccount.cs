/*
 * Stores one account's settings: access tokens, auto-follow and auto-remove switches, limits,
 * Klout thresholds, exception lists, saved lists and the queue of remove candidates. Ids are added
 * to and removed from the queue by case-insensitive match, and an id already queued is not added
 * again. GetRemoveList and ToString both scan the queue for candidates queued longer than
 * RemoveAfterDays. Authorized ones are returned and unauthorized ones are counted as pending. The
 * collections are created in the constructor and exposed directly, so callers can edit them.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace RalteVia {
	public class UserAccount {
		private string _accessToken;
		private string _accessTokenSecret;
		private string _username;
		private string _password;
		private bool _autoFollow;
		private bool _autoRemove;
		private int _removeAfterDays;
		private List<AccountInfo> _autoFollowExceptions,
			_autoRemoveExceptions;
		private List<RemoveCandidate> _removeCandidates;
		private List<ListInfo> _lists;
		private int _followLimit;
		private int _removeLimit;
		private bool _idsUpgraded;
		private double _kloutFollowThreshold, _kloutRemoveThreshold;
		private bool _useKloutForFollow, _useKloutForRemove;

		/// <summary>
		/// Defaults: no credentials, both automations off, removal after 7 days, follow limit 200,
		/// remove limit 50, Klout unused, and both thresholds 10.0.
		/// </summary>
		public UserAccount()
			:
			this(null, null, null, false, false, 7, 200, 50, false, false, false, 10.0, 10.0) {
		}

		public UserAccount(string username, string accessToken, string accessTokenSecret, bool autoFollow, bool autoRemove, int removeAfterDays, int followLimit,
			int removeLimit, bool idsUpgraded, bool useKloutForFollow, bool useKloutForRemove, double kloutFollowThreshold, double kloutRemoveThreshold) {
			_username = username;
			_accessToken = accessToken;
			_accessTokenSecret = accessTokenSecret;
			_autoFollow = autoFollow;
			_autoRemove = autoRemove;
			_removeAfterDays = removeAfterDays;
			_followLimit = followLimit;
			_removeLimit = removeLimit;
			_idsUpgraded = idsUpgraded;
			_useKloutForFollow = useKloutForFollow;
			_useKloutForRemove = useKloutForRemove;
			_kloutFollowThreshold = kloutFollowThreshold;
			_kloutRemoveThreshold = kloutRemoveThreshold;
			// Every collection starts empty, and the collection properties have no setters, so
			// they never return null.
			_autoFollowExceptions = new List<AccountInfo>();
			_autoRemoveExceptions = new List<AccountInfo>();
			_removeCandidates = new List<RemoveCandidate>();
			_lists = new List<ListInfo>();
		}

		/// <summary>
		/// Removes only the first candidate whose Id matches, ignoring case. An unmatched id leaves
		/// the queue unchanged.
		/// </summary>
		public void RemoveUsernameFromRemoveList(string id) {
			RemoveCandidate remove = null;
			foreach (RemoveCandidate item in _removeCandidates) {
				if (String.Compare(id, item.Id, true) == 0) {
					remove = item;
					break;
				}
			}
			// Removal happens after the loop because changing a List while foreach enumerates it
			// throws.
			if (remove != null) {
				_removeCandidates.Remove(remove);
			}
		}
		/// <summary>
		/// Queues the id with a null username, the current time and no authorization, unless a
		/// case-insensitive match is already queued.
		/// </summary>
		public void AddUserNameToRemoveList(string id) {
			bool found = false;
			foreach (RemoveCandidate item in _removeCandidates) {
				if (String.Compare(id, item.Id, true) == 0) {
					found = true;
					break;
				}
			}
			if (!found) {
				_removeCandidates.Add(new RemoveCandidate(null, id));
			}
		}
		
		/// <summary>
		/// Returns the ids of authorized candidates whose wait has passed, and sets pendingAuth to
		/// the number still waiting for authorization. Example with RemoveAfterDays 7: an
		/// authorized candidate added 8 days ago is returned, an unauthorized one added 8 days ago
		/// adds 1 to pendingAuth, and one added 3 days ago is skipped.
		/// </summary>
		public StringCollection GetRemoveList(out int pendingAuth) {
			StringCollection removeList = new StringCollection();
			pendingAuth = 0;

			foreach (RemoveCandidate candidate in _removeCandidates) {
				if (candidate.Added.AddDays(_removeAfterDays) < DateTime.Now) {
					if (candidate.UserAuthorized) {
						removeList.Add(candidate.Id);
					} else {
						pendingAuth++;
					}
				}
			}
			return removeList;
		}

		/// <summary>
		/// Orders candidates by Added, oldest first, through RemoveCandidate.CompareTo.
		/// </summary>
		public void SortRemoveList() {
			_removeCandidates.Sort();
		}

		/// <summary>
		/// Repeats the pending count from GetRemoveList so the displayed name shows how many due
		/// unfollows await authorization. For example, username u with 2 pending gives "u (2
		/// unfollows require authorization)".
		/// </summary>
		public override string ToString() {
			if (String.IsNullOrEmpty(_username)) {
				return "New UserAccount";
			}
			int pending = 0;
			foreach (RemoveCandidate candidate in _removeCandidates) {
				if (candidate.Added.AddDays(_removeAfterDays) < DateTime.Now) {
					if (!candidate.UserAuthorized) {
						pending++;
					}
				}
			}
			if (pending > 0) {
				return String.Format("{0} ({1:n0} unfollows require authorization)", _username, pending);
			}
			return _username;
		}

		public string AccessToken {
			get { return _accessToken; }
			set { _accessToken = value; }
		}

		public string AccessTokenSecret {
			get { return _accessTokenSecret; }
			set { _accessTokenSecret = value; }
		}

		public string Username {
			get { return _username; }
			set { _username = value; }
		}

		[Obsolete("Use XAuth")]
		public string Password {
			get { return _password; }
			set { _password = value; }
		}

		public bool AutoFollow {
			get { return _autoFollow; }
			set { _autoFollow = value; }
		}

		public bool AutoRemove {
			get { return _autoRemove; }
			set { _autoRemove = value; }
		}

		public int RemoveAfterDays {
			get { return _removeAfterDays; }
			set { _removeAfterDays = value; }
		}

		public int FollowLimit {
			get { return _followLimit; }
			set { _followLimit = value; }
		}

		public int RemoveLimit {
			get { return _removeLimit; }
			set { _removeLimit = value; }
		}

		public List<AccountInfo> AutoFollowExceptions {
			get { return _autoFollowExceptions; }
		}

		public List<AccountInfo> AutoRemoveExceptions {
			get { return _autoRemoveExceptions; }
		}

		public List<RemoveCandidate> RemoveCandidates {
			get { return _removeCandidates; }
		}

		public List<ListInfo> Lists {
			get { return _lists; }
		}

		public bool IdsUpgraded {
			get { return _idsUpgraded; }
			set { _idsUpgraded = value; }
		}
		public bool UseKloutForFollow {
			get { return _useKloutForFollow; }
			set { _useKloutForFollow = value; }
		}
		public bool UseKloutForRemove {
			get { return _useKloutForRemove; }
			set { _useKloutForRemove = value; }
		}
		public double KloutFollowThreshold {
			get { return _kloutFollowThreshold; }
			set { _kloutFollowThreshold = value; }
		}
		public double KloutRemoveThreshold {
			get { return _kloutRemoveThreshold; }
			set { _kloutRemoveThreshold = value; }
		}
	}
}
