/*
 * Judges candidate automatch lobbies against the local lobby. IsLobbyValid filters a candidate by
 * team count, by the automatch state that fits the role (joining as allies or as opponents), by
 * shared playlist bits and by free room. GetMMRRatings derives the pair of ratings to compare.
 * CompareRanked and CompareUnranked decide between a new candidate and the current best: first by
 * the smaller MinMMRDiff, then by player count, then, for allies only, by automatch state and the
 * number of shared playlist bits. MinMMRDiff is assigned by the caller.
 */
using System;
using Carbon.Online.MatchMaking;
using Carbon.Network;

namespace Systems.Online.MatchMaking
{
    public enum LobbyCompareResult
    {
        PreferNew,
        PreferCurrent
    }

    public enum LobbyEvaluationState
    {
        Allies,
        Opponents
    }

    public class LobbyEvaluationInfo
    {
        private IAutomatchLobby mLobby; 
        public IAutomatchLobby Lobby { get { return mLobby; } }

        public int PlayerCount { get { return mLobby.SlotsActive; } }
        
        public UInt32 PlaylistBitMask
        {
            get
            {
                if (mLobby == null)
                {
                    return 0;
                }

                // Playlist is parsed as a decimal number whose bits are playlists. For example,
                // "5" gives 0b101, bits 0 and 2. Text that does not parse gives 0, which later
                // fails the shared-mode test.
                if(UInt32.TryParse(mLobby.Playlist, out var playlistMask))
                {
                    return playlistMask;
                }

                return 0;
            } 
        }

        public int MinMMRDiff { get; set; }

        public LobbyEvaluationInfo(IAutomatchLobby lobby)
        {
            mLobby = lobby;
        }

        public enum EvaluationResult
        {
            OK,
            GeneralError,
            NotInRequiredAllyStates,
            NotInRequiredOpponentStates,
            MissingHomeTeamCount,
            MissingTeamInfo,
            NotEnoughFreeSlotsOnAlliedTeam,
            NotEnoughFreeTeamSlots,
            NoMatchingGameModes,
            IncompatibleTeamCounts,
        }

        public static EvaluationResult IsLobbyValid(LobbyEvaluationInfo newLobbyInfo,
            LobbyEvaluationState evaluationState, uint ourPlaylistMask, IAutomatchLobby ourLobby, int maxTeamSize)
        {
            //this should not happen  because the client must set init team info first,we still need this check
            //  just in case it messes up
            if (newLobbyInfo.Lobby.TeamInfo == null)
            {
                return EvaluationResult.MissingTeamInfo;
            }

            // Lobbies can only merge when they have the same number of teams.
            if (newLobbyInfo.Lobby.TeamCount != ourLobby.TeamCount)
            {
                return EvaluationResult.IncompatibleTeamCounts;
            }

            if (evaluationState == LobbyEvaluationState.Allies)
            {
                // Allies may only join lobbies that are filling or waiting for an ally. Opponents,
                // below, only match lobbies that are searching.
                if (!(newLobbyInfo.Lobby.AutomatchState == AutomatchState.filling ||
                      newLobbyInfo.Lobby.AutomatchState == AutomatchState.waitingForAllyFilling ||
                      newLobbyInfo.Lobby.AutomatchState == AutomatchState.waitingForAllyPlaying))
                {
                    return EvaluationResult.NotInRequiredAllyStates;
                }

                // TeamInfo is indexed by our LocalTeamID, so the candidate's array must line up
                // with our team IDs. A count of -1 means the home team size is unknown.
                if (newLobbyInfo.Lobby.TeamInfo[ourLobby.LocalTeamID].PlayerCount == -1)
                {
                    return EvaluationResult.MissingHomeTeamCount;
                }
            }
            else if (evaluationState == LobbyEvaluationState.Opponents)
            {
                if (!(newLobbyInfo.Lobby.AutomatchState == AutomatchState.searching))
                {
                    return EvaluationResult.NotInRequiredOpponentStates;
                }
            }
            else
            {
                return EvaluationResult.GeneralError;
            }

            // Example: our 0b0110 and their 0b0011 share bit 1 and pass. 0b0100 against 0b0011
            // shares nothing and is rejected.
            if ((ourPlaylistMask & newLobbyInfo.PlaylistBitMask) == 0)
            {
                return EvaluationResult.NoMatchingGameModes;
            }

            // Example: MaxTeamSize 4 with 3 players already on our slot leaves 1 free slot, so a
            // local team of 2 is rejected.
            if (newLobbyInfo.Lobby.AutomatchState == AutomatchState.filling ||
                newLobbyInfo.Lobby.AutomatchState == AutomatchState.waitingForAllyFilling)
            {
                //check for matching teams.
                int maxTeamSlotsRemaining = newLobbyInfo.Lobby.MaxTeamSize -
                                            newLobbyInfo.Lobby.TeamInfo[ourLobby.LocalTeamID].PlayerCount;
                if (ourLobby.TeamInfo[ourLobby.LocalTeamID].PlayerCount > maxTeamSlotsRemaining)
                {
                    return EvaluationResult.NotEnoughFreeSlotsOnAlliedTeam;
                }
            }
            else if (newLobbyInfo.Lobby.AutomatchState == AutomatchState.searching ||
                     newLobbyInfo.Lobby.AutomatchState == AutomatchState.waitingForAllyPlaying)
            {
                //check for empty team
                if (newLobbyInfo.Lobby.NumEmptyTeams < ourLobby.NumTeamsOccupied)
                {
                    return EvaluationResult.NotEnoughFreeTeamSlots;
                }
            }
            else
            {
                return EvaluationResult.GeneralError;
            }

            return EvaluationResult.OK;
        }

