// Stand-in for the protector's runtime string table and hash helper, which are not source of this
// project. DecryptText decodes nothing: it returns the placeholder "_" + id for each hidden string.
using System.Security.Cryptography;

namespace SecureResources
{
    internal static class SecureResourceLoader
    {
        internal static string DecryptText(int id)
        {
            return "_" + id;
        }

        /// <summary>
        /// The 16-byte MD5 digest of the data, the hash the PKCS #1 signature check expects.
        /// </summary>
        internal static byte[] ComputeHash2(byte[] data)
        {
            return MD5.HashData(data);
        }
    }
}
