using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using AlviZo.Code;
using AlviZo.Repository;

namespace AlviZo.Data.Extensions
{
    /// <summary>
    /// Paging of batches that build a temporary table and read it (often through exec(@sql) of a
    /// dynamic PIVOT): all on one connection, so that the temporary table lives until dropSql.
    /// </summary>
    public static partial class SqlHelper
    {
        public static DataTable FindTablePageBySql_OtherTempByZTB(string strSql, string tempName, string dropSql, DbParameter[] parameters, ref Pagination jqgridparam)
        {
            return FindTablePageByTemp(strSql, tempName, dropSql, parameters, jqgridparam);
        }

        public static DataTable FindTablePageBySql_OtherTemp2(string strSql, string tempName, string dropSql, DbParameter[] parameters, ref Pagination jqgridparam)
        {
            return FindTablePageByTemp(strSql, tempName, dropSql, parameters, jqgridparam);
        }

        public static DataTable FindTablePageBySql_OtherTemp3(string strSql, string tempName, string dropSql, DbParameter[] parameters, ref Pagination jqgridparam)
        {
            return FindTablePageByTemp(strSql, tempName, dropSql, parameters, jqgridparam);
        }

        public static DataTable FindTablePageBySql_OtherTemp4(string strSql, string tempName, string dropSql, DbParameter[] parameters, ref Pagination jqgridparam)
        {
            return FindTablePageByTemp(strSql, tempName, dropSql, parameters, jqgridparam);
        }

        public static DataTable FindTablePageBySql_OtherTemps(string strSql, string tempName, string dropSql, DbParameter[] parameters, ref Pagination jqgridparam)
        {
            return FindTablePageByTemp(strSql, tempName, dropSql, parameters, jqgridparam);
        }

        public static DataTable FindTablePageBySql_OtherTempSORRFQ(string strSql, string tempName, string dropSql, DbParameter[] parameters, ref Pagination jqgridparam)
        {
            return FindTablePageByTemp(strSql, tempName, dropSql, parameters, jqgridparam);
        }

        public static DataTable FindTablePageBySql_OtherTempSORRFQbyChan(string strSql, string tempName, string dropSql, DbParameter[] parameters, ref Pagination jqgridparam)
        {
            return FindTablePageByTemp(strSql, tempName, dropSql, parameters, jqgridparam);
        }

        /// <summary>
        /// Runs the batch strSql; when it ends by reading its data (a SELECT or exec of a PIVOT) that last
        /// result is sorted by sidx/sord and paged here, else the rows of tempName are paged by the server.
        /// records is set to the row count. dropSql then runs on the same connection.
        /// </summary>
        private static DataTable FindTablePageByTemp(string strSql, string tempName, string dropSql, DbParameter[] parameters, Pagination jqgridparam)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                DataSet ds = new DataSet();
                using (SqlCommand cmd = new SqlCommand(strSql, conn))
                {
                    if (parameters != null)
                    {
                        cmd.Parameters.AddRange(parameters);
                    }
                    new SqlDataAdapter(cmd).Fill(ds);
                    cmd.Parameters.Clear();
                }
                DataTable dt = ds.Tables.Count > 0
                    ? PageTable(ds.Tables[ds.Tables.Count - 1], jqgridparam)
                    : RepositoryBase<object>.FindTablePage(conn, "SELECT * FROM " + tempName, null, jqgridparam);
                using (SqlCommand cmd = new SqlCommand(dropSql, conn))
                {
                    cmd.ExecuteNonQuery();
                }
                return dt;
            }
        }

        /// <summary>the page of the table asked for, sorted by sidx when it names a column</summary>
        private static DataTable PageTable(DataTable table, Pagination jqgridparam)
        {
            DataView view = new DataView(table);
            if (!string.IsNullOrWhiteSpace(jqgridparam.sidx) && table.Columns.Contains(jqgridparam.sidx.Trim()))
            {
                view.Sort = "[" + jqgridparam.sidx.Trim() + "]" + ("desc".Equals(jqgridparam.sord, System.StringComparison.OrdinalIgnoreCase) ? " DESC" : " ASC");
            }
            int rows = jqgridparam.rows > 0 ? jqgridparam.rows : int.MaxValue;
            int page = jqgridparam.page > 0 ? jqgridparam.page : 1;
            long start = (long)(page - 1) * rows;
            DataTable result = table.Clone();
            for (long i = start; i < view.Count && i < start + rows; i++)
            {
                result.ImportRow(view[(int)i].Row);
            }
            jqgridparam.records = table.Rows.Count;
            return result;
        }
    }
}
