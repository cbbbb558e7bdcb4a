using System.ComponentModel;

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Represents the types of quantities that can be used
	/// </summary>
	[TypeConverter(typeof(QuantityTypeConverter))]
	public enum QuantityType
	{
		/// <summary>
		/// Indicates that the quantity should be calculated based upon the account size
		/// </summary>
		AccountSize = 0,
		
		/// <summary>
		/// Indicates that default quantity should be used
		/// </summary>
		DefaultQuantity,
		
		/// <summary>
		/// Indicates that the quantity will be specified by the strategy
		/// </summary>
		Strategy
	}
}
