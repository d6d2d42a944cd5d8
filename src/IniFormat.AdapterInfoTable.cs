using System;
using System.Runtime.InteropServices;

namespace Reporting
{
    internal sealed partial class IniFormat
    {
        /// <summary>
        /// The start of IP Helper's IP_ADAPTER_INFO, up to the hardware address: the entries that
        /// GetAdaptersInfo writes into its buffer, each linked to the next.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal struct AdapterInfoTable
        {
            public IntPtr Next;

            public int ComboIndex;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string AdapterName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 132)]
            public string Description;

            public uint AddressLength;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Address;
        }
    }
}
