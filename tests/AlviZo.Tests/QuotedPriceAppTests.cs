/*
 * Posts each quotation route once through Web.ReachesDatabase. A separate fact uploads a one-row
 * workbook to GetLANTAVIAImport and reads the JSON reply back. SaveQuotation nests a Details array
 * directly in each quotation object, with prices and quantities as strings.
 */
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AlviZo.Tests
{
    public class QuotedPriceAppTests
    {
        [Theory]
        [InlineData("QuotedPriceApp/GetGridJson", "queryJson={\"QUOTATIONCODE\":\"\",\"RFQCODE\":\"RFQ\",\"RFQName\":\"\",\"ItemCode\":\"\",\"ItemName\":\"\",\"BeginDate\":\"\",\"EndDate\":\"\",\"StatusNew\":\"\",\"StatusPublish\":\"Publish\",\"StatusClose\":\"\",\"ReleaseState\":\"0\"}&rows=20&page=1&sidx=RFQCODE&sord=asc")]
        [InlineData("QuotedPriceApp/SelectOffer", "RFQCODE=RFQ260001&WorkPoint=1001&rows=20&page=1&sidx=ITEMCODE&sord=asc")]
        [InlineData("QuotedPriceApp/SaveQuotation", "keyValue=[{\"MEMO\":\"\",\"COMPANYCODE\":\"C01\",\"QuotationNo\":\"BJD260001001\",\"RFQCODE\":\"RFQ260001\",\"VENDORCODE\":\"V001\",\"Description\":\"\",\"WorkPoint\":\"1001\",\"GYSFile\":\"\",\"Details\":[{\"ID\":\"D1\",\"COSTDETAILSREFERCODE\":\"\",\"ITEMCODE\":\"A001\",\"INVNAME\":\"Bolt\",\"QUOBUYERPRICE\":\"\",\"QUOPRICE\":\"12.5\",\"REQUESTQUANTITY\":\"100\",\"UNIT\":\"PCS\",\"VENDORMEMO\":\"\",\"EnquiryID\":\"E1\",\"ADDITION1\":\"\"}]}]")]
        [InlineData("QuotedPriceApp/UpLoadFile", "FileName=quote.pdf&QuotationNo=BJD260001001")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }

        [Fact]
        public void Reading_an_uploaded_price_workbook_gives_its_rows()
        {
            string[] header = { "ID", "物料编码", "报价", "货期" };
            string[] values = { "D1", "A001", "12.5", "2026-12-31" };
            // Web.Workbook builds the file from the header and value arrays. It is posted in a
            // form part named file under an .xlsx file name, with no other form fields.
            HttpResponseMessage reply = Web.PostFile(Web.SignedIn(), "QuotedPriceApp/GetLANTAVIAImport", "", "file", "QuotedPrice.xlsx", Web.Workbook(header, values));
            string body = reply.Content.ReadAsStringAsync().Result;
            // The body is passed as the assert message, so a failed status shows the server's
            // reply.
            Assert.True(reply.IsSuccessStatusCode, body);
            JArray rows = JArray.Parse(body);
            Assert.Single(rows);
            for (int c = 0; c < header.Length; c++)
            {
                // Each row property is named after a header cell and must hold the value at the
                // same index as text, so 12.5 must come back as the string 12.5.
                Assert.Equal(values[c], (string)rows[0][header[c]]);
            }
        }
    }
}
