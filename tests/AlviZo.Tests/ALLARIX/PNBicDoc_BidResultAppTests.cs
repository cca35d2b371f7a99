/*
 * Each case posts one form to a bid-result route and passes the route and its url-encoded fields
 * to Web.ReachesDatabase, which decides pass or fail. The query routes take a queryJson filter
 * plus rows, page, sidx and sord paging fields. The others take plain key-value pairs such as
 * BidCode and WorkPoint.
 */
using Xunit;

namespace AlviZo.Tests.ALLARIX
{
    public class PNBicDoc_BidResultAppTests
    {
        [Theory]
        [InlineData("ALLARIX/PNBicDoc_BidResultApp/GetGrid", "queryJson={\"BidCode\":\"B1\",\"BeginDate\":\"2024-01-01\",\"EndDate\":\"2024-12-31\"}&rows=20&page=1&sidx=BidCode&sord=asc")]
        [InlineData("ALLARIX/PNBicDoc_BidResultApp/GetGridCourse", "queryJson={\"BidCode\":\"B1\",\"StarTime\":\"2024-01-01\",\"EndTime\":\"2024-12-31\",\"selShow\":\"3\"}&rows=20&page=1&sidx=BidCode&sord=asc")]
        [InlineData("ALLARIX/PNBicDoc_BidResultApp/BidResultINVENTORY", "BidCode=B1&WorkPoint=1001&rows=20&page=1&sidx=RowNo&sord=asc")]
        [InlineData("ALLARIX/PNBicDoc_BidResultApp/BidCourseHistoryInfoCahrs", "BidCode=B1&WorkPoint=1001&ID=D1&InvCode=A001")]
        [InlineData("ALLARIX/PNBicDoc_BidResultApp/GetASNListExport", "BidCode=B1&BeginDate=2024-01-01&EndDate=2024-12-31&selShow=2")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
