using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Reporting.Tests
{
    /// <summary>
    /// Runs on wmi.txt, which TestData names as WMI_DATA before any reader runs.
    /// </summary>
    public class MachineTests
    {
        [Fact]
        public void CollectsDisplayDiskAndBoardRecords()
        {
            IniFormat.IInventorySink records = IniFormat.CollectInventory().GetSections();
            Assert.Equal(3, records.Count);
            IniFormat.LicenseRecord display = records["Display Card.VideoProcessor"];
            Assert.Equal("VGA Adapter", display.GetValue("Model"));
            Assert.Equal("1.2.3", display.GetValue("DriverVersion"));
            Assert.Equal("", display.GetValue("DriverDate"));
            Assert.Equal("Disk One", records["DiskDrive.Model"].GetValue("Model"));
            IniFormat.LicenseRecord board = records["Motherboard.Model"];
            Assert.Equal(new[] { "Board", "Maker", "P100" }, new[] { board.GetValue("Model"), board.GetValue("Manufacturer"), board.GetValue("Product") });
        }

        [Fact]
        public void DigestsTheIdsThatTheReadersFind()
        {
            // The disk reader skips d0 and d1 by its filters, and d2 lacks a serial until the
            // second query gives one. The host info reads that query too, but keeps the text that
            // the disk reader removes.
            Assert.Equal("DISK-2", IniFormat.ColorPalette.ProvideDiskSerial());
            string ids = "CPU-1" + "BOARD-1" + "DISK-2" + "DISK_320-2" + "UUID-1";
            Assert.Equal(Convert.ToHexString(MD5.HashData(Encoding.Unicode.GetBytes(ids))), new IniFormat().ToHexDigest());
            Assert.Equal("CPU-1DISK-2", IniFormat.ColorPalette.ForwardFlagsOne(true, false, true, false));
            Assert.Equal("BOARD-1DISK_320-2", IniFormat.ColorPalette.ForwardFlagsOne(false, true, false, true));
        }

        [Fact]
        public void ListsTheAdaptersThatHaveAHardwareAddress()
        {
            // Off Windows the IP Helper stand-in serves: every interface but loopback that has a
            // hardware address, each address byte shown in the hidden format.
            List<string> expected = new List<string>();
            foreach (string folder in Directory.GetDirectories("/sys/class/net"))
            {
                int flags = Convert.ToInt32(File.ReadAllText(Path.Combine(folder, "flags")).Trim(), 16);
                int length = int.Parse(File.ReadAllText(Path.Combine(folder, "addr_len")));
                if ((flags & 8) == 0 && length > 0)
                {
                    expected.Add(string.Concat(Enumerable.Repeat(TestData.L(996), Math.Min(length, 8))));
                }
            }
            string[] addresses = IniFormat.NetworkAdapterReader.GetAdapterAddresses();
            Assert.Equal(expected.OrderBy(address => address), addresses.OrderBy(address => address));
            Assert.Equal(addresses.FirstOrDefault() ?? "", IniFormat.NetworkAdapterReader.GetFirstAdapterAddress());
        }
    }
}
