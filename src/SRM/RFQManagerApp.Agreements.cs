/*
 * Reads and updates request-for-quotation records held in SQL Server. GetJsonVersion and GetJson
 * each run one SQL batch that returns item rows and per-vendor quote rows, both keyed by Costre
 * (RFQ code plus item code), and pass the DataSet to SqlHelper.DataSetToJson. CGAgree and BZAgree
 * parse a JSON array of item rows and write quote status, prices and remarks inside one
 * transaction on the "connstr" connection; BZAgree also stamps a Revision.A/n version and copies
 * the RFQ's quote details into the history table. BackAgree and SaveAgree run one batch per array
 * element with no shared transaction, and BZUpdateBJD and CloseBJD set a status on every RFQ code
 * in a comma-separated list. SqlText doubles single quotes in the input values spliced into these
 * SQL strings.
 */
using System;
using System.Collections.Generic;
using AlviZo.Code;
using AlviZo.Domain.ViewModel;
using System.Linq.Expressions;
using AlviZo.Repository;
using System.Data;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Data.Extensions;
using System.Data.SqlClient;
using System.Configuration;
using System.Data.Common;
using LANTAVIASoft.SendMail;
using AlviZo.Code.IFS;
using AlviZo.Code.SRM;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;


namespace AlviZo.Application.SRM
{
    public partial class RFQManagerApp : RepositoryFactory<LANTAVIAVendor>
    {

        /// <summary>
        /// 获取询价信息的json数据
        /// </summary>
        /// <returns></returns>
        public string GetJsonVersion(string RFQCODE, string Version)
        {
            var sPars = new List<DbParameter>();
            // #TempA gets one row per vendor and item from the quote history table, and #TempB
            // gets the requested item rows. Because d.Version is tested in WHERE, rows with no
            // history row of that version are dropped even though d is LEFT JOINed. #TempB joins
            // quotations by RFQ code only, so an item repeats once per vendor quotation; the
            // DISTINCT in the first SELECT collapses those copies. The batch returns two result
            // sets, items first and then vendor rows sorted by vendor name and item. Both share
            // Costre, e.g. RFQCODE R1 with ITEMCODE I9 gives R1I9.
            string sql = @"select 
                     a.RFQCODE+bb.ITEMCODE AS Costre,  f.VenCode,f.VenName,F_MobilePhone,c.VENDORMEMO AS 税率, d.PlanDeliveryDate AS 账期,d.DeliveryDate AS 货期,d.QUOPRICE 报价,TotalPrice AS 总报价,Bargaining AS 议价,TotalBargaining AS 议价总价,PriceReduction AS 价格降幅,''备注,bb.ITEMCODE,h.InvName,f.VenPhone as 电话,f.VenLPerson as 联系人
                    INTO #TempA 
                     FROM dbo.ICSSORRFQ a --询价单
                     LEFT JOIN dbo.lantaviaSORRFQ2NORMALITEM bb ON a.RFQCODE=bb.RFQCODE AND a.workpoint=bb.WorkPoint --询价清单
                    LEFT JOIN dbo.ICSSORRFQ2VENDOR b ON a.RFQCODE=b.RFQCODE AND a.workpoint=b.WorkPoint --询价供应商
                     LEFT JOIN lantaviaSORQUOTATION c ON b.RFQCODE=c.RFQCODE AND b.VENDORCODE=c.VENDORCODE AND b.WorkPoint=c.WorkPoint --报价单主档
                    LEFT JOIN lantaviaSORQUODETAILNORMAL_HISTORY d ON d.QUOTATIONCODE=c.QUOTATIONCODE AND d.WorkPoint=c.WorkPoint AND bb.ItemCode=d.ItemCode AND a.RFQCODE=d.RFQCODE --报价单明细
                    LEFT JOIN dbo.LANTAVIAVendor f ON b.VENDORCODE=f.VenCode AND b.WorkPoint=f.WorkPoint
                    LEFT JOIN dbo.Sys_SRM_User g ON f.VenCode=g.F_VenCode AND d.WorkPoint=g.F_Location
                    LEFT JOIN dbo.LANTAVIAInventory h ON bb.ITEMCODE=h.InvCode AND bb.WorkPoint=h.WorkPoint
                    WHERE a.RFQCODE=@RFQCODE and d.Version=@Version

                    SELECT a.RFQCODE+bb.ITEMCODE AS Costre,''业务类型, bb.ITEMCODE,InvName,h.InvUnit AS 单位,bb.REQUESTQUANTITY AS 请购数量,bb.PlanFinishDate AS 要求交货日期,'' AS 历史价格,'' AS 预算,bb.ApprovedVendor AS 核定供应商,bb.ApprovedPrice 核定单价,bb.ApprovedTotalPrice AS 核定总价
                    INTO #TempB
                     FROM dbo.ICSSORRFQ a --询价单
                    LEFT JOIN dbo.lantaviaSORRFQ2NORMALITEM bb ON a.RFQCODE=bb.RFQCODE AND a.workpoint=bb.WorkPoint --询价清单
                    LEFT JOIN lantaviaSORQUOTATION c ON bb.RFQCODE=c.RFQCODE  AND bb.WorkPoint=c.WorkPoint --报价单主档
                    LEFT JOIN lantaviaSORQUODETAILNORMAL_HISTORY d ON d.QUOTATIONCODE=c.QUOTATIONCODE AND d.WorkPoint=c.WorkPoint AND bb.ItemCode=d.ItemCode AND a.RFQCODE=d.RFQCODE --报价单明细
                    LEFT JOIN dbo.LANTAVIAInventory h ON bb.ITEMCODE=h.InvCode AND bb.WorkPoint=h.WorkPoint
                    WHERE a.RFQCODE=@RFQCODE and d.Version=@Version

                    SELECT distinct Costre, 业务类型,ITEMCODE as 料号,InvName as 料品名称,单位,请购数量,要求交货日期,历史价格,预算,核定供应商,核定单价,核定总价 FROM #TempB

                    SELECT  Costre,VenName as 供应商名称,联系人, 电话,税率,账期,货期,报价,总报价,议价,议价总价,价格降幅,备注 FROM #TempA ORDER BY VenName,ITEMCODE

                    DROP TABLE #TempA
                    DROP TABLE #TempB";

            // Null arguments become empty strings, so both parameters always carry a value; an
            // empty code only matches rows whose RFQCODE is empty.
            DataSet ds = SqlHelper.GetDataSetBySql(sql, new SqlParameter[] { new SqlParameter("@RFQCODE", RFQCODE ?? ""), new SqlParameter("@Version", Version ?? "") });
            // Passes the label 供应商信息 and Costre, the column both result tables share, to
            // DataSetToJson; the string it returns is handed back unchanged.
            string s = SqlHelper.DataSetToJson(ds, "供应商信息", "Costre");
            return s;
        }

