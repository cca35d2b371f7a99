/*
 * Tests that each RFQ manager endpoint gets as far as its database call from a sample form body,
 * and that the temporary supplier table built by AddSuptoTemp belongs to one user. The theory
 * sends every path and field string through a single helper. The fact makes two requests in a set
 * order: one user builds the table, then a second user tries to use it.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AlviZo.Tests.SRM
{
    /// <summary>
    /// Holds no state, so the theory rows and the fact share nothing but the helper class they
    /// call.
    /// </summary>
    public class RFQManagerAppTests
    {
        /// <summary>
        /// Each row pairs an endpoint path with a form-encoded body. Some field values carry JSON,
        /// and a few hold arrays written as strings, such as arrayBidDocBD set to "[]". Column and
        /// key names, including the Chinese ones, are passed exactly as the endpoints read them.
        /// </summary>
        [Theory]
        [InlineData("SRM/RFQManagerApp/GetGridJson", "Json={\"PruOrganize\":\"\",\"PruTeam\":\"\",\"RFQCode\":\"XJD001\",\"RFQName\":\"\",\"SupplierCode\":\"\",\"SupplierName\":\"\",\"InvCode\":\"\",\"InvName\":\"\",\"InvStd\":\"\",\"TimeFrom\":\"\",\"TimeTo\":\"\",\"ReleaseState\":\"'New',\"}&rows=20&page=1&sidx=RFQCODE&sord=asc")]
        [InlineData("SRM/RFQManagerApp/Getinv", "invcode=A001&workpoint=1001&InvName=&rows=20&page=1&sidx=invcode&sord=asc")]
        [InlineData("SRM/RFQManagerApp/GetSup", "queryJson={\"supcode\":\"V001\",\"suppliername\":\"\",\"WorkPoint\":\"1001\"}&rows=20&page=1&sidx=cvencode&sord=asc")]
        [InlineData("SRM/RFQManagerApp/AddRFQ", "details={\"arrayBidDocBD\":\"[]\",\"arrayBidDocGYS\":\"[]\",\"RFQstatus\":\"1\",\"RFQCODE\":\"XJD001\",\"RFQNAME\":\"N\",\"WorkPoint\":\"1001\",\"BEGINDATE\":\"2024-01-01\"}")]
        // a supplier row that already has an id is updated in place
        [InlineData("SRM/RFQManagerApp/AddSuptoTemp", "json=[{\"id\":\"X1\",\"companycode\":\"C1\",\"currency\":\"RMB\",\"isclosed\":\"0\",\"isquoted\":\"0\",\"isshowprice\":\"0\",\"locationcode\":\"L1\",\"logdate\":\"2024-01-01\",\"logtime\":\"2024-01-01\",\"paymentcondition\":\"P1\",\"PRINCINGVENDORCODE\":\"V001\",\"rfqcode\":\"XJD001\",\"rate\":\"13\",\"code\":\"V001\",\"type\":\"T\",\"closereason\":\"\"}]")]
        [InlineData("SRM/RFQManagerApp/Publish", "json=XJD001,XJD002")]
        [InlineData("SRM/RFQManagerApp/Close", "json=XJD001")]
        [InlineData("SRM/RFQManagerApp/GetRfqSup", "rfqno=XJD001&invcode=&workpoint=1001&queryJson={\"InvCode\":\"\",\"InvName\":\"\",\"ItemCode\":\"A001\",\"ItemName\":\"\"}&rows=20&page=1&sidx=ITEMCODE&sord=asc")]
        [InlineData("SRM/RFQManagerApp/GetPOListExport", "rfqcode=XJD001&workpoint=1001&rows=20&page=1&sidx=物料编码&sord=asc")]
        [InlineData("SRM/RFQManagerApp/GetItemDocByPO", "queryJson={\"status\":\"2\",\"cPOID\":\"\",\"BegiondDate\":\"\",\"EnddDate\":\"\",\"cInvCode\":\"\",\"cInvName\":\"\"}&WorkPoint=1001&rows=20&page=1&sidx=POCode&sord=asc")]
        [InlineData("SRM/RFQManagerApp/SaveSCprice", "json=[{\"协商价格\":\"1.5\",\"最新报价单号\":\"Q001\",\"Invcode\":\"A001\"}]")]
        [InlineData("SRM/RFQManagerApp/AgreeCS", "json=[{\"ZBVendorCode\":[\"Vendor A\"],\"rfqno\":\"XJD001\",\"ITEMCODE\":\"A001\",\"Remark\":\"\"}]")]
        [InlineData("SRM/RFQManagerApp/AgreeByOA", "json=[{\"ZBVendorCode\":[\"Vendor A\"],\"rfqno\":\"XJD001\",\"ITEMCODE\":\"A001\",\"Remark\":\"\"}]")]
        [InlineData("SRM/RFQManagerApp/WatchBJByDJBack", "rfqno=XJD001&Vendor=V001&workpoint=1001")]
        [InlineData("SRM/RFQManagerApp/GetVersionList", "queryJson={\"rfqno\":\"XJD001\"}&rows=20&page=1&sidx=Version&sord=asc")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            // This test makes no assertion of its own, so under xUnit it passes unless the helper
            // throws.
            Web.ReachesDatabase(path, fields);
        }

        /// <summary>
        /// The first request must run before the second, so the failure shows that the table is
        /// kept per user rather than never having been made.
        /// </summary>
        [Fact]
        public void Temporary_supplier_table_is_each_users_own()
        {
            // one buyer's AddSuptoTemp lays out its temporary table before its database call
            Web.ReachesDatabase("SRM/RFQManagerApp/AddSuptoTemp", "json=[{\"id\":\"\",\"companycode\":\"C1\",\"workpoint\":\"1001\"}]");
            // another buyer, who has added no rows, has no such table to update
            JToken reply = Web.Post(Web.SignedIn("UserCode=buyer2"), "SRM/RFQManagerApp/updateS", "ID=X1&paymentcondition=P2", HttpStatusCode.InternalServerError);
            // The exact server message is pinned as well as the expected 500 status, so any other
            // error text fails the test.
            Assert.Equal("Cannot find column [ID].", (string)reply["message"]);
        }
    }
}
