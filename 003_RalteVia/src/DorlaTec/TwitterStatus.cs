/*
 * Holds one status as an immutable value: the constructor fills every field once, and read-only
 * properties expose them. Statuses sort newest first, because CompareTo negates the comparison of
 * creation times.
 */
using System;
using Renterix.Utils.Twitter;

namespace DorlaTec {
	public class TwitterStatus : IComparable<TwitterStatus> {

		private DateTime _createdAt;
		private ulong _id;
		private string _text;
		private string _source;
		private bool _truncated;
		private ulong _inReplyToStatusId;
		private ulong _inReplyToUserId;
		private bool _favorited;
		private TwitterUser _user;

		public TwitterStatus(DateTime createdAt, ulong id, string text, string source, bool truncated, ulong inReplyToStatusId, ulong inReplyToUserId, bool favorited, TwitterUser user) {
			_createdAt=createdAt;
			_id=id;
			_text=text;
			_source=source;
			_truncated=truncated;
			_inReplyToStatusId=inReplyToStatusId;
			_inReplyToUserId=inReplyToUserId;
			_favorited=favorited;
			_user=user;
		}

		public DateTime CreatedAt {
			get { return _createdAt; }
		}

		public ulong Id {
			get { return _id; }
		}

		public string Text {
			get { return _text; }
		}

		public string Source {
			get { return _source; }
		}

		public bool Truncated {
			get { return _truncated; }
		}

		public ulong InReplyToStatusId {
			get { return _inReplyToStatusId; }
		}

		public ulong InReplyToUserId {
			get { return _inReplyToUserId; }
		}

		public bool Favorited {
			get { return _favorited; }
		}

		public TwitterUser User {
			get { return _user; }
		}
		#region IComparable<TwitterStatus> Members

		public int CompareTo(TwitterStatus other) {
			// Negating DateTime.CompareTo reverses the order, so a status created later compares
			// as smaller and List.Sort places it first. other must not be null, since
			// other.CreatedAt is read without a check.
			return -CreatedAt.CompareTo(other.CreatedAt);
		}

		#endregion
	}
}
