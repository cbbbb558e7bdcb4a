/*
 * Payload encodings. Undefined is -1, so the next three count on from 0: LegacyPacket 0,
 * PackedBinary 1, TcpServPacket 2; 3 is unused.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Communication
{
    using System;

    public enum PayloadDataType
    {
        Undefined = -1,
        LegacyPacket,
        PackedBinary,
        TcpServPacket,
        String = 4,
        IHEPacket = 5
    }
}
