/*
 * Network settings of a connection: endpoint, multicast address and protocol kind.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    using System.Net;

    public interface IIPConnectionData
    {
        IPEndPoint AddressAndPort { get; }
        IPAddress MulticastIP { get; }
        ConnectionProtocolType Protocol { get; }
    }
}
