/*
 * Keeps an RSA key in a RsaCryptoProvider and offers it for signature checks and XML export. The
 * constructor fills the provider from a platform-generated 1024-bit pair, private parts included.
 * ToSafeString writes only the public modulus and exponent, using the same resource ids that the
 * provider's FromXmlString matches when it reads a key back.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using SecureResources;

namespace Reporting
{
    internal sealed partial class IniFormat
    {
        /// <summary>
        /// Holds the RSA key that licence signatures are checked against: a fresh 1024-bit pair
        /// until a licence loads its public key.
        /// </summary>
        internal class ChecksumGenerator
        {
            /// <summary>
            /// Assigned only in the constructor; callers reach it through get_RsaProvider and may
            /// load another key into it.
            /// </summary>
            private RsaCryptoProvider provider;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ChecksumGenerator()
            {
                provider = new RsaCryptoProvider(1024);
                // The platform pair only supplies the numbers; it is disposed once its parameters,
                // private ones included, are copied into provider.
                using (RSA pair = RSA.Create(1024))
                {
                    provider.ImportParameters(pair.ExportParameters(true));
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public RsaCryptoProvider get_RsaProvider()
            {
                return provider;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public RSAParameters ExportParameters()
            {
                // False exports only modulus and exponent, so this still works after a public-only
                // key has been loaded.
                return provider.ExportParameters(false);
            }

            /// <summary>
            /// The public key as the XML that RsaCryptoProvider.FromXmlString reads.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public string ToSafeString()
            {
                RSAParameters parameters = ExportParameters();
                return "<RSAKeyValue>" + ToElement(1790, parameters.Modulus) + ToElement(1808, parameters.Exponent) + "</RSAKeyValue>";
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private static string ToElement(int id, byte[] value)
            {
                string name = SecureResourceLoader.DecryptText(id);
                // The element name comes from resource text and the value is base64 of the raw
                // bytes, e.g. a 3-byte exponent gives 4 base64 characters.
                return "<" + name + ">" + Convert.ToBase64String(value) + "</" + name + ">";
            }

            /// <summary>
            /// 16 fresh random bytes of key data.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] Generate()
            {
                return RandomNumberGenerator.GetBytes(16);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool VerifySignature(RsaCryptoProvider provider, byte[] data, byte[] signature)
            {
                // Hashes data with ComputeHash2 and checks the signature's padded block against
                // that hash; see VerifyPaddedHash for the layout it demands.
                return provider.VerifyHashBytes(data, signature);
            }
        }
    }
}
