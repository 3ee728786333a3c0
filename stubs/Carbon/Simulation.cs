// Stand-in for the game engine's frame loop and simulation (Carbon, Carbon.Simulation). The
// simulation's own network messages are not part of this stand-in, so registering them adds none.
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
