/*
 * Keeps key/value pairs in a NodeDictionary that answers lookups through a Hashtable, while a
 * parallel ArrayList of DictionaryEntry values records each pair's position from Add or Insert.
 * Add, Insert, Remove, RemoveAt and Clear each change both stores, hashtable first, so a failed
 * hashtable call such as a duplicate Add leaves the list untouched. OrderedDictionaryEnumerator
 * walks that same ArrayList by index, which is why enumeration follows list order while CopyTo,
 * reading the hashtable, does not. Small static helpers cast object arguments to ArrayList or
 * Hashtable and perform one operation each. DocumentSettings is a plain set of public and internal
 * fields.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Reporting
{
    internal sealed partial class IniFormat
    {
        internal sealed partial class NodeDictionary : IDictionary, ICollection, IEnumerable
        {
            /// <summary>
            /// Values copies each entry's value into a new ArrayList in list order. The copy is a
            /// snapshot, so later Add or Remove calls do not change a collection already returned,
            /// and an empty dictionary yields an empty list rather than null.
            /// </summary>
            public ICollection Values
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    ArrayList arrayList = new ArrayList();
                    for (int num = 0; num < GetListCount(orderedEntries); num++)
                    {
                        ListAdd(arrayList, ((DictionaryEntry)GetListItem(orderedEntries, num)).Value);
                    }
                    return arrayList;
                }
            }

            public object SyncRoot
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    // Callers that lock on SyncRoot lock on the NodeDictionary instance itself.
                    return this;
                }
            }

            /// <summary>
            /// Hashtable.Add throws on a null or duplicate key before the list is touched, so the
            /// two stores still agree after such a failure. For example, Add("a", 1) followed by
            /// Add("a", 2) throws, and the list still holds one entry.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Add(object key, object value)
            {
                HashAdd(hashTable, key, value);
                // Appending puts the new pair last, which is the position that enumeration and
                // Values report.
                orderedEntries.Add(new DictionaryEntry(key, value));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Clear()
            {
                // Both stores are emptied, so Contains and enumeration agree afterwards.
                HashClear(hashTable);
                ListClear(orderedEntries);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool Contains(object key)
            {
                // Only the hashtable is consulted, so this check does not scan the list.
                return HashContains(hashTable, key);
            }

            /// <summary>
            /// Both CopyTo overloads copy from the hashtable, so entries arrive in the hashtable's
            /// bucket order, not in the list order the enumerator yields.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void CopyTo(Array array, int index)
            {
                hashTable.CopyTo(array, index);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void CopyTo(DictionaryEntry[] array, int index)
            {
                hashTable.CopyTo(array, index);
            }

            /// <summary>
            /// Index may equal Count, which appends, and anything larger throws. For example, with
            /// entries a and b, Insert(1, "c", 3) gives a, c, b, while Insert(3, ...) throws
            /// because 3 &gt; 2.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Insert(int index, object key, object value)
            {
                if (index > Count)
                {
                    throw new ArgumentOutOfRangeException((string)GetErrorMessage(3416));
                }
                // As in Add, the hashtable is updated first, so a duplicate key throws before the
                // list grows.
                hashTable.Add(key, value);
                ListInsert(orderedEntries, index, new DictionaryEntry(key, value));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Remove(object key)
            {
                // Hashtable.Remove does nothing for an absent key, so Remove never throws for one.
                HashRemove(hashTable, key);
                // An absent key has no index, and removing it does nothing.
                int index = IndexOfKey(key);
                if (index >= 0)
                {
                    ListRemoveAt(orderedEntries, index);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void RemoveAt(int index)
            {
                // Index must be below Count, so valid positions run from 0 to Count - 1.
                if (index >= Count)
                {
                    throw new ArgumentOutOfRangeException((string)GetErrorMessage(3416));
                }
                // The key is read from the list before the list entry is removed. For example,
                // with a, c, b, RemoveAt(1) takes key c, drops it from the hashtable, then removes
                // position 1 and leaves a, b.
                HashRemove(hashTable, ((DictionaryEntry)GetListItem(orderedEntries, index)).Key);
                ListRemoveAt(orderedEntries, index);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public IEnumerator GetEntryEnumerator()
            {
                // GetEntryEnumerator and both interface GetEnumerator forms return an enumerator
                // over the same list, so all of them yield entries in list order.
                return new OrderedDictionaryEnumerator(orderedEntries);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            IDictionaryEnumerator IDictionary.GetEnumerator()
            {
                return new OrderedDictionaryEnumerator(orderedEntries);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            IEnumerator IEnumerable.GetEnumerator()
            {
                return new OrderedDictionaryEnumerator(orderedEntries);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private int IndexOfKey(object key)
            {
                // Returns the first position whose stored key Equals the argument, or -1 when none
                // does. For example, with a, c, b, IndexOfKey("b") returns 2.
                for (int num = 0; num < orderedEntries.Count; num++)
                {
                    DictionaryEntry dictionaryEntry = (DictionaryEntry)GetListItem(orderedEntries, num);
                    // Equals is called on the stored key. Keys enter through Hashtable.Add, which
                    // rejects null, so every stored key is non-null.
                    if (dictionaryEntry.Key.Equals(key))
                    {
                        return num;
                    }
                }
                return -1;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public NodeDictionary()
            {
                hashTable = new Hashtable();
                orderedEntries = new ArrayList();
                InitializeInstance(this);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            static NodeDictionary()
            {
                // The runtime runs this static constructor once before the type is first used, so
                // ResourceBootstrap.EnsureStarted has been called before any instance exists.
                RunTypeInitializer();
            }

            /// <summary>
            /// These helpers accept object and cast to ArrayList or Hashtable, so passing any other
            /// type throws InvalidCastException.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int GetListCount(object list)
            {
                return ((ArrayList)list).Count;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetListItem(object list, int index)
            {
                return ((ArrayList)list)[index];
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetErrorMessage(int num)
            {
                // The message text comes from SecureResourceLoader.DecryptText for the given
                // number, and Insert and RemoveAt cast the result to string for the exception.
                return SecureResources.SecureResourceLoader.DecryptText(num);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SetListItem(object list, int index, object value)
            {
                ((ArrayList)list)[index] = value;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SetHashItem(object table, object key, object value)
            {
                ((Hashtable)table)[key] = value;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetHashItem(object table, object key)
            {
                return ((Hashtable)table)[key];
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool HashContains(object table, object key)
            {
                return ((Hashtable)table).Contains(key);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int ListAdd(object list, object value)
            {
                return ((ArrayList)list).Add(value);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void HashAdd(object table, object key, object value)
            {
                ((Hashtable)table).Add(key, value);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void HashClear(object table)
            {
                ((Hashtable)table).Clear();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void ListClear(object list)
            {
                ((ArrayList)list).Clear();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void ListInsert(object list, int index, object value)
            {
                ((ArrayList)list).Insert(index, value);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void HashRemove(object table, object key)
            {
                ((Hashtable)table).Remove(key);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void ListRemoveAt(object list, int index)
            {
                ((ArrayList)list).RemoveAt(index);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void RunTypeInitializer()
            {
                ResourceLoading.ResourceBootstrap.EnsureStarted();
            }
        }

        internal sealed partial class OrderedDictionaryEnumerator : IDictionaryEnumerator, IEnumerator
        {
            /// <summary>
            /// Index starts at -1, before the first entry, and Current is valid only while 0 &lt;=
            /// index &lt; entries.Count.
            /// </summary>
            private int index;

            /// <summary>
            /// This is the list handed to the constructor, not a copy, so entries added or removed
            /// during enumeration change what later MoveNext calls see.
            /// </summary>
            private ArrayList entries;

            object IEnumerator.Current
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    // Reading Current before the first MoveNext, or after MoveNext has returned
                    // false, throws InvalidOperationException.
                    if (index < 0 || index >= entries.Count)
                    {
                        throw new InvalidOperationException();
                    }
                    // The non-generic Current returns the boxed DictionaryEntry exactly as stored.
                    return GetEntryAt(entries, index);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            [SpecialName]
            public DictionaryEntry GetCurrentEntry()
            {
                // Entry, Key and Value all go through this check, so each of them throws in the
                // same states as Current.
                if (index < 0 || index >= GetEntryCount(entries))
                {
                    throw new InvalidOperationException();
                }
                return (DictionaryEntry)entries[index];
            }

            public DictionaryEntry Entry
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return GetCurrentEntry();
                }
            }

            public object Key
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return Entry.Key;
                }
            }

            public object Value
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return Entry.Value;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal OrderedDictionaryEnumerator(ArrayList entries)
            {
                // Starting at -1 makes the first MoveNext land on position 0.
                index = -1;
                InitializeInstance(this);
                this.entries = entries;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool MoveNext()
            {
                index++;
                // With two entries, successive calls move index to 0 and 1 and return true, then
                // to 2 and return false. Further calls keep raising index and keep returning
                // false.
                if (index >= GetEntryCount(entries))
                {
                    return false;
                }
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Reset()
            {
                // Going back to -1 lets the same enumerator walk the list again from the first
                // entry.
                index = -1;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            static OrderedDictionaryEnumerator()
            {
                // The runtime runs this static constructor once before the enumerator type is
                // first used.
                ResourceLoading.ResourceBootstrap.EnsureStarted();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetEntryAt(object list, int index)
            {
                return ((ArrayList)list)[index];
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int GetEntryCount(object list)
            {
                return ((ArrayList)list).Count;
            }
        }

        internal sealed partial class DocumentSettings
        {
            /// <summary>
            /// Each field starts at its type's default until assigned: false for the bool fields, 0
            /// for the int fields and null for the string fields.
            /// </summary>
            public bool IsCompactMode;

            public bool IsActive;

            public bool ShowStatusBar;

            public bool CacheEnabled;

            public bool ConfirmOnExit;

            public string Header;

            public string Body2;

            public string Author;

            public string Description;

            public bool IsLocked;

            public string Category;

            public bool WrapText;

            public bool HighlightSyntax;

            public bool EnableSpellCheck;

            public bool IsPublished;

            public bool ConfirmDelete;

            public bool IsFeatured;

            public bool RememberWindowSize;

            public bool ShowToolbar;

            public bool StartMaximized;

            public bool ShowTooltips;

            public bool PlaySounds;

            public bool CheckForUpdates;

            public bool SendUsageStatistics;

            public bool MinimizeToTray;

            public bool ShowRecentFiles;

            public bool AutoSave;

            public bool IsDeleted;

            public bool ShowGridLines;

            public bool EnableUndo;

            public bool EnableRedo;

            public bool ShowRulers;

            public bool SnapToGrid;

            public bool IsArchived;

            public bool ShowFileSizes;

            public int Priority2;

            public bool ConfirmOverwrite;

            public bool IsEnabled2;

            public string Path;

            public string Owner;

            public string Location;

            public bool ShowLegend;

            public bool ShowLineNumbers;

            public bool EnableAnimations;

            public bool EnableHardwareAcceleration;

            public bool ShowBreadcrumbs;

            public bool IsPinned;

            public bool IsSelected;

            public bool IsExpanded;

            /// <summary>
            /// Checksum and Data are internal, so only code in the same assembly can read or set
            /// them, unlike the public fields.
            /// </summary>
            internal ChecksumGenerator Checksum;

            public string Note;

            public string Title;

            public string Footer;

            public string Summary;

            public string Remarks;

            public string Keyword;

            public string Subject;

            public string Url;

            public bool IsSigned;

            public bool IsCached;

            public bool UseProxy;

            public bool IsVerified;

            public bool IsHidden;

            public bool IsOffline;

            public bool EnableTelemetry;

            /// <summary>
            /// CreatedOn and CreatedDate are separate DateTime fields, and each holds
            /// DateTime.MinValue until set.
            /// </summary>
            public DateTime CreatedOn;

            public string Comment;

            public bool ShowLineHighlight;

            public bool IncludeSummary;

            public bool IncludeDetails;

            public bool AllowsExport;

            public bool AllowsPrint;

            public bool ShowFooterRow;

            public bool AllowColumnResize;

            public int Width;

            public int SelectedIndex;

            public bool ShowSidebar;

            public LicenseModels.ExportStatus CurrentDisplayMode;

            public int Height;

            public int Depth;

            public int MaxSeats;

            public int MaxUsers;

            public bool IsLoaded;

            public string Tag;

            public string Hint;

            public bool IsNew;

            public bool IsModified;

            public bool IsReadOnly;

            public string Language;

            public string Version;

            public string Checksum2;

            public string Signature;

            public string Format;

            public string ColorName;

            /// <summary>
            /// BackColor and ForeColor default to Color.Empty, whose IsEmpty is true until a color
            /// is assigned.
            /// </summary>
            public Color BackColor;

            public Color ForeColor;

            public bool IsDemo;

            public bool HasIcon;

            /// <summary>
            /// HasIcon and IconData are set separately, and IconData stays null until assigned
            /// whatever HasIcon holds.
            /// </summary>
            public byte[] IconData;

            public bool IsNetworked;

            public bool IsFloating;

            public InventoryReport Body;

            public string Caption;

            public bool IsEnabled;

            public DateTime CreatedDate;

            public bool IsActive2;

            /// <summary>
            /// Kind and CurrentDisplayMode share the LicenseModels.ExportStatus type but are
            /// independent fields.
            /// </summary>
            public LicenseModels.ExportStatus Kind;

            public int Priority;

            /// <summary>
            /// Properties is null until assigned, so a Hashtable must be created before entries can
            /// be added to it.
            /// </summary>
            public Hashtable Properties;

            public bool ShowAdvancedOptions;

            internal byte[] Data;
        }
    }
}
