using System;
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
            IniFormat.IInventorySink records = IniFormat.CollectInventory().CurrentToken();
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
            Assert.Equal("DISK-2", IniFormat.ColorPalette.ProvideDefaultItem());
            string ids = "CPU-1" + "BOARD-1" + "DISK-2" + "DISK_320-2" + "UUID-1";
            Assert.Equal(Convert.ToHexString(MD5.HashData(Encoding.Unicode.GetBytes(ids))), new IniFormat().ToHexDigest());
            Assert.Equal("CPU-1DISK-2", IniFormat.ColorPalette.ForwardFlagsOne(true, false, true, false));
            Assert.Equal("BOARD-1DISK_320-2", IniFormat.ColorPalette.ForwardFlagsOne(false, true, false, true));
        }
    }
}
