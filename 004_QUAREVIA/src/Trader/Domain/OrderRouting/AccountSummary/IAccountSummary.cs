/*
 * Declares the per-currency account summary: its data, currency symbol and owning account, plus
 * change notification, a string identity and closing. AccountImpl calls
 * InstrumentPositionDataChanged with true for every summary whenever a position of the account
 * changes.
 */
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.Instruments.TimeManager;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.AccountSummary
{
	/// <summary>
	/// The contract of AccountSummaryImpl, as its callers use it.
	/// </summary>
	public interface IAccountSummary : INotificationProvider<IAccountSummary>, IIdentityProvider<string>, IClosable
	{
		AccountSummaryData Data { get; }
		string CurrencySymbol { get; }
		IAccount Account { get; }
		/// <summary>
		/// The flag tells whether the summary should raise its change event after taking in the
		/// position change.
		/// </summary>
		void InstrumentPositionDataChanged(bool shouldRaiseChangeEvent);
	}
}
