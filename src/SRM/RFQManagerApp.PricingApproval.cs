/*
 * Moves quoted prices for a request for quotation (RFQ) into approval. AgreeCS takes a JSON array
 * of items, each with rfqno, ITEMCODE, Remark and a ZBVendorCode list. For each quotation row it
 * finds, it either posts the row's price tiers to a remote price endpoint first (when the ERPOpen
 * setting is "true") or goes straight to marking the quote details and the RFQ as PricingApprove.
 * AgreeByOA takes the same array, checks that the current user exists in the OA member table, gets
 * a token, builds a collaboration form from the quote lines of the first item's RFQ and starts a
 * process. A successful start marks lines PricingApproveByOA and stores the returned ids; a
 * rejected start, or an error while reading the replies or building the form, sets them back to
 * Publish. Both methods put values into SQL text through SqlText and report their outcome as a
 * returned string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlviZo.Code;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using AlviZo.Data.Extensions;
using BrilaTro.SendMail;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using System.Configuration;
using log4net;

namespace AlviZo.Application.SRM
{
    public partial class RFQManagerApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' literal in the SQL built
        /// below; for example O'Neil becomes O''Neil. A null input returns null, which string
        /// concatenation turns into nothing, so a missing JSON field leaves an empty literal in the
        /// WHERE clause.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns a status string instead of throwing. It returns the remote failure message if
        /// any post failed, otherwise the success or failure text from the last update run. It
        /// returns an empty string when no quotation rows match at all, and the exception message
        /// if anything throws.
        /// </summary>
        public string AgreeCS(string json) {
            // The ERPOpen connection-string entry is used as a switch here, not as a connection:
            // only the exact text "true" at the check below sends prices to the remote endpoint.
            string xbjURL = System.Configuration.ConfigurationManager.ConnectionStrings["ERPOpen"].ConnectionString;
            // Fixed far-future disable date given to every price record sent from this call.
            DateTime dDisableDate = new DateTime(2099, 12, 31, 0, 0, 0, 0);
            string _ID = "";
            try
            {
                // One GUID per call, shared by every header and tier entity posted, so all records
                // from one approval carry the same ID.
                string guid = System.Guid.NewGuid().ToString();
                JArray jArray = JArray.Parse(json);
                string flag = string.Empty;
                // Becomes true on the first remote failure and stays true, so later successful
                // database updates do not replace the failure message held in _ID.
                bool erpFailed = false;
                for (int i = 0; i < jArray.Count; i++)
                {
                    // ZBVendorCode is read as an array of vendor names. These are matched against
                    // LANTAVIAVendor.VenName, not against vendor codes.
                    JToken[] ckbd = jArray[i]["ZBVendorCode"].ToArray<JToken>();
                    for (int j = 0; j < ckbd.Length; j++)
                    {
                        string _SupplierName = ckbd[j].ToString();
                        StringBuilder strSql = new StringBuilder();
                        // Header query: one row per quotation detail that matches the RFQ, item
                        // and vendor name. Tax-cost flag, supply type and currency name are
                        // constants in the SELECT, not table columns.
                        strSql.Append(@"SELECT ITEMCODE,ITEMNAME,UNIT,1 AS bTaxCost,1 AS iSupplyType,'人民币' cExch_Name,a.WorkPoint,'' AS  dEnableDate,'' AS dDisableDate 
                            ,a.QUOTATIONCODE,b.VENDORCODE FROM lantaviaSORQUODETAILNORMAL a
                            LEFT JOIN lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint
                            LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                            where b.RFQCODE='" + SqlText(jArray[i]["rfqno"]?.ToString()) + "' and ITEMCODE='" + SqlText(jArray[i]["ITEMCODE"]?.ToString()) + "' and c.VenName='" + SqlText(_SupplierName) + "'");
                        DataTable Dt = Repository().FindTableBySql(strSql.ToString());
                        strSql.Clear();

                        // Tier query with the same filter as the header query. Each quotation
                        // gives one tier from 0 up to the requested quantity. The tax rate is
                        // VENDORMEMO taken as a percent, and the net price is
                        // ROUND(ROUND(QUOPRICE,2)/(1+rate/100),2). For example, QUOPRICE 113.004
                        // with VENDORMEMO 13 gives ROUND(113.00/1.13,2) = 100.00.
                        strSql.Append(@"SELECT  0 AS  iLowerLimit, REQUESTQUANTITY AS iUpperLimit, QUOPRICE as iTaxUnitPrice ,b.VENDORMEMO AS iTaxRate,ROUND(ROUND( QUOPRICE,2)/(1+(b.VENDORMEMO/CAST(100 AS float))),2)  AS iUnitPrice,a.WorkPoint,a.QUOTATIONCODE,b.VENDORCODE   FROM lantaviaSORQUODETAILNORMAL a
                            LEFT JOIN lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint 
                            LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                            where b.RFQCODE='" + SqlText(jArray[i]["rfqno"]?.ToString()) + "' and ITEMCODE='" + SqlText(jArray[i]["ITEMCODE"]?.ToString()) + "' and c.VenName='" + SqlText(_SupplierName) + "'");
                        DataTable Dt0204 = Repository().FindTableBySql(strSql.ToString());


                        strSql.Clear();
                        List<ICSSSSROCS> entitys = new List<ICSSSSROCS>();
                        // Runs once per matching quotation row, so one supplier name can trigger
                        // several posts and several identical status updates.
                        for (int h = 0; h < Dt.Rows.Count; h++)
                        {
                            if (xbjURL== "true")
                            {
                                ICSSSSROCS SSROCSEntity = new ICSSSSROCS();
                                SSROCSEntity.ID = guid;
                                SSROCSEntity.cInvCode = Dt.Rows[h]["ITEMCODE"].ToString();
                                SSROCSEntity.cVenCode = Dt.Rows[h]["VENDORCODE"].ToString();
                                SSROCSEntity.cComUnitCode = Dt.Rows[h]["UNIT"].ToString();
                                // These columns are the constant 1 from the header query, so both
                                // conversions always give 1.
                                SSROCSEntity.bTaxCost = Convert.ToInt32(Dt.Rows[h]["bTaxCost"].ToString());
                                SSROCSEntity.iSupplyType = Convert.ToInt32(Dt.Rows[h]["iSupplyType"].ToString());
                                SSROCSEntity.cExch_Name = Dt.Rows[h]["cExch_Name"].ToString();
                                SSROCSEntity.WorkPoint = Dt.Rows[h]["WorkPoint"].ToString();
                                // Formatting to yyyy-MM-dd and parsing back drops the time part,
                                // leaving today at midnight.
                                SSROCSEntity.dEnableDate = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd"));
                                SSROCSEntity.dDisableDate = dDisableDate;
                                // Picks the tier rows that belong to this header row's quotation;
                                // with both queries filtered alike, this is normally the one tier
                                // for that quotation.
                                DataRow[] dr = Dt0204.Select("QUOTATIONCODE='" + Dt.Rows[h]["QUOTATIONCODE"].ToString() + "'");
                                for (int r = 0; r < dr.Length; r++)
                                {
                                    CreateVendorInventoryPriceDetailEntity entity = new CreateVendorInventoryPriceDetailEntity();
                                    entity.ID = guid;
                                    // float.Parse uses the current culture. A NULL column reads as
                                    // an empty string and throws FormatException, which the outer
                                    // catch turns into the returned message; status updates
                                    // already run for earlier rows remain.
                                    entity.iLowerLimit= float.Parse(dr[r]["iLowerLimit"].ToString());
                                    entity.iUpperLimit= float.Parse(dr[r]["iUpperLimit"].ToString());
                                    entity.iUnitPrice= float.Parse(dr[r]["iUnitPrice"].ToString());
                                    entity.iTaxRate= float.Parse(dr[r]["iTaxRate"].ToString());
                                    entity.iTaxUnitPrice = float.Parse(dr[r]["iTaxUnitPrice"].ToString());
                                    entity.WorkPoint = dr[r]["WorkPoint"].ToString();
                                    SSROCSEntity.list.Add(entity);
                                }
                                entitys.Clear();
                                entitys.Add(SSROCSEntity);

                                // entitys is cleared before each add, so each post sends only the
                                // newest entity.
                                string jsonst= JsonConvert.SerializeObject(entitys);
                                // The endpoint is the XBJURL connection-string value with the
                                // method name appended, so that entry must end with whatever
                                // separator the remote service expects.
                                string XBJURL = System.Configuration.ConfigurationManager.ConnectionStrings["XBJURL"].ConnectionString + "XBJInv_PriceByYL";
                                string strJson = HttpPost(XBJURL, jsonst);
                                // A reply that is not a JSON object leaves obj null, and the next
                                // line throws; the outer catch then returns that exception's
                                // message.
                                JObject obj = JsonConvert.DeserializeObject(strJson) as JObject;
                                // Only a Success value of false (in any letter case) counts as
                                // failure; any other value takes the update branch.
                                flag = obj["Success"].ToString();
                                string message = obj["Message"].ToString();
                                // A failure reply keeps the remote message in _ID. Later rows and
                                // suppliers still run, but a later success does not overwrite it.
                                if (flag.ToUpper() == "FALSE")
                                {
                                    erpFailed = true;
                                    _ID = message;
                                }
                                else
                                {
                                    StringBuilder strSqla = new StringBuilder();

                                    strSqla.Clear();
                                    // One batch of three statements: it marks this supplier's
                                    // quote details for the item, sets the whole RFQ header to
                                    // PricingApprove, and saves the item's Remark from the JSON.
                                    strSqla.Append(@"update a
                                set a.QUOSTATUS='PricingApprove'
                                from lantaviaSORQUODETAILNORMAL a 
        left join lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint
                                LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                               where b.RFQCODE='" + SqlText(jArray[i]["rfqno"]?.ToString()) + "' and ITEMCODE='" + SqlText(jArray[i]["ITEMCODE"]?.ToString()) + "' and c.VenName='" + SqlText(_SupplierName) + "'");
                                    strSqla.Append(" UPDATE lantaviaSORRFQ SET STATUS='PricingApprove' where RFQCODE='" + SqlText(jArray[i]["rfqno"]?.ToString()) + "' " +
                                        "UPDATE lantaviaSORRFQ2NORMALITEM SET Remark='" + SqlText(jArray[i]["Remark"]?.ToString()) + "' where RFQCODE='" + SqlText(jArray[i]["rfqno"]?.ToString()) + "' and ITEMCODE='" + SqlText(jArray[i]["ITEMCODE"]?.ToString()) + "'");

                                    // A positive affected-row count gives the success text; zero
                                    // gives the failure text with flag appended, which here is the
                                    // remote Success value.
                                    int ex = DbHelper.ExecuteNonQuery(CommandType.Text, strSqla.ToString());
                                    if (!erpFailed)
                                    {
                                        if (ex > 0)
                                            _ID = ("保存成功");
                                        else
                                            _ID = ("保存失败" + flag);
                                    }
                                }

                            }
                            else
                            {
                                // Path without a remote post: it runs the same three-statement
                                // batch directly for each matching quotation row.
                                StringBuilder strSqla = new StringBuilder();

                                strSqla.Clear();
                                strSqla.Append(@"update a
                                set a.QUOSTATUS='PricingApprove'
                                from lantaviaSORQUODETAILNORMAL a 
        left join lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint
                                LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                               where b.RFQCODE='" + SqlText(jArray[i]["rfqno"]?.ToString()) + "' and ITEMCODE='" + SqlText(jArray[i]["ITEMCODE"]?.ToString()) + "' and c.VenName='" + SqlText(_SupplierName) + "'");
                                strSqla.Append(" UPDATE lantaviaSORRFQ SET STATUS='PricingApprove' where RFQCODE='" + SqlText(jArray[i]["rfqno"]?.ToString()) + "' " +
                        "UPDATE lantaviaSORRFQ2NORMALITEM SET Remark='" + SqlText(jArray[i]["Remark"]?.ToString()) + "' where RFQCODE='" + SqlText(jArray[i]["rfqno"]?.ToString()) + "' and ITEMCODE='" + SqlText(jArray[i]["ITEMCODE"]?.ToString()) + "'");

                                // flag is still empty on this path, so a zero count returns the
                                // failure text alone. Each row overwrites _ID, so the last row
                                // decides the result.
                                int ex = DbHelper.ExecuteNonQuery(CommandType.Text, strSqla.ToString());
                                if (ex > 0)
                                    _ID = ("保存成功");
                                else
                                    _ID = ("保存失败" + flag);
                            }
                        }




                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception (bad JSON, a missing ZBVendorCode, a network or parse error)
                // returns its message. Database batches already executed in earlier iterations are
                // not undone by this method.
                return ex.Message;
            }
            return _ID;
        }

        /// <summary>
        /// Returns an empty string when the process starts and the statuses are set, a fixed
        /// failure text when the OA system rejects the start, or an exception message. The JSON is
        /// parsed before the try, so malformed input throws to the caller instead of being
        /// returned.
        /// </summary>
        public string AgreeByOA(string json) {
            JArray jArray = JArray.Parse(json) as JArray;
            string strSql = "";
            string ucode = "";
            string _ID = "";
            try
            {
                // The current operator's user code is both the OA member code checked next and the
                // loginName for the token request.
                string ErpUserCode = OperatorProvider.Provider.GetCurrent().UserCode;
                string ErpUserName = OperatorProvider.Provider.GetCurrent().UserName;
              
                strSql = "select id from OA.dbo.org_member where code=@code";
                log.Info("追加异常" + strSql);
                // Parameterized lookup; a user code with no row in the OA member table throws, and
                // the outer catch returns its prefixed message with no status change.
                DataTable dataTb = SqlHelper.GetDataTableBySql(strSql, new SqlParameter("@code", (object)ErpUserCode ?? DBNull.Value));
                if (dataTb.Rows.Count <= 0)
                {
                    log.Info(dataTb.Rows.Count);
                    throw new Exception("发起账号OA系统中不存在！！");
                }
                // Credentials body for the token endpoint; loginName binds the token to the
                // current user.
                Dictionary<string, string> jsonAuth = new Dictionary<string, string>();
                jsonAuth.Add("userName", "oa-rest-user");
                jsonAuth.Add("password", "<OA_REST_PASSWORD>");
                jsonAuth.Add("loginName", ErpUserCode);

               
                string authJson = JsonConvert.SerializeObject(jsonAuth, Formatting.Indented);
                log.Info("获取Tocken传入参数：" + ErpUserCode);        
                string url = ConfigurationManager.ConnectionStrings["OAURL"].ConnectionString + "seeyon/rest/token";
                // The token request sits outside the inner try, so a failure here skips the revert
                // to Publish and is reported by the outer catch.
                string response = CertifiCationApp.HttpPost(url, authJson);              
                try
                {
                    JObject obj = JsonConvert.DeserializeObject(response) as JObject;
                    // The null-conditional keeps this log line from throwing, but a null obj still
                    // throws on the next line and takes the inner catch, which reverts statuses.
                    log.Info("输出Tocken参数："+ obj?["bindingUser"]);
                    string token = obj["id"].ToString();
                    // bindingUser is read through ToString and parsed again, which works whether
                    // the reply nests it as an object or as a JSON string.
                    JObject jsonData = JsonConvert.DeserializeObject(obj["bindingUser"].ToString()) as JObject;
                    // Each of these reads throws if the key is missing, which also sends control
                    // to the inner catch and the revert.
                    string accountId = jsonData["id"].ToString();
                    string departmentId = jsonData["departmentId"].ToString();
                    string postId = jsonData["postId"].ToString();
                    // An empty token skips the form and every update, and the method returns an
                    // empty string.
                    if (!string.IsNullOrWhiteSpace(token))
                    {
                        //循环拼接查出来的数据
                        ICSSORRFQOA.datadetail datadetail = new ICSSORRFQOA.datadetail();
                        ICSSORRFQOA.datass datas = new ICSSORRFQOA.datass();
                        ICSSORRFQOA ossORRFQOA = new ICSSORRFQOA();
                        ossORRFQOA.appName = "collaboration";
                        datadetail.templateCode = "gysbj";
                        datadetail.draft = "0";
                        datadetail.relateDoc = "";
                        datadetail.subject = "";
                        ICSSORRFQOA.formmain_0136 main = new ICSSORRFQOA.formmain_0136();
                        main.field0001 = ErpUserName;
                        main.field0002 = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd"));
                        // The form header and the line query use only the first array element's
                        // rfqno; lines of other RFQs in the array are not in the form, though
                        // their statuses are updated below.
                        main.field0011 = jArray[0]["rfqno"].ToString();
                        datas.formmain_0136 = main;
                        datadetail.data = datas;
                        // One row per quote line of the RFQ, numbered by ITEMCODE descending.
                        // field0021 is REQUESTQUANTITY times QUOPRICE, so 250 times 3.2 gives
                        // 800.0000. Subquery g joins with ", " the distinct vendor names already
                        // in PricingApproveByOA for the item, and STUFF removes the leading two
                        // characters. Subquery h keeps each vendor's earliest quote-history price
                        // per item (num 1 by CreateTime ascending), matched on vendor name.
                        strSql = @"SELECT ROW_NUMBER() Over ( order by c.ITEMCODE desc   )  As rowNum,c.ITEMCODE,c.ITEMNAME,f.InvStd,f.InvUnit
							        ,c.REQUESTQUANTITY,e.Remark,c.Material,c.PROCESS,c.SurfaceTreatment,c.Other,c.QUOPRICE
							        ,c.ADDITION1,d.VenName cVenName,b.VENDORCODE,ROUND(ROUND( QUOPRICE,2)/(1+(b.VENDORMEMO/CAST(100 AS float))),2)  AS iUnitPrice,c.RFQCODE,g.VenName AS djvencode,f.InvName,CAST(c.REQUESTQUANTITY * c.QUOPRICE AS DECIMAL(10, 4))  as field0021
                                    ,h.SCQUOPRICE as field0026
			                        FROM lantaviaSORQUODETAILNORMAL c
			  	                    LEFT JOIN lantaviaSORQUOTATION b ON c.QUOTATIONCODE=b.QUOTATIONCODE AND b.WorkPoint=c.WorkPoint
                                     LEFT JOIN lantaviaSORRFQ2NORMALITEM e ON c.RFQCODE=e.RFQCODE AND c.WorkPoint=e.WorkPoint AND c.ITEMCODE=e.ITEMCODE
				                    LEFT JOIN dbo.LANTAVIAVendor d ON b.VENDORCODE=d.VenCode AND b.WorkPoint=d.WorkPoint
							        left join LANTAVIAInventory f on c.ITEMCODE=f.InvCode and c.WorkPoint=f.WorkPoint
							        LEFT JOIN (		SELECT a.ITEMCODE,
                                        STUFF((
                                            SELECT DISTINCT ', ' + d2.VenName
                                            FROM lantaviaSORQUODETAILNORMAL a2
                                            LEFT JOIN lantaviaSORQUOTATION b2 ON a2.QUOTATIONCODE = b2.QUOTATIONCODE AND b2.WorkPoint = a2.WorkPoint
                                            LEFT JOIN dbo.LANTAVIAVendor d2 ON b2.VENDORCODE = d2.VenCode AND b2.WorkPoint = d2.WorkPoint
                                            WHERE a2.ITEMCODE = a.ITEMCODE AND a2.QUOSTATUS = 'PricingApproveByOA'
                                            and a2.RFQCODE='" + SqlText(jArray[0]["rfqno"]?.ToString()) + @"'
                                            FOR XML PATH(''), TYPE
                                        ).value('.', 'NVARCHAR(MAX)'), 1, 2, '') AS VenName,
                                        a.RFQCODE
                                    FROM lantaviaSORQUODETAILNORMAL a
                                    WHERE a.QUOSTATUS = 'PricingApproveByOA'
                                    GROUP BY a.ITEMCODE, a.RFQCODE)g ON c.RFQCODE=g.RFQCODE AND c.ITEMCODE=g.ITEMCODE
                                    	LEFT JOIN (SELECT 
                                            *
                                        FROM (
                                            SELECT
                                                DISTINCT
                                                ROW_NUMBER() OVER(PARTITION BY b.VENDORCODE,c.ITEMCODE ORDER BY a.CreateTime ASC) AS num,
                                                d.VenName AS SupplierCode, 
                                                a.Price as SCQUOPRICE,
                                                a.CreateTime as LOGDATE,
		                                        b.RFQCODE,
		                                        c.ITEMCODE
                                            FROM 
                                                lantaviaSORQUOTATION b  
                                                LEFT JOIN lantaviaSORRFQ2VENDOR e ON b.RFQCODE=e.RFQCODE AND b.WorkPoint=e.WorkPoint AND b.VENDORCODE=e.VENDORCODE
                                                LEFT JOIN lantaviaSORQUODETAILNORMAL c ON c.RFQCODE=e.RFQCODE AND e.WorkPoint=c.WorkPoint AND c.QUOTATIONCODE=b.QUOTATIONCODE
                                                LEFT JOIN  dbo.LANTAVIAQuoteHistory a ON a.QuotationID=c.ID AND a.WorkPoint=c.WorkPoint 
                                                LEFT JOIN dbo.LANTAVIAVendor d ON b.VENDORCODE=d.VenCode AND b.WorkPoint=d.WorkPoint
                                            WHERE 
                                                c.RFQCODE='" + SqlText(jArray[0]["rfqno"]?.ToString()) + @"'
                                        ) AS subquery
                                        ) h ON c.RFQCODE=h.RFQCODE AND d.VenName=h.SupplierCode and c.ITEMCODE=h.ITEMCODE and h.num='1'
			                        WHERE c.RFQCODE='" + SqlText(jArray[0]["rfqno"]?.ToString()) + "'";
                        DataTable Dt0204 = Repository().FindTableBySql(strSql.ToString());
                        // Each result row becomes one detail line of the form, in the query's row
                        // order.
                        for (int h = 0; h < Dt0204.Rows.Count; h++)
                        {
                            ICSSORRFQOA.formson_0137 formson_0137 = new ICSSORRFQOA.formson_0137();
                            formson_0137.field0003 = Dt0204.Rows[h]["cVenName"].ToString();
                            formson_0137.field0004 = Dt0204.Rows[h]["VENDORCODE"].ToString();
                            formson_0137.field0005 = Dt0204.Rows[h]["InvName"].ToString();
                            formson_0137.field0006 = Dt0204.Rows[h]["InvStd"].ToString();
                            // A NULL column reads as an empty string, so these guarded fields
                            // become 0 rather than throwing.
                            formson_0137.field0007 = (Dt0204.Rows[h]["QUOPRICE"].ToString()=="")? 0: Convert.ToDecimal(Dt0204.Rows[h]["QUOPRICE"].ToString());//本次供应商报价
                            formson_0137.field0008 = (Dt0204.Rows[h]["iUnitPrice"].ToString()=="")? 0: Convert.ToDecimal(Dt0204.Rows[h]["iUnitPrice"].ToString());//不含税单价
                            formson_0137.field0009 = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd"));
                            // rowNum and REQUESTQUANTITY have no empty-string guard, so a NULL
                            // quantity throws FormatException here, and the inner catch reverts
                            // statuses to Publish.
                            formson_0137.field0012 = Convert.ToDecimal(Dt0204.Rows[h]["rowNum"].ToString());
                            formson_0137.field0013 = Dt0204.Rows[h]["ITEMCODE"].ToString();
                            formson_0137.field0014 = Dt0204.Rows[h]["InvUnit"].ToString();
                            formson_0137.field0015 = Convert.ToDecimal(Dt0204.Rows[h]["REQUESTQUANTITY"].ToString());
                            // An empty price or cost column gives 0, as for field0026 below.
                            formson_0137.field0016 = (Dt0204.Rows[h]["Material"].ToString()=="")? 0: Convert.ToDecimal(Dt0204.Rows[h]["Material"].ToString());
                            formson_0137.field0017 = (Dt0204.Rows[h]["PROCESS"].ToString()=="")? 0: Convert.ToDecimal(Dt0204.Rows[h]["PROCESS"].ToString());
                            formson_0137.field0018 = (Dt0204.Rows[h]["SurfaceTreatment"].ToString()=="")? 0: Convert.ToDecimal(Dt0204.Rows[h]["SurfaceTreatment"].ToString());
                            formson_0137.field0019 = (Dt0204.Rows[h]["Other"].ToString()=="")? 0: Convert.ToDecimal(Dt0204.Rows[h]["Other"].ToString());
                            formson_0137.field0020 = (Dt0204.Rows[h]["QUOPRICE"].ToString()=="")? 0: Convert.ToDecimal(Dt0204.Rows[h]["QUOPRICE"].ToString());
                            formson_0137.field0021 = (Dt0204.Rows[h]["field0021"].ToString()=="")? 0: Convert.ToDecimal(Dt0204.Rows[h]["field0021"].ToString());
                            formson_0137.field0022 = Dt0204.Rows[h]["ADDITION1"].ToString();
                            formson_0137.field0024 = Dt0204.Rows[h]["djvencode"].ToString();
                            formson_0137.field0026 = (Dt0204.Rows[h]["field0026"].ToString()=="")? 0: Convert.ToDecimal(Dt0204.Rows[h]["field0026"].ToString());
                            datas.formson_0137.Add(formson_0137);
                        }

                        ossORRFQOA.data = datadetail;
                        string requestData = JsonConvert.SerializeObject(ossORRFQOA);
                        log.Info("传入参数" + requestData);
                        // The token goes in the query string of the process-start request.
                        string BPMUrl= ConfigurationManager.ConnectionStrings["OAURL"].ConnectionString + "seeyon/rest/bpm/process/start?token=" + token;
                        string XManageData = CertifiCationApp.HttpPost(BPMUrl, requestData);
                        JObject objA = JsonConvert.DeserializeObject(XManageData) as JObject;
                        log.Info("输出参数" + objA );
                        //请求是否成功，为0时请求成功
                        string code = objA["code"].ToString();
                        // Only a code of exactly "0" counts as a started process; anything else
                        // takes the branch that sets the lines back to Publish.
                        if(code== "0")
                        {
                            //请求成功
                            //获取信息返回Json
                            string app_bussiness_data = objA["data"]["app_bussiness_data"].ToString();
                            JObject objS = JObject.Parse(app_bussiness_data) as JObject;                      
                            // affairId and summaryId come from app_bussiness_data, which holds a
                            // JSON string and is parsed separately; they are saved into ADDITION1
                            // and ADDITION2 of the RFQ header below.
                            string affairId = objS["affairId"].ToString();
                            string summaryId = objS["summaryId"].ToString();

                            for (int i = 0; i < jArray.Count; i++)
                            {
                                JToken[] ckbd = jArray[i]["ZBVendorCode"].ToArray<JToken>();
                                for (int j = 0; j < ckbd.Length; j++)
                                {
                                    string _SupplierName = ckbd[j].ToString();
                                    // Builds one batch for every item and supplier name, with the
                                    // same three statements as AgreeCS but the PricingApproveByOA
                                    // status and the two returned ids.
                                    strSql = strSql + @"update a
                                set a.QUOSTATUS='PricingApproveByOA'
                                from lantaviaSORQUODETAILNORMAL a 
								left join lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint
                                LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                               where b.RFQCODE='" + SqlText(jArray[i]["rfqno"]?.ToString()) + "' and ITEMCODE='" + SqlText(jArray[i]["ITEMCODE"]?.ToString()) + "' and c.VenName='" + SqlText(_SupplierName) + "'";
                                    strSql = strSql + " UPDATE lantaviaSORRFQ SET STATUS='PricingApproveByOA',ADDITION1='" + SqlText(affairId) + "',ADDITION2='" + SqlText(summaryId) + "' where RFQCODE='" + SqlText(jArray[i]["rfqno"]?.ToString()) + "' " +
                            "UPDATE lantaviaSORRFQ2NORMALITEM SET Remark='" + SqlText(jArray[i]["Remark"]?.ToString()) + "' where RFQCODE='" + SqlText(jArray[i]["rfqno"]?.ToString()) + "' and ITEMCODE='" + SqlText(jArray[i]["ITEMCODE"]?.ToString()) + "'";
                                }
                            }
                            log.Info("修改状态sql:" + strSql);
                            // The whole batch runs in one call after the loops, so no status
                            // changes until the OA process has started.
                            SqlHelper.CmdExecuteNonQueryLi(strSql);                      
                        }
                        else
                        {
                            for (int i = 0; i < jArray.Count; i++)
                            {
                                JToken[] ckbd = jArray[i]["ZBVendorCode"].ToArray<JToken>();
                                for (int j = 0; j < ckbd.Length; j++)
                                {
                                    string _SupplierName = ckbd[j].ToString();
                                    // Rejected start: each listed supplier's quote details and the
                                    // RFQ header go back to Publish, and the Remark is still
                                    // saved.
                                    ucode = ucode + @"update a
                                set a.QUOSTATUS='Publish'
                                from lantaviaSORQUODETAILNORMAL a 
								left join lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint
                                LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                               where b.RFQCODE='" + SqlText(jArray[i]["rfqno"]?.ToString()) + "' and ITEMCODE='" + SqlText(jArray[i]["ITEMCODE"]?.ToString()) + "' and c.VenName='" + SqlText(_SupplierName) + "'";
                                    ucode = ucode + " UPDATE lantaviaSORRFQ SET STATUS='Publish' where RFQCODE='" + SqlText(jArray[i]["rfqno"]?.ToString()) + "' " +
                            "UPDATE lantaviaSORRFQ2NORMALITEM SET Remark='" + SqlText(jArray[i]["Remark"]?.ToString()) + "' where RFQCODE='" + SqlText(jArray[i]["rfqno"]?.ToString()) + "' and ITEMCODE='" + SqlText(jArray[i]["ITEMCODE"]?.ToString()) + "'";
                                }
                            }
                            SqlHelper.CmdExecuteNonQueryLi(ucode);
                            // Fixed failure text returned to the caller after the revert batch has
                            // run.
                            _ID = "OA上传OA失败！";
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Same revert as the rejected-start branch, for exceptions thrown after the
                    // token request. If building or running this batch throws too, the outer catch
                    // returns its prefixed message instead.
                    for (int i = 0; i < jArray.Count; i++)
                    {
                        JToken[] ckbd = jArray[i]["ZBVendorCode"].ToArray<JToken>();
                        for (int j = 0; j < ckbd.Length; j++)
                        {
                            string _SupplierName = ckbd[j].ToString();
                            ucode = ucode + @"update a
                                set a.QUOSTATUS='Publish'
                                from lantaviaSORQUODETAILNORMAL a 
								left join lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint
                                LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                               where b.RFQCODE='" + SqlText(jArray[i]["rfqno"]?.ToString()) + "' and ITEMCODE='" + SqlText(jArray[i]["ITEMCODE"]?.ToString()) + "' and c.VenName='" + SqlText(_SupplierName) + "'";
                            ucode = ucode + " UPDATE lantaviaSORRFQ SET STATUS='Publish' where RFQCODE='" + SqlText(jArray[i]["rfqno"]?.ToString()) + "' " +
                        "UPDATE lantaviaSORRFQ2NORMALITEM SET Remark='" + SqlText(jArray[i]["Remark"]?.ToString()) + "' where RFQCODE='" + SqlText(jArray[i]["rfqno"]?.ToString()) + "' and ITEMCODE='" + SqlText(jArray[i]["ITEMCODE"]?.ToString()) + "'";
                        }
                    }
                    SqlHelper.CmdExecuteNonQueryLi(ucode);
                    log.Error(ex.Message); 
                    // The returned value is the raw exception message, with no prefix, so callers
                    // can tell this path from the outer catch.
                    _ID = ex.Message;
                }
            }
            catch (Exception ex)
            {
                // Reached by the missing OA member check, token request failures, and failures
                // inside the inner catch; the fixed prefix is put before the message.
                _ID = "报错失败!"+ex.Message;
            }
            // Holds an empty string after a successful start, because no branch sets _ID on
            // success.
            return _ID;
        }
    }
}
