/*
 * Tests LobbyEvaluationInfo's static helpers. IsLobbyValid runs its checks in a fixed order and
 * reports the first one that fails, and GetMMRRatings derives our side's and the other side's
 * rating from a candidate lobby. CompareRanked and CompareUnranked choose between a new candidate
 * and the current one. Within a test, the same AutomatchLobby is changed step by step after the
 * candidate is built from it, and each assertion expects the result to follow that change.
 */
using Carbon.Online.MatchMaking;
using Systems.Online.MatchMaking;
using Xunit;
using static Systems.Online.MatchMaking.LobbyEvaluationInfo;

namespace Systems.Online.Tests
{
    public class LobbyEvaluationInfoTests
    {
        private static AutomatchTeamInfo Team(int teamID, int playerCount, int mmr)
        {
            return new AutomatchTeamInfo { TeamID = teamID, PlayerCount = playerCount, MMR = mmr };
        }

        private static AutomatchLobby OurLobby()
        {
            // Our side for every check: two teams, with our team 0 holding 2 players rated 1500
            // and team 1 empty with no rating.
            return new AutomatchLobby { TeamCount = 2, LocalTeamID = 0, NumTeamsOccupied = 1, TeamInfo = new[] { Team(0, 2, 1500), Team(1, 0, -1) } };
        }

        [Fact]
        public void AllyChecksFailInOrderThenPass()
        {
            var lobby = new AutomatchLobby { TeamCount = 3, AutomatchState = AutomatchState.searching, Playlist = "4", MaxTeamSize = 3 };
            var candidate = new LobbyEvaluationInfo(lobby);
            // OurLobby is rebuilt on each call, so no check sees a lobby left over from an earlier
            // one.
            EvaluationResult Check() => IsLobbyValid(candidate, LobbyEvaluationState.Allies, 3, OurLobby(), 4);

            // With no TeamInfo, this check fails before the team count or the state is looked at.
            Assert.Equal(EvaluationResult.MissingTeamInfo, Check());
            lobby.TeamInfo = new[] { Team(0, -1, 1000), Team(1, 1, 1200) };
            // Three teams against our two fail next; team 0's player count of -1 is left for a
            // later check.
            Assert.Equal(EvaluationResult.IncompatibleTeamCounts, Check());
            lobby.TeamCount = 2;
            // With two teams, the searching state is refused when looking for allies.
            Assert.Equal(EvaluationResult.NotInRequiredAllyStates, Check());
            lobby.AutomatchState = AutomatchState.filling;
            // Filling passes the state check, so team 0's unset player count is reported next.
            Assert.Equal(EvaluationResult.MissingHomeTeamCount, Check());
            // TeamInfo is an array of structs, so the indexed assignment changes the stored
            // element itself.
            lobby.TeamInfo[0].PlayerCount = 2;
            // Playlist "4" is rejected against the mode argument 3, while "6" on the next step is
            // accepted.
            Assert.Equal(EvaluationResult.NoMatchingGameModes, Check());
            lobby.Playlist = "6";
            // With 2 players on the candidate's team 0 and 2 on ours, MaxTeamSize 3 fails this
            // check and 4 passes it.
            Assert.Equal(EvaluationResult.NotEnoughFreeSlotsOnAlliedTeam, Check());
            lobby.MaxTeamSize = 4;
            Assert.Equal(EvaluationResult.OK, Check());
        }

        [Fact]
        public void OpponentChecksFailInOrderThenPass()
        {
            var lobby = new AutomatchLobby { TeamCount = 2, AutomatchState = AutomatchState.filling, Playlist = "1", TeamInfo = new[] { Team(0, 1, 1000), Team(1, 1, 1200) } };
            var candidate = new LobbyEvaluationInfo(lobby);
            EvaluationResult Check() => IsLobbyValid(candidate, LobbyEvaluationState.Opponents, 1, OurLobby(), 4);

            // For opponents the state rule is the reverse of the ally case: filling is refused and
            // searching is accepted.
            Assert.Equal(EvaluationResult.NotInRequiredOpponentStates, Check());
            lobby.AutomatchState = AutomatchState.searching;
            // NumEmptyTeams starts at 0, which leaves no free team; one empty team is enough to
            // pass.
            Assert.Equal(EvaluationResult.NotEnoughFreeTeamSlots, Check());
            lobby.NumEmptyTeams = 1;
            Assert.Equal(EvaluationResult.OK, Check());
            // A state value of 2 matches neither of the two states used above and gives
            // GeneralError.
            Assert.Equal(EvaluationResult.GeneralError, IsLobbyValid(candidate, (LobbyEvaluationState)2, 1, OurLobby(), 4));
        }

