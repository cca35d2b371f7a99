/*
 * Imports one opening-stock row from an .xlsx workbook, with Year sent as a form part beside it,
 * and expects the job to reach its database call.
 */
using Xunit;

namespace AlviZo.Tests.WMS
{
    public class HomeWorkAppTests
    {
        [Fact]
        public void Importing_opening_stock_reaches_the_database()
        {
            Web.ImportReachesDatabase("WMS/HomeWorkApp/SetData_PR", "Year=2026",
                new[] { "物料编码", "库位编码", "数量" }, new[] { "A001", "L01", "10" });
        }
    }
}
