/*
 * Checks the answers given before any job runs: a client that never signed in is refused with 401,
 * and a signed-in call gets 404 for an unknown job or class, or 400 when a parameter is missing.
 * Web.Post parses each reply as JSON, so these refusals need JSON bodies too.
 */
using System;
using System.Net;
using System.Net.Http;
using Xunit;

namespace AlviZo.Tests
{
    public class StartTests
    {
        [Fact]
        public void A_call_with_no_one_signed_in_is_refused()
        {
            // There is no cookie container and no Login post, so the request carries no session.
            HttpClient client = new HttpClient { BaseAddress = new Uri(Web.Url) };
            Web.Post(client, "SRM/TakeEffApp/GetWorkPint", "", HttpStatusCode.Unauthorized);
        }

        [Theory]
        [InlineData("SRM/TakeEffApp/NoSuchJob", "", HttpStatusCode.NotFound)]
        [InlineData("NoSuchClass/GetWorkPoint", "", HttpStatusCode.NotFound)]
        [InlineData("UserWorkPointApp/IsF_RoleID", "", HttpStatusCode.BadRequest)]
        public void A_call_that_names_no_job_or_misses_a_parameter_is_answered_so(string path, string fields, HttpStatusCode status)
        {
            Web.Post(Web.SignedIn(), path, fields, status);
        }
    }
}
