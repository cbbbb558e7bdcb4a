/*
 * Transport kinds numbered 0 to 7; API is 0 and the default.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    public enum ConnectionProtocolType
    {
        API,
        UDP_Multicast,
        UDP_Broadcast,
        TCP_Socket,
        Asynchronous,
        X_25,
        PGM_Multicast,
        NETS
    }
}