        /// <summary>
        /// 获取询价信息的json数据
        /// </summary>
        /// <returns></returns>
        public string GetJson(string RFQCODE)
        {
            var sPars = new List<DbParameter>();
            // Same two result sets as GetJsonVersion, but read from the live detail table
            // lantaviaSORQUODETAILNORMAL with no version filter. Vendor columns are aliased
            // cVenCode and cVenName, and the item set adds an empty 图号 column.
            string sql = @"select 
                     a.RFQCODE+bb.ITEMCODE AS Costre,  f.VenCode cVenCode,f.VenName cVenName,F_MobilePhone,c.VENDORMEMO AS 税率, d.PlanDeliveryDate AS 账期,d.DeliveryDate AS 货期,d.QUOPRICE 报价,TotalPrice AS 总报价,Bargaining AS 议价,TotalBargaining AS 议价总价,PriceReduction AS 价格降幅,''备注,bb.ITEMCODE,h.InvName,f.VenPhone as 电话,f.VenLPerson as 联系人
                    INTO #TempA 
                     FROM dbo.ICSSORRFQ a --询价单
                     LEFT JOIN dbo.lantaviaSORRFQ2NORMALITEM bb ON a.RFQCODE=bb.RFQCODE AND a.workpoint=bb.WorkPoint --询价清单
                    LEFT JOIN dbo.ICSSORRFQ2VENDOR b ON a.RFQCODE=b.RFQCODE AND a.workpoint=b.WorkPoint --询价供应商
                     LEFT JOIN lantaviaSORQUOTATION c ON b.RFQCODE=c.RFQCODE AND b.VENDORCODE=c.VENDORCODE AND b.WorkPoint=c.WorkPoint --报价单主档
                    LEFT JOIN lantaviaSORQUODETAILNORMAL d ON d.QUOTATIONCODE=c.QUOTATIONCODE AND d.WorkPoint=c.WorkPoint AND bb.ItemCode=d.ItemCode AND a.RFQCODE=d.RFQCODE --报价单明细
                    LEFT JOIN dbo.LANTAVIAVendor f ON b.VENDORCODE=f.VenCode AND b.WorkPoint=f.WorkPoint
                    LEFT JOIN dbo.Sys_SRM_User g ON f.VenCode=g.F_VenCode AND d.WorkPoint=g.F_Location
                    LEFT JOIN dbo.LANTAVIAInventory h ON bb.ITEMCODE=h.InvCode AND bb.WorkPoint=h.WorkPoint
                    WHERE a.RFQCODE=@RFQCODE

                    SELECT a.RFQCODE+bb.ITEMCODE AS Costre,''业务类型, bb.ITEMCODE,InvName,''图号,h.InvUnit AS 单位,bb.REQUESTQUANTITY AS 请购数量,bb.PlanFinishDate AS 要求交货日期,'' AS 历史价格,'' AS 预算,bb.ApprovedVendor AS 核定供应商,bb.ApprovedPrice 核定单价,bb.ApprovedTotalPrice AS 核定总价
                    INTO #TempB
                     FROM dbo.ICSSORRFQ a --询价单
                    LEFT JOIN dbo.lantaviaSORRFQ2NORMALITEM bb ON a.RFQCODE=bb.RFQCODE AND a.workpoint=bb.WorkPoint --询价清单
                    LEFT JOIN lantaviaSORQUOTATION c ON bb.RFQCODE=c.RFQCODE  AND bb.WorkPoint=c.WorkPoint --报价单主档
                    LEFT JOIN lantaviaSORQUODETAILNORMAL d ON d.QUOTATIONCODE=c.QUOTATIONCODE AND d.WorkPoint=c.WorkPoint AND bb.ItemCode=d.ItemCode AND a.RFQCODE=d.RFQCODE --报价单明细
                    LEFT JOIN dbo.LANTAVIAInventory h ON bb.ITEMCODE=h.InvCode AND bb.WorkPoint=h.WorkPoint
                    WHERE a.RFQCODE=@RFQCODE

                     SELECT distinct Costre, 业务类型,ITEMCODE as 料号,InvName as 料品名称,图号,单位,请购数量,要求交货日期,历史价格,预算,核定供应商,核定单价,核定总价 FROM #TempB

                    SELECT  Costre,cVenName as 供应商名称,联系人, 电话,税率,账期,货期,报价,总报价,议价,议价总价,价格降幅,备注 FROM #TempA ORDER BY cVenName,ITEMCODE

                    DROP TABLE #TempA
                    DROP TABLE #TempB";

            // A null code is sent as an empty string, matching only RFQs whose code is empty.
            DataSet ds = SqlHelper.GetDataSetBySql(sql, new SqlParameter[] { new SqlParameter("@RFQCODE", RFQCODE ?? "") });
            string s = SqlHelper.DataSetToJson(ds, "供应商信息", "Costre");
            return s;
        }

