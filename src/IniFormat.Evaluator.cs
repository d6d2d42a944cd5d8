using System.Numerics;
using System.Runtime.CompilerServices;

namespace Reporting
{
    internal sealed partial class IniFormat
    {
        /// <summary>
        /// Arithmetic modulo a fixed modulus.
        /// </summary>
        internal class Evaluator
        {
            private LargeNumber modulus;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Evaluator(LargeNumber modulus)
            {
                this.modulus = modulus;
            }

            /// <summary>
            /// (left - right) mod modulus, never negative.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public LargeNumber Subtract(LargeNumber left, LargeNumber right)
            {
                BigInteger difference = ((BigInteger)left - right) % modulus;
                return (LargeNumber)(difference.Sign < 0 ? difference + modulus : difference);
            }
        }
    }
}
