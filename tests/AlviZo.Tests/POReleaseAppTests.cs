/*
 * Posts each purchase-order release route once through Web.ReachesDatabase.
 */
using Xunit;

namespace AlviZo.Tests
{
    public class POReleaseAppTests
    {
        /// <summary>
        /// SubmitPoRelease and CeanlSubmitForm send comma-ended lists of order codes and work
        /// points. CheckIsAgaion passes two order codes in CartonNo and two values in PORow.
        /// SaveRemark sends a JSON array of remarks together with a Type field.
        /// </summary>
        [Theory]
        [InlineData("POReleaseApp/GetGridJson", "queryJson={\"ExtensionID\":\"\",\"POCode\":\"PO1\",\"BeginDate\":\"\",\"EndDate\":\"\",\"VenCode\":\"\",\"VenName\":\"\",\"CreatePerson\":\"\",\"EATTRIBUTE12\":\"\",\"InvCode\":\"\",\"InvName\":\"\",\"ReleaseState\":\"0\",\"U8Status\":\"1\"}&rows=20&page=1&sidx=POCode&sord=asc")]
        [InlineData("POReleaseApp/SubmitPoRelease", "queryJson=PO1,PO2,&WorkPoint=1001,")]
        [InlineData("POReleaseApp/CeanlSubmitForm", "queryJson=PO1,PO2,&WorkPoint=1001,")]
        [InlineData("POReleaseApp/SendEmailByWH", "Code=OO1&Type=委外采购")]
        [InlineData("POReleaseApp/GetPOListGridJson", "queryJson={\"ORDERNO\":\"\",\"POCode\":\"PO1\",\"BeginDate\":\"\",\"EndDate\":\"\",\"VenCode\":\"\",\"VenName\":\"\",\"CreatePerson\":\"\",\"InvCode\":\"\",\"ReleaseState\":\"1\"}&rows=20&page=1&sidx=POCode&sord=asc")]
        [InlineData("POReleaseApp/CheckIsAgaion", "CartonNo=PO1,PO2&PORow=1001,1001")]
        [InlineData("POReleaseApp/SelectColumnName", "BeginTime=2026-01-01&EndTime=2026-12-31")]
        [InlineData("POReleaseApp/SaveRemark", "keyValue=[{\"Remark\":\"urgent\",\"ID\":\"1\"}]&Type=1")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
