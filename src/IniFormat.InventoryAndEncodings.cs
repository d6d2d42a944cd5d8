/*
 * Gathers a small hardware inventory from WMI and provides the byte and string conversions used
 * around it: hex, Base64, a packed date form, RC4, raw deflate and MD5. Every public helper copies
 * its input into a MemoryStream and hands it to an instance worker. Each worker reads the whole
 * stream through ReadAll, from position zero. ReadCompressed chains ApplyCipher and then Unpack,
 * so data must be enciphered after it is compressed.
 */
using System;
using System.Management;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.CompilerServices;

namespace Reporting {
	internal sealed partial class IniFormat {
		/// <summary>
		/// Each WMI class is queried in its own try block, so a failing query only drops that
		/// class's section while the others are still added. The break after the first instance
		/// means at most one record per class and at most three sections in all.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] internal static InventoryReport CollectInventory() {
			InventoryReport value = new InventoryReport();
			ManagementObjectCollection managementObjectCollection = null;
			try {
				using(ManagementClass managementClass = new ManagementClass("Win32_DisplayConfiguration")) {
					managementObjectCollection = managementClass.GetInstances();
					foreach(ManagementObject managementObject in managementObjectCollection) {
						var record = new LicenseRecord("Display Card.VideoProcessor");
						// A null property is stored as an empty string, so every record always
						// carries all of its keys.
						if(managementObject.Properties["Model"].Value != null) {
							record.SetValue("Model", managementObject.Properties["Model"].Value.ToString(), "");
						} else {
							record.SetValue("Model", "", "");
						}
						if(managementObject.Properties["DriverVersion"].Value != null) {
							record.SetValue("DriverVersion", managementObject.Properties["DriverVersion"].Value.ToString(), "");
						} else {
							record.SetValue("DriverVersion", "", "");
						}
						if(managementObject.Properties["DriverDate"].Value != null) {
							record.SetValue("DriverDate", managementObject.Properties["DriverDate"].Value.ToString(), "");
						} else {
							record.SetValue("DriverDate", "", "");
						}
						value.GetSections().Add(record);
						break;
					}
				}
			} catch {
			}
			try {
				using(ManagementClass managementClass = new ManagementClass("Win32_DiskDrive")) {
					managementObjectCollection = managementClass.GetInstances();
					foreach(ManagementObject managementObject in managementObjectCollection) {
						var record = new LicenseRecord("DiskDrive.Model");
						if(managementObject.Properties["Model"].Value != null) {
							record.SetValue("Model", managementObject.Properties["Model"].Value.ToString(), "");
						} else {
							record.SetValue("Model", "", "");
						}
						value.GetSections().Add(record);
						break;
					}
				}
			} catch {
			}
			try {
				using(ManagementClass managementClass = new ManagementClass("Win32_BaseBoard")) {
					managementObjectCollection = managementClass.GetInstances();
					foreach(ManagementObject managementObject in managementObjectCollection) {
						var record = new LicenseRecord("Motherboard.Model");
						if(managementObject.Properties["Model"].Value != null) {
							record.SetValue("Model", managementObject.Properties["Model"].Value.ToString(), "");
						} else {
							record.SetValue("Model", "", "");
						}
						if(managementObject.Properties["Manufacturer"].Value != null) {
							record.SetValue("Manufacturer", managementObject.Properties["Manufacturer"].Value.ToString(), "");
						} else {
							record.SetValue("Manufacturer", "", "");
						}
						if(managementObject.Properties["Product"].Value != null) {
							record.SetValue("Product", managementObject.Properties["Product"].Value.ToString(), "");
						} else {
							record.SetValue("Product", "", "");
						}
						value.GetSections().Add(record);
						break;
					}
				}
			} catch {
			}
			return value;
		}
		/// <summary>
		/// Each byte becomes two uppercase hex digits, so a 16-byte digest gives a 32-character
		/// string.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] public string ToHexDigest() {
			byte[] array = ComputeMachineDigest();
			string text = "";
			for(int i = 0; i < array.Length; i++) {
				text = text + array[i].ToString("X2");
			}
			return text;
		}
		/// <summary>
		/// The year is split into two decimal halves stored as plain byte values, so 2024 on 5
		/// March gives the bytes 20, 24, 3 and 5. A year with fewer than four digits makes
		/// Substring throw.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] public static string PackDate(DateTime date) {
			byte[] array = new byte[4];
			array[0] = Convert.ToByte(date.Year.ToString().Substring(0, 2));
			array[1] = Convert.ToByte(date.Year.ToString().Substring(2, 2));
			array[2] = Convert.ToByte(date.Month);
			array[3] = Convert.ToByte(date.Day);
			return Convert.ToBase64String(array);
		}
		/// <summary>
		/// The input is read as groups of three decimal digits, one byte per group; any trailing
		/// characters short of a full group are ignored. The bytes are inflated, and the year is
		/// rebuilt by joining the decimal strings of the first two bytes, so bytes 20 and 24 give
		/// the year 2024.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] public static DateTime UnpackDate(string text) {
			byte[] array = new byte[text.Length / 3];
			for(int i = 0; i < text.Length / 3; i++) {
				array[i] = Convert.ToByte(text.Substring(i * 3, 3));
			}
			MemoryStream memoryStream = new MemoryStream();
			memoryStream.Write(array, 0, array.Length);
			memoryStream.Position = 0L;
			array = new IniFormat().Unpack(memoryStream, true);
			return new DateTime(Convert.ToInt32(array[0].ToString() + array[1].ToString()), Convert.ToInt32(array[2]), Convert.ToInt32(array[3]));
		}
		/// <summary>
		/// An empty array gives an empty string; 0x0A becomes "0A".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] public static string BytesToHex(byte[] bytes) {
			string text = "";
			for(int i = 0; i < bytes.Length; i++) {
				text += bytes[i].ToString("X2");
			}
			return text;
		}
		[MethodImpl(MethodImplOptions.NoInlining)] public static string DigestToHex(byte[] data) {
			MemoryStream memoryStream = new MemoryStream();
			memoryStream.Write(data, 0, data.Length);
			memoryStream.Position = 0L;
			return BytesToHex(new IniFormat().ComputeDigest(memoryStream, true));
		}
		/// <summary>
		/// Each character must have a code of 255 or less, otherwise Convert.ToByte throws
		/// OverflowException. The trailing '=' padding is stripped from the Base64 result.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] public static string EncryptToBase64(string text, byte[] key) {
			byte[] array = new byte[text.Length];
			for(int i = 0; i < text.Length; i++) {
				array[i] = Convert.ToByte(text[i]);
			}
			MemoryStream memoryStream = new MemoryStream();
			memoryStream.Write(array, 0, array.Length);
			memoryStream.Position = 0L;
			byte[] encrypted = new IniFormat().ApplyCipher(memoryStream, key, true);
			return Convert.ToBase64String(encrypted).Replace("=", "");
		}
		[MethodImpl(MethodImplOptions.NoInlining)] public static string DecryptFromBase64(string text, byte[] key) {
			byte[] array = new byte[text.Length];
			for(int i = 0; i < text.Length; i++) {
				// The cast keeps only the low eight bits of each character code, and the
				// deciphered bytes are then decoded as UTF-8.
				array[i] = (byte)text[i];
			}
			MemoryStream memoryStream = new MemoryStream();
			memoryStream.Write(array, 0, array.Length);
			memoryStream.Position = 0L;
			byte[] decrypted = new IniFormat().ApplyCipher(memoryStream, key, true);
			return Encoding.UTF8.GetString(decrypted);
		}
		/// <summary>
		/// The input is Base64-decoded, deciphered, inflated, and then each byte is mapped to the
		/// character with the same code.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] public static string ReadCompressedText(string text, byte[] key) {
			byte[] array = Convert.FromBase64String(text);
			MemoryStream memoryStream = new MemoryStream();
			memoryStream.Write(array, 0, array.Length);
			memoryStream.Position = 0L;
			byte[] unpacked = new IniFormat().ReadCompressed(memoryStream, key, true);
			string result = "";
			for(int i = 0; i < unpacked.Length; i++) {
				result += (char)unpacked[i];
			}
			return result;
		}
		/// <summary>
		/// Characters above code 255 throw OverflowException instead of being encoded.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] public static string CharCodesToBase64(string text) {
			byte[] array = new byte[text.Length];
			for(int i = 0; i < text.Length; i++ ) {
				array[i] = Convert.ToByte(text[i]);
			}
			return Convert.ToBase64String(array);
		}
		/// <summary>
		/// Inflates the whole input, from its start, and returns the bytes.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] internal byte[] Unpack(Stream input, bool close) {
			MemoryStream output = new MemoryStream();
			// ReadAll rewinds the input first, so the result does not depend on where the caller
			// left the stream position.
			using(DeflateStream deflateStream = new DeflateStream(new MemoryStream(ReadAll(input, close)), CompressionMode.Decompress)) {
				deflateStream.CopyTo(output);
			}
			return output.ToArray();
		}
		/// <summary>
		/// RC4 over the whole input with the given key; the same call enciphers and deciphers.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] internal byte[] ApplyCipher(Stream input, byte[] key, bool close) {
			byte[] data = ReadAll(input, close);
			byte[] state = new byte[256];
			for(int i = 0; i < 256; i++) {
				state[i] = (byte)i;
			}
			int j = 0;
			// This is the key-scheduling pass: the key repeats cyclically over the 256 slots. An
			// empty key makes i % key.Length throw DivideByZeroException.
			for(int i = 0; i < 256; i++) {
				j = (j + state[i] + key[i % key.Length]) & 255;
				(state[i], state[j]) = (state[j], state[i]);
			}
			int x = 0;
			j = 0;
			// Each keystream byte is XORed into the copy returned by ReadAll, so running the same
			// key over the output again gives back the input.
			for(int k = 0; k < data.Length; k++) {
				x = (x + 1) & 255;
				j = (j + state[x]) & 255;
				(state[x], state[j]) = (state[j], state[x]);
				data[k] ^= state[(state[x] + state[j]) & 255];
			}
			return data;
		}
		/// <summary>
		/// Deciphers the input, then inflates it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] internal byte[] ReadCompressed(Stream input, byte[] key, bool close) {
			// The inner stream holds only deciphered bytes, so it is always closed after
			// inflating; the close flag applies only to the caller's input.
			return Unpack(new MemoryStream(ApplyCipher(input, key, close)), true);
		}
		/// <summary>
		/// The MD5 digest of the whole input.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] internal byte[] ComputeDigest(Stream input, bool close) {
			return MD5.HashData(ReadAll(input, close));
		}
		[MethodImpl(MethodImplOptions.NoInlining)] private static byte[] ReadAll(Stream input, bool close) {
			// Setting Position requires a seekable stream. Data before the caller's current
			// position is still included.
			input.Position = 0L;
			MemoryStream memoryStream = new MemoryStream();
			input.CopyTo(memoryStream);
			// The input is closed only when asked and only after the copy, so a caller that passes
			// false keeps ownership of its stream.
			if(close) {
				input.Close();
			}
			return memoryStream.ToArray();
		}
	}
}
