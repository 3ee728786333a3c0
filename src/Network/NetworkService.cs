/*
 * Drives the networking stack of transport layer, connection manager and session connection
 * manager, stepping them in that order either from the caller's Update or from a dedicated ticker
 * task. Initialize must run first: it wires the three parts to a shared clock and message factory
 * and, if threading is on at that moment, starts the ticker that calls UpdateThread. Each step in
 * either mode goes through UpdateNetwork, which wraps every part in a profiler sample. Shutdown
 * stops the ticker before shutting the parts down and deregistering the factory.
 */
using Carbon;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Threading;
using Carbon.Core.Utility.Profiler;
using Carbon.Network;
using Carbon.Simulation;
using System;

namespace Systems.Online.Network
{
    public abstract class NetworkService : INetworkService, IPresUpdate
    {

        /// <summary>
        /// Categories the profiler groups samples under; UpdateNetwork files the transport sample
        /// under TransportUpdate and both manager samples under Update.
        /// </summary>
        public enum NetworkProfilerCategories
        {
            Update,
            TransportUpdate,
            MessageParsing,
            MessagePosting
        }


        #region Constant Variables
        /// <summary>
        /// Period handed to the ticker's TimedTaskSchedule when the service runs threaded.
        /// </summary>
        private const int kNetworkTickerPeriodMS = 10;
        #endregion

        #region Config vars
        [DemoConfigVariable]
        public static ConfigBoolVar sNetworkServiceThreaded = new ConfigBoolVar("net", "threaded", "Should the networking services be run in their own thread.");
        #endregion

        public ScopeBasedProfiler<NetworkProfilerCategories> mNetworkProfiler;

        #region INetworkService
        /// <summary>
        /// Implemented explicitly, so this name is reachable only through an IPresUpdate reference.
        /// </summary>
        string IPresUpdate.Name { get { return ReflectionTypeHelpers.GetType<NetworkService>.kName; } }
        public IConnectionManager           ConnectionManager       { get; private set; }
        public ISessionConnectionManager    SessionConnectionManager{ get; private set; }
        public TransportLayerBase           TransportLayer          { get; private set; }
        public NetworkMessageFactory        NetworkMessageFactory   { get; private set; }
        #endregion

        /// <summary>
        /// Both stay null unless IsThreaded was true during Initialize; Update tests the ticker and
        /// Shutdown tests the task collection for exactly that.
        /// </summary>
        TaskCollection mNetworkTaskManager;
        TimedTaskSchedule mNetworkTicker;

        /// <summary>
        /// Read on every call, so the config value can be toggled while running; Update and
        /// UpdateThread each step the network only in their own mode, and Update steps it
        /// whenever no ticker was started.
        /// </summary>
        virtual protected bool IsThreaded { get { return sNetworkServiceThreaded.Value; } }

        protected void Initialize(ISessionConnectionManager sessionManager, IConnectionManager connectionManager, TransportLayerBase transportLayer, NetworkPlayerIDManager playerIDManager)
        {
            ConnectionManager = connectionManager;
            SessionConnectionManager = sessionManager;
            TransportLayer = transportLayer;

            var clock = new RealTimeClock();
            mNetworkProfiler = new ScopeBasedProfiler<NetworkProfilerCategories>(clock, ScopeBasedProfiler<NetworkProfilerCategories>.ProfilerViewType.kInlined, "Network (Legacy)");

            // The factory is created and registered before anything else is initialised, since the
            // transport and both managers receive it.
            NetworkMessageFactory = new NetworkMessageFactory();
            CarbonSimNetworkMessageRegistrar.Register(NetworkMessageFactory);

            // The transport is initialised before the managers because both are handed it.
            TransportLayer.Initialize(clock, NetworkMessageFactory);

            ConnectionManager.Initialize(clock, NetworkMessageFactory, TransportLayer);
            SessionConnectionManager.Initialize(clock, NetworkMessageFactory, TransportLayer);

            if (IsThreaded)
            {
                mNetworkTaskManager = new TaskCollection(1);
                mNetworkTicker = new TimedTaskSchedule(UpdateThread, "Network Update", kNetworkTickerPeriodMS);
                // Exceptions escaping the ticker's callback are routed to OnNetworkException,
                // which logs them on the network channel.
                mNetworkTicker.UnhandledException += OnNetworkException;

                mNetworkTaskManager.AddToCollection(mNetworkTicker);
                mNetworkTaskManager.StartTask(mNetworkTicker);
            }
        }

        public virtual void Shutdown()
        {
            // The ticker exists only if the service was threaded at Initialize, whatever the flag
            // says now.
            if (mNetworkTaskManager != null)
            {
                mNetworkTaskManager.TerminateTask(mNetworkTicker);
                mNetworkTaskManager.Clear();
            }
            mNetworkProfiler = null;
            ConnectionManager.Shutdown();
            SessionConnectionManager.Shutdown();
            TransportLayer.Shutdown();


            CarbonSimNetworkMessageRegistrar.Deregister(NetworkMessageFactory);
            NetworkMessageFactory = null;
        }

        public void Update()
        {
            // Steps here when not threaded, or when threading was switched on after Initialize so
            // no ticker exists. For example, flag off at start and on later still leaves Update
            // doing the work, while flag on at start and off later moves the work from
            // UpdateThread back to here.
            if (!IsThreaded || mNetworkTicker == null)
            {
                UpdateNetwork();
            }
        }

        private void UpdateThread()
        {
            // we check if the threading knob has been changed while the thread is alive.
            if (IsThreaded)
            {
                UpdateNetwork();
            }
        }

        protected virtual void UpdateNetwork()
        {
            // The outer sample spans the whole step so the three inner samples nest inside it.
            using (mNetworkProfiler.StartSample(NetworkProfilerCategories.Update, "UpdateNetwork"))
            {

                using (mNetworkProfiler.StartSample(NetworkProfilerCategories.TransportUpdate, "Transport"))
                {
                    TransportLayer.Update();
                }

                using (mNetworkProfiler.StartSample(NetworkProfilerCategories.Update, "ConnectionManager"))
                {
                    ConnectionManager.Update();
                }


                using (mNetworkProfiler.StartSample(NetworkProfilerCategories.Update, "SessionConnectionManager"))
                {
                    SessionConnectionManager.Update();
                }
            }
        }

        private void OnNetworkException(Exception exception)
        {
            Log.Exception(Log.Channel.kNetwork, exception);
        }
    }
}
