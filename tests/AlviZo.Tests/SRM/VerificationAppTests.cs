/*
 * Checks that the certificate-check jobs reach their database call; the grid's status filter is a
 * comma list of two states.
 */
using Xunit;

namespace AlviZo.Tests.SRM
{
    public class VerificationAppTests
    {
        /// <summary>
        /// CancelAudit gets every field wrapped in single quotes, which Fields passes on unchanged.
        /// </summary>
        [Theory]
        [InlineData("SRM/VerificationApp/GetGridJson", "queryJson={\"CERTIFICATETYPENAME\":\"\",\"CERTIFICATEITEMNAME\":\"\",\"VENDORCODE\":\"V001\",\"VENDORCODEName\":\"\",\"TimeFrom\":\"\",\"TimeTo\":\"\",\"status\":\"PurchasingPass,Pass\"}&rows=20&page=1&sidx=VENDORCODE&sord=asc")]
        [InlineData("SRM/VerificationApp/Audit", "keyValue=[{\"ID\":\"C1\",\"WorkPoint\":\"1001\",\"VenType\":\"1\",\"Supplierlevel\":\"A\"}]")]
        [InlineData("SRM/VerificationApp/CancelAudit", "keyValue='C1'&WorkPoint='1001'&VENDORCODE='V001'&Type='1'&Remark='Expired'")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
