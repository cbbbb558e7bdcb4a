/*
 * Carries one position change for an account: instrument, market position, quantity, average
 * price, currency and operation, plus the error code and native error text kept by the base class.
 * Process writes a trace line when order tracing is on. It then passes this object to the
 * account's position update handler, with the account as sender.
 */
using System.Diagnostics;

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Summary description for PositionUpdateEventArgs.
	/// </summary>
	public class PositionUpdateEventArgs : NTEventArgs
	{
		private Account				account;
		private double				avgPrice;
		private Currency			currency;
		private Instrument			instrument;
		private MarketPosition		marketPosition;
		private int					quantity;
		/// <summary>
		/// The constructor does not set this field, so it stays null until the Position property or
		/// code in this assembly assigns it.
		/// </summary>
		internal Position			position;
		private Operation			operation;

		public Account Account			{ get { return account; } set { account = value; } }
		public double AvgPrice			{ get { return avgPrice; } set { avgPrice = value; } }           
		public override ClassId ClassId	{ get { return Cbi.ClassId.PositionUpdateEventArgs; } }
		public Currency Currency		{ get { return currency; } set { currency = value; } }
		public MarketPosition MarketPosition { get { return marketPosition; } set { marketPosition = value; } }
		public Operation Operation		{ get { return operation; } set { operation = value; } }
		public Position Position		{ get { return position; } set { position = value; } }
		public int Quantity				{ get { return quantity; } set { quantity = value; } }
		public Instrument Instrument	{ get { return instrument; } set { instrument = value; } }

		/// <summary>
		/// Account must be non-null here, because both the trace line and the handler check
		/// dereference it.
		/// </summary>
		protected internal override void Process()
		{
			if (Cbi.Globals.TraceSwitch.Order)
				Trace.WriteLine("(" + this.Account.Connection.Name + ") Cbi.PositionUpdateEventArgs.Process: " + ToString());

			// When no handler is attached, the update is dropped silently.
			if (account.positionUpdateEventHandler != null)
				account.positionUpdateEventHandler(account, this);
		}

		/// <summary>
		/// The connection becomes the event sender, and nativeError passes through the base
		/// property, which keeps at most its first 200 characters.
		/// </summary>
		public PositionUpdateEventArgs(Connection currentConnection, ErrorCode errorCode, string nativeError, Operation operation,
			Account account, Instrument instrument, MarketPosition marketPosition, int quantity, Currency currency, double avgPrice)
			: base(currentConnection, errorCode, nativeError)
		{
			this.account			= account;
			this.avgPrice			= avgPrice;
			this.currency			= currency;
			this.instrument			= instrument;
			this.marketPosition		= marketPosition;
			this.operation			= operation;
			this.quantity			= quantity;
		}

		public override string ToString()
		{
			// A null instrument or account prints as (null), so tracing a partly filled update
			// does not throw.
			return "Instrument='" + (Instrument == null ? "(null)" : Instrument.FullName) + "' Account='" + (Account == null ? "(null)" : Account.Name) +
				"' Avg price=" + avgPrice + " Quantity=" + VeltaLia.Gui.Globals.FormatQuantity(quantity, false) +
				" Market position=" + marketPosition + " Operation=" + operation + " Currency=" + currency;
		}
	}
}
