/*
 * Serves the purchase-order and outsourcing-order release screens: paged header and line queries,
 * release and cancel updates, vendor and warehouse notification mail, exports with Chinese column
 * captions, and a check of how far an order has progressed. The list methods start from a fixed
 * SELECT, add a parameterized LIKE clause for each non-blank key of a JSON filter, add the current
 * operator's work-point and vendor limits, and then choose between two paging helpers based on the
 * organize id and the role. Release and cancel methods expand comma-separated code and work-point
 * lists into numbered parameters through AddListParameters before running one UPDATE. Release then
 * mails recipients when the MailOpen setting is "true".
 */
using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Data.Utility;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using AlviZo.Domain._04_ViewModel.APP;

using System.Configuration;
using System.Data.Common;
using LANTAVIASoft.SendMail;

namespace AlviZo.Application
{
    /// <summary>
    /// Inherits Repository() from RepositoryFactory&lt;ICSPO_PoMain&gt;, which the paged queries
    /// use. The updates, exports and mail lookups go through the static SqlHelper instead. The
    /// class holds no fields, so every call reads the operator, the settings and the data afresh.
    /// </summary>
    public class POReleaseApp : RepositoryFactory<ICSPO_PoMain>
    {
        #region 语句
public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {
            string Organize = "";
            DataTable dt = new DataTable();
            // Every filter key below is read from this object with ToString(), and only a
            // non-blank value adds a clause. Sending a key with an empty string is how the caller
            // leaves that filter off.
            JObject parJo = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();

            // The extension attribute columns for alias a come back as text that is spliced into
            // the SELECT list right after a comma. The trailing comma is trimmed so the list ends
            // on a column name before FROM.
            var coluum = SqlHelper.GetEATTRIBUTE("LANTAVIAPurchaseOrder", "a").TrimEnd(',');        //采购订单
            // DISTINCT over the header columns collapses an order's line rows into one row per
            // header, and POCode is also exposed as ID for the grid key. Only ReleaseState '1'
            // shows as 已发布, so both '0' and the '2' written by the cancel methods display as 未发布.
            // Rows with Status '3' are always excluded. WHERE 1=1 lets every later clause start
            // with "and". The inventory join f is used by the InvName filter.
            StringBuilder strSql = new StringBuilder(@"SELECT DISTINCT POCode as ID, POCode,CONVERT(NVARCHAR(15),CreateDateTime,23) AS CreateDateTime,
                           a.VenCode, CreatePerson,a.WorkPoint,c.VenName,case when ReleaseState='1' then '已发布' else '未发布' end as ReleaseState
                           ,case when ReleaseState='1' then '已发布' else '未发布' end as ReleaseStateBlock,d.ProjectCode,e.F_RealName as PersonCode
                           ,"+ coluum + @" FROM dbo.LANTAVIAPurchaseOrder a
                           left join Sys_WorkPoint b on a.WorkPoint=b.WorkPointCode 
						   left join LANTAVIAVendor c on a.VenCode=c.VenCode and a.WorkPoint=c.WorkPoint 
						   LEFT JOIN dbo.LANTAVIAExtension d ON a.ExtensionID=d.ID AND a.WorkPoint=d.WorkPoint
                           LEFT JOIN dbo.Sys_SRM_User e ON a.PersonCode=e.F_Account AND a.WorkPoint=e.F_Location
                           LEFT JOIN dbo.LANTAVIAInventory f ON a.InvCode=f.InvCode AND a.WorkPoint=f.WorkPoint
                           WHERE 1=1 and Status<>'3'");

            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                // Each text filter wraps the value in % for a contains match, so ExtensionID "12"
                // matches any ExtensionID with "12" anywhere in it. The value is bound as a
                // parameter, so only LIKE wildcards typed by the user, such as % or _, widen the
                // match.
                if (!string.IsNullOrWhiteSpace(parJo["ExtensionID"].ToString()))
                {
                    strSql.Append(" and ExtensionID like @ExtensionID ");
                    parameter.Add(new SqlParameter("@ExtensionID", "%" + parJo["ExtensionID"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["POCode"].ToString()))
                {
                    strSql.Append(" and POCode like @POCode ");
                    parameter.Add(new SqlParameter("@POCode", "%" + parJo["POCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["BeginDate"].ToString()))
                {
                    // Both sides are compared as text. Style 23 turns CreateDateTime into
                    // yyyy-mm-dd, so a BeginDate in the same shape orders correctly by string
                    // comparison. Because the time of day is dropped, an EndDate equal to a row's
                    // day still includes that row.
                    strSql.Append(" and CONVERT(NVARCHAR(20), CreateDateTime,23) >=@BeginDate ");
                    parameter.Add(new SqlParameter("@BeginDate", parJo["BeginDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(parJo["EndDate"].ToString()))
                {
                    strSql.Append(" and CONVERT(NVARCHAR(20), CreateDateTime,23) <=@EndDate");
                    parameter.Add(new SqlParameter("@EndDate", parJo["EndDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(parJo["VenCode"].ToString()))
                {
                    strSql.Append(" and a.VenCode like @VenCode ");
                    parameter.Add(new SqlParameter("@VenCode", "%" + parJo["VenCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["VenName"].ToString()))
                {
                    strSql.Append(" and c.VenName like @VenName");
                    parameter.Add(new SqlParameter("@VenName", "%" + parJo["VenName"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["CreatePerson"].ToString()))
                {
                    strSql.Append(" and CreatePerson like @CreatePerson");
                    parameter.Add(new SqlParameter("@CreatePerson", "%" + parJo["CreatePerson"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["EATTRIBUTE12"].ToString()))
                {
                    strSql.Append(" and a.EATTRIBUTE12 like @EATTRIBUTE12");
                    parameter.Add(new SqlParameter("@EATTRIBUTE12", "%" + parJo["EATTRIBUTE12"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["InvCode"].ToString()))
                {
                    strSql.Append(" and a.InvCode like @InvCode");
                    parameter.Add(new SqlParameter("@InvCode", "%" + parJo["InvCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["InvName"].ToString()))
                {
                    strSql.Append(" and f.InvName like @InvName");
                    parameter.Add(new SqlParameter("@InvName", "%" + parJo["InvName"].ToString() + "%"));
                }
                // Only "0", "1" and "2" add a clause, and each appends a fixed literal instead of
                // a parameter. Any other value leaves the release state unfiltered.
                if (!string.IsNullOrWhiteSpace(parJo["ReleaseState"].ToString()))
                {
                    var id = parJo["ReleaseState"].ToString();
                    if (id == "1")
                        strSql = strSql.Append(" and ReleaseState = '1'");
                    else if (id == "0")
                        strSql = strSql.Append(" and ReleaseState = '0'");
                    else if (id == "2")
                        strSql = strSql.Append(" and ReleaseState = '2'");

                }
                // "1" keeps orders whose STATUS is not 关闭, and "2" keeps only 关闭. isnull turns a
                // NULL STATUS into '' first, so NULL rows count as not closed and appear under
                // "1". Other values add nothing.
                if (!string.IsNullOrWhiteSpace(parJo["U8Status"].ToString()))
                {
                    var id = parJo["U8Status"].ToString();
                    if (id == "1")
                        strSql = strSql.Append(" and isnull(STATUS,'')<>'关闭'");
                    else if (id == "2")
                        strSql = strSql.Append(" and isnull(STATUS,'')='关闭'");

                }
                // The operator's Location list has its trailing comma trimmed and is inserted into
                // IN (...) as raw SQL text, so its items must already be valid SQL literals. The
                // user code "admin" skips this limit and sees every work point.
                var Location = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
                if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
                {
                    strSql = strSql.Append(" AND a.WorkPoint in (" + Location + ")");

                }


                // Organize is set only inside this branch. A blank queryJson leaves it empty, and
                // the query then always goes to the plain pager below.
                Organize = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            }
            //  SqlHelper.Organize_F_ParentId 根据登录用户id获取当前部门或它的上级部门  查找部门id
            if (!string.IsNullOrWhiteSpace(Organize) && Organize != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
                // The organize-scoped pager receives the same SQL twice plus the organize id. It
                // is chosen only when the id is non-blank, is not "0", and the operator's role is
                // not Vendor, so vendor logins always use the plain pager.
                return SqlHelper.FindTablePageBySql_OtherTemp(strSql.ToString(), strSql.ToString(), Organize, parameter.ToArray(), ref jqgridparam);
            }
            else
            {
                // Plain paging through the repository: the built SQL and its parameters run as
                // they are, with no organize restriction beyond the clauses appended above.
                return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
            }

        }




        /// <summary>
        /// 采购订单列表 (BB的)
        /// </summary>
        /// <returns></returns>
        public DataTable GetGridJsonByBB(string queryJson, ref Pagination jqgridparam)
        {
            string Organize = "";
            DataTable dt = new DataTable();
            JObject parJo = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();

          
            // Returns the same header list as GetGridJson, with the same filters, work-point limit
            // and pager choice. The SELECT carries no extension attribute columns, so
            // GetEATTRIBUTE is not called here.
            StringBuilder strSql = new StringBuilder(@"SELECT DISTINCT POCode as ID, POCode,CONVERT(NVARCHAR(15),CreateDateTime,23) AS CreateDateTime,
                           a.VenCode, CreatePerson,a.WorkPoint,c.VenName,case when ReleaseState='1' then '已发布' else '未发布' end as ReleaseState
                           ,case when ReleaseState='1' then '已发布' else '未发布' end as ReleaseStateBlock,d.ProjectCode,e.F_RealName as PersonCode
                           
         FROM dbo.LANTAVIAPurchaseOrder a
                           left join Sys_WorkPoint b on a.WorkPoint=b.WorkPointCode 
						   left join LANTAVIAVendor c on a.VenCode=c.VenCode and a.WorkPoint=c.WorkPoint 
						   LEFT JOIN dbo.LANTAVIAExtension d ON a.ExtensionID=d.ID AND a.WorkPoint=d.WorkPoint
                           LEFT JOIN dbo.Sys_SRM_User e ON a.PersonCode=e.F_Account AND a.WorkPoint=e.F_Location
                           LEFT JOIN dbo.LANTAVIAInventory f ON a.InvCode=f.InvCode AND a.WorkPoint=f.WorkPoint
                           WHERE 1=1 and Status<>'3'");

            // The filter keys match GetGridJson exactly. This includes EATTRIBUTE12 on alias a,
            // which the WHERE clause can use even though the attribute columns are not selected.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(parJo["ExtensionID"].ToString()))
                {
                    strSql.Append(" and ExtensionID like @ExtensionID ");
                    parameter.Add(new SqlParameter("@ExtensionID", "%" + parJo["ExtensionID"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["POCode"].ToString()))
                {
                    strSql.Append(" and POCode like @POCode ");
                    parameter.Add(new SqlParameter("@POCode", "%" + parJo["POCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["BeginDate"].ToString()))
                {
                    strSql.Append(" and CONVERT(NVARCHAR(20), CreateDateTime,23) >=@BeginDate ");
                    parameter.Add(new SqlParameter("@BeginDate", parJo["BeginDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(parJo["EndDate"].ToString()))
                {
                    strSql.Append(" and CONVERT(NVARCHAR(20), CreateDateTime,23) <=@EndDate");
                    parameter.Add(new SqlParameter("@EndDate", parJo["EndDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(parJo["VenCode"].ToString()))
                {
                    strSql.Append(" and a.VenCode like @VenCode ");
                    parameter.Add(new SqlParameter("@VenCode", "%" + parJo["VenCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["VenName"].ToString()))
                {
                    strSql.Append(" and c.VenName like @VenName");
                    parameter.Add(new SqlParameter("@VenName", "%" + parJo["VenName"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["CreatePerson"].ToString()))
                {
                    strSql.Append(" and CreatePerson like @CreatePerson");
                    parameter.Add(new SqlParameter("@CreatePerson", "%" + parJo["CreatePerson"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["EATTRIBUTE12"].ToString()))
                {
                    strSql.Append(" and a.EATTRIBUTE12 like @EATTRIBUTE12");
                    parameter.Add(new SqlParameter("@EATTRIBUTE12", "%" + parJo["EATTRIBUTE12"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["InvCode"].ToString()))
                {
                    strSql.Append(" and a.InvCode like @InvCode");
                    parameter.Add(new SqlParameter("@InvCode", "%" + parJo["InvCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["InvName"].ToString()))
                {
                    strSql.Append(" and f.InvName like @InvName");
                    parameter.Add(new SqlParameter("@InvName", "%" + parJo["InvName"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["ReleaseState"].ToString()))
                {
                    var id = parJo["ReleaseState"].ToString();
                    if (id == "1")
                        strSql = strSql.Append(" and ReleaseState = '1'");
                    else if (id == "0")
                        strSql = strSql.Append(" and ReleaseState = '0'");
                    else if (id == "2")
                        strSql = strSql.Append(" and ReleaseState = '2'");

                }
                if (!string.IsNullOrWhiteSpace(parJo["U8Status"].ToString()))
                {
                    var id = parJo["U8Status"].ToString();
                    if (id == "1")
                        strSql = strSql.Append(" and isnull(STATUS,'')<>'关闭'");
                    else if (id == "2")
                        strSql = strSql.Append(" and isnull(STATUS,'')='关闭'");

                }
                var Location = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
                if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
                {
                    strSql = strSql.Append(" AND a.WorkPoint in (" + Location + ")");

                }


                // As in GetGridJson, the organize id is looked up only when queryJson is
                // non-blank.
                Organize = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            }
            //  SqlHelper.Organize_F_ParentId 根据登录用户id获取当前部门或它的上级部门  查找部门id
            if (!string.IsNullOrWhiteSpace(Organize) && Organize != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
                return SqlHelper.FindTablePageBySql_OtherTemp(strSql.ToString(), strSql.ToString(), Organize, parameter.ToArray(), ref jqgridparam);
            }
            else
            {
                return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
            }

        }
        /// <summary>
        /// 委外采购订单列表
        /// </summary>
        /// <returns></returns>
        public DataTable GetGridJsonWeiWai(string queryJson, ref Pagination jqgridparam)
        {
            // Returns the outsourcing-order header list. It mirrors GetGridJson over
            // LANTAVIAOutsourcingOrder keyed by OOCode, and the attribute columns from
            // GetEATTRIBUTE are spliced in after PersonCode.
            string Organize = "";
            DataTable dt = new DataTable();
            JObject parJo = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();

            var coluum = SqlHelper.GetEATTRIBUTE("LANTAVIAPurchaseOrder", "a").TrimEnd(',');        //采购订单
            // ExtensionID is returned as stored instead of a ProjectCode from the extension join,
            // and OOCode doubles as the grid ID. Status '3' rows are excluded as in the
            // purchase-order list.
            StringBuilder strSql = new StringBuilder(@"	SELECT DISTINCT OOCode as ID, OOCode,CONVERT(NVARCHAR(15),CreateDateTime,23) AS CreateDateTime,
                                ExtensionID,a.VenCode, CreatePerson,a.WorkPoint,c.VenName,case when ReleaseState='1' then '已发布' else '未发布' end as ReleaseState
                                ,case when ReleaseState='1' then '已发布' else '未发布' end as ReleaseStateBlock,e.F_RealName as PersonCode ," + coluum + @"
                                FROM dbo.LANTAVIAOutsourcingOrder a
                                left join Sys_WorkPoint b on a.WorkPoint=b.WorkPointCode 
						        left join LANTAVIAVendor c on a.VenCode=c.VenCode and a.WorkPoint=c.WorkPoint
								LEFT JOIN dbo.LANTAVIAExtension d ON a.ExtensionID=d.ID AND a.WorkPoint=d.WorkPoint
                                LEFT JOIN dbo.Sys_SRM_User e ON a.PersonCode=e.F_Account AND a.WorkPoint=e.F_Location
                                LEFT JOIN dbo.LANTAVIAInventory f ON a.InvCode=f.InvCode AND a.WorkPoint=f.WorkPoint
                                WHERE 1=1 and Status<>'3'");

            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(parJo["ExtensionID"].ToString()))
                {
                    strSql.Append(" and ExtensionID like @ExtensionID ");
                    parameter.Add(new SqlParameter("@ExtensionID", "%" + parJo["ExtensionID"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["POCode"].ToString()))
                {
                    // The filter key is named POCode, the same name the purchase-order lists use,
                    // and here it is matched against OOCode.
                    strSql.Append(" and OOCode like @POCode ");
                    parameter.Add(new SqlParameter("@POCode", "%" + parJo["POCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["BeginDate"].ToString()))
                {
                    strSql.Append(" and CONVERT(NVARCHAR(20), CreateDateTime,23) >=@BeginDate ");
                    parameter.Add(new SqlParameter("@BeginDate", parJo["BeginDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(parJo["EndDate"].ToString()))
                {
                    strSql.Append(" and CONVERT(NVARCHAR(20), CreateDateTime,23) <=@EndDate");
                    parameter.Add(new SqlParameter("@EndDate", parJo["EndDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(parJo["VenCode"].ToString()))
                {
                    strSql.Append(" and a.VenCode like @VenCode ");
                    parameter.Add(new SqlParameter("@VenCode", "%" + parJo["VenCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["VenName"].ToString()))
                {
                    strSql.Append(" and c.VenName like @VenName");
                    parameter.Add(new SqlParameter("@VenName", "%" + parJo["VenName"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["CreatePerson"].ToString()))
                {
                    strSql.Append(" and CreatePerson like @CreatePerson");
                    parameter.Add(new SqlParameter("@CreatePerson", "%" + parJo["CreatePerson"].ToString() + "%"));
                }

                // There is no EATTRIBUTE12 filter for outsourcing orders. The InvCode and InvName
                // keys behave as in GetGridJson.
                if (!string.IsNullOrWhiteSpace(parJo["InvCode"].ToString()))
                {
                    strSql.Append(" and a.InvCode like @InvCode");
                    parameter.Add(new SqlParameter("@InvCode", "%" + parJo["InvCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["InvName"].ToString()))
                {
                    strSql.Append(" and f.InvName like @InvName");
                    parameter.Add(new SqlParameter("@InvName", "%" + parJo["InvName"].ToString() + "%"));
                }
                // Only "1" and "0" are recognised here. A value of "2" adds no clause, so it
                // returns every release state instead of only cancelled orders.
                if (!string.IsNullOrWhiteSpace(parJo["ReleaseState"].ToString()))
                {
                    var id = parJo["ReleaseState"].ToString();
                    if (id == "1")
                        strSql = strSql.Append(" and ReleaseState = '1'");
                    else if (id == "0")
                        strSql = strSql.Append(" and ReleaseState = '0'");

                }
                if (!string.IsNullOrWhiteSpace(parJo["U8Status"].ToString()))
                {
                    var id = parJo["U8Status"].ToString();
                    if (id == "1")
                        strSql = strSql.Append(" and isnull(STATUS,'')<>'关闭'");
                    else if (id == "2")
                        strSql = strSql.Append(" and isnull(STATUS,'')='关闭'");

                }
                var Location = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
                if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
                {
                    strSql = strSql.Append(" AND a.WorkPoint in (" + Location + ")");

                }

            }
            // Unlike the purchase-order lists, the organize id is looked up after the filter
            // block. It therefore decides the pager even when queryJson is blank.
            Organize = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            //  SqlHelper.Organize_F_ParentId 根据登录用户id获取当前部门或它的上级部门  查找部门id
            if (!string.IsNullOrWhiteSpace(Organize) && Organize != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
                return SqlHelper.FindTablePageBySql_OtherTemp(strSql.ToString(), strSql.ToString(), Organize, parameter.ToArray(), ref jqgridparam);
            }
            else
            {
                return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
            }

        }

        /// <summary>
        /// 委外采购订单列表（BB的）
        /// </summary>
        /// <returns></returns>
        public DataTable GetGridJsonWeiWaiByBB(string queryJson, ref Pagination jqgridparam)
        {
            string Organize = "";
            DataTable dt = new DataTable();
            JObject parJo = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();


            // Returns the outsourcing header list without extension attribute columns. The
            // filters, work-point limit and pager choice are the same as in GetGridJsonWeiWai.
            StringBuilder strSql = new StringBuilder(@"	SELECT DISTINCT OOCode as ID, OOCode,CONVERT(NVARCHAR(15),CreateDateTime,23) AS CreateDateTime,
                                ExtensionID,a.VenCode, CreatePerson,a.WorkPoint,c.VenName,case when ReleaseState='1' then '已发布' else '未发布' end as ReleaseState
                                ,case when ReleaseState='1' then '已发布' else '未发布' end as ReleaseStateBlock,e.F_RealName as PersonCode 
FROM dbo.LANTAVIAOutsourcingOrder a
                                left join Sys_WorkPoint b on a.WorkPoint=b.WorkPointCode 
						        left join LANTAVIAVendor c on a.VenCode=c.VenCode and a.WorkPoint=c.WorkPoint
								LEFT JOIN dbo.LANTAVIAExtension d ON a.ExtensionID=d.ID AND a.WorkPoint=d.WorkPoint
                                LEFT JOIN dbo.Sys_SRM_User e ON a.PersonCode=e.F_Account AND a.WorkPoint=e.F_Location
                                LEFT JOIN dbo.LANTAVIAInventory f ON a.InvCode=f.InvCode AND a.WorkPoint=f.WorkPoint
                                WHERE 1=1 and Status<>'3'");

            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(parJo["ExtensionID"].ToString()))
                {
                    strSql.Append(" and ExtensionID like @ExtensionID ");
                    parameter.Add(new SqlParameter("@ExtensionID", "%" + parJo["ExtensionID"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["POCode"].ToString()))
                {
                    strSql.Append(" and OOCode like @POCode ");
                    parameter.Add(new SqlParameter("@POCode", "%" + parJo["POCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["BeginDate"].ToString()))
                {
                    strSql.Append(" and CONVERT(NVARCHAR(20), CreateDateTime,23) >=@BeginDate ");
                    parameter.Add(new SqlParameter("@BeginDate", parJo["BeginDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(parJo["EndDate"].ToString()))
                {
                    strSql.Append(" and CONVERT(NVARCHAR(20), CreateDateTime,23) <=@EndDate");
                    parameter.Add(new SqlParameter("@EndDate", parJo["EndDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(parJo["VenCode"].ToString()))
                {
                    strSql.Append(" and a.VenCode like @VenCode ");
                    parameter.Add(new SqlParameter("@VenCode", "%" + parJo["VenCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["VenName"].ToString()))
                {
                    strSql.Append(" and c.VenName like @VenName");
                    parameter.Add(new SqlParameter("@VenName", "%" + parJo["VenName"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["CreatePerson"].ToString()))
                {
                    strSql.Append(" and CreatePerson like @CreatePerson");
                    parameter.Add(new SqlParameter("@CreatePerson", "%" + parJo["CreatePerson"].ToString() + "%"));
                }

                if (!string.IsNullOrWhiteSpace(parJo["InvCode"].ToString()))
                {
                    strSql.Append(" and a.InvCode like @InvCode");
                    parameter.Add(new SqlParameter("@InvCode", "%" + parJo["InvCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["InvName"].ToString()))
                {
                    strSql.Append(" and f.InvName like @InvName");
                    parameter.Add(new SqlParameter("@InvName", "%" + parJo["InvName"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["ReleaseState"].ToString()))
                {
                    var id = parJo["ReleaseState"].ToString();
                    if (id == "1")
                        strSql = strSql.Append(" and ReleaseState = '1'");
                    else if (id == "0")
                        strSql = strSql.Append(" and ReleaseState = '0'");

                }
                if (!string.IsNullOrWhiteSpace(parJo["U8Status"].ToString()))
                {
                    var id = parJo["U8Status"].ToString();
                    if (id == "1")
                        strSql = strSql.Append(" and isnull(STATUS,'')<>'关闭'");
                    else if (id == "2")
                        strSql = strSql.Append(" and isnull(STATUS,'')='关闭'");

                }
                var Location = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
                if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
                {
                    strSql = strSql.Append(" AND a.WorkPoint in (" + Location + ")");

                }

            }
            // The organize lookup runs regardless of queryJson, matching GetGridJsonWeiWai.
            Organize = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            //  SqlHelper.Organize_F_ParentId 根据登录用户id获取当前部门或它的上级部门  查找部门id
            if (!string.IsNullOrWhiteSpace(Organize) && Organize != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
                return SqlHelper.FindTablePageBySql_OtherTemp(strSql.ToString(), strSql.ToString(), Organize, parameter.ToArray(), ref jqgridparam);
            }
            else
            {
                return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
            }

        }
        /// <summary>
        /// 获取子表数据
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJson(string POCode, ref Pagination jqgridparam, string WorkPoint)
        {

            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();

            // Returns the line rows of one purchase order in one work point, joined to inventory
            // for name, spec and unit and to the extension table for ProjectCode. PlanArriveDate
            // and ReleaseDate are shown as yyyy-mm-dd text, while ArriveDate and DeliveryDate are
            // returned unformatted.
            StringBuilder strSql = new StringBuilder(@"SELECT a.Sequence,a.InvCode,b.InvName,b.INVSTD,b.InvUnit,a.Quantity,a.ArriveDate,a.DeliveryDate,
                            CONVERT(NVARCHAR(50), a.PlanArriveDate,23) as PreArriveDate,CONVERT(NVARCHAR(50),a.ReleaseDate,23) as ReleaseDate,
                            c.ProjectCode,b.InvDesc,b.ClassName
                            FROM dbo.LANTAVIAPurchaseOrder a 
                            LEFT JOIN dbo.LANTAVIAInventory b ON a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
                          	LEFT JOIN dbo.LANTAVIAExtension c ON a.ExtensionID=c.ID AND a.WorkPoint=c.WorkPoint
                         WHERE a.POCode=@POCode and a.WorkPoint=@WorkPoint ");
            // A null POCode or WorkPoint is bound as an empty string, so the parameter always
            // carries a value and the query still runs.
            parameter.Add(new SqlParameter("@POCode", POCode ?? string.Empty));
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? string.Empty));


            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// 获取委外订单子表数据
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJsonWW(string OOCode, ref Pagination jqgridparam,string WorkPoint)
        {

            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();

            // Same line query as GetSubGridJson, but over outsourcing orders keyed by OOCode.
            StringBuilder strSql = new StringBuilder(@"SELECT a.Sequence,a.InvCode,b.InvName,b.INVSTD,b.InvUnit,a.Quantity,a.ArriveDate,a.DeliveryDate,
                            CONVERT(NVARCHAR(50), a.PlanArriveDate,23) as PreArriveDate,CONVERT(NVARCHAR(50),a.ReleaseDate,23) as ReleaseDate,
                            c.ProjectCode,b.InvDesc,b.ClassName
                            FROM dbo.LANTAVIAOutsourcingOrder a 
                            LEFT JOIN dbo.LANTAVIAInventory b ON a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
	                        LEFT JOIN dbo.LANTAVIAExtension c ON a.ExtensionID=c.ID AND a.WorkPoint=c.WorkPoint
                         WHERE a.OOCode=@OOCode and a.WorkPoint=@WorkPoint");
            // As in GetSubGridJson, null arguments are bound as empty strings.
            parameter.Add(new SqlParameter("@OOCode", OOCode ?? string.Empty));
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? string.Empty));


            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// 修改采购订单状态
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public int SubmitPoRelease(string queryJson, string WorkPoint)
        {            
            List<DbParameter> parameter = new List<DbParameter>();
            List<SqlParameter> updateParameters = new List<SqlParameter>();
            List<SqlParameter> vendorParameters = new List<SqlParameter>();
            // Marks every row of the listed orders in the listed work points as released and
            // stamps ReleaseDate and MTIME with the server time. Both comma lists are expanded
            // into one shared parameter list, and the distinct prefixes keep the names apart.
            // Example: queryJson "'PO1','PO2'," and WorkPoint "'W1'," become POCode IN
            // (@Code0,@Code1) AND WorkPoint IN (@WorkPoint0), with the values PO1, PO2 and W1.
            string strSql = @"UPDATE LANTAVIAPurchaseOrder SET ReleaseState='1',ReleaseDate=getdate(), MTIME=getdate() WHERE POCode IN (" + AddListParameters(queryJson.TrimEnd(','), "Code", updateParameters) + ") AND WorkPoint in(" + AddListParameters(WorkPoint.TrimEnd(','), "WorkPoint", updateParameters) + ")";
            // num is the affected-row count reported by CmdExecuteNonQueryLi and is what the
            // method returns. The mail block below runs after this update has already executed.
            var num = SqlHelper.CmdExecuteNonQueryLi(strSql, updateParameters.ToArray());
            #region 发采购邮件            

            // Mail is sent only when the MailOpen connection-string entry is exactly "true". The
            // comparison is case-sensitive, so "True" turns mail off. All settings are read from
            // ConnectionStrings on every call.
            var MailOpen = System.Configuration.ConfigurationManager.ConnectionStrings["MailOpen"].ConnectionString;     //是否开启邮箱
            if (MailOpen == "true")
            {

                // The SMTP host, the CusterJC name used in the subject and body, the CusterQC
                // signature, the port, the display name, the sender address and the password all
                // come from ConnectionStrings entries.
                var SendHost = System.Configuration.ConfigurationManager.ConnectionStrings["SendHost"].ConnectionString;      //邮箱SMTP
                var CusterJC = System.Configuration.ConfigurationManager.ConnectionStrings["CusterJC"].ConnectionString;
                var CusterQC = System.Configuration.ConfigurationManager.ConnectionStrings["CusterQC"].ConnectionString;
                var SendPort = System.Configuration.ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString;        //邮箱端口
                // Port 25 is used when SendPort is empty. A non-numeric value makes
                // Convert.ToInt32 throw a FormatException, and by then the release update has
                // already executed.
                var SendPortinit = 25;
                if (!string.IsNullOrEmpty(SendPort))
                    SendPortinit = System.Convert.ToInt32(System.Configuration.ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString);

                var SendDisplayName = System.Configuration.ConfigurationManager.ConnectionStrings["SendDisplayName"].ConnectionString;   //邮件显示名称
                var SendAddress = System.Configuration.ConfigurationManager.ConnectionStrings["SendAddress"].ConnectionString;   //邮件地址
                var SendPassword = System.Configuration.ConfigurationManager.ConnectionStrings["SendPassword"].ConnectionString;   //邮件密码                  

                // Looks up the vendor of each released order using a second, separately built
                // parameter list, so the parameter objects bound to the update are not reused in
                // another command. The vendor join has no work-point condition, and DISTINCT
                // leaves one row per distinct POCode, VenCode and VenName.
                strSql = @"SELECT distinct POCode,b.VenCode,b.VenName FROM dbo.LANTAVIAPurchaseOrder a
					left join LANTAVIAVendor b on a.VenCode=b.VenCode		
                    WHERE a.POCode IN (" + AddListParameters(queryJson.TrimEnd(','), "Code", vendorParameters) + ") AND a.WorkPoint in (" + AddListParameters(WorkPoint.TrimEnd(','), "WorkPoint", vendorParameters) + ")";
                DataTable tEmailVendor = SqlHelper.GetDataTableBySql(strSql, vendorParameters.ToArray());   //获取POCode相应的供应商

                // The shared text from the POSendMailComment item is fetched once, before the
                // loop, and placed in the middle of every body.
                var EmailBody = SqlHelper.GetItemsDetailsbySendMail("POSendMailComment");  //发送的邮件上方的相关描述

                /*----发送邮件----*/
                foreach (DataRow emailRow in tEmailVendor.Rows)
                {

                    // Each row is one order–vendor pair. A vendor with two released orders
                    // therefore receives two separate mails per recipient string.
                    string Vendorcode = emailRow["VenCode"].ToString();

                    // GetVendorEmail joins the F_Email of every user of the vendor with commas and
                    // ends with a comma, which is trimmed here. A vendor with no users yields an
                    // empty string and gets no mail.
                    string Vendormail = GetVendorEmail(Vendorcode).TrimEnd(',');//获取供应商编码对应的邮箱

                    // Each ';'-separated piece becomes the recipient of its own SendEmail call, so
                    // the same body goes out once per piece.
                    string[] Vendoremail = Vendormail.Split(';');//邮箱数组
                    if (!string.IsNullOrEmpty(Vendormail))
                    {
                        foreach (var item in Vendoremail)
                        {

                            // The caption stays empty, the subject is built around the CusterJC
                            // setting, and sendistestbody false is passed straight to SendEmail.
                            string sendcaption = "";   //发送邮件标题                                       
                            string sendtitle = "有来自" + CusterJC + "SRM平台新发布的采购订单信息";   //发送邮件副标题
                            bool sendistestbody = false;
                            //收件账号
                            string venname = emailRow["VenName"].ToString();
                            string venPOcode = emailRow["POCode"].ToString();
                            // The current culture's long-date pattern 'D' supplies the date
                            // printed at the foot of the body.
                            string sendTime = DateTime.Now.GetDateTimeFormats('D')[0].ToString();

                            // Body layout: the vendor name and code as salutation, then a line
                            // naming the order and asking for confirmation within 24 hours, then
                            // the shared POSendMailComment text. It ends with the closing phrase,
                            // CusterQC and the date, each padded with spaces to sit toward the
                            // right.
                            string sendbody = venname + Vendorcode + "：";
                            sendbody += "\r\n";
                            sendbody += "                               您好！有来自" + CusterJC + "SRM新发布的采购订单：" + venPOcode + " ，请在24小时内确认订单，可登陆" + CusterJC + "SRM系统查看相关信息！";
                            sendbody += "\r\n";
                            sendbody += EmailBody;
                            sendbody += "\r\n";
                            sendbody += "                                                                                                                                           顺颂商祺！";
                            sendbody += "\r\n";
                            sendbody += "                                                                                                                                           " + CusterQC;
                            sendbody += "\r\n";
                            sendbody += "                                                                                                                                           " + sendTime;
                            if (!string.IsNullOrEmpty(Vendormail))
                            {
                                // The connstr connection string is passed to SendEmail as its
                                // first argument, together with the SMTP host, port, sender name,
                                // address and password read above.
                                string connstr = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                                LANTAVIASoft.SendMail.LANTAVIASendMail.SendEmail(connstr, SendHost, SendPortinit, SendDisplayName, SendAddress, SendPassword, item.ToString(), sendcaption, sendtitle, sendistestbody, sendbody);
                            }
                        }
                    }

                }
                /*----end----*/
            }

            #endregion

            return num;

        }
        /// <summary>
        /// 安排送货时发送邮件
        /// </summary>
        /// <param name="Code"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        public string SendEmailByWH(string Code, string Type)
        {
            // Notifies warehouse staff that an order was released. msg is never assigned after
            // this, so callers always get an empty string on success, and any failure surfaces as
            // an exception.
            string msg = "";
            try
            {
                var MailOpen = System.Configuration.ConfigurationManager.ConnectionStrings["MailOpen"].ConnectionString;     //是否开启邮箱
                if (MailOpen == "true")
                {
                    var SendHost = System.Configuration.ConfigurationManager.ConnectionStrings["SendHost"].ConnectionString;      //邮箱SMTP   
                    var SendPort = System.Configuration.ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString;        //邮箱端口
                    var SendPortinit = 25;
                    if (!string.IsNullOrEmpty(SendPort))
                        SendPortinit = System.Convert.ToInt32(System.Configuration.ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString);

                    var SendDisplayName = System.Configuration.ConfigurationManager.ConnectionStrings["SendDisplayName"].ConnectionString;   //邮件显示名称
                    var SendAddress = System.Configuration.ConfigurationManager.ConnectionStrings["SendAddress"].ConnectionString;   //邮件地址
                    var SendPassword = System.Configuration.ConfigurationManager.ConnectionStrings["SendPassword"].ConnectionString;   //邮件密码                  

                    // Recipients are the enabled detail items of the dictionary with code WWTZCK.
                    // Each item's F_ItemCode is matched to a user account to find its F_Email, and
                    // F_ItemName is used in the greeting.
                    string strSql = @"SELECT  a.F_ItemName,a.F_ItemCode,c.F_Email FROM Sys_SRM_ItemsDetail a 
                                   LEFT JOIN Sys_SRM_Items b ON a.F_ItemId = b.F_Id
						           LEFT JOIN Sys_SRM_User c ON a.F_ItemCode=c.F_Account  
                                   WHERE b.F_EnCode = 'WWTZCK'  and a.F_EnabledMark='1'";


                    DataTable tWare = SqlHelper.GetDataTableBySql(strSql);   //获取仓库人员工号，邮箱信息，收到信息后，采购安排送货的那ASN发邮件给仓库人员


                    /*----发送邮件----*/
                    foreach (DataRow emailRow in tWare.Rows)
                    {

                        string VenUserCode = emailRow["F_ItemCode"].ToString();  //仓库人员工号

                        string sendemail = emailRow["F_Email"].ToString();                                       //收件账号
                        string sendcaption = "";   //发送邮件标题




                        // Type names the order kind in both the subject and the body;
                        // SubmitFormWeiWai passes 委外采购.
                        string sendtitle = "有来自星岚SRM平台新发布的" + Type + "订单信息";   //发送邮件副标题
                        bool sendistestbody = false;

                        string venname = emailRow["F_ItemName"].ToString();

                        // Code is inserted as received, so a list such as 'OO1','OO2' appears in
                        // the body with its quotes and commas.
                        string venPOcode = Code;
                        string sendTime = DateTime.Now.GetDateTimeFormats('D')[0].ToString();

                        string sendbody = venname + "：";
                        sendbody += "\r\n";
                        sendbody += "                               您好！有来自星岚SRM新发布的" + Type + "订单：" + venPOcode + " ，请把订单对应发料的物料进行备料，谢谢！";
                        sendbody += "\r\n";                        
                        sendbody += "                                                                                                                                           顺颂商祺！";
                        sendbody += "\r\n";
                        sendbody += "                                                                                                                                           星岚实业公司";
                        sendbody += "\r\n";
                        sendbody += "                                                                                                                                           " + sendTime;
                        // A staff item without an email stops the loop with an exception that
                        // names that work number. Mails already sent to earlier items in this call
                        // are not withdrawn.
                        if (string.IsNullOrWhiteSpace(sendemail))
                        {
                            throw new Exception("未维护仓库人员邮箱，请先维护仓库人员：" + VenUserCode + "对应邮箱！");
                        }

                        string connstr = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                        LANTAVIASoft.SendMail.LANTAVIASendMail.SendEmail(connstr, SendHost, SendPortinit, SendDisplayName, SendAddress, SendPassword, sendemail, sendcaption, sendtitle, sendistestbody, sendbody);
                    }
                    /*----end----*/
                }
            }
            catch (Exception ex)
            {

                // The exception is rethrown, so a caller such as SubmitFormWeiWai fails even
                // though its update has already executed.
                throw ex;
            }
            return msg;

        }
        /// <summary>
        /// 取消采购订单发布
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public int CeanlSubmitForm(string queryJson, string WorkPoint)
        {

            List<DbParameter> parameter = new List<DbParameter>();
            List<SqlParameter> updateParameters = new List<SqlParameter>();
            // Cancelling sets only ReleaseState '2' and MTIME. ReleaseDate keeps its value and no
            // mail is sent. The lists are expanded by AddListParameters exactly as in
            // SubmitPoRelease.
            string strSql = @"UPDATE LANTAVIAPurchaseOrder SET ReleaseState='2',MTIME=getdate() WHERE POCode IN (" + AddListParameters(queryJson.TrimEnd(','), "Code", updateParameters) + ") AND WorkPoint in(" + AddListParameters(WorkPoint.TrimEnd(','), "WorkPoint", updateParameters) + ")";
            var num = SqlHelper.CmdExecuteNonQueryLi(strSql, updateParameters.ToArray());

            return num;

        }
        /// <summary>
        /// 修改委外订单状态
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public int SubmitFormWeiWai(string queryJson, string WorkPoint)
        {
            // Releases outsourcing orders, mails their vendors, then mails warehouse staff.
            // Everything runs inside one try whose catch rethrows, so any mail failure reaches the
            // caller after the UPDATE has already executed.
            List<DbParameter> parameter = new List<DbParameter>();
            try
            {
                List<SqlParameter> updateParameters = new List<SqlParameter>();
                List<SqlParameter> vendorParameters = new List<SqlParameter>();
                // Sets ReleaseState '1' and MTIME. Unlike SubmitPoRelease, this update does not
                // stamp ReleaseDate.
                string strSql = @"UPDATE LANTAVIAOutsourcingOrder SET ReleaseState='1',MTIME=getdate() WHERE OOCode IN (" + AddListParameters(queryJson.TrimEnd(','), "Code", updateParameters) + ") AND WorkPoint in(" + AddListParameters(WorkPoint.TrimEnd(','), "WorkPoint", updateParameters) + ")";
                var num = SqlHelper.CmdExecuteNonQueryLi(strSql, updateParameters.ToArray());
                #region 发委外邮件

                var MailOpen = System.Configuration.ConfigurationManager.ConnectionStrings["MailOpen"].ConnectionString;     //是否开启邮箱
                if (MailOpen == "true")
                {

                    var SendHost = System.Configuration.ConfigurationManager.ConnectionStrings["SendHost"].ConnectionString;      //邮箱SMTP                
                    var SendPort = System.Configuration.ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString;        //邮箱端口
                    var SendPortinit = 25;
                    if (!string.IsNullOrEmpty(SendPort))
                        SendPortinit = System.Convert.ToInt32(System.Configuration.ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString);

                    var SendDisplayName = System.Configuration.ConfigurationManager.ConnectionStrings["SendDisplayName"].ConnectionString;   //邮件显示名称
                    var SendAddress = System.Configuration.ConfigurationManager.ConnectionStrings["SendAddress"].ConnectionString;   //邮件地址
                    var CusterJC = System.Configuration.ConfigurationManager.ConnectionStrings["CusterJC"].ConnectionString;
                    var CusterQC = System.Configuration.ConfigurationManager.ConnectionStrings["CusterQC"].ConnectionString;
                    var SendPassword = System.Configuration.ConfigurationManager.ConnectionStrings["SendPassword"].ConnectionString;   //邮件密码                    

                    // Looks up the vendors of the released outsourcing orders with its own
                    // parameter list, using DISTINCT on OOCode, VenCode and VenName as
                    // SubmitPoRelease does.
                    strSql = @"SELECT distinct a.OOCode,a.VenCode,b.VenName FROM dbo.LANTAVIAOutsourcingOrder a
					left join LANTAVIAVendor b on a.VenCode=b.VenCode		
                    WHERE OOCode IN (" + AddListParameters(queryJson.TrimEnd(','), "Code", vendorParameters) + ") AND a.WorkPoint in (" + AddListParameters(WorkPoint.TrimEnd(','), "WorkPoint", vendorParameters) + ")";

                    DataTable tEmailVendor = SqlHelper.GetDataTableBySql(strSql, vendorParameters.ToArray());   //获取OOCode相应的供应商

                    // Uses the same POSendMailComment text as the purchase-order mail.
                    var EmailBody = SqlHelper.GetItemsDetailsbySendMail("POSendMailComment");  //发送的邮件上方的相关描述

                    /*----发送邮件----*/
                    foreach (DataRow emailRow in tEmailVendor.Rows)
                    {

                        string Vendorcode = emailRow["VenCode"].ToString();

                        string Vendormail = GetVendorEmail(Vendorcode).TrimEnd(',');//获取供应商编码对应的邮箱

                        string[] Vendoremail = Vendormail.Split(';');//邮箱数组
                        if (!string.IsNullOrEmpty(Vendormail))
                        {
                            foreach (var item in Vendoremail)
                            {

                                string sendcaption = "";   //发送邮件标题     
                                // The subject text is the same as for purchase orders; only the
                                // body names the order as 委外采购订单.
                                string sendtitle = "有来自" + CusterJC + "SRM平台新发布的采购订单信息";   //发送邮件副标题
                                bool sendistestbody = false;

                                string venname = emailRow["VenName"].ToString();
                           
                                string venPOcode = emailRow["OOCode"].ToString();
                                string sendTime = DateTime.Now.GetDateTimeFormats('D')[0].ToString();

                                // The salutation carries only the vendor name, without the vendor
                                // code that the purchase-order mail adds.
                                string sendbody = venname + "：";
                                sendbody += "\r\n";
                                sendbody = sendbody + "                               您好！有来自" + CusterJC + "SRM新发布的委外采购订单：" + venPOcode + " ，请在24小时内确认订单,可登陆基础SRM系统查看相关信息！";
                                sendbody += "\r\n";
                                sendbody += EmailBody;
                                sendbody += "\r\n";
                                sendbody += "                                                                                                                                           顺颂商祺！";
                                sendbody += "\r\n";
                                sendbody += "                                                                                                                                           " + CusterQC;
                                sendbody += "\r\n";
                                sendbody += "                                                                                                                                           " + sendTime;
                                string connstr = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                                LANTAVIASoft.SendMail.LANTAVIASendMail.SendEmail(connstr, SendHost, SendPortinit, SendDisplayName, SendAddress, SendPassword, item.ToString(), sendcaption, sendtitle, sendistestbody, sendbody);
                            }
                        }

                    }
                    /*----end----*/
                }

                #endregion
                // The warehouse mail is called whether or not MailOpen was "true" here, because
                // SendEmailByWH checks MailOpen itself. It receives the trimmed code list as its
                // Code text.
                SendEmailByWH(queryJson.TrimEnd(','), "委外采购");

                // Reached only when every mail call has returned without throwing. num is still
                // the UPDATE's affected-row count.
                return num;
            }
            catch (Exception ex)
            {

                throw ex;
            }
            

        }
        /// <summary>
        /// 委外订单取消发布
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public int CeanlSubmitFormWeiWai(string queryJson, string WorkPoint)
        {
            List<DbParameter> parameter = new List<DbParameter>();
            List<SqlParameter> updateParameters = new List<SqlParameter>();
            // Cancels outsourcing orders by setting ReleaseState '2' and MTIME, with no mail,
            // mirroring CeanlSubmitForm.
            string strSql = @"UPDATE LANTAVIAOutsourcingOrder SET ReleaseState='2',MTIME=getdate() WHERE OOCode IN (" + AddListParameters(queryJson.TrimEnd(','), "Code", updateParameters) + ") AND WorkPoint in(" + AddListParameters(WorkPoint.TrimEnd(','), "WorkPoint", updateParameters) + ")";
            var num = SqlHelper.CmdExecuteNonQueryLi(strSql, updateParameters.ToArray());

            return num;
        }


        /// <summary>
        /// 获取供应商下属用户的登录邮箱
        /// </summary>
        /// <param name="VenCode"></param>
        /// <returns></returns>
        public string GetVendorEmail(string VenCode)
        {
            // Collects the F_Email of every user linked to the vendor code. Each value is followed
            // by a comma, so two users give "a,b," and none gives an empty string. A null VenCode
            // is bound as ''.
            string strSql = @" SELECT F_Email FROM dbo.Sys_SRM_User WHERE F_VenCode=@VenCode";
            DataTable tVendorEmail = SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@VenCode", VenCode ?? string.Empty) });
            string addr = string.Empty;
            foreach (DataRow email in tVendorEmail.Rows)
            {
                // A NULL F_Email adds only a comma, because DBNull's ToString() is empty.
                addr += email["F_Email"].ToString() + ",";
            }
            return addr;
        }

        private static string AddListParameters(string list, string prefix, List<SqlParameter> parameters)
        {
            List<string> names = new List<string>();
            foreach (string part in (list ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string value = part.Trim();
                // The length check stops a lone quote character from being treated as a quoted
                // value. A value such as 'abc with no closing quote is kept verbatim.
                if (value.Length >= 2 && value.StartsWith("'") && value.EndsWith("'"))
                    value = value.Substring(1, value.Length - 2).Replace("''", "'");
                // Numbering restarts at 0 on every call, so two lists sharing one parameter list
                // need different prefixes. Every caller in this class passes Code with WorkPoint,
                // or ID alone.
                string name = "@" + prefix + names.Count;
                names.Add(name);
                parameters.Add(new SqlParameter(name, value));
            }
            return string.Join(",", names);
        }

        #endregion
        #region 采购订单
        /// <summary>
        /// 采购订单列表
        /// </summary>
        /// <returns></returns>
        public DataTable GetPOListGridJson(string queryJson, ref Pagination jqgridparam)
        {
            // Returns a line-level purchase-order list with progress quantities per line. The
            // filters are parameterized as in the header lists, but the work-point limit applies
            // to every operator including admin, and vendor logins are further limited to their
            // own VenCode.
            string Organize = "";
            DataTable dt = new DataTable();
            JObject parJo = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();

            // Each derived table sums quantities per TransCode and TransSequence, in most cases
            // also per WorkPoint, and joins back to the order line on POCode and Sequence. A sum
            // with no matching rows comes back NULL; only RefuseLotQty and BackLotQty are wrapped
            // in ISNULL and show 0. In gg, EATTRIBUTE2 is a grouping column, so HAVING keeps only
            // lots where it is NULL, and hh keeps only DNType '2'. The kk, ll, mm, nn and oo
            // tables use LEFT JOIN plus IS NULL to keep lots that lack a later record.
            StringBuilder strSql = new StringBuilder(@"SELECT DISTINCT 
    a.ID,
    a.POCode,
    a.Sequence,
    CONVERT(NVARCHAR(50), a.CreateDateTime, 23) AS PODate,
    a.VenCode,
    ven.VenName,
    a.CreatePerson,
    a.POType,
    a.InvCode,
    c.INVNAME,
    c.INVDESC,
    es.ProjectCode,
    a.UnitPrice,
    a.Quantity,
    CASE WHEN a.ReleaseState = '1' THEN '已发布' ELSE '未发布' END AS ReleaseState,
    CONVERT(NVARCHAR(50), a.PlanArriveDate, 23) AS PreArriveDate,
    CONVERT(NVARCHAR(50), a.ArriveDate, 23) AS ArriveDate,
    CONVERT(NVARCHAR(50), a.DeliveryDate, 23) AS Free5,
    a.WorkPoint,
    b.WorkPointName,
    a.ArriveUser,
    a.DeliveryUser,
    c.INVSTD,
    CAST(cc.RECEIVEQTY AS DECIMAL(18, 3)) AS LJDH,
    ff.TransQTY AS JLRK,
    ISNULL(gg.NGQTY, 0) AS RefuseLotQty,
    ISNULL(hh.returnqty, 0) AS BackLotQty,
    a.EATTRIBUTE11,
    a.EATTRIBUTE12,
    a.EATTRIBUTE13,
    a.EATTRIBUTE14,
    a.EATTRIBUTE15,
    a.EATTRIBUTE16,
    a.EATTRIBUTE17,
    ii.TMQty,
    jj.ASNQty,
    kk.insQty,
    ll.ConQty,
    mm.NOAsnQty,
    nn.DnQty,
    oo.NOInqty
FROM 
    dbo.LANTAVIAPurchaseOrder a
    LEFT JOIN dbo.Sys_WorkPoint b ON a.WorkPoint = b.WorkPointCode
    LEFT JOIN dbo.ICSINVENTORY c ON a.InvCode = c.INVCODE AND a.WorkPoint = c.WorkPoint
    LEFT JOIN dbo.LANTAVIAVendor ven ON a.VenCode = ven.VenCode
    LEFT JOIN dbo.LANTAVIAExtension es ON a.ExtensionID = es.ID
    -- 累计到货数量
    LEFT JOIN (
        SELECT cc.TransCode, cc.TransSequence, bb.InvCode, SUM(aa.Quantity) AS RECEIVEQTY
        FROM ICSASNdetail aa 
        LEFT JOIN LANTAVIAInventoryLot bb ON aa.LotNo = bb.LotNo AND aa.WorkPoint = bb.WorkPoint
        LEFT JOIN LANTAVIAInventoryLotDetail cc ON bb.LOTNO = cc.LotNO
        GROUP BY cc.TransCode, cc.TransSequence, bb.InvCode
    ) cc ON a.pocode = cc.TransCode AND a.Sequence = cc.TransSequence
    -- 累计入库数量
    LEFT JOIN (
        SELECT cc.TransCode, cc.TransSequence, dd.InvCode AS ItemCODE, SUM(ee.Quantity) AS TransQTY
        FROM LANTAVIAInventoryLot dd 
        LEFT JOIN LANTAVIAInventoryLotDetail cc ON dd.LOTNO = cc.LotNO
        LEFT JOIN LANTAVIAWareHouseLotInfolog ee ON dd.LotNO = ee.LotNO 
        WHERE ee.BusinessCode = '1'
        GROUP BY cc.TransCode, cc.TransSequence, dd.InvCode
    ) ff ON a.pocode = ff.TransCode AND a.Sequence = ff.TransSequence
    -- 拒收数量
    LEFT JOIN (
        SELECT c.TransCode, c.TransSequence, SUM(ISNULL(a.UnqualifiedQuantity, 0)) AS NGQTY, a.WorkPoint
        FROM LANTAVIAInspection a
        LEFT JOIN LANTAVIAInventoryLot b ON a.LotNo = b.lotno AND a.WorkPoint = b.WorkPoint
        LEFT JOIN LANTAVIAInventoryLotDetail c ON b.LOTNO = c.LotNO AND b.WorkPoint = c.WorkPoint
        GROUP BY c.TransCode, c.TransSequence, b.EATTRIBUTE2, a.WorkPoint
        HAVING b.EATTRIBUTE2 IS NULL
    ) gg ON a.POCode = gg.TransCode AND a.Sequence = gg.TransSequence AND a.WorkPoint = gg.WorkPoint
    -- 已退货数量
    LEFT JOIN (
        SELECT n.POCode, n.Sequence, SUM(ISNULL(a.Quantity, 0)) AS returnqty 
        FROM LANTAVIADeliveryNotice a
        INNER JOIN LANTAVIAPurchaseOrder n ON a.POID = n.POID AND a.PODetailID = n.PODetailID AND a.WorkPoint = n.WorkPoint
        GROUP BY n.POCode, n.Sequence, a.DNType 
        HAVING a.DNType = '2' 
    ) hh ON a.POCode = hh.POCode AND a.Sequence = hh.Sequence
    -- 累计包装数量
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS TMQty, b.TransCode, b.TransSequence, a.WorkPoint
        FROM dbo.LANTAVIAInventoryLot a
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.LotNo = b.LotNo AND a.WorkPoint = b.WorkPoint
        GROUP BY b.TransCode, b.TransSequence, a.WorkPoint
    ) ii ON ii.TransCode = a.PoCode AND ii.TransSequence = a.Sequence AND a.WorkPoint = ii.WorkPoint
    -- 累计送货数量
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS ASNQty, b.TransCode, b.TransSequence, b.WorkPoint
        FROM dbo.ICSASNDetail a
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.LotNo = b.LotNo AND a.WorkPoint = b.WorkPoint
        GROUP BY b.TransCode, b.TransSequence, b.WorkPoint
    ) jj ON a.PoCode = jj.TransCode AND a.Sequence = jj.TransSequence AND a.WorkPoint = jj.WorkPoint
    -- 已检验未入库
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS insQty, b.TransCode, b.TransSequence, b.WorkPoint
        FROM dbo.LANTAVIAInspection a
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.LotNo = b.LotNo AND a.WorkPoint = b.WorkPoint
        LEFT JOIN dbo.LANTAVIAWareHouseLotInfoLog c ON b.LotNo = c.LotNo AND b.WorkPoint = c.WorkPoint
        WHERE c.LotNo IS NULL 
        GROUP BY b.TransCode, b.TransSequence, b.WorkPoint
    ) kk ON a.PoCode = kk.TransCode AND a.Sequence = kk.TransSequence AND a.WorkPoint = kk.WorkPoint
    -- 已包装未组托数量
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS ConQty, b.TransCode, b.TransSequence, a.WorkPoint
        FROM dbo.LANTAVIAInventoryLot a
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.LotNo = b.LotNo AND a.WorkPoint = b.WorkPoint
        LEFT JOIN dbo.LANTAVIAContainerLot c ON b.LotNo = c.LotNo AND b.WorkPoint = c.WorkPoint
        LEFT JOIN dbo.LANTAVIAContainer d ON c.ContainerID = d.ID AND c.WorkPoint = d.WorkPoint
        WHERE d.ContainerCode IS NULL 
        GROUP BY b.TransCode, b.TransSequence, a.WorkPoint
    ) ll ON a.PoCode = ll.TransCode AND a.Sequence = ll.TransSequence AND a.WorkPoint = ll.WorkPoint
    -- 已包装未送货数量
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS NOAsnQty, b.TransCode, b.TransSequence, a.WorkPoint
        FROM dbo.LANTAVIAInventoryLot a
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.LotNo = b.LotNo AND a.WorkPoint = b.WorkPoint
        LEFT JOIN dbo.LANTAVIAContainerLot c ON b.LotNo = c.LotNo AND b.WorkPoint = c.WorkPoint
        LEFT JOIN dbo.LANTAVIAContainer d ON c.ContainerID = d.ID AND c.WorkPoint = d.WorkPoint
        LEFT JOIN dbo.ICSASNDetail e ON a.LotNo = e.LotNo AND a.WorkPoint = e.WorkPoint
        WHERE e.LotNo IS NULL 
        GROUP BY b.TransCode, b.TransSequence, a.WorkPoint
    ) mm ON a.PoCode = mm.TransCode AND a.Sequence = mm.TransSequence AND a.WorkPoint = mm.WorkPoint
    -- 已送货未到货数量
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS DnQty, c.TransCode, c.TransSequence, a.WorkPoint
        FROM dbo.ICSASNDetail a 
        LEFT JOIN dbo.ICSASN b ON a.ASNCode = b.ASNCode AND a.WorkPoint = b.WorkPoint
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail c ON a.LotNo = c.LotNo AND a.WorkPoint = c.WorkPoint
        LEFT JOIN dbo.LANTAVIADeliveryNotice d ON b.ASNCode = d.ASNCode AND b.WorkPoint = d.WorkPoint AND d.DNType = '1'
        WHERE d.ASNCode IS NULL 
        GROUP BY c.TransCode, c.TransSequence, a.WorkPoint
    ) nn ON a.PoCode = nn.TransCode AND a.Sequence = nn.TransSequence AND a.WorkPoint = nn.WorkPoint
    -- 已到货未检验数量
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS NOInqty, e.TransCode, e.TransSequence, a.WorkPoint
        FROM dbo.LANTAVIADeliveryNotice a
        LEFT JOIN dbo.ICSASNDetail b ON a.ASNCode = b.ASNCode AND a.WorkPoint = b.WorkPoint
        LEFT JOIN dbo.LANTAVIAInspection c ON b.LotNo = c.LotNo AND b.WorkPoint = c.WorkPoint
        LEFT JOIN dbo.LANTAVIAInventory d ON c.InvCode = d.InvCode AND c.WorkPoint = d.WorkPoint
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail e ON c.LotNo = e.LotNo AND c.WorkPoint = e.WorkPoint
        WHERE c.LotNo IS NULL AND d.InvIQC = '1'
        GROUP BY e.TransCode, e.TransSequence, a.WorkPoint
    ) oo ON a.PoCode = oo.TransCode AND a.Sequence = oo.TransSequence AND a.WorkPoint = oo.WorkPoint
WHERE 
    1 = 1  ");

            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                // ORDERNO filters on the extension's ProjectCode, not on a column of the order
                // itself.
                if (!string.IsNullOrWhiteSpace(parJo["ORDERNO"].ToString()))
                {
                    strSql.Append(" and es.ProjectCode like @ORDERNO ");
                    parameter.Add(new SqlParameter("@ORDERNO", "%" + parJo["ORDERNO"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["POCode"].ToString()))
                {
                    strSql.Append(" and a.POCode like @POCode ");
                    parameter.Add(new SqlParameter("@POCode", "%" + parJo["POCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["BeginDate"].ToString()))
                {
                    // Here CreateDateTime is compared with the parameter directly instead of as a
                    // style-23 string, so SQL Server converts the string parameter to the column's
                    // date type for the comparison.
                    strSql.Append(" and a.CreateDateTime >=@BeginDate ");
                    parameter.Add(new SqlParameter("@BeginDate", parJo["BeginDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(parJo["EndDate"].ToString()))
                {
                    strSql.Append(" and a.CreateDateTime <=@EndDate");
                    parameter.Add(new SqlParameter("@EndDate", parJo["EndDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(parJo["VenCode"].ToString()))
                {
                    strSql.Append(" and a.VenCode like @VenCode ");
                    parameter.Add(new SqlParameter("@VenCode", "%" + parJo["VenCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["VenName"].ToString()))
                {
                    strSql.Append(" and VenName like @VenName");
                    parameter.Add(new SqlParameter("@VenName", "%" + parJo["VenName"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["CreatePerson"].ToString()))
                {
                    strSql.Append(" and a.CreatePerson like @CreatePerson");
                    parameter.Add(new SqlParameter("@CreatePerson", "%" + parJo["CreatePerson"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["InvCode"].ToString()))
                {
                    strSql.Append(" and a.InvCode like @InvCode");
                    parameter.Add(new SqlParameter("@InvCode", "%" + parJo["InvCode"].ToString() + "%"));
                }
                // The UI value "2" maps to ReleaseState '0' here, so in this list "2" means
                // unreleased, whereas in the header lists it selects state '2'. Other values add
                // nothing.
                if (!string.IsNullOrWhiteSpace(parJo["ReleaseState"].ToString()))
                {
                    var id = parJo["ReleaseState"].ToString();
                    if (id == "1")
                        strSql = strSql.Append(" and ReleaseState = '1'");
                    else if (id == "2")
                        strSql = strSql.Append(" and ReleaseState = '0'");
                }
                // This limit applies to every operator, admin included, using raw SQL text from
                // the operator's Location.
                var Location = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
                strSql = strSql.Append(" AND a.WorkPoint in (" + Location + ")");
                if (OperatorProvider.Provider.GetCurrent().RoleEnCode == "Vendor")
                {
                    // Vendor logins see only lines whose VenCode equals their UserCode, which is
                    // embedded as a quoted literal.
                    strSql = strSql.Append(" and a.VenCode='" + OperatorProvider.Provider.GetCurrent().UserCode + "'");
                }
            }

            //  SqlHelper.Organize_F_ParentId 根据登录用户id获取当前部门或它的上级部门  查找部门id
            Organize = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            // Organize is looked up even when queryJson is blank. The pager is chosen by the same
            // rule as in GetGridJson.
            if (!string.IsNullOrWhiteSpace(Organize) && Organize != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
                return SqlHelper.FindTablePageBySql_OtherTemp(strSql.ToString(), strSql.ToString(), Organize, parameter.ToArray(), ref jqgridparam);
            }
            else
            {
                return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
            }

        }
        /// <summary>
        /// 采购订单列表（关联ERP请购单）
        /// </summary>
        /// <returns></returns>
        public DataTable GetPOlistbyYLGridJson(string queryJson, ref Pagination jqgridparam)
        {
            // Returns purchase-order lines traced back to external requisition data. The
            // F_Description of the enabled ERP001 dictionary item replaces {0}, which qualifies
            // the PO_Pomain, PO_Podetails, PU_AppVouchs and PU_AppVouch tables with that database
            // name.
            string Organize = "";
            DataTable dt = new DataTable();
            //获取参数加载json类型
            JObject parJo = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            //查询SQL语句

            string sql = @"SELECT a.F_ItemName,a.F_Description,a.F_ItemCode  FROM Sys_SRM_ItemsDetail a 
                              LEFT JOIN Sys_SRM_Items b ON a.F_ItemId = b.F_Id
                              WHERE b.F_EnCode = 'ERP001'  and a.F_EnabledMark='1'
                             ";
            // This lookup runs before the filter branch, on every call. dt.Rows[0] is read later,
            // so at least one enabled ERP001 row is needed whenever queryJson is non-blank.
            dt = SqlHelper.GetDataTableBySql(sql);
            // The inner join to the requisition chain keeps only order lines that trace back to a
            // requisition row. The inner join to lot details keeps only lines that have a lot,
            // giving one row per lot. The status CASE checks the furthest stage first, so a lot
            // that is both inspected and stored shows 已入库. With no matching stage the status is
            // NULL. cc sums DNType '3' notice quantities and dd sums warehouse log quantities per
            // line.
            StringBuilder strSql = new StringBuilder(@"	select distinct b.ccode,CONVERT(nvarchar(20),b.dDate,23) as         dDate ,a.VenCode,c.VenName,a.EATTRIBUTE2,a.Sequence,d.LotNo,a.InvCode,e.InvName,e.InvStd,a.Quantity,b.cDefine22
                    ,b.cDefine23,CONVERT(nvarchar(20),b.dRequirDate,23) as dRequirDate,CONVERT(nvarchar(20),a.PlanArriveDate,23) as PlanArriveDate,CONVERT(nvarchar(20),g.MTIME,23) as MTIME,
                    case 
                    when i.Quantity>0 then '已入库'
                    when h.Quantity>0 then '已检验'
                    when g.Quantity>0 then '已到货'
                    when f.Quantity>0 then '已送货' 
                    end ststus,cc.NGQTY AS RefuseLotQty,dd.rkqty,CONVERT(nvarchar(20),a.ArriveDate,23) as ArriveDate
                    from LANTAVIAPurchaseOrder a
                     inner join (
                     select iAppIds ,d.ccode,a.cpoid,b.ivouchrowno,d.dDate,b.cDefine22,b.cDefine23,c.dRequirDate from {0}.dbo.PO_Pomain  a
                    inner join  {0}.dbo.PO_Podetails b on a.POID  =b.POID
                    inner join  {0}.dbo.PU_AppVouchs c on b.iAppIds=c.AutoID 
                    inner join  {0}.dbo.PU_AppVouch d on c.ID =d.ID   ) b on a.POCode=b.cpoid and a.Sequence=b.ivouchrowno 
                    left join LANTAVIAVendor c on a.WorkPoint=c.WorkPoint and a.VenCode=c.VenCode
                    inner join LANTAVIAInventoryLotDetail d on a.POCode=d.TransCode and a.Sequence=d.TransSequence and a.WorkPoint=d.WorkPoint
                    left join LANTAVIAInventory e on a.InvCode=e.InvCode and a.WorkPoint=e.WorkPoint
                    left join ICSASNDetail f on d.LotNo=f.LotNo and d.WorkPoint=f.WorkPoint
                    left join LANTAVIADeliveryNotice g on f.ASNCode=g.ASNCode and f.WorkPoint=g.WorkPoint
                    left join LANTAVIAInspection h on d.LotNo=h.LotNo and d.WorkPoint=h.WorkPoint
                    left join LANTAVIAWareHouseLotInfoLog i on d.LotNo=i.LotNo and d.WorkPoint=i.WorkPoint
                    left join (
                                                select c.TransCode,c.TransSequence,SUM(ISNULL(a.Quantity,0)) NGQTY,a.WorkPoint
                                                from LANTAVIADeliveryNotice a
                                                left join LANTAVIAInventoryLot b on a.EATTRIBUTE1=b.LotNo
                                                left join LANTAVIAInventoryLotDetail c on b.LotNo=c.LotNo
                                                group by c.TransCode,c.TransSequence,a.WorkPoint,DNType having  a.DNType='3'
			                    ) cc on a.POCode=cc.TransCode and a.Sequence=cc.TransSequence AND a.WorkPoint=cc.WorkPoint
                    left join (select SUM(Quantity)as rkqty,TransCode,TransSequence,WorkPoint  from LANTAVIAWareHouseLotInfoLog a
                    group by TransCode,TransSequence,WorkPoint) dd on a.POCode=dd.TransCode and a.Sequence=dd.TransSequence and a.WorkPoint=dd.WorkPoint
                    where 1=1");
            if (!string.IsNullOrWhiteSpace(queryJson))
            {


                if (!string.IsNullOrWhiteSpace(parJo["ORDERNO"].ToString()))
                {
                    strSql.Append(" and ORDERNO like @ORDERNO ");
                    parameter.Add(new SqlParameter("@ORDERNO", "%" + parJo["ORDERNO"].ToString() + "%"));
                }

                if (!string.IsNullOrWhiteSpace(parJo["POCode"].ToString()))
                {

                    strSql.Append(" and a.POCode like @POCode ");
                    parameter.Add(new SqlParameter("@POCode", "%" + parJo["POCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["BeginDate"].ToString()))
                {
                    strSql.Append(" and PODate >=@BeginDate ");
                    parameter.Add(new SqlParameter("@BeginDate", parJo["BeginDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(parJo["EndDate"].ToString()))
                {
                    strSql.Append(" and PODate <=@EndDate");
                    parameter.Add(new SqlParameter("@EndDate", parJo["EndDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(parJo["VenCode"].ToString()))
                {
                    strSql.Append(" and a.VenCode like @VenCode ");
                    parameter.Add(new SqlParameter("@VenCode", "%" + parJo["VenCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["VenName"].ToString()))
                {
                    strSql.Append(" and VenName like @VenName");
                    parameter.Add(new SqlParameter("@VenName", "%" + parJo["VenName"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["CreatePerson"].ToString()))
                {

                    strSql.Append(" and CreatePerson like @CreatePerson");
                    parameter.Add(new SqlParameter("@CreatePerson", "%" + parJo["CreatePerson"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["InvCode"].ToString()))
                {

                    strSql.Append(" and a.InvCode like @InvCode");
                    parameter.Add(new SqlParameter("@InvCode", "%" + parJo["InvCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(parJo["ReleaseState"].ToString()))
                {

                    var id = parJo["ReleaseState"].ToString();
                    if (id == "1")
                        strSql = strSql.Append(" and ReleaseState = '1'");
                    else if (id == "2")
                        strSql = strSql.Append(" and ReleaseState = '0'");
                }
                // Only vendor logins get a work-point and vendor limit in this list; other
                // operators see every work point.
                if (OperatorProvider.Provider.GetCurrent().RoleEnCode == "Vendor")
                {
                    var Location = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
                    strSql = strSql.Append(" AND a.WorkPoint in (" + Location + ")");
                    strSql = strSql.Append(" and a.VenCode='" + OperatorProvider.Provider.GetCurrent().UserCode + "'");
                }
                // string.Format runs after all clauses are appended and replaces {0} with the
                // external database name. Everything appended before it must therefore contain no
                // braces, which the fixed clauses and parameter names above satisfy.
                strSql = new StringBuilder(string.Format(strSql.ToString(), dt.Rows[0]["F_Description"].ToString()));
            }
            // This list has no organize-based pager and always goes through the plain repository
            // pager.
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);

        }
        /// <summary>
        /// Exports the chosen order lines with Chinese column captions, returning the whole result
        /// at once instead of a page.
        /// </summary>
        public DataTable GetPOListExport(string keyVaule)
        {
            string Organize = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            // The recursive CTE starts at the operator's organize and repeatedly adds organizes
            // whose F_ParentID matches a row already found. It yields that organize and all its
            // descendants. The organize id is inserted as a quoted literal.
            string strSql = (@"with
                            CTE
                            as
                            (
                                select * from Sys_SRM_Organize where F_Id='" + Organize + @"'
                                union all
                                select G.* from CTE inner join Sys_SRM_Organize as G
                                on CTE.F_Id=G.F_ParentID
                            )SELECT DISTINCT a.POCode AS 采购订单号,a.Sequence AS 采购单行号,CONVERT(NVARCHAR(50),CreateDateTime,23) as 单据日期,a.VenCode AS 供应商编码,VenName AS 供应商名称,CreatePerson AS 创建人,POType AS 采购类型,a.InvCode AS 物料编码,
c.INVNAME AS 物料名称,c.INVSTD AS 规格型号, --c.INVTYPE,a.ReMark
es.ProjectCode AS 项目号,UnitPrice AS 单价,
Quantity AS 数量,cast( cc.RECEIVEQTY as decimal(18,3)) AS 累计到货数量 ,
ff.TransQTY AS 累计入库数量,isnull(hh.returnqty,0) AS 已退货数量,isnull(gg.NGQTY,0) AS 拒收数量 ,  ii.TMQty as 累计包装数量,
    jj.ASNQty as 累计送货数量,
    ll.ConQty as 已包装未组托数量,
    mm.NOAsnQty as 已包装未送货数量,
    nn.DnQty as 已送货未到货数量,
    oo.NOInqty as 已到货未检验数量,
    kk.insQty as 已检验未入库,
CASE WHEN  ReleaseState='1' THEN '已发布'ELSE '未发布' END  AS 发布状态
,CONVERT(NVARCHAR(50),ArriveDate,23) as 计划到货日期,a.ArriveUser AS 交期一维护人,a.DeliveryDate AS 交期二,a.DeliveryUser AS 交期二维护人
,a.WorkPoint 组织 
FROM dbo.LANTAVIAPurchaseOrder a LEFT JOIN dbo.Sys_WorkPoint b ON a.WorkPoint=b.WorkPointCode
LEFT JOIN dbo.ICSINVENTORY c ON a.InvCode=c.INVCODE AND a.WorkPoint=c.WorkPoint
LEFT JOIN dbo.LANTAVIAVendor ven ON a.VenCode=ven.VenCode
LEFT JOIN dbo.LANTAVIAExtension es ON a.ExtensionID=es.ID
left join ( select cc.TransCode,cc.TransSequence,bb.InvCode ,sum(aa.Quantity) RECEIVEQTY from 
ICSASNdetail aa 
LEFT JOIN LANTAVIAInventoryLot bb ON aa.LotNo=bb.LotNo AND aa.WorkPoint=bb.WorkPoint
left join LANTAVIAInventoryLotDetail cc on bb.LOTNO=cc.LotNO
group by cc.TransCode,cc.TransSequence,bb.InvCode) cc on a.pocode=cc.TransCode and a.Sequence=cc.TransSequence
left join (
 select cc.TransCode,cc.TransSequence,dd.InvCode ItemCODE,sum(ee.Quantity) TransQTY
  FROM LANTAVIAInventoryLot dd 
  left join LANTAVIAInventoryLotDetail cc on dd.LOTNO=cc.LotNO
 left join LANTAVIAWareHouseLotInfolog ee on dd.LotNO=ee.LotNO 
 where ee.BusinessCode ='1'
group by cc.TransCode,cc.TransSequence,dd.InvCode) ff on a.pocode=ff.TransCode and a.Sequence=ff.TransSequence
left join (
select c.TransCode,c.TransSequence,sum(isnull(a.UnqualifiedQuantity,0)) NGQTY 
FROM LANTAVIAInspection a
LEFT JOIN LANTAVIAInventoryLot  b ON a.LotNo=b.lotno
left join LANTAVIAInventoryLotDetail c on b.LOTNO=c.LotNO
group by c.TransCode,c.TransSequence,b.EATTRIBUTE2
having b.EATTRIBUTE2 is null
 ) gg on a.POCode=gg.TransCode and a.Sequence=gg.TransSequence
left join (
select n.POCode,n.Sequence,sum(isnull(a.Quantity,0)) returnqty 
FROM LANTAVIADeliveryNotice a
INNER JOIN LANTAVIAPurchaseOrder n ON a.POID =n.POID AND a.PODetailID=n.PODetailID AND a.WorkPoint=n.WorkPoint
 group by POCode,n.Sequence,DNType HAVING  DNType='2' 
) hh on a.POCode=hh.POCode and a.Sequence=hh.Sequence
    -- 累计包装数量
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS TMQty, b.TransCode, b.TransSequence, a.WorkPoint
        FROM dbo.LANTAVIAInventoryLot a
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.LotNo = b.LotNo AND a.WorkPoint = b.WorkPoint
        GROUP BY b.TransCode, b.TransSequence, a.WorkPoint
    ) ii ON ii.TransCode = a.PoCode AND ii.TransSequence = a.Sequence AND a.WorkPoint = ii.WorkPoint
    -- 累计送货数量
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS ASNQty, b.TransCode, b.TransSequence, b.WorkPoint
        FROM dbo.ICSASNDetail a
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.LotNo = b.LotNo AND a.WorkPoint = b.WorkPoint
        GROUP BY b.TransCode, b.TransSequence, b.WorkPoint
    ) jj ON a.PoCode = jj.TransCode AND a.Sequence = jj.TransSequence AND a.WorkPoint = jj.WorkPoint
    -- 已检验未入库
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS insQty, b.TransCode, b.TransSequence, b.WorkPoint
        FROM dbo.LANTAVIAInspection a
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.LotNo = b.LotNo AND a.WorkPoint = b.WorkPoint
        LEFT JOIN dbo.LANTAVIAWareHouseLotInfoLog c ON b.LotNo = c.LotNo AND b.WorkPoint = c.WorkPoint
        WHERE c.LotNo IS NULL 
        GROUP BY b.TransCode, b.TransSequence, b.WorkPoint
    ) kk ON a.PoCode = kk.TransCode AND a.Sequence = kk.TransSequence AND a.WorkPoint = kk.WorkPoint
    -- 已包装未组托数量
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS ConQty, b.TransCode, b.TransSequence, a.WorkPoint
        FROM dbo.LANTAVIAInventoryLot a
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.LotNo = b.LotNo AND a.WorkPoint = b.WorkPoint
        LEFT JOIN dbo.LANTAVIAContainerLot c ON b.LotNo = c.LotNo AND b.WorkPoint = c.WorkPoint
        LEFT JOIN dbo.LANTAVIAContainer d ON c.ContainerID = d.ID AND c.WorkPoint = d.WorkPoint
        WHERE d.ContainerCode IS NULL 
        GROUP BY b.TransCode, b.TransSequence, a.WorkPoint
    ) ll ON a.PoCode = ll.TransCode AND a.Sequence = ll.TransSequence AND a.WorkPoint = ll.WorkPoint
    -- 已包装未送货数量
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS NOAsnQty, b.TransCode, b.TransSequence, a.WorkPoint
        FROM dbo.LANTAVIAInventoryLot a
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.LotNo = b.LotNo AND a.WorkPoint = b.WorkPoint
        LEFT JOIN dbo.LANTAVIAContainerLot c ON b.LotNo = c.LotNo AND b.WorkPoint = c.WorkPoint
        LEFT JOIN dbo.LANTAVIAContainer d ON c.ContainerID = d.ID AND c.WorkPoint = d.WorkPoint
        LEFT JOIN dbo.ICSASNDetail e ON a.LotNo = e.LotNo AND a.WorkPoint = e.WorkPoint
        WHERE e.LotNo IS NULL 
        GROUP BY b.TransCode, b.TransSequence, a.WorkPoint
    ) mm ON a.PoCode = mm.TransCode AND a.Sequence = mm.TransSequence AND a.WorkPoint = mm.WorkPoint
    -- 已送货未到货数量
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS DnQty, c.TransCode, c.TransSequence, a.WorkPoint
        FROM dbo.ICSASNDetail a 
        LEFT JOIN dbo.ICSASN b ON a.ASNCode = b.ASNCode AND a.WorkPoint = b.WorkPoint
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail c ON a.LotNo = c.LotNo AND a.WorkPoint = c.WorkPoint
        LEFT JOIN dbo.LANTAVIADeliveryNotice d ON b.ASNCode = d.ASNCode AND b.WorkPoint = d.WorkPoint AND d.DNType = '1'
        WHERE d.ASNCode IS NULL 
        GROUP BY c.TransCode, c.TransSequence, a.WorkPoint
    ) nn ON a.PoCode = nn.TransCode AND a.Sequence = nn.TransSequence AND a.WorkPoint = nn.WorkPoint
    -- 已到货未检验数量
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS NOInqty, e.TransCode, e.TransSequence, a.WorkPoint
        FROM dbo.LANTAVIADeliveryNotice a
        LEFT JOIN dbo.ICSASNDetail b ON a.ASNCode = b.ASNCode AND a.WorkPoint = b.WorkPoint
        LEFT JOIN dbo.LANTAVIAInspection c ON b.LotNo = c.LotNo AND b.WorkPoint = c.WorkPoint
        LEFT JOIN dbo.LANTAVIAInventory d ON c.InvCode = d.InvCode AND c.WorkPoint = d.WorkPoint
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail e ON c.LotNo = e.LotNo AND c.WorkPoint = e.WorkPoint
        WHERE c.LotNo IS NULL AND d.InvIQC = '1'
        GROUP BY e.TransCode, e.TransSequence, a.WorkPoint
    ) oo ON a.PoCode = oo.TransCode AND a.Sequence = oo.TransSequence AND a.WorkPoint = oo.WorkPoint
 WHERE 1=1  
");
            List<SqlParameter> idParameters = new List<SqlParameter>();
            // keyVaule is the comma list of line IDs. AddListParameters binds them as @ID0, @ID1
            // and so on, and these are the only parameters this query has.
            strSql = strSql + " and a.ID in (" + AddListParameters(keyVaule, "ID", idParameters) + ")";
            // Work points come from the operator's Location as raw SQL text, as in the list
            // queries.
            strSql = strSql + " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";

            // With an organize id and a non-vendor role, rows are limited to creators whose real
            // name belongs to a user whose role sits in the CTE's organize subtree. The CTE is
            // declared either way but is referenced only by this clause.
            if (!string.IsNullOrWhiteSpace(Organize) && Organize != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
                strSql += @" AND a.CreatePerson IN

                        (select F_RealName from CTE a
                         inner  JOIN sys_SRM_Role b ON a.F_ID=b.F_OrganizeId
                         inner JOIN sys_srm_user c ON b.F_ID=c.F_RoleID
                         )";
            }

            // idParameters holds only the ID parameters; the other values in this query are
            // already literal text.
            DataTable t = SqlHelper.GetDataTableBySql(strSql, idParameters.ToArray());
            return t;
        }
        /// <summary>
        /// Produces the same export as the ID-based overload, but driven by individual filter
        /// arguments. STNO matches POCode and ORDERNO matches the extension ProjectCode, each as a
        /// contains match.
        /// </summary>
        public DataTable GetPOListExport(string ORDERNO, string STNO, string BeginDate, string EndDate, string VenCode, string VenName, string InvCode, string PersonName, string POStatus, string IsAll)
        {
            string Organize = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            List<SqlParameter> parameter = new List<SqlParameter>();
            string strSql = (@"with
                            CTE
                            as
                            (
                                select * from Sys_SRM_Organize where F_Id='" + Organize + @"'
                                union all
                                select G.* from CTE inner join Sys_SRM_Organize as G
                                on CTE.F_Id=G.F_ParentID
                            )SELECT DISTINCT a.POCode AS 采购订单号,a.Sequence AS 采购单行号,CONVERT(NVARCHAR(50),CreateDateTime,23) as 单据日期,a.VenCode AS 供应商编码,VenName AS 供应商名称,CreatePerson AS 创建人,POType AS 采购类型,a.InvCode AS 物料编码,
c.INVNAME AS 物料名称,c.INVSTD AS 规格型号, --c.INVTYPE,a.ReMark
es.ProjectCode AS 项目号,UnitPrice AS 单价,
Quantity AS 数量,cast( cc.RECEIVEQTY as decimal(18,3)) AS 累计到货数量 ,
ff.TransQTY AS 累计入库数量,isnull(hh.returnqty,0) AS 已退货数量,isnull(gg.NGQTY,0) AS 拒收数量 ,  ii.TMQty as 累计包装数量,
    jj.ASNQty as 累计送货数量,
    ll.ConQty as 已包装未组托数量,
    mm.NOAsnQty as 已包装未送货数量,
    nn.DnQty as 已送货未到货数量,
    oo.NOInqty as 已到货未检验数量,
    kk.insQty as 已检验未入库,
CASE WHEN  ReleaseState='1' THEN '已发布'ELSE '未发布' END  AS 发布状态
,CONVERT(NVARCHAR(50),ArriveDate,23) as 计划到货日期,a.ArriveUser AS 交期一维护人,a.DeliveryDate AS 交期二,a.DeliveryUser AS 交期二维护人
,a.WorkPoint 组织
FROM dbo.LANTAVIAPurchaseOrder a LEFT JOIN dbo.Sys_WorkPoint b ON a.WorkPoint=b.WorkPointCode
LEFT JOIN dbo.ICSINVENTORY c ON a.InvCode=c.INVCODE AND a.WorkPoint=c.WorkPoint
LEFT JOIN dbo.LANTAVIAVendor ven ON a.VenCode=ven.VenCode
LEFT JOIN dbo.LANTAVIAExtension es ON a.ExtensionID=es.ID
left join ( select cc.TransCode,cc.TransSequence,bb.InvCode ,sum(aa.Quantity) RECEIVEQTY from 
ICSASNdetail aa 
LEFT JOIN LANTAVIAInventoryLot bb ON aa.LotNo=bb.LotNo AND aa.WorkPoint=bb.WorkPoint
left join LANTAVIAInventoryLotDetail cc on bb.LOTNO=cc.LotNO
group by cc.TransCode,cc.TransSequence,bb.InvCode) cc on a.pocode=cc.TransCode and a.Sequence=cc.TransSequence
left join (
 select cc.TransCode,cc.TransSequence,dd.InvCode ItemCODE,sum(ee.Quantity) TransQTY
  FROM LANTAVIAInventoryLot dd 
  left join LANTAVIAInventoryLotDetail cc on dd.LOTNO=cc.LotNO
 left join LANTAVIAWareHouseLotInfolog ee on dd.LotNO=ee.LotNO 
 where ee.BusinessCode ='1'
group by cc.TransCode,cc.TransSequence,dd.InvCode) ff on a.pocode=ff.TransCode and a.Sequence=ff.TransSequence
left join (
select c.TransCode,c.TransSequence,sum(isnull(a.UnqualifiedQuantity,0)) NGQTY 
FROM LANTAVIAInspection a
LEFT JOIN LANTAVIAInventoryLot  b ON a.LotNo=b.lotno
left join LANTAVIAInventoryLotDetail c on b.LOTNO=c.LotNO
group by c.TransCode,c.TransSequence,b.EATTRIBUTE2
having b.EATTRIBUTE2 is null
 ) gg on a.POCode=gg.TransCode and a.Sequence=gg.TransSequence
left join (
select n.POCode,n.Sequence,sum(isnull(a.Quantity,0)) returnqty 
FROM LANTAVIADeliveryNotice a
INNER JOIN LANTAVIAPurchaseOrder n ON a.POID =n.POID AND a.PODetailID=n.PODetailID AND a.WorkPoint=n.WorkPoint
 group by POCode,n.Sequence,DNType HAVING  DNType='2' 
) hh on a.POCode=hh.POCode and a.Sequence=hh.Sequence
 -- 累计包装数量
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS TMQty, b.TransCode, b.TransSequence, a.WorkPoint
        FROM dbo.LANTAVIAInventoryLot a
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.LotNo = b.LotNo AND a.WorkPoint = b.WorkPoint
        GROUP BY b.TransCode, b.TransSequence, a.WorkPoint
    ) ii ON ii.TransCode = a.PoCode AND ii.TransSequence = a.Sequence AND a.WorkPoint = ii.WorkPoint
    -- 累计送货数量
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS ASNQty, b.TransCode, b.TransSequence, b.WorkPoint
        FROM dbo.ICSASNDetail a
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.LotNo = b.LotNo AND a.WorkPoint = b.WorkPoint
        GROUP BY b.TransCode, b.TransSequence, b.WorkPoint
    ) jj ON a.PoCode = jj.TransCode AND a.Sequence = jj.TransSequence AND a.WorkPoint = jj.WorkPoint
    -- 已检验未入库
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS insQty, b.TransCode, b.TransSequence, b.WorkPoint
        FROM dbo.LANTAVIAInspection a
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.LotNo = b.LotNo AND a.WorkPoint = b.WorkPoint
        LEFT JOIN dbo.LANTAVIAWareHouseLotInfoLog c ON b.LotNo = c.LotNo AND b.WorkPoint = c.WorkPoint
        WHERE c.LotNo IS NULL 
        GROUP BY b.TransCode, b.TransSequence, b.WorkPoint
    ) kk ON a.PoCode = kk.TransCode AND a.Sequence = kk.TransSequence AND a.WorkPoint = kk.WorkPoint
    -- 已包装未组托数量
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS ConQty, b.TransCode, b.TransSequence, a.WorkPoint
        FROM dbo.LANTAVIAInventoryLot a
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.LotNo = b.LotNo AND a.WorkPoint = b.WorkPoint
        LEFT JOIN dbo.LANTAVIAContainerLot c ON b.LotNo = c.LotNo AND b.WorkPoint = c.WorkPoint
        LEFT JOIN dbo.LANTAVIAContainer d ON c.ContainerID = d.ID AND c.WorkPoint = d.WorkPoint
        WHERE d.ContainerCode IS NULL 
        GROUP BY b.TransCode, b.TransSequence, a.WorkPoint
    ) ll ON a.PoCode = ll.TransCode AND a.Sequence = ll.TransSequence AND a.WorkPoint = ll.WorkPoint
    -- 已包装未送货数量
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS NOAsnQty, b.TransCode, b.TransSequence, a.WorkPoint
        FROM dbo.LANTAVIAInventoryLot a
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.LotNo = b.LotNo AND a.WorkPoint = b.WorkPoint
        LEFT JOIN dbo.LANTAVIAContainerLot c ON b.LotNo = c.LotNo AND b.WorkPoint = c.WorkPoint
        LEFT JOIN dbo.LANTAVIAContainer d ON c.ContainerID = d.ID AND c.WorkPoint = d.WorkPoint
        LEFT JOIN dbo.ICSASNDetail e ON a.LotNo = e.LotNo AND a.WorkPoint = e.WorkPoint
        WHERE e.LotNo IS NULL 
        GROUP BY b.TransCode, b.TransSequence, a.WorkPoint
    ) mm ON a.PoCode = mm.TransCode AND a.Sequence = mm.TransSequence AND a.WorkPoint = mm.WorkPoint
    -- 已送货未到货数量
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS DnQty, c.TransCode, c.TransSequence, a.WorkPoint
        FROM dbo.ICSASNDetail a 
        LEFT JOIN dbo.ICSASN b ON a.ASNCode = b.ASNCode AND a.WorkPoint = b.WorkPoint
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail c ON a.LotNo = c.LotNo AND a.WorkPoint = c.WorkPoint
        LEFT JOIN dbo.LANTAVIADeliveryNotice d ON b.ASNCode = d.ASNCode AND b.WorkPoint = d.WorkPoint AND d.DNType = '1'
        WHERE d.ASNCode IS NULL 
        GROUP BY c.TransCode, c.TransSequence, a.WorkPoint
    ) nn ON a.PoCode = nn.TransCode AND a.Sequence = nn.TransSequence AND a.WorkPoint = nn.WorkPoint
    -- 已到货未检验数量
    LEFT JOIN (
        SELECT SUM(a.Quantity) AS NOInqty, e.TransCode, e.TransSequence, a.WorkPoint
        FROM dbo.LANTAVIADeliveryNotice a
        LEFT JOIN dbo.ICSASNDetail b ON a.ASNCode = b.ASNCode AND a.WorkPoint = b.WorkPoint
        LEFT JOIN dbo.LANTAVIAInspection c ON b.LotNo = c.LotNo AND b.WorkPoint = c.WorkPoint
        LEFT JOIN dbo.LANTAVIAInventory d ON c.InvCode = d.InvCode AND c.WorkPoint = d.WorkPoint
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail e ON c.LotNo = e.LotNo AND c.WorkPoint = e.WorkPoint
        WHERE c.LotNo IS NULL AND d.InvIQC = '1'
        GROUP BY e.TransCode, e.TransSequence, a.WorkPoint
    ) oo ON a.PoCode = oo.TransCode AND a.Sequence = oo.TransSequence AND a.WorkPoint = oo.WorkPoint
 WHERE 1=1   ");
            if (!string.IsNullOrWhiteSpace(ORDERNO))
            {
                strSql += " and es.ProjectCode like @ORDERNO";
                parameter.Add(new SqlParameter("@ORDERNO", "%" + ORDERNO + "%"));
            }
            if (!string.IsNullOrWhiteSpace(STNO))
            {
                strSql += " and POCode like @STNO";
                parameter.Add(new SqlParameter("@STNO", "%" + STNO + "%"));
            }
            if (!string.IsNullOrWhiteSpace(BeginDate))
            {
                // Dates compare as yyyy-mm-dd text, so the whole EndDate day is included.
                strSql += " and CONVERT(NVARCHAR(50),CreateDateTime,23) >= @BeginDate";
                parameter.Add(new SqlParameter("@BeginDate", BeginDate));
            }
            if (!string.IsNullOrWhiteSpace(EndDate))
            {
                strSql += " and CONVERT(NVARCHAR(50),CreateDateTime,23) <= @EndDate";
                parameter.Add(new SqlParameter("@EndDate", EndDate));
            }
            if (!string.IsNullOrWhiteSpace(VenCode))
            {
                strSql += " and a.VenCode like @VenCode";
                parameter.Add(new SqlParameter("@VenCode", "%" + VenCode + "%"));
            }
            if (!string.IsNullOrWhiteSpace(VenName))
            {
                strSql += " and VenName like @VenName";
                parameter.Add(new SqlParameter("@VenName", "%" + VenName + "%"));
            }
            if (!string.IsNullOrWhiteSpace(InvCode))
            {
                strSql += " and a.InvCode like @InvCode";
                parameter.Add(new SqlParameter("@InvCode", "%" + InvCode + "%"));
            }
            if (!string.IsNullOrWhiteSpace(PersonName))
            {
                strSql += " and a.CreatePerson like @PersonName";
                parameter.Add(new SqlParameter("@PersonName", "%" + PersonName + "%"));
            }
            // POStatus "1" keeps released lines and "2" keeps ReleaseState '0' lines. Any other
            // value leaves the release state unfiltered.
            if (POStatus == "1")
                strSql = strSql + " and a.ReleaseState = '1'";
            else if (POStatus == "2")
                strSql = strSql + " and a.ReleaseState = '0'";
            // IsAll keeps only lines whose cumulative arrived quantity is below the ordered
            // quantity, with "1" and "2" choosing opposite orderings of PreArriveDate against
            // ArriveDate. A line with no arrivals has a NULL sum, so the comparison is unknown and
            // the line is left out under either value.
            if (IsAll == "1")
            {
                strSql = strSql + " and cast( cc.RECEIVEQTY as decimal(18,3))<Quantity and PreArriveDate>ArriveDate";
            }
            else if (IsAll == "2")
            {
                strSql = strSql + " and cast( cc.RECEIVEQTY as decimal(18,3))<Quantity and PreArriveDate<ArriveDate";
            }
            // Vendor logins are limited to their own VenCode, and every operator is limited to the
            // work points in Location, before the organize clause is added.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode == "Vendor")
            {
                strSql = strSql + " and a.VenCode='" + OperatorProvider.Provider.GetCurrent().UserCode + "'";
            }
            strSql = strSql + " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            if (!string.IsNullOrWhiteSpace(Organize) && Organize != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
                strSql += @" AND a.CreatePerson IN

                        (select F_RealName from CTE a
                         inner  JOIN sys_SRM_Role b ON a.F_ID=b.F_OrganizeId
                         inner JOIN sys_srm_user c ON b.F_ID=c.F_RoleID
                         )";
            }
            // Only the filter values travel as parameters; the work points, vendor code and
            // organize id are already literal text in strSql.
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, parameter.ToArray());
            return dt;
        }

        /// <summary>
        /// 判断是否可以修改发布过的采购订单
        /// </summary>
        /// <param name="CartonNo"></param>
        /// <returns></returns>
        public string CheckIsAgaion(string CartonNo, string PORow)
        {
            // Reports how far the given orders have progressed, as a code. It returns "" when no
            // order rows match, "0" when no lots exist for them, "1" when the container query
            // returns nothing, "2" when there is no ASN detail, and "3" once an ASN detail exists.
            // CartonNo carries the order codes and PORow the work points. Each query builds its
            // own parameter list from these same two strings.
            string IsCan = string.Empty;
            List<SqlParameter> orderParameters = new List<SqlParameter>();
            List<SqlParameter> lotParameters = new List<SqlParameter>();
            List<SqlParameter> containerParameters = new List<SqlParameter>();
            List<SqlParameter> asnParameters = new List<SqlParameter>();
            // Only whether rows exist matters here; the ArriveDate values are not read.
            string sql = @"SELECT ArriveDate FROM LANTAVIAPurchaseOrder WHERE POCODE IN (" + AddListParameters(CartonNo, "Code", orderParameters) + @") AND WorkPOint IN (" + AddListParameters(PORow, "WorkPoint", orderParameters) + ")";
            DataTable dtD = SqlHelper.GetDataTableBySql(sql, orderParameters.ToArray());

            if (dtD != null && dtD.Rows.Count > 0)
            {
                string sql1 = @"
                        SELECT  * FROM dbo.LANTAVIAInventoryLot a 
                            left join LANTAVIAInventoryLotDetail c on a.LotNo=c.LotNo
							WHERE c.TransCode IN (" + AddListParameters(CartonNo, "Code", lotParameters) + @") AND c.WorkPOint IN (" + AddListParameters(PORow, "WorkPoint", lotParameters) + ")";
                DataTable dtB = SqlHelper.GetDataTableBySql(sql1, lotParameters.ToArray()); //是否打印过箱码

                if (dtB != null && dtB.Rows.Count > 0)
                {
                    string sql11 = @"SELECT  * FROM dbo.LANTAVIAInventoryLot a 
                            left join LANTAVIAInventoryLotDetail b on a.LotNo=b.LotNo
							LEFT JOIN LANTAVIAContainerLot c ON  a.LotNo=c.LotNo AND a.WorkPoint=c.WorkPoint
							WHERE b.TransCode IN (" + AddListParameters(CartonNo, "Code", containerParameters) + @") AND b.WorkPOint IN (" + AddListParameters(PORow, "WorkPoint", containerParameters) + ")";

                    DataTable dtC = SqlHelper.GetDataTableBySql(sql11, containerParameters.ToArray());   //是否组托

                    if (dtC != null && dtC.Rows.Count > 0)
                    {
                        string sql111 = @"	SELECT *
                        FROM dbo.ICSASNDetail a 
                        LEFT JOIN dbo.LANTAVIAInventoryLot b ON a.LotNo =b.LotNo AND a.WorkPoint=b.WorkPoint
						left join LANTAVIAInventoryLotDetail c on a.LotNo=c.LotNo
							WHERE c.TransCode IN (" + AddListParameters(CartonNo, "Code", asnParameters) + @") AND c.WorkPOint IN (" + AddListParameters(PORow, "WorkPoint", asnParameters) + ")";

                        DataTable dtS = SqlHelper.GetDataTableBySql(sql111, asnParameters.ToArray());  //是否送货

                        if (dtS != null && dtS.Rows.Count > 0)
                        {
                            // An ASN detail for any lot of the listed orders gives "3", the
                            // furthest stage this check reports.
                            IsCan = "3";
                        }
                        else
                        {
                            // "2" means lot rows were found but no ASN detail refers to them.
                            IsCan = "2";
                        }
                    }
                    else
                    {
                        IsCan = "1";
                    }



                }
                else
                {
                    IsCan = "0";
                }

            }
            return IsCan;

        }

        /// <summary>
        /// 获取料号子表list（输入列名查找对应字段）
        /// </summary>
        /// <param name="BeginTime"></param>
        /// <param name="EndTime"></param>
        /// <returns></returns>
        public DataTable SelectColumnName(string BeginTime, string EndTime)
        {
            // Returns the enabled extension columns as code and caption, ordered by EATTRIBUTE1
            // cast to int. A non-numeric EATTRIBUTE1 makes that cast fail in SQL Server.
            string Location = OperatorProvider.Provider.GetCurrent().Location;
            string sql = @"select ColCode,	ColName  from LANTAVIAExtensionEnable
where Enable=1 
order by cast(EATTRIBUTE1 as int)";
            sql = string.Format(sql, Location.TrimEnd(','));
            DataTable dt = SqlHelper.GetDataTableBySql(sql);
            return dt;
        }
        /// <summary>
        /// 获取列名之外的自建表的字段
        /// </summary>
        /// <param name="BeginTime"></param>
        /// <param name="EndTime"></param>
        /// <returns></returns>
        public DataTable SelectTableColumnName(string BeginTime, string EndTime)
        {
            // Returns the enabled custom-table columns with their table code, column code (as
            // Code) and name, in MTIME order.
            string sql = @"select TableCode, ColumnCode AS  Code,Name  from ICSSRMColumnEnable
                            where Enable=1  order by MTIME";
            DataTable dt = SqlHelper.GetDataTableBySql(sql);
            return dt;
        }
        #endregion
        #region 采购子表数据BB
        /// <summary>
        /// 获取采购子表数据BYBB
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJsonBYBB(string POCode, ref Pagination jqgridparam, string WorkPoint)
        {

            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();

            // Like GetSubGridJson, but also returns the line ID, the order code under the shared
            // name Code, and EATTRIBUTE2 and EATTRIBUTE5. EATTRIBUTE5 is the remark column that
            // SaveRemark writes by ID.
            StringBuilder strSql = new StringBuilder(@"SELECT a.ID, a.POCode as Code,a.Sequence,a.InvCode,b.InvName,b.INVSTD,b.InvUnit,a.Quantity,a.ArriveDate,a.DeliveryDate,
                            CONVERT(NVARCHAR(50), a.PlanArriveDate,23) as PreArriveDate,CONVERT(NVARCHAR(50),a.ReleaseDate,23) as ReleaseDate,
                            c.ProjectCode,b.InvDesc,b.ClassName,a.EATTRIBUTE2,a.EATTRIBUTE5
                            FROM dbo.LANTAVIAPurchaseOrder a 
                            LEFT JOIN dbo.LANTAVIAInventory b ON a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
                          	LEFT JOIN dbo.LANTAVIAExtension c ON a.ExtensionID=c.ID AND a.WorkPoint=c.WorkPoint
                         WHERE a.POCode=@POCode and a.WorkPoint=@WorkPoint ");
            parameter.Add(new SqlParameter("@POCode", POCode ?? string.Empty));
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? string.Empty));


            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// 获取委外订单子表数据 BY BB
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJsonWWByBB(string OOCode, ref Pagination jqgridparam, string WorkPoint)
        {
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();

            // The outsourcing counterpart returns OOCode as Code, so both line grids share the
            // same column names.
            StringBuilder strSql = new StringBuilder(@"SELECT a.ID, a.OOCode as Code, a.Sequence,a.InvCode,b.InvName,b.INVSTD,b.InvUnit,a.Quantity,a.ArriveDate,a.DeliveryDate,
                            CONVERT(NVARCHAR(50), a.PlanArriveDate,23) as PreArriveDate,CONVERT(NVARCHAR(50),a.ReleaseDate,23) as ReleaseDate,
                            c.ProjectCode,b.InvDesc,b.ClassName,a.EATTRIBUTE2,a.EATTRIBUTE5
                            FROM dbo.LANTAVIAOutsourcingOrder a 
                            LEFT JOIN dbo.LANTAVIAInventory b ON a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
	                        LEFT JOIN dbo.LANTAVIAExtension c ON a.ExtensionID=c.ID AND a.WorkPoint=c.WorkPoint
                         WHERE a.OOCode=@OOCode and a.WorkPoint=@WorkPoint");
            parameter.Add(new SqlParameter("@OOCode", OOCode ?? string.Empty));
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? string.Empty));


            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        public String SaveRemark(string keyValue, string Type)
        {
            string UserCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string RealName = OperatorProvider.Provider.GetCurrent().UserName;
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string sqls = "";
            string sql = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();
            int index = 0;
            // keyValue must be a JSON array whose elements are objects. Each element is cast to
            // JObject, and its ID and Remark keys are read with ToString().
            JArray ja = (JArray)JsonConvert.DeserializeObject(keyValue);
            foreach (var a in ja)
            {
                JObject item = (JObject)a;
                if (Type == "1")
                {
                    // Rows are matched by ID alone, without a work-point condition.
                    sql += @"  update LANTAVIAPurchaseOrder set EATTRIBUTE5=@Remark" + index + " where ID=@ID" + index + @"
                ";
                }
                else
                {
                    sql += @"  update LANTAVIAOutsourcingOrder set EATTRIBUTE5=@Remark" + index + " where ID=@ID" + index + @"
                ";
                }
                parameters.Add(new SqlParameter("@Remark" + index, item["Remark"].ToString()));
                parameters.Add(new SqlParameter("@ID" + index, item["ID"].ToString()));
                index++;

            }
            try
            {
                // A positive count leaves sqls empty. Errors are caught and returned as text
                // instead of being thrown, unlike the release methods.
                if (SqlHelper.CmdExecuteNonQueryLi(sql, parameters.ToArray()) > 0)
                {

                }
                else
                    sqls = "保存失败";
            }
            catch (Exception ex)
            {
                sqls = ex.Message;
            }
            return sqls;
        }

        #endregion
    }
}
