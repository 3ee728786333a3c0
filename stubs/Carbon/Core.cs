// Stand-in for the game engine's core (Carbon.Core, its numerics and attributes): only the members
// that Systems.Online calls, each doing its real work.
using System;
using System.Collections.Concurrent;
using System.Text;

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
