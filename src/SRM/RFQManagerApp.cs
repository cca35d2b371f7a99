/*
 * Builds and runs SQL queries for request-for-quotation records. Two paged grid searches turn a
 * JSON object of filter fields into parameterized LIKE, date and status conditions appended to a
 * fixed select. Smaller helpers fill drop-down tables, fetch one RFQ header, draw the next RFQ
 * code from a stored procedure and edit rows of Supplier in memory. Both grid searches use
 * AddInParameters to expand a quoted, comma-separated status list into numbered parameters, and
 * both narrow results to the current operator's work points unless the role code is admin. Queries
 * go through this.Repository() or SqlHelper, and no query state is kept between calls.
 */
using LANTAVIASoft.SendMail;
using log4net;
using Newtonsoft.Json.Linq;
using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.Base_Manage;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;


namespace AlviZo.Application.SRM
{
    public partial class RFQManagerApp: RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// Reads every filter key from the JSON with ToString, so the object must carry all of
        /// them, and a key whose value is empty adds no condition. Each non-empty text filter is
        /// wrapped in % on both sides, so "A1" matches any value containing A1.
        /// </summary>
        public DataTable GetGridJson(string Json, ref Pagination jqgridparam)
        {
            string Orgwherestr = "";
            DataTable dtateble = new DataTable();
            JObject o = Json.ToJObject();

            List<DbParameter> parameters = new List<DbParameter>();
            string sqlFilter = "";
          
            if (!string.IsNullOrEmpty(o["PruOrganize"].ToString()))
            {
                sqlFilter += " and c.PURCHUGNAME like @PruOrganize ";
                parameters.Add(new SqlParameter("@PruOrganize", "%" + o["PruOrganize"].ToString() + "%"));
            }

            if (!string.IsNullOrEmpty(o["PruTeam"].ToString()))
            {
                sqlFilter += " and h.F_RealName like @PruTeam";
                parameters.Add(new SqlParameter("@PruTeam", "%" + o["PruTeam"].ToString() + "%"));
            }
            if (!string.IsNullOrEmpty(o["RFQCode"].ToString()))
            {
                sqlFilter += " and a.RFQCode like @RFQCode";
                parameters.Add(new SqlParameter("@RFQCode", "%" + o["RFQCode"].ToString() + "%"));
            }
            if (!string.IsNullOrEmpty(o["RFQName"].ToString()))
            {
                sqlFilter += " and a.RFQName like @RFQName";
                parameters.Add(new SqlParameter("@RFQName", "%" + o["RFQName"].ToString() + "%"));
            }
            if (!string.IsNullOrEmpty(o["SupplierCode"].ToString()))
            {
                sqlFilter += " and B.SupplierCode like @SupplierCode";
                parameters.Add(new SqlParameter("@SupplierCode", "%" + o["SupplierCode"].ToString() + "%"));
            }
            if (!string.IsNullOrEmpty(o["SupplierName"].ToString()))
            {
                sqlFilter += " and b.SupplierName like @SupplierName";
                parameters.Add(new SqlParameter("@SupplierName", "%" + o["SupplierName"].ToString() + "%"));
            }

            if (!string.IsNullOrEmpty(o["InvCode"].ToString()))
            {
                sqlFilter += " and e.itemcode like @InvCode";
                parameters.Add(new SqlParameter("@InvCode", "%" + o["InvCode"].ToString() + "%"));
            }
            if (!string.IsNullOrEmpty(o["InvName"].ToString()))
            {
                sqlFilter += " and e.itemname like @InvName";
                parameters.Add(new SqlParameter("@InvName", "%" + o["InvName"].ToString() + "%"));
            }
            if (!string.IsNullOrEmpty(o["InvStd"].ToString()))
            {
                sqlFilter += " and f.InvStd like @InvStd";
                parameters.Add(new SqlParameter("@InvStd", "%" + o["InvStd"].ToString() + "%"));
            }

            // Both date bounds are passed as strings and compared against BEGINDATE by SQL Server,
            // and both are inclusive.
            if (!string.IsNullOrEmpty(o["TimeFrom"].ToString()))
            {
                sqlFilter += " and a.BEGINDATE>=@TimeFrom";
                parameters.Add(new SqlParameter("@TimeFrom", o["TimeFrom"].ToString()));
            }
            if (!string.IsNullOrEmpty(o["TimeTo"].ToString()))
            {
                sqlFilter += " and a.BEGINDATE<=@TimeTo";
                parameters.Add(new SqlParameter("@TimeTo", o["TimeTo"].ToString()));
            }

            // ReleaseState arrives as quoted codes joined by commas, such as 'Publish','New', and
            // trailing commas are trimmed before the test. A lone 'Examine' or 'HasExamine' adds
            // no status filter here, unlike GetGridJsonByBJ. Any other non-empty list becomes an
            // IN clause of generated parameters.
            if (!string.IsNullOrEmpty(o["ReleaseState"].ToString().Trim(',')) && o["ReleaseState"].ToString().Trim(',') != "'Examine'" && o["ReleaseState"].ToString().Trim(',') != "'HasExamine'")
            {
                sqlFilter += " and a.status in (" + AddInParameters(o["ReleaseState"].ToString(), "ReleaseState", parameters) + ")";
            }
            // Non-admin operators see only rows whose WorkPoint is in their Location list, and the
            // trailing comma is removed so the text fits inside IN ( ).
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                sqlFilter += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }

