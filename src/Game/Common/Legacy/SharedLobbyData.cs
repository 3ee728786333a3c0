/*
 * Keeps one player's record of the match: team lists built once from the loadout slots, plus
 * surrender votes, APM values and a set of players who left, all keyed by NetworkPlayerID. The
 * team lists are never changed after construction; players who left stay listed and are only
 * skipped by the surrender tally. Team queries return new lists, so callers cannot alter the
 * teams. The winner and loser lookups pick the first listed member of a team.
 */
using System.Collections.Generic;
using Carbon.Network;
using Carbon.Simulation.Data;

namespace Game.Common.Legacy
{
    public interface ISharedLobbyData
    {
        int LocalPlayerAPM { get; set; }
        int VariancePing { set; }

        void UpdateAPMInfo(NetworkPlayerID playerID, int apm);

        List<NetworkPlayerID> GetAlliesByPlayerID(NetworkPlayerID playerID, out int teamID);
        List<NetworkPlayerID> GetAlliesByTeamID(int teamID);
        List<NetworkPlayerID> GetEnemiesByTeamID(int teamID);

        void UpdatePlayerSurrenderState(NetworkPlayerID playerID, SurrenderState surrenderState);
        SurrenderState GetSurrenderTeamState(int teamID);
        void ResetPlayersSurrenderVote(int teamID);
        void ResetLeftPlayerSurrender(NetworkPlayerID playerID);

        NetworkPlayerID GetWinningPlayerID(int losingTeamID, ref bool isMoreTwoTeams);
        NetworkPlayerID GetLosingPlayerID(int losingTeamID);
    }

    /// <summary>
    /// One player's view of the match: the teams from the loadout slots, in team ID order (observers
    /// are on no team), each player's surrender vote and APM, and the connection's ping variance.
    /// </summary>
    public class SharedLobbyData : ISharedLobbyData
    {
        /// <summary>
        /// Sorted by team ID, so every loop below visits teams from the lowest ID up; each list
        /// keeps slot order. A list is created only when a member is added, so no list is ever
        /// empty.
        /// </summary>
        private readonly SortedDictionary<int, List<NetworkPlayerID>> mTeams = new SortedDictionary<int, List<NetworkPlayerID>>();
        private readonly Dictionary<NetworkPlayerID, SurrenderState> mSurrenderStates = new Dictionary<NetworkPlayerID, SurrenderState>();
        private readonly Dictionary<NetworkPlayerID, int> mPlayerAPMs = new Dictionary<NetworkPlayerID, int>();
        /// <summary>
        /// Left players stay in mTeams; only GetSurrenderTeamState reads this set.
        /// </summary>
        private readonly HashSet<NetworkPlayerID> mLeftPlayers = new HashSet<NetworkPlayerID>();

        public int LocalPlayerAPM { get; set; }
        public int VariancePing { get; set; }

        public SharedLobbyData(IEnumerable<PlayerLoadoutSlot> loadoutSlots)
        {
            foreach (var slot in loadoutSlots)
            {
                if (slot.PlayerType == PlayerType.kObserver)
                {
                    continue;
                }

                // Slots with the same TeamID share one list; a player given two slots is added
                // twice.
                if (!mTeams.TryGetValue(slot.TeamID, out var members))
                {
                    mTeams[slot.TeamID] = members = new List<NetworkPlayerID>();
                }
                members.Add(slot.NetworkPlayerID);
            }
        }

        public void UpdateAPMInfo(NetworkPlayerID playerID, int apm)
        {
            mPlayerAPMs[playerID] = apm;
        }

        public int GetAPMInfo(NetworkPlayerID playerID)
        {
            // A player with no recorded APM reads as 0, the same as one who reported 0.
            return mPlayerAPMs.TryGetValue(playerID, out var apm) ? apm : 0;
        }

        /// <summary>
        /// The player's team, the player included; an observer has no allies and team -1.
        /// </summary>
        public List<NetworkPlayerID> GetAlliesByPlayerID(NetworkPlayerID playerID, out int teamID)
        {
            foreach (var team in mTeams)
            {
                if (team.Value.Contains(playerID))
                {
                    teamID = team.Key;
                    // A copy, so changes by the caller do not reach mTeams.
                    return new List<NetworkPlayerID>(team.Value);
                }
            }

            teamID = -1;
            return new List<NetworkPlayerID>();
        }

