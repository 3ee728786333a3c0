// Stand-in for the game engine's player groups (Carbon.Network), over the in-memory network: a
// player opens a group as its host, others join it by group ID, members send message objects to
// each other and leave.
using System.Collections.Concurrent;
using System.Collections.Generic;
using Carbon.Core;

namespace Carbon.Network
{
    public enum PlayerGroupEventType
    {
        Join,
        Leave,
        Message
    }

    public struct PlayerGroupEvent
    {
        public PlayerGroupEventType Type;
        public NetworkPlayerID Player;
        public PlayerGroupLeaveReason Reason;
        public object Message;
    }

    /// <summary>
    /// The local player's view of one group: its host, the other members, and what happened in it
    /// since it was last read.
    /// </summary>
    public sealed class PlayerGroupProxy
    {
        private readonly TransportLayerBase mTransportLayer;
        private readonly int mMemberLimit;
        private readonly List<NetworkPlayerID> mMembers = new List<NetworkPlayerID>();
        private readonly ConcurrentQueue<PlayerGroupEvent> mEvents = new ConcurrentQueue<PlayerGroupEvent>();

        public ulong GroupID { get; }
        public NetworkPlayerID HostPlayerID { get; internal set; }

        internal PlayerGroupProxy(TransportLayerBase transportLayer, ulong groupID, NetworkPlayerID hostPlayerID, int memberLimit)
        {
            mTransportLayer = transportLayer;
            GroupID = groupID;
            HostPlayerID = hostPlayerID;
            mMemberLimit = memberLimit;
        }

        internal NetworkPlayerID[] Members
        {
            get
            {
                lock (mMembers)
                {
                    return mMembers.ToArray();
                }
            }
        }

        /// <summary>
        /// Adds a member unless it is one already or the group is full, and tells whether it did.
        /// </summary>
        internal bool AddMember(NetworkPlayerID player)
        {
            lock (mMembers)
            {
                // Only the host's proxy has a limit, and the host is not in its own list, so the
                // limit leaves one place for it.
                if (mMembers.Contains(player) || (mMemberLimit > 0 && mMembers.Count + 1 >= mMemberLimit))
                {
                    return false;
                }
                mMembers.Add(player);
            }
            mEvents.Enqueue(new PlayerGroupEvent { Type = PlayerGroupEventType.Join, Player = player });
            return true;
        }

        internal void RemoveMember(NetworkPlayerID player, PlayerGroupLeaveReason reason)
        {
            lock (mMembers)
            {
                mMembers.Remove(player);
            }
            mEvents.Enqueue(new PlayerGroupEvent { Type = PlayerGroupEventType.Leave, Player = player, Reason = reason });
        }

        internal void Receive(NetworkPlayerID sender, object message)
        {
            mEvents.Enqueue(new PlayerGroupEvent { Type = PlayerGroupEventType.Message, Player = sender, Message = message });
        }

        public bool TryTakeEvent(out PlayerGroupEvent groupEvent)
        {
            return mEvents.TryDequeue(out groupEvent);
        }

        /// <summary>
        /// Sends a message to one member; one whose connection is closed gets nothing.
        /// </summary>
        public void Send(NetworkPlayerID player, object message)
        {
            lock (mMembers)
            {
                if (!mMembers.Contains(player))
                {
                    return;
                }
            }
            mTransportLayer.Send(player, new SessionGroupConnectionManager.GroupPacket { Kind = SessionGroupConnectionManager.PacketKind.Message, GroupID = GroupID, Message = message });
        }

        public void CloseConnection(NetworkPlayerID player)
        {
            lock (mMembers)
            {
                mMembers.Remove(player);
            }
        }
    }

    public class SessionGroupConnectionManager : ISessionConnectionManager
    {
        internal enum PacketKind
        {
            JoinRequest,
            Members,
            Leave,
            Message
        }

