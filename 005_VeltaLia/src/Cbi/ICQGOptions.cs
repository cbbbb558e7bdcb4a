/*
 * Connection settings: user and password, a list of Fcms, mode, provider, and index-data and
 * native OCO switches.
 */
namespace VeltaLia.Cbi
{
    public interface ICQGOptions
    {
        string[] Fcms { get; set; }
        bool IncludeIndexData { get; set; }
        Mode Mode { get; set; }

        string Password { get; set; }
        Provider Provider { get; set; }
        bool UseNativeOcoOrders { get; set; }
        string User { get; set; }
    }
}
