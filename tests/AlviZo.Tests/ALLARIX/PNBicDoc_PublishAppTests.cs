/*
 * Drives the bid-publishing routes through the shared Web helper in two ways. A theory posts each
 * route's form, and a fact uploads an Excel sheet built from one header row and one data row.
 * Fields arrive as url-encoded text, so JSON payloads such as queryJson and details travel as
 * strings inside the form.
 */
using Xunit;

namespace AlviZo.Tests.ALLARIX
{
    public class PNBicDoc_PublishAppTests
    {
        /// <summary>
        /// SaveDetail nests arrayBidDocBD and arrayBidDocGYS as JSON strings that hold empty
        /// arrays, so that case saves a header with no lines. UpDateByDocNo and DeleteBidDoc pass
        /// quoted, comma-ended lists such as "B1,B2,", and GetSubGridJsonBid passes a comma-joined
        /// WorkPoint list.
        /// </summary>
        [Theory]
        [InlineData("ALLARIX/PNBicDoc_PublishApp/GetGridJson", "queryJson={\"BidCode\":\"B1\",\"TimeFrom\":\"2024-01-01\",\"TimeTo\":\"2024-12-31\",\"BidStatus\":\"招标中\"}&rows=20&page=1&sidx=BidCode&sord=asc")]
        [InlineData("ALLARIX/PNBicDoc_PublishApp/GetSubGridJsonBid", "queryJson=B1&WorkPoint=1001,1002&rows=20&page=1&sidx=INVCODE&sord=asc")]
        [InlineData("ALLARIX/PNBicDoc_PublishApp/GetItemList", "queryJson={\"INVCODE\":\"A001\",\"INVNAME\":\"\"}&WorkPoint=1001&rows=20&page=1&sidx=INVCODE&sord=asc")]
        [InlineData("ALLARIX/PNBicDoc_PublishApp/InsertID", "ID=T1&WorkPoints=1001")]
        [InlineData("ALLARIX/PNBicDoc_PublishApp/SaveDetail", "details={\"arrayBidDocBD\":\"[]\",\"arrayBidDocGYS\":\"[]\",\"BidCode\":\"B1\",\"ID\":\"T1\",\"WorkPoint\":\"1001\",\"BidName\":\"N\",\"BidUser\":\"admin\",\"StarTime\":\"2024-01-01\",\"EndTime\":\"2024-12-31\",\"BidType\":\"企业\",\"Remark\":\"\"}")]
        [InlineData("ALLARIX/PNBicDoc_PublishApp/UpDateByDocNo", "ID=\"T1,T2,\"&BidCode=\"B1,B2,\"&WorkPoint=1001")]
        [InlineData("ALLARIX/PNBicDoc_PublishApp/DeleteBidDoc", "BidCode=\"B1,B2,\"&WorkPoint=1001")]
        [InlineData("ALLARIX/PNBicDoc_PublishApp/UpLoadFile", "FilePath=a.pdf;&FileName=a.pdf&BidCode=B1&ID=T1")]
        // asks the OA stand-in for a token before its database call
        [InlineData("ALLARIX/PNBicDoc_PublishApp/SubmitOARejict", "BidCode=B1&WorkPoint=1001")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }

        [Fact]
        public void Importing_tender_items_from_Excel_reaches_the_database()
        {
            // Both arrays hold six entries, one data row under the header row, and the last value
            // is an empty string.
            Web.ImportReachesDatabase("ALLARIX/PNBicDoc_PublishApp/SetData_PR", "ID=T1&BidCode=B1&WorkPoint=1001",
                new[] { "物料编码", "物料名称", "计划采购数量", "单位", "交期", "备注" }, new[] { "A001", "Item", "10", "PCS", "2024-12-31", "" });
        }
    }
}
