/*
 * Builds each input in memory or in a temp file, so the tests share no state and can run in any
 * order. They cover DataSetToJson grouping, Excel reading through NPOI in both formats, the
 * ExtLinq predicate combinator, and LANTAVIASendMail against a small SMTP server on loopback.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AlviZo.Code;
using AlviZo.Data.Extensions;
using LANTAVIASoft.SendMail;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace AlviZo.Tests
{
    /// <summary>
    /// Rules of the layers below the service classes that hold without SQL Server.
    /// </summary>
    public class LayerRulesTests
    {
        [Fact]
        public void DataSetToJson_nests_under_each_header_the_detail_rows_of_its_key()
        {
            // The first table holds headers and the second their details. Both have the Costre
            // column that the call groups by.
            DataSet ds = new DataSet();
            DataTable heads = ds.Tables.Add();
            heads.Columns.Add("Costre");
            heads.Columns.Add("Qty", typeof(decimal));
            heads.Rows.Add("A1", 1.5m);
            // A DBNull quantity checks that a missing value becomes a JSON null, not an empty
            // string or a dropped property.
            heads.Rows.Add("A2", DBNull.Value);
            DataTable details = ds.Tables.Add();
            details.Columns.Add("Costre");
            details.Columns.Add("cInvCode");
            details.Rows.Add("A1", "I1");
            details.Rows.Add("A2", "I2");
            // I3 comes after the A2 detail, so the nested list must gather A1's lines across the
            // whole table in table order: I1, then I3.
            details.Rows.Add("A1", "I3");

            JArray json = JArray.Parse(SqlHelper.DataSetToJson(ds, "details", "Costre"));

            Assert.Equal(2, json.Count);
            Assert.Equal(1.5m, (decimal)json[0]["Qty"]);
            Assert.Equal(new[] { "I1", "I3" }, json[0]["details"].Select(d => (string)d["cInvCode"]));
            Assert.Equal(JTokenType.Null, json[1]["Qty"].Type);
            Assert.Equal(new[] { "I2" }, json[1]["details"].Select(d => (string)d["cInvCode"]));
        }

        [Theory]
        [InlineData(".xls")]
        [InlineData(".xlsx")]
        public void ExcelToTable_takes_the_first_row_as_column_names_and_skips_blank_rows(string extension)
        {
            IWorkbook workbook = extension == ".xls" ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet();
            IRow header = sheet.CreateRow(0);
            // The trailing space in this header is absent from the column name the assertions
            // read, so the reader must trim header text.
            header.CreateCell(0).SetCellValue("供应商编码 ");
            header.CreateCell(1).SetCellValue("数量");
            IRow first = sheet.CreateRow(1);
            first.CreateCell(0).SetCellValue("V001");
            first.CreateCell(1).SetCellValue(12);
            // Row 2 holds only a space, and the asserted count of 2 shows it is dropped as blank.
            sheet.CreateRow(2).CreateCell(0).SetCellValue(" ");
            IRow second = sheet.CreateRow(3);
            second.CreateCell(0).SetCellValue("V002");
            // B2 is the cell holding 12, so the formula must be evaluated to 24 rather than read
            // as its text.
            second.CreateCell(1).SetCellFormula("B2*2");
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            using (FileStream stream = File.Create(path))
            {
                workbook.Write(stream);
            }

            DataTable dt = FileToExcel.ExcelToTable(path);
            File.Delete(path);

            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("V001", dt.Rows[0]["供应商编码"]);
            Assert.Equal("12", dt.Rows[0]["数量"]);
            Assert.Equal("V002", dt.Rows[1]["供应商编码"]);
            Assert.Equal("24", dt.Rows[1]["数量"]);
        }

        [Fact]
        public void ExtLinq_And_keeps_only_what_both_filters_keep()
        {
            // The two lambdas use different parameter names, x and y. And must combine them
            // without leaving y unbound, because a merged body with mismatched parameters would
            // make Compile throw.
            Expression<Func<int, bool>> filter = ExtLinq.True<int>().And(x => x > 1).And(y => y < 5);
            Func<int, bool> keep = filter.Compile();

            Assert.True(keep(3));
            // 1 fails the first filter and 5 fails the second, so both bounds are exclusive.
            Assert.False(keep(1));
            Assert.False(keep(5));
        }

        [Fact]
        public void SendEmail_sends_one_mail_to_each_address_of_the_list()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for
            // the send.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            List<string> recipients = new List<string>();
            Task server = Task.Run(() =>
            {
                // Connections are served one at a time until two messages are recorded. A single
                // mail addressed to both recipients would store one entry and leave this loop
                // waiting for a second connection.
                while (recipients.Count < 2)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (StreamReader reader = new StreamReader(client.GetStream()))
                    using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        writer.WriteLine("220 test");
                        string rcpt = null;
                        for (string line = reader.ReadLine(); line != null && line != "QUIT"; line = reader.ReadLine())
                        {
                            // Substring(8) drops the eight characters of RCPT TO:, and several
                            // recipients within one message are joined with commas into a single
                            // entry.
                            if (line.StartsWith("RCPT TO:")) { rcpt = rcpt == null ? line.Substring(8) : rcpt + "," + line.Substring(8); }
                            // After DATA the body is skipped up to the lone dot. The 250 written
                            // next serves as the reply to the finished message.
                            if (line == "DATA") { writer.WriteLine("354 go on"); while (reader.ReadLine() != ".") { } recipients.Add(rcpt); rcpt = null; }
                            writer.WriteLine("250 ok");
                        }
                        writer.WriteLine("221 bye");
                    }
                }
            });

            LANTAVIASendMail.SendEmail("", "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "SRM", "srm@localhost", "",
                "a@localhost;b@localhost;", "", "Subject", false, "Body");
            // Wait(5000) returns false on timeout instead of throwing, so a missing mail reaches
            // the assert as a short list rather than hanging the test.
            server.Wait(5000);
            listener.Stop();

            // The angle brackets come from the RCPT TO line as sent, because the server keeps the
            // raw text after the colon.
            Assert.Equal(new[] { "<a@localhost>", "<b@localhost>" }, recipients);
        }
    }
}
