/*
 * Posts each route of this carton-number controller once through Web.ReachesDatabase, with filters
 * in queryJson and paging fields only on the grid routes.
 */
using Xunit;

namespace AlviZo.Tests
{
    public class DXCartonNoManageAppTests
    {
        /// <summary>
        /// CheckCartonNo passes JsonData as a quoted, comma-joined id list rather than JSON, next
        /// to the carton number and work point.
        /// </summary>
        [Theory]
        [InlineData("DXCartonNoManageApp/GetSubGridJson", "CartonNo=C001&queryJson={}&rows=20&page=1&sidx=LotNo&sord=asc")]
        [InlineData("DXCartonNoManageApp/GetSubGridJson_Add", "queryJson={\"CartonNo\":\"C001\",\"InvCode\":\"\",\"InvName\":\"\",\"VenCode\":\"\",\"LotNo\":\"\"}&rows=20&page=1")]
        [InlineData("DXCartonNoManageApp/CreateItemLotNo", "POCode=PO1&PORow=1&keyValue={\"createPageCount\":\"1\",\"minPackQty\":\"1\",\"thisCreateQty\":\"1\",\"VendorLot\":\"V1\"}")]
        [InlineData("DXCartonNoManageApp/GetCartonNoByPerson", "VenCode=V001&WorkPoint=1001")]
        [InlineData("DXCartonNoManageApp/CheckCartonNo", "JsonData='1','2'&CartonNo=C001&WorkPoint=1001")]
        [InlineData("DXCartonNoManageApp/DeleteCartonNo", "keyValue='C001'&WorkPoint=1001")]
        [InlineData("DXCartonNoManageApp/CheckIsAll", "CartonNo=C001")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
