/*
 * Serves the container screens. It runs paged grid queries over containers and their lot bindings,
 * fills dropdowns, looks up containers and lots by code, and writes container and binding rows
 * directly in SQL. Creating, binding and unbinding through an external HTTP API are handled here
 * too. Each grid query parses the query JSON and starts from a WHERE 1=1 base so every filter can
 * be appended as " and ...". It adds LIKE parameters for non-blank fields, narrows rows to the
 * current operator's work points and, for vendor roles, to their user code, then hands the SQL to
 * the repository's paging call. The current operator, read from OperatorProvider on every call,
 * supplies the role, work point list and user identity used both for filtering and for the MUSER
 * columns on writes. Write and API methods return an empty string on success and a message
 * otherwise; the two insert methods instead rethrow database errors as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using AlviZo.Repository;
using AlviZo.Code;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SysManage;
using System.Data.Common;
using System.Configuration;
using AlviZo.Application.OrderMana;
using AlviZo.Application.InvMana;
using Newtonsoft.Json;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// Repository() from the generic base supplies the FindTableBySql and FindTablePageBySql calls
    /// used by the read methods; the write and dropdown methods go through SqlHelper instead.
    /// </summary>
    public class ContainerApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// 容器列表
        /// </summary>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {
            #region 1 定义返回类型
            // Builds the paged container grid: every container with its parent container's code
            // and name, its mixing flags and multiplex flag shown as display text, and a
            // used/unused marker, narrowed by optional code and name filters and by the operator's
            // scope.
            DataTable rstDataTable = new DataTable();
            #endregion
            #region 2 对查询条件反序列化，以方便继续执行查询
            // queryConditions is only read when queryJson is not blank; each key read below must
            // then be present, because the JObject indexer returns null for a missing key and
            // ToString on it throws.
            Newtonsoft.Json.Linq.JObject queryConditions = Json.ToJObject(queryJson);
            #endregion
            #region 3 sqlparameter初始化为空
            List<DbParameter> parameter = new List<DbParameter>();
            #endregion
            #region 4 执行sql查询
            // The self-join a.ContainerID = b.ID resolves the parent container. The DISTINCT
            // subquery collapses many bound lots into one row per container and work point, so
            // each container appears once and counts as used when any lot row shares its ID and
            // work point.
            string sql = @" SELECT a.ID,
                                 a.ContainerID,
                                 a.ContainerCODE,
                                 a.ContainerName,
                                 a.Memo,
                                 a.MUSER,
                                 a.MUSERName,
                                 a.MTIME,
                                 CASE WHEN a.InventoryMixed=0 THEN '否' ELSE '是' END InventoryMixed,
                                 CASE WHEN a.ProjectMixed=0 THEN '否' ELSE '是' END ProjectMixed,
                                 CASE WHEN a.BatchMixed=0 THEN '否' ELSE '是' END BatchMixed,
                                 CASE WHEN a.Multiplex=0 THEN '否' ELSE '是' END Multiplex,
                                 CASE WHEN ISNULL(d.ContainerID,'')='' THEN '未使用' ELSE '已使用' END ISUse,
                                 a.WorkPoint,
    	                         b.ContainerCode AS  fContainerCode,
    	                         b.ContainerName AS fContainerName,
                                 a.ContainerType
                                 from LANTAVIAContainer a
    	                         LEFT   JOIN LANTAVIAContainer b ON a.ContainerID=b.ID
    	                         left JOIN (SELECT  DISTINCT ContainerID,WorkPoint FROM  dbo.LANTAVIAContainerLot) d on d.ContainerID=a.ID AND a.WorkPoint=d.WorkPoint
    
                                 where 1=1 ";
            #endregion
            #region 动态拼接sql
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                // Blank filter values are skipped; a value such as A1 becomes the parameter %A1%,
                // matching every code that contains A1 anywhere.
                if (!string.IsNullOrWhiteSpace(queryConditions["ContainerCODE"].ToString()))
                {
                    sql += " and a.ContainerCODE like @ContainerCODE ";
                    parameter.Add(new SqlParameter("@ContainerCODE", "%" + queryConditions["ContainerCODE"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryConditions["ContainerName"].ToString()))
                {
                    sql += " and a.ContainerName like @ContainerName ";
                    parameter.Add(new SqlParameter("@ContainerName", "%" + queryConditions["ContainerName"].ToString() + "%"));
                }
               
            }

            //非管理员角色增加工厂限定
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                // Any role whose code is not exactly "admin" is confined to the operator's work
                // points; Location is a comma list whose trailing commas are trimmed, so a value
                // like A,B, becomes IN (A,B).
                sql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            //供应商角色只看自己的容器
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                // Roles whose code contains "Vendor" (case-sensitive) have already passed the work
                // point filter above, and are further limited to containers whose EATTRIBUTE8
                // equals their user code.
                sql += " and a.EATTRIBUTE8='" + OperatorProvider.Provider.GetCurrent().UserCode + "'";
            }
            #endregion
            #region 使用SQL分页查询
            // jqgridparam is passed by ref, so the repository's paging call can write paging
            // results back into the caller's object.
            rstDataTable = this.Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);//Repository父类的FindTable方法
            #endregion
            #region 5 返回DataTable
            return rstDataTable;
            #endregion
        }

        /// <summary>
        /// 容器列表-SRM容器
        /// </summary>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        public DataTable GetGridJson4(string queryJson, ref Pagination jqgridparam)
        {
            string u_Vencode = OperatorProvider.Provider.GetCurrent().UserCode;
            #region 1 定义返回类型
            // Same grid as GetGridJson, restricted to one kind of container; the filters and the
            // operator scoping work the same way.
            DataTable rstDataTable = new DataTable();
            #endregion
            #region 2 对查询条件反序列化，以方便继续执行查询
            Newtonsoft.Json.Linq.JObject queryConditions = Json.ToJObject(queryJson);
            #endregion
            #region 3 sqlparameter初始化为空
            List<DbParameter> parameter = new List<DbParameter>();
            #endregion
            #region 4 执行sql查询
            // The two fixed conditions keep only rows with EATTRIBUTE3 'SRM' and ContainerType
            // 'ContainerType04'; InsertLANTAVIAContainer stamps EATTRIBUTE3 with 'SRM', so
            // containers it creates show up here only when their type is that value.
            string sql = @" SELECT a.ID,
                                 a.ContainerID,
                                 a.ContainerCODE,
                                 a.ContainerName,
                                 a.Memo,
                                 a.MUSER,
                                 a.MUSERName,
                                 a.MTIME,
                                 CASE WHEN a.InventoryMixed=0 THEN '否' ELSE '是' END InventoryMixed,
                                 CASE WHEN a.ProjectMixed=0 THEN '否' ELSE '是' END ProjectMixed,
                                 CASE WHEN a.BatchMixed=0 THEN '否' ELSE '是' END BatchMixed,
                                 CASE WHEN a.Multiplex=0 THEN '否' ELSE '是' END Multiplex,
                                 CASE WHEN ISNULL(d.ContainerID,'')='' THEN '未使用' ELSE '已使用' END ISUse,
                                 a.WorkPoint,
    	                         b.ContainerCode AS  fContainerCode,
    	                         b.ContainerName AS fContainerName,
                                 a.ContainerType
                                 from LANTAVIAContainer a
    	                         LEFT   JOIN LANTAVIAContainer b ON a.ContainerID=b.ID
    	                         left JOIN (SELECT  DISTINCT ContainerID,WorkPoint FROM  dbo.LANTAVIAContainerLot) d on d.ContainerID=a.ID AND a.WorkPoint=d.WorkPoint
     
                                 where 1=1 and a.EATTRIBUTE3='SRM' and a.ContainerType='ContainerType04' ";
            #endregion
            #region 动态拼接sql
            // The code and name filters apply on top of the fixed conditions, so a match must
            // satisfy both.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryConditions["ContainerCODE"].ToString()))
                {
                    sql += " and a.ContainerCODE like @ContainerCODE ";
                    parameter.Add(new SqlParameter("@ContainerCODE", "%" + queryConditions["ContainerCODE"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryConditions["ContainerName"].ToString()))
                {
                    sql += " and a.ContainerName like @ContainerName ";
                    parameter.Add(new SqlParameter("@ContainerName", "%" + queryConditions["ContainerName"].ToString() + "%"));
                }
               
            }

            //非管理员角色增加工厂限定
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                // For vendor roles the work point filter and the EATTRIBUTE8 filter below stack,
                // both joined with "and".
                sql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            //供应商角色只看自己的容器
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                sql += " and a.EATTRIBUTE8='" + OperatorProvider.Provider.GetCurrent().UserCode + "'";
            }
            #endregion
            #region 使用SQL分页查询
            rstDataTable = this.Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);//Repository父类的FindTable方法
            #endregion
            #region 5 返回DataTable
            return rstDataTable;
            #endregion
        }

        /// <summary>
        /// 容器绑定批次列表
        /// </summary>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        public DataTable GetGridJsonBinding(string queryJson, ref Pagination jqgridparam)
        {
            #region 1 定义返回类型
            // Lists lot-to-container bindings together with the lot's quantity and item code, the
            // item's name, description and spec, and the bound container's code and name.
            DataTable rstDataTable = new DataTable();
            #endregion
            #region 2 对查询条件反序列化，以方便继续执行查询
            Newtonsoft.Json.Linq.JObject queryConditions = Json.ToJObject(queryJson);
            #endregion
            #region 3 sqlparameter初始化为空
            List<DbParameter> parameter = new List<DbParameter>();
            #endregion
            #region 4 执行sql查询
            // Every join is LEFT and matches on work point as well as key, so a binding whose lot,
            // item or container is missing at the same work point still appears, with those
            // columns blank.
            string sql = @" 	select 
                           a.ID,
                           a.ContainerID,
                           d.ContainerName,
                           a.LotNo,
                           b.Quantity,
                           a.MUSER,
                           a.MUSERName,
                           a.WorkPoint,
                           a.MTIME,
                           b.InvCode,
                           c.Invname,
                           c.InvDesc,
                           c.InvStd,
                           d.ContainerCode
                           from LANTAVIAContainerLot a
                           left join  LANTAVIAInventoryLot b  on a.LotNo=b.lotno AND a.WorkPoint=b.WorkPoint
                           left join  LANTAVIAInventory c  on b.InvCode=c.InvCode AND b.WorkPoint=c.WorkPoint
		                    left JOIN LANTAVIAContainer d on a.ContainerID=d.ID AND a.WorkPoint=d.WorkPoint
                           where 1=1  ";
            #endregion
            #region 动态拼接sql
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                // ContainerID is matched with LIKE, so a partial ID string also selects bindings.
                if (!string.IsNullOrWhiteSpace(queryConditions["ContainerID"].ToString()))
                {
                    sql += " and a.ContainerID like @ContainerID ";
                    parameter.Add(new SqlParameter("@ContainerID", "%" + queryConditions["ContainerID"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryConditions["LotNo"].ToString()))
                {
                    sql += " and a.LotNo like @LotNo ";
                    parameter.Add(new SqlParameter("@LotNo", "%" + queryConditions["LotNo"].ToString() + "%"));
                }
                // The item filters test columns from the joined lot and item tables; bindings with
                // no matching lot have NULL there and drop out as soon as one of these filters is
                // set.
                if (!string.IsNullOrWhiteSpace(queryConditions["InvCode"].ToString()))
                {
                    sql += " and b.InvCode like @InvCode ";
                    parameter.Add(new SqlParameter("@InvCode", "%" + queryConditions["InvCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryConditions["Invname"].ToString()))
                {
                    sql += " and c.Invname like @Invname ";
                    parameter.Add(new SqlParameter("@Invname", "%" + queryConditions["Invname"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryConditions["InvStd"].ToString()))
                {
                    sql += " and c.InvStd like @InvStd ";
                    parameter.Add(new SqlParameter("@InvStd", "%" + queryConditions["InvStd"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryConditions["MUSERName"].ToString()))
                {
                    sql += " and a.MUSERName like @MUSERName ";
                    parameter.Add(new SqlParameter("@MUSERName", "%" + queryConditions["MUSERName"].ToString() + "%"));
                }
            }

            //非管理员角色增加工厂限定
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                sql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            //供应商角色只看自己的容器
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                // Vendor filtering goes through the joined container d, so for vendor roles a
                // binding whose container is not found at the same work point is excluded, because
                // comparing NULL fails.
                sql += " and d.EATTRIBUTE8='" + OperatorProvider.Provider.GetCurrent().UserCode + "'";
            }
            #endregion
            #region 使用SQL分页查询
            rstDataTable = this.Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);//Repository父类的FindTable方法
            #endregion
            #region 5 返回DataTable
            return rstDataTable;
            #endregion
        }

        /// <summary>
        ///WMS删除容器
        /// </summary>
        /// <returns></returns>
        public string DeleteLANTAVIAContainer(string keyValue)
        {
            // Unbinds a container through the external API rather than SQL; an empty return means
            // the API reported success.
            string ReturnValueMes = "";
            // The endpoint path is appended directly to the value stored under the connection
            // string named APIURL, so that value must end with its own separator.
            string URI = ConfigurationManager.ConnectionStrings["APIURL"].ConnectionString + "LANTAVIAContainerCon/Untie";

            string ReturnMess = SqlHelper.HttpPost(URI, keyValue);
            // The reply must be a JSON object; a reply that is not one, or that lacks Message or
            // Success, throws here or on the indexers.
            Newtonsoft.Json.Linq.JObject ReturnData = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(ReturnMess);
            string Return = ReturnData["Message"].ToString();
            string status = ReturnData["Success"].ToString();
            // Success is compared case-insensitively with FALSE, so a JSON false, whose ToString
            // gives "False", matches; only then is the API's Message returned, and any other
            // Success value yields an empty string.
            if (status.ToUpper() == "FALSE")
            {
                ReturnValueMes = Return;
            }
            return ReturnValueMes;
        }

        /// <summary>
        /// 父级容器
        /// </summary>
        /// <returns></returns>
        public DataTable GetContainerID()
        {
            // Location is the operator's comma-separated work point list; the trailing comma is
            // trimmed before it is placed in IN(...).
            string favorite = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            // The first SELECT adds one row with empty ID and name, so a list bound to this table
            // offers an empty choice for "no parent".
            string strSql = @"
select '' as ID,'' as ContainerName 
union all
SELECT DISTINCT a.ID,a.ContainerName FROM dbo.LANTAVIAContainer a ";
            string roleEnCode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            if (roleEnCode != "admin")
            {
                // The work point clause is appended after the second SELECT, so it limits only the
                // container rows; the blank row is returned for every role.
                strSql = strSql + " where a.WorkPoint in(" + favorite + ")";
            }
            DataTable table = SqlHelper.GetDataTableBySql(strSql);
            return table;
        }


        /// <summary>
        /// 容器类型
        /// </summary>
        /// <returns></returns>
        public DataTable GetContainerType()
        {
            string favorite = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            // Reads enabled entries of the dictionary whose header code is ContainerType; the
            // WHERE on b also drops detail rows that have no header row, and a blank entry comes
            // first.
            string strSql = @"
select '' as F_ItemName,'' as F_ItemCode 
union all
SELECT a.F_ItemName,a.F_ItemCode FROM Sys_SRM_ItemsDetail a 
                              LEFT JOIN Sys_SRM_Items b ON a.F_ItemId = b.F_Id
                              WHERE b.F_EnCode = 'ContainerType'  and a.F_EnabledMark='1' ";
            string roleEnCode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            if (roleEnCode != "admin")
            {
                // Appended with "and" because the second SELECT already has a WHERE; it filters on
                // the header's work point, not the detail's.
                strSql = strSql + " and b.WorkPoint in(" + favorite + ")";
            }

            DataTable table = SqlHelper.GetDataTableBySql(strSql);
            return table;
        }

        #region 编辑容器
        /// <summary>
        /// 编辑容器
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string UpdateLANTAVIAContainer(string keyValue)
        {
            // Overwrites every editable column of the row whose ID comes from the JSON; MTIME is
            // set by the server's GETDATE, and MUSER/MUSERName come from the current operator,
            // falling back to empty strings when null.
            Newtonsoft.Json.Linq.JObject jObject = keyValue.ToJObject();
            var code = OperatorProvider.Provider.GetCurrent().UserCode;
            var name = OperatorProvider.Provider.GetCurrent().UserName;
            var WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            string logInfo = "";
            string strSql = string.Format(string.Empty);
            #region MyRegion
            strSql = @"UPDATE dbo.LANTAVIAContainer set ContainerID=@ContainerID,ContainerCODE=@ContainerCODE,ContainerName=@ContainerName,Memo=@Memo,MTIME=GETDATE(),MUSER=@MUSER,MUSERName=@MUSERName,WorkPoint=@WorkPoint,InventoryMixed=@InventoryMixed,ProjectMixed=@ProjectMixed,BatchMixed=@BatchMixed,Multiplex=@Multiplex,ContainerType=@ContainerType WHERE ID=@ID";
            // Every key listed here must exist in keyValue; all values, including the flags and
            // the parent ID, are sent as strings.
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@ContainerID", jObject["ContainerID"].ToString()),
                new SqlParameter("@ContainerCODE", jObject["ContainerCODE"].ToString()),
                new SqlParameter("@ContainerName", jObject["ContainerName"].ToString()),
                new SqlParameter("@Memo", jObject["Memo"].ToString()),
                new SqlParameter("@MUSER", code ?? ""),
                new SqlParameter("@MUSERName", name ?? ""),
                new SqlParameter("@WorkPoint", jObject["WorkPoint"].ToString()),
                new SqlParameter("@ID", jObject["ID"].ToString()),
                new SqlParameter("@InventoryMixed", jObject["InventoryMixed"].ToString()),
                new SqlParameter("@ProjectMixed", jObject["ProjectMixed"].ToString()),
                new SqlParameter("@BatchMixed", jObject["BatchMixed"].ToString()),
                new SqlParameter("@Multiplex", jObject["Multiplex"].ToString()),
                new SqlParameter("@ContainerType", jObject["ContainerType"].ToString())
            };
            #endregion  

            try
            {
                // Zero affected rows means no container has that ID and is reported as 修改失败;
                // database errors are caught and returned as their message, so callers get an
                // empty string only on success.
                if (SqlHelper.ExecuteNonQuery(strSql.ToString(), parameters) > 0)
                {
                }
                else
                {
                    logInfo = "修改失败";
                }
            }
            catch (Exception ex)
            {
                logInfo = ex.Message;

            }
            return logInfo;
        }
        #endregion

        #region 容器绑批次
        /// <summary>
        /// 容器绑批次
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string InsertLANTAVIAContainerLot(string keyValue)
        {

            // Binds a lot to a container by inserting a binding row directly in SQL; the operator
            // supplies MUSER and MUSERName.
            Newtonsoft.Json.Linq.JObject jObject = keyValue.ToJObject();
            var code = OperatorProvider.Provider.GetCurrent().UserCode;
            var name = OperatorProvider.Provider.GetCurrent().UserName;
            var WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string logInfo = "";
            string strSql = string.Format(string.Empty);
            // NEWID generates the key, and the binding's WorkPoint is copied from the container
            // row by the subquery; if no container has that ID, the subquery yields NULL for
            // WorkPoint.
            strSql = @"INSERT INTO dbo.LANTAVIAContainerLot
                            ( ID ,ContainerID ,LotNo ,MTIME,MUSER ,MUSERName ,WorkPoint ) 
							Values(NEWID(),@ContainerID,@LotNo,getdate(),@MUSER,@MUSERName,(SELECT TOP 1 WorkPoint FROM dbo.LANTAVIAContainer WHERE ID=@ContainerID))
";
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@ContainerID", jObject["ContainerID"].ToString()),
                new SqlParameter("@LotNo", jObject["LotNo"].ToString()),
                new SqlParameter("@MUSER", code ?? ""),
                new SqlParameter("@MUSERName", name ?? ""),
                new SqlParameter("@WorkPoint", WorkPoint ?? "")
            };
            try
            {
                // Zero affected rows is reported as 新增失败; otherwise the empty string signals
                // success.
                if (SqlHelper.ExecuteNonQuery(strSql.ToString(), parameters) > 0)
                {
                }
                else
                {
                    logInfo = "新增失败";
                }
            }
            catch (Exception ex)
            {
                // Unlike UpdateLANTAVIAContainer, errors are rethrown as a new exception carrying
                // the original message, so callers see a failed insert as an exception, not a
                // returned string.
                throw new Exception(ex.Message);

            }
            return logInfo;
        }
        #endregion

        /// <summary>
        /// 获取SRM发送容器
        /// </summary>
        /// <param name="jqgridparam"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        public DataTable GetSendContainer(ref Pagination jqgridparam, string queryJson)
        {
            #region 1 定义返回类型
            DataTable rstDataTable = new DataTable();
            #endregion
            #region 2 对查询条件反序列化，以方便继续执行查询
            Newtonsoft.Json.Linq.JObject queryConditions = Json.ToJObject(queryJson);
            #endregion
            #region 3 sqlparameter初始化为空
            List<DbParameter> parameter = new List<DbParameter>();
            #endregion
            #region 4 执行sql查询
            // TOP 0 returns no rows, only the column set, so the paging call yields an empty table
            // shaped like the container grid.
            string sqlText = @"select top 0 ID,ContainerID,ContainerCode,ContainerName,Memo,MUSER,MUSERName,MTIME,WorkPoint from LANTAVIAContainer";
            sqlText += " WHERE 1=1";
            #endregion
            #region 5 使用SQL分页查询
            sqlText = string.Format(sqlText);
            rstDataTable = this.Repository().FindTablePageBySql(sqlText.ToString(), parameter.ToArray(), ref jqgridparam);//Repository父类的FindTable方法

            #endregion
            #region 6 返回DataTable
            return rstDataTable;
            #endregion
        }

        /// <summary>
        /// 取SRM条码号下已经绑定的ID
        /// </summary>
        /// <param name="SireCode">sire上料条码 Container_Code</param>
        /// <returns></returns>
        public DataTable GetBindContainerID(string SireCode)
        {
            #region 1 定义返回类型
            DataTable rstDataTable = new DataTable();
            #endregion
            #region 2 sqlparameter初始化为空
            List<DbParameter> parameter = new List<DbParameter>();
            #endregion
            #region 4 执行sql查询
            // Returns the ID and work point of every container row with the given code, or an
            // empty table when none match.
            string sqlText = @"	select ID,WorkPoint from LANTAVIAContainer where ContainerCode='{0}'";
            // Null becomes empty, and each single quote is doubled so the code stays inside the
            // SQL literal; for example O'K becomes O''K.
            sqlText = string.Format(sqlText, (SireCode ?? "").Replace("'", "''"));
            #endregion
            #region 使用SQL查询
            rstDataTable = this.Repository().FindTableBySql(sqlText.ToString());//Repository父类的FindTable方法
            #endregion
            #region 5 返回DataTable
            return rstDataTable;
            #endregion
        }
        /// <summary>
        /// 获取容器信息
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        public DataTable GetContainerInfo(string Code)
        {
            #region 1 定义返回类型
            DataTable rstDataTable = new DataTable();
            #endregion
            #region 2 sqlparameter初始化为空
            List<DbParameter> parameter = new List<DbParameter>();
            #endregion
            #region 4 执行sql查询
            // Same exact-code lookup as GetBindContainerID, returning the container's descriptive
            // and audit columns as well.
            string sqlText = @"	select ID,ContainerID,ContainerCode,ContainerName,Memo,MUSER,MUSERName,MTIME,WorkPoint from LANTAVIAContainer where ContainerCode='{0}'";
            sqlText = string.Format(sqlText, (Code ?? "").Replace("'", "''"));
            #endregion
            #region 使用SQL查询
            rstDataTable = this.Repository().FindTableBySql(sqlText.ToString());//Repository父类的FindTable方法
            #endregion
            #region 5 返回DataTable
            return rstDataTable;
            #endregion
        }
        public string BindingContainerID(string keyValue)
        {
            // Creates a container through the API's Create endpoint; it follows the same reply
            // contract as DeleteLANTAVIAContainer: empty on success, the API's Message when
            // Success is false.
            string ReturnValueMes = "";
            string URI = ConfigurationManager.ConnectionStrings["APIURL"].ConnectionString + "LANTAVIAContainerCon/Create";

            string ReturnMess = SqlHelper.HttpPost(URI, keyValue);
            Newtonsoft.Json.Linq.JObject ReturnData = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(ReturnMess);
            string Return = ReturnData["Message"].ToString();
            string status = ReturnData["Success"].ToString();
            if (status.ToUpper() == "FALSE")
            {
                ReturnValueMes = Return;
            }
            return ReturnValueMes;
        }
        public string InsertLANTAVIAContainer(string keyValue)
        {

            // Creates a container directly in SQL and stamps EATTRIBUTE3 with 'SRM', the value
            // GetGridJson4 filters on.
            string ReturnValueMes = "";
            try
            {

                Newtonsoft.Json.Linq.JObject jObject = keyValue.ToJObject();

                var code = OperatorProvider.Provider.GetCurrent().UserCode;
                var name = OperatorProvider.Provider.GetCurrent().UserName;
                var WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
                string strSql = string.Format(string.Empty);
                #region MyRegion
                // The existence check and the insert run as one batch. A code that already exists
                // at any work point raises severity 16, which SqlClient surfaces as an exception
                // whose message names the code; code C1, for example, yields 容器：C1，已存在！.
                strSql = @"IF EXISTS(select ContainerCODE from LANTAVIAContainer where ContainerCODE=@ContainerCODE )
	                                         RAISERROR('容器：%s，已存在！',16,1,@ContainerCODE)
                            else
                            INSERT INTO dbo.LANTAVIAContainer
                            ( ID ,ContainerID ,ContainerCODE ,ContainerName,Memo,MTIME,MUSER ,MUSERName ,WorkPoint
                             ,InventoryMixed,ProjectMixed,BatchMixed,Multiplex,ContainerType,EATTRIBUTE3) 
							Values(NEWID(),@ContainerID,@ContainerCODE,@ContainerName,@Memo,GETDATE(),@MUSER,@MUSERName,@WorkPoint,@InventoryMixed,@ProjectMixed,@BatchMixed,@Multiplex,@ContainerType,'SRM')
";
                SqlParameter[] parameters = new SqlParameter[]
                {
                    new SqlParameter("@ContainerID", jObject["ContainerID"].ToString()),
                    new SqlParameter("@ContainerCODE", jObject["ContainerCODE"].ToString()),
                    new SqlParameter("@ContainerName", jObject["ContainerName"].ToString()),
                    new SqlParameter("@Memo", jObject["Memo"].ToString()),
                    new SqlParameter("@MUSER", code ?? ""),
                    new SqlParameter("@MUSERName", name ?? ""),
                    new SqlParameter("@WorkPoint", jObject["WorkPoint"].ToString()),
                    new SqlParameter("@InventoryMixed", jObject["InventoryMixed"].ToString()),
                    new SqlParameter("@ProjectMixed", jObject["ProjectMixed"].ToString()),
                    new SqlParameter("@BatchMixed", jObject["BatchMixed"].ToString()),
                    new SqlParameter("@Multiplex", jObject["Multiplex"].ToString()),
                    new SqlParameter("@ContainerType", jObject["ContainerType"].ToString())
                };
                #endregion
                // When the insert branch runs, one row is affected; zero affected rows is reported
                // as 新增失败.
                if (SqlHelper.ExecuteNonQuery(strSql.ToString(), parameters) > 0)
                {
                }
                else
                {
                    ReturnValueMes = "新增失败";
                }
            }
            catch (Exception ex)
            {
                // Both the duplicate-code error and any other database error reach the caller as a
                // new exception carrying the original message.
                throw new Exception(ex.Message);

            }
            return ReturnValueMes;
        }

        /// <summary>
        /// 获取SRM发送容器批次
        /// </summary>
        /// <param name="jqgridparam"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        public DataTable GetSendContainerLot(ref Pagination jqgridparam, string queryJson)
        {
            #region 1 定义返回类型
            DataTable rstDataTable = new DataTable();
            #endregion
            #region 2 对查询条件反序列化，以方便继续执行查询
            Newtonsoft.Json.Linq.JObject queryConditions = Json.ToJObject(queryJson);
            #endregion
            #region 3 sqlparameter初始化为空
            List<DbParameter> parameter = new List<DbParameter>();
            #endregion
            #region 4 执行sql查询
            // TOP 0 again returns only the column set, giving an empty lot grid with the lot, item
            // and quantity columns.
            string sqlText = @"
							select top 0 a.ID, a.LotNo,a.InvCode,b.InvName,b.InvStd,b.InvUnit, a.ProductDate,a.Quantity from LANTAVIAInventoryLot a 
							left join LANTAVIAInventory b on a.InvCode=b.InvCode and a.WorkPoint=b.WorkPoint";
            #endregion
            #region 5 使用SQL分页查询
            sqlText = string.Format(sqlText);

            rstDataTable = this.Repository().FindTablePageBySql(sqlText.ToString(), parameter.ToArray(), ref jqgridparam);//Repository父类的FindTable方法

            #endregion
            #region 6 返回DataTable
            return rstDataTable;
            #endregion
        }


        /// <summary>
        /// 获取SRM批次号信息
        /// </summary>
        /// <param name="LotNo"></param>
        /// <returns></returns>
        public DataTable GetContainerLotInfo(string LotNo)
        {
            #region 1 定义返回类型
            DataTable rstDataTable = new DataTable();
            #endregion
            #region 2 sqlparameter初始化为空
            List<DbParameter> parameter = new List<DbParameter>();
            #endregion
            #region 4 执行sql查询
            // Looks up a lot by exact LotNo, with its item's name, spec and unit and its extension
            // fields joined on ExtensionID and work point; a lot number present at several work
            // points returns one row per work point.
            string sqlText = @"	select a.ID, a.LotNo,a.InvCode,b.InvName,b.InvStd,b.InvUnit, a.ProductDate,a.Quantity
	                        ,c.ProjectCode,c.BatchCode,Version,Brand,c.cFree1,c.cFree2,c.cFree3,c.cFree4,c.cFree5,c.cFree6,c.cFree7
	                        ,c.cFree8,c.cFree9,c.cFree10,a.WorkPoint
	                        from LANTAVIAInventoryLot a 
							left join LANTAVIAInventory b on a.InvCode=b.InvCode and a.WorkPoint=b.WorkPoint
							LEFT JOIN dbo.LANTAVIAExtension c  ON a.ExtensionID=c.ID AND a.WorkPoint=c.WorkPoint
							where a.LotNo='{0}'";
            // Null becomes empty, and single quotes are doubled before the lot number is placed
            // inside the SQL literal.
            sqlText = string.Format(sqlText, (LotNo ?? "").Replace("'", "''"));
            #endregion
            #region 使用SQL查询
            rstDataTable = this.Repository().FindTableBySql(sqlText.ToString());//Repository父类的FindTable方法
            #endregion
            #region 5 返回DataTable
            return rstDataTable;
            #endregion
        }
        /// <summary>
        /// 绑定批次到容器
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string BindingContainerLotID(string keyValue)
        {
            // Binds a lot through the lot API's Create endpoint; an empty return means success,
            // otherwise the API's Message is returned.
            string ReturnValueMes = "";
            string URI = ConfigurationManager.ConnectionStrings["APIURL"].ConnectionString + "LANTAVIAContainerLot/Create";

            string ReturnMess = SqlHelper.HttpPost(URI, keyValue);
            Newtonsoft.Json.Linq.JObject ReturnData = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(ReturnMess);
            string Return = ReturnData["Message"].ToString();
            string status = ReturnData["Success"].ToString();
            if (status.ToUpper() == "FALSE")
            {
                ReturnValueMes = Return;
            }
            return ReturnValueMes;
        }

        /// <summary>
        ///WMS删除批次
        /// </summary>
        /// <returns></returns>
        public string DeleteLANTAVIAContainerLot(string keyValue)
        {
            // Unbinds a lot through the lot API's Untie endpoint, with the same Success/Message
            // reply handling as the other API calls.
            string ReturnValueMes = "";
            string URI = ConfigurationManager.ConnectionStrings["APIURL"].ConnectionString + "LANTAVIAContainerLot/Untie";

            string ReturnMess = SqlHelper.HttpPost(URI, keyValue);
            Newtonsoft.Json.Linq.JObject ReturnData = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(ReturnMess);
            string Return = ReturnData["Message"].ToString();
            string status = ReturnData["Success"].ToString();
            if (status.ToUpper() == "FALSE")
            {
                ReturnValueMes = Return;
            }
            return ReturnValueMes;
        }
    }
}
