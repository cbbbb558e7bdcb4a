using System;
using System.Diagnostics;
using System.Xml.Serialization;
using VeltaLia.Data;
using VeltaLia.Gui;
using MarketDataType = VeltaLia.Data.MarketDataType;

namespace VeltaLia.Cbi
{
	/// <summary>
	/// This event argument is used when executions are processed
	/// </summary>
	public class ExecutionUpdateEventArgs : NTEventArgs
	{
		private Account		account;
		private Exchange	exchange;
		internal Execution	execution;
		private string		executionId;
		private Instrument	instrument;
		private MarketPosition marketPosition;
		private double		price;
		private Operation	operation;
		private string		orderId;
		private int			quantity;
		private bool		sod;
		private DateTime	time;
		
		/// <summary>
		/// Gets the account where an execution was processed on.
		/// </summary>
		public Account Account
		{
			get{return account;}
		}

		/// <summary>
		/// Returns the class id of the object.
		/// </summary>
		///
		/// <value>Returns ClassId.ExecutionUpdateEventArgs</value>
		public override ClassId ClassId { get { return ClassId.ExecutionUpdateEventArgs; }}

		/// <summary>
		/// The exchange where an execution was executed on.
		/// </summary>
		public Exchange Exchange
		{
			get{return exchange;}
		}
		
		/// <summary>
		/// Gets a reference to the internal execution object
		/// </summary>
		public Execution Execution
		{
			get{return execution;}
		}
			
		/// <summary>
		/// The unique id of the execution
		/// </summary>
		public string ExecutionId
		{
			get{return executionId;}
		}

		/// <summary>
		/// The instrument being executed.  Always check if this is null.
		/// </summary>
		public Instrument Instrument
		{
			get{return instrument;}
		}

		/// <summary>
		/// Both values stay at 1.0 unless the instrument is a currency. ToString prints them only
		/// when they differ from 1.
		/// </summary>
		private double multiplier = 1.0;
		private double rate = 1.0;

		
		public ExecutionUpdateEventArgs(Connection currentConnection, ErrorCode errorCode, 
			string nativeError, Operation operation, string executionId, Account account, 
			Instrument instrument, Exchange exchange, DateTime time, MarketPosition marketPosition, 
			string orderId, int quantity, double price, bool sod)
			: base(currentConnection, errorCode, nativeError)
		{
			this.account			= account;
			this.exchange			= exchange;
			this.executionId		= executionId;
			this.instrument			= instrument;
			this.marketPosition		= marketPosition;
			this.operation		 	= operation;
			this.orderId			= orderId;
			this.price			 	= price;
			this.quantity		 	= quantity;
			this.sod				= sod;
			this.time			 	= time;

			// some connections don't have the instrument initially, so this needs to be skipped
			if (operation != Operation.Remove && instrument != null)
			{
				// if this is a forex instrument need to set the multiplier
				if (instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
				{	
					// CFD currency instruments keep the default multiplier of 1.0 and only pick up
					// a conversion rate below.
					if (!instrument.MasterInstrument.IsCfd)
					{
						// The Gain connection derives the multiplier from its lot size relative to
						// the point value. Every other connection uses the global sub-pip setting
						// instead.
						if (account.Connection.Options.Provider == Provider.Gain)
							multiplier = ((GainOptions)account.Connection.Options).LotSize / instrument.MasterInstrument.PointValue;
						else if (Cbi.MasterInstrument.SubPipSupport == SubPipSupport.TenthPip)
							multiplier = Instrument.MasterInstrument.TickSize;
						else if (Cbi.MasterInstrument.SubPipSupport == SubPipSupport.HalfPip)
							multiplier = Instrument.MasterInstrument.TickSize / 5;
						else
							multiplier = Instrument.MasterInstrument.TickSize / 10;
					}
			
					// This check runs only after account.Connection has already been dereferenced
					// for the non-CFD case. A null account therefore fails above before reaching
					// it.
					if (account != null && account.Connection != null)
					{
						// The rate is looked up from Last market data at construction, so it
						// reflects the rate when the event was built, not when it is processed.
						rate = Connection.GetConversionRate(instrument, MarketDataType.Last);
					}
				}
			}
		}

		
		/// <summary>
		/// Gets the market position of an execution reported by the plugin.
		/// </summary>
		public MarketPosition MarketPosition
		{
			get{return marketPosition;}
		}

		public double Multiplier
		{
			get{return multiplier;}
		}

		/// <summary>
		/// Gets the operation type of an execution reported by the plugin.
		/// </summary>
		public Operation Operation
		{
			get{return operation;}
		}

		/// <summary>
		/// OrderId received with the execution.
		/// </summary>
		public string OrderId
		{
			get{return orderId;}
		}
		
		/// <summary>
		/// Gets the price of an execution reported by the plugin.
		/// </summary>
		public double Price
		{
			get{return price;}
		}

		/// <summary>
		/// The trace line dereferences account.Connection, so a null account or connection fails
		/// here while order tracing is on.
		/// </summary>
		protected internal override void Process()
		{
			if (Globals.TraceSwitch.Order)
				Trace.WriteLine("(" + account.Connection.Name + ") Cbi.ExecutionEventArgs.Process: " + ToString());
			
			if (account.executionUpdateEventHandler != null)
				account.executionUpdateEventHandler(account, this);
		}
		
		/// <summary>
		/// Gets the quantity of an execution reported by the plugin.
		/// </summary>
		public int Quantity
		{
			get{return quantity;}
		}

		public double Rate
		{
			get{return rate;}
		}
		
		/// <summary>
		/// Gets a value indicating if this execution event is received at start of subscription.
		/// </summary>
		public bool Sod
		{
			get{return sod;}
		}
		
		/// <summary>
		/// Gets the time of an execution reported by the plugin.
		/// </summary>
		public DateTime Time
		{
			get{return time;}
		}

        /// <summary>
		/// Converts an execution event argument into a simple reporting string
		/// </summary>
		public override string ToString()
		{
			// This dereferences account without a null check. An event built with a null
			// instrument prints an empty instrument name.
			return
			"Execution='"			+ executionId +
			"' Instrument='"		+ (instrument != null ? instrument.FullName : string.Empty) +
			"' Account='"			+ account.Name +
			"' Exchange="			+ exchange +
			" Price="				+ price +
			" Quantity="			+ Gui.Globals.FormatQuantity(quantity, false) +
			" Market position="		+ marketPosition +
			" Operation="			+ operation +
			" Order='"				+ orderId +
			"' Time='"				+ time + 
			"'"						+ (multiplier != 1 ? " Multiplier=" + multiplier : string.Empty) +
			(rate != 1 ? " Rate=" + rate : string.Empty);
		}
	}
}
