/*
 * Expects the item-name lookup for one item code to reach its database call.
 */
using Xunit;

namespace AlviZo.Tests.SRM
{
    public class TakeEffAppTests
    {
        [Fact]
        public void Drop_downs_reach_the_database()
        {
            Web.ReachesDatabase("SRM/TakeEffApp/GetInvNameType", "InvCode=A001");
        }
    }
}
