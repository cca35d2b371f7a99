using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace AlviZo.Data.Extensions
{
    /// <summary>
    /// The data-center and ERP (U8) databases, and the JSON posts to the ERP API.
    /// </summary>
    public static partial class SqlHelper
    {
        public static string DataCenterConnString
        {
            get { return ConfigurationManager.ConnectionStrings["DataCenterConnString"].ConnectionString; }
        }

        /// <summary>a new (closed) connection to the data-center database</summary>
        public static SqlConnection GetDataCenterConn()
        {
            return new SqlConnection(DataCenterConnString);
        }

        /// <summary>
        /// Reserves U8 ids for one voucher of voucherType with detailCount rows in account accountId ("001" of UFDATA_001),
        /// in UFSystem..UA_Identity on the "U8connstr" server: {"iFatherId": the header id, "iChildId": the last detail id
        /// (the caller counts down from it)}.
        /// </summary>
        public static Dictionary<string, int> GetAllCode(string accountId, string voucherType, string detailCount)
        {
            string sql = @"UPDATE UFSystem..UA_Identity SET iFatherId=iFatherId+1,iChildId=iChildId+@Count
                           OUTPUT inserted.iFatherId,inserted.iChildId
                           WHERE cAcc_Id=@cAcc_Id AND cVouchType=@cVouchType";
            string connectionString = ConfigurationManager.ConnectionStrings["U8connstr"].ConnectionString;
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.Add(new SqlParameter("@Count", System.Convert.ToInt32(detailCount)));
                cmd.Parameters.Add(new SqlParameter("@cAcc_Id", accountId ?? ""));
                cmd.Parameters.Add(new SqlParameter("@cVouchType", voucherType ?? ""));
                DataTable dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                return new Dictionary<string, int>
                {
                    { "iFatherId", System.Convert.ToInt32(dt.Rows[0]["iFatherId"]) },
                    { "iChildId", System.Convert.ToInt32(dt.Rows[0]["iChildId"]) }
                };
            }
        }

        /// <summary>
        /// JSON array of the rows of Tables[0] (column name: value), each with an array detailName of the
        /// rows of Tables[1] whose keyColumn equals its own keyColumn.
        /// </summary>
        public static string DataSetToJson(DataSet ds, string detailName, string keyColumn)
        {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            foreach (DataRow head in ds.Tables[0].Rows)
            {
                Dictionary<string, object> item = RowToDictionary(head);
                item[detailName] = ds.Tables[1].Rows.Cast<DataRow>()
                    .Where(detail => detail[keyColumn].ToString() == head[keyColumn].ToString())
                    .Select(RowToDictionary).ToList();
                list.Add(item);
            }
            return JsonConvert.SerializeObject(list);
        }

        /// <summary>POSTs body as application/json UTF-8 to url, returns the response text</summary>
        public static string HttpPost(string url, string body)
        {
            try
            {
                Encoding encoding = Encoding.UTF8;
                byte[] data = encoding.GetBytes(body);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";
                req.Accept = "application/json, text/javascript, */*";
                req.ContentType = "application/json; charset=utf-8";
                req.ContentLength = data.Length;
                using (Stream stream = req.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                using (StreamReader sr = new StreamReader(resp.GetResponseStream(), encoding))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (WebException e)
            {
                throw new System.Exception(e.Message);
            }
        }

        private static Dictionary<string, object> RowToDictionary(DataRow row)
        {
            return row.Table.Columns.Cast<DataColumn>()
                .ToDictionary(c => c.ColumnName, c => row[c] == System.DBNull.Value ? null : row[c]);
        }
    }
}
