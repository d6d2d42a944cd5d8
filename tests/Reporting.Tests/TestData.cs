/*
 * Shared test helpers. A module initializer points the WMI readers at a data file beside the test
 * binaries, and small helpers fetch library strings, compress and expand raw deflate data, and
 * make unique temporary folders.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Text;
using SecureResources;

namespace Reporting.Tests
{
    internal static class TestData
    {
        /// <summary>
        /// The WMI readers cache for the life of the process, so the data file is named before
        /// any test runs.
        /// </summary>
        [ModuleInitializer]
        internal static void NameWmiData()
        {
            Environment.SetEnvironmentVariable("WMI_DATA", Path.Combine(AppContext.BaseDirectory, "wmi.txt"));
        }

        /// <summary>
        /// A string as the library's loader gives it.
        /// </summary>
        internal static string L(int id)
        {
            return SecureResourceLoader.DecryptText(id);
        }

        internal static byte[] Deflate(byte[] data)
        {
            // The deflate stream leaves this stream open, so disposing it writes the final block
            // and the compressed bytes can still be read.
            MemoryStream output = new MemoryStream();
            using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress, true))
            {
                deflate.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }

        internal static byte[] Deflate(string text)
        {
            return Deflate(Encoding.UTF8.GetBytes(text));
        }

        internal static byte[] Inflate(byte[] data)
        {
            MemoryStream output = new MemoryStream();
            // Expects raw deflate with no zlib or gzip header, the same format Deflate writes.
            using (DeflateStream inflate = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
            {
                inflate.CopyTo(output);
            }
            return output.ToArray();
        }

        internal static string TempFolder()
        {
            // The GUID in "N" form is 32 hex digits without hyphens, so each call gets its own
            // folder; nothing here deletes it.
            string folder = Path.Combine(Path.GetTempPath(), "reporting-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
