/*
 * Serves the supplier side of a bidding workflow on SQL Server. It runs paged grid queries over
 * bid documents, items and quotations, saves quotes and award choices with audit logs, changes
 * document status, and keeps vendor file references. It also hands award results to an OA approval
 * system over REST. The current operator from OperatorProvider supplies the user code, name, role
 * and location that drive both row filtering and the audit columns. The Save methods each open
 * their own connection and transaction and roll back on any error. The OA hand-off must request a
 * token, upload files and then start the process, in that order, because each later call carries
 * the token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlviZo.Domain._04_Service;
using AlviZo.Application.SPSM;
using AlviZo.Code;
using AlviZo.Data;
using AlviZo.Data.Extensions;
using System.Data;
using System.Data.SqlClient;
using AlviZo.Repository;
using AlviZo.Domain._03_Entity.SRM;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using AlviZo.Domain._03_Entity.System;
using SM.Business;
using System.Web;
using ICSoft.SendMail;
using System.Net;
using System.IO;
using System.Configuration;
using System.Linq.Expressions;

namespace AlviZo.Application.ALLARIX
{
    /// <summary>
    /// Inherits RepositoryFactory&lt;LANTAVIAVendor&gt; to reach Repository().FindTablePageBySql
    /// for the paged grid queries. The class keeps no fields, so every method works only from its
    /// arguments, the current operator and the database. Calls do not depend on each other, except
    /// that SaveFormTiJiaoZB calls SaveFormZB first.
    /// </summary>
    public class PNBicDoc_SellerApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// 将决标结果连同附件提交到OA系统审批
        /// </summary>
        /// <returns></returns>
        public string SellerSubmitOARejict(string BidCode,string WorkPoint)
        {
            // retMeg stays empty on success, so callers read an empty return as success and any
            // other text as the reason for failure. A failed token call is different: httpGet
            // throws before the try block starts, so that error reaches the caller as an exception
            // rather than as returned text.
            string retMeg = "";
            //定义返回信息
            string venCode = OperatorProvider.Provider.GetCurrent().UserCode;
            //供应商编码
            string result = "";
            //获取OA系统Token
            string url = ConfigurationManager.ConnectionStrings["OAURL"].ConnectionString + "seeyon/rest/token/" + "REST_USER" + "/" + "REST_PASSWORD" + "?loginName=" + venCode;
            // The token URL is the OAURL connection-string value plus the REST token path, with
            // the current user's code as loginName, so the OA session acts for that supplier user.
            // httpGet returns the raw JSON body or throws on any status other than 200.
            string returns = httpGet(url);
            try
            {
                string Pre = "HH-SRM"+WorkPoint;//流程单号前缀
                // The flow number is requested before anything is sent. GetSerialCode asks the
                // stored procedure for a three-digit serial under the prefix built from WorkPoint;
                // for example, WorkPoint 01 gives the prefix HH-SRM01. The result becomes the 编号
                // field of the main form.
                string linkCode = GetSerialCode(WorkPoint, "LANTAVIABidDoc", "code", Pre, 3);//获取流程单号

                //对获取的token进行解析
                JObject json = (JObject)JsonConvert.DeserializeObject(returns);
                // The token reply carries the token in id and the bound OA user in bindingUser.
                // The user's id, departmentId and postId later fill the applicant, department and
                // post fields. A missing key makes the JObject indexer return null, ToString then
                // throws, and the catch turns that into the returned message.
                string aaa = json["id"].ToString();
                // bindingUser is turned back into text and parsed again as its own object. This
                // works whether the field arrives as a nested JSON object or as a string holding
                // JSON. Anything that is not an object makes the cast to JObject throw.
                JObject bin = (JObject)JsonConvert.DeserializeObject(json["bindingUser"].ToString());
                string username = bin["id"].ToString();
                string bumen = bin["departmentId"].ToString();
                string gangwei = bin["postId"].ToString();
                // Only a blank token selects the 获取Token失败 message. Any non-blank token, even a
                // rejected one, goes on to the uploads and fails there through the catch.
                if (!string.IsNullOrWhiteSpace(aaa))
                {
                    //初始化OA请求的实体
                    LANTAVIABicDocSellerOA.thirdAttachments third = new LANTAVIABicDocSellerOA.thirdAttachments();
                    List<LANTAVIABicDocSellerOA.thirdAttachments> thirdList = new List<LANTAVIABicDocSellerOA.thirdAttachments>();
                    LANTAVIABicDocSellerOA.datadetail data = new LANTAVIABicDocSellerOA.datadetail();
                    LANTAVIABicDocSellerOA.datass datas = new LANTAVIABicDocSellerOA.datass();
                    //对附件容器进行初始化
                    string sqlFileName = "SELECT FileName FROM LANTAVIABidDoc Where BidCode=@BidCode and WorkPoint=@WorkPoint";
                    // The bid document row for this BidCode and WorkPoint holds the buyer's
                    // attachment names in FileName as one semicolon-separated string. If no row
                    // matches, Rows[0] throws and the method returns the exception text.
                    DataTable FileDt = SqlHelper.GetDataTableBySql(sqlFileName, new SqlParameter[] { new SqlParameter("@BidCode", BidCode), new SqlParameter("@WorkPoint", WorkPoint) });
                    string FileNameList = FileDt.Rows[0]["FileName"].ToString().TrimEnd(';');
                    // TrimEnd drops trailing separators before the split, so "a.pdf;b.docx;"
                    // yields two names, not a trailing empty one. Empty names between two adjacent
                    // semicolons still come through the split.
                    string[] SplitFileName = FileNameList.Split(';');//截取文件所有的名字便于上传
                    int fileIDInt = 0;//设置附件编号
                    Random rm = new Random();
                    // One random non-negative number is shared by every uploaded attachment as its
                    // subReference. The same number is written to the main form's 附件 field, which
                    // ties the attachment list to the form. It is drawn even when there are no
                    // files.
                    fileIDInt = rm.Next();//随机生成附件编号
                    int sorting = 1;
                    string fileUrlString = "";
                    // With a blank FileName nothing is uploaded and no attachment entries are
                    // added. The 附件 field still carries the random number.
                    if (!string.IsNullOrWhiteSpace(FileNameList))
                    {
                        foreach (string FName in SplitFileName)//开始通过文件名遍历文件列表
                        {
                            // Each file is expected under File\ZTBFile\{BidCode}\ below the web
                            // application root. MapPath needs HttpContext.Current, so this method
                            // only works while serving a web request. A file that is not on disk
                            // makes the FileStream inside UploadLog throw, and the whole
                            // submission returns that message.
                            string GetPath = HttpContext.Current.Server.MapPath("~\\File\\ZTBFile\\" + BidCode + "\\" + FName.ToString());//将文件地址进行转换
                            string OAimgUploadURL = ConfigurationManager.ConnectionStrings["OAURL"].ConnectionString + "seeyon/rest/attachment" + "?token=" + aaa;
                            // Each file is posted on its own as multipart form data, with the
                            // token in the query string. The reply is parsed for its atts array to
                            // get the server-side fileUrl that the form will reference.
                            string OAimgUploadMeg = UploadLog(GetPath, OAimgUploadURL);
                            JObject OAimgUploadMegInfo = (JObject)JsonConvert.DeserializeObject(OAimgUploadMeg);
                            JArray MegInfo = (JArray)JsonConvert.DeserializeObject(OAimgUploadMegInfo["atts"].ToString());
                            // Only the last element of atts is kept. If a reply has an empty atts
                            // array, fileUrlString keeps the previous file's URL, or stays an
                            // empty string for the first file.
                            foreach (var cc in MegInfo)
                            {
                                JObject aa = (JObject)cc;
                                fileUrlString = aa["fileUrl"].ToString();

                            }
                            // A fresh entry is created for each file. sort counts from 1 in file
                            // order, so three files become sort 1, 2 and 3, all with the same
                            // subReference.
                            third = new LANTAVIABicDocSellerOA.thirdAttachments();
                            third.subReference = fileIDInt;
                            third.fileUrl = fileUrlString;
                            third.sort = sorting;

                            thirdList.Add(third);
                            sorting++;
                        }
                        // The entries are added once after the loop, so the request lists
                        // attachments in upload order.
                        datas.thirdAttachments.AddRange(thirdList);
                    }
                    //实例化入参实体对象the instance parameter 
                    LANTAVIABicDocSellerOA Parameter = new LANTAVIABicDocSellerOA();
                    // appName, templateCode and draft together choose the OA application, the form
                    // template the process starts from, and whether it starts directly rather than
                    // as a draft.
                    Parameter.appName = "collaboration";//工作区分

                    List<LANTAVIABicDocSellerOA.attachments> attachmentsList = new List<LANTAVIABicDocSellerOA.attachments>();
                    LANTAVIABicDocSellerOA.attachments attachments = new LANTAVIABicDocSellerOA.attachments();
                    attachments.ID = "";
                    attachmentsList.Add(attachments);
                    data.templateCode = "SRM02";//表单id
                    data.draft = "0";//是否为草稿,0为发起,1为草稿
                    data.relateDoc = "";
                    data.subject = "";
                    // First detail query returns one row per vendor that submitted (IsSub = 1) and
                    // quoted items (IsCast = 1), with CastPrice summed over those items. ISDID
                    // shows the won flag only once the document is in the awarded status '已决标';
                    // otherwise it is empty. Because IsDid is a grouping column, a vendor that won
                    // some items and lost others appears on two rows. @WorkPoint is one value, so
                    // the IN list matches exactly one work point.
                    result = "SELECT c.cvencode,c.cVenName,c.cVenRegCode,'ERP' as Source,SUM(b.CastPrice) as CastPrice,\r\n                           (CASE d.BidStatus WHEN '已决标' THEN (CASE b.IsDid WHEN '1' THEN '1' WHEN '0' THEN '0' ELSE '' END) ELSE '' END) AS ISDID\r\n                            FROM LANTAVIABidInfo a\r\n                           LEFT JOIN LANTAVIABidInfoDetail b ON a.ID = b.InfoID and a.WorkPoint=b.WorkPoint\r\n                           LEFT JOIN  LANTAVIAVendor c ON a.SupplierCode = c.cvencode and b.WorkPoint=c.WorkPoint\r\n                           LEFT JOIN LANTAVIABidDoc d ON d.BidCode = a.BidCode and c.WorkPoint=d.WorkPoint\r\n                           WHERE a.BidCode=@BidCode\r\n                           AND b.IsCast = 1 \r\n                           AND a.IsSub = 1\r\n                           AND a.WorkPoint in (@WorkPoint)\r\n                       GROUP BY c.cvencode,c.cVenName,c.cVenRegCode,d.BidStatus,b.IsDid";

                    DataTable QaoOtherDetail = SqlHelper.GetDataTableBySql(result, new SqlParameter[] { new SqlParameter("@BidCode", BidCode), new SqlParameter("@WorkPoint", WorkPoint) });
                    for (int i = 0; i < QaoOtherDetail.Rows.Count; i++)
                    {
                        LANTAVIABicDocSellerOA.formson_0033 formson_0033 = new LANTAVIABicDocSellerOA.formson_0033();
                        formson_0033.邀标供应商编码 = QaoOtherDetail.Rows[i]["cvencode"].ToString();
                        formson_0033.邀标供应商税号 = QaoOtherDetail.Rows[i]["cVenRegCode"].ToString();
                        formson_0033.邀标供应商名称 = QaoOtherDetail.Rows[i]["cVenName"].ToString();
                        formson_0033.邀标供应商备注 = "";
                        // An empty ISDID (not yet awarded) becomes 0. Otherwise the '1' or '0'
                        // text is converted, so the OA field is always an integer.
                        formson_0033.是否中标 =(QaoOtherDetail.Rows[i]["ISDID"].ToString()=="")? 0: Convert.ToInt32(QaoOtherDetail.Rows[i]["ISDID"].ToString());
                        // CastPrice goes through ToString before conversion. A NULL sum therefore
                        // becomes an empty string, Convert.ToDecimal throws, and the whole
                        // submission ends with that message.
                        formson_0033.中标报价 = Convert.ToDecimal(QaoOtherDetail.Rows[i]["CastPrice"].ToString());
                        datas.formson_0033.Add(formson_0033);
                    }
                    // Second detail query returns one row per bid item, priced from the latest
                    // quote per item and user (greatest MTIME). It keeps only rows where the
                    // vendor's name equals ZBVendorCode, the award choice written by SaveFormZB.
                    // The WHERE test on e and d turns those LEFT JOINs into required matches, so
                    // items with no chosen vendor are left out of the OA form.
                    result = "SELECT distinct a.InvCode,b.INVNAME,b.INVSTD,b.INVUOM,a.Quantity,a.DeliveryTime,a.Remark,isnull(d.CastPrice,0) as CastPrice \r\n                           FROM LANTAVIABidDocBD a \r\n                           LEFT JOIN LANTAVIABidDoc j on a.BidCode=j.BidCode\r\n                           LEFT JOIN ICSINVENTORY b ON a.InvCode=b.InvCode\r\n                           LEFT JOIN LANTAVIABidInfo c ON c.BidCode = a.BidCode\r\n                            LEFT JOIN (\r\n                            SELECT X.* FROM LANTAVIABidInfoDetail X\r\n                            inner JOIN (\r\n                            SELECT MAX(a.MTIME) AS Mtime ,a.BDID,a.MUSERName FROM LANTAVIABidInfoDetail a \r\n                            --WHERE a.BDID='6e17547d-0e77-4bed-b4bf-d1fe9ed75470'\r\n                            GROUP BY a.BDID,a.MUSERName\r\n                            ) Y \r\n                            ON X.Mtime=Y.Mtime AND X.BDID=Y.BDID  AND X.MUSERName=Y.MUSERName) d ON d.InfoID = c.ID AND d.BDID = a.ID and c.WorkPoint=d.WorkPoint\r\n                           LEFT JOIN LANTAVIAVendor e ON e.VenCode = c.SupplierCode\r\n                           LEFT JOIN Sys_SRM_User f ON f.F_VenCode = e.VenCode \r\n                                WHERE a.BidCode=@BidCode and a.WorkPoint=@WorkPoint AND e.cVenName=d.ZBVendorCode";
                    DataTable QaoOtherDetail2 = SqlHelper.GetDataTableBySql(result, new SqlParameter[] { new SqlParameter("@BidCode", BidCode), new SqlParameter("@WorkPoint", WorkPoint) });
                    for (int i = 0; i < QaoOtherDetail2.Rows.Count; i++)
                    {
                        LANTAVIABicDocSellerOA.formson_0032 formson_0032 = new LANTAVIABicDocSellerOA.formson_0032();
                        formson_0032.物料编码 = QaoOtherDetail2.Rows[i]["InvCode"].ToString();
                        formson_0032.物料名称 = QaoOtherDetail2.Rows[i]["INVNAME"].ToString();
                        formson_0032.规格型号 = QaoOtherDetail2.Rows[i]["INVSTD"].ToString();
                        formson_0032.物料单位 = QaoOtherDetail2.Rows[i]["INVUOM"].ToString();
                        formson_0032.采购数量 = Convert.ToDecimal(QaoOtherDetail2.Rows[i]["Quantity"].ToString());
                        // DeliveryTime is required. Convert.ToDateTime on a database NULL throws
                        // InvalidCastException, which aborts the submission. A present value is
                        // sent as text in yyyy-MM-dd HH:mm:ss.fff form.
                        formson_0032.交期 = Convert.ToDateTime(QaoOtherDetail2.Rows[i]["DeliveryTime"]).ToString("yyyy-MM-dd HH:mm:ss.fff");
                        formson_0032.备注 = QaoOtherDetail2.Rows[i]["Remark"].ToString();
                        // The winning price is passed as column text rather than as a number.
                        // isnull in the query makes it 0 when no quote row matched.
                        formson_0032.中标供应商报价 = QaoOtherDetail2.Rows[i]["CastPrice"].ToString();
                        datas.formson_0032.Add(formson_0032);
                    }
                        //结束对从表的赋值
                        result = "SELECT BidCode,BidName,StarTime,EndTime,b.ID,a.Remark FROM dbo.LANTAVIABidDoc a\r\n                                LEFT JOIN ICSOAEnum b ON a.WorkPoint=b.WorkPoint\r\n                                WHERE a.BidCode=@BidCode and a.WorkPoint=@WorkPoint";
                        // Header query reads the bid document plus an ICSOAEnum row joined only on
                        // WorkPoint. That row's ID fills both 公司 and 招标公司. When a work point has
                        // several enum rows, only the first row returned is used; with none,
                        // Rows[0] throws.
                        DataTable QaoOther = SqlHelper.GetDataTableBySql(result, new SqlParameter[] { new SqlParameter("@BidCode", BidCode), new SqlParameter("@WorkPoint", WorkPoint) });
                    //开始对主表赋值
                    LANTAVIABicDocSellerOA.formmain_0031 formmain_0031 = new LANTAVIABicDocSellerOA.formmain_0031();

                        // The form date is the server's current date. The applicant, department
                        // and post come from the OA user bound to the token, not from the SRM
                        // database.
                        formmain_0031.日期 = DateTime.Now.ToString("yyyy-MM-dd");
                        formmain_0031.公司 = QaoOther.Rows[0]["ID"].ToString();
                        formmain_0031.编号 = linkCode;
                        formmain_0031.姓名 = username;
                        formmain_0031.部门 = bumen;
                        formmain_0031.岗位 = gangwei;
                        formmain_0031.招标编号 = QaoOther.Rows[0]["BidCode"].ToString();
                        formmain_0031.标案名称 = QaoOther.Rows[0]["BidName"].ToString();
                        formmain_0031.招标公司 = QaoOther.Rows[0]["ID"].ToString();
                        formmain_0031.招标负责人 = username;
                        // Start and end times are required in the same way as DeliveryTime: a NULL
                        // value throws during conversion.
                        formmain_0031.招标开始时间 = Convert.ToDateTime(QaoOther.Rows[0]["StarTime"]).ToString("yyyy-MM-dd HH:mm:ss.fff");
                        formmain_0031.招标结束时间 = Convert.ToDateTime(QaoOther.Rows[0]["EndTime"]).ToString("yyyy-MM-dd HH:mm:ss.fff");
                        formmain_0031.是否缴纳保证金 = "";
                        formmain_0031.保证金额 = "";
                        formmain_0031.备注说明 = QaoOther.Rows[0]["Remark"].ToString();
                        // This is the same random number stored in every attachment's
                        // subReference, so the OA form and its uploaded files refer to one group.
                        formmain_0031.附件 = fileIDInt;
                        datas.formmain_0031 = formmain_0031;
                        //结束主表对象赋值
                    data.data = datas;
                    Parameter.data = data;
                    //实例化入参实体对象结束
                    string pp = JsonConvert.SerializeObject(Parameter);
                    string request = ConfigurationManager.ConnectionStrings["OAURL"].ConnectionString + "seeyon/rest/bpm/process/start" + "?token=" + aaa;
                    // HttpPost turns a WebException into a plain Exception with the same message,
                    // and the outer catch returns that message as text. A reply that is not a JSON
                    // object, or that has no code, also ends up in the catch.
                    string b = HttpPost(request, pp);
                    JObject c = (JObject)JsonConvert.DeserializeObject(b);
                    string CodeString = c["code"].ToString();
                    // A code of "0" counts as success, and only then is the document marked
                    // 'OA审核中'. The update filters by BidCode alone, so documents with that code in
                    // every work point change status. Any other code leaves the status untouched
                    // and returns a failure message.
                    if (CodeString == "0")
                    {
                        result = "Update LANTAVIABidDoc set  BidOAStatus='OA审核中' Where BidCode=@BidCode";
                        SqlHelper.CmdExecuteNonQueryLi(result, new SqlParameter[] { new SqlParameter("@BidCode", BidCode) });
                    }
                    else
                    {
                        retMeg = "OA上传OA失败！";
                    }
                }
                else
                {
                    retMeg = "获取Token失败";
                }
            }
            catch (Exception ex)
            {
                retMeg = ex.Message;
            }
            return retMeg;
        }

        /// <summary>
        /// 传入数据库名称，传入表名称不需要带后缀，字符串格式为sid，传入前缀例"序号编码"以-分割为准，传入编号长度
        /// 例如存入供应商编码（获取字符串CSSV001）
        /// </summary>
        /// <param name="tbName"></param>
        /// <param name="colName"></param>
        /// <param name="Pre"></param>
        /// <param name="numLen"></param>
        /// <returns></returns>
        public string GetSerialCode(string workPointCode, string tbName, string colName, string Pre, int numLen)
        {
            // Runs the stored procedure Addins_GetSerialCode with the work point, table, column,
            // prefix and digit count. Null strings are sent as DBNull, so the procedure receives
            // SQL NULL rather than a parameter with no value.
            string strSql = "EXEC Addins_GetSerialCode @WorkPointCode,@TbName,@ColName,@Pre,@NumLen";
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] {
                new SqlParameter("@WorkPointCode", (object)workPointCode ?? DBNull.Value),
                new SqlParameter("@TbName", (object)tbName ?? DBNull.Value),
                new SqlParameter("@ColName", (object)colName ?? DBNull.Value),
                new SqlParameter("@Pre", (object)Pre ?? DBNull.Value),
                new SqlParameter("@NumLen", numLen) });
            // The code is the first column of the first row. An empty result set throws
            // IndexOutOfRangeException, and a NULL value comes back as an empty string.
            return dt.Rows[0][0].ToString();
        }

        /// <summary>  
        /// 发送post请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        public static string HttpPost(string url, string body)
        {
            // Sends body as UTF-8 JSON and returns the whole response body as text. Only
            // WebException is caught; it is rethrown as a plain Exception carrying just the
            // message, so callers cannot read the HTTP status or error body. Other exceptions pass
            // through unchanged.
            try
            {
                Encoding encoding = Encoding.UTF8;
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";
                req.Accept = "application/json, text/javascript, */*";
                req.ContentType = "application/json; charset=utf-8";
                byte[] data = encoding.GetBytes(body);
                req.ContentLength = data.Length;
                // ContentLength must be the byte count, not the character count. A body containing
                // 姓名 has two characters but six UTF-8 bytes. A mismatch makes HttpWebRequest
                // reject the write or leaves the request incomplete.
                req.GetRequestStream().Write(data, 0, data.Length);
                // Get the response.
                HttpWebResponse res = (HttpWebResponse)req.GetResponse();
                // GetResponse throws WebException for 4xx and 5xx statuses, so reaching this line
                // means a success status. The reader decodes the body as UTF-8 whatever charset
                // the server declares.
                using (StreamReader sr = new StreamReader(res.GetResponseStream(), encoding))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                throw new Exception(ex.Message);
            }
        }//对指定URL进行POST请求

        /// <summary>
        /// 发送get请求
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private static string httpGet(string url)
        {
            // Request
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            // The request goes out with an empty header collection and no User-Agent, so only the
            // headers HttpWebRequest adds itself are sent.
            WebHeaderCollection webheadlist = new WebHeaderCollection();
            req.UserAgent = null;
            req.Headers = webheadlist;
            req.Method = "GET";

            // Response
            HttpWebResponse res = (HttpWebResponse)req.GetResponse();
            // GetResponse already throws WebException for error statuses, so this check only
            // separates 200 from other non-error codes such as 204. Those codes reach the else
            // branch and throw "no data response". Both outcomes are also written to the console.
            Int32 statusCode = (Int32)res.StatusCode;
            Console.WriteLine("返回码为 {0}", statusCode);

            if (statusCode == 200)
            {
                // The body is read as UTF-8, and both reader and stream are closed before the text
                // is returned.
                Stream streamReceive = res.GetResponseStream();
                StreamReader streamReader = new StreamReader(streamReceive, Encoding.GetEncoding("utf-8"));
                string returns = streamReader.ReadToEnd();
                streamReader.Close();
                streamReceive.Close();
                return returns;
            }
            else
            {
                Console.WriteLine("未返回数据 {0}", statusCode);
                throw new Exception("no data response");
            }

        }//对指定URL进行GET请求

        /// <summary>
        /// Posts one file as hand-built multipart/form-data and returns the raw response text. The
        /// body is a leading CRLF, the boundary line, part headers for a field named file, a blank
        /// line, the file bytes, then the closing boundary and CRLF. The whole file is read into
        /// memory first. Nothing is caught, so a missing file or an HTTP error status throws to the
        /// caller.
        /// </summary>
        public static string UploadLog(string file, string fileippath)
        {
            var url = fileippath;
            var http = WebRequest.Create(url) as HttpWebRequest;
            http.AllowAutoRedirect = true;
            http.Method = "POST";
            // The boundary is the current tick count in hexadecimal; ticks of 255 would give FF.
            // The same value appears in the Content-Type header and in both delimiter lines, and
            // it must not occur inside the file content.
            var flag = (System.DateTime.Now.Ticks).ToString("X");
            http.ContentType = "multipart/form-data;charset=utf-8;boundary=" + flag;
            var enddata = Encoding.UTF8.GetBytes("\r\n--" + flag + "--\r\n");
            byte[] endline = Encoding.UTF8.GetBytes("\r\n--" + flag + "\r\n");
            // The file name sent to the server is the text after the last backslash. A path with
            // no backslash gives index -1, and Substring(0) keeps the whole string.
            int index = file.LastIndexOf("\\");
            string fileName = file.Substring(index + 1);
            var stringBuilder = new StringBuilder($"Content-Disposition:form-data;name=\"file\";filename=\"{fileName}\"\r\nContent-Type:application/octet-stream\r\n\r\n");
            var a222 = Encoding.UTF8.GetBytes(stringBuilder.ToString());
            var fileStream = new System.IO.FileStream(file, System.IO.FileMode.Open,
                            System.IO.FileAccess.Read);
            var bytes = new byte[fileStream.Length];
            fileStream.Read(bytes, 0, bytes.Length);
            fileStream.Close();
            // The writes must follow this order for the server to find the part: opening
            // delimiter, part headers, content, closing delimiter. Closing the request stream
            // completes the body before the response is requested.
            System.IO.Stream pReadStream = http.GetRequestStream();
            pReadStream.Write(endline, 0, endline.Length);
            pReadStream.Write(a222, 0, a222.Length);
            pReadStream.Write(bytes, 0, bytes.Length);
            pReadStream.Write(enddata, 0, enddata.Length);
            pReadStream.Close();

            // The response is decoded as UTF-8 and returned without checking its status. Error
            // statuses have already thrown WebException from GetResponse.
            var responds = http.GetResponse() as HttpWebResponse;
            var pReader = responds.GetResponseStream();
            var readerStream = new StreamReader(pReader, Encoding.UTF8);
            string res = readerStream.ReadToEnd();
            return res;
        }//上传文件方法于传递到OA系统

        /// <summary>
        /// 获取所有的询比价信息
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {
            // queryJson is a JSON object whose BidCode, TimeFrom, TimeTo and BidStatus keys each
            // add a filter when non-blank. All four keys must be present: a missing key gives a
            // null token, and ToString on it throws.
            JObject queryJObj = queryJson.ToJObject();
            List<System.Data.Common.DbParameter> ParameterList = new List<System.Data.Common.DbParameter>();
            // Base query joins bid documents to each vendor's bid info, the vendor and the
            // purchaser account. It returns one row per document and vendor, with
            // submitted/not-submitted text and a lock flag. Documents with Status '0', and those
            // in the closed or saved states, are never listed.
            string strSql = @"SELECT DISTINCT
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
	                        a.WorkPoint,
                            a.BidType
                            FROM LANTAVIABidDoc a
                            LEFT JOIN	LANTAVIABidInfo b ON b.BidCode=a.BidCode and a.WorkPoint=b.WorkPoint
                            LEFT JOIN Sys_SRM_User c ON a.BidUser=c.F_Account and b.WorkPoint=c.F_Location
                            LEFT JOIN LANTAVIAVendor d ON b.SupplierCode=d.VenCode and c.F_Location=d.WorkPoint
                            WHERE 1=1 and a.Status<>'0' AND a.BidStatus<>'已关闭' AND a.BidStatus<>'已保存'";
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryJObj["BidCode"].ToString()))
                {
                    // The code filter is a contains match on the bid info's BidCode: SQL wraps the
                    // parameter in %, so "B01" matches any code containing B01. Any % or _ the
                    // user types still acts as a wildcard.
                    strSql += " and b.BidCode like '%' + @BidCode + '%' ";
                    ParameterList.Add(new SqlParameter("@BidCode", queryJObj["BidCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryJObj["TimeFrom"].ToString()))
                {
                    strSql += " and a.StarTime >= @TimeFrom ";
                    ParameterList.Add(new SqlParameter("@TimeFrom", queryJObj["TimeFrom"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryJObj["TimeTo"].ToString()))
                {
                    strSql += " and a.EndTime <= @TimeTo ";
                    ParameterList.Add(new SqlParameter("@TimeTo", queryJObj["TimeTo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryJObj["BidStatus"].ToString()))
                {
                    // Here BidStatus is compared with b.IsSub, so the query value must be the
                    // submitted flag (1 or 0). GetGridJsonBid compares status text instead.
                    strSql += "and b.IsSub=@BidStatus";
                    ParameterList.Add(new SqlParameter("@BidStatus", queryJObj["BidStatus"].ToString()));
                }
            }
            // Users whose role code is not exactly admin see only their own work points. Location
            // is inserted into the SQL text as it stands, so it must already be a quoted comma
            // list. Only the trailing comma is trimmed: "'01','02'," becomes "'01','02'".
            if(OperatorProvider.Provider.GetCurrent().RoleEnCode!="admin")
            {
                strSql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            // Vendor roles are matched by a substring of the role code. They are further limited
            // to bid info rows whose SupplierCode belongs to a vendor whose VenName equals the
            // login's UserName in the same work point. Vendor identity is therefore resolved
            // through the display name.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                strSql += " and b.SupplierCode in(SELECT VenCode FROM LANTAVIAVendor where VenName =@UserName AND WorkPoint=a.WorkPoint)";
                ParameterList.Add(new SqlParameter("@UserName", OperatorProvider.Provider.GetCurrent().UserName));
            }
            // Paging is applied by the repository's FindTablePageBySql, with jqgridparam passed by
            // reference.
            return this.Repository().FindTablePageBySql(strSql.ToString(), ParameterList.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// 获取询比价的从表信息
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJson(string queryJson, ref Pagination jqgridparam, string WorkPoint)
        {
            // queryJson carries the bid code itself, not JSON. The WorkPoint list is expanded into
            // one parameter per work point and substituted into the {0} placeholder; @BidCode is
            // added after that.
            List<System.Data.Common.DbParameter> ParameterList = new List<System.Data.Common.DbParameter>();
            string strSql =
                    @"SELECT distinct a.*,b.INVNAME AS InvName,b.INVSTD AS InvStd,b.INVUOM AS Unit,
                           'ERP'as Source FROM LANTAVIABidDocBD a 
                           LEFT JOIN LANTAVIAInventory b ON a.InvCode = b.INVCODE
                           WHERE a.BidCode = @BidCode and a.WorkPoint in ({0})";
            strSql = string.Format(strSql, BuildWorkPointParameters(WorkPoint, ParameterList));
            ParameterList.Add(new SqlParameter("@BidCode", queryJson));
            return this.Repository().FindTablePageBySql(strSql.ToString(), ParameterList.ToArray(), ref jqgridparam);
        }

        private static string BuildWorkPointParameters(string workPoint, List<System.Data.Common.DbParameter> parameters)
        {
            string[] items = (workPoint ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> names = new List<string>();
            for (int i = 0; i < items.Length; i++)
            {
                string name = "@WorkPoint" + i;
                names.Add(name);
                parameters.Add(new SqlParameter(name, items[i].Trim().Trim('\'')));
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// 获取询比价单信息中的物料供应商列
        /// </summary>
        /// <param name="BidCode"></param>
        /// <returns></returns>
        public DataTable SelectColumnName(string BidCode)
        {
            // Returns the distinct vendor names invited to the bid (from LANTAVIABidDocGYS), each
            // as both caption and field name, so a grid can build one column per vendor. These are
            // vendor names, like the pivot column names produced in GetListGridJsonTOZ. The
            // temporary table lives only for this batch and is dropped at its end.
            string result=@"declare @sql varchar(8000)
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
            DataTable dt = SqlHelper.GetDataTableBySql(result, new SqlParameter[] { new SqlParameter("@BidCode", BidCode) });
            return dt;
        }

        /// <summary>
        /// 获取定标列表行数据
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetListGridJsonTOZ(string BidCode, ref Pagination jqgridparam)
        {
            List<System.Data.Common.DbParameter> ParameterList = new List<System.Data.Common.DbParameter>();
            // Builds a price matrix with dynamic SQL. #Temp collects one row per quoted item and
            // vendor. @sql gathers the distinct vendor names, each wrapped by QUOTENAME. The PIVOT
            // turns them into one column per vendor holding MAX(CastPrice). Rows without a BDID or
            // with isCast 0 are dropped, and an empty ZBVendor column is added for the code below
            // to fill. The temp table name and its drop statement are passed to the helper
            // separately.
            string strSql = @" 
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
            ParameterList.Add(new SqlParameter("@BidCode", (object)BidCode ?? DBNull.Value));
            DataTable dtss = SqlHelper.FindTablePageBySql_OtherTempByZTB(strSql.ToString(), " #Temp ", " drop table #Temp", ParameterList.ToArray(), ref jqgridparam);
            //查询并计算最低价
            string Caption = "";
            // Picks the lowest positive price in each row. Every column not in the fixed list
            // counts as a vendor price column; blanks count as 0, and prices of 0 or below are
            // skipped. With A = 12.5, B = 0 and C = 10, B is skipped and C replaces A, so ZBVendor
            // becomes C. On equal prices the earlier column wins because the test is strictly less
            // than. A row with no positive price gets an empty ZBVendor.
            foreach (DataRow dtssSupp in dtss.Rows)
            {
                decimal Cast = decimal.MaxValue;
                Caption = "";
                foreach (DataColumn dtssColRow in dtss.Columns)
                {
                    // Column names are compared case-sensitively, so this skip list must match the
                    // aliases in the SQL above. Any new non-price column added to the query must
                    // also be added here, or it will be parsed as a price.
                    if (dtssColRow.Caption == "InvCode" || dtssColRow.Caption == "ZBVendor" || dtssColRow.Caption == "INVNAME" || dtssColRow.Caption == "BDID" || dtssColRow.Caption == "VendorFileName" || dtssColRow.Caption == "BidCode" || dtssColRow.Caption == "isCast")
                    {

                    }
                    else
                    {
                        if (Convert.ToDecimal(string.IsNullOrWhiteSpace(dtssSupp[dtssColRow.Caption].ToString()) ? 0 : dtssSupp[dtssColRow.Caption]) < Cast && Convert.ToDecimal(string.IsNullOrWhiteSpace(dtssSupp[dtssColRow.Caption].ToString())?0: dtssSupp[dtssColRow.Caption])>0)
                        {
                            // This line is reached only for non-blank values, so converting the
                            // raw cell cannot hit the blank case.
                            Cast = Convert.ToDecimal(dtssSupp[dtssColRow.Caption]);
                            Caption = dtssColRow.Caption;
                        }
                    }
                }
                dtssSupp["ZBVendor"] = Caption;
            }
            return dtss;
        }

        /// <summary>
        /// 获取定标最底层合计
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetListGridJsonTOZSUM(string BidCode, ref Pagination jqgridparam)
        {
            List<System.Data.Common.DbParameter> ParameterList = new List<System.Data.Common.DbParameter>();
            // Same pivot as GetListGridJsonTOZ, extended with Quantity and an IsTou column. FOR
            // XML PATH joins the distinct vendor names that have isCast 0 rows into ",A,B", and
            // STUFF removes the first character to give "A,B". IsTou holds that same text on every
            // row.
            string strSql = @" 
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
            ParameterList.Add(new SqlParameter("@BidCode", (object)BidCode ?? DBNull.Value));
            DataTable dtss = SqlHelper.FindTablePageBySql_OtherTempByZTB(strSql.ToString(), " #Temp ", " drop table #Temp", ParameterList.ToArray(), ref jqgridparam);

            //定义字典集合总价，数据操作判断
            Dictionary<string, decimal> dic = new Dictionary<string, decimal>();
            // Accumulates a total for each vendor column: price times the row's Quantity, summed
            // over all rows, with blank prices counted as 0. For vendor A with prices 2.5 and 4 on
            // rows with quantities 10 and 3, the total is 25 + 12 = 37. A NULL Quantity makes
            // Convert.ToDecimal throw.
            foreach (DataRow dr in dtss.Rows)
            {
                foreach (DataColumn dc in dtss.Columns)
                {
                    // Non-price columns are skipped by name. Every other column becomes a
                    // dictionary key holding that vendor's running total.
                    if (dc.Caption == "InvCode" || dc.Caption == "ZBVendor" || dc.Caption == "INVNAME" || dc.Caption == "BDID" || dc.Caption == "Quantity" || dc.Caption == "IsTou" || dc.Caption == "isCast")
                    {

                    }
                    else if (dic.Keys.Contains(dc.Caption))
                    {
                        dic[dc.Caption] += Convert.ToDecimal(Convert.ToDecimal(string.IsNullOrWhiteSpace(dr[dc.Caption].ToString()) ? 0 : dr[dc.Caption]) * Convert.ToDecimal(dr["Quantity"]));
                    }
                    else
                    {
                        dic.Add(dc.Caption, Convert.ToDecimal(Convert.ToDecimal(string.IsNullOrWhiteSpace(dr[dc.Caption].ToString()) ? 0 : dr[dc.Caption]) * Convert.ToDecimal(dr["Quantity"])));
                    }
                }
            }
            //查询添加定标那一行
            DataRow dataR = dtss.NewRow();
            string casptCaption = "";

            decimal casptPrice = decimal.MaxValue;
            foreach (var item in dic)
            {
                //给新增添加值 详细到那一列
                dataR[item.Key] = item.Value;
                // The vendor with the lowest positive total is chosen. Zero totals, from vendors
                // who quoted nothing, are ignored. If every total is zero, the chosen name stays
                // empty.
                if (Convert.ToDecimal(item.Value) < casptPrice && Convert.ToDecimal(item.Value) > 0)
                {
                    casptPrice = Convert.ToDecimal(item.Value);
                    casptCaption = item.Key;
                }
            }
            // ZBVendor does not come from this query, so adding it here does not clash with an
            // existing column. It is a string column whose DefaultValue is the chosen vendor name.
            DataColumn aa = new DataColumn("ZBVendor", typeof(string));
            aa.DefaultValue = casptCaption;
            dtss.Columns.Add(aa);
            //新增
            dtss.Rows.Add(dataR);
            return dtss;
        }

        /// <summary>
        /// 按邀标单号查询投标信息
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable SearchBidDocBDInfoByBidCodeSeller(string BidCode, string WorkPoint, ref Pagination jqgridparam)
        {
            // The logged-in UserName is the vendor name that decides whose quotes are returned. It
            // is matched through LANTAVIAVendor.VenName and the user's F_VenCode.
            string SupperCode = OperatorProvider.Provider.GetCurrent().UserName;
            List<System.Data.Common.DbParameter> ParameterList = new List<System.Data.Common.DbParameter>();
            // For each item, returns the current vendor's latest quote (greatest MTIME per item
            // and user), an IsCast text that treats a missing quote as yes, and a Ranking. Ranking
            // orders all submitted non-zero quotes per item by CastPrice times Quantity, joined
            // back on equal price: quotes of 8, 10 and 12 give the 10 quote rank 2. When two
            // vendors quote the same price, both ranking rows match and the item appears twice
            // with different ranks.
            string strSql = @"SELECT distinct a.ID,
                            a.BidCode,
                            a.RowNo,
                            a.Quantity,
                            a.DeliveryTime,
                            a.InvCode,
                            b.INVNAME AS InvName
                            ,b.INVSTD AS InvStd,
                            b.InvUnit AS Unit,
                            'ERP'as Source ,
                            case When IsCast=1 Then '是' When IsCast is null Then '是' Else '否' END as IsCast,
                            isnull(d.CastPrice,0) as CastPrice ,
                            c.ID AS IID,isnull(d.ID,'') AS DID,
                            n.RowNum AS Ranking,
                            a.ENTTRIBUTE1,
                            d.ENTTRIBUTE1 AS Remark,
                            a.ItemType,
                            a.Remark as Remarks,
                            isnull(d.CastPrice,0) as CastPriceHidd,
                            c.TBCount,j.FileName,
                            d.WSCastPrice,
                            d.TaxAmount,
                            d.Currency,
                            d.MinPackQuantity,
                            d.MOQ,
                            d.Futures,
                            d.VenFullName,
                            j.MUSERName Purchaser,
                            d.Origin,
                            d.DailyMetalPrices,
                            d.ProcessingFee,
                            d.ExchangeRate,
                            d.Tariff,
                            d.VAT,
                            d.TransportFee,
                            d.TradeMethod,
                            d.VenRemark,
                            a.ManuFacturer,
                            a.ManuFacturerInvCode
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
                           WHERE a.WorkPoint = @WorkPoint  AND c.BidCode=@BidCode AND f.F_VenCode in (SELECT VenCode FROM LANTAVIAVendor where VenName =@UserName) and j.WorkPoint=@WorkPoint";
            // @WorkPoint is one value and is used for both the item and the document. Parameters
            // are bound by name, so the order they are added in does not matter.
            ParameterList.Add(new SqlParameter("@WorkPoint", WorkPoint));
            ParameterList.Add(new SqlParameter("@BidCode", BidCode));
            ParameterList.Add(new SqlParameter("@UserName", SupperCode));
            return this.Repository().FindTablePageBySql(strSql.ToString(), ParameterList.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// 所有的邀请比价信息
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetGridJsonBid(string queryJson, ref Pagination jqgridparam)
        {
            // Lists bid documents themselves, not per-vendor bid info. Unlike GetGridJson, it does
            // not exclude closed or saved documents and filters status by exact match on
            // BidStatus. It joins the purchaser and tender accounts to get display names.
            JObject queryJObj = queryJson.ToJObject();
            List<System.Data.Common.DbParameter> ParameterList = new List<System.Data.Common.DbParameter>();
            string strSql = @"SELECT DISTINCT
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
                if (!string.IsNullOrWhiteSpace(queryJObj["BidCode"].ToString()))
                {
                    strSql += " and a.BidCode like '%' + @BidCode + '%' ";
                    ParameterList.Add(new SqlParameter("@BidCode", queryJObj["BidCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryJObj["TimeFrom"].ToString()))
                {
                    strSql += " and a.StarTime >= @TimeFrom ";
                    ParameterList.Add(new SqlParameter("@TimeFrom", queryJObj["TimeFrom"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryJObj["TimeTo"].ToString()))
                {
                    strSql += " and a.EndTime <= @TimeTo ";
                    ParameterList.Add(new SqlParameter("@TimeTo", queryJObj["TimeTo"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryJObj["BidStatus"].ToString()))
                {
                    strSql += " and a.BidStatus =@BidStatus";
                    ParameterList.Add(new SqlParameter("@BidStatus", queryJObj["BidStatus"].ToString()));
                }
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                strSql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            // For vendor roles the filter uses the vendor joined through the document's Bidder.
            // That vendor's UserName must be a vendor code of a vendor whose VenName equals the
            // login's UserName in the same work point.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                strSql += " and d.UserName in (SELECT VenCode FROM LANTAVIAVendor where VenName =@UserName AND WorkPoint=a.WorkPoint)";
                ParameterList.Add(new SqlParameter("@UserName", OperatorProvider.Provider.GetCurrent().UserName));
            }
            return this.Repository().FindTablePageBySql(strSql.ToString(), ParameterList.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// 获取指定邀请比价的信息
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJsonBid(string queryJson, ref Pagination jqgridparam, string WorkPoint)
        {
            // Each item row is repeated once per vendor invited in LANTAVIABidDocGYS, because the
            // vendor join is on BidCode only: three items and two invited vendors return six rows.
            // queryJson is the bid code.
            List<System.Data.Common.DbParameter> ParameterList = new List<System.Data.Common.DbParameter>();
            string strSql =
                    @"	SELECT a.ID,b.INVCODE, b.INVNAME AS InvName,b.INVStd AS InvStd,b.INVUOM AS Unit,a.Quantity ,a.DeliveryTime,'ERP'as Source,a.ENTTRIBUTE1,d.VenCode,d.VenName cVenName
							FROM LANTAVIABidDocBD a 
                            LEFT JOIN LANTAVIAInventory b ON a.InvCode = b.INVCODE and a.WorkPoint=b.WorkPoint
							left join LANTAVIABidDocGYS c on a.BidCode=c.BidCode and b.WorkPoint=c.WorkPoint
							LEFT JOIN LANTAVIAVendor d on c.SupplierCode=d.VenCode and c.WorkPoint=d.WorkPoint
                            WHERE a.BidCode = @BidCode and a.WorkPoint in ({0})";
            strSql = string.Format(strSql, BuildWorkPointParameters(WorkPoint, ParameterList));
            ParameterList.Add(new SqlParameter("@BidCode", queryJson));
            return this.Repository().FindTablePageBySql(strSql.ToString(), ParameterList.ToArray(), ref jqgridparam);
        }


        /// <summary>
        /// 查询所有的已提交和未提交的 物料名
        /// </summary>
        /// <param name="BidCode"></param>
        /// <returns></returns>
        public DataTable GetECNSubmitPerson(string BidCode)
        {
            // Returns every vendor that has a bid info row for the code, with the vendor name in
            // both columns. The result is not limited to a work point.
            string strSql = @"SELECT distinct b.VenName as cVenName, b.VenName as SupplierCode
                         from  LANTAVIABidInfo a
                           LEFT JOIN LANTAVIAVendor b ON a.SupplierCode = b.VenCode
						  where BidCode=@BidCode";
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@BidCode", BidCode) });
            return dt;
        }

        /// <summary>
        /// 获取投、未投标数
        /// </summary>
        /// <param name="BidCode"></param>
        /// <returns></returns>
        public DataTable GetLANTAVIABidDocInfoSum(string BidCode, string WorkPoint, string Status)
        {
            // The login's UserName is the vendor name used to keep only the current vendor's rows
            // in the final select.
            string StatusLogin = OperatorProvider.Provider.GetCurrent().UserName;
            string strSql = string.Empty;
            // The status text chooses between two batches that share the #TempOO and #TempZZ
            // steps. Only the submitted branch ('已投标') adds the #qusiba ranking, so rn exists only
            // in that branch's result.
            if (Status=="已投标")
            {
                // #TempOO holds one row per item and vendor with the latest quote. YBBCounrt is
                // the count of quoted detail rows (0 when not quoted). RowCounts is the number of
                // such rows for the current vendor. #TempZZ totals Quantity times CastPrice per
                // vendor. #qusiba ranks, by that total and then vendor code, only vendors whose
                // every row has YBBCounrt 1. A vendor that left any item unquoted gets no rank,
                // and the cheapest complete offer gets rn 1.
                strSql = @" 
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
where a.BidCode=@BidCode and c.SupplierCode IN(SELECT VenCode FROM LANTAVIAVendor where VenName =@UserName AND WorkPoint=a.WorkPoint)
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

select distinct oo.SupplierCode ,(select sum(Quantity* AA.CastPrice) FROM #TempOO AA WHERE AA.SupplierCode=OO.SupplierCode) Amount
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


 select distinct * from #TempOO yy left join #qusiba qq on  yy.SupplierCode=qq.SupplierCode WHERE yy.SupplierCode IN (SELECT VenCode FROM LANTAVIAVendor where VenName =@UserName)

drop table #TempOO drop table #TempZZ  drop table #qusiba 
";
            }
            else
            {
                // The other branch builds the same two temporary tables. It returns the current
                // vendor's rows joined to the vendor's total amount, without a rank.
                strSql = @" 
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
where a.BidCode=@BidCode and c.SupplierCode IN (SELECT VenCode FROM LANTAVIAVendor where VenName =@UserName AND WorkPoint=a.WorkPoint)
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

select distinct oo.SupplierCode ,(select sum(Quantity* AA.CastPrice) FROM #TempOO AA WHERE AA.SupplierCode=OO.SupplierCode) Amount
into #TempZZ
 from #TempOO OO

 select distinct * from #TempOO yy left join #TempZZ qq on  yy.SupplierCode=qq.SupplierCode  WHERE yy.SupplierCode IN (SELECT VenCode FROM LANTAVIAVendor where VenName =@UserName)

drop table #TempOO drop table #TempZZ 
";
            }
          
            DataTable dtss = SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@BidCode", BidCode), new SqlParameter("@UserName", StatusLogin) });
            // iss totals YBBCounrt over the returned rows, which is the number of items this
            // vendor quoted: rows with 1, 1 and 0 give 2.
            int iss = 0;
            foreach (DataRow dtssSupp in dtss.Rows)
            {              
                foreach (DataColumn dtssColRow in dtss.Columns)
                {
                    if(dtssColRow.Caption =="YBBCounrt")
                    {
                        iss += Convert.ToInt32(dtssSupp[dtssColRow.Caption]);                     
                    }
                }
            }
            // The count is added as a decimal column whose DefaultValue is the total. An extra
            // row, otherwise empty, is appended after the data rows.
            DataRow dataR = dtss.NewRow();
            DataColumn cc = new DataColumn("YBBCount", typeof(decimal));
            cc.DefaultValue = iss;
            dtss.Columns.Add(cc);
            //新增
            dtss.Rows.Add(dataR);
            return dtss;
        }

        /// <summary>
        /// 保存邀标列表表单提交
        /// </summary>
        /// <param name="details">报价明细数据</param>
        public void SaveForm(LANTAVIABidInfoDetail details)
        {
            // Saves one vendor's quote lines and marks its bid info as submitted.
            // arrayShellFabricDetail holds the lines as a JSON array. All writes go through cmd in
            // one transaction, so a failure anywhere rolls back every line, the bid log row, the
            // submit flag and the log copies. The snapshot for the quote log is read between the
            // writes, so the log rows show the values just saved.
            string strSql = string.Empty;
            bool IsDid = false;
            try
            {
                List<LANTAVIABidInfoDetail> list = JsonConvert.DeserializeObject<List<LANTAVIABidInfoDetail>>(details.arrayShellFabricDetail);

                string MUSER = OperatorProvider.Provider.GetCurrent().UserCode;
                string MUSERName = OperatorProvider.Provider.GetCurrent().UserName;

                string connectionString = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;

                SqlConnection conn = new SqlConnection(connectionString);
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();
                SqlCommand cmd = new SqlCommand();
                cmd.Transaction = tran;
                cmd.Connection = conn;
                try
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        // IsDid is a bool, whose ToString is never empty, so this test always
                        // passes. Every line is therefore written with the IsDid of the outer
                        // details object, not the line's own value.
                        if (!string.IsNullOrEmpty(list[i].IsDid.ToString()))
                            IsDid = details.IsDid;
                        // Upsert keyed by ID. An existing line is updated in place, but the insert
                        // branch generates a new ID with NEWID() instead of using @ID, so a line
                        // sent with an unknown or empty ID becomes a new row. MTIME, MUSER and
                        // MUSERName come from the current operator, and the line's Remarks is
                        // stored as ENTTRIBUTE1.
                        strSql = @"IF NOT EXISTS(SELECT * FROM dbo.LANTAVIABidInfoDetail WHERE ID=@ID)
                                BEGIN
                                INSERT INTO dbo.LANTAVIABidInfoDetail
                                    ( ID,InfoID,BDID,IsCast,CastPrice,IsDid,ENTTRIBUTE1,WorkPoint,MUSER,	
                                     MUSERName,MTIME,WSCastPrice,TaxAmount,Currency,MinPackQuantity,MOQ,
                                     Futures,VenFullName,Purchaser,Origin,DailyMetalPrices,ProcessingFee,
                                     ExchangeRate,Tariff,VAT,TransportFee,TradeMethod,VenRemark)
                            VALUES  ( NEWID(),@InfoID,@BDID,@IsCast,@CastPrice,@IsDid ,@ENTTRIBUTE1 ,@WorkPoint, @MUSER,
                                    @MUSERName,@MTIME,@WSCastPrice,@TaxAmount,@Currency,@MinPackQuantity,@MOQ,
                                     @Futures,@VenFullName,@Purchaser,@Origin,@DailyMetalPrices,@ProcessingFee,
                                     @ExchangeRate,@Tariff,@VAT,@TransportFee,@TradeMethod,@VenRemark)
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.LANTAVIABidInfoDetail SET
                                      InfoID=@InfoID ,
                                      BDID=@BDID ,
                                      IsCast=@IsCast, 
                                      CastPrice=@CastPrice , 
                                      IsDid=@IsDid ,
                                      ENTTRIBUTE1=@ENTTRIBUTE1,
                                      WSCastPrice=@WSCastPrice,
                                      TaxAmount=@TaxAmount,
                                      Currency=@Currency,
                                      MinPackQuantity=@MinPackQuantity,
                                      MOQ=@MOQ,
                                      Futures=@Futures,
                                      VenFullName=@VenFullName,
                                      Purchaser=@Purchaser,
                                      Origin=@Origin,
                                      DailyMetalPrices=@DailyMetalPrices,
                                      ProcessingFee=@ProcessingFee,
                                      ExchangeRate=@ExchangeRate,
                                      Tariff=@Tariff,
                                      VAT=@VAT,
                                      TransportFee=@TransportFee,
                                      TradeMethod=@TradeMethod,
                                      VenRemark=@VenRemark
                                 WHERE ID=@ID
                                END";

                        SqlParameter[] parameterDetail = new SqlParameter[] {
                                               new SqlParameter("@ID",list[i].ID),
                                               new SqlParameter("@InfoID",list[i].InfoID),
                                               new SqlParameter("@BDID",list[i].BDID),
                                               new SqlParameter("@IsCast",list[i].IsCast),
                                               new SqlParameter("@CastPrice",list[i].CastPrice),
                                               new SqlParameter("@IsDid",IsDid),
                                               new SqlParameter("@ENTTRIBUTE1",list[i].Remarks),
                                               new SqlParameter("@WorkPoint",list[i].WorkPoint),
                                               new SqlParameter("@MUSER",MUSER),
                                               new SqlParameter("@MUSERName",MUSERName),
                                               new SqlParameter("@MTIME",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                                                new SqlParameter("@WSCastPrice",list[i].WSCastPrice),
                                                new SqlParameter("@TaxAmount",list[i].TaxAmount),
                                                new SqlParameter("@Currency",list[i].Currency),
                                                new SqlParameter("@MinPackQuantity",list[i].MinPackQuantity),
                                                new SqlParameter("@MOQ",list[i].MOQ),
                                                new SqlParameter("@Futures",list[i].Futures),
                                                new SqlParameter("@VenFullName",list[i].VenFullName),
                                                new SqlParameter("@Purchaser",list[i].Purchaser) ,
                                                new SqlParameter("@Origin",list[i].Origin) ,
                                                new SqlParameter("@DailyMetalPrices",list[i].DailyMetalPrices),
                                                new SqlParameter("@ProcessingFee",list[i].ProcessingFee),
                                                new SqlParameter("@ExchangeRate",list[i].ExchangeRate),
                                                new SqlParameter("@Tariff",list[i].Tariff),
                                                new SqlParameter("@VAT",list[i].VAT),
                                                new SqlParameter("@TransportFee",list[i].TransportFee),
                                                new SqlParameter("@TradeMethod",list[i].TradeMethod),
                                                new SqlParameter("@VenRemark",list[i].VenRemark),
                                                };
                        //执行新增或者修改Detail数据
                        SqlCommandHelper.CmdExecuteNonQuery(strSql, parameterDetail, cmd);
                    }
                    // The bid log entry is written once per save, taking BidCode from the first
                    // line and WorkPoint from the outer object. An empty line array throws here,
                    // and everything rolls back.
                    strSql = @" 
                            INSERT INTO dbo.LANTAVIABidLog
                                    ( ID,	BidCode,	LogType,	LogDes,	LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                            VALUES  ( NEWID(), @BidCode, @LogType , @LogDes ,   getdate() ,  @LogUser , @WorkPoint ,@MUSER , @MUSERName ,  getdate())";

                    SqlParameter[] parameterDetailOt = new SqlParameter[] {
                            new SqlParameter("@BidCode", list[0].BidCode) ,
                            new SqlParameter("@LogType","企业"),
                            new SqlParameter("@LogDes","招标书-变更") ,
                            new SqlParameter("@LogUser",MUSER)   ,
                            new SqlParameter("@WorkPoint",details.WorkPoint),
                            new SqlParameter("@MUSER", MUSER),
                            new SqlParameter("@MUSERName", MUSERName)
                    };
                    SqlCommandHelper.CmdExecuteNonQuery(strSql, parameterDetailOt, cmd);

                    #region 处理Log内容
                    //新增数据后对新增数据进行日志 查找主表数据对象
                    string strLogSql = @"SELECT
	                            a.BDID,
	                            a.IsCast,
	                            a.CastPrice,
                                a.WSCastPrice,
                                a.TaxAmount,
                                a.Currency,
                                a.MinPackQuantity,
                                a.MOQ,
                                a.Futures,
                                a.VenFullName,
                                a.Purchaser,
                                a.Origin,
                                a.DailyMetalPrices,
                                a.ProcessingFee,
                                a.ExchangeRate,
                                a.Tariff,
                                a.VAT,
                                a.TransportFee,
                                a.TradeMethod
                                FROM LANTAVIABidInfoDetail a with (nolock) 
                                LEFT JOIN LANTAVIABidInfo b with (nolock)  ON a.InfoID = b.ID AND a.WorkPoint=b.WorkPoint
                                WHERE b.BidCode = @BidCode AND b.ID = @InfoID AND a.WorkPoint =@WorkPoint";
                    // This read does not go through cmd, so it is outside the transaction. The
                    // NOLOCK hints let it see the lines this transaction has just written instead
                    // of waiting on their locks. It selects every detail line of this bid info in
                    // the work point, not only the lines that were sent.
                    DataTable dtDetailLog = SqlHelper.GetDataTableBySql(strLogSql, new SqlParameter[] { new SqlParameter("@BidCode", list[0].BidCode), new SqlParameter("@InfoID", list[0].InfoID), new SqlParameter("@WorkPoint", list[0].WorkPoint) });

                    //关联查找从表
                    //创建对应业务实体的日志从表实体list
                    List<LANTAVIABidInfoLog> details2 = new List<LANTAVIABidInfoLog>();
                    if (dtDetailLog != null && dtDetailLog.Rows.Count > 0)
                    {
                        // Each column is parsed only when non-empty; otherwise the entity keeps
                        // its default. Bit columns come back as True or False, which bool.Parse
                        // accepts.
                        foreach (DataRow row in dtDetailLog.Rows)
                        {
                            LANTAVIABidInfoLog dEntityLog = new LANTAVIABidInfoLog();
                            dEntityLog.BidCode = list[0].BidCode;
                            dEntityLog.InfoID = list[0].InfoID;
                            dEntityLog.BDID = row["BDID"].ToString();
                            if (!string.IsNullOrEmpty(row["IsCast"].ToString()))
                                dEntityLog.IsCast = bool.Parse(row["IsCast"].ToString());
                            if (!string.IsNullOrEmpty(row["CastPrice"].ToString()))
                                dEntityLog.CastPrice = decimal.Parse(row["CastPrice"].ToString());
                            if (!string.IsNullOrEmpty(row["WSCastPrice"].ToString()))
                                dEntityLog.WSCastPrice = decimal.Parse(row["WSCastPrice"].ToString());
                            if (!string.IsNullOrEmpty(row["TaxAmount"].ToString()))
                                dEntityLog.TaxAmount = int.Parse(row["TaxAmount"].ToString());
                            if (!string.IsNullOrEmpty(row["Currency"].ToString()))
                                dEntityLog.Currency = row["Currency"].ToString();
                            if (!string.IsNullOrEmpty(row["MinPackQuantity"].ToString()))
                                dEntityLog.MinPackQuantity = decimal.Parse(row["MinPackQuantity"].ToString());
                            if (!string.IsNullOrEmpty(row["MOQ"].ToString()))
                                dEntityLog.MOQ = decimal.Parse(row["MOQ"].ToString());
                            if (!string.IsNullOrEmpty(row["Futures"].ToString()))
                                dEntityLog.Futures = row["Futures"].ToString();
                            if (!string.IsNullOrEmpty(row["VenFullName"].ToString()))
                                dEntityLog.VenFullName = row["VenFullName"].ToString();
                            if (!string.IsNullOrEmpty(row["Purchaser"].ToString()))
                                dEntityLog.Purchaser = row["Purchaser"].ToString();
                            if (!string.IsNullOrEmpty(row["Origin"].ToString()))
                                dEntityLog.Origin = row["Origin"].ToString();
                            if (!string.IsNullOrEmpty(row["DailyMetalPrices"].ToString()))
                                dEntityLog.DailyMetalPrices = decimal.Parse(row["DailyMetalPrices"].ToString());
                            if (!string.IsNullOrEmpty(row["ProcessingFee"].ToString()))
                                dEntityLog.ProcessingFee = decimal.Parse(row["ProcessingFee"].ToString());
                            if (!string.IsNullOrEmpty(row["ExchangeRate"].ToString()))
                                dEntityLog.ExchangeRate = decimal.Parse(row["ExchangeRate"].ToString());
                            if (!string.IsNullOrEmpty(row["Tariff"].ToString()))
                                dEntityLog.Tariff = decimal.Parse(row["Tariff"].ToString());
                            if (!string.IsNullOrEmpty(row["VAT"].ToString()))
                                dEntityLog.VAT = decimal.Parse(row["VAT"].ToString());
                            if (!string.IsNullOrEmpty(row["TransportFee"].ToString()))
                                dEntityLog.TransportFee = decimal.Parse(row["TransportFee"].ToString());
                            if (!string.IsNullOrEmpty(row["TradeMethod"].ToString()))
                                dEntityLog.TradeMethod = row["TradeMethod"].ToString();
                            details2.Add(dEntityLog);
                        }
                    }
                    #endregion

                    // Marks the vendor's bid info as submitted, with the current user and time.
                    // The IF EXISTS guard makes a missing or mismatched InfoID and BidCode pair a
                    // silent no-op.
                    strSql = @"IF  EXISTS(SELECT * FROM dbo.LANTAVIABidInfo WHERE ID=@ID and BidCode=@BidCode)
                                BEGIN
	UPDATE dbo.LANTAVIABidInfo SET
                                      IsSub=@IsSub , BidUser=@BidUser ,BidTime=@BidTime
                                 WHERE ID=@ID and BidCode=@BidCode
                                END ";
                    SqlParameter[] Toparameter = new SqlParameter[] {
                        new SqlParameter("@ID",list[0].InfoID),
                        new SqlParameter("@BidCode",list[0].BidCode),
                        new SqlParameter("@IsSub",true),
                        new SqlParameter("@BidUser",MUSER),
                        new SqlParameter("@BidTime",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                    };
                    SqlCommandHelper.CmdExecuteNonQuery(strSql, Toparameter, cmd);


                    // Each snapshot line is upserted into LANTAVIABidInfoLog by the log entity's
                    // ID. New log rows get NEWID(), like the detail rows, and all carry the first
                    // line's WorkPoint.
                    for (int i = 0; i < details2.Count; i++)
                    {
                        //从表执行新增语句先查询是否存在 分为存在更新，不存在则新增
                        strSql = @"IF NOT EXISTS(SELECT * FROM dbo.LANTAVIABidInfoLog WHERE ID=@ID)
                                BEGIN
                                INSERT INTO dbo.LANTAVIABidInfoLog
                                    ( ID,BidCode,InfoID,BDID,IsCast,CastPrice,WorkPoint,MUSER,	
                                     MUSERName,MTIME,WSCastPrice,TaxAmount,Currency,MinPackQuantity,MOQ,
                                     Futures,VenFullName,Purchaser,Origin,DailyMetalPrices,ProcessingFee,
                                     ExchangeRate,Tariff,VAT,TransportFee,TradeMethod)
                            VALUES  ( NEWID(),@BidCode,@InfoID,@BDID,@IsCast,@CastPrice  ,@WorkPoint, @MUSER,
                                    @MUSERName,@MTIME,@WSCastPrice,@TaxAmount,@Currency,@MinPackQuantity,@MOQ,
                                     @Futures,@VenFullName,@Purchaser,@Origin,@DailyMetalPrices,@ProcessingFee,
                                     @ExchangeRate,@Tariff,@VAT,@TransportFee,@TradeMethod)
                                END
                                ELSE
                                BEGIN
                                	  UPDATE dbo.LANTAVIABidInfoLog SET
                                      BidCode=@BidCode,
                                      InfoID=@InfoID ,
                                      BDID=@BDID ,
                                      IsCast=@IsCast, 
                                      CastPrice=@CastPrice,
                                      WSCastPrice=@WSCastPrice,
                                      TaxAmount=@TaxAmount,
                                      Currency=@Currency,
                                      MinPackQuantity=@MinPackQuantity,
                                      MOQ=@MOQ,
                                      Futures=@Futures,
                                      VenFullName=@VenFullName,
                                      Purchaser=@Purchaser,
                                      Origin=@Origin,
                                      DailyMetalPrices=@DailyMetalPrices,
                                      ProcessingFee=@ProcessingFee,
                                      ExchangeRate=@ExchangeRate,
                                      Tariff=@Tariff,
                                      VAT=@VAT,
                                      TransportFee=@TransportFee,
                                      TradeMethod=@TradeMethod
                                 WHERE ID=@ID
                                END";

                        SqlParameter[] parameterDetailLog = new SqlParameter[] {
                                               new SqlParameter("@ID",details2[i].ID),
                                               new SqlParameter("@BidCode",details2[i].BidCode),
                                               new SqlParameter("@InfoID",details2[i].InfoID),
                                               new SqlParameter("@BDID",details2[i].BDID),
                                               new SqlParameter("@IsCast",details2[i].IsCast),
                                               new SqlParameter("@CastPrice",details2[i].CastPrice),
                                               new SqlParameter("@WorkPoint",list[0].WorkPoint),
                                               new SqlParameter("@MUSER",MUSER),
                                               new SqlParameter("@MUSERName",MUSERName),
                                               new SqlParameter("@MTIME",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                                                new SqlParameter("@WSCastPrice",details2[i].WSCastPrice),
                                                new SqlParameter("@TaxAmount",details2[i].TaxAmount),
                                                new SqlParameter("@Currency",details2[i].Currency),
                                                new SqlParameter("@MinPackQuantity",details2[i].MinPackQuantity),
                                                new SqlParameter("@MOQ",details2[i].MOQ),
                                                new SqlParameter("@Futures",details2[i].Futures),
                                                new SqlParameter("@VenFullName",details2[i].VenFullName),
                                                new SqlParameter("@Purchaser",details2[i].Purchaser) ,
                                                new SqlParameter("@Origin",details2[i].Origin) ,
                                                new SqlParameter("@DailyMetalPrices",details2[i].DailyMetalPrices),
                                                new SqlParameter("@ProcessingFee",details2[i].ProcessingFee),
                                                new SqlParameter("@ExchangeRate",details2[i].ExchangeRate),
                                                new SqlParameter("@Tariff",details2[i].Tariff),
                                                new SqlParameter("@VAT",details2[i].VAT),
                                                new SqlParameter("@TransportFee",details2[i].TransportFee),
                                                new SqlParameter("@TradeMethod",details2[i].TradeMethod),
                                                };
                        //执行新增或者修改Detail数据
                        SqlCommandHelper.CmdExecuteNonQuery(strSql, parameterDetailLog, cmd);
                    }
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback undoes every statement run through cmd. The exception is rethrown
                    // with only its message, so the original type and stack trace are lost, and
                    // the outer catch wraps it again.
                    cmd.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // The connection is closed and disposed on both the success and the failure
                    // path.
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 按询单编号查询表头
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable SearchBidDocBDInfoByBidCode(string BidCode, ref Pagination jqgridparam)
        {
            List<System.Data.Common.DbParameter> ParameterList = new List<System.Data.Common.DbParameter>();
            // The operator's Location is formatted into the IN list as raw SQL text after the
            // trailing comma is trimmed. It must therefore already be a quoted comma list, unlike
            // the parameterized lists built by BuildWorkPointParameters.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            string strSql = @"SELECT a.*,b.INVNAME AS InvName,b.INVSTD AS InvStd,b.INVUOM AS Unit,'ERP' as Source FROM LANTAVIABidDocBD a 
                            LEFT JOIN LANTAVIAInventory b ON a.InvCode = b.INVCODE and a.WorkPoint=b.WorkPoint
                            WHERE a.BidCode = @BidCode and a.WorkPoint in ({0})";
            strSql = string.Format(strSql, WorkPoint);
            ParameterList.Add(new SqlParameter("@BidCode", BidCode));
            return this.Repository().FindTablePageBySql(strSql.ToString(), ParameterList.ToArray(), ref jqgridparam);
        }

        /// <summary>
        ///  按询单编号查询供应商信息
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable SearchBidDocGYSInfoByBidCode(string BidCode, ref Pagination jqgridparam)
        {
            List<System.Data.Common.DbParameter> ParameterList = new List<System.Data.Common.DbParameter>();
            // Work points are handled as in SearchBidDocBDInfoByBidCode. Vendor names are joined
            // without a work point condition.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            string strSql = @"SELECT a.*,b.VenName cVenName,'ERP' as  Source FROM LANTAVIABidDocGYS a
                            LEFT JOIN LANTAVIAVendor b on a.SupplierCode=b.VenCode
                            WHERE a.BidCode = @BidCode and a.WorkPoint in ({0})";
            strSql = string.Format(strSql, WorkPoint);
            ParameterList.Add(new SqlParameter("@BidCode", BidCode));
            return this.Repository().FindTablePageBySql(strSql.ToString(), ParameterList.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// 提交数据
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="BidCode"></param>
        /// <param name="TBCount"></param>
        /// <param name="WorkPoint"></param>
        public void SaveFormTiJiao(string keyValue, string BidCode, string TBCount, string WorkPoint)
        {
            // Submits a vendor's bid info without changing any quote lines; keyValue is the
            // LANTAVIABidInfo ID. It snapshots the existing detail lines, marks the info
            // submitted, copies the snapshot into the quote log and writes a submit entry to the
            // bid log. All writes share one transaction.
            string strSql = string.Empty;
            try
            {
                List<LANTAVIABidInfoLog> details = new List<LANTAVIABidInfoLog>();

                string MUSER = OperatorProvider.Provider.GetCurrent().UserCode;
                string MUSERName = OperatorProvider.Provider.GetCurrent().UserName;
                string connectionString = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                var conn = new SqlConnection(connectionString);
                conn.Open();
                var tran = conn.BeginTransaction();
                var cmd = new SqlCommand();
                cmd.Transaction = tran;
                cmd.Connection = conn;
                try
                {
                    string strLogSql = @"SELECT
	                            a.BDID,
	                            a.IsCast,
	                            a.CastPrice
                            FROM LANTAVIABidInfoDetail a
                            LEFT JOIN LANTAVIABidInfo b ON a.InfoID = b.ID AND a.WorkPoint=b.WorkPoint
                            WHERE b.BidCode = @BidCode AND b.ID = @InfoID AND a.WorkPoint =@WorkPoint";
                    // The snapshot is read through SqlHelper, outside the transaction and before
                    // any write, so it holds the lines as stored before this call. Only BDID,
                    // IsCast and CastPrice are copied.
                    DataTable dtDetailLog = SqlHelper.GetDataTableBySql(strLogSql, new SqlParameter[] { new SqlParameter("@BidCode", BidCode), new SqlParameter("@InfoID", keyValue), new SqlParameter("@WorkPoint", WorkPoint) });

                    if (dtDetailLog != null && dtDetailLog.Rows.Count > 0)
                    {
                        foreach (DataRow row in dtDetailLog.Rows)
                        {
                            LANTAVIABidInfoLog dEntityLog = new LANTAVIABidInfoLog();
                            dEntityLog.BidCode = BidCode;
                            dEntityLog.InfoID = keyValue;
                            dEntityLog.BDID = row["BDID"].ToString();
                            if (!string.IsNullOrEmpty(row["IsCast"].ToString()))
                                dEntityLog.IsCast = bool.Parse(row["IsCast"].ToString());
                            if (!string.IsNullOrEmpty(row["CastPrice"].ToString()))
                                dEntityLog.CastPrice = decimal.Parse(row["CastPrice"].ToString());
                            details.Add(dEntityLog);
                        }
                    }


                    // Same submit update as in SaveForm: the current user and time are recorded,
                    // and a non-matching ID and BidCode pair changes nothing.
                    strSql = @"IF  EXISTS(SELECT * FROM dbo.LANTAVIABidInfo WHERE ID=@ID and BidCode=@BidCode)
                                BEGIN
	UPDATE dbo.LANTAVIABidInfo SET
                                      IsSub=@IsSub , BidUser=@BidUser ,BidTime=@BidTime
                                 WHERE ID=@ID and BidCode=@BidCode
                                END ";
                    SqlParameter[] parameter = new SqlParameter[] {
                        new SqlParameter("@ID", keyValue),
                        new SqlParameter("@BidCode",BidCode),
                        new SqlParameter("@IsSub",true),
                        new SqlParameter("@BidUser",MUSER),
                        new SqlParameter("@BidTime",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                    };
                    SqlCommandHelper.CmdExecuteNonQuery(strSql, parameter, cmd);

                    for (int i = 0; i < details.Count; i++)
                    {
                        //从表执行新增语句先查询是否存在 分为存在更新，不存在则新增

                        strSql = @"IF NOT EXISTS(SELECT * FROM dbo.LANTAVIABidInfoLog WHERE ID=@ID)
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

                        SqlParameter[] parameterDetail = new SqlParameter[] {
                                               new SqlParameter("@ID",details[i].ID),
                                               new SqlParameter("@BidCode",details[i].BidCode),
                                               new SqlParameter("@InfoID",details[i].InfoID),
                                               new SqlParameter("@BDID",details[i].BDID),
                                               new SqlParameter("@IsCast",details[i].IsCast),
                                               new SqlParameter("@CastPrice",details[i].CastPrice),
                                               new SqlParameter("@WorkPoint",WorkPoint),
                                               new SqlParameter("@MUSER",MUSER),
                                               new SqlParameter("@MUSERName",MUSERName),
                                               new SqlParameter("@MTIME",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))
                                                };
                        //执行新增或者修改Detail数据
                        SqlCommandHelper.CmdExecuteNonQuery(strSql, parameterDetail, cmd);
                    }
                    // The bid log is written last, inside the same transaction. A failure at any
                    // point before the commit leaves none of these rows behind.
                    strSql = @" 
                            INSERT INTO dbo.LANTAVIABidLog
                                    ( ID,	BidCode,	LogType,	LogDes,	LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                            VALUES  ( NEWID(), @BidCode, @LogType , @LogDes ,   getdate() ,  @LogUser , @WorkPoint ,@MUSER , @MUSERName ,  getdate())";

                    SqlParameter[] parameterDetailOt = new SqlParameter[] {
                            new SqlParameter("@BidCode", BidCode) ,
                            new SqlParameter("@LogType","企业"),
                            new SqlParameter("@LogDes","招标书-提交") ,
                            new SqlParameter("@LogUser",MUSER)   ,
                            new SqlParameter("@WorkPoint",WorkPoint),
                            new SqlParameter("@MUSER", MUSER),
                            new SqlParameter("@MUSERName", MUSERName)
                    };
                    SqlCommandHelper.CmdExecuteNonQuery(strSql, parameterDetailOt, cmd);
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    cmd.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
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
            // Withdraws a submission: resets IsSub to 0 and logs a cancel entry, both in one
            // transaction. The log's WorkPoint is the operator's Location as it stands, trailing
            // comma included.
            string strSql = string.Empty;
            try
            {
                string MUSER = OperatorProvider.Provider.GetCurrent().UserCode;
                string MUSERName = OperatorProvider.Provider.GetCurrent().UserName;
                string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

                string connectionString = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                var conn = new SqlConnection(connectionString);
                conn.Open();
                var tran = conn.BeginTransaction();
                var cmd = new SqlCommand();
                cmd.Transaction = tran;
                cmd.Connection = conn;
                try
                {
                    strSql = @"IF  EXISTS(SELECT * FROM dbo.LANTAVIABidInfo WHERE ID=@ID and BidCode=@BidCode)
                                BEGIN
	                            UPDATE dbo.LANTAVIABidInfo SET
                                IsSub=@IsSub , BidUser=@BidUser ,BidTime=@BidTime
                                 WHERE ID=@ID and BidCode=@BidCode
                                END ";
                    SqlParameter[] parameter = new SqlParameter[] {
                        new SqlParameter("@ID", keyValue),
                        new SqlParameter("@BidCode",BidCode),
                        new SqlParameter("@IsSub","0"),
                        new SqlParameter("@BidUser",null),
                        new SqlParameter("@BidTime",null),
                    };
                    SqlCommandHelper.CmdExecuteNonQuery(strSql, parameter, cmd);

                    strSql = @" 
                            INSERT INTO dbo.LANTAVIABidLog
                                    ( ID,	BidCode,	LogType,	LogDes,	LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                            VALUES  ( NEWID(), @BidCode, @LogType , @LogDes ,   getdate() ,  @LogUser , @WorkPoint ,@MUSER , @MUSERName ,  getdate())";

                    SqlParameter[] parameterDetailOt = new SqlParameter[] {
                            new SqlParameter("@BidCode", BidCode) ,
                            new SqlParameter("@LogType","企业"),
                            new SqlParameter("@LogDes","招标书-取消提交") ,
                            new SqlParameter("@LogUser",MUSER)   ,
                            new SqlParameter("@WorkPoint",WorkPoint),
                            new SqlParameter("@MUSER", MUSER),
                            new SqlParameter("@MUSERName", MUSERName)
                    };
                    SqlCommandHelper.CmdExecuteNonQuery(strSql, parameterDetailOt, cmd);

                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    cmd.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }


        public DataTable SearchBidDocBDInfoByBidCodeAndID(string BidCode, string ID, string WorkPoint)
        {
            // The WorkPoint argument is replaced by the operator's Location, so the value passed
            // in has no effect. The Location text goes into the IN list as raw SQL.
            WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            string strSql = @"SELECT a.ID,a.InvCode,b.InvName AS InvName,b.InvStd AS InvStd,b.INVUOM AS InvUnit,
                           a.Quantity,a.DeliveryTime,a.ENTTRIBUTE1,a.ItemType,a.Remark,c.BidCode,c.BidName
                           FROM LANTAVIABidDocBD a
                           LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode and a.WorkPoint=b.WorkPoint
                           LEFT JOIN LANTAVIABidDoc c ON a.BidCode = c.BidCode and b.WorkPoint=c.WorkPoint
                           WHERE a.BidCode=@BidCode AND a.ID =@ID AND a.WorkPoint in ({0})";
            strSql = string.Format(strSql, WorkPoint);
            // A null BidCode or ID is sent as DBNull. That matches no rows, because = never
            // matches NULL.
            return SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@BidCode", (object)BidCode ?? DBNull.Value), new SqlParameter("@ID", (object)ID ?? DBNull.Value) });
        }


        public DataTable GetBidInfoByBidCodeAndBDID(string BidCode, string ID, string WorkPoint)
        {
            // Same work point override as above. Returns one item's quotes from vendors that
            // submitted and quoted it, sorted by vendor code and then price. ISDID becomes the won
            // or not-won text only once the document is in the awarded status; before that it is
            // empty.
            WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            string strSql = @"SELECT b.ID,c.cvencode,c.VenName cVenName,'ERP' as Source,b.CastPrice,b.IsDid,a.ID AS InfoID,b.BDID,d.BidStatus,b.ENTTRIBUTE1 AS Remark,
                           (CASE d.BidStatus WHEN '已决标' THEN (CASE b.IsDid WHEN '1' THEN '中标' WHEN '0' THEN '未中标' ELSE '' END) ELSE '' END) AS ISDID
                            FROM LANTAVIABidInfo a
                           LEFT JOIN LANTAVIABidInfoDetail b ON a.ID = b.InfoID and a.WorkPoint=b.WorkPoint
                           LEFT JOIN  LANTAVIAVendor c ON a.SupplierCode = c.cvencode and b.WorkPoint=c.WorkPoint
                           LEFT JOIN LANTAVIABidDoc d ON d.BidCode = a.BidCode and c.WorkPoint=d.WorkPoint
                           WHERE a.BidCode=@BidCode AND b.BDID=@ID 
                           AND b.IsCast = 1 
                           AND a.IsSub = 1
                           AND a.WorkPoint in ({0})
                           ORDER BY c.cvencode, b.CastPrice";
            strSql = string.Format(strSql, WorkPoint);
            return SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@BidCode", (object)BidCode ?? DBNull.Value), new SqlParameter("@ID", (object)ID ?? DBNull.Value) });
        }

        public void SaveFormZB(LANTAVIABidInfoDetail details)
        {
            // Records the chosen vendor for each item of an award; list[i].ID is the item ID
            // (BDID), not a detail ID. For each item it reads the existing detail rows, locks the
            // vendor's bid info, upserts the award fields and writes a change log. All of this
            // runs in one transaction.
            string strSql = string.Empty;
            try
            {
                List<LANTAVIABidInfoDetail> list0 = new List<LANTAVIABidInfoDetail>();
                List<LANTAVIABidInfoDetail> list = JsonConvert.DeserializeObject<List<LANTAVIABidInfoDetail>>(details.arrayShellFabricDetail);

                string MUSER = OperatorProvider.Provider.GetCurrent().UserCode;
                string MUSERName = OperatorProvider.Provider.GetCurrent().UserName;

                string connectionString = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;

                SqlConnection conn = new SqlConnection(connectionString);
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();
                SqlCommand cmd = new SqlCommand();
                cmd.Transaction = tran;
                cmd.Connection = conn;
                try
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        strSql = @"SELECT * FROM LANTAVIABidInfoDetail WHERE BDID = @BDID and WorkPoint in (@WorkPoint)";
                        DataTable dt = new DataTable();
                        // The query command is created with conn and tran because SqlClient
                        // rejects a command on a connection with a pending local transaction
                        // unless it is enlisted in that transaction. This read also sees changes
                        // made by earlier iterations.
                        using (SqlCommand queryCmd = new SqlCommand(strSql, conn, tran))
                        {
                            queryCmd.Parameters.Add(new SqlParameter("@BDID", (object)list[i].ID ?? DBNull.Value));
                            queryCmd.Parameters.Add(new SqlParameter("@WorkPoint", (object)list[i].WorkPoint ?? DBNull.Value));
                            using (SqlDataAdapter adapter = new SqlDataAdapter(queryCmd))
                            {
                                adapter.Fill(dt);
                            }
                        }
                        // Only the first detail row is copied into list0. Because list0 keeps
                        // growing across items, list0[0] below always refers to the first item
                        // that had any detail row.
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            DataRow row = dt.Rows[0];
                            LANTAVIABidInfoDetail Entity = new LANTAVIABidInfoDetail();
                            Entity.ID = row["ID"].ToString();
                            Entity.InfoID = row["InfoID"].ToString();
                            Entity.BDID = row["BDID"].ToString();
                            Entity.IsCast = !string.IsNullOrEmpty(row["IsCast"].ToString()) ? Convert.ToBoolean(row["IsCast"].ToString()) : false;
                            Entity.CastPrice = string.IsNullOrEmpty(row["CastPrice"].ToString()) ? 0 : Convert.ToDecimal(row["CastPrice"].ToString());
                            Entity.IsDid = !string.IsNullOrEmpty(row["IsDid"].ToString()) ? Convert.ToBoolean(row["IsDid"].ToString()) : false;
                            Entity.WorkPoint = row["WorkPoint"].ToString();
                            Entity.MUSER = row["MUSER"].ToString();
                            Entity.MUSERName = row["MUSERName"].ToString();
                            // Null IsCast and IsDid become false and a null price becomes 0. MTIME
                            // has no fallback, so an empty value makes Convert.ToDateTime throw
                            // and rolls back the whole award.
                            Entity.MTIME = Convert.ToDateTime(row["MTIME"].ToString());
                            list0.Add(Entity);
                        }

                        strSql = @"IF  EXISTS(SELECT * FROM dbo.LANTAVIABidInfo WHERE ID=@ID and BidCode=@BidCode)
                                BEGIN
	UPDATE dbo.LANTAVIABidInfo SET
                                      IsLock=@IsLock
                                 WHERE ID=@ID and BidCode=@BidCode
                                END ";
                        // IsLock is set on the bid info of the first item found. When no item had
                        // detail rows yet, the ID is empty and the IF EXISTS guard makes the
                        // update a no-op.
                        SqlParameter[] Toparameter = new SqlParameter[] {
                            new SqlParameter("@ID",list0.Count > 0 ? list0[0].InfoID : ""),
                            new SqlParameter("@BidCode",list[0].BidCode),
                            new SqlParameter("@IsLock",true),
                       };
                        SqlCommandHelper.CmdExecuteNonQuery(strSql, Toparameter, cmd);

                        // Upsert keyed by BDID. When detail rows exist for the item, ZBVendorCode
                        // and ENTTRIBUTE1 are set on every one of them, across all vendors and
                        // work points. Otherwise a new row is inserted with the InfoID from the
                        // read above, which is empty in that case. SellerSubmitOARejict later
                        // matches ZBVendorCode against vendor names.
                        strSql = @"IF NOT EXISTS(SELECT * FROM dbo.LANTAVIABidInfoDetail WHERE BDID=@ID)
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
                        SqlParameter[] parameterDetail = new SqlParameter[] {
                                               new SqlParameter("@ID",list[i].ID),
                                               new SqlParameter("@InfoID",dt != null && dt.Rows.Count > 0 ? dt.Rows[0]["InfoID"].ToString() : ""),
                                               new SqlParameter("@BDID",list[i].ID),
                                               new SqlParameter("@ZBVendorCode",list[i].ZBVendorCode),
                                               new SqlParameter("@ENTTRIBUTE1",list[i].ENTTRIBUTE1),
                                               new SqlParameter("@WorkPoint",list[i].WorkPoint),
                                               new SqlParameter("@MUSER",MUSER),
                                               new SqlParameter("@MUSERName",MUSERName),
                                               new SqlParameter("@MTIME",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))
                                                };
                        //执行新增或者修改Detail数据
                        SqlCommandHelper.CmdExecuteNonQuery(strSql, parameterDetail, cmd);

                        // A change entry is written for every item, so awarding five items adds
                        // five log rows.
                        strSql = @" 
                            INSERT INTO dbo.LANTAVIABidLog
                                    ( ID,	BidCode,	LogType,	LogDes,	LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                            VALUES  ( NEWID(), @BidCode, @LogType , @LogDes ,   getdate() ,  @LogUser , @WorkPoint ,@MUSER , @MUSERName ,  getdate())";

                        SqlParameter[] parameterDetailOt = new SqlParameter[] {
                            new SqlParameter("@BidCode", list[0].BidCode) ,
                            new SqlParameter("@LogType","企业"),
                            new SqlParameter("@LogDes","招标书-变更") ,
                            new SqlParameter("@LogUser",MUSER)   ,
                            new SqlParameter("@WorkPoint",list[i].WorkPoint),
                            new SqlParameter("@MUSER", MUSER),
                            new SqlParameter("@MUSERName", MUSERName)
                    };
                        SqlCommandHelper.CmdExecuteNonQuery(strSql, parameterDetailOt, cmd);
                    }
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    cmd.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// Finalizes an award in two separate transactions. SaveFormZB first commits the per-item
        /// choices; then this method sets the document to the awarded status with the current user
        /// as Bidder and logs it. If the second part fails, the item choices from the first stay
        /// committed. The document is located by the BidCode of the first line.
        /// </summary>
        public void SaveFormTiJiaoZB(string BidCode, LANTAVIABidInfoDetail details)
        {
            string strSql = string.Empty;
            try
            {
                SaveFormZB(details);
                // The lines are deserialized again here to read the first line's BidCode and
                // WorkPoint. An empty array throws at that point, after SaveFormZB has already
                // committed.
                List<LANTAVIABidInfoDetail> list = JsonConvert.DeserializeObject<List<LANTAVIABidInfoDetail>>(details.arrayShellFabricDetail);

                string MUSER = OperatorProvider.Provider.GetCurrent().UserCode;
                string MUSERName = OperatorProvider.Provider.GetCurrent().UserName;
                string connectionString = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                var conn = new SqlConnection(connectionString);
                conn.Open();
                var tran = conn.BeginTransaction();
                var cmd = new SqlCommand();
                cmd.Transaction = tran;
                cmd.Connection = conn;
                try
                {
                    // Setting BidStatus to '已决标' is what makes the won flags appear in
                    // GetBidInfoByBidCodeAndBDID and in the OA submission. The update matches
                    // BidCode in every work point.
                    strSql = @"IF  EXISTS(SELECT * FROM dbo.LANTAVIABidDoc WHERE  BidCode=@BidCode)
                                BEGIN
	                            UPDATE dbo.LANTAVIABidDoc SET
                                LogUser=@LogUser , LogTime=@LogTime ,Bidder=@Bidder,BidTime=@BidTime,BidStatus=@BidStatus
                                 WHERE  BidCode=@BidCode
                                END ";
                    SqlParameter[] parameter = new SqlParameter[] {
                        new SqlParameter("@LogUser", MUSER),
                        new SqlParameter("@LogTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                        new SqlParameter("@Bidder", MUSER),
                        new SqlParameter("@BidCode",list[0].BidCode),
                        new SqlParameter("@BidTime",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                        new SqlParameter("@BidStatus","已决标"),
                    };
                    SqlCommandHelper.CmdExecuteNonQuery(strSql, parameter, cmd);


                    strSql = @" 
                            INSERT INTO dbo.LANTAVIABidLog
                                    ( ID,	BidCode,	LogType,	LogDes,	LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                            VALUES  ( NEWID(), @BidCode, @LogType , @LogDes ,   getdate() ,  @LogUser , @WorkPoint ,@MUSER , @MUSERName ,  getdate())";

                    SqlParameter[] parameterDetailOt = new SqlParameter[] {
                            new SqlParameter("@BidCode", list[0].BidCode) ,
                            new SqlParameter("@LogType","企业"),
                            new SqlParameter("@LogDes","招标书-决标") ,
                            new SqlParameter("@LogUser",MUSER)   ,
                            new SqlParameter("@WorkPoint",list[0].WorkPoint),
                            new SqlParameter("@MUSER", MUSER),
                            new SqlParameter("@MUSERName", MUSERName)
                    };
                    SqlCommandHelper.CmdExecuteNonQuery(strSql, parameterDetailOt, cmd);
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    cmd.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Closes a bid: sets the document status to '已关闭' with the current user and time and logs
        /// a close entry, in one transaction. Closed documents drop out of GetGridJson. The update
        /// matches BidCode in every work point, while the log row carries the given WorkPoint.
        /// </summary>
        public void SaveFormQuX(string BidCode, string WorkPoint)
        {
            string strSql = string.Empty;
            try
            {
                string MUSER = OperatorProvider.Provider.GetCurrent().UserCode;
                string MUSERName = OperatorProvider.Provider.GetCurrent().UserName;

                string connectionString = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                var conn = new SqlConnection(connectionString);
                conn.Open();
                var tran = conn.BeginTransaction();
                var cmd = new SqlCommand();
                cmd.Transaction = tran;
                cmd.Connection = conn;
                try
                {
                    strSql = @"IF  EXISTS(SELECT * FROM dbo.LANTAVIABidDoc WHERE  BidCode=@BidCode)
                                BEGIN
	                            UPDATE dbo.LANTAVIABidDoc SET
                                LogUser=@LogUser , LogTime=@LogTime,BidStatus=@BidStatus
                                 WHERE  BidCode=@BidCode
                                END ";
                    SqlParameter[] parameter = new SqlParameter[] {
                        new SqlParameter("@LogUser", MUSER),
                        new SqlParameter("@LogTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                        new SqlParameter("@BidCode",BidCode),
                        new SqlParameter("@BidStatus","已关闭"),
                    };
                    SqlCommandHelper.CmdExecuteNonQuery(strSql, parameter, cmd);

                    strSql = @" 
                            INSERT INTO dbo.LANTAVIABidLog
                                    ( ID,	BidCode,	LogType,	LogDes,	LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                            VALUES  ( NEWID(), @BidCode, @LogType , @LogDes ,   getdate() ,  @LogUser , @WorkPoint ,@MUSER , @MUSERName ,  getdate())";

                    SqlParameter[] parameterDetailOt = new SqlParameter[] {
                            new SqlParameter("@BidCode", BidCode) ,
                            new SqlParameter("@LogType","企业"),
                            new SqlParameter("@LogDes","招标书-关闭") ,
                            new SqlParameter("@LogUser",MUSER)   ,
                            new SqlParameter("@WorkPoint",WorkPoint),
                            new SqlParameter("@MUSER", MUSER),
                            new SqlParameter("@MUSERName", MUSERName)
                    };
                    SqlCommandHelper.CmdExecuteNonQuery(strSql, parameterDetailOt, cmd);
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    cmd.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Appends FilePath to VendorFileName on the bid document and on the current vendor's bid
        /// info. No separator is added, so the caller must supply one. Both updates run as one
        /// batch outside any transaction, each committing on its own. The return value is the total
        /// rows affected, for example 2 when one document row and one info row match.
        /// </summary>
        public int UpLoadFile(string FilePath, string FileName, string BidCode)
        {
            string venCode = OperatorProvider.Provider.GetCurrent().VenCode;

            string tsql_01 = "";
            tsql_01 = @"update LANTAVIABidDoc set VendorFileName=isnull(VendorFileName,'')+@FilePath
                                   where BidCode=@BidCode;
";
            tsql_01 += @"update LANTAVIABidInfo set VendorFileName=isnull(VendorFileName,'')+@FilePath
                                   where BidCode=@BidCode and SupplierCode=@VenCode";
            string connectionString = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(tsql_01, conn))
            {
                // Null arguments are sent as empty strings. An empty FilePath leaves existing
                // names unchanged but turns a NULL column into an empty string.
                cmd.Parameters.Add(new SqlParameter("@FilePath", (object)FilePath ?? string.Empty));
                cmd.Parameters.Add(new SqlParameter("@BidCode", (object)BidCode ?? string.Empty));
                cmd.Parameters.Add(new SqlParameter("@VenCode", (object)venCode ?? string.Empty));
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads the purchaser-side file name list for a bid from ICSBIdDoc by code and work point.
        /// The rows are returned as they are, including when there are none.
        /// </summary>
        public DataTable GetCGFile(string BidCode, string WorkPoint)
        {
            DataTable getProductFile = new DataTable();
            string tsql = "";
            tsql = @"SELECT Filename FROM ICSBIdDoc WHERE BIdCode=@BidCode and WorkPoint=@WorkPoint";
            getProductFile = SqlHelper.GetDataTableBySql(tsql, new SqlParameter[] { new SqlParameter("@BidCode", BidCode), new SqlParameter("@WorkPoint", WorkPoint) });
            return getProductFile;

        }

        /// <summary>
        /// Same lookup as GetCGFile, but returns the VendorFileName column.
        /// </summary>
        public DataTable GetVenDorFile(string BidCode, string WorkPoint)
        {
            DataTable getProductFile = new DataTable();
            string tsql = "";
            tsql = @"SELECT VendorFileName FROM ICSBIdDoc WHERE BIdCode=@BidCode and WorkPoint=@WorkPoint";
            getProductFile = SqlHelper.GetDataTableBySql(tsql, new SqlParameter[] { new SqlParameter("@BidCode", BidCode), new SqlParameter("@WorkPoint", WorkPoint) });
            return getProductFile;

        }

        /// <summary>
        /// 获取询比价供应商附件
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public DataTable GetVenDorFileTB(string BidCode, string WorkPoint)
        {
            // Returns only the current vendor's file list, selected by the operator's VenCode on
            // LANTAVIABidInfo, which is the row UpLoadFile appends to.
            string venCode = OperatorProvider.Provider.GetCurrent().VenCode;
            DataTable getProductFile = new DataTable();
            string tsql = "";
            tsql = @"SELECT VendorFileName FROM LANTAVIABidInfo WHERE BIdCode=@BidCode and WorkPoint=@WorkPoint and SupplierCode=@VenCode";
            getProductFile = SqlHelper.GetDataTableBySql(tsql, new SqlParameter[] { new SqlParameter("@BidCode", BidCode), new SqlParameter("@WorkPoint", WorkPoint), new SqlParameter("@VenCode", venCode) });
            return getProductFile;
        }
    }
}
