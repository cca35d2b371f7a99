/*
 * Builds and runs the SQL behind the RFQ and purchasing screens: per-vendor quote comparison
 * grids, purchase-order and purchase-requisition pick lists, a vendor dropdown, quote withdrawal,
 * serial bid codes and an RFQ export. Most methods assemble a SQL string with bound parameters and
 * hand it to SqlHelper or Repository(), and the paged ones let the helper update the caller's
 * Pagination through the ref argument. The current operator from OperatorProvider is read by
 * several methods: UserCode, Location and RoleEnCode decide who is logged as editor, which helper
 * pages a query and which work points are visible. GetBidItemCode relies on GetSerialCode, and the
 * raw-text statements rely on EscapeSqlText to double quotes before values are put inside
 * literals.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlviZo.Code;
using log4net;
using AlviZo.Data;
using AlviZo.Data.Extensions;
using AlviZo.Domain;
using AlviZo.Domain._03_Entity.BaseManage;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Domain._04_ViewModel.SRM;
using AlviZo.Repository;
using LANTAVIASoft.SendMail;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using System.Configuration;

namespace AlviZo.Application.SRM
{
    public partial class RFQManagerApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// 按询价单号获取
        /// </summary>
        /// <param name="rfqno"></param>
        /// <param name="workpoint"></param>
        /// <returns></returns>
        public DataTable GetListSORRFQByDJ(string rfqno, string workpoint, ref Pagination jqgridparam)
        {
            string keyValue = string.Empty;
            DataTable _dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // The batch copies the RFQ's quote lines into #TempSORRFQ and builds @sql as a comma
            // list of QUOTENAME'd distinct vendor names. It then runs a dynamic PIVOT that turns
            // each vendor into a column holding MAX(QUOPRICE). IsTou joins the same names with
            // commas through FOR XML PATH, and STUFF strips the leading comma. With vendors A and
            // B the result has columns [A] and [B] and IsTou is "A,B". ZBVendor comes back empty
            // and is filled in below.
            var str = @" declare @sql varchar(8000)
 			                SELECT c.ITEMCODE,c.ITEMNAME,c.QUOPRICE,d.VenName cVenName,c.REQUESTQUANTITY,e.Remark,'' AS ZBVendor
                            ,f.InvStd
			                into #TempSORRFQ
			                FROM lantaviaSORQUODETAILNORMAL c
			  	            LEFT JOIN lantaviaSORQUOTATION b ON c.QUOTATIONCODE=b.QUOTATIONCODE AND b.WorkPoint=c.WorkPoint
                             LEFT JOIN lantaviaSORRFQ2NORMALITEM e ON c.RFQCODE=e.RFQCODE AND c.WorkPoint=e.WorkPoint AND c.ITEMCODE=e.ITEMCODE
				            LEFT JOIN dbo.LANTAVIAVendor d ON b.VENDORCODE=d.VenCode AND b.WorkPoint=d.WorkPoint
                            LEFT JOIN dbo.LANTAVIAInventory f ON e.ITEMCODE=f.InvCode AND e.WorkPoint=f.WorkPoint
			                WHERE c.RFQCODE=@RFQCODE and c.WorkPoint=@WorkPoint
                            select @sql=isnull(@sql+',','')+' '+QUOTENAME(cVenName)
                            from(select distinct cVenName from #TempSORRFQ)as a      
                            set @sql='SELECT STUFF((select'','' + cVenName from  (SELECT DISTINCT cVenName FROM   #TempSORRFQ  ) DD for xml path('''')),1,1,'''') as IsTou,*  
                            FROM #TempSORRFQ PIVOT(MAX(QUOPRICE) FOR cVenName IN ('+@sql+'))a '
                            exec(@sql)";

            // Null arguments become empty strings, so the parameter always carries a value and
            // simply matches no rows.
            parameter.Add(new SqlParameter("@RFQCODE", rfqno ?? string.Empty));
            parameter.Add(new SqlParameter("@WorkPoint", workpoint ?? string.Empty));
            // The helper is given the temp table name and the statement that drops it, along with
            // the paging state it updates by ref.
            DataTable dt = SqlHelper.FindTablePageBySql_OtherTempSORRFQ(str.ToString(), " #TempSORRFQ ", " drop table #TempSORRFQ", parameter.ToArray(), ref jqgridparam);
            string ZBVen = "";
            foreach (DataRow dr in dt.Rows)
            {
                // Starting at decimal.MaxValue lets the first positive price in the row become the
                // current lowest.
                decimal i = decimal.MaxValue;
                ZBVen = "";
                foreach (DataColumn dc in dt.Columns)
                {
                    // Only the pivoted vendor columns get past this test, so the loop compares
                    // prices and nothing else.
                    if (dc.Caption == "ITEMCODE" || dc.Caption == "ZBVendor" || dc.Caption == "ITEMNAME" || dc.Caption == "cVenName"
                        || dc.Caption == "QUOPRICE" || dc.Caption == "IsTou" || dc.Caption == "REQUESTQUANTITY" || dc.Caption == "Remark" || dc.Caption == "InvStd")
                    {
                        continue;
                    }
                    else
                    {
                        // A blank or DBNull cell counts as 0, and the > 0 test then drops it, so a
                        // vendor with no price or a zero price never wins. Because the comparison
                        // is strict, a tie keeps the column seen first. For a row with A=12.5, B
                        // blank and C=10, i goes 12.5 then 10, and ZBVendor ends as "C".
                        if (Convert.ToDecimal(string.IsNullOrWhiteSpace(dr[dc.Caption].ToString()) ? 0 : dr[dc.Caption]) < i && Convert.ToDecimal(string.IsNullOrWhiteSpace(dr[dc.Caption].ToString()) ? 0 : dr[dc.Caption]) > 0)
                        {
                            i = Convert.ToDecimal(dr[dc.Caption]);
                            ZBVen = dc.Caption;
                        }
                    }
                }
                // If no vendor column held a positive price, ZBVendor stays "" for that row.
                dr["ZBVendor"] = ZBVen;
            }
            
            return dt;
        }

        /// <summary>
        /// 按询价单号将询价文件完全匹配
        /// </summary>
        /// <param name="rfqcode"></param>
        /// <returns></returns>
        public DataTable GetSORRVenDorFile(string rfqcode)
        {
            DataTable dt = new DataTable();
            // This query has no WorkPoint filter, so every row with that RFQCODE is returned
            // whatever its work point.
            string sql = @"SELECT Filename FROM   ICSSORRFQ  WHERE  RFQCODE=@RFQCODE";
            dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter("@RFQCODE", rfqcode ?? string.Empty));
            return dt;
        }

        /// <summary>
        /// 获取比价单条件列表
        /// </summary>
        /// <param name="rfqno"></param>
        /// <returns></returns>
        public DataTable GetListSORRFQbyRemark(string rfqno, string workpoint)
        {
            string keyValue = string.Empty;
            DataTable _dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // This is the same pivot without InvStd and ZBVendor. The temp table is dropped at the
            // end of the same batch, so cleanup is done here, and the call is not paged.
            var str = @" declare @sql varchar(8000)
 			                SELECT c.ITEMCODE,c.ITEMNAME,c.QUOPRICE,d.VenName cVenName,c.REQUESTQUANTITY,e.Remark
			                into #TempSORRFQ
			                FROM lantaviaSORQUODETAILNORMAL c
			  	            LEFT JOIN lantaviaSORQUOTATION b ON c.QUOTATIONCODE=b.QUOTATIONCODE AND b.WorkPoint=c.WorkPoint
                             LEFT JOIN lantaviaSORRFQ2NORMALITEM e ON c.RFQCODE=e.RFQCODE AND c.WorkPoint=e.WorkPoint AND c.ITEMCODE=e.ITEMCODE
				            LEFT JOIN dbo.LANTAVIAVendor d ON b.VENDORCODE=d.VenCode AND b.WorkPoint=d.WorkPoint
			                WHERE c.RFQCODE=@RFQCODE and c.WorkPoint=@WorkPoint
                            select @sql=isnull(@sql+',','')+' '+QUOTENAME(cVenName)
                            from(select distinct cVenName from #TempSORRFQ)as a      
                            set @sql='SELECT STUFF((select'','' + cVenName from  (SELECT DISTINCT cVenName FROM   #TempSORRFQ  ) DD for xml path('''')),1,1,'''') as IsTou,*  
                            FROM #TempSORRFQ PIVOT(MAX(QUOPRICE) FOR cVenName IN ('+@sql+'))a '
                            exec(@sql) drop table  #TempSORRFQ ";
            DataTable dt = SqlHelper.GetDataTableBySql(str.ToString(),
                new SqlParameter("@RFQCODE", rfqno ?? string.Empty),
                new SqlParameter("@WorkPoint", workpoint ?? string.Empty));
            return dt;
        }
        /// <summary>
        /// 采购订单条件列表
        /// </summary>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        public DataTable GetItemDocByPO(string queryJson, ref Pagination jqgridparam, string WorkPoint)
        {
            var iiate = "";
            // queryJson is parsed before the blank check. Once it is non-blank it must carry
            // status, cPOID, BegiondDate, EnddDate, cInvCode and cInvName, because a missing key
            // returns null and the ToString call on it throws.
            JObject dynam = Json.ToJObject(queryJson);
            List<DbParameter> parameter = new List<DbParameter>();
            string str = string.Empty;

            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                // Status "1" keeps status-2 order lines that have at least one warehouse lot log
                // entry whose Quantity equals the line quantity exactly. A partial receipt of 40
                // against a line of 100 does not count. Status "2" is the NOT EXISTS complement,
                // and any other value lists every status-2 line. The LEFT JOIN to c can repeat a
                // line once per log entry, and DISTINCT folds those repeats back together.
                if (dynam["status"].ToString() == "1")
                {
                    // 已组装  
                    str = @"SELECT   DISTINCT
                            a.id,  
                            a.POCode,  
                            a.Sequence,  
                            b.InvCode,  
                            a.Quantity,  
                            a.CreateDateTime,  
                            b.InvName,  
                            b.InvStd,  
                            a.PlanArriveDate,
                            b.InvUnit,
                            a.EATTRIBUTE13,
                            a.EATTRIBUTE14

                        FROM   
                            dbo.LANTAVIAPurchaseOrder a  
                            LEFT JOIN dbo.LANTAVIAInventory b ON a.InvCode = b.InvCode AND a.WorkPoint = b.WorkPoint  
                            LEFT JOIN dbo.LANTAVIAWareHouseLotInfoLog c ON a.POCode = c.TransCode AND a.Sequence = c.TransSequence  
                        WHERE   
                            a.STATUS = '2'  
                            AND EXISTS (  
                                SELECT 1  
                                FROM dbo.LANTAVIAWareHouseLotInfoLog c2  
                                WHERE c2.TransCode = a.POCode AND c2.TransSequence = a.Sequence AND c2.Quantity = a.Quantity  
                            )  ";
                }
                else if (dynam["status"].ToString() == "2")
                {
                    // 未组装  
                    str = @"SELECT   DISTINCT
                            a.id,  
                            a.POCode,  
                            a.Sequence,  
                            b.InvCode,  
                            a.Quantity,  
                            a.CreateDateTime,  
                            b.InvName,  
                            b.InvStd,
                            a.PlanArriveDate,
                            b.InvUnit,
                            a.EATTRIBUTE13,
                            a.EATTRIBUTE14    
                        FROM   
                            dbo.LANTAVIAPurchaseOrder a  
                            LEFT JOIN dbo.LANTAVIAInventory b ON a.InvCode = b.InvCode AND a.WorkPoint = b.WorkPoint  
                            LEFT JOIN dbo.LANTAVIAWareHouseLotInfoLog c ON a.POCode = c.TransCode AND a.Sequence = c.TransSequence  
                        WHERE   
                            a.STATUS = '2'  
                            AND NOT EXISTS (  
                                SELECT 1  
                                FROM dbo.LANTAVIAWareHouseLotInfoLog c2  
                                WHERE c2.TransCode = a.POCode   
                                  AND c2.TransSequence = a.Sequence   
                                  AND c2.Quantity = a.Quantity  -- 这里检查的是单个条目的匹配，不是总和  
                            )";
                }
                else
                {
                    str = @"SELECT DISTINCT a.id,
                            a.POCode,
                            a.Sequence,
                            b.InvCode,
                            a.Quantity,
                            a.CreateDateTime,
                            b.InvName,
                            b.InvStd,
                            b.InvUnit,
                            PlanArriveDate,
                            a.EATTRIBUTE13,
                            a.EATTRIBUTE14        
                            FROM dbo.LANTAVIAPurchaseOrder a
                            LEFT JOIN dbo.LANTAVIAInventory b ON a.InvCode=b.InvCode AND a.WorkPoint=b.WorkPoint
                            Where 1=1 and a.STATUS='2'";
                }


                // The order number and the other filters are appended as AND clauses. cPOID is
                // wrapped in % for a substring match, while InvCode and InvName must match
                // exactly.
                if (!string.IsNullOrWhiteSpace(dynam["cPOID"].ToString()))
                {
                    str += " and a.POCode like @cPOID ";
                    parameter.Add(new SqlParameter("@cPOID", "%" + dynam["cPOID"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(dynam["BegiondDate"].ToString()))
                {
                    // The date strings are bound as text parameters, and SQL Server converts them
                    // when they are compared with CreateDateTime.
                    str += " and a.CreateDateTime >= @BegiondDate ";
                    parameter.Add(new SqlParameter("@BegiondDate", dynam["BegiondDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(dynam["EnddDate"].ToString()))
                {
                    str += " and a.CreateDateTime <= @EnddDate ";
                    parameter.Add(new SqlParameter("@EnddDate", dynam["EnddDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(dynam["cInvCode"].ToString()))
                {
                    str += " and b.InvCode =@cInvCode ";
                    parameter.Add(new SqlParameter("@cInvCode", dynam["cInvCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(dynam["cInvName"].ToString()))
                {
                    str += " and b.InvName =@cInvName ";
                    parameter.Add(new SqlParameter("@cInvName", dynam["cInvName"].ToString()));
                }

                // iiate is derived from the current user's code and is only set when a query was
                // given. For a blank queryJson it stays empty and the repository branch below is
                // taken.
                iiate = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            }
            // The organize-aware helper is used only when iiate is non-empty, is not "0", and the
            // operator's role is not Vendor. It receives the query text twice together with iiate.
            // Every other case pages through Repository().
            if (!string.IsNullOrWhiteSpace(iiate) && iiate != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
                return SqlHelper.FindTablePageBySql_OtherTemp(str.ToString(), str, iiate, parameter.ToArray(), ref jqgridparam);
            }
            else
            {
                return Repository().FindTablePageBySql(str.ToString(), parameter.ToArray(), ref jqgridparam);
            }
        }
        /// <summary>
        /// 采购申请单条件列表
        /// </summary>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        public DataTable GetRFByPU(string queryJson, ref Pagination jqgridparam, string WorkPoint)
        {
            JObject dynam = Json.ToJObject(queryJson);
            List<DbParameter> parameter = new List<DbParameter>();
            string str = string.Empty;

            // This finds the enabled ERP001 item detail whose F_ItemCode equals the work point.
            // Its F_Description is later put in for {0} as the database that holds the ERP
            // requisition tables.
            str = @"SELECT a.F_ItemName,a.F_Description FROM Sys_SRM_ItemsDetail a 
                              LEFT JOIN Sys_SRM_Items b ON a.F_ItemId = b.F_Id
                              WHERE b.F_EnCode = 'ERP001'  and a.F_EnabledMark='1' and a.F_ItemCode=@WorkPoint";

            DataTable dt = SqlHelper.GetDataTableBySql(str, new SqlParameter("@WorkPoint", WorkPoint ?? string.Empty));
            if (dt.Rows.Count > 0)
            {
                // Approved requisition lines (voucher state and advance condition as given, no
                // closer) are selected into #Temp. Each row carries a constant Source label. The
                // filters below extend this WHERE clause.
                str = @"
	select pu_AppHead.cCode,pu_AppBody.ivouchrowno,pu_AppBody.cInvCode,Inv.cInvName,Inv.cInvStd,
						 Umit.cComUnitName as  INVUOM ,pu_AppBody.fQuantity,pu_AppHead.dDate,pu_AppBody.dRequirDate 
                        ,pu_AppBody.dArriveDate,pu_AppBody.cbMemo,'请购单'as Source,pu_AppBody.cpersonnameexec  
                        into #Temp
						From {0}.dbo.pu_AppHead with(nolock) 
                        inner join {0}.dbo.pu_AppBody with(nolock) on pu_AppHead.id=pu_AppBody.id  
                        left join (select irequiretrackstyle as extend_b_cinvcode_v_inventory_irequiretrackstyle,bproductbill as extend_b_cinvcode_v_inventory_bproductbill,cinvcode as keyextend_b_cinvcode_v_inventory_cinvcode
                        from {0}.dbo.v_inventory) extend_b_cinvcode_v_inventory on keyextend_b_cinvcode_v_inventory_cinvcode=pu_appbody.cinvcode 
                         LEFT  JOIN {0}.dbo.Inventory Inv ON pu_AppBody.cInvCode=Inv.cInvCode 
                          LEFT  JOIN {0}.dbo.ComputationUnit Umit ON Inv.cComUnitCode = Umit.cComunitCode
                        Where 1=1  
                        And ( 1=1   And (cVoucherState = N'审核') And (cAppAdvanceCondic = N'0')
                        ) and isnull(cbcloser,N'')=N''
                        ";
            }

            // The filter keys cCode, BegiondDate, EnddDate, InvCode, InvName and cpersonnameexec
            // must all be present in queryJson, because each one is read through ToString.
            if (!string.IsNullOrWhiteSpace(dynam["cCode"].ToString()))
            {
                str += " and pu_AppHead.cCode like @cCode ";
                parameter.Add(new SqlParameter("@cCode", "%" + dynam["cCode"].ToString() + "%"));
            }
            if (!string.IsNullOrWhiteSpace(dynam["BegiondDate"].ToString()))
            {
                str += " and pu_AppHead.dDate >= @BegiondDate ";
                parameter.Add(new SqlParameter("@BegiondDate", dynam["BegiondDate"].ToString()));
            }
            if (!string.IsNullOrWhiteSpace(dynam["EnddDate"].ToString()))
            {
                str += " and pu_AppHead.dDate <= @EnddDate ";
                parameter.Add(new SqlParameter("@EnddDate", dynam["EnddDate"].ToString()));
            }
            if (!string.IsNullOrWhiteSpace(dynam["InvCode"].ToString()))
            {
                str += " and pu_AppBody.cInvCode =@InvCode ";
                parameter.Add(new SqlParameter("@InvCode", dynam["InvCode"].ToString()));
            }
            if (!string.IsNullOrWhiteSpace(dynam["InvName"].ToString()))
            {
                str += " and Inv.cInvName =@InvName ";
                parameter.Add(new SqlParameter("@InvName", dynam["InvName"].ToString()));
            }
            if (!string.IsNullOrWhiteSpace(dynam["cpersonnameexec"].ToString()))
            {
                str += " and pu_AppBody.cpersonnameexec  like @cpersonnameexec ";
                parameter.Add(new SqlParameter("@cpersonnameexec", "%" + dynam["cpersonnameexec"].ToString() + "%"));
            }
            // The database name is formatted in only after every filter is appended. The filter
            // values stay in parameters, so {0} is the only placeholder. A work point with no
            // ERP001 row leaves dt empty, and Rows[0] then throws.
            str = string.Format(str, dt.Rows[0]["F_Description"].ToString());
            // The helper receives the #Temp name and its drop statement, as in the quote pivot.
            DataTable iq = SqlHelper.FindTablePageBySql_OtherTemp4(str.ToString(), " #Temp ", " drop table #Temp", parameter.ToArray(), ref jqgridparam);
            return iq;
        }

        /// <summary>
        ///  获取供应商下拉
        /// </summary>
        /// <param name="rfqno"></param>
        /// <param name="workpoint"></param>
        /// <returns></returns>
        public DataTable GetVendor(string rfqno, string workpoint)
        {
            string Vendor = OperatorProvider.Provider.GetCurrent().Location;
            // The leading blank row gives the dropdown an empty choice. Below it comes one row for
            // each distinct vendor that quoted on this RFQ at this work point.
            var sql = @"select '' as F_VenCode,'' as cVenName 
                           union all
                            SELECT distinct a.VENDORCODE as F_VenCode,c.VenName as cVenName  from ICSSORQUOTATION a
                            left join ICSSORQUODETAILNORMAL b on a.QUOTATIONCODE=b.QUOTATIONCODE and a.WorkPoint=b.WorkPoint
                            LEFT JOIN dbo.LANTAVIAVendor c ON a.VENDORCODE=c.VenCode AND a.WorkPoint=c.WorkPoint
                           WHERE a.RFQCODE=@RFQCODE and a.WorkPoint=@WorkPoint ";

            DataTable dt = SqlHelper.GetDataTableBySql(sql,
                new SqlParameter("@RFQCODE", rfqno ?? string.Empty),
                new SqlParameter("@WorkPoint", workpoint ?? string.Empty));
            return dt;
        }

        /// <summary>
        /// 按询价单号供应商撤销报价
        /// </summary>
        public int WatchBJByDJBack(string rfqno, string Vendor, string workpoint)
        {
            int i = 0;
            DataTable _dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            string sql = string.Empty;
            // The current user code is written into LOGUSER on the rows being updated.
            string user = OperatorProvider.Provider.GetCurrent().UserCode;
            // The statement marks every quote detail line of this vendor's quotations on the RFQ
            // as 'Back' and stamps the date as yyyy-MM-dd. Values are inlined as literals, so each
            // one goes through EscapeSqlText first.
            sql = sql + @" UPDATE b SET b.QUOSTATUS='Back' ,LOGUSER='" + EscapeSqlText(user) + "',LOGDATE='" + DateTime.Now.ToString("yyyy-MM-dd") + @"'
                      from ICSSORQUOTATION a
                      left join ICSSORQUODETAILNORMAL b on a.QUOTATIONCODE=b.QUOTATIONCODE and a.WorkPoint=b.WorkPoint 
                      where a.RFQCODE ='" + EscapeSqlText(rfqno) + "'and a.VENDORCODE='" + EscapeSqlText(Vendor) + "' and a.WorkPoint='" + EscapeSqlText(workpoint) + "'";
            StringBuilder strSql = new StringBuilder(sql);


            // The mail settings are stored as entries in the connectionStrings section. Mail is on
            // only when the entry is exactly "true", and the comparison is case-sensitive.
            string MailOpen = ConfigurationManager.ConnectionStrings["MailOpen"].ConnectionString;
            if (MailOpen == "true")
            {
                string SendHost = ConfigurationManager.ConnectionStrings["SendHost"].ConnectionString;
                string SendPort = ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString;
                // Port 25 is the default when the SendPort entry is empty.
                int port = 25;
                if (!string.IsNullOrEmpty(SendPort))
                    port = Convert.ToInt32(ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString);
                string SendDisplayName = ConfigurationManager.ConnectionStrings["SendDisplayName"].ConnectionString;
                string SendAddress = ConfigurationManager.ConnectionStrings["SendAddress"].ConnectionString;
                string SendPassword = ConfigurationManager.ConnectionStrings["SendPassword"].ConnectionString;
                // The query returns one row per user account linked to the vendor at the work
                // point. A vendor with no linked user still returns a row, with a null F_Email
                // that reads as "".
                string venSql = @"SELECT a.VenCode,b.F_Email,a.VenName FROM dbo.LANTAVIAVendor a
                                    LEFT JOIN dbo.Sys_SRM_User b ON a.VenCode=b.F_VenCode AND a.WorkPoint=b.F_Location
                                    WHERE a.VenCode=@VenCode and a.WorkPoint=@WorkPoint ";
                DataTable Supplierdependent = SqlHelper.GetDataTableBySql(venSql,
                    new SqlParameter("@VenCode", Vendor ?? string.Empty),
                    new SqlParameter("@WorkPoint", workpoint ?? string.Empty));

                bool mailSent = false;
                foreach (DataRow supplist in Supplierdependent.Rows)
                {
                    string Wencode = supplist["VenCode"].ToString();
                    string ContactEmail = supplist["F_Email"].ToString();
                    // Several addresses separated by ';' are each sent a separate mail.
                    string[] email = ContactEmail.Split(';');
                    if (!string.IsNullOrEmpty(ContactEmail))
                    {
                        foreach (string item in email)
                        {
                            string ReceiverCC = "";         //抄送，多个的话用分号分隔
                            string Subject = "有来自示例SRM平台信息";
                            bool isBodyHtml = false;
                            string CheckMan = supplist["VenName"].ToString();
                            // The date is written with the current culture's long date pattern.
                            string datetime = DateTime.Now.GetDateTimeFormats('D')[0].ToString();
                            string Body = CheckMan + "：";
                            Body += " \r\n\r\n\r\n 您有一个询价单号：" + rfqno + "对应的报价单已退回 ，请登录系统重新报价！";

                            Body += "\r\n";
                            Body += @"                                                                                                                                           顺颂商祺！";
                            Body += "\r\n";
                            Body += @"                                                                                                                                           示例科技有限公司";
                            Body += "\r\n";
                            Body += @"                                                                                                                                           " + datetime;

                            string connstr = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                            if (!string.IsNullOrEmpty(ContactEmail))
                            {

                                try
                                {
                                    // The update runs only after a send succeeds, so if the first
                                    // mail fails the quote is left unchanged. It is repeated after
                                    // every successful send, so three addresses run it three times
                                    // and i keeps the last affected-row count. If a later address
                                    // fails, the update from the earlier success remains applied.
                                    SendEmail(connstr, SendHost, port, SendDisplayName, SendAddress, SendPassword, item.ToString(), ReceiverCC, Subject, isBodyHtml, Body);
                                    i = Repository().ExecuteBySql(strSql);
                                    mailSent = true;
                                }
                                catch (Exception ex)
                                {
                                    // A send failure is rethrown with the vendor code so the
                                    // caller can tell which vendor's mail failed.
                                    throw new Exception("供应商:" + Wencode + "邮件发送失败！ \r\n" + ex.Message);
                                }
                            }
                            else
                            {
                                throw new Exception("请先维护供应商：" + CheckMan + "邮箱！");
                            }
                        }
                    }
                }
                // This branch covers a vendor whose rows exist but none carries an email: the
                // quote is not withdrawn and an error asks for the email to be maintained. If the
                // vendor has no rows at all, nothing is sent or updated and 0 is returned.
                if (!mailSent && Supplierdependent.Rows.Count > 0)
                {
                    throw new Exception("请先维护供应商：" + Supplierdependent.Rows[0]["VenName"].ToString() + "邮箱！");
                }
            }
            else
            {
                // With mail off, the withdrawal runs once without any notification.
                i = Repository().ExecuteBySql(strSql);
            }
                       
            return i;
        }


        /// <summary>
        ///子表Json
        /// </summary>
        public DataTable GetSubGridJson(string RFQCODE, ref Pagination jqgridparam, string WorkPoint)
        {
            DataTable _dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();

            // This lists the RFQ's requested items, taking the spec from the inventory row at the
            // same work point. The RFQ itself is matched on RFQCODE only.
            var _Sql = @"SELECT b.itemcode,b.itemname,b.ITEMTYPE,a.invstd,b.unit,REQUESTQUANTITY,memo FROM lantaviaSORRFQ2NORMALITEM b
				left  join ICSINVENTORY a on a.invcode=b.itemcode and a.workpoint=b.workpoint
               where RFQCODE=@RFQCODE";

            parameter.Add(new SqlParameter("@RFQCODE", RFQCODE ?? string.Empty));
            return Repository().FindTablePageBySql(_Sql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        public string GetBidItemCode(string WorkPoint, string Vendor)
        {
            string Code = string.Empty;
            // An empty WorkPoint leaves Code empty, skips the inventory check, and returns "".
            if (!string.IsNullOrEmpty(WorkPoint))
            {
                var yy = DateTime.Now.ToString("yy");          //当前年份
                var MM = DateTime.Now.ToString("MM");          //月份
                var dd = DateTime.Now.ToString("dd");          //日期
                // Codes are numbered per work point with the prefix "SRM"+WorkPoint and a 5-digit
                // serial part taken from LANTAVIABidDoc.BidCode.
                string UP = "SRM" + WorkPoint;
                Code = GetSerialCode(WorkPoint, "LANTAVIABidDoc", "BidCode", UP, 5);
            }
            //判断物料是否已经存在
            if (!string.IsNullOrWhiteSpace(Code))
            {
                // The new code must not already be an inventory item code. If it is, the method
                // throws, so a caller never gets a code that clashes with an item.
                var invSql = @"SELECT InvCode FROM ICSINVENTORY a 
                              WHERE a.InvCode = @InvCode";
                DataTable invdt = SqlHelper.GetDataTableBySql(invSql, new SqlParameter("@InvCode", Code));
                if (invdt.Rows.Count > 0)
                {
                    throw new Exception("正式物料已存在！");
                }
            }
            return Code;
        }
        /// <summary>
        /// 功能	       获取业务系统原始单据编码(流水号)
        /// </summary>
        /// <param name="tbName">生成编码的单据表</param>
        /// <param name="Pre">生成编码的工厂环境标识</param>
        public string GetSerialCode(string workPointCode, string tbName, string colName, string Pre, int numLen)
        {
            // The four text arguments are quoted literals and numLen is a bare integer. Each text
            // value is escaped because the call is built as raw text rather than with parameters.
            string sql = @"EXEC Addins_GetSerialCode '{0}','{1}','{2}','{3}',{4}";
            sql = string.Format(sql, EscapeSqlText(workPointCode), EscapeSqlText(tbName), EscapeSqlText(colName), EscapeSqlText(Pre), numLen);
            // The first column of the first row returned by the procedure is the generated code.
            return DbHelper.ExecuteScalar(CommandType.Text, sql).ToString();
        }
        public DataTable ExportAll(string PruOrganize, string PruTeam, string RFQCode, string RFQName, string SupplierCode, string SupplierName, string InvCode, string InvName,
            string InvStd, string TimeFrom, string TimeTo, string ReleaseState)
        {
            List<SqlParameter> parameter = new List<SqlParameter>();
            // The joins to items, quotations and inventory can repeat an RFQ, and DISTINCT keeps
            // one row per combination of the selected columns. Columns are aliased with display
            // headers for the export. The CASE maps stored status codes to labels, and any code
            // not listed shows as NULL.
            var sql = @"select distinct 
                            a.RFQCODE 询价单号,
                            RFQNAME 询价单名称,
                            case a.STATUS
                            when 'Publish' then '发布'
                            when 'Examine' then '未审核'
                            when 'HasExamine' THEN '已审核'
                            WHEN 'New' THEN '新增'
                            when 'Close' then '关闭'
                            when 'PricingApprove' then '定价通过'
                            when 'PricingApproveByOA' then 'OA待审核'
                            when 'PricingApproveByOASH' then 'OA已审核'
                            when 'PricingApproveByOABack' then 'OA审核拒绝'
                            end as 状态,
                            h.F_ItemName as 采购负责人,
                            c.PURCHUGNAME as 采购组织,
                            A.LOGDATE 单据创建时间,
                            A.LOGUSER 维护人,
                            A.workpoint 站点
                             from lantaviaSORRFQ A
                            left join BASE_SUPPLIER B ON B.SupplierCode = a.COMPANYCODE
                            left join LANTAVIAPurChug c on c.PURCHUGCODE = a.PURCHUGCODE
                            --left join ICSPURCHUGSON d on d.PURCHUGSONCODE = a.PURTeam 
                            left join lantaviaSORRFQ2NORMALITEM e on e.RFQCODE=a.RFQCODE
                            left join ICSINVENTORY f on f.INVCODE=e.ITEMCODE
                            left join lantaviaSORQUOTATION g on g.RFQCODE=a.Rfqcode
                            left join Sys_SRM_ItemsDetail h on h.F_ItemCode=A.purteam
                            where 1=1 ";
            // Each non-empty filter adds a LIKE clause with its value wrapped in %, so values
            // match as substrings. Only the two dates compare directly against BEGINDATE.
            if (!string.IsNullOrEmpty(PruOrganize))
            {
                sql += " and c.PURCHUGNAME like @PruOrganize ";
                parameter.Add(new SqlParameter("@PruOrganize", "%" + PruOrganize + "%"));
            }
            if (!string.IsNullOrEmpty(PruTeam))
            {
                sql += " and h.F_ItemName like @PruTeam";
                parameter.Add(new SqlParameter("@PruTeam", "%" + PruTeam + "%"));
            }
            if (!string.IsNullOrEmpty(RFQCode))
            {
                sql += " and a.RFQCode like @RFQCode";
                parameter.Add(new SqlParameter("@RFQCode", "%" + RFQCode + "%"));
            }
            if (!string.IsNullOrEmpty(RFQName))
            {
                sql += " and a.RFQName like @RFQName";
                parameter.Add(new SqlParameter("@RFQName", "%" + RFQName + "%"));
            }
            if (!string.IsNullOrEmpty(SupplierCode))
            {
                sql += " and B.SupplierCode like @SupplierCode";
                parameter.Add(new SqlParameter("@SupplierCode", "%" + SupplierCode + "%"));
            }
            if (!string.IsNullOrEmpty(SupplierName))
            {
                sql += " and b.SupplierName like @SupplierName";
                parameter.Add(new SqlParameter("@SupplierName", "%" + SupplierName + "%"));
            }
            if (!string.IsNullOrEmpty(InvCode))
            {
                sql += " and e.itemcode like @InvCode";
                parameter.Add(new SqlParameter("@InvCode", "%" + InvCode + "%"));
            }
            if (!string.IsNullOrEmpty(InvName))
            {
                sql += " and e.itemname like @InvName";
                parameter.Add(new SqlParameter("@InvName", "%" + InvName + "%"));
            }
            if (!string.IsNullOrEmpty(InvStd))
            {
                sql += " and f.InvStd like @InvStd";
                parameter.Add(new SqlParameter("@InvStd", "%" + InvStd + "%"));
            }
            if (!string.IsNullOrEmpty(TimeFrom))
            {
                sql += " and a.BEGINDATE>=@TimeFrom";
                parameter.Add(new SqlParameter("@TimeFrom", TimeFrom));
            }
            if (!string.IsNullOrEmpty(TimeTo))
            {
                sql += " and a.BEGINDATE<=@TimeTo";
                parameter.Add(new SqlParameter("@TimeTo", TimeTo));
            }
            // ReleaseState must not be null, because Trim is called on it. It arrives as quoted,
            // comma-separated codes. The status filter is skipped when it is empty or is exactly
            // the single value 'Examine' or 'HasExamine'.
            if (!string.IsNullOrEmpty(ReleaseState.Trim(','))
                && ReleaseState.Trim(',') != "'Examine'"
                && ReleaseState.Trim(',') != "'HasExamine'")
            {
                List<string> statusNames = new List<string>();
                // The codes are split and stripped of spaces and quotes, then bound as
                // @ReleaseState0, @ReleaseState1 and so on. "'Publish','Close'," becomes
                // "'Publish','Close'" after TrimEnd(','), then splits into Publish and Close. The
                // clause reads "a.status in (@ReleaseState0,@ReleaseState1)".
                foreach (string state in ReleaseState.TrimEnd('\'').TrimEnd(',').Split(','))
                {
                    string name = "@ReleaseState" + statusNames.Count;
                    statusNames.Add(name);
                    parameter.Add(new SqlParameter(name, state.Trim().Trim('\'')));
                }
                sql += " and a.status in (" + string.Join(",", statusNames) + ")";
            }
            // Non-admin operators only see their Location work points. Location is inserted as raw
            // SQL after a trailing comma is removed, so it must already be a list of quoted
            // values.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                sql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            DataTable dt = SqlHelper.GetDataTableBySql(sql, parameter.ToArray());
            return dt;
        }

        /// <summary>
        /// Doubling each single quote lets a value sit inside a '...' literal, so O'Brien becomes
        /// O''Brien. A null passes through unchanged and is concatenated as an empty string.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
