/*
 * Runs raw SQL on the application database through SqlHelper and plain SqlClient objects, and
 * returns DataTable or DataSet results. Overloads without parameters pass a null array to their
 * full forms. Paging goes through FindTablePage, which counts the rows and fetches one page in a
 * single batch of two statements. Parameter arrays must hold SqlParameter objects, because they
 * are cast or added to SqlCommands unchanged.
 */
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using AlviZo.Code;
using AlviZo.Data.Extensions;

namespace AlviZo.Repository
{
    /// <summary>
    /// Data access on the application database (connection string "connstr").
    /// </summary>
    public class RepositoryBase<TEntity> : IRepository<TEntity> where TEntity : class, new()
    {
        /// <summary>one page of the query, sorted by the grid's column; sets the grid's row count</summary>
        public DataTable FindTablePageBySql(string strSql, DbParameter[] parameters, ref Pagination jqgridparam)
        {
            return FindTablePage(SqlHelper.ConnectionString, strSql, parameters, jqgridparam);
        }

        public DataTable FindTablePageBySql(string strSql, ref Pagination jqgridparam)
        {
            // A null array is fine: neither ToSqlParameters nor Command adds parameters for it.
            return FindTablePageBySql(strSql, null, ref jqgridparam);
        }

        public DataTable FindTableBySql(string strSql)
        {
            return FindTableBySql(strSql, null);
        }

        public DataTable FindTableBySql(string strSql, DbParameter[] parameters)
        {
            return SqlHelper.GetDataTableBySql(strSql, ToSqlParameters(parameters));
        }

        public DataSet FindDataSetBySql(string strSql)
        {
            return FindDataSetBySql(strSql, null);
        }

        public DataSet FindDataSetBySql(string strSql, DbParameter[] parameters)
        {
            return SqlHelper.GetDataSetBySql(strSql, ToSqlParameters(parameters));
        }

        public int ExecuteBySql(StringBuilder strSql)
        {
            // The text runs without parameters, so every value must already be written into the
            // string.
            return SqlHelper.ExecuteNonQuery(strSql.ToString());
        }

        public DataTable FindTableByProc(string procName, DbParameter[] parameters)
        {
            // The connection is left closed here; SqlDataAdapter.Fill opens it for the read and
            // closes it again.
            using (SqlConnection conn = new SqlConnection(SqlHelper.ConnectionString))
            using (SqlCommand cmd = Command(procName, parameters, conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                DataTable dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                // Detaches the caller's parameters, since a SqlParameter can belong to only one
                // command's collection at a time and the caller may reuse them.
                cmd.Parameters.Clear();
                return dt;
            }
        }

        /// <summary>counts the rows of strSql, then reads the page asked for, numbered by the sort column</summary>
        public static DataTable FindTablePage(string connectionString, string strSql, DbParameter[] parameters, Pagination jqgridparam)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                return FindTablePage(conn, strSql, parameters, jqgridparam);
            }
        }

        /// <summary>the same on an open connection, so that temporary tables made on it can be read</summary>
        public static DataTable FindTablePage(SqlConnection conn, string strSql, DbParameter[] parameters, Pagination jqgridparam)
        {
            // Example: sidx ASNCode with sord desc gives "ASNCode DESC", and any other sord gives
            // ASC. With no sidx the constant (SELECT 0) is used, which leaves row order
            // unspecified.
            string orderBy = string.IsNullOrWhiteSpace(jqgridparam.sidx) ? "(SELECT 0)"
                : jqgridparam.sidx + ("desc".Equals(jqgridparam.sord, System.StringComparison.OrdinalIgnoreCase) ? " DESC" : " ASC");
            // A rows value of 0 or less means one page holding every row.
            int rows = jqgridparam.rows > 0 ? jqgridparam.rows : int.MaxValue;
            int page = jqgridparam.page > 0 ? jqgridparam.page : 1;
            // strSql is embedded twice, so it must be valid as a derived table, and both
            // statements share the same parameters.
            string pageSql = "SELECT COUNT(1) FROM (" + strSql + ") AS T;"
                + " SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY " + orderBy + ") AS rowNum, * FROM (" + strSql + ") AS T) AS N"
                + " WHERE rowNum > @pageStart AND rowNum <= @pageEnd ORDER BY rowNum";
            using (SqlCommand cmd = Command(pageSql, parameters, conn))
            {
                // Page 3 with 20 rows gives pageStart 40 and pageEnd 60, which selects rows 41 to
                // 60. The long type keeps (page - 1) * rows from overflowing when rows is
                // int.MaxValue.
                long start = (long)(page - 1) * rows;
                cmd.Parameters.Add(new SqlParameter("@pageStart", start));
                cmd.Parameters.Add(new SqlParameter("@pageEnd", start + rows));
                DataSet ds = new DataSet();
                new SqlDataAdapter(cmd).Fill(ds);
                cmd.Parameters.Clear();
                // Tables[0] holds the count statement's single value; Tables[1] is the page, with
                // rowNum as its first column.
                jqgridparam.records = System.Convert.ToInt32(ds.Tables[0].Rows[0][0]);
                return ds.Tables[1];
            }
        }

        private static SqlParameter[] ToSqlParameters(DbParameter[] parameters)
        {
            return parameters == null ? null : parameters.Cast<SqlParameter>().ToArray();
        }

        private static SqlCommand Command(string sql, DbParameter[] parameters, SqlConnection conn)
        {
            SqlCommand cmd = new SqlCommand(sql, conn);
            if (parameters != null)
            {
                cmd.Parameters.AddRange(parameters);
            }
            return cmd;
        }
    }
}
