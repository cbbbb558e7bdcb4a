namespace QUAREVIA.Trader.Domain.Instruments.Units
{
	/// <summary>
	/// Provides data about lots and units.
	/// </summary>
	public sealed class UnitItem
	{
		/// <summary>
		/// Gets a commodity.
		/// </summary>
		public string Commodity { get; private set; }

		/// <summary>
		/// Gets a lots in unit.
		/// </summary>
		public int? LotsInUnit { get; private set; }

		/// <summary>
		/// Gets the commodity with prefix.
		/// For example, it this property can return strings like "qbHO" and commodity will be return string like "HO".
		/// </summary>
		public string CommodityWithPrefix { get; private set; }

		/// <summary>
		/// lotsInUnit may be null when the unit size is not known.
		/// </summary>
		public UnitItem(int? lotsInUnit, string commodity, string commodityWithPrefix)
		{
			this.LotsInUnit = lotsInUnit;
			this.Commodity = commodity;
			this.CommodityWithPrefix = commodityWithPrefix;
		}
	}
}
