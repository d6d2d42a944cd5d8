/*
 * Provides two nested helpers of IniFormat. ColorPalette is a set of thin static forwarders that
 * take and return object, cast to string, ArrayList, Encoding or WMI management types, and pass
 * machine-id work on to IniFormat. RsaCryptoProvider is a minimal RSA built on LargeNumber: keys
 * come in through ImportParameters or FromXmlString, the raw public and private operations are
 * plain modular powers, and VerifyPaddedHash checks a signature block laid out as 00 01, a run of
 * FF bytes, 00, then an 18-byte header and a 16-byte hash. The key size is fixed by the
 * constructor and cannot be set later.
 */
namespace Reporting
{
	using ResourceLoading;
	using SecureResources;
	using Startup;
	using System;
	using System.IO;
	using System.Runtime.CompilerServices;
	using System.Security.Cryptography;
	using System.Text;
	using System.Xml;

	internal sealed partial class IniFormat
	{
		internal partial class ColorPalette
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool AlwaysFalse()
			{
				return false;
			}

			/// <summary>
			/// The four ForwardFlags methods are identical pass-throughs to BuildMachineIds, with
			/// the flags kept in the same order.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ForwardFlagsOne(bool first, bool second, bool third, bool fourth)
			{
				return IniFormat.BuildMachineIds(first, second, third, fourth);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ForwardFlagsTwo(bool first, bool second, bool third, bool fourth)
			{
				return IniFormat.BuildMachineIds(first, second, third, fourth);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ForwardFlagsThree(bool first, bool second, bool third, bool fourth)
			{
				return IniFormat.BuildMachineIds(first, second, third, fourth);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void InitializeModule()
			{
				ProgramStarter.DoNothing();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatStrings(object first, object second, object third)
			{
				// Each argument must be a string or null; a null counts as empty, and any other
				// type throws InvalidCastException.
				return string.Concat((string)first, (string)second, (string)third);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static byte ParseByte(object text)
			{
				// Null gives 0; text that is not a whole number from 0 to 255 throws
				// FormatException or OverflowException.
				return Convert.ToByte((string)text);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static System.Drawing.Color MakeColor(int red, int green, int blue)
			{
				// Alpha is always 255; a component outside 0 to 255 throws ArgumentException.
				return System.Drawing.Color.FromArgb(red, green, blue);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ToUpperString(object text)
			{
				// Uses the current culture's casing rules, so results can differ between machines.
				return ((string)text).ToUpper();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ReplaceText(object text, object oldValue, object newValue)
			{
				return ((string)text).Replace((string)oldValue, (string)newValue);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object TrimText(object text)
			{
				return ((string)text).Trim();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void RunDeferred()
			{
				// Runs CollectHardwareIds for its effects; nothing is returned to the caller.
				CollectHardwareIds();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsNotEqualString(object first, object second)
			{
				// Both sides are cast to string first, so this compares content ordinally; two
				// nulls count as equal.
				return (string)first != (string)second;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ListContains(object list, object item)
			{
				// Contains compares with Equals, so a boxed value matches an equal value and not
				// only the same reference.
				return ((System.Collections.ArrayList)list).Contains(item);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetUnicodeEncoding()
			{
				// UTF-16 little-endian, so EncodeText with it gives two bytes per character, e.g.
				// "AB" becomes 4 bytes.
				return Encoding.Unicode;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ProvideProcessorId()
			{
				return IniFormat.ReadProcessorId();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object EncodeText(object encoding, object text)
			{
				return ((Encoding)encoding).GetBytes((string)text);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ProvideBaseboardSerial()
			{
				return IniFormat.ReadBaseboardSerial();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ComputeHash(object data)
			{
				// This is the same ComputeHash2 that VerifyHashBytes uses, so hashes made here
				// line up with signature checks.
				return SecureResourceLoader.ComputeHash2((byte[])data);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int GetTextLength(object text)
			{
				return ((string)text).Length;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetManagementInstances(object managementClass)
			{
				return ((System.Management.ManagementClass)managementClass).GetInstances();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetManagementEnumerator(object collection)
			{
				return ((System.Management.ManagementObjectCollection)collection).GetEnumerator();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetCurrentManagementObject(object enumerator)
			{
				// Valid only after AdvanceEnumerator has returned true.
				return ((System.Management.ManagementObjectCollection.ManagementObjectEnumerator)enumerator).Current;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetPropertyValue(object managementObject, object propertyName)
			{
				return ((System.Management.ManagementBaseObject)managementObject)[(string)propertyName];
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void DisposeObject(object disposable)
			{
				((System.IDisposable)disposable).Dispose();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ProvideDiskSerial()
			{
				return IniFormat.ReadDiskSerial();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int AddToList(object list, object item)
			{
				// Returns the index at which the item was stored, e.g. 0 for the first item added
				// to an empty list.
				return ((System.Collections.ArrayList)list).Add(item);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object SearchManagementObjects(object searcher)
			{
				// Runs the searcher's query; the results come back as a ManagementObjectCollection
				// for GetManagementEnumerator.
				return ((System.Management.ManagementObjectSearcher)searcher).Get();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsEqualString(object first, object second)
			{
				return (string)first == (string)second;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static char GetCharAt(object text, int index)
			{
				// Throws IndexOutOfRangeException for an index outside 0 to Length minus 1.
				return ((string)text)[index];
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool AdvanceEnumerator(object enumerator)
			{
				// Must be called before the first read of the current object; false means no more
				// objects remain.
				return ((System.Management.ManagementObjectCollection.ManagementObjectEnumerator)enumerator).MoveNext();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static char ToCharacter(int value)
			{
				// Values outside 0 to 65535 throw OverflowException.
				return Convert.ToChar(value);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ForwardFlagsFour(bool first, bool second, bool third, bool fourth)
			{
				return IniFormat.BuildMachineIds(first, second, third, fourth);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void InitializeStatics()
			{
				ResourceBootstrap.EnsureStarted();
			}
		}

		internal partial class RsaCryptoProvider : RSA
		{
			/// <summary>
			/// Key length in bytes, e.g. 1024 bits gives 128; every raw operation demands input of
			/// exactly this length.
			/// </summary>
			private int keyByteSize;

			private static byte[] headerBytes;

			/// <summary>
			/// Modulus and exponent form the public key; the six fields after them stay null when
			/// only a public key has been loaded.
			/// </summary>
			private LargeNumber modulus;

			private LargeNumber exponent;

			private LargeNumber primeP;

			private LargeNumber primeQ;

			private LargeNumber exponentP;

			private LargeNumber exponentQ;

			private LargeNumber coefficient;

			private LargeNumber privateExponent;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public RsaCryptoProvider(int keySize)
			{
				InitializeInstance(this);
				// A size that is not a multiple of 8 is truncated, e.g. 1020 gives 127 bytes, and
				// KeySize then reports 1016.
				keyByteSize = keySize / 8;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public override void FromXmlString(string xmlString)
			{
				XmlTextReader reader = new XmlTextReader(new StringReader(xmlString));
				reader.DtdProcessing = DtdProcessing.Prohibit;
				// All eight numbers are cleared first, so values from an earlier key never mix
				// with the new one; any element missing from the XML leaves its field null.
				modulus = exponent = primeP = primeQ = exponentP = exponentQ = coefficient = privateExponent = null;
				while (true)
				{
					// MoveToContent skips white space, comments and processing instructions, and
					// returns None at end of input, which is the only normal exit.
					switch (reader.MoveToContent())
					{
					case XmlNodeType.Element:
						string name = reader.Name;
						// Names are tried in this order and the chain stops at the first
						// TryReadElement that returns true; the modulus and exponent ids match the
						// ones ToSafeString writes.
						if (TryReadElement(reader, name, SecureResourceLoader.DecryptText(1790), ref modulus)
							|| TryReadElement(reader, name, SecureResourceLoader.DecryptText(1808), ref exponent)
							|| TryReadElement(reader, name, SecureResourceLoader.DecryptText(1828), ref primeP)
							|| TryReadElement(reader, name, SecureResourceLoader.DecryptText(1834), ref primeQ)
							|| TryReadElement(reader, name, SecureResourceLoader.DecryptText(1840), ref exponentP)
							|| TryReadElement(reader, name, SecureResourceLoader.DecryptText(1848), ref exponentQ)
							|| TryReadElement(reader, name, SecureResourceLoader.DecryptText(1856), ref coefficient)
							|| TryReadElement(reader, name, SecureResourceLoader.DecryptText(1876), ref privateExponent))
						{
							// No Read here, so where the reader stands after TryReadElement
							// decides the next node.
							continue;
						}
						// An element with an unknown name, such as the enclosing root, is stepped
						// into rather than skipped, so its children are visited in turn.
						reader.Read();
						break;
					case XmlNodeType.EndElement:
						reader.Read();
						break;
					case XmlNodeType.None:
						return;
					default:
						// Any other node type met here, such as text outside a known element,
						// fails the whole load.
						throw new ArgumentException();
					}
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public override void ImportParameters(RSAParameters parameters)
			{
				// Modulus and Exponent are always converted; the six private values are optional
				// and become null when absent.
				modulus = new LargeNumber(parameters.Modulus);
				exponent = new LargeNumber(parameters.Exponent);
				primeP = ((!object.ReferenceEquals(parameters.P, null)) ? new LargeNumber(parameters.P) : null);
				primeQ = ((!object.ReferenceEquals(parameters.Q, null)) ? new LargeNumber(parameters.Q) : null);
				exponentP = ((!object.ReferenceEquals(parameters.DP, null)) ? new LargeNumber(parameters.DP) : null);
				exponentQ = ((!object.ReferenceEquals(parameters.DQ, null)) ? new LargeNumber(parameters.DQ) : null);
				coefficient = ((!object.ReferenceEquals(parameters.InverseQ, null)) ? new LargeNumber(parameters.InverseQ) : null);
				privateExponent = ((!object.ReferenceEquals(parameters.D, null)) ? new LargeNumber(parameters.D) : null);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public override RSAParameters ExportParameters(bool includePrivateParameters)
			{
				RSAParameters parameters = default(RSAParameters);
				parameters.Modulus = modulus.ToByteArray();
				parameters.Exponent = exponent.ToByteArray();
				// With private parameters requested, all six private numbers must be present, as
				// they are after the constructor's import of a full pair.
				if (includePrivateParameters)
				{
					parameters.P = primeP.ToByteArray();
					parameters.Q = primeQ.ToByteArray();
					parameters.DP = exponentP.ToByteArray();
					parameters.DQ = exponentQ.ToByteArray();
					parameters.InverseQ = coefficient.ToByteArray();
					parameters.D = privateExponent.ToByteArray();
				}
				return parameters;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public byte[] RawPublicEncrypt(byte[] data)
			{
				// The length must match exactly, e.g. 128 bytes for a 1024-bit key; shorter input
				// is not padded.
				if (data.Length != keyByteSize)
				{
					throw new ArgumentException(SecureResourceLoader.DecryptText(1882));
				}
				if (object.ReferenceEquals(modulus, null))
				{
					throw new ArgumentException(SecureResourceLoader.DecryptText(1954));
				}
				LargeNumber value = new LargeNumber(data);
				// The input read as a number must be below the modulus, since values at or above
				// it would wrap and could not be recovered.
				if (value >= modulus)
				{
					throw new ArgumentException(SecureResourceLoader.DecryptText(1980));
				}
				// PadLeft is given keyByteSize as the width of the returned block;
				// VerifyPaddedHash reads fixed offsets from that block.
				return PadLeft(ModularPower(value, exponent, modulus).ToByteArray(), keyByteSize);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public byte[] RawPrivateDecrypt(byte[] data)
			{
				if (data.Length != keyByteSize)
				{
					throw new ArgumentException(SecureResourceLoader.DecryptText(1882));
				}
				// Needs a key imported with its private exponent; after a public-only load this
				// check always throws.
				if (object.ReferenceEquals(privateExponent, null))
				{
					throw new ArgumentException(SecureResourceLoader.DecryptText(2026));
				}
				LargeNumber value = new LargeNumber(data);
				if (value >= modulus)
				{
					throw new ArgumentException(SecureResourceLoader.DecryptText(1980));
				}
				return PadLeft(ModularPower(value, privateExponent, modulus).ToByteArray(), keyByteSize);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool VerifyPaddedHash(byte[] hash, byte[] signature)
			{
				// A wrong length returns false instead of reaching RawPublicEncrypt; a
				// right-length signature whose number is not below the modulus still throws from
				// there.
				if (signature.Length != keyByteSize)
				{
					return false;
				}
				byte[] block = RawPublicEncrypt(signature);
				// Expected layout: 00, 01, a run of FF bytes, a 00 separator, then exactly 34
				// bytes.
				if (block[0] != 0)
				{
					return false;
				}
				if (block[1] != 1)
				{
					return false;
				}
				int length = block.Length;
				int index = 2;
				// Walks the FF run: the first 00 ends it and any other byte fails. For a 128-byte
				// block the 34 trailing bytes start at 94, so the separator sits at 93 and the FF
				// run fills positions 2 to 92, 91 bytes.
				while (index < length - 1)
				{
					byte current = block[index];
					if (current == 0)
					{
						index++;
						if (length - index != 34)
						{
							return false;
						}
						// Byte 13 of the trailing part must be 5. It is then set to 0 in block
						// before the header comparison, so headerBytes is compared against a 0 at
						// that offset.
						if (block[index + 13] != 5)
						{
							return false;
						}
						block[index + 13] = 0;
						// The first 18 trailing bytes go to gGgQBXaJr3 with headerBytes and the
						// last 16 with hash; both calls must return true.
						if (!gGgQBXaJr3(block, index, headerBytes, 0, 18))
						{
							return false;
						}
						return gGgQBXaJr3(block, index + 18, hash, 0, 16);
					}
					if (current != 255)
					{
						return false;
					}
					index++;
				}
				// Reached when no 00 separator appears before the last byte.
				return false;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool VerifyHashBytes(byte[] data, byte[] signature)
			{
				// The hash is taken here, so callers pass the signed data itself rather than a
				// digest.
				byte[] hash = SecureResourceLoader.ComputeHash2(data);
				return VerifyPaddedHash(hash, signature);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public override byte[] EncryptValue(byte[] rgb)
			{
				// Raw operation with no padding, exposed under the base RSA member.
				return RawPublicEncrypt(rgb);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public override byte[] DecryptValue(byte[] rgb)
			{
				return RawPrivateDecrypt(rgb);
			}

			public override string KeyExchangeAlgorithm
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return SecureResourceLoader.DecryptText(2068);
				}
			}

			public override string SignatureAlgorithm
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return SecureResourceLoader.DecryptText(2102);
				}
			}

			public override int KeySize
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					// E.g. 128 bytes reports 1024.
					return keyByteSize * 8;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					// Always throws, so the size can only be chosen through the constructor.
					throw new ArgumentException();
				}
			}
		}
	}
}
