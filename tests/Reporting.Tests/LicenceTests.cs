using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using static Reporting.Tests.TestData;

namespace Reporting.Tests
{
    public class LicenceTests
    {
        private static readonly IniFormat.ChecksumGenerator Key = new IniFormat.ChecksumGenerator();

        private static string Entry(int id, string value)
        {
            return L(id) + " = " + value + "\n";
        }

        /// <summary>
        /// Licence settings in standard INI text, under the keys LoadLicense reads.
        /// </summary>
        private static string LicenceText()
        {
            string body = string.Concat(Encoding.UTF8.GetBytes("[B]\nk=v\n").Select(b => b.ToString("000")));
            return "[Settings]\nSummary = sub/summary.txt\nHeader = /elsewhere/header.txt\n" +
                "[" + L(12018) + "]\n" + Entry(10016, "True") + Entry(10058, "20261214") + Entry(8842, Key.ToSafeString()) +
                Entry(9860, "True") + Entry(10546, "7") + Entry(11974, "Title") + Entry(10918, "False") +
                Entry(12054, "AQID") + Entry(9056, "a|1|b|2") + Entry(12102, body);
        }

        private static void AssertLicence(IniFormat.DocumentSettings settings)
        {
            Assert.True(settings.IsEnabled);
            Assert.Equal(new DateTime(2026, 12, 14), settings.CreatedDate);
            Assert.Equal(Key.ExportParameters().Modulus, settings.Checksum.ExportParameters().Modulus);
            Assert.True(settings.IncludeSummary);
            Assert.Equal(7, settings.MaxSeats);
            Assert.Equal(5, settings.MaxUsers);
            Assert.Equal("Title", settings.Caption);
            Assert.False(settings.HasIcon);
            Assert.Equal(new byte[] { 1, 2, 3 }, settings.KeyData);
            Assert.Equal("2", settings.Properties["b"]);
            Assert.Equal("v", settings.Body.GetSections()["B"].GetValue("k"));
        }

        [Fact]
        public void LoadsLicenceSettingsThroughEveryLoader()
        {
            string folder = TempFolder();
            byte[] packed = Deflate(LicenceText());
            string packedPath = Path.Combine(folder, "licence.bin");
            File.WriteAllBytes(packedPath, packed);
            string plainPath = Path.Combine(folder, "licence.ini");
            File.WriteAllText(plainPath, LicenceText());

            IniFormat.DocumentSettings settings = new IniFormat.DocumentSettings();
            settings.ApplyLicense(packed, false, null);
            AssertLicence(settings);
            Assert.Equal("", settings.Summary);

            foreach (Action<IniFormat.DocumentSettings> load in new Action<IniFormat.DocumentSettings>[] { s => s.DecodeBytes(packed), s => s.InflatePayload(packed) })
            {
                settings = new IniFormat.DocumentSettings();
                load(settings);
                AssertLicence(settings);
                Assert.Equal("sub/summary.txt", settings.Summary);
                Assert.Equal("", settings.Author);
            }

            foreach (Action<IniFormat.DocumentSettings> load in new Action<IniFormat.DocumentSettings>[] { s => s.LoadFromFile(packedPath), s => s.ReplaceTokens(plainPath) })
            {
                settings = new IniFormat.DocumentSettings();
                load(settings);
                AssertLicence(settings);
                Assert.Equal(Path.Combine(folder, "sub", "summary.txt"), settings.Summary);
                Assert.Equal("/elsewhere/header.txt", settings.Header);
                Assert.Equal("", settings.Location);
            }

            Assert.Equal("7", settings.DecodeReport(packed).GetSections()[L(12018)].GetValue(L(10546)));
            Assert.Equal("Title", settings.OpenLicenseStream(packedPath).GetSections()[L(12018)].GetValue(L(11974)));
        }

