/*
 * Licensable features; the first eleven take implicit values 0 to 10, then Server is pinned at 12
 * and each later member counts up from it, ending at 20.
 */
namespace VeltaLia.Cbi
{
	public enum LicensedFeature
	{
		AutomatedTrading,
		Charting,
		LiveTrading,
		SuperDom,
		SuperDomRoyalties,
		TrackExecutions,
		ChartTrader,
		BasicEntry,
		AdvancedStrategyManagement,
		AccountGroups,
		DataConnection,
        Server = 12,
        Beta,
        LicenseManagement,
        CreditManagement,
        SystemDevelopment,
        DirectEdition,
        OnlyStandardNinjaScriptAllowed,
        RiskManagement,
        DemoConnectionsOnly
	}
}
