/*
 * Saves the document settings to a file, first rewriting each stored reference relative to the
 * target file so the written output holds relative references. Every value is copied into a local
 * before any rewrite, and an outer finally block puts them back after the write, whether it
 * succeeds or throws. Location is normalized before its copy is taken, so the normalized form
 * stays in place after saving.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace Reporting
{
    internal sealed partial class IniFormat
    {
        internal sealed partial class DocumentSettings
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void SaveReport(string fileName, bool packed)
            {
                // These locals hold the values to restore. The relative forms exist only while the
                // file is being written.
                string summary = Summary;
                string header = Header;
                string body = Body2;
                string author = Author;
                string path = Path;
                Location = (string)NormalizeLocation(Location);
                string location = Location;

                // Empty references are left as they are; only non-empty ones are made relative to
                // the target file.
                if (GetLength(Summary) > 0)
                {
                    Summary = MakeRelative(fileName, Summary);
                }

                if (GetLength(Header) > 0)
                {
                    Header = MakeRelative(fileName, Header);
                }

                if (GetLength(Body2) > 0)
                {
                    Body2 = MakeRelative(fileName, Body2);
                }

                if (Author.Length > 0)
                {
                    Author = MakeRelative(fileName, Author);
                }

                if (GetLength(Location) > 0)
                {
                    Location = MakeRelative(fileName, Location);
                }

                if (GetLength(Path) > 0)
                {
                    Path = MakeRelative(fileName, Path);
                }

                // packed picks the format: false writes the built report text, true writes the
                // packed export bytes.
                try
                {
                    if (!packed)
                    {
                        // BuildReport reads the properties while they hold their relative forms,
                        // which is why all the rewrites above must come first.
                        WriteText(BuildReport(false, false), fileName);
                    }
                    else
                    {
                        // ExportPlain likewise sees the temporarily relative references.
                        byte[] data = ExportPlain();
                        // FileMode.Create overwrites any existing file.
                        FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
                        try
                        {
                            WriteStream(stream, data, 0, data.Length);
                        }
                        finally
                        {
                            // Closing in finally releases the file handle even if WriteStream
                            // throws.
                            CloseStream(stream);
                        }
                    }
                }
                finally
                {
                    // This runs on success or exception, so callers never see the relative paths
                    // left on the object.
                    Summary = summary;
                    Header = header;
                    Path = path;
                    Location = location;
                    Body2 = body;
                    Author = author;
                }
            }
        }
    }
}
