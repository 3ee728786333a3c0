// Stand-in for the game engine's frame loop, simulation and presentation (Carbon,
// Carbon.Simulation, Carbon.Presentation.Unity). The simulation's own network messages are not
// part of this stand-in, so registering them adds none; the input device's APM is a plain value
// that the caller sets.
using Carbon.Network;

namespace Carbon
{
    /// <summary>
    /// A part that the presentation loop updates once a frame.
    /// </summary>
    public interface IPresUpdate
    {
        string Name { get; }
        void Update();
    }
}

namespace Carbon.Simulation
{
    public static class CarbonSimNetworkMessageRegistrar
    {
        public static void Register(NetworkMessageFactory messageFactory)
        {
        }

        public static void Deregister(NetworkMessageFactory messageFactory)
        {
        }
    }
}

namespace Carbon.Simulation.Data
{
    public enum PlayerType
    {
        kPlayer,
        kObserver
    }

    /// <summary>
    /// One player's place in the match: player or observer, and the team it plays on.
    /// </summary>
    public class PlayerLoadoutSlot
    {
        public PlayerType PlayerType { get; set; }
        public NetworkPlayerID NetworkPlayerID { get; set; }
        public int TeamID { get; set; }
    }
}

namespace Carbon.Presentation.Unity
{
    public class APMCounter
    {
        public int MatchPerMinute { get; set; }
    }

    public class InputService
    {
        public APMCounter UserAPMCounter { get; } = new APMCounter();
    }
}
