/*
 * Builds small matches of online game sessions that talk over an in-memory loopback network, then
 * checks joining, APM and ping relay to the host's lobby, and surrender voting. Match makes one
 * network service, lobby, input service and session per team entry. It hooks each session's
 * surrender events to record text lines. It initialises every session, lets player 0 create a
 * group and the rest join it, then pumps three frames. Each test changes one player's state, pumps
 * more frames, and asserts on lobby data or the recorded lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Carbon.Core.Collections;
using Carbon.Network;
using Carbon.Presentation.Unity;
using Carbon.Simulation.Data;
using Game.Common.Legacy;
using Systems.Online.Network;
using Xunit;

namespace Systems.Online.Tests
{
    /// <summary>
    /// xUnit runs tests that share this collection name one at a time, never in parallel with each
    /// other.
    /// </summary>
    [Collection("Static network settings")]
    public class OnlineGameSessionTests
    {
        /// <summary>
        /// One player per team ID given; the first player hosts, the others join its group.
        /// </summary>
        private sealed class Match
        {
            /// <summary>
            /// In all of these lists, index i belongs to player i, whose team is teams[i] in the
            /// constructor.
            /// </summary>
            public readonly List<OnlineNetworkService> Services = new List<OnlineNetworkService>();
            public readonly List<NetworkPlayerID> IDs = new List<NetworkPlayerID>();
            public readonly List<SharedLobbyData> Lobbies = new List<SharedLobbyData>();
            public readonly List<InputService> Inputs = new List<InputService>();
            public readonly List<OnlineGameSession> Sessions = new List<OnlineGameSession>();
            /// <summary>
            /// Each entry reads "playerN: playerA beat playerB", where N is the session that raised
            /// the event.
            /// </summary>
            public readonly List<string> Ended = new List<string>();
            public readonly List<string> VoteChanges = new List<string>();

            public Match(params int[] teams)
            {
                // A single loopback network is shared by every transport, so the services can
                // reach each other.
                var network = new LoopbackNetwork();
                var slots = new List<PlayerLoadoutSlot>();
                foreach (var team in teams)
                {
                    // The slot's player ID comes from the service's connection manager, so all
                    // slots exist before any session is built.
                    var service = new OnlineNetworkService(new LoopbackTransportLayer(network));
                    Services.Add(service);
                    IDs.Add(Manager(service).LocalPlayerID);
                    slots.Add(new PlayerLoadoutSlot { PlayerType = PlayerType.kPlayer, NetworkPlayerID = IDs[IDs.Count - 1], TeamID = team });
                }

                for (int player = 0; player < teams.Length; player++)
                {
                    // Every player gets its own lobby object, but all of them are built from the
                    // same slot list.
                    var lobby = new SharedLobbyData(slots);
                    var input = new InputService();
                    var session = new OnlineGameSession(Manager(Services[player]), new Collection<NetworkPlayerID>(IDs), slots, lobby, Services[player], input);
                    var name = "player" + player;
                    // name is declared inside the loop, so each handler labels lines with its own
                    // player; the third argument is ignored.
                    session.SurrenderGameEnded += (winner, loser, isMoreTwoTeams) => Ended.Add(name + ": " + Name(winner) + " beat " + Name(loser));
                    // Only the voting flag is recorded, giving lines such as "player1: False"; the
                    // team argument is dropped.
                    session.SurrenderVoteChanged += (isVoting, team) => VoteChanges.Add(name + ": " + isVoting);
                    session.Initialize();
                    Lobbies.Add(lobby);
                    Inputs.Add(input);
                    Sessions.Add(session);
                }

                // The group is sized to the player count; CreateGroup must run before the joins,
                // which read Sessions[0].GroupID.
                Sessions[0].CreateGroup(teams.Length);
                foreach (var session in Sessions.Skip(1))
                {
                    session.JoinGroup(Sessions[0].GroupID);
                }
                Frames(3);
            }

            private static SessionGroupConnectionManager Manager(NetworkService service)
            {
                // The cast throws InvalidCastException if the service's session manager is of any
                // other type.
                return (SessionGroupConnectionManager)service.SessionConnectionManager;
            }

            public string Name(NetworkPlayerID playerID)
            {
                // An ID that is not in the list gives IndexOf -1, so the name becomes "player-1".
                return "player" + IDs.IndexOf(playerID);
            }

            public void Frames(int count)
            {
                for (int frame = 0; frame < count; frame++)
                {
                    // Within a frame every service updates before any session does.
                    Services.ForEach(service => service.Update());
                    Sessions.ForEach(session => session.Update());
                }
            }
        }

        [Fact]
        public void ClientJoinAndAPMReachHost()
        {
            var match = new Match(0, 1);

            // Only the client's counter changes; after three frames the host's lobby must report
            // 87 for player 1.
            match.Inputs[1].UserAPMCounter.MatchPerMinute = 87;
            match.Frames(3);

            Assert.True(match.Sessions[0].IsHost);
            Assert.Equal(match.IDs[0], match.Sessions[1].HostPlayerID);
            Assert.DoesNotContain(match.IDs[1], match.Sessions[0].mUnconnectedPlayers);
            Assert.Equal(87, match.Lobbies[0].GetAPMInfo(match.IDs[1]));
        }

        [Fact]
        public void PingUpdatePublishesRoundedVariance()
        {
            var match = new Match(0, 1);
            var host = match.Services[0];
            // These hand-ordered updates, with a 30 ms pause, give the host a measured ping round
            // trip, so the variance is above zero.
            host.Update();
            Thread.Sleep(30);
            match.Services[1].Update();
            host.Update();
            match.Services[1].Update();
            host.Update();

            var variance = ((ConnectionManagerBase)host.ConnectionManager).VariancePing;
            Assert.True(variance > 0);
            // For a fractional variance, Convert.ToInt32 rounds to the nearest integer with halves
            // going to even, e.g. 2.5 gives 2 and 3.7 gives 4.
            Assert.Equal(Convert.ToInt32(variance), match.Lobbies[0].VariancePing);
        }

        [Fact]
        public void LoneClientSurrenderEndsMatchForBoth()
        {
            var match = new Match(0, 1);

            // Player 1 is alone on team 1, so its single vote decides the surrender.
            match.Sessions[1].VoteSurrender(SurrenderState.kSurrenderVote);
            match.Frames(3);

            // The lines are sorted, so the order in which the two sessions raise the event does
            // not matter.
            Assert.Equal(new[] { "player0: player0 beat player1", "player1: player0 beat player1" }, match.Ended.OrderBy(line => line));
        }

        [Fact]
        public void DeclinedAllyFailsVoteForBothAllies()
        {
            // Teams 0, 1, 1 make players 1 and 2 allies, so one vote is not enough.
            var match = new Match(0, 1, 1);

            match.Sessions[1].VoteSurrender(SurrenderState.kSurrenderVote);
            match.Frames(3);
            // Team 1 is still voting here because player 2 has not answered yet.
            Assert.Equal(SurrenderState.kSurrenderVote, match.Lobbies[0].GetSurrenderTeamState(1));
            // Cleared so that only changes caused by the decline are checked.
            match.VoteChanges.Clear();
            match.Sessions[2].VoteSurrender(SurrenderState.kSurrenderDeclined);
            match.Frames(3);

            Assert.Contains("player1: False", match.VoteChanges);
            Assert.Contains("player2: False", match.VoteChanges);
            Assert.Empty(match.Ended);
        }

        [Fact]
        public void AllyWhoLeftIsOutOfTheVote()
        {
            var match = new Match(0, 1, 1);

            // Player 2 leaves before the vote, so player 1's vote alone ends the match.
            match.Sessions[2].Shutdown();
            match.Frames(3);
            match.Sessions[1].VoteSurrender(SurrenderState.kSurrenderVote);
            match.Frames(3);

            Assert.Contains("player0: player0 beat player1", match.Ended);
            Assert.Contains("player1: player0 beat player1", match.Ended);
        }
    }
}
