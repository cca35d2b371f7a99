/*
 * Reads work point codes and names, and a user's role ID, from the database. GetWorkPoint builds
 * its SQL text from an optional JSON filter and runs it through the repository, while IsF_RoleID
 * sends a parameterized query through SqlHelper; the two share no state.
 */
using AlviZo.Code;
using System.Data;
using System.Linq;
using System.Text;
using AlviZo.Repository;
using System.Data.Common;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using AlviZo.Domain.Entity.SystemManage;
using AlviZo.Data.Extensions;
using AlviZo.Domain.Entity.ReportManage;
using System;
using System.Security.Cryptography;
using LANTAVIASoft.SendMail;

namespace AlviZo.Application
{
    public class UserWorkPointApp : RepositoryFactory<UserEntity>
    {
        /// <summary>
        /// 获取加工点
        /// </summary>
        public DataTable GetWorkPoint(string queryJson)
        {
            JObject strWhere = queryJson.ToJObject();

            // The always-true 1=1 lets each optional filter be appended starting with "and".
            var strSql = new StringBuilder("SELECT WorkPointCode,WorkPointName FROM dbo.Sys_WorkPoint where 1=1 ");
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                // A JSON payload without a WorkPointCode property leaves the list unfiltered,
                // because the indexer yields null for it.
                if (strWhere["WorkPointCode"] != null && !string.IsNullOrWhiteSpace(strWhere["WorkPointCode"].ToString()))
                {
                    // Doubling quotes keeps the value inside the literal: code A'B becomes
                    // '%A''B%', matching any code containing A'B.
                    strSql.Append(" and WorkPointCode like '%" + strWhere["WorkPointCode"].ToString().Replace("'", "''") + "%' ");
                }
            }
            return this.Repository().FindTableBySql(strSql.ToString());
        }

        /// <summary>
        /// 获取F_RoleID字段的值
        /// </summary>
        public DataTable IsF_RoleID(string keyValue)
        {
            string sql = "SELECT F_RoleID FROM SYS_SRM_USER WHERE F_ID=@F_ID";

            // A null key is sent as DBNull, so under default ANSI_NULLS F_ID=NULL matches no rows
            // and an empty table comes back.
            DataTable dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@F_ID", (object)keyValue ?? DBNull.Value) });

            return dt;
        }

    }
}
