/*
 * Revokes one purchase transaction line, given as a keyValue JSON object, and expects the job to
 * reach its database call.
 */
using Xunit;

namespace AlviZo.Tests.WMS
{
    public class RevokeBusinessAppTests
    {
        [Fact]
        public void Revoking_a_transaction_reaches_the_database()
        {
            Web.ReachesDatabase("WMS/RevokeBusinessApp/RevocationPurchase", "keyValue={\"Quantity\":\"1\",\"LotNo\":\"L1\",\"TransCode\":\"T1\",\"TransSequence\":\"1\",\"ID\":\"1\"}");
        }
    }
}