        [Fact]
        public void MMRRatingsFollowAllyStateAndOpponents()
        {
            // Team 0 has 3 players at 1000, team 1 has one player at 2000, and team 2 has two
            // players with no rating; our team is one player at 1600.
            var lobby = new AutomatchLobby { MaxTeamSize = 3, TeamInfo = new[] { Team(0, 3, 1000), Team(1, 1, 2000), Team(2, 2, -1) } };
            var candidate = new LobbyEvaluationInfo(lobby);
            var ourTeam = Team(0, 1, 1600);
            string Ratings(LobbyEvaluationState state) =>
                GetMMRRatings(candidate, state, ourTeam, out int ours, out int theirs) + " " + ours + " " + theirs;

            lobby.AutomatchState = AutomatchState.filling;
            // In filling, our side keeps our own 1600 and the other side is team 0's 1000.
            Assert.Equal("True 1600 1000", Ratings(LobbyEvaluationState.Allies));
            lobby.AutomatchState = AutomatchState.waitingForAllyFilling;
            // Our team and team 0 are averaged by player count, (1600 x 1 + 1000 x 3) / 4 = 1150,
            // and team 1's 2000 becomes the other side.
            Assert.Equal("True 1150 2000", Ratings(LobbyEvaluationState.Allies));
            lobby.AutomatchState = AutomatchState.waitingForAllyPlaying;
            // Here team 1 joins our side instead, giving (1600 x 1 + 2000 x 1) / 2 = 1800, and
            // team 0's 1000 is the other side.
            Assert.Equal("True 1800 1000", Ratings(LobbyEvaluationState.Allies));
            lobby.MaxTeamSize = 1;
            // Dropping MaxTeamSize to 1 turns the same case into false, with both ratings -1.
            Assert.Equal("False -1 -1", Ratings(LobbyEvaluationState.Allies));
            lobby.AutomatchState = AutomatchState.searching;
            Assert.Equal("False -1 -1", Ratings(LobbyEvaluationState.Allies));
            // For opponents our side stays at 1600 and theirs is 1500. That is the plain mean of
            // the rated teams, 1000 and 2000, not the player-weighted (3000 + 2000) / 4 = 1250.
            Assert.Equal("True 1600 1500", Ratings(LobbyEvaluationState.Opponents));
        }

        [Fact]
        public void RankedComparePrefersSmallerGapAndFallsThroughOnTie()
        {
            var current = new LobbyEvaluationInfo(new AutomatchLobby { SlotsActive = 2 }) { MinMMRDiff = 50 };
            var closer = new LobbyEvaluationInfo(new AutomatchLobby { SlotsActive = 1 }) { MinMMRDiff = 10 };
            var fuller = new LobbyEvaluationInfo(new AutomatchLobby { SlotsActive = 3 }) { MinMMRDiff = 50 };

            // A gap of 10 beats a gap of 50 even though that lobby has fewer active slots.
            Assert.Equal(LobbyCompareResult.PreferNew, CompareRanked(closer, current, LobbyEvaluationState.Opponents, 0));
            Assert.Equal(LobbyCompareResult.PreferCurrent, CompareRanked(current, closer, LobbyEvaluationState.Opponents, 0));
            // Equal gaps fall through to SlotsActive, where 3 beats 2.
            Assert.Equal(LobbyCompareResult.PreferNew, CompareRanked(fuller, current, LobbyEvaluationState.Opponents, 0));
        }

        [Fact]
        public void UnrankedComparePrefersPlayersThenAllyStateThenModes()
        {
            LobbyEvaluationInfo Candidate(int players, AutomatchState state, string playlist) =>
                new LobbyEvaluationInfo(new AutomatchLobby { SlotsActive = players, AutomatchState = state, Playlist = playlist });
            var current = Candidate(2, AutomatchState.waitingForAllyPlaying, "1");

            // Player count is compared first: 3 beats 2 even with the filling state and playlist
            // "0".
            Assert.Equal(LobbyCompareResult.PreferNew, CompareUnranked(Candidate(3, AutomatchState.filling, "0"), current, LobbyEvaluationState.Opponents, 7));
            // A lobby with fewer players loses whatever its state and playlist.
            Assert.Equal(LobbyCompareResult.PreferCurrent, CompareUnranked(Candidate(1, AutomatchState.waitingForAllyFilling, "7"), current, LobbyEvaluationState.Allies, 7));
            // With players tied under Opponents, the waitingForAllyFilling candidate with playlist
            // "7" still loses to the current one.
            Assert.Equal(LobbyCompareResult.PreferCurrent, CompareUnranked(Candidate(2, AutomatchState.waitingForAllyFilling, "7"), current, LobbyEvaluationState.Opponents, 7));
            // Under Allies, waitingForAllyFilling beats the current waitingForAllyPlaying, even
            // with playlist "0".
            Assert.Equal(LobbyCompareResult.PreferNew, CompareUnranked(Candidate(2, AutomatchState.waitingForAllyFilling, "0"), current, LobbyEvaluationState.Allies, 7));
            // Under Allies, filling ranks below waitingForAllyPlaying.
            Assert.Equal(LobbyCompareResult.PreferCurrent, CompareUnranked(Candidate(2, AutomatchState.filling, "1"), current, LobbyEvaluationState.Allies, 7));
            // When players and state are both equal, the playlist decides: "3" is preferred over
            // the current "1", while "2" on the next line is not.
            Assert.Equal(LobbyCompareResult.PreferNew, CompareUnranked(Candidate(2, AutomatchState.waitingForAllyPlaying, "3"), current, LobbyEvaluationState.Allies, 7));
            Assert.Equal(LobbyCompareResult.PreferCurrent, CompareUnranked(Candidate(2, AutomatchState.waitingForAllyPlaying, "2"), current, LobbyEvaluationState.Allies, 7));
        }
    }
}
