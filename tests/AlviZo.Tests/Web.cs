using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace AlviZo.Tests
{
    /// <summary>
    /// Calls the started program (test.sh starts it) over HTTP, signed in through the sign-in stand-in.
    /// </summary>
    public static class Web
    {
        public static readonly string Url = Environment.GetEnvironmentVariable("ALVIZO_URL") ?? "http://127.0.0.1:8080/";

        /// <summary>a client signed in as admin of work point 1001; signIn ("Location=SH&amp;...") changes those fields</summary>
        public static HttpClient SignedIn(string signIn = "")
        {
            HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Url) };
            Dictionary<string, string> fields = Fields("UserId=U1&UserCode=admin&UserName=Admin&Location=1001,&VenCode=V001&RoleFullName=Admin&RoleEnCode=admin");
            foreach (KeyValuePair<string, string> field in Fields(signIn))
            {
                fields[field.Key] = field.Value;
            }
            HttpResponseMessage reply = client.PostAsync("Login", new FormUrlEncodedContent(fields)).Result;
            Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
            return client;
        }

        /// <summary>the form of "a=1&amp;b=2"</summary>
        public static FormUrlEncodedContent Form(string fields)
        {
            return new FormUrlEncodedContent(Fields(fields));
        }

        private static Dictionary<string, string> Fields(string fields)
        {
            return fields.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(f => f.Split(new[] { '=' }, 2)).ToDictionary(f => f[0], f => f.Length > 1 ? f[1] : "");
        }

        public static JToken Post(HttpClient client, string path, string fields, HttpStatusCode status)
        {
            HttpResponseMessage reply = client.PostAsync(path, Form(fields)).Result;
            string body = reply.Content.ReadAsStringAsync().Result;
            Assert.True(status == reply.StatusCode, path + " answered " + (int)reply.StatusCode + ": " + body);
            return JToken.Parse(body);
        }

        /// <summary>
        /// asserts that the job ran as far as its first database call: the reply, an error or the text the job makes of
        /// its own error, is SqlClient's failure to connect to SQL Server (which cannot run here)
        /// </summary>
        public static void ReachesDatabase(string path, string fields = "", string signIn = "")
        {
            HttpResponseMessage reply = SignedIn(signIn).PostAsync(path, Form(fields)).Result;
            string body = reply.Content.ReadAsStringAsync().Result;
            Assert.True(body.Contains("Snix_Connect"), path + " answered " + (int)reply.StatusCode + ": " + body);
        }

        /// <summary>as ReachesDatabase for an Excel import: the fields go with a posted workbook of the header row and one row</summary>
        public static void ImportReachesDatabase(string path, string fields, string[] header, string[] values)
        {
            HttpResponseMessage reply = PostFile(SignedIn(), path, fields, "file", path.Replace('/', '_') + ".xlsx", Workbook(header, values));
            string body = reply.Content.ReadAsStringAsync().Result;
            Assert.True(body.Contains("Snix_Connect"), path + " answered " + (int)reply.StatusCode + ": " + body);
        }

        /// <summary>posts the fields and a file as multipart form data</summary>
        public static HttpResponseMessage PostFile(HttpClient client, string path, string fields, string fileField, string fileName, byte[] file)
        {
            MultipartFormDataContent content = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> field in Fields(fields))
            {
                content.Add(new StringContent(field.Value), field.Key);
            }
            content.Add(new ByteArrayContent(file), fileField, fileName);
            return client.PostAsync(path, content).Result;
        }

        /// <summary>an .xlsx workbook of the header row and one row of values</summary>
        public static byte[] Workbook(string[] header, string[] values)
        {
            XSSFWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");
            IRow headerRow = sheet.CreateRow(0), valueRow = sheet.CreateRow(1);
            for (int c = 0; c < header.Length; c++)
            {
                headerRow.CreateCell(c).SetCellValue(header[c]);
                valueRow.CreateCell(c).SetCellValue(values[c]);
            }
            MemoryStream stream = new MemoryStream();
            workbook.Write(stream);
            return stream.ToArray();
        }
    }
}