        /// <summary>
        /// Returns false with both ratings -1 when no rating pair fits the allied state.
        /// </summary>
        public static bool GetMMRRatings(LobbyEvaluationInfo newLobbyInfo, LobbyEvaluationState evaluationState, AutomatchTeamInfo ourTeamInfo, out int ourMMR, out int theirMMR)
        {
            if (evaluationState == LobbyEvaluationState.Allies)
            {
                AutomatchTeamInfo newLobbyTeamInfo= newLobbyInfo.Lobby.TeamInfo[ourTeamInfo.TeamID];
                if (newLobbyInfo.Lobby.AutomatchState == AutomatchState.filling)
                {
                    ourMMR = ourTeamInfo.MMR;
                    theirMMR = newLobbyInfo.Lobby.TeamInfo[ourTeamInfo.TeamID].MMR;
                    return true;
                }
                else if (newLobbyInfo.Lobby.AutomatchState == AutomatchState.waitingForAllyFilling)
                {
                    //try to get ourMMR based on the mmr of the players that are already in their 'team';
                    ourMMR = ((newLobbyTeamInfo.PlayerCount*newLobbyTeamInfo.MMR) +
                              ourTeamInfo.PlayerCount * ourTeamInfo.MMR) / (newLobbyTeamInfo.PlayerCount + ourTeamInfo.PlayerCount);
                    theirMMR = GetAverageOpponentMMR(newLobbyInfo.Lobby.TeamInfo, ourTeamInfo.TeamID);
                    return true;
                }
                else if (newLobbyInfo.Lobby.AutomatchState == AutomatchState.waitingForAllyPlaying)
                {
                    // TeamID -1 marks that no team had room for our players.
                    AutomatchTeamInfo fillingTeamInfo = GetInfoForTeamBeingFilled(newLobbyInfo.Lobby.TeamInfo,
                        newLobbyInfo.Lobby.MaxTeamSize, ourTeamInfo.PlayerCount);
                    if (fillingTeamInfo.TeamID != -1)
                    {
                        //try to get ourMMR based on the mmr of the players that are already in their 'team';
                        ourMMR = ((fillingTeamInfo.PlayerCount * fillingTeamInfo.MMR) +
                                  ourTeamInfo.PlayerCount * ourTeamInfo.MMR) /
                                 (fillingTeamInfo.PlayerCount + ourTeamInfo.PlayerCount);
                        theirMMR = GetAverageOpponentMMR(newLobbyInfo.Lobby.TeamInfo, fillingTeamInfo.TeamID);
                        return true;
                    }
                }
            }
            else
            {
                ourMMR = ourTeamInfo.MMR;
                // Passing -1 excludes no team with a real ID, so every team with a known rating
                // counts.
                theirMMR = GetAverageOpponentMMR(newLobbyInfo.Lobby.TeamInfo, -1);
                return true;
            }

            ourMMR = -1;
            theirMMR = -1;
            return false;
        }

        public static LobbyCompareResult CompareRanked(LobbyEvaluationInfo newLobbyInfo,
            LobbyEvaluationInfo currentLobbyInfo, LobbyEvaluationState evaluationState, UInt32 currentPlaylistBitmask)
        {
            // A smaller rating gap wins outright. Only an exact tie falls through to the unranked
            // rules.
            if (newLobbyInfo.MinMMRDiff < currentLobbyInfo.MinMMRDiff)
            {
                return LobbyCompareResult.PreferNew;
            }
            else if (newLobbyInfo.MinMMRDiff == currentLobbyInfo.MinMMRDiff)
            {
                return CompareUnranked(newLobbyInfo, currentLobbyInfo, evaluationState, currentPlaylistBitmask);
            }

            return LobbyCompareResult.PreferCurrent;
        }

