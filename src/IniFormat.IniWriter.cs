/*
 * Writes INI-style text through a TextWriter and keeps an ordered dictionary alongside it.
 * IniWriter tracks a state. WriteEmptyLine and WriteComment move it from Start to Comment,
 * WriteSection sets Section, and Close sets Closed. Key/value writes pass only once a section has
 * been written. Every output line passes through WriteLine, which adds the newLine text, and then
 * WriteIndented, which puts the buffer's contents in front. NodeDictionary keeps a Hashtable for
 * lookup by key and an ArrayList of DictionaryEntry for position order, and its setters update
 * both.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;

using System.Runtime.CompilerServices;

using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;

using ResourceLoading;
using SecureResources;

namespace Reporting
{
    internal sealed partial class IniFormat
    {
        internal partial class IniWriter : IDisposable
        {
            /// <summary>
            /// Comment marker, ';' by default from the constructor; WriteComment puts it at the
            /// start of a comment line and FormatComment puts it before a trailing comment.
            /// </summary>
            public char Separator
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return this.separator;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    this.separator = value;
                }
            }

            /// <summary>
            /// Placed between key and value, with resource text 320 on each side; '=' by default.
            /// </summary>
            public char KeyValueSeparator
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return this.keyValueSeparator;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    this.keyValueSeparator = value;
                }
            }

            /// <summary>
            /// Holds a value only when the TextWriter given to the constructor is a StreamWriter,
            /// otherwise null; Dispose closes it when it is set.
            /// </summary>
            public Stream BaseStream
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return this.stream;
                }
            }

            /// <summary>
            /// Sets the defaults; newLine comes from resource 3284 and ends every line written, and
            /// the buffer starts empty.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public IniWriter(TextWriter textWriter)
            {
                this.separator = ';';
                this.keyValueSeparator = '=';
                this.newLine = SecureResourceLoader.DecryptText(3284);
                this.buffer = new StringBuilder();
                this.writer = textWriter;
                StreamWriter streamWriter = textWriter as StreamWriter;
                if (streamWriter != null)
                {
                    this.stream = streamWriter.BaseStream;
                }
            }

            /// <summary>
            /// Closed makes every later write throw. Dispose tracks its own flag apart from this
            /// state, so calling Dispose after Close still closes the writer again.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Close()
            {
                this.writer.Close();
                this.state = WriterState.Closed;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Flush()
            {
                this.writer.Flush();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ToString()
            {
                return this.writer.ToString();
            }

            /// <summary>
            /// Setting Section here is what later lets WriteKeyValue pass EnsureOpen; the name is
            /// wrapped between resource texts 3292 and 3298.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void WriteSection(string name)
            {
                this.ThrowIfClosed();
                this.state = WriterState.Section;
                this.WriteLine(LoadString(3292) + name + LoadString(3298));
            }

            /// <summary>
            /// Same as the single-argument overload, with FormatComment appending the comment on
            /// the same line, or nothing when comment is null.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void WriteSection(string name, string comment)
            {
                this.ThrowIfClosed();
                this.state = WriterState.Section;
                this.WriteLine(LoadString(3292) + name + LoadString(3298) + this.FormatComment(comment));
            }

            /// <summary>
            /// Throws unless a section has already been written. For example, key "a" and value "b"
            /// with quoteValues off give "a", text 320, '=', text 320, then "b" with text 3410
            /// removed.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void WriteKeyValue(string key, string value)
            {
                this.EnsureOpen();
                this.WriteLine(key + LoadString(320) + this.keyValueSeparator + LoadString(320) + this.QuoteValue(value));
            }

            /// <summary>
            /// Same line as the two-argument overload, followed by the output of FormatComment.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void WriteKeyValue(string key, string value, string comment)
            {
                this.EnsureOpen();
                this.WriteLine(key + SecureResourceLoader.DecryptText(320) + this.keyValueSeparator + LoadString(320) + this.QuoteValue(value) + this.FormatComment(comment));
            }

            /// <summary>
            /// Changes only Start to Comment; after a section the state stays Section, so key/value
            /// writes still work after a blank line.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void WriteEmptyLine()
            {
                this.ThrowIfClosed();
                if (this.state == WriterState.Start)
                {
                    this.state = WriterState.Comment;
                }

                this.WriteLine("");
            }

            /// <summary>
            /// A null comment writes only an empty line; otherwise the line is the separator,
            /// resource text 320 and the comment, with no newline stripping.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void WriteComment(string comment)
            {
                this.ThrowIfClosed();
                if (this.state == WriterState.Start)
                {
                    this.state = WriterState.Comment;
                }

                if (comment != null)
                {
                    this.WriteLine(string.Concat(this.separator, SecureResourceLoader.DecryptText(320), comment));
                    return;
                }

                this.WriteLine("");
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Dispose()
            {
                // Explicit dispose passes true, so the writer and any stream are closed and
                // finalization is suppressed.
                this.Dispose(true);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            protected virtual void Dispose(bool disposing)
            {
                // The disposed flag makes repeated calls do nothing after the first one.
                if (!this.disposed)
                {
                    // From the finalizer the writer and stream may be finalized already, so they
                    // are closed only on Dispose.
                    if (disposing)
                    {
                        this.writer.Close();

                        if (this.stream != null)
                        {
                            this.stream.Close();
                        }
                    }
                    this.disposed = true;
                    if (disposing)
                    {
                        // Only the explicit path suppresses the finalizer; the finalizer itself
                        // passes false.
                        GC.SuppressFinalize(this);
                    }
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            ~IniWriter()
            {
                this.Dispose(false);
            }

            /// <summary>
            /// Quotes are added before StripNewlines runs, so they survive it. A null value becomes
            /// two quote characters when quoting is on; with quoting off, null reaches Replace and
            /// throws NullReferenceException.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private string QuoteValue(string value)
            {
                string result;
                if (this.quoteValues)
                {
                    result = this.StripNewlines('"' + value + '"');
                }
                else
                {
                    result = this.StripNewlines(value);
                }

                return result;
            }

            /// <summary>
            /// Start and Comment throw with message 3304, meaning no section has been written yet,
            /// and Section returns. A state outside these cases falls through without throwing.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void EnsureOpen()
            {
                this.ThrowIfClosed();
                switch (this.state)
                {
                    case WriterState.Start:
                    case WriterState.Comment:
                        throw new InvalidOperationException((string)LoadString(3304));
                    case WriterState.Closed:
                        throw new InvalidOperationException((string)LoadString(3366));
                    case WriterState.Section:
                        return;
                }
            }

            /// <summary>
            /// Guards every public write, so after Close each one throws with message 3366.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void ThrowIfClosed()
            {
                if (this.state == WriterState.Closed)
                {
                    throw new InvalidOperationException((string)LoadString(3366));
                }
            }

            /// <summary>
            /// A non-null comment becomes text 320, separator, text 320, comment, to be appended to
            /// an existing line; null gives an empty string, so callers can always concatenate.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private string FormatComment(string comment)
            {
                if (comment != null)
                {
                    return string.Concat(new object[]
                    {
                LoadString(320),
                this.separator,
                LoadString(320),
                comment
                    });
                }

                return "";
            }

            /// <summary>
            /// Every write goes through here, so any text held in buffer prefixes each line.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void WriteIndented(string text)
            {
                this.writer.Write(this.buffer.ToString() + text);
            }

            /// <summary>
            /// Appends newLine so each call produces exactly one complete line.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void WriteLine(string text)
            {
                this.WriteIndented(text + this.newLine);
            }

            /// <summary>
            /// Removes every occurrence of resource text 3410; Replace with an empty string
            /// shortens the text and never inserts anything.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private string StripNewlines(string text)
            {
                return text.Replace(SecureResourceLoader.DecryptText(3410), "");
            }

            /// <summary>
            /// Runs ResourceBootstrap.EnsureStarted once, before the type is first used.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            static IniWriter()
            {
                ResourceBootstrap.EnsureStarted();
            }

            /// <summary>
            /// Returns object, so callers either concatenate it into strings or cast it to string
            /// for exception messages.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object LoadString(int id)
            {
                return SecureResourceLoader.DecryptText(id);
            }
        }

        internal sealed partial class NodeDictionary : IDictionary, ICollection, IEnumerable
        {
            /// <summary>
            /// Key-to-value lookup; it must always hold the same pairs as orderedEntries.
            /// </summary>
            private Hashtable hashTable;
            /// <summary>
            /// DictionaryEntry items in position order; Count, Keys and the position indexer read
            /// only this list.
            /// </summary>
            private ArrayList orderedEntries;

            /// <summary>
            /// Taken from the ordered list, so it is correct only while both stores hold the same
            /// entries.
            /// </summary>
            public int Count
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return this.orderedEntries.Count;
                }
            }

            public bool IsFixedSize
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return false;
                }
            }

            public bool IsReadOnly
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return false;
                }
            }

            public bool IsSynchronized
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// The getter reads the value at a position, and ArrayList throws for an index out of
            /// range.
            /// </summary>
            public object this[int index]
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return ((DictionaryEntry)this.orderedEntries[index]).Value;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    object obj = null;
                    DictionaryEntry dictionaryEntry = default(DictionaryEntry);

                    // A negative index is rejected with message 3416 before the list is touched.
                    if (index < 0)
                    {
                        throw new ArgumentOutOfRangeException((string)GetErrorMessage(3416));
                    }
                    // Only existing positions can be replaced, so an index equal to Count throws
                    // instead of appending; the entry keeps its key.
                    if (index < this.Count)
                    {
                        dictionaryEntry = (DictionaryEntry)this.orderedEntries[index];
                        obj = dictionaryEntry.Key;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException((string)GetErrorMessage(3416));
                    }
                    // Both stores must be updated together: orderedEntries gives the position order
                    // and hashTable gives lookup by key, and Count and Keys read only orderedEntries.
                    this.orderedEntries[index] = new DictionaryEntry(obj, value);

                    this.hashTable[obj] = value;
                }
            }

            /// <summary>
            /// The getter returns null for a missing key, as Hashtable does, so a stored null and a
            /// missing key look the same here.
            /// </summary>
            public object this[object key]
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return this.hashTable[key];
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    // For an existing key the value is replaced in place and keeps its position; a
                    // new key goes through Add.
                    if (this.hashTable.Contains(key))
                    {
                        this.hashTable[key] = value;
                        // The position comes from IndexOfKey, and the entry is rebuilt with the
                        // same key so the ordered list and the table stay in step.
                        this.orderedEntries[IndexOfKey(key)] = new DictionaryEntry(key, value);
                        return;
                    }
                    this.Add(key, value);
                }
            }

            /// <summary>
            /// Builds a new ArrayList on each call, in position order. Changing the returned list
            /// does not change the dictionary.
            /// </summary>
            public ICollection Keys
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    ArrayList arrayList = new ArrayList();
                    for (int i = 0; i < this.orderedEntries.Count; i++)
                    {
                        arrayList.Add(((DictionaryEntry)this.orderedEntries[i]).Key);
                    }
                    return arrayList;
                }
            }
        }
    }
}
