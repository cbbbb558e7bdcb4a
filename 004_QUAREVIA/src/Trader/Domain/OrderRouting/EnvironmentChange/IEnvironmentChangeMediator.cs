using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange
{
	/// <summary>
	/// The contract of EnvironmentChangeMediatorImpl, as its callers use it.
	/// </summary>
	public interface IEnvironmentChangeMediator : IRunnableComponent
	{
		/// <summary>
		/// Milliseconds during which environment changes are merged before they are handed on.
		/// </summary>
		int AggregateTimeout { get; set; }
	}
}
