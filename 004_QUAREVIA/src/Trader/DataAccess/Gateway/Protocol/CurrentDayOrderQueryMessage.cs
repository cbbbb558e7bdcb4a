/*
 * Builds a gateway query for the current day's orders, filtered by order state and by either a set
 * of account ids or all accounts. The two filter setters keep those choices exclusive. CreateDoc
 * turns the chosen filter into a GatewayQueryCurrentDayOrder before the base class builds the
 * document.
 */
using System.Collections.Generic;
using System.Globalization;


namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    public sealed class CurrentDayOrderQueryMessage : C2SQueryMessage
    {
        public List<int> AccountIds { get; private set; }

        public bool IsAllAccountsRequested { get; private set; }

        /// <summary>
        /// Defaults to live orders unless the second constructor or a caller sets another filter.
        /// </summary>
        public GatewayOrderStatusSimpleFilter State = GatewayOrderStatusSimpleFilter.Live;

        public CurrentDayOrderQueryMessage()
        {
            AccountIds = new List<int>();
        }

        public CurrentDayOrderQueryMessage(List<int> accounts, GatewayOrderStatusSimpleFilter state)
        {
            // Keeps the caller's list itself, so later changes to that list are seen here.
            AccountIds = accounts;
            State = state;
        }

        public void SetAccountIdFilter(int accountId)
        {
            // Throws if an account is already present or all accounts were requested, so this
            // setter adds at most one id.
            if (AccountIds.Count > 0)
            {
                throw new System.ArgumentException("Only one account could be specified.");
            }
            if (IsAllAccountsRequested)
            {
                throw new System.ArgumentException("AllAccounts filtering already set.");
            }
            AccountIds.Add(accountId);
        }

        public void SetAllAccountsFilter()
        {
            if (AccountIds.Count > 0)
            {
                throw new System.ArgumentException("Single account filter already applied to CurrentDayOrderQueryMessage. Cant apply AllAccounts");
            }
            IsAllAccountsRequested = true;
        }

        protected override GatewayXmlRoot CreateDoc()
        {
			// With all accounts requested the message carries no account ids; otherwise at least
			// one id is required.
			if (!IsAllAccountsRequested)
			{
				if (AccountIds.Count == 0)
				{
					throw new System.ArgumentException("At least one account Id must be specified in OrderQueryMessage!");
				}
				GatewayAccountId[] gaids = new GatewayAccountId[AccountIds.Count];
				for (int i = 0; i < gaids.Length; i++)
				{
					// The invariant culture keeps an id such as 12345 as plain digits whatever the
					// machine's culture.
					gaids[i] = new GatewayAccountId() { Value = AccountIds[i].ToString(CultureInfo.InvariantCulture) };
				}
				_rawMessage = new GatewayQueryCurrentDayOrder
								{
									Filter = State,
									AccountIds = gaids
								};
			}
			else
			{
				_rawMessage = new GatewayQueryCurrentDayOrder
								{
									Filter = State
								};
			}

			return base.CreateDoc();
		}
    }
}
