/*
 * Parses INI-style text one line at a time. IniLineReader wraps a TextReader. Each ReadEntry call
 * reads one line, classifies it as Empty, Section or Key, and refills the name, value and comment
 * buffers, so the accessors reflect only the latest line. SkipToSection and SkipToEntry loop over
 * ReadEntry to move ahead. Parse faults throw IniException, which holds the reader, and its
 * GetObjectData records the reader's line and column. ConfigEntry pairs a fixed name with a
 * mutable value, kind and remark.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using SecureResources;

namespace Reporting
{
	internal sealed partial class IniFormat
	{
		internal sealed partial class IniException : SystemException
		{
			/// <summary>
			/// Line and column are read from the reader when serialization runs, so they reflect
			/// its position at that moment. With no reader, only the base data is written.
			/// </summary>
			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				if (this.reader != null)
				{
					info.AddValue(SecureResourceLoader.DecryptText(2848), this.reader.GetLineNumber());
					info.AddValue(SecureResourceLoader.DecryptText(2872), this.reader.GetColumnNumber());
				}
			}
		}

		/// <summary>
		/// Name is set only by the constructor, while value, kind and remark can be replaced later.
		/// </summary>
		internal class ConfigEntry
		{
			public IniLineKind GetKind()
			{
				return this.kind;
			}

			public void SetKind(IniLineKind kind)
			{
				this.kind = kind;
			}

			public string GetValue()
			{
				return this.value;
			}

			public void SetValue(string value)
			{
				this.value = value;
			}

			public string Name
			{
				get
				{
					return this.name;
				}
			}

			public string GetRemark()
			{
				return this.remark;
			}

			public void SetRemark(string remark)
			{
				this.remark = remark;
			}

			protected internal ConfigEntry(string name, string value, IniLineKind kind, string remark)
			{
				this.name = name;
				this.value = value;
				this.kind = kind;
				this.remark = remark;
			}

			private IniLineKind kind = IniLineKind.None;

			private string name = "";

			private string value = "";

			private string remark;
		}

		internal partial class IniLineReader : IDisposable
		{
			public string Name
			{
				get
				{
					return this.nameBuffer.ToString();
				}
			}

			public string GetValueText()
			{
				return this.valueBuffer.ToString();
			}

			public IniLineKind GetLineKind()
			{
				return this.lineKind;
			}

			/// <summary>
			/// Returns null when the last line had no comment delimiter. A line such as ";" returns
			/// an empty string instead, so callers can tell the two cases apart.
			/// </summary>
			public string GetComment()
			{
				if (!this.hasComment)
				{
					return null;
				}
				return this.commentBuffer.ToString();
			}

			public int GetLineNumber()
			{
				return this.lineNumber;
			}

			public int GetColumnNumber()
			{
				return this.columnNumber;
			}

			public bool GetUnquoteValues()
			{
				return this.unquoteValues;
			}

			public void SetUnquoteValues(bool value)
			{
				this.unquoteValues = value;
			}

			public ReaderState GetReaderState()
			{
				return this.readerState;
			}

			public bool GetTrimValues()
			{
				return this.trimValues;
			}

			public void SetTrimValues(bool value)
			{
				this.trimValues = value;
			}

			public bool GetParseValueComments()
			{
				return this.parseValueComments;
			}

			public void SetParseValueComments(bool value)
			{
				this.parseValueComments = value;
			}

			public IniLineReader(string path)
			{
				this.reader = new StreamReader(path);
			}

			public IniLineReader(TextReader innerReader)
			{
				this.reader = innerReader;
			}

			/// <summary>
			/// After end of input or CloseReader, calls return false without touching the reader,
			/// and the buffers keep the previous line's contents.
			/// </summary>
			public bool ReadEntry()
			{
				bool result = false;
				if (this.readerState != ReaderState.EndOfFile && this.readerState != ReaderState.Closed)
				{
					this.readerState = ReaderState.Interactive;
					result = this.ReadNext();
				}
				return result;
			}

			/// <summary>
			/// Reads and parses one line; false at the end of input. A blank line, or one that opens
			/// with a comment delimiter, is Empty; "[name]" is a Section; any other line is a Key,
			/// split at the first key/value separator. A fault throws IniException at its column.
			/// </summary>
			private bool ReadNext()
			{
				string line = this.reader.ReadLine();
				if (line == null)
				{
					this.readerState = ReaderState.EndOfFile;
					return false;
				}
				this.nameBuffer.Length = 0;
				this.valueBuffer.Length = 0;
				this.commentBuffer.Length = 0;
				this.hasComment = false;
				this.columnNumber = 1;
				// Classification uses the trimmed line, so spaces before ';' or '[' are allowed.
				// The key branch below splits the untrimmed line.
				string text = line.Trim();
				if (text.Length == 0)
				{
					this.lineKind = IniLineKind.Empty;
				}
				else if (Array.IndexOf(this.commentDelimiters, text[0]) >= 0)
				{
					this.lineKind = IniLineKind.Empty;
					this.SetComment(text.Substring(1));
				}
				else if (text[0] == '[')
				{
					// The first ']' ends the name. For "[ Main ] ; x", the name is "Main" and the
					// comment is "x".
					int end = text.IndexOf(']');
					if (end < 0)
					{
						// The column points one past the end of the raw line. lineNumber is not
						// yet incremented, so it still names the failing line.
						this.columnNumber = line.Length + 1;
						throw new IniException(this, "Section header has no closing ']'");
					}
					this.lineKind = IniLineKind.Section;
					this.nameBuffer.Append(text.Substring(1, end - 1).Trim());
					int comment = text.IndexOfAny(this.commentDelimiters, end);
					if (comment >= 0)
					{
						this.SetComment(text.Substring(comment + 1));
					}
				}
				else
				{
					// Splits at the first separator, so "a=b=c" gives name "a" and value "b=c".
					int separator = line.IndexOfAny(this.keyValueSeparators);
					if (separator < 0)
					{
						this.columnNumber = line.Length + 1;
						throw new IniException(this, "Key has no key/value separator");
					}
					this.lineKind = IniLineKind.Key;
					this.nameBuffer.Append(line.Substring(0, separator).Trim());
					string value = line.Substring(separator + 1);
					// With comment parsing on (the default), the value is cut at the first
					// delimiter and trimmed regardless of trimValues. So "k = v ; note" yields
					// value "v" and comment "note", and a ';' inside quotes also cuts the value.
					if (this.parseValueComments)
					{
						int comment = value.IndexOfAny(this.commentDelimiters);
						if (comment >= 0)
						{
							this.SetComment(value.Substring(comment + 1));
							value = value.Substring(0, comment);
						}
						value = value.Trim();
					}
					else if (this.trimValues)
					{
						value = value.Trim();
					}
					// Quotes are stripped only when the value starts and ends with '"' and has at
					// least two characters. A value of two quotes becomes empty, while a lone
					// quote is kept.
					if (this.unquoteValues && value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"')
					{
						value = value.Substring(1, value.Length - 2);
					}
					this.valueBuffer.Append(value);
				}
				// Raised only after a line parses without error.
				this.lineNumber++;
				return true;
			}

			private void SetComment(string text)
			{
				this.hasComment = true;
				this.commentBuffer.Append(text.Trim());
			}

			/// <summary>
			/// Returns true when a Section line was read, leaving its name in Name, and false at
			/// end of input.
			/// </summary>
			public bool SkipToSection()
			{
				bool result = false;
				while (true)
				{
					result = this.ReadEntry();
					if (this.lineKind == IniLineKind.Section || !result)
					{
						break;
					}
				}
				return result;
			}

			/// <summary>
			/// Returns true on a Key line. On reaching a Section it returns false, but that header
			/// has already been consumed, so a following SkipToSection would move past it.
			/// </summary>
			public bool SkipToEntry()
			{
				bool result = false;
				while (true)
				{
					result = this.ReadEntry();
					if (this.lineKind == IniLineKind.Section)
					{
						result = false;
						break;
					}
					if (this.lineKind == IniLineKind.Key || !result)
					{
						break;
					}
				}
				return result;
			}

			public void CloseReader()
			{
				this.readerState = ReaderState.Closed;
				if (this.reader != null)
				{
					this.reader.Close();
				}
			}

			public void Dispose()
			{
				this.Dispose(true);
			}

			public char[] GetEntrySeparators()
			{
				return new char[0];
			}

			public void SetEntrySeparators(char[] separators)
			{
			}

			/// <summary>
			/// Returns a copy, so changing the result does not alter the reader. The setter, by
			/// contrast, stores the caller's array itself.
			/// </summary>
			public char[] GetKeyValueSeparators()
			{
				char[] array = new char[this.keyValueSeparators.Length];
				Array.Copy(this.keyValueSeparators, 0, array, 0, this.keyValueSeparators.Length);
				return array;
			}

			public void SetKeyValueSeparators(char[] separators)
			{
				// An empty array is rejected because every Key line must split at a separator.
				if (separators.Length < 1)
				{
					throw new ArgumentException(SecureResourceLoader.DecryptText(2900));
				}
				this.keyValueSeparators = separators;
			}

			/// <summary>
			/// The disposed flag makes repeated calls close the inner reader only once.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				if (this.disposed)
				{
					return;
				}
				this.reader.Close();
				this.disposed = true;
				if (disposing)
				{
					GC.SuppressFinalize(this);
				}
			}

			private int lineNumber = 1;

			private int columnNumber = 1;

			private IniLineKind lineKind = IniLineKind.None;

			private TextReader reader;

			private bool unquoteValues;

			private StringBuilder nameBuffer = new StringBuilder();

			private StringBuilder valueBuffer = new StringBuilder();

			private StringBuilder commentBuffer = new StringBuilder();

			private ReaderState readerState = ReaderState.Initial;

			private bool hasComment;

			private bool disposed;

			private bool trimValues;

			private bool parseValueComments = true;

			private char[] commentDelimiters = new char[]
			{
				';'
			};

			private char[] keyValueSeparators = new char[]
			{
				'='
			};
		}
	}
}
