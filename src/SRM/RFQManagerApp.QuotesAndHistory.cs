/*
 * Works with requests for quotation (RFQs) and supplier quotes: it withdraws an OA approval flow
 * and sets RFQs back to Publish, moves quote lines into rejected or comparing states, and reads
 * lookups, price history and supplier-by-item price comparisons. SQL is run through SqlHelper or
 * this.Repository() with parameters; the current operator from OperatorProvider supplies the user
 * code and workpoints. The comparison grids build a temp table of quote lines and pivot prices
 * into one column per supplier, which a paging helper then reads. GetListSORRFQ then appends a
 * totals row and picks the supplier with the lowest positive total. CreateBJ gets its shared
 * compare code from GetSercodeBJ.
 */
using BrilaTro.SendMail;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlviZo.Code;
using AlviZo.Data;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using log4net;

namespace AlviZo.Application.SRM
{
    public partial class RFQManagerApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// 报价单追加异常消除
        /// </summary>
        public string CleanAgreeByOA(string json)
        {
            // Parsing happens before any try block, so invalid JSON throws to the caller instead
            // of being returned as a message. Each array element is expected to carry RFQCODE, and
            // the first element also carries ADDITION1 and ADDITION2.
            var obj = Newtonsoft.Json.Linq.JArray.Parse(json);
            string sqlselect = "";
            string sqlupdate = "";
            var updateParams = new List<SqlParameter>();
            string errMsgAll = "";
            try
            {
                string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
                // The operator must exist as a member of the OA database. Otherwise the exception
                // below is caught by the outer handler, and the call returns its prefix plus this
                // message without contacting OA.
                sqlselect = "select id from OA.dbo.org_member where code=@code";
                log.Info("追加异常" + sqlselect);
                var list = SqlHelper.GetDataTableBySql(sqlselect, new SqlParameter[] { new SqlParameter("@code", userCode ?? "") });
                if (!(list.Rows.Count > 0))
                {
                    log.Info(list.Rows.Count);
                    throw new Exception("发起账号OA系统中不存在！！");
                }
                // Token request body: fixed service credentials plus loginName, so the token is
                // bound to the current operator.
                var para = new Dictionary<string, string>()
                {
                    { "userName", "svc-rest" },    // OA三身份认证中内置问题的用户名
                    { "password", "<password>" },
                    { "loginName", userCode }
                };
                var jsonParam = JsonConvert.SerializeObject(para, Newtonsoft.Json.Formatting.Indented);
                log.Info("获取Tocken传入参数：loginName=" + userCode);
                var url = System.Configuration.ConfigurationManager.ConnectionStrings["OAURL"].ConnectionString + "seeyon/rest/token";
                var responsesMag = CertifiCationApp.HttpPost(url, jsonParam);
                try
                {
                    // Any failure from here on, such as a reply that is not JSON, a missing id or
                    // bindingUser field, or an exception from the cancel call, is caught by the
                    // inner handler, which still sets the RFQs back to Publish.
                    var resultData = (JObject)JsonConvert.DeserializeObject(responsesMag);
                    log.Info("输出Tocken参数：" + resultData?["bindingUser"]);
                    var token = resultData["id"].ToString();
                    // bindingUser is turned into text and parsed again, so it works whether OA
                    // sends it as a nested object or as a JSON string.
                    var bindingUser = (JObject)JsonConvert.DeserializeObject(resultData["bindingUser"].ToString());
                    var bindingUserid = bindingUser["id"].ToString();
                    var bindingUserdepartIdid = bindingUser["departmentId"].ToString();
                    var bindingUserpostIdid = bindingUser["postId"].ToString(); //获取岗位

                    // With an empty token neither the cancel call nor any update runs, and the
                    // method returns an empty string.
                    if (!string.IsNullOrWhiteSpace(token))
                    {
                        // Only the first selected row's ADDITION1 and ADDITION2 name the OA flow
                        // to withdraw, so a batch is treated as one flow. An empty array makes
                        // obj[0] throw, which leads to the inner catch.
                        var paraCancel = new Dictionary<string, dynamic>()
                        {
                            { "affairId", obj[0]["ADDITION1"].ToString() },    // OA中发起的流程
                            { "summaryId", obj[0]["ADDITION2"].ToString() },
                            { "loginName", userCode }
                        };
                        var jsonParamCancel = JsonConvert.SerializeObject(paraCancel, Newtonsoft.Json.Formatting.Indented);
                        log.Info("传入参数" + jsonParamCancel);
                        var urlCancel = System.Configuration.ConfigurationManager.ConnectionStrings["OAURL"].ConnectionString + "seeyon/rest/affair/cancel" + "?token=" + token;
                        var responseCancel = CertifiCationApp.HttpPost(urlCancel, jsonParamCancel);
                        log.Info("输出参数" + responseCancel);
                        // The local status is reset only when OA replies with the literal text
                        // "true". Any other reply leaves both tables unchanged and returns an
                        // error message.
                        if (responseCancel == "true")
                        {
                            for (int i = 0; i < obj.Count; i++)
                            {
                                var item = obj[i];
                                // Parameter names are numbered from updateParams.Count, for
                                // example @RFQCODE0 and @RFQCODE1 for two rows, so every statement
                                // in the single batch binds its own value. Because sqlupdate and
                                // updateParams are declared outside the try, the catch block
                                // appends to anything already built here, and the count keeps
                                // those names distinct.
                                var rfqParam = "@RFQCODE" + updateParams.Count;
                                updateParams.Add(new SqlParameter(rfqParam, item["RFQCODE"]?.ToString() ?? ""));
                                // For each RFQ two statements are appended: every quote detail
                                // line whose quotation header belongs to the RFQ gets QUOSTATUS
                                // Publish, then the RFQ header itself gets STATUS Publish.
                                sqlupdate = sqlupdate + @"update a
                                set a.QUOSTATUS='Publish'
                                from lantaviaSORQUODETAILNORMAL a 
								left join lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint
                                LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                               where b.RFQCODE=" + rfqParam;
                                sqlupdate = sqlupdate + " UPDATE lantaviaSORRFQ SET STATUS='Publish' where RFQCODE=" + rfqParam;
                            }
                            // All rows are sent as one batch, so two selected RFQs run four
                            // statements in one call.
                            SqlHelper.CmdExecuteNonQueryLi(sqlupdate, updateParams.ToArray());
                        }
                        else
                        {
                            errMsgAll = "OA撤销失败！" + responseCancel;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Same status reset as the success branch, run when the token or cancel step
                    // throws. The exception message is then logged and returned. If this update
                    // throws as well, the outer handler returns its own prefixed message.
                    for (int i = 0; i < obj.Count; i++)
                    {
                        var item = obj[i];
                        var rfqParam = "@RFQCODE" + updateParams.Count;
                        updateParams.Add(new SqlParameter(rfqParam, item["RFQCODE"]?.ToString() ?? ""));
                        sqlupdate = sqlupdate + @"update a
                                set a.QUOSTATUS='Publish'
                                from lantaviaSORQUODETAILNORMAL a 
								left join lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint
                                LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                               where b.RFQCODE=" + rfqParam;
                        sqlupdate = sqlupdate + " UPDATE lantaviaSORRFQ SET STATUS='Publish' where RFQCODE=" + rfqParam;
                    }
                    SqlHelper.CmdExecuteNonQueryLi(sqlupdate, updateParams.ToArray());
                    log.Error(ex.Message);
                    errMsgAll = ex.Message;
                }
            }
            catch (Exception ex)
            {
                errMsgAll = "报错失败!" + ex.Message;
            }
            // An empty string means no error text was recorded; otherwise it holds the OA reply or
            // the exception message.
            return errMsgAll;
        }



        //Post请求
        public static string HttpPost(string url, string body)
        {
            try
            {
                var encoding = Encoding.UTF8;
                // Sends body as UTF-8 JSON and reads the whole reply as UTF-8 text.
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";
                req.Accept = "application/json, text/javascript, */*";
                req.ContentType = "application/json; charset=utf-8";
                byte[] data = encoding.GetBytes(body);
                req.ContentLength = data.Length;
                req.GetRequestStream().Write(data, 0, data.Length);
                // GetResponse throws a WebException for HTTP error statuses as well as for network
                // failures, so both reach the catch below.
                HttpWebResponse res = (HttpWebResponse)req.GetResponse();
                using (var stream = new StreamReader(res.GetResponseStream(), encoding))
                {
                    return stream.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                // Only the message is kept; the status code, the response body and the inner
                // exception are not carried into the new Exception.
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// 采购报价单--寻源员批量拒绝
        /// </summary>
        public string RejectCS(string json)
        {
            try
            {
                // Each element names a quote line by its latest quotation number and Invcode;
                // missing fields become empty strings, which then match no row.
                var obj = Newtonsoft.Json.Linq.JArray.Parse(json);
                string res = "";
                for (int i = 0; i < obj.Count; i++)
                {
                    var item = obj[i];
                    // Only the matching quote line gets status PricingReject; the quotation header
                    // is not touched.
                    string sql = "update lantaviaSORQUODETAILNORMAL set QUOSTATUS='PricingReject' where QUOTATIONCODE=@QUOTATIONCODE and ITEMCODE=@ITEMCODE";
                    SqlParameter[] parameters = {
                        new SqlParameter("@QUOTATIONCODE", item["最新报价单号"]?.ToString() ?? ""),
                        new SqlParameter("@ITEMCODE", item["Invcode"]?.ToString() ?? "")
                    };
                    int result = SqlHelper.ExecuteNonQuery(sql, parameters);
                    // res is overwritten on each pass, so the returned text reflects only the last
                    // row. An empty array returns an empty string, and any exception returns its
                    // message.
                    if (result > 0)
                        res = "保存成功";
                    else
                        res = "保存失败";
                }
                return res;
            }
            catch (Exception e)
            {

                return e.Message;
            }
        }


        /// <summary>
        /// 采购报价单--采购员批量生成比较单
        /// </summary>
        public string CreateBJ(string json)
        {
            try
            {
                // Location holds a comma-separated list of workpoints, possibly with quotes. The
                // trailing comma and all single quotes are removed before it is passed to the
                // serial-code procedure.
                string WorkPoints = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
                WorkPoints = WorkPoints.Replace("'", "");
                var obj = Newtonsoft.Json.Linq.JArray.Parse(json);
                // One compare code is fetched before the loop, so every selected line is grouped
                // under the same comparison sheet.
                string COMPARECODE = GetSercodeBJ(WorkPoints);
                string res = "";
                for (int i = 0; i < obj.Count; i++)
                {
                    var item = obj[i];
                    // Sets the compare code and the PricingAppraising status together on each
                    // matched quote line. As in RejectCS, only the last row's outcome is returned.
                    string sql = "update lantaviaSORQUODETAILNORMAL set COMPARECODE=@COMPARECODE,QUOSTATUS='PricingAppraising' where QUOTATIONCODE=@QUOTATIONCODE  and ITEMCODE=@ITEMCODE";
                    SqlParameter[] parameters = {
                        new SqlParameter("@COMPARECODE", COMPARECODE ?? ""),
                        new SqlParameter("@QUOTATIONCODE", item["最新报价单号"]?.ToString() ?? ""),
                        new SqlParameter("@ITEMCODE", item["Invcode"]?.ToString() ?? "")
                    };
                    int result = SqlHelper.ExecuteNonQuery(sql, parameters);
                    if (result > 0)
                        res = "保存成功";
                    else
                        res = "保存失败";
                }
                return res;
            }
            catch (Exception e)
            {

                return e.Message;
            }
        }
        /// <summary>
        /// 获取比较单转寻源编码
        /// </summary>
        public string GetSercodeBJ(string workpoint)
        {

            string date = DateTime.Now.ToString("yyyyMMdd");
            // The procedure receives the table name, the code column, a prefix of CPE followed by
            // today's date as yyyyMMdd, and a numeric length of 3 for the serial part.
            SqlParameter[] specParameterCode = {
                new SqlParameter("@WorkPoint",workpoint),
                new SqlParameter("@TbName", "ICSSORQUODETAILNORMAL"),
                new SqlParameter("@CodeCol", "COMPARECODE"),
                new SqlParameter("@Pre", "CPE"+date),
                new SqlParameter("@NumLen", 3)
            };
            DataTable dt = this.Repository().FindTableByProc("Addins_GetSerialCode", specParameterCode);
            // The first cell of the first row is the new code; if the procedure returns no rows,
            // indexing Rows[0] throws.
            return dt.Rows[0][0].ToString();
        }
        /// <summary>
        /// 原因代码
        /// </summary>
        public DataTable GetInvType()
        {
            // Returns only the item names under one fixed dictionary item id.
            string sql = @"select F_ItemName  from Sys_SRM_Itemsdetail where F_ItemId='488c96cb-49a5-4ea5-9d12-5a21b4db1d82'";
            DataTable dt = this.Repository().FindTableBySql(sql);
            return dt;
        }
        /// <summary>
        /// 币种
        /// </summary>
        public DataTable GetCurrencty()
        {
            // Returns every column of the dictionary details that belong to the item whose code is
            // base_currency.
            string sql = @"SELECT *  from Sys_SRM_ItemsDetail where F_ItemId in (select F_Id from Sys_SRM_Items where F_enCode='base_currency')";
            DataTable dt = this.Repository().FindTableBySql(sql);
            return dt;
        }
        /// <summary>
        /// 拒绝询价单
        /// </summary>
        public int CloseRFQPrice(string VenCode, string RFQNO, string ReturnRemark)
        {
            string sql = string.Empty;
            // Marks one supplier's invitation on one RFQ as closed and records the remark as the
            // reason.
            sql = "UPDATE ICSSORRFQ2VENDOR SET ISCLOSED = '是',CauseOff=@ReturnRemark WHERE RFQCODE =@RFQNO and VENDORCODE=@VenCode";
            SqlParameter[] parameters = {
                new SqlParameter("@ReturnRemark", ReturnRemark ?? ""),
                new SqlParameter("@RFQNO", RFQNO ?? ""),
                new SqlParameter("@VenCode", VenCode ?? "")
            };
            // Returns the number of rows changed, so 0 means no invitation matched that RFQ and
            // supplier pair.
            return SqlHelper.ExecuteNonQuery(sql, parameters);


        }
        /// <summary>
        /// 初始化报价单抬头
        /// </summary>
        public DataTable SelectSORRFQColumnName(string rfqcode, string workpoint)
        {

            // Collects the quote lines of one RFQ at one workpoint into a temp table, then returns
            // each distinct supplier name twice, as caption and as field name. These match the
            // supplier columns that the pivot queries produce, and the temp table is dropped in
            // the same batch.
            string sql = @"declare @sql varchar(8000)
                           SELECT c.ITEMCODE,c.ITEMNAME,c.QUOPRICE,d.VenName cVenName,Remark
			               into #Temp
			               FROM lantaviaSORQUODETAILNORMAL c
			  	           LEFT JOIN lantaviaSORQUOTATION b ON c.QUOTATIONCODE=b.QUOTATIONCODE AND b.WorkPoint=c.WorkPoint
                           LEFT JOIN lantaviaSORRFQ2NORMALITEM e ON c.RFQCODE=e.RFQCODE AND c.WorkPoint=e.WorkPoint AND c.ITEMCODE=e.ITEMCODE
				           LEFT JOIN dbo.LANTAVIAVendor d ON b.VENDORCODE=d.VenCode AND b.WorkPoint=d.WorkPoint
			               WHERE c.RFQCODE=@rfqcode and c.WorkPoint=@workpoint
						   select distinct cVenName as ColCaption,cVenName as ColFiledName from #Temp
                           drop table #Temp";
            SqlParameter[] parameters = {
                new SqlParameter("@rfqcode", rfqcode ?? ""),
                new SqlParameter("@workpoint", workpoint ?? "")
            };
            var dt = SqlHelper.GetDataTableBySql(sql, parameters);
            return dt;
        }
        /// <summary>
        /// 获得比价表jqgrid列表
        /// </summary>
        public DataTable GetListSORRFQGridJsonTOZSUM(string rfqcode, string workpoint, ref Pagination jqgridparam)
        {
            List<DbParameter> parameter = new List<DbParameter>();
            // The supplier list is built as dynamic SQL because PIVOT needs its IN list fixed in
            // the statement text. The temp table must be created in this batch so that exec(@sql)
            // and the paging helper can read it, and the helper drops it afterwards. Supplier
            // names are quoted with QUOTENAME. With no matching rows, @sql stays null and exec
            // runs nothing.
            string sql = @" declare @sql varchar(8000)
 			                SELECT c.ITEMCODE,c.ITEMNAME,c.QUOPRICE,d.VenName cVenName,c.REQUESTQUANTITY
			                into #TempSORRFQ
			                FROM lantaviaSORQUODETAILNORMAL c
			  	            LEFT JOIN lantaviaSORQUOTATION b ON c.QUOTATIONCODE=b.QUOTATIONCODE AND b.WorkPoint=c.WorkPoint
				            LEFT JOIN dbo.LANTAVIAVendor d ON b.VENDORCODE=d.VenCode AND b.WorkPoint=d.WorkPoint
			                WHERE c.RFQCODE=@rfqcode and c.WorkPoint=@workpoint
                            select @sql=isnull(@sql+',','')+' '+QUOTENAME(cVenName)
                            from(select distinct cVenName from #TempSORRFQ)as a      
                            set @sql='SELECT STUFF((select'','' + cVenName from  (SELECT DISTINCT cVenName FROM   #TempSORRFQ  ) DD for xml path('''')),1,1,'''') as IsTou,*  
                            FROM #TempSORRFQ PIVOT(MAX(QUOPRICE) FOR cVenName IN ('+@sql+'))a '
                            exec(@sql)";
            parameter.Add(new SqlParameter("@rfqcode", rfqcode ?? ""));
            parameter.Add(new SqlParameter("@workpoint", workpoint ?? ""));
            // The temp table name and the drop statement are passed separately so that the paging
            // helper can read #TempSORRFQ after exec and clean it up.
            var criteria = SqlHelper.FindTablePageBySql_OtherTempSORRFQ(sql.ToString(), " #TempSORRFQ ", " drop table #TempSORRFQ", parameter.ToArray(), ref jqgridparam);
            return criteria;
        }
        /// <summary>
        /// 获取比价详细小表格
        /// </summary>
        public DataTable GetSubGridJsonCourseInfoSORRFQ(string rfqcode, string workpoint, string ITEMCODE, ref Pagination jqgridparam)
        {
            // One row per supplier quote for a single item of the RFQ, with its price, terms and
            // cost breakdown fields, paged through the repository.
            string sql = @" SELECT c.ITEMCODE,c.ITEMNAME,c.QUOPRICE,d.VenName cVenName,c.WorkPoint,b.VENDORCODE,c.ADDITION1
                            ,Material,PROCESS,SurfaceTreatment,Other,c.AccountPeriod
			                FROM lantaviaSORQUODETAILNORMAL c
			  	            LEFT JOIN lantaviaSORQUOTATION b ON c.QUOTATIONCODE=b.QUOTATIONCODE AND b.WorkPoint=c.WorkPoint
				            LEFT JOIN dbo.LANTAVIAVendor d ON b.VENDORCODE=d.VenCode AND b.WorkPoint=d.WorkPoint
                            WHERE c.RFQCODE=@rfqcode AND c.ITEMCODE=@ITEMCODE AND c.WorkPoint=@workpoint ";
            DbParameter[] parameter = {
                new SqlParameter("@rfqcode", rfqcode ?? ""),
                new SqlParameter("@ITEMCODE", ITEMCODE ?? ""),
                new SqlParameter("@workpoint", workpoint ?? "")
            };
            var criteria = this.Repository().FindTablePageBySql(sql.ToString(), parameter, ref jqgridparam);
            return criteria;
        }
        /// <summary>
        /// 获得产品历史报价
        /// </summary>
        public DataTable SORRFQHistoryInfo(string rfqcode, string workpoint, string ITEMCODE, string VENDORCODE, ref Pagination jqgridparam)
        {
            List<DbParameter> parameter = new List<DbParameter>();
            // Starts from quotation headers and follows the supplier invitation and the quote line
            // to the quote history rows, so one line yields one row per recorded price change.
            // Because the WHERE filters on columns of c and b, headers without a matching quote
            // line drop out.
            string sql = @" SELECT c.ITEMCODE,c.ITEMNAME,a.Price as QUOPRICE,d.VenName cVenName,c.WorkPoint,b.VENDORCODE,c.LOGUSER,a.CreateTime as LOGDATE  FROM lantaviaSORQUOTATION b  
				  LEFT JOIN lantaviaSORRFQ2VENDOR e ON b.RFQCODE=e.RFQCODE AND b.WorkPoint=e.WorkPoint AND b.VENDORCODE=e.VENDORCODE
			  	 LEFT JOIN lantaviaSORQUODETAILNORMAL c   ON c.RFQCODE=e.RFQCODE AND e.WorkPoint=c.WorkPoint AND c.QUOTATIONCODE=b.QUOTATIONCODE
				  LEFT JOIN  dbo.LANTAVIAQuoteHistory a ON a.QuotationID=c.ID AND a.WorkPoint=c.WorkPoint 
				  LEFT JOIN dbo.LANTAVIAVendor d ON b.VENDORCODE=d.VenCode AND b.WorkPoint=d.WorkPoint
                           WHERE c.RFQCODE=@rfqcode AND c.workpoint=@workpoint 
                           AND c.ITEMCODE = @ITEMCODE and  b.VENDORCODE=@VENDORCODE";
            parameter.Add(new SqlParameter("@rfqcode", rfqcode ?? ""));
            parameter.Add(new SqlParameter("@workpoint", workpoint ?? ""));
            parameter.Add(new SqlParameter("@ITEMCODE", ITEMCODE ?? ""));
            parameter.Add(new SqlParameter("@VENDORCODE", VENDORCODE ?? ""));
            var criteria = this.Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
            return criteria;
        }
        /// <summary>
        /// 获得历史报价图表数据
        /// </summary>
        public DataTable SORRFQCourseHistoryInfoCahrs(string rfqcode, string workpoint, string ITEMCODE)
        {
            // ROW_NUMBER restarts at 1 for each supplier and counts that supplier's history
            // entries by creation time. This gives the chart a per-supplier sequence, for example
            // 1, 2, 3 for three revisions, while the final order is by time across all suppliers.
            string sql = @"   SELECT
                            DISTINCT
                            ROW_NUMBER() OVER(PARTITION BY b.VENDORCODE ORDER BY a.CreateTime ASC) AS num,d.VenName AS SupplierCode, a.Price as QUOPRICE,a.CreateTime as LOGDATE
                           FROM lantaviaSORQUOTATION b  
				  LEFT JOIN lantaviaSORRFQ2VENDOR e ON b.RFQCODE=e.RFQCODE AND b.WorkPoint=e.WorkPoint AND b.VENDORCODE=e.VENDORCODE
			  	 LEFT JOIN lantaviaSORQUODETAILNORMAL c   ON c.RFQCODE=e.RFQCODE AND e.WorkPoint=c.WorkPoint AND c.QUOTATIONCODE=b.QUOTATIONCODE
				  LEFT JOIN  dbo.LANTAVIAQuoteHistory a ON a.QuotationID=c.ID AND a.WorkPoint=c.WorkPoint 
				  LEFT JOIN dbo.LANTAVIAVendor d ON b.VENDORCODE=d.VenCode AND b.WorkPoint=d.WorkPoint
                            WHERE c.RFQCODE=@rfqcode  AND c.workpoint=@workpoint  AND c.ITEMCODE =@ITEMCODE  ORDER BY a.CreateTime ASC ";
            SqlParameter[] parameters = {
                new SqlParameter("@rfqcode", rfqcode ?? ""),
                new SqlParameter("@workpoint", workpoint ?? ""),
                new SqlParameter("@ITEMCODE", ITEMCODE ?? "")
            };
            var criteria = SqlHelper.GetDataTableBySql(sql.ToString(), parameters);
            return criteria;
        }
        /// <summary>
        /// 获得最低报价
        /// </summary>

        public DataTable GetMinPice(string RFQCODE, string ITEMCODE)
        {
            // Takes the minimum over every quote line of the RFQ and item without a workpoint
            // filter. With no match it still returns one row whose QUOPRICE is null.
            string sql = @"select min(QUOPRICE) as QUOPRICE from ICSSORQUODETAILNORMAL 
                           WHERE 1=1
                           and RFQCODE=@RFQCODE and ITEMCODE=@ITEMCODE";
            SqlParameter[] parameters = {
                new SqlParameter("@RFQCODE", RFQCODE ?? ""),
                new SqlParameter("@ITEMCODE", ITEMCODE ?? "")
            };
            var criteria = SqlHelper.GetDataTableBySql(sql.ToString(), parameters);
            return criteria;
        }

        public DataTable GetPOListExport(string rfqcode, string workpoint, ref Pagination jqgridparam)
        {
            //个性化参数
            List<DbParameter> parameter = new List<DbParameter>();

            // Export version of the supplier pivot. Prices are cast to four decimals and
            // quantities to two, the item columns get Chinese headers, and there is no IsTou
            // column. The temp table is read and dropped by a different paging helper.
            string sql = @" declare @sql varchar(8000)
 			                  SELECT c.ITEMCODE AS 物料编码,c.ITEMNAME AS 物料名称,CAST(c.QUOPRICE AS DECIMAL(18,4)) as QUOPRICE,d.VenName cVenName,CAST(c.REQUESTQUANTITY AS DECIMAL(18,2))  AS 需求数量
			                into #TempSORRFQ
			                FROM lantaviaSORQUODETAILNORMAL c
			  	            LEFT JOIN lantaviaSORQUOTATION b ON c.QUOTATIONCODE=b.QUOTATIONCODE AND b.WorkPoint=c.WorkPoint
				            LEFT JOIN dbo.LANTAVIAVendor d ON b.VENDORCODE=d.VenCode AND b.WorkPoint=d.WorkPoint
			                WHERE c.RFQCODE=@rfqcode and c.WorkPoint=@workpoint
                            select @sql=isnull(@sql+',','')+' '+QUOTENAME(cVenName)
                            from(select distinct cVenName from #TempSORRFQ)as a      
                            set @sql='SELECT *  
                            FROM #TempSORRFQ PIVOT(MAX(QUOPRICE) FOR cVenName IN ('+@sql+'))a '
                            exec(@sql)";
            parameter.Add(new SqlParameter("@rfqcode", rfqcode ?? ""));
            parameter.Add(new SqlParameter("@workpoint", workpoint ?? ""));
            var criteria = SqlHelper.FindTablePageBySql_OtherTempSORRFQbyChan(sql.ToString(), " #TempSORRFQ ", " drop table #TempSORRFQ", parameter.ToArray(), ref jqgridparam);
            return criteria;
        }

        /// <summary>
        /// 比价单导出
        /// </summary>
        public DataTable GetPOListExport(string rfqno, string workpoint)
        {
            // Flat export with one row per invited supplier and item that has a quotation, with
            // the latest price, delivery, quantity, specification and cost breakdown. Rows are
            // filtered only by RFQ code and are sorted by item code in descending order.
            string sql = @"select 
                            e.ITEMCODE as 物料代码,
                            e.ITEMNAME as 物料名称,
                            lantaviaSORRFQ2VENDOR.VENDORCODE as 供应商代码,
                            VenName as 供应商名称,
                            CAST(D.QUOPRICE AS DECIMAL(18,4)) AS 最新报价,
                            d.ADDITION1 AS 货期,
							e.REQUESTQUANTITY AS 数量,
							f.InvStd AS 规格型,
                            d.material as 材料,
                            d.PROCESS as 加工,
                            d.SurfaceTreatment as 表面处理,
                            d.Other as 其他
                            FROM lantaviaSORRFQ2VENDOR
                            left join LANTAVIAVendor on LANTAVIAVendor.vencode=lantaviaSORRFQ2VENDOR.VENDORCODE and LANTAVIAVendor.WorkPoint=lantaviaSORRFQ2VENDOR.WorkPoint
                            left join lantaviaSORQUOTATION c on c.vendorcode=lantaviaSORRFQ2VENDOR.VENDORCODE and c.rfqcode=lantaviaSORRFQ2VENDOR.RFQCODE
                            left join lantaviaSORQUODETAILNORMAL d on d.QUOTATIONCODE=c.QUOTATIONCODE 
                            left join lantaviaSORRFQ2NORMALITEM e  on e.RFQCODE=lantaviaSORRFQ2VENDOR.RFQCODE and d.itemcode=e.itemcode
                            LEFT JOIN dbo.LANTAVIAInventory f ON e.ITEMCODE=f.InvCode AND e.WorkPoint=f.WorkPoint
                            where lantaviaSORRFQ2VENDOR.RFQCODE=@rfqno AND ISNULL(c.QUOTATIONCODE,'')<>'' order by  e.ITEMCODE desc";
            return SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@rfqno", rfqno ?? "") });
        }


        public DataTable GettPerson(string rfqno, string workpoint)
        {
            // Distinct supplier names of one RFQ at one workpoint, returned both as a display name
            // and as SupplierCode.
            string sql = @"SELECT distinct d.VenName cVenName, d.VenName as SupplierCode
			                FROM lantaviaSORQUODETAILNORMAL c
			  	            LEFT JOIN lantaviaSORQUOTATION b ON c.QUOTATIONCODE=b.QUOTATIONCODE AND b.WorkPoint=c.WorkPoint
                             LEFT JOIN lantaviaSORRFQ2NORMALITEM e ON c.RFQCODE=e.RFQCODE AND c.WorkPoint=e.WorkPoint AND c.ITEMCODE=e.ITEMCODE
				            LEFT JOIN dbo.LANTAVIAVendor d ON b.VENDORCODE=d.VenCode AND b.WorkPoint=d.WorkPoint
						  where c.RFQCODE =@rfqno and c.WorkPoint=@workpoint
						  ";
            SqlParameter[] parameters = {
                new SqlParameter("@rfqno", rfqno ?? ""),
                new SqlParameter("@workpoint", workpoint ?? "")
            };

            return SqlHelper.GetDataTableBySql(sql, parameters);
        }
        /// <summary>
        /// 获得比价表jqgrid列表
        /// </summary>
        public DataTable GetListSORRFQ(string rfqno, string workpoint, ref Pagination jqgridparam)
        {
            List<DbParameter> parameter = new List<DbParameter>();

            // Same pivot as the grid query above, with an extra Remark column taken from the RFQ
            // item, so each item row shows one price column per supplier and IsTou lists all
            // supplier names joined by commas.
            string sql = @" declare @sql varchar(8000)
 			                SELECT c.ITEMCODE,c.ITEMNAME,c.QUOPRICE,d.VenName cVenName,c.REQUESTQUANTITY,e.Remark
			                into #TempSORRFQ
			                FROM lantaviaSORQUODETAILNORMAL c
			  	            LEFT JOIN lantaviaSORQUOTATION b ON c.QUOTATIONCODE=b.QUOTATIONCODE AND b.WorkPoint=c.WorkPoint
                             LEFT JOIN lantaviaSORRFQ2NORMALITEM e ON c.RFQCODE=e.RFQCODE AND c.WorkPoint=e.WorkPoint AND c.ITEMCODE=e.ITEMCODE
				            LEFT JOIN dbo.LANTAVIAVendor d ON b.VENDORCODE=d.VenCode AND b.WorkPoint=d.WorkPoint
			                WHERE c.RFQCODE=@rfqno and c.WorkPoint=@workpoint
                            select @sql=isnull(@sql+',','')+' '+QUOTENAME(cVenName)
                            from(select distinct cVenName from #TempSORRFQ)as a      
                            set @sql='SELECT STUFF((select'','' + cVenName from  (SELECT DISTINCT cVenName FROM   #TempSORRFQ  ) DD for xml path('''')),1,1,'''') as IsTou,*  
                            FROM #TempSORRFQ PIVOT(MAX(QUOPRICE) FOR cVenName IN ('+@sql+'))a '
                            exec(@sql)";
            parameter.Add(new SqlParameter("@rfqno", rfqno ?? ""));
            parameter.Add(new SqlParameter("@workpoint", workpoint ?? ""));
            var criteria = SqlHelper.FindTablePageBySql_OtherTempSORRFQ(sql.ToString(), " #TempSORRFQ ", " drop table #TempSORRFQ", parameter.ToArray(), ref jqgridparam);
            // Holds the total cost per supplier column, which is the sum over all item rows of
            // price times REQUESTQUANTITY.
            Dictionary<string, decimal> hz = new Dictionary<string, decimal>();
            foreach (DataRow dr in criteria.Rows)
            {
                foreach (DataColumn dataCall in criteria.Columns)
                {

                    // Fixed columns are skipped so that only the pivoted supplier columns are
                    // summed. ZBVendor is in the list even though it is added only after this
                    // loop.
                    if (dataCall.Caption == "ITEMCODE" ||
                        dataCall.Caption == "ZBVendor" ||
                        dataCall.Caption == "ITEMNAME" ||
                        dataCall.Caption == "cVenName" ||
                        dataCall.Caption == "QUOPRICE" ||
                        dataCall.Caption == "IsTou" || dataCall.Caption == "REQUESTQUANTITY" ||
                        dataCall.Caption == "Remark")
                    {

                        continue;
                    }
                    if (hz.Keys.Contains(dataCall.Caption))
                    {
                        // A blank price counts as 0. For example, supplier A with 2.5 at quantity
                        // 10 and a blank at quantity 4 totals 25. A null REQUESTQUANTITY makes
                        // Convert.ToDecimal throw.
                        hz[dataCall.Caption] += Convert.ToDecimal(Convert.ToDecimal(string.IsNullOrWhiteSpace(dr[dataCall.Caption].ToString()) ? 0 : dr[dataCall.Caption]) * Convert.ToDecimal(dr["REQUESTQUANTITY"]));
                    }
                    else
                    {
                        hz.Add(dataCall.Caption, Convert.ToDecimal(Convert.ToDecimal(string.IsNullOrWhiteSpace(dr[dataCall.Caption].ToString()) ? 0 : dr[dataCall.Caption]) * Convert.ToDecimal(dr["REQUESTQUANTITY"])));
                    }
                }
            }

            // An extra row is appended to the page, holding only the supplier totals.
            DataRow drNew = criteria.NewRow();
            string supplierName = "";
            // Starting from decimal.MaxValue lets the first positive total always win. Totals of 0
            // are ignored, so a supplier that priced nothing is never chosen.
            decimal MinPrice = decimal.MaxValue;
            foreach (var item in hz)
            {
                drNew[item.Key] = item.Value;
                // The comparison is strict, so on a tie the supplier met first in the dictionary
                // keeps the place. With totals A 25 and B 34, A is chosen; if no total is
                // positive, the name stays empty.
                if (Convert.ToDecimal(item.Value) < MinPrice && Convert.ToDecimal(item.Value) > 0)
                {
                    MinPrice = Convert.ToDecimal(item.Value);
                    supplierName = item.Key;
                }
            }
            // The chosen supplier name is stored as the default value of a new ZBVendor column
            // instead of in a cell of each row.
            DataColumn column = new DataColumn("ZBVendor", typeof(string));
            column.DefaultValue = supplierName;
            criteria.Columns.Add(column);
            criteria.Rows.Add(drNew);
            return criteria;
        }
    }
}