        /// <summary>
        /// 采购员发送审批操作
        /// </summary>
        /// <returns></returns>
        public string CGAgree(string json, string result, string rfqno)
        {
            DateTime dt = new DateTime(2099, 12, 31, 0, 0, 0, 0);
            string SQlString = "";
            // Opens its own connection from the "connstr" setting rather than going through the
            // helpers, so every write below can share one transaction.
            string connstr = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
            SqlConnection conn = new SqlConnection(connstr);

            conn.Open();
            SqlTransaction tran = conn.BeginTransaction();
            SqlCommand cmd = new SqlCommand();
            // The transaction is bound to cmd, so each CmdExecuteNonQuery call that receives cmd
            // runs inside it and is committed or rolled back together.
            cmd.Transaction = tran;
            cmd.Connection = conn;
            try
            {
                string groupcode = System.Guid.NewGuid().ToString();
                // Each element is expected to carry rfqno, ITEMCODE, ZBVendorCode, PricingPrice,
                // Remark and ApprovedTotalPrice; a missing key reaches SqlText as null and becomes
                // an empty literal.
                JArray myJsonArray = JArray.Parse(json);
                string sql = "";
                for (int i = 0; i < myJsonArray.Count; i++)
                {
                    var ZBVendorCode = ((myJsonArray[i])["ZBVendorCode"]).ToArray();
                    // Targets the winning vendor's detail row by RFQ code, item, and vendor name:
                    // ZBVendorCode is compared with VenName, not the vendor code. The row is
                    // marked Pending and QUOPRICE is set to PricingPrice. The WHERE tests on b and
                    // c require both joins to match.
                    sql = @"update a
                                set a.QUOSTATUS='Pending',a.QUOPRICE='" + SqlText(myJsonArray[i]["PricingPrice"].ToString()) + @"'
                                from lantaviaSORQUODETAILNORMAL a 
								left join lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint
                                LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                               where b.RFQCODE='" + SqlText((myJsonArray[i])["rfqno"]) + @"' and ITEMCODE='" + SqlText((myJsonArray[i])["ITEMCODE"]) + @"' and c.VenName='" + SqlText((myJsonArray[i])["ZBVendorCode"]) + @"'";

                    SqlCommandHelper.CmdExecuteNonQuery(sql, cmd);

                    // Runs once per element, so an RFQ that appears in several elements has its
                    // header set to Pending repeatedly, which leaves the same result.
                    string sql1 = @" UPDATE lantaviaSORRFQ SET STATUS='Pending' where RFQCODE='" + SqlText((myJsonArray[i])["rfqno"]) + "'";
                    SqlCommandHelper.CmdExecuteNonQuery(sql1, cmd);
                    // Records the approved vendor name, unit price (PricingPrice), total and
                    // remark on the RFQ item row for this RFQ and item.
                    string sql2 = @" UPDATE lantaviaSORRFQ2NORMALITEM SET Remark='" + SqlText((myJsonArray[i])["Remark"]) + "',ApprovedTotalPrice='" + SqlText((myJsonArray[i])["ApprovedTotalPrice"]) + "',ApprovedPrice='" + SqlText(myJsonArray[i]["PricingPrice"].ToString())
                                           + "',ApprovedVendor='" + SqlText((myJsonArray[i])["ZBVendorCode"]) + "' where RFQCODE='"
                                           + SqlText((myJsonArray[i])["rfqno"]) + "' and ITEMCODE='" + SqlText((myJsonArray[i])["ITEMCODE"]) + "'";

                    SqlCommandHelper.CmdExecuteNonQuery(sql2, cmd);
                }
                //拿防止jq左侧被修改的正确的json
                JArray iturl = (JArray)JsonConvert.DeserializeObject(result);
                // Each element of result holds an item number under 料号 and its vendor bargaining
                // rows under 供应商议价数据. Converting that field to text and parsing it again accepts
                // both an embedded JSON array and a string containing JSON.
                foreach (JObject joo in iturl)
                {
                    JObject job = joo;
                    JArray job1 = (JArray)JsonConvert.DeserializeObject(job["供应商议价数据"].ToString());
                    foreach (JObject job2 in job1)
                    {
                        JObject job3 = job2;
                        // Writes 议价, 议价总价 and 价格降幅 into Bargaining, TotalBargaining and
                        // PriceReduction for the matching vendor's row. The RFQ is taken from the
                        // rfqno argument, not from the element.
                        sql = @"update a
                                set a.QUOSTATUS='Pending',a.Bargaining='" + SqlText(job3["议价"].ToString()) + @"'
                                ,a.TotalBargaining='" + SqlText(job3["议价总价"].ToString()) + @"'
                                ,a.PriceReduction='" + SqlText(job3["价格降幅"].ToString()) + @"'
                                from lantaviaSORQUODETAILNORMAL a 
								left join lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint
                                LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                               where b.RFQCODE='" + SqlText(rfqno) + @"' and ITEMCODE='" + SqlText(job["料号"].ToString()) + @"' and c.VenName='" + SqlText(job3["供应商名称"].ToString()) + @"'";

                        SqlCommandHelper.CmdExecuteNonQuery(sql, cmd);
                    }
                }

                // Commit happens only after both loops finish. Any parse or SQL failure before
                // this point goes to the catch, which undoes every statement in the transaction.
                cmd.Transaction.Commit();
                SQlString = "保存成功";
            }
            catch (Exception ex)
            {
                // The failure is reported by returning the exception message, not by throwing, so
                // callers must compare the result with 保存成功.
                cmd.Transaction.Rollback();
                SQlString = ex.Message;
            }
            finally
            {
                // Runs on both paths, so the connection is released whether the transaction
                // committed or rolled back.
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
                conn.Dispose();
            }
            return SQlString;

        }


