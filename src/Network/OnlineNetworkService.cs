using Carbon.Network;
using Systems.Online.Common.Utility;

namespace Systems.Online.Network
{
    /// <summary>
    /// The network service of one player: a freshly generated local ID, a connection manager and a
    /// session group manager over the transport it is given.
    /// </summary>
    public class OnlineNetworkService : NetworkService
    {
        public OnlineNetworkService(TransportLayerBase transportLayer)
        {
            var playerIDManager = new NetworkPlayerIDManager(LocalPlayerIDGenerator.NewID());
            Initialize(new SessionGroupConnectionManager(playerIDManager), new ConnectionManagerBase(playerIDManager), transportLayer, playerIDManager);
        }
    }
}
