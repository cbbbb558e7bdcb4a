/*
 * Hands out the next packet buffer and its length; the bool tells whether a packet was returned.
 */
namespace QUAREVIA.Market.Service.QPAdapterContract.PacketProvider
{
    public interface IPacketProvider
    {
        bool GetPacket(out byte[] packet, out int length);
    }
}
