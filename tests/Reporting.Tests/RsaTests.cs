/*
 * Checks the library's RSA wrapper against the .NET RSA classes. A key written as XML reads back
 * unchanged, raw public and private operations undo each other on a full-size block and refuse bad
 * blocks, and only PKCS#1 MD5 signatures from the matching key pass.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Reporting.Tests
{
    public class RsaTests
    {
        [Fact]
        public void KeyXmlReadsBackToTheSameKey()
        {
            IniFormat.ChecksumGenerator generator = new IniFormat.ChecksumGenerator();
            IniFormat.RsaCryptoProvider provider = new IniFormat.RsaCryptoProvider(1024);
            provider.FromXmlString(generator.ToSafeString());
            RSAParameters read = provider.ExportParameters(false);
            Assert.Equal(generator.ExportParameters().Modulus, read.Modulus);
            Assert.Equal(generator.ExportParameters().Exponent, read.Exponent);
            // A 1024-bit key has a 128-byte modulus, which is also the block size the raw
            // operations expect.
            Assert.Equal(128, read.Modulus.Length);
        }

        [Fact]
        public void RawOperationsRestoreABlockAndRefuseBadInput()
        {
            IniFormat.RsaCryptoProvider provider = new IniFormat.ChecksumGenerator().get_RsaProvider();
            byte[] block = RandomNumberGenerator.GetBytes(128);
            // Zeroing the leading bytes keeps the big-endian value below the modulus, so the block
            // comes back intact.
            block[0] = 0;
            block[1] = 0;
            byte[] enciphered = provider.RawPublicEncrypt(block);
            Assert.Equal(128, enciphered.Length);
            Assert.Equal(block, provider.RawPrivateDecrypt(enciphered));
            // A block one byte short of the modulus length is refused rather than padded.
            Assert.Throws<ArgumentException>(() => provider.RawPublicEncrypt(new byte[127]));
            byte[] tooLarge = new byte[128];
            // All 0xFF bytes exceed any 128-byte modulus, so both directions must refuse it.
            Array.Fill(tooLarge, (byte)0xFF);
            Assert.Throws<ArgumentException>(() => provider.RawPublicEncrypt(tooLarge));
            Assert.Throws<ArgumentException>(() => provider.RawPrivateDecrypt(tooLarge));
        }

        [Fact]
        public void VerifiesPkcs1Md5SignaturesOfItsKeyPairOnly()
        {
            using RSA pair = RSA.Create(1024);
            IniFormat.RsaCryptoProvider provider = new IniFormat.RsaCryptoProvider(1024);
            provider.ImportParameters(pair.ExportParameters(false));
            byte[] data = Encoding.ASCII.GetBytes("signed data");
            byte[] signature = pair.SignData(data, HashAlgorithmName.MD5, RSASignaturePadding.Pkcs1);
            Assert.True(provider.VerifyHashBytes(data, signature));
            Assert.False(provider.VerifyHashBytes(Encoding.ASCII.GetBytes("other data"), signature));
            // A signature missing its first byte must give false rather than throw.
            Assert.False(provider.VerifyHashBytes(data, signature[1..]));
            byte[] sha1 = pair.SignData(data, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            // A SHA-1 signature over the same data fails, since only the MD5 form is accepted.
            Assert.False(provider.VerifyHashBytes(data, sha1));
        }
    }
}
