using System;
using System.Numerics;
using SecureResources;

namespace Reporting
{
    internal sealed partial class IniFormat
    {
        private sealed partial class OperatorHelpers
        {
            internal static ComparisonResult CompareNumbers(LargeNumber left, LargeNumber right)
            {
                return (ComparisonResult)Math.Sign(((BigInteger)left).CompareTo(right));
            }

            /// <summary>
            /// The quotient in element 0 and the remainder in element 1.
            /// </summary>
            internal static LargeNumber[] DivideWithRemainder(LargeNumber left, LargeNumber right)
            {
                BigInteger remainder;
                BigInteger quotient = BigInteger.DivRem(left, right, out remainder);
                return new LargeNumber[] { (LargeNumber)quotient, (LargeNumber)remainder };
            }

            /// <summary>
            /// Inverse of value modulo a one-word modulus, by the extended Euclidean algorithm.
            /// </summary>
            internal static uint ModularInverse(LargeNumber value, uint modulus)
            {
                long coefficient = 0, nextCoefficient = 1, remainder = modulus, nextRemainder = value % modulus;
                while (nextRemainder != 0)
                {
                    long quotient = remainder / nextRemainder;
                    long previous = coefficient;
                    coefficient = nextCoefficient;
                    nextCoefficient = previous - quotient * nextCoefficient;
                    previous = remainder;
                    remainder = nextRemainder;
                    nextRemainder = previous - quotient * nextRemainder;
                }
                if (remainder != 1)
                {
                    throw new ArithmeticException(SecureResourceLoader.DecryptText(2350));
                }
                return (uint)(coefficient < 0 ? coefficient + modulus : coefficient);
            }
        }
    }
}
