/*
 * Checks that the disassembly-document jobs reach their database call.
 */
using Xunit;

namespace AlviZo.Tests.WMS
{
    public class LANTAVIADisassemblyDocAppTests
    {
        /// <summary>
        /// CreateLogByKit takes the document code in Code and the lots to log as a JSON array in
        /// Parameter.
        /// </summary>
        [Theory]
        [InlineData("WMS/LANTAVIADisassemblyDocApp/GetGridJson", "queryJson={\"DABDOCCode\":\"DA001\"}&rows=20&page=1&sidx=Code&sord=asc")]
        [InlineData("WMS/LANTAVIADisassemblyDocApp/CreateLogByKit", "Code=DA001&Parameter=[{\"LotNo\":\"L1\",\"InvCode\":\"A001\",\"WHCode\":\"WH1\",\"LocationCode\":\"LOC1\",\"Quantity\":\"5\"}]")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
