/*
 * Checks that ServiceMessage payloads keep their values through a protobuf-net serialize and
 * deserialize in memory. One test fills the matchmaking branch with nested discovery and
 * reservation parts, and the other fills the player group branch with an array of data-change
 * entries. Each test compares only the fields it set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using Systems.Online.Common.Messages;
using Systems.Online.Common.Messages.Matchmaking;
using Systems.Online.Common.Messages.PlayerGroups;
using Xunit;

namespace Systems.Online.Tests
{
    public class MessageTests
    {
        private static ServiceMessage RoundTrip(ServiceMessage message)
        {
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, message);
                // After writing, the stream sits at its end; without rewinding, deserializing
                // would read nothing back.
                stream.Position = 0;
                return Serializer.Deserialize<ServiceMessage>(stream);
            }
        }

        [Fact]
        public void MatchmakingPayloadSurvivesRoundTrip()
        {
            // KeyValues is a map and Peers below is a list, so map fields and repeated fields are
            // both carried through the round trip.
            var response = new DiscoveryMessage.SearchResponse { Id = "lobby", Name = "Open game", SlotsActive = 3, HostPlayerID = 42 };
            response.KeyValues = new Dictionary<string, string> { { "a", "1" }, { "b", "2" } };
            var message = new ServiceMessage
            {
                Header = new ServiceMessage.MessageHeader { MsgType = ServiceMessage.MessageType.Matchmaking, Recipient = 7 },
                MatchmakingMsg = new MatchmakingMessage
                {
                    Id = MatchmakingMessage.MessageId.Reservation,
                    TransactionID = Guid.NewGuid(),
                    Discovery = new DiscoveryMessage { Response = response },
                    Reservation = new ReservationMessage { Request = new ReservationMessage.ReservationRequest { Peers = new List<string> { "p1", "p2" } } }
                }
            };

            var decoded = RoundTrip(message);

            Assert.Equal(ServiceMessage.MessageType.Matchmaking, decoded.Header.MsgType);
            Assert.Equal(7UL, decoded.Header.Recipient);
            // A new Guid on each run checks that the whole value survives rather than one fixed
            // value.
            Assert.Equal(message.MatchmakingMsg.TransactionID, decoded.MatchmakingMsg.TransactionID);
            Assert.Equal(MatchmakingMessage.MessageId.Reservation, decoded.MatchmakingMsg.Id);
            var decodedResponse = decoded.MatchmakingMsg.Discovery.Response;
            // Comparing a tuple checks the nested response's four scalar fields in one assertion.
            Assert.Equal(("lobby", "Open game", 3, 42UL), (decodedResponse.Id, decodedResponse.Name, decodedResponse.SlotsActive, decodedResponse.HostPlayerID));
            // xUnit compares the two dictionaries by their key-value pairs, not by reference.
            Assert.Equal(response.KeyValues, decodedResponse.KeyValues);
            Assert.Equal(new[] { "p1", "p2" }, decoded.MatchmakingMsg.Reservation.Request.Peers);
        }

        [Fact]
        public void PlayerGroupPayloadSurvivesRoundTrip()
        {
            var message = new ServiceMessage
            {
                Header = new ServiceMessage.MessageHeader { MsgType = ServiceMessage.MessageType.PlayerGroups, Source = 3 },
                GroupMsg = new PlayerGroupMessage
                {
                    EventType = PlayerGroupMessage.GroupEvent.DataChanged,
                    GroupID = 9,
                    DataChangedEvent = new[]
                    {
                        new PlayerGroupMessage.DataChangedEventData { Key = "map", Value = new byte[] { 1, 2 } },
                        new PlayerGroupMessage.DataChangedEventData { Key = "mode", Value = new byte[] { 3 } }
                    }
                }
            };

            var decoded = RoundTrip(message);

            Assert.Equal(3UL, decoded.Header.Source);
            Assert.Equal(PlayerGroupMessage.GroupEvent.DataChanged, decoded.GroupMsg.EventType);
            Assert.Equal(9UL, decoded.GroupMsg.GroupID);
            // Reading the keys back in sending order shows that the array keeps its order; the
            // byte values are checked entry by entry below.
            Assert.Equal(new[] { "map", "mode" }, Array.ConvertAll(decoded.GroupMsg.DataChangedEvent, data => data.Key));
            Assert.Equal(new byte[] { 1, 2 }, decoded.GroupMsg.DataChangedEvent[0].Value);
            Assert.Equal(new byte[] { 3 }, decoded.GroupMsg.DataChangedEvent[1].Value);
        }
    }
}
