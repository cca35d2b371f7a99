/*
 * Posts each invoice route once through Web.ReachesDatabase. Document numbers travel as bracketed
 * lists of single-quoted codes, and the quoting and list shape vary from route to route.
 */
using Xunit;

namespace AlviZo.Tests
{
    public class InvoiceManageAppTests
    {
        /// <summary>
        /// UpdatePaperNo ends its list with a trailing comma and quotes WorkPoint and dVouDate.
        /// Bookkeeping takes a bare PaperNo, while Bookkeeping2 takes a bracketed PaperNo list and
        /// work point 01.
        /// </summary>
        [Theory]
        [InlineData("InvoiceManageApp/GetGridJson", "queryJson={\"DocNo\":\"BI\",\"SupplierCode\":\"\",\"SupplierName\":\"\",\"TimeFrom\":\"\",\"TimeTo\":\"\",\"PoCode\":\"\",\"CACOde\":\"\",\"InvCode\":\"\",\"InvName\":\"\"}&rows=20&page=1&sidx=DocNo&sord=asc")]
        [InlineData("InvoiceManageApp/GetSubGridJson", "ID=BI0012600001&WorkPoint=1001&rows=20&page=1&sidx=InvCode&sord=asc")]
        [InlineData("InvoiceManageApp/GetDocNo", "InvoiceType=01&WorkPoint=1001&Vendor=V001")]
        [InlineData("InvoiceManageApp/UpdatePaperNo", "keyValue=['BI0012600001',]&PaperNo=P001&WorkPoint='1001'&dVouDate='2026-12-01'")]
        [InlineData("InvoiceManageApp/UpDateByDocNo", "keyValue=['BI0012600001','BI0012600002']&Status=1&WorkPoint='1001'")]
        [InlineData("InvoiceManageApp/Bookkeeping", "keyValue=['BI0012600001']&PaperNo=P001&WorkPoint=1001")]
        [InlineData("InvoiceManageApp/Bookkeeping2", "keyValue=['BI0012600001']&PaperNo=['P001']&WorkPoint='01'")]
        [InlineData("InvoiceManageApp/UpLoadFile", "PoCode=BI0012600001&FileName=invoice.pdf&FilePath=File/invoice.pdf&WorkPoint=1001")]
        [InlineData("InvoiceManageApp/GetASNListGridJson", "queryJson={\"STNO\":\"\",\"VenCode\":\"V001\",\"VenName\":\"\",\"BeginDate\":\"\",\"EndDate\":\"\",\"VenderLotNO\":\"\",\"IsReceive\":\"1\"}&rows=20&page=1&sidx=STNO&sord=asc")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
