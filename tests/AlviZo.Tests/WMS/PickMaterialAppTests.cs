/*
 * Checks that the pick-material jobs reach their database call.
 */
using Xunit;

namespace AlviZo.Tests.WMS
{
    public class PickMaterialAppTests
    {
        /// <summary>
        /// ID lists order codes without a trailing comma while keyValue ends with one; both go
        /// through exactly as written.
        /// </summary>
        [Theory]
        [InlineData("WMS/PickMaterialApp/GetGridJson", "queryJson={\"POCode\":\"MO001\",\"InvCode\":\"\"}&rows=20&page=1&sidx=Code&sord=asc")]
        [InlineData("WMS/PickMaterialApp/GetICSMOPickMergeTemp", "ID=MO001,MO002&Type=1")]
        [InlineData("WMS/PickMaterialApp/MergeMaterial", "keyValue=MO001,MO002,&Type=1")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
