/*
 * Posts the discount-rate list and save routes once each through Web.ReachesDatabase. The save
 * sends an empty keyValue and a negative Discount, with decimal bounds of 0.5 and 0.69.
 */
using Xunit;

namespace AlviZo.Tests.ProductManage
{
    public class DiscountRateAppTests
    {
        [Theory]
        [InlineData("ProductManage/DiscountRateApp/GetList", "queryJson={\"keyword\":\"C001\"}&rows=20&page=1&sidx=CusCode&sord=asc")]
        [InlineData("ProductManage/DiscountRateApp/SubmitForm", "productEntity={\"CusCode\":\"C001\",\"WHType\":\"10\",\"StartValue\":0.5,\"EndValue\":0.69,\"Discount\":-0.3}&keyValue=")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
