/*
 * Posts each seller-side bidding route once through Web.ReachesDatabase. Grid routes carry paging
 * fields. The save routes pass a details JSON whose arrayShellFabricDetail is itself a JSON string
 * holding an empty array.
 */
using Xunit;

namespace AlviZo.Tests.ALLARIX
{
    public class PNBicDoc_SellerAppTests
    {
        /// <summary>
        /// GetSubGridJson takes a comma-separated WorkPoint list. SaveForm sends IsDid as a JSON
        /// boolean, while SaveFormZB sends nothing but the empty detail array.
        /// </summary>
        [Theory]
        [InlineData("ALLARIX/PNBicDoc_SellerApp/GetSubGridJson", "queryJson=B1&WorkPoint=1001,1002&rows=20&page=1&sidx=RowNo&sord=asc")]
        [InlineData("ALLARIX/PNBicDoc_SellerApp/GetListGridJsonTOZ", "BidCode=B1&rows=20&page=1&sidx=InvCode&sord=asc")]
        [InlineData("ALLARIX/PNBicDoc_SellerApp/GetLANTAVIABidDocInfoSum", "BidCode=B1&WorkPoint=1001&Status=已投标")]
        [InlineData("ALLARIX/PNBicDoc_SellerApp/SearchBidDocBDInfoByBidCode", "BidCode=B1&rows=20&page=1&sidx=RowNo&sord=asc")]
        [InlineData("ALLARIX/PNBicDoc_SellerApp/SaveForm", "details={\"arrayShellFabricDetail\":\"[]\",\"IsDid\":false,\"WorkPoint\":\"1001\"}")]
        [InlineData("ALLARIX/PNBicDoc_SellerApp/SaveFormZB", "details={\"arrayShellFabricDetail\":\"[]\"}")]
        [InlineData("ALLARIX/PNBicDoc_SellerApp/UpLoadFile", "FilePath=a.pdf;&FileName=a.pdf&BidCode=B1")]
        // asks the OA stand-in for a token before its database call
        [InlineData("ALLARIX/PNBicDoc_SellerApp/SellerSubmitOARejict", "BidCode=B1&WorkPoint=1001")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
