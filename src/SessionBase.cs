using System;
using System.Collections.Generic;
using Carbon.Core.Collections;
using Carbon.Network;
using Game.Common.Legacy;

namespace Systems.Online
{
    /// <summary>
    /// A session over one player group. Update hands on what arrived since the last call: players
    /// who joined or left, and the messages of this group to the handlers added for their events.
    /// The surrender outcome is raised as events for the game.
    /// </summary>
    public abstract class SessionBase
    {
        private readonly SessionGroupConnectionManager mConnectionManager;
        private readonly Dictionary<Type, Action<object>> mNetworkHandlers = new Dictionary<Type, Action<object>>();

        protected PlayerGroupProxy mGroupProxy;
        protected Collection<NetworkPlayerID> mPlayerIDs;
        protected internal Collection<NetworkPlayerID> mUnconnectedPlayers;
        protected Collection<NetworkPlayerID> mObserverPlayers;

        /// <summary>
        /// A team's surrender vote opened (true) or closed (false); raised on the host.
        /// </summary>
        public event Action<bool, int> SurrenderBegunOrEnded;

        /// <summary>
        /// The local player's team's surrender vote changed; false when it closed.
        /// </summary>
        public event Action<bool, int> SurrenderVoteChanged;

        /// <summary>
        /// A team surrendered: the winning player, the losing player, and whether more than two
        /// teams played.
        /// </summary>
        public event Action<NetworkPlayerID, NetworkPlayerID, bool> SurrenderGameEnded;

        public ulong GroupID { get; protected set; }
        public NetworkPlayerID LocalPlayerID { get { return mConnectionManager.LocalPlayerID; } }

        /// <summary>
        /// Invalid until the group is created, or until the host has answered our join.
        /// </summary>
        public NetworkPlayerID HostPlayerID { get { return mGroupProxy != null ? mGroupProxy.HostPlayerID : NetworkPlayerID.kInvalidID; } }
        public bool IsHost { get { return HostPlayerID == LocalPlayerID; } }

        protected SessionBase(SessionGroupConnectionManager connectionManager)
        {
            mConnectionManager = connectionManager;
        }

        public void Initialize()
        {
            InternalInitialize();
        }

        public void Shutdown()
        {
            InternalShutdown();
        }

        protected virtual void InternalInitialize()
        {
        }

        /// <summary>
        /// Leaves the group; its members learn it.
        /// </summary>
        protected virtual void InternalShutdown()
        {
            if (mGroupProxy != null)
            {
                mConnectionManager.LeaveGroup(mGroupProxy);
                mGroupProxy = null;
            }
        }

        public virtual bool CreateGroup(int memberLimit)
        {
            mGroupProxy = mConnectionManager.CreateGroup(GroupID, memberLimit);
            return true;
        }

        public bool JoinGroup(ulong groupID)
        {
            GroupID = groupID;
            mGroupProxy = mConnectionManager.JoinGroup(groupID);
            return true;
        }

        protected void AddNetworkHandler<TEvent>(Action<TEvent> handler)
        {
            mNetworkHandlers[typeof(TEvent)] = sessionEvent => handler((TEvent)sessionEvent);
        }

        protected void SendMessageToPlayer(NetworkPlayerID playerID, SessionMessage message)
        {
            mGroupProxy.Send(playerID, message);
        }

        protected virtual void OnProxyPlayerJoin(NetworkPlayerID playerID)
        {
        }

        protected virtual bool OnPlayerLeave(NetworkPlayerID playerID, PlayerGroupLeaveReason reason)
        {
            mPlayerIDs.Remove(playerID);
            mUnconnectedPlayers.Remove(playerID);
            mObserverPlayers.Remove(playerID);
            return true;
        }

        public virtual void Update()
        {
            while (mGroupProxy != null && mGroupProxy.TryTakeEvent(out var groupEvent))
            {
                switch (groupEvent.Type)
                {
                    case PlayerGroupEventType.Join:
                        OnProxyPlayerJoin(groupEvent.Player);
                        break;

                    case PlayerGroupEventType.Leave:
                        OnPlayerLeave(groupEvent.Player, groupEvent.Reason);
                        break;

                    case PlayerGroupEventType.Message:
                        OnMessage(groupEvent.Player, groupEvent.Message as SessionMessage);
                        break;
                }
            }
        }

        private void OnMessage(NetworkPlayerID sender, SessionMessage message)
        {
            if (message == null || message.GroupID != GroupID)
            {
                return;
            }

            var sessionEvent = message.CreateEvent(sender);
            if (sessionEvent != null && mNetworkHandlers.TryGetValue(sessionEvent.GetType(), out var handler))
            {
                handler(sessionEvent);
            }
            else if (message is SessionConnectedMessage && IsHost)
            {
                mUnconnectedPlayers.Remove(sender);
            }
        }

        public abstract void VoteSurrender(SurrenderState surrenderState);

        public abstract void HostEndSurrender(SurrenderState endState, int surrenderTeamID);

        protected void BeginOrEndSurrender(bool isVoting, int surrenderTeamID)
        {
            SurrenderBegunOrEnded?.Invoke(isVoting, surrenderTeamID);
        }

        protected void SurrenderVoteChange(bool isVoting, int surrenderTeamID)
        {
            SurrenderVoteChanged?.Invoke(isVoting, surrenderTeamID);
        }

        protected void NotifySurrenderGame(NetworkPlayerID winningPlayerID, NetworkPlayerID losingPlayerID, bool isMoreTwoTeams)
        {
            SurrenderGameEnded?.Invoke(winningPlayerID, losingPlayerID, isMoreTwoTeams);
        }
    }
}
