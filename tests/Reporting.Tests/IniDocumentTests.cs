using System.IO;
using System.Text;
using Xunit;
using static Reporting.Tests.TestData;

namespace Reporting.Tests
{
    public class IniDocumentTests
    {
        private const string Text =
            "; leading\n" +
            "[First] ; about first\n" +
            "name = some value ; remark\n" +
            "other=two\n" +
            "\n" +
            "; inside\n" +
            "[Repeated]\n" +
            "old=1\n" +
            "[Second]\n" +
            "key = v\n" +
            "[Repeated]\n" +
            "new = 2\n";

        private static void AssertDocument(IniFormat.InventoryReport report)
        {
            IniFormat.IInventorySink sections = report.GetSections();
            Assert.Equal(3, sections.Count);
            Assert.Equal(new[] { "First", "Second", "Repeated" }, new[] { sections[0].Name, sections[1].Name, sections[2].Name });
            IniFormat.LicenseRecord first = sections["First"];
            Assert.Equal("about first", first.Comment);
            Assert.Equal("some value", first.GetValue("name"));
            Assert.Equal("remark", first.GetEntry(0).GetRemark());
            Assert.Equal("two", first.GetValue("other"));
            Assert.Null(first.GetEntry(1).GetRemark());
            // The blank line and the comment line are kept in place as entries of their section.
            Assert.Equal(4, first.Count);
            Assert.Equal(IniFormat.IniLineKind.Empty, first.GetEntry(3).GetKind());
            Assert.Equal("inside", first.GetEntry(3).GetRemark());
            Assert.Equal(new[] { "name", "other" }, first.GetKeys());
            // A repeated section replaces the earlier one.
            Assert.Null(sections["Repeated"].GetValue("old"));
            Assert.Equal("2", sections["Repeated"].GetValue("new"));
            // Removing an absent section does nothing.
            sections.Remove("Absent");
            Assert.Equal(3, sections.Count);
        }

        [Fact]
        public void ReadsSectionsKeysAndCommentsFromStreamAndFile()
        {
            AssertDocument(new IniFormat.InventoryReport(new MemoryStream(Encoding.UTF8.GetBytes(Text))));
            string path = Path.Combine(TempFolder(), "doc.ini");
            File.WriteAllText(path, Text);
            AssertDocument(new IniFormat.InventoryReport(path));
        }

        [Theory]
        [InlineData("[a]\nx=1\n[broken\n", 3, 8)]
        [InlineData("[a]\r\n  novalue\r\n", 2, 10)]
        public void MalformedLineRaisesItsLineAndColumn(string text, int line, int column)
        {
            IniFormat.IniException fault = Assert.Throws<IniFormat.IniException>(
                () => new IniFormat.InventoryReport(new MemoryStream(Encoding.UTF8.GetBytes(text))));
            Assert.Equal(line, fault.GetLineNumber());
            Assert.Equal(column, fault.GetColumnNumber());
        }

        [Fact]
        public void KeyBeforeAnySectionIsAFormatError()
        {
            Assert.Throws<IniFormat.IniException>(
                () => new IniFormat.InventoryReport(new MemoryStream(Encoding.UTF8.GetBytes("; top\nx=1\n[a]\n"))));
        }

        [Fact]
        public void WritesAndSavesLinesSectionsKeysAndCommentsInListOrder()
        {
            IniFormat.InventoryReport report = new IniFormat.InventoryReport(new MemoryStream(Encoding.UTF8.GetBytes(
                "; top\n[S] ; c\nk = v ; r\n\n[T]\nx=1\n")));
            string n = L(3284), space = L(320);
            string expected =
                ";" + space + "top" + n +
                L(3292) + "S" + L(3298) + space + ";" + space + "c" + n +
                "k" + space + "=" + space + "v" + space + ";" + space + "r" + n +
                n +
                L(3292) + "T" + L(3298) + n +
                "x" + space + "=" + space + "1" + n;
            StringWriter writer = new StringWriter();
            report.WriteTo(writer);
            Assert.Equal(expected, writer.ToString());
            string path = Path.Combine(TempFolder(), "saved.ini");
            report.Save(path);
            Assert.Equal(expected, File.ReadAllText(path));
        }
    }
}