            // DISTINCT collapses the repeats that the item, inventory and quotation joins create
            // for each RFQ. STATUS and HIDDSTATUS use the same CASE mapping to display labels, and
            // a status code missing from the list yields NULL in both.
            var sqlpagination = @"select distinct a.RFQCODE,RFQNAME,
case a.STATUS
when 'Publish' then '发布'
when 'Examine' then '未审核'
when 'HasExamine' THEN '已审核'
WHEN 'New' THEN '新增'
when 'Close' then '关闭'
when 'PricingApprove' then '定价通过' 
when 'BZPricingApprove' then '待审批' 
when 'Comparison' then '比价中'
when 'Pending' then '待审核'
when 'Back' then '退回'
when 'End' then '已结束'
end as STATUS,
case a.STATUS
when 'Publish' then '发布'
when 'Examine' then '未审核'
when 'HasExamine' THEN '已审核'
WHEN 'New' THEN '新增'
when 'Close' then '关闭'
when 'PricingApprove' then '定价通过' 
when 'BZPricingApprove' then '待审批' 
when 'Comparison' then '比价中'
when 'Pending' then '待审核'
when 'Back' then '退回'
when 'End' then '已结束'
end as HIDDSTATUS,
a.BEGINDATE,a.ENDDATE,a.CREATEUSER,a.CREATETIME,c.PURCHUGNAME,h.F_RealName as PURTEAM,c.PURCHUGNAME as PURORG
 ,b.SupplierName as COMPANYNAME,A.LOGDATE,A.LOGUSER,A.workpoint
,a.ADDITION1
,a.ADDITION2
 from lantaviaSORRFQ A
left join BASE_SUPPLIER B ON B.SupplierCode = a.COMPANYCODE
left join LANTAVIAPurChug c on c.PURCHUGCODE = a.PURCHUGCODE
--left join ICSPURCHUGSON d on d.PURCHUGSONCODE = a.PURTeam 
left join lantaviaSORRFQ2NORMALITEM e on e.RFQCODE=a.RFQCODE
left join ICSINVENTORY f on f.INVCODE=e.ITEMCODE
left join lantaviaSORQUOTATION g on g.RFQCODE=a.Rfqcode
left join dbo.Sys_SRM_User h on h.F_Account=A.purteam
where 1=1 " + sqlFilter;
            // The organization string for the current user decides the path. When it is non-blank,
            // not "0", and the role is not Vendor, the query and that string go to SqlHelper's
            // FindTablePageBySql_OtherTempbyLOGUSER. Otherwise the plain repository paging runs.
            // Both paths fill jqgridparam through ref.
            Orgwherestr = AlviZo.Data.Extensions.SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            if (!string.IsNullOrWhiteSpace(Orgwherestr) && Orgwherestr != "0"&& OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
               return AlviZo.Data.Extensions.SqlHelper.FindTablePageBySql_OtherTempbyLOGUSER(sqlpagination, sqlpagination.ToString(),Orgwherestr, parameters.ToArray(), ref jqgridparam);
            }
            else
            {
                return this.Repository().FindTablePageBySql(sqlpagination.ToString(), parameters.ToArray(), ref jqgridparam);
            }
           
        }
        /// <summary>
        /// 比议价用
        /// </summary>
        /// <param name="Json"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetGridJsonByBJ(string Json, ref Pagination jqgridparam)
        {
            // Uses the same filter set as GetGridJson, with three differences. The purchasing team
            // is matched on h.F_ItemName from Sys_SRM_ItemsDetail, and the status key is "status".
            // The select also joins each invited vendor, so one RFQ can yield a row per vendor.
            DataTable dtateble = new DataTable();
            JObject o = Json.ToJObject();

            List<DbParameter> parameters = new List<DbParameter>();
            string sqlFilter = "";

            // For each RFQ and vendor, BSTATUS compares two counts: invitation rows whose
            // venCodeStatus and RFQCodeStatus are both empty or null (XNum), and quotation rows
            // (BNum). Equal counts give '0'. Unequal counts, or a missing side whose NULL makes
            // the comparison unknown, give '1'. For example, XNum 2 and BNum 2 give '0', while
            // XNum 2 with no quotations gives '1'.
            var sqlpagination = @"select distinct a.RFQCODE,RFQNAME,
case a.STATUS
when 'Publish' then '发布'
when 'Examine' then '未审核'
when 'HasExamine' THEN '已审核'
WHEN 'New' THEN '新增'
when 'Close' then '关闭'
when 'PricingApprove' then '定价通过' 
when 'BZPricingApprove' then '待审批' 
when 'Comparison' then '比价中'
when 'Pending' then '待审核'
when 'Back' then '退回'
when 'End' then '已结束'
end as STATUS,
case a.STATUS
when 'Publish' then '发布'
when 'Examine' then '未审核'
when 'HasExamine' THEN '已审核'
WHEN 'New' THEN '新增'
when 'Close' then '关闭'
when 'PricingApprove' then '定价通过' 
when 'BZPricingApprove' then '待审批' 
when 'Comparison' then '比价中'
when 'Pending' then '待审核'
when 'Back' then '退回'
when 'End' then '已结束'
end as HIDDSTATUS,
a.BEGINDATE,a.ENDDATE,a.CREATEUSER,a.CREATETIME,c.PURCHUGNAME,h.F_ItemName as PURTEAM,c.PURCHUGNAME as PURORG
 ,b.SupplierName as COMPANYNAME,A.LOGDATE,A.LOGUSER,A.workpoint,A.memo,
 CASE WHEN i.XNum=j.BNum THEN '0' ELSE '1' END AS BSTATUS
--,BJDFileName
 from lantaviaSORRFQ A
left join BASE_SUPPLIER B ON B.SupplierCode = a.COMPANYCODE
left join LANTAVIAPurChug c on c.PURCHUGCODE = a.PURCHUGCODE
--left join ICSPURCHUGSON d on d.PURCHUGSONCODE = a.PURTeam 
left join lantaviaSORRFQ2NORMALITEM e on e.RFQCODE=a.RFQCODE
left join ICSINVENTORY f on f.INVCODE=e.ITEMCODE
LEFT JOIN ICSSORRFQ2VENDOR ven ON a.Rfqcode = ven.RFQCODE
left join lantaviaSORQUOTATION g on g.RFQCODE=a.Rfqcode  AND ven.VENDORCODE = g.VENDORCODE
left join Sys_SRM_ItemsDetail h on h.F_ItemCode=A.purteam
LEFT JOIN (SELECT COUNT(*) AS XNum,RFQCODE,VENDORCODE FROM ICSSORRFQ2VENDOR a WHERE (ISNULL(venCodeStatus,'')='' and  ISNULL(RFQCodeStatus,'')='')  GROUP BY RFQCODE,VENDORCODE
) i ON a.RFQCODE=i.RFQCODE   AND ven.VENDORCODE=i.VENDORCODE
LEFT JOIN (SELECT COUNT(*) AS  BNum,RFQCODE,VENDORCODE FROM lantaviaSORQUOTATION a   GROUP BY RFQCODE,VENDORCODE) j
ON a.RFQCODE=j.RFQCODE AND ven.VENDORCODE=j.VENDORCODE

where 1=1 ";


            if (!string.IsNullOrEmpty(o["PruOrganize"].ToString()))
            {
                sqlFilter += " and c.PURCHUGNAME like @PruOrganize ";
                parameters.Add(new SqlParameter("@PruOrganize", "%" + o["PruOrganize"].ToString() + "%"));
            }

            if (!string.IsNullOrEmpty(o["PruTeam"].ToString()))
            {
                sqlFilter += " and h.F_ItemName like @PruTeam";
                parameters.Add(new SqlParameter("@PruTeam", "%" + o["PruTeam"].ToString() + "%"));
            }
            if (!string.IsNullOrEmpty(o["RFQCode"].ToString()))
            {
                sqlFilter += " and a.RFQCode like @RFQCode";
                parameters.Add(new SqlParameter("@RFQCode", "%" + o["RFQCode"].ToString() + "%"));
            }
            if (!string.IsNullOrEmpty(o["RFQName"].ToString()))
            {
                sqlFilter += " and a.RFQName like @RFQName";
                parameters.Add(new SqlParameter("@RFQName", "%" + o["RFQName"].ToString() + "%"));
            }
            if (!string.IsNullOrEmpty(o["SupplierCode"].ToString()))
            {
                sqlFilter += " and B.SupplierCode like @SupplierCode";
                parameters.Add(new SqlParameter("@SupplierCode", "%" + o["SupplierCode"].ToString() + "%"));
            }
            if (!string.IsNullOrEmpty(o["SupplierName"].ToString()))
            {
                sqlFilter += " and b.SupplierName like @SupplierName";
                parameters.Add(new SqlParameter("@SupplierName", "%" + o["SupplierName"].ToString() + "%"));
            }

            if (!string.IsNullOrEmpty(o["InvCode"].ToString()))
            {
                sqlFilter += " and e.itemcode like @InvCode";
                parameters.Add(new SqlParameter("@InvCode", "%" + o["InvCode"].ToString() + "%"));
            }
            if (!string.IsNullOrEmpty(o["InvName"].ToString()))
            {
                sqlFilter += " and e.itemname like @InvName";
                parameters.Add(new SqlParameter("@InvName", "%" + o["InvName"].ToString() + "%"));
            }
            if (!string.IsNullOrEmpty(o["InvStd"].ToString()))
            {
                sqlFilter += " and f.InvStd like @InvStd";
                parameters.Add(new SqlParameter("@InvStd", "%" + o["InvStd"].ToString() + "%"));
            }

            if (!string.IsNullOrEmpty(o["TimeFrom"].ToString()))
            {
                sqlFilter += " and a.BEGINDATE>=@TimeFrom";
                parameters.Add(new SqlParameter("@TimeFrom", o["TimeFrom"].ToString()));
            }
            if (!string.IsNullOrEmpty(o["TimeTo"].ToString()))
            {
                sqlFilter += " and a.BEGINDATE<=@TimeTo";
                parameters.Add(new SqlParameter("@TimeTo", o["TimeTo"].ToString()));
            }
            // A list other than a single 'Examine' or 'HasExamine' becomes an IN clause, as in
            // GetGridJson.
            if (!string.IsNullOrEmpty(o["status"].ToString().Trim(',')) && o["status"].ToString().Trim(',') != "'Examine'" && o["status"].ToString().Trim(',') != "'HasExamine'")
            {
                sqlFilter += " and a.status in (" + AddInParameters(o["status"].ToString(), "status", parameters) + ")";
            }
            // A single 'Examine' keeps RFQs that have at least one quotation detail with QUOSTATUS
            // 'Pending'. If it is mixed with other codes, the list goes to the IN branch above
            // instead.
            if (o["status"].ToString().Trim(',') == "'Examine'")
            {
                sqlFilter += " and a.RFQCODE in (SELECT a.RFQCODE FROM ICSSORRFQ a where a.RFQCODE in (SELECT DISTINCT b.RFQCODE from ICSSORQUODETAILNORMAL b WHERE b.QUOSTATUS = 'Pending'))";
            }
            // A single 'HasExamine' keeps RFQs with a quotation detail at 'PricingApprove' or
            // 'PricingReject'.
            if (o["status"].ToString().Trim(',') == "'HasExamine'")
            {
                sqlFilter += " and a.RFQCODE in (SELECT a.RFQCODE FROM ICSSORRFQ a where a.RFQCODE in (SELECT DISTINCT b.RFQCODE from ICSSORQUODETAILNORMAL b WHERE b.QUOSTATUS in ('PricingApprove','PricingReject')))";
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                sqlFilter += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            // Filters are appended after WHERE 1=1. This method has no organization-based branch
            // and pages only through the repository.
            return this.Repository().FindTablePageBySql((sqlpagination + sqlFilter).ToString(), parameters.ToArray(), ref jqgridparam);
        }

        private static string AddInParameters(string value, string prefix, List<DbParameter> parameters)
        {
            List<string> names = new List<string>();
            foreach (string item in value.Split(','))
            {
                string v = item.Trim().Trim('\'');
                if (v.Length == 0)
                {
                    continue;
                }
                // Numbering by names.Count keeps the suffixes consecutive even when empty items
                // were skipped, so names within one prefix do not repeat.
                string name = "@" + prefix + names.Count;
                names.Add(name);
                parameters.Add(new SqlParameter(name, v));
            }
            // With no usable item the method returns NULL, giving IN (NULL), which matches no row
            // while keeping the SQL well formed.
            return names.Count > 0 ? string.Join(",", names) : "NULL";
        }


        /// <summary>
        /// UNION adds one row with empty code and name to the purchasing organizations and removes
        /// duplicate pairs. With no ORDER BY, the server decides where the blank row appears.
        /// </summary>
        public DataTable GetPUROrganize(string workpoint)
        {
            string swherestr = "";
            List<DbParameter> parameters = new List<DbParameter>();
            if (!string.IsNullOrEmpty(workpoint))
            {
                swherestr = swherestr + " and workpoint=@workpoint";
                parameters.Add(new SqlParameter("@workpoint", workpoint));

            }

            var sql = @" select '' as purchugcode,''as purchugname from LANTAVIAPurChug Union  select  purchugcode,purchugname from LANTAVIAPurChug where 1=1  " + swherestr;
            // An empty workpoint lists organizations from all work points and passes null instead
            // of an empty parameter array.
            return this.Repository().FindTableBySql(sql, parameters.Count > 0 ? parameters.ToArray() : null);

        }
        /// <summary>
        /// Returns a blank row followed by each distinct user account and real name whose role
        /// EnCode is 'Purchasing Staff'. The WHERE on b drops users without a matching role, so the
        /// LEFT JOIN acts as an inner join.
        /// </summary>
        public DataTable GetPURTeam(string code)
        {
            var sql = @" SELECT '' AS purchugcode,'' AS purchugname 
                                union all
                                SELECT DISTINCT a.F_Account AS purchugcode,F_RealName AS purchugname 
                                FROM sys_srm_user a
                                LEFT JOIN sys_srm_Role b ON a.F_RoleId=b.F_ID
                                WHERE b.F_EnCode='Purchasing Staff'";
            return this.Repository().FindTableBySql(sql, null);
        }
        /// <summary>
        /// Fetches one RFQ header with its purchasing organization name. CONVERT style 120 cut to
        /// VARCHAR(10) renders createdate as yyyy-mm-dd.
        /// </summary>
        public DataRow GetRFQ(string Rfqcode)
        {
            var sql = @"select begindate,COSTANALYSISTEMPLATE,costtype,CONVERT(VARCHAR(10),
                           createdate,120)AS createdate,createtime,createuser,ISUNIFYANALYSISTEMPLATE,
                           logdate,logtime,loguser,poct,a.purchugcode,b.PURCHUGNAME,rfqname,status,
                           a.purteam,a.workpoint,companycode,rfqcode,memo,a.FileName,a.HASCOSTDETAILS
                           from ICSSORRFQ a
                           LEFT JOIN dbo.LANTAVIAPurChug b ON a.PURCHUGCODE=b.PURCHUGCODE
                           where rfqcode=@Rfqcode";
            // A null code is sent as DBNull, and rfqcode = NULL matches no row.
            DbParameter[] parameters = new DbParameter[] { new SqlParameter("@Rfqcode", (object)Rfqcode ?? DBNull.Value) };
            DataTable dt = this.Repository().FindTableBySql(sql, parameters);

            // Only the first row is returned, so the code must exist: an empty result has no row
            // 0, and the indexer throws.
            return dt.Rows[0];
        }

        /// <summary>
        /// Addins_GetSerialCode序列号存储过程
        /// </summary>
        /// <param name="workpoint"></param>
        /// <returns></returns>
        public string GetSercode(string workpoint)
        {
            // The prefix is built from the server's local date, so a code drawn just after
            // midnight starts the next day's prefix.
            string Pre = DateTime.Now.ToString("yyyyMMdd");//序列号首字母
            // The procedure receives the work point, the table and column that hold RFQ codes, the
            // prefix XJD plus the eight-digit date, and a number length of 3. The new code is read
            // from the first cell of its first row.
            var paravalues = new[]
               {
                new SqlParameter("@WorkPoint", workpoint),
                new SqlParameter("@TbName","ICSSORRFQ"),
                new SqlParameter("@CodeCol","RFQCODE"),
                new SqlParameter("@Pre","" +"XJD"+Pre),
                new SqlParameter("@NumLen", 3)
            };



            DataTable newnum = this.Repository().FindTableByProc("Addins_GetSerialCode", paravalues);
            return newnum.Rows[0][0].ToString();
        }
        public void updateS(string ID, string paymentcondition)
        {

            // The ID is placed between quotes in a Select filter expression, and every matching
            // row gets the new payment-terms value. If no row matches, nothing changes, and
            // nothing here writes the rows to the database.
            DataRow[] drs = Supplier.Select("ID='" + ID + "'");
            foreach (DataRow dr in drs)
            {
                dr["供应商付款条件"] = paymentcondition;
            }
        }

        public void updateiss(string ID, string isshowprice)
        {

            // Uses the same lookup as updateS and sets the column that says whether the reference
            // price is shown.
            DataRow[] drs = Supplier.Select("ID='" + ID + "'");
            foreach (DataRow dr in drs)
            {
                dr["是否显示参考价"] = isshowprice;
            }
        }
    }
}
