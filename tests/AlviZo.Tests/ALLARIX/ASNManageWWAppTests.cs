/*
 * Repeats the seventeen ASNManageApp cases, with identical fields, against ASNManageWWApp, which
 * ServiceHandler resolves to AlviZo.Application.ALLARIX.ASNManageWWApp. It adds GetWWICSASNCode
 * for eighteen cases in all, each passed to Web.ReachesDatabase as a route and a field string.
 */
using Xunit;

namespace AlviZo.Tests.ALLARIX
{
    public class ASNManageWWAppTests
    {
        /// <summary>
        /// ServiceHandler binds by parameter type: a string parameter receives text such as
        /// keyValue=['DN1','DN2'] or WorkPoint=['1001'] verbatim, while other non-primitive types
        /// are parsed as JSON. rows and page are read with int.TryParse, so a non-numeric value
        /// becomes 0; with page=1 and rows=20, FindTablePage reads rowNum 1 to 20.
        /// </summary>
        [Theory]
        [InlineData("ALLARIX/ASNManageWWApp/GetGridJson", "queryJson={\"STNO\":\"DN1\",\"VenCode\":\"\",\"VenName\":\"\",\"InvName\":\"\",\"InvCode\":\"\",\"TimeFrom\":\"\",\"TimeTo\":\"\",\"PoCode\":\"\",\"ReleaseState\":\"1\"}&rows=20&page=1&sidx=ASNCode&sord=asc")]
        [InlineData("ALLARIX/ASNManageWWApp/GetSubGridJson", "CartonNo=C001&queryJson='1','2'&rows=20&page=1&sidx=ID&sord=asc")]
        [InlineData("ALLARIX/ASNManageWWApp/CreateItemLotNo", "POCode=PO1&PORow=1&keyValue={\"createPageCount\":\"1\",\"minPackQty\":\"1\",\"thisCreateQty\":\"1\",\"VendorLot\":\"V1\"}")]
        [InlineData("ALLARIX/ASNManageWWApp/GetSerialCode", "workPointCode=1001&tbName=ICSASN&colName=STNO&Pre=DNV001&numLen=5")]
        [InlineData("ALLARIX/ASNManageWWApp/GetInfoBySelectItemCode", "queryJson={\"InvCode\":\"A001\",\"InvName\":\"\",\"OrderNo\":\"\",\"TransNo\":\"\",\"TransLine\":\"\",\"VenCode\":\"V001\",\"WorkPoint\":\"1001\"}&rows=20&page=1&sidx=POCode&sord=asc")]
        [InlineData("ALLARIX/ASNManageWWApp/SaveICSASNAndDetail", "ICSASN=[{\"ASNCode\":\"DN1\",\"VenCode\":\"V001\",\"WorkPoint\":\"1001\",\"EATTRIBUTE1\":\"\",\"Detail\":[{\"Sequences\":\"1\",\"Code\":\"PO1\",\"Sequence\":\"1\",\"InvCode\":\"A001\",\"Quantity\":\"1\",\"Amount\":\"1\"}]}]&WorkPoint=1001")]
        // every detail line removed: the notice's lines are all deleted
        [InlineData("ALLARIX/ASNManageWWApp/UpdateICSASNAndDetail", "ICSASN=[{\"ASNCode\":\"DN1\",\"WorkPoint\":\"1001\",\"Detail\":\"[]\"}]")]
        [InlineData("ALLARIX/ASNManageWWApp/UpDateBySTNODH", "keyValue=[{\"EATTRIBUTE1\":\"R1\",\"objArr\":\"DN1\",\"WorkPoint\":\"1001\"}]")]
        [InlineData("ALLARIX/ASNManageWWApp/DeleteSTNO", "keyValue=['DN1','DN2']&WorkPoint=1001&EATTRIBUTE1=R1")]
        [InlineData("ALLARIX/ASNManageWWApp/UpDateBySTNO", "keyValue=['DN1','DN2']&Status=1&WorkPoint=['1001']")]
        [InlineData("ALLARIX/ASNManageWWApp/GetCartonGridJson", "queryJson={\"Type\":\"ContainerType01\",\"CartonNo\":\"C001\",\"VenCode\":\"\"}&WorkPoint=1001&rows=20&page=1&sidx=ContainerCode&sord=asc")]
        [InlineData("ALLARIX/ASNManageWWApp/GetASNListGridJson", "queryJson={\"STNO\":\"DN1\",\"VenCode\":\"\",\"VenName\":\"\",\"BeginDate\":\"\",\"EndDate\":\"\",\"VenderLotNO\":\"\",\"IsReceive\":\"1\"}&rows=20&page=1&sidx=ASNCode&sord=asc")]
        [InlineData("ALLARIX/ASNManageWWApp/CheckIsAll", "STNO=DN1&WorkPoint=1001")]
        [InlineData("ALLARIX/ASNManageWWApp/GetLoadShowForColumnByASN", "WorkPoint=1001")]
        [InlineData("ALLARIX/ASNManageWWApp/UpdateBackRemark", "STNO=DN1&ReturnRemark=R1&WorkPoint=1001")]
        [InlineData("ALLARIX/ASNManageWWApp/GetGridJsonUpload", "queryJson={}&STNO=DN1&WorkPoint=1001&rows=20&page=1&sidx=InvCode&sord=asc")]
        [InlineData("ALLARIX/ASNManageWWApp/GetVendor", "")]
        [InlineData("ALLARIX/ASNManageWWApp/GetWWICSASNCode", "RoleEnCode=V001&WorkPoint=1001")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
