/*
 * Runs an online match session on top of SessionBase, adding APM reporting, lobby ping variance
 * and team surrender voting. Each Update pushes the local player's APM into the shared lobby data
 * and, on clients, sends it to the host, whose handler records it per player. Surrender votes
 * travel as SessionPlayerSurrenderVoteMessage between teammates and the host: a flag on each
 * message selects between a per-player vote, fed to UpdateState, and a team-level start or end,
 * fed to ToggleSurrender. The host tallies votes in UpdateState and closes a vote through
 * HostEndSurrender, which also works out winner and loser.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Network;
using Carbon.Presentation.Unity;
using Carbon.Simulation.Data;
using Game.Common.Legacy;
using System.Collections.Generic;
using Carbon.Core.Collections;

namespace Systems.Online
{
    public sealed class OnlineGameSession : SessionBase
    {
        private List<PlayerLoadoutSlot> mPlayerLoadouts;
        private ISharedLobbyData mLobbyData;
        private INetworkService mNetworkService;
        private InputService mInputService;

	    private IAsynchronousEventSystem mSimToPresEventSystem;

        /// <summary>
        /// All three player lists start as copies of sessionMembers; the loop then strips from the
        /// observer list every player whose slot is not an observer slot, so members without any
        /// slot stay observers. For example, members A, B and C with slots A player and B observer
        /// leave B and C as observers.
        /// </summary>
        public OnlineGameSession(SessionGroupConnectionManager connectionManager, Collection<NetworkPlayerID> sessionMembers, List<PlayerLoadoutSlot> loadoutSlots, ISharedLobbyData lobbyData, INetworkService networkService, InputService inputService) : base(connectionManager)
        {
			mPlayerIDs           = new Collection<NetworkPlayerID>(sessionMembers);
			mUnconnectedPlayers  = new Collection<NetworkPlayerID>(sessionMembers);
			mObserverPlayers     = new Collection<NetworkPlayerID>(sessionMembers);

            mLobbyData = lobbyData;
            mNetworkService = networkService;
            mInputService = inputService;

            // Remove participants from the observer list
            foreach (var slot in loadoutSlots)
            {
                if (slot.PlayerType != PlayerType.kObserver)
                {
                    mObserverPlayers.Remove(slot.NetworkPlayerID);
                }
            }

	        mSimToPresEventSystem = new AsynchronousEventSystem(20, 500, 500);
        }

        /// <summary>
        /// The ping handler added here is removed in InternalShutdown so the connection manager
        /// keeps no reference to the session once it ends.
        /// </summary>
        protected override void InternalInitialize()
        {
            base.InternalInitialize();
            AddNetworkHandler<SessionPlayerAPMEvent>(OnSessionPlayerAPMHandler);
            AddNetworkHandler<SessionPlayerSurrenderVoteEvent>(OnSessionPlayerSurrenderVoteHandler);
            mNetworkService.ConnectionManager.NetworkConnectionPingUpdate += OnPlayerPingUpdate;
        }

        protected override void InternalShutdown()
        {
            mNetworkService.ConnectionManager.NetworkConnectionPingUpdate -= OnPlayerPingUpdate;
            base.InternalShutdown();
        }

        public override bool CreateGroup(int memberLimit)
        {
            // This uint.MaxValue check is to maintain backwards compatibility with the patch method since this Online Session class is shared by both the game and QAT projects.
            GroupID = (LocalPlayerID.ID == uint.MaxValue)
                ? uint.MaxValue
                : LocalPlayerID.ID + 1;

            return base.CreateGroup(memberLimit);
        }

        protected override void OnProxyPlayerJoin(NetworkPlayerID playerID)
		{
            base.OnProxyPlayerJoin(playerID);
			// Clients confirm the connection to the host with their group ID; the host sends
			// nothing.
			if (!IsHost)
			{
	 			mGroupProxy.Send(HostPlayerID, new SessionConnectedMessage(GroupID));
			}
        }

        protected override bool OnPlayerLeave(NetworkPlayerID playerID, PlayerGroupLeaveReason reason)
		{
			// The leaver's connection is closed and its surrender vote cleared before the base
			// class processes the leave.
			mGroupProxy.CloseConnection(playerID);
           
            mLobbyData?.ResetLeftPlayerSurrender(playerID);

            return base.OnPlayerLeave(playerID, reason);
		}

        public override void Update()
        {
            base.Update();

            OnPlayerAPMUpdate();
        }

        private void OnPlayerPingUpdate(NetworkPlayerID playerID, int ping)
        {
            if (mLobbyData != null)
            { 
				// Whichever player triggered the update, the lobby value is read afresh from the
				// connection manager's VariancePing and converted to an int.
				mLobbyData.VariancePing = System.Convert.ToInt32((mNetworkService.ConnectionManager as ConnectionManagerBase).VariancePing);
			}
        }

        private void OnPlayerAPMUpdate()
        {
            if (mLobbyData == null || mInputService == null || mInputService.UserAPMCounter == null)
                return;

            mLobbyData.LocalPlayerAPM = mInputService.UserAPMCounter.MatchPerMinute;

            // The host only records its own APM locally; clients also send it to the host, and
            // nothing is sent while no valid host is known.
            if(HostPlayerID != NetworkPlayerID.kInvalidID && !HostPlayerID.IsLocalPlayer())
            {
                SendMessageToPlayer(HostPlayerID, new SessionPlayerAPMMessage(mLobbyData.LocalPlayerAPM, GroupID));
            }
        }

        /// <summary>
        /// Runs on the receiving side of SessionPlayerAPMMessage and stores the sender's APM in the
        /// lobby data.
        /// </summary>
        private void OnSessionPlayerAPMHandler(SessionPlayerAPMEvent ev)
        {
            if (mLobbyData == null)
                return;
            
            mLobbyData.UpdateAPMInfo(ev.PlayerID, ev.PlayerAPM);
        }

        private void OnSessionPlayerSurrenderVoteHandler(SessionPlayerSurrenderVoteEvent ev)
        {
            // UpdateData marks a single player's vote, which goes through UpdateState; otherwise
            // the message announces a team-level transition.
            if (ev.UpdateData)
            {
                UpdateState(ev.PlayerID, ev.SurrenderState, ev.TeamID);
                return;
            }

            switch (ev.SurrenderState)
            {
                case SurrenderState.kSurrenderVote:
                    ToggleSurrender(true, ev.TeamID);
                    break;

                case SurrenderState.kSurrenderVoteFailure:
                    ToggleSurrender(false, ev.TeamID);
                    break;

                // A successful vote closes voting for the team, then the game is ended with the
                // surrendering team as loser.
                case SurrenderState.kSurrenderVoteSucc:
                    ToggleSurrender(false, ev.TeamID);

                    NetworkPlayerID winnigPlayerID = GetWinnigPlayerID(ev.TeamID, out bool isMoreTwoTeams);
                    NetworkPlayerID losingPlayerID = GetLosingPlayerID(ev.TeamID);
                    NotifySurrenderGame(winnigPlayerID, losingPlayerID, isMoreTwoTeams);
                    break;
            }
        }

        public override void VoteSurrender(SurrenderState surrenderState)
        {
            if (mLobbyData == null)
                return;

            // GetAlliesByPlayerID also yields the local team ID used in every message below.
            var allyList = mLobbyData.GetAlliesByPlayerID(LocalPlayerID, out int localPlayerTeamID);
            // Starting a vote sends two rounds: first a team-level kSurrenderVote with UpdateData
            // false that opens voting on allies and the host, then the initiator's own vote as
            // kSurrenderVoting with UpdateData true, so the initiator counts as having voted. Any
            // other state is sent only in the second round.
            if (surrenderState == SurrenderState.kSurrenderVote)
            {
                foreach (NetworkPlayerID playerID in allyList)
                {
                    if (playerID != LocalPlayerID)
                    {
                        SendMessageToPlayer(playerID, new SessionPlayerSurrenderVoteMessage(localPlayerTeamID, surrenderState, false, GroupID));
                    }
                }

                // Send current surrender state to Host 
                if (!allyList.Contains(HostPlayerID))
                {
                    SendMessageToPlayer(HostPlayerID, new SessionPlayerSurrenderVoteMessage(localPlayerTeamID, surrenderState, false, GroupID));
                }
                // Then send new state to everyone else
                ToggleSurrender(true, localPlayerTeamID);
                surrenderState = SurrenderState.kSurrenderVoting;
            }
            // This hack is to update the host's local player base on state change
            foreach (NetworkPlayerID playerID in allyList)
            {
                if (playerID != LocalPlayerID)
                {
                    SendMessageToPlayer(playerID, new SessionPlayerSurrenderVoteMessage(localPlayerTeamID, surrenderState, true, GroupID));
                }
            }

            if (!allyList.Contains(HostPlayerID))
            {
                SendMessageToPlayer(HostPlayerID, new SessionPlayerSurrenderVoteMessage(localPlayerTeamID, surrenderState, true, GroupID));
            }

            // The local vote is applied last, after all peers have been told, through the same
            // path a received vote takes.
            UpdateState(LocalPlayerID, surrenderState, localPlayerTeamID);
        }

        public override void HostEndSurrender(SurrenderState endState, int surrenderTeamID)
        {
            // Only the host closes votes; it tells the surrendering team first, then on success
            // the opposing team, and resolves the game locally.
            if (mLobbyData == null || !IsHost)
                return;

            List<NetworkPlayerID> alliedList = mLobbyData.GetAlliesByTeamID(surrenderTeamID);
            foreach (NetworkPlayerID playerID in alliedList)
            {
                if (playerID != LocalPlayerID)
                {
                    SendMessageToPlayer(playerID, new SessionPlayerSurrenderVoteMessage(surrenderTeamID, endState, false, GroupID));
                }
            }
            ToggleSurrender(false, surrenderTeamID);

            if (endState == SurrenderState.kSurrenderVoteSucc)
            {
                List<NetworkPlayerID> oppositeList = mLobbyData.GetEnemiesByTeamID(surrenderTeamID);
                // With no opponent list, the game is resolved only when the host itself belongs to
                // the surrendering team.
                if(oppositeList != null)
                {
                    foreach (NetworkPlayerID playerID in oppositeList)
                    {
                        if (playerID != LocalPlayerID)
                        {
                            SendMessageToPlayer(playerID, new SessionPlayerSurrenderVoteMessage(surrenderTeamID, endState, false, GroupID));
                        }
                    }

                    NetworkPlayerID winnigPlayerID = GetWinnigPlayerID(surrenderTeamID, out bool isMoreTwoTeams);
                    NetworkPlayerID losingPlayerID = GetLosingPlayerID(surrenderTeamID);
                    NotifySurrenderGame(winnigPlayerID, losingPlayerID, isMoreTwoTeams);
                }
                else if (alliedList.Contains(HostPlayerID))
                {
                    NetworkPlayerID winnigPlayerID = GetWinnigPlayerID(surrenderTeamID, out bool isMoreTwoTeams);
                    NetworkPlayerID losingPlayerID = GetLosingPlayerID(surrenderTeamID);
                    NotifySurrenderGame(winnigPlayerID, losingPlayerID, isMoreTwoTeams);
                }
            }
        }

        private void UpdateState(NetworkPlayerID networkPlayerID, SurrenderState surrenderState, int surrenderTeamID)
        {
            if (mLobbyData == null)
                return;

            mLobbyData.UpdatePlayerSurrenderState(networkPlayerID, surrenderState);

            // Only the host tallies: a team result of kSurrenderVoting ends the vote as a success,
            // kSurrenderDeclined as a failure, and anything else leaves it open and just raises
            // the vote change; clients only raise the change.
            if (IsHost)
            {
                var teamResult = mLobbyData.GetSurrenderTeamState(surrenderTeamID);
                if (teamResult == SurrenderState.kSurrenderVoting)
                {
                    HostEndSurrender(SurrenderState.kSurrenderVoteSucc, surrenderTeamID);
                }
                else if(teamResult == SurrenderState.kSurrenderDeclined)
                {
                    HostEndSurrender(SurrenderState.kSurrenderVoteFailure, surrenderTeamID);
                }
                else
                {
                    NotifySurrenderVoteChange(true, surrenderTeamID);
                }
            }
            else
            {
                NotifySurrenderVoteChange(true, surrenderTeamID);
            }
        }

        private void ToggleSurrender(bool isVoting, int surrenderTeamID)
        {
            // Only the host begins or ends the surrender in the base class; every peer notifies
            // its own team and, when voting ends, clears that team's votes so the next vote starts
            // fresh.
            if (IsHost)
            {
                BeginOrEndSurrender(isVoting, surrenderTeamID);
            }

            NotifySurrenderVoteChange(isVoting, surrenderTeamID);

            if (mLobbyData != null &&  !isVoting)
            {
                mLobbyData.ResetPlayersSurrenderVote(surrenderTeamID);
            }
        }

        private void NotifySurrenderVoteChange(bool isVoting, int surrenderTeamID)
        {
            if (mLobbyData == null)
                return;

            // The ally list is discarded; the call serves only to get the local team ID, so
            // changes for other teams are not raised locally.
            mLobbyData.GetAlliesByPlayerID(LocalPlayerID, out int localPlayerTeamID);
            if (surrenderTeamID.Equals(localPlayerTeamID))
            {
                SurrenderVoteChange(isVoting, surrenderTeamID);
            }
        }

        private NetworkPlayerID GetWinnigPlayerID(int losingTeamID, out bool isMoreTwoTeams)
        {
            // Defaults to false and an invalid ID when no lobby data exists.
            isMoreTwoTeams = false;
            if (mLobbyData != null)
            {
                return mLobbyData.GetWinningPlayerID(losingTeamID, ref isMoreTwoTeams);
            }

            return NetworkPlayerID.kInvalidID;
        }

        private NetworkPlayerID GetLosingPlayerID(int losingTeamID)
        {
            if(mLobbyData != null)
            {
                return mLobbyData.GetLosingPlayerID(losingTeamID);
            }

            return NetworkPlayerID.kInvalidID;
        }
    }
}
