/*
 * Tests OnlineNetworkService over an in-memory LoopbackNetwork. Two services updated in turn must
 * ping each other, separately loaded copies of the assembly must hand out different local player
 * IDs, and threaded mode must keep calling UpdateNetwork on its own until Shutdown. The threaded
 * test flips the static sNetworkServiceThreaded switch, which is why the class joins a collection
 * that xUnit does not run alongside other tests.
 */
using System.Collections.Generic;
using System.Runtime.Loader;
using System.Threading;
using Carbon.Network;
using Systems.Online.Network;
using Xunit;

namespace Systems.Online.Tests
{
    [CollectionDefinition("Static network settings", DisableParallelization = true)]
    public class StaticNetworkSettings
    {
    }

    [Collection("Static network settings")]
    public class NetworkServiceTests
    {
        private class CountingNetworkService : OnlineNetworkService
        {
            /// <summary>
            /// The worker thread writes this field while the test thread reads it, so increments go
            /// through Interlocked.
            /// </summary>
            public int Ticks;

            public CountingNetworkService(TransportLayerBase transportLayer) : base(transportLayer)
            {
            }

            protected override void UpdateNetwork()
            {
                Interlocked.Increment(ref Ticks);
                // Calling the base keeps the real network work running; the override only adds the
                // count.
                base.UpdateNetwork();
            }
        }

        private static NetworkPlayerID LocalID(NetworkService service)
        {
            // The cast assumes the session manager is a SessionGroupConnectionManager; any other
            // type throws InvalidCastException.
            return ((SessionGroupConnectionManager)service.SessionConnectionManager).LocalPlayerID;
        }

        [Fact]
        public void ServicesPingEachOtherOnUpdate()
        {
            var network = new LoopbackNetwork();
            var first = new OnlineNetworkService(new LoopbackTransportLayer(network));
            var second = new OnlineNetworkService(new LoopbackTransportLayer(network));
            var firstPinged = new List<NetworkPlayerID>();
            var secondPinged = new List<NetworkPlayerID>();
            // The handlers record which player was pinged and ignore the ping time.
            first.ConnectionManager.NetworkConnectionPingUpdate += (player, ms) => firstPinged.Add(player);
            second.ConnectionManager.NetworkConnectionPingUpdate += (player, ms) => secondPinged.Add(player);

            for (int frame = 0; frame < 3; frame++)
            {
                first.Update();
                second.Update();
            }

            Assert.NotEqual(LocalID(first), LocalID(second));
            Assert.Contains(LocalID(second), firstPinged);
            Assert.Contains(LocalID(first), secondPinged);
            // A service never records a ping to itself.
            Assert.DoesNotContain(LocalID(first), firstPinged);
        }

        [Fact]
        public void ClientsStartedTogetherGetDifferentIDs()
        {
            // Each load context has its own copy of the ID generator, as a second client process would.
            ulong NewIDInAnotherClient()
            {
                // No name and isCollectible true, so the context can be unloaded once the call is
                // done.
                var context = new AssemblyLoadContext(null, true);
                // Loading from the assembly's path gives a copy with its own static fields, apart
                // from the copy this test runs in.
                var generator = context.LoadFromAssemblyPath(typeof(NetworkService).Assembly.Location).GetType("Systems.Online.Common.Utility.LocalPlayerIDGenerator");
                var id = (NetworkPlayerID)generator.GetMethod("NewID").Invoke(null, null);
                context.Unload();
                return id.ID;
            }

            // Both copies start from the same fresh static state, so the two IDs can only differ
            // if NewID draws on more than that state.
            Assert.NotEqual(NewIDInAnotherClient(), NewIDInAnotherClient());
        }

        [Fact]
        public void WorkerTicksUntilShutdownWhenThreaded()
        {
            // The switch is set before construction because the worker is expected to tick without
            // any Update call from the test.
            NetworkService.sNetworkServiceThreaded.Value = true;
            try
            {
                var service = new CountingNetworkService(new LoopbackTransportLayer(new LoopbackNetwork()));
                // SpinUntil returns false after 5000 ms, which fails the test if the worker never
                // reaches three ticks.
                Assert.True(SpinWait.SpinUntil(() => service.Ticks >= 3, 5000));

                service.Shutdown();
                int ticks = service.Ticks;
                // The count must stay the same for 100 ms after Shutdown, showing that the worker
                // has stopped.
                Thread.Sleep(100);

                Assert.Equal(ticks, service.Ticks);
            }
            finally
            {
                // The switch is reset even when an assertion fails, so later tests run unthreaded.
                NetworkService.sNetworkServiceThreaded.Value = false;
            }
        }
    }
}
