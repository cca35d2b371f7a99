/*
 * Checks the container jobs: two cases expect the database connection failure, and two post
 * BindingContainerID with a JSON array of containers and check the text the job returns from the
 * WMS. Web.Post asserts status 200 and parses the reply as JSON, so the reply must be a JSON
 * string.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AlviZo.Tests.SRM
{
    public class ContainerAppTests
    {
        [Theory]
        [InlineData("SRM/ContainerApp/GetGridJson", "queryJson={\"ContainerCODE\":\"BOX\",\"ContainerName\":\"\"}&rows=20&page=1&sidx=ContainerCODE&sord=asc")]
        [InlineData("SRM/ContainerApp/InsertLANTAVIAContainer", "keyValue={\"ContainerID\":\"\",\"ContainerCODE\":\"BOX01\",\"ContainerName\":\"Box 1\",\"Memo\":\"\",\"WorkPoint\":\"1001\",\"InventoryMixed\":\"0\",\"ProjectMixed\":\"0\",\"BatchMixed\":\"0\",\"Multiplex\":\"0\",\"ContainerType\":\"ContainerType01\"}")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }

        [Fact]
        public void Binding_a_container_in_the_WMS_returns_no_message()
        {
            // A complete entry, ContainerID included, is answered with an empty JSON string.
            JToken reply = Web.Post(Web.SignedIn(), "SRM/ContainerApp/BindingContainerID",
                "keyValue=[{\"ContainerID\":\"P-001\",\"ContainerCODE\":\"BOX01\",\"WorkPoint\":\"01\"}]", HttpStatusCode.OK);
            Assert.Equal("", (string)reply);
        }

        [Fact]
        public void A_binding_the_WMS_refuses_returns_the_WMS_message()
        {
            // With ContainerID left out, the reply must be exactly the WMS text naming the missing
            // field.
            JToken reply = Web.Post(Web.SignedIn(), "SRM/ContainerApp/BindingContainerID",
                "keyValue=[{\"ContainerCODE\":\"BOX01\",\"WorkPoint\":\"01\"}]", HttpStatusCode.OK);
            Assert.Equal("missing field ContainerID", (string)reply);
        }
    }
}
