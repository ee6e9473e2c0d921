using System.Collections.Generic;

namespace Union.Common
{
    /// <summary>
    /// A branch of the export text: "[name=text [child] ...]".
    /// </summary>
    public class ExportDataBranch
    {
        public string Name;
        /// <summary>
        /// Value after '=', or empty.
        /// </summary>
        public string Text;
        public ExportDataBranch Parent;
        public List<ExportDataBranch> Children = new List<ExportDataBranch>();
        /// <summary>
        /// Named children only. Children keeps all, in order.
        /// </summary>
        public Dictionary<string, ExportDataBranch> ChildrenByName = new Dictionary<string, ExportDataBranch>();
    }
}
