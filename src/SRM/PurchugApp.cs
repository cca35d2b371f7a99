/*
 * Inserts, updates, deletes and reads purchasing organization rows in ICSPURCHUG.
 * SubmitPURCHUGCODE deserializes a JSON array of entities and upserts each one inside a single SQL
 * transaction. Each upsert is keyed by the old code plus WorkPoint, after an optional
 * duplicate-code check on the first element. GetPurchug builds a lookup from a code and a quoted
 * WorkPoint list. DeletePurchug strips the wrapping characters from its two list arguments,
 * tokenizes them with SplitQuotedList and deletes through generated parameters. The class declares
 * no fields, so each call builds its own connection or goes through a helper.
 */
using AlviZo.Repository;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Configuration;

namespace AlviZo.Application.SRM
{
    public class PurchugApp : RepositoryFactory<Domain._03_Entity.SRM.ICSPURCHUG>
    {

        //增加修改采购组织
        public void SubmitPURCHUGCODE(string queryJson)
        {
            // Everything runs inside an outer try that rethrows only the message, so callers get a
            // plain Exception without the original type or stack.
            try
            {
                DataTable dt = new DataTable();
                List<DbParameter> parameter = new List<DbParameter>();
                // A null or empty array makes dts[0] throw below. That happens after the
                // transaction has started, so the inner catch rolls it back before rethrowing.
                Domain._03_Entity.SRM.ICSPURCHUG[] dts = JsonConvert.DeserializeObject<Domain._03_Entity.SRM.ICSPURCHUG[]>(queryJson);
                #region sql语句
                string sql = string.Empty;
                // ConfigurationManager returns null for a missing "connstr" entry, so reading
                // ConnectionString would throw before any connection exists.
                string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                SqlConnection conn = new SqlConnection(connectionString);
                conn.Open();
                // The existence check and every upsert share this one transaction through the same
                // command, so a failure on any element undoes all earlier elements of the same
                // call.
                SqlTransaction transaction = conn.BeginTransaction();
                SqlCommand command = new SqlCommand();
                command.Transaction = transaction;
                command.Connection = conn;
                try
                {
                    string User = AlviZo.Code.OperatorProvider.Provider.GetCurrent().UserCode;//取账号
                    string EntityCode = AlviZo.Code.OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');//取部门
                    #region 投入
                    // Only the first element's Flag is consulted. Flag 0 treats the batch as a new
                    // entry whose code must not already exist; the other elements skip this check.
                    if (dts[0].Flag == 0)
                    {
                        // This lookup is not limited by WorkPoint, so a code present in any
                        // WorkPoint blocks the entry. Quotes are doubled so a code like O'K is
                        // matched as written.
                        sql = "select * from ICSPURCHUG where PURCHUGCODE='" + (dts[0].PURCHUGCODE ?? string.Empty).Replace("'", "''") + "'";
                        // The command passed here is the one bound to the transaction, so the read
                        // takes place inside it.
                        dt = SqlCommandHelper.SQlReturnData(sql,command);
                        if (dt != null)
                        {
                            if (dt.Rows.Count > 0)
                            {
                                throw new Exception("采购组织已存在");
                            }
                        }
                    }
                    // Each element decides independently. When no row matches PURCHUGCODEOld in
                    // that WorkPoint, it inserts with PURCHUGCODE; otherwise it updates that row
                    // and may rename its code. Example: old A, new B, WorkPoint W1 rewrites an
                    // existing A/W1 row to B/W1, or inserts B/W1 if A/W1 is absent.
                    foreach (Domain._03_Entity.SRM.ICSPURCHUG dt2 in dts)
                    {
                       
                        #region
                        // The existence test and the UPDATE branch are both filtered by
                        // WorkPoint, so an edit only rewrites the row in that WorkPoint.
                        sql = @"IF NOT EXISTS(SELECT * FROM dbo.ICSPURCHUG WHERE PURCHUGCODE=@PURCHUGCODEOld and WorkPoint=@WorkPoint)
                                BEGIN
                                INSERT INTO dbo.ICSPURCHUG
                                (
                                 PURCHUGCODE
                                ,PURCHUGNAME
                                ,PURCHUGCONECT
                                ,WorkPoint )
                                VALUES
                                ( 
                                 @PURCHUGCODE
                                ,@PURCHUGNAME
                                ,@PURCHUGCONECT
                                ,@WorkPoint )
                                END
                                ELSE
                                BEGIN
                                 UPDATE dbo.ICSPURCHUG SET
                                 PURCHUGNAME=@PURCHUGNAME,
                                 PURCHUGCONECT=@PURCHUGCONECT,
                                 PURCHUGCODE=@PURCHUGCODE
                                WHERE PURCHUGCODE=@PURCHUGCODEOld and WorkPoint=@WorkPoint
                                END";
                        SqlParameter[] paraentity ={
                                                    new SqlParameter("@PURCHUGCODE",dt2.PURCHUGCODE),
                                                    new SqlParameter("@PURCHUGCODEOld",dt2.PURCHUGCODEOld),
                                                    new SqlParameter("@PURCHUGNAME",dt2.PURCHUGNAME),
                                                    new SqlParameter("@PURCHUGCONECT",dt2.PURCHUGCONECT),
                                                    new SqlParameter("@WorkPoint",dt2.WorkPoint),
                                    };
                        SqlCommandHelper.CmdExecuteNonQuery(sql, paraentity,command);
                        #endregion
                    }
                    #endregion

                    // Commit is reached only after every element has been written without an
                    // exception.
                    command.Transaction.Commit();
                }
                catch (Exception ex)
                {

                    // After the rollback the error passes to the outer catch, which wraps the
                    // message a second time.
                    command.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // The finally block closes and disposes the connection on both the commit path
                    // and the rollback path.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
                #endregion
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        //获取采购组织
        public DataRow GetPurchug(string PURCHUGCODE, string WorkPoint)
        {
            // WorkPoint is split on the quote-comma-quote separator, each part has its quotes
            // doubled, and the parts are rejoined. For example, A','B becomes IN ('A','B'), and a
            // null WorkPoint becomes IN ('').
            DataRow dt = null;
            string sql = string.Empty;
            try
            {
                sql = @"SELECT 
                       PURCHUGCODE,
                       PURCHUGNAME,
                       PURCHUGCONECT,
                       WorkPoint
                       FROM ICSPURCHUG
                       WHERE PURCHUGCODE='" + (PURCHUGCODE ?? string.Empty).Replace("'", "''") + "' and  WorkPoint in ('" + string.Join("','", (WorkPoint ?? string.Empty).Split(new[] { "','" }, StringSplitOptions.None).Select(w => w.Replace("'", "''"))) + "')";
                dt = AlviZo.Data.Extensions.SqlHelper.GetDataRowBySql(sql);
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 表头删除
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string DeletePurchug(string keyValue,string WorkPoint)
        {
            // Both arguments lose their first and last characters, so each must be non-null and at
            // least two characters long. For example, "['A','B']" becomes "'A','B'"; any trailing
            // comma is then trimmed before SplitQuotedList yields A and B.
            string json = "";
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string Sql = string.Empty;
            List<string> codes = SplitQuotedList(keyValue.TrimEnd(','));
            List<string> workPoints = SplitQuotedList(WorkPoint.TrimEnd(','));
            string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand command = conn.CreateCommand())
            {
                // Each value becomes a numbered parameter such as @Code0 or @Code1, so the values
                // never enter the SQL text.
                List<string> codeNames = new List<string>();
                for (int i = 0; i < codes.Count; i++)
                {
                    codeNames.Add("@Code" + i);
                    command.Parameters.AddWithValue("@Code" + i, codes[i]);
                }
                List<string> workPointNames = new List<string>();
                for (int i = 0; i < workPoints.Count; i++)
                {
                    workPointNames.Add("@WorkPoint" + i);
                    command.Parameters.AddWithValue("@WorkPoint" + i, workPoints[i]);
                }
                // Rows are removed for every code paired with every listed WorkPoint, not matched
                // pairs. With codes A, B and WorkPoints W1, W2, the row A/W2 also goes. Each list
                // needs at least one value, because an empty list produces IN (), which SQL Server
                // rejects. An empty string is returned once the delete completes.
                Sql = string.Format("DELETE FROM dbo.ICSPURCHUG WHERE PURCHUGCODE IN ({0}) and WorkPoint IN  ({1})", string.Join(",", codeNames), string.Join(",", workPointNames));
                command.CommandText = Sql;
                conn.Open();
                command.ExecuteNonQuery();
            }
            return json;
        }

        /// <summary>
        /// Splits a comma-separated list whose items may be wrapped in single quotes. Outside
        /// quotes, whitespace is dropped and commas end an item; inside quotes, every character is
        /// kept and a doubled quote stands for one quote. An unterminated quote takes the rest
        /// literally, commas included. Example: " 'a''b', c ,'' " yields a'b, c and an empty
        /// string.
        /// </summary>
        private static List<string> SplitQuotedList(string list)
        {
            List<string> values = new List<string>();
            System.Text.StringBuilder current = new System.Text.StringBuilder();
            bool inQuote = false;
            bool quoted = false;
            for (int i = 0; i < list.Length; i++)
            {
                char c = list[i];
                if (inQuote)
                {
                    if (c == '\'')
                    {
                        if (i + 1 < list.Length && list[i + 1] == '\'')
                        {
                            current.Append('\'');
                            i++;
                        }
                        else
                        {
                            inQuote = false;
                        }
                    }
                    else
                    {
                        current.Append(c);
                    }
                }
                else if (c == '\'')
                {
                    inQuote = true;
                    quoted = true;
                }
                else if (c == ',')
                {
                    // The quoted flag lets '' produce an empty value, while a bare ",," produces
                    // nothing, so "a,,b" yields only a and b.
                    if (quoted || current.Length > 0)
                    {
                        values.Add(current.ToString());
                    }
                    current.Clear();
                    quoted = false;
                }
                else if (!char.IsWhiteSpace(c))
                {
                    current.Append(c);
                }
            }
            if (quoted || current.Length > 0)
            {
                values.Add(current.ToString());
            }
            return values;
        }
    }
}
