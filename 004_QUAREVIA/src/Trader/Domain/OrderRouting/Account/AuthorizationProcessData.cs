namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
	/// <summary>
	/// A newly authorized account waiting for its two kinds of enablements (trading interface,
	/// order and instrument) before it is initialized.
	/// </summary>
	internal sealed class AuthorizationProcessData
	{
		public AuthorizationProcessData(IAccountInternal account)
		{
			Account = account;
		}

		public IAccountInternal Account { get; private set; }

		public bool IsTradingInterfaceEnablementsReceived { get; private set; }

		public bool IsOrderInstrumentEnablementsReceived { get; private set; }

		public bool AreAllEnablementsReceived
		{
			get { return IsTradingInterfaceEnablementsReceived && IsOrderInstrumentEnablementsReceived; }
		}

		public void SetTradingInterfaceEnablementsReceived()
		{
			IsTradingInterfaceEnablementsReceived = true;
		}

		public void SetOrderInstrumentEnablementsReceived()
		{
			IsOrderInstrumentEnablementsReceived = true;
		}
	}
}