        /// <summary>
        /// Members packets always come from the group's host.
        /// </summary>
        internal sealed class GroupPacket
        {
            public PacketKind Kind;
            public ulong GroupID;
            public ulong[] Players;
            public object Message;
        }

        private readonly NetworkPlayerIDManager mPlayerIDManager;
        private readonly ConcurrentDictionary<ulong, PlayerGroupProxy> mGroups = new ConcurrentDictionary<ulong, PlayerGroupProxy>();
        private TransportLayerBase mTransportLayer;

        public NetworkPlayerID LocalPlayerID { get { return mPlayerIDManager.LocalPlayerID; } }

        public SessionGroupConnectionManager(NetworkPlayerIDManager playerIDManager)
        {
            mPlayerIDManager = playerIDManager;
        }

        public void Initialize(RealTimeClock clock, NetworkMessageFactory messageFactory, TransportLayerBase transportLayer)
        {
            mTransportLayer = transportLayer;
        }

        public PlayerGroupProxy CreateGroup(ulong groupID, int memberLimit)
        {
            return mGroups[groupID] = new PlayerGroupProxy(mTransportLayer, groupID, LocalPlayerID, memberLimit);
        }

        /// <summary>
        /// Asks every player on the network to let us in; the group's host answers with its members.
        /// </summary>
        public PlayerGroupProxy JoinGroup(ulong groupID)
        {
            var proxy = mGroups[groupID] = new PlayerGroupProxy(mTransportLayer, groupID, NetworkPlayerID.kInvalidID, 0);
            foreach (var peer in mTransportLayer.Peers)
            {
                mTransportLayer.Send(peer, new GroupPacket { Kind = PacketKind.JoinRequest, GroupID = groupID });
            }
            return proxy;
        }

        public void LeaveGroup(PlayerGroupProxy proxy)
        {
            mGroups.TryRemove(proxy.GroupID, out _);
            foreach (var member in proxy.Members)
            {
                mTransportLayer.Send(member, new GroupPacket { Kind = PacketKind.Leave, GroupID = proxy.GroupID });
            }
        }

        /// <summary>
        /// Leaves every group that is still open.
        /// </summary>
        public void Shutdown()
        {
            foreach (var proxy in mGroups.Values)
            {
                LeaveGroup(proxy);
            }
        }

        public void Update()
        {
            foreach (var (sender, packet) in mTransportLayer.Received)
            {
                if (packet is GroupPacket groupPacket && mGroups.TryGetValue(groupPacket.GroupID, out var proxy))
                {
                    Receive(proxy, sender, groupPacket);
                }
            }
        }

        private void Receive(PlayerGroupProxy proxy, NetworkPlayerID sender, GroupPacket packet)
        {
            switch (packet.Kind)
            {
                case PacketKind.JoinRequest:
                    if (proxy.HostPlayerID == LocalPlayerID)
                    {
                        var members = proxy.Members;
                        if (proxy.AddMember(sender))
                        {
                            var known = new List<ulong> { LocalPlayerID.ID };
                            foreach (var member in members)
                            {
                                known.Add(member.ID);
                                mTransportLayer.Send(member, new GroupPacket { Kind = PacketKind.Members, GroupID = proxy.GroupID, Players = new[] { sender.ID } });
                            }
                            mTransportLayer.Send(sender, new GroupPacket { Kind = PacketKind.Members, GroupID = proxy.GroupID, Players = known.ToArray() });
                        }
                    }
                    break;

                case PacketKind.Members:
                    proxy.HostPlayerID = sender;
                    foreach (var member in packet.Players)
                    {
                        proxy.AddMember(new NetworkPlayerID(member));
                    }
                    break;

                case PacketKind.Leave:
                    proxy.RemoveMember(sender, PlayerGroupLeaveReason.kLeft);
                    break;

                case PacketKind.Message:
                    proxy.Receive(sender, packet.Message);
                    break;
            }
        }
    }
}
