using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
	/// <summary>
	/// Sends order actions to the gateway no faster than the limits allow: at most
	/// limitPerSession actions, and limitPerAccount actions of one account, within any interval
	/// of limitInterval milliseconds. Actions over the limit wait, in order, until the oldest
	/// send leaves the interval. A limit of zero or less is no limit.
	/// </summary>
	internal sealed class OrderActionQueue
	{
		private readonly Guid _timerKey = Guid.NewGuid();
		private readonly ISharedTimer<Guid> _timer;
		private readonly ILogger _logger;
		private readonly IGatewaySession _gatewaySession;
		private readonly Func<int> _getTickCount;
		private readonly int _limitPerSession;
		private readonly int _limitPerAccount;
		private readonly int _limitInterval;

		/// <summary>
		/// Tick and account of each send still inside the interval, oldest first.
		/// </summary>
		private readonly LinkedList<KeyValuePair<int, int>> _sent = new LinkedList<KeyValuePair<int, int>>();
		private readonly LinkedList<GatewayOrderActionMessage> _waiting = new LinkedList<GatewayOrderActionMessage>();
		private bool _timerArmed;

		public OrderActionQueue(ISharedTimer<Guid> timer, ILogger logger, IGatewaySession gatewaySession, Func<int> getTickCount,
			int limitPerSession, int limitPerAccount, int limitInterval)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(timer, "timer");
			QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
			QUAREVIAUtils.VerifyArgumentNotNull(gatewaySession, "gatewaySession");
			QUAREVIAUtils.VerifyArgumentNotNull(getTickCount, "getTickCount");

			_timer = timer;
			_logger = logger;
			_gatewaySession = gatewaySession;
			_getTickCount = getTickCount;
			_limitPerSession = limitPerSession;
			_limitPerAccount = limitPerAccount;
			_limitInterval = limitInterval;
		}

		public void Send(GatewayOrderActionMessage message)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(message, "message");

			_waiting.AddLast(message);
			sendWaiting();
		}

		private void sendWaiting()
		{
			int now = _getTickCount();
			// Tick counts wrap around; differences stay right as long as the interval is short.
			while (_sent.Count > 0 && now - _sent.First.Value.Key >= _limitInterval)
				_sent.RemoveFirst();

			// Actions go in the order they came; one that must wait holds back those behind it.
			while (_waiting.Count > 0)
			{
				var message = _waiting.First.Value;
				if (!canSend(message.AccountId))
					break;

				_waiting.RemoveFirst();
				_sent.AddLast(new KeyValuePair<int, int>(now, message.AccountId));
				_gatewaySession.SendMessageToGateway(message);
			}

			if (_waiting.Count > 0 && !_timerArmed && _sent.Count > 0)
			{
				int wait = Math.Max(0, _limitInterval - (now - _sent.First.Value.Key));
				_logger.Debug(string.Format("OrderActionQueue: {0} order action(s) wait {1} ms for the action limits", _waiting.Count, wait));
				_timerArmed = true;
				_timer.AddCallback(_timerKey, state => { _timerArmed = false; sendWaiting(); }, null, TimeSpan.FromMilliseconds(wait));
			}
		}

		private bool canSend(int accountId)
		{
			if (_limitPerSession > 0 && _sent.Count >= _limitPerSession)
				return false;
			return _limitPerAccount <= 0 || _sent.Count(item => item.Value == accountId) < _limitPerAccount;
		}
	}
}
