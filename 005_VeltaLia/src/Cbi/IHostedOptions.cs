/*
 * Settings for a hosted connection: user credentials, compression and legacy-API switches, a
 * RithmicConnection choice, several named endpoint strings, and address-and-port pairs for broker,
 * domain, license and logger servers.
 */
namespace VeltaLia.Cbi
{
    public interface IHostedOptions
    {
        string AdmPoint { get; set; }
        string BrokerServerAddress { get; set; }
        /// <summary>
        /// Each server kind has a second address and port under the 2-suffixed names, set
        /// independently of the first pair.
        /// </summary>
        string BrokerServerAddress2 { get; set; }
        int BrokerServerPort { get; set; }
        int BrokerServerPort2 { get; set; }
        bool Compressed { get; set; }
        string DomainName { get; set; }
        string DomainServerAddress { get; set; }
        string DomainServerAddress2 { get; set; }
        int DomainServerPort { get; set; }
        int DomainServerPort2 { get; set; }
        string IHPoint { get; set; }
        bool LegacyApi { get; set; }
        string LicenseServerAddress { get; set; }
        string LicenseServerAddress2 { get; set; }
        int LicenseServerPort { get; set; }
        int LicenseServerPort2 { get; set; }
        string LoggerServerAddress { get; set; }
        string LoggerServerAddress2 { get; set; }
        int LoggerServerPort { get; set; }
        int LoggerServerPort2 { get; set; }
        string MDPoint { get; set; }
        string Password { get; set; }
        RithmicConnection RithmicConnection { get; set; }
        string TSPoint { get; set; }
        string User { get; set; }
    }
}
