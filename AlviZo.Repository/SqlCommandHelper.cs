/*
 * Reuses one caller-supplied SqlCommand for a sequence of statements. Each call replaces the
 * command's text, sets it to plain text and clears earlier parameters. The command's connection
 * and transaction stay as the caller set them, so several statements can run inside one
 * transaction.
 */
using System.Data;
using System.Data.SqlClient;

namespace AlviZo.Repository
{
    /// <summary>
    /// Runs statements on a command whose connection and transaction the caller owns.
    /// </summary>
    public static class SqlCommandHelper
    {
        public static int CmdExecuteNonQuery(string sql, SqlParameter[] parameters, SqlCommand cmd)
        {
            Prepare(sql, parameters, cmd);
            return cmd.ExecuteNonQuery();
        }

        public static int CmdExecuteNonQuery(string sql, SqlCommand cmd)
        {
            return CmdExecuteNonQuery(sql, null, cmd);
        }

        public static DataTable SQlReturnData(string sql, SqlCommand cmd)
        {
            DataSet ds = SQlReturnDataSet(sql, cmd);
            // A statement that returns no result set, such as an UPDATE, yields an empty table
            // rather than an error.
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }

        public static DataSet SQlReturnDataSet(string sql, SqlCommand cmd)
        {
            Prepare(sql, null, cmd);
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds);
            return ds;
        }

        private static void Prepare(string sql, SqlParameter[] parameters, SqlCommand cmd)
        {
            cmd.CommandText = sql;
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Clear();
            if (parameters != null)
            {
                cmd.Parameters.AddRange(parameters);
            }
        }
    }
}
