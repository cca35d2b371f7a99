/*
 * Serves the grids and forms for purchase order and outsourcing order rows, whose arrival and
 * delivery dates are viewed, edited and sent on to an ERP system. The list methods start from a
 * fixed SELECT with joins. They add one AND clause for each filled key in a JSON query, then
 * limits from the current operator's session, and page the result through either the repository or
 * a parent-user helper. The submit methods turn JSON into ICSPO_PoMain rows, may post their dates
 * to an ERP endpoint named by a dictionary item, and then run one batch holding one UPDATE per
 * row. Values are bound through AddParameter, which names placeholders @p0, @p1 and so on from the
 * list's current count, so each statement's list must grow in the same order its text does. The
 * file helpers record, list and remove attachment names.
 */
using AlviZo.Code;
using AlviZo.Data;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.Base_SysManage;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;
using System.IO;

namespace AlviZo.Application
{
    /// <summary>
    /// Inherits RepositoryFactory&lt;ICSPO_PoMain&gt; so that this.Repository() can page raw SQL.
    /// The class has no fields, so every call builds its own SQL text and parameter list from
    /// nothing.
    /// </summary>
    public class POMaintenanceApp : RepositoryFactory<ICSPO_PoMain>
    {

         /// <summary>
         /// Returns one page of purchase order rows for the main grid. The order of work is: the
         /// base query, then optional filters from queryJson, then session limits, then a choice of
         /// pager. queryJson is a JSON object of filter values, and jqgridparam goes by ref to
         /// whichever pager runs.
         /// </summary>
         public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
         {
             // Stays empty unless the organisation lookup below fills it. Its value decides which
             // pager runs.
             string ParentUserCode = string.Empty;
             // Each filter below indexes this object by key and calls ToString on the result. A
             // JObject indexer gives null for a missing key, so the JSON must carry every key
             // tested here, left blank when unused, or the ToString call throws.
             var jsonData = queryJson.ToJObject();
             // This list is shared by all the filter clauses. AddParameter names each new entry
             // after the list's count, so clauses added later get higher numbers.
             var paramList = new List<DbParameter>();
             // The column list returned for this table and alias a is spliced into the select list
             // after a comma. Trimming its trailing comma keeps the list ending on a column name.
             string sqltest = SqlHelper.GetEATTRIBUTE("LANTAVIAPurchaseOrder", "a").TrimEnd(',');
             // Style 23 in CONVERT gives yyyy-mm-dd text for PODate. Alias b is the same table
             // joined on POCode, Sequence and WorkPoint to bring in PlanArriveDate, and DISTINCT
             // folds the identical rows that join can repeat. WHERE 1=1 lets every later clause
             // begin with "and" whether or not an earlier one was added.
             string sqlAccountCategory = @" SELECT DISTINCT a.ID, a.POCode,CONVERT(NVARCHAR(15),CreateDateTime,23) AS            PODate,ExtensionID,a.VenCode,d.VenName,ReleaseState,ReleaseState as ReleaseStateBlock,a.WorkPoint,c.WorkPointName,b.PlanArriveDate,a.Sequence,e.ProjectCode
                            ," + sqltest + @"
                            FROM dbo.LANTAVIAPurchaseOrder a 
                            LEFT JOIN (SELECT POCode,PlanArriveDate,WorkPoint,Sequence FROM dbo.LANTAVIAPurchaseOrder) b ON a.POCode=b.POCode and a.Sequence=b.Sequence and a.WorkPoint=b.WorkPoint
                            LEFT JOIN Sys_WorkPoint c on a.WorkPoint=c.WorkPointCode 
							left join LANTAVIAVendor d on a.VenCode=d.VenCode and a.WorkPoint=d.WorkPoint
							LEFT JOIN dbo.LANTAVIAExtension e ON a.ExtensionID=e.ID AND a.WorkPoint=e.WorkPoint
                            LEFT JOIN dbo.LANTAVIAInventory f ON a.InvCode=f.InvCode AND a.WorkPoint=f.WorkPoint
                            WHERE 1=1 and ReleaseState='1' and a.Status<>'3'";


            #region 查询条件
            // A blank queryJson skips every filter, leaving only the base conditions and the
            // session limits.
            if (!string.IsNullOrWhiteSpace(queryJson))
             {
                 // The wildcards are joined to the parameter inside SQL, so the user text stays a
                 // bound value. For example, ORDERNO "A12" as the first filter adds "like
                 // '%'+@p0+'%'" and stores "A12" as @p0, which matches any ExtensionID that
                 // contains A12.
                 if (!string.IsNullOrWhiteSpace(jsonData["ORDERNO"].ToString()))
                 {
                     sqlAccountCategory += " and a.ExtensionID like '%'+" + AddParameter(paramList, jsonData["ORDERNO"].ToString()) + "+'%' ";
                 }

                 // A substring match on the order code, built the same way as the ORDERNO clause.
                 if (!string.IsNullOrWhiteSpace(jsonData["POCode"].ToString()))
                 {
                     sqlAccountCategory += " and a.POCode like '%'+" + AddParameter(paramList, jsonData["POCode"].ToString()) + "+'%' ";
                 }

                 // The comparison is on the yyyy-mm-dd text of CreateDateTime, not on a date
                 // value. It is correct only when BeginDate uses the same zero-padded
                 // year-month-day form, because text compares character by character.
                 if (!string.IsNullOrWhiteSpace(jsonData["BeginDate"].ToString()))
                 {
                     sqlAccountCategory += " and CONVERT(NVARCHAR(20),CreateDateTime,23) >=" + AddParameter(paramList, jsonData["BeginDate"].ToString()) + " ";
                 }

                 // The creation time is cut to its date text, so a row created at any time on the
                 // EndDate day still matches. The bound is inclusive.
                 if (!string.IsNullOrWhiteSpace(jsonData["EndDate"].ToString()))
                 {
                     sqlAccountCategory += " and CONVERT(NVARCHAR(20),CreateDateTime,23) <=" + AddParameter(paramList, jsonData["EndDate"].ToString());
                 }

                 // A substring match on the vendor code stored on the order row itself.
                 if (!string.IsNullOrWhiteSpace(jsonData["VenCode"].ToString()))
                 {
                     sqlAccountCategory += " and a.VenCode like '%'+" + AddParameter(paramList, jsonData["VenCode"].ToString()) + "+'%' ";
                 }

                 // Filters on the vendor name from join d. Rows with no matching vendor have a
                 // null name and drop out when this filter is used.
                 if (!string.IsNullOrWhiteSpace(jsonData["VenName"].ToString()))
                 {
                     sqlAccountCategory += " and d.VenName like '%'+" + AddParameter(paramList, jsonData["VenName"].ToString()) + "+'%'";
                 }

                 // A substring match on extended attribute 12 of the order row.
                 if (!string.IsNullOrWhiteSpace(jsonData["EATTRIBUTE12"].ToString()))
                 {
                     sqlAccountCategory += " and a.EATTRIBUTE12 like '%'+" + AddParameter(paramList, jsonData["EATTRIBUTE12"].ToString()) + "+'%'";
                 }

                 // A substring match on the material code stored on the order row.
                 if (!string.IsNullOrWhiteSpace(jsonData["InvCode"].ToString()))
                 {
                     sqlAccountCategory += " and a.InvCode like '%'+" + AddParameter(paramList, jsonData["InvCode"].ToString()) + "+'%'";
                 }

                 // The material name comes from the inventory join f, keyed by InvCode and
                 // WorkPoint.
                 if (!string.IsNullOrWhiteSpace(jsonData["InvName"].ToString()))
                 {
                     sqlAccountCategory += " and f.InvName like '%'+" + AddParameter(paramList, jsonData["InvName"].ToString()) + "+'%'";
                 }
                 // POStatus "1" keeps rows that have either an ArriveDate or an EATTRIBUTE29
                 // value. "2" keeps rows where both are null. Any other non-blank value adds no
                 // clause.
                 if (!string.IsNullOrWhiteSpace(jsonData["POStatus"].ToString()))
                 {
                     string POStatus = jsonData["POStatus"].ToString();
                     if (POStatus == "1")
                     {
                         sqlAccountCategory += " AND (a.ArriveDate IS not NULL or a.EATTRIBUTE29 IS not null)";
                     }
                     else if (POStatus == "2")
                     {
                         sqlAccountCategory += " AND (a.ArriveDate is  null  and   a.EATTRIBUTE29 is  null )";
                     }
                 }
             }
            
             #endregion 查询条件

             #region 权限控制
             // Contains tests for a substring, so any role code that includes the text Vendor
             // limits the rows to the operator's own vendor code.
             if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
                {
                    sqlAccountCategory += " and a.VenCode='" + OperatorProvider.Provider.GetCurrent().VenCode + "'";
                }

                // Only the user code admin sees every work point. For other users, Location has
                // its trailing comma trimmed and is placed as-is inside IN(...), so it must
                // already be a comma-separated list of SQL values, for example "'W1','W2',"
                // becoming in ('W1','W2').
                if(OperatorProvider.Provider.GetCurrent().UserCode != "admin")
                {
                     sqlAccountCategory += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";      
                }

                // Looks up the parent organisation code for the current user. The result picks the
                // pager below.
                ParentUserCode = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
                #endregion
                // The parent-aware pager runs only for a parent code that is non-blank and not
                // "0". Unlike the Contains test above, the role test here is an exact match, so a
                // role code that only contains Vendor can still take this branch. The helper is
                // given the SQL twice, along with the parent code.
                if (!string.IsNullOrWhiteSpace(ParentUserCode) && ParentUserCode != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
                {
                    return SqlHelper.FindTablePageBySql_OtherTemp(sqlAccountCategory.ToString(), sqlAccountCategory, ParentUserCode, paramList.ToArray(), ref jqgridparam);
                }

                // This is the default path. The repository pages the assembled SQL with the same
                // parameter array.
                return this.Repository().FindTablePageBySql(sqlAccountCategory.ToString(), paramList.ToArray(), ref jqgridparam);
         }

        /// <summary>
        /// Builds the same query as GetGridJson and adds three filters used by the extended search
        /// form: exact ArriveDate, exact DeliveryDate, and a substring of EATTRIBUTE29. The JSON
        /// must therefore also carry those keys.
        /// </summary>
        public DataTable GetGridJsonByMore(string queryJson, ref Pagination jqgridparam)//更多条件
        {
            string ParentUserCode = string.Empty;
            // This object needs every key read below, including ArriveDate, DeliveryDate and
            // EATTRIBUTE29. A missing key makes ToString throw.
            var jsonData = queryJson.ToJObject();
            var paramList = new List<DbParameter>();
            // Same column list as in GetGridJson, with its trailing comma removed so it can close
            // the select list.
            string sqltest = SqlHelper.GetEATTRIBUTE("LANTAVIAPurchaseOrder", "a").TrimEnd(',');
            string sqlAccountCategory = @" SELECT DISTINCT a.ID, a.POCode,CONVERT(NVARCHAR(15),CreateDateTime,23) AS            PODate,ExtensionID,a.VenCode,d.VenName,ReleaseState,ReleaseState as ReleaseStateBlock,a.WorkPoint,c.WorkPointName,b.PlanArriveDate,a.Sequence,e.ProjectCode
                            ," + sqltest + @"
                            FROM dbo.LANTAVIAPurchaseOrder a 
                            LEFT JOIN (SELECT POCode,PlanArriveDate,WorkPoint,Sequence FROM dbo.LANTAVIAPurchaseOrder) b ON a.POCode=b.POCode and a.Sequence=b.Sequence and a.WorkPoint=b.WorkPoint
                            LEFT JOIN Sys_WorkPoint c on a.WorkPoint=c.WorkPointCode 
							left join LANTAVIAVendor d on a.VenCode=d.VenCode and a.WorkPoint=d.WorkPoint
							LEFT JOIN dbo.LANTAVIAExtension e ON a.ExtensionID=e.ID AND a.WorkPoint=e.WorkPoint
                            LEFT JOIN dbo.LANTAVIAInventory f ON a.InvCode=f.InvCode AND a.WorkPoint=f.WorkPoint
                            WHERE 1=1 and ReleaseState='1' and a.Status<>'3'";
            #region 查询条件
            // With a blank queryJson, no clause from this region is added.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(jsonData["ORDERNO"].ToString()))
                {
                    sqlAccountCategory += " and a.ExtensionID like '%'+" + AddParameter(paramList, jsonData["ORDERNO"].ToString()) + "+'%' ";
                }

                if (!string.IsNullOrWhiteSpace(jsonData["POCode"].ToString()))
                {
                    sqlAccountCategory += " and a.POCode like '%'+" + AddParameter(paramList, jsonData["POCode"].ToString()) + "+'%' ";
                }

                if (!string.IsNullOrWhiteSpace(jsonData["BeginDate"].ToString()))
                {
                    sqlAccountCategory += " and CONVERT(NVARCHAR(20),CreateDateTime,23) >=" + AddParameter(paramList, jsonData["BeginDate"].ToString()) + " ";
                }

                if (!string.IsNullOrWhiteSpace(jsonData["EndDate"].ToString()))
                {
                    sqlAccountCategory += " and CONVERT(NVARCHAR(20),CreateDateTime,23) <=" + AddParameter(paramList, jsonData["EndDate"].ToString());
                }

                if (!string.IsNullOrWhiteSpace(jsonData["VenCode"].ToString()))
                {
                    sqlAccountCategory += " and a.VenCode like '%'+" + AddParameter(paramList, jsonData["VenCode"].ToString()) + "+'%' ";
                }

                if (!string.IsNullOrWhiteSpace(jsonData["VenName"].ToString()))
                {
                    sqlAccountCategory += " and d.VenName like '%'+" + AddParameter(paramList, jsonData["VenName"].ToString()) + "+'%'";
                }

                if (!string.IsNullOrWhiteSpace(jsonData["EATTRIBUTE12"].ToString()))
                {
                    sqlAccountCategory += " and a.EATTRIBUTE12 like '%'+" + AddParameter(paramList, jsonData["EATTRIBUTE12"].ToString()) + "+'%'";
                }

                if (!string.IsNullOrWhiteSpace(jsonData["InvCode"].ToString()))
                {
                    sqlAccountCategory += " and a.InvCode like '%'+" + AddParameter(paramList, jsonData["InvCode"].ToString()) + "+'%'";
                }

                if (!string.IsNullOrWhiteSpace(jsonData["InvName"].ToString()))
                {
                    sqlAccountCategory += " and f.InvName like '%'+" + AddParameter(paramList, jsonData["InvName"].ToString()) + "+'%'";
                }

                // This is an equality test, not a range. The text parameter is compared with the
                // column through SQL Server's own conversion, so it must give the exact stored
                // value.
                if (!string.IsNullOrWhiteSpace(jsonData["ArriveDate"].ToString()))
                {
                    sqlAccountCategory += " and a.ArriveDate = " + AddParameter(paramList, jsonData["ArriveDate"].ToString());
                }

                // An exact match on the delivery date, which works the same way as the ArriveDate
                // filter above.
                if (!string.IsNullOrWhiteSpace(jsonData["DeliveryDate"].ToString()))
                {
                    sqlAccountCategory += " and a.DeliveryDate = " + AddParameter(paramList, jsonData["DeliveryDate"].ToString());
                }

                // A substring match on attribute 29. This is the same field that POStatus tests
                // for null.
                if (!string.IsNullOrWhiteSpace(jsonData["EATTRIBUTE29"].ToString()))
                {
                    sqlAccountCategory += " and a.EATTRIBUTE29 like '%'+" + AddParameter(paramList, jsonData["EATTRIBUTE29"].ToString()) + "+'%'";
                }

                // Has the same two status meanings as in GetGridJson. Both ArriveDate and
                // EATTRIBUTE29 count as a confirmed date.
                if (!string.IsNullOrWhiteSpace(jsonData["POStatus"].ToString()))
                {
                    string POStatus = jsonData["POStatus"].ToString();
                    if (POStatus == "1")
                    {
                        sqlAccountCategory += " AND (a.ArriveDate IS not NULL or a.EATTRIBUTE29 IS not null)";
                    }
                    else if (POStatus == "2")
                    {
                        sqlAccountCategory += " AND (a.ArriveDate is  null  and   a.EATTRIBUTE29 is  null )";
                    }
                }
            }

            #endregion 查询条件

            #region 权限控制
            // Applies the same vendor and work point limits as GetGridJson. These run after the
            // filters, so the parameter numbers are not affected.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                sqlAccountCategory += " and a.VenCode='" + OperatorProvider.Provider.GetCurrent().VenCode + "'";
            }

