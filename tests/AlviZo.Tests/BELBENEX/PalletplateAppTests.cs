/*
 * Posts each pallet route once through Web.ReachesDatabase, with paging fields on the routes that
 * return a grid.
 */
using Xunit;

namespace AlviZo.Tests.BELBENEX
{
    public class PalletplateAppTests
    {
        /// <summary>
        /// SaveLANTAVIAContainerForPalletplate sends Detail as a real JSON array of cartons rather
        /// than as escaped text, and DeleteContainer quotes its key.
        /// </summary>
        [Theory]
        [InlineData("BELBENEX/PalletplateApp/GetSubGridJson", "ContainerID=1&rows=20&page=1")]
        [InlineData("BELBENEX/PalletplateApp/GetContainerForBox", "invcode=A001&Code=C1&LotNo=L1&VenCode=V001&WorkPoint=1001&Type=1&rows=20&page=1")]
        [InlineData("BELBENEX/PalletplateApp/GetContainerCode", "RoleEnCode=admin&WorkPoint=1001")]
        [InlineData("BELBENEX/PalletplateApp/SaveLANTAVIAContainerForPalletplate", "ICSASN=[{\"ContainerCode\":\"P1\",\"WorkPoint\":\"1001\",\"VenCode\":\"V001\",\"Type\":\"1\",\"Detail\":[{\"CartonNo\":\"C1\"}]}]")]
        [InlineData("BELBENEX/PalletplateApp/DeleteContainer", "keyValue='1'&WorkPoint=1001")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
