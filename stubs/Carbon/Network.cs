// Stand-in for the game engine's network layer (Carbon.Network).
using System;

namespace Carbon.Network
{
    /// <summary>
    /// A player's 64-bit network ID; two IDs are equal when their values are.
    /// </summary>
    public struct NetworkPlayerID : IEquatable<NetworkPlayerID>
    {
        public ulong ID { get; }

        public NetworkPlayerID(ulong id)
        {
            ID = id;
        }

        public bool Equals(NetworkPlayerID other)
        {
            return ID == other.ID;
        }

        public override bool Equals(object obj)
        {
            return obj is NetworkPlayerID other && Equals(other);
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        public static bool operator ==(NetworkPlayerID left, NetworkPlayerID right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(NetworkPlayerID left, NetworkPlayerID right)
        {
            return !left.Equals(right);
        }
    }
}
