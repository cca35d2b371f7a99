/*
 * Checks that the supplier-performance jobs reach their database call, and that an Excel score
 * import does the same.
 */
using System.Linq;
using Xunit;

namespace AlviZo.Tests.SRM
{
    public class PerFormanceAppTests
    {
        /// <summary>
        /// PERFPublish takes json as a bare comma-separated list of codes, not as JSON.
        /// </summary>
        [Theory]
        [InlineData("SRM/PerFormanceApp/GetGridJson", "queryJson={\"WorkPoint\":\"1001\",\"MITEMCODE\":\"\",\"MITEMNAME\":\"\"}&rows=20&page=1&sidx=MITEMCODE&sord=asc")]
        [InlineData("SRM/PerFormanceApp/GetPerFormanceTarget", "queryJson={\"NORMALTARGETCATEGORY\":\"\",\"BeginDate\":\"2024-01-01\",\"EndDate\":\"\"}&rows=20&page=1&sidx=EffDate&sord=asc")]
        [InlineData("SRM/PerFormanceApp/GetPerFormanceMarkGrid", "queryJson={\"BeginDate\":\"\",\"EndDate\":\"\",\"WorkPoint\":\"1001\",\"VenCode\":\"V001\",\"VenName\":\"\",\"ADDITION1\":\"\",\"ADDITION2\":\"\"}&rows=20&page=1&sidx=VENDORCODE&sord=asc")]
        [InlineData("SRM/PerFormanceApp/SavePerFormance", "queryJson=[{\"ID\":\"1\",\"BeginDate\":\"2024-01-01\",\"EndDate\":\"2024-01-31\",\"SCORE\":\"90\"}]")]
        [InlineData("SRM/PerFormanceApp/PERFPublish", "json=PERF20240101001,PERF20240101002")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }

        [Fact]
        public void Importing_scores_from_Excel_reaches_the_database()
        {
            // The header holds fourteen column names. The Select below gives "1" for each, so both
            // arrays have the same length, as Workbook needs.
            string[] header = { "供应商编码", "供应商名称", "评语", "考核类别", "考核类别名称", "分值", "总分", "打分年", "打分月", "组织", "采购组织", "打分人", "打分日期", "备注" };
            // With no form fields, only the workbook goes out, under the name
            // SRM_PerFormanceApp_SetData_PR.xlsx that ImportReachesDatabase builds from the path.
            Web.ImportReachesDatabase("SRM/PerFormanceApp/SetData_PR", "", header, header.Select(h => "1").ToArray());
        }
    }
}