            if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
            {
                sqlAccountCategory += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }

            ParentUserCode = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            #endregion
            // Chooses between the parent-aware pager and the repository pager, with the same rule
            // as GetGridJson.
            if (!string.IsNullOrWhiteSpace(ParentUserCode) && ParentUserCode != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
                return SqlHelper.FindTablePageBySql_OtherTemp(sqlAccountCategory.ToString(), sqlAccountCategory, ParentUserCode, paramList.ToArray(), ref jqgridparam);
            }

            return this.Repository().FindTablePageBySql(sqlAccountCategory.ToString(), paramList.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Pages released outsourcing order rows. The table is LANTAVIAOutsourcingOrder, keyed by
        /// OOCode. There is no extension join and no self-join, so PlanArriveDate is read straight
        /// from alias a.
        /// </summary>
        public DataTable GetGridJsonWeiWai(string queryJson, ref Pagination jqgridparam)
        {
            string ParentUserCode = string.Empty;
            var jsonData = queryJson.ToJObject();
            var paramList = new List<DbParameter>();
            string sqltest = SqlHelper.GetEATTRIBUTE("LANTAVIAPurchaseOrder", "a").TrimEnd(',');
            // OOCode takes the place of POCode. The select list ends with the same spliced column
            // list under alias a.
            string sqlAccountCategory = @" SELECT DISTINCT a.ID, a.OOCode,CONVERT(NVARCHAR(15),CreateDateTime,23) AS PODate,ExtensionID,a.VenCode,d.VenName,ReleaseState,ReleaseState as ReleaseStateBlock,a.WorkPoint,c.WorkPointName,a.PlanArriveDate
                             ," + sqltest + @"
                            FROM dbo.LANTAVIAOutsourcingOrder a 
                            LEFT JOIN Sys_WorkPoint c on a.WorkPoint=c.WorkPointCode 
							left join LANTAVIAVendor d on a.VenCode=d.VenCode and a.WorkPoint=d.WorkPoint
                            LEFT JOIN dbo.LANTAVIAInventory f ON a.InvCode=f.InvCode AND a.WorkPoint=f.WorkPoint
                            WHERE 1=1 and ReleaseState='1' and  a.Status<>'3'";


            #region 查询条件
            // Only the basic filter keys are read here, so the JSON does not need ArriveDate,
            // DeliveryDate or EATTRIBUTE29.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(jsonData["ORDERNO"].ToString()))
                {
                    sqlAccountCategory += " and a.ExtensionID like '%'+" + AddParameter(paramList, jsonData["ORDERNO"].ToString()) + "+'%' ";
                }

                // The JSON key is still POCode, but it filters the outsourcing code OOCode. This
                // lets one search form serve both order kinds.
                if (!string.IsNullOrWhiteSpace(jsonData["POCode"].ToString()))
                {
                    sqlAccountCategory += " and a.OOCode like '%'+" + AddParameter(paramList, jsonData["POCode"].ToString()) + "+'%' ";
                }

                if (!string.IsNullOrWhiteSpace(jsonData["BeginDate"].ToString()))
                {
                    sqlAccountCategory += " and CONVERT(NVARCHAR(20),CreateDateTime,23) >=" + AddParameter(paramList, jsonData["BeginDate"].ToString()) + " ";
                }

                if (!string.IsNullOrWhiteSpace(jsonData["EndDate"].ToString()))
                {
                    sqlAccountCategory += " and CONVERT(NVARCHAR(20),CreateDateTime,23) <=" + AddParameter(paramList, jsonData["EndDate"].ToString());
                }

                if (!string.IsNullOrWhiteSpace(jsonData["VenCode"].ToString()))
                {
                    sqlAccountCategory += " and a.VenCode like '%'+" + AddParameter(paramList, jsonData["VenCode"].ToString()) + "+'%' ";
                }

                if (!string.IsNullOrWhiteSpace(jsonData["VenName"].ToString()))
                {
                    sqlAccountCategory += " and d.VenName like '%'+" + AddParameter(paramList, jsonData["VenName"].ToString()) + "+'%'";
                }

                if (!string.IsNullOrWhiteSpace(jsonData["InvCode"].ToString()))
                {
                    sqlAccountCategory += " and a.InvCode like '%'+" + AddParameter(paramList, jsonData["InvCode"].ToString()) + "+'%'";
                }

                if (!string.IsNullOrWhiteSpace(jsonData["InvName"].ToString()))
                {
                    sqlAccountCategory += " and f.InvName like '%'+" + AddParameter(paramList, jsonData["InvName"].ToString()) + "+'%'";
                }
                // For outsourcing rows, the status looks only at ArriveDate. "1" means it is set,
                // "2" means it is null, and any other value adds nothing.
                if (!string.IsNullOrWhiteSpace(jsonData["POStatus"].ToString()))
                {
                    string POStatus = jsonData["POStatus"].ToString();
                    if (POStatus == "1")
                    {
                        sqlAccountCategory += " AND a.ArriveDate IS not NULL";
                    }
                    else if (POStatus == "2")
                    {
                        sqlAccountCategory += " AND a.ArriveDate IS  NULL";
                    }
                }
            }

            #endregion 查询条件

            #region 权限控制
            // Applies the same session limits as the purchase order grids, in the same order.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                sqlAccountCategory += " and a.VenCode='" + OperatorProvider.Provider.GetCurrent().VenCode + "'";
            }

