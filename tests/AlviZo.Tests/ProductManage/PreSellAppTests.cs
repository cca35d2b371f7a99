/*
 * Posts the pre-sell routes once each through Web.ReachesDatabase. SubmitForm sends a product
 * list, a header and detail lines as three separate JSON fields.
 */
using Xunit;

namespace AlviZo.Tests.ProductManage
{
    public class PreSellAppTests
    {
        [Theory]
        [InlineData("ProductManage/PreSellApp/GetListZS", "keyword=PS&keyword2=C&rows=20&page=1&sidx=PreSellNo&sord=asc")]
        [InlineData("ProductManage/PreSellApp/SubmitForm", "productList=[{\"F_Id\":\"1\",\"Other\":\"Polished\"}]&ppsEntity={\"PreSellNo\":\"PS1\"}&ppsdList=[{\"PreSell_Id\":\"1\",\"Product_Id\":\"1\"}]")]
        [InlineData("ProductManage/PreSellApp/GetOrderNo", "orderNoHead=PS2024")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }

        [Fact]
        public void Erp_sales_orders_reach_the_database_for_the_SH_work_point()
        {
            // This call passes a third string, Location=SH, apart from the form fields, and the
            // test name ties it to the SH work point.
            Web.ReachesDatabase("ProductManage/PreSellApp/GetSOMain", "keyword=SO1", "Location=SH");
        }
    }
}
