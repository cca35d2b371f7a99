/*
 * Checks that two comparison jobs reach their database call; UpdateCompareCode gets keyValue as a
 * single-quoted, comma-separated list sent as written.
 */
using Xunit;

namespace AlviZo.Tests.SRM
{
    public class ComparisonAppTests
    {
        [Theory]
        [InlineData("SRM/ComparisonApp/GetGridMaterial", "ITEMCODE=A001&VenCode=V001&RFQCODE=R001&rows=20&page=1")]
        [InlineData("SRM/ComparisonApp/UpdateCompareCode", "keyValue='1','2'")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
