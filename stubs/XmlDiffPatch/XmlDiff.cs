// Stand-in for Microsoft.XmlDiffPatch, which no package serves here. Only Compare, as
// UnitTest.DTO_XmlComparison calls it; the comparison is done by System.Xml.Linq.
using System.Xml.Linq;

namespace Microsoft.XmlDiffPatch
{
    /// <summary>
    /// Compares two XML files.
    /// </summary>
    public class XmlDiff
    {
        /// <summary>
        /// True when the two XML files hold the same nodes, whitespace between elements aside.
        /// </summary>
        /// <param name="sourceFile">Path of the first file</param>
        /// <param name="changedFile">Path of the second file</param>
        /// <param name="bFragments">False: each file holds a whole document (the only form called)</param>
        public bool Compare(string sourceFile, string changedFile, bool bFragments)
        {
            return XNode.DeepEquals(XDocument.Load(sourceFile), XDocument.Load(changedFile));
        }
    }
}
