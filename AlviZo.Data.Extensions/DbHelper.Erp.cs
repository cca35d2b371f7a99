using System.Data;

namespace AlviZo.Data.Extensions
{
    /// <summary>
    /// The ERP database as registered in Sys_DataBase (row DBSourceName='ERP'), read as RcvListApp reads it inline.
    /// </summary>
    public static partial class DbHelper
    {
        /// <summary>the ERP database server (DBIpAddress); "" when no ERP row</summary>
        public static string GetErpIp()
        {
            return System.Convert.ToString(ExecuteScalar(CommandType.Text, "SELECT TOP 1 DBIpAddress FROM dbo.Sys_DataBase WHERE DBSourceName='ERP'"));
        }

        /// <summary>the ERP database name (DBName); "" when no ERP row</summary>
        public static string GetErpName()
        {
            return System.Convert.ToString(ExecuteScalar(CommandType.Text, "SELECT TOP 1 DBName FROM dbo.Sys_DataBase WHERE DBSourceName='ERP'"));
        }
    }
}
