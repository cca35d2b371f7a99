/*
 * Posts each purchase-order maintenance route once through Web.ReachesDatabase, and the submit
 * routes carry a JSON array of order lines.
 */
using Xunit;

namespace AlviZo.Tests
{
    public class POMaintenanceAppTests
    {
        /// <summary>
        /// SubmitPoMaintenanceByYL sends the same line as SubmitPoMaintenance plus an EATTRIBUTE9
        /// note. SubmitFormByBatch takes a quoted, comma-ended list of order-and-row codes with one
        /// arrival date.
        /// </summary>
        [Theory]
        [InlineData("POMaintenanceApp/GetGridJson", "queryJson={\"ORDERNO\":\"\",\"POCode\":\"PO1\",\"BeginDate\":\"\",\"EndDate\":\"\",\"VenCode\":\"\",\"VenName\":\"\",\"EATTRIBUTE12\":\"\",\"InvCode\":\"\",\"InvName\":\"\",\"POStatus\":\"2\"}&rows=20&page=1&sidx=POCode&sord=asc")]
        [InlineData("POMaintenanceApp/SubmitPoMaintenance", "queryJson=[{\"ID\":\"1\",\"WorkPoint\":\"1001\",\"POCode\":\"PO1\",\"PORow\":\"1\",\"ArriveDate\":\"2026-12-20\",\"DeliveryDate\":\"2026-12-18\",\"IsNew\":\"0\"}]")]
        [InlineData("POMaintenanceApp/SubmitPoMaintenanceByYL", "queryJson=[{\"ID\":\"1\",\"WorkPoint\":\"1001\",\"POCode\":\"PO1\",\"PORow\":\"1\",\"ArriveDate\":\"2026-12-20\",\"DeliveryDate\":\"2026-12-18\",\"IsNew\":\"0\",\"EATTRIBUTE9\":\"note\"}]")]
        [InlineData("POMaintenanceApp/SubmitFormByBatch", "POCodeRow='PO11','PO12',&ArriveDate=2026-12-20")]
        [InlineData("POMaintenanceApp/GetFileInfo", "POCode=PO1&Sequence=1&rows=20&page=1&sidx=ID&sord=asc")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
