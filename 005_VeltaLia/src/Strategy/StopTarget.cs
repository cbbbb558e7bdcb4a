/*
 * Holds the settings of one stop or target order that is tied to the entry signal name in
 * FromEntry. StopTargetCollection finds and removes entries by matching Type and FromEntry
 * together.
 */
namespace VeltaLia.Strategy
{
	/// <summary>
	/// When a stop or target order is submitted, an instance of StopTarget is added to StopTargetCollection
	/// </summary>
	internal class StopTarget
	{
		private double currency;
		private string fromEntry;
		private CalculationMode mode;
		private bool simulated;
		private StopTargetType type;
		private double value;
		
		public double Currency
		{
			get { return currency; }
			set { currency = value; }
		}
		
		public string FromEntry
		{
			// FromEntry has no setter, so after construction only Type can change the pair that
			// lookups match on.
			get { return fromEntry; }
		}
		
		public CalculationMode Mode
		{
			get { return mode; }
			set { mode = value; }
		}
		
		public bool Simulated
		{
			get { return simulated; }
			set { simulated = value; }
		}
		
		internal StopTarget(StopTargetType type, string fromEntry, CalculationMode mode, double value, double currency, bool simulated)
		{
			this.currency = currency;
			this.fromEntry = fromEntry;
			this.mode = mode;
			this.simulated = simulated;
			this.type = type;
			this.value = value;
		}
		
		public StopTargetType Type
		{
			get { return type; }
			set { type = value; }
		}
		
		public double Value
		{
			get { return value; }
			set { this.value = value; }
		}
	}
}