        public static LobbyCompareResult CompareUnranked(LobbyEvaluationInfo newLobbyInfo,
            LobbyEvaluationInfo currentLobbyInfo, LobbyEvaluationState evaluationState, UInt32 currentPlaylistBitmask)
        {
            // More players wins. At equal counts, opponents keep the current lobby and only allies
            // compare further.
            if (newLobbyInfo.PlayerCount > currentLobbyInfo.PlayerCount)
            {
                return LobbyCompareResult.PreferNew;
            }
            else if (newLobbyInfo.PlayerCount == currentLobbyInfo.PlayerCount &&
                     evaluationState == LobbyEvaluationState.Allies)
            {
                //we are actively trying to fill another lobby, so it should have priority
                if (CompareAlliedStates(newLobbyInfo.Lobby.AutomatchState, currentLobbyInfo.Lobby.AutomatchState) ==
                    LobbyCompareResult.PreferNew)
                {
                    return LobbyCompareResult.PreferNew;
                }

                return CompareGameModes(currentPlaylistBitmask, newLobbyInfo, currentLobbyInfo);
            }

            return LobbyCompareResult.PreferCurrent;
        }

        private static LobbyCompareResult CompareAlliedStates(AutomatchState newLobbyState,
            AutomatchState currentLobbyState)
        {
            // Preference order is waitingForAllyFilling, then waitingForAllyPlaying, then filling,
            // then any other state. The new lobby wins only if its state ranks strictly higher.
            if (newLobbyState == AutomatchState.waitingForAllyFilling && currentLobbyState != AutomatchState.waitingForAllyFilling)
            {
                return LobbyCompareResult.PreferNew;
            }
            else if (newLobbyState == AutomatchState.waitingForAllyPlaying && currentLobbyState != AutomatchState.waitingForAllyFilling &&
                     currentLobbyState != AutomatchState.waitingForAllyPlaying)
            {
                return LobbyCompareResult.PreferNew;
            }
            else if (newLobbyState == AutomatchState.filling && currentLobbyState != AutomatchState.waitingForAllyFilling &&
                     currentLobbyState != AutomatchState.waitingForAllyPlaying &&
                     currentLobbyState != AutomatchState.filling)
            {
                return LobbyCompareResult.PreferNew;
            }

            return LobbyCompareResult.PreferCurrent;
        }

        private static LobbyCompareResult CompareGameModes(uint ourPlaylistBitmask, LobbyEvaluationInfo newLobbyInfo,
            LobbyEvaluationInfo currentLobbyInfo)
        {
            // Example: ours 0b1011, new 0b0011 shares 2 bits, current 0b1000 shares 1, so the new
            // lobby is preferred.
            var numMatchingModesA = NumMatchingGameModes(ourPlaylistBitmask, newLobbyInfo.PlaylistBitMask);
            var numMatchingModesB = NumMatchingGameModes(ourPlaylistBitmask, currentLobbyInfo.PlaylistBitMask);

            //if they both have the same number of matches, they are still considered equal.
            //so we only need to test if A is <= B.
            if (numMatchingModesA <= numMatchingModesB)
            {
                return LobbyCompareResult.PreferCurrent;
            }

            return LobbyCompareResult.PreferNew;
        }

        private static int NumMatchingGameModes(uint playlistBitmaskOne, uint playlistBitmaskTwo)
        {
            // The Hamming weight counts the set bits, so the result is the number of shared
            // playlists.
            return (int) Carbon.Core.Bitwise.HammingWeight((ulong) (playlistBitmaskOne & playlistBitmaskTwo));
        }

        private static int GetAverageOpponentMMR(AutomatchTeamInfo[] lobbyTeamInfo, int localTeamID)
        {
            var numTeams = 0;
            var totalMMR = 0;
            foreach (var teamInfo in lobbyTeamInfo)
            {
                // Teams with rating -1 are skipped. If none remain, the result is 0. Division
                // truncates, so 1500 and 1401 average to 1450.
                if (teamInfo.TeamID != localTeamID && teamInfo.MMR != -1)
                {
                    numTeams++;
                    totalMMR += teamInfo.MMR;
                }
            }

            if (numTeams > 0)
            {
                return totalMMR / numTeams;
            }

            return 0;
        }

        private static AutomatchTeamInfo GetInfoForTeamBeingFilled(AutomatchTeamInfo[] lobbyTeamInfo, int teamSize,
            int localTeamPlayerCount)
        {
            foreach (var teamInfo in lobbyTeamInfo)
            {
                // The first team in array order with enough room is chosen. Example: team size 4
                // and 2 local players, with teams of 3 and 2, picks the second team.
                if (teamInfo.PlayerCount + localTeamPlayerCount <= teamSize)
                {
                    return teamInfo;
                }
            }

            return AutomatchTeamInfo.kEmptyTeamInfo;
        }
    }
}
