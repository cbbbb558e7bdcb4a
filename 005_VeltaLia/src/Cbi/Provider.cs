namespace VeltaLia.Cbi
{
	/// <summary>
	/// Data provider or broker.
	/// </summary>
	public enum Provider
	{
		InteractiveBrokers,
		MBTrading,
		Patsystems,
        Replay,
        TrackData,
		Dtn,
		ESignal,
		Yahoo,
		CyberTrader,
		Photon,
		TradingTechnologies,
		Simulator,
        External,
        Hosted,
        Gain,
        FFastFill,
        RolfeAndNolan,
        OpenTick,
        Tda,
        Collective2,
        /// <summary>
        /// Provider1 to Provider40 take values 20 to 59, and Unknown is pinned at 99. All other
        /// values are implicit, so inserting a member mid-list shifts every later value.
        /// </summary>
        Provider1,
        Provider2,
        Provider3,
        Provider4,
        Provider5,
        Provider6,
        Provider7,
        Provider8,
        Provider9,
        Provider10,
        Provider11,
        Provider12,
        Provider13,
        Provider14,
        Provider15,
        Provider16,
        Provider17,
        Provider18,
        Provider19,
        Provider20,
        Provider21,
        Provider22,
        Provider23,
        Provider24,
        Provider25,
        Provider26,
        Provider27,
        Provider28,
        Provider29,
        Provider30,
        Provider31,
        Provider32,
        Provider33,
        Provider34,
        Provider35,
        Provider36,
        Provider37,
        Provider38,
        Provider39,
        Provider40,
        /// <summary>
        /// A currency broker that trades in lots of 10000 (QuantityUpDown's step); value 60, after
        /// the numbered slots, so no stored value moves.
        /// </summary>
        Eoption,
        Unknown = 99
	}
}
