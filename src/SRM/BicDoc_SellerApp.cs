using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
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

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// The class holds no fields, so every method depends only on its arguments, the current
    /// operator and the configured connection strings. The paged grid queries go through
    /// this.Repository() from the RepositoryFactory base. The other methods use SqlHelper,
    /// SqlCommandHelper or plain SqlCommand objects.
    /// </summary>
    public class BicDoc_SellerApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// 提交审核矩表到OA
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>

        public string SellerSubmitOARejict(string BidCode, string WorkPoint)
        {
            // The method returns an empty string when the OA process starts and the status is
            // updated, and an error text otherwise. Inside the try block, every exception is
            // turned into its message instead of being thrown. This covers empty lookups, JSON
            // parse errors, upload and post failures.
            string sqlText = "";
            // The current user's code becomes the loginName of the token request. The token
            // response's bindingUser then supplies the name, department and post fields of the
            // form.
            string loginName = OperatorProvider.Provider.GetCurrent().UserCode;
            string sreflow = "";
            DataTable dtForm = new DataTable();
            // The OA base address is read from the connection string named OAURL. Paths are
            // appended to it directly, so it has to end with a slash for the URLs to be well
            // formed.
            string url1 = System.Configuration.ConfigurationManager.ConnectionStrings["OAURL"].ConnectionString + "seeyon/rest/token/REST_USER/REST_PASSWORD?loginName=" + loginName + "";
            // httpGet throws on any status other than 200, and this call sits before the try
            // block. A token failure therefore reaches the caller as an exception rather than as
            // the returned text.
            string result = httpGet(url1);

            try
            {
                // The serial prefix is the fixed text followed by the work point; for example,
                // work point A01 gives HH-SRM A01 written together as HH-SRMA01. The stored
                // procedure gets that prefix, the table LANTAVIABidDoc, the column code and a
                // length of 3. The result becomes the form's number.
                string bitCodeForm = "HH-SRM" + WorkPoint;
                string SXH = GetSerialCode(WorkPoint, "LANTAVIABidDoc", "code", bitCodeForm, 3);
                //返回TOKEN和人员信息
                JObject ids = (JObject)JsonConvert.DeserializeObject(result);
                // The token response is an object: its id is the token, and bindingUser holds the
                // OA user. bindingUser is turned back into text and parsed again as its own
                // JObject. A missing key makes the indexer return null, ToString then throws, and
                // the catch returns that message.
                string Token = ids["id"].ToString();
                JObject ids2 = (JObject)JsonConvert.DeserializeObject(ids["bindingUser"].ToString());
                // The OA user id is used twice, as the applicant and as the bid owner. The
                // department and post ids fill the matching fields of the main form further down.
                string ID = ids2["id"].ToString();
                string BMName = ids2["departmentId"].ToString();
                string GWName = ids2["postId"].ToString();
                // With an empty token, the method skips every query, upload and update and returns
                // the token-failure text. In that case nothing is written to the database.
                if (!string.IsNullOrWhiteSpace(Token))
                {
                    //thirdAttachments
                    LANTAVIABicDocSellerOA.thirdAttachments thirdAttachments = new LANTAVIABicDocSellerOA.thirdAttachments();
                    // The list collects one attachment entry per uploaded file. It is added to the
                    // request body only when FileName is not empty.
                    List<LANTAVIABicDocSellerOA.thirdAttachments> atts = new List<LANTAVIABicDocSellerOA.thirdAttachments>();
                    //data
                    LANTAVIABicDocSellerOA.datadetail _datadetail = new LANTAVIABicDocSellerOA.datadetail();
                    LANTAVIABicDocSellerOA.datass _datass = new LANTAVIABicDocSellerOA.datass();
                    //获取附件矩阵
                    string sqlfiles = "SELECT FileName FROM LANTAVIABidDoc Where BidCode=@BidCode and WorkPoint=@WorkPoint";
                    // FileName holds all of the document's attachments as one semicolon-separated
                    // string. Rows[0] needs the bid to exist for this work point; with no row, the
                    // index exception is caught and returned as the message.
                    DataTable fileDT = SqlHelper.GetDataTableBySql(sqlfiles, new SqlParameter[] { new SqlParameter("@BidCode", BidCode ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? "") });
                    // The trailing semicolon is trimmed first, so Split does not produce an empty
                    // last name. For example, a.pdf;b.xlsx; becomes the two names a.pdf and
                    // b.xlsx.
                    string files = fileDT.Rows[0]["FileName"].ToString().TrimEnd(';');
                    string[] filename = files.Split(';');
                    //Form附件
                    int s = 0;
                    // One random non-negative int ties the attachments to the form. Each
                    // attachment's subReference and the main form's 附件 field carry this same value
                    // s. The value is sent even when there are no files.
                    Random a = new Random();
                    s = a.Next();
                    // Sort numbers run 1, 2, 3 in the order the names appear in FileName, one step
                    // per file.
                    int filti = 1;    //附件排序
                    string fileUrl = "";   //附件URL
                    // When the trimmed FileName is empty, no upload is made and the form is posted
                    // without thirdAttachments.
                    if (!string.IsNullOrWhiteSpace(files))
                    {
                        foreach (var item in filename)
                        {
                            // Each file is read from File\ZTBFile\<BidCode>\<name> under the
                            // application root. For example, bid B001 and a.pdf map to
                            // ~\File\ZTBFile\B001\a.pdf. MapPath needs a live HttpContext, so this
                            // path only works inside a web request.
                            string fileip = HttpContext.Current.Server.MapPath("~\\File\\ZTBFile\\" + BidCode + "\\" + item.ToString());
                            string fileUrlpath = System.Configuration.ConfigurationManager.ConnectionStrings["OAURL"].ConnectionString + "seeyon/rest/attachment?token=" + Token + "";
                            // The token is appended to the attachment endpoint. UploadLog posts
                            // the file as multipart form data and returns the raw response body,
                            // which is parsed here as JSON.
                            string returnuplog = UploadLog(fileip, fileUrlpath);
                            JObject idss = (JObject)JsonConvert.DeserializeObject(returnuplog);

                            // The response's atts array is walked, and fileUrl keeps the last
                            // entry's value. With an empty array, fileUrl still holds the previous
                            // file's URL, or an empty string for the first file.
                            JArray listAtt = (JArray)JsonConvert.DeserializeObject(idss["atts"].ToString());
                            foreach (var item2 in listAtt)
                            {
                                JObject idss2 = (JObject)item2;
                                fileUrl = idss2["fileUrl"].ToString();
                            }
                            // A new object is created for each file, so every list entry is
                            // separate. Reusing the outer instance would make every entry point to
                            // the last file's values.
                            thirdAttachments = new LANTAVIABicDocSellerOA.thirdAttachments();
                            thirdAttachments.subReference = s;
                            thirdAttachments.fileUrl = fileUrl;
                            thirdAttachments.sort = filti;
                            atts.Add(thirdAttachments);
                            filti += 1;   //排序累加
                        }
                        // AddRange is called directly on the DTO's thirdAttachments, so that list
                        // must already be non-null when _datass is constructed.
                        _datass.thirdAttachments.AddRange(atts);
                    }
                    //Form
                    LANTAVIABicDocSellerOA _LANTAVIABicDocSellerOA = new LANTAVIABicDocSellerOA();
                    _LANTAVIABicDocSellerOA.appName = "collaboration";

                    //data
                    List<LANTAVIABicDocSellerOA.attachments> attachments = new List<LANTAVIABicDocSellerOA.attachments>();
                    LANTAVIABicDocSellerOA.attachments _attachments = new LANTAVIABicDocSellerOA.attachments();
                    _attachments.ID = "";
                    attachments.Add(_attachments);
                    //_datadetail
                    _datadetail.templateCode = "SRM02";
                    _datadetail.draft = "0";
                    _datadetail.relateDoc = "";
                    _datadetail.subject = "";

                    // The first sub-table has one row per supplier that submitted (IsSub = 1) and
                    // quoted (IsCast = 1), with the sum of its quoted prices. ISDID is '1' or '0'
                    // only after BidStatus equals the value SaveFormTiJiaoZB writes; before that
                    // it is empty. IsDid is part of the GROUP BY, so a supplier with both awarded
                    // and unawarded lines appears as two rows.
                    sqlText = @"SELECT c.cvencode,c.cVenName,c.cVenRegCode,'ERP' as Source,SUM(b.CastPrice) as CastPrice,
                           (CASE d.BidStatus WHEN '已决标' THEN (CASE b.IsDid WHEN '1' THEN '1' WHEN '0' THEN '0' ELSE '' END) ELSE '' END) AS ISDID
                            FROM LANTAVIABidInfo a
                           LEFT JOIN LANTAVIABidInfoDetail b ON a.ID = b.InfoID and a.WorkPoint=b.WorkPoint
                           LEFT JOIN  LANTAVIAVendor c ON a.SupplierCode = c.cvencode and b.WorkPoint=c.WorkPoint
                           LEFT JOIN LANTAVIABidDoc d ON d.BidCode = a.BidCode and c.WorkPoint=d.WorkPoint
                           WHERE a.BidCode=@BidCode
                           AND b.IsCast = 1 
                           AND a.IsSub = 1
                           AND a.WorkPoint in (@WorkPoint)
                       GROUP BY c.cvencode,c.cVenName,c.cVenRegCode,d.BidStatus,b.IsDid";
                    // @WorkPoint is bound as one value, so IN (@WorkPoint) matches exactly one
                    // work point, not a comma-separated list.
                    DataTable dataTable = SqlHelper.GetDataTableBySql(sqlText, new SqlParameter[] { new SqlParameter("@BidCode", BidCode ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? "") });
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {

                        List<LANTAVIABicDocSellerOA.formson_0033> formson_0033 = new List<LANTAVIABicDocSellerOA.formson_0033>();
                        LANTAVIABicDocSellerOA.formson_0033 _formson_0033 = new LANTAVIABicDocSellerOA.formson_0033();
                        _formson_0033.邀标供应商编码 = dataTable.Rows[i]["cvencode"].ToString();
                        _formson_0033.邀标供应商税号 = dataTable.Rows[i]["cVenRegCode"].ToString();
                        _formson_0033.邀标供应商名称 = dataTable.Rows[i]["cVenName"].ToString();
                        _formson_0033.邀标供应商备注 = "";
                        // An empty ISDID becomes 0, so before the award every supplier is sent as
                        // not awarded. Once awarded, '1' and '0' convert directly.
                        _formson_0033.是否中标 = (dataTable.Rows[i]["ISDID"].ToString()=="")? 0: Convert.ToInt32(dataTable.Rows[i]["ISDID"].ToString());
                        // The price is converted from its string form, so it must be numeric. A
                        // DBNull gives an empty string, Convert.ToDecimal throws, and the method
                        // returns that message.
                        _formson_0033.中标报价 = Convert.ToDecimal(dataTable.Rows[i]["CastPrice"].ToString());
                        _datass.formson_0033.Add(_formson_0033);
                    }
                    // The second sub-table lists the document's material lines together with the
                    // price of the awarded supplier. Subquery d keeps, for each BDID and editing
                    // user, only the detail row with the latest MTIME, so repeated saves count
                    // once. The filter e.cVenName = d.ZBVendorCode keeps only lines whose
                    // ZBVendorCode, written by SaveFormZB, equals a vendor name.
                    sqlText = @"SELECT distinct a.InvCode,b.INVNAME,b.INVSTD,b.INVUOM,a.Quantity,a.DeliveryTime,a.Remark,isnull(d.CastPrice,0) as CastPrice 
                           FROM LANTAVIABidDocBD a 
                           LEFT JOIN LANTAVIABidDoc j on a.BidCode=j.BidCode
                           LEFT JOIN ICSINVENTORY b ON a.InvCode=b.InvCode
                           LEFT JOIN LANTAVIABidInfo c ON c.BidCode = a.BidCode
                            LEFT JOIN (
                            SELECT X.* FROM LANTAVIABidInfoDetail X
                            inner JOIN (
                            SELECT MAX(a.MTIME) AS Mtime ,a.BDID,a.MUSERName FROM LANTAVIABidInfoDetail a 
                            --WHERE a.BDID='6e17547d-0e77-4bed-b4bf-d1fe9ed75470'
                            GROUP BY a.BDID,a.MUSERName
                            ) Y 
                            ON X.Mtime=Y.Mtime AND X.BDID=Y.BDID  AND X.MUSERName=Y.MUSERName) d ON d.InfoID = c.ID AND d.BDID = a.ID and c.WorkPoint=d.WorkPoint
                           LEFT JOIN LANTAVIAVendor e ON e.VenCode = c.SupplierCode
                           LEFT JOIN Sys_SRM_User f ON f.F_VenCode = e.VenCode 
                                WHERE a.BidCode=@BidCode and a.WorkPoint=@WorkPoint AND e.cVenName=d.ZBVendorCode";
                    DataTable dataTable1 = SqlHelper.GetDataTableBySql(sqlText, new SqlParameter[] { new SqlParameter("@BidCode", BidCode ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? "") });
                    for (int i = 0; i < dataTable1.Rows.Count; i++)
                    {
                        List<LANTAVIABicDocSellerOA.formson_0032> formson_0032 = new List<LANTAVIABicDocSellerOA.formson_0032>();
                        LANTAVIABicDocSellerOA.formson_0032 _formson_0032 = new LANTAVIABicDocSellerOA.formson_0032();
                        _formson_0032.物料编码 = dataTable1.Rows[i]["InvCode"].ToString();
                        _formson_0032.物料名称 = dataTable1.Rows[i]["INVNAME"].ToString();
                        _formson_0032.规格型号 = dataTable1.Rows[i]["INVSTD"].ToString();
                        _formson_0032.物料单位 = dataTable1.Rows[i]["INVUOM"].ToString();
                        _formson_0032.采购数量 = Convert.ToDecimal(dataTable1.Rows[i]["Quantity"].ToString());
                        // Dates are sent as text in the format yyyy-MM-dd HH:mm:ss.fff. A null
                        // DeliveryTime makes Convert.ToDateTime throw, and that message is
                        // returned.
                        _formson_0032.交期 = Convert.ToDateTime(dataTable1.Rows[i]["DeliveryTime"]).ToString("yyyy-MM-dd HH:mm:ss.fff");
                        _formson_0032.备注 = dataTable1.Rows[i]["Remark"].ToString();
                        // Unlike the supplier table above, the awarded price here is sent as its
                        // string form rather than as a decimal.
                        _formson_0032.中标供应商报价 = dataTable1.Rows[i]["CastPrice"].ToString();
                        _datass.formson_0032.Add(_formson_0032);
                    }
                    // The header reads the document row joined to ICSOAEnum by work point, and
                    // that ID fills both company fields. Only Rows[0] is read, so with several
                    // enum rows the first one returned wins. With none, the index exception
                    // becomes the returned message.
                    sqlText = @"SELECT BidCode,BidName,StarTime,EndTime,b.ID,a.Remark FROM dbo.LANTAVIABidDoc a
                                LEFT JOIN ICSOAEnum b ON a.WorkPoint=b.WorkPoint
                                WHERE a.BidCode=@BidCode and a.WorkPoint=@WorkPoint";
                    DataTable dataTable2 = SqlHelper.GetDataTableBySql(sqlText, new SqlParameter[] { new SqlParameter("@BidCode", BidCode ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? "") });
                    LANTAVIABicDocSellerOA.formmain_0031 _formmain_0031 = new LANTAVIABicDocSellerOA.formmain_0031();
                    // The form date is the server's current local date, formatted yyyy-MM-dd.
                    _formmain_0031.日期 = DateTime.Now.ToString("yyyy-MM-dd");
                    _formmain_0031.公司 = dataTable2.Rows[0]["ID"].ToString();
                    _formmain_0031.编号 = SXH;
                    _formmain_0031.姓名 = ID;
                    _formmain_0031.部门 = BMName;
                    _formmain_0031.岗位 = GWName;
                    _formmain_0031.招标编号 = dataTable2.Rows[0]["BidCode"].ToString();
                    _formmain_0031.标案名称 = dataTable2.Rows[0]["BidName"].ToString();
                    _formmain_0031.招标公司 = dataTable2.Rows[0]["ID"].ToString();
                    _formmain_0031.招标负责人 = ID;
                    _formmain_0031.招标开始时间 = Convert.ToDateTime(dataTable2.Rows[0]["StarTime"]).ToString("yyyy-MM-dd HH:mm:ss.fff");
                    _formmain_0031.招标结束时间 = Convert.ToDateTime(dataTable2.Rows[0]["EndTime"]).ToString("yyyy-MM-dd HH:mm:ss.fff");
                    _formmain_0031.是否缴纳保证金 = "";
                    _formmain_0031.保证金额 = "";
                    _formmain_0031.备注说明 = dataTable2.Rows[0]["Remark"].ToString();
                    // This is the same random s that every attachment's subReference carries, so
                    // the form and its files share one reference value.
                    _formmain_0031.附件 = s;
                    _datass.formmain_0031 = _formmain_0031;
                    _datadetail.data = _datass;
                    _LANTAVIABicDocSellerOA.data = _datadetail;
                    //字符串化和URL
                    string a1 = JsonConvert.SerializeObject(_LANTAVIABicDocSellerOA);
                    string sendformPath = System.Configuration.ConfigurationManager.ConnectionStrings["OAURL"].ConnectionString + "seeyon/rest/bpm/process/start?token=" + Token + "";
                    // HttpPost turns a WebException into a plain Exception with the same message.
                    // The catch here then returns that text as the result.
                    string return1 = HttpPost(sendformPath, a1);
                    JObject aa = (JObject)JsonConvert.DeserializeObject(return1);
                    // A code of "0" in the response counts as success. Any other code gives the
                    // failure text, and a missing code throws and returns its message.
                    string return2 = aa["code"].ToString();

                    if (return2 == "0")
                    {
                        // The update matches on BidCode only, so every LANTAVIABidDoc row with
                        // that code gets the OA status, whatever its work point.
                        sqlText = @"Update LANTAVIABidDoc set  BidOAStatus='OA审核中' Where BidCode=@BidCode";
                        SqlHelper.CmdExecuteNonQueryLi(sqlText, new SqlParameter[] { new SqlParameter("@BidCode", BidCode ?? "") });


                    }
                    else
                    {
                        sreflow = "OA上传OA失败！";
                    }
                }
                else
                {
                    sreflow = "获取Token失败";
                }



            }
            catch (Exception ex)
            {
                sreflow = ex.Message;
            }

            // The result is empty only when the OA call returned code 0 and the status update ran
            // without an exception.
            return sreflow;
        }

        /// <summary>
        /// bgt自定义编码规则
        /// </summary>
        /// <param name="workPointCode">工厂</param>
        /// <param name="tbName">表名</param>
        /// <param name="colName">列名</param>
        /// <param name="Pre">前缀</param>
        /// <param name="numLen">流水号长度</param>
        /// <returns></returns>
        public string GetSerialCode(string workPointCode, string tbName, string colName, string Pre, int numLen)
        {
            // The method runs the Addins_GetSerialCode procedure and returns the first column of
            // the first row as text. Null arguments are sent as empty strings. An empty result set
            // makes Rows[0] throw.
            string sql = "EXEC Addins_GetSerialCode @WorkPointCode,@TbName,@ColName,@Pre,@NumLen";
            DataTable serialDT = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] {
                new SqlParameter("@WorkPointCode", workPointCode ?? ""),
                new SqlParameter("@TbName", tbName ?? ""),
                new SqlParameter("@ColName", colName ?? ""),
                new SqlParameter("@Pre", Pre ?? ""),
                new SqlParameter("@NumLen", numLen) });
            return serialDT.Rows[0][0].ToString();
        }
        public static string HttpPost(string url, string body)
        {
            try
            {
                // The body is sent as UTF-8 JSON, and ContentLength is the byte count, not the
                // character count. For example, the field name 日期 is 2 characters but 6 bytes, so
                // the length must come from buffer.
                Encoding encoding = Encoding.UTF8;
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                request.Method = "POST";
                request.Accept = "application/json, text/javascript, */*";
                request.ContentType = $"application/json; charset=utf-8";
                byte[] buffer = encoding.GetBytes(body);
                request.ContentLength = buffer.Length;
                // Writing to the request stream sends the body. GetResponse then waits for the
                // reply, which is read to the end as UTF-8 text.
                request.GetRequestStream().Write(buffer, 0, buffer.Length);
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                // Only WebException is converted. Error statuses such as 4xx or 5xx come out of
                // GetResponse as WebException, so the caller sees a plain Exception carrying just
                // the message.
                throw new Exception(ex.Message);
            }
        }
        private static string httpGet(string url)
        {

            //创建Web访问对象
            HttpWebRequest myReq =
            (HttpWebRequest)HttpWebRequest.Create(url);
            //不需要Authorization验证
            WebHeaderCollection myWebHeader =
                      new WebHeaderCollection();
            // UserAgent is cleared and the headers are replaced by an empty collection, so the GET
            // carries no custom headers or credentials beyond the URL.
            myReq.UserAgent = null;
            myReq.Headers = myWebHeader;
            myReq.Method = "GET";
            //获得接口返回值
            HttpWebResponse HttpWResp = (HttpWebResponse)myReq.GetResponse();

            // Error statuses already throw inside GetResponse. This check only separates 200 from
            // other non-error codes such as 201 or 204, which then throw the generic no-data
            // exception.
            int httpStatusCode = (int)HttpWResp.StatusCode;  //c#4.0以前用int强制转换
            // Console output goes to the host process's console, not to the web response.
            Console.WriteLine("返回码为 {0}", httpStatusCode);
            if (httpStatusCode == 200)
            {
                Stream s = HttpWResp.GetResponseStream();

                StreamReader streamReader = new StreamReader(s, System.Text.Encoding.GetEncoding("utf-8"));
                string strResult = streamReader.ReadToEnd();
                streamReader.Close();
                s.Close();
                // The raw body is returned unparsed. SellerSubmitOARejict reads it as JSON with id
                // and bindingUser keys.
                return strResult; //返回值赋值给token，在调用的地方解析它就是通用的写法了。
            }
            else
            {
                Console.WriteLine("未返回数据 {0}", httpStatusCode);
                throw new Exception("no data response");
            }
        }
        public static string UploadLog(string file, string fileippath)
        {
            string Url1 = fileippath;
            HttpWebRequest request = HttpWebRequest.Create(Url1) as HttpWebRequest;
            request.AllowAutoRedirect = true;
            request.Method = "POST";//使用该方式提交数据
            // The boundary is the current tick count in uppercase hex, so two uploads in the same
            // tick would share it. It only has to separate the parts of this one request.
            string boundary = DateTime.Now.Ticks.ToString("X"); // 随机分隔线
            request.ContentType = "multipart/form-data;charset=utf-8;boundary=" + boundary;
            // The body is written as: CRLF, --boundary, CRLF, the part headers, a blank line, the
            // file bytes, CRLF, --boundary--, CRLF. That framing makes a single form part named
            // file.
            byte[] itemBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");
            byte[] endBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            // The name sent to the server is everything after the last backslash of the local
            // path; for example, ...\ZTBFile\B001\a.pdf gives a.pdf. A path with no backslash
            // gives the whole string, because LastIndexOf returns -1 and Substring starts at 0.
            int pos = file.LastIndexOf("\\");
            string fileName = file.Substring(pos + 1);  //文件名
                                                        //请求头部信息 
            StringBuilder sbHeader = new StringBuilder(string.Format(
                "Content-Disposition:form-data;name=\"file\";filename=\"{0}\"\r\nContent-Type:application/octet-stream\r\n\r\n",
                fileName));
            byte[] postHeaderBytes = Encoding.UTF8.GetBytes(sbHeader.ToString());
            // The whole file is read into one array sized by fs.Length, so memory use grows with
            // the file size.
            FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
            byte[] bArr = new byte[fs.Length];
            fs.Read(bArr, 0, bArr.Length);
            fs.Close();
            Stream postStream = request.GetRequestStream();
            postStream.Write(itemBoundaryBytes, 0, itemBoundaryBytes.Length);
            postStream.Write(postHeaderBytes, 0, postHeaderBytes.Length);
            postStream.Write(bArr, 0, bArr.Length);
            postStream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
            postStream.Close();
            //发送请求并获取相应回应数据
            HttpWebResponse response2 = request.GetResponse() as HttpWebResponse;
            //直到request.GetResponse()程序才开始向目标网页发送Post请求
            Stream instream = response2.GetResponseStream();
            StreamReader sr = new StreamReader(instream, Encoding.UTF8);
            //返回结果网页（html）代码
            string content = sr.ReadToEnd();
            // The raw response text is returned. The caller expects JSON whose atts array carries
            // a fileUrl for each stored file.
            return content;
        }
        /// <summary>
        /// 获取BidDoc表数据
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {
            // The query returns one row per document and supplier submission. It excludes
            // documents with Status '0' and the BidStatus values '已关闭', which SaveFormQuX sets,
            // and '已保存'. Status and Statuss both turn IsSub = 1 into the submitted text, and
            // IsLocks mirrors IsLock.
            DataTable dt = new DataTable();
            var objinfo = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            var sqlInfo = @"SELECT DISTINCT
	a.ID,
    b.ID AS IID,
	a.BidCode,
	a.BidName,
	a.BidUser as F_RealName,
	--c.F_RealName,
	a.StarTime ,
	a.EndTime,
	a.BidStatus ,
	a.Remark ,
	a.MTIME,
    b.TBCount,
    a.ZTBCount,
	--b.BidUser 
	CASE WHEN b.IsSub=1 THEN '已投标' ELSE '未投标' END AS Status,
    CASE WHEN b.IsSub=1 THEN '已投标' ELSE '未投标' END AS Statuss,
		d.VenName AS  cVenName ,
	b.BidTime,
        CASE WHEN b.IsLock = 1 THEN '是' ELSE '否' END AS IsLocks,
	a.WorkPoint
FROM LANTAVIABidDoc a
LEFT JOIN	LANTAVIABidInfo b ON b.BidCode=a.BidCode and a.WorkPoint=b.WorkPoint
LEFT JOIN Sys_SRM_User c ON a.BidUser=c.F_Account and b.WorkPoint=c.F_Location
LEFT JOIN LANTAVIAVendor d ON b.SupplierCode=d.VenCode and c.F_Location=d.WorkPoint
WHERE 1=1 and a.Status<>'0' AND a.BidStatus<>'已关闭' AND a.BidStatus<>'已保存'";

            // Each filter key must be present in the JSON object. A missing key makes objinfo[...]
            // null and ToString throws. A key with an empty string just skips that filter.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(objinfo["BidCode"].ToString()))
                {
                    // BidCode matches as a substring through LIKE '%'+@BidCode+'%'; for example,
                    // 001 matches B001 and B0012.
                    sqlInfo += " and b.BidCode like '%'+@BidCode+'%' ";
                    parameter.Add(new SqlParameter("@BidCode", objinfo["BidCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(objinfo["TimeFrom"].ToString()))
                {
                    sqlInfo += " and a.StarTime >= @TimeFrom ";
                    parameter.Add(new SqlParameter("@TimeFrom", objinfo["TimeFrom"].ToString()));

                }
                if (!string.IsNullOrWhiteSpace(objinfo["TimeTo"].ToString()))
                {
                    sqlInfo += " and a.EndTime <= @TimeTo ";
                    parameter.Add(new SqlParameter("@TimeTo", objinfo["TimeTo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(objinfo["BidStatus"].ToString()))
                {
                    // This BidStatus filter compares against b.IsSub, not a status text. The
                    // client therefore sends the submitted flag, for example 1 for submitted rows.
                    sqlInfo += "and b.IsSub=@BidStatus";
                    parameter.Add(new SqlParameter("@BidStatus", objinfo["BidStatus"].ToString()));
                }
            }
            // Non-admin users see only their own work points. Location is a comma-separated list;
            // its trailing comma is trimmed and the rest goes into IN (...) as written. The
            // entries must already be SQL literals; for example, 'A01','A02', becomes IN
            // ('A01','A02').
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                sqlInfo += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            // Any role code containing Vendor also limits rows to submissions whose SupplierCode
            // belongs to a vendor named after the logged-in user name in the same work point.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                sqlInfo += " and b.SupplierCode in(SELECT VenCode FROM LANTAVIAVendor where VenName =@VenName AND WorkPoint=a.WorkPoint)";
                parameter.Add(new SqlParameter("@VenName", OperatorProvider.Provider.GetCurrent().UserName ?? ""));
            }
            // jqgridparam is passed on by ref, so any paging values the repository sets reach the
            // caller.
            return this.Repository().FindTablePageBySql(sqlInfo.ToString(), parameter.ToArray(), ref jqgridparam);
        }


        /// <summary>
        /// 获取子表数据
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public DataTable GetSubGridJson(string queryJson, ref Pagination jqgridparam, string WorkPoint)
        {
            // queryJson here is the bid code itself, not JSON. The method returns that document's
            // material lines with inventory name, spec and unit.
            DataTable dt = new DataTable();
            var objinfo = queryJson;
            List<DbParameter> parameter = new List<DbParameter>();
            var sqlInfo = @"SELECT distinct a.*,b.INVNAME AS InvName,b.INVSTD AS InvStd,b.INVUOM AS Unit,
                           'ERP'as Source FROM LANTAVIABidDocBD a 
                           LEFT JOIN LANTAVIAInventory b ON a.InvCode = b.INVCODE
                           WHERE a.BidCode = @BidCode and a.WorkPoint =(@WorkPoint)";
            parameter.Add(new SqlParameter("@BidCode", queryJson ?? ""));
            // WorkPoint is trimmed of spaces and then of single quotes, so a quoted entry such as
            // 'A01' from the Location format matches the column value A01.
            parameter.Add(new SqlParameter("@WorkPoint", (WorkPoint ?? "").Trim().Trim('\'')));
            return this.Repository().FindTablePageBySql(sqlInfo.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// 修改列列名以供供应商选择
        /// </summary>
        /// <param name="BidCode"></param>
        /// <returns></returns>
        public DataTable SelectColumnName(string BidCode)
        {
            // The method builds the column list for the price comparison grid: one row per
            // distinct vendor name invited to the bid through LANTAVIABidDocGYS. The name serves
            // as both caption and field name, so it matches the pivot columns built from VenName
            // in GetListGridJsonTOZ. A missing vendor gives a single null name.
            string strSql = @"declare @sql varchar(8000)
select a.InvCode,c.VenName as SupplierCode,isnull(d.CastPrice,0) as CastPrice
into #Temp
 from
 LANTAVIABidDocBD a
left join LANTAVIABidDocGYS b on a.BidCode=b.BidCode and a.WorkPoint=b.WorkPoint
left join LANTAVIAVendor c on b.SupplierCode=c.VenCode and b.WorkPoint=c.WorkPoint
LEFT JOIN LANTAVIABidInfoDetail d ON  d.BDID = a.ID
						where a.BidCode=@BidCode
						select distinct SupplierCode as ColCaption,SupplierCode as ColFiledName from #Temp
drop table #Temp";
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@BidCode", BidCode ?? "") });
            return dt;
        }
        /// <summary>
        /// 比价数据展示
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetListGridJsonTOZ(string BidCode, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // #Temp holds one row per material line and supplier price, and dynamic SQL then
            // pivots CastPrice into one column per supplier name. The QUOTENAME concatenation
            // turns suppliers S1 and S2 into ' [S1], [S2]': the first pass gives ' [S1]', and the
            // second adds ',' and ' [S2]'. Rows with a null BDID or isCast 0 are dropped, and an
            // empty ZBVendor column is added.
            var sqlInfo = @" 
declare @sql varchar(8000)
SELECT distinct d.BDID,a.InvCode,b.INVNAME,e.VenName as SupplierCode,isnull(d.CastPrice,0) as CastPrice,g.VendorFileName,g.BidCode,d.isCast
into #Temp
                            FROM LANTAVIABidDocBD a 
                           LEFT JOIN LANTAVIABidDoc g on a.BidCode=g.BidCode and a.WorkPoint=g.WorkPoint
                           LEFT JOIN ICSINVENTORY b ON a.InvCode=b.InvCode and g.WorkPoint=b.WorkPoint
                           LEFT JOIN LANTAVIABidInfo c ON c.BidCode = a.BidCode and b.WorkPoint=c.WorkPoint
                           LEFT JOIN LANTAVIABidInfoDetail d ON d.InfoID = c.ID AND d.BDID = a.ID and c.WorkPoint=d.WorkPoint
                           LEFT JOIN LANTAVIAVendor e ON e.VenCode = c.SupplierCode and a.WorkPoint=e.WorkPoint
                           LEFT JOIN Sys_SRM_User f ON f.F_Account = e.VenCode
						where a.BidCode=@BidCode
						select @sql=isnull(@sql+',','')+' '+QUOTENAME(SupplierCode)
from(select distinct SupplierCode from #Temp)as a      

set @sql='SELECT *,'''' as ZBVendor FROM #Temp PIVOT(MAX(CastPrice) FOR SupplierCode IN ('+@sql+'))a Where a.BDID<>'''' and a.iscast<>0'

exec(@sql)

";
            parameter.Add(new SqlParameter("@BidCode", BidCode ?? ""));
            // The query, the temp table name and its drop statement are passed separately,
            // together with the paging object.
            var dts = SqlHelper.FindTablePageBySql_OtherTempByZTB(sqlInfo.ToString(), " #Temp ", " drop table #Temp", parameter.ToArray(), ref jqgridparam);

            //找最便宜代码
            var codeZS = "";
            // For each row, the loop finds the supplier column with the lowest positive price and
            // stores its name in ZBVendor. For example, S1=12.5, S2=0, S3=11 gives S3. Blanks and
            // zeros never win, and on a tie the earlier column keeps the name. If every price is 0
            // or blank, ZBVendor is left empty.
            foreach (DataRow rww in dts.Rows)
            {
                decimal min = decimal.MaxValue;
                codeZS = "";
                foreach (DataColumn rccl in dts.Columns)
                {
                    // Non-price columns are skipped by caption. Any new non-price column added to
                    // the query must be listed here, or Convert.ToDecimal will try to read it as a
                    // price.
                    if (rccl.Caption == "InvCode" || rccl.Caption == "ZBVendor" || rccl.Caption == "INVNAME" || rccl.Caption == "BDID" || rccl.Caption == "VendorFileName" || rccl.Caption == "BidCode" || rccl.Caption == "isCast")
                    {
                        continue;
                    }
                    else if (Convert.ToDecimal(string.IsNullOrWhiteSpace(rww[rccl.Caption].ToString()) ? 0 : rww[rccl.Caption]) < min && Convert.ToDecimal(string.IsNullOrWhiteSpace(rww[rccl.Caption].ToString()) ? 0 : rww[rccl.Caption]) > 0)
                    {
                        min = Convert.ToDecimal(rww[rccl.Caption]);
                        codeZS = rccl.Caption;
                    }
                }
                rww["ZBVendor"] = codeZS;
            }

            return dts;
        }
        /// <summary>
        /// 比价数据展示合并
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetListGridJsonTOZSUM(string BidCode, ref Pagination jqgridparam)
        {
            string sql = string.Empty;
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // This is the same pivot as GetListGridJsonTOZ, with Quantity added, plus an IsTou
            // column. IsTou joins every supplier that has any row with isCast = 0, using FOR XML
            // PATH, and STUFF drops the leading comma; for example, ,S2,S4 becomes S2,S4.
            var sqlInfo = @" 
declare @sql varchar(8000)
SELECT distinct d.BDID,a.InvCode,b.INVNAME,e.VenName as SupplierCode,isnull(d.CastPrice,0) as CastPrice,a.Quantity,d.isCast
into #Temp
                           FROM LANTAVIABidDocBD a 
                           LEFT JOIN ICSINVENTORY b ON a.InvCode=b.InvCode and a.WorkPoint=b.WorkPoint
                           LEFT JOIN LANTAVIABidInfo c ON c.BidCode = a.BidCode and b.WorkPoint=c.WorkPoint
                           LEFT JOIN LANTAVIABidInfoDetail d ON d.InfoID = c.ID AND d.BDID = a.ID and c.WorkPoint=d.WorkPoint
                           LEFT JOIN LANTAVIAVendor e ON e.VenCode = c.SupplierCode and a.WorkPoint=e.WorkPoint
                           LEFT JOIN Sys_SRM_User f ON f.F_Account = e.VenCode
						where a.BidCode=@BidCode
						select @sql=isnull(@sql+',','')+' '+QUOTENAME(SupplierCode)
from(select distinct SupplierCode from #Temp)as a      

set @sql='SELECT STUFF((select'','' + SupplierCode from  (SELECT DISTINCT SupplierCode FROM   #Temp where isCast=0 ) DD for xml path('''')),1,1,'''') as IsTou,*  FROM #Temp PIVOT(MAX(CastPrice) FOR SupplierCode IN ('+@sql+'))a Where a.BDID<>'''' and a.iscast<>0 '

exec(@sql)

";
            parameter.Add(new SqlParameter("@BidCode", BidCode ?? ""));

            var dts = SqlHelper.FindTablePageBySql_OtherTempByZTB(sqlInfo.ToString(), " #Temp ", " drop table #Temp", parameter.ToArray(), ref jqgridparam);
            // The dictionary sums, for each supplier column, price × Quantity over all rows, with
            // blanks counted as 0. For example, S1 prices 10 and 5 on lines of quantity 2 and 4
            // give 10×2 + 5×4 = 40.
            Dictionary<string, decimal> dictionary = new Dictionary<string, decimal>();
            foreach (DataRow rw in dts.Rows)
            {
                foreach (DataColumn col in dts.Columns)
                {
                    // ZBVendor is not yet a column at this point. BDID, Quantity, IsTou and the
                    // other non-price columns are skipped by caption so that only supplier columns
                    // are totalled.
                    if (col.Caption == "InvCode" || col.Caption == "ZBVendor" || col.Caption == "INVNAME" || col.Caption == "BDID" || col.Caption == "Quantity" || col.Caption == "IsTou" || col.Caption == "isCast")
                    {
                        continue;
                    }
                    else if (dictionary.Keys.Contains(col.Caption))
                    {
                        dictionary[col.Caption] += Convert.ToDecimal(Convert.ToDecimal(string.IsNullOrWhiteSpace(rw[col.Caption].ToString()) ? 0 : rw[col.Caption]) * Convert.ToDecimal(rw["Quantity"]));
                    }
                    else
                    {
                        dictionary.Add(col.Caption, Convert.ToDecimal(Convert.ToDecimal(string.IsNullOrWhiteSpace(rw[col.Caption].ToString()) ? 0 : rw[col.Caption]) * Convert.ToDecimal(rw["Quantity"])));
                    }
                }

            }


            if (!string.IsNullOrWhiteSpace(sql))
            {
                throw new Exception(sql);
            }
            // A total row is built that holds each supplier's summed amount. The supplier with the
            // smallest positive total is chosen, and on a tie the first one met keeps the name.
            DataRow drZJ = dts.NewRow();
            var codeZSZJ = "";
            decimal minZJ = decimal.MaxValue;
            foreach (var dic in dictionary)
            {
                drZJ[dic.Key] = dic.Value;
                if (Convert.ToDecimal(dic.Value) < minZJ && Convert.ToDecimal(dic.Value) > 0)
                {
                    minZJ = Convert.ToDecimal(dic.Value);
                    codeZSZJ = dic.Key;
                }
            }
            // The winner becomes the default of the new ZBVendor column. Adding the column with
            // that default fills it into the rows already in the table; the total row is appended
            // afterwards.
            DataColumn dc = new DataColumn("ZBVendor", typeof(string));
            dc.DefaultValue = codeZSZJ;
            dts.Columns.Add(dc);
            dts.Rows.Add(drZJ);

            return dts;
        }
        /// <summary>
        /// 获取询价单数据
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="WorkPoint"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable SearchBidDocBDInfoByBidCodeSeller(string BidCode, string WorkPoint, ref Pagination jqgridparam)
        {
            // The method returns only the logged-in supplier's quote lines: f.F_VenCode must be a
            // vendor code whose VenName equals the user name. Subquery d keeps the latest quote
            // per line and editing user. IsCast shows the same text for 1 and for null (no quote
            // yet) and the other text for 0.
            var scode = OperatorProvider.Provider.GetCurrent().UserName;
            List<DbParameter> parameter = new List<DbParameter>();
            // Ranking comes from subquery n: among the distinct positive submitted prices for a
            // line, ordered by price × quantity, this price's position. For example, quotes of 10,
            // 12 and 10 give rank 1 for both 10s and rank 2 for 12, because equal prices collapse
            // into one row.
            var sqlInfo = @"SELECT distinct a.ID,a.BidCode,a.RowNo,a.Quantity,a.DeliveryTime,a.InvCode,b.INVNAME AS InvName,b.INVSTD AS InvStd,b.InvUnit AS Unit,'ERP'as Source ,
                           case When IsCast=1 Then '是' When IsCast is null Then '是' Else '否' END as IsCast,isnull(d.CastPrice,0) as CastPrice ,c.ID AS IID,isnull(d.ID,'') AS DID,n.RowNum AS Ranking,a.ENTTRIBUTE1,d.ENTTRIBUTE1 AS Remark,a.ItemType,a.Remark as Remarks,isnull(d.CastPrice,0) as CastPriceHidd,
                            c.TBCount,j.FileName
                           FROM LANTAVIABidDocBD a 
                           LEFT JOIN LANTAVIABidDoc j on a.BidCode=j.BidCode
                           LEFT JOIN ICSINVENTORY b ON a.InvCode=b.InvCode
                           LEFT JOIN LANTAVIABidInfo c ON c.BidCode = a.BidCode
                            LEFT JOIN (
SELECT X.* FROM LANTAVIABidInfoDetail X
inner JOIN (
SELECT MAX(a.MTIME) AS Mtime ,a.BDID,a.MUSERName FROM LANTAVIABidInfoDetail a 
--WHERE a.BDID='6e17547d-0e77-4bed-b4bf-d1fe9ed75470'
GROUP BY a.BDID,a.MUSERName
) Y 
ON X.Mtime=Y.Mtime AND X.BDID=Y.BDID  AND X.MUSERName=Y.MUSERName) d ON d.InfoID = c.ID AND d.BDID = a.ID and c.WorkPoint=d.WorkPoint
                           LEFT JOIN LANTAVIAVendor e ON e.VenCode = c.SupplierCode
                           LEFT JOIN Sys_SRM_User f ON f.F_VenCode = e.VenCode
                           LEFT JOIN 		
                           (SELECT ROW_NUMBER () OVER (partition BY m.ID ORDER BY m.CastPrice*m.Quantity) AS RowNum,m.CastPrice,m.ID FROM
		                           (
			                           SELECT DISTINCT z.CastPrice,x.ID,x.Quantity
			                           FROM LANTAVIABidDocBD x 
			                           LEFT JOIN LANTAVIABidInfo y ON x.BidCode = y.BidCode 
			                           LEFT JOIN LANTAVIABidInfoDetail z ON x.ID = z.BDID AND y.ID = z.InfoID 
			                           WHERE z.CastPrice IS NOT NULL AND z.CastPrice <> 0 
			                           AND z.IsCast = 1 AND y.IsSub = 1 
		                           ) m 
                           ) n ON n.CastPrice = d.CastPrice AND n.ID = a.ID
                           WHERE a.WorkPoint = @WorkPoint  AND c.BidCode=@BidCode AND f.F_VenCode in (SELECT VenCode FROM LANTAVIAVendor where VenName =@VenName) and j.WorkPoint=@WorkPoint";

            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            parameter.Add(new SqlParameter("@BidCode", BidCode ?? ""));
            parameter.Add(new SqlParameter("@VenName", scode ?? ""));
            return this.Repository().FindTablePageBySql(sqlInfo.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        ///获取投标主单
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetGridJsonBid(string queryJson, ref Pagination jqgridparam)
        {
            // The method lists documents for the grid, excluding Status '0', with the opener's
            // name from Sys_SRM_User. Unlike GetGridJson, it has no join to submissions, so there
            // is one row per document.
            DataTable dt = new DataTable();
            var objinfo = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            var sqlInfo = @"SELECT DISTINCT
                            a.ID,
                            a.BidCode,
                            a.BidName,
                            a.BidUser AS ZUser,
                            --b.F_RealName as ZUser,
                            a.StarTime,
                            a.EndTime,
                            a.BidStatus,
                            a.BidStatus as BidStatuss,
                            a.Remark ,
                            --Tenders AS ,
                            c.F_RealName AS KUser,
                            a.OpenTime,
                            a.BidUser AS JUser,
                            a.BidTime,
							a.WorkPoint
                            FROM LANTAVIABidDoc a
                            LEFT JOIN Sys_SRM_User b ON a.BidUser=b.F_Account
                            LEFT JOIN Sys_SRM_User c ON a.Tenders=c.F_Account
                            LEFT JOIN LANTAVIAVendor d ON a.Bidder = d.VenCode
                            WHERE 1=1 and a.Status<>'0' ";

            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(objinfo["BidCode"].ToString()))
                {
                    sqlInfo += " and a.BidCode like '%'+@BidCode+'%' ";
                    parameter.Add(new SqlParameter("@BidCode", objinfo["BidCode"].ToString()));

                }
                if (!string.IsNullOrWhiteSpace(objinfo["TimeFrom"].ToString()))
                {
                    sqlInfo += " and a.StarTime >= @TimeFrom ";
                    parameter.Add(new SqlParameter("@TimeFrom", objinfo["TimeFrom"].ToString()));

                }
                if (!string.IsNullOrWhiteSpace(objinfo["TimeTo"].ToString()))
                {
                    sqlInfo += " and a.EndTime <= @TimeTo ";
                    parameter.Add(new SqlParameter("@TimeTo", objinfo["TimeTo"].ToString()));

                }
                if (!string.IsNullOrWhiteSpace(objinfo["BidStatus"].ToString()))
                {
                    // Here BidStatus is an exact match on a.BidStatus, not the IsSub flag used by
                    // GetGridJson.
                    sqlInfo += " and a.BidStatus =@BidStatus";
                    parameter.Add(new SqlParameter("@BidStatus", objinfo["BidStatus"].ToString()));
                }
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                sqlInfo += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                // Vendor roles see only documents whose Bidder joins to a LANTAVIAVendor row whose
                // UserName is among the vendor codes named after the logged-in user.
                sqlInfo += " and d.UserName in (SELECT VenCode FROM LANTAVIAVendor where VenName =@VenName AND WorkPoint=a.WorkPoint)";
                parameter.Add(new SqlParameter("@VenName", OperatorProvider.Provider.GetCurrent().UserName ?? ""));
            }
            return this.Repository().FindTablePageBySql(sqlInfo.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// 获取子表数据
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public DataTable GetSubGridJsonBid(string queryJson, ref Pagination jqgridparam, string WorkPoint)
        {
            // Each material line repeats once per invited supplier from LANTAVIABidDocGYS, so 3
            // lines and 2 suppliers give 6 rows. The supplier join goes through the inventory
            // row's WorkPoint, so a line with no inventory match gets null supplier columns.
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            var sqlInfo = @"	SELECT a.ID,b.INVCODE, b.INVNAME AS InvName,b.INVStd AS InvStd,b.INVUOM AS Unit,a.Quantity ,a.DeliveryTime,'ERP'as Source,a.ENTTRIBUTE1,d.VenCode,d.VenName cVenName
							FROM LANTAVIABidDocBD a 
                            LEFT JOIN LANTAVIAInventory b ON a.InvCode = b.INVCODE and a.WorkPoint=b.WorkPoint
							left join LANTAVIABidDocGYS c on a.BidCode=c.BidCode and b.WorkPoint=c.WorkPoint
							LEFT JOIN LANTAVIAVendor d on c.SupplierCode=d.VenCode and c.WorkPoint=d.WorkPoint
                            WHERE a.BidCode = @BidCode and a.WorkPoint = (@WorkPoint)";
            parameter.Add(new SqlParameter("@BidCode", queryJson ?? ""));
            parameter.Add(new SqlParameter("@WorkPoint", (WorkPoint ?? "").Trim().Trim('\'')));
            return this.Repository().FindTablePageBySql(sqlInfo.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// 定标信提交人
        /// </summary>
        /// <param name="BidCode"></param>
        /// <returns></returns>
        public DataTable GetECNSubmitPerson(string BidCode)
        {
            // The method returns the distinct vendor names of every submission for the bid code,
            // in any work point. The name fills both columns, so display and value are the same
            // text.
            string strSql = @"SELECT distinct b.VenName as cVenName, b.VenName as SupplierCode
                         from  LANTAVIABidInfo a
                           LEFT JOIN LANTAVIAVendor b ON a.SupplierCode = b.VenCode
						  where BidCode=@BidCode";
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@BidCode", BidCode ?? "") });
            return dt;
        }

        /// <summary>
        /// 获取询价单数据
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="WorkPoint"></param>
        /// <param name="Status"></param>
        /// <returns></returns>
        public DataTable GetLANTAVIABidDocInfoSum(string BidCode, string WorkPoint, string Status)
        {
            //可投标Sql
            var sVendor = OperatorProvider.Provider.GetCurrent().UserName;
            // The Status text picks between two SQL variants. Both take only @BidCode and
            // @VenName, and both return just the current vendor's rows.
            DataTable dt = new DataTable();
            string sql = string.Empty;
            List<DbParameter> parameter = new List<DbParameter>();
            if (Status == "已投标")
            {
                // #TempOO holds, per line and supplier, the latest quote with YBBCounrt (1 when
                // quoted), WYBCounrt, SumPrice and the vendor's RowCounts. #TempZZ totals Quantity
                // × CastPrice per supplier. #qusiba ranks with rn only the suppliers whose
                // YBBCounrt is 1 on every row, by total and then code. For example, full quoters
                // S1=400 and S2=350 get rn 2 and 1, while a supplier that skipped a line gets a
                // null rn.
                sql = @" 
SELECT distinct a.BidCode,a.BidName,a.BidUser,  a.StarTime,  a.EndTime,  a.BidStatus,
CASE WHEN c.IsSub=1 THEN '已投标' ELSE '未投标' END AS Statuss,a.Remark,g.InvCode
,c.SupplierCode as SupplierCode,
isnull(d.CastPrice,0) as CastPrice,g.Quantity,
case when d.IsCast=1 then sum(cast(d.IsCast as int )) else 0 end as YBBCounrt,
case when d.IsCast=0 then count(g.invCode)- sum(cast(d.IsCast as int)) else 0 end as WYBCounrt,
sum( isnull(d.CastPrice,0) *g.Quantity )as SumPrice
,(select count(*) from (SELECT distinct a.BidCode,a.BidName,a.BidUser,  a.StarTime,  a.EndTime,  a.BidStatus, g.Remark,g.InvCode
,c.SupplierCode as SupplierCode,
isnull(d.CastPrice,0) as CastPrice,g.Quantity,
case when d.IsCast=1 then sum(cast(d.IsCast as int )) else 0 end as YBBCounrt,
case when d.IsCast=0 then count(g.invCode)- sum(cast(d.IsCast as int)) else 0 end as WYBCounrt,
sum( isnull(d.CastPrice,0) *g.Quantity )as SumPrice
FROM  LANTAVIABidDoc  a 
left join LANTAVIABidDocBD g on a.BidCode=g.BidCode and a.WorkPoint=g.WorkPoint
LEFT JOIN ICSINVENTORY b ON g.InvCode=b.InvCode and a.WorkPoint=b.WorkPoint
LEFT JOIN LANTAVIABidInfo c ON c.BidCode = g.BidCode and a.WorkPoint=c.WorkPoint
LEFT JOIN (
SELECT X.* FROM LANTAVIABidInfoDetail X
inner JOIN (
SELECT MAX(a.MTIME) AS Mtime ,a.BDID,a.MUSERName FROM LANTAVIABidInfoDetail a 
--WHERE a.BDID='6e17547d-0e77-4bed-b4bf-d1fe9ed75470'
GROUP BY a.BDID,a.MUSERName
) Y 
ON X.Mtime=Y.Mtime AND X.BDID=Y.BDID  AND X.MUSERName=Y.MUSERName) d ON d.InfoID = c.ID AND d.BDID = g.ID and c.WorkPoint=d.WorkPoint
LEFT JOIN LANTAVIAVendor e ON e.VenCode = c.SupplierCode and d.WorkPoint=e.WorkPoint
LEFT JOIN Sys_SRM_User f ON f.F_Account = e.VenCode and e.WorkPoint=f.F_Location
where a.BidCode=@BidCode and c.SupplierCode IN(SELECT VenCode FROM LANTAVIAVendor where VenName =@VenName AND WorkPoint=a.WorkPoint)
group by a.BidCode,a.BidName,a.BidUser,  a.StarTime,  a.EndTime,  a.BidStatus, g.Remark
,c.SupplierCode,d.CastPrice,g.Quantity,d.IsCast,g.InvCode
)aaa)RowCounts
into #TempOO
FROM  LANTAVIABidDoc  a 
left join LANTAVIABidDocBD g on a.BidCode=g.BidCode and a.WorkPoint=g.WorkPoint
LEFT JOIN ICSINVENTORY b ON g.InvCode=b.InvCode and a.WorkPoint=b.WorkPoint
LEFT JOIN LANTAVIABidInfo c ON c.BidCode = g.BidCode and a.WorkPoint=c.WorkPoint
LEFT JOIN (
SELECT X.* FROM LANTAVIABidInfoDetail X
inner JOIN (
SELECT MAX(a.MTIME) AS Mtime ,a.BDID,a.MUSERName FROM LANTAVIABidInfoDetail a 
--WHERE a.BDID='6e17547d-0e77-4bed-b4bf-d1fe9ed75470'
GROUP BY a.BDID,a.MUSERName
) Y 
ON X.Mtime=Y.Mtime AND X.BDID=Y.BDID  AND X.MUSERName=Y.MUSERName) d ON d.InfoID = c.ID AND d.BDID = g.ID and c.WorkPoint=d.WorkPoint
LEFT JOIN LANTAVIAVendor e ON e.VenCode = c.SupplierCode and d.WorkPoint=e.WorkPoint
LEFT JOIN Sys_SRM_User f ON f.F_Account = e.VenCode and e.WorkPoint=f.F_Location
where a.BidCode=@BidCode
group by a.BidCode,a.BidName,a.BidUser,  a.StarTime,  a.EndTime,c.IsSub,  a.BidStatus, a.Remark
,c.SupplierCode,d.CastPrice,g.Quantity,d.IsCast,g.InvCode

selecT distinct oo.SupplierCode ,(select sum(Quantity* AA.CastPrice) FROM #TempOO AA WHERE AA.SupplierCode=OO.SupplierCode) Amount
into #TempZZ
 from #TempOO OO

 select zz.*,
 row_number() over (order by zz.amount  ,gg.SupplierCode) rn 
 into #qusiba
  from(
 select  distinct oo.SupplierCode
  from #TempOO OO
 where not exists(select 1 from #TempOO xx where oo.SupplierCode=xx.SupplierCode and isnull(xx.YBBCounrt,0)!='1')
 ) gg
 left join #TempZZ zz on zz.SupplierCode=gg.SupplierCode


 select distinct * from #TempOO yy left join #qusiba qq on  yy.SupplierCode=qq.SupplierCode WHERE yy.SupplierCode IN (SELECT VenCode FROM LANTAVIAVendor where VenName =@VenName)

drop table #TempOO drop table #TempZZ  drop table #qusiba 
";
            }
            else
            {
                // For the other statuses, the same #TempOO and #TempZZ are built without the
                // ranking. The current vendor's rows come back joined to its total Amount.
                sql = @" 
SELECT distinct a.BidCode,a.BidName,a.BidUser,  a.StarTime,  a.EndTime,  a.BidStatus, 
CASE WHEN c.IsSub=1 THEN '已投标' ELSE '未投标' END AS Statuss,a.Remark,g.InvCode
,c.SupplierCode as SupplierCode,
isnull(d.CastPrice,0) as CastPrice,g.Quantity,
case when d.IsCast=1 then sum(cast(d.IsCast as int )) else 0 end as YBBCounrt,
case when d.IsCast=0 then count(g.invCode)- sum(cast(d.IsCast as int)) else 0 end as WYBCounrt,
sum( isnull(d.CastPrice,0) *g.Quantity )as SumPrice
,(select count(*) from (SELECT distinct a.BidCode,a.BidName,a.BidUser,  a.StarTime,  a.EndTime,  a.BidStatus, g.Remark,g.InvCode
,c.SupplierCode as SupplierCode,
isnull(d.CastPrice,0) as CastPrice,g.Quantity,
case when d.IsCast=1 then sum(cast(d.IsCast as int )) else 0 end as YBBCounrt,
case when d.IsCast=0 then count(g.invCode)- sum(cast(d.IsCast as int)) else 0 end as WYBCounrt,
sum( isnull(d.CastPrice,0) *g.Quantity )as SumPrice
FROM  LANTAVIABidDoc  a 
left join LANTAVIABidDocBD g on a.BidCode=g.BidCode and a.WorkPoint=g.WorkPoint
LEFT JOIN ICSINVENTORY b ON g.InvCode=b.InvCode and a.WorkPoint=b.WorkPoint
LEFT JOIN LANTAVIABidInfo c ON c.BidCode = g.BidCode and a.WorkPoint=c.WorkPoint
LEFT JOIN (
SELECT X.* FROM LANTAVIABidInfoDetail X
inner JOIN (
SELECT MAX(a.MTIME) AS Mtime ,a.BDID,a.MUSERName FROM LANTAVIABidInfoDetail a 
--WHERE a.BDID='6e17547d-0e77-4bed-b4bf-d1fe9ed75470'
GROUP BY a.BDID,a.MUSERName
) Y 
ON X.Mtime=Y.Mtime AND X.BDID=Y.BDID  AND X.MUSERName=Y.MUSERName) d ON d.InfoID = c.ID AND d.BDID = g.ID and c.WorkPoint=d.WorkPoint
LEFT JOIN LANTAVIAVendor e ON e.VenCode = c.SupplierCode and d.WorkPoint=e.WorkPoint
LEFT JOIN Sys_SRM_User f ON f.F_Account = e.VenCode and e.WorkPoint=f.F_Location
where a.BidCode=@BidCode and c.SupplierCode IN (SELECT VenCode FROM LANTAVIAVendor where VenName =@VenName AND WorkPoint=a.WorkPoint)
group by a.BidCode,a.BidName,a.BidUser,  a.StarTime,  a.EndTime,  a.BidStatus, g.Remark
,c.SupplierCode,d.CastPrice,g.Quantity,d.IsCast,g.InvCode
)aaa)RowCounts
into #TempOO
FROM  LANTAVIABidDoc  a 
left join LANTAVIABidDocBD g on a.BidCode=g.BidCode and a.WorkPoint=g.WorkPoint
LEFT JOIN ICSINVENTORY b ON g.InvCode=b.InvCode and a.WorkPoint=b.WorkPoint
LEFT JOIN LANTAVIABidInfo c ON c.BidCode = g.BidCode and a.WorkPoint=c.WorkPoint
LEFT JOIN (
SELECT X.* FROM LANTAVIABidInfoDetail X
inner JOIN (
SELECT MAX(a.MTIME) AS Mtime ,a.BDID,a.MUSERName FROM LANTAVIABidInfoDetail a 
--WHERE a.BDID='6e17547d-0e77-4bed-b4bf-d1fe9ed75470'
GROUP BY a.BDID,a.MUSERName
) Y 
ON X.Mtime=Y.Mtime AND X.BDID=Y.BDID  AND X.MUSERName=Y.MUSERName) d ON d.InfoID = c.ID AND d.BDID = g.ID and c.WorkPoint=d.WorkPoint
LEFT JOIN LANTAVIAVendor e ON e.VenCode = c.SupplierCode and d.WorkPoint=e.WorkPoint
LEFT JOIN Sys_SRM_User f ON f.F_Account = e.VenCode and e.WorkPoint=f.F_Location
where a.BidCode=@BidCode
group by a.BidCode,a.BidName,a.BidUser,  a.StarTime,  a.EndTime,  a.BidStatus,c.IsSub, a.Remark
,c.SupplierCode,d.CastPrice,g.Quantity,d.IsCast,g.InvCode

selecT distinct oo.SupplierCode ,(select sum(Quantity* AA.CastPrice) FROM #TempOO AA WHERE AA.SupplierCode=OO.SupplierCode) Amount
into #TempZZ
 from #TempOO OO

 select distinct * from #TempOO yy left join #TempZZ qq on  yy.SupplierCode=qq.SupplierCode  WHERE yy.SupplierCode IN (SELECT VenCode FROM LANTAVIAVendor where VenName =@VenName)

drop table #TempOO drop table #TempZZ 
";
            }


            var t = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@BidCode", BidCode ?? ""), new SqlParameter("@VenName", sVendor ?? "") });
            decimal decimalNew;
            decimalNew = 0.0m;
            int ch = 0;
            // ch adds up YBBCounrt over all returned rows, which is the vendor's number of quoted
            // lines. For example, rows with 1, 1 and 0 give 2.
            foreach (DataRow rw in t.Rows)
            {
                foreach (DataColumn cl in t.Columns)
                {
                    if (cl.Caption == "YBBCounrt")
                    {
                        ch += Convert.ToInt32(rw[cl.Caption]);
                    }

                }
            }
            // A YBBCount column whose default is ch is added, so existing rows carry the count.
            // One extra empty row is then appended at the end of the table.
            DataRow dr = t.NewRow();
            DataColumn dc = new DataColumn("YBBCount", typeof(decimal));
            dc.DefaultValue = ch;
            t.Columns.Add(dc);
            t.Rows.Add(dr);
            return t;
        }

        /// <summary>
        /// 接收投标明细数据(投标子表数据)
        /// </summary>
        /// <param name="details"></param>
        public void SaveForm(LANTAVIABidInfoDetail details)
        {
            // The method saves a supplier's quote lines in one transaction. It upserts each
            // detail, logs a change entry, reads the stored quotes back, marks the submission as
            // submitted, and snapshots the quotes into LANTAVIABidInfoLog. arrayShellFabricDetail
            // carries the lines as a JSON array. With an empty array, the [0] lookups throw and
            // everything rolls back.
            string sqlText = string.Empty;
            bool b = false;
            try
            {
                // The JSON is deserialized before the connection opens, so malformed input fails
                // without touching the database.
                List<LANTAVIABidInfoDetail> LANTAVIABidInfoDetails = JsonConvert.DeserializeObject<List<LANTAVIABidInfoDetail>>(details.arrayShellFabricDetail);
                string Usercode = OperatorProvider.Provider.GetCurrent().UserCode;
                string UserName = OperatorProvider.Provider.GetCurrent().UserName;

                string ConnStr = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;//连接
                SqlConnection conn = new SqlConnection(ConnStr);
                conn.Open();
                SqlTransaction sqlTransaction = conn.BeginTransaction();
                SqlCommand sqlCmds = new SqlCommand();
                sqlCmds.Transaction = sqlTransaction;    //为事务对象赋值，以便于命令行执行时判断 
                sqlCmds.Connection = conn;    //为命令行设置连接 

                try
                {
                    for (var j = 0; j < LANTAVIABidInfoDetails.Count; j++)
                    {
                        // IsDid is a bool, so its ToString is never empty. b is therefore always
                        // set to the wrapper's details.IsDid, and every line gets that same value
                        // rather than its own.
                        if (!string.IsNullOrEmpty(LANTAVIABidInfoDetails[j].IsDid.ToString())) b = details.IsDid;
                        // The upsert is keyed by ID. An ID not found in the table inserts a row
                        // under a fresh NEWID() rather than the supplied ID. The update branch
                        // leaves WorkPoint, MUSER, MUSERName and MTIME as they were.
                        sqlText = @"IF NOT EXISTS(SELECT * FROM dbo.LANTAVIABidInfoDetail WHERE ID=@ID)
                                BEGIN
                                INSERT INTO dbo.LANTAVIABidInfoDetail
                                    ( ID,InfoID,BDID,IsCast,CastPrice,IsDid,ENTTRIBUTE1,WorkPoint,MUSER,	
                                     MUSERName,MTIME)
                            VALUES  ( NEWID(),@InfoID,@BDID,@IsCast,@CastPrice,@IsDid ,@ENTTRIBUTE1 ,@WorkPoint, @MUSER,
                                    @MUSERName,@MTIME)
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.LANTAVIABidInfoDetail SET
                                      InfoID=@InfoID , BDID=@BDID ,IsCast=@IsCast, CastPrice=@CastPrice , IsDid=@IsDid , ENTTRIBUTE1=@ENTTRIBUTE1
                                 WHERE ID=@ID
                                END";
                        SqlParameter[] parameters2 = new SqlParameter[]{
                            new SqlParameter("@ID",LANTAVIABidInfoDetails[j].ID),
                            new SqlParameter("@InfoID",LANTAVIABidInfoDetails[j].InfoID),
                            new SqlParameter("@BDID",LANTAVIABidInfoDetails[j].BDID),
                            new SqlParameter("@IsCast",LANTAVIABidInfoDetails[j].IsCast),
                            new SqlParameter("@CastPrice",LANTAVIABidInfoDetails[j].CastPrice),
                             new SqlParameter("@IsDid",b),
                             new SqlParameter("@ENTTRIBUTE1",LANTAVIABidInfoDetails[j].Remarks),
                            new SqlParameter("@WorkPoint",LANTAVIABidInfoDetails[j].WorkPoint),
                            new SqlParameter("@MUSER",Usercode),
                            new SqlParameter("@MUSERName",UserName),
                            new SqlParameter("@MTIME",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))

                        };
                        // Every statement runs on the shared sqlCmds, so all of them commit or
                        // roll back together.
                        SqlCommandHelper.CmdExecuteNonQuery(sqlText, parameters2, sqlCmds);
                    }
                    //保存日志
                    sqlText = @" 
                            INSERT INTO dbo.LANTAVIABidLog
                                    ( ID,	BidCode,	LogType,	LogDes,	LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                            VALUES  ( NEWID(), @BidCode, @LogType , @LogDes ,   getdate() ,  @LogUser , @WorkPoint ,@MUSER , @MUSERName ,  getdate())";
                    // The log row takes BidCode from the first line but WorkPoint from the wrapper
                    // object, so the two must describe the same document.
                    SqlParameter[] parameters1 = new SqlParameter[]{
                            new SqlParameter("@BidCode",LANTAVIABidInfoDetails[0].BidCode),
                            new SqlParameter("@LogType","企业"),
                            new SqlParameter("@LogDes","招标书-变更"),
                            new SqlParameter("@LogUser",Usercode),
                            new SqlParameter("@WorkPoint",details.WorkPoint),
                            new SqlParameter("@MUSER",Usercode),
                            new SqlParameter("@MUSERName",UserName)

                        };

                    SqlCommandHelper.CmdExecuteNonQuery(sqlText, parameters1, sqlCmds);
                    // This read does not receive sqlCmds, so it runs outside the open transaction.
                    // The NOLOCK hints let it see the rows written just above without waiting on
                    // their uncommitted locks.
                    string sql1 = @"SELECT
	                            a.BDID,
	                            a.IsCast,
	                            a.CastPrice
                            FROM LANTAVIABidInfoDetail a with (nolock) 
                            LEFT JOIN LANTAVIABidInfo b with (nolock)  ON a.InfoID = b.ID AND a.WorkPoint=b.WorkPoint
                            WHERE b.BidCode = @BidCode AND b.ID = @InfoID AND a.WorkPoint =@WorkPoint";
                    DataTable dt1 = SqlHelper.GetDataTableBySql(sql1, new SqlParameter[] { new SqlParameter("@BidCode", LANTAVIABidInfoDetails[0].BidCode ?? ""), new SqlParameter("@InfoID", LANTAVIABidInfoDetails[0].InfoID ?? ""), new SqlParameter("@WorkPoint", LANTAVIABidInfoDetails[0].WorkPoint ?? "") });
                    List<LANTAVIABidInfoLog> LANTAVIABidInfoLogs = new List<LANTAVIABidInfoLog>();
                    if (dt1 != null && dt1.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt1.Rows)
                        {
                            var LANTAVIABidInfoLog = new LANTAVIABidInfoLog();
                            LANTAVIABidInfoLog.BidCode = LANTAVIABidInfoDetails[0].BidCode;
                            LANTAVIABidInfoLog.InfoID = LANTAVIABidInfoDetails[0].InfoID;
                            LANTAVIABidInfoLog.BDID = row["BDID"].ToString();
                            // The bit column's text form is True or False, which bool.Parse
                            // accepts. Blank values leave the log entity's defaults.
                            if (!string.IsNullOrEmpty(row["IsCast"].ToString())) LANTAVIABidInfoLog.IsCast = bool.Parse(row["IsCast"].ToString());
                            if (!string.IsNullOrEmpty(row["CastPrice"].ToString())) LANTAVIABidInfoLog.CastPrice = decimal.Parse(row["CastPrice"].ToString());
                            LANTAVIABidInfoLogs.Add(LANTAVIABidInfoLog);
                        }
                    }

                    // The submission identified by the first line's InfoID is marked submitted,
                    // stamped with the user code and the current time. No row is touched if that
                    // ID and bid code do not match.
                    sqlText = @"IF  EXISTS(SELECT * FROM dbo.LANTAVIABidInfo WHERE ID=@ID and BidCode=@BidCode)
                                BEGIN
	                                UPDATE dbo.LANTAVIABidInfo SET
                                      IsSub=@IsSub , BidUser=@BidUser ,BidTime=@BidTime
                                 WHERE ID=@ID and BidCode=@BidCode
                                END ";
                    SqlParameter[] parameters = new SqlParameter[]{
                            new SqlParameter("@ID",LANTAVIABidInfoDetails[0].InfoID),
                            new SqlParameter("@BidCode",LANTAVIABidInfoDetails[0].BidCode),
                            new SqlParameter("@IsSub",true),
                            new SqlParameter("@BidUser",Usercode),
                             new SqlParameter("@BidTime",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))
                        };
                    SqlCommandHelper.CmdExecuteNonQuery(sqlText, parameters, sqlCmds);
                    for (var j = 0; j < LANTAVIABidInfoLogs.Count; j++)
                    {
                        // The log entity's ID is never assigned above, so the existence check uses
                        // its default value. A miss inserts a new row under NEWID(), so each save
                        // normally adds one snapshot row per stored quote.
                        sqlText = @"IF NOT EXISTS(SELECT * FROM dbo.LANTAVIABidInfoLog WHERE ID=@ID)
                                BEGIN
                                INSERT INTO dbo.LANTAVIABidInfoLog
                                    ( ID,BidCode,InfoID,BDID,IsCast,CastPrice,WorkPoint,MUSER,	
                                     MUSERName,MTIME)
                            VALUES  ( NEWID(),@BidCode,@InfoID,@BDID,@IsCast,@CastPrice  ,@WorkPoint, @MUSER,
                                    @MUSERName,@MTIME)
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.LANTAVIABidInfoLog SET
                                     BidCode=@BidCode,InfoID=@InfoID ,BDID=@BDID ,IsCast=@IsCast, CastPrice=@CastPrice
                                 WHERE ID=@ID
                                END";
                        SqlParameter[] parameters3 = new SqlParameter[]{
                            new SqlParameter("@ID",LANTAVIABidInfoLogs[j].ID),
                            new SqlParameter("@BidCode",LANTAVIABidInfoLogs[j].BidCode),
                            new SqlParameter("@InfoID",LANTAVIABidInfoLogs[j].InfoID),
                            new SqlParameter("@BDID",LANTAVIABidInfoLogs[j].BDID),
                            new SqlParameter("@IsCast",LANTAVIABidInfoLogs[j].IsCast),
                            new SqlParameter("@CastPrice",LANTAVIABidInfoLogs[j].CastPrice),
                            new SqlParameter("@WorkPoint",LANTAVIABidInfoDetails[0].WorkPoint),
                            new SqlParameter("@MUSER",Usercode),
                            new SqlParameter("@MUSERName",UserName),
                            new SqlParameter("@MTIME",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))

                        };
                        SqlCommandHelper.CmdExecuteNonQuery(sqlText, parameters3, sqlCmds);
                    }

                    //提交事物
                    sqlCmds.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The rollback undoes every statement on sqlCmds. The rethrow wraps only the
                    // message, so the original exception type and stack trace are not passed on.
                    sqlCmds.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // The connection is closed and disposed on both paths, after the commit or the
                    // rollback.
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();    //连接为打开状态，则关闭连接 
                    }
                    conn.Dispose();    //释放连接
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// 获取投标明细
        /// </summary>
        /// <param name="jqgridparam"></param>
        /// <param name="BidCode"></param>
        /// <returns></returns>
        public DataTable SearchBidDocBDInfoByBidCode(string BidCode, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // The operator's location list, with its trailing comma trimmed, is placed into IN
            // ({0}) by string.Format. Its entries must already be quoted SQL literals.
            var WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            var sqlInfo = @"SELECT a.*,b.INVNAME AS InvName,b.INVSTD AS InvStd,b.INVUOM AS Unit,'ERP' as Source FROM LANTAVIABidDocBD a 
                            LEFT JOIN LANTAVIAInventory b ON a.InvCode = b.INVCODE and a.WorkPoint=b.WorkPoint
                            WHERE a.BidCode = @BidCode and a.WorkPoint in ({0})";
            sqlInfo = string.Format(sqlInfo, WorkPoint);
            parameter.Add(new SqlParameter("@BidCode", BidCode ?? ""));
            return this.Repository().FindTablePageBySql(sqlInfo.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// 添加投标供应商选择展览
        /// </summary>
        /// <param name="jqgridparam"></param>
        /// <param name="BidCode"></param>
        /// <returns></returns>
        public DataTable SearchBidDocGYSInfoByBidCode(string BidCode, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // The method returns the suppliers invited to the bid in the operator's work points,
            // with vendor names looked up by VenCode in any work point.
            var WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            var sqlInfo = @"SELECT a.*,b.VenName cVenName,'ERP' as  Source FROM LANTAVIABidDocGYS a
                            LEFT JOIN LANTAVIAVendor b on a.SupplierCode=b.VenCode
                            WHERE a.BidCode = @BidCode and a.WorkPoint in ({0})";
            sqlInfo = string.Format(sqlInfo, WorkPoint);
            parameter.Add(new SqlParameter("@BidCode", BidCode ?? ""));
            return this.Repository().FindTablePageBySql(sqlInfo.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// 提交保存
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="BidCode"></param>
        /// <param name="TBCount"></param>
        /// <param name="WorkPoint"></param>
        public void SaveFormTiJiao(string keyValue, string BidCode, string TBCount, string WorkPoint)
        {
            string sqlText = string.Empty;
            try
            {
                // The method submits without changing quotes. In one transaction it snapshots the
                // stored quotes of submission keyValue into LANTAVIABidInfoLog, sets IsSub with
                // the user and time, and writes a submit log entry. TBCount is not used in the
                // SQL.
                List<LANTAVIABidInfoLog> LANTAVIABidInfoLogs = new List<LANTAVIABidInfoLog>();
                string Usercode = OperatorProvider.Provider.GetCurrent().UserCode;
                string UserName = OperatorProvider.Provider.GetCurrent().UserName;

                string ConnStr = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;//连接
                SqlConnection conn = new SqlConnection(ConnStr);
                conn.Open();
                SqlTransaction sqlTransaction = conn.BeginTransaction();
                SqlCommand sqlCmds = new SqlCommand();
                sqlCmds.Transaction = sqlTransaction;    //为事务对象赋值，以便于命令行执行时判断 
                sqlCmds.Connection = conn;    //为命令行设置连接 

                try
                {
                    //获取日志数据
                    string sql1 = @"SELECT
	                            a.BDID,
	                            a.IsCast,
	                            a.CastPrice
                            FROM LANTAVIABidInfoDetail a
                            LEFT JOIN LANTAVIABidInfo b ON a.InfoID = b.ID AND a.WorkPoint=b.WorkPoint
                            WHERE b.BidCode = @BidCode AND b.ID = @InfoID AND a.WorkPoint =@WorkPoint";
                    // The snapshot is read before any write and outside the transaction, so it
                    // reflects the quotes as committed before this call.
                    DataTable dt1 = SqlHelper.GetDataTableBySql(sql1, new SqlParameter[] { new SqlParameter("@BidCode", BidCode ?? ""), new SqlParameter("@InfoID", keyValue ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? "") });
                    if (dt1 != null && dt1.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt1.Rows)
                        {
                            var LANTAVIABidInfoLog = new LANTAVIABidInfoLog();
                            LANTAVIABidInfoLog.BidCode = BidCode;
                            LANTAVIABidInfoLog.InfoID = keyValue;
                            LANTAVIABidInfoLog.BDID = row["BDID"].ToString();
                            if (!string.IsNullOrEmpty(row["IsCast"].ToString())) LANTAVIABidInfoLog.IsCast = bool.Parse(row["IsCast"].ToString());
                            if (!string.IsNullOrEmpty(row["CastPrice"].ToString())) LANTAVIABidInfoLog.CastPrice = decimal.Parse(row["CastPrice"].ToString());
                            LANTAVIABidInfoLogs.Add(LANTAVIABidInfoLog);
                        }
                    }

                    //TIJIAOBIAO
                    sqlText = @"IF  EXISTS(SELECT * FROM dbo.LANTAVIABidInfo WHERE ID=@ID and BidCode=@BidCode)
                                BEGIN
	                                UPDATE dbo.LANTAVIABidInfo SET
                                      IsSub=@IsSub , BidUser=@BidUser ,BidTime=@BidTime
                                 WHERE ID=@ID and BidCode=@BidCode
                                END ";
                    SqlParameter[] parameters = new SqlParameter[]{
                            new SqlParameter("@ID",keyValue),
                            new SqlParameter("@BidCode",BidCode),
                            new SqlParameter("@IsSub",true),
                            new SqlParameter("@BidUser",Usercode),
                             new SqlParameter("@BidTime",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))
                        };
                    SqlCommandHelper.CmdExecuteNonQuery(sqlText, parameters, sqlCmds);
                    for (var j = 0; j < LANTAVIABidInfoLogs.Count; j++)
                    {
                        sqlText = @"IF NOT EXISTS(SELECT * FROM dbo.LANTAVIABidInfoLog WHERE ID=@ID)
                                BEGIN
                                INSERT INTO dbo.LANTAVIABidInfoLog
                                    ( ID,BidCode,InfoID,BDID,IsCast,CastPrice,WorkPoint,MUSER,	
                                     MUSERName,MTIME)
                            VALUES  ( NEWID(),@BidCode,@InfoID,@BDID,@IsCast,@CastPrice  ,@WorkPoint, @MUSER,
                                    @MUSERName,@MTIME)
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.LANTAVIABidInfoLog SET
                                     BidCode=@BidCode,InfoID=@InfoID ,BDID=@BDID ,IsCast=@IsCast, CastPrice=@CastPrice
                                 WHERE ID=@ID
                                END";
                        SqlParameter[] parameters3 = new SqlParameter[]{
                            new SqlParameter("@ID",LANTAVIABidInfoLogs[j].ID),
                            new SqlParameter("@BidCode",LANTAVIABidInfoLogs[j].BidCode),
                            new SqlParameter("@InfoID",LANTAVIABidInfoLogs[j].InfoID),
                            new SqlParameter("@BDID",LANTAVIABidInfoLogs[j].BDID),
                            new SqlParameter("@IsCast",LANTAVIABidInfoLogs[j].IsCast),
                            new SqlParameter("@CastPrice",LANTAVIABidInfoLogs[j].CastPrice),
                            new SqlParameter("@WorkPoint",WorkPoint),
                            new SqlParameter("@MUSER",Usercode),
                            new SqlParameter("@MUSERName",UserName),
                            new SqlParameter("@MTIME",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))

                        };
                        SqlCommandHelper.CmdExecuteNonQuery(sqlText, parameters3, sqlCmds);
                    }
                    //保存日志
                    sqlText = @" 
                            INSERT INTO dbo.LANTAVIABidLog
                                    ( ID,	BidCode,	LogType,	LogDes,	LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                            VALUES  ( NEWID(), @BidCode, @LogType , @LogDes ,   getdate() ,  @LogUser , @WorkPoint ,@MUSER , @MUSERName ,  getdate())";
                    SqlParameter[] parameters1 = new SqlParameter[]{
                            new SqlParameter("@BidCode",BidCode),
                            new SqlParameter("@LogType","企业"),
                            new SqlParameter("@LogDes","招标书-提交"),
                            new SqlParameter("@LogUser",Usercode),
                            new SqlParameter("@WorkPoint",WorkPoint),
                            new SqlParameter("@MUSER",Usercode),
                            new SqlParameter("@MUSERName",UserName)

                        };

                    SqlCommandHelper.CmdExecuteNonQuery(sqlText, parameters1, sqlCmds);
                    //提交事物
                    sqlCmds.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    sqlCmds.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();    //连接为打开状态，则关闭连接 
                    }
                    conn.Dispose();    //释放连接
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// 取消提交
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="BidCode"></param>
        public void SaveFormQTiJiao(string keyValue, string BidCode)
        {
            string sqlText = string.Empty;
            try
            {
                // The method cancels a submission by resetting IsSub to 0 and passing null for
                // BidUser and BidTime, then writes a cancel log entry. Both steps run in one
                // transaction.
                List<LANTAVIABidInfoLog> LANTAVIABidInfoLogs = new List<LANTAVIABidInfoLog>();
                string Usercode = OperatorProvider.Provider.GetCurrent().UserCode;
                string UserName = OperatorProvider.Provider.GetCurrent().UserName;
                // The whole Location string is logged as the work point, including any quotes and
                // trailing comma, unlike the trimmed form used in the queries.
                string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
                string ConnStr = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;//连接
                SqlConnection conn = new SqlConnection(ConnStr);
                conn.Open();
                SqlTransaction sqlTransaction = conn.BeginTransaction();
                SqlCommand sqlCmds = new SqlCommand();
                sqlCmds.Transaction = sqlTransaction;    //为事务对象赋值，以便于命令行执行时判断 
                sqlCmds.Connection = conn;    //为命令行设置连接 

                try
                {
                    //TIJIAOBIAO
                    sqlText = @"IF  EXISTS(SELECT * FROM dbo.LANTAVIABidInfo WHERE ID=@ID and BidCode=@BidCode)
                                BEGIN
	                            UPDATE dbo.LANTAVIABidInfo SET
                                IsSub=@IsSub , BidUser=@BidUser ,BidTime=@BidTime
                                 WHERE ID=@ID and BidCode=@BidCode
                                END ";
                    SqlParameter[] parameters = new SqlParameter[]{
                            new SqlParameter("@ID",keyValue),
                            new SqlParameter("@BidCode",BidCode),
                             new SqlParameter("@IsSub","0"),
                            new SqlParameter("@BidUser",null),
                             new SqlParameter("@BidTime",null)
                        };
                    SqlCommandHelper.CmdExecuteNonQuery(sqlText, parameters, sqlCmds);

                    //保存日志
                    sqlText = @" 
                            INSERT INTO dbo.LANTAVIABidLog
                                    ( ID,	BidCode,	LogType,	LogDes,	LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                            VALUES  ( NEWID(), @BidCode, @LogType , @LogDes ,   getdate() ,  @LogUser , @WorkPoint ,@MUSER , @MUSERName ,  getdate())";
                    SqlParameter[] parameters1 = new SqlParameter[]{
                            new SqlParameter("@BidCode",BidCode),
                            new SqlParameter("@LogType","企业"),
                            new SqlParameter("@LogDes","招标书-取消提交"),
                            new SqlParameter("@LogUser",Usercode),
                            new SqlParameter("@WorkPoint",WorkPoint),
                            new SqlParameter("@MUSER",Usercode),
                            new SqlParameter("@MUSERName",UserName)

                        };

                    SqlCommandHelper.CmdExecuteNonQuery(sqlText, parameters1, sqlCmds);
                    //提交事物
                    sqlCmds.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    sqlCmds.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();    //连接为打开状态，则关闭连接 
                    }
                    conn.Dispose();    //释放连接
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// 根据物料获取投标情况
        /// </summary>
        /// <param name="BidCode"></param>
        /// <returns></returns>
        public DataTable SearchBidDocBDInfoByBidCodeAndID(string BidCode, string ID, string WorkPoint)
        {
            // The WorkPoint argument is replaced by the operator's trimmed location list, so the
            // caller's value has no effect on the result.
            WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            var sqlInfo = @"SELECT a.ID,a.InvCode,b.InvName AS InvName,b.InvStd AS InvStd,b.INVUOM AS InvUnit,
                           a.Quantity,a.DeliveryTime,a.ENTTRIBUTE1,a.ItemType,a.Remark,c.BidCode,c.BidName
                           FROM LANTAVIABidDocBD a
                           LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode and a.WorkPoint=b.WorkPoint
                           LEFT JOIN LANTAVIABidDoc c ON a.BidCode = c.BidCode and b.WorkPoint=c.WorkPoint
                           WHERE a.BidCode=@BidCode AND a.ID =@ID AND a.WorkPoint in ({0})";
            sqlInfo = string.Format(sqlInfo, WorkPoint);
            return SqlHelper.GetDataTableBySql(sqlInfo.ToString(), new SqlParameter[] { new SqlParameter("@BidCode", BidCode ?? ""), new SqlParameter("@ID", ID ?? "") });
        }
        /// <summary>
        /// 中标供应商检索
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="ID"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public DataTable GetBidInfoByBidCodeAndBDID(string BidCode, string ID, string WorkPoint)
        {
            // The method lists every submitted, quoted price for one line, ordered by vendor and
            // then price. ISDID gives award text only once BidStatus equals the value
            // SaveFormTiJiaoZB writes. As above, the caller's WorkPoint is replaced by the
            // operator's locations.
            WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            string sql = @"SELECT b.ID,c.cvencode,c.VenName cVenName,'ERP' as Source,b.CastPrice,b.IsDid,a.ID AS InfoID,b.BDID,d.BidStatus,b.ENTTRIBUTE1 AS Remark,
                           (CASE d.BidStatus WHEN '已决标' THEN (CASE b.IsDid WHEN '1' THEN '中标' WHEN '0' THEN '未中标' ELSE '' END) ELSE '' END) AS ISDID
                            FROM LANTAVIABidInfo a
                           LEFT JOIN LANTAVIABidInfoDetail b ON a.ID = b.InfoID and a.WorkPoint=b.WorkPoint
                           LEFT JOIN  LANTAVIAVendor c ON a.SupplierCode = c.cvencode and b.WorkPoint=c.WorkPoint
                           LEFT JOIN LANTAVIABidDoc d ON d.BidCode = a.BidCode and c.WorkPoint=d.WorkPoint
                           WHERE a.BidCode=@BidCode AND b.BDID=@BDID 
                           AND b.IsCast = 1 
                           AND a.IsSub = 1
                           AND a.WorkPoint in ({0})
                           ORDER BY c.cvencode, b.CastPrice";
            sql = string.Format(sql, WorkPoint);

            return SqlHelper.GetDataTableBySql(sql.ToString(), new SqlParameter[] { new SqlParameter("@BidCode", BidCode ?? ""), new SqlParameter("@BDID", ID ?? "") });
        }


        /// <summary>
        /// 接收投标明细数据(投标子表数据)
        /// </summary>
        /// <param name="details"></param>
        public void SaveFormZB(LANTAVIABidInfoDetail details)
        {
            // The method records the award decision in one transaction. For each line in the JSON,
            // it locks a submission, writes ZBVendorCode and ENTTRIBUTE1 to the line's detail
            // rows, and adds a change log entry. In this method each element's ID is a document
            // line ID, matched against BDID.
            string sqlText = string.Empty;
            bool b = false;
            try
            {
                List<LANTAVIABidInfoDetail> LANTAVIABidInfoDetails = new List<LANTAVIABidInfoDetail>();
                List<LANTAVIABidInfoDetail> LANTAVIABidInfoDetailsALL = JsonConvert.DeserializeObject<List<LANTAVIABidInfoDetail>>(details.arrayShellFabricDetail);

                string Usercode = OperatorProvider.Provider.GetCurrent().UserCode;
                string UserName = OperatorProvider.Provider.GetCurrent().UserName;

                string ConnStr = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;//连接
                SqlConnection conn = new SqlConnection(ConnStr);
                conn.Open();
                SqlTransaction sqlTransaction = conn.BeginTransaction();
                SqlCommand sqlCmds = new SqlCommand();
                sqlCmds.Transaction = sqlTransaction;    //为事务对象赋值，以便于命令行执行时判断 
                sqlCmds.Connection = conn;    //为命令行设置连接 

                try
                {
                    for (var n = 0; n < LANTAVIABidInfoDetailsALL.Count; n++)
                    {
                        sqlText = @"SELECT * FROM LANTAVIABidInfoDetail WHERE BDID = @BDID and WorkPoint in (@WorkPoint)";
                        // The read goes through the shared transactional command, so it sees the
                        // writes of earlier iterations. A null ID or WorkPoint becomes an empty
                        // string, which matches nothing.
                        DataTable dt1 = GetDataTableByCmd(sqlText, new SqlParameter[] { new SqlParameter("@BDID", LANTAVIABidInfoDetailsALL[n].ID ?? ""), new SqlParameter("@WorkPoint", LANTAVIABidInfoDetailsALL[n].WorkPoint ?? "") }, sqlCmds);
                        if (dt1 != null && dt1.Rows.Count > 0)
                        {
                            // Only the first detail row found for the line is kept, even when
                            // several suppliers quoted it.
                            DataRow row = dt1.Rows[0];
                            var LANTAVIABidInfoDetail = new LANTAVIABidInfoDetail();
                            LANTAVIABidInfoDetail.ID = row["ID"].ToString();
                            LANTAVIABidInfoDetail.InfoID = row["InfoID"].ToString();
                            LANTAVIABidInfoDetail.BDID = row["BDID"].ToString();
                            LANTAVIABidInfoDetail.IsCast = string.IsNullOrEmpty(row["IsCast"].ToString()) ? false : Convert.ToBoolean(row["IsCast"].ToString());
                            LANTAVIABidInfoDetail.CastPrice = string.IsNullOrEmpty(row["CastPrice"].ToString()) ? 0 : Convert.ToDecimal(row["CastPrice"].ToString());
                            LANTAVIABidInfoDetail.IsDid = string.IsNullOrEmpty(row["IsDid"].ToString()) ? false : Convert.ToBoolean(row["IsDid"].ToString());
                            LANTAVIABidInfoDetail.WorkPoint = row["WorkPoint"].ToString();
                            LANTAVIABidInfoDetail.MUSER = row["MUSER"].ToString();
                            LANTAVIABidInfoDetail.MUSERName = row["MUSERName"].ToString();
                            LANTAVIABidInfoDetail.MTIME = Convert.ToDateTime(row["MTIME"].ToString());
                            LANTAVIABidInfoDetails.Add(LANTAVIABidInfoDetail);
                        }
                        //投标主表保存锁定信息
                        sqlText = @"IF  EXISTS(SELECT * FROM dbo.LANTAVIABidInfo WHERE ID=@ID and BidCode=@BidCode)
                                BEGIN
	                                UPDATE dbo.LANTAVIABidInfo SET
                                      IsLock=@IsLock
                                 WHERE ID=@ID and BidCode=@BidCode
                                END ";
                        // IsLock is set on the submission whose ID is the InfoID of the first
                        // detail row found in any iteration so far, which need not be this line's.
                        // Before any row has been found, the ID is empty and nothing is updated.
                        SqlParameter[] parameters = new SqlParameter[]{
                            new SqlParameter("@ID",LANTAVIABidInfoDetails.Count > 0 ? LANTAVIABidInfoDetails[0].InfoID : ""),
                            new SqlParameter("@BidCode",LANTAVIABidInfoDetailsALL[0].BidCode),
                            new SqlParameter("@IsLock",true)
                        };
                        SqlCommandHelper.CmdExecuteNonQuery(sqlText, parameters, sqlCmds);

                        if (!string.IsNullOrEmpty(LANTAVIABidInfoDetailsALL[n].IsDid.ToString())) b = LANTAVIABidInfoDetailsALL[n].IsDid;
                        // The upsert is keyed by BDID. When detail rows exist, every one of them
                        // for that line, from all suppliers, gets the same ZBVendorCode and
                        // ENTTRIBUTE1. Otherwise one row is inserted with a new ID and this line's
                        // InfoID, or an empty InfoID if none was found.
                        sqlText = @"IF NOT EXISTS(SELECT * FROM dbo.LANTAVIABidInfoDetail WHERE BDID=@ID)
                                BEGIN
                                INSERT INTO dbo.LANTAVIABidInfoDetail
                                    ( ID,InfoID,BDID,ZBVendorCode,ENTTRIBUTE1,WorkPoint,MUSER,	
                                     MUSERName,MTIME)
                            VALUES  ( NEWID(),@InfoID,@ID,@ZBVendorCode ,@ENTTRIBUTE1 ,@WorkPoint, @MUSER,
                                    @MUSERName,@MTIME)
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.LANTAVIABidInfoDetail SET
                                     ZBVendorCode=@ZBVendorCode , ENTTRIBUTE1=@ENTTRIBUTE1
                                 WHERE BDID=@ID
                                END";
                        SqlParameter[] parameters2 = new SqlParameter[]{
                            new SqlParameter("@ID",LANTAVIABidInfoDetailsALL[n].ID),
                            new SqlParameter("@InfoID",dt1 != null && dt1.Rows.Count > 0 ? dt1.Rows[0]["InfoID"].ToString() : ""),
                            new SqlParameter("@BDID",LANTAVIABidInfoDetailsALL[n].ID),
                            new SqlParameter("@ZBVendorCode",LANTAVIABidInfoDetailsALL[n].ZBVendorCode),
                            new SqlParameter("@ENTTRIBUTE1",LANTAVIABidInfoDetailsALL[n].ENTTRIBUTE1),
                            new SqlParameter("@WorkPoint",LANTAVIABidInfoDetailsALL[n].WorkPoint),
                            new SqlParameter("@MUSER",Usercode),
                            new SqlParameter("@MUSERName",UserName),
                            new SqlParameter("@MTIME",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))

                        };
                        SqlCommandHelper.CmdExecuteNonQuery(sqlText, parameters2, sqlCmds);

                        //保存日志
                        sqlText = @" 
                            INSERT INTO dbo.LANTAVIABidLog
                                    ( ID,	BidCode,	LogType,	LogDes,	LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                            VALUES  ( NEWID(), @BidCode, @LogType , @LogDes ,   getdate() ,  @LogUser , @WorkPoint ,@MUSER , @MUSERName ,  getdate())";
                        // One log row is written per line, so awarding N lines adds N change
                        // entries, each with that line's work point.
                        SqlParameter[] parameters1 = new SqlParameter[]{
                            new SqlParameter("@BidCode",LANTAVIABidInfoDetailsALL[0].BidCode),
                            new SqlParameter("@LogType","企业"),
                            new SqlParameter("@LogDes","招标书-变更"),
                            new SqlParameter("@LogUser",Usercode),
                            new SqlParameter("@WorkPoint",LANTAVIABidInfoDetailsALL[n].WorkPoint),
                            new SqlParameter("@MUSER",Usercode),
                            new SqlParameter("@MUSERName",UserName)
                        };
                        SqlCommandHelper.CmdExecuteNonQuery(sqlText, parameters1, sqlCmds);
                    }
                    //提交事物
                    sqlCmds.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    sqlCmds.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();    //连接为打开状态，则关闭连接 
                    }
                    conn.Dispose();    //释放连接
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        private static DataTable GetDataTableByCmd(string sql, SqlParameter[] parameters, SqlCommand cmd)
        {
            // The method reuses the transactional command, so the SELECT joins the open
            // transaction. Parameters are cleared before and after, so the next statement starts
            // with an empty collection and these SqlParameter objects are not left attached.
            DataTable dt = new DataTable();
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
            {
                adapter.Fill(dt);
            }
            cmd.Parameters.Clear();
            return dt;
        }
        /// <summary>
        /// 提交决标
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="details"></param>
        public void SaveFormTiJiaoZB(string BidCode, LANTAVIABidInfoDetail details)
        {
            string sqlText = string.Empty;
            try
            {
                // SaveFormZB runs and commits in its own transaction first. If the status update
                // below fails, the saved award values stay in place.
                SaveFormZB(details);
                // An empty line array passes through SaveFormZB without writing anything, but it
                // throws here at [0] inside the inner try, which rolls back the status change.
                List<LANTAVIABidInfoDetail> LANTAVIABidInfoDetails = JsonConvert.DeserializeObject<List<LANTAVIABidInfoDetail>>(details.arrayShellFabricDetail);
                string Usercode = OperatorProvider.Provider.GetCurrent().UserCode;
                string UserName = OperatorProvider.Provider.GetCurrent().UserName;
                string ConnStr = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;//连接
                SqlConnection conn = new SqlConnection(ConnStr);
                conn.Open();
                SqlTransaction sqlTransaction = conn.BeginTransaction();
                SqlCommand sqlCmds = new SqlCommand();
                sqlCmds.Transaction = sqlTransaction;    //为事务对象赋值，以便于命令行执行时判断 
                sqlCmds.Connection = conn;    //为命令行设置连接 

                try
                {
                    // The update sets the awarded status that the ISDID CASE expressions test, and
                    // stamps Bidder and LogUser with the user code. It matches by BidCode only, so
                    // it covers every work point with that code.
                    sqlText = @"IF  EXISTS(SELECT * FROM dbo.LANTAVIABidDoc WHERE  BidCode=@BidCode)
                                BEGIN
	                            UPDATE dbo.LANTAVIABidDoc SET
                                LogUser=@LogUser , LogTime=@LogTime ,Bidder=@Bidder,BidTime=@BidTime,BidStatus=@BidStatus
                                 WHERE  BidCode=@BidCode
                                END ";
                    SqlParameter[] parameters = new SqlParameter[]{
                            new SqlParameter("@LogUser",Usercode),
                            new SqlParameter("@LogTime",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                            new SqlParameter("@Bidder",Usercode),
                            new SqlParameter("@BidCode",LANTAVIABidInfoDetails[0].BidCode),
                            new SqlParameter("@BidTime",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                            new SqlParameter("@BidStatus","已决标")
                        };
                    SqlCommandHelper.CmdExecuteNonQuery(sqlText, parameters, sqlCmds);
                    //保存日志
                    sqlText = @" 
                            INSERT INTO dbo.LANTAVIABidLog
                                    ( ID,	BidCode,	LogType,	LogDes,	LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                            VALUES  ( NEWID(), @BidCode, @LogType , @LogDes ,   getdate() ,  @LogUser , @WorkPoint ,@MUSER , @MUSERName ,  getdate())";
                    SqlParameter[] parameters1 = new SqlParameter[]{
                            new SqlParameter("@BidCode",LANTAVIABidInfoDetails[0].BidCode),
                            new SqlParameter("@LogType","企业"),
                            new SqlParameter("@LogDes","招标书-决标"),
                            new SqlParameter("@LogUser",Usercode),
                            new SqlParameter("@WorkPoint",LANTAVIABidInfoDetails[0].WorkPoint),
                            new SqlParameter("@MUSER",Usercode),
                            new SqlParameter("@MUSERName",UserName)

                        };
                    SqlCommandHelper.CmdExecuteNonQuery(sqlText, parameters1, sqlCmds);
                    //提交事物
                    sqlCmds.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    sqlCmds.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();    //连接为打开状态，则关闭连接 
                    }
                    conn.Dispose();    //释放连接
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// 询价单关闭
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="WorkPoint"></param>
        public void SaveFormQuX(string BidCode, string WorkPoint)
        {
            string sqlText = string.Empty;
            try
            {
                string Usercode = OperatorProvider.Provider.GetCurrent().UserCode;
                string UserName = OperatorProvider.Provider.GetCurrent().UserName;
                string ConnStr = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;//连接
                SqlConnection conn = new SqlConnection(ConnStr);
                conn.Open();
                SqlTransaction sqlTransaction = conn.BeginTransaction();
                SqlCommand sqlCmds = new SqlCommand();
                sqlCmds.Transaction = sqlTransaction;    //为事务对象赋值，以便于命令行执行时判断 
                sqlCmds.Connection = conn;    //为命令行设置连接 

                try
                {
                    // The update sets BidStatus to '已关闭', which GetGridJson filters out. Like the
                    // award update, it matches every LANTAVIABidDoc row with the bid code.
                    sqlText = @"IF  EXISTS(SELECT * FROM dbo.LANTAVIABidDoc WHERE  BidCode=@BidCode)
                                BEGIN
	                            UPDATE dbo.LANTAVIABidDoc SET
                                LogUser=@LogUser , LogTime=@LogTime,BidStatus=@BidStatus
                                 WHERE  BidCode=@BidCode
                                END ";
                    SqlParameter[] parameters = new SqlParameter[]{
                            new SqlParameter("@LogUser",Usercode),
                            new SqlParameter("@LogTime",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                            new SqlParameter("@BidCode",BidCode),
                            new SqlParameter("@BidStatus","已关闭")
                        };
                    SqlCommandHelper.CmdExecuteNonQuery(sqlText, parameters, sqlCmds);
                    //保存日志
                    sqlText = @" 
                            INSERT INTO dbo.LANTAVIABidLog
                                    ( ID,	BidCode,	LogType,	LogDes,	LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                            VALUES  ( NEWID(), @BidCode, @LogType , @LogDes ,   getdate() ,  @LogUser , @WorkPoint ,@MUSER , @MUSERName ,  getdate())";
                    SqlParameter[] parameters1 = new SqlParameter[]{
                            new SqlParameter("@BidCode",BidCode),
                            new SqlParameter("@LogType","企业"),
                            new SqlParameter("@LogDes","招标书-关闭"),
                            new SqlParameter("@LogUser",Usercode),
                            new SqlParameter("@WorkPoint",WorkPoint),
                            new SqlParameter("@MUSER",Usercode),
                            new SqlParameter("@MUSERName",UserName)

                        };
                    SqlCommandHelper.CmdExecuteNonQuery(sqlText, parameters1, sqlCmds);
                    //提交事物
                    sqlCmds.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    sqlCmds.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();    //连接为打开状态，则关闭连接 
                    }
                    conn.Dispose();    //释放连接
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        public int UpLoadFile(string FilePath, string FileName, string BidCode)
        {
            DataTable dt = new DataTable();
            var WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            var VenCode = OperatorProvider.Provider.GetCurrent().VenCode;
            string strSql = "";
            // Two updates in one batch append FilePath to VendorFileName: one on every document
            // row with the code, and one on the current vendor's own submission. They run without
            // a transaction. ISNULL lets the first append start from an empty string. FilePath
            // must bring its own separator, because nothing is inserted between entries.
            strSql = @"update LANTAVIABidDoc set VendorFileName=isnull(VendorFileName,'')+@FilePath
                                   where BidCode=@BidCode ";
            strSql += @"update LANTAVIABidInfo set VendorFileName=isnull(VendorFileName,'')+@FilePath
                                   where BidCode=@BidCode and SupplierCode=@SupplierCode";
            string ConnStr = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
            using (SqlConnection conn = new SqlConnection(ConnStr))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(strSql, conn))
                {
                    cmd.Parameters.AddRange(new SqlParameter[] {
                        new SqlParameter("@FilePath", FilePath ?? ""),
                        new SqlParameter("@BidCode", BidCode ?? ""),
                        new SqlParameter("@SupplierCode", VenCode ?? "") });
                    // ExecuteNonQuery returns the rows affected by both updates together, so one
                    // document row and one submission row give 2.
                    return cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// 采购附件
        /// </summary>
        /// <returns></returns>
        public DataTable GetCGFile(string BidCode, string WorkPoint)
        {
            DataTable dt = new DataTable();
            // The method reads Filename from ICSBIdDoc, a different table from the LANTAVIABidDoc
            // that the other methods use. It returns every matching row for the code and work
            // point.
            string sql = "SELECT Filename FROM ICSBIdDoc WHERE BIdCode=@BidCode and WorkPoint=@WorkPoint";
            dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@BidCode", BidCode ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? "") });
            return dt;
        }
        /// <summary>
        /// 供应商上传附件
        /// </summary>
        /// <returns></returns>
        public DataTable GetVenDorFile(string BidCode, string WorkPoint)
        {
            DataTable dt = new DataTable();
            // The method reads VendorFileName from ICSBIdDoc. UpLoadFile appends to LANTAVIABidDoc
            // and LANTAVIABidInfo, so this query does not read those columns.
            string sql = "SELECT VendorFileName FROM ICSBIdDoc WHERE BIdCode=@BidCode and WorkPoint=@WorkPoint";
            dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@BidCode", BidCode ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? "") });
            return dt;
        }
        /// <summary>
        /// 供应商上传附件
        /// </summary>
        /// <returns></returns>
        public DataTable GetVenDorFileTB(string BidCode, string WorkPoint)
        {
            // The current operator's vendor code limits the result to that supplier's own
            // submission, so only its uploaded file list is returned.
            var SupplierCode = OperatorProvider.Provider.GetCurrent().VenCode;
            DataTable dt = new DataTable();
            string sql = "SELECT VendorFileName FROM LANTAVIABidInfo WHERE BIdCode=@BidCode and WorkPoint=@WorkPoint and SupplierCode=@SupplierCode";
            dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@BidCode", BidCode ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? ""), new SqlParameter("@SupplierCode", SupplierCode ?? "") });
            return dt;
        }
    }
}