            if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
            {
                sqlAccountCategory += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }

            ParentUserCode = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            #endregion
            // Uses the same pager choice as the other list methods.
            if (!string.IsNullOrWhiteSpace(ParentUserCode) && ParentUserCode != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
                return SqlHelper.FindTablePageBySql_OtherTemp(sqlAccountCategory.ToString(), sqlAccountCategory, ParentUserCode, paramList.ToArray(), ref jqgridparam);
            }

            return this.Repository().FindTablePageBySql(sqlAccountCategory.ToString(), paramList.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Does what GetGridJsonWeiWai does, plus the exact ArriveDate, exact DeliveryDate and
        /// EATTRIBUTE29 filters of the extended search form.
        /// </summary>
        public DataTable GetGridJsonWeiWaiByMore(string queryJson, ref Pagination jqgridparam)
        {
            string ParentUserCode = string.Empty;
            var jsonData = queryJson.ToJObject();
            var paramList = new List<DbParameter>();
            string sqltest = SqlHelper.GetEATTRIBUTE("LANTAVIAPurchaseOrder", "a").TrimEnd(',');
            string sqlAccountCategory = @" SELECT DISTINCT a.ID, a.OOCode,CONVERT(NVARCHAR(15),CreateDateTime,23) AS PODate,ExtensionID,a.VenCode,d.VenName,ReleaseState,ReleaseState as ReleaseStateBlock,a.WorkPoint,c.WorkPointName,a.PlanArriveDate
                             ," + sqltest + @"
                            FROM dbo.LANTAVIAOutsourcingOrder a 
                            LEFT JOIN Sys_WorkPoint c on a.WorkPoint=c.WorkPointCode 
							left join LANTAVIAVendor d on a.VenCode=d.VenCode and a.WorkPoint=d.WorkPoint
                            LEFT JOIN dbo.LANTAVIAInventory f ON a.InvCode=f.InvCode AND a.WorkPoint=f.WorkPoint
                            WHERE 1=1 and ReleaseState='1' and  a.Status<>'3'";


            #region 查询条件
            // Each key below must be present in the JSON, as described for the other list methods.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(jsonData["ORDERNO"].ToString()))
                {
                    sqlAccountCategory += " and a.ExtensionID like '%'+" + AddParameter(paramList, jsonData["ORDERNO"].ToString()) + "+'%' ";
                }

                if (!string.IsNullOrWhiteSpace(jsonData["POCode"].ToString()))
                {
                    sqlAccountCategory += " and a.OOCode like '%'+" + AddParameter(paramList, jsonData["POCode"].ToString()) + "+'%' ";
                }

                if (!string.IsNullOrWhiteSpace(jsonData["BeginDate"].ToString()))
                {
                    sqlAccountCategory += " and CONVERT(NVARCHAR(20),CreateDateTime,23) >=" + AddParameter(paramList, jsonData["BeginDate"].ToString()) + " ";
                }

                if (!string.IsNullOrWhiteSpace(jsonData["EndDate"].ToString()))
                {
                    sqlAccountCategory += " and CONVERT(NVARCHAR(20),CreateDateTime,23) <=" + AddParameter(paramList, jsonData["EndDate"].ToString());
                }

                if (!string.IsNullOrWhiteSpace(jsonData["VenCode"].ToString()))
                {
                    sqlAccountCategory += " and a.VenCode like '%'+" + AddParameter(paramList, jsonData["VenCode"].ToString()) + "+'%' ";
                }

                if (!string.IsNullOrWhiteSpace(jsonData["VenName"].ToString()))
                {
                    sqlAccountCategory += " and a.VenName like '%'+" + AddParameter(paramList, jsonData["VenName"].ToString()) + "+'%'";
                }

                if (!string.IsNullOrWhiteSpace(jsonData["InvCode"].ToString()))
                {
                    sqlAccountCategory += " and a.InvCode like '%'+" + AddParameter(paramList, jsonData["InvCode"].ToString()) + "+'%'";
                }

                if (!string.IsNullOrWhiteSpace(jsonData["InvName"].ToString()))
                {
                    sqlAccountCategory += " and f.InvName like '%'+" + AddParameter(paramList, jsonData["InvName"].ToString()) + "+'%'";
                }

                // An exact match on arrival date, compared the same way as in GetGridJsonByMore.
                if (!string.IsNullOrWhiteSpace(jsonData["ArriveDate"].ToString()))
                {
                    sqlAccountCategory += " and a.ArriveDate = " + AddParameter(paramList, jsonData["ArriveDate"].ToString());
                }

                if (!string.IsNullOrWhiteSpace(jsonData["DeliveryDate"].ToString()))
                {
                    sqlAccountCategory += " and a.DeliveryDate = " + AddParameter(paramList, jsonData["DeliveryDate"].ToString());
                }

                // A substring match on attribute 29 of the outsourcing row.
                if (!string.IsNullOrWhiteSpace(jsonData["EATTRIBUTE29"].ToString()))
                {
                    sqlAccountCategory += " and a.EATTRIBUTE29 like '%'+" + AddParameter(paramList, jsonData["EATTRIBUTE29"].ToString()) + "+'%'";
                }

                // Here POStatus tests only ArriveDate, as in GetGridJsonWeiWai.
                if (!string.IsNullOrWhiteSpace(jsonData["POStatus"].ToString()))
                {
                    string POStatus = jsonData["POStatus"].ToString();
                    if (POStatus == "1")
                    {
                        sqlAccountCategory += " AND a.ArriveDate IS not NULL";
                    }
                    else if (POStatus == "2")
                    {
                        sqlAccountCategory += " AND a.ArriveDate IS  NULL";
                    }
                }
            }

            #endregion 查询条件

            #region 权限控制
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                sqlAccountCategory += " and a.VenCode='" + OperatorProvider.Provider.GetCurrent().VenCode + "'";
            }

