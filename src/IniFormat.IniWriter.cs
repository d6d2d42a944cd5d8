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

            public Stream BaseStream
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return this.stream;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public IniWriter(TextWriter e)
            {
                // The defaults are ';' before a comment and '=' between key and value; both can be
                // changed later through their properties.
                this.separator = ';';
                this.keyValueSeparator = '=';
                this.newLine = SecureResourceLoader.DecryptText(3284);
                this.buffer = new StringBuilder();
                this.writer = e;
                // The stream is kept only when the writer is a StreamWriter; for other TextWriter
                // types BaseStream stays null and Dispose closes only the writer.
                StreamWriter streamWriter = e as StreamWriter;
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

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void WriteSection(string e)
            {
                this.ThrowIfClosed();
                // Any section header, with or without a trailing comment, moves the state to
                // Section, which lets the key/value writes that follow pass EnsureOpen.
                this.state = WriterState.Section;
                this.WriteLine(LoadString(3292) + e + LoadString(3298));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void WriteSectionEntry(string e, string o)
            {
                this.ThrowIfClosed();
                this.state = WriterState.Section;
                this.WriteLine(LoadString(3292) + e + LoadString(3298) + this.FormatValue(o));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void WriteKeyValue(string e, string o)
            {
                // The key/value separator is written with a space on each side, for example "name
                // = value".
                this.EnsureOpen();
                this.WriteLine(e + LoadString(320) + this.keyValueSeparator + LoadString(320) + this.QuoteValue(o));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void WriteKeyValueList(string e, string o, string s)
            {
                this.EnsureOpen();
                this.WriteLine(e + SecureResourceLoader.DecryptText(320) + this.keyValueSeparator + LoadString(320) + this.QuoteValue(o) + this.FormatValue(s));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void WriteEmptyLine()
            {
                this.ThrowIfClosed();
                // Leaving Start for Comment keeps the rule that keys need a section, while
                // recording that something has already been written.
                if (this.state == WriterState.Start)
                {
                    this.state = WriterState.Comment;
                }

                this.WriteLine("");
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void WriteField(string e)
            {
                this.ThrowIfClosed();
                if (this.state == WriterState.Start)
                {
                    this.state = WriterState.Comment;
                }

                if (e != null)
                {
                    this.WriteLine(string.Concat(this.separator, SecureResourceLoader.DecryptText(320), e));
                    return;
                }

                this.WriteLine("");
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Dispose()
            {
                this.Dispose(true);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            protected virtual void Dispose(bool e)
            {
                if (!this.disposed)
                {
                    // From the finalizer the writer and stream may be finalized already, so they
                    // are closed only on Dispose.
                    if (e)
                    {
                        this.writer.Close();

                        if (this.stream != null)
                        {
                            this.stream.Close();
                        }
                    }
                    this.disposed = true;
                    if (e)
                    {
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
            /// With quoting on, the quotes are added before StripNewlines, so the stripped text is
            /// removed from inside the quotes as well.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private string QuoteValue(string e)
            {
                string result;
                if (this.quoteValues)
                {
                    result = this.StripNewlines('"' + e + '"');
                }
                else
                {
                    result = this.StripNewlines(e);
                }

                return result;
            }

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

            [MethodImpl(MethodImplOptions.NoInlining)]
            private void ThrowIfClosed()
            {
                if (this.state == WriterState.Closed)
                {
                    throw new InvalidOperationException((string)LoadString(3366));
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private string FormatValue(string e)
            {
                if (e != null)
                {
                    return string.Concat(new object[]
                    {
                LoadString(320),
                this.separator,
                LoadString(320),
                e
                    });
                }

                return "";
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private void WriteBuffered(string e)
            {
                // Each write puts the buffer contents in front of the text; the buffer is created
                // empty in the constructor.
                this.writer.Write(this.buffer.ToString() + e);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private void WriteLine(string e)
            {
                // Every line ends with the newLine string set in the constructor, not with the
                // writer's own NewLine.
                this.WriteBuffered(e + this.newLine);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private string StripNewlines(string e)
            {
                return e.Replace(SecureResourceLoader.DecryptText(3410), "");
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            static IniWriter()
            {
                ResourceBootstrap.EnsureStarted();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object LoadString(int e)
            {
                return SecureResourceLoader.DecryptText(e);
            }
        }

        internal sealed partial class NodeDictionary : IDictionary, ICollection, IEnumerable
        {
            private Hashtable hashTable;
            private ArrayList orderedEntries;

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
            /// Setting by position rejects an index below zero or at or past Count, so this setter
            /// never appends; the entry keeps its key and only the value changes.
            /// </summary>
            public object this[int e]
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return ((DictionaryEntry)this.orderedEntries[e]).Value;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    object obj = null;
                    DictionaryEntry dictionaryEntry = default(DictionaryEntry);

                    if (e < 0)
                    {
                        throw new ArgumentOutOfRangeException((string)GetErrorMessage(3416));
                    }
                    if (e < this.Count)
                    {
                        dictionaryEntry = (DictionaryEntry)this.orderedEntries[e];
                        obj = dictionaryEntry.Key;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException((string)GetErrorMessage(3416));
                    }
                    // Both stores must be updated together: orderedEntries gives the position order
                    // and hashTable gives lookup by key, and Count and Keys read only orderedEntries.
                    this.orderedEntries[e] = new DictionaryEntry(obj, value);

                    this.hashTable[obj] = value;
                }
            }

            public object this[object e]
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return this.hashTable[e];
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    // An existing key is updated in place so it keeps its original position; only
                    // a new key goes through Add and lands at the end.
                    if (this.hashTable.Contains(e))
                    {
                        this.hashTable[e] = value;
                        // The position comes from IndexOfKey, and the entry is rebuilt with the
                        // same key so the ordered list and the table stay in step.
                        this.orderedEntries[(int)IndexOfKey(e)] = new DictionaryEntry(e, value);
                        return;
                    }
                    this.Add(e, value);
                }
            }

            /// <summary>
            /// Keys is built fresh on each call in insertion order, so later changes to the
            /// dictionary do not show up in a list already returned.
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
