/*
 * Protobuf contract for one packet: DataType marks it as an open, close or data packet, and
 * Contents holds its byte payload.
 */
using ProtoBuf;

namespace Systems.Online.Common.Messages.DataPacket
{
    [ProtoContract]
    public struct DataPacketMessage
    {
        public enum PacketType
        {
            Open,
            Close,
            Data,
        }

        [ProtoMember(1)]
        public PacketType       DataType;

        // utf8 string
        [ProtoMember(2)]
        public byte[]           Contents;
    }
}