            if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
            {
                sqlAccountCategory += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }

            ParentUserCode = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            #endregion
            // Uses the same pager choice as GetGridJsonWeiWai.
            if (!string.IsNullOrWhiteSpace(ParentUserCode) && ParentUserCode != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
                return SqlHelper.FindTablePageBySql_OtherTemp(sqlAccountCategory.ToString(), sqlAccountCategory, ParentUserCode, paramList.ToArray(), ref jqgridparam);
            }

            return this.Repository().FindTablePageBySql(sqlAccountCategory.ToString(), paramList.ToArray(), ref jqgridparam);
        }

        public  DataTable GetSubGridJson(string queryJson, ref Pagination jqgridparam,string WorkPoint)
         {
             var paramList = new List<DbParameter>();
             string sqlAccountCategory = @"SELECT a.POCode, a.ID, a.Sequence,a.InvCode,b.InvName,b.InvStd,b.InvUnit,a.Quantity,CONVERT(NVARCHAR(50), a.PlanArriveDate,23) as PreArriveDate,
                          CONVERT(NVARCHAR(50),a.ArriveDate,23) as ArriveDate ,a.ExtensionID, CONVERT(NVARCHAR(50),a.DeliveryDate,23) as DeliveryDate,
                          case when isnull(a.ArriveDate,'')='' then '0' else '1' end as IsNew,
                           b.ClassName,b.InvDesc,case when (isnull(a.ArriveDate,'')='' and isnull(a.EATTRIBUTE29,'')='' )then '0' else '1' end as IsNewBlock,a.EATTRIBUTE29,a.EATTRIBUTE30
                           FROM dbo.LANTAVIAPurchaseOrder a 
						   left JOIN dbo.LANTAVIAInventory b ON a.InvCode=b.InvCode AND a.WorkPoint=b.WorkPoint 
                           WHERE a.ID=" + AddParameter(paramList, queryJson) + " and a.WorkPoint=" + AddParameter(paramList, WorkPoint);
             return this.Repository().FindTablePageBySql(sqlAccountCategory.ToString(), paramList.ToArray(), ref jqgridparam);
         }

