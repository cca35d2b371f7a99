using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace AlviZo.Data.Extensions
{
    /// <summary>
    /// Configuration items: Sys_SRM_Items (F_Id, F_EnCode = item code) and their enabled entries
    /// Sys_SRM_ItemsDetail (F_ItemId, F_ItemCode = entry key such as a work point, F_ItemName, F_Description),
    /// as the callers' own SQL reads them; LANTAVIAColumnEnable for the extension columns.
    /// </summary>
    public static partial class SqlHelper
    {
        /// <summary>feature switch: F_ItemName of the enabled entry of itemCode (for workPoint when given); "" when switched off</summary>
        public static string GetSHDZDSHItemsDetails(string itemCode, string workPoint)
        {
            DataRow row = ItemsDetailRow(itemCode, (workPoint ?? "").Trim('\''));
            return row == null ? "" : row["F_ItemName"].ToString();
        }

        /// <summary>F_Description of the enabled entry of itemCode (for workPoint when given): ERP database or view name, number...; null when none</summary>
        public static string GetItemsDetails(string itemCode, string workPoint = "")
        {
            DataRow row = ItemsDetailRow(itemCode, (workPoint ?? "").Trim('\''));
            return row == null ? null : row["F_Description"].ToString();
        }

        /// <summary>F_Description of the enabled entry of itemCode (mail text); "" when none</summary>
        public static string GetItemsDetailsbySendMail(string itemCode)
        {
            DataRow row = ItemsDetailRow(itemCode, "");
            return row == null ? "" : row["F_Description"].ToString();
        }

        /// <summary>"alias.Column1,alias.Column2," for the enabled extension columns of tableName (LANTAVIAColumnEnable); "'' AS EATTRIBUTE," when none, so the select list stays valid</summary>
        public static string GetEATTRIBUTE(string tableName, string alias)
        {
            string sql = @"SELECT ColumnCode FROM LANTAVIAColumnEnable
                           WHERE TableCode=@TableCode AND Enable='1'
                           GROUP BY ColumnCode ORDER BY ColumnCode";
            DataTable dt = GetDataTableBySql(sql, new SqlParameter("@TableCode", tableName ?? ""));
            if (dt.Rows.Count == 0)
            {
                return "'' AS EATTRIBUTE,";
            }
            return string.Concat(dt.Rows.Cast<DataRow>().Select(r => alias + "." + r["ColumnCode"].ToString() + ","));
        }

        /// <summary>the first enabled entry of config item itemCode, of key detailCode when it is not empty; null when none</summary>
        private static DataRow ItemsDetailRow(string itemCode, string detailCode)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { new SqlParameter("@F_EnCode", itemCode ?? "") };
            string sql = @"SELECT TOP 1 a.F_ItemCode,a.F_ItemName,a.F_Description FROM Sys_SRM_ItemsDetail a
                           LEFT JOIN Sys_SRM_Items b ON a.F_ItemId = b.F_Id
                           WHERE b.F_EnCode = @F_EnCode AND a.F_EnabledMark = '1'";
            if (!string.IsNullOrEmpty(detailCode))
            {
                sql += " AND a.F_ItemCode = @F_ItemCode";
                parameters.Add(new SqlParameter("@F_ItemCode", detailCode));
            }
            return GetDataRowBySql(sql + " ORDER BY a.F_ItemCode", parameters.ToArray());
        }
    }
}