        public List<NetworkPlayerID> GetAlliesByTeamID(int teamID)
        {
            // An unknown team gives an empty list, whereas GetEnemiesByTeamID gives null when it
            // finds nothing.
            return mTeams.TryGetValue(teamID, out var members) ? new List<NetworkPlayerID>(members) : new List<NetworkPlayerID>();
        }

        /// <summary>
        /// The members of every other team, or null when there are none.
        /// </summary>
        public List<NetworkPlayerID> GetEnemiesByTeamID(int teamID)
        {
            List<NetworkPlayerID> enemies = null;
            foreach (var team in mTeams)
            {
                if (team.Key != teamID)
                {
                    // Created only when another team exists, so a lobby with a single team yields
                    // null.
                    enemies = enemies ?? new List<NetworkPlayerID>();
                    enemies.AddRange(team.Value);
                }
            }
            return enemies;
        }

        public void UpdatePlayerSurrenderState(NetworkPlayerID playerID, SurrenderState surrenderState)
        {
            mSurrenderStates[playerID] = surrenderState;
        }

        /// <summary>
        /// kSurrenderDeclined when a member declined, kSurrenderVoting when every member voted to
        /// surrender, else kSurrenderVote. Players who left are not counted.
        /// </summary>
        public SurrenderState GetSurrenderTeamState(int teamID)
        {
            var everyoneVoting = true;
            foreach (var member in GetAlliesByTeamID(teamID))
            {
                if (mLeftPlayers.Contains(member))
                {
                    continue;
                }

                // A member who never voted reads as default(SurrenderState), kNone. For example,
                // with team {A, B}, A at kSurrenderVoting and B unvoted, the tally is
                // kSurrenderVote; once B also votes kSurrenderVoting, it is kSurrenderVoting.
                mSurrenderStates.TryGetValue(member, out var state);
                if (state == SurrenderState.kSurrenderDeclined)
                {
                    return SurrenderState.kSurrenderDeclined;
                }
                // Once a member is not at kSurrenderVoting, the flag stays false. A team whose
                // members have all left, or an unknown team, leaves it true and so reads as
                // kSurrenderVoting.
                everyoneVoting &= state == SurrenderState.kSurrenderVoting;
            }

            return everyoneVoting ? SurrenderState.kSurrenderVoting : SurrenderState.kSurrenderVote;
        }

        public void ResetPlayersSurrenderVote(int teamID)
        {
            foreach (var member in GetAlliesByTeamID(teamID))
            {
                // Removing an entry resets that member to kNone, which is how unvoted members are
                // read.
                mSurrenderStates.Remove(member);
            }
        }

        public void ResetLeftPlayerSurrender(NetworkPlayerID playerID)
        {
            mLeftPlayers.Add(playerID);
            // The vote is dropped as well as marked, so a later reset or tally finds nothing for
            // this player.
            mSurrenderStates.Remove(playerID);
        }

        /// <summary>
        /// The first member of the first team other than the losing one.
        /// </summary>
        public NetworkPlayerID GetWinningPlayerID(int losingTeamID, ref bool isMoreTwoTeams)
        {
            // Set before the search, so it is reported even when no winner is found. For example,
            // with teams 0, 1 and 2 and team 1 losing, it is true and the winner is the first
            // member of team 0.
            isMoreTwoTeams = mTeams.Count > 2;
            foreach (var team in mTeams)
            {
                if (team.Key != losingTeamID)
                {
                    return team.Value[0];
                }
            }
            return NetworkPlayerID.kInvalidID;
        }

        public NetworkPlayerID GetLosingPlayerID(int losingTeamID)
        {
            // An unknown team gives kInvalidID, as GetWinningPlayerID does when no other team
            // exists.
            return mTeams.TryGetValue(losingTeamID, out var members) ? members[0] : NetworkPlayerID.kInvalidID;
        }
    }
}
