/*
 * Maintains rows of the ICSSRMColumnEnable table, each holding a table code, column code, code,
 * name and enable flag. A filtered, paged query feeds a grid. Update and insert take a JSON
 * object, and delete takes a quoted id list. Each write reads the current operator from
 * OperatorProvider for the modifying user fields and the work point, then runs its statement
 * through SqlHelper.ExecuteNonQuery. Update and insert return an empty string on success and a
 * message when no row is affected.
 */
using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain.Entity;
using AlviZo.Repository;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using AlviZo.Domain._03_Entity.SRM;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// Of the inherited members, only Repository() is used, and only by the grid query.
    /// </summary>
    public class ColumnEnable : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// 字段启用维护 查询
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetGridJson(string queryJson,ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            var queryParam = queryJson.ToJObject();
            string queryWhere = string.Empty;
            List<DbParameter> dbParameter = new List<DbParameter>();
            // The where 1=1 lets each optional filter be appended with a leading and. An Enable of
            // '1' is shown as 是, and any other value, including null, is shown as 否.
            var strSql = @" select ID,TableCode,ColumnCode, Code,Name,
                            case when Enable='1' then '是' else '否' end as Enable
                            from ICSSRMColumnEnable
                            where 1=1";
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                // Filters match substrings: a TableCode of "AB" becomes the parameter "%AB%", so
                // any table code containing AB matches. Blank values add no condition.
                if (!string.IsNullOrWhiteSpace(queryParam["TableCode"].ToString()))
                {
                    strSql += " and TableCode like @TableCode ";
                    dbParameter.Add(new SqlParameter("@TableCode", "%" + queryParam["TableCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["Code"].ToString()))
                {
                    strSql += " and Code like @Code ";
                    dbParameter.Add(new SqlParameter("@Code", "%" + queryParam["Code"].ToString() + "%"));
                }
            }
            // jqgridparam is passed by ref to FindTablePageBySql together with the assembled SQL
            // and parameters.
            return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(),ref jqgridparam);
        }

        #region 修改数据
        /// <summary>
        /// 修改数据
        /// </summary>
        /// <param name="keyValue"></param>
        public string UpdateLANTAVIAColumnEnable(string keyValue)
        {
            var data = keyValue.ToJObject();
            string userid = OperatorProvider.Provider.GetCurrent().UserCode;
            string username = OperatorProvider.Provider.GetCurrent().UserName;
            string workpoint = OperatorProvider.Provider.GetCurrent().Location;
            string msg = "";
            string strsql = string.Empty;
            // The work point goes into the statement text through the {0} placeholder, not as a
            // parameter, after trailing commas are trimmed. The Location value must therefore
            // already form a valid SQL expression.
            strsql = @"UPDATE dbo.ICSSRMColumnEnable set TableCode = @TableCode,ColumnCode=@ColumnCode,Code=@Code,Name=@Name,Enable=@Enable,MTIME=GETDATE(),MUSER=@MUSER,MUSERName=@MUSERName,WorkPoint={0} WHERE ID=@ID";
            strsql = string.Format(strsql, workpoint.TrimEnd(','));
            // Every "EATTRIBUTE" is removed from Code, so "EATTRIBUTE3" is stored as "3". The row
            // to change is chosen by the ID value.
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@TableCode", data["TableCode"].ToString()),
                new SqlParameter("@ColumnCode", data["ColumnCode"].ToString()),
                new SqlParameter("@Code", data["Code"].ToString().Replace("EATTRIBUTE", "")),
                new SqlParameter("@Name", data["Name"].ToString()),
                new SqlParameter("@Enable", data["Enable"].ToString()),
                new SqlParameter("@MUSER", userid),
                new SqlParameter("@MUSERName", username),
                new SqlParameter("@ID", data["ID"].ToString())
            };
            try
            {
                // When no row is affected, for example because no row has that ID, msg becomes
                // 修改失败. Success leaves msg empty.
                if (SqlHelper.ExecuteNonQuery(strsql, parameters) > 0)
                {
                }
                else
                {
                    msg = "修改失败";
                }

            }
            catch (Exception ex)
            {
                // The exception thrown here carries only the original message.
                throw new Exception(ex.Message);
            }
            return msg;
        }

        #endregion
        #region 新增数据
        /// <summary>
        /// 新增数据
        /// </summary>
        /// <param name="keyValue"></param>
        public string InsertLANTAVIAColumnEnable(string keyValue)
        {
            var data = keyValue.ToJObject();
            string userid = OperatorProvider.Provider.GetCurrent().UserCode;
            string username = OperatorProvider.Provider.GetCurrent().UserName;
            string workpoint = OperatorProvider.Provider.GetCurrent().Location;
            string msg = "";
            string strsql = string.Empty;
            // NEWID() creates the ID on the server, so the caller sends none, and GETDATE() stamps
            // MTIME. The work point is substituted into the text as in the update.
            strsql = @"INSERT INTO dbo.ICSSRMColumnEnable
                            ( ID ,TableCode,ColumnCode,Code ,Name ,Enable,MTIME,MUSER ,MUSERName ,WorkPoint ) 
											Values(NEWID(),@TableCode,@ColumnCode,@Code,@Name,@Enable,GETDATE(),@MUSER,@MUSERName,{0})
";
            strsql = string.Format(strsql, workpoint.TrimEnd(','));
            // ColumnCode takes the raw Code value, while Code has "EATTRIBUTE" removed. An input
            // of "EATTRIBUTE3" gives ColumnCode "EATTRIBUTE3" and Code "3".
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@TableCode", data["TableCode"].ToString()),
                new SqlParameter("@ColumnCode", data["Code"].ToString()),
                new SqlParameter("@Code", data["Code"].ToString().Replace("EATTRIBUTE", "")),
                new SqlParameter("@Name", data["Name"].ToString()),
                new SqlParameter("@Enable", data["Enable"].ToString()),
                new SqlParameter("@MUSER", userid),
                new SqlParameter("@MUSERName", username)
            };
            try
            {
                // When no row is inserted, msg becomes 新增失败.
                if (SqlHelper.ExecuteNonQuery(strsql, parameters) > 0)
                {
                }
                else
                {
                    msg = "新增失败";
                }

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return msg;
        }

        #endregion
        #region 删除数据
        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="keyValue"></param>
        public string DeleteLANTAVIAColumnEnable(string keyValue)
        {
            string step = OperatorProvider.Provider.GetCurrent().Location;
            string msg = "";

            // The first and last characters are dropped, so "['a','b']" becomes "'a','b'".
            keyValue = keyValue.Substring(1, keyValue.Length - 2);

            string[] ids = keyValue.TrimEnd(',').Split(',');
            List<string> idNames = new List<string>();
            List<SqlParameter> parameters = new List<SqlParameter>();
            for (int i = 0; i < ids.Length; i++)
            {
                // Spaces and surrounding quotes are stripped, and blank entries are skipped.
                // Parameter names keep the loop index, so "a,,b" produces @ID0 and @ID2.
                string id = ids[i].Trim().Trim('\'', '"');
                if (string.IsNullOrEmpty(id))
                {
                    continue;
                }
                idNames.Add("@ID" + i);
                parameters.Add(new SqlParameter("@ID" + i, id));
            }

            string strWhere = string.Empty;
            // Deletion is limited to the operator's work point, which is inserted as text like in
            // the update and insert.
            strWhere = string.Format(@"DELETE FROM dbo.ICSSRMColumnEnable  WHERE ID IN ({0}) and WorkPoint ={1}", string.Join(",", idNames), step.TrimEnd(','));
            try
            {
                // The affected row count is not checked here, so the method returns an empty
                // string whether or not any row was deleted.
                SqlHelper.ExecuteNonQuery(strWhere, parameters.ToArray());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return msg;
        }
        #endregion
    }
}
