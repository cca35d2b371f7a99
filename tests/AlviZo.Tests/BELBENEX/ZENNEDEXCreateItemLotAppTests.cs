/*
 * Exercises the item-lot routes in two ways. A theory posts each route once through
 * Web.ReachesDatabase. Two facts post GetQiSetNum with a signed-in session and compare the whole
 * JSON reply as text. The reply is serialized with Formatting.None, so the comparison depends on
 * property order, spacing and the exact token type of Data.
 */
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AlviZo.Tests.BELBENEX
{
    public class ZENNEDEXCreateItemLotAppTests
    {
        [Theory]
        [InlineData("BELBENEX/ZENNEDEXCreateItemLotApp/GetGridJson", "queryJson={\"ORDERNO\":\"\",\"POCode\":\"PO0001\",\"BeginDate\":\"\",\"EndDate\":\"\",\"BeginMTIME\":\"\",\"EndMTIME\":\"\",\"VenCode\":\"\",\"VenName\":\"\",\"InvCode\":\"\",\"EATTRIBUTE12\":\"\",\"POStatus\":\"\"}&rows=20&page=1&sidx=POCode&sord=asc")]
        [InlineData("BELBENEX/ZENNEDEXCreateItemLotApp/GetSubGridJson", "POCode=PO0001&PORow=1&WorkPoint=1001&rows=20&page=1&sidx=LotNO&sord=asc")]
        [InlineData("BELBENEX/ZENNEDEXCreateItemLotApp/CreateItemLotNo", "POCode=PO0001&PORow=1&WorkPoint=1001&IsEable=1&keyValue={\"createPageCount\":\"1\",\"minPackQty\":\"10\",\"thisCreateQty\":\"10\"}")]
        [InlineData("BELBENEX/ZENNEDEXCreateItemLotApp/DeleteItemLot", "keyValue='L1','L2'&WorkPoint=1001")]
        [InlineData("BELBENEX/ZENNEDEXCreateItemLotApp/GetPoStatus", "POCode=PO0001&PORow=1")]
        [InlineData("BELBENEX/ZENNEDEXCreateItemLotApp/GetInvBatchCardControl", "InvCode=A001&BatchCode=B1&PRODUCTDATE=2024-01-01")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }

        [Fact]
        public void Asking_the_ERP_how_many_barcodes_a_PO_line_allows_returns_its_answer()
        {
            // The asserted Data of 47 equals Quantity minus CreatedQty, plus RefuseLotQty and
            // BackLotQty, less qc: 100 - 60 + 5 + 2 - 0.
            JToken reply = Web.Post(Web.SignedIn(), "BELBENEX/ZENNEDEXCreateItemLotApp/GetQiSetNum",
                "keyValue={\"POCode\":\"PO0001\",\"Sequence\":\"1\",\"WorkPoint\":\"01\",\"Quantity\":100.0,\"CreatedQty\":60.0,\"RefuseLotQty\":5.0,\"BackLotQty\":2.0,\"qc\":0.0}",
                HttpStatusCode.OK);
            Assert.Equal("{\"Message\":\"\",\"Data\":47}", reply.ToString(Formatting.None));
        }

        [Fact]
        public void A_PO_line_the_ERP_refuses_returns_the_ERP_message()
        {
            // Quantity and the other counts are left out. The expected reply carries a message
            // naming the missing field with Data at 0, and the call still expects
            // HttpStatusCode.OK.
            JToken reply = Web.Post(Web.SignedIn(), "BELBENEX/ZENNEDEXCreateItemLotApp/GetQiSetNum",
                "keyValue={\"POCode\":\"PO0001\",\"Sequence\":\"1\",\"WorkPoint\":\"01\"}", HttpStatusCode.OK);
            Assert.Equal("{\"Message\":\"missing field Quantity\",\"Data\":0}", reply.ToString(Formatting.None));
        }
    }
}
