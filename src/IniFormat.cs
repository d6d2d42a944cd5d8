using System;
using System.Collections;
using System.Management;
using SecureResources;

namespace Reporting
{
	internal sealed partial class IniFormat
	{
		// Each reader caches its id for the life of the process; the flag says it was read.
		private static string diskSerial = "";
		private static bool diskSerialLoaded;
		private static string hostInfo = "";
		private static bool hostInfoLoaded;
		private static string macAddress = "";
		private static bool macAddressLoaded;
		private static string processorId = "";
		private static bool processorIdLoaded;
		private static string baseboardSerial = "";
		private static bool baseboardSerialLoaded;
		private static string systemUuid = "";
		private static bool systemUuidLoaded;

		/// <summary>
		/// The ids that the flags select, in this order: processor id, baseboard serial, disk
		/// serial, host info.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string BuildMachineIds(bool processor, bool baseboard, bool disk, bool host)
		{
			string text = "";
			if (processor)
				text += (string)ColorPalette.ProvideProcessorId();
			if (baseboard)
				text += (string)ColorPalette.ProvideBaseboardSerial();
			if (disk)
				text += (string)ColorPalette.ProvideDiskSerial();
			if (host)
				text += ReadHostInfo();
			return text;
		}

		/// <summary>
		/// Reads every id once, so later calls are served from the caches.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void CollectHardwareIds()
		{
			BuildMachineIds(true, true, true, true);
			ReadSystemUuid();
		}

