/*
 * Reads and edits the extra attribute columns EATTRIBUTE11 to EATTRIBUTE23 of the
 * LANTAVIAInventory table for a material-maintenance screen. GetGridJson and GetInvInfo build the
 * same role-dependent query. Users whose role code is "Vendor" see only materials joined to
 * purchase orders carrying their own user code; everyone else queries the inventory table
 * directly, and optional substring filters are added as parameters. UpdateLANTAVIAInventory saves
 * one edited row sent as JSON. SetData_PR applies the same UPDATE to each valid row of an uploaded
 * Excel sheet. Every method except GetLANTAVIAInventoryInfo reads the signed-in operator from
 * OperatorProvider each time it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using AlviZo.Repository;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Domain._03_Entity.AlviZoPR;
using AlviZo.Code;
using AlviZo.Data.Extensions;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using AlviZo.Data;
using System.Data.Common;

namespace AlviZo.Application.BELBENEX
{
    /// <summary>
    /// GetGridJson and GetLANTAVIAInventoryInfo query through this.Repository(), which comes from
    /// the RepositoryFactory base. The other methods call SqlHelper directly.
    /// </summary>
    public   class InvMaintenanceApp : RepositoryFactory<LANTAVIAVendor>
    {

        /// <summary>
        /// Returns one page of grid rows. jqgridparam is passed by ref into FindTablePageBySql, so
        /// that call can write paging values back to the caller.
        /// </summary>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        { 
            // The filter block below reads the keys InvCode, InvName, VenCode and VenName with
            // jarr[key].ToString(). A missing key gives null from the JObject indexer, so the
            // query JSON must carry all four keys, even if they are empty.
            var jarr = queryJson.ToJObject();
            List<DbParameter> listParams = new List<DbParameter>();
            string strSql = string.Empty;
            // The vendor query joins purchase-order lines, so a material on three of the vendor's
            // orders yields three identical rows. DISTINCT collapses them to one.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode == "Vendor")
            {
                // EATTRIBUTE19 is stored as '1' or '0' and shown as '是' or '否'. Any other stored
                // value, including NULL, shows as an empty string.
                strSql = @"select DISTINCT b.ID, b.InvCode,b.InvName, b.EATTRIBUTE11,b.EATTRIBUTE12,b.EATTRIBUTE13,b.EATTRIBUTE14,b.EATTRIBUTE15,b.EATTRIBUTE16,b.EATTRIBUTE17,b.EATTRIBUTE18,
case when b.EATTRIBUTE19='1' THEN '是' when  b.EATTRIBUTE19='0' then '否' else '' end as EATTRIBUTE19,
                        b.EATTRIBUTE20,b.EATTRIBUTE21,b.EATTRIBUTE22,b.EATTRIBUTE23 , b.WorkPoint from LANTAVIAPurchaseOrder a 
                        inner  join LANTAVIAInventory b on a.InvCode=b.InvCode and a.WorkPoint=b.WorkPoint 
                        where 1=1  and a.VenCode=@VenCode  ";
                // The vendor's login user code is matched against the purchase order's VenCode.
                listParams.Add(new SqlParameter("@VenCode", OperatorProvider.Provider.GetCurrent().UserCode));
            }
            else
            {
                // Non-vendors read the inventory table alone, so there is no join and no DISTINCT.
                strSql = @"select b.ID,
                    b.InvCode,b.InvName, b.EATTRIBUTE11,b.EATTRIBUTE12,b.EATTRIBUTE13,b.EATTRIBUTE14,b.EATTRIBUTE15,b.EATTRIBUTE16,b.EATTRIBUTE17,b.EATTRIBUTE18,
             case when b.EATTRIBUTE19='1' THEN '是' when  b.EATTRIBUTE19='0' then '否' else '' end as EATTRIBUTE19,
b.EATTRIBUTE20,b.EATTRIBUTE21,b.EATTRIBUTE22,b.EATTRIBUTE23  , b.WorkPoint
                    from LANTAVIAInventory b 
                    where 1=1     ";
            }


            //如果是工贸查看则可查看所有订单
            #region 查询条件
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                // Each filter adds an "and" clause after the "where 1=1" base. It matches a
                // substring with '%'+@p+'%'. The value is passed as typed, so a % or _ in it also
                // acts as a wildcard.
                if (!string.IsNullOrWhiteSpace(jarr["InvCode"].ToString()))
                {
                    strSql = strSql + " and b.InvCode like '%'+@InvCode+'%' ";
                    listParams.Add(new SqlParameter("@InvCode", jarr["InvCode"].ToString()));
                }   

                if (!string.IsNullOrWhiteSpace(jarr["InvName"].ToString()))
                {
                    strSql = strSql + " and b.InvName like '%'+@InvName+'%' ";
                    listParams.Add(new SqlParameter("@InvName", jarr["InvName"].ToString()));
                }
                // The VenCode and VenName filters search EATTRIBUTE20 and EATTRIBUTE21. Both
                // update methods fill these with the code and name of the user who last maintained
                // the row.
                if (!string.IsNullOrWhiteSpace(jarr["VenCode"].ToString()))
                {
                    strSql = strSql + " and b.EATTRIBUTE20 like '%'+@EATTRIBUTE20+'%' ";
                    listParams.Add(new SqlParameter("@EATTRIBUTE20", jarr["VenCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jarr["VenName"].ToString()))
                {
                    strSql = strSql + " and b.EATTRIBUTE21 like '%'+@EATTRIBUTE21+'%' ";
                    listParams.Add(new SqlParameter("@EATTRIBUTE21", jarr["VenName"].ToString()));
                }
            }
            #endregion
            // Every role except "admin", vendors included, is limited to the operator's work
            // points. Location must be a comma-separated list usable inside IN (...); a trailing
            // comma is trimmed first.
            if(OperatorProvider.Provider.GetCurrent().RoleEnCode!="admin")
            {
                strSql += " and b.WorkPoint in ("+OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',')+")";
            }
            return this.Repository().FindTablePageBySql(strSql.ToString(), listParams.ToArray(), ref jqgridparam);
        }

        #region 获取物料信息
        /// <summary>
        /// 获取物料信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetLANTAVIAInventoryInfo(string InvCode, string WorkPoint)
        {
            // Returns the attributes of one material at one work point. EATTRIBUTE14 is not in its
            // column list.
            try
            {
                DataTable dtLANTAVIAInventory = new DataTable();
                List<DbParameter> listParams = new List<DbParameter>();
                string strSql = @"select b.InvCode,b.InvName, b.EATTRIBUTE11,b.EATTRIBUTE12,b.EATTRIBUTE13,b.EATTRIBUTE15,b.EATTRIBUTE16,b.EATTRIBUTE17,b.EATTRIBUTE18,
                    b.EATTRIBUTE19,b.EATTRIBUTE20,b.EATTRIBUTE21,b.EATTRIBUTE22,b.EATTRIBUTE23  
                                from LANTAVIAInventory b
                                WHERE 1=1 AND b.InvCode='{0}' and b.WorkPoint='{1}' ";

                // The values go into quoted literals, so each single quote is doubled: O'Neil
                // becomes O''Neil. A null argument becomes an empty string and matches only rows
                // whose value is empty.
                strSql = string.Format(strSql, (InvCode ?? "").Replace("'", "''"), (WorkPoint ?? "").Replace("'", "''"));
                return this.Repository().FindTableBySql(strSql.ToString());
            }
            catch (Exception ex)
            {
                // The rethrow keeps only the message, so callers see a plain Exception without the
                // original type or stack trace.
                throw new Exception(ex.Message.ToString());
            }
        }
        #endregion
        #region 更新物料表ICSInventory

        /// <summary>
        /// 更新物料表ICSInventory
        /// </summary>
        /// <returns></returns>
        public string UpdateLANTAVIAInventory(string keyValue)
        {
            // keyValue is the edited row as JSON. Keys EATTRIBUTE11 to EATTRIBUTE19 and InvCode
            // must all be present, because each one is read with ToString().
            JObject jqValue = keyValue.ToJObject();
            string strUserCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string strUserName = OperatorProvider.Provider.GetCurrent().UserName;
            string strLocation = OperatorProvider.Provider.GetCurrent().Location;
            // An empty string means success; "维护失败" is returned when no row matched.
            string strResult = "";
            #region 更新物料表
            string strSqlLANTAVIAInventory = String.Empty;
            #region 更新物料
            // EATTRIBUTE20 and EATTRIBUTE21 are overwritten with the current user's code and name,
            // and EATTRIBUTE22 gets the database server's current time. The WHERE clause matches
            // InvCode alone, so rows with that code at every work point get the same values.
            strSqlLANTAVIAInventory = @"UPDATE dbo.LANTAVIAInventory set 
EATTRIBUTE11=@EATTRIBUTE11
,EATTRIBUTE12=@EATTRIBUTE12
,EATTRIBUTE13=@EATTRIBUTE13
,EATTRIBUTE14=@EATTRIBUTE14
,EATTRIBUTE15=@EATTRIBUTE15
,EATTRIBUTE16=@EATTRIBUTE16
,EATTRIBUTE17=@EATTRIBUTE17
,EATTRIBUTE18=@EATTRIBUTE18
,EATTRIBUTE19=@EATTRIBUTE19
,EATTRIBUTE20=@EATTRIBUTE20
,EATTRIBUTE21=@EATTRIBUTE21
,EATTRIBUTE22=getdate() 
WHERE InvCode=@InvCode";
            // The (object)... ?? DBNull.Value casts turn a null user code or name into DBNull.
            // ADO.NET treats a parameter whose Value is null as not supplied.
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@EATTRIBUTE11", jqValue["EATTRIBUTE11"].ToString()),
                new SqlParameter("@EATTRIBUTE12", jqValue["EATTRIBUTE12"].ToString()),
                new SqlParameter("@EATTRIBUTE13", jqValue["EATTRIBUTE13"].ToString()),
                new SqlParameter("@EATTRIBUTE14", jqValue["EATTRIBUTE14"].ToString()),
                new SqlParameter("@EATTRIBUTE15", jqValue["EATTRIBUTE15"].ToString()),
                new SqlParameter("@EATTRIBUTE16", jqValue["EATTRIBUTE16"].ToString()),
                new SqlParameter("@EATTRIBUTE17", jqValue["EATTRIBUTE17"].ToString()),
                new SqlParameter("@EATTRIBUTE18", jqValue["EATTRIBUTE18"].ToString()),
                new SqlParameter("@EATTRIBUTE19", jqValue["EATTRIBUTE19"].ToString()),
                new SqlParameter("@EATTRIBUTE20", (object)strUserCode ?? DBNull.Value),
                new SqlParameter("@EATTRIBUTE21", (object)strUserName ?? DBNull.Value),
                new SqlParameter("@InvCode", jqValue["InvCode"].ToString())
            };
            #endregion
            try
            {
                // The return value is treated as the number of affected rows. Zero means InvCode
                // matched nothing.
                if (SqlHelper.CmdExecuteNonQueryLi(strSqlLANTAVIAInventory, parameters) > 0)
                {

                }
                else
                {
                    strResult = "维护失败";
                }
            }
            catch (Exception ex)
            {
                // Only the message is passed on to the caller.
                throw new Exception(ex.Message);
            }
            #endregion

            return strResult;

        }
        #endregion


        /// <summary>
        /// 导入物料维护信息
        /// </summary>
        /// <returns></returns>
        public string SetData_PR(string savePath)
        {

            // strResult collects a ';'-terminated note for each unknown material code. The notes
            // are appended to the success text or to the exception message.
            string strResult = "";
            try
            {
                // The sheet must have every header read below. Indexing a DataRow by a column name
                // that does not exist throws ArgumentException, which the catch turns into an
                // import error.
                DataTable dt = FileToExcel.ExcelToTable(savePath); //读取Excel文件到DataBable
                #region 登录信息
                string strUserCode = OperatorProvider.Provider.GetCurrent().UserCode;  //登录ID
                string strUserName = OperatorProvider.Provider.GetCurrent().UserName;  //登录名称
                string strLocation = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');            //登入地点
                #endregion
                SqlConnection conn = SqlHelper.GetDataCenterConn();

                // This is the same UPDATE as in UpdateLANTAVIAInventory: it matches on InvCode
                // only and stamps the importing user and getdate().
                string strBath = @"UPDATE dbo.LANTAVIAInventory set 
                                EATTRIBUTE11=@EATTRIBUTE11
                                ,EATTRIBUTE12=@EATTRIBUTE12
                                ,EATTRIBUTE13=@EATTRIBUTE13
                                ,EATTRIBUTE14=@EATTRIBUTE14
                                ,EATTRIBUTE15=@EATTRIBUTE15
                                ,EATTRIBUTE16=@EATTRIBUTE16
                                ,EATTRIBUTE17=@EATTRIBUTE17
                                ,EATTRIBUTE18=@EATTRIBUTE18
                                ,EATTRIBUTE19=@EATTRIBUTE19
                                ,EATTRIBUTE20=@EATTRIBUTE20
                                ,EATTRIBUTE21=@EATTRIBUTE21
                                ,EATTRIBUTE22=getdate() 
                                WHERE InvCode=@InvCode";
                // Rows are validated and collected here, and updates run only after the whole
                // sheet is scanned. A blank code in any row therefore throws before any row is
                // written.
                List<SqlParameter[]> listRowParams = new List<SqlParameter[]>();
                int CountIndex = 0;

                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        #region 变量
                        string strSpeciality = "";  //管制
                        string strID = Guid.NewGuid().ToString();
                        #endregion
                        #region 数据验证
                        // One blank material code aborts the whole import.
                        if (string.IsNullOrWhiteSpace(row["物料编码"].ToString())) throw new Exception("物料编码不能为空！");
                        // Existence is checked against ICSINVENTORY, not the table being updated.
                        // With codes A (found) and B (missing), one parameter set is queued and
                        // strResult becomes "物料编码B不存在;". The loop then continues.
                        string strSqlInventory = "SELECT INVName FROM ICSINVENTORY WHERE INVCODE=@InvCode";
                        DataTable dtInventory = SqlHelper.GetDataTableBySql(strSqlInventory, new SqlParameter[] { new SqlParameter("@InvCode", row["物料编码"].ToString()) });
                        if (dtInventory == null || dtInventory.Rows.Count <= 0)
                        {
                            //判断页面数据物料是否存在
                            strResult = strResult + "物料编码" + row["物料编码"].ToString() + "不存在;";
                        }
                        else
                        {
                            string strInvName = "";
                            strInvName = dtInventory.Rows[0]["INVName"].ToString();

                            // Only "1" or "是" count as food-safety grade. Any other value, empty
                            // included, is stored as "0", which the list queries display as "否".
                            if (row["是否食品安全级"].ToString() == "1" || row["是否食品安全级"].ToString() == "是")
                            { strSpeciality = "1"; }
                            else
                            {
                                strSpeciality = "0";
                            }
                            listRowParams.Add(new SqlParameter[]
                            {
                                new SqlParameter("@EATTRIBUTE11", row["原材料厂商"].ToString()),
                                new SqlParameter("@EATTRIBUTE12", row["UL证书编号"].ToString()),
                                new SqlParameter("@EATTRIBUTE13", row["工厂UL编号"].ToString()),
                                new SqlParameter("@EATTRIBUTE14", row["采购贸易商"].ToString()),
                                new SqlParameter("@EATTRIBUTE15", row["版本"].ToString()),
                                new SqlParameter("@EATTRIBUTE16", row["制造商"].ToString()),
                                new SqlParameter("@EATTRIBUTE17", row["地址"].ToString()),
                                new SqlParameter("@EATTRIBUTE18", row["重量"].ToString()),
                                new SqlParameter("@EATTRIBUTE19", strSpeciality),
                                new SqlParameter("@EATTRIBUTE20", (object)strUserCode ?? DBNull.Value),
                                new SqlParameter("@EATTRIBUTE21", (object)strUserName ?? DBNull.Value),
                                new SqlParameter("@InvCode", row["物料编码"].ToString())
                            });

                        }
                        #endregion

                    }

                }

                // CountIndex sums the affected rows of every queued UPDATE. Because each UPDATE
                // matches by InvCode alone, one sheet row adds more than one when the code exists
                // at several work points.
                foreach (SqlParameter[] rowParams in listRowParams)
                {
                    CountIndex += SqlHelper.CmdExecuteNonQueryLi(strBath, rowParams);
                }

                // With A updating one row and B missing, the result is "导入成功物料编码B不存在". If nothing
                // changed, because every code was missing or matched no inventory row, the method
                // throws instead.
                if (CountIndex > 0)
                {
                    strResult = "导入成功" + strResult.TrimEnd(';');
                }
                else
                {
                    throw new Exception("无有效的导入数据！");
                }
                return strResult;
            }
            catch (Exception ex)
            {
                // Every failure, including the "no valid data" throw above, is rewrapped with the
                // notes gathered so far in front of the message.
                throw new Exception(strResult + "异常信息:" + ex.Message.ToString() + "！");
            }


        }

        #region 获取物料维护列表
        /// <summary>
        /// 获取物料维护列表
        /// </summary>
        /// <param name="InvCode">物料编码</param>
        /// <param name="InvName">物料名称</param>
        /// <param name="VenCode">厂商编码</param>
        /// <param name="VenName">厂商名称</param>
        /// <returns></returns>
        public DataTable GetInvInfo(string InvCode, string InvName, string VenCode, string VenName)
        {

            #region 获取可查看所有厂商
            // Builds the same role-dependent list as GetGridJson, but from plain string filters,
            // with no work-point restriction and no paging. The column aliases include every
            // header SetData_PR reads, plus 物料名称, which the import ignores. The '是' or '否' shown
            // in the food-safety column is also accepted back by the import.
            List<SqlParameter> listParams = new List<SqlParameter>();
            string strSql = string.Empty;
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode == "Vendor")
            {
                // DISTINCT covers only the displayed columns, without b.ID, so duplicate order
                // lines for one material collapse to one row.
                strSql = @"select DISTINCT  b.InvCode as '物料编码'
,b.InvName as '物料名称', 
b.EATTRIBUTE11 as '原材料厂商',
b.EATTRIBUTE12 as 'UL证书编号',
b.EATTRIBUTE13 as '工厂UL编号',
b.EATTRIBUTE14 as '采购贸易商',
b.EATTRIBUTE15 as '版本',
b.EATTRIBUTE16 as '制造商',
b.EATTRIBUTE17 as '地址',
b.EATTRIBUTE18 as '重量',
case when b.EATTRIBUTE19='1' THEN '是' when  b.EATTRIBUTE19='0' then '否' else '' end as '是否食品安全级'
                        from LANTAVIAPurchaseOrder a 
                        inner  join LANTAVIAInventory b on a.InvCode=b.InvCode and a.WorkPoint=b.WorkPoint 
                        where 1=1  and a.VenCode=@VenCode  ";
                listParams.Add(new SqlParameter("@VenCode", OperatorProvider.Provider.GetCurrent().UserCode));
            }
            else
            {
                strSql = @"select b.InvCode as '物料编码'
,b.InvName as '物料名称', 
b.EATTRIBUTE11 as '原材料厂商',
b.EATTRIBUTE12 as 'UL证书编号',
b.EATTRIBUTE13 as '工厂UL编号',
b.EATTRIBUTE14 as '采购贸易商',
b.EATTRIBUTE15 as '版本',
b.EATTRIBUTE16 as '制造商',
b.EATTRIBUTE17 as '地址',
b.EATTRIBUTE18 as '重量',
case when b.EATTRIBUTE19='1' THEN '是' when  b.EATTRIBUTE19='0' then '否' else '' end as '是否食品安全级'
                    from LANTAVIAInventory b 
                    where 1=1     ";
            }


            //如果是工贸查看则可查看所有订单
            #region 查询条件
           
            if (!string.IsNullOrWhiteSpace(InvCode))
            {
                // Null or whitespace-only filter arguments are skipped, so passing all four empty
                // lists every visible material.
                strSql = strSql + " and b.InvCode like '%'+@InvCode+'%'";
                listParams.Add(new SqlParameter("@InvCode", InvCode));
            }
            if (!string.IsNullOrWhiteSpace(InvName))
            {
                strSql = strSql + " and b.InvName like '%'+@InvName+'%'";
                listParams.Add(new SqlParameter("@InvName", InvName));
            }

            // Like GetGridJson, this vendor filter searches EATTRIBUTE20, the code of the user who
            // last saved the row.
            if (!string.IsNullOrWhiteSpace(VenCode))
            {
                strSql = strSql + " and b.EATTRIBUTE20 like '%'+@EATTRIBUTE20+'%'";
                listParams.Add(new SqlParameter("@EATTRIBUTE20", VenCode));
            }

            
            if (!string.IsNullOrWhiteSpace(VenName))
            {
                strSql = strSql + " and b.EATTRIBUTE21 like '%'+@EATTRIBUTE21+'%'";
                listParams.Add(new SqlParameter("@EATTRIBUTE21", VenName));
            }
            #endregion
            // ORDER BY must be appended after every WHERE condition; adding a filter after this
            // line would produce invalid SQL.
            strSql += " order by b.InvCode";
            #endregion
            // The query runs through SqlHelper with the collected parameters and returns the whole
            // result unpaged.
            DataTable dtCatCode = SqlHelper.GetDataTableBySql(strSql, listParams.ToArray());

            return dtCatCode;

        }
        #endregion
    }
}
