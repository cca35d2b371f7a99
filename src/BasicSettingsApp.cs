/*
 * Maintains basic-settings master data: storage locations, box records, moulds and their accounts,
 * bad codes, and the LANTAVIAType and LANTAVIAConfiguration rows, plus blank-first lookup lists
 * for drop-downs. Most write methods take a JSON string from the caller and read its fields into
 * text parameters through TextParameter. They then run one parameterised SQL batch through
 * SqlHelper and stamp rows with the current operator's UserCode, UserName and Location, where
 * Location is stored as WorkPoint. Delete methods check dependent tables inside the SQL batch and
 * stop with RAISERROR, so the rule lives in the database round trip rather than in C#. Some
 * methods return failure text while others rethrow it, so callers must handle both styles.
 * GetLANTAVIAWarehouseInfoId shares the Invmes table with ClearTemp, which empties it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlviZo.Code;
using AlviZo.Data;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;

namespace AlviZo.Application
{
    public partial class BasicSettingsApp : RepositoryFactory<LANTAVIAVendor>
    {

        /// <summary>
        /// Wraps a value as a text SqlParameter: null becomes an empty string and anything else
        /// goes through ToString(), so every parameter in this class is sent as text. Passing a
        /// JToken from a missing JSON key therefore gives "" instead of throwing.
        /// </summary>
        private static SqlParameter TextParameter(string name, object value)
        {
            return new SqlParameter(name, value == null ? "" : value.ToString());
        }

        private static string BuildIdList(string idList, List<SqlParameter> parameters)
        {
            List<string> names = new List<string>();
            foreach (string item in idList.Split(','))
            {
                string id = item.Trim().Trim('\'', '"').Trim();
                if (id.Length == 0)
                {
                    continue;
                }
                // Names are numbered from the count of names built in this call, so a caller must
                // pass a list that holds no other @IDn parameters or the names would repeat.
                string name = "@ID" + names.Count;
                names.Add(name);
                parameters.Add(new SqlParameter(name, id));
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// Deletes each location listed in a JSON array of objects that carry ID and LocationCode,
        /// limited to the operator's WorkPoint. Each item runs as its own SQL batch, so an item
        /// that fails does not stop the others, and deletes that already ran stay done. Only the
        /// message of the last failing item is returned, and an empty string means no item reported
        /// an error.
        /// </summary>
        public string DeleteStack(string keyValue)
        {
            var location = OperatorProvider.Provider.GetCurrent().Location;
            string erroInfo = "";
            // The JSON must be an array and each element an object; otherwise the casts here and
            // below throw before any delete runs.
            JArray jsonArray = (JArray)JsonConvert.DeserializeObject(keyValue);
            string sql1 = String.Empty;
            foreach (JToken items in jsonArray)
            {

                //判断条件：库位库存是否为空，如不为空则删除失败
                JObject jsonObject = (JObject)items;
                // The existence check joins lot rows to locations on LocationCode and WorkPoint.
                // Because the WHERE filters on b.ID, only lot rows whose location matches @ID and
                // whose Quantity is above zero block the delete. RAISERROR substitutes
                // @LocationCode into %s, and RETURN ends the batch so the DELETE is skipped.
                sql1 = @"
                            IF  EXISTS(SELECT * FROM dbo.LANTAVIAWareHouseLotInfo a
                                        LEFT JOIN dbo.LANTAVIALocation b ON a.LocationCode=b.LocationCode and a.WorkPoint=b.WorkPoint
                                         where b.ID  = @ID and a.Quantity>0)
                            BEGIN
                                  RAISERROR('选中库位%s在库存中已经有库存，请先确认!',16,1,@LocationCode);
                                        RETURN
                            END
                            DELETE FROM dbo.LANTAVIALocation  WHERE ID = @ID and WorkPoint =@WorkPoint";
                // Here ID and LocationCode are read with ToString() directly, so an item missing
                // either key throws a NullReferenceException outside the try block and ends the
                // loop.
                SqlParameter[] parameters = new SqlParameter[]
                {
                    TextParameter("@ID", jsonObject["ID"].ToString()),
                    TextParameter("@WorkPoint", location),
                    TextParameter("@LocationCode", jsonObject["LocationCode"].ToString())
                };
                try
                {
                    SqlHelper.ExecuteNonQuery(sql1, parameters);
                }
                catch (Exception ee)
                {
                    // Each failure overwrites the previous message, so earlier failures in the
                    // same call are not reported.
                    erroInfo = ee.Message;
                }

            }
            return erroInfo;
        }
        //清除临时表
        public void ClearTemp()
        {
            // Empties the rows that GetLANTAVIAWarehouseInfoId merges into its result.
            Invmes.Rows.Clear();
        }

        //根据ID查询仓库
        public DataTable GetLANTAVIAWarehouseInfoId(string ID, ref Code.Pagination jqgridparam)
        {
            // Reads warehouses at the operator's WorkPoint, optionally limited to a
            // comma-separated list of IDs. It returns a copy in which every column is text, with
            // the rows of Invmes added when that table has any. The jqgridparam argument is not
            // read here.
            var location = OperatorProvider.Provider.GetCurrent().Location;
            DataTable info = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            string sql = @" select ID,WarehouseCode,WarehouseName ,Enable,BatchEnable,Asset,Proxy,InCost from LANTAVIAWarehouse where WorkPoint=@WorkPoint ";
            parameter.Add(TextParameter("@WorkPoint", location));
            // A null, empty or whitespace ID means all warehouses at the WorkPoint; otherwise
            // BuildIdList adds @ID0, @ID1 and so on to the IN clause.
            if (!string.IsNullOrWhiteSpace(ID))
            {
                List<SqlParameter> idParameters = new List<SqlParameter>();
                sql += " and Id in (" + BuildIdList(ID, idParameters) + ") ";
                parameter.AddRange(idParameters);
            }
            DataTable dt = Repository().FindDataSetBySql(sql, parameter.ToArray()).Tables[0];
            // Clone copies only the schema, with no rows, which is why the column types can still
            // be changed in the loop below; a DataTable refuses a type change once a column holds
            // data.
            DataTable _ClonedReportExcelSQLdt = dt.Clone();
            foreach (DataColumn col in _ClonedReportExcelSQLdt.Columns)
            {
                col.DataType = typeof(String);
            }
            foreach (DataRow row in dt.Rows)
            {
                DataRow dr = _ClonedReportExcelSQLdt.NewRow();
                foreach (DataColumn col in _ClonedReportExcelSQLdt.Columns)
                {
                    // ToString() turns DBNull into an empty string and other values into their
                    // text form, so a null Enable, for example, comes back as "".
                    dr[col.ColumnName] = row[col.ColumnName].ToString();
                }
                _ClonedReportExcelSQLdt.Rows.Add(dr);
            }
            if (Invmes.Rows.Count > 0)
            {
                // Merge with preserveChanges false adds the Invmes rows to the converted table.
                // Those rows stay until ClearTemp empties Invmes, so they appear in every call
                // made before then.
                _ClonedReportExcelSQLdt.Merge(Invmes, false);
            }
            return _ClonedReportExcelSQLdt;
        }


        /// <summary>
        /// Deletes box records listed in a JSON array of objects with BoxNumber and ID, refusing
        /// any box number that has rows in LANTAVIAWorkingCapitalBoxAccount. Items run one by one
        /// as in DeleteStack, and only the last error message is returned. No WorkPoint limit is
        /// applied here.
        /// </summary>
        public string DeleteBoxes(string keyValue)
        {
            var location = OperatorProvider.Provider.GetCurrent().Location;
            string erroInfo = "";
            JArray jsonArray = (JArray)JsonConvert.DeserializeObject(keyValue);
            string sql1 = String.Empty;
            foreach (JToken items in jsonArray)
            {

                //判断条件：周转箱已使用台账有使用记录则不可删除
                JObject jsonObject = (JObject)items;
                // The existence check uses the BoxNumber sent in the item, while the DELETE uses
                // its ID; the batch does not check that the two belong to the same row.
                sql1 = @"
                            IF  EXISTS(SELECT * FROM dbo.LANTAVIAWorkingCapitalBoxAccount a
                                         where a.BoxNumber=@BoxNumber )
                            BEGIN
                                  RAISERROR('选中库周转箱已经维护台账信息，请先确认!', 16, 1);
                RETURN
    END
                            DELETE FROM dbo.LANTAVIAWorkingCapitalBox WHERE ID = @ID ";
                // The JTokens are passed straight to TextParameter, so a missing key becomes an
                // empty string instead of throwing.
                SqlParameter[] parameters = new SqlParameter[]
                {
                    TextParameter("@BoxNumber", jsonObject["BoxNumber"]),
                    TextParameter("@ID", jsonObject["ID"])
                };
                try
                {
                    SqlHelper.ExecuteNonQuery(sql1, parameters);
                }
                catch (Exception ee)
                {
                    erroInfo = ee.Message;
                }

            }
            return erroInfo;
        }



        //删除模具
        public string DeleteMould(string keyValue)
        {
            // Deletes moulds listed in a JSON array of objects with MouldNumber and ID, refusing
            // any mould number that already has rows in LANTAVIAMouldAccount. Items run one by
            // one, only the last error message is returned, and no WorkPoint limit is applied.
            string erroInfo = "";
            JArray jsonArray = (JArray)JsonConvert.DeserializeObject(keyValue);
            string sql1 = String.Empty;
            foreach (JToken items in jsonArray)
            {

                //判断条件：模具已维护台账则不可删除
                JObject jsonObject = (JObject)items;
                // RAISERROR with severity 16 raises an error to the client, and RETURN keeps the
                // DELETE from running for this item.
                sql1 = @"
                            IF  EXISTS(SELECT Id FROM dbo.LANTAVIAMouldAccount a
                                         where a.MouldNumber=@MouldNumber)
                            BEGIN
                                  RAISERROR('选中模具已经维护台账信息，请先确认!', 16, 1);
                RETURN
    END
                            DELETE FROM dbo.LANTAVIAMould WHERE ID = @ID ";
                SqlParameter[] parameters = new SqlParameter[]
                {
                    TextParameter("@MouldNumber", jsonObject["MouldNumber"]),
                    TextParameter("@ID", jsonObject["ID"])
                };
                try
                {
                    SqlHelper.ExecuteNonQuery(sql1, parameters);
                }
                catch (Exception ee)
                {
                    erroInfo = ee.Message;
                }

            }
            return erroInfo;
        }
        //删除模具台账
        public string DeleteMouldAccount(string keyValue)
        {
            // Deletes mould account rows listed in a JSON array of objects with MouldCode and ID,
            // refusing any code that already appears in LANTAVIAMouldLog. The per-item loop, error
            // handling and return value follow DeleteMould.
            string erroInfo = "";
            JArray jsonArray = (JArray)JsonConvert.DeserializeObject(keyValue);
            string sql1 = String.Empty;
            foreach (JToken items in jsonArray)
            {

                //判断条件：模具台账已有使用记录则不可删除
                JObject jsonObject = (JObject)items;
                // The log check is keyed on MouldCode from the item, while the DELETE targets the
                // row by ID.
                sql1 = @"
                            IF  EXISTS(SELECT Id FROM dbo.LANTAVIAMouldLog a
                                     where a.MouldCode=@MouldCode)
                        BEGIN
                              RAISERROR('选中模具已经存在使用记录，请先确认!', 16, 1);
            RETURN
END
                        DELETE FROM dbo.LANTAVIAMouldAccount WHERE ID = @ID ";
                SqlParameter[] parameters = new SqlParameter[]
                {
                    TextParameter("@MouldCode", jsonObject["MouldCode"]),
                    TextParameter("@ID", jsonObject["ID"])
                };
                try
                {
                    SqlHelper.ExecuteNonQuery(sql1, parameters);
                }
                catch (Exception ee)
                {
                    erroInfo = ee.Message;
                }
            }
            return erroInfo;
        }



        /// <summary>
        /// Deletes bad codes in one statement from an ID list wrapped in one leading and one
        /// trailing character, limited to the operator's WorkPoint. Unlike the JSON-array deletes,
        /// a failure is rethrown, so the returned string is always empty when the method returns
        /// normally.
        /// </summary>
        public string DeleteBadCode(string keyValue)
        {
            var location = OperatorProvider.Provider.GetCurrent().Location;
            string erroInfo = "";
            // Drops the first and last character. For example, "['x','y',]" becomes "'x','y',",
            // and then TrimEnd removes the trailing comma. The input needs at least two
            // characters, or Substring throws.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);

            List<SqlParameter> parameters = new List<SqlParameter>();
            string sql = string.Empty;
            // BuildIdList fills the list with @ID0..@IDn before @WorkPoint is added, so the names
            // cannot collide.
            sql = string.Format("DELETE FROM dbo.LANTAVIABadCode  WHERE ID IN ({0}) and WorkPoint =@WorkPoint", BuildIdList(keyValue.TrimEnd(','), parameters));
            parameters.Add(TextParameter("@WorkPoint", location));
            try
            {
                SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());
            }
            catch (Exception ee)
            {
                // Only the message is carried over; callers see a plain Exception without the
                // original type or stack trace.
                throw new Exception(ee.Message);
            }
            return erroInfo;
        }


        /// <summary>
        /// Lists warehouse codes and names for the operator's WorkPoint, with an extra row whose
        /// code and name are both empty, for use as a blank choice.
        /// </summary>
        public DataTable GetWarehouse()
        {
            var location = OperatorProvider.Provider.GetCurrent().Location;
            // WITH (NOLOCK) reads without taking shared locks, so rows from uncommitted writes can
            // appear in the list. The blank row is added by UNION ALL rather than by a filter, so
            // it appears whatever the WorkPoint.
            string sql1 = @"
	 select '' as WarehouseCode,'' as WarehouseName 
union all
SELECT [WarehouseCode],[WarehouseName] FROM [LANTAVIAWarehouse] WITH (NOLOCK) WHERE  1=1 ";
            sql1 += " and WorkPoint=@WorkPoint";
            DataTable Data = SqlHelper.GetDataTableBySql(sql1, new SqlParameter[] { TextParameter("@WorkPoint", location) });
            return Data;
        }

        /// <summary>
        /// Lists the Code and Name pairs from LANTAVIAType for the given table code where
        /// ColumnCode is 'Type', returned as Type and TypeName with a blank row added. This
        /// overload takes a string, so it sits beside object.GetType() rather than replacing it. No
        /// WorkPoint limit is applied.
        /// </summary>
        public DataTable GetType(string tableName)
        {
            string sql1 = @"
	 select '' as Type,'' as TypeName 
union all
SELECT Code AS Type,Name as TypeName  FROM [LANTAVIAType] WITH (NOLOCK) WHERE  TableCode=@TableCode AND ColumnCode='Type' ";
            DataTable Data = SqlHelper.GetDataTableBySql(sql1, new SqlParameter[] { TextParameter("@TableCode", tableName) });
            return Data;
        }
        /// <summary>
        /// Lists every box number, plus one empty value, with no WorkPoint or other filter.
        /// </summary>
        public DataTable GetBoxNumber()
        {
            string sql1 = @"select '' as BoxNumber
                          union all
                          SELECT BoxNumber  FROM [LANTAVIAWorkingCapitalBox]  ";
            DataTable Data = SqlHelper.GetDataTableBySql(sql1);
            return Data;
        }

        /// <summary>
        /// Lists every mould number, plus one empty value, with no filter.
        /// </summary>
        public DataTable GetMouldNumber()
        {
            string sql1 = @"select '' as MouldNumber
                          union all
                          SELECT MouldNumber  FROM [LANTAVIAMould]  ";
            DataTable Data = SqlHelper.GetDataTableBySql(sql1);
            return Data;
        }

        /// <summary>
        /// Lists every mould code from LANTAVIAMouldAccount, plus one empty value, with no filter.
        /// </summary>
        public DataTable GetMouldCode()
        {
            string sql1 = @"select '' as MouldCode
                          union all
                          SELECT MouldCode  FROM [LANTAVIAMouldAccount]  ";
            DataTable Data = SqlHelper.GetDataTableBySql(sql1);
            return Data;
        }

        /// <summary>
        /// 基本设置-库位-新增
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string InsertStack(string keyValue)
        {

            // The JSON must contain Warehouse, StackCode, StackName, Qu, Pai, Jia, Ceng and Ge;
            // each is read with ToString(), so a missing key throws a NullReferenceException
            // before the try block. Only database errors become the returned message; other
            // failures propagate to the caller.
            JObject jsonObject = keyValue.ToJObject();
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;

            var location = OperatorProvider.Provider.GetCurrent().Location;
            string info = "";
            //查询仓库ID
            string sql = @"select * from LANTAVIAWarehouse where WarehouseCode=@WarehouseCode and WorkPoint=@WorkPoint";
            SqlParameter[] warehouseParameters = new SqlParameter[]
            {
                TextParameter("@WarehouseCode", jsonObject["Warehouse"].ToString()),
                TextParameter("@WorkPoint", location)
            };
            // Finds the warehouse row whose code and WorkPoint match, so its ID can be stored as
            // WHID. If no warehouse matches, Rows[0] below throws before the insert runs.
            var Data = SqlHelper.GetDataTableBySql(sql, warehouseParameters);

            string sql1 = string.Empty;
            // A location counts as a duplicate only when LocationCode, LocationName, WHID and
            // WorkPoint all match. The same code with a different name is therefore inserted. If
            // the subquery finds more than one row, SQL Server raises an error rather than
            // choosing a branch.
            sql1 = @"IF ((SELECT 1 FROM LANTAVIALocation WHERE LocationCode=@LocationCode AND LocationName=@LocationName AND WHID=@WHID AND WorkPoint=@WorkPoint ) IS NULL)
	                    BEGIN
		                    INSERT INTO dbo.LANTAVIALocation
                                ( ID ,LocationCode ,LocationName ,WHID ,MUSER ,
                                    MUSERName ,MTIME ,WorkPoint ,Region,Row,GoodsShelf ,Tier,Grid) Values(NEWID(),@LocationCode,@LocationName,@WHID,@MUSER,@MUSERName,GETDATE(),@WorkPoint,@Region,@Row,@GoodsShelf,@Tier,@Grid)
	                    END
                    ELSE
	                    BEGIN
		                    RAISERROR('库位已存在',16,1);
	                    END	";
            // The JSON keys Qu, Pai, Jia, Ceng and Ge feed the Region, Row, GoodsShelf, Tier and
            // Grid columns in that order.
            SqlParameter[] parameters = new SqlParameter[]
            {
                TextParameter("@LocationCode", jsonObject["StackCode"].ToString()),
                TextParameter("@LocationName", jsonObject["StackName"].ToString()),
                TextParameter("@WHID", Data.Rows[0]["ID"].ToString()),
                TextParameter("@MUSER", userCode),
                TextParameter("@MUSERName", userName),
                TextParameter("@WorkPoint", location),
                TextParameter("@Region", jsonObject["Qu"].ToString()),
                TextParameter("@Row", jsonObject["Pai"].ToString()),
                TextParameter("@GoodsShelf", jsonObject["Jia"].ToString()),
                TextParameter("@Tier", jsonObject["Ceng"].ToString()),
                TextParameter("@Grid", jsonObject["Ge"].ToString())
            };
            try
            {
                // A successful insert affects one row; an empty result string means success, and
                // zero rows affected gives the fixed failure text.
                if (SqlHelper.ExecuteNonQuery(sql1, parameters) > 0)
                {

                }
                else
                {
                    info = "新增失败";
                };
            }
            catch (Exception ex)
            {
                // The duplicate RAISERROR arrives here, so its text is returned rather than
                // thrown.
                info = ex.Message;
                return info;
            }

            return info;
        }
        /// <summary>
        /// 基本设置-周转箱-新增
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string InsertBoxes(string keyValue)
        {

            // Inserts one box record from JSON, with box number as the only duplicate key and no
            // WorkPoint column. Missing keys become empty strings through TextParameter. Database
            // errors, including the duplicate error, are returned as text, as in InsertStack.
            JObject jsonObject = keyValue.ToJObject();
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;

            string info = "";

            string sql1 = string.Empty;
            // The box number is checked across the whole table. The three clean cycle values go in
            // as text, so conversion to the column type happens on the SQL Server side.
            sql1 = @"IF ((SELECT 1 FROM LANTAVIAWorkingCapitalBox WHERE BoxNumber=@BoxNumber) IS NULL)
	                    BEGIN
		                    	INSERT INTO [dbo].[LANTAVIAWorkingCapitalBox] ([ID], [BoxNumber], [BoxName], [Type], [Version], [Specification], [Describe], [FirstCleanCycle], [SecondCleanCycle], [ThirdCleanCycle], [MTIME], [MUser], [MUSERName]) 
                                                                  VALUES (NEWID(), @BoxNumber, @BoxName, @Type, @Version, @Specification, @Describe, @FirstCleanCycle, @SecondCleanCycle, @ThirdCleanCycle, GETDATE(), @MUser, @MUSERName);

	                    END
                    ELSE
	                    BEGIN
		                    RAISERROR('周转箱编码已存在，操作失败',16,1);
	                    END	";
            SqlParameter[] parameters = new SqlParameter[]
            {
                TextParameter("@BoxNumber", jsonObject["BoxNumber"]),
                TextParameter("@BoxName", jsonObject["BoxName"]),
                TextParameter("@Type", jsonObject["Type"]),
                TextParameter("@Version", jsonObject["Version"]),
                TextParameter("@Specification", jsonObject["Specification"]),
                TextParameter("@Describe", jsonObject["Describe"]),
                TextParameter("@FirstCleanCycle", jsonObject["FirstCleanCycle"]),
                TextParameter("@SecondCleanCycle", jsonObject["SecondCleanCycle"]),
                TextParameter("@ThirdCleanCycle", jsonObject["ThirdCleanCycle"]),
                TextParameter("@MUser", userCode),
                TextParameter("@MUSERName", userName)
            };
            try
            {
                if (SqlHelper.ExecuteNonQuery(sql1, parameters) > 0)
                {

                }
                else
                {
                    info = "新增失败";
                };
            }
            catch (Exception ex)
            {
                info = ex.Message;
                return info;
            }

            return info;
        }

        /// <summary>
        /// 基本设置-模具-新增
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string InsertMould(string keyValue)
        {

            // Inserts one mould from JSON, with MouldNumber as the duplicate key across the whole
            // table. Missing keys become empty strings, and errors are returned as text.
            JObject jsonObject = keyValue.ToJObject();
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;

            string info = "";

            string sql1 = string.Empty;
            sql1 = @"IF ((SELECT 1 FROM LANTAVIAMould WHERE MouldNumber=@MouldNumber) IS NULL)
	                    BEGIN
		                    	INSERT INTO [dbo].[LANTAVIAMould] ([ID], [MouldNumber], [MouldName], [Type], [Specification], [Unit],[EATTRIBUTE1], [MTIME], [MUser], [MUSERName]) 
                                                                  VALUES (NEWID(), @MouldNumber, @MouldName, @Type, @Specification, @Unit, @EATTRIBUTE1,GETDATE(), @MUser, @MUSERName);

	                    END
                    ELSE
	                    BEGIN
		                    RAISERROR('模具编码已存在，操作失败',16,1);
	                    END	";
            // The value sent under the JSON key Phone is stored in the EATTRIBUTE1 column.
            SqlParameter[] parameters = new SqlParameter[]
            {
                TextParameter("@MouldNumber", jsonObject["MouldNumber"]),
                TextParameter("@MouldName", jsonObject["MouldName"]),
                TextParameter("@Type", jsonObject["Type"]),
                TextParameter("@Specification", jsonObject["Specification"]),
                TextParameter("@Unit", jsonObject["Unit"]),
                TextParameter("@EATTRIBUTE1", jsonObject["Phone"]),
                TextParameter("@MUser", userCode),
                TextParameter("@MUSERName", userName)
            };
            try
            {
                if (SqlHelper.ExecuteNonQuery(sql1, parameters) > 0)
                {

                }
                else
                {
                    info = "新增失败";
                };
            }
            catch (Exception ex)
            {
                info = ex.Message;
                return info;
            }

            return info;
        }

        /// <summary>
        /// 基本设置-不良代码-新增
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string InsertBadCode(string keyValue)
        {

            // Inserts one bad code for the operator's WorkPoint with no duplicate check, and
            // BadCode and BadDesc are required keys. Database errors are rethrown rather than
            // returned, and an empty return means one row was inserted.
            JObject jsonObject = keyValue.ToJObject();
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;

            var location = OperatorProvider.Provider.GetCurrent().Location;
            string info = "";

            string sql = string.Empty;
            // BCGroupID receives the four-character text 'NULL', not a SQL NULL, because it is
            // written as a quoted literal.
            sql = @"INSERT INTO dbo.LANTAVIABadCode
                            ( ID ,BadCode ,BadDesc  ,MUSER ,
                              MUSERName ,MTIME ,WorkPoint,BCGroupID ) Values(NEWID(),@BadCode,@BadDesc,@MUSER,@MUSERName,GETDATE(),@WorkPoint,'NULL')";
            SqlParameter[] parameters = new SqlParameter[]
            {
                TextParameter("@BadCode", jsonObject["BadCode"].ToString()),
                TextParameter("@BadDesc", jsonObject["BadDesc"].ToString()),
                TextParameter("@MUSER", userCode),
                TextParameter("@MUSERName", userName),
                TextParameter("@WorkPoint", location)
            };
            try
            {
                if (SqlHelper.ExecuteNonQuery(sql, parameters) > 0)
                {

                }
                else
                {
                    info = "新增失败";
                };
            }
            catch (Exception ex2)
            {
                // Rethrowing keeps only the message text, as in DeleteBadCode.
                throw new Exception(ex2.Message);
            }

            return info;
        }
        /// <summary>
        /// 基本设置-不良代码-修改
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string UpdateBadCode(string keyValue)
        {
            // Updates a bad code by ID alone, taking the new BadCode and BadDesc from JSON. It
            // stamps the operator and time, and sets WorkPoint to the operator's Location whatever
            // it was before. An ID that matches no row gives the fixed failure text, and database
            // errors are rethrown.
            JObject jsonObject = keyValue.ToJObject();
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;

            var location = OperatorProvider.Provider.GetCurrent().Location;
            string info = "";

            string sql = string.Empty;
            sql = @"UPDATE dbo.LANTAVIABadCode set BadCode=@BadCode,BadDesc=@BadDesc,MUSER=@MUSER,MUSERName=@MUSERName,MTIME=GetDate(),WorkPoint=@WorkPoint WHERE ID=@ID";
            SqlParameter[] parameters = new SqlParameter[]
            {
                TextParameter("@BadCode", jsonObject["BadCode"].ToString()),
                TextParameter("@BadDesc", jsonObject["BadDesc"].ToString()),
                TextParameter("@MUSER", userCode),
                TextParameter("@MUSERName", userName),
                TextParameter("@WorkPoint", location),
                TextParameter("@ID", jsonObject["ID"].ToString())
            };
            try
            {
                if (SqlHelper.ExecuteNonQuery(sql, parameters) > 0)
                {

                }
                else
                {
                    info = "修改失败";
                };
            }
            catch (Exception ex2)
            {
                throw new Exception(ex2.Message);
            }

            return info;
        }

        /// <summary>
        /// 基本设置-库位-修改储位
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string UpdateStack(string keyValue)
        {
            // Updates a location by ID using the same warehouse lookup as InsertStack, so an
            // unknown warehouse code throws at Rows[0]. Unlike InsertStack, no duplicate check
            // runs before the update. Zero rows changed gives the failure text, and errors are
            // rethrown.
            JObject jsonObject = keyValue.ToJObject();
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;

            var location = OperatorProvider.Provider.GetCurrent().Location;
            string info = "";
            //查询仓库ID
            string sql = @"select * from LANTAVIAWarehouse where WarehouseCode=@WarehouseCode and WorkPoint=@WorkPoint";
            SqlParameter[] warehouseParameters = new SqlParameter[]
            {
                TextParameter("@WarehouseCode", jsonObject["Warehouse"].ToString()),
                TextParameter("@WorkPoint", location)
            };
            var Data = SqlHelper.GetDataTableBySql(sql, warehouseParameters);

            string sql1 = string.Empty;
            // Every column, including LocationCode and WorkPoint, is overwritten from the request
            // and the current operator, so the client must send the full set of values.
            sql1 = @"UPDATE dbo.LANTAVIALocation set LocationCode=@LocationCode,LocationName=@LocationName,WHID=@WHID,MUSER=@MUSER,MUSERName=@MUSERName,MTIME=GETDATE(),WorkPoint=@WorkPoint,Region=@Region,Row=@Row,GoodsShelf =@GoodsShelf,Tier=@Tier,Grid=@Grid WHERE ID=@ID";
            SqlParameter[] parameters = new SqlParameter[]
            {
                TextParameter("@LocationCode", jsonObject["StackCode"].ToString()),
                TextParameter("@LocationName", jsonObject["StackName"].ToString()),
                TextParameter("@WHID", Data.Rows[0]["ID"].ToString()),
                TextParameter("@MUSER", userCode),
                TextParameter("@MUSERName", userName),
                TextParameter("@WorkPoint", location),
                TextParameter("@ID", jsonObject["ID"].ToString()),
                TextParameter("@Region", jsonObject["Qu"].ToString()),
                TextParameter("@Row", jsonObject["Pai"].ToString()),
                TextParameter("@GoodsShelf", jsonObject["Jia"].ToString()),
                TextParameter("@Tier", jsonObject["Ceng"].ToString()),
                TextParameter("@Grid", jsonObject["Ge"].ToString())
            };
            try
            {
                if (SqlHelper.ExecuteNonQuery(sql1, parameters) > 0)
                {

                }
                else
                {
                    info = "修改失败";
                };
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return info;
        }

        /// <summary>
        /// 基本设置-周转箱-修改
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string UpdateBoxes(string keyValue)
        {
            // Updates a box record by ID. Every editable column except BoxNumber is overwritten,
            // and missing JSON keys write empty strings rather than keeping old values. Zero rows
            // changed gives the failure text, and errors are rethrown.
            JObject jsonObject = keyValue.ToJObject();
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;

            string info = "";

            string sql1 = string.Empty;
            sql1 = @"UPDATE [dbo].[LANTAVIAWorkingCapitalBox] SET [BoxName] = @BoxName, [Type] = @Type, [Version] = @Version, [Specification] = @Specification, [Describe] = @Describe, [FirstCleanCycle] = @FirstCleanCycle, [SecondCleanCycle] = @SecondCleanCycle, [ThirdCleanCycle] = @ThirdCleanCycle, [MTIME] = GETDATE(), [MUser] = @MUser, [MUSERName] = @MUSERName WHERE ID=@ID;";
            SqlParameter[] parameters = new SqlParameter[]
            {
                TextParameter("@BoxName", jsonObject["BoxName"]),
                TextParameter("@Type", jsonObject["Type"]),
                TextParameter("@Version", jsonObject["Version"]),
                TextParameter("@Specification", jsonObject["Specification"]),
                TextParameter("@Describe", jsonObject["Describe"]),
                TextParameter("@FirstCleanCycle", jsonObject["FirstCleanCycle"]),
                TextParameter("@SecondCleanCycle", jsonObject["SecondCleanCycle"]),
                TextParameter("@ThirdCleanCycle", jsonObject["ThirdCleanCycle"]),
                TextParameter("@MUser", userCode),
                TextParameter("@MUSERName", userName),
                TextParameter("@ID", jsonObject["ID"])
            };
            try
            {
                if (SqlHelper.ExecuteNonQuery(sql1, parameters) > 0)
                {

                }
                else
                {
                    info = "修改失败";
                };
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return info;
        }

        /// <summary>
        /// 基本设置-模具-修改
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string UpdateMould(string keyValue)
        {
            // Updates a mould by ID, leaving MouldNumber unchanged and writing the JSON key Phone
            // into EATTRIBUTE1 as InsertMould does. Missing keys write empty strings, and errors
            // are rethrown.
            JObject jsonObject = keyValue.ToJObject();
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;

            string info = "";

            string sql1 = string.Empty;
            sql1 = @"UPDATE [dbo].[LANTAVIAMould] SET [MouldName] = @MouldName, [Type] = @Type, [Unit] = @Unit, [Specification] = @Specification, [EATTRIBUTE1] = @EATTRIBUTE1, [MTIME] = GETDATE(), [MUser] = @MUser, [MUSERName] = @MUSERName WHERE ID=@ID;";
            SqlParameter[] parameters = new SqlParameter[]
            {
                TextParameter("@MouldName", jsonObject["MouldName"]),
                TextParameter("@Type", jsonObject["Type"]),
                TextParameter("@Unit", jsonObject["Unit"]),
                TextParameter("@Specification", jsonObject["Specification"]),
                TextParameter("@EATTRIBUTE1", jsonObject["Phone"]),
                TextParameter("@MUser", userCode),
                TextParameter("@MUSERName", userName),
                TextParameter("@ID", jsonObject["ID"])
            };
            try
            {
                if (SqlHelper.ExecuteNonQuery(sql1, parameters) > 0)
                {

                }
                else
                {
                    info = "修改失败";
                };
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return info;
        }

        /// <summary>
        /// 基本设置-模具台账-修改状态
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string UpdateMouldStatus(string keyValue)
        {
            // Sets a mould account's MajorStates to '禁用' and its SubStates to the given Status,
            // then writes a matching row to LANTAVIAMouldLog with zero DailyUses and UsageCount.
            // The statement runs through CmdExecuteNonQueryLi rather than ExecuteNonQuery, and
            // errors are rethrown.
            JObject jsonObject = keyValue.ToJObject();
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;

            string info = "";

            string sql1 = string.Empty;
            // The INSERT copies MouldCode and MouldNumber from the account row selected by the
            // same ID. An ID that matches nothing updates nothing and logs nothing; since the
            // UPDATE leaves those two columns alone, their order does not change what is logged.
            sql1 = @"UPDATE [dbo].[LANTAVIAMouldAccount] SET [MajorStates] = '禁用', [SubStates] = @Status WHERE ID=@ID;
					INSERT INTO [dbo].[LANTAVIAMouldLog] ([ID], [MouldCode], [MouldNumber], [Status], [DailyUses],  [StartDate], [MTIME], [MUser], [MUSERName], [UsageCount]) SELECT NEWID(),MouldCode,MouldNumber,@Status,0,GETDATE(),GETDATE(),@MUser,@MUSERName,0 FROM LANTAVIAMouldAccount WHERE ID=@ID;";
            SqlParameter[] parameters = new SqlParameter[]
            {
                TextParameter("@Status", jsonObject["Status"]),
                TextParameter("@ID", jsonObject["ID"]),
                TextParameter("@MUser", userCode),
                TextParameter("@MUSERName", userName)
            };
            try
            {
                if (SqlHelper.CmdExecuteNonQueryLi(sql1, parameters) > 0)
                {

                }
                else
                {
                    info = "修改失败";
                };
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return info;
        }

        /// <summary>
        /// Inserts one LANTAVIAType row for the operator's WorkPoint. Every key from TableCode
        /// through EATTRIBUTE10 must be present in the JSON, because each is read with ToString()
        /// and a missing one throws before the insert. No duplicate check runs, and errors are
        /// rethrown.
        /// </summary>
        public string InsertLANTAVIAType(string keyValue)
        {

            JObject jsonObject = keyValue.ToJObject();
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;

            var location = OperatorProvider.Provider.GetCurrent().Location;
            string info = "";

            string sql = string.Empty;
            sql = @"INSERT INTO dbo.LANTAVIAType
                            ( ID ,TableCode ,ColumnCode ,Code,Name, Enable,MTIME,MUSER ,MUSERName ,WorkPoint,EATTRIBUTE1,EATTRIBUTE2,EATTRIBUTE3,EATTRIBUTE4,EATTRIBUTE5,EATTRIBUTE6,EATTRIBUTE7,EATTRIBUTE8,EATTRIBUTE9,EATTRIBUTE10 ) 
                                            Values(NEWID(),@TableCode,@ColumnCode,@Code,@Name,@Enable,GETDATE(),@MUSER,@MUSERName,@WorkPoint,@EATTRIBUTE1,@EATTRIBUTE2,@EATTRIBUTE3,@EATTRIBUTE4,@EATTRIBUTE5,@EATTRIBUTE6,@EATTRIBUTE7,@EATTRIBUTE8,@EATTRIBUTE9,@EATTRIBUTE10)
";
            // The attributes are sent as text in fixed order: EATTRIBUTE1 through EATTRIBUTE10
            // come from the JSON keys of the same name.
            SqlParameter[] parameters = new SqlParameter[]
            {
                TextParameter("@TableCode", jsonObject["TableCode"].ToString()),
                TextParameter("@ColumnCode", jsonObject["ColumnCode"].ToString()),
                TextParameter("@Code", jsonObject["Code"].ToString()),
                TextParameter("@Name", jsonObject["Name"].ToString()),
                TextParameter("@Enable", jsonObject["Enable"].ToString()),
                TextParameter("@MUSER", userCode),
                TextParameter("@MUSERName", userName),
                TextParameter("@WorkPoint", location),
                TextParameter("@EATTRIBUTE1", jsonObject["EATTRIBUTE1"].ToString()),
                TextParameter("@EATTRIBUTE2", jsonObject["EATTRIBUTE2"].ToString()),
                TextParameter("@EATTRIBUTE3", jsonObject["EATTRIBUTE3"].ToString()),
                TextParameter("@EATTRIBUTE4", jsonObject["EATTRIBUTE4"].ToString()),
                TextParameter("@EATTRIBUTE5", jsonObject["EATTRIBUTE5"].ToString()),
                TextParameter("@EATTRIBUTE6", jsonObject["EATTRIBUTE6"].ToString()),
                TextParameter("@EATTRIBUTE7", jsonObject["EATTRIBUTE7"].ToString()),
                TextParameter("@EATTRIBUTE8", jsonObject["EATTRIBUTE8"].ToString()),
                TextParameter("@EATTRIBUTE9", jsonObject["EATTRIBUTE9"].ToString()),
                TextParameter("@EATTRIBUTE10", jsonObject["EATTRIBUTE10"].ToString())
            };
            try
            {
                if (SqlHelper.ExecuteNonQuery(sql, parameters) > 0)
                {

                }
                else
                {
                    info = "新增失败";
                };
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return info;
        }

        /// <summary>
        /// Updates a LANTAVIAType row by ID with the same required keys as InsertLANTAVIAType plus
        /// ID. WorkPoint is reset to the operator's Location, and zero rows changed gives the
        /// failure text.
        /// </summary>
        public string UpdateLANTAVIAType(string keyValue)
        {
            JObject jsonObject = keyValue.ToJObject();
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;

            var location = OperatorProvider.Provider.GetCurrent().Location;
            string info = "";

            string sql = string.Empty;
            sql = @"UPDATE dbo.LANTAVIAType set TableCode=@TableCode,ColumnCode=@ColumnCode,Code=@Code,Name=@Name,Enable=@Enable,MTIME=GETDATE(),MUSER=@MUSER,MUSERName=@MUSERName,WorkPoint=@WorkPoint ,EATTRIBUTE1=@EATTRIBUTE1,EATTRIBUTE2=@EATTRIBUTE2,EATTRIBUTE3=@EATTRIBUTE3,EATTRIBUTE4=@EATTRIBUTE4,EATTRIBUTE5=@EATTRIBUTE5,EATTRIBUTE6=@EATTRIBUTE6,EATTRIBUTE7=@EATTRIBUTE7,EATTRIBUTE8=@EATTRIBUTE8,EATTRIBUTE9=@EATTRIBUTE9,EATTRIBUTE10=@EATTRIBUTE10  WHERE ID=@ID";
            SqlParameter[] parameters = new SqlParameter[]
            {
                TextParameter("@TableCode", jsonObject["TableCode"].ToString()),
                TextParameter("@ColumnCode", jsonObject["ColumnCode"].ToString()),
                TextParameter("@Code", jsonObject["Code"].ToString()),
                TextParameter("@Name", jsonObject["Name"].ToString()),
                TextParameter("@Enable", jsonObject["Enable"].ToString()),
                TextParameter("@MUSER", userCode),
                TextParameter("@MUSERName", userName),
                TextParameter("@WorkPoint", location),
                TextParameter("@ID", jsonObject["ID"].ToString()),
                TextParameter("@EATTRIBUTE1", jsonObject["EATTRIBUTE1"].ToString()),
                TextParameter("@EATTRIBUTE2", jsonObject["EATTRIBUTE2"].ToString()),
                TextParameter("@EATTRIBUTE3", jsonObject["EATTRIBUTE3"].ToString()),
                TextParameter("@EATTRIBUTE4", jsonObject["EATTRIBUTE4"].ToString()),
                TextParameter("@EATTRIBUTE5", jsonObject["EATTRIBUTE5"].ToString()),
                TextParameter("@EATTRIBUTE6", jsonObject["EATTRIBUTE6"].ToString()),
                TextParameter("@EATTRIBUTE7", jsonObject["EATTRIBUTE7"].ToString()),
                TextParameter("@EATTRIBUTE8", jsonObject["EATTRIBUTE8"].ToString()),
                TextParameter("@EATTRIBUTE9", jsonObject["EATTRIBUTE9"].ToString()),
                TextParameter("@EATTRIBUTE10", jsonObject["EATTRIBUTE10"].ToString())
            };
            try
            {
                if (SqlHelper.ExecuteNonQuery(sql, parameters) > 0)
                {

                }
                else
                {
                    info = "修改失败";
                };
            }
            catch (Exception ex2)
            {
                throw new Exception(ex2.Message);
            }

            return info;
        }


        /// <summary>
        /// Deletes LANTAVIAType rows by a wrapped ID list at the operator's WorkPoint, following
        /// DeleteBadCode. It strips the outer characters, removes trailing commas, expands the IDs
        /// with BuildIdList and rethrows only the message on failure.
        /// </summary>
        public string DeleteLANTAVIAType(string keyValue)
        {
            var location = OperatorProvider.Provider.GetCurrent().Location;
            string erroInfo = "";
            // The same two-character minimum applies; for example, "[1,2]" yields "1,2" and then
            // "@ID0,@ID1".
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            List<SqlParameter> parameters = new List<SqlParameter>();
            string sql = string.Empty;
            sql = string.Format("DELETE FROM dbo.LANTAVIAType  WHERE ID IN ({0}) and WorkPoint =@WorkPoint", BuildIdList(keyValue.TrimEnd(','), parameters));
            parameters.Add(TextParameter("@WorkPoint", location));
            try
            {
                SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());
            }
            catch (Exception ee)
            {
                throw new Exception(ee.Message);
            }
            return erroInfo;
        }

        /// <summary>
        /// Updates a LANTAVIAConfiguration row by ID, taking Code, Name, Enable and Figure from
        /// JSON, all of which must be present. WorkPoint is reset to the operator's Location, an
        /// unmatched ID gives the failure text, and errors are rethrown.
        /// </summary>
        public string UpdateLANTAVIAConfiguration(string keyValue)
        {
            JObject jsonObject = keyValue.ToJObject();
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;

            var location = OperatorProvider.Provider.GetCurrent().Location;
            string info = "";

            string sql = string.Empty;
            sql = @"UPDATE dbo.LANTAVIAConfiguration set Code=@Code,Name=@Name,Enable=@Enable,Figure=@Figure,MTIME=GETDATE(),MUSER=@MUSER,MUSERName=@MUSERName,WorkPoint=@WorkPoint WHERE ID=@ID";
            SqlParameter[] parameters = new SqlParameter[]
            {
                TextParameter("@Code", jsonObject["Code"].ToString()),
                TextParameter("@Name", jsonObject["Name"].ToString()),
                TextParameter("@Enable", jsonObject["Enable"].ToString()),
                TextParameter("@Figure", jsonObject["Figure"].ToString()),
                TextParameter("@MUSER", userCode),
                TextParameter("@MUSERName", userName),
                TextParameter("@WorkPoint", location),
                TextParameter("@ID", jsonObject["ID"].ToString())
            };
            try
            {
                if (SqlHelper.ExecuteNonQuery(sql, parameters) > 0)
                {

                }
                else
                {
                    info = "修改失败";
                };
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return info;
        }

        /// <summary>
        /// Inserts one LANTAVIAConfiguration row for the operator's WorkPoint from the same four
        /// required keys, with no duplicate check. One affected row means success and an empty
        /// return, zero gives the failure text, and database errors are rethrown.
        /// </summary>
        public string InsertLANTAVIAConfiguration(string keyValue)
        {

            JObject jsonObject = keyValue.ToJObject();
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;

            var location = OperatorProvider.Provider.GetCurrent().Location;
            string info = "";

            string sql = string.Empty;
            sql = @"INSERT INTO dbo.LANTAVIAConfiguration
                            ( ID ,Code ,Name ,Enable,Figure,MTIME,MUSER ,MUSERName ,WorkPoint ) 
											Values(NEWID(),@Code,@Name,@Enable,@Figure,GETDATE(),@MUSER,@MUSERName,@WorkPoint)
";
            SqlParameter[] parameters = new SqlParameter[]
            {
                TextParameter("@Code", jsonObject["Code"].ToString()),
                TextParameter("@Name", jsonObject["Name"].ToString()),
                TextParameter("@Enable", jsonObject["Enable"].ToString()),
                TextParameter("@Figure", jsonObject["Figure"].ToString()),
                TextParameter("@MUSER", userCode),
                TextParameter("@MUSERName", userName),
                TextParameter("@WorkPoint", location)
            };
            try
            {
                if (SqlHelper.ExecuteNonQuery(sql, parameters) > 0)
                {

                }
                else
                {
                    info = "新增失败";
                };
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return info;
        }

    }
}
