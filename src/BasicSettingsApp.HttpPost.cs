/*
 * Forwards HTTP posts to SqlHelper.HttpPost; Invmes is one static table shared by every caller in
 * the process.
 */
using AlviZo.Data.Extensions;
using System.Data;

namespace AlviZo.Application
{
    public partial class BasicSettingsApp
    {
        public static DataTable Invmes = new DataTable();

        public static string HttpPost(string url, string body)
        {
            return SqlHelper.HttpPost(url, body);
        }
    }
}
