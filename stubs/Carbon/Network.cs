// Stand-in for the game engine's network layer (Carbon.Network): an in-memory network on which
// several players of one process each run their own transport, with no sockets. Message objects
// cross it as they are, so NetworkMessageFactory has nothing to build.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Carbon.Core;

namespace Carbon.Network
{
    /// <summary>
    /// A player's 64-bit network ID; two IDs are equal when their values are. Only the ID that a
    /// NetworkPlayerIDManager issues as its local player is local; one rebuilt from its value is not.
    /// </summary>
    public struct NetworkPlayerID : IEquatable<NetworkPlayerID>
    {
        public static readonly NetworkPlayerID kInvalidID = new NetworkPlayerID(0);

        private readonly bool mIsLocal;

        public ulong ID { get; }

        public NetworkPlayerID(ulong id) : this(id, false)
        {
        }

        internal NetworkPlayerID(ulong id, bool isLocal)
        {
            ID = id;
            mIsLocal = isLocal;
        }

        public bool IsLocalPlayer()
        {
            return mIsLocal;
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

    public class NetworkPlayerIDManager
    {
        public NetworkPlayerID LocalPlayerID { get; }

        public NetworkPlayerIDManager(NetworkPlayerID localPlayerID)
        {
            LocalPlayerID = new NetworkPlayerID(localPlayerID.ID, true);
        }
    }

    public class NetworkMessageFactory
    {
    }

    public enum PlayerGroupLeaveReason
    {
        kLeft
    }

    public interface IConnectionManager
    {
        event Action<NetworkPlayerID, int> NetworkConnectionPingUpdate;
        void Initialize(RealTimeClock clock, NetworkMessageFactory messageFactory, TransportLayerBase transportLayer);
        void Update();
        void Shutdown();
    }

    public interface ISessionConnectionManager
    {
        void Initialize(RealTimeClock clock, NetworkMessageFactory messageFactory, TransportLayerBase transportLayer);
        void Update();
        void Shutdown();
    }

    public interface INetworkService
    {
        IConnectionManager ConnectionManager { get; }
    }

    /// <summary>
    /// Sends packets to other players; what arrived since the last Update is in Received until the
    /// next one.
    /// </summary>
    public abstract class TransportLayerBase
    {
        public abstract IEnumerable<NetworkPlayerID> Peers { get; }
        public abstract IReadOnlyList<(NetworkPlayerID Sender, object Packet)> Received { get; }

        public virtual void Initialize(RealTimeClock clock, NetworkMessageFactory messageFactory)
        {
        }

        public abstract void Connect(NetworkPlayerID localPlayerID);
        public abstract void Send(NetworkPlayerID target, object packet);
        public abstract void Update();
        public abstract void Shutdown();
    }

    /// <summary>
    /// Joins the LoopbackTransportLayers of one process, each under its local player's ID.
    /// </summary>
    public sealed class LoopbackNetwork
    {
        private readonly ConcurrentDictionary<ulong, LoopbackTransportLayer> mTransports = new ConcurrentDictionary<ulong, LoopbackTransportLayer>();

        internal void Connect(ulong playerID, LoopbackTransportLayer transportLayer)
        {
            mTransports[playerID] = transportLayer;
        }

        internal void Disconnect(ulong playerID)
        {
            mTransports.TryRemove(playerID, out _);
        }

        internal IEnumerable<NetworkPlayerID> PlayersOtherThan(ulong playerID)
        {
            foreach (var connectedID in mTransports.Keys)
            {
                if (connectedID != playerID)
                {
                    yield return new NetworkPlayerID(connectedID);
                }
            }
        }

        internal void Deliver(ulong senderID, NetworkPlayerID target, object packet)
        {
            if (mTransports.TryGetValue(target.ID, out var transportLayer))
            {
                transportLayer.Enqueue(new NetworkPlayerID(senderID), packet);
            }
        }
    }

    public sealed class LoopbackTransportLayer : TransportLayerBase
    {
        private readonly LoopbackNetwork mNetwork;
        private readonly ConcurrentQueue<(NetworkPlayerID Sender, object Packet)> mInbox = new ConcurrentQueue<(NetworkPlayerID, object)>();
        private readonly List<(NetworkPlayerID Sender, object Packet)> mReceived = new List<(NetworkPlayerID, object)>();
        private ulong mLocalPlayerID;

        public LoopbackTransportLayer(LoopbackNetwork network)
        {
            mNetwork = network;
        }

        public override IEnumerable<NetworkPlayerID> Peers { get { return mNetwork.PlayersOtherThan(mLocalPlayerID); } }
        public override IReadOnlyList<(NetworkPlayerID Sender, object Packet)> Received { get { return mReceived; } }

        public override void Connect(NetworkPlayerID localPlayerID)
        {
            mLocalPlayerID = localPlayerID.ID;
            mNetwork.Connect(mLocalPlayerID, this);
        }

        public override void Send(NetworkPlayerID target, object packet)
        {
            mNetwork.Deliver(mLocalPlayerID, target, packet);
        }

        internal void Enqueue(NetworkPlayerID sender, object packet)
        {
            mInbox.Enqueue((sender, packet));
        }

        public override void Update()
        {
            mReceived.Clear();
            while (mInbox.TryDequeue(out var arrived))
            {
                mReceived.Add(arrived);
            }
        }

        public override void Shutdown()
        {
            mNetwork.Disconnect(mLocalPlayerID);
        }
    }

    /// <summary>
    /// Pings every other player on each Update and reports each round trip in ms; VariancePing is
    /// the variance of the last few round trips.
    /// </summary>
    public class ConnectionManagerBase : IConnectionManager
    {
        private const int kPingSamples = 8;

        private sealed class PingPacket
        {
            public double SentMS;
            public bool IsReply;
        }

        private readonly NetworkPlayerIDManager mPlayerIDManager;
        private readonly Queue<int> mRoundTrips = new Queue<int>();
        private RealTimeClock mClock;
        private TransportLayerBase mTransportLayer;

        public event Action<NetworkPlayerID, int> NetworkConnectionPingUpdate;

        public double VariancePing { get; private set; }

        public ConnectionManagerBase(NetworkPlayerIDManager playerIDManager)
        {
            mPlayerIDManager = playerIDManager;
        }

        public void Initialize(RealTimeClock clock, NetworkMessageFactory messageFactory, TransportLayerBase transportLayer)
        {
            mClock = clock;
            mTransportLayer = transportLayer;
            mTransportLayer.Connect(mPlayerIDManager.LocalPlayerID);
        }

        public void Update()
        {
            foreach (var (sender, packet) in mTransportLayer.Received)
            {
                if (packet is PingPacket ping)
                {
                    if (ping.IsReply)
                    {
                        AddRoundTrip(sender, (int)(mClock.ElapsedMilliseconds - ping.SentMS));
                    }
                    else
                    {
                        mTransportLayer.Send(sender, new PingPacket { SentMS = ping.SentMS, IsReply = true });
                    }
                }
            }

            foreach (var peer in mTransportLayer.Peers)
            {
                mTransportLayer.Send(peer, new PingPacket { SentMS = mClock.ElapsedMilliseconds });
            }
        }

        private void AddRoundTrip(NetworkPlayerID player, int roundTripMS)
        {
            mRoundTrips.Enqueue(roundTripMS);
            if (mRoundTrips.Count > kPingSamples)
            {
                mRoundTrips.Dequeue();
            }

            double mean = 0;
            foreach (var sample in mRoundTrips)
            {
                mean += sample;
            }
            mean /= mRoundTrips.Count;

            double variance = 0;
            foreach (var sample in mRoundTrips)
            {
                variance += (sample - mean) * (sample - mean);
            }
            VariancePing = variance / mRoundTrips.Count;

            NetworkConnectionPingUpdate?.Invoke(player, roundTripMS);
        }

        public void Shutdown()
        {
            mRoundTrips.Clear();
        }
    }
}
