using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using static Reporting.Tests.TestData;

namespace Reporting.Tests
{
    public class EncodingTests
    {
        [Fact]
        public void PacksAndUnpacksDates()
        {
            Assert.Equal(Convert.ToBase64String(new byte[] { 20, 26, 12, 14 }), IniFormat.PackDate(new DateTime(2026, 12, 14)));
            string digits = string.Concat(Deflate(new byte[] { 20, 26, 12, 4 }).Select(b => b.ToString("000")));
            Assert.Equal(new DateTime(2026, 12, 4), IniFormat.UnpackDate(digits));
        }

        [Fact]
        public void GivesHexDigestsAndCodes()
        {
            Assert.Equal("0AFF", IniFormat.BytesToHex(new byte[] { 0x0A, 0xFF }));
            byte[] data = Encoding.ASCII.GetBytes("digest me");
            Assert.Equal(Convert.ToHexString(MD5.HashData(data)), IniFormat.DigestToHex(data));
            Assert.Equal("QUI=", IniFormat.CharCodesToBase64("AB"));
        }

        [Fact]
        public void CiphersWithRc4AndReadsCompressedText()
        {
            byte[] key = Encoding.ASCII.GetBytes("Key");
            // RC4's published test vector: "Plaintext" under "Key".
            string enciphered = IniFormat.EncryptToBase64("Plaintext", key);
            Assert.Equal("u/MW6NlArwrT", enciphered);
            string bytesAsText = new string(Convert.FromBase64String(enciphered).Select(b => (char)b).ToArray());
            Assert.Equal("Plaintext", IniFormat.DecryptFromBase64(bytesAsText, key));

            byte[] packed = new IniFormat().ApplyCipher(new MemoryStream(Deflate("caf\u00e9 licence")), key, true);
            Assert.Equal("caf\u00c3\u00a9 licence", IniFormat.ReadCompressedText(Convert.ToBase64String(packed), key));
        }
    }
}
