/*
 * Keeps INI-style data in memory and holds the settings for writing it out. A LicenseRecord stores
 * one named section as a NodeDictionary of ConfigEntry items, reached either by key or by
 * position. Key/value entries and comment or blank lines live in that same dictionary and are told
 * apart by their IniLineKind. IInventorySink collects records in a second NodeDictionary keyed by
 * each record's Name. IniWriter holds indentation, quoting, separators and a state value, and its
 * Indentation setter keeps a buffer of spaces in step with the indent width.
 */
using System;
using System.Collections;
using System.IO;
using System.Management;
using System.Text;
namespace Reporting
{
    internal sealed partial class IniFormat
    {
        internal sealed partial class LicenseRecord
        {
            /// <summary>
            /// Holds both Key entries and the Empty-kind comment or blank entries, so Count and
            /// GetEntry(index) include comment lines as well as keys.
            /// </summary>
            private IniFormat.NodeDictionary entries;

            private string name;

            private string comment;

            /// <summary>
            /// Counts the comment lines added, so each gets its own key.
            /// </summary>
            private int commentLineCount;

            public LicenseRecord(string name, string comment)
            {
                this.entries = new IniFormat.NodeDictionary();
                this.name = name;
                this.comment = comment;
            }

            public LicenseRecord(string name) : this(name, null)
            {
            }

            public string Name
            {
                get
                {
                    return this.name;
                }
            }

            public string Comment
            {
                get
                {
                    return this.comment;
                }
            }

            public int Count
            {
                get
                {
                    return this.entries.Count;
                }
            }

            /// <summary>
            /// An absent key gives null rather than an exception, because ContainsKey is checked
            /// before the cast and GetValue call.
            /// </summary>
            public string GetValue(string key)
            {
                string result;
                if (!this.ContainsKey(key))
                {
                    result = null;
                }
                else
                {
                    result = ((IniFormat.ConfigEntry)this.entries[key]).GetValue();
                }
                return result;
            }

            /// <summary>
            /// The index is passed straight to the dictionary, and comment and blank entries take
            /// positions too.
            /// </summary>
            public IniFormat.ConfigEntry GetEntry(int index)
            {
                return (IniFormat.ConfigEntry)this.entries[index];
            }

            /// <summary>
            /// Only Key entries are collected. With entries a (Key), CommentLine0 (Empty) and b
            /// (Key), the result is {"a", "b"}.
            /// </summary>
            public string[] GetKeys()
            {
                ArrayList arrayList = new ArrayList();
                IniFormat.ConfigEntry entry = null;
                int i = 0;
                while (i < this.entries.Count)
                {
                    entry = (IniFormat.ConfigEntry)this.entries[i];
                    if (entry.GetKind() == IniFormat.IniLineKind.Key)
                    {
                        arrayList.Add(entry.Name);
                    }
                    i++;
                }
                string[] array = new string[arrayList.Count];
                arrayList.CopyTo(array, 0);
                return array;
            }

            /// <summary>
            /// A key counts as present only when the string indexer returns a non-null entry.
            /// </summary>
            public bool ContainsKey(string key)
            {
                return this.entries[key] != null;
            }

            /// <summary>
            /// For an existing key both the value and the remark are replaced, so passing a null
            /// comment clears the old remark. Otherwise a new Key entry is added under the key.
            /// </summary>
            public void SetValue(string key, string value, string comment)
            {
                if (this.ContainsKey(key))
                {
                    IniFormat.ConfigEntry entry = (IniFormat.ConfigEntry)this.entries[key];
                    entry.SetValue(value);
                    entry.SetRemark(comment);
                }
                else
                {
                    IniFormat.ConfigEntry entry = new IniFormat.ConfigEntry(key, value, IniFormat.IniLineKind.Key, comment);
                    this.entries.Add(key, entry);
                }
            }

            /// <summary>
            /// An existing entry gets the new value and keeps its remark. A new entry gets no
            /// remark.
            /// </summary>
            public void SetValue(string key, string value)
            {
                IniFormat.ConfigEntry entry = null;
                if (this.ContainsKey(key))
                {
                    entry = (IniFormat.ConfigEntry)this.entries[key];
                    entry.SetValue(value);
                }
                else
                {
                    entry = new IniFormat.ConfigEntry(key, value, IniFormat.IniLineKind.Key, null);
                    this.entries.Add(key, entry);
                }
            }