        [Fact]
        public void AbsentOrUnreadableEntriesTakeTheDefaults()
        {
            IniFormat.DocumentSettings settings = new IniFormat.DocumentSettings();
            settings.ApplyLicense(Deflate("[" + L(12018) + "]\n" + Entry(8842, Key.ToSafeString())), false, null);
            Assert.False(settings.IsEnabled || settings.IncludeSummary || settings.IsFloating || settings.IsActive2 || settings.IsDemo || settings.IsNetworked);
            Assert.True(settings.IncludeDetails && settings.AllowsExport && settings.AllowsPrint && settings.HasIcon);
            Assert.Equal(IniFormat.LicenseModels.ExportStatus.Trial_Days, settings.Kind);
            Assert.Equal(new[] { 1, 1, 5 }, new[] { settings.Priority, settings.MaxSeats, settings.MaxUsers });
            Assert.Equal(16, settings.KeyData.Length);
            Assert.Null(settings.Caption);
            Assert.Null(settings.Body);
            Assert.Empty(settings.Properties);

            settings.ApplyLicense(Deflate("[" + L(12018) + "]\n" + Entry(8842, Key.ToSafeString()) + Entry(10058, "2026") +
                Entry(11224, "x") + Entry(9978, "yes") + Entry(10594, "many") + Entry(11174, "Unknown")), false, null);
            Assert.Equal(default(DateTime), settings.CreatedDate);
            Assert.Equal(1, settings.Priority);
            Assert.True(settings.AllowsPrint);
            Assert.Equal(5, settings.MaxUsers);
            Assert.Equal(IniFormat.LicenseModels.ExportStatus.Trial_Days, settings.Kind);

            // The key is read outside any fallback: a licence without one is not loaded.
            Assert.ThrowsAny<ArgumentException>(() => settings.ApplyLicense(Deflate("[" + L(12018) + "]\n" + Entry(10546, "9")), false, null));
            Assert.Equal(1, settings.MaxSeats);
        }

        [Fact]
        public void RefusesASignedLicenceWhoseSignatureDoesNotVerify()
        {
            byte[] signature = RandomNumberGenerator.GetBytes(128);
            signature[0] = 0;
            byte[] envelope = Deflate("[" + L(12142) + "]\n" + Entry(12190, Convert.ToBase64String(Deflate(LicenceText()))) +
                Entry(12220, Convert.ToBase64String(signature)));
            string path = Path.Combine(TempFolder(), "signed.bin");
            File.WriteAllBytes(path, envelope);

            foreach (Action<IniFormat.DocumentSettings> load in new Action<IniFormat.DocumentSettings>[] {
                s => s.ApplyLicense(envelope, true, s), s => s.LoadLicenseFile(path, true, s), s => s.TryApplyLicense(envelope, true, s),
                s => s.TryApplyLicense(new byte[] { 1, 2, 3 }, true, s) })
            {
                IniFormat.DocumentSettings settings = new IniFormat.DocumentSettings();
                IniFormat.ChecksumGenerator before = settings.Checksum;
                load(settings);
                Assert.NotSame(before, settings.Checksum);
                Assert.False(settings.IsEnabled);
                Assert.Null(settings.Caption);
            }
        }

        [Fact]
        public void SavesSettingsWithLocationsRelativeToTheFile()
        {
            string folder = TempFolder();
            IniFormat.DocumentSettings settings = new IniFormat.DocumentSettings();
            string summary = Path.Combine(folder, "sub", "a.txt");
            settings.Summary = summary;
            settings.Header = "/elsewhere/h.txt";
            settings.Location = "rel.txt";
            string plainPath = Path.Combine(folder, "settings.ini");
            settings.SaveReport(plainPath, false);
            string text = File.ReadAllText(plainPath);
            string equals = L(320) + "=" + L(320);
            Assert.Contains(L(3292) + "Settings" + L(3298), text);
            Assert.Contains("Summary" + equals + Path.Combine("sub", "a.txt") + L(3284), text);
            Assert.Contains("Header" + equals + "/elsewhere/h.txt" + L(3284), text);
            Assert.Contains(L(3292) + L(12018) + L(3298), text);
            Assert.Contains(L(8842) + equals + settings.Checksum.ToSafeString() + L(3284), text);
            Assert.Contains(L(10546) + equals + "0" + L(3284), text);
            Assert.Equal(summary, settings.Summary);
            Assert.Equal("/elsewhere/h.txt", settings.Header);
            Assert.Equal(Path.GetFullPath("rel.txt"), settings.Location);

            string packedPath = Path.Combine(folder, "settings.bin");
            settings.SaveReport(packedPath, true);
            Assert.Equal(text, Encoding.UTF8.GetString(Inflate(File.ReadAllBytes(packedPath))));
            Assert.Equal(summary, settings.Summary);
        }
    }
}
