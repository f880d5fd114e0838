/*
 * Contract for objects with a settable username and id, implemented by AccountInfo and
 * RemoveCandidate.
 */
namespace RalteVia {
	public interface IHasUsernameAndId {
		string Username { get; set; }
		string Id { get; set; }
	}
}
