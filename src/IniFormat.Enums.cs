namespace Reporting
{
    internal sealed partial class IniFormat
    {
        /// <summary>
        /// The kind of an INI line: comment and blank lines are Empty.
        /// </summary>
        internal enum IniLineKind
        {
            None,
            Section,
            Key,
            Empty
        }

        internal enum ReaderState
        {
            Initial,
            Interactive,
            EndOfFile,
            Closed
        }

        internal enum WriterState
        {
            Start,
            Comment,
            Section,
            Closed
        }

        /// <summary>
        /// How InventoryReport.CreateReader sets up its line reader.
        /// </summary>
        internal enum ITokenSource
        {
            Standard,
            ColonStyle,
            TrimStyle
        }

        internal enum ComparisonResult
        {
            LessThan = -1,
            Equal = 0,
            GreaterThan = 1
        }

        internal static class LicenseModels
        {
            internal enum ExportStatus
            {
                Trial_Days
            }
        }
    }
}
