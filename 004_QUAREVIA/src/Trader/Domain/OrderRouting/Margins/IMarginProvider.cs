/*
 * Declares the margin provider: per-account margin info looked up by id, requests for many
 * accounts with currency rates or for one account, removal, and an event carrying an int when new
 * margin info is created. The internal interface adds the full collection plus the component,
 * environment change and margin data listener roles that order routing uses.
 */
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Currency;
using QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
	/// <summary>
	/// Margin data of the authorized accounts.
	/// </summary>
	[ComponentName("MarginProvider")]
	public interface IMarginProvider
	{
		IMarginInfo GetMarginInfoByAccountId(int accountId);
		/// <summary>
		/// The currency rates are passed along with the accounts in the same request.
		/// </summary>
		void RequestMarginInfo(IEnumerable<IAccount> accountIdList, ICurrencyRates currencyRates);
		void RemoveMarginInfo(IAccount account);
		void RequestMarginInfoForAccount(IAccount account);
		event Action<int> NewMarginInfoCreated;
	}

	/// <summary>
	/// What the order routing components call on the margin provider besides IMarginProvider.
	/// </summary>
	internal interface IMarginProviderInternal : IMarginProvider, IRunnableComponent, IEnvironmentChangeProcessor, IMarginDataListener
	{
		/// <summary>
		/// Available only inside order routing through the internal interface.
		/// </summary>
		IEnumerable<IMarginInfo> GetMarginInfoCollection();
	}
}
