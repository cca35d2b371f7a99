/*
 * Lists receipt lines for one order, with every other filter empty, and expects the job to reach
 * its database call.
 */
using Xunit;

namespace AlviZo.Tests.SRM
{
    public class RCVListAppTests
    {
        [Fact]
        public void Listing_receipt_lines_reaches_the_database()
        {
            Web.ReachesDatabase("SRM/RCVListApp/GetRcvLineSubGridJson",
                "queryJson={\"cPOID\":\"PO0001\",\"cCode\":\"\",\"PurOper\":\"\",\"Code\":\"\",\"BeginDate\":\"\",\"EndDate\":\"\",\"IsReceive\":\"\",\"VenName\":\"\",\"ReleaseState\":\"\"}&rows=20&page=1&sidx=cCode&sord=asc");
        }
    }
}
