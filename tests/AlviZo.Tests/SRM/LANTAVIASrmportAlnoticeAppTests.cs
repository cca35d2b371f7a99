/*
 * Checks that the notice jobs reach their database call. It then uploads a text file to
 * ImportOrder and reads it back from the web project's File/GGFile folder, which works only when
 * the test and the web program share one file system.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace AlviZo.Tests.SRM
{
    public class LANTAVIASrmportAlnoticeAppTests
    {
        [Theory]
        [InlineData("SRM/LANTAVIASrmportAlnoticeApp/GetGridJson", "queryJson={\"NoticeContent\":\"C\",\"NoticeTitle\":\"T\",\"TimeFrom\":\"2024-01-01\",\"TimeTo\":\"2024-12-31\",\"Status\":\"0\"}&rows=20&page=1&sidx=NoticeID&sord=asc")]
        [InlineData("SRM/LANTAVIASrmportAlnoticeApp/SubmitSrmportAlnotice", "queryJson=[{\"CompanyCode\":\"1001\",\"IsOutPottal\":\"1\",\"NoticeContent\":\"C\",\"NoticeTitle\":\"T\",\"NoticeType\":\"1\",\"NoValidDate\":\"2024-12-31\",\"Status\":\"0\",\"VendorStatus\":\"1\",\"VISIBility\":\"1\"}]&ID=N1")]
        public void Job_reaches_its_database_call(string path, string fields)
        {
            Web.ReachesDatabase(path, fields);
        }

        [Fact]
        public void Uploading_a_notice_attachment_saves_it_under_the_web_root()
        {
            // A fresh GUID name keeps the file from matching any earlier one.
            string name = Guid.NewGuid() + ".txt";
            HttpResponseMessage reply = Web.PostFile(Web.SignedIn(), "SRM/LANTAVIASrmportAlnoticeApp/ImportOrder", "", "txt_file", name, Encoding.UTF8.GetBytes("notice attachment"));
            Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
            // The path climbs five directories from the test assembly's base directory, so it
            // finds AlviZo.Web only where the build output sits five levels below the folder
            // holding both projects.
            string saved = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../AlviZo.Web/File/GGFile", name);
            Assert.Equal("notice attachment", File.ReadAllText(saved));
            // This is reached only after both asserts pass; a failed assert leaves the file in
            // place.
            File.Delete(saved);
        }
    }
}
