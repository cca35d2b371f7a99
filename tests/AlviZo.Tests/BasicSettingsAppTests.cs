/*
 * Posts each basic-settings route once through Web.ReachesDatabase and imports a four-column
 * workbook with a single data row. Insert routes take a keyValue JSON object with each field
 * listed. List routes take paging fields, and a few take array literals or quoted id lists.
 */
using Xunit;

namespace AlviZo.Tests
{
    public class BasicSettingsAppTests
    {
        /// <summary>
        /// InsertLANTAVIAInventoryLocation posts array literals of single-quoted codes, each
        /// followed by a trailing comma. GetLANTAVIAWarehouseInfoId posts its ids as a quoted,
        /// comma-joined list. CmdExecuteData carries SQL text in its sql field, with the column
        /// aliased as Costre. GetSerialCode names the table and column to number and passes the
        /// prefix MJ with a length of 4.
        /// </summary>
        [Theory]
        [InlineData("BasicSettingsApp/InsertLANTAVIAInventoryLocation", "keyValue=['A001','A002'],&keyValue2=['L01'],")]
        [InlineData("BasicSettingsApp/GetSendContainer", "queryJson={}&rows=20&page=1&sidx=ID&sord=asc")]
        [InlineData("BasicSettingsApp/CreateLables", "txtLableName=Carton&sel_LableType=01&sel_LableSourceID=S1")]
        [InlineData("BasicSettingsApp/CloneWorkPointByCode", "WorkPoint=1001&WorkPointCode=1002")]
        [InlineData("BasicSettingsApp/UpdateBatchExpirationDate", "ExpirationDate=2027-12-31&BatchCode=B001&InvCode=A001")]
        [InlineData("BasicSettingsApp/CmdExecuteData", "sql=select 1 as Costre&MTDOCCode=MT001&Identification=I1")]
        [InlineData("BasicSettingsApp/InsertSys_Language", "keyValue={\"Code\":\"Save\",\"CnValue\":\"保存\",\"TwValue\":\"保存\",\"EnValue\":\"Save\"}")]
        [InlineData("BasicSettingsApp/GetSerialCode", "workPointCode=1001&tbName=LANTAVIAMould&colName=MouldNumber&Pre=MJ&numLen=4")]
        [InlineData("BasicSettingsApp/GetLANTAVIAInventoryInspectionGroup", "queryJson={\"InvCode\":\"A001\",\"GroupCode\":\"\",\"GroupName\":\"\"}&rows=20&page=1&sidx=GroupCode&sord=asc")]
        [InlineData("BasicSettingsApp/GetLANTAVIAWarehouseInfoId", "ID='1','2'&rows=20&page=1&sidx=WarehouseCode&sord=asc")]
        [InlineData("BasicSettingsApp/InsertBoxes", "keyValue={\"BoxNumber\":\"BX01\",\"BoxName\":\"Box\",\"Type\":\"1\",\"Version\":\"A\",\"Specification\":\"40x30\",\"Describe\":\"\",\"FirstCleanCycle\":\"7\",\"SecondCleanCycle\":\"14\",\"ThirdCleanCycle\":\"30\"}")]
        [InlineData("BasicSettingsApp/InsertMould", "keyValue={\"MouldNumber\":\"MJ01\",\"MouldName\":\"Mould\",\"Type\":\"1\",\"Specification\":\"S\",\"Unit\":\"PCS\",\"Phone\":\"123\"}")]
        [InlineData("BasicSettingsApp/InsertBadCode", "keyValue={\"BadCode\":\"B01\",\"BadDesc\":\"Scratch\"}")]
        [InlineData("BasicSettingsApp/InsertLANTAVIAType", "keyValue={\"TableCode\":\"LANTAVIAMould\",\"ColumnCode\":\"Type\",\"Code\":\"1\",\"Name\":\"Die\",\"Enable\":\"1\",\"EATTRIBUTE1\":\"\",\"EATTRIBUTE2\":\"\",\"EATTRIBUTE3\":\"\",\"EATTRIBUTE4\":\"\",\"EATTRIBUTE5\":\"\",\"EATTRIBUTE6\":\"\",\"EATTRIBUTE7\":\"\",\"EATTRIBUTE8\":\"\",\"EATTRIBUTE9\":\"\",\"EATTRIBUTE10\":\"\"}")]
        [InlineData("BasicSettingsApp/InsertLANTAVIAConfiguration", "keyValue={\"Code\":\"C01\",\"Name\":\"Check\",\"Enable\":\"1\",\"Figure\":\"0\"}")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }

        [Fact]
        public void Importing_item_bad_groups_reaches_the_database()
        {
            // The header and value arrays both have four entries, so the single data row fills
            // every column.
            Web.ImportReachesDatabase("BasicSettingsApp/UploadFileInvBadGroup", "",
                new[] { "料品代码", "不良代码组代码", "不良原因组代码", "是否启用" }, new[] { "A001", "BC01", "BR01", "是" });
        }
    }
}
