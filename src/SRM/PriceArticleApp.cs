/*
 * Application service that reads and writes purchasing data in SQL Server: paged grids of purchase
 * groups, comparison-list items, inventory materials and supplier quotation lines, plus inserts
 * and status updates on the comparison-list table and quotation exports. Read methods build SQL
 * text with optional LIKE filters taken from a JSON object or from plain arguments, always passing
 * values as SqlParameter objects. Paged reads go through the inherited
 * Repository().FindTablePageBySql with the caller's Pagination, while writes and exports go
 * through SqlHelper. The comparison-list rows form a small lifecycle: CheckSTNO_ItemCode inserts
 * them with Status 0, GetCompareCodeMaterial lists only Status '0' rows, and UpdateItemCode moves
 * them to '1'. BuildInClause turns a comma-separated key list into numbered parameters for every
 * IN filter.
 */
using AlviZo.Data.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using AlviZo.Code;
using System.Linq.Expressions;
using AlviZo.Domain._03_Entity.SRM;
using System.Data.SqlClient;
using AlviZo.Repository;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlviZo.Data;
namespace AlviZo.Application.SRM
{

    /// <summary>
    /// Generic RepositoryFactory base supplies Repository(), used here only for the paged grid
    /// reads; every other statement runs through SqlHelper.
    /// </summary>
    public class PriceArticleApp : RepositoryFactory<ICSPO_PoMain>
    {
        #region 合约管理
        /// <summary>
        /// Returns the purchase group grid (code, name, contact, WorkPoint); queryJson is parsed
        /// but adds no WHERE clause, so paging alone limits the rows.
        /// </summary>
        public DataTable GetGridPurchug(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();

            JObject dy = Json.ToJObject(queryJson);

            List<SqlParameter> dbParameter = new List<SqlParameter>();
            StringBuilder strSql = new StringBuilder(@"select PURCHUGCODE,PURCHUGNAME,PURCHUGCONECT,WorkPoint from ICSPURCHUG");

            // The Pagination is passed by ref exactly as received, so the caller's own paging
            // object is the one handed to the repository.
            return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }
        #endregion

        #region 比价单

        /// <summary>
        /// 获取比价单
        /// </summary>
        public DataTable GetCompareCodeMaterial(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();

            JObject dy = Json.ToJObject(queryJson);

            List<SqlParameter> dbParameter = new List<SqlParameter>();
            // Only Status '0' rows are listed, which are the rows CheckSTNO_ItemCode inserts and
            // UpdateItemCode has not yet set to '1'.
            StringBuilder strSql = new StringBuilder(@"	select PURCHGCODE,ITEMTYPE,ITEMCODE,ITEMNAME,Status from ICSSCOMPARECODEInventory where status='0'");

            return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }

        //物料列表
        public DataTable GetCompareCodeMaterials(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();

            JObject dy = Json.ToJObject(queryJson);

            List<SqlParameter> dbParameter = new List<SqlParameter>();
            // The LEFT JOIN keeps every inventory item; status shows '未设置' when there is no
            // comparison row or its Status is 1, and '已设置' otherwise, so an item inserted with 0
            // reads '已设置' and returns to '未设置' after UpdateItemCode. An item with several
            // comparison rows appears once per row.
            StringBuilder strSql = new StringBuilder(@" SELECT INVCode,INVName,INvTYpe,case 
when b.status=1 then '未设置'
WHEN b.status is null THEN '未设置'
else '已设置'
end as status
from  [dbo].[ICSINVENTORY]  a
LEFT join ICSSCOMPARECODEInventory b on a.INVCODE=b.ITEMCODE
 WHERE 1=1
");
            // With a non-empty queryJson, each key read below (INVCode, INVName, INVType) must
            // exist in the object, even as an empty string, because its value is converted with
            // ToString() directly.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(dy["INVCode"].ToString()))
                {
                    strSql.Append(" and  INVCode like @INVCode ");
                    // The value is wrapped in % for a contains match, e.g. "A1" becomes "%A1%" and
                    // matches "XA12"; any % or _ typed by the user still act as LIKE wildcards.
                    dbParameter.Add(new SqlParameter("@INVCode", "%" + dy["INVCode"].ToString() + "%"));
                }

                if (!string.IsNullOrWhiteSpace(dy["INVName"].ToString()))
                {
                    strSql.Append(" and INVName like @INVName ");
                    dbParameter.Add(new SqlParameter("@INVName", "%" + dy["INVName"].ToString() + "%"));
                }

                if (!string.IsNullOrWhiteSpace(dy["INVType"].ToString()))
                {
                    strSql.Append(" and INvTYpe like @INVType ");
                    dbParameter.Add(new SqlParameter("@INVType", "%" + dy["INVType"].ToString() + "%"));
                }
            }
            return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }

