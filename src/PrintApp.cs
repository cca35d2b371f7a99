/*
 * Reads label-printing lookup data from SQL Server through SqlHelper and hands it back as
 * DataTables for pick lists. The label type, data source and label lists each get an empty first
 * row, so a picker can offer a blank choice. The enabled column lists are filtered by the current
 * operator's Location, used as the work point. GetCnValue first calls GetMultipleLanguageSetting,
 * whose value chooses which language column to read. updatePrintStatus counts a lot's prints and
 * records who printed it, returning any failure as message text instead of throwing.
 */
using AlviZo.Application;
using AlviZo.Code;
using AlviZo.Data;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace AlviZo.Application
{
    /// <summary>
    /// Each method builds its SQL here and runs it through SqlHelper, reading the current operator
    /// from OperatorProvider where it needs one.
    /// </summary>
    public class PrintApp : RepositoryFactory<LANTAVIAVendor>
    {
        public DataTable GetLableType()
        {
            string Location = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            // The union adds one row with an empty code and name. The left join, filtered on the
            // parent's F_EnCode, keeps only details of that one item.
            string sql = @"
select '' as F_ItemCode,'' as F_ItemName 
union all
SELECT DISTINCT a.F_ItemCode,isnull(a.F_ItemName,'') as F_ItemName FROM dbo.Sys_SRM_ItemsDetail a left join Sys_SRM_Items b on a.F_ItemId=b.F_Id where b.F_EnCode='BQ001'";
            string RoleEnCode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            DataTable dt = SqlHelper.GetDataTableBySql(sql);
            return dt;
        }
        public DataTable GetLableSourceID()
        {
            string Location = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            string sql = @"
select '' as ID,'' as SourceName 
union all
select distinct ID,SourceName from Sys_LableDataSource";
            string RoleEnCode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            DataTable dt = SqlHelper.GetDataTableBySql(sql);
            return dt;
        }
        public DataTable GetSys_LablesID(string LableType)
        {
            string Location = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            // LableCode is converted to int, so codes sort numerically (2 before 10), and a
            // non-numeric code makes the query fail.
            string sql = @"select  ID,LableName from Sys_Lables where LableType=@LableType ORDER BY CONVERT(int,LableCode)";
            string RoleEnCode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            // A null LableType becomes an empty string, which matches only rows whose LableType is
            // empty.
            DataTable dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter("@LableType", LableType ?? string.Empty));
            // The blank row is added in C# after the ordered query, so inserting it at index 0
            // keeps it first. Every column is set to an empty string.
            DataRow dr1 = dt.NewRow();
            foreach (DataColumn dc in dt.Columns)
            {
                dr1[dc] = string.Empty;
            }
            dt.Rows.InsertAt(dr1, 0);
            return dt;
        }
        public DataTable SelectColumnName(string BeginTime, string EndTime)
        {
            string m_WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            // Only enabled columns of the operator's work point are returned, ordered by
            // EATTRIBUTE1 cast to int, so a non-numeric value there makes the query throw.
            string Selectsql = @"select ColCode,	ColName  from LANTAVIAExtensionEnable
where Enable=1 and workPoint=@WorkPoint 
order by cast(EATTRIBUTE1 as int)";
            DataTable ds = SqlHelper.GetDataTableBySql(Selectsql, new SqlParameter("@WorkPoint", m_WorkPoint ?? string.Empty));
            return ds;
        }
        public DataTable SelectTableColumnName(string BeginTime, string EndTime)
        {
            string m_WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            // ColumnCode is aliased to Code, and rows come back in MTIME order.
            string Selectsql = @"select TableCode, ColumnCode AS  Code,Name  from LANTAVIAColumnEnable
where Enable=1 and workPoint=@WorkPoint  order by MTIME";
            DataTable ds = SqlHelper.GetDataTableBySql(Selectsql, new SqlParameter("@WorkPoint", m_WorkPoint ?? string.Empty));
            return ds;
        }
        public string GetCnValue(string Code)
        {
            try
            {
                object sn = GetMultipleLanguageSetting();
                string CN = "";
                // The setting's value becomes the selected column name. If it returns EN, the
                // query reads "select EN from Sys_Language" for the given code.
                string sql = string.Format(@"select {0}  from Sys_Language where Code=@Code", sn);
                DataTable dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter("@Code", Code ?? string.Empty));
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first matching row is used, and its value is upper-cased. With no
                    // rows the result stays "".
                    CN = dt.Rows[0][sn?.ToString() ?? ""].ToString().ToUpper();
                }
                else
                {
                    CN = "";
                }
                return CN;
            }
            catch (Exception ex)
            {
                // Only the message is kept, so callers receive a plain Exception.
                throw new Exception(ex.Message.ToString());
            }
        }
        /// <summary>
        /// 多语言对应关系,最小号的生效
        /// </summary>
        /// <returns></returns>
        public object GetMultipleLanguageSetting()
        {
            try
            {
                // Among enabled details of that item, the one with the lowest F_ItemCode supplies
                // F_Define1.
                string sql = string.Format(@"select top 1 b.F_Define1 
                            from Sys_SRM_Items a left join Sys_SRM_ItemsDetail b on a.F_Id=b.F_ItemId 
                            where a.F_EnCode='LGG0001' and b.F_EnabledMark='1' order by b.F_ItemCode");
                object val = SqlHelper.ExecuteScalar(sql);
                return val;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message.ToString());
            }
        }
        public string updatePrintStatus(string LotNo)
        {
            try
            {
                string LoginName = OperatorProvider.Provider.GetCurrent().UserCode;
                string m_workPoint = OperatorProvider.Provider.GetCurrent().Location;
                string sRtn = "";
                // The CASE treats a NULL count as zero, so the first print stores 1 and each later
                // print adds 1. Only the lot within the operator's work point is updated.
                string sql = @"UPDATE LANTAVIAInventoryLot SET PrintTimes=(
	                            CASE WHEN PrintTimes IS NULL THEN 1
		                            ELSE PrintTimes+1
	                            END),LastPrintUser=@LoginName,LastPrintTime=GETDATE() WHERE LotNo=@LotNo AND WorkPoint=@WorkPoint";
                int result = SqlHelper.ExecuteNonQuery(sql,
                    new SqlParameter("@LoginName", LoginName ?? string.Empty),
                    new SqlParameter("@LotNo", LotNo ?? string.Empty),
                    new SqlParameter("@WorkPoint", m_workPoint ?? string.Empty));
                // Zero affected rows, for example a lot number absent from this work point,
                // produce the error text. An empty string means success.
                if (result <= 0)
                {
                    sRtn = "条码 " + LotNo + " 更新打印人、打印时间与打印次数失败！";
                }
                return sRtn;
            }
            catch (Exception ex)
            {
                // Database errors are returned as text too, so callers must check the string
                // rather than catch.
                return "更新打印人出错：" + ex.Message;
            }
        }
        public object GetItemDetailsMoid(string moid)
        {

            string strWZDW = "false";
            string sql = "select a.F_Description from Sys_SRM_ItemsDetail a\r\n                            left join Sys_SRM_Items  b on a.F_ItemId=b.F_Id where F_EnCode='BQ001' and a.F_ItemCode=@ItemCode";
            DataTable dt;
            dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter("@ItemCode", moid ?? string.Empty));
            if (dt != null && dt.Rows.Count > 0)
            {
                // The flag becomes "true" only when the first matching description contains "DW",
                // case-sensitive. No rows leaves it "false".
                if (dt.Rows[0]["F_Description"].ToString().Contains("DW"))
                {
                    strWZDW = "true";
                }
            }
            var data = new
            {
                strWZDW = strWZDW
            };
            return data;
        }
    }
}
