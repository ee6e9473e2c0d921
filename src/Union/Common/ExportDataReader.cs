using System.Collections.Generic;

namespace Union.Common
{
    /// <summary>
    /// State of the export text parser (Toolkit.LoadExportData): the text, the read position and the branches.
    /// </summary>
    public class ExportDataReader
    {
        public string ExportText;
        /// <summary>
        /// Next character to read. All parse calls share it.
        /// </summary>
        public int ExportTextIndex;
        /// <summary>
        /// Delimiter that ended the last chunk, or '\0' at the end of the text.
        /// </summary>
        public char ExportTextLastCommand;
        public ExportDataBranch RootBranch;
        public ExportDataBranch CurrentBranch;
        public Dictionary<string, ExportDataBranch> BranchesByName = new Dictionary<string, ExportDataBranch>();
    }
}
