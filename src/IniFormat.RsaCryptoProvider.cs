using System;
using System.Runtime.CompilerServices;
using System.Xml;

namespace Reporting
{
    internal sealed partial class IniFormat
    {
        internal partial class RsaCryptoProvider
        {
            /// <summary>
            /// The DigestInfo prefix of a PKCS #1 v1.5 MD5 signature, with byte 13 (the last byte of
            /// the MD5 object identifier) as 0: VerifyPaddedHash zeroes that byte before comparing.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            static RsaCryptoProvider()
            {
                headerBytes = new byte[] { 0x30, 0x20, 0x30, 0x0c, 0x06, 0x08, 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x02, 0x00, 0x05, 0x00, 0x04, 0x10 };
            }

            /// <summary>
            /// value to the power exponent, modulo modulus, by square and multiply.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static LargeNumber ModularPower(LargeNumber value, LargeNumber exponent, LargeNumber modulus)
            {
                LargeNumber result = 1;
                LargeNumber power = value % modulus;
                while (exponent != 0u)
                {
                    if (exponent % 2u == 1u)
                    {
                        result = result * power % modulus;
                    }
                    power = power * power % modulus;
                    exponent = exponent >> 1;
                }
                return result;
            }

            /// <summary>
            /// Left-pads data with zeros to length bytes.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static byte[] PadLeft(byte[] data, int length)
            {
                byte[] padded = new byte[length];
                Array.Copy(data, 0, padded, length - data.Length, data.Length);
                return padded;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool gGgQBXaJr3(byte[] left, int leftIndex, byte[] right, int rightIndex, int count)
            {
                for (int i = 0; i < count; i++)
                {
                    if (left[leftIndex + i] != right[rightIndex + i])
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// When the element is the one expected, reads its Base64 text into field.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool TryReadElement(XmlReader reader, string name, string expected, ref LargeNumber field)
            {
                if (name != expected)
                {
                    return false;
                }
                field = new LargeNumber(Convert.FromBase64String(reader.ReadElementString()));
                return true;
            }
        }
    }
}
