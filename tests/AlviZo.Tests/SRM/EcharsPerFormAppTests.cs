/*
 * Checks that two performance-chart jobs reach their database call.
 */
using Xunit;

namespace AlviZo.Tests.SRM
{
    public class EcharsPerFormAppTests
    {
        /// <summary>
        /// GetPorGridJsonByLB gets vendor and item names as comma-separated lists and a period
        /// choice in radios, over a three-month date range.
        /// </summary>
        [Theory]
        [InlineData("SRM/EcharsPerFormApp/GetGridJson", "queryJson={\"POCode\":\"PO1\",\"STNO\":\"\",\"Ca\":\"\",\"CreatePerson\":\"\",\"InvDocNo\":\"\",\"BegionTime\":\"2024-01-01\",\"EndTime\":\"2024-12-31\",\"Status\":\"0\"}&rows=20&page=1&sidx=POCode&sord=asc")]
        [InlineData("SRM/EcharsPerFormApp/GetPorGridJsonByLB", "queryJson={\"radios\":\"周\",\"VenName\":\"A,B\",\"InvName\":\"A,B\",\"BegionDate\":\"2024-01-01\",\"EndDate\":\"2024-03-31\"}&rows=20&page=1&sidx=VenCode&sord=asc")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
