/*
 * Handles bargaining versions for an RFQ: it lists saved revisions, saves negotiated prices and
 * snapshots them, and runs a paged quote query. GetVersionList reads distinct versions from the
 * history table. SaveBZAgree runs one SQL transaction: for each item it works out the next
 * "Revision.A/n" label, writes each supplier's bargaining figures onto the live quote detail rows,
 * then copies every detail row of the RFQ into the history table. SecondSelectOfferByPN joins
 * quotation headers, details, RFQ items, inventory and vendors for one RFQ, with optional item and
 * vendor-name filters.
 */
using AlviZo.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using AlviZo.Data;
using AlviZo.Data.Extensions;
using AlviZo.Code;
using AlviZo.Domain._03_Entity.SRM;
using System.Data.SqlClient;
using AlviZo.Domain.Entity.SystemManage;
using Newtonsoft.Json;
using log4net;
using System.Configuration;
using System.Data.OleDb;
using Newtonsoft.Json.Linq;
using System.Web;
using BrilaTro.SendMail;
using System.Data.Common;


using System.Resources;
using AlviZo.Code.Common.Util;
using AlviZo.Code.Helpers;

namespace AlviZo.Application.SRM
{
    public partial class RFQManagerApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// Logger is static and keyed to the declaring type, so every instance shares it.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Each access goes back to SessionTable with this fixed key, so the table is scoped to
        /// whatever SessionTable holds under that key.
        /// </summary>
        public static DataTable Invmes { get { return SessionTable.Get("RFQManagerApp.Invmes"); } }

        public static DataTable Supplier { get { return SessionTable.Get("RFQManagerApp.Supplier"); } }


