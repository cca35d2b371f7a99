/*
 * Posts each pre-sell detail route once through Web.ReachesDatabase, and DeleteForm sends both a
 * key array and the matching entity list.
 */
using Xunit;

namespace AlviZo.Tests.ProductManage
{
    public class PreSellDetailAppTests
    {
        [Theory]
        [InlineData("ProductManage/PreSellDetailApp/GetList", "itemId=1&keyword=P")]
        [InlineData("ProductManage/PreSellDetailApp/DeleteForm", "keyValues=[\"1\"]&entityList=[{\"F_Id\":\"1\"}]")]
        [InlineData("ProductManage/PreSellDetailApp/GetSODetails", "keyword=SO1")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
