/*
 * Checks that three price-article jobs reach their database call.
 */
using Xunit;

namespace AlviZo.Tests.SRM
{
    public class PriceArticleAppTests
    {
        /// <summary>
        /// Fields keeps a key with nothing after '=' as an empty string, so queryJson and the blank
        /// export filters are sent as empty values rather than dropped.
        /// </summary>
        [Theory]
        [InlineData("SRM/PriceArticleApp/GetGridPurchug", "queryJson=&rows=20&page=1")]
        [InlineData("SRM/PriceArticleApp/CheckSTNO_ItemCode", "JsonData='1','2'&PURCHUG=P1&PURCHUGName=N")]
        [InlineData("SRM/PriceArticleApp/GetPOListExport", "PURCHUG=&InvType=&PURCHUGCODE=&ITEMCODE=A001&ITEMName=&INVSTD=&VENCode=&VENName=&CREATETIME=")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
