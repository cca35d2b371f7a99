/*
 * Posts each print route once through Web.ReachesDatabase, with SelectColumnName sent with both
 * time fields empty.
 */
using Xunit;

namespace AlviZo.Tests
{
    public class PrintAppTests
    {
        [Theory]
        [InlineData("PrintApp/GetSys_LablesID", "LableType=1")]
        [InlineData("PrintApp/SelectColumnName", "BeginTime=&EndTime=")]
        [InlineData("PrintApp/GetCnValue", "Code=Save")]
        [InlineData("PrintApp/updatePrintStatus", "LotNo=L001")]
        [InlineData("PrintApp/GetItemDetailsMoid", "moid=A001")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