        /// <summary>
        /// 保存核准价按钮操作
        /// </summary>
        /// <returns></returns>
        public string BZAgree(string json, string Type)
        {
            DateTime dt1 = new DateTime(2099, 12, 31, 0, 0, 0, 0);   //定义时间
            string SQlString = "";
            try
            {
                // LogDate holds a full timestamp and LogTime only the date. Both are written as
                // literals into every history row inserted below.
                string LogDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                string LogTime = DateTime.Now.ToString("yyyy-MM-dd");
                // The current operator's user name is recorded in each history row.
                string userName = OperatorProvider.Provider.GetCurrent().UserName;
                string groupcode = System.Guid.NewGuid().ToString();
                JArray myJsonArray = JArray.Parse(json);
                // Declared outside the loop, so after the loop it holds the version read for the
                // last element, and that value is what the history insert writes.
                string maxVersion = "";
                string connstr1 = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                // The connection is opened inside the outer try, so an open or parse failure is
                // logged and returned as 系统异常 plus the message.
                SqlConnection conn1 = new SqlConnection(connstr1);

                conn1.Open();
                SqlTransaction tran = conn1.BeginTransaction();
                SqlCommand cmd = new SqlCommand();
                cmd.Transaction = tran;
                cmd.Connection = conn1;
                try
                {
                    string sql;

                    for (int i = 0; i < myJsonArray.Count; i++)
                    {
                        // Derives the tax-exclusive unit price from the quoted price and
                        // VENDORMEMO used as a percent rate. For example, QUOPRICE 113.456 and
                        // rate 13 give ROUND(113.456,2)=113.46, then 113.46/1.13≈100.407, then
                        // 100.41. The CAST to float keeps an integer rate from dividing to 0.
                        string sql2Query = @"SELECT  0 AS  iLowerLimit, REQUESTQUANTITY AS iUpperLimit, QUOPRICE as iTaxUnitPrice ,b.VENDORMEMO AS iTaxRate,ROUND(ROUND( QUOPRICE,2)/(1+(b.VENDORMEMO/CAST(100 AS float))),2)  AS iUnitPrice,a.WorkPoint,a.QUOTATIONCODE,b.VENDORCODE,ITEMCODE,'人民币' cExch_Name
                           ,a.Version
                            FROM lantaviaSORQUODETAILNORMAL a
                            LEFT JOIN lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint 
                            LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                            LEFT JOIN LANTAVIAInventory d ON  ITEMCODE=d.invCode  
                            where b.RFQCODE='" + SqlText((myJsonArray[i])["rfqno"]) + @"' and ITEMCODE='" + SqlText((myJsonArray[i])["ITEMCODE"]) + @"' and c.VenName='" + SqlText((myJsonArray[i])["ZBVendorCode"]) + @"'";

                        DataTable dt = SqlCommandHelper.SQlReturnData(sql2Query, cmd);

                        // Version=A/0、A/1、A/2、A/3 的类型查询已经存在的最大 Revision.A/最大数
                        string versionQuery = @"SELECT ISNULL(MAX(Version), 'Revision.A/0') AS MaxVersion 
                                            FROM lantaviaSORQUODETAILNORMAL  a 
                                            LEFT JOIN lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint
                                            LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                                            WHERE a.RFQCODE = '" + SqlText((myJsonArray[i])["rfqno"]) + @"' 
                                            AND ITEMCODE = '" + SqlText((myJsonArray[i])["ITEMCODE"]) + @"' ";
                        DataTable dtVersion = SqlCommandHelper.SQlReturnData(versionQuery, cmd);
                        maxVersion = dtVersion.Rows[0]["MaxVersion"].ToString();
                        // 处理序号递增
                        int newVersionNumber = 0;
                        // Example: Revision.A/3 splits to "3" and becomes Revision.A/4, and the
                        // Revision.A/0 default becomes Revision.A/1. If the suffix is not a
                        // number, TryParse leaves 0, and a value without the prefix also stays 0,
                        // giving Revision.A/0.
                        if (!string.IsNullOrEmpty(maxVersion) && maxVersion.StartsWith("Revision.A/"))
                        {
                            string lastNumberStr = maxVersion.Split('/')[1];
                            if (int.TryParse(lastNumberStr, out newVersionNumber))
                            {
                                newVersionNumber++;
                            }
                        }
                        string newVersion = "Revision.A/" + newVersionNumber;
                        string VType = "";
                        // Type BZ maps to BZPricingApprove and ZJL to PricingApprove. Any other
                        // value leaves VType empty, and that empty string is then written as the
                        // status.
                        if (Type == "BZ")
                        {
                            VType = "BZPricingApprove";
                        }
                        else if (Type == "ZJL")
                        {
                            VType = "PricingApprove";
                        }
                        // Writes the new status, approved price, the three bargaining rounds and
                        // the incremented version onto the winning vendor's detail row, matched by
                        // vendor name as in CGAgree.
                        string sql2 = @"UPDATE a
                        SET a.QUOSTATUS='" + VType + @"', 
                            a.QUOPRICE='" + SqlText((myJsonArray[i])["PricingPrice"].ToString()) + @"', 
                            a.Bargaining1='" + SqlText((myJsonArray[i])["Bargaining1"]) + @"', 
                            a.Bargaining2='" + SqlText((myJsonArray[i])["Bargaining2"]) + @"', 
                            a.Bargaining3='" + SqlText((myJsonArray[i])["Bargaining3"]) + @"',
                            a.Version='" + newVersion + @"'
                    FROM lantaviaSORQUODETAILNORMAL a 
                    LEFT JOIN lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint
                    LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                    WHERE b.RFQCODE='" + SqlText((myJsonArray[i])["rfqno"]) + @"' 
                    AND a.ITEMCODE='" + SqlText((myJsonArray[i])["ITEMCODE"]) + @"' 
                    AND c.VenName='" + SqlText((myJsonArray[i])["ZBVendorCode"]) + @"'";

                        SqlCommandHelper.CmdExecuteNonQuery(sql2, cmd);
                        // Two statements in one batch: the RFQ header gets the same status as the
                        // detail row, and the item row gets the element's remark.
                        string sql3 = @"UPDATE lantaviaSORRFQ SET STATUS='" + VType + @"' WHERE RFQCODE='" + SqlText((myJsonArray[i])["rfqno"]) + @"' 
                                           UPDATE lantaviaSORRFQ2NORMALITEM SET Remark='" + SqlText((myJsonArray[i])["Remark"]) + @"' WHERE RFQCODE='"
                                           + SqlText((myJsonArray[i])["rfqno"]) + @"' AND ITEMCODE='" + SqlText((myJsonArray[i])["ITEMCODE"]) + @"'";

                        SqlCommandHelper.CmdExecuteNonQuery(sql3, cmd);

                        log.Info("调接口开始");
                    }

                    // Runs once after the loop and snapshots every detail row of the first
                    // element's RFQ into the history table, each with a fresh NEWID(). The INSERT
                    // has no column list, so the SELECT order must match the history table's
                    // column order exactly. If the array is empty, indexing [0] throws, the
                    // transaction rolls back and the outer catch reports it.
                    sql = @"INSERT INTO lantaviaSORQUODETAILNORMAL_HISTORY 
                       
                    SELECT 
                      ADDITION1,ADDITION2,BUYERMEMO,COMPANYCODE,COMPARECODE,COSTDETAILSREFERCODE,CURRENCY,CURRENTQUOINDICATOR,
					  ENDDATE,INITREJECTREASON,ISINCLUDETAX,ISSELECTED,ITEMCODE,ITEMNAME,ITEMTYPE,LOGDATE,LOGTIME,LOGUSER,
					  PRICINGREJECTREASON,QUOBUYERPRICE,QUOPRICE,QUOSTATUS,QUOTATIONCODE,QUOTEDATE,REFERPRICE,REQUESTQUANTITY,
					  RFQCODE,STARTDATE,TRANSPORTATIONTYPE,UNIT,VENDORMEMO,VENDORREJECTREASON,Model,WorkPoint,PURCHUGCODE,PPs,
					  PPstatus,'" + LogDate + @"','" + LogTime + @"',XCPRICE,NEWID(),'" + SqlText(userName) + @"',EATTRIBUTE11,EATTRIBUTE12,EATTRIBUTE13,EATTRIBUTE14,
					  EATTRIBUTE15,EATTRIBUTE16,EATTRIBUTE17,EATTRIBUTE18,EATTRIBUTE19,EATTRIBUTE20,EATTRIBUTE21,EATTRIBUTE22,
					  EATTRIBUTE23,EATTRIBUTE24,EATTRIBUTE25,EATTRIBUTE26,EATTRIBUTE27,EATTRIBUTE28,EATTRIBUTE29,EATTRIBUTE30
					  ,DeliveryDate,PlanDeliveryDate,TotalPrice,Bargaining,TotalBargaining,PriceReduction,BlankWeight,WeightUnitPrice,
					  RawMaterialPrice,ProcessingFee,OtherExpenses,ZJQUOPRICE,Freight,Bargaining1,Bargaining2,Bargaining3,'" + SqlText(maxVersion) + @"'
                    FROM lantaviaSORQUODETAILNORMAL a 
                  
                  
                    WHERE a.RFQCODE='" + SqlText((myJsonArray[0])["rfqno"]) + @"' ";

                    SqlCommandHelper.CmdExecuteNonQuery(sql, cmd);

                    // Commit covers every detail, header and item update plus the history
                    // snapshot, so either all of them persist or none do.
                    cmd.Transaction.Commit();
                    SQlString = "保存成功";
                }
                catch (Exception ex)
                {
                    // After rolling back, only the message is rethrown. The outer catch then logs
                    // it and returns it prefixed with 系统异常.
                    cmd.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // The connection is released on every path, including the rethrow.
                    if (conn1.State == ConnectionState.Open)
                    {
                        conn1.Close();
                    }
                    conn1.Dispose();
                }
            }
            catch (Exception ex)
            {
                log.Error("传入参数异常: " + ex.Message);
                SQlString = "系统异常: " + ex.Message;
            }
            return SQlString;
        }
        /// <summary>
        /// 退回按钮
        /// </summary>
        /// <returns></returns>
        public string BackAgree(string json)
        {
            DateTime dt = new DateTime(2099, 12, 31, 0, 0, 0, 0);
            string SQlString = "";
            try
            {
                string groupcode = System.Guid.NewGuid().ToString();
                JArray myJsonArray = JArray.Parse(json);
                string sql = "";
                for (int i = 0; i < myJsonArray.Count; i++)
                {
                    var ZBVendorCode = ((myJsonArray[i])["ZBVendorCode"]).ToArray();
                    try
                    {
                        // With an empty PricingPrice only the status is set to Back; otherwise the
                        // approved price also overwrites QUOPRICE on the matched vendor row.
                        if ((myJsonArray[i])["PricingPrice"].ToString() == "")
                        {
                            sql = @"update a
                                set a.QUOSTATUS='Back'
                                from lantaviaSORQUODETAILNORMAL a 
								left join lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint
                                LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                               where b.RFQCODE='" + SqlText((myJsonArray[i])["rfqno"]) + @"' and ITEMCODE='" + SqlText((myJsonArray[i])["ITEMCODE"]) + @"' and c.VenName='" + SqlText((myJsonArray[i])["ZBVendorCode"]) + @"'";

                        }
                        else
                        {
                            sql = @"update a
                                set a.QUOSTATUS='Back',a.QUOPRICE='" + SqlText((myJsonArray[i])["PricingPrice"].ToString()) + @"'
                                from lantaviaSORQUODETAILNORMAL a 
								left join lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint
                                LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                               where b.RFQCODE='" + SqlText((myJsonArray[i])["rfqno"]) + @"' and ITEMCODE='" + SqlText((myJsonArray[i])["ITEMCODE"]) + @"' and c.VenName='" + SqlText((myJsonArray[i])["ZBVendorCode"]) + @"'";
                        }

                        // Appends the header status change to Back and the item remark update to
                        // the same batch, so each element runs as one batch of three statements.
                        sql = sql + @" UPDATE lantaviaSORRFQ SET STATUS='Back' where RFQCODE='" + SqlText((myJsonArray[i])["rfqno"])
                                           + @"' UPDATE lantaviaSORRFQ2NORMALITEM SET Remark='" + SqlText((myJsonArray[i])["Remark"])
                                           + @"' where RFQCODE='" + SqlText((myJsonArray[i])["rfqno"])
                                           + @"' and ITEMCODE='" + SqlText((myJsonArray[i])["ITEMCODE"]) + @"'";
                    }
                    catch (Exception w)
                    {
                        // The message saved here is overwritten by the outcome of the
                        // ExecuteNonQuery below whenever that call returns.
                        SQlString = "异常信息:" + w.Message;
                    }


                    // Each element's batch runs on its own with no shared transaction, so elements
                    // already processed stay written if a later one fails. Only the last element's
                    // outcome decides the returned text.
                    int i1 = DbHelper.ExecuteNonQuery(CommandType.Text, sql);
                    if (!(i1 > 0)) SQlString = "保存失败"; else
                    {
                        SQlString = "保存成功";
                    }

                }
            }
            catch (Exception ex)
            {
                // Parse or execution failures outside the inner try are logged, and their message
                // is returned in place of a status text.
                log.Error("传入参数" + ex.Message);
                return ex.Message;
            }
            return SQlString;
        }
        /// <summary>
        /// 保存操作
        /// </summary>
        /// <returns></returns>
        public string SaveAgree(string json)
        {
            DateTime dt = new DateTime(2099, 12, 31, 0, 0, 0, 0);
            string SQlString = "";
            try
            {
                string groupcode = System.Guid.NewGuid().ToString();
                JArray myJsonArray = JArray.Parse(json);
                string sql = "";
                for (int i = 0; i < myJsonArray.Count; i++)
                {
                    var ZBVendorCode = ((myJsonArray[i])["ZBVendorCode"]).ToArray();
                    try
                    {


                        // sql is appended to rather than reassigned, so each execution reruns the
                        // statements of all earlier elements too. For example, with three elements
                        // the batches hold one, two, then three statement pairs. Each pair sets
                        // the RFQ header to Back and updates the item remark.
                        sql = sql + @" UPDATE lantaviaSORRFQ SET STATUS='Back' where RFQCODE='" + SqlText((myJsonArray[i])["rfqno"])
                                           + @"' UPDATE lantaviaSORRFQ2NORMALITEM SET Remark='" + SqlText((myJsonArray[i])["Remark"])
                                           + @"' where RFQCODE='" + SqlText((myJsonArray[i])["rfqno"])
                                           + @"' and ITEMCODE='" + SqlText((myJsonArray[i])["ITEMCODE"]) + @"'";
                    }
                    catch (Exception w)
                    {
                        SQlString = "异常信息:" + w.Message;
                    }


                    // Executes the growing batch once per element without a transaction; only the
                    // last run's result chooses between 保存失败 and 保存成功.
                    int i1 = DbHelper.ExecuteNonQuery(CommandType.Text, sql);
                    if (!(i1 > 0)) SQlString = "保存失败"; else
                    {
                        SQlString = "保存成功";
                    }

                }
            }
            catch (Exception ex)
            {
                log.Error("传入参数" + ex.Message);
                return ex.Message;
            }
            return SQlString;
        }

