/*
 * Covers the advance-shipping-notice routes, where each case is a route path and a url-encoded
 * form handed to Web.ReachesDatabase. Filters arrive as a queryJson object, in most cases with
 * every key present and empty. Paging arrives as rows, page, sidx and sord, and notice keys as
 * single-quoted codes.
 */
using Xunit;

namespace AlviZo.Tests
{
    public class ASNManageAppTests
    {
        /// <summary>
        /// In SaveICSASNAndDetail, each notice object carries Detail as JSON text inside JSON text,
        /// so the C# literal escapes its inner quotes twice. DeleteSTNO passes an empty
        /// EATTRIBUTE1, UpDateBySTNO quotes its WorkPoint, GetGridJsonUpload sends an empty
        /// queryJson object, and GetVendor posts no fields at all.
        /// </summary>
        [Theory]
        [InlineData("ASNManageApp/GetGridJson", "queryJson={\"STNO\":\"\",\"VenCode\":\"\",\"VenName\":\"\",\"TimeFrom\":\"\",\"TimeTo\":\"\",\"InvCode\":\"\",\"PoCode\":\"\",\"MUSERName\":\"\",\"ReleaseState\":\"\"}&rows=20&page=1&sidx=ASNCode&sord=asc")]
        [InlineData("ASNManageApp/GetSubGridJson", "STNO=DN001&WorkPoint=1001&rows=20&page=1&sidx=LotNo&sord=asc")]
        [InlineData("ASNManageApp/CreateItemLotNo", "POCode=PO1&PORow=1&keyValue={\"createPageCount\":\"1\",\"minPackQty\":\"1\",\"thisCreateQty\":\"1\",\"VendorLot\":\"V1\"}")]
        [InlineData("ASNManageApp/GetSTNO", "WorkPoint=1001")]
        [InlineData("ASNManageApp/GetInfoBySelectItemCode", "queryJson={\"InvCode\":\"\",\"InvName\":\"\",\"OrderNo\":\"\",\"TransNo\":\"\",\"TransLine\":\"\",\"VenCode\":\"\"}&WorkPoint=1001&rows=20&page=1&sidx=LotNO&sord=asc")]
        [InlineData("ASNManageApp/SaveICSASNAndDetail", "ICSASN=[{\"ASNCode\":\"DN001\",\"VenCode\":\"V001\",\"WorkPoint\":\"1001\",\"EATTRIBUTE1\":\"\",\"Detail\":\"[{\\\"POCode\\\":\\\"PO1\\\",\\\"Sequence\\\":\\\"1\\\",\\\"LotNo\\\":\\\"L1\\\",\\\"Quantity\\\":\\\"1\\\",\\\"Amount\\\":\\\"1\\\"}]\"}]&WorkPoint=1001")]
        // every detail line removed: the notice's lines are all deleted
        [InlineData("ASNManageApp/UpdateICSASNAndDetail", "ICSASN=[{\"ASNCode\":\"DN001\",\"WorkPoint\":\"1001\",\"Detail\":\"[]\"}]")]
        [InlineData("ASNManageApp/UpDateBySTNODH", "keyValue=[{\"EATTRIBUTE1\":\"1\",\"objArr\":\"DN001\",\"WorkPoint\":\"1001\"}]")]
        [InlineData("ASNManageApp/DeleteSTNO", "keyValue='DN001'&WorkPoint=1001&EATTRIBUTE1=")]
        [InlineData("ASNManageApp/UpDateBySTNO", "keyValue='DN001'&Status=1&WorkPoint='1001'")]
        [InlineData("ASNManageApp/GetCartonGridJson", "queryJson={\"Type\":\"\",\"CartonNo\":\"\",\"VenCode\":\"\"}&WorkPoint=1001&rows=20&page=1&sidx=ContainerCode&sord=asc")]
        [InlineData("ASNManageApp/GetASNListGridJson", "queryJson={\"STNO\":\"\",\"VenCode\":\"\",\"VenName\":\"\",\"BeginDate\":\"\",\"EndDate\":\"\",\"VenderLotNO\":\"\",\"IsReceive\":\"\"}&rows=20&page=1&sidx=ASNCode&sord=asc")]
        [InlineData("ASNManageApp/CheckIsAll", "STNO=DN001&WorkPoint=1001")]
        [InlineData("ASNManageApp/GetLoadShowForColumnByASN", "WorkPoint=1001")]
        [InlineData("ASNManageApp/UpdateBackRemark", "STNO=DN001&ReturnRemark=R1&WorkPoint=1001")]
        [InlineData("ASNManageApp/GetGridJsonUpload", "queryJson={}&STNO=DN001&WorkPoint=1001&rows=20&page=1&sidx=InvCode&sord=asc")]
        [InlineData("ASNManageApp/GetVendor", "")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
