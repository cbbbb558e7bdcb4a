using System;
using VeltaLia.Cbi;

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Strategy parameters that can be optimized are marked
	/// with the StrategyAttribute.
	/// </summary>
    /// <demo />
    /// <scope>Strategy</scope>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class StrategyAttribute : Attribute
    {
        /// <summary>
        /// Without explicit bounds the allowed range spans all doubles.
        /// </summary>
        private double maxValue = double.MaxValue;
        private double minValue = double.MinValue;
        private string name = "";
        
        /// <summary>
		/// maximum value for property
		/// </summary>
        public double MaxValue
        {
            get { return this.maxValue; }
        }

        /// <summary>
		/// minimum value for property 
		/// </summary>
        public double MinValue
        {
            get { return this.minValue; }
        }

        /// <summary>
		/// name of the property
		/// </summary> 
        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Constructor for creating an instance of the StrategyAttribute class. Refer to the attribute list above for more details.
        /// </summary>
        /// <param name="name">Refer to the attribute list above for more details.</param>
        public StrategyAttribute(string name) 
        {
            this.name = name;
        }

        /// <summary>
		/// constructs a strategy attribute object
		/// </summary>  
        public StrategyAttribute(string name, double minValue, double maxValue) 
        {
            // Bounds are stored as given. Nothing checks that minValue is not above maxValue.
            this.maxValue = maxValue;	
            this.minValue = minValue;	
            this.name = name;
        }

    }
}