        /// <summary>
        /// 保存核准价按钮操作
        /// </summary>
        /// <returns></returns>
        public string BZUpdateBJD(string json)
        {
            try
            {
                // Builds a SQL IN list from a JSON-style array of codes. For example, ["R1","R2"]
                // splits at the comma into ["R1" and "R2"]; brackets and quotes become spaces and
                // are trimmed, giving ('R1','R2',, and the Trim below drops the trailing comma to
                // give ('R1','R2'). An empty input yields (''), matching only empty codes.
                string coder = "(";
                string[] chzcode = json.Split(new char[] { ',' });
                for (int i = 0; i < chzcode.Length; i++)
                {
                    coder = coder + "'" + SqlText(chzcode[i].Replace(']', ' ').Replace('[', ' ').Replace('"', ' ').Trim()) + "',";

                }
                coder = coder.Trim(new char[] { ',' }) + ")";
                // "in" is followed directly by the parenthesis, which SQL Server accepts.
                string s = "UPDATE lantaviaSORRFQ SET STATUS='Pending' WHERE RFQCODE in" + coder;
                // Detail rows of the same RFQs are also set back to Pending, in the same batch as
                // the header update.
                s = s + " UPDATE lantaviaSORQUODETAILNORMAL  SET QUOSTATUS='Pending' WHERE RFQCODE in" + coder;
                // Both updates run as one batch; a positive result counts as success and anything
                // else returns 撤回失败.
                int i1 = DbHelper.ExecuteNonQuery(CommandType.Text, s);
                if (i1 > 0)
                {
                    return "撤回成功!";
                }

                return "撤回失败!";
            }
            catch (Exception ex)
            {
                return ex.Message + "  撤回失败！";
            }
        }


