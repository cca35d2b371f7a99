/*
 * Checks that the supplier-side bid jobs reach their database call. Both save cases post a details
 * object whose arrayShellFabricDetail is an empty JSON array held as a string.
 */
using Xunit;

namespace AlviZo.Tests.SRM
{
    public class BicDoc_SellerAppTests
    {
        /// <summary>
        /// The form is split on '&amp;' and then on the first '=' only, so JSON values may contain
        /// '=' but not '&amp;', and a repeated key would make the dictionary build throw.
        /// </summary>
        [Theory]
        [InlineData("SRM/BicDoc_SellerApp/GetGridJson", "queryJson={\"BidCode\":\"B1\",\"TimeFrom\":\"2024-01-01\",\"TimeTo\":\"2024-12-31\",\"BidStatus\":\"1\"}&rows=20&page=1&sidx=BidCode&sord=asc")]
        [InlineData("SRM/BicDoc_SellerApp/GetListGridJsonTOZ", "BidCode=B1&rows=20&page=1&sidx=InvCode&sord=asc")]
        [InlineData("SRM/BicDoc_SellerApp/GetLANTAVIABidDocInfoSum", "BidCode=B1&WorkPoint=1001&Status=已投标")]
        [InlineData("SRM/BicDoc_SellerApp/SearchBidDocBDInfoByBidCode", "BidCode=B1&rows=20&page=1&sidx=RowNo&sord=asc")]
        [InlineData("SRM/BicDoc_SellerApp/SaveForm", "details={\"arrayShellFabricDetail\":\"[]\",\"IsDid\":false,\"WorkPoint\":\"1001\"}")]
        [InlineData("SRM/BicDoc_SellerApp/SaveFormZB", "details={\"arrayShellFabricDetail\":\"[]\"}")]
        [InlineData("SRM/BicDoc_SellerApp/UpLoadFile", "FilePath=a.pdf;&FileName=a.pdf&BidCode=B1")]
        // asks the OA stand-in for a token before its database call
        [InlineData("SRM/BicDoc_SellerApp/SellerSubmitOARejict", "BidCode=B1&WorkPoint=1001")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
