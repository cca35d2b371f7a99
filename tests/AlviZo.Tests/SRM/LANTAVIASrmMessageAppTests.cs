/*
 * Checks that the supplier-message jobs reach their database call. The grid takes queryJson as one
 * object, while SaveDetail takes a JSON array of messages, each with its attachment name, path and
 * URL.
 */
using Xunit;

namespace AlviZo.Tests.SRM
{
    public class LANTAVIASrmMessageAppTests
    {
        [Theory]
        [InlineData("SRM/LANTAVIASrmMessageApp/GetGridJson", "queryJson={\"MESSAGETITLE\":\"T\",\"TimeFrom\":\"2024-01-01\",\"TimeTo\":\"2024-12-31\"}&rows=20&page=1&sidx=MESSAGEID&sord=asc")]
        [InlineData("SRM/LANTAVIASrmMessageApp/SaveDetail", "queryJson=[{\"MESSAGEID\":\"\",\"MessageContent\":\"C\",\"MessageTitle\":\"T\",\"ATTACHMENTNAME\":\"a.txt\",\"ATTACHMENTPATH\":\"/File/a.txt\",\"ATTACHMENTURL\":\"File/a.txt\",\"VENDORCODE\":\"V001\"}]")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }
    }
}
