/*
 * Pairs a username with an id as a mutable record that implements IHasUsernameAndId.
 */
namespace RalteVia {
	public class AccountInfo : IHasUsernameAndId {
		private string _username;
		private string _id;

		public string Username {
			get { return _username; }
			set { _username = value; }
		}

		public string Id {
			get { return _id; }
			set { _id = value; }
		}

		public AccountInfo(string username, string id) {
			_username = username;
			_id = id;
		}
	}
}
