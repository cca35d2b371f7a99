/*
 * Reads and writes the basic-settings tables (lots, languages, inspection groups and items,
 * inventory bad groups, work points) for the web app, mostly scoped to the signed-in operator's
 * Location as WorkPoint. Each method builds its SQL text, binds values as SqlParameters and runs
 * it through SqlHelper, or through Repository().FindTablePageBySql when the grid needs paging. The
 * batch-delete methods accept a bracketed, comma-separated key string and share
 * AddInListParameters to turn it into numbered placeholders. UpdateBatchExpirationDate and
 * CmdExecuteData post to the ERP API named by the ERPAPIURL connection string and check its
 * Success field before they write locally. Errors are rethrown as plain exceptions or returned as
 * message strings, depending on the method.
 */
using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace AlviZo.Application
{
    public partial class BasicSettingsApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// Looks up one lot by number with its inventory and extension fields. The WHERE clause has
        /// no WorkPoint filter, so rows for the same LotNo at every work point come back; the joins
        /// still pair each lot with inventory and extension rows of its own WorkPoint.
        /// </summary>
        public DataTable GetContainerLotInfo(string LotNo)
        {
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            var strSql = @"select a.ID, a.LotNo,a.InvCode,b.InvName,b.InvStd,b.InvUnit, a.ProductDate,a.Quantity
	                        ,c.ProjectCode,c.BatchCode,Version,Brand,c.cFree1,c.cFree2,c.cFree3,c.cFree4,c.cFree5,c.cFree6,c.cFree7
	                        ,c.cFree8,c.cFree9,c.cFree10
	                        from LANTAVIAInventoryLot a 
							left join LANTAVIAInventory b on a.InvCode=b.InvCode and a.WorkPoint=b.WorkPoint
							LEFT JOIN dbo.LANTAVIAExtension c  ON a.ExtensionID=c.ID AND a.WorkPoint=c.WorkPoint
							where a.LotNo=@LotNo";

            // A null LotNo is bound as an empty string, so the query then matches only lots whose
            // LotNo is empty and does not fail.
            return SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@LotNo", LotNo ?? "") });
        }
        /// <summary>
        /// Deletes Sys_WorkPoint rows by ID. keyValue is expected to arrive wrapped in one leading
        /// and one trailing character, such as a JSON-style array text.
        /// </summary>
        public string DeleteWorkPoint(string keyValue)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string result = "";

            // Drops the first and last character. For example "['a','b',]" becomes "'a','b',",
            // TrimEnd then removes the trailing comma, and AddInListParameters yields
            // "@InID0,@InID1" bound to a and b. A null or one-character keyValue throws here.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            List<SqlParameter> parameters = new List<SqlParameter>();
            string sql = string.Empty;
            sql = string.Format(@"DELETE FROM dbo.sys_WorkPoint 
 WHERE ID IN ({0}) ", AddInListParameters(keyValue.TrimEnd(','), parameters), WorkPoint);

            try
            {
                SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());
            }
            catch (System.Exception ex)
            {

                // Callers receive a new plain Exception that carries only the database message
                // text.
                throw new System.Exception(ex.Message);
            }

            return result;

        }

        /// <summary>
        /// Turns a comma-separated key list into SQL placeholders. It adds one parameter per key to
        /// the caller's list and returns the placeholder names joined by commas, ready to put
        /// inside IN (...).
        /// </summary>
        private static string AddInListParameters(string keyList, List<SqlParameter> parameters)
        {
            List<string> names = new List<string>();
            // RemoveEmptyEntries skips doubled or trailing commas. If no keys remain, the result
            // is an empty string and the SQL reads IN (), which SQL Server rejects as a syntax
            // error.
            foreach (string item in keyList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Names are numbered from the current count, so they stay unique within one call:
                // @InID0, @InID1 and so on. Each caller passes a fresh list, so numbering restarts
                // at 0.
                string name = "@InID" + names.Count;
                names.Add(name);
                // Strips surrounding spaces and then any single or double quotes. For example "
                // 'x1' " is bound as x1.
                parameters.Add(new SqlParameter(name, item.Trim().Trim('\'', '"')));
            }
            return string.Join(",", names);
        }

        #region 库存批次
        /// <summary>
        /// Returns one lot by ID at the current work point, with the item name and unit. The Enable
        /// column comes from an enabled inspection record for the same lot.
        /// </summary>
        public DataTable GetLANTAVIAInventoryLotInfo(string ID)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // Inspection rows are joined only when Enable='1', so c.Enable is NULL for a lot with
            // no enabled inspection. If a lot has several enabled inspection rows, the lot row is
            // repeated once for each.
            var strSql = @"		SELECT 	a.ID, 
	                        a.LotNo, 
	                        a.InvCode, 
	                        a.ProductDate, 
	                        a.ExpirationDate, 
	                        a.Quantity, 
	                        a.Amount, 
	                        a.ExtensionID, 
	                        a.Type, 
	                        a.PrintTimes, 
	                        a.LastPrintUser, 
	                        a.LastPrintTime, 
	                        a.MUSER, 
	                        a.MUSERName, 
	                        a.MTIME, 
	                        a.WorkPoint, 
	                        a.EATTRIBUTE1,
	                        b.InvName,b.InvUnit,
								c.Enable
                        FROM 
	dbo.LANTAVIAInventoryLot a left join LANTAVIAInventory b on a.InvCode=b.InvCode AND a.WorkPoint=b.WorkPoint
	left join LANTAVIAInspection c on a.LotNo=c.LotNo AND a.WorkPoint=c.WorkPoint and c.Enable='1'
	WHERE a.ID=@ID";
            // Limits the result to the operator's work point, so an ID from another work point
            // returns no rows.
            strSql = strSql + " and a.WorkPoint=@WorkPoint";

            return SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@ID", ID ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? "") });
        }

        /// <summary>
        /// Summarises one batch of one item at the current work point: the lot expiration date, the
        /// batch code and the total warehouse quantity.
        /// </summary>
        public DataTable GetLANTAVIABatchInfo(string BatchCode,string INVCode)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // The rows are grouped per distinct ExpirationDate. D.Quantity is summed over every
            // warehouse lot row that matches. With no ORDER BY, TOP 1 returns whichever group the
            // server produces first when lots of the batch carry different dates. The WHERE on
            // B.BatchCode discards lots that have no extension row.
            var strSql = @"	select TOP 1 A.InvCode AS InvCode,C.InvName AS InvName,A.ExpirationDate AS CurrentExpirationDate
                            ,B.BatchCode AS BatchCode,SUM(D.Quantity) AS Quantity from LANTAVIAInventoryLot A
                            LEFT JOIN LANTAVIAExtension B ON B.ID=A.ExtensionID AND B.WorkPoint=A.WorkPoint
                            LEFT JOIN LANTAVIAInventory C ON C.InvCode=A.InvCode AND C.WorkPoint=A.WorkPoint
                            LEFT JOIN LANTAVIAWareHouseLotInfo D ON D.LotNo=A.LotNo AND D.WorkPoint=A.WorkPoint
                            where B.BatchCode=@BatchCode AND A.InvCode=@InvCode AND A.WorkPoint=@WorkPoint
                            GROUP BY A.InvCode,A.ExpirationDate,B.BatchCode,C.InvName";

            return SqlHelper.GetDataTableBySql(strSql, new SqlParameter[]
            {
                new SqlParameter("@BatchCode", BatchCode ?? ""),
                new SqlParameter("@InvCode", INVCode ?? ""),
                new SqlParameter("@WorkPoint", WorkPoint ?? "")
            });
        }

        /// <summary>
        /// Sets the expiration date of a single lot row, found by ID within the current work point,
        /// and returns the value that CmdExecuteNonQueryLi reports.
        /// </summary>
        public int UpdateExpirationDate(string ID, string ExpirationDate, string Inv, string LotNo,string InvCode,string Quantity)
        {
            string WorkPoint = AlviZo.Code.OperatorProvider.Provider.GetCurrent().Location;
            string MUSER = AlviZo.Code.OperatorProvider.Provider.GetCurrent().UserCode;
            string MUSERName = AlviZo.Code.OperatorProvider.Provider.GetCurrent().UserName;


            string result = string.Empty;

            string sql = string.Empty;


            // The date is bound as a string, so SQL Server converts it when it assigns the column.
            // A null date becomes an empty string.
            sql += "UPDATE LANTAVIAInventoryLot SET ExpirationDate=@ExpirationDate  where ID=@ID AND WorkPoint=@WorkPoint";
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@ExpirationDate", ExpirationDate ?? ""),
                new SqlParameter("@ID", ID ?? ""),
                new SqlParameter("@WorkPoint", WorkPoint)
            };
            int iResult = SqlHelper.CmdExecuteNonQueryLi(sql, parameters);
            return iResult;
        }

        /// <summary>
        /// Changes the expiration date of every lot of one batch of one item. It first reports the
        /// change to the ERP ModifyBatch/Modify endpoint and writes locally only if the ERP call
        /// did not report failure.
        /// </summary>
        public int UpdateBatchExpirationDate(string ExpirationDate,string BatchCode, string InvCode)
        {
            try
            {
                string WorkPoint = AlviZo.Code.OperatorProvider.Provider.GetCurrent().Location;
                string MUSER = AlviZo.Code.OperatorProvider.Provider.GetCurrent().UserCode;
                string MUSERName = AlviZo.Code.OperatorProvider.Provider.GetCurrent().UserName;

                string result = string.Empty;

                string sql = string.Empty;

                // The LEFT JOIN acts like an inner join here: a lot without an extension row has a
                // NULL B.BatchCode and never equals @BatchCode, so only lots that carry this batch
                // code are updated.
                sql = @"UPDATE A
                     SET A.ExpirationDate=@ExpirationDate
                     FROM LANTAVIAInventoryLot A
                     LEFT JOIN LANTAVIAExtension B ON B.ID=A.ExtensionID AND B.WorkPoint=A.WorkPoint
                     WHERE A.InvCode=@InvCode AND B.BatchCode=@BatchCode AND A.WorkPoint=@WorkPoint";
                SqlParameter[] parameters = new SqlParameter[]
                {
                    new SqlParameter("@ExpirationDate", ExpirationDate ?? ""),
                    new SqlParameter("@InvCode", InvCode ?? ""),
                    new SqlParameter("@BatchCode", BatchCode ?? ""),
                    new SqlParameter("@WorkPoint", WorkPoint)
                };

                // Builds the request body by string concatenation. With sample values it reads
                // {"ORGCode":"WP","ModifyUserCode":"U","ListLot":[{"LotCode":"B","INVCode":"I","InvalidTime":"X"}]}.
                // The batch code is sent as LotCode.
                string JSON = "";
                JSON += "{";
                JSON += "\"ORGCode\":\"" + WorkPoint + "\",";
                JSON += "\"ModifyUserCode\":\"" + MUSER + "\",";
                JSON += "\"ListLot\": [{";
                JSON += "\"LotCode\":\"" + BatchCode + "\",";
                JSON += "\"INVCode\":\"" + InvCode + "\",";
                JSON += "\"InvalidTime\":\"" + ExpirationDate + "\"";
                JSON += "}]";
                JSON += "}";

                // The ERPAPIURL connection string holds the base address, and the endpoint path is
                // appended directly to it, so the stored value must end with a slash.
                var strUrl = ConfigurationManager.ConnectionStrings["ERPAPIURL"].ConnectionString + "ModifyBatch/Modify"; //访问的URL
                string RESULT = HttpPost(strUrl, JSON);
                // The response must be a JSON object with Message and Success. If either key is
                // missing, the ToString calls below throw, and the outer catch turns that into a
                // new exception.
                Newtonsoft.Json.Linq.JObject product = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(RESULT);

                string Message = product["Message"].ToString();
                string Success = product["Success"].ToString();


                // Only a case-insensitive "false" stops the method. Any other Success text, such
                // as "True", lets the local update run.
                if (Success.ToUpper() == "FALSE")
                {
                    throw new System.Exception(Message);

                }
                // Runs only after the ERP call succeeds, so a rejected change never reaches the
                // local lots.
                int iResult = SqlHelper.CmdExecuteNonQueryLi(sql, parameters);
                return iResult;

            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message);
            }
        }

        #endregion

        #region 通用方法
        /// <summary>
        /// Runs the caller's SELECT inside a new transaction and posts the result as a
        /// morphological transformation document to the ERP API. It then writes the returned ERP
        /// IDs back into LANTAVIAWareHouseLotInfoLog and ICSMTDOC. It returns an empty string on
        /// success or the error text, and never throws.
        /// </summary>
        public string CmdExecuteData(string sql, string MTDOCCode, string Identification)
        {
            string result = "";
            try
            {
                string dataCenterConnStr = SqlHelper.DataCenterConnString;
                SqlConnection conn = new SqlConnection(dataCenterConnStr);
                conn.Open();
                // The command carries this transaction, so the SELECT and the later write-back
                // UPDATEs run on one connection and commit or roll back together.
                SqlTransaction tx = conn.BeginTransaction();//开启事务模式

                SqlCommand cmd = new SqlCommand();
                cmd.Transaction = tx;
                cmd.Connection = conn;
                try
                {
                    // The DataSet from the caller's SQL is converted to the JSON request body by
                    // SqlHelper.DataSetToJson, using the arguments "details" and "Costre".
                    DataSet dt = SqlCommandHelper.SQlReturnDataSet(sql, cmd);
                    string JSON = SqlHelper.DataSetToJson(dt, "details", "Costre");

                    var strUrl = ConfigurationManager.ConnectionStrings["ERPAPIURL"].ConnectionString + "MorphologicalTransformationDoc/Create"; //访问的URL
                    string RESULT = HttpPost(strUrl, JSON);
                    Newtonsoft.Json.Linq.JObject product = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(RESULT);

                    string Message = product["Message"].ToString();
                    string Success = product["Success"].ToString();
                    string resultUpdate = "";

                    // A failure reported by the ERP throws into the outer catch below, which rolls
                    // back and returns the ERP message.
                    if (Success.ToUpper() == "FALSE")
                    {
                        throw new System.Exception(Message);

                    }

                    try
                    {
                        // Data is expected to be a JSON array of documents, each with ID, MTCode
                        // and a details array whose entries carry DetailID and Sequence.
                        JArray matchArray = (JArray)JsonConvert.DeserializeObject(product["Data"].ToString());
                        int detailIndex = 0;
                        // These two parameters are shared by every generated UPDATE, so they are
                        // added once before the loops.
                        cmd.Parameters.Add(new SqlParameter("@MTDOCCode", MTDOCCode ?? ""));
                        cmd.Parameters.Add(new SqlParameter("@Identification", Identification ?? ""));

                        // All statements are collected into one batch with numbered parameters, so
                        // a single round trip writes back every detail line.
                        foreach (var jsonObj in matchArray)
                        {
                            JObject job = (JObject)jsonObj;
                            JArray detailsArray = (JArray)JsonConvert.DeserializeObject(job["details"].ToString());

                            foreach (var jsonObj2 in detailsArray)
                            {
                                JObject job2 = (JObject)jsonObj2;
                                // detailIndex keeps counting across documents, which keeps
                                // parameter names unique for the whole batch. For example, two
                                // documents with 2 and 1 details produce the suffixes 1, 2 and 3.
                                detailIndex++;
                                // Matches log rows through the ICSMTDOC line with the same lot,
                                // work point, document code and sequence, restricted to the
                                // caller's Identification. It stores the document and detail IDs,
                                // the code and the sequence, and sets ERPUpload to '1'.
                                resultUpdate += string.Format(@"UPDATE a set ERPID=@ERPID{0},ERPDetailID=@ERPDetailID{0},ERPCode=@ERPCode{0},ERPSequence=@Sequence{0},ERPUpload='1' 
                                        from LANTAVIAWareHouseLotInfoLog a 
                                        inner join ICSMTDOC b on a.LotNo=b.LotNo and a.WorkPoint=b.WorkPoint
                                         where b.MTDOCCode=@MTDOCCode and b.Sequence=@Sequence{0} and a.Identification=@Identification", detailIndex);
                                resultUpdate += string.Format(@" update ICSMTDOC set MTDOCID=@ERPID{0},MTDOCDetailID=@ERPDetailID{0} where MTDOCCode=@MTDOCCode and Sequence=@Sequence{0}", detailIndex);
                                // The document-level ID and MTCode come from the outer job, while
                                // DetailID and Sequence come from the current detail entry.
                                cmd.Parameters.Add(new SqlParameter("@ERPID" + detailIndex, job["ID"].ToString()));
                                cmd.Parameters.Add(new SqlParameter("@ERPDetailID" + detailIndex, job2["DetailID"].ToString()));
                                cmd.Parameters.Add(new SqlParameter("@ERPCode" + detailIndex, job["MTCode"].ToString()));
                                cmd.Parameters.Add(new SqlParameter("@Sequence" + detailIndex, job2["Sequence"].ToString()));
                            }

                        }

                        // If Data is empty, resultUpdate stays an empty string and that is what is
                        // passed to CmdExecuteNonQuery.
                        SqlCommandHelper.CmdExecuteNonQuery(resultUpdate, cmd);

                    }
                    catch (System.Exception ex)
                    {
                        // An error while parsing Data or writing the IDs back is only recorded
                        // here. Execution then continues to Commit, and the message becomes the
                        // return value.
                        result = ex.Message;
                    }
                    // Reached after a successful ERP post, whether or not the write-back raised an
                    // error.
                    cmd.Transaction.Commit();

                }
                catch (System.Exception ex)
                {
                    // Covers a failure in the SELECT, the ERP call or the Success check.
                    // Everything done in the transaction is undone and the message is returned.
                    cmd.Transaction.Rollback();
                    result = ex.Message;
                }
                finally
                {
                    // Runs on both paths, so the connection opened above is closed and disposed
                    // even after a rollback.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();//关闭连接
                    }
                    conn.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                result = ex.Message;
            }
            return result;
        }
        #endregion
        #region 多国语言
        /// <summary>
        /// Updates one Sys_Language row from a JSON object that carries ID, Code, CnValue, TwValue
        /// and EnValue. It returns an empty string on success or a failure message when no row
        /// matched the ID. Any missing key throws on its ToString call.
        /// </summary>
        public string UpdateSys_Language(string keyValue)
        {
            Newtonsoft.Json.Linq.JObject product = keyValue.ToJObject();

            string MUSER = OperatorProvider.Provider.GetCurrent().UserCode;
            string MUSER_NAME = OperatorProvider.Provider.GetCurrent().UserName;
            string WORKPOINT = OperatorProvider.Provider.GetCurrent().Location;
            string result = "";


            string sql = string.Empty;

            // Sys_Language has no WorkPoint column in this statement, so the text applies to every
            // work point.
            sql = @"UPDATE Sys_Language set Code=@Code,CnValue=@CnValue,TwValue=@TwValue,EnValue=@EnValue WHERE ID=@ID";
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@Code", product["Code"].ToString()),
                new SqlParameter("@CnValue", product["CnValue"].ToString()),
                new SqlParameter("@TwValue", product["TwValue"].ToString()),
                new SqlParameter("@EnValue", product["EnValue"].ToString()),
                new SqlParameter("@ID", product["ID"].ToString())
            };

            try
            {
                // Zero affected rows means no row had this ID. The method then returns a message
                // instead of throwing.
                if (SqlHelper.ExecuteNonQuery(sql, parameters) > 0)
                {

                }
                else
                {
                    result = "修改失败";
                }
            }
            catch (System.Exception ex)
            {

                throw new System.Exception(ex.Message);
            }

            return result;

        }

        /// <summary>
        /// Inserts a Sys_Language row with a new GUID from JSON that holds Code, CnValue, TwValue
        /// and EnValue. It returns an empty string on success.
        /// </summary>
        public string InsertSys_Language(string keyValue)
        {

            Newtonsoft.Json.Linq.JObject product = keyValue.ToJObject();

            string MUSER = OperatorProvider.Provider.GetCurrent().UserCode;
            string MUSER_NAME = OperatorProvider.Provider.GetCurrent().UserName;
            string WORKPOINT = OperatorProvider.Provider.GetCurrent().Location;
            string result = "";


            string sql = string.Empty;

            // RAISERROR with severity 16 makes SqlClient raise a SqlException, and RETURN skips
            // the INSERT. A duplicate Code therefore reaches the catch below as an exception, not
            // as a zero count. Codes must be unique across the whole table.
            sql = @"					IF EXISTS(SELECT * FROM Sys_Language WHERE Code=@Code )
begin
                                          RAISERROR('代码重复请重新输入！',16,1)
                                          RETURN
end
INSERT INTO Sys_Language
                            ( ID ,Code ,CnValue ,TwValue,EnValue  ) 
										Values(NEWID(),@Code,@CnValue,@TwValue,@EnValue)
";
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@Code", product["Code"].ToString()),
                new SqlParameter("@CnValue", product["CnValue"].ToString()),
                new SqlParameter("@TwValue", product["TwValue"].ToString()),
                new SqlParameter("@EnValue", product["EnValue"].ToString())
            };

            try
            {
                // A result of zero or less produces the "新增失败" message. A duplicate Code never
                // reaches this branch.
                if (SqlHelper.ExecuteNonQuery(sql, parameters) > 0)
                {

                }
                else
                {
                    result = "新增失败";
                }
            }
            catch (System.Exception ex)
            {

                throw new System.Exception(ex.Message);
            }

            return result;
        }
        #endregion

        #region 抽取一个数值类型的字段（顺序号）
        /// <summary>
        /// Calls the stored procedure Addins_GetSerialCode to produce the next serial code for a
        /// table column, prefix and number length at a work point, and returns the first column of
        /// its result as text.
        /// </summary>
        public string GetSerialCode(string workPointCode, string tbName, string colName, string Pre, int numLen)
        {
            // The values are written into the EXEC text as quoted literals, and numLen as a bare
            // integer.
            string sql = "EXEC Addins_GetSerialCode '{0}','{1}','{2}','{3}',{4}";
            // Doubling each single quote keeps a value such as O'K inside its literal as 'O''K'. A
            // null value is sent as ''.
            sql = string.Format(sql, (workPointCode ?? "").Replace("'", "''"), (tbName ?? "").Replace("'", "''"), (colName ?? "").Replace("'", "''"), (Pre ?? "").Replace("'", "''"), numLen);
            // If the procedure returns no value, ToString on the null result throws.
            return DbHelper.ExecuteScalar(CommandType.Text, sql).ToString();
        }
        #endregion

        #region 语言

        /// <summary>
        /// Fetches a single language row by its ID, for the edit form.
        /// </summary>
        public DataTable GetSys_Language(string ID)
        {
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            var strSql = @"select ID,Code,CnValue,TwValue,EnValue from Sys_Language
            WHERE 1 =1 and ID=@ID ";

            return SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@ID", ID ?? "") });


        }

        /// <summary>
        /// Deletes Sys_Language rows whose IDs are listed in keyValue. It uses the same bracket
        /// stripping and IN-list expansion as DeleteWorkPoint, with no WorkPoint filter, and
        /// returns an empty string.
        /// </summary>
        public string DeleteSys_Language(string keyValue)
        {
            string result = "";


            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            List<SqlParameter> parameters = new List<SqlParameter>();
            string sql = string.Empty;
            sql = string.Format(@"DELETE FROM Sys_Language 
 WHERE ID IN ({0})", AddInListParameters(keyValue.TrimEnd(','), parameters));

            try
            {
                SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());
            }
            catch (System.Exception ex)
            {

                throw new System.Exception(ex.Message);
            }

            return result;

        }
        #endregion



        #region 检验项目组
        /// <summary>
        /// Returns a page of inspection groups for the grid. The optional InvCode, GroupCode and
        /// GroupName fields of queryJson are each applied as a contains match, and Enable is shown
        /// as 是 or 否.
        /// </summary>
        public DataTable GetLANTAVIAInventoryInspectionGroup(ref Pagination jqgridparam, string queryJson)
        {
            DataTable dt = new DataTable();
            var queryParam = queryJson.ToJObject();


            List<DbParameter> parameter = new List<DbParameter>();
            var strSql = @"select ID,InvCode,GroupCode,GroupName,
					   case when Enable='1' then '是' else '否' end as Enable,
EATTRIBUTE1,EATTRIBUTE2,EATTRIBUTE3,EATTRIBUTE4,EATTRIBUTE5,EATTRIBUTE6,EATTRIBUTE7,EATTRIBUTE8,
EATTRIBUTE9,EATTRIBUTE10,
					 MUSER,MUSERName,MTIME,WorkPoint from LANTAVIAInventoryInspectionGroup ";
            strSql = strSql + " WHERE 1=1";

            // Each filter appends its own parameter, and a value typed by the user reaches SQL
            // only as a bound parameter inside '%' + @x + '%'.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {

                if (!queryParam["InvCode"].IsEmpty())
                {
                    strSql = strSql + " and InvCode like '%' + @InvCode + '%' ";
                    parameter.Add(new SqlParameter("@InvCode", queryParam["InvCode"].ToString()));
                }
                if (!queryParam["GroupCode"].IsEmpty())
                {
                    strSql = strSql + " and GroupCode like '%' + @GroupCode + '%' ";
                    parameter.Add(new SqlParameter("@GroupCode", queryParam["GroupCode"].ToString()));
                }
                if (!queryParam["GroupName"].IsEmpty())
                {
                    strSql = strSql + " and GroupName like '%' + @GroupName + '%' ";
                    parameter.Add(new SqlParameter("@GroupName", queryParam["GroupName"].ToString()));
                }
            }

            strSql = string.Format(strSql);


            DataTable dtGroup = Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
            // FindTablePageBySql applies the paging settings in jqgridparam to the query and
            // receives that object by reference.
            return Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        #region 检验项目
        /// <summary>
        /// Returns a page of the inspection items that belong to one group ID.
        /// </summary>
        public DataTable LANTAVIAInventoryInspectionList(string ID, ref Pagination jqgridparam)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // Enable=0 displays 否 and every other value, NULL included, displays 是.
            // GetLANTAVIAInventoryInspectionList2 maps the other way round: only '1' displays 是.
            var strSql = @"					 select ID,InvGroupID,ListCode,ListName,Unit,SetValueMax, SetValueMin,
				  CASE  WHEN Enable=0 THEN '否' else '是' END Enable,
					 MUSERName,MTIME,WorkPoint from LANTAVIAInventoryInspectionList
                            WHERE InvGroupID=@InvGroupID";
            parameter.Add(new SqlParameter("@InvGroupID", ID ?? ""));

            return Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        #endregion

        /// <summary>
        /// Deletes the listed inspection groups at the current work point, together with their
        /// inspection items.
        /// </summary>
        public string DeleteLANTAVIAInventoryInspectionGroup(string keyValue)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string result = "";

            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            List<SqlParameter> parameters = new List<SqlParameter>();
            // The list is built once so the group delete and the item delete refer to the same
            // @InID parameters.
            string idList = AddInListParameters(keyValue.TrimEnd(','), parameters);
            // @WorkPoint is added after the ID parameters. Both statements share this one
            // parameter.
            parameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            string sql = string.Empty;
            sql += string.Format(@"DELETE FROM dbo.LANTAVIAInventoryInspectionGroup 
 WHERE ID IN ({0}) and WorkPoint =@WorkPoint", idList);
            sql += string.Format(@"DELETE FROM dbo.LANTAVIAInventoryInspectionList 
 WHERE InvGroupID IN ({0}) and WorkPoint =@WorkPoint", idList);
            try
            {
                if (SqlHelper.CmdExecuteNonQueryLi(sql, parameters.ToArray()) > 0)
                {

                }
            }
            catch (System.Exception ex)
            {

                throw new System.Exception(ex.Message);
            }

            return result;

        }


        /// <summary>
        /// Returns a page of the items at the current work point for a picker, optionally filtered
        /// by a part of the item code.
        /// </summary>
        public DataTable Getinv(string invcode, ref Pagination jqgridparam)
        {
            var WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            List<DbParameter> parameter = new List<DbParameter>();
            DataTable dt = new DataTable();
            string conditionSql = "";


            // An empty or null invcode adds no condition, so every item at the work point is
            // listed.
            if (!string.IsNullOrEmpty(invcode))
            {
                conditionSql = conditionSql + " and invcode like '%' + @InvCode + '%'";
                parameter.Add(new SqlParameter("@InvCode", invcode));
            }

            // conditionSql holds only fixed text with a placeholder, so the typed code is passed
            // as @InvCode and never placed in the SQL itself.
            var strSql = @"select ID,InvCode,InvName,InvDesc,InvUnit,WorkPoint  from LANTAVIAInventory where workpoint=@WorkPoint" + conditionSql;
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));

            return Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);



        }

        /// <summary>
        /// Lists the inspection groups of the current work point for a drop-down.
        /// </summary>
        public DataTable GetGroupCode()
        {
            var WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            var LoginUserCode = AlviZo.Code.OperatorProvider.Provider.GetCurrent().RoleEnCode;
            // The first SELECT adds a row with an empty ID and name ahead of the groups. DISTINCT
            // removes repeated ID and name pairs.
            var strSql = @"select '' as ID,'' as GroupName 
union all
SELECT distinct ID,GroupName FROM LANTAVIAInspectionGroup  where WorkPoint=@WorkPoint";

            DataTable dt = AlviZo.Data.Extensions.SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@WorkPoint", WorkPoint ?? "") });

            return dt;
        }

        /// <summary>
        /// Deletes a single inspection item by ID. There is no WorkPoint filter and no result is
        /// returned.
        /// </summary>
        public void DeleteINvItem(string ID)
        {
            string deleteSql = "DELETE FROM dbo.LANTAVIAInventoryInspectionList WHERE ID=@ID";
            SqlHelper.ExecuteNonQuery(deleteSql, new SqlParameter[] { new SqlParameter("@ID", ID ?? "") });

        }
        /// <summary>
        /// Returns a page of inspection items whose ListCode equals the given code exactly.
        /// </summary>
        public DataTable GetLANTAVIAInventoryInspectionList(string ListCode, ref Pagination jqgridparam)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            var strSql = @"select  ID,ListCode,ListName,Unit,SetValueMax,SetValueMin,Enable,MUSERName,MTIME from LANTAVIAInventoryInspectionList
                            WHERE ListCode=@ListCode ";
            parameter.Add(new SqlParameter("@ListCode", ListCode ?? ""));

            return Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Reads the items of LANTAVIAInspectionList for one group. This is a different table from
        /// LANTAVIAInventoryInspectionList, which the neighbouring methods use.
        /// </summary>
        public DataTable GetInspectionListInfo(string ID)
        {
            DataTable dt = new DataTable();

            var strSql = @"	
 select ID,ListCode,ListName,Unit,SetValueMax,SetValueMin,  CASE  WHEN Enable=0 THEN '否' else '是' END Enable
  from LANTAVIAInspectionList  where GroupID=@GroupID";


            return SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@GroupID", ID ?? "") });
        }

        /// <summary>
        /// Returns every item of one inventory inspection group without paging.
        /// </summary>
        public DataTable GetLANTAVIAInventoryInspectionList2(string BID)
        {
            string sql = string.Empty;
            DataTable dt = null;

            sql = @" select ID,ListCode,ListName,Unit,SetValueMax,SetValueMin,  
										CASE  WHEN Enable='1' THEN '是' else '否' END Enable from LANTAVIAInventoryInspectionList
										 where InvGroupID=@BID";

            dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@BID", BID ?? "") });

            return dt;
        }
        #region 料品不良组
        /// <summary>
        /// Imports inventory bad-group links from the Excel file at savePath. It checks every row,
        /// then inserts all rows in one batch, and returns a success or error message instead of
        /// throwing.
        /// </summary>
        public string UploadFileInvBadGroup(string savePath)
        {
            try
            {
                // i starts at 1 and is increased before each row is handled, so the first data row
                // reports as row 2. That matches the sheet's own numbering when the header sits on
                // row 1.
                int i = 1;
                string result = "";
                string MUSER = OperatorProvider.Provider.GetCurrent().UserCode;
                string MUSER_NAME = OperatorProvider.Provider.GetCurrent().UserName;
                string WORKPOINT = OperatorProvider.Provider.GetCurrent().Location;
                // MTIME is stored as a string in the server's current culture format, and one
                // value is shared by every inserted row.
                string MTIME = System.DateTime.Now.ToString();
                SqlConnection conn = SqlHelper.GetDataCenterConn();
                //sql
                string sql = "";
                List<SqlParameter> insertParameters = new List<SqlParameter>();
                insertParameters.Add(new SqlParameter("@MUSER", MUSER));
                insertParameters.Add(new SqlParameter("@MUSERName", MUSER_NAME));
                insertParameters.Add(new SqlParameter("@MTIME", MTIME));
                insertParameters.Add(new SqlParameter("@WorkPoint", WORKPOINT));

                int iresult = 0;

                // The sheet's column headers must match the Chinese column names used below, or
                // the row indexers throw.
                DataTable SourceDataTable = FileToExcel.ExcelToTable(savePath);
                foreach (DataRow oRow in SourceDataTable.Rows)
                {
                    i = i + 1;
                    string Status = "";
                    // Values are trimmed and upper-cased before use. Upper-casing does not change
                    // Chinese text such as the 是 checked later.
                    string InvCode = oRow["料品代码"].ToString().Trim().ToUpper();
                    string BadCodeGroup = oRow["不良代码组代码"].ToString().Trim().ToUpper();
                    string BadReason = oRow["不良原因组代码"].ToString().Trim().ToUpper();
                    string Enable = oRow["是否启用"].ToString().Trim().ToUpper();

                    if (InvCode == "" || InvCode == null)
                    {
                        throw new System.Exception("第 " + i.ToString() + " 行料品代码不能为空！");
                    }

                    if (BadCodeGroup == "" || BadCodeGroup == null)
                    {
                        throw new System.Exception("第 " + i.ToString() + " 行不良代码组代码不能为空！");
                    }

                    if (BadReason == "" || BadReason == null)
                    {
                        throw new System.Exception("第 " + i.ToString() + " 行不良原因组代码不能为空！");
                    }

                    if (Enable == "" || Enable == null)
                    {
                        throw new System.Exception("第 " + i.ToString() + " 行是否启用不能为空！");
                    }

                    #region 判断资料是否存在
                    // Four result sets come back in one call: the item, the bad-code group, the
                    // bad-reason group, and any existing link with the same three codes. They are
                    // read as Tables[0] to [3] in that order.
                    string sqlVerify = @"select ID from dbo.LANTAVIAInventory where InvCode=@InvCode and WorkPoint=@WorkPoint";
                    sqlVerify += @"    select ID from LANTAVIABadCodeGroup where BCGCode=@BadCodeGroup and WorkPoint=@WorkPoint";
                    sqlVerify += @"    select ID from LANTAVIABadReasonGroup where BRGCode=@BadReason and WorkPoint=@WorkPoint";

                    sqlVerify += @"    select a.ID from LANTAVIAInventoryBadGroup a 
                              inner join LANTAVIABadCodeGroup b on a.BCGroupID=b.ID and a.WorkPoint=b.WorkPoint
                              inner join LANTAVIABadReasonGroup c on a.BRGroupID=c.ID and a.WorkPoint=c.WorkPoint
			                  where a.InvCode=@InvCode and b.BCGCode=@BadCodeGroup and c.BRGCode=@BadReason and a.WorkPoint=@WorkPoint";
                    SqlParameter[] verifyParameters = new SqlParameter[]
                    {
                        new SqlParameter("@InvCode", InvCode),
                        new SqlParameter("@WorkPoint", WORKPOINT),
                        new SqlParameter("@BadCodeGroup", BadCodeGroup),
                        new SqlParameter("@BadReason", BadReason)
                    };

                    // Each row is checked in its own database call, and nothing is inserted until
                    // every row has passed, so one bad row leaves the table unchanged.
                    DataSet ds = SqlHelper.GetDataSetBySql(sqlVerify, verifyParameters);

                    if (ds.Tables[0] == null || !(ds.Tables[0].Rows.Count > 0))
                    {
                        throw new System.Exception("料品代码: " + InvCode + " 不存在！");
                    }
                    if (ds.Tables[1] == null || !(ds.Tables[1].Rows.Count > 0))
                    {
                        throw new System.Exception("不良代码组代码: " + BadCodeGroup + " 不存在！");
                    }
                    if (ds.Tables[2] == null || !(ds.Tables[2].Rows.Count > 0))
                    {
                        throw new System.Exception("不良原因组代码: " + BadReason + " 不存在！");
                    }
                    // Only links already stored are found here. Two identical rows in the same
                    // file both pass this check.
                    if (ds.Tables[3].Rows.Count > 0)
                    {
                        throw new System.Exception("第 " + i.ToString() + " 行,料品: " + InvCode + " 已绑定相同不良信息！");
                    }
                    #endregion

                    // Only the exact text 是 enables the link. Any other non-empty value, such as
                    // Y, stores 0.
                    if (Enable == "是")
                    {
                        Status = "1";
                    }
                    else
                    {
                        Status = "0";
                    }
                    // The shared parameters @MUSER, @MUSERName, @MTIME and @WorkPoint are used
                    // unnumbered. The row-specific ones carry the {0} suffix.
                    sql += @"INSERT INTO dbo.LANTAVIAInventoryBadGroup
                            ( ID,InvCode,BCGroupID,BRGroupID,Enable,MUSER,MUSERName,MTIME,WorkPoint)
							 Values(NEWID(),@InvCode{0},@BCGroupID{0},@BRGroupID{0},@Enable{0},@MUSER,@MUSERName,@MTIME,@WorkPoint)";
                    // Formatting the whole accumulated text puts i in place of {0}. Earlier rows
                    // already had their {0} replaced, so only the new statement changes: row 2
                    // gets @InvCode2, row 3 gets @InvCode3.
                    sql = string.Format(sql, i);
                    // The group IDs come from the verification result sets, so the stored link
                    // uses IDs, not the codes typed in the sheet.
                    insertParameters.Add(new SqlParameter("@InvCode" + i, InvCode));
                    insertParameters.Add(new SqlParameter("@BCGroupID" + i, ds.Tables[1].Rows[0]["ID"].ToString()));
                    insertParameters.Add(new SqlParameter("@BRGroupID" + i, ds.Tables[2].Rows[0]["ID"].ToString()));
                    insertParameters.Add(new SqlParameter("@Enable" + i, Status));
                }
                // A count of zero or less returns the no-valid-data message instead of the success
                // text.
                iresult = SqlHelper.CmdExecuteNonQueryLi(sql, insertParameters.ToArray());
                if (iresult > 0)
                {
                    result = "导入成功";
                }
                else
                {
                    return "无有效的导入数据。";
                }
                return result;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion
        #endregion

        #region 克隆
        /// <summary>
        /// Lists the work points other than the given one for a drop-down, with an empty row first.
        /// </summary>
        public DataTable GetWorkPointNotInID(string WorkPointCode)
        {

            // The NOLOCK hint lets the read proceed without waiting on locks, so uncommitted rows
            // can appear in the list.
            var strSql = @"select '' as WorkPointCode,'' as WorkPointName union all
SELECT WorkPointCode,WorkPointName FROM dbo.Sys_WorkPoint WITH (NOLOCK) WHERE WorkPointCode <>@WorkPointCode 
";
            // A trailing comma on the code is removed before comparing. A null WorkPointCode
            // throws here.
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@WorkPointCode", WorkPointCode.TrimEnd(',')) });

            return dt;
        }

        /// <summary>
        /// Copies every LANTAVIAConfiguration and LANTAVIAType row from the source work point
        /// (WorkPoint) to the target (WorkPointCode), with new IDs, the current time and the
        /// current user.
        /// </summary>
        public string CloneWorkPointByCode(string WorkPoint, string WorkPointCode)
        {
            string result = "";
            string MUSER = OperatorProvider.Provider.GetCurrent().UserCode;
            string MUSERName = OperatorProvider.Provider.GetCurrent().UserName;
            string sql = string.Empty;
            Guid newID = Guid.NewGuid();
            // The copy does not check what already exists, so cloning the same pair twice inserts
            // the rows twice.
            sql += @"INSERT INTO LANTAVIAConfiguration(ID, Code, Name, Enable, Figure, MTIME, MUSER, MUSERName, WorkPoint)
                        SELECT  newid(),Code,Name,Enable,Figure,getdate(),@MUSER,@MUSERName,@NewWorkPoint
                        FROM LANTAVIAConfiguration 
						where WorkPoint=@SourceWorkPoint
";
            sql += @"INSERT INTO LANTAVIAType(ID,  TableCode,  ColumnCode,  Code,  Name,  Enable,  MTIME,  MUSER,  MUSERName,  WorkPoint)
                        SELECT  newid(),TableCode,ColumnCode,Code,Name,Enable,getdate(),@MUSER,@MUSERName,@NewWorkPoint
                        FROM LANTAVIAType 
						where WorkPoint=@SourceWorkPoint
";


            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@MUSER", MUSER),
                new SqlParameter("@MUSERName", MUSERName),
                new SqlParameter("@NewWorkPoint", WorkPointCode ?? ""),
                new SqlParameter("@SourceWorkPoint", WorkPoint ?? "")
            };

            try
            {
                // Zero affected rows, for example when the source work point has no rows in either
                // table, returns the "克隆失败" message.
                if (SqlHelper.CmdExecuteNonQueryLi(sql, parameters) > 0)
                {

                }
                else
                {
                    result = "克隆失败";
                }
            }
            catch (System.Exception ex)
            {

                throw new System.Exception(ex.Message);
            }

            return result;
        }
        #endregion

        #region 删除表
        /// <summary>
        /// Deletes the current work point's rows from each table named in TableCode, a JSON array
        /// of objects with a Code field such as [{"Code":"T1"},{"Code":"T2"}]. It returns an empty
        /// string, or a message on failure, and never throws.
        /// </summary>
        public string DeleteTableByCode(string TableCode)
        {
            string MUSER = OperatorProvider.Provider.GetCurrent().UserCode;
            string MUSERName = OperatorProvider.Provider.GetCurrent().UserName;
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            string result = "";



            string sql = string.Empty;

            // A text that is not a JSON array of objects throws here, outside the try block below.
            JArray matchArray = (JArray)JsonConvert.DeserializeObject(TableCode);
            List<SqlParameter> parameters = new List<SqlParameter>();
            // One @WorkPoint is shared by every generated statement.
            parameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            int tableIndex = 0;

            foreach (var jsonObj in matchArray)
            {
                JObject job = (JObject)jsonObj;
                tableIndex++;
                // Each table name is passed as @TableN and resolved with OBJECT_ID. QUOTENAME then
                // brackets its schema and name to build the DELETE text, which sp_executesql runs
                // with the work point as a parameter. A name that does not resolve gives a NULL
                // @stmtN under default settings.
                sql += string.Format(@"    DECLARE @stmt{0} nvarchar(max) = N'delete ' + QUOTENAME(OBJECT_SCHEMA_NAME(OBJECT_ID(@Table{0}))) + N'.' + QUOTENAME(OBJECT_NAME(OBJECT_ID(@Table{0}))) + N' where WorkPoint=@WorkPoint';
    EXEC sp_executesql @stmt{0}, N'@WorkPoint nvarchar(max)', @WorkPoint = @WorkPoint;    ", tableIndex);
                // The numbering matches the DECLARE above: the first entry binds @Table1 and
                // @stmt1, the second @Table2 and @stmt2.
                parameters.Add(new SqlParameter("@Table" + tableIndex, job["Code"].ToString()));

            }

            try
            {
                // Zero affected rows, such as when no listed table has rows for this work point,
                // returns the "清除失败" message.
                if (SqlHelper.CmdExecuteNonQueryLi(sql, parameters.ToArray()) > 0)
                {

                }
                else
                {
                    result = "清除失败";
                }
            }
            catch (System.Exception ex)
            {
                // Unlike most methods here, a database error is returned as text and not rethrown.
                result = ex.Message;
            }

            return result;
        }
        #endregion

    }
}
