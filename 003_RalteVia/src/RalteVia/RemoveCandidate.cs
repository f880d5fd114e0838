/*
 * Records an account queued for unfollowing, with the time it was queued and whether the user has
 * authorized the removal. Candidates sort oldest first by that time, through both the generic and
 * the non-generic CompareTo.
 */
using System;

namespace RalteVia {
	public class RemoveCandidate : IHasUsernameAndId, IComparable<RemoveCandidate>, IComparable {
		private string _username;
		private DateTime _added;
		private bool _userAuthorized;
		private string _id;

		/// <summary>
		/// Stamps the current local time as Added and leaves the candidate unauthorized.
		/// </summary>
		public RemoveCandidate(string username, string id)
			: this(username, DateTime.Now, false, id) {
		}

		public RemoveCandidate(string username, DateTime added, bool userAuthorized, string id) {
			_username = username;
			_added = added;
			_userAuthorized = userAuthorized;
			_id = id;
		}

		public string Username {
			get { return _username; }
			set { _username = value; }
		}

		public string Id {
			get { return _id; }
			set { _id = value; }
		}

		public DateTime Added {
			get { return _added; }
		}

		public bool UserAuthorized {
			get { return _userAuthorized; }
			set { _userAuthorized = value; }
		}

		/// <summary>
		/// Falls back from username to id to a fixed label, skipping null or empty values.
		/// </summary>
		public override string ToString() {
			if (!String.IsNullOrEmpty(_username)) {
				return _username;
			}
			if (!String.IsNullOrEmpty(_id)) {
				return _id;
			}
			return "Unknown Twitter Account";
		}

		#region IComparable<RemoveCandidate> Members

		public int CompareTo(RemoveCandidate other) {
			// A null other, which includes any non-RemoveCandidate passed to the object overload,
			// makes this instance sort first.
			if (other == null) {
				return -1;
			}

			return this.Added.CompareTo(other.Added);
		}

		#endregion

		#region IComparable Members

		public int CompareTo(object obj) {
			return CompareTo(obj as RemoveCandidate);
		}

		#endregion
	}
}
