/*
 * Reads an INI-style document from a stream or a file into a list of leading comment lines plus a
 * collection of sections, and writes it back in the same shape. Each parsing constructor first
 * builds empty storage, then CreateReader configures an IniLineReader and Parse consumes it one
 * line at a time. Parse sends blank or comment lines to the document head or to the current
 * section, key lines into the current section, and headers into the section collection. WriteTo
 * walks the same state in order: the head lines, then each section header followed by its entries.
 * IniException keeps the failing reader so that its Message can report the line and column where
 * parsing stopped.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Reporting
{
  internal sealed partial class IniFormat
  {
    internal sealed partial class InventoryReport
    {
      /// <summary>
      /// Comment-only lines seen before the first section header, one string per line; WriteTo
      /// emits them ahead of every section so they keep their place at the top of the output.
      /// </summary>
      private ArrayList lines;
      /// <summary>
      /// Parse looks sections up and removes them by name, while WriteTo walks them by index from 0
      /// to Count, so this one collection serves both uses.
      /// </summary>
      private IniFormat.IInventorySink sections;

      /// <summary>
      /// An empty document: no leading lines and no sections.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public InventoryReport()
      {
        this.lines = new ArrayList();
        this.sections = new IniFormat.IInventorySink();
      }

      /// <summary>
      /// Parses the whole stream from its current position, then closes it.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public InventoryReport(Stream stream)
        : this()
      {
        // Standard matches no case in CreateReader, so the reader keeps its default separators and
        // value-comment handling.
        this.Parse(this.CreateReader(new StreamReader(stream), IniFormat.ITokenSource.Standard));
      }

      /// <summary>
      /// Same as the stream constructor, but the StreamReader opens the file itself; if the file
      /// cannot be opened, the exception escapes before Parse runs and no report is returned.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public InventoryReport(string path)
        : this()
      {
        this.Parse(this.CreateReader(new StreamReader(path), IniFormat.ITokenSource.Standard));
      }

      /// <summary>
      /// The document's sections, in list order.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public IniFormat.IInventorySink GetSections()
      {
        return this.sections;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void WriteTo(TextWriter textWriter)
      {
        IniFormat.IniWriter writer = new IniFormat.IniWriter(textWriter);
        IniFormat.ConfigEntry entry = null;
        IniFormat.LicenseRecord section = null;
        // Head lines are written before any section so that a parsed file comes back with its
        // leading comments still first.
        IEnumerator enumerator = (IEnumerator) InventoryReport.GetLineEnumerator(this.lines);
        try
        {
          while (InventoryReport.MoveNext(enumerator))
          {
            string line = (string) InventoryReport.GetCurrentItem(enumerator);
            InventoryReport.WriteComment(writer, line);
          }
        }
        finally
        {
          // The enumerator is disposed only if it implements IDisposable, and the finally block
          // does this even when a write throws partway through.
          IDisposable disposable = enumerator as IDisposable;
          if (disposable != null)
            InventoryReport.DisposeEnumerator(disposable);
        }
        // Sections are written by position, so the output order is the collection's index order,
        // not the order in which names were first seen.
        for (int sectionIndex = 0; sectionIndex < this.sections.Count; ++sectionIndex)
        {
          section = (IniFormat.LicenseRecord) InventoryReport.GetSection(this.sections, sectionIndex);
          InventoryReport.WriteSection(writer, InventoryReport.GetSectionName(section), InventoryReport.GetSectionComment(section));
          for (int entryIndex = 0; entryIndex < InventoryReport.GetEntryCount(section); ++entryIndex)
          {
            entry = (IniFormat.ConfigEntry) InventoryReport.GetEntry(section, entryIndex);
            // Only Key and Empty entries produce output; an entry of any other kind is passed over
            // without writing anything.
            switch (entry.GetKind())
            {
              case IniFormat.IniLineKind.Key:
                InventoryReport.WriteEntryWithComment(writer, InventoryReport.GetEntryName(entry), InventoryReport.GetEntryValue(entry), InventoryReport.GetEntryComment(entry));
                break;
              case IniFormat.IniLineKind.Empty:
                // An Empty entry holds only a comment, so no name or value is written for it.
                InventoryReport.WriteComment(writer, InventoryReport.GetEntryComment(entry));
                break;
            }
          }
        }
        // The writer is closed after the last section; Save closes its own StreamWriter again in
        // its finally block.
        writer.Close();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Save(string path)
      {
        // The file is created or overwritten here, before any content is produced.
        StreamWriter writer = new StreamWriter(path);
        try
        {
          this.WriteTo(writer);
        }
        finally
        {
          // This runs in finally, so the file handle is released even when WriteTo throws partway
          // through the document.
          InventoryReport.CloseWriter(writer);
        }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void Parse(IniFormat.IniLineReader reader)
      {
        bool sectionFound;
        IniFormat.LicenseRecord section;
        // Set before the first ReadEntry so the setting governs every value line the loop reads.
        reader.SetUnquoteValues(false);
        // This flag decides whether an Empty line belongs to the document head or to the current
        // section; it turns true at the first header and stays true.
        sectionFound = false;
        section = null;
        try
        {
          while (InventoryReport.ReadEntry(reader))
          {
            switch (InventoryReport.GetLineKind(reader))
            {
              case IniFormat.IniLineKind.Section:
                sectionFound = true;
                // For a repeated header, the earlier section and all its keys are removed, and a
                // fresh record is added. For example, "[a] x=1 [b] [a] y=2" leaves a holding only
                // y.
                if (this.sections[(string) InventoryReport.GetReaderName(reader)] != null)
                  InventoryReport.RemoveSection(this.sections, InventoryReport.GetReaderName(reader));
                section = new IniFormat.LicenseRecord((string) InventoryReport.GetReaderName(reader), (string) InventoryReport.GetReaderComment(reader));
                InventoryReport.AddSection(this.sections, section);
                break;
              case IniFormat.IniLineKind.Key:
                // A key line before any header has no section to go into, so parsing stops with
                // this exception; the finally block still closes the reader.
                if (section == null)
                  throw new IniFormat.IniException("Key is outside of a section");
                section.SetValue((string) InventoryReport.GetReaderName(reader), (string) InventoryReport.GetReaderValue(reader), reader.GetComment());
                break;
              case IniFormat.IniLineKind.Empty:
                // Before the first header, comment lines go to the document's own list; after it,
                // they attach to whichever section is current.
                if (sectionFound)
                  InventoryReport.AddComment(section, InventoryReport.GetReaderComment(reader));
                else
                  InventoryReport.AddLine(this.lines, InventoryReport.GetReaderComment(reader));
                break;
            }
          }
        }
        finally
        {
          // The reader is closed once every line has been consumed or a line has failed, so the
          // underlying TextReader is closed here as well.
          InventoryReport.CloseReader(reader);
        }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private IniFormat.IniLineReader CreateReader(TextReader textReader, IniFormat.ITokenSource style)
      {
        IniFormat.IniLineReader reader = new IniFormat.IniLineReader(textReader);
        // ColonStyle makes ':' the only key/value separator, and TrimStyle trims values; both turn
        // off comment parsing inside values. Any other style, Standard included, leaves the reader
        // as constructed.
        switch (style)
        {
          case IniFormat.ITokenSource.ColonStyle:
            reader.SetParseValueComments(false);
            InventoryReport.SetKeyValueSeparators(reader, new char[1]
            {
              ':'
            });
            break;
          case IniFormat.ITokenSource.TrimStyle:
            reader.SetParseValueComments(false);
            InventoryReport.SetTrimValues(reader, true);
            break;
        }
        return reader;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      static InventoryReport()
      {
        // Runs once, before the first use of any InventoryReport member, so InitializeStatics has
        // completed before a report is built.
        InventoryReport.InitializeStatics();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static void InitializeModule()
      {
        Startup.ProgramStarter.DoNothing();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static bool AlwaysTrue()
      {
        return true;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static bool AlwaysFalse()
      {
        return false;
      }

      /// <summary>
      /// This and the helpers below take and return object and cast at the call; an argument of the
      /// wrong type raises InvalidCastException at that cast.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object GetLineEnumerator(object list)
      {
        return ((ArrayList) list).GetEnumerator();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object GetCurrentItem(object enumerator)
      {
        // Valid only after MoveNext has returned true, which is the order the loop in WriteTo
        // keeps.
        return ((IEnumerator) enumerator).Current;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static void WriteComment(object writer, object text)
      {
        ((IniFormat.IniWriter) writer).WriteComment((string) text);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static bool MoveNext(object enumerator)
      {
        return ((IEnumerator) enumerator).MoveNext();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static void DisposeEnumerator(object disposable)
      {
        ((IDisposable) disposable).Dispose();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object GetSection(object sections, int index)
      {
        // Reads by position; Parse uses the name indexer on the same collection instead.
        return ((IniFormat.IInventorySink) sections)[index];
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object GetSectionName(object section)
      {
        return ((IniFormat.LicenseRecord) section).Name;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object GetSectionComment(object section)
      {
        return ((IniFormat.LicenseRecord) section).Comment;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static void WriteSection(object writer, object name, object comment)
      {
        ((IniFormat.IniWriter) writer).WriteSection((string) name, (string) comment);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object GetEntry(object section, int index)
      {
        return ((IniFormat.LicenseRecord) section).GetEntry(index);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object GetEntryName(object entry)
      {
        return ((IniFormat.ConfigEntry) entry).Name;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object GetEntryValue(object entry)
      {
        return ((IniFormat.ConfigEntry) entry).GetValue();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object GetEntryComment(object entry)
      {
        return ((IniFormat.ConfigEntry) entry).GetRemark();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static void WriteEntryWithComment(object writer, object name, object value, object comment)
      {
        ((IniFormat.IniWriter) writer).WriteKeyValue((string) name, (string) value, (string) comment);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static int GetEntryCount(object section)
      {
        return ((IniFormat.LicenseRecord) section).Count;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static void CloseWriter(object writer)
      {
        ((TextWriter) writer).Close();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static IniFormat.IniLineKind GetLineKind(object reader)
      {
        return ((IniFormat.IniLineReader) reader).GetLineKind();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object GetReaderComment(object reader)
      {
        return ((IniFormat.IniLineReader) reader).GetComment();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static int AddLine(object list, object item)
      {
        // Returns the index at which ArrayList.Add placed the line; Parse ignores that index.
        return ((ArrayList) list).Add(item);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static void AddComment(object section, object comment)
      {
        ((IniFormat.LicenseRecord) section).AddComment((string) comment);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object GetReaderName(object reader)
      {
        return ((IniFormat.IniLineReader) reader).Name;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static void RemoveSection(object sections, object name)
      {
        ((IniFormat.IInventorySink) sections).Remove((string) name);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static void AddSection(object sections, object section)
      {
        ((IniFormat.IInventorySink) sections).Add((IniFormat.LicenseRecord) section);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object GetReaderValue(object reader)
      {
        return ((IniFormat.IniLineReader) reader).GetValueText();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static bool ReadEntry(object reader)
      {
        // Returns false at end of input, which ends the loop in Parse; the current line's kind,
        // name, value and comment are read after each true result.
        return ((IniFormat.IniLineReader) reader).ReadEntry();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static void CloseReader(object reader)
      {
        ((IniFormat.IniLineReader) reader).CloseReader();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static void SetKeyValueSeparators(object reader, object separators)
      {
        ((IniFormat.IniLineReader) reader).SetKeyValueSeparators((char[]) separators);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static void SetTrimValues(object reader, bool value)
      {
        ((IniFormat.IniLineReader) reader).SetTrimValues(value);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static void InitializeStatics()
      {
        ResourceLoading.ResourceBootstrap.EnsureStarted();
      }
    }

    [Serializable]
    internal sealed partial class IniException : SystemException
    {
      /// <summary>
      /// Set only by the constructor that takes a reader; every other constructor leaves it null,
      /// which makes Message fall back to the base text and line and column read 0.
      /// </summary>
      private IniFormat.IniLineReader reader;
      /// <summary>
      /// Message formats this text rather than base.Message, which lets the Message override read
      /// it without calling itself.
      /// </summary>
      private string detail = "";

      /// <summary>
      /// Raised by a reader at a malformed line: the reader gives the line and column.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public IniException(IniFormat.IniLineReader reader, string message)
        : base(message)
      {
        // The reader is kept, not its position, so line and column are read from the reader each
        // time they are asked for.
        this.reader = reader;
        this.detail = message;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object GetLineNumberOf(object reader)
      {
        return ((IniFormat.IniLineReader) reader).GetLineNumber();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object GetColumnNumberOf(object reader)
      {
        return ((IniFormat.IniLineReader) reader).GetColumnNumber();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object GetResourceString(int id)
      {
        return SecureResources.SecureResourceLoader.DecryptText(id);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object FormatMessage(object culture, object format, object[] args)
      {
        return string.Format((IFormatProvider) culture, (string) format, args);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object GetInvariantCulture()
      {
        return System.Globalization.CultureInfo.InvariantCulture;
      }

      /// <summary>
      /// The detail text; reading Message here would call back into Message.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal static object GetExceptionMessage(object exception)
      {
        return ((IniFormat.IniException) exception).detail;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      [SpecialName]
      public int GetLineNumber()
      {
        // Without a reader there is no position to report, so 0 stands for an unknown line.
        if (this.reader != null)
          return (int) IniException.GetLineNumberOf(this.reader);
        return 0;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      [SpecialName]
      public int GetColumnNumber()
      {
        if (this.reader != null)
          return (int) IniException.GetColumnNumberOf(this.reader);
        return 0;
      }

      public override string Message
      {
        [MethodImpl(MethodImplOptions.NoInlining)] get
        {
          // With no reader there is nothing to add, so the text given to the base constructor is
          // returned unchanged.
          if (this.reader == null)
            return base.Message;
          // The format text comes from a resource lookup and is filled using the invariant
          // culture, so numbers format the same on every machine; the arguments are passed in the
          // order detail, column, line, and the format text decides where each appears.
          return (string) IniException.FormatMessage(IniException.GetInvariantCulture(), IniException.GetResourceString(2736), new object[3]
          {
            IniException.GetExceptionMessage(this),
            this.GetColumnNumber(),
            this.GetLineNumber()
          });
        }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public IniException()
        : base()
      {
        // Only detail is set from the resource here; the base message stays the SystemException
        // default, and because reader is null, Message returns that default.
        this.detail = (string) IniException.GetResourceString(2802);
      }

      /// <summary>
      /// Neither detail nor reader is set here, so Message returns the given message, and the inner
      /// exception is kept by the base class.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public IniException(string message, Exception inner)
        : base(message, inner)
      {
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public IniException(string message)
        : base(message)
      {
        // With reader null, Message returns the base message; detail is set only so that it
        // matches.
        this.detail = message;
      }

      /// <summary>
      /// Only what SystemException restores comes back; reader stays null after deserialization, so
      /// line and column read 0.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      protected IniException(SerializationInfo info, StreamingContext context)
        : base(info, context)
      {
      }
    }
  }
}
