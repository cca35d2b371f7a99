/*
 * Checks that the purchase-order sign-back jobs reach their database call. Both commit jobs take a
 * JSON array of orders, and BackCommit carries its text in EATTRIBUTE6.
 */
using Xunit;

namespace AlviZo.Tests.SRM
{
    public class POSignBacksAppTests
    {
        [Theory]
        [InlineData("SRM/POSignBacksApp/GetGridJson", "queryJson={\"POCode\":\"PO0001\",\"BeginDate\":\"\",\"EndDate\":\"\",\"VenCode\":\"\",\"VenName\":\"\",\"InvCode\":\"\",\"InvName\":\"\",\"EATTRIBUTE12\":\"\",\"U8Status\":\"0\",\"ReleaseState\":\"1\"}&rows=20&page=1&sidx=POCode&sord=asc")]
        [InlineData("SRM/POSignBacksApp/POBackCommit", "queryJson=[{\"POCode\":\"PO0001\"}]")]
        [InlineData("SRM/POSignBacksApp/BackCommit", "keyValue=[{\"POCode\":\"PO0001\",\"EATTRIBUTE6\":\"Wrong price\"}]")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
