/*
 * Connection states, plus the delegate for connection status events.
 */
namespace VeltaLia.Cbi
{
	public enum ConnectionStatus
	{
		Disconnected,
		Connecting,
		ConnectionLost,
		Connected
	}

	public delegate void ConnectionStatusEventHandler(object sender, ConnectionStatusEventArgs e);
}
