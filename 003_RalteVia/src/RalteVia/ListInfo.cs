/*
 * Holds a list's name, id and remove-exception flag in settable auto-properties.
 */
namespace RalteVia {
	public class ListInfo {
		public string ListName { get; set; }
		public string ListId { get; set; }
		public bool ListIsRemoveException { get; set; }

		/// <summary>
		/// Returns only ListName, so an instance displays as its name, which is null if none was
		/// given.
		/// </summary>
		public override string ToString() {
			return ListName;
		}

		public ListInfo(string listName, string listId, bool listIsRemoveException) {
			this.ListName = listName;
			this.ListId = listId;
			this.ListIsRemoveException = listIsRemoveException;
		}
	}
}
