// Stand-in for the game engine's core (Carbon.Core, its numerics, collections, events, threading,
// profiler and attributes): only the members that Systems.Online calls, each doing its real work
// but the profiler and the event system, whose samples and events nothing here reads or posts.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Carbon.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class DemoConfigVariableAttribute : Attribute
    {
    }
}

namespace Carbon.Core
{
    /// <summary>
    /// Lends StringBuilders; a reserved one goes back to the pool, emptied, when the holder is
    /// disposed.
    /// </summary>
    public static class StringBuilderPool
    {
        private static readonly ConcurrentBag<StringBuilder> sPool = new ConcurrentBag<StringBuilder>();

        public struct Reservation : IDisposable
        {
            public StringBuilder Value { get; private set; }

            internal Reservation(StringBuilder value)
            {
                Value = value;
            }

            public void Dispose()
            {
                if (Value != null)
                {
                    Value.Clear();
                    sPool.Add(Value);
                    Value = null;
                }
            }
        }

        public static Reservation Reserve()
        {
            return new Reservation(sPool.TryTake(out var builder) ? builder : new StringBuilder());
        }
    }

    public static class Log
    {
        public enum Channel
        {
            Stats,
            kNetwork
        }

        public static void Error(Channel channel, string format, params object[] args)
        {
            Console.Error.WriteLine("[{0}] {1}", channel, string.Format(format, args));
        }

        public static void Exception(Channel channel, Exception exception)
        {
            Console.Error.WriteLine("[{0}] {1}", channel, exception);
        }
    }

    public struct Suid
    {
        public static readonly Suid Empty = new Suid();
    }

    /// <summary>
    /// 32-bit FNV-1a over the bytes of every value added.
    /// </summary>
    public class Checksum
    {
        private const uint kOffsetBasis = 2166136261;
        private const uint kPrime = 16777619;

        private uint mSum = kOffsetBasis;

        public int Sum { get { return (int)mSum; } }

        public void Add(int value)
        {
            for (int shift = 0; shift < 32; shift += 8)
            {
                mSum = (mSum ^ (byte)(value >> shift)) * kPrime;
            }
        }
    }

    public static class ChecksumExtensions
    {
        public static int GetChecksum(this string text)
        {
            var checksum = new Checksum();
            foreach (char character in text)
            {
                checksum.Add(character);
            }
            return checksum.Sum;
        }
    }

    /// <summary>
    /// A switch that the engine's console would set by category and name; here only code sets it.
    /// </summary>
    public class ConfigBoolVar
    {
        public bool Value { get; set; }

        public ConfigBoolVar(string category, string name, string description)
        {
        }
    }

    public class RealTimeClock
    {
        private readonly Stopwatch mStopwatch = Stopwatch.StartNew();

        public double ElapsedMilliseconds { get { return mStopwatch.Elapsed.TotalMilliseconds; } }
    }

    public static class ReflectionTypeHelpers
    {
        public static class GetType<T>
        {
            public static readonly string kName = typeof(T).Name;
        }
    }

    public static class Bitwise
    {
        public static int HammingWeight(ulong value)
        {
            return System.Numerics.BitOperations.PopCount(value);
        }
    }
}

namespace Carbon.Core.Collections
{
    public class Collection<T> : List<T>
    {
        public Collection()
        {
        }

        public Collection(IEnumerable<T> items) : base(items)
        {
        }
    }
}

namespace Carbon.Core.Events
{
    public interface IAsynchronousEventSystem
    {
    }

    /// <summary>
    /// Event system stand-in: nothing here posts events to it.
    /// </summary>
    public class AsynchronousEventSystem : IAsynchronousEventSystem
    {
        public AsynchronousEventSystem(int eventTypeCapacity, int queueCapacity, int poolCapacity)
        {
        }
    }
}

namespace Carbon.Core.Threading
{
    /// <summary>
    /// Runs an action every period on a worker thread, from StartTask until TerminateTask.
    /// </summary>
    public class TimedTaskSchedule
    {
        private readonly Action mAction;
        private readonly int mPeriodMS;
        private Thread mThread;
        private CancellationTokenSource mCancellation;

        public string Name { get; }

        public event Action<Exception> UnhandledException;

        public TimedTaskSchedule(Action action, string name, int periodMS)
        {
            mAction = action;
            Name = name;
            mPeriodMS = periodMS;
        }

        internal void Start()
        {
            var cancellation = mCancellation = new CancellationTokenSource();
            mThread = new Thread(() => Run(cancellation.Token)) { Name = Name, IsBackground = true };
            mThread.Start();
        }

        internal void Terminate()
        {
            mCancellation.Cancel();
            mThread.Join();
        }

        private void Run(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    mAction();
                }
                catch (Exception exception)
                {
                    UnhandledException?.Invoke(exception);
                }
                token.WaitHandle.WaitOne(mPeriodMS);
            }
        }
    }

    /// <summary>
    /// Holds tasks and runs at most the given number of them at once, each on its own worker.
    /// </summary>
    public class TaskCollection
    {
        private readonly int mWorkers;
        private readonly List<TimedTaskSchedule> mTasks = new List<TimedTaskSchedule>();
        private readonly List<TimedTaskSchedule> mRunning = new List<TimedTaskSchedule>();

        public TaskCollection(int workers)
        {
            mWorkers = workers;
        }

        public void AddToCollection(TimedTaskSchedule task)
        {
            mTasks.Add(task);
        }

        public void StartTask(TimedTaskSchedule task)
        {
            if (mRunning.Count >= mWorkers)
            {
                throw new InvalidOperationException("No free worker for " + task.Name);
            }
            mRunning.Add(task);
            task.Start();
        }

        public void TerminateTask(TimedTaskSchedule task)
        {
            if (mRunning.Remove(task))
            {
                task.Terminate();
            }
        }

        public void Clear()
        {
            foreach (var task in mRunning.ToArray())
            {
                TerminateTask(task);
            }
            mTasks.Clear();
        }
    }
}

namespace Carbon.Core.Utility.Profiler
{
    /// <summary>
    /// Profiler stand-in: samples open and close, and nothing is recorded.
    /// </summary>
    public class ScopeBasedProfiler<TCategory>
    {
        public enum ProfilerViewType
        {
            kInlined
        }

        private sealed class Sample : IDisposable
        {
            public void Dispose()
            {
            }
        }

        private static readonly Sample sSample = new Sample();

        public ScopeBasedProfiler(RealTimeClock clock, ProfilerViewType viewType, string name)
        {
        }

        public IDisposable StartSample(TCategory category, string name)
        {
            return sSample;
        }
    }
}

namespace Carbon.Core.Numerics.Float
{
    public static class Mathf
    {
        public static float Pow(float value, float power)
        {
            return MathF.Pow(value, power);
        }
    }
}

namespace Carbon.Core.Numerics.Q64
{
    /// <summary>
    /// Q32.32 fixed point: the raw value is the number times 2^32.
    /// </summary>
    public struct Real
    {
        internal const int kFractionBits = 32;
        internal const long kOne = 1L << kFractionBits;

        internal long mRaw;

        public static Real UnsafeFromFloat(float value)
        {
            return new Real { mRaw = (long)((double)value * kOne) };
        }

        public static int IntValue(Real value)
        {
            return (int)(value.mRaw >> kFractionBits);
        }
    }

    public static class Math
    {
        /// <summary>
        /// The nearest whole number; a half rounds up.
        /// </summary>
        public static Real Round(Real value)
        {
            return new Real { mRaw = (value.mRaw + Real.kOne / 2) & ~(Real.kOne - 1) };
        }
    }
}
