namespace VeltaLia.Teltabex
{
	#region Using declarations
	using System;
	using System.Diagnostics;
	using VeltaLia.Cbi;
	#endregion

	/// <summary>
	/// The trade channel's half of Callback: the only place tradeStatus is set.
	/// </summary>
	partial class Callback
	{
		/// <summary>
		/// A trade link lost while not disconnecting is raised as ConnectionLost, the price status
		/// passed through unchanged; a requested disconnect goes quietly to Disconnected.
		/// </summary>
		public void OnConnectionStatusChangedNow(object status)
		{
			try
			{
				if (Globals.TraceSwitch.Connect)
					Trace.WriteLine("(" + adapter.connection.Name + ") Teltabex.Callback.OnConnectionStatusChangedNow: " + (PFGTRADEAPI.teltabexConnectionState)status);

				if ((PFGTRADEAPI.teltabexConnectionState)status == PFGTRADEAPI.teltabexConnectionState.teltabexConnected)
				{
					tradeStatus = ConnectionStatus.Connected;
					EventuallyConnected();
				}
				else if (!adapter.disconnecting && adapter.connection.Status != ConnectionStatus.Connecting)
				{
					tradeStatus = ConnectionStatus.ConnectionLost;
					if (adapter.connection.Status != tradeStatus)
						adapter.connection.ProcessEventArgs(new ConnectionStatusEventArgs(adapter.connection, ErrorCode.NoError, string.Empty, tradeStatus, adapter.connection.PriceStatus));
				}
				else
					tradeStatus = ConnectionStatus.Disconnected;
			}
			catch (Exception exception)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Teltabex.Callback.OnConnectionStatusChangedNow: " + exception.Message, LogLevel.Error));
			}
		}
	}
}
