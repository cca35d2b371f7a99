/*
 * Posts one column setting as a keyValue JSON object and expects the job to reach its database
 * call.
 */
using Xunit;

namespace AlviZo.Tests.SRM
{
    public class ColumnEnableTests
    {
        [Fact]
        public void Column_settings_reach_the_database()
        {
            Web.ReachesDatabase("SRM/ColumnEnable/InsertLANTAVIAColumnEnable", "keyValue={\"TableCode\":\"T\",\"ColumnCode\":\"C\",\"Code\":\"1\",\"Name\":\"N\",\"Enable\":\"1\"}");
        }
    }
}
