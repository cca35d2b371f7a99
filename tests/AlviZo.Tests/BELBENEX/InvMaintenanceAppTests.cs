/*
 * Tests the item-maintenance routes: a theory posts the grid query and an attribute update, and a
 * fact imports a one-row workbook with two columns.
 */
using Xunit;

namespace AlviZo.Tests.BELBENEX
{
    public class InvMaintenanceAppTests
    {
        /// <summary>
        /// UpdateLANTAVIAInventory sends each extended attribute, EATTRIBUTE11 through
        /// EATTRIBUTE19, as a JSON string, including the numeric-looking 1.5 and 1.
        /// </summary>
        [Theory]
        [InlineData("BELBENEX/InvMaintenanceApp/GetGridJson", "queryJson={\"InvCode\":\"A001\",\"InvName\":\"\",\"VenCode\":\"\",\"VenName\":\"\"}&rows=20&page=1&sidx=InvCode&sord=asc")]
        [InlineData("BELBENEX/InvMaintenanceApp/UpdateLANTAVIAInventory", "keyValue={\"EATTRIBUTE11\":\"M1\",\"EATTRIBUTE12\":\"UL1\",\"EATTRIBUTE13\":\"F1\",\"EATTRIBUTE14\":\"T1\",\"EATTRIBUTE15\":\"V1\",\"EATTRIBUTE16\":\"MK1\",\"EATTRIBUTE17\":\"Addr\",\"EATTRIBUTE18\":\"1.5\",\"EATTRIBUTE19\":\"1\",\"InvCode\":\"A001\"}")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }

        [Fact]
        public void Importing_item_attributes_from_Excel_reaches_the_database()
        {
            Web.ImportReachesDatabase("BELBENEX/InvMaintenanceApp/SetData_PR", "", new[] { "物料编码", "是否食品安全级" }, new[] { "A001", "是" });
        }
    }
}
