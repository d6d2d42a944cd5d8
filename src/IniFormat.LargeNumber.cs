using System;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Reporting
{
    internal sealed partial class IniFormat
    {
        /// <summary>
        /// Unsigned big integer held as 32-bit words, least significant first; the arithmetic is
        /// handed to BigInteger.
        /// </summary>
        internal class LargeNumber
        {
            /// <summary>
            /// Words in use.
            /// </summary>
            internal uint wordCount;

            internal uint[] words;

            /// <summary>
            /// Reads an unsigned big-endian number.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public LargeNumber(byte[] data)
                : this(new BigInteger(data, true, true))
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private LargeNumber(BigInteger value)
            {
                // An unsigned array has no sign byte, so the last word is the highest in use.
                byte[] bytes = value.ToByteArray(true, false);
                words = new uint[(bytes.Length + 3) / 4];
                for (int i = 0; i < bytes.Length; i++)
                {
                    words[i / 4] |= (uint)bytes[i] << (8 * (i % 4));
                }
                wordCount = (uint)words.Length;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static implicit operator BigInteger(LargeNumber number)
            {
                byte[] bytes = new byte[number.wordCount * 4];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = (byte)(number.words[i / 4] >> (8 * (i % 4)));
                }
                return new BigInteger(bytes, true, false);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static explicit operator LargeNumber(BigInteger value)
            {
                return new LargeNumber(value);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static implicit operator LargeNumber(uint value)
            {
                return new LargeNumber((BigInteger)value);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static implicit operator LargeNumber(int value)
            {
                return new LargeNumber((BigInteger)value);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool operator >=(LargeNumber left, LargeNumber right)
            {
                return (BigInteger)left >= right;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool operator <=(LargeNumber left, LargeNumber right)
            {
                return (BigInteger)left <= right;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static LargeNumber operator >>(LargeNumber value, int count)
            {
                return new LargeNumber((BigInteger)value >> count);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static LargeNumber operator %(LargeNumber left, LargeNumber right)
            {
                return new LargeNumber((BigInteger)left % right);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static uint operator %(LargeNumber left, uint right)
            {
                return (uint)((BigInteger)left % right);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static LargeNumber operator *(LargeNumber left, LargeNumber right)
            {
                return new LargeNumber((BigInteger)left * right);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool operator ==(LargeNumber left, uint right)
            {
                return (BigInteger)left == right;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool operator !=(LargeNumber left, uint right)
            {
                return (BigInteger)left != right;
            }

            /// <summary>
            /// Big-endian bytes without leading zeros.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] ToByteArray()
            {
                return ((BigInteger)this).ToByteArray(true, true);
            }

            /// <summary>
            /// Zeroes the words, so a key's value does not stay in memory.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Clear()
            {
                Array.Clear(words, 0, words.Length);
            }
        }
    }
}
