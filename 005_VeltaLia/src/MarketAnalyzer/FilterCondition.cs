namespace VeltaLia.MarketAnalyzer
{
    #region Using declarations
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Xml.Serialization;
    using VeltaLia.Cbi;
	using VeltaLia.Gui.Design;
	#endregion

	/// <summary>
	/// A definition for the filter condition used by the Market Analyzer.
	/// </summary>
	[Description("Filer condition.")]
    [TypeConverter(typeof(FilterConditionConverter))]
	public class FilterCondition : ICloneable
	{
        #region ICloneable Members

        /// <summary>
		/// Creates a copy of this condition.
		/// </summary>
		/// <returns>The cloned condition.</returns>
		public object Clone()
		{
			// This is a shallow copy of the two values. Both are value types, so the clone is
			// independent of the original.
			return new FilterCondition{Condition = Condition, Value = Value};
		}

        #endregion

        /// <summary>
		/// Sets the condition.
		/// </summary>
		[Category("General"), VeltaLia.Gui.Design.DisplayName("Condition"), Description("Condition.")]
		public Condition Condition
		{
			get {return condition;}
			set {condition = value;}
		}

        /// <summary>
        /// Returns a string that represents the current FilterCondition.
        /// </summary>
        public override string ToString()
        {
        	// This is the text shown in the grid editor, for example "Hide row if value" followed
        	// by the converted Condition and the number. A row is hidden when its value matches
        	// the condition.
        	return "Hide row if value " + TypeDescriptor.GetConverter(Condition).ConvertTo(Condition, typeof(string)) + " " + Value;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        [Category("General"), VeltaLia.Gui.Design.DisplayName("Value"), Description("Value.")]
        public double Value
        {
            get { return val; }
            set { val = value; }
        }

        private Condition condition;
        private double val;
	}
}
