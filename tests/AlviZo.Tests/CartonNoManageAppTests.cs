/*
 * Posts each carton-number route once through Web.ReachesDatabase. The save and update routes send
 * a list of container objects whose Detail is escaped JSON text, so the literal doubles the
 * backslashes before each inner quote.
 */
using Xunit;

namespace AlviZo.Tests
{
    public class CartonNoManageAppTests
    {
        /// <summary>
        /// The update case empties Detail. GetSubGridJson_Add quotes its WorkPoint, DeleteCartonNo
        /// quotes both key and WorkPoint, and CheckIsAll takes only the carton number.
        /// </summary>
        [Theory]
        [InlineData("CartonNoManageApp/GetGridJson", "queryJson={\"Type\":\"1\",\"CartonNo\":\"\",\"VenCode\":\"\",\"VenName\":\"\",\"InvCode\":\"\",\"TimeFrom\":\"\",\"TimeTo\":\"\"}&rows=20&page=1&sidx=ContainerCode&sord=asc")]
        [InlineData("CartonNoManageApp/GetSubGridJson_Add", "queryJson={\"CartonNo\":\"C001\",\"Type\":\"1\"}&WorkPoint='1001'&rows=20&page=1&sidx=LotNo&sord=asc")]
        [InlineData("CartonNoManageApp/CreateItemLotNo", "POCode=PO1&PORow=1&keyValue={\"createPageCount\":\"1\",\"minPackQty\":\"1\",\"thisCreateQty\":\"1\",\"VendorLot\":\"V1\"}")]
        [InlineData("CartonNoManageApp/GetCartonNo", "WorkPoint=1001")]
        [InlineData("CartonNoManageApp/SaveLANTAVIAContainerForBox", "ICSASN=[{\"ContainerCode\":\"C001\",\"WorkPoint\":\"1001\",\"VenCode\":\"V001\",\"Type\":\"1\",\"Detail\":\"[{\\\"LotNo\\\":\\\"L1\\\"}]\"}]")]
        // every lot taken out of the box
        [InlineData("CartonNoManageApp/UpdateLANTAVIAContainerForBox", "ICSASN=[{\"ID\":\"1\",\"WorkPoint\":\"1001\",\"Detail\":\"[]\"}]")]
        [InlineData("CartonNoManageApp/DeleteCartonNo", "keyValue='C001'&WorkPoint='1001'")]
        [InlineData("CartonNoManageApp/CheckIsAll", "CartonNo=C001")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
