/*
 * Holds a document's settings and licence values and moves them to and from INI text held in an
 * InventoryReport. BuildReport writes a settings section with six location strings and a licence
 * section whose key names come from LookupResource. ApplyLicense and LoadLicense read those two
 * sections back into the same fields. ExportPlain deflates BuildReport's UTF-8 text, and
 * InflatePayload passes bytes through IniFormat.Unpack, rebuilds a report from the result and
 * applies it. Properties, Checksum, KeyData and Body are instance state that both directions
 * share.
 */
namespace Reporting
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Runtime.CompilerServices;
    using System.Text;
    using SecureResources;

    internal sealed partial class IniFormat
    {
        internal sealed partial class DocumentSettings
        {
            /// <summary>
            /// When HasIcon is true, LoadLicense replaces this with bytes from a new
            /// ChecksumGenerator and ignores the stored value. BuildReport writes it as Base64 and
            /// leaves the key out when it is null.
            /// </summary>
            public byte[] KeyData;

            /// <summary>
            /// A fresh key, no properties and empty locations.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public DocumentSettings()
            {
                Checksum = new ChecksumGenerator();
                Properties = new Hashtable();
                // The six locations start as "" rather than null, so SetIfPresent still writes
                // them as empty values in BuildReport.
                Summary = Header = Body2 = Author = Path = Location = "";
            }

            /// <summary>
            /// Takes the six locations from the settings section ("" when absent), then loads the
            /// licence section.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ApplyLicense(InventoryReport report)
            {
                // The section may be absent; ReadLocation turns that null into "" for each of the
                // six keys.
                object settings = ReadRecord(GetReaderStream(report), "Settings");
                Summary = ReadLocation(settings, "Summary");
                Header = ReadLocation(settings, "Header");
                Body2 = ReadLocation(settings, "Body2");
                Author = ReadLocation(settings, "Author");
                Path = ReadLocation(settings, "Path");
                Location = ReadLocation(settings, "Location");
                // Runs after the locations are set, so an exception escaping LoadLicense still
                // leaves them in place.
                LoadLicense(report);
            }

            /// <summary>
            /// Gives "" both when the section is missing and when the key has no value, so the six
            /// location fields never come back null.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static string ReadLocation(object settings, string key)
            {
                string value = settings == null ? null : (string)ReadValue(settings, key);
                return value ?? "";
            }

            /// <summary>
            /// The INI text that ApplyLicense(InventoryReport) reads back: the settings section with
            /// the six locations, then the licence section with every key that LoadLicense reads, in
            /// the form it parses. A value that is null is left out, as LoadLicense reads it absent.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public string BuildReport(bool first, bool second)
            {
                // Starts from an empty report so the output holds only the two sections registered
                // below.
                InventoryReport report = new InventoryReport();
                LicenseRecord settings = new LicenseRecord("Settings");
                SetIfPresent(settings, "Summary", Summary);
                SetIfPresent(settings, "Header", Header);
                SetIfPresent(settings, "Body2", Body2);
                SetIfPresent(settings, "Author", Author);
                SetIfPresent(settings, "Path", Path);
                SetIfPresent(settings, "Location", Location);
                // Registered before the licence section, which puts the settings section first in
                // the written text.
                Register(GetReaderStream(report), settings);
                // Uses the same resource-looked-up section name that LoadLicense passes to
                // ReadRecord.
                LicenseRecord license = new LicenseRecord((string)LookupResource(12018));
                SetIfPresent(license, LookupResource(10016), IsEnabled.ToString());
                // Eight digits with the year first, matching LoadLicense's slices at offsets 0
                // (length 4), 4 (length 2) and 6 (length 2); the invariant culture keeps the
                // digits culture-independent.
                SetIfPresent(license, LookupResource(10058), CreatedDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
                SetIfPresent(license, LookupResource(8842), GetKeyData(Checksum));
                SetIfPresent(license, LookupResource(11070), IsFloating.ToString());
                SetIfPresent(license, LookupResource(9860), IncludeSummary.ToString());
                SetIfPresent(license, LookupResource(9898), IncludeDetails.ToString());
                SetIfPresent(license, LookupResource(9936), AllowsExport.ToString());
                SetIfPresent(license, LookupResource(9978), AllowsPrint.ToString());
                SetIfPresent(license, LookupResource(11120), IsActive2.ToString());
                // Enum.ToString gives the member name, which Enum.Parse in LoadLicense turns back
                // into the value.
                SetIfPresent(license, LookupResource(11174), Kind.ToString());
                SetIfPresent(license, LookupResource(11224), Priority.ToString());
                SetIfPresent(license, LookupResource(10856), IsDemo.ToString());
                SetIfPresent(license, LookupResource(10918), HasIcon.ToString());
                // When KeyData is null the value passed is null, so SetIfPresent omits the key.
                SetIfPresent(license, LookupResource(12054), KeyData == null ? null : Convert.ToBase64String(KeyData));
                SetIfPresent(license, LookupResource(10990), IsNetworked.ToString());
                SetIfPresent(license, LookupResource(10546), MaxSeats.ToString());
                SetIfPresent(license, LookupResource(10594), MaxUsers.ToString());
                SetIfPresent(license, LookupResource(11974), Caption);
                if (Body != null)
                {
                    // Three decimal digits a byte of the body's INI text, as LoadLicense reads it.
                    StringWriter bodyWriter = new StringWriter();
                    Body.WriteTo(bodyWriter);
                    StringBuilder body = new StringBuilder();
                    foreach (byte value in Encoding.UTF8.GetBytes(bodyWriter.ToString()))
                    {
                        // The "000" format zero-pads each byte: 7 becomes "007" and 200 stays
                        // "200". This is why LoadLicense can cut the text into fixed
                        // three-character chunks.
                        body.Append(value.ToString("000"));
                    }
                    SetIfPresent(license, LookupResource(12102), body.ToString());
                }
                // Key and value pairs joined by '|', escaped the reverse way of LoadLicense.
                ArrayList parts = new ArrayList();
                // Hashtable enumeration order is not insertion order, so pairs may be written in a
                // different order than they were added.
                object enumerator = GetTableEnumerator(Properties);
                while (MoveNextItem(enumerator))
                {
                    // Puts a separator before every pair except the first, so two pairs come out
                    // as key|value|key|value. LoadLicense splits on '|' and reads consecutive
                    // items as pairs.
                    if (parts.Count > 0)
                    {
                        parts.Add("|");
                    }
                    // Keys and values are escaped separately; LoadLicense undoes the same two
                    // replacements in reverse order.
                    parts.Add(EscapeProperty(((IDictionaryEnumerator)enumerator).Key));
                    parts.Add("|");
                    parts.Add(EscapeProperty(GetEntryValue(enumerator)));
                }
                // With no properties the parts array is empty; if the stored text is then empty,
                // LoadLicense's Split yields one element, Length / 2 is 0, and no pairs are added.
                SetIfPresent(license, LookupResource(9056), ConcatAll(parts.ToArray(typeof(string))));
                Register(GetReaderStream(report), license);
                StringWriter writer = new StringWriter();
                // Serialises both registered sections into a single string.
                report.WriteTo(writer);
                return writer.ToString();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private static void SetIfPresent(object record, object key, object value)
            {
                // A skipped key is later read as absent, so LoadLicense falls back to that key's
                // default.
                if (value != null)
                {
                    SetValues(record, key, value, null);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private static object EscapeProperty(object text)
            {
                // The first replacement maps resource 2460 to 9028 and the second maps 9006 to
                // 9012. LoadLicense reverses them in the opposite order: 9012 back to 9006, then
                // 9028 back to 2460.
                return ReplaceString(ReplaceString(text, LookupResource(2460), LookupResource(9028)), LookupResource(9006), LookupResource(9012));
            }

            /// <summary>
            /// BuildReport's text, deflated as IniFormat.Unpack reads it.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] ExportPlain()
            {
                byte[] text = Encoding.UTF8.GetBytes(BuildReport(false, false));
                MemoryStream output = new MemoryStream();
                // Disposing the DeflateStream before ToArray flushes the final compressed block.
                // With leaveOpen set to true, the output MemoryStream is not closed by that
                // dispose.
                using (DeflateStream deflateStream = new DeflateStream(output, CompressionMode.Compress, true))
                {
                    deflateStream.Write(text, 0, text.Length);
                }
                return output.ToArray();
            }
            /// <summary>
            /// Each key is read in its own try block, so a missing or unparsable value only resets
            /// that field. Absent or bad IncludeDetails, AllowsExport, AllowsPrint and HasIcon
            /// become true, Kind becomes Trial_Days, Priority and MaxSeats become 1, and MaxUsers
            /// becomes 5.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void LoadLicense(InventoryReport report)
            {
                LicenseRecord record = (LicenseRecord)ReadRecord(GetReaderStream(report), LookupResource(12018)); try
                {
                    // IsEnabled changes only when the value is present and non-empty; otherwise it
                    // keeps its previous value. A parse failure sets it to false.
                    if (ReadValue(record, LookupResource(10016)) != null && ((string)ReadValue(record, LookupResource(10016))).Length > 0)
                    {
                        IsEnabled = ToBoolean(ReadValue(record, SecureResourceLoader.DecryptText(10016)));
                    }
                }
                catch { IsEnabled = false; }
                try
                {
                    if (ReadValue(record, LookupResource(10058)) != null)
                    {
                        // A value shorter than eight characters makes Substring throw; the empty
                        // catch then leaves CreatedDate unchanged.
                        string year = record.GetValue((string)LookupResource(10058)).Substring(0, 4);
                        string month = (string)SliceText(ReadValue(record, LookupResource(10058)), 4, 2);
                        string day = (string)SliceText(ReadValue(record, LookupResource(10058)), 6, 2);
                        // An impossible month or day makes the DateTime constructor throw, and
                        // that is also swallowed with CreatedDate left as it was.
                        CreatedDate = new DateTime(ToInt32(year), Convert.ToInt32(month), ToInt32(day));
                    }
                }
                catch { }
                // This is outside any try block, so an exception here leaves LoadLicense with the
                // fields above already set and the ones below untouched.
                LoadChecksum(Checksum, ReadValue(record, SecureResourceLoader.DecryptText(8842)));
                try
                {
                    if (ReadValue(record, SecureResourceLoader.DecryptText(11070)) != null)
                    {
                        IsFloating = ToBoolean(ReadValue(record, SecureResourceLoader.DecryptText(11070)));
                    }
                    else
                    {
                        IsFloating = false;
                    }
                }
                catch
                {
                    IsFloating = false;
                }
                try
                {
                    if (record.GetValue(SecureResourceLoader.DecryptText(9860)) != null)
                    {
                        IncludeSummary = ToBoolean(ReadValue(record, LookupResource(9860)));
                    }
                    else
                    {
                        IncludeSummary = false;
                    }
                }
                catch
                {
                    IncludeSummary = false;
                }
                try
                {
                    if (ReadValue(record, LookupResource(9898)) != null)
                    {
                        IncludeDetails = ToBoolean(record.GetValue((string)LookupResource(9898)));
                    }
                    else
                    {
                        IncludeDetails = true;
                    }
                }
                catch
                {
                    IncludeDetails = true;
                }
                try
                {
                    if (ReadValue(record, LookupResource(9936)) != null)
                    {
                        AllowsExport = ToBoolean(ReadValue(record, LookupResource(9936)));
                    }
                    else
                    {
                        AllowsExport = true;
                    }
                }
                catch
                {
                    AllowsExport = true;
                }
                try
                {
                    if (record.GetValue((string)LookupResource(9978)) != null)
                    {
                        // bool.Parse accepts "True" or "False" in any letter case; any other text
                        // throws and the catch sets the default of true.
                        AllowsPrint = bool.Parse((string)ReadValue(record, LookupResource(9978)));
                    }
                    else
                    {
                        AllowsPrint = true;
                    }
                }
                catch
                {
                    AllowsPrint = true;
                }
                try
                {
                    if (ReadValue(record, LookupResource(11120)) != null)
                    {
                        IsActive2 = bool.Parse((string)ReadValue(record, SecureResourceLoader.DecryptText(11120)));
                    }
                    else
                    {
                        IsActive2 = false;
                    }
                }
                catch
                {
                    IsActive2 = false;
                }
                try
                {
                    if (ReadValue(record, SecureResourceLoader.DecryptText(11174)) != null)
                    {
                        // Enum.Parse is case-sensitive here and also accepts a numeric string;
                        // unknown names throw, which gives Trial_Days.
                        Kind = (LicenseModels.ExportStatus)Enum.Parse(typeof(LicenseModels.ExportStatus), (string)ReadValue(record, LookupResource(11174)));
                    }
                    else
                    {
                        Kind = LicenseModels.ExportStatus.Trial_Days;
                    }
                }
                catch
                {
                    Kind = LicenseModels.ExportStatus.Trial_Days;
                }
                try
                {
                    if (record.GetValue(SecureResourceLoader.DecryptText(11224)) != null)
                    {
                        Priority = ToInt32(ReadValue(record, LookupResource(11224)));
                    }
                    else
                    {
                        Priority = 1;
                    }
                }
                catch
                {
                    Priority = 1;
                }
                try
                {
                    if (ReadValue(record, LookupResource(10856)) != null)
                    {
                        IsDemo = bool.Parse((string)ReadValue(record, LookupResource(10856)));
                    }
                    else
                    {
                        IsDemo = false;
                    }
                }
                catch
                {
                    IsDemo = false;
                }
                try
                {
                    if (ReadValue(record, SecureResourceLoader.DecryptText(10918)) != null)
                    {
                        HasIcon = ToBoolean(ReadValue(record, LookupResource(10918)));
                    }
                    else
                    {
                        HasIcon = true;
                    }
                }
                catch
                {
                    HasIcon = true;
                }
                // This branch is not wrapped in a try, so a failure to convert the stored key
                // propagates to the caller.
                if (HasIcon)
                {
                    KeyData = new ChecksumGenerator().Generate();
                }
                else
                {
                    KeyData = (byte[])ToBytes(ReadValue(record, SecureResourceLoader.DecryptText(12054)));
                }
                try
                {
                    if (ReadValue(record, SecureResourceLoader.DecryptText(10990)) != null)
                    {
                        IsNetworked = ToBoolean(ReadValue(record, LookupResource(10990)));
                    }
                    else
                    {
                        IsNetworked = false;
                    }
                }
                catch
                {
                    IsNetworked = false;
                }
                try
                {
                    if (record.GetValue((string)LookupResource(10546)) != null)
                    {
                        MaxSeats = ToInt32(ReadValue(record, LookupResource(10546)));
                    }
                    else
                    {
                        MaxSeats = 1;
                    }
                }
                catch
                {
                    MaxSeats = 1;
                }
                try
                {
                    if (ReadValue(record, LookupResource(10594)) != null)
                    {
                        MaxUsers = ToInt32(record.GetValue((string)LookupResource(10594)));
                    }
                    else
                    {
                        MaxUsers = 5;
                    }
                }
                catch
                {
                    MaxUsers = 5;
                }
                try
                {
                    Caption = (string)ReadValue(record, LookupResource(11974));
                }
                catch
                {
                    Caption = "";
                }
                try
                {
                    // Cleared first so that a missing or malformed body leaves null rather than
                    // the previous report.
                    Body = null;
                    if (ReadValue(record, LookupResource(12102)) != null)
                    {
                        string bodyText = record.GetValue((string)LookupResource(12102));
                        // Integer division drops a trailing one or two characters: 10 digits give
                        // 3 bytes, and the tenth digit is ignored.
                        byte[] bytes = new byte[GetLength(bodyText) / 3];
                        for (int index = 0; index < bytes.Length; index++)
                        {
                            string chunk = bodyText.Substring(index * 3, 3);
                            bytes[index] = ColorPalette.ParseByte(chunk);
                        }
                        MemoryStream stream = new MemoryStream();
                        WriteStream(stream, bytes, 0, bytes.Length);
                        // Rewound because the write left the position at the end, and the report
                        // must read from the first byte.
                        stream.Position = 0;
                        Body = new InventoryReport(stream);
                    }
                }
                catch { }
                try
                {
                    // Cleared before parsing, so loaded pairs replace any existing ones. If the
                    // key is absent, Split on the null text throws and Properties is left empty.
                    ClearTable(Properties);
                    string propertiesText = record.GetValue((string)LookupResource(9056));
                    {
                        string[] parts = propertiesText.Split('|');
                        // An odd trailing element has no partner and is skipped.
                        for (int pairIndex = 0; pairIndex < parts.Length / 2; pairIndex++)
                        {
                            // Hashtable.Add throws on a duplicate key; the catch then stops at
                            // that pair, and the pairs before it stay loaded.
                            Properties.Add(ReplaceString(ReplaceString(parts[pairIndex * 2], SecureResourceLoader.DecryptText(9012), SecureResourceLoader.DecryptText(9006)), LookupResource(9028), LookupResource(2460)), parts[pairIndex * 2 + 1].Replace((string)LookupResource(9012), SecureResourceLoader.DecryptText(9006)).Replace(SecureResourceLoader.DecryptText(9028), (string)LookupResource(2460)));
                        }
                    }
                }
                catch { }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void InflatePayload(byte[] data)
            {
                MemoryStream input = new MemoryStream();
                // The input bytes are copied into a fresh stream that is handed to
                // IniFormat.Unpack.
                WriteStream(input, data, 0, data.Length);
                IniFormat format = new IniFormat();
                byte[] inflated = format.Unpack(input, true);
                MemoryStream output; {
                    // The stream is sized to the inflated length, so it holds exactly the unpacked
                    // INI bytes.
                    output = new MemoryStream(inflated.Length);
                }
                SetStreamLength(output, 0L);
                output.Write(inflated, 0, inflated.Length);
                // Rewound after writing so the InventoryReport constructor parses from the start.
                output.Position = 0;
                InventoryReport report = new InventoryReport(output);
                output.Close();
                // Applies both the settings and licence sections from the rebuilt report.
                ApplyLicense(report);
            }
        }
    }
}