        //选料
        public DataTable GetCompareCodeMateriaList(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();

            JObject dy = Json.ToJObject(queryJson);

            List<SqlParameter> dbParameter = new List<SqlParameter>();
            // Joins run RFQ header, RFQ items, quotations on the same RFQ and WorkPoint, quotation
            // detail, then vendor type/currency, tax rate, inventory spec, vendor name and group
            // name. Quotation statuses NEW and Invalid both map to '新增' and any unlisted status
            // yields NULL; ppStatus 0/1 map to '送签中'/'新增'. The b.ITEMCODE<>'' condition also drops
            // RFQs without item rows, since a NULL code fails the comparison.
            StringBuilder strSql = new StringBuilder(@"
                            select d.CREATETIME, b.ITEMCODE,b.ITEMNAME,f.invSTD,a.PURCHUGCODE,s.PURCHUGName,f.INVTYPE,c.QUOTATIONCODE,
                            case when c.STATUS= 'NEW'then '新增'
                            WHEN c.STATUS='Invalid' THEN '新增'
                            WHEN c.STATUS='Publish' THEN '发布'
                            WHEN c.STATUS='Close' THEN '关闭'
                            end as status ,j.cVenName,e.VENDORTYPE,c.VENDORCODE,e.CURRENCY,h.TAXRATECODE,case when d.ppStatus=0 then '送签中'
                            WHEN d.ppStatus=1 THEN '新增'
                            end as statuss 
                             from dbo.ICSSORRFQ a 
                            left join dbo.ICSSORRFQ2NORMALITEM b on a.RFQCODE=b.RFQCODE 
                            left join ICSSORQUOTATION c on b.RFQCODE=c.RFQCODE and a.WorkPoint=c.WorkPoint
							left join ICSSORQUODETAILNORMAL d on c.QUOTATIONCODE=d.QUOTATIONCODE 
							Left JOIN ICSSORRFQ2VENDOR  e on c.VENDORCODE=e.VENDORCODE
							LEFT JOIN  ICSVENDORTAXRATE h on c.VENDORCODE=h.VENDORCODE
							left join [dbo].[ICSINVENTORY] f on d.ITEMCODE=f.INVCODE
							left join [dbo].[LANTAVIAVendor] j on c.VENDORCODE=j.cvenCode
							left join dbo.ICSPURCHUG s on a.PURCHUGCODE=s.PURCHUGCODE where 1=1 and  b.ITEMCODE<>''
");
            // Same key rule as the material list: every key read below must be present in
            // queryJson when it is non-empty.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(dy["PURCHUG"].ToString()))
                {
                    strSql.Append(" and  s.PURCHUGName like @PURCHUG ");
                    dbParameter.Add(new SqlParameter("@PURCHUG", "%" + dy["PURCHUG"].ToString() + "%"));
                }

                if (!string.IsNullOrWhiteSpace(dy["PURCHUGCODE"].ToString()))
                {
                    strSql.Append(" and a.PURCHUGCODE like @PURCHUGCODE ");
                    dbParameter.Add(new SqlParameter("@PURCHUGCODE", "%" + dy["PURCHUGCODE"].ToString() + "%"));
                }

                if (!string.IsNullOrWhiteSpace(dy["InvType"].ToString()))
                {
                    strSql.Append(" and f.INVTYPE like @InvType ");
                    dbParameter.Add(new SqlParameter("@InvType", "%" + dy["InvType"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(dy["ITEMCODE"].ToString()))
                {
                    strSql.Append(" and b.ITEMCODE like @ITEMCODE ");
                    dbParameter.Add(new SqlParameter("@ITEMCODE", "%" + dy["ITEMCODE"].ToString() + "%"));
                }

                if (!string.IsNullOrWhiteSpace(dy["ITEMName"].ToString()))
                {
                    strSql.Append(" and b.ITEMNAME like @ITEMName ");
                    dbParameter.Add(new SqlParameter("@ITEMName", "%" + dy["ITEMName"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(dy["INVSTD"].ToString()))
                {
                    strSql.Append(" and f.invSTD like @INVSTD ");
                    dbParameter.Add(new SqlParameter("@INVSTD", "%" + dy["INVSTD"].ToString() + "%"));
                }

                if (!string.IsNullOrWhiteSpace(dy["VENCode"].ToString()))
                {
                    strSql.Append(" and c.VENDORCODE like @VENCode ");
                    dbParameter.Add(new SqlParameter("@VENCode", "%" + dy["VENCode"].ToString() + "%"));
                }

                if (!string.IsNullOrWhiteSpace(dy["VENName"].ToString()))
                {
                    strSql.Append(" and j.cVenName like @VENName ");
                    dbParameter.Add(new SqlParameter("@VENName", "%" + dy["VENName"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(dy["BeginDate"].ToString()))
                {
                    // Both bounds are strict and are sent as strings for SQL Server to convert, so
                    // a row created exactly at BeginDate or exactly at EndDate is excluded.
                    strSql.Append(" and d.CREATETIME >@BeginDate ");
                    dbParameter.Add(new SqlParameter("@BeginDate", dy["BeginDate"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(dy["EndDate"].ToString()))
                {
                    strSql.Append(" and d.CREATETIME  <@EndDate");
                    dbParameter.Add(new SqlParameter("@EndDate", dy["EndDate"].ToString()));
                }
            }
            return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }
        //保存拟别到比价单
        public string CheckSTNO_ItemCode(string JsonData, string PURCHUG, string PURCHUGName)
        {

            var userId = OperatorProvider.Provider.GetCurrent().UserCode;
            var userName = OperatorProvider.Provider.GetCurrent().UserName;

            string location = OperatorProvider.Provider.GetCurrent().Location;
            string strFlag = "";

            string strSQL = string.Empty;
            // Shared with BuildInClause, which appends @Code0, @Code1, … before the fixed
            // parameters; SqlClient binds by name, so list order does not matter as long as names
            // stay distinct.
            List<SqlParameter> parameters = new List<SqlParameter>();

            //存入比价单
            strSQL = @"INSERT INTO dbo.ICSSCOMPARECODEInventory
                            (  CREATEDATE ,CREATETIME ,CREATEUSER ,
                              ITEMCODE ,ITEMNAME ,ITEMType,
                              PURCHGCODE ,PURCHUGNAME ,Status
                             )
                    SELECT GETDATE(),GETDATE(),@UserName,
                    		a.INVCODE,a.INVNAME,a.InvType,
                            @PURCHUG,@PURCHUGName,0
                    FROM  dbo.ICSINVENTORY a
                    WHERE a.INVCode IN (" + BuildInClause(JsonData.TrimEnd(','), "Code", parameters) + ")";
            // Null arguments become empty strings because a SqlParameter whose Value is null is
            // sent as not supplied and the command fails.
            parameters.Add(new SqlParameter("@UserName", userName ?? string.Empty));
            parameters.Add(new SqlParameter("@PURCHUG", PURCHUG ?? string.Empty));
            parameters.Add(new SqlParameter("@PURCHUGName", PURCHUGName ?? string.Empty));
            try
            {
                // 执行操作
                SqlHelper.ExecuteNonQuery(strSQL, parameters.ToArray());
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception carrying only the original message, not the
                // SqlException itself.
                throw new Exception(ex.Message);
            }
            // The return value is always an empty string; failures surface only as the exception
            // above.
            return strFlag;
        }
        //保存比价单
        public string UpdateItemCode(string JsonData, string PURCHUG, string PURCHUGName)
        {

            var userId = OperatorProvider.Provider.GetCurrent().UserCode;
            var userName = OperatorProvider.Provider.GetCurrent().UserName;

            string location = OperatorProvider.Provider.GetCurrent().Location;
            string strFlag = "";

            string strSQL = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();

            //更新比价单状态
            strSQL = @"Update dbo.ICSSCOMPARECODEInventory set Status='1' where ITEMCODE IN (" + BuildInClause(JsonData.TrimEnd(','), "Code", parameters) + ")";
            // An empty or comma-only list produces IN (NULL), so the update touches no rows
            // instead of failing.
            try
            {
                // 执行操作
                SqlHelper.ExecuteNonQuery(strSQL, parameters.ToArray());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return strFlag;
        }
        #endregion
        /// <summary>
        /// 采购单查看
        /// </summary>
        /// <returns></returns>
        //获取列表数据
        public DataTable GetPOListExport(string keyVaule)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            string strSQl = @" select d.CREATETIME, b.ITEMCODE,b.ITEMNAME,f.invSTD,a.PURCHUGCODE,s.PURCHUGName,f.INVTYPE,c.QUOTATIONCODE,
                            case when c.STATUS= 'NEW'then '新增'
                            WHEN c.STATUS='Invalid' THEN '新增'
                            WHEN c.STATUS='Publish' THEN '发布'
                            WHEN c.STATUS='Close' THEN '关闭'
                            end as status ,j.cVenName,e.VENDORTYPE,c.VENDORCODE,e.CURRENCY,h.TAXRATECODE,case when d.ppStatus=0 then '送签中'
                            WHEN d.ppStatus=1 THEN '新增'
                            end as statuss 
                             from dbo.ICSSORRFQ a 
                            left join dbo.ICSSORRFQ2NORMALITEM b on a.RFQCODE=b.RFQCODE 
                            left join ICSSORQUOTATION c on b.RFQCODE=c.RFQCODE and a.WorkPoint=c.WorkPoint
							left join ICSSORQUODETAILNORMAL d on c.QUOTATIONCODE=d.QUOTATIONCODE 
							Left JOIN ICSSORRFQ2VENDOR  e on c.VENDORCODE=e.VENDORCODE
							LEFT JOIN  ICSVENDORTAXRATE h on c.VENDORCODE=h.VENDORCODE
							left join [dbo].[ICSINVENTORY] f on d.ITEMCODE=f.INVCODE
							left join [dbo].[LANTAVIAVendor] j on c.VENDORCODE=j.cvenCode
							left join dbo.ICSPURCHUG s on a.PURCHUGCODE=s.PURCHUGCODE where 1=1
";
            strSQl += " and c.QUOTATIONCODE in (" + BuildInClause(keyVaule, "Key", parameters) + ")";

            //获取数据
            DataTable dt = SqlHelper.GetDataTableBySql(strSQl, parameters.ToArray());
            return dt;
        }
        /// <summary>
        /// Export variant taking filters as arguments instead of JSON; each non-blank argument adds
        /// a contains match, and unlike the grid query this one does not exclude empty item codes.
        /// </summary>
        public DataTable GetPOListExport(string PURCHUG, string InvType, string PURCHUGCODE, string ITEMCODE, string ITEMName, string INVSTD, string VENCode, string VENName, string CREATETIME)
        {
            List<SqlParameter> dbParameter = new List<SqlParameter>();
            string strSQl = @"select d.CREATETIME, b.ITEMCODE,b.ITEMNAME,f.invSTD,a.PURCHUGCODE,s.PURCHUGName,f.INVTYPE,c.QUOTATIONCODE,
                            case when c.STATUS= 'NEW'then '新增'
                            WHEN c.STATUS='Invalid' THEN '新增'
                            WHEN c.STATUS='Publish' THEN '发布'
                            WHEN c.STATUS='Close' THEN '关闭'
                            end as status ,j.cVenName,e.VENDORTYPE,c.VENDORCODE,e.CURRENCY,h.TAXRATECODE,case when d.ppStatus=0 then '送签中'
                            WHEN d.ppStatus=1 THEN '新增'
                            end as statuss 
                             from dbo.ICSSORRFQ a 
                            left join dbo.ICSSORRFQ2NORMALITEM b on a.RFQCODE=b.RFQCODE 
                            left join ICSSORQUOTATION c on b.RFQCODE=c.RFQCODE and a.WorkPoint=c.WorkPoint
							left join ICSSORQUODETAILNORMAL d on c.QUOTATIONCODE=d.QUOTATIONCODE 
							Left JOIN ICSSORRFQ2VENDOR  e on c.VENDORCODE=e.VENDORCODE
							LEFT JOIN  ICSVENDORTAXRATE h on c.VENDORCODE=h.VENDORCODE
							left join [dbo].[ICSINVENTORY] f on d.ITEMCODE=f.INVCODE
							left join [dbo].[LANTAVIAVendor] j on c.VENDORCODE=j.cvenCode
							left join dbo.ICSPURCHUG s on a.PURCHUGCODE=s.PURCHUGCODE where 1=1";
            if (!string.IsNullOrWhiteSpace(PURCHUG))
            {
                strSQl += " and s.PURCHUGName like @PURCHUG";
                dbParameter.Add(new SqlParameter("@PURCHUG", "%" + PURCHUG + "%"));
            }
            if (!string.IsNullOrWhiteSpace(InvType))
            {
                strSQl += " and f.INVTYPE like @InvType";
                dbParameter.Add(new SqlParameter("@InvType", "%" + InvType + "%"));
            }
            // CREATETIME selects one calendar day: the value is cast to date, and rows from that
            // midnight up to, but not including, the next midnight match, so any time part in the
            // argument is ignored.
            if (!string.IsNullOrWhiteSpace(CREATETIME))
            {
                strSQl += " and d.CREATETIME >= CAST(@CREATETIME AS date)";
                dbParameter.Add(new SqlParameter("@CREATETIME", CREATETIME));
            }
            // Reuses the @CREATETIME parameter added just above, so only one parameter is sent for
            // both bounds.
            if (!string.IsNullOrWhiteSpace(CREATETIME))
                strSQl += " and d.CREATETIME < DATEADD(day, 1, CAST(@CREATETIME AS date))";
            if (!string.IsNullOrWhiteSpace(PURCHUGCODE))
            {
                strSQl += " and a.PURCHUGCODE like @PURCHUGCODE";
                dbParameter.Add(new SqlParameter("@PURCHUGCODE", "%" + PURCHUGCODE + "%"));
            }
            if (!string.IsNullOrWhiteSpace(ITEMCODE))
            {
                strSQl += " and b.ITEMCODE like @ITEMCODE";
                dbParameter.Add(new SqlParameter("@ITEMCODE", "%" + ITEMCODE + "%"));
            }
            if (!string.IsNullOrWhiteSpace(ITEMName))
            {
                strSQl += " and b.ITEMNAME like @ITEMName";
                dbParameter.Add(new SqlParameter("@ITEMName", "%" + ITEMName + "%"));
            }
            if (!string.IsNullOrWhiteSpace(INVSTD))
            {
                strSQl += " and f.invSTD like @INVSTD";
                dbParameter.Add(new SqlParameter("@INVSTD", "%" + INVSTD + "%"));
            }
            if (!string.IsNullOrWhiteSpace(VENCode))
            {
                strSQl += " and c.VENDORCODE like @VENCode";
                dbParameter.Add(new SqlParameter("@VENCode", "%" + VENCode + "%"));
            }
            if (!string.IsNullOrWhiteSpace(VENName))
            {
                strSQl += " and j.cVenName like @VENName";
                dbParameter.Add(new SqlParameter("@VENName", "%" + VENName + "%"));
            }
            // Unlike the grid queries this returns every matching row in one table with no paging.
            DataTable dt = SqlHelper.GetDataTableBySql(strSQl, dbParameter.ToArray());
            //获取数据

            return dt;
        }

        private static string BuildInClause(string values, string prefix, List<SqlParameter> parameters)
        {
            List<string> names = new List<string>();
            foreach (string item in (values ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string name = "@" + prefix + names.Count;
                names.Add(name);
                // Whitespace is trimmed before quotes, so " 'A' " becomes A, while whitespace
                // inside the quotes, as in "' A'", stays in the value.
                parameters.Add(new SqlParameter(name, item.Trim().Trim('\'')));
            }
            return names.Count == 0 ? "NULL" : string.Join(",", names);
        }
    }
}
