/*
 * Connection settings for this account kind: user, password and pin code, name, lot size, mode,
 * provider, and a historical-data-server switch.
 */
namespace VeltaLia.Cbi
{
    public interface IFxcmOptions
    {
        int LotSize { get; set; }
        Mode Mode { get; set; }
        string Name { get; set; }
        string Password { get; set; }
        string PinCode { get; set; }
        Provider Provider { get; set; }
        string User { get; set; }
        bool UseHistoricalDataServers { get; set; }
    }
}