        /// <summary>
        /// Returns each distinct Version with its CREATETIME and CREATEUSER from the history table,
        /// sorted by Version, optionally limited to the RFQ codes in the "rfqno" JSON field.
        /// </summary>
        public DataTable GetVersionList(string queryJson, ref Pagination jqgridparam)
        {
            DataTable TS = new DataTable();

            var queryParam = queryJson.ToJObject();

            List<DbParameter> dbParameter = new List<DbParameter>();
            List<SqlParameter> sqlParameters = new List<SqlParameter>();

            var tsql = @" 	SELECT DISTINCT Version,CREATETIME,CREATEUSER FROM  lantaviaSORQUODETAILNORMAL_HISTORY  WHERE 1=1  ";

            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["rfqno"].ToString()))
                {
                    // A trailing comma is trimmed before splitting, so "R1,R2," gives two codes,
                    // not an empty third one.
                    string[] rfqCodes = queryParam["rfqno"].ToString().TrimEnd(',').Split(',');
                    List<string> rfqParamNames = new List<string>();
                    for (int i = 0; i < rfqCodes.Length; i++)
                    {
                        // Each code gets its own numbered parameter (@rfqno0, @rfqno1, ...), so
                        // the IN list is built from parameter names and the values are never
                        // spliced into the SQL text.
                        rfqParamNames.Add("@rfqno" + i);
                        sqlParameters.Add(new SqlParameter("@rfqno" + i, rfqCodes[i].Trim()));
                    }
                    tsql += " and RFQCODE in(" + string.Join(",", rfqParamNames) + ") ";
                }
            }

            tsql += "    ORDER BY Version; ";
            return SqlHelper.GetDataTableBySql(tsql, sqlParameters.ToArray());
        }

        /// <summary>
        /// 保存议价标准返回成功与否
        /// </summary>
        /// <returns></returns>
        public string SaveBZAgree(string result, string rfqno)
        {
            var userCode = OperatorProvider.Provider.GetCurrent().UserName;
            string CREATETIME = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string createDate = DateTime.Now.ToString("yyyy-MM-dd");
            DateTime MaxDate = new DateTime(2099, 12, 31, 0, 0, 0, 0);
            string results = "";
            string Version = "";
            // Single quotes are doubled because the RFQ code is concatenated straight into the SQL
            // strings below; null becomes an empty code.
            string rfqCode = (rfqno ?? "").Replace("'", "''");

            //开始事务操作
            string connectionString = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
            SqlConnection cn = new SqlConnection(connectionString);
            cn.Open();
            SqlTransaction tx = cn.BeginTransaction();
            // All helper calls below reuse this one command, which is bound to the transaction, so
            // every read and write commits or rolls back together.
            SqlCommand cmd = new SqlCommand();
            cmd.Transaction = tx;
            cmd.Connection = cn;
            try
            {
                // The payload must be a JSON array of objects, each with an item code under 料号 and
                // a nested JSON string of per-supplier rows under 供应商议价数据.
                JArray data = (JArray)JsonConvert.DeserializeObject(result);
                //保存议价数据
                foreach (JObject item in data)
                {
                    //查询其他信息
                    string q = @"SELECT ISNULL(MAX(Version), 'Revision.A/0') AS MaxVersion 
                                            FROM lantaviaSORQUODETAILNORMAL  a 
                                            LEFT JOIN lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint
                                            LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                                            WHERE a.RFQCODE = '" + rfqCode + @"' 
                                            AND ITEMCODE = '" + item["料号"].ToString().Replace("'", "''") + "' ";
                    // MAX over an empty match returns NULL, which ISNULL turns into
                    // "Revision.A/0", so Rows[0] always exists.
                    DataTable dt = SqlCommandHelper.SQlReturnData(q, cmd);
                    //t提取Maxversion最大版本信息
                    Version = dt.Rows[0]["MaxVersion"].ToString();

                    // 默认 Revision.A/0
                    int nextVersionNumber = 0;

                    // 尝试提取现有版本的数字并加1
                    if (!string.IsNullOrEmpty(Version) && Version.StartsWith("Revision.A/"))
                    {
                        // For "Revision.A/3" the part after the slash is "3", which parses and is
                        // bumped to 4, giving "Revision.A/4"; a first save starts from the default
                        // "Revision.A/0" and yields "Revision.A/1".
                        string versionNumberStr = Version.Split('/')[1];
                        // If the suffix does not parse, TryParse leaves nextVersionNumber at 0 and
                        // the label becomes "Revision.A/0".
                        if (int.TryParse(versionNumberStr, out nextVersionNumber))
                        {
                            nextVersionNumber++; // 当前版本+1
                        }
                    }

                    // 形成最新版本
                    string latestVersion = "Revision.A/" + nextVersionNumber;

                    // The supplier rows arrive as a JSON string inside the item object, so they
                    // are deserialized a second time.
                    JArray data1 = (JArray)JsonConvert.DeserializeObject(item["供应商议价数据"].ToString());
                    foreach (JObject jobj in data1)
                    {
                        // Marks the matching detail row Pending and stores the bargained unit
                        // price, bargained total, price reduction and the new version; rows are
                        // matched by RFQ, item code and the vendor name joined through the
                        // quotation and vendor tables.
                        string sql = @"update a
                                set a.QUOSTATUS='Pending',a.Bargaining='" + jobj["议价"].ToString().Replace("'", "''") + @"'
                                ,a.TotalBargaining='" + jobj["议价总价"].ToString().Replace("'", "''") + @"'
                                ,a.PriceReduction='" + jobj["价格降幅"].ToString().Replace("'", "''") + @"'
                                ,a.Version='" + latestVersion + @"'
                                from lantaviaSORQUODETAILNORMAL a 
								left join lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint
                                LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                               where b.RFQCODE='" + rfqCode + @"' and ITEMCODE='" + item["料号"].ToString().Replace("'", "''") + @"' and c.VenName='" + jobj["供应商名称"].ToString().Replace("'", "''") + "'";
                        // An update that matches no row does not throw, so an unknown supplier
                        // name is skipped without error.
                        SqlCommandHelper.CmdExecuteNonQuery(sql, cmd);
                    }
                }
                //保存历史记录
                string sql2 = @"INSERT INTO lantaviaSORQUODETAILNORMAL_HISTORY 
                       
                    SELECT 
                      ADDITION1,ADDITION2,BUYERMEMO,COMPANYCODE,COMPARECODE,COSTDETAILSREFERCODE,CURRENCY,CURRENTQUOINDICATOR,
					  ENDDATE,INITREJECTREASON,ISINCLUDETAX,ISSELECTED,ITEMCODE,ITEMNAME,ITEMTYPE,LOGDATE,LOGTIME,LOGUSER,
					  PRICINGREJECTREASON,QUOBUYERPRICE,QUOPRICE,QUOSTATUS,QUOTATIONCODE,QUOTEDATE,REFERPRICE,REQUESTQUANTITY,
					  RFQCODE,STARTDATE,TRANSPORTATIONTYPE,UNIT,VENDORMEMO,VENDORREJECTREASON,Model,WorkPoint,PURCHUGCODE,PPs,
					  PPstatus,'" + CREATETIME + @"','" + createDate + @"',XCPRICE,NEWID(),'" + (userCode ?? "").Replace("'", "''") + @"',EATTRIBUTE11,EATTRIBUTE12,EATTRIBUTE13,EATTRIBUTE14,
					  EATTRIBUTE15,EATTRIBUTE16,EATTRIBUTE17,EATTRIBUTE18,EATTRIBUTE19,EATTRIBUTE20,EATTRIBUTE21,EATTRIBUTE22,
					  EATTRIBUTE23,EATTRIBUTE24,EATTRIBUTE25,EATTRIBUTE26,EATTRIBUTE27,EATTRIBUTE28,EATTRIBUTE29,EATTRIBUTE30
					  ,DeliveryDate,PlanDeliveryDate,TotalPrice,Bargaining,TotalBargaining,PriceReduction,BlankWeight,WeightUnitPrice,
					  RawMaterialPrice,ProcessingFee,OtherExpenses,ZJQUOPRICE,Freight,Bargaining1,Bargaining2,Bargaining3,'" + Version.Replace("'", "''") + @"'
                    FROM lantaviaSORQUODETAILNORMAL a 
                  
                  
                    WHERE a.RFQCODE='" + rfqCode + @"' ";
                SqlCommandHelper.CmdExecuteNonQuery(sql2, cmd);

                // Commit happens only after the updates and the history copy have all succeeded.
                cmd.Transaction.Commit();
                results = "保存成功";
            }
            catch (Exception ex)
            {
                // Any failure, including bad JSON or a missing key, undoes every update and the
                // history insert, and the exception message is returned instead of being thrown.
                cmd.Transaction.Rollback();
                results = ex.Message;
            }
            finally
            {
                if (cn.State == ConnectionState.Open)
                {
                    cn.Close();
                }

                // The connection is closed and disposed on both paths, which also releases the
                // transaction.
                cn.Dispose();
            }
            return results;
        }
        /// <summary>
        /// Returns one page of supplier quote lines for an RFQ, with item, unit, prices,
        /// cost-detail references, extended attributes renamed to readable columns, and a yes/no
        /// flag showing whether cost details exist.
        /// </summary>
        public DataTable SecondSelectOfferByPN(string RFQCODE, string Json, ref Pagination jqgridparam)
        {
            DataTable TS = new DataTable();
            var queryParam = Json.ToJObject();
            List<DbParameter> dbParameter = new List<DbParameter>();

            StringBuilder strSql = new StringBuilder();

            strSql.Append(@"select 
                            b.ID as ID,
                            c.ID as EnquiryID, 
                            b.ITEMCODE, b.ITEMNAME as INVNAME,
                            c.RFQITEMREFERCODE ,c.RFQITEMREFERCODE  as RFQITEMREFERCODEName, d.InvUnit as UNIT,b.REFERPRICE ,b.QUOPRICE, b.QUOPRICE as LoadQUOPRICE , b.COSTDETAILSREFERCODE,b.REQUESTQUANTITY, b.QUOBUYERPRICE ,b.COSTDETAILSREFERCODE as COSTDETAILSREFERCODEName,b.VENDORMEMO,c.MEMO as PurchaseMEMO
                             ,b.QUOSTATUS,case when 	isnull(c.HASCOSTDETAILS,0)=0 then '否' else '是' end HASCOSTDETAILS
                            ,b.ADDITION1,b.EATTRIBUTE20 as UnitQUOPRICE,b.EATTRIBUTE21 as TaxAmount,b.EATTRIBUTE22 as Currency,b.EATTRIBUTE23 as MinPackQuantity,b.EATTRIBUTE24 as MOQ,b.EATTRIBUTE25 as VenFullName,b.EATTRIBUTE26 as Purchaser,b.EATTRIBUTE27 as Origin,b.EATTRIBUTE28 as DailyMetalPrices,b.EATTRIBUTE29 as ProcessingFee,c.ManuFacturer ,c.ManuFacturerInvCode
                            from ICSSORQUOTATION a
                            left join ICSSORQUODETAILNORMAL b on a.QUOTATIONCODE=b.QUOTATIONCODE and a.WorkPoint=b.WorkPoint
                            left join ICSSORRFQ2NORMALITEM c on b.RFQCODE=c.RFQCODE and b.ITEMCODE=c.ITEMCODE and a.WorkPoint=c.WorkPoint
                            left join ICSINVENTORY d on b.ITEMCODE=d.INVCODE and b.WorkPoint=d.WorkPoint
                            LEFT JOIN dbo.LANTAVIAVendor e ON a.VENDORCODE=e.VenCode and a.workpoint=e.WorkPoint
                            where a.RFQCODE='{0}' ");

            //物料

            if (!string.IsNullOrEmpty(queryParam["InvCode"].ToString()))
            {
                // Filters use bound parameters with "%" on both sides, so "ABC" matches any item
                // code that contains ABC.
                strSql.Append(" and b.ITEMCODE like @InvCode ");
                dbParameter.Add(new SqlParameter("@InvCode", "%" + queryParam["InvCode"].ToString() + "%"));
            }
            //供应商名称
            if (!string.IsNullOrEmpty(queryParam["VenName"].ToString()))
            {
                strSql.Append(" and b.EATTRIBUTE25 like @VenName");
                dbParameter.Add(new SqlParameter("@VenName", "%" + queryParam["VenName"].ToString() + "%"));
            }

            // The RFQ code is placed into the {0} slot only after all filters are appended,
            // because string.Format runs over the whole text; appended fragments must therefore
            // contain no braces.
            strSql = new StringBuilder(string.Format(strSql.ToString(), (RFQCODE ?? "").Replace("'", "''")));
            // Paging and row counts are handled by FindTablePageBySql, which receives jqgridparam
            // by reference.
            return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }
    }
}
