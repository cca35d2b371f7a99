/*
 * Maintains warehouse master data and label templates with direct parameterized SQL run through
 * SqlHelper. The master data covers inventory-to-location links, containers and their lots, and
 * inventory-to-bad-code-group links. Most inserts and updates stamp the current operator from
 * OperatorProvider: user code or ID, user name, and location as the work point. The
 * string-returning writes give an empty string on success or a short failure text when no row is
 * reported. Errors are either returned as text or rethrown as a plain Exception. Delete methods
 * and the batch location insert take comma-separated ID text, strip its outer characters, and
 * expand each item into numbered parameters through BuildInParameterList. Dropdown lookups prepend
 * a blank row and, except for the "admin" role, narrow to the operator's work point.
 */
using AlviZo.Code;
using AlviZo.Data;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace AlviZo.Application
{
    public partial class BasicSettingsApp
        : RepositoryFactory<LANTAVIAVendor>
    {

        #region 存货対应入库仓库


        /// <summary>
        /// Links every listed inventory code to every listed location in the operator's work point
        /// and skips pairs that already exist. Two codes and three matching locations give up to
        /// six new rows. Returns "" on success, a failure text when the reported count is zero or
        /// less, or the exception message.
        /// </summary>
        public string InsertLANTAVIAInventoryLocation(string keyValue, string  keyValue2)
        {
            //前(去)后(去) ，号
            keyValue = keyValue.Substring(1, keyValue.Length - 3);
            // Same trimming as the line above: for input of length n it keeps characters 1 to n-3,
            // so the first character and the last two are dropped. Input shorter than three
            // characters makes Substring throw before the try block.
            keyValue2 = keyValue2.Substring(1, keyValue2.Length - 3);
         
            string CreateUserID = OperatorProvider.Provider.GetCurrent().UserCode;
            string CreateUserName = OperatorProvider.Provider.GetCurrent().UserName;
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string Msg = "";
            //存货  : LANTAVIAInventory
            //仓库  : LANTAVIALocation
            try
            {
                // The fixed parameters come first; both ID lists then append to this same list.
                // Their different prefixes keep the names apart, as in @InvCode0 beside
                // @LocationCode0.
                List<SqlParameter> parameters = new List<SqlParameter>
                {
                    new SqlParameter("@WorkPoint", WorkPoint),
                    new SqlParameter("@MUSER", CreateUserID),
                    new SqlParameter("@MUSERName", CreateUserName)
                };
                string invCodeList = BuildInParameterList(keyValue, "InvCode", parameters);
                string locationCodeList = BuildInParameterList(keyValue2, "LocationCode", parameters);
                // The temp table is dropped first if it exists, because SELECT INTO fails when a
                // #TempInventoryLocation is still left in the session. Only inventory rows of the
                // current work point are kept. The left join pairs each of them with every listed
                // location of the same work point. The final LEFT JOIN with "b.LocationCode is
                // NULL" inserts only pairs not already in LANTAVIAInventoryLocation.
                string UpdateSql = @"if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempInventoryLocation'))
                          drop table #TempInventoryLocation ;
                         SELECT a.InvCode,b.LocationCode,a.WorkPoint  INTO #TempInventoryLocation  from LANTAVIAInventory a  
                         left JOIN LANTAVIALocation b  ON a.WorkPoint=b.WorkPoint AND b.LocationCode IN ("+ locationCodeList + @")
                         WHERE a.InvCode IN ("+ invCodeList + @") and a.WorkPoint=@WorkPoint;
                         INSERT into  LANTAVIAInventoryLocation  ( ID ,InvCode ,LocationCode ,Enable,MTIME,MUSER ,MUSERName ,WorkPoint )  SELECT NEWID(),a.InvCode,a.LocationCode,'1',GETDATE(),@MUSER,@MUSERName,a.WorkPoint FROM 	#TempInventoryLocation a 
                         LEFT  JOIN LANTAVIAInventoryLocation b  ON a.LocationCode=b.LocationCode AND a.WorkPoint=b.WorkPoint AND a.InvCode=b.InvCode
                         WHERE b.LocationCode is NULL;
                         drop table #TempInventoryLocation;";

                int rows = SqlHelper.ExecuteNonQuery(UpdateSql, parameters.ToArray());
                // If every pair already existed, nothing is inserted, and a zero count turns into
                // the failure text even though the call itself succeeded.
                if (rows <= 0)
                {
                    Msg = "新增失败";
                }
            }
            catch(Exception e)
            {
                // The error is handed back as the return value instead of being thrown, so callers
                // must treat any non-empty string as failure.
                Msg = e.Message;
            }
            
            return Msg;
        }
        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string UpdateLANTAVIAInventoryLocation(string keyValue)
        {
            // ToJObject parses the posted form. Any key read below that is missing yields null,
            // and its ToString call then throws NullReferenceException outside the try block.
            JObject jsonObj = keyValue.ToJObject();
            string MUSER = OperatorProvider.Provider.GetCurrent().UserCode;
            string MUSERName = OperatorProvider.Provider.GetCurrent().UserName;
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string Msg = "";
            string sqlText = string.Empty;

            // The row is matched by ID alone. WorkPoint is overwritten with the editor's own
            // location, so an edit made from another location moves the row to that location.
            sqlText = @"UPDATE dbo.LANTAVIAInventoryLocation set InvCode=@InvCode,LocationCode=@LocationCode,Enable=@Enable,MTIME=GETDATE(),MUSER=@MUSER,MUSERName=@MUSERName,WorkPoint=@WorkPoint WHERE ID=@ID";
            SqlParameter[] parameters =
            {
                new SqlParameter("@InvCode", jsonObj["InvCode"].ToString()),
                new SqlParameter("@LocationCode", jsonObj["LocationCode"].ToString()),
                new SqlParameter("@Enable", jsonObj["Enable"].ToString()),
                new SqlParameter("@MUSER", MUSER),
                new SqlParameter("@MUSERName", MUSERName),
                new SqlParameter("@WorkPoint", WorkPoint),
                new SqlParameter("@ID", jsonObj["ID"].ToString())
            };
            try
            {
                int rows = SqlHelper.ExecuteNonQuery(sqlText, parameters);
                // A zero count means no row has this ID.
                if (rows <= 0)
                {
                    Msg = "修改失败";
                }
            }
            catch (Exception e)
            {
                // Rethrowing as a plain Exception keeps only the message; the original exception
                // type and stack trace do not reach the caller.
                throw new Exception(e.Message);
            }
            return Msg;
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string DeleteLANTAVIAInventoryLocation(string keyValue)
        {
            // Deletes the listed link rows, but only those in the operator's work point; IDs
            // belonging to other work points are silently left in place.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            //前(去)后(去) ，号
            string Msg = "";
            // Drops the first and last character. Input of length 2 leaves an empty list, which
            // BuildInParameterList turns into IN (NULL), so nothing matches. Input of length 0 or
            // 1 makes Substring throw.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string sqlText = string.Empty;

            List<SqlParameter> parameters = new List<SqlParameter> { new SqlParameter("@WorkPoint", WorkPoint) };
            sqlText = string.Format("DELETE FROM dbo.LANTAVIAInventoryLocation  WHERE ID IN ({0}) and WorkPoint =@WorkPoint", BuildInParameterList(keyValue, "ID", parameters));
            try
            {
                // The affected-row count is not checked, so Msg stays "" even when no ID matched.
                int rows = SqlHelper.ExecuteNonQuery(sqlText, parameters.ToArray());
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            return Msg;
        }

        #endregion

        #region 容器档案
        /// <summary>
        /// 新增容器档案
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string InsertLANTAVIAContainer(string keyValue)
        {
            // Creates one container from the posted JSON. All work is inside the try block, so a
            // missing JSON key also comes out as a rethrown plain Exception.
            string Msg = "";
            try
            {
                JObject jsonObj = keyValue.ToJObject();
                string CreateUserID = OperatorProvider.Provider.GetCurrent().UserCode;
                string CreateUserName = OperatorProvider.Provider.GetCurrent().UserName;
                string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
                string sqlText = string.Empty;

                // The duplicate check searches ContainerCODE across all work points, so a code
                // must be unique globally and not just per location. RAISERROR with severity 16
                // fails the batch with the code substituted for %s in the message, and the INSERT
                // is skipped.
                sqlText = @"IF EXISTS(select ContainerCODE from LANTAVIAContainer where ContainerCODE=@ContainerCODE )
	                                         RAISERROR('容器：%s，已存在！',16,1,@ContainerCODE)
                            else
                            INSERT INTO dbo.LANTAVIAContainer
                            ( ID ,ContainerID ,ContainerCODE ,ContainerName,Memo,MTIME,MUSER ,MUSERName ,WorkPoint
                             ,InventoryMixed,ProjectMixed,BatchMixed,Multiplex,ContainerType) 
							Values(NEWID(),@ContainerID,@ContainerCODE,@ContainerName,@Memo,GETDATE(),@MUSER,@MUSERName,@WorkPoint,@InventoryMixed,@ProjectMixed,@BatchMixed,@Multiplex,@ContainerType)
";
                SqlParameter[] parameters =
                {
                    new SqlParameter("@ContainerID", jsonObj["ContainerID"].ToString()),
                    new SqlParameter("@ContainerCODE", jsonObj["ContainerCODE"].ToString()),
                    new SqlParameter("@ContainerName", jsonObj["ContainerName"].ToString()),
                    new SqlParameter("@Memo", jsonObj["Memo"].ToString()),
                    new SqlParameter("@MUSER", CreateUserID),
                    new SqlParameter("@MUSERName", CreateUserName),
                    new SqlParameter("@WorkPoint", WorkPoint),
                    new SqlParameter("@InventoryMixed", jsonObj["InventoryMixed"].ToString()),
                    new SqlParameter("@ProjectMixed", jsonObj["ProjectMixed"].ToString()),
                    new SqlParameter("@BatchMixed", jsonObj["BatchMixed"].ToString()),
                    new SqlParameter("@Multiplex", jsonObj["Multiplex"].ToString()),
                    new SqlParameter("@ContainerType", jsonObj["ContainerType"].ToString())
                };
                int rows = SqlHelper.ExecuteNonQuery(sqlText, parameters);
                // RAISERROR surfaces as an exception rather than a zero count, so this branch only
                // covers an INSERT that reported no rows.
                if (rows <= 0)
                {
                    Msg = "新增失败";
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            
            return Msg;
        }
        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string UpdateLANTAVIAContainer(string keyValue)
        {
            // Unlike the insert, this update does not check for a duplicate ContainerCODE, so an
            // edit can give two containers the same code.
            JObject jsonObj = keyValue.ToJObject();
            string MUSER = OperatorProvider.Provider.GetCurrent().UserCode;
            string MUSERName = OperatorProvider.Provider.GetCurrent().UserName;
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string Msg = "";
            string sqlText = string.Empty;

            sqlText = @"UPDATE dbo.LANTAVIAContainer set ContainerID=@ContainerID,ContainerCODE=@ContainerCODE,ContainerName=@ContainerName,Memo=@Memo,MTIME=GETDATE(),MUSER=@MUSER,MUSERName=@MUSERName,WorkPoint=@WorkPoint,InventoryMixed=@InventoryMixed,ProjectMixed=@ProjectMixed,BatchMixed=@BatchMixed,Multiplex=@Multiplex,ContainerType=@ContainerType WHERE ID=@ID";

            // The parameters are built before the try block. A missing JSON key therefore escapes
            // as NullReferenceException, while SQL errors further down are returned as text.
            SqlParameter[] parameters =
            {
                new SqlParameter("@ContainerID", jsonObj["ContainerID"].ToString()),
                new SqlParameter("@ContainerCODE", jsonObj["ContainerCODE"].ToString()),
                new SqlParameter("@ContainerName", jsonObj["ContainerName"].ToString()),
                new SqlParameter("@Memo", jsonObj["Memo"].ToString()),
                new SqlParameter("@MUSER", MUSER),
                new SqlParameter("@MUSERName", MUSERName),
                new SqlParameter("@WorkPoint", WorkPoint),
                new SqlParameter("@ID", jsonObj["ID"].ToString()),
                new SqlParameter("@InventoryMixed", jsonObj["InventoryMixed"].ToString()),
                new SqlParameter("@ProjectMixed", jsonObj["ProjectMixed"].ToString()),
                new SqlParameter("@BatchMixed", jsonObj["BatchMixed"].ToString()),
                new SqlParameter("@Multiplex", jsonObj["Multiplex"].ToString()),
                new SqlParameter("@ContainerType", jsonObj["ContainerType"].ToString())
            };
            try
            {
                int rows = SqlHelper.ExecuteNonQuery(sqlText, parameters);
                if (rows <= 0)
                {
                    Msg = "修改失败";
                }
            }
            catch (Exception e)
            {
                // Unlike the insert, this method returns the database error as the message instead
                // of throwing it.
                Msg = e.Message;
            }

            return Msg;
        }
        /// <summary>
        /// 新增容器对应批次
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string InsertLANTAVIAContainerLot(string keyValue)
        {
            // Adds one container-to-lot row. No check is made for an existing ContainerID and
            // LotNo pair, so repeated calls add duplicates.
            JObject jsonObj = keyValue.ToJObject();
            string CreateUserID = OperatorProvider.Provider.GetCurrent().UserCode;
            string CreateUserName = OperatorProvider.Provider.GetCurrent().UserName;
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string Msg = "";
            string sqlText = string.Empty;

            // Each row gets a fresh NEWID() as its key, and the work point and user come from the
            // operator, not from the JSON.
            sqlText = @"INSERT INTO dbo.LANTAVIAContainerLot
                            ( ID ,ContainerID ,LotNo ,MTIME,MUSER ,MUSERName ,WorkPoint ) 
							Values(NEWID(),@ContainerID,@LotNo,getdate(),@MUSER,@MUSERName,@WorkPoint)
";
            SqlParameter[] parameters =
            {
                new SqlParameter("@ContainerID", jsonObj["ContainerID"].ToString()),
                new SqlParameter("@LotNo", jsonObj["LotNo"].ToString()),
                new SqlParameter("@MUSER", CreateUserID),
                new SqlParameter("@MUSERName", CreateUserName),
                new SqlParameter("@WorkPoint", WorkPoint)
            };
            try
            {
                int rows = SqlHelper.ExecuteNonQuery(sqlText, parameters);
                if (rows <= 0)
                {
                    Msg = "新增失败";
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            return Msg;
        }
        /// <summary>
        /// 修改容器对应批次
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string UpdateLANTAVIAContainerLot(string keyValue)
        {
            // Updates by ID and also restamps WorkPoint with the editor's location, the same as
            // the other updates.
            JObject jsonObj = keyValue.ToJObject();
            string MUSER = OperatorProvider.Provider.GetCurrent().UserCode;
            string MUSERName = OperatorProvider.Provider.GetCurrent().UserName;
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string Msg = "";
            string sqlText = string.Empty;

            sqlText = @"UPDATE dbo.LANTAVIAContainerLot set ContainerID=@ContainerID,LotNo=@LotNo,MTIME=GETDATE(),MUSER=@MUSER,MUSERName=@MUSERName,WorkPoint=@WorkPoint WHERE ID=@ID";
            SqlParameter[] parameters =
            {
                new SqlParameter("@ContainerID", jsonObj["ContainerID"].ToString()),
                new SqlParameter("@LotNo", jsonObj["LotNo"].ToString()),
                new SqlParameter("@MUSER", MUSER),
                new SqlParameter("@MUSERName", MUSERName),
                new SqlParameter("@WorkPoint", WorkPoint),
                new SqlParameter("@ID", jsonObj["ID"].ToString())
            };
            try
            {
                int rows = SqlHelper.ExecuteNonQuery(sqlText, parameters);
                if (rows <= 0)
                {
                    Msg = "修改失败";
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            return Msg;
        }
        #endregion
      
        #region 仓库存货不良品类对应
        //存货编码
        public DataTable GetInvCode()
        {
            // Feeds the inventory dropdown. The first row has empty InvCode and InvName, so the
            // list can show an unselected choice.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string strSql = @"
	                     select '' as InvCode,'' as InvName 
                    union all
                    SELECT InvCode,InvName FROM LANTAVIAInventory WITH (NOLOCK) WHERE  1=1 ";

            string RoleCode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            // The "admin" role sees inventory from every work point; any other role sees only its
            // own. @WorkPoint is passed in both cases, and the admin query simply does not
            // reference it.
            if (RoleCode != "admin")
            {
                strSql += " and WorkPoint=@WorkPoint";
            }
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@WorkPoint", WorkPoint) });
            return dt;
        }
        /// <summary>
        /// Builds the bad-code-group dropdown with the same blank first row and the same admin rule
        /// as GetInvCode.
        /// </summary>
        public DataTable GetBCGroup()
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string strSql = @"select '' as ID,'' as BCGDesc 
                union all
                SELECT ID,BCGDesc FROM LANTAVIABadCodeGroup WITH (NOLOCK) WHERE  1=1 ";
            string RoleCode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            if (RoleCode != "admin")
            {
                strSql += " and WorkPoint=@WorkPoint";
            }
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@WorkPoint", WorkPoint) });
            return dt;
        }
        /// <summary>
        /// Builds the bad-reason-group dropdown with the same blank first row and the same admin
        /// rule as GetInvCode.
        /// </summary>
        public DataTable BRGroupID(  )
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string strSql = @"select '' as ID,'' as BRGDesc 
                union all
                SELECT ID,BRGDesc FROM LANTAVIABadReasonGroup WITH (NOLOCK) WHERE  1=1 ";
            string RoleCode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            if (RoleCode != "admin")
            {
                strSql += " and WorkPoint=@WorkPoint";
            }
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@WorkPoint", WorkPoint) });
            return dt;
        }
        /// <summary>
        /// 新增 仓库存货不良品类对应信息
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string InsertInventoryBadGroup(string keyValue)
        {
            // Inserts one inventory-to-group row from the posted JSON. No uniqueness check is
            // made, so the same InvCode can be linked more than once.
            JObject jsonObj = keyValue.ToJObject();
            string MUSER = OperatorProvider.Provider.GetCurrent().UserCode;
            string MUSERName = OperatorProvider.Provider.GetCurrent().UserName;
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string Msg = "";
            string sqlText = string.Empty;

            sqlText = @"INSERT INTO dbo.LANTAVIAInventoryBadGroup
                            ( ID,InvCode,BCGroupID,BRGroupID,Enable,MUSER,MUSERName,MTIME,WorkPoint)
							 Values(NEWID(),@InvCode,@BCGroupID,@BRGroupID,@Enable,@MUSER,@MUSERName,getdate(),@WorkPoint)";
            SqlParameter[] parameters =
            {
                new SqlParameter("@InvCode", jsonObj["InvCode"].ToString()),
                new SqlParameter("@BCGroupID", jsonObj["BCGroupID"].ToString()),
                new SqlParameter("@BRGroupID", jsonObj["BRGroupID"].ToString()),
                new SqlParameter("@Enable", jsonObj["Enable"].ToString()),
                new SqlParameter("@MUSER", MUSER),
                new SqlParameter("@MUSERName", MUSERName),
                new SqlParameter("@WorkPoint", WorkPoint)
            };
            try
            {
                int rows = SqlHelper.ExecuteNonQuery(sqlText, parameters);
                if (rows <= 0)
                {
                    Msg = "新增失败";
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            return Msg;
        }
        /// <summary>
        /// 修改 仓库存货不良品类对应信息
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string UpdateInventoryBadGroup(string keyValue)
        {
            JObject jsonObj = keyValue.ToJObject();
            string MUSER = OperatorProvider.Provider.GetCurrent().UserCode;
            string MUSERName = OperatorProvider.Provider.GetCurrent().UserName;
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string Msg = "";
            string sqlText = string.Empty;

            // InvCode is not in the SET list, so an edit can change the groups and Enable flag but
            // never which inventory item the row belongs to.
            sqlText = @"UPDATE dbo.LANTAVIAInventoryBadGroup set BCGroupID=@BCGroupID,BRGroupID=@BRGroupID,Enable=@Enable,MUSER=@MUSER,MUSERName=@MUSERName,MTIME=GetDate(),WorkPoint=@WorkPoint WHERE ID=@ID";
            SqlParameter[] parameters =
            {
                new SqlParameter("@BCGroupID", jsonObj["BCGroupID"].ToString()),
                new SqlParameter("@BRGroupID", jsonObj["BRGroupID"].ToString()),
                new SqlParameter("@Enable", jsonObj["Enable"].ToString()),
                new SqlParameter("@MUSER", MUSER),
                new SqlParameter("@MUSERName", MUSERName),
                new SqlParameter("@WorkPoint", WorkPoint),
                new SqlParameter("@ID", jsonObj["ID"].ToString())
            };
            try
            {
                int rows = SqlHelper.ExecuteNonQuery(sqlText, parameters);
                if (rows <= 0)
                {
                    Msg = "修改失败";
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            return Msg;
        }
        /// <summary>
        /// 删除 仓库存货不良品类对应信息
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string DeleteInventoryBadGroup(string keyValue)
        {
            // Works like DeleteLANTAVIAInventoryLocation: the outer characters are stripped, the
            // IDs are parameterized, and deletion is limited to the operator's work point.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            //前(去)后(去) ，号
            string Msg = "";
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string sqlText = string.Empty;

            List<SqlParameter> parameters = new List<SqlParameter> { new SqlParameter("@WorkPoint", WorkPoint) };
            sqlText = string.Format("DELETE FROM dbo.LANTAVIAInventoryBadGroup  WHERE ID IN ({0}) and WorkPoint =@WorkPoint", BuildInParameterList(keyValue, "ID", parameters));
            try
            {
                // The deleted-row count is ignored, so "" comes back whether or not anything
                // matched.
                int rows = SqlHelper.ExecuteNonQuery(sqlText, parameters.ToArray());
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            return Msg;
        }
        #endregion

        #region--标签数据--
        /// <summary>
        /// Returns the label data-source row with this ID, or an empty table when there is none.
        /// The dt and parameter locals do not take part in the query.
        /// </summary>
        public DataTable GetTXT(string ID)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            List<DbParameter> parameter = new List<DbParameter>();

            string searchSQL = @"SELECT
 	                        ID,
 	                        WorkPointCode,
 	                        OtherDataBaseID,
 	                        WorkPointDataFlag,
 	                        SysDataFlag,
 	                        SqlTxt,
 	                        SourceName,
 	                        FormatSqlTxt,
 	                        Paras,
 	                        DbParas,
 	                        LinkCols,
 	                        CreateUserID,
 	                        CreateDate,
 	                        ModifyUserID,
 	                        ModifyDate,
 	                        Link2Cols
                         FROM
 	                        dbo.Sys_LableDataSource where ID=@ID";
            return SqlHelper.GetDataTableBySql(searchSQL.ToString(), new SqlParameter[] { new SqlParameter("@ID", ID) });
        }

        public string updateLableDataSource(string Sys_LableDataSource)
        {
            string userId = AlviZo.Code.OperatorProvider.Provider.GetCurrent().UserCode;
            string realName = AlviZo.Code.OperatorProvider.Provider.GetCurrent().UserName;
            // Trailing commas are trimmed from the location before it is stored as WorkPointCode.
            string WorkPoint = AlviZo.Code.OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            string Msg = "";
            string sqlText = string.Empty;
            string FormatSqlTxt = "";
            List<SqlParameter> parameters = new List<SqlParameter>();
            int index = 0;


            // The top level must be a JSON array; an object here makes the cast throw
            // InvalidCastException before the try block.
            JArray array = (JArray)JsonConvert.DeserializeObject(Sys_LableDataSource);
            foreach (JToken item in array)
            {
                JObject jsonObj = (JObject)item;
                if (jsonObj["DbParas"].ToString().Trim() != "")
                {
                    string[] StockList = jsonObj["DbParas"].ToString().Trim().Split(',');
                    List<string> WorkPointCode = new List<string>();
                    foreach (string item2 in StockList)
                    {
                        if (!string.IsNullOrEmpty(item2))
                            WorkPointCode.Add(item2);
                    }
                    FormatSqlTxt = string.Format(jsonObj["FormatSqlTxt"].ToString(), WorkPointCode.ToArray());
                }
                else
                {
                    FormatSqlTxt = jsonObj["FormatSqlTxt"].ToString();
                }
                FormatSqlTxt = jsonObj["FormatSqlTxt"].ToString();
                // The {0} placeholder is the running index, so every statement in the batch gets
                // its own set of parameter names.
                sqlText += string.Format(@"UPDATE dbo.Sys_LableDataSource set WorkPointCode=@WorkPointCode{0},OtherDataBaseID=@OtherDataBaseID{0},WorkPointDataFlag=@WorkPointDataFlag{0},SysDataFlag=@SysDataFlag{0},SqlTxt=@FormatSqlTxt{0},SourceName=@SourceName{0},FormatSqlTxt=@FormatSqlTxt{0},Paras=@Paras{0},DbParas=@DbParas{0},LinkCols=@LinkCols{0},ModifyUserID=@ModifyUserID{0},ModifyDate=getdate(),Link2Cols=@Link2Cols{0} WHERE ID=@ID{0};", index);
                // WorkPointCode always comes from the operator's location and never from the JSON,
                // so saving a row reassigns it to the editor's work point.
                parameters.Add(new SqlParameter("@WorkPointCode" + index, WorkPoint));
                parameters.Add(new SqlParameter("@OtherDataBaseID" + index, jsonObj["OtherDataBaseID"].ToString()));
                parameters.Add(new SqlParameter("@WorkPointDataFlag" + index, jsonObj["WorkPointDataFlag"].ToString()));
                // The SysDataFlag column is filled from the JSON key "SysDataSourceFlag", not from
                // a key of the same name.
                parameters.Add(new SqlParameter("@SysDataFlag" + index, jsonObj["SysDataSourceFlag"].ToString()));
                // The same value goes into both the SqlTxt and FormatSqlTxt columns, since the
                // statement binds both to @FormatSqlTxt.
                parameters.Add(new SqlParameter("@FormatSqlTxt" + index, FormatSqlTxt));
                parameters.Add(new SqlParameter("@SourceName" + index, jsonObj["SourceName"].ToString()));
                parameters.Add(new SqlParameter("@Paras" + index, jsonObj["Paras"].ToString()));
                parameters.Add(new SqlParameter("@DbParas" + index, jsonObj["DbParas"].ToString()));
                parameters.Add(new SqlParameter("@LinkCols" + index, jsonObj["LinkCols"].ToString()));
                parameters.Add(new SqlParameter("@ModifyUserID" + index, userId));
                parameters.Add(new SqlParameter("@Link2Cols" + index, jsonObj["Link2Cols"].ToString()));
                parameters.Add(new SqlParameter("@ID" + index, jsonObj["ID"].ToString()));
                index++;
            }

            try
            {
                // The batch runs as one command, so a failure in any statement raises a single
                // exception for the whole call.
                int rows = SqlHelper.ExecuteNonQuery(sqlText, parameters.ToArray());
                if (rows <= 0)
                {
                    Msg = "修改失败";
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            return Msg;
        }

        /// <summary>
        /// Deletes label data sources by ID. Unlike the inventory deletes, there is no work point
        /// filter, so any listed ID is removed wherever it belongs.
        /// </summary>
        public string DeleteLableDataSource(string keyValue)
        {
            string WorkPoint = AlviZo.Code.OperatorProvider.Provider.GetCurrent().Location;
            //前(去)后(去) ，号
            string Msg = "";
            // Same outer-character stripping as the other deletes: length 2 leaves an empty list,
            // and a shorter input throws.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string sqlText = string.Empty;

            List<SqlParameter> parameters = new List<SqlParameter>();
            sqlText = string.Format("DELETE FROM dbo.Sys_LableDataSource  WHERE ID IN ({0}) ", BuildInParameterList(keyValue, "ID", parameters));
            try
            {
                int rows = SqlHelper.ExecuteNonQuery(sqlText, parameters.ToArray());
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            return Msg;
        }
        //类别
        public DataTable GetLableType()
        {
            // Returns the distinct label types from the item-detail dictionary whose header code
            // is 'BQ001', preceded by a blank row. The WHERE condition on b makes the left join
            // keep only details with a matching header.
            string WorkPoint = AlviZo.Code.OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            string strSql = @"
select '' as F_ItemCode,'' as F_ItemName 
union all
SELECT DISTINCT a.F_ItemCode,isnull(a.F_ItemName,'') as F_ItemName FROM dbo.Sys_SRM_ItemsDetail a left join Sys_SRM_Items b on a.F_ItemId=b.F_Id where b.F_EnCode='BQ001'";

            string RoleCode = AlviZo.Code.OperatorProvider.Provider.GetCurrent().RoleEnCode;
            // No work point or role filter is applied, so every user gets the same list.
            DataTable dt = SqlHelper.GetDataTableBySql(strSql);
            return dt;
        }

        /// <summary>
        /// Lists all label templates across work points for a dropdown, with a blank first row.
        /// </summary>
        public DataTable GetSys_LablesID()
        {
            string WorkPoint = AlviZo.Code.OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            string strSql = @"
select '' as ID,'' as LableName 
union all
select distinct ID,LableName from Sys_Lables";
            string RoleCode = AlviZo.Code.OperatorProvider.Provider.GetCurrent().RoleEnCode;
            DataTable dt = SqlHelper.GetDataTableBySql(strSql);
            return dt;
        }

        /// <summary>
        /// Creates a label template with the next sequential LableCode. LableXml and FileAddress
        /// start empty; UpLoadLabelFile fills FileAddress later.
        /// </summary>
        public string CreateLables(string txtLableName, string sel_LableType, string sel_LableSourceID)
        {
            // This method stores UserId, not the UserCode used by the master-data writes, in
            // CreateUserID and ModifyUserID.
            string userId = AlviZo.Code.OperatorProvider.Provider.GetCurrent().UserId;
            string realName = AlviZo.Code.OperatorProvider.Provider.GetCurrent().UserName;
            string WorkPoint = AlviZo.Code.OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            string Msg = "";
            string sqlText = string.Empty;
            string LableCode = "";
            // MAX over LableCode across all work points, so the numbering is shared by every
            // location.
            string sql = string.Format(@"SELECT MAX(A.LableCode) AS LableCode FROM Sys_Lables A ");
            DataSet ds = SqlHelper.GetDataSetBySql(sql);
            DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0 && !string.IsNullOrEmpty(dt.Rows[0]["LableCode"].ToString()))
            {
                string OrderNo = dt.Rows[0]["LableCode"].ToString();
                // The highest code is parsed as a number, incremented and padded to five digits:
                // "00042" becomes 43, which becomes "00043". Past 99999 the result keeps six or
                // more digits, because PadLeft never truncates. A non-numeric code makes
                // Convert.ToInt64 throw outside the try block.
                LableCode = (Convert.ToInt64(OrderNo) + 1).ToString().PadLeft(5, '0');
            }
            else
            {
                // With no labels yet, or a null MAX, numbering starts at "00001".
                LableCode = "00001";
            }
            sqlText += @" INSERT INTO dbo.Sys_Lables
                        (ID,WorkPointCode,LableType,LableCode,LableName,LableXml,LableSourceID,CreateUserID,CreateDate,ModifyUserID,ModifyDate,FileAddress ) 
                        Values(NEWID(),@WorkPointCode,@LableType,@LableCode,@LableName,'',@LableSourceID,@UserID,getdate(),@UserID,getdate(),'')";
            SqlParameter[] parameters =
            {
                new SqlParameter("@WorkPointCode", WorkPoint),
                new SqlParameter("@LableType", sel_LableType),
                new SqlParameter("@LableCode", LableCode),
                new SqlParameter("@LableName", txtLableName),
                new SqlParameter("@LableSourceID", sel_LableSourceID),
                new SqlParameter("@UserID", userId)
            };
            try
            {
                int rows = SqlHelper.ExecuteNonQuery(sqlText, parameters);
                if (rows <= 0)
                {
                    Msg = "新增失败";
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            return Msg;
        }
        //修改
        public DataTable GetLabelTXT(string ID)
        {
            // Returns the label row with this ID, including its XML and file address, so an edit
            // form can be filled.
            System.Data.DataTable dt = new System.Data.DataTable();
            List<DbParameter> parameter = new List<DbParameter>();

            string searchSQL = "select ID,WorkPointCode,LableType,LableCode,LableName,LableXml,LableSourceID,CreateUserID,CreateDate,ModifyUserID,ModifyDate,FileAddress from Sys_Lables where ID=@ID";
            return SqlHelper.GetDataTableBySql(searchSQL.ToString(), new SqlParameter[] { new SqlParameter("@ID", ID) });
        }

        /// <summary>
        /// Changes only the label's type, name and data source, and restamps the modifier.
        /// LableCode, WorkPointCode, LableXml and FileAddress keep their values.
        /// </summary>
        public string updateLables(string ID, string txtLableName, string sel_LableType, string sel_LableSourceID)
        {
            string userId = AlviZo.Code.OperatorProvider.Provider.GetCurrent().UserId;
            string realName = AlviZo.Code.OperatorProvider.Provider.GetCurrent().UserName;
            string WorkPoint = AlviZo.Code.OperatorProvider.Provider.GetCurrent().Location;
            string Msg = "";
            string sqlText = string.Empty;

            sqlText += @"update Sys_Lables set LableType=@LableType ,LableName=@LableName ,LableSourceID=@LableSourceID,ModifyUserID=@ModifyUserID,ModifyDate=getdate() where ID=@ID";
            SqlParameter[] parameters =
            {
                new SqlParameter("@LableType", sel_LableType),
                new SqlParameter("@LableName", txtLableName),
                new SqlParameter("@LableSourceID", sel_LableSourceID),
                new SqlParameter("@ModifyUserID", userId),
                new SqlParameter("@ID", ID)
            };
            try
            {
                int rows = SqlHelper.ExecuteNonQuery(sqlText, parameters);
                // A zero count means no label has this ID.
                if (rows <= 0)
                {
                    Msg = "修改失败";
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            return Msg;
        }

        /// <summary>
        /// Deletes label templates by ID across all work points, the same way as
        /// DeleteLableDataSource.
        /// </summary>
        public string DeleteLANTAVIALabelTemplate(string keyValue)
        {
            string WorkPoint = AlviZo.Code.OperatorProvider.Provider.GetCurrent().Location;
            //前(去)后(去) ，号
            string Msg = "";
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string sqlText = string.Empty;

            List<SqlParameter> parameters = new List<SqlParameter>();
            sqlText = string.Format("DELETE FROM dbo.Sys_Lables  WHERE ID IN ({0}) ", BuildInParameterList(keyValue, "ID", parameters));
            try
            {
                int rows = SqlHelper.ExecuteNonQuery(sqlText, parameters.ToArray());
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            return Msg;
        }
        #endregion

        #region--发料容器--
        //容器
        public DataTable GetContainerID()
        {
            // Builds the container dropdown keyed by the row ID, not by ContainerID or
            // ContainerCode, with a blank first row.
            string WorkPoint = AlviZo.Code.OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            string strSql = @"
select '' as ID,'' as ContainerName 
union all
SELECT DISTINCT a.ID,a.ContainerName FROM dbo.LANTAVIAContainer a ";
            string RoleCode = AlviZo.Code.OperatorProvider.Provider.GetCurrent().RoleEnCode;
            // Only non-admin roles are restricted to their location, which is trimmed of trailing
            // commas and placed into an IN list.
            if (RoleCode != "admin")
            {
                strSql += " where a.WorkPoint in(" + WorkPoint + ")";
            }
            DataTable dt = SqlHelper.GetDataTableBySql(strSql);
            return dt;
        }
        //类型
        public DataTable GetContainerType()
        {
            // Lists the enabled container types from the item-detail dictionary whose header code
            // is 'ContainerType', with a blank first row. Non-admin roles are further limited by
            // the header's WorkPoint.
            string WorkPoint = AlviZo.Code.OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            string strSql = @"
select '' as F_ItemName,'' as F_ItemCode 
union all
SELECT a.F_ItemName,a.F_ItemCode FROM Sys_SRM_ItemsDetail a 
                              LEFT JOIN Sys_SRM_Items b ON a.F_ItemId = b.F_Id
                              WHERE b.F_EnCode = 'ContainerType'  and a.F_EnabledMark='1' ";
            string RoleCode = AlviZo.Code.OperatorProvider.Provider.GetCurrent().RoleEnCode;
            if (RoleCode != "admin")
            {
                strSql += " and b.WorkPoint in(" + WorkPoint + ")";
            }
            DataTable dt = SqlHelper.GetDataTableBySql(strSql);
            return dt;
        }

        /// <summary>
        /// Records the uploaded template file name on the label row. It returns the affected-row
        /// count, so 0 means the ID did not match.
        /// </summary>
        public int UpLoadLabelFile(string ID, string fileName)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            string WorkPoint = AlviZo.Code.OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            string searchSQL = "";
            searchSQL = @"update Sys_Lables set FileAddress=@FileAddress
                                   where ID=@ID";
            SqlParameter[] parameters =
            {
                new SqlParameter("@FileAddress", fileName),
                new SqlParameter("@ID", ID)
            };
            return SqlHelper.ExecuteNonQuery(searchSQL, parameters);
        }

        //生成收料样式中檔名的文件路徑
        public int UpLoadFiles(string LotNo, string fileName)
        {
            // Writes the file name onto every enabled inspection row with this LotNo. One lot can
            // therefore update several rows, and a lot with no enabled rows updates none.
            System.Data.DataTable dt = new System.Data.DataTable();
            string WorkPoint = AlviZo.Code.OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            string searchSQL = "";
            searchSQL = @"update LANTAVIAInspection set FileName=@FileName
                                   where LotNo=@LotNo and Enable='1'";
            SqlParameter[] parameters =
            {
                new SqlParameter("@FileName", fileName),
                new SqlParameter("@LotNo", LotNo)
            };
            // Returns the raw count, so callers can tell how many inspection rows received the
            // name.
            return SqlHelper.ExecuteNonQuery(searchSQL, parameters);
        }

        /// <summary>
        /// Feeds the send-container grid with no rows. "top 0" returns only the column layout, and
        /// the paging repository keeps jqgridparam in step with that empty result.
        /// </summary>
        public DataTable GetSendContainer(ref Pagination jqgridparam, string queryJson)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            JObject jsonObj = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            // The query has no filter parameters, so the parameter list stays empty and queryJson
            // has no effect on the result.
            string searchSQL = @"select top 0 ID,ContainerID,ContainerCode,ContainerName,Memo,MUSER,MUSERName,MTIME,WorkPoint from LANTAVIAContainer";
            searchSQL += " WHERE 1=1";
            searchSQL = string.Format(searchSQL);
            return this.Repository().FindTablePageBySql(searchSQL.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        #endregion


        #region--发料容器確認--

        /// <summary>
        /// Looks up a container by its code. InsertLANTAVIAContainer keeps codes unique, but
        /// updates do not, so more than one row is possible.
        /// </summary>
        public DataTable GetContainerInfo(string Code)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            List<DbParameter> parameter = new List<DbParameter>();

            string searchSQL = @"	select ID,ContainerID,ContainerCode,ContainerName,Memo,MUSER,MUSERName,MTIME,WorkPoint from LANTAVIAContainer where ContainerCode=@ContainerCode";
            return SqlHelper.GetDataTableBySql(searchSQL.ToString(), new SqlParameter[] { new SqlParameter("@ContainerCode", Code) });
        }
        #endregion

        #region
        //獲取容器ID
        public DataTable GetBindContainerID(string SireCode)
        {
            // Returns only the ID column for the container with this code. Callers use the row ID,
            // as in the keys of GetContainerID.
            System.Data.DataTable dt = new System.Data.DataTable();
            List<DbParameter> parameter = new List<DbParameter>();

            string searchSQL = @"	select ID from LANTAVIAContainer where ContainerCode=@ContainerCode";
            return SqlHelper.GetDataTableBySql(searchSQL.ToString(), new SqlParameter[] { new SqlParameter("@ContainerCode", SireCode) });
        }

        /// <summary>
        /// Returns the lot grid's columns with no rows. The left join to inventory on code and work
        /// point shapes InvName, InvStd and InvUnit, and "top 0" keeps the result empty.
        /// </summary>
        public DataTable GetSendContainerLot(ref Pagination jqgridparam, string queryJson)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            JObject jsonObj = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            string searchSQL = @"
								select top 0 a.ID, a.LotNo,a.InvCode,b.InvName,b.InvStd,b.InvUnit, a.ProductDate,a.Quantity from LANTAVIAInventoryLot a 
								left join LANTAVIAInventory b on a.InvCode=b.InvCode and a.WorkPoint=b.WorkPoint";
            searchSQL = string.Format(searchSQL);
            return this.Repository().FindTablePageBySql(searchSQL.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Turns comma-separated values into an IN list of numbered parameters, adds those
        /// parameters to the caller's list, and returns their names joined by commas.
        /// </summary>
        private static string BuildInParameterList(string list, string prefix, List<SqlParameter> parameters)
        {
            List<string> names = new List<string>();
            // Splitting is on every comma, so a quoted value that itself contains a comma is
            // broken into separate items.
            foreach (string part in list.Split(','))
            {
                string value = part.Trim();
                // Blank items are skipped, such as those produced by ",," or a trailing comma.
                // Numbering uses names.Count, so skipping leaves no gaps.
                if (value.Length == 0)
                    continue;
                // One pair of surrounding single quotes is removed, and doubled quotes inside
                // become single. "'O''Brien'" is bound as O'Brien, and an unquoted value is bound
                // as it is.
                if (value.Length >= 2 && value.StartsWith("'") && value.EndsWith("'"))
                    value = value.Substring(1, value.Length - 2).Replace("''", "'");
                // For the input "'A', ,B" with prefix "ID", this gives @ID0 = A and @ID1 = B and
                // returns "@ID0,@ID1".
                string name = "@" + prefix + names.Count;
                names.Add(name);
                parameters.Add(new SqlParameter(name, value));
            }
            // With no items, "NULL" is returned, so the caller's "IN (NULL)" matches no rows
            // instead of producing invalid SQL.
            return names.Count > 0 ? string.Join(",", names) : "NULL";
        }
        #endregion
    }
}
