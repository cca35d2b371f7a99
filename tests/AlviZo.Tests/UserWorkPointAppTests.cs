/*
 * Checks the user's work-point lookup twice, each time expecting it to reach its database call.
 */
using Xunit;

namespace AlviZo.Tests
{
    public class UserWorkPointAppTests
    {
        [Fact]
        public void Work_points_of_the_user_reach_the_database()
        {
            Web.ReachesDatabase("UserWorkPointApp/GetWorkPoint", "queryJson={\"WorkPointCode\":\"10\"}");
            // a query without WorkPointCode lists every work point
            Web.ReachesDatabase("UserWorkPointApp/GetWorkPoint", "queryJson={}");
        }
    }
}
