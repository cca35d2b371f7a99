/*
 * Checks that the price-inquiry jobs reach their database call, and that a spreadsheet import of
 * inquiry lines does too. The form cases cover grids, item lookups, saving inquiries and
 * quotations, and publishing.
 */
using System.Linq;
using Xunit;

namespace AlviZo.Tests.SRM
{
    public class PriceInquiryAppTests
    {
        /// <summary>
        /// Each case runs under a fresh sign-in as admin of work point 1001. The sort column sidx
        /// is passed through as given, including the non-ASCII column name for GetPriceInquiryItem,
        /// which is the same text as the import's first header.
        /// </summary>
        [Theory]
        [InlineData("SRM/PriceInquiryApp/GetGridJsonByPN", "queryJson={\"QUOTATIONCODE\":\"\",\"RFQCODE\":\"XJD001\",\"RFQName\":\"\",\"ItemCode\":\"\",\"ItemName\":\"\",\"BeginDate\":\"\",\"EndDate\":\"\",\"StatusNew\":\"\",\"StatusPublish\":\"\",\"StatusClose\":\"\",\"ReleaseState\":\"0\"}&rows=20&page=1&sidx=RFQCODE&sord=asc")]
        [InlineData("SRM/PriceInquiryApp/GetInvTabByPN", "rfqno=XJD001")]
        [InlineData("SRM/PriceInquiryApp/GetPriceInquiryItem", "invcode=A001&workpoint=1001&InvName=&sfqcode=SQD001&rows=20&page=1&sidx=物料代码&sord=asc")]
        [InlineData("SRM/PriceInquiryApp/AddRFQByPN", "details={\"arrayBidDocBD\":\"[]\",\"RFQstatus\":\"1\",\"RFQCODE\":\"XJD001\",\"RFQNAME\":\"N\",\"WorkPoint\":\"1001\",\"BEGINDATE\":\"2024-01-01\"}")]
        [InlineData("SRM/PriceInquiryApp/AddRFQByPNPurchasing", "details={\"arrayBidDocBD\":\"[]\",\"RFQCODE\":\"SQD001\",\"RFQNAME\":\"N\",\"WorkPoint\":\"1001\",\"BEGINDATE\":\"2024-01-01\"}")]
        // two quotations, the first memo holding a brace
        [InlineData("SRM/PriceInquiryApp/SaveQuotationByPN", "keyValue=[{\"MEMO\":\"a{b\",\"WorkPoint\":\"1001\",\"QuotationNo\":\"Q1\",\"RFQCODE\":\"R1\",\"VENDORCODE\":\"V001\",\"Description\":\"d\",\"GYSFile\":\"\",\"Details\":\"[]\"},{\"MEMO\":\"m\",\"WorkPoint\":\"1001\",\"QuotationNo\":\"Q2\",\"RFQCODE\":\"R1\",\"VENDORCODE\":\"V001\",\"Description\":\"d\",\"GYSFile\":\"\",\"Details\":\"[]\"}]")]
        [InlineData("SRM/PriceInquiryApp/JSPublish", "json=SQD001,SQD002")]
        [InlineData("SRM/PriceInquiryApp/SelectOfferByPN", "RFQCODE=XJD001&WorkPoint=1001&rows=20&page=1&sidx=ITEMCODE&sord=asc")]
        [InlineData("SRM/PriceInquiryApp/GetGridMaterialByPN", "ITEMCODE=A001&VenCode=V001&FPRFQCODE=XJD001&rows=20&page=1&sidx=ITEMCODE&sord=asc")]
        [InlineData("SRM/PriceInquiryApp/GetSelectBuiess", "WorkPoint=1001")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            // JSPublish, like PERFPublish, gets a bare comma list rather than JSON; the other
            // cases send JSON or plain fields.
            Web.ReachesDatabase(path, fields);
        }

        [Fact]
        public void Importing_inquiry_lines_from_Excel_reaches_the_database()
        {
            // Fifteen header names each get the value "1", so every column of the single data row
            // is filled and the arrays match in length for Workbook.
            string[] header = { "物料代码", "物料名称", "计划采购数量", "单位", "交期", "物料规格", "物料描述", "制造商编码", "制造商", "年用量", "项目信息", "物料等级", "是否为客户指定", "技术负责人", "备注" };
            // Unlike the score import, this one also sends ID, BidCode and WorkPoint as form parts
            // beside the file.
            Web.ImportReachesDatabase("SRM/PriceInquiryApp/SetData_PR", "ID=1&BidCode=SQD001&WorkPoint=1001", header, header.Select(h => "1").ToArray());
        }
    }
}
