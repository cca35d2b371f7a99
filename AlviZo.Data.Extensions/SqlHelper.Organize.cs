using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using AlviZo.Code;
using AlviZo.Repository;

namespace AlviZo.Data.Extensions
{
    /// <summary>
    /// Organisation scoping: a user belongs to the organisation (department) of his role
    /// (Sys_SRM_User.F_RoleId -> Sys_SRM_Role.F_OrganizeId); his organisation and every one below it
    /// (Sys_SRM_Organize F_Id/F_ParentID) make his subtree.
    /// </summary>
    public static partial class SqlHelper
    {
        /// <summary>the organisation @OrganizeId and every organisation below it, as written inline in POReleaseApp.GetPOListExport</summary>
        private const string OrganizeTreeSql = @"WITH CTE AS
                            (
                                SELECT F_Id FROM Sys_SRM_Organize WHERE F_Id=@OrganizeId
                                UNION ALL
                                SELECT G.F_Id FROM CTE INNER JOIN Sys_SRM_Organize AS G ON CTE.F_Id=G.F_ParentID
                            )";

        /// <summary>the users whose role sits in that subtree, into #OrganizeUser</summary>
        private const string OrganizeUserSql = OrganizeTreeSql + @"
                            SELECT DISTINCT c.F_Account,c.F_RealName INTO #OrganizeUser FROM CTE a
                            INNER JOIN sys_SRM_Role b ON a.F_Id=b.F_OrganizeId
                            INNER JOIN sys_srm_user c ON b.F_Id=c.F_RoleId";

        /// <summary>the organisation (department) F_Id of the user's role; "" when he has none</summary>
        public static string Organize_F_ParentId(string userCode)
        {
            string sql = @"SELECT TOP 1 b.F_OrganizeId FROM Sys_SRM_User a
                           INNER JOIN Sys_SRM_Role b ON a.F_RoleId=b.F_Id
                           WHERE a.F_Account=@UserCode";
            return System.Convert.ToString(ExecuteScalar(sql, new SqlParameter("@UserCode", userCode ?? "")));
        }

        /// <summary>true when the user is listed (F_ItemCode) under the enabled config item "TempLeader": he then sees more than his organisation</summary>
        public static bool IsTempLeader(string userCode)
        {
            return ItemsDetailRow("TempLeader", userCode ?? "") != null;
        }

        /// <summary>sql + " AND VenCode IN (vendors that the users of userCode's organisation subtree are in charge of, LANTAVIAUserVendor)"; sql unchanged when the user has no organisation</summary>
        public static string OrganizeByVendor_F_ParentId(this string sql, string userCode)
        {
            return sql + OrganizeVendorFilter("VenCode", userCode);
        }

        /// <summary>the same on the reconciliation lists: a.SupplierCode (invoices), else a.VENDORCODE (performance marks)</summary>
        public static string OrganizeByVendor_F_ParentIdBYDZ(this string sql, string userCode)
        {
            string column = sql.IndexOf("a.SupplierCode", System.StringComparison.OrdinalIgnoreCase) >= 0 ? "a.SupplierCode" : "a.VENDORCODE";
            return sql + OrganizeVendorFilter(column, userCode);
        }

        /// <summary>the same on the performance vendor list (a.VenCode)</summary>
        public static string OrganizeByVendor_F_ParentIdBYJX(this string sql, string userCode)
        {
            return sql + OrganizeVendorFilter("a.VenCode", userCode);
        }

        /// <summary>the same on the PO sign-back list (a.VenCode)</summary>
        public static string OrganizeByVendor_F_ParentIdByCommint(this string sql, string userCode)
        {
            return sql + OrganizeVendorFilter("a.VenCode", userCode);
        }

        /// <summary>
        /// one page of strSql (ending inside its WHERE clause) restricted to the organisation subtree: rows whose
        /// a.CreatePerson is one of its users (F_RealName), as POReleaseApp.GetPOListExport filters; the ASN lists
        /// (first FROM table ICSASN, ICSOASN or ICSASNDETAIL, which has no creator; their VenCode column) to the vendors its users are in charge of
        /// </summary>
        public static DataTable FindTablePageBySql_OtherTemp(string strSql, string sqlCopy, string organizeId, DbParameter[] parameters, ref Pagination jqgridparam)
        {
            string mainTable = Regex.Match(strSql, @"\bFROM\s+(dbo\.)?(\w+)", RegexOptions.IgnoreCase).Groups[2].Value;
            if (Regex.IsMatch(mainTable, "^ICSO?ASN(DETAIL)?$", RegexOptions.IgnoreCase))
            {
                return FindTablePageByOrganize("SELECT * FROM (" + strSql + ") T WHERE T.VenCode IN (SELECT v.VendorCode FROM LANTAVIAUserVendor v INNER JOIN #OrganizeUser u ON v.UserId=u.F_Account)", organizeId, parameters, jqgridparam);
            }
            return FindTablePageByOrganize(strSql + " AND a.CreatePerson IN (SELECT F_RealName FROM #OrganizeUser)", organizeId, parameters, jqgridparam);
        }

        /// <summary>the same, restricted on a.LOGUSER (account, F_Account) of the organisation subtree</summary>
        public static DataTable FindTablePageBySql_OtherTempbyLOGUSER(string strSql, string sqlCopy, string organizeId, DbParameter[] parameters, ref Pagination jqgridparam)
        {
            return FindTablePageByOrganize(strSql + " AND a.LOGUSER IN (SELECT F_Account FROM #OrganizeUser)", organizeId, parameters, jqgridparam);
        }

        /// <summary>fills #OrganizeUser on one connection, pages strSql there, drops #OrganizeUser</summary>
        private static DataTable FindTablePageByOrganize(string strSql, string organizeId, DbParameter[] parameters, Pagination jqgridparam)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(OrganizeUserSql, conn))
                {
                    cmd.Parameters.Add(new SqlParameter("@OrganizeId", organizeId ?? ""));
                    cmd.ExecuteNonQuery();
                }
                DataTable dt = RepositoryBase<object>.FindTablePage(conn, strSql, parameters, jqgridparam);
                using (SqlCommand cmd = new SqlCommand("DROP TABLE #OrganizeUser", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                return dt;
            }
        }

        /// <summary>" AND column IN (vendors in charge of the organisation subtree's users)", or "" when the user has no organisation</summary>
        private static string OrganizeVendorFilter(string column, string userCode)
        {
            string organizeId = Organize_F_ParentId(userCode);
            if (string.IsNullOrWhiteSpace(organizeId) || organizeId == "0")
            {
                return "";
            }
            // the caller's SQL takes no more parameters: the subtree ids (read from the database) go in as quoted literals
            DataTable dt = GetDataTableBySql(OrganizeTreeSql + " SELECT F_Id FROM CTE", new SqlParameter("@OrganizeId", organizeId));
            IEnumerable<string> tree = new[] { organizeId }.Concat(dt.Rows.Cast<DataRow>().Select(r => r["F_Id"].ToString())).Distinct();
            string ids = string.Join(",", tree.Select(id => "'" + id.Replace("'", "''") + "'"));
            return " AND " + column + @" IN (SELECT DISTINCT v.VendorCode FROM LANTAVIAUserVendor v
                           INNER JOIN Sys_SRM_User u ON v.UserId=u.F_Account
                           INNER JOIN Sys_SRM_Role r ON u.F_RoleId=r.F_Id
                           WHERE r.F_OrganizeId IN (" + ids + "))";
        }
    }
}