        public string CloseBJD(string json)
        {
            try
            {
                // Builds the same quoted IN list as BZUpdateBJD from a comma-separated array of
                // RFQ codes.
                string coder = "(";
                string[] chzcode = json.Split(new char[] { ',' });
                for (int i = 0; i < chzcode.Length; i++)
                {
                    coder = coder + "'" + SqlText(chzcode[i].Replace(']', ' ').Replace('[', ' ').Replace('"', ' ').Trim()) + "',";

                }
                coder = coder.Trim(new char[] { ',' }) + ")";
                string s = "UPDATE lantaviaSORRFQ SET STATUS='End' WHERE RFQCODE in" + coder;
                // Besides closing the RFQ headers, this marks as End the ICSSORRFQRequestFrom rows
                // whose RFQCODE equals an item's ADDITION2 at the same work point. Items with no
                // such linked row update nothing there.
                s = s + @"update c set c.STATUS='End' from lantaviaSORRFQ a
                        left join lantaviaSORRFQ2NORMALITEM b on a.RFQCODE=b.RFQCODE and a.workpoint=b.WorkPoint		
                        left join ICSSORRFQRequestFrom c on b.ADDITION2=c.RFQCODE and b.WorkPoint=c.workpoint
                         WHERE a.RFQCODE in" + coder;
                // Both statements run as one batch; a positive result gives 关闭成功, and an exception
                // returns its message with the failure suffix.
                int i1 = DbHelper.ExecuteNonQuery(CommandType.Text, s);
                if (i1 > 0)
                {
                    return "关闭成功!";
                }

                return "关闭失败!";
            }
            catch (Exception ex)
            {
                return ex.Message + "  关闭失败！";
            }
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        /// <returns></returns>
        private static string SqlText(object value)
        {
            // A null value, such as a JSON key that is absent, becomes an empty string. Otherwise
            // the text is used with each quote doubled, e.g. O'Neil becomes O''Neil. A JSON string
            // token converts to its bare text without JSON quotes.
            return value == null ? "" : value.ToString().Replace("'", "''");
        }
    }
}
