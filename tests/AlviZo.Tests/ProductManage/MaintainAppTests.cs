/*
 * Posts each product-maintenance route once through Web.ReachesDatabase. GetList2 gets an id list
 * that mixes a quoted id, a space before an id and an empty entry between commas.
 */
using Xunit;

namespace AlviZo.Tests.ProductManage
{
    public class MaintainAppTests
    {
        [Theory]
        [InlineData("ProductManage/MaintainApp/GetList", "queryJson={\"keyword\":\"SN\",\"warehouse\":\"10\"}&rows=20&page=1&sidx=ProductSN&sord=asc")]
        [InlineData("ProductManage/MaintainApp/GetList2", "invIDs='1', 2,,3")]
        [InlineData("ProductManage/MaintainApp/SubmitForm", "productEntity={\"ProductSN\":\"SN1\",\"WhCode\":\"10\"}&keyValue=")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
