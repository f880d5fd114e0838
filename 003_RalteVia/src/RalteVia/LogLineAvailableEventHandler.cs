/*
 * Signature for events that deliver a log line through LogLineEventArgs.
 */
namespace RalteVia {
	public delegate void LogLineAvailableEventHandler(object sender, LogLineEventArgs e);
}
