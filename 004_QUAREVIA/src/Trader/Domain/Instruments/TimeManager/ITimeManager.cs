/*
 * Declares the time manager's contract: callers read the UTC time, reset the manager, and
 * subscribe to UTC server time changes, which arrive as a DateTime.
 */
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Events;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using System.Collections.Generic;
using System.Globalization;
using System;

namespace QUAREVIA.Trader.Domain.Instruments.TimeManager
{
	/// <summary>
	/// The contract of TimeManagerImpl, as its callers use it.
	/// </summary>
	[QUAREVIA.Trader.Core.ComponentFramework.ComponentName("TimeManager")]
	public interface ITimeManager
	{
		event Action<DateTime> UtcServerTimeChanged;
		DateTime GetUtcTime();
		void Reset();
	}
}
