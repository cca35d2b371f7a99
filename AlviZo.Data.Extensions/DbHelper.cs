using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace AlviZo.Data.Extensions
{
    /// <summary>
    /// Runs commands on the application database (connection string "connstr").
    /// </summary>
    public static partial class DbHelper
    {
        public static int ExecuteNonQuery(CommandType cmdType, string cmdText)
        {
            using (SqlConnection conn = new SqlConnection(SqlHelper.ConnectionString))
            using (SqlCommand cmd = new SqlCommand(cmdText, conn) { CommandType = cmdType })
            {
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(CommandType cmdType, string cmdText, params DbParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(SqlHelper.ConnectionString))
            using (SqlCommand cmd = new SqlCommand(cmdText, conn) { CommandType = cmdType })
            {
                if (parameters != null)
                {
                    cmd.Parameters.AddRange(parameters);
                }
                conn.Open();
                object result = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return result;
            }
        }
    }
}
