/*
 * Posts one purchasing organisation, with Flag as a JSON number, and expects the job to reach its
 * database call.
 */
using Xunit;

namespace AlviZo.Tests.SRM
{
    public class PurchugAppTests
    {
        [Fact]
        public void Saving_a_purchasing_organisation_reaches_the_database()
        {
            Web.ReachesDatabase("SRM/PurchugApp/SubmitPURCHUGCODE", "queryJson=[{\"PURCHUGCODE\":\"P1\",\"PURCHUGNAME\":\"N\",\"WorkPoint\":\"1001\",\"Flag\":0}]");
        }
    }
}