            /// <summary>
            /// The key comes from the counter: the first call stores "CommentLine0", the next
            /// "CommentLine1". The text is kept as the entry's remark, with a null value and kind
            /// Empty, so GetKeys skips it.
            /// </summary>
            public void AddComment(string text)
            {
                string key = "CommentLine" + this.commentLineCount;
                IniFormat.ConfigEntry entry = new IniFormat.ConfigEntry(key, null, IniFormat.IniLineKind.Empty, text);
                this.entries.Add(key, entry);
                this.commentLineCount++;
            }

            /// <summary>
            /// A blank line is a comment entry with null text, so it also uses up a CommentLine
            /// number.
            /// </summary>
            public void AddBlankLine()
            {
                this.AddComment(null);
            }

            /// <summary>
            /// An unknown key is ignored instead of being passed on to the dictionary.
            /// </summary>
            public void Remove(string key)
            {
                if (this.ContainsKey(key))
                {
                    this.entries.Remove(key);
                }
            }
        }

        /// <summary>
        /// Records are stored under their Name, and the string indexer looks them up by that name.
        /// </summary>
        internal class IInventorySink : ICollection, IEnumerable
        {
            private IniFormat.NodeDictionary sections;

            public IniFormat.LicenseRecord this[int index]
            {
                get
                {
                    return (IniFormat.LicenseRecord)this.sections[index];
                }
            }

            public IniFormat.LicenseRecord this[string name]
            {
                get
                {
                    return (IniFormat.LicenseRecord)this.sections[name];
                }
            }

            public int Count
            {
                get
                {
                    return this.sections.Count;
                }
            }

            public object SyncRoot
            {
                get
                {
                    return this.sections.SyncRoot;
                }
            }

            public bool IsSynchronized
            {
                get
                {
                    return this.sections.IsSynchronized;
                }
            }

            /// <summary>
            /// The duplicate check passes the record object itself, while the record is stored
            /// under record.Name.
            /// </summary>
            public void Add(IniFormat.LicenseRecord record)
            {
                if (this.sections.Contains(record))
                {
                    throw new ArgumentException("Item already exists in collection");
                }
                this.sections.Add(record.Name, record);
            }

            public void Remove(string name)
            {
                this.sections.Remove(name);
            }

            /// <summary>
            /// Both CopyTo overloads hand the work to the section dictionary's own ICollection
            /// copy.
            /// </summary>
            public void CopyTo(Array array, int index)
            {
                this.sections.CopyTo(array, index);
            }

            public void CopyTo(IniFormat.LicenseRecord[] array, int index)
            {
                ((ICollection)this.sections).CopyTo(array, index);
            }

            /// <summary>
            /// Enumeration yields whatever GetEntryEnumerator produces for the section dictionary,
            /// not a typed list of records.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                return this.sections.GetEntryEnumerator();
            }

            public IInventorySink()
            {
                this.sections = new IniFormat.NodeDictionary();
            }
        }

        internal partial class IniWriter : IDisposable
        {
            /// <summary>
            /// Width of the indent in spaces; the Indentation setter keeps it equal to the length
            /// of buffer.
            /// </summary>
            private int indentation;

            private bool quoteValues;

            /// <summary>
            /// Exposed read-only through State, so nothing shown here changes it.
            /// </summary>
            private IniFormat.WriterState state;

            private char separator;

            private char keyValueSeparator;

            private TextWriter writer;

            private string newLine;

            /// <summary>
            /// Holds exactly indentation spaces and is rebuilt by the Indentation setter.
            /// </summary>
            private StringBuilder buffer;

            private Stream stream;

            private bool disposed;

            public int Indentation
            {
                get
                {
                    return this.indentation;
                }
                // A negative value throws before any field changes. Otherwise the buffer is
                // emptied and refilled, so 4 gives four spaces and 0 leaves it empty. The buffer
                // must already exist when this runs.
                set
                {
                    if (value < 0)
                    {
                        throw new ArgumentException("Indent value is out of bound");
                    }
                    this.indentation = value;
                    this.buffer.Remove(0, this.buffer.Length);
                    for (int i = 0; i < value; i++)
                    {
                        this.buffer.Append(' ');
                    }
                }
            }

            /// <summary>
            /// Only stores the flag; nothing shown here reads it during writing.
            /// </summary>
            public bool QuoteValues
            {
                get
                {
                    return this.quoteValues;
                }
                set
                {
                    this.quoteValues = value;
                }
            }

            public IniFormat.WriterState State
            {
                get
                {
                    return this.state;
                }
            }
        }
    }
}