        /// <summary>
        /// This variant shows PlanArriveDate in the ArriveDate column while no arrival date exists,
        /// so the grid opens with the planned date filled in. IsNewBlock here looks only at
        /// ArriveDate, and EATTRIBUTE9 is returned, which SubmitPoMaintenanceByYL writes back.
        /// </summary>
        public DataTable GetSubGridJsonByYL(string queryJson, ref Pagination jqgridparam, string WorkPoint)
        {
            var paramList = new List<DbParameter>();
            string sqlAccountCategory = @"SELECT a.POCode, a.ID, a.Sequence,a.InvCode,b.InvName,b.InvStd,b.InvUnit,a.Quantity,CONVERT(NVARCHAR(50), a.PlanArriveDate,23) as PreArriveDate,
                          CASE WHEN ISNULL(CONVERT(NVARCHAR(50),a.ArriveDate,23),'')='' THEN  CONVERT(NVARCHAR(50), a.PlanArriveDate,23) ELSE    CONVERT(NVARCHAR(50),a.ArriveDate,23) end as ArriveDate ,a.ExtensionID, CONVERT(NVARCHAR(50),a.DeliveryDate,23) as DeliveryDate,
                          case when isnull(a.ArriveDate,'')='' then '0' else '1' end as IsNew,
                           b.ClassName,b.InvDesc,case when isnull(a.ArriveDate,'')='' then '0' else '1' end as IsNewBlock,a.EATTRIBUTE9
                           FROM dbo.LANTAVIAPurchaseOrder a 
						   left JOIN dbo.LANTAVIAInventory b ON a.InvCode=b.InvCode AND a.WorkPoint=b.WorkPoint 
                           WHERE a.ID=" + AddParameter(paramList, queryJson) + " and a.WorkPoint=" + AddParameter(paramList, WorkPoint);
            return this.Repository().FindTablePageBySql(sqlAccountCategory.ToString(), paramList.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Does what GetSubGridJson does, but reads LANTAVIAOutsourcingOrder and returns OOCode.
        /// The same ID and WorkPoint binding applies.
        /// </summary>
        public DataTable GetSubGridJsonWeiWai(string queryJson, ref Pagination jqgridparam, string WorkPoint)
        {
            var paramList = new List<DbParameter>();
            string sqlAccountCategory = @"	SELECT a.OOCode, a.ID, a.Sequence,a.InvCode,b.InvName,b.InvStd,b.InvUnit,a.Quantity,CONVERT(NVARCHAR(50), a.PlanArriveDate,23) as PreArriveDate,
                          CONVERT(NVARCHAR(50),a.ArriveDate,23) as ArriveDate ,a.ExtensionID, CONVERT(NVARCHAR(50),a.DeliveryDate,23) as DeliveryDate,
                          case when isnull(a.ArriveDate,'')='' then '0' else '1' end as IsNew,
                           b.ClassName,b.InvDesc,case when (isnull(a.ArriveDate,'')='' and isnull(a.EATTRIBUTE29,'')='' )then '0' else '1' end as IsNewBlock,a.EATTRIBUTE29,a.EATTRIBUTE30
                           FROM dbo.LANTAVIAOutsourcingOrder a 
						   left JOIN dbo.LANTAVIAInventory b ON a.InvCode=b.InvCode AND a.WorkPoint=b.WorkPoint 
                           WHERE a.ID=" + AddParameter(paramList, queryJson) + " and a.WorkPoint=" + AddParameter(paramList, WorkPoint);
            return this.Repository().FindTablePageBySql(sqlAccountCategory.ToString(), paramList.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Saves edited dates for purchase order rows and returns an empty string on success or an
        /// error message. First it reads the SYS_POMaintenance dictionary item. If an enabled entry
        /// names an action, the dates are posted to the ERP endpoint, and the local rows are
        /// updated only after the ERP reports success. Otherwise the local update runs alone. The
        /// ERP call comes before the local update, so if the update then fails, the ERP values have
        /// already been changed.
        /// </summary>
        public string SubmitPoMaintenance(string queryJson)
         {
             string msg = "";
             // SqlParameter objects are collected here for the whole batch. Because names come
             // from the count, every UPDATE in the batch gets unique placeholders.
             var paramList = new List<SqlParameter>();

             // This runs before the try block, so JSON that cannot be parsed throws to the caller
             // instead of becoming the returned message.
             ICSPO_PoMain[] entityArr = JsonConvert.DeserializeObject<ICSPO_PoMain[]>(queryJson);
             string sqlstr = string.Empty;
             string username = OperatorProvider.Provider.GetCurrent().UserCode;

             #region 推送ERP交货日期
             // All three stay empty when no enabled dictionary entry exists, and an empty
             // actionIndex selects the local-only branch.
             string actionIndex = "";
             string datakey = "";
             string param = "";
             try
             {
                 // Reads the enabled detail entries under the SYS_POMaintenance item. The query
                 // has no ORDER BY, so when several entries are enabled, which one comes first is
                 // up to the database.
                 string sqlstr1 = @"SELECT a.F_ItemName,a.F_Define1,a.F_Define2 FROM Sys_SRM_ItemsDetail a 
                           LEFT JOIN Sys_SRM_Items b ON a.F_ItemId = b.F_Id
                            WHERE b.F_EnCode = 'SYS_POMaintenance'  and a.F_EnabledMark='1'";
                 DataTable dtBigClassify = SqlHelper.GetDataTableBySql(sqlstr1);
                 if (dtBigClassify.Rows.Count > 0)
                 {
                     // F_ItemName serves only as the switch for the push. F_Define1 and F_Define2
                     // become the field names sent with the arrival and delivery values.
                     actionIndex = dtBigClassify.Rows[0]["F_ItemName"].ToString();
                     datakey = dtBigClassify.Rows[0]["F_Define1"].ToString();
                     param = dtBigClassify.Rows[0]["F_Define2"].ToString();
                 }

                 List<Dictionary<string, object>> actionParamsList = new List<Dictionary<string, object>>();
                 if (!string.IsNullOrWhiteSpace(actionIndex))//判断是否推送
                 {
                     // Builds one payload object per row, keyed by WorkPoint, Code and Sequence.
                     // ArriveDate is sent as Delivery1Value under the F_Define1 name, and
                     // DeliveryDate as Delivery2Value under the F_Define2 name.
                     foreach (ICSPO_PoMain item in entityArr)
                     {
                         Dictionary<string, object> json1 = new Dictionary<string, object>();
                         json1["WorkPoint"] = item.WorkPoint;
                         json1["Code"] = item.POCode;
                         json1["Sequence"] = item.PORow;
                         json1["Delivery1Name"] = datakey;
                         json1["Delivery1Value"] = item.ArriveDate;
                         json1["Delivery2Name"] = param;
                         json1["Delivery2Value"] = item.DeliveryDate;
                         actionParamsList.Add(json1);
                     }
                     //调用数据接口
                     string jsonData = JsonConvert.SerializeObject(actionParamsList);
                     // The endpoint is the connection string named ERPAPIURL with CDEFIND/UPDATE
                     // appended directly. The stored base must therefore end where that path can
                     // follow it.
                     string urlAPI = System.Configuration.ConfigurationManager.ConnectionStrings["ERPAPIURL"].ConnectionString + "CDEFIND/UPDATE";
                     // HttpPost turns a WebException into a plain Exception. That lands in the
                     // catch below, and its message is returned.
                     string backdata = HttpPost(urlAPI, jsonData);
                     // The reply must be a JSON object. If Message or Success is missing, its
                     // indexer gives null and ToString throws, which also ends as the returned
                     // message.
                     JObject jsonbak = (JObject)JsonConvert.DeserializeObject(backdata);
                     string message = jsonbak["Message"].ToString();
                     string success = jsonbak["Success"].ToString();
                     // A JSON false reads back as "False", and ToUpper turns it into "FALSE". Any
                     // other text, including an empty one, is taken as success, and the local
                     // update goes ahead.
                     if (success.ToUpper() == "FALSE")
                     {
                         // Throwing skips the local update. The catch returns this text with its
                         // fixed prefix.
                         throw new Exception("ERP接口调用失败:" + message);
                     }
                     else
                     {

                         // Trace for two rows. Row one has DeliveryDate set, IsNew "0" and
                         // ArriveDate set, so it binds @p0 delivery date, @p1 user, @p2 arrive
                         // date, @p3 user, @p4 ID and @p5 WorkPoint. Row two has no DeliveryDate
                         // and IsNew "1", so it writes DeliveryDate=null and binds only @p6 ID and
                         // @p7 WorkPoint.
                         foreach (ICSPO_PoMain item in entityArr)
                         {
                             sqlstr += " update LANTAVIAPurchaseOrder set ";
                             // A filled delivery date also stamps DeliveryUser. A blank one clears
                             // DeliveryDate to null and leaves DeliveryUser as it was.
                             if (!string.IsNullOrWhiteSpace(item.DeliveryDate))
                             {
                                 sqlstr += "DeliveryDate=" + AddParameter(paramList, item.DeliveryDate) + " ,DeliveryUser=" + AddParameter(paramList, username);
                             }
                             else
                             {
                                 sqlstr += " DeliveryDate=null ";
                             }
                             // The arrival date, its user and MTIME are written only for rows
                             // still marked new that carry a non-blank date. A stored arrival date
                             // is left alone.
                             if (item.IsNew == "0")
                             {
                                 if (!string.IsNullOrWhiteSpace(item.ArriveDate)) sqlstr += ",ArriveDate=" + AddParameter(paramList, item.ArriveDate) + ",ArriveUser=" + AddParameter(paramList, username) + ",MTIME=getdate() ";
                             }
                             // Each UPDATE targets a single row by ID and WorkPoint. The values
                             // are bound, so they are not written into the text.
                             sqlstr += " where ID=" + AddParameter(paramList, item.ID) + " and WorkPoint=" + AddParameter(paramList, item.WorkPoint);
                             // The line break ends each UPDATE, so the batch runs as several
                             // statements in one call.
                             sqlstr += " \r\n";
                         }
                         // Runs every row's UPDATE in a single call with the shared parameter
                         // array.
                         SqlHelper.CmdExecuteNonQueryLi(sqlstr, paramList.ToArray());
                     }
                 }
                 else
                 {
                     // The local-only path. It builds exactly the same statements as the success
                     // branch above.
                     foreach (ICSPO_PoMain item in entityArr)
                     {
                         sqlstr += " update LANTAVIAPurchaseOrder set ";
                         if (!string.IsNullOrWhiteSpace(item.DeliveryDate))
                         {
                             sqlstr += "DeliveryDate=" + AddParameter(paramList, item.DeliveryDate) + " ,DeliveryUser=" + AddParameter(paramList, username);
                         }
                         else
                         {
                             sqlstr += " DeliveryDate=null ";
                         }
                         if (item.IsNew == "0")
                         {
                             if (!string.IsNullOrWhiteSpace(item.ArriveDate)) sqlstr += ",ArriveDate=" + AddParameter(paramList, item.ArriveDate) + ",ArriveUser=" + AddParameter(paramList, username) + ",MTIME=getdate() ";
                         }
                         sqlstr += " where ID=" + AddParameter(paramList, item.ID) + " and WorkPoint=" + AddParameter(paramList, item.WorkPoint);
                         sqlstr += " \r\n";
                     }
                     SqlHelper.CmdExecuteNonQueryLi(sqlstr, paramList.ToArray());
                 }
             }
             catch (Exception e)
             {
                 // Errors from the dictionary query, the HTTP call, reply parsing or the batch all
                 // end up here as the message returned to the caller.
                 msg = e.Message;
             }
             #endregion
             return msg;
         }

        /// <summary>
        /// Follows the same ERP-then-local flow as SubmitPoMaintenance. Each row's UPDATE also
        /// writes EATTRIBUTE29 and EATTRIBUTE30 every time. AddParameter turns a null into "", so a
        /// missing attribute is stored as an empty string, not null.
        /// </summary>
        public string MoreSubmitPoMaintenance(string queryJson)
        {
            string msg = "";
            var paramList = new List<SqlParameter>();

            // Parsing happens outside the try block here too, so bad JSON throws to the caller.
            ICSPO_PoMain[] entityArr = JsonConvert.DeserializeObject<ICSPO_PoMain[]>(queryJson);
            string sqlstr = string.Empty;
            string username = OperatorProvider.Provider.GetCurrent().UserCode;

            #region 推送ERP交货日期
            string actionIndex = "";
            string datakey = "";
            string param = "";
            try
            {
                string sqlstr1 = @"SELECT a.F_ItemName,a.F_Define1,a.F_Define2 FROM Sys_SRM_ItemsDetail a 
                           LEFT JOIN Sys_SRM_Items b ON a.F_ItemId = b.F_Id
                            WHERE b.F_EnCode = 'SYS_POMaintenance'  and a.F_EnabledMark='1'";
                // Reads the same dictionary entry as SubmitPoMaintenance. Only the first row
                // returned is used.
                DataTable dtBigClassify = SqlHelper.GetDataTableBySql(sqlstr1);
                if (dtBigClassify.Rows.Count > 0)
                {
                    actionIndex = dtBigClassify.Rows[0]["F_ItemName"].ToString();
                    datakey = dtBigClassify.Rows[0]["F_Define1"].ToString();
                    param = dtBigClassify.Rows[0]["F_Define2"].ToString();
                }

                List<Dictionary<string, object>> actionParamsList = new List<Dictionary<string, object>>();
                if (!string.IsNullOrWhiteSpace(actionIndex))//判断是否推送
                {
                    foreach (ICSPO_PoMain item in entityArr)
                    {
                        Dictionary<string, object> json1 = new Dictionary<string, object>();
                        json1["WorkPoint"] = item.WorkPoint;
                        json1["Code"] = item.POCode;
                        json1["Sequence"] = item.PORow;
                        json1["Delivery1Name"] = datakey;
                        json1["Delivery1Value"] = item.ArriveDate;
                        json1["Delivery2Name"] = param;
                        json1["Delivery2Value"] = item.DeliveryDate;
                        actionParamsList.Add(json1);
                    }
                    //调用数据接口
                    string jsonData = JsonConvert.SerializeObject(actionParamsList);
                    string urlAPI = System.Configuration.ConfigurationManager.ConnectionStrings["ERPAPIURL"].ConnectionString + "CDEFIND/UPDATE";
                    string backdata = HttpPost(urlAPI, jsonData);
                    JObject jsonbak = (JObject)JsonConvert.DeserializeObject(backdata);
                    string message = jsonbak["Message"].ToString();
                    string success = jsonbak["Success"].ToString();
                    // A "FALSE" reply throws, and the local UPDATEs are never built.
                    if (success.ToUpper() == "FALSE")
                    {
                        throw new Exception("ERP接口调用失败:" + message);
                    }
                    else
                    {

                        foreach (ICSPO_PoMain item in entityArr)
                        {
                            sqlstr += " update LANTAVIAPurchaseOrder set ";
                            if (!string.IsNullOrWhiteSpace(item.DeliveryDate))
                            {
                                sqlstr += "DeliveryDate=" + AddParameter(paramList, item.DeliveryDate) + " ,DeliveryUser=" + AddParameter(paramList, username);
                            }
                            else
                            {
                                sqlstr += " DeliveryDate=null ";
                            }
                            if (item.IsNew == "0")
                            {
                                if (!string.IsNullOrWhiteSpace(item.ArriveDate)) sqlstr += ",ArriveDate=" + AddParameter(paramList, item.ArriveDate) + ",ArriveUser=" + AddParameter(paramList, username) + ",MTIME=getdate() ";
                            }
                            // This comes after the optional ArriveDate part and before WHERE. Both
                            // attributes are bound even when blank, so every row in the batch
                            // overwrites them.
                            sqlstr += " ,EATTRIBUTE29=" + AddParameter(paramList, item.EATTRIBUTE29) + ",EATTRIBUTE30=" + AddParameter(paramList, item.EATTRIBUTE30) + " ";
                            sqlstr += " where ID=" + AddParameter(paramList, item.ID) + " and WorkPoint=" + AddParameter(paramList, item.WorkPoint);
                            sqlstr += " \r\n";
                        }
                        SqlHelper.CmdExecuteNonQueryLi(sqlstr, paramList.ToArray());
                    }
                }
                else
                {
                    foreach (ICSPO_PoMain item in entityArr)
                    {
                        sqlstr += " update LANTAVIAPurchaseOrder set ";
                        if (!string.IsNullOrWhiteSpace(item.DeliveryDate))
                        {
                            sqlstr += "DeliveryDate=" + AddParameter(paramList, item.DeliveryDate) + " ,DeliveryUser=" + AddParameter(paramList, username);
                        }
                        else
                        {
                            sqlstr += " DeliveryDate=null ";
                        }
                        if (item.IsNew == "0")
                        {
                            if (!string.IsNullOrWhiteSpace(item.ArriveDate)) sqlstr += ",ArriveDate=" + AddParameter(paramList, item.ArriveDate) + ",ArriveUser=" + AddParameter(paramList, username) + ",MTIME=getdate() ";
                        }
                        // Same attribute write as in the success branch, so the two paths store
                        // the same values.
                        sqlstr += " ,EATTRIBUTE29=" + AddParameter(paramList, item.EATTRIBUTE29) + ",EATTRIBUTE30=" + AddParameter(paramList, item.EATTRIBUTE30) + " ";
                        sqlstr += " where ID=" + AddParameter(paramList, item.ID) + " and WorkPoint=" + AddParameter(paramList, item.WorkPoint);
                        sqlstr += " \r\n";
                    }
                    SqlHelper.CmdExecuteNonQueryLi(sqlstr, paramList.ToArray());
                }
            }
            catch (Exception e)
            {
                msg = e.Message;
            }
            #endregion
            return msg;
        }

        /// <summary>
        /// Returns the number of rows affected by the local batch and does not catch exceptions.
        /// The local UPDATEs are built first but run last. Between those steps, when the
        /// SYS_POMaintenance lookup gives a non-blank value, each row's DeliveryDate is written
        /// straight into the ERP database, one statement at a time. A failure partway stops the
        /// method before the local update runs, leaving earlier ERP rows already written.
        /// </summary>
        public int SubmitPoMaintenanceByYL(string queryJson)
        {
            var paramList = new List<SqlParameter>();
            // There is no try block here, so parse errors reach the caller.
            ICSPO_PoMain[] entityArr = JsonConvert.DeserializeObject<ICSPO_PoMain[]>(queryJson);
            string sqlstr = string.Empty;
            string username = OperatorProvider.Provider.GetCurrent().UserCode;


            foreach (ICSPO_PoMain item in entityArr)
            {
                sqlstr += " update LANTAVIAPurchaseOrder set ";
                if (!string.IsNullOrWhiteSpace(item.DeliveryDate))
                {
                    sqlstr += "DeliveryDate=" + AddParameter(paramList, item.DeliveryDate) + " ,DeliveryUser=" + AddParameter(paramList, username);
                }
                else
                {
                    sqlstr += " DeliveryDate=null ";
                }
                // A blank EATTRIBUTE9 is stored as SQL null. Elsewhere, AddParameter would have
                // stored an empty string.
                if (!string.IsNullOrWhiteSpace(item.EATTRIBUTE9))
                {
                    sqlstr += ",EATTRIBUTE9=" + AddParameter(paramList, item.EATTRIBUTE9);
                }
                else
                {
                    sqlstr += " ,EATTRIBUTE9=null ";
                }
                // Uses the same rule as the other submit methods: the arrival date is written only
                // while the row is new.
                if (item.IsNew == "0")
                {
                    if (!string.IsNullOrWhiteSpace(item.ArriveDate)) sqlstr += ",ArriveDate=" + AddParameter(paramList, item.ArriveDate) + ",ArriveUser=" + AddParameter(paramList, username) + ",MTIME=getdate() ";
                }
                sqlstr += " where ID=" + AddParameter(paramList, item.ID) + " and WorkPoint=" + AddParameter(paramList, item.WorkPoint);
                sqlstr += " \r\n";

            }

            #region 推送ERP交货日期
            string ERPConnectStr = "";
            string sqlstrERP = "";
            // Only whether this result is blank matters here. Its value is not used in the ERP
            // statement.
            string datakey = SqlHelper.GetSHDZDSHItemsDetails("SYS_POMaintenance", "");
            if (!string.IsNullOrWhiteSpace(datakey))
            {
                foreach (ICSPO_PoMain item in entityArr)
                {
                    // The connection string named U8connstr is read again on each pass. It holds
                    // the same value for every row.
                    ERPConnectStr = System.Configuration.ConfigurationManager.ConnectionStrings["U8connstr"].ConnectionString;

                    // This is a new list for each row, so each ERP statement numbers its own
                    // placeholders from @p0: delivery date @p0, order code @p1, row number @p2.
                    List<SqlParameter> erpParams = new List<SqlParameter>();
                    // Sets cDefine33 on the detail rows whose header cPOID equals POCode and whose
                    // ivouchrowno equals PORow. The WHERE on b turns the left join into a
                    // match-only update.
                    sqlstrERP = string.Format(@"update b
                                set b.cDefine33={0}
                                from dbo.PO_Pomain a left join dbo.po_podetails b on a.POID=b.POID
                                where a.cPOID={1} and b.ivouchrowno={2}", AddParameter(erpParams, item.DeliveryDate), AddParameter(erpParams, item.POCode), AddParameter(erpParams, item.PORow));
                    sqlstrERP += "\r\n";

                    // Runs at once for each row, before the local batch is executed.
                    SqlHelper.ExecuteNonQuery(ERPConnectStr, sqlstrERP, erpParams.ToArray());
                }
            }


            #endregion
            // Runs the local batch last and returns the affected-row count from the helper.
            return SqlHelper.CmdExecuteNonQueryLi(sqlstr, paramList.ToArray());
        }

        public int SubmitFormByBatch(string POCodeRow, string ArriveDate)
        {
            string sqlstr = string.Empty;
            string username = OperatorProvider.Provider.GetCurrent().UserCode;
            var paramList = new List<SqlParameter>();

            // The date and user are added before the list, so the list's placeholders start at
            // @p2.
            sqlstr += " update LANTAVIAPurchaseOrder set  ArriveDate=" + AddParameter(paramList, ArriveDate) + " ,DeliveryUser=" + AddParameter(paramList, username) + " where PoCode+Sequence in(" + AddParameterList(paramList, POCodeRow) + ")";
            return SqlHelper.CmdExecuteNonQueryLi(sqlstr, paramList.ToArray());
        }

        /// <summary>
        /// Builds the same statement against LANTAVIAPurchaseOrder as SubmitFormByBatch, with the
        /// same parameter order.
        /// </summary>
        public int SubmitFormByBatchWeiWai(string POCodeRow, string ArriveDate)
        {
            string sqlstr = string.Empty;
            string username = OperatorProvider.Provider.GetCurrent().UserCode;
            var paramList = new List<SqlParameter>();

            sqlstr += " update LANTAVIAPurchaseOrder set  ArriveDate=" + AddParameter(paramList, ArriveDate) + " ,DeliveryUser=" + AddParameter(paramList, username) + " where PoCode+Sequence in(" + AddParameterList(paramList, POCodeRow) + ")";
            return SqlHelper.CmdExecuteNonQueryLi(sqlstr, paramList.ToArray());
        }

        /// <summary>
        /// Saves dates for outsourcing rows in LANTAVIAOutsourcingOrder. It uses the same
        /// dictionary switch and ERP post as SubmitPoMaintenance. If the ERP reports "FALSE", the
        /// message is returned as-is, without a prefix, and no local UPDATE runs. Other errors are
        /// caught and returned as their messages.
        /// </summary>
        public string SubmitFormWeiWai(string queryJson)
        {
            string msg = "";
            var paramList = new List<SqlParameter>();

            // Parsing happens outside the try block, so malformed JSON throws to the caller.
            ICSPO_PoMain[] entityArr = JsonConvert.DeserializeObject<ICSPO_PoMain[]>(queryJson);
            string sqlstr = string.Empty;
            string username = OperatorProvider.Provider.GetCurrent().UserCode;

            #region 推送ERP交货日期
            string actionIndex = "";
            string datakey = "";
            string param = "";
            try
            {
                string sqlstr1 = @"SELECT a.F_ItemName,a.F_Define1,a.F_Define2 FROM Sys_SRM_ItemsDetail a 
                           LEFT JOIN Sys_SRM_Items b ON a.F_ItemId = b.F_Id
                            WHERE b.F_EnCode = 'SYS_POMaintenance'  and a.F_EnabledMark='1'";
                DataTable dtBigClassify = SqlHelper.GetDataTableBySql(sqlstr1);
                if (dtBigClassify.Rows.Count > 0)
                {
                    actionIndex = dtBigClassify.Rows[0]["F_ItemName"].ToString();
                    datakey = dtBigClassify.Rows[0]["F_Define1"].ToString();
                    param = dtBigClassify.Rows[0]["F_Define2"].ToString();
                }

                List<Dictionary<string, object>> actionParamsList = new List<Dictionary<string, object>>();
                if (!string.IsNullOrWhiteSpace(actionIndex))//判断是否推送
                {
                    foreach (ICSPO_PoMain item in entityArr)
                    {
                        Dictionary<string, object> json1 = new Dictionary<string, object>();
                        json1["WorkPoint"] = item.WorkPoint;
                        json1["Code"] = item.POCode;
                        json1["Sequence"] = item.PORow;
                        json1["Delivery1Name"] = datakey;
                        json1["Delivery1Value"] = item.ArriveDate;
                        json1["Delivery2Name"] = param;
                        json1["Delivery2Value"] = item.DeliveryDate;
                        actionParamsList.Add(json1);
                    }
                    //调用数据接口
                    string jsonData = JsonConvert.SerializeObject(actionParamsList);
                    string urlAPI = System.Configuration.ConfigurationManager.ConnectionStrings["ERPAPIURL"].ConnectionString + "CDEFIND/UPDATE";
                    string backdata = HttpPost(urlAPI, jsonData);
                    JObject jsonbak = (JObject)JsonConvert.DeserializeObject(backdata);
                    string message = jsonbak["Message"].ToString();
                    string success = jsonbak["Success"].ToString();
                    if (success.ToUpper() == "FALSE")
                    {
                       // Setting msg instead of throwing still skips the local update, because
                       // that update sits in the else branch.
                       msg= message;
                    }
                    else
                    {

                        foreach (ICSPO_PoMain item in entityArr)
                        {
                            // Each row gets its own UPDATE on the outsourcing table, keyed by ID
                            // and WorkPoint like the purchase order version.
                            sqlstr += " update LANTAVIAOutsourcingOrder set ";
                            if (!string.IsNullOrWhiteSpace(item.DeliveryDate))
                            {
                                sqlstr += "DeliveryDate=" + AddParameter(paramList, item.DeliveryDate) + " ,DeliveryUser=" + AddParameter(paramList, username);
                            }
                            else
                            {
                                sqlstr += " DeliveryDate=null ";
                            }
                            // The arrival date is written only for rows still marked new, as in
                            // the purchase order submit.
                            if (item.IsNew == "0")
                            {
                                if (!string.IsNullOrWhiteSpace(item.ArriveDate)) sqlstr += ",ArriveDate=" + AddParameter(paramList, item.ArriveDate) + ",ArriveUser=" + AddParameter(paramList, username) + ",MTIME=getdate() ";
                            }
                            sqlstr += " where ID=" + AddParameter(paramList, item.ID) + " and WorkPoint=" + AddParameter(paramList, item.WorkPoint);
                            sqlstr += " \r\n";
                        }
                        SqlHelper.CmdExecuteNonQueryLi(sqlstr, paramList.ToArray());
                    }
                }
                else
                {
                    // The local-only path, used when no enabled dictionary entry names an action.
                    foreach (ICSPO_PoMain item in entityArr)
                    {
                        sqlstr += " update LANTAVIAOutsourcingOrder set ";
                        if (!string.IsNullOrWhiteSpace(item.DeliveryDate))
                        {
                            sqlstr += "DeliveryDate=" + AddParameter(paramList, item.DeliveryDate) + " ,DeliveryUser=" + AddParameter(paramList, username);
                        }
                        else
                        {
                            sqlstr += " DeliveryDate=null ";
                        }
                        if (item.IsNew == "0")
                        {
                            if (!string.IsNullOrWhiteSpace(item.ArriveDate)) sqlstr += ",ArriveDate=" + AddParameter(paramList, item.ArriveDate) + ",ArriveUser=" + AddParameter(paramList, username) + ",MTIME=getdate() ";
                        }
                        sqlstr += " where ID=" + AddParameter(paramList, item.ID) + " and WorkPoint=" + AddParameter(paramList, item.WorkPoint);
                        sqlstr += " \r\n";
                    }
                    SqlHelper.CmdExecuteNonQueryLi(sqlstr, paramList.ToArray());
                }
            }
            catch (Exception e)
            {
                msg = e.Message;
            }
            #endregion
            return msg;
        }

        /// <summary>
        /// Saves outsourcing dates together with EATTRIBUTE29 and EATTRIBUTE30. It follows the same
        /// ERP gate as SubmitFormWeiWai: a "FALSE" reply becomes the returned message. Each row's
        /// SET list is first built in rowSql, with a leading character that is cut off before the
        /// UPDATE is added to the batch.
        /// </summary>
        public string MoreSubmitFormWeiWai(string queryJson)
        {
            string msg = "";
            var paramList = new List<SqlParameter>();

            ICSPO_PoMain[] entityArr = JsonConvert.DeserializeObject<ICSPO_PoMain[]>(queryJson);
            string sqlstr = string.Empty;
            string username = OperatorProvider.Provider.GetCurrent().UserCode;

            #region 推送ERP交货日期
            string actionIndex = "";
            string datakey = "";
            string param = "";
            try
            {
                string sqlstr1 = @"SELECT a.F_ItemName,a.F_Define1,a.F_Define2 FROM Sys_SRM_ItemsDetail a 
                           LEFT JOIN Sys_SRM_Items b ON a.F_ItemId = b.F_Id
                            WHERE b.F_EnCode = 'SYS_POMaintenance'  and a.F_EnabledMark='1'";
                DataTable dtBigClassify = SqlHelper.GetDataTableBySql(sqlstr1);
                if (dtBigClassify.Rows.Count > 0)
                {
                    actionIndex = dtBigClassify.Rows[0]["F_ItemName"].ToString();
                    datakey = dtBigClassify.Rows[0]["F_Define1"].ToString();
                    param = dtBigClassify.Rows[0]["F_Define2"].ToString();
                }

                List<Dictionary<string, object>> actionParamsList = new List<Dictionary<string, object>>();
                if (!string.IsNullOrWhiteSpace(actionIndex))//判断是否推送
                {
                    foreach (ICSPO_PoMain item in entityArr)
                    {
                        Dictionary<string, object> json1 = new Dictionary<string, object>();
                        json1["WorkPoint"] = item.WorkPoint;
                        json1["Code"] = item.POCode;
                        json1["Sequence"] = item.PORow;
                        json1["Delivery1Name"] = datakey;
                        json1["Delivery1Value"] = item.ArriveDate;
                        json1["Delivery2Name"] = param;
                        json1["Delivery2Value"] = item.DeliveryDate;
                        actionParamsList.Add(json1);
                    }
                    //调用数据接口
                    string jsonData = JsonConvert.SerializeObject(actionParamsList);
                    string urlAPI = System.Configuration.ConfigurationManager.ConnectionStrings["ERPAPIURL"].ConnectionString + "CDEFIND/UPDATE";
                    string backdata = HttpPost(urlAPI, jsonData);
                    JObject jsonbak = (JObject)JsonConvert.DeserializeObject(backdata);
                    string message = jsonbak["Message"].ToString();
                    string success = jsonbak["Success"].ToString();
                    if (success.ToUpper() == "FALSE")
                    {
                        msg = message;
                    }
                    else
                    {

                        foreach (ICSPO_PoMain item in entityArr)
                        {
                            // rowSql holds only this row's SET and WHERE text. Every AddParameter
                            // call still goes to the shared list, so the numbering carries on
                            // across rows.
                            string rowSql = string.Empty;
                            if (!string.IsNullOrWhiteSpace(item.DeliveryDate))
                            {
                                // The leading comma is there only to be removed by Substring(1)
                                // below, which leaves "DeliveryDate=@pN ..." at the start of the
                                // SET list.
                                rowSql += ",DeliveryDate=" + AddParameter(paramList, item.DeliveryDate) + " ,DeliveryUser=" + AddParameter(paramList, username);
                            }
                            else
                            {
                                // With no delivery date the text starts with a space instead, and
                                // Substring(1) removes that space, leaving "DeliveryDate=null ".
                                rowSql += " DeliveryDate=null ";
                            }
                            if (item.IsNew == "0")
                            {
                                if (!string.IsNullOrWhiteSpace(item.ArriveDate)) rowSql += ",ArriveDate=" + AddParameter(paramList, item.ArriveDate) + ",ArriveUser=" + AddParameter(paramList, username) + ",MTIME=getdate() ";
                            }
                            // Both attributes are written for every row, and null values are
                            // stored as empty strings.
                            rowSql += " ,EATTRIBUTE29=" + AddParameter(paramList, item.EATTRIBUTE29) + ",EATTRIBUTE30=" + AddParameter(paramList, item.EATTRIBUTE30) + " ";
                            rowSql += " where ID=" + AddParameter(paramList, item.ID) + " and WorkPoint=" + AddParameter(paramList, item.WorkPoint);
                            rowSql += " \r\n";
                            // Substring(1) drops the first character, either the comma or the
                            // space. Either way the SET list begins directly with DeliveryDate.
                            sqlstr += "update LANTAVIAOutsourcingOrder set " + (rowSql.Substring(1));
                        }
                        SqlHelper.CmdExecuteNonQueryLi(sqlstr, paramList.ToArray());
                    }
                }
                else
                {
                    foreach (ICSPO_PoMain item in entityArr)
                    {
                        string rowSql = string.Empty;
                        if (!string.IsNullOrWhiteSpace(item.DeliveryDate))
                        {
                            // Same leading-comma pattern as the success branch, trimmed below in
                            // the same way.
                            rowSql += ",DeliveryDate=" + AddParameter(paramList, item.DeliveryDate) + " ,DeliveryUser=" + AddParameter(paramList, username);
                        }
                        else
                        {
                            rowSql += " DeliveryDate=null ";
                        }
                        if (item.IsNew == "0")
                        {
                            if (!string.IsNullOrWhiteSpace(item.ArriveDate)) rowSql += ",ArriveDate=" + AddParameter(paramList, item.ArriveDate) + ",ArriveUser=" + AddParameter(paramList, username) + ",MTIME=getdate() ";
                        }
                        rowSql += " ,EATTRIBUTE29=" + AddParameter(paramList, item.EATTRIBUTE29) + ",EATTRIBUTE30=" + AddParameter(paramList, item.EATTRIBUTE30) + " ";
                        rowSql += " where ID=" + AddParameter(paramList, item.ID) + " and WorkPoint=" + AddParameter(paramList, item.WorkPoint);
                        rowSql += " \r\n";
                        // Builds the statement the same way as the success branch, without an ERP
                        // call first.
                        sqlstr += "update LANTAVIAOutsourcingOrder set " + (rowSql.Substring(1));
                    }
                    SqlHelper.CmdExecuteNonQueryLi(sqlstr, paramList.ToArray());
                }
            }
            catch (Exception e)
            {
                msg = e.Message;
            }
            #endregion
            return msg;
        }

        /// <summary>
        /// Sends body as UTF-8 JSON in a blocking POST and returns the whole reply as a UTF-8
        /// string. A WebException, which GetResponse also raises for error status codes, is
        /// rethrown as a plain Exception that keeps only its message.
        /// </summary>
        public static string HttpPost(string url, string body)
        {
            try
            {
                Encoding encoding = Encoding.UTF8;
                // The body is encoded once. These bytes are used both to set the length and as the
                // stream content.
                byte[] data = encoding.GetBytes(body);
                System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                req.Method = "POST";
                req.Accept = "application/json, text/javascript, */*";
                req.ContentType = "application/json; charset=utf-8";
                // The length is a byte count, not a character count. In UTF-8 a non-ASCII
                // character takes two to four bytes, so body.Length would understate it.
                req.ContentLength = data.Length;
                req.GetRequestStream().Write(data, 0, data.Length);
                // GetResponse throws WebException for error status codes, so the code below runs
                // only for a successful reply.
                System.Net.HttpWebResponse resp = (System.Net.HttpWebResponse)req.GetResponse();
                using (StreamReader sr = new StreamReader(resp.GetResponseStream(), encoding))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (System.Net.WebException e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Stores FileName in EATTRIBUTE3 of every row with this POCode and Sequence, and returns
        /// the affected count. WorkPoint is not part of the match, so the same code at several work
        /// points is updated together. Exceptions are rethrown keeping only their message.
        /// </summary>
        public int UpLoadFile(string pocode, string sequence, string FileName)
        {
            try
            {
                string UploadFileRow = "";
                List<SqlParameter> paramList = new List<SqlParameter>();
                // Bound in order: the file name is @p0, the order code @p1 and the sequence @p2.
                UploadFileRow += string.Format(@"update LANTAVIAPurchaseOrder set EATTRIBUTE3={0}
                                   where POCode={1} and Sequence={2}", AddParameter(paramList, FileName), AddParameter(paramList, pocode), AddParameter(paramList, sequence));
                UploadFileRow += "\r\n";

                return SqlHelper.CmdExecuteNonQueryLi(UploadFileRow, paramList.ToArray());
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Lists the attachment names kept in EATTRIBUTE2 for one POCode and Sequence. The names
        /// are semicolon-separated, and each one becomes its own row.
        /// </summary>
        public DataTable GetFileInfo(string POCode, string Sequence, ref Pagination jqgridparam)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // LEFT(..., LEN-1) drops the final separator, so "a;b;" becomes "a;b". That becomes
            // XML <n>a</n><n>b</n>, and CROSS APPLY over the nodes gives one row each for a and b,
            // cut to 100 characters. An empty EATTRIBUTE2 gives LEFT a length of -1, which SQL
            // Server rejects. A name containing an XML-special character breaks the CONVERT.
            string sqlstr = string.Format((@"	 select ID, LEFT(EATTRIBUTE2, LEN(EATTRIBUTE2) - 1) as Code 
 into #sample
 from LANTAVIAPurchaseOrder where POCode={0} and Sequence={1}
                            SELECT ID,b.v as FileName FROM (
                               SELECT ID,CONVERT(XML,'<n>'+REPLACE(Code,';','</n><n>')+'</n>') as x FROM #sample
                            ) a CROSS APPLY(SELECT k.n.value('.','varchar(100)') v FROM a.x.nodes('n') k(n)) b
                            select * from #sample
                            DROP table #sample  "), AddParameter(paramList, POCode), AddParameter(paramList, Sequence));

           
            // The batch returns several result sets and then drops the temporary table. Only the
            // DataTable built by the helper is returned.
            DataTable dt = SqlHelper.GetDataTableBySql(sqlstr, paramList.ToArray());
            return dt;
        }

        /// <summary>
        /// Removes semicolon-separated attachment names, first from disk under path and then from
        /// EATTRIBUTE2 of the matching POCode and Sequence. It returns an empty string when the
        /// update touches at least one row, and a failure text otherwise.
        /// </summary>
        public string DeleteFileByCode(string keyValue, string POCode, string Sequence, string path)
        {
            string returnInfo = string.Empty;
            string strSql2 = string.Empty;
            List<SqlParameter> paramList = new List<SqlParameter>();
            // Each piece of keyValue is handled as one file name.
            string[] Filename = keyValue.Split(';');
            for (int i = 0; i < Filename.Length; i++)
            {
                //先删除物理文件
                string deletefile = path + "//" + Filename[i].ToString();
                // Each file is deleted from disk before any database change. File.Delete does
                // nothing for a file that is not there, but throws for a bad directory or a locked
                // file, and that exception reaches the caller.
                File.Delete(deletefile);
                // The trailing semicolon is added so that REPLACE removes the name with its
                // separator. For example, removing b from "a;b;" leaves "a;". REPLACE removes
                // every match, so a longer name that ends with the same text is cut as well.
                string names = Filename[i].ToString() + ";";
                strSql2 += @"UPDATE LANTAVIAPurchaseOrder

                        SET EATTRIBUTE2 = REPLACE(EATTRIBUTE2, {0}, '')

                        WHERE  POCode={1} and Sequence={2}";
                strSql2 = string.Format(strSql2, AddParameter(paramList, names), AddParameter(paramList, POCode), AddParameter(paramList, Sequence));
            }

            // A count of zero means no row matched, and this is reported as a failure text, not as
            // an exception.
            if (SqlHelper.CmdExecuteNonQueryLi(strSql2, paramList.ToArray()) > 0)
            {
                returnInfo = "";
            }
            else
            {
                returnInfo = "删除失败!";
            }
            return returnInfo;
        }

        private static string AddParameter(IList parameters, object value)
        {
            string name = "@p" + parameters.Count;
            // The value's type is left to SqlParameter to work out from the object passed in.
            parameters.Add(new SqlParameter(name, value ?? ""));
            return name;
        }

        private static string AddParameterList(IList parameters, string values)
        {
            List<string> names = new List<string>();
            foreach (string value in (values ?? "").TrimEnd(',').Split(','))
            {
                // Spaces are trimmed before quotes. A value like " 'Y'" therefore loses the space
                // first, then both quotes, and becomes Y.
                names.Add(AddParameter(parameters, value.Trim().Trim('\'')));
            }
            return string.Join(",", names);
        }

    }
}
