/*
 * Logs a session out through the authentication service and makes the caller wait. ExecuteAsync
 * starts the base asynchronous run, then blocks up to five seconds until ExecuteCommand finishes,
 * whether it succeeds or fails. The web call runs while holding a lock on the service proxy
 * component, and the returned status is logged when the command completes.
 */
using System;
using System.Threading;
using QUAREVIA.Trader.Core.AsyncCommand;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
	internal sealed class LogoutCommand : AuthServiceAsyncCommand<RequestStatus>
	{
		private static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(5);

		private readonly uint _clientROMNumber;
		private readonly byte[] _sessionInfo;
		private readonly ManualResetEvent _executedEvt = new ManualResetEvent(false);
		private readonly IAuthServiceProxyHolder _proxyHolder;

		public LogoutCommand(uint clientROMNumber, byte[] sessionInfo, IAuthServiceProxyHolder proxyHolder)
			: base(proxyHolder.ProxyExecutionStrategy, "LogOut")
		{
			_clientROMNumber = clientROMNumber;
			_sessionInfo = sessionInfo;
			_proxyHolder = proxyHolder;
		}

		public override void ExecuteAsync()
		{
			base.ExecuteAsync();
			// Returns once the event is set or the timeout passes; the result of the wait is
			// ignored.
			_executedEvt.WaitOne(TIMEOUT, false);
		}

		protected override RequestStatus ExecuteWebMethod()
		{
			// Session info is masked in the log; only the command name and client number appear.
			AuthServiceErrorLoggingUtility.LogWebMethodCall(string.Format("{0}({1},*****)", CommandName, _clientROMNumber), ExecutionUrl);
			return ComponentHome<IAuthServiceProxy>.GetComponent().LogOut(_clientROMNumber, _sessionInfo);
		}

		protected override RequestStatus ExecuteCommand()
		{
			IProxyExecutionStrategy strategy = _proxyHolder.ProxyExecutionStrategy;
			lock (ComponentHome<IAuthServiceProxy>.GetComponent())
			{
				try
				{
					ExecutionUrl = strategy.CurrentUrl;
					return ExecuteWebMethod();
				} catch (Exception ex)
				{
					// The failure is logged and rethrown, and the finally block still sets the
					// event so the waiting caller is released.
					AuthServiceErrorLoggingUtility.HandleCommandExecutionException(ex, strategy.CurrentUrl, 1, this);
					throw;
				} finally
				{
					_executedEvt.Set();
				}
			}
		}

		protected override void ProcessCommandResult(CommandCompletedEventArgs args)
		{
			AuthServiceErrorLoggingUtility.LogRequestStatus(CommandName, ExecutionUrl, args.CommandResult);
		}
	}
}
