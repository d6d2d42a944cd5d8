/*
 * Loads packed document settings and licence data into DocumentSettings. Every loader follows the
 * same path: bytes from a file or a caller go into a MemoryStream, an IniFormat instance unpacks
 * them, and the result is written to a second stream. That stream is rewound and parsed into an
 * InventoryReport, which is then applied. File-based loaders also resolve non-empty stored
 * locations against the file's folder. Signed licences are unwrapped once and checked against the
 * key in the source settings' Checksum; on failure the Checksum is replaced with a fresh
 * generator. The remaining static methods are object-typed wrappers over string, stream, path,
 * conversion and collection calls.
 */
using System;
using System.Runtime.CompilerServices;
namespace Reporting {
    internal sealed partial class IniFormat {
        internal sealed partial class DocumentSettings {
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            public void LoadFromFile(string fileName) {
                System.IO.FileStream file;
                byte[] content;
                System.IO.MemoryStream input;
                IniFormat unpacker;
                byte[] unpacked;
                System.IO.MemoryStream output;
                InventoryReport report;
                // The whole file is read into memory and closed before any unpacking starts, so it
                // is open only during the read.
                file = new System.IO.FileStream(fileName,
                System.IO.FileMode.Open, System.IO.FileAccess.Read);
                SetStreamPosition(file, 0);
                content = new byte[GetStreamLength(file)];
                ReadStream(file, content, 0, content.Length);
                CloseStream(file);
                WriteStream(input = new System.IO.MemoryStream(),
                content, 0, content.Length);
                unpacker = new IniFormat();
                // The unpacker reads the input stream from its current position handling is left
                // to UnpackStream; the input is not rewound here after the write.
                unpacked = (byte [])UnpackStream(unpacker, input, true);
                output = new System.IO.MemoryStream(unpacked.Length);
                SetStreamPosition(output, 0);
                output.Write(unpacked, 0, unpacked.Length);
                // Rewound after the write so InventoryReport parses from the first byte; without
                // it the reader would start at the end and see nothing.
                SetStreamPosition(output, 0);
                report = new InventoryReport(output);
                // Closed straight after construction, so InventoryReport must have read all it
                // needs in its constructor.
                output.Close();
                // Runs before the path step, so the resolution below works on whatever values
                // ApplyLicense leaves.
                ApplyLicense(report);
                // Only non-empty stored locations are resolved against the loaded file's name;
                // empty ones stay empty rather than becoming the file path itself.
                if (GetLength(Summary) > 0) {
                    // Example: fileName "C:\data\doc.bin" and Summary "res\s.txt" give
                    // "C:\data\res\s.txt"; an absolute Summary comes back unchanged apart from
                    // normalising.
                    Summary = CombinePath(fileName, Summary);
                }
                if (GetLength(Header) > 0) {
                    Header = CombinePath(fileName, Header);
                }
                if (GetLength(Body2) > 0) {
                    Body2 = CombinePath(fileName, Body2);
                }
                if (GetLength(Author) > 0) {
                    Author = CombinePath(fileName, Author);
                }
                if (GetLength(Path) > 0) {
                    Path = CombinePath(fileName, Path);
                }
                if (GetLength(Location) > 0) {
                    Location = CombinePath(fileName, Location);
                }
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            public void DecodeBytes(byte[] data) {
                byte[] content;
                System.IO.MemoryStream input, output;
                IniFormat unpacker;
                byte[] unpacked;
                InventoryReport report;
                // Same steps as LoadFromFile but from memory; with no file name to go by, stored
                // locations are left as the data holds them.
                content = data;
                WriteStream(input = new System.IO.MemoryStream(), content, 0, content.Length);
                unpacker = new IniFormat();
                unpacked = (byte [])UnpackStream(unpacker, input, true);
                output = new System.IO.MemoryStream(unpacked.Length);
                SetStreamPosition(output, 0);
                WriteStream(output, unpacked, 0, unpacked.Length);
                SetStreamPosition(output, 0);
                report = new InventoryReport(output);
                CloseStream(output);
                ApplyLicense(report);
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            public void ApplyLicense(byte[] data, bool cache, DocumentSettings source) {
                System.IO.MemoryStream input;
                IniFormat unpacker;
                byte[] unpacked, content;
                System.IO.MemoryStream output;
                InventoryReport report;
                LicenseRecord record;
                // When cache is true the data is treated as a signed envelope: the inner content
                // is applied only if its signature verifies against source's key, by calling this
                // method again with cache false, so the nesting is at most one level deep.
                if (cache) {
                    WriteStream(input = new System.IO.MemoryStream(),
                    data, 0, data.Length);
                    unpacker = new IniFormat();
                    // The same unpacking that UnpackStream performs, called without the object
                    // wrapper and with close set to true.
                    unpacked = unpacker.Unpack(input, true);
                    output = new System.IO.MemoryStream(unpacked.Length);
                    SetStreamPosition(output, 0);
                    WriteStream(output, unpacked, 0, unpacked.Length);
                    SetStreamPosition(output, 0);
                    report = new InventoryReport(output);
                    CloseStream(output);
                    // The record is looked up by a section name taken from resource text; if the
                    // section is missing the cast gives null and ReadValue then throws
                    // NullReferenceException, which the Try and file loaders turn into a key
                    // reset.
                    record = (LicenseRecord)
                    ReadRecord(GetReaderStream(report),
                    SecureResources.SecureResourceLoader.DecryptText(12142));
                    // Both values are base64 text; the decoded content is itself packed data,
                    // which the inner call unpacks again.
                    content = System.Convert.FromBase64String((string)
                    ReadValue(record, LookupResource(12190)));
                    byte[] signature = System.Convert.FromBase64String((string)
                    ReadValue(record, LookupResource(12220)));
                    // The key comes from source, not from this instance, so a caller can check
                    // data against settings already loaded; source must be non-null with a
                    // non-null Checksum or this throws before any checking.
                    if (ChecksumGenerator.VerifySignature(source.Checksum.get_RsaProvider(),
                    content, signature)) {
                        // The inner call sets CacheEnabled to false, but this outer call
                        // overwrites it with true when it returns, on the failed-signature branch
                        // too.
                        ApplyLicense(content, false, source);
                    } else {
                        // On a failed signature the current key is cleared and replaced with a
                        // fresh generator, so nothing signed under the old key is accepted
                        // afterwards.
                        if (Checksum != null &&
                        Checksum.get_RsaProvider() != null) {
                            ClearKey(GetKeyContainer(Checksum));
                        }
                        Checksum =
                        new ChecksumGenerator();
                    }
                } else {
                    // With cache false the data is unpacked directly and passed to LoadLicense
                    // with no signature check.
                    input = new System.IO.MemoryStream();
                    input.Write(data, 0, data.Length);
                    unpacker = new IniFormat();
                    unpacked = (byte [])UnpackStream(unpacker, input, true);
                    output = new System.IO.MemoryStream(unpacked.Length);
                    output.Position = 0;
                    WriteStream(output, unpacked, 0, unpacked.Length);
                    SetStreamPosition(output, 0);
                    report = new InventoryReport(output);
                    CloseStream(output);
                    // Unlike the other loaders this calls LoadLicense, not ApplyLicense, on the
                    // report.
                    LoadLicense(report);
                }
                // Set only after the whole path has run without throwing; if unpacking or parsing
                // fails, CacheEnabled keeps its previous value.
                CacheEnabled = cache;
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            public InventoryReport DecodeReport(byte[] data) {
                System.IO.MemoryStream input;
                IniFormat unpacker;
                byte[] unpacked;
                System.IO.MemoryStream output;
                InventoryReport report;
                input = new System.IO.MemoryStream();
                input.Write(data, 0, data.Length);
                unpacker = new IniFormat();
                unpacked = (byte [])UnpackStream(unpacker, input, true);
                output = new System.IO.MemoryStream(unpacked.Length);
                SetStreamPosition(output, 0);
                WriteStream(output, unpacked, 0, unpacked.Length);
                SetStreamPosition(output, 0);
                // output is left open here, unlike in the other loaders.
                report = new InventoryReport(output);
                return report;
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            public void LoadLicenseFile(string fileName, bool cache, DocumentSettings source) {
                byte[] content = null;
                try {
                    System.IO.FileStream file = new System.IO.FileStream(fileName,
                    System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    file.Position = 0;
                    content = new byte[GetStreamLength(file)];
                    ReadStream(file, content, 0, content.Length);
                    CloseStream(file);
                    // Any exception from opening, reading, unpacking, parsing or checking lands in
                    // the catch below.
                    ApplyLicense(content, cache, source);
                } catch {
                    if (Checksum != null &&
                    Checksum.get_RsaProvider() != null) {
                        ClearKey
                        (Checksum.get_RsaProvider());
                    }
                    // After Clear the old provider is no longer usable, so a new generator with a
                    // fresh random key takes its place; the error is not rethrown.
                    Checksum = new ChecksumGenerator();
                }
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            public void TryApplyLicense(byte[] data, bool cache, DocumentSettings source) {
                // Same recovery as LoadLicenseFile but for bytes already in memory; exceptions are
                // swallowed and the key is reset instead.
                try {
                    ApplyLicense(data, cache, source);
                } catch {
                    // GetKeyContainer returns the same provider that get_RsaProvider does, so this
                    // check matches the one in LoadLicenseFile.
                    if (Checksum != null && GetKeyContainer(Checksum)
                    != null) {
                        ClearKey
                        (Checksum.get_RsaProvider());
                    }
                    Checksum = new ChecksumGenerator();
                }
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            public InventoryReport OpenLicenseStream(string fileName) {
                System.IO.FileStream file;
                byte[] content;
                file = new System.IO.FileStream(fileName,
                System.IO.FileMode.Open, System.IO.FileAccess.Read);
                SetStreamPosition(file, 0);
                content = new byte[GetStreamLength(file)];
                ReadStream(file, content, 0, content.Length);
                CloseStream(file);
                // The bytes are decoded without being applied to these settings, and no locations
                // are resolved.
                return DecodeReport(content);
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            public void ReplaceTokens(string basePath) {
                // basePath is treated as a file path: its folder is the base for relative
                // locations, not basePath itself, e.g. "C:\data\doc.ini" resolves "s.txt" to
                // "C:\data\s.txt".
                ApplyLicense(new InventoryReport(basePath));
                if (GetLength(Summary) > 0) {
                    Summary = CombinePath(basePath, Summary);
                }
                if (GetLength(Header) > 0) {
                    Header = CombinePath(basePath, Header);
                }
                if (GetLength(Body2) > 0) {
                    Body2 = CombinePath(basePath, Body2);
                }
                if (GetLength(Author) > 0) {
                    Author = CombinePath(basePath, Author);
                }
                if (GetLength(Path) > 0) {
                    Path = CombinePath(basePath, Path);
                }
                if (GetLength(Location) > 0) {
                    Location = CombinePath(basePath, Location);
                }
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            static DocumentSettings() {
                // The static constructor runs once, before DocumentSettings is first used.
                InitializeRuntime();
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static void Initialize() {
                Startup.ProgramStarter.DoNothing();
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static object LookupResource(int id) {
                // Returns the resource text boxed as object; callers cast it back to string.
                return SecureResources.SecureResourceLoader.DecryptText(id);
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static System.DateTime GetCurrentTime() {
                // Local time, not UTC, so results shift with the machine's time zone and daylight
                // saving.
                return System.DateTime.Now;
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static System.Drawing.Color GetWhiteColor() {
                return System.Drawing.Color.White;
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static System.Drawing.Color MakeColor(int red, int
            green, int blue) {
                // Each component must be 0 to 255 or FromArgb throws; alpha is always 255.
                return System.Drawing.Color.FromArgb(red, green, blue);
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static bool IsAlwaysEnabled() {
                // Always true; callers branching on it always take the enabled path.
                return true;
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static bool IsDisabled() {
                // Always false.
                return false;
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static object GetKeyContainer(object generator) {
                return ((ChecksumGenerator)generator).get_RsaProvider();
            }
            /// <summary>
            /// Clear disposes the algorithm, so the instance must not be used afterwards; callers
            /// replace the generator right after calling this.
            /// </summary>
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static void ClearKey(object algorithm) {
                ((System.Security.Cryptography.AsymmetricAlgorithm)algorithm).Clear();
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static void SetValues(object record, object first, object
            second, object third) {
                ((LicenseRecord)record).SetValue((string)first, (string)second,
                (string)third);
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static object ConcatStrings(object first, object second) {
                // string.Concat treats a null argument as empty, so a null first or second yields
                // just the other.
                return string.Concat((string)first, (string)second);
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static object GetRsaParameters(object generator) {
                // Returns the public-only parameters boxed as object; no private values are
                // exported.
                return ((ChecksumGenerator)generator).ExportParameters();
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static object GetKeyData(object generator) {
                // Returns the generator's string form of the key for storage or display.
                return ((ChecksumGenerator)generator).ToSafeString();
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static object GetTableEnumerator(object table) {
                // A Hashtable yields its entries in no defined order.
                return ((System.Collections.Hashtable)table).GetEnumerator();
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static object ReplaceString(object text, object oldValue, object
            newValue) {
                // Replaces every occurrence; throws if oldValue is null or empty.
                return ((string)text).Replace((string)oldValue, (string)newValue);
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static object GetEntryValue(object enumerator) {
                // Valid only after MoveNextItem has returned true.
                return ((System.Collections.IDictionaryEnumerator)enumerator).Value;
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static object ConcatAll(object values) {
                // The argument must be a string array; null elements count as empty.
                return string.Concat((string [])values);
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static bool MoveNextItem(object enumerator) {
                // Returns false once the enumerator passes the last entry; Current or Value must
                // not be read then.
                return ((System.Collections.IEnumerator)enumerator).MoveNext();
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static object GetReaderStream(object report) {
                // Returns the report's sections, which the record lookup in ApplyLicense
                // searches.
                return ((InventoryReport)report).GetSections();
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static void Register(object sink, object record) {
                ((IInventorySink)sink).Add((LicenseRecord)record);
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static object ConcatThree(object first, object second, object
            third) {
                // For example "a", null and "c" give "ac".
                return string.Concat((string)first, (string)second, (string)third);
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static object ReadRecord(object sink, object name) {
                // Null when the document has no section of that name.
                return ((IInventorySink)sink)[(string)name];
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static object ReadValue(object record, object key) {
                return ((LicenseRecord)record).GetValue((string)key);
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static bool ToBoolean(object text) {
                // Accepts "True" or "False" in any case, with surrounding white space; null gives
                // false and any other text throws FormatException.
                return Convert.ToBoolean((string)text);
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static int ToInt32(object text) {
                // Null gives 0; non-numeric text throws FormatException, and values outside the
                // int range throw OverflowException.
                return Convert.ToInt32((string)text);
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static object SliceText(object text, int start, int length) {
                // Throws ArgumentOutOfRangeException when start plus length passes the end, e.g.
                // start 3 and length 4 on a 5-character text.
                return ((string)text).Substring(start, length);
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static object ToBytes(object text) {
                // Throws FormatException on text that is not valid base64; white space inside the
                // text is ignored.
                return Convert.FromBase64String((string)text);
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static void ClearTable(object table) {
                ((System.Collections.Hashtable)table).Clear();
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static int GetLength(object text) {
                // A null text counts as empty.
                return text == null ? 0 : ((string)text).Length;
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static void WriteStream(object stream, object buffer, int offset, int count) {
                ((System.IO.Stream)stream).Write((byte [])buffer, offset, count);
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static int ReadStream(object stream, object buffer, int offset, int count) {
                // May read fewer bytes than count; the return value says how many were read.
                return ((System.IO.Stream)stream).Read((byte [])buffer, offset, count);
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static void CloseStream(object stream) {
                ((System.IO.Stream)stream).Close();
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static void SetStreamPosition(object stream, long position) {
                ((System.IO.Stream)stream).Position = position;
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static long GetStreamLength(object stream) {
                return ((System.IO.Stream)stream).Length;
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static void SetStreamLength(object stream, long length) {
                ((System.IO.Stream)stream).SetLength(length);
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static object UnpackStream(object unpacker, object stream, bool close) {
                // close is passed on to Unpack as given; every caller in these loaders passes
                // true.
                return ((IniFormat)unpacker).Unpack((System.IO.Stream)stream, close);
            }
            /// <summary>
            /// Replaces the whole key with what the XML holds; a public-only XML leaves the
            /// provider without a private exponent, so RawPrivateDecrypt then throws.
            /// </summary>
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static void LoadChecksum(object generator, object text) {
                ((ChecksumGenerator)generator).get_RsaProvider().FromXmlString((string)text);
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static string CombinePath(object file, object path) {
                // An absolute path stays as it is; a relative one is resolved against the file's
                // folder.
                return System.IO.Path.GetFullPath(System.IO.Path.Combine(GetFolder(file), (string)path));
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static string MakeRelative(object file, object path) {
                // Only a path under the file's folder is made relative to it.
                string relative = System.IO.Path.GetRelativePath(GetFolder(file), (string)path);
                // Example: folder "C:\data" and path "C:\data\res\s.txt" give "res\s.txt".
                // "C:\other\s.txt" gives "..\other\s.txt", and a path on another drive comes back
                // rooted; in both of those cases the path is returned unchanged.
                if (relative.StartsWith("..") || System.IO.Path.IsPathRooted(relative)) {
                    return (string)path;
                }
                return relative;
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static string GetFolder(object file) {
                // A relative file name is first made absolute against the current directory; for a
                // root such as "C:\" the result is null.
                return System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath((string)file));
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static object NormalizeLocation(object location) {
                // An empty location stays empty.
                if (GetLength(location) == 0) {
                    return location;
                }
                // Unlike CombinePath, a relative location is resolved against the current
                // directory, not against a file's folder.
                return System.IO.Path.GetFullPath((string)location);
            }
            [MethodImpl
            (MethodImplOptions.NoInlining)]
            internal static void WriteText(object text, object path) {
                // Creates the file or overwrites it, writing UTF-8 without a byte order mark.
                System.IO.File.WriteAllText((string)path, (string)text);
            }
        }
    }
}
