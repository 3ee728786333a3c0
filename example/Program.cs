/*
 * Runs a scripted two-player match in one process: two services on one loopback network and one
 * OnlineGameSession for each, then a fixed sequence of group creation, joining, frames, a
 * surrender vote and shutdown. Each frame updates every service, then every session, then sleeps.
 * Both sessions share the member list and the slot list, but each gets its own lobby data and
 * input service. Sessions are shut down before the services they were built on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Carbon.Core.Collections;
using Carbon.Network;
using Carbon.Presentation.Unity;
using Carbon.Simulation.Data;
using Game.Common.Legacy;
using Systems.Online;
using Systems.Online.Network;

// Two players on one in-memory network, 1 against 1: the host opens the match session's group,
// the client joins it; the client's APM reaches the host, then the client surrenders.
var network = new LoopbackNetwork();
var services = new[] { new OnlineNetworkService(new LoopbackTransportLayer(network)), new OnlineNetworkService(new LoopbackTransportLayer(network)) };
var managers = Array.ConvertAll(services, service => (SessionGroupConnectionManager)service.SessionConnectionManager);
var members = new Collection<NetworkPlayerID> { managers[0].LocalPlayerID, managers[1].LocalPlayerID };
var slots = new List<PlayerLoadoutSlot>
{
    new PlayerLoadoutSlot { PlayerType = PlayerType.kPlayer, NetworkPlayerID = members[0], TeamID = 0 },
    new PlayerLoadoutSlot { PlayerType = PlayerType.kPlayer, NetworkPlayerID = members[1], TeamID = 1 }
};
string[] names = { "host", "client" };
// Finds a name by the ID's position in members, so the host is index 0; an ID that is not in
// members gives -1, and names[-1] throws.
string NameOf(NetworkPlayerID playerID) => names[members.IndexOf(playerID)];

// Both players see the same teams because both copies are built from the same slots, but each
// session records APM and votes only in its own copy, so the APM below is read from the host's,
// lobbies[0].
var lobbies = new[] { new SharedLobbyData(slots), new SharedLobbyData(slots) };
var inputs = new[] { new InputService(), new InputService() };
var sessions = new OnlineGameSession[2];
for (int player = 0; player < 2; player++)
{
    // Copied inside the loop because a lambda capturing the for variable player would see 2 once
    // the loop ends, and names[2] is out of range.
    var name = names[player];
    sessions[player] = new OnlineGameSession(managers[player], members, slots, lobbies[player], services[player], inputs[player]);
    sessions[player].SurrenderGameEnded += (winner, loser, isMoreTwoTeams) => Console.WriteLine($"{name}: {NameOf(winner)} won, {NameOf(loser)} surrendered");
    sessions[player].Initialize();
}

void Frames(int count)
{
    for (int frame = 0; frame < count; frame++)
    {
        foreach (var service in services)
        {
            service.Update();
        }
        foreach (var session in sessions)
        {
            session.Update();
        }
        Thread.Sleep(16); // one frame at 60 fps
    }
}

sessions[0].CreateGroup(2);
sessions[1].JoinGroup(sessions[0].GroupID);
inputs[1].UserAPMCounter.MatchPerMinute = 120;
Frames(6);
Console.WriteLine($"APM of the client at the host: {lobbies[0].GetAPMInfo(members[1])}");
Console.WriteLine($"Ping variance at the host: {lobbies[0].VariancePing} ms^2");

sessions[1].VoteSurrender(SurrenderState.kSurrenderVote);
Frames(3);

foreach (var session in sessions)
{
    session.Shutdown();
}
foreach (var service in services)
{
    service.Shutdown();
}