		/// <summary>
		/// The MD5 digest of the four ids and the system UUID, joined, as Unicode bytes.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static byte[] ComputeMachineDigest()
		{
			string ids = BuildMachineIds(true, true, true, true) + ReadSystemUuid();
			return (byte[])ColorPalette.ComputeHash(ColorPalette.EncodeText(ColorPalette.GetUnicodeEncoding(), ids));
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string ReadDiskSerial()
		{
			// The flag is set before the query runs, so a query that throws or finds nothing is
			// not repeated on later calls.
			if (diskSerialLoaded)
				return diskSerial;
			diskSerialLoaded = true;
			try
			{
				ArrayList ids = new ArrayList();
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(SecureResourceLoader.DecryptText(1192));

				foreach (ManagementObject mngtObj in searcher.Get())
				{
					// Drives lacking either property are skipped before any filter reads them, so
					// the ToString calls below never run on null.
					if (mngtObj[SecureResourceLoader.DecryptText(1254)] == null || mngtObj[SecureResourceLoader.DecryptText(1140)] == null)
						continue;
					if (!mngtObj[SecureResourceLoader.DecryptText(1140)].ToString().Contains(SecureResourceLoader.DecryptText(1170)))
						continue;
					if (mngtObj[SecureResourceLoader.DecryptText(1140)].ToString() == SecureResourceLoader.DecryptText(1180))
						continue;
					if (mngtObj[SecureResourceLoader.DecryptText(1096)] != null && mngtObj[SecureResourceLoader.DecryptText(1096)].ToString() == SecureResourceLoader.DecryptText(1274))
						continue;

					object serial = mngtObj[SecureResourceLoader.DecryptText(1308)];
					// A serial that is blank or starts with the unit separator character counts as
					// missing. The drive's id is then kept for the second lookup.
					if (serial != null && serial.ToString().Trim() != string.Empty && serial.ToString()[0] != '\u001f')
					{
						diskSerial = serial.ToString().Trim();
						return diskSerial;
					}
					// Ids are kept in enumeration order, and the first id with a usable serial in
					// the second query wins.
					ids.Add(mngtObj[SecureResourceLoader.DecryptText(1254)].ToString());
				}

				searcher = new ManagementObjectSearcher(SecureResourceLoader.DecryptText(1336));
				ManagementObjectCollection mbsList = searcher.Get();
				// The outer loop walks the saved ids and the inner loop scans the whole second
				// result for each one.
				foreach (string id in ids)
				{
					foreach (ManagementObject mo in mbsList)
					{
						if (mo[SecureResourceLoader.DecryptText(1406)] == null)
							continue;
						if (mo[SecureResourceLoader.DecryptText(1406)].ToString() != id)
							continue;
						if (mo[SecureResourceLoader.DecryptText(1308)] == null)
							continue;
						object val = mo[SecureResourceLoader.DecryptText(1308)];
						// Break rather than continue: once the matching entry has an unusable
						// value, the search moves on to the next saved id.
						if (val.ToString() == string.Empty)
							break;
						if (val.ToString()[0] == '\u001f')
							break;
						// This result is trimmed and has one text removed, unlike the first-pass
						// result, which is only trimmed.
						diskSerial = val.ToString().Trim().Replace(SecureResourceLoader.DecryptText(320), "");
						return diskSerial;
					}
				}
			}
			catch
			{
				diskSerial = "";
			}
			return "";
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string ReadHostInfo()
		{
			if(hostInfoLoaded)
				return hostInfo;
			// The flag is set before the read, so a thrown exception caches the fixed fallback
			// text instead of retrying.
			hostInfoLoaded = true;
			try
			{				
				hostInfo = ReadMacAddress();
			}
			catch
			{
				hostInfo = SecureResourceLoader.DecryptText(1416);
			}
			return hostInfo;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string ReadMacAddress()
		{
			if(macAddressLoaded)
				return macAddress;
			macAddressLoaded = true;
			try
			{
				ArrayList ids=new ArrayList();
				ManagementObjectSearcher res=new ManagementObjectSearcher(SecureResourceLoader.DecryptText(1192));
				ManagementObjectCollection devs;
			
				foreach (ManagementObject mngtObj in res.Get()) 
				{
					if (mngtObj[SecureResourceLoader.DecryptText(1254)] == null)
						continue;
					if (mngtObj[SecureResourceLoader.DecryptText(1140)] == null)
						continue;
					if (mngtObj[SecureResourceLoader.DecryptText(1140)].ToString() == SecureResourceLoader.DecryptText(1170))
						continue;
					if (mngtObj[SecureResourceLoader.DecryptText(1140)].ToString() == SecureResourceLoader.DecryptText(1180))
						continue;
					ids.Add(mngtObj[SecureResourceLoader.DecryptText(1254)].ToString());
				}
				res=new ManagementObjectSearcher(SecureResourceLoader.DecryptText(1336));
			
				devs=res.Get();
				// As in ReadDiskSerial, the first collected id whose matching entry holds a usable
				// value wins. An empty or separator-prefixed value skips to the next id.
				foreach(string chdev in ids)
				{
					foreach (ManagementObject mngtObj in devs) 
					{
						if(mngtObj[SecureResourceLoader.DecryptText(1406)] == null)
							continue;
						if(mngtObj[SecureResourceLoader.DecryptText(1406)].ToString() != chdev)
							continue;
						if(mngtObj[SecureResourceLoader.DecryptText(1308)] == null)
							continue;
						object val = mngtObj[SecureResourceLoader.DecryptText(1308)];
						if(val.ToString() == string.Empty)
							break;
						if(val.ToString()[0] == '\u001f')
							break;
						macAddress = val.ToString().Trim();
						return macAddress;
					}
				}
			}
			catch 
			{
				macAddress = "";
			}
			return "";
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string ReadProcessorId()
		{
			if(processorIdLoaded)
				return processorId;
			// processorIdLoaded is set only after the try, but it is set even when the query
			// throws, so a failure is cached too.
			try
			{
				string sValue = string.Empty;
				ManagementClass oMClass = new ManagementClass(SecureResourceLoader.DecryptText(908));
				ManagementObjectCollection colMObj = oMClass.GetInstances();
 
				foreach(ManagementObject objMO in colMObj)
				{
					if(sValue == string.Empty)
					{
						// An instance whose property is null makes ToString throw. The inner catch
						// skips that instance and keeps scanning.
						try
						{
							sValue = objMO.Properties[SecureResourceLoader.DecryptText(964)].Value.ToString();
							// The first non-empty value ends the scan. An empty one leaves sValue
							// empty so the next instance is tried.
							if(sValue.Length != 0)
								break;
							sValue = string.Empty;
						}
						catch
						{
						}
					}
				}
				processorId = sValue;
			}
			catch
			{
			}
			processorIdLoaded = true;
			return processorId;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string ReadBaseboardSerial()
		{
			if(baseboardSerialLoaded)
				return baseboardSerial;
			string sValue = string.Empty;
 
			try
			{
				if(sValue==string.Empty)
				{
					ManagementClass oMClass = new ManagementClass(SecureResourceLoader.DecryptText(1450));
					ManagementObjectCollection colMObj = oMClass.GetInstances();
 
					foreach(ManagementObject objMO in colMObj)
					{
						if(sValue==string.Empty)
						{
							try
							{
								sValue = objMO.Properties[SecureResourceLoader.DecryptText(1308)].Value.ToString();
								if(sValue.Length != 0)
									break;
								sValue = string.Empty;
							}
							catch
							{
							}
						}
					}
				}
			}
			catch
			{
			}
			// The cache always ends up holding a string, which is empty when no instance gave a
			// value or the query failed.
			baseboardSerial = sValue;
			baseboardSerialLoaded = true;
			return baseboardSerial;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string ReadSystemUuid()
		{
			if(systemUuidLoaded)
				return systemUuid;
				
			try
			{
				string sValue = string.Empty;
				ManagementClass oMClass = new ManagementClass(SecureResourceLoader.DecryptText(1492));
				ManagementObjectCollection colMObj = oMClass.GetInstances();
 
				foreach(ManagementObject objMO in colMObj)
				{
					if(sValue != string.Empty)
						break;
					try
					{
						if (objMO[SecureResourceLoader.DecryptText(1562)] != null)
						{
							// Only instances whose boolean property is true are used. The cast
							// throws if the value is not a bool, and the catch then skips that
							// instance.
							if ((bool)objMO[SecureResourceLoader.DecryptText(1562)] && objMO[SecureResourceLoader.DecryptText(1584)] != null)
							{
								sValue = objMO[SecureResourceLoader.DecryptText(1584)].ToString();
								sValue = sValue.Replace(SecureResourceLoader.DecryptText(1608), "");
							}
						}
					}
					catch
					{
					}
				}
				systemUuid = sValue;
			}
			catch
			{
			}
			// The flag is set even after a failure, so systemUuid keeps whatever value it had
			// before.
			systemUuidLoaded = true;
			return systemUuid;
		}
	}
}
