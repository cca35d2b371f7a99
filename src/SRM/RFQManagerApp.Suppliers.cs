/*
 * Manages the vendors attached to a request for quotation (RFQ), plus the list-page and
 * quotation-detail actions built on them. Vendors posted as a JSON array are handled in two ways.
 * Entries that carry an id are written straight to lantaviaSORRFQ2VENDOR. Entries without one are
 * buffered as new rows in the shared Supplier table, which GetSupTable, GetSuprow, UpdateSupRow
 * and DeleteSupTab also read or change. Publish, Close and delete turn a bracketed, quoted list of
 * RFQ codes into a SQL IN list and change or remove RFQ rows; Publish first mails the linked
 * vendors when the MailOpen setting is "true". The detail methods read the items, vendors and
 * latest quotations of one RFQ, and SaveSCprice writes negotiated prices back.
 */
using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain.ChangeModel.SRM;
using AlviZo.Domain.Util;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Net.Security;
using System.Text;
using System.Data.SqlClient;

namespace AlviZo.Application.SRM
{
    public partial class RFQManagerApp : RepositoryFactory<LANTAVIAVendor>
    {

        #region 附属供应商
        /// <summary>
        /// Processes each element of the array in order, so a mixed payload can update stored
        /// vendors and buffer new ones in one call.
        /// </summary>
        public void AddSuptoTemp(string json)
        {
            // The input must be a JSON array; a top-level object fails this cast with
            // InvalidCastException, and an empty array returns without touching Supplier.
            JArray ja = (JArray)JsonConvert.DeserializeObject(json.ToString());
            foreach (JToken jt in ja)
            {
                JObject a = (JObject)jt;
                // The buffer's schema is created only once, on the first element ever processed,
                // and then persists across calls. Every column is a string, and the names are the
                // same aliases GetSupTable's query produces, including "ID" and "workpoint", so
                // the later Merge lines the columns up by name.
                if (Supplier.Columns.Count <= 0)
                {
                    Supplier.Columns.Add("公司代码", typeof(string));
                    Supplier.Columns.Add("创建日期", typeof(string));
                    Supplier.Columns.Add("创建时间", typeof(string));
                    Supplier.Columns.Add("创建用户", typeof(string));
                    Supplier.Columns.Add("供应商币别", typeof(string));
                    Supplier.Columns.Add("是否关闭", typeof(string));
                    Supplier.Columns.Add("是否所有物料已报价", typeof(string));
                    Supplier.Columns.Add("是否显示参考价", typeof(string));
                    Supplier.Columns.Add("供应商地点代码", typeof(string));
                    Supplier.Columns.Add("更新日期", typeof(string));
                    Supplier.Columns.Add("更新时间", typeof(string));
                    Supplier.Columns.Add("更新用户", typeof(string));
                    Supplier.Columns.Add("供应商付款条件", typeof(string));
                    Supplier.Columns.Add("PRINCINGVENDORCODE", typeof(string));
                    Supplier.Columns.Add("询价单编码", typeof(string));
                    Supplier.Columns.Add("供应商税率", typeof(string));
                    Supplier.Columns.Add("供应商代码", typeof(string));
                    Supplier.Columns.Add("供应商名称", typeof(string));
                    Supplier.Columns.Add("供应商类型", typeof(string));
                    Supplier.Columns.Add("联系人", typeof(string));
                    Supplier.Columns.Add("联系人电话", typeof(string));
                    Supplier.Columns.Add("关闭原因", typeof(string));
                    Supplier.Columns.Add("ID", typeof(string));
                    Supplier.Columns.Add("workpoint", typeof(string));
                }
                // Every element must have an "id" key, because a missing key yields null and
                // ToString throws. A non-empty id means a vendor row that may already exist, so
                // the whole element is passed on as JSON; an empty id means a new vendor for the
                // buffer.
                if (!string.IsNullOrEmpty(a["id"].ToString()))
                {
                    UpdateSupRow(a["id"].ToString(), a.ToString());
                }
                else
                {
                    // The creator and updater columns both take the current operator's code; any
                    // user fields in the JSON are ignored.
                    string user = OperatorProvider.Provider.GetCurrent().UserCode;
                    DataRow dt = Supplier.NewRow();
                    dt["公司代码"] = a["companycode"];
                    dt["创建日期"] = a["createdate"];
                    dt["创建时间"] = a["createtime"];
                    dt["创建用户"] = user;
                    dt["供应商币别"] = a["currency"];
                    dt["是否关闭"] = a["isclosed"];
                    dt["是否所有物料已报价"] = a["isquoted"];
                    dt["是否显示参考价"] = a["isshowprice"];
                    dt["供应商地点代码"] = a["locationcode"];
                    dt["更新日期"] = a["logdate"];
                    dt["更新时间"] = a["logtime"];
                    dt["更新用户"] = user;
                    dt["供应商付款条件"] = a["paymentcondition"];
                    dt["PRINCINGVENDORCODE"] = a["PRINCINGVENDORCODE"];
                    dt["询价单编码"] = a["rfqcode"];
                    dt["供应商税率"] = a["rate"];
                    dt["供应商代码"] = a["code"];
                    dt["供应商名称"] = a["name"];
                    dt["供应商类型"] = a["type"];
                    dt["联系人"] = a["person"];
                    dt["联系人电话"] = a["phone"];
                    dt["关闭原因"] = a["closereason"];
                    // The row ID is generated here rather than taken from the JSON, so
                    // UpdateSupRow, GetSuprow and DeleteSupTab can later find this buffered row by
                    // it.
                    dt["ID"] = GetNewid();
                    dt["workpoint"] = a["workpoint"];
                    Supplier.Rows.Add(dt);
                }
            }
        }
        /// <summary>
        /// Writes to the database first and falls back to the buffer. If the UPDATE reports no
        /// affected row, the id is taken to belong to an unsaved row in Supplier, and that row is
        /// edited in memory instead.
        /// </summary>
        public void UpdateSupRow(string id, string json)
        {
            JObject a = Json.ToJObject(json);
            string user = OperatorProvider.Provider.GetCurrent().UserCode;
            // The keys read with ToString must all be present in the JSON, or a
            // NullReferenceException is thrown before any SQL runs. The four keys read through
            // Convert.ToString (isquoted, logdate, rfqcode, code) become "" when missing.
            // closereason is stored in ADDITION1. name, person and phone have no column here,
            // because GetSupTable reads them from the joined vendor table.
            string sql = @"update lantaviaSORRFQ2VENDOR  set COMPANYCODE='" + EscapeSql(a["companycode"].ToString()) + @"',
               CURRENCY='" + EscapeSql(a["currency"].ToString()) + @"',ISCLOSED='" + EscapeSql(a["isclosed"].ToString()) + @"',ISQUOTED='" + EscapeSql(Convert.ToString(a["isquoted"])) + @"',
            ISSHOWPRICE='" + EscapeSql(a["isshowprice"].ToString()) + @"',LOCATIONCODE='" + EscapeSql(a["locationcode"].ToString()) + @"',LOGDATE='" + EscapeSql(Convert.ToString(a["logdate"])) + @"',LOGTIME='" + EscapeSql(a["logtime"].ToString()) + @"',LOGUSER='" + EscapeSql(user) + @"', 
             PAYMENTCONDITION='" + EscapeSql(a["paymentcondition"].ToString()) + @"', PRINCINGVENDORCODE='" + EscapeSql(a["PRINCINGVENDORCODE"].ToString()) + @"',RFQCODE='" + EscapeSql(Convert.ToString(a["rfqcode"])) + @"',TAXRATE='" + EscapeSql(a["rate"].ToString()) + @"',VENDORCODE='" + EscapeSql(Convert.ToString(a["code"])) + @"',VENDORTYPE='" + EscapeSql(a["type"].ToString()) + @"',ADDITION1='" + EscapeSql(a["closereason"].ToString()) + @"'
                where id='" + EscapeSql(id) + "'";
            int b = DbHelper.ExecuteNonQuery(CommandType.Text, sql);
            // A zero count also occurs when a stored row's id simply no longer exists; that case
            // still falls into the buffer lookup below.
            if (b <= 0)
            {
                // Single throws InvalidOperationException unless exactly one buffered row has this
                // ID. An id found in neither the table nor the buffer therefore ends in an
                // exception, as it also does when the buffer has no ID column yet. The creation
                // columns, ID and workpoint of the row are left unchanged.
                DataRow row = Supplier.Select("ID ='" + id + "'").Single();
                row["公司代码"] = a["companycode"];
                row["供应商币别"] = a["currency"];
                row["是否关闭"] = a["isclosed"];
                row["是否所有物料已报价"] = a["isquoted"];
                row["是否显示参考价"] = a["isshowprice"];
                row["供应商地点代码"] = a["locationcode"];
                row["更新日期"] = a["logdate"];
                row["更新时间"] = a["logtime"];
                row["更新用户"] = user;
                row["供应商付款条件"] = a["paymentcondition"];
                row["PRINCINGVENDORCODE"] = a["PRINCINGVENDORCODE"];
                row["询价单编码"] = a["rfqcode"];
                row["供应商税率"] = a["rate"];
                row["供应商代码"] = a["code"];
                row["供应商名称"] = a["name"];
                row["供应商类型"] = a["type"];
                row["联系人"] = a["person"];
                row["联系人电话"] = a["phone"];
                row["关闭原因"] = a["closereason"];
            }
        }
        /// <summary>
        /// Returns the saved vendors of one RFQ followed by any unsaved ones from the buffer, all
        /// as string columns.
        /// </summary>
        public DataTable GetSupTable(string rfqno)
        {
            // Vendor name, contact and phone come from the vendor master, joined on both vendor
            // code and workpoint. A vendor with no match still appears, with those three columns
            // null.
            string sql = @"select COMPANYCODE as 公司代码,CREATEDATE as 创建日期,CREATETIME as 创建时间,CREATEUSER as 创建用户,CURRENCY as 供应商币别,
                ISCLOSED as 是否关闭,ISQUOTED as 是否所有物料已报价,ISSHOWPRICE as 是否显示参考价,locationcode as 供应商地点代码,logdate as 更新日期,
         logtime as 更新时间 ,LOGUSER as 更新用户,paymentcondition as 供应商付款条件,PRINCINGVENDORCODE,RFQCODE as 询价单编码,TAXRATE as 供应商税率,
VENDORCODE as 供应商代码,VenName as 供应商名称,VENDORTYPE as 供应商类型,VENPERSON AS 联系人,venhand as 联系人电话,ADDITION1 AS 关闭原因,lantaviaSORRFQ2VENDOR.ID,lantaviaSORRFQ2VENDOR.workpoint 
FROM lantaviaSORRFQ2VENDOR
left join icsvendor on LANTAVIAVendor.vencode=lantaviaSORRFQ2VENDOR.VENDORCODE AND lantaviaSORRFQ2VENDOR.workpoint=icsvendor.workpoint
where RFQCODE='" + EscapeSql(rfqno) + @"'
                ";
            DataTable menuTable = Repository().FindDataSetBySql(sql).Tables[0];
            // Clone copies only the schema. The column types can only be changed while the table
            // is empty, so they are switched to string here, before any rows are copied in. This
            // keeps them consistent with the all-string Supplier buffer.
            DataTable dt = menuTable.Clone();
            foreach (DataColumn dataColumn in dt.Columns)
            {
                dataColumn.DataType = typeof(string);
            }
            foreach (DataRow row in menuTable.Rows)
            {
                DataRow newRow = dt.NewRow();
                foreach (DataColumn column in dt.Columns)
                {
                    // Each value is copied through ToString, so database nulls become empty
                    // strings and numbers or dates become their text form.
                    newRow[column.ColumnName] = row[column.ColumnName].ToString();
                }
                dt.Rows.Add(newRow);
            }
            if (Supplier.Rows.Count > 0)
            {
                // Merge adds the buffered rows after the stored ones and leaves Supplier itself
                // unchanged. It is skipped when the buffer is empty, which includes the case where
                // the buffer has no columns yet.
                dt.Merge(Supplier, false);
            }
            return dt;
        }
        /// <summary>
        /// Looks up a single vendor row by id, first in the database and then in the buffer.
        /// </summary>
        public DataRow GetSuprow(string id)
        {
            // This lookup joins the vendor master on cvencode only and reads the c-prefixed name,
            // contact and phone columns. Unlike in GetSupTable, the values keep their database
            // types.
            string sql = @"select COMPANYCODE as 公司代码,CREATEDATE as 创建日期,CREATETIME as 创建时间,CREATEUSER as 创建用户,CURRENCY as 供应商币别,
                ISCLOSED as 是否关闭,ISQUOTED as 是否所有物料已报价,ISSHOWPRICE as 是否显示参考价,locationcode as 供应商地点代码,logdate as 更新日期,
         logtime as 更新时间 ,LOGUSER as 更新用户,paymentcondition as 供应商付款条件,PRINCINGVENDORCODE,RFQCODE as 询价单编码,TAXRATE as 供应商税率,
VENDORCODE as 供应商代码,cVenName as 供应商名称,VENDORTYPE as 供应商类型,CVENPERSON AS 联系人,cvenhand as 联系人电话,ADDITION1 AS 关闭原因,ID,lantaviaSORRFQ2VENDOR.workpoint FROM lantaviaSORRFQ2VENDOR
left join icsvendor on LANTAVIAVendor.cvencode=lantaviaSORRFQ2VENDOR.VENDORCODE
where lantaviaSORRFQ2VENDOR.id='" + EscapeSql(id) + @"';
                ";
            DataTable dt = Repository().FindDataSetBySql(sql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            else
            {
                // If the id is in neither the table nor the buffer, Single throws, so the caller
                // gets an exception rather than null.
                return Supplier.Select("ID='" + id + "'").Single();
            }
        }
        /// <summary>
        /// Returns an empty string on success or the error text plus a failure note; the deleted
        /// row count is not checked.
        /// </summary>
        public string DeleteSupTab(string keyValue)
        {
            string str = string.Empty;
            try
            {
                // keyValue is expected to hold ids already joined by "','". Each piece is escaped
                // and the pieces are rejoined, so "7','9" becomes the clause in ('7','9'). A null
                // keyValue becomes in ('').
                string ids = string.Join("','", (keyValue ?? string.Empty).Split(new[] { "','" }, StringSplitOptions.None).Select(EscapeSql));
                string sql = "delete  from  lantaviaSORRFQ2VENDOR where id in ('" + ids + "')";
                int i = DbHelper.ExecuteNonQuery(CommandType.Text, sql);
                // Without an ID column, the Select filter below would throw, so the buffer is
                // touched only after AddSuptoTemp has created its schema.
                if (Supplier.Columns.Contains("ID"))
                {
                    foreach (string id in (keyValue ?? string.Empty).Split(new[] { "','" }, StringSplitOptions.None))
                    {
                        // Select returns a separate array, so removing rows from the table while
                        // looping over that array does not disturb the iteration.
                        foreach (DataRow tempRow in Supplier.Select("ID='" + EscapeSql(id) + "'"))
                        {
                            Supplier.Rows.Remove(tempRow);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                str = ex.Message + "  删除失败！";
            }
            return str;
        }
        #endregion 附属供应商

        #region 列表页
        /// <summary>
        /// Takes the selected RFQ codes as a JSON-style array string, for example ["A01","A02"].
        /// </summary>
        public string Publish(string json)
        {
            string str = string.Empty;
            string listid = "(";
            string[] Id = json.Split(new char[] { ',' });
            for (int i = 0; i < Id.Length; i++)
            {
                // Splitting on commas gives pieces such as ["A01" and "A02"]. Brackets and double
                // quotes are turned into spaces and trimmed, and single quotes are doubled, so the
                // loop builds ('A01','A02',.
                listid = listid + "'" + Id[i].Replace(']', ' ').Replace('[', ' ').Replace('"', ' ').Trim().Replace("'", "''") + "',";
            }
            // Only the trailing comma is trimmed, because the string starts with "(". An empty
            // input gives the single piece "" and so ('').
            listid=listid.Trim(new char[] { ',' })+")";
            // The mail settings are read from the connectionStrings section. A missing entry makes
            // the indexer return null, and reading ConnectionString then throws.
            string IsWSMail = ConfigurationManager.ConnectionStrings["MailOpen"].ConnectionString;
            if (IsWSMail == "true")
            {
                string SendHost = ConfigurationManager.ConnectionStrings["SendHost"].ConnectionString;
                string SendPort = ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString;
                // Port 25 is used when SendPort is empty; a non-numeric value throws
                // FormatException.
                int SendPortint = 25;
                if (!string.IsNullOrEmpty(SendPort))
                    SendPortint = Convert.ToInt32(ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString);
                string SendDisplayName = ConfigurationManager.ConnectionStrings["SendDisplayName"].ConnectionString;
                string SendAddress = ConfigurationManager.ConnectionStrings["SendAddress"].ConnectionString;
                string SendPassword = ConfigurationManager.ConnectionStrings["SendPassword"].ConnectionString;
                // The query returns one row per vendor link and user match. A vendor without a
                // matching user still yields a row, with a null e-mail that ToString turns into ""
                // so it is skipped below.
                string wsql = @"SELECT F_EMail,VenDorCode,F_RealName,a.RFQCODE FROM lantaviaSORRFQ2VENDOR a
                                    LEFT JOIN sys_SRM_User  b ON a.VenDorCode=b.F_VenCode  and a.workpoint=b.F_Location
                                    where RFQCODE in " + listid;
                DataTable dt = SqlHelper.GetDataTableBySql(wsql, new SqlParameter[0]);
                foreach (DataRow row in dt.Rows)
                {
                    string vencode = row["VenDorCode"].ToString();
                    string receiver = row["F_Email"].ToString();
                    // One user may list several addresses separated by ';', and each piece is sent
                    // a separate copy of the message.
                    string[] adds = receiver.Split(new char[] { ';' });
                    if (!string.IsNullOrEmpty(receiver))
                    {
                        foreach (string address in adds)
                        {
                            string Cc_address = "";  //抄送给哪些邮箱
                            string Title = "有来自派纳SRM平台新发布的询价信息";
                            bool IsBodyHtml = true;    //邮件类型，支持HTML
                            string realname = row["F_RealName"].ToString();
                            string RfqNum = row["RFQCODE"].ToString();
                            // The date in the body is the long date pattern of the server's
                            // current culture.
                            string time = DateTime.Now.GetDateTimeFormats('D')[0].ToString();   //长日期格式

                            string content = "<html><body><table border='0'>";  //拼接邮件内容        
                            content = content + "<tr><td>" + realname + ":</td></tr>";
                            content = content + "<tr><td> &nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; 您好！有来自派纳SRM的新发布的询价单号：" + RfqNum + "待报价 ，请登陆SRM系统进行作业与获取更多信息！</td></tr>";
                            content += "<tr><td> &nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;入口网址:<a> http://srm.example:8089 </a>查看相关信息! </td></tr>";
                            content += "<tr><td> 顺颂商祺！</td></tr>";
                            content += "<tr><td> 派纳维森电气科技有限公司</td></tr>";
                            content = content + "<tr><td>" + time + "</td></tr>";
                            content += "<tr><td> </td></tr>";
                            content += "<tr><td> </td></tr>";
                            content += "<tr><td> </td></tr>";
                            content += "<tr><td> </td></tr>";
                            content += "<tr><td> <strong>本信件(含附件资料)内容涉及本公司依法享有之各项知识产权(包括专利、商业秘密、著作权等)，请务必遵守保密义务，本信件内容未经本公司同意下，请勿擅自公开、转载或以任何方式提供任何第三人，以免承担法律上相关责任。All the information contained in the present mail / document are tightly confidential and is intended only for the recipient named above. The information could be subject to ties of secrecy at the senses of the applicable laws.Access to this message by anyone else is prohibited.Whoever receives this mail / document not being the addressee, is advised that its possession, usage or reproduction are severely forbidden and may be illegal. </strong></td></tr>";
                            content += "</table> </body> </html>";

                            string ConnectionString = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                            if (!string.IsNullOrEmpty(receiver))
                            {
                                try
                                {
                                    SendEmail(ConnectionString, SendHost, SendPortint, SendDisplayName, SendAddress, SendPassword, address.ToString(), Cc_address, Title, IsBodyHtml, content);
                                }
                                catch (Exception ex)
                                {
                                    // The first failed send aborts Publish with an exception
                                    // naming the vendor. Mails already sent are not recalled, and
                                    // the status update below never runs, so the RFQs stay
                                    // unpublished.
                                    throw new Exception("供应商:" + vencode + "邮件发送失败！ \r\n" + ex.Message);
                                }
                            }
                            else
                            {
                                str = "请先维护供应商：" + realname + "邮箱！";
                            }
                        }
                    }
                }

            }
            //供应商接收通知，发布修改询价状态
            string sql = "update lantaviaSORRFQ set STATUS='Publish' where RFQCODE in " + listid;
            // The result is overwritten here, so the caller only learns whether any RFQ row
            // changed status, not the outcome of the mailing.
            int j = DbHelper.ExecuteNonQuery(CommandType.Text, sql);
            if (j > 0)
            {
                str = "发布成功!";
            }
            else
            {
                str = "发布失败!";
            }
            return str;
        }
        /// <summary>
        /// Sends one message through SMTP with the given credentials and UTF-8 subject and body.
        /// The To and CC arguments are comma-separated lists with empty pieces skipped, so an empty
        /// CC string adds no copy recipients. The connection string argument is not read here.
        /// </summary>
        public static void SendEmail(string ConnectionString, string SendHost, int SendPort, string SendDisplayName, string SendAddress, string SendPassword, string TOAddress, string CCAddress, string Subject, bool IsBodyHtml, string Body)
        {
            try
            {
                SmtpClient client = new SmtpClient
                {
                    UseDefaultCredentials = false,
                    Host = SendHost,
                    Port = SendPort,
                    Credentials = new NetworkCredential(SendAddress, SendPassword)
                };
                MailMessage message = new MailMessage
                {
                    Subject = Subject,
                    SubjectEncoding = Encoding.GetEncoding("utf-8"),
                    BodyEncoding = Encoding.GetEncoding("utf-8"),
                    From = new MailAddress(SendAddress, SendDisplayName),
                    IsBodyHtml = IsBodyHtml,
                    Body = Body
                };
                // Each non-empty piece is passed to MailAddressCollection.Add, which throws on an
                // address it cannot parse.
                string[] Tos = TOAddress.Split(new char[] { ',' });
                foreach (string To in Tos)
                {

                    if (!string.IsNullOrEmpty(To))
                    {
                        message.To.Add(To);

                    }

                }
                string[] CCs = CCAddress.Split(new char[] { ',' });
                foreach (string CC in CCs)
                {

                    if (!string.IsNullOrEmpty(CC))
                    {
                        message.CC.Add(CC);

                    }

                }
                
                client.Send(message);//发送邮件
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Marks the listed RFQs as closed, building the IN list exactly as Publish does, so
        /// ["A01"] becomes ('A01').
        /// </summary>
        public string Close(string json)
        {
            string str = "(";
            string[] Id = json.Split(new char[] { ',' });
            for (int i = 0; i < Id.Length; i++)
            {
                str = str + "'" + Id[i].Replace(']', ' ').Replace('[', ' ').Replace('"', ' ').Trim().Replace("'", "''") + "',";
            }
            str = str.Trim(new char[] { ',' }) + ")";
            string sql = "update lantaviaSORRFQ set STATUS='Close' where RFQCODE in " + str;
            // "关闭成功" is returned as soon as any listed RFQ row is updated; codes that match
            // nothing are not reported.
            int j = DbHelper.ExecuteNonQuery(CommandType.Text, sql);
            if (j > 0)
            {
                return "关闭成功!";
            }
            return "关闭失败!";
        }

        /// <summary>
        /// Removes the listed RFQs and their vendor and item rows, reporting errors as a returned
        /// message rather than an exception.
        /// </summary>
        public string delete(string json)
        {
            try
            {
                string str = "(";
                string[] Id = json.Split(new char[] { ',' });
                for (int i = 0; i < Id.Length; i++)
                {
                    str = str + "'" + Id[i].Replace(']', ' ').Replace('[', ' ').Replace('"', ' ').Trim().Replace("'", "''") + "',";
                }
                str = str.Trim(new char[] { ',' }) + ")";
                // The three DELETE statements are sent together as one batch, each using the same
                // IN list; "in" directly followed by "(" is valid SQL.
                string sql = "delete  from  lantaviaSORRFQ where RFQCODE in" + str;
                sql += " delete  from  ICSSORRFQ2VENDOR where RFQCODE in" + str;
                sql += " delete  from  ICSSORRFQ2NORMALITEM where RFQCODE in" + str;
                // Success depends only on the count DbHelper reports for the whole batch being
                // positive.
                int j = DbHelper.ExecuteNonQuery(CommandType.Text, sql);
                if (j > 0)
                {
                    return "删除成功!";
                }
                else
                {
                    return "删除失败!";
                }

            }
            catch (Exception ex)
            {
                return ex.Message + "  删除失败！";
            }
        }
        #endregion 列表页

        #region 报价详情
        /// <summary>
        /// 获取询价物料和报价单位
        /// </summary>
        /// <returns></returns>
        public DataTable GetRfqAndBJ(string rfqno)
        {
            // The code is escaped once here and then reused in all three queries below.
            rfqno = EscapeSql(rfqno);
            // A vendor counts as having quoted when its quotation for this RFQ has status Publish.
            string sql = "select VENDORCODE  from lantaviaSORQUOTATION where rfqcode='" + rfqno + "' and STATUS='Publish'";
                DataTable dt = Repository().FindDataSetBySql(sql).Tables[0];
            string baojiashang = "";
            string weibaojiashang = "";
            List<string> userlist = new List<string>();
            List<string> userlist1 = new List<string>();
            List<string> userlist2 = new List<string>();
            List<string> userlist3 = new List<string>();
            foreach (DataRow row in dt.Rows)
            {
                baojiashang += row["VENDORCODE"].ToString() + ",";
                userlist.Add(row["VENDORCODE"].ToString());
                userlist1.Add(row["VENDORCODE"].ToString());
            }
            // Joining and trimming give a comma list such as "V1,V2", or "" when no vendor has
            // quoted.
            baojiashang = baojiashang.Trim(new char[] { ',' });

            // Because of the left join, a linked vendor with no quotation row has a null status
            // and counts as not quoted, just like one whose quotation is still New.
            string sql1 = "select a.VENDORCODE as VENDORCODE from lantaviaSORRFQ2VENDOR a left join ICSSORQUOTATION b on a.RFQCODE=b.RFQCODE and a.VENDORCODE=b.VENDORCODE where  a.rfqcode='" + rfqno + "' and (b.STATUS='New' or isnull(b.STATUS,'')='') ";
            DataTable dt1 = Repository().FindDataSetBySql(sql1).Tables[0];
            foreach (DataRow row in dt1.Rows)
            {
                weibaojiashang += row["VENDORCODE"].ToString() + ",";
                userlist2.Add(row["VENDORCODE"].ToString());
                userlist3.Add(row["VENDORCODE"].ToString());
            }
            weibaojiashang = weibaojiashang.Trim(new char[] { ',' });

            // Both vendor lists are inlined as constant columns, so every item row of the RFQ
            // carries the same two strings. Style 120 formats a date as yyyy-mm-dd hh:mi:ss, and
            // varchar(10) keeps only the date part, for example 2024-03-05.
            string sql2 = @"select companycode as 公司代码,COSTANALYSISTEMPLATE as 成本分析模板 ,CREATEDATE as 创建日期,CreateTime as 创建时间,CREATEUSER as 创建用户,HASCOSTDETAILS as 成本明细,ISINCLUDETAX as 是否含税,ITEMCLASSID as 物料分类代码,
                b.itemcode as 物料代码,b.itemname as 物料名称, b.ITEMTYPE AS 物料类型,a.invstd as 物料规格,logdate as 更新日期,logtime as 更新时间,LOGUSER as 更新用户,memo as 备注,PRINCINGITEMCODE as 定价物料编码,REFERPRICE as 参考价格,CURRENCY as 币种,REQUESTQUANTITY as 预计需求量,RFQCODE as 询价单编码,RFQITEMREFERCODE as 文件路径,Convert(varchar(10),startdate,120) as 有效期开始,
               unit as 单位,B.ID,b.workpoint,'" + baojiashang + "' as 已报价供应商,'" + weibaojiashang + "' AS 未报价供应商  from lantaviaSORRFQ2NORMALITEM b " +
                "left  join ICSINVENTORY a on a.invcode=b.itemcode and a.workpoint=b.workpoint"
                + @"
               where RFQCODE='" + rfqno + @"'
                ";
            DataTable dt2 = Repository().FindDataSetBySql(sql2).Tables[0];
            return dt2;
        }
        /// <summary>
        /// 所属供应商
        /// </summary>
        /// <returns></returns>
        public DataTable GetRfqSup(string rfqno)
        {
            // Returns one row per vendor link, with its latest quotation code. The quotation join
            // matches vendor, RFQ and workpoint, so a vendor with several quotations appears once
            // per quotation, and one with none has a null code.
            string sql = @"select lantaviaSORRFQ2VENDOR.COMPANYCODE as 公司代码,lantaviaSORRFQ2VENDOR.CREATEDATE as 创建日期,lantaviaSORRFQ2VENDOR.CREATETIME as 创建时间,lantaviaSORRFQ2VENDOR.CREATEUSER as 创建用户,CURRENCY as 供应商币别,
                           ISCLOSED as 是否关闭,ISQUOTED as 是否所有物料已报价,ISSHOWPRICE as 是否显示参考价,locationcode as 供应商地点代码,lantaviaSORRFQ2VENDOR.logdate as 更新日期,
                           lantaviaSORRFQ2VENDOR.logtime as 更新时间 ,lantaviaSORRFQ2VENDOR.LOGUSER as 更新用户,paymentcondition as 供应商付款条件,PRINCINGVENDORCODE,lantaviaSORRFQ2VENDOR.RFQCODE as 询价单编码,TAXRATE as 供应商税率,
                           lantaviaSORRFQ2VENDOR.VENDORCODE as 供应商代码,VenName as 供应商名称,VENDORTYPE as 供应商类型,VENPERSON AS 联系人,venhand as 联系人电话,lantaviaSORRFQ2VENDOR.CauseOff AS 关闭原因,lantaviaSORRFQ2VENDOR.ID,lantaviaSORRFQ2VENDOR.workpoint,c.QUOTATIONCODE as 最新报价单号 FROM lantaviaSORRFQ2VENDOR
                           left join icsvendor on LANTAVIAVendor.vencode=lantaviaSORRFQ2VENDOR.VENDORCODE and LANTAVIAVendor.WorkPoint=lantaviaSORRFQ2VENDOR.WorkPoint
                           left join lantaviaSORQUOTATION c on c.vendorcode=lantaviaSORRFQ2VENDOR.VENDORCODE and c.rfqcode=lantaviaSORRFQ2VENDOR.RFQCODE and c.WorkPoint=lantaviaSORRFQ2VENDOR.WorkPoint
                           where lantaviaSORRFQ2VENDOR.RFQCODE='" + EscapeSql(rfqno) + @"' 
                ";
            DataTable menuTable = Repository().FindDataSetBySql(sql).Tables[0];
            return menuTable;
        }
        /// <summary>
        /// 所属供应商
        /// </summary>
        /// <returns></returns>
        public DataTable GetRfqSup(string rfqno,string invcode, string workpoint, string queryJson, ref Pagination jqgridparam)
        {
            // queryJson must contain the keys InvCode, InvName, ItemCode and ItemName, because a
            // missing key makes the ToString calls below throw.
            var queryParam = Json.ToJObject(queryJson);
            //查询条件 

            string sql = @"select lantaviaSORRFQ2VENDOR.COMPANYCODE as 公司代码,lantaviaSORRFQ2VENDOR.CREATEDATE as 创建日期,lantaviaSORRFQ2VENDOR.CREATETIME as 创建时间,lantaviaSORRFQ2VENDOR.CREATEUSER as 创建用户,lantaviaSORRFQ2VENDOR.CURRENCY as 供应商币别,
                ISCLOSED as 是否关闭,ISQUOTED as 是否所有物料已报价,ISSHOWPRICE as 是否显示参考价,locationcode as 供应商地点代码,lantaviaSORRFQ2VENDOR.logdate as 更新日期,
         lantaviaSORRFQ2VENDOR.logtime as 更新时间 ,lantaviaSORRFQ2VENDOR.LOGUSER as 更新用户,paymentcondition as 供应商付款条件,PRINCINGVENDORCODE,lantaviaSORRFQ2VENDOR.RFQCODE as 询价单编码,TAXRATE as 供应商税率,
lantaviaSORRFQ2VENDOR.VENDORCODE as 供应商代码,cVenName as 供应商名称,VENDORTYPE as 供应商类型,CVENPERSON AS 联系人,cvenhand as 联系人电话,isnull(d.VENDORREJECTREASON,'') AS 关闭原因,lantaviaSORRFQ2VENDOR.workpoint,c.QUOTATIONCODE as 最新报价单号,D.QUOPRICE AS 最新报价,
CASE D.QUOSTATUS
WHEN 'Pending' THEN '待确认'
WHEN 'InitApprove' THEN '初审同意'
WHEN 'InitReject' THEN '初审拒绝'
WHEN 'PricingAppraising' THEN '定价审核中'
WHEN 'PricingApprove' THEN '定价通过'
WHEN 'PricingReject' THEN '定价拒绝'
WHEN 'RFCancel' THEN '询价取消'
WHEN 'VendorCheck' THEN '供方拒绝报价'
end as 报价状态,
CASE D.QUOSTATUS
WHEN 'Pending' THEN '待确认'
WHEN 'InitApprove' THEN '初审同意'
WHEN 'InitReject' THEN '初审拒绝'
WHEN 'PricingAppraising' THEN '定价审核中'
WHEN 'PricingApprove' THEN '定价通过'
WHEN 'PricingReject' THEN '定价拒绝'
WHEN 'RFCancel' THEN '询价取消'
WHEN 'VendorCheck' THEN '供方拒绝报价'
end as 报价状态Hidden,
d.QUOBUYERPRICE AS 协商价格,
COSTDETAILSREFERCODE AS 成本明细,
e.RFQITEMREFERCODE as 规格书,
d.VENDORMEMO as 供方备注,e.ITEMCODE,e.ITEMNAME,d.ADDITION1 as PricingRemark
FROM lantaviaSORRFQ2VENDOR
left join icsvendor on LANTAVIAVendor.cvencode=lantaviaSORRFQ2VENDOR.VENDORCODE
left join lantaviaSORQUOTATION c on c.vendorcode=lantaviaSORRFQ2VENDOR.VENDORCODE and c.rfqcode=lantaviaSORRFQ2VENDOR.RFQCODE
left join lantaviaSORQUODETAILNORMAL d on d.QUOTATIONCODE=c.QUOTATIONCODE 
left join lantaviaSORRFQ2NORMALITEM e  on e.RFQCODE=lantaviaSORRFQ2VENDOR.RFQCODE and d.itemcode=e.itemcode
where lantaviaSORRFQ2VENDOR.RFQCODE=@RfqCode AND ISNULL(c.QUOTATIONCODE,'')<>''  ";//剔除无报价单的供应商
            // The query yields one row per quoted item of each vendor's quotation. Both status
            // columns map the same status codes to display text, and any unlisted status becomes
            // null. This query passes the RFQ code as a parameter rather than inlining it.
            List<DbParameter> dbParameter = new List<DbParameter>();
            dbParameter.Add(new SqlParameter("@RfqCode", rfqno ?? ""));
           // Each non-empty filter appends a substring match, like '%' + @p + '%', with the value
           // bound as a parameter. InvCode filters the vendor code, and InvName filters the vendor
           // name.
           if (!string.IsNullOrEmpty(queryParam["InvCode"].ToString()))
            {
                sql = sql + " and lantaviaSORRFQ2VENDOR.VENDORCODE like '%' + @InvCode + '%' ";
                dbParameter.Add(new SqlParameter("@InvCode", queryParam["InvCode"].ToString()));
            }
            if (!string.IsNullOrEmpty(queryParam["InvName"].ToString()))
            {
                sql = sql + " and cVenName like '%' + @InvName + '%' ";
                dbParameter.Add(new SqlParameter("@InvName", queryParam["InvName"].ToString()));
            }
            if (!string.IsNullOrEmpty(queryParam["ItemCode"].ToString()))
            {
                sql = sql + " and e.ITEMCODE like '%' + @ItemCode + '%' ";
                dbParameter.Add(new SqlParameter("@ItemCode", queryParam["ItemCode"].ToString()));
            }
            if (!string.IsNullOrEmpty(queryParam["ItemName"].ToString()))
            {
                sql = sql + " and e.ITEMNAME like '%' + @ItemName + '%' ";
                dbParameter.Add(new SqlParameter("@ItemName", queryParam["ItemName"].ToString()));
            }
            // Blank or whitespace-only workpoint values add no filter; otherwise only rows whose
            // RFQ item has that workpoint are kept.
            if (!string.IsNullOrWhiteSpace(workpoint))
            {
                sql = sql + " and e.WorkPoint=@WorkPoint";
                dbParameter.Add(new SqlParameter("@WorkPoint", workpoint));
            }
            // Paging runs through the repository, which receives the pagination object by
            // reference.
            return Repository().FindTablePageBySql(sql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Writes the negotiated price of each posted row to the quotation detail matched by
        /// quotation code and item code.
        /// </summary>
        public string SaveSCprice(string json)
        {
            try
            {
                JArray ja = JArray.Parse(json);
                string price = "";
                for (int i = 0; i < ja.Count; i++)
                {
                    // A missing 协商价格 key gives null, which Convert.ToDecimal turns into 0. A
                    // non-numeric value throws, and the catch below returns the error text.
                    decimal pri = Convert.ToDecimal(ja[i]["协商价格"]);

                    // The price is inserted as an unquoted numeric literal, while the quotation
                    // code and the Invcode item code are escaped and quoted.
                    string sql = @"update lantaviaSORQUODETAILNORMAL set QUOBUYERPRICE=" + pri.ToString() + " where QUOTATIONCODE='" + EscapeSql(Convert.ToString(ja[i]["最新报价单号"])) + "' and ITEMCODE='" + EscapeSql(Convert.ToString(ja[i]["Invcode"])) + "' ";
                    int k = DbHelper.ExecuteNonQuery(CommandType.Text, sql);
                    // The result reflects only the last element, because each pass overwrites it.
                    // An earlier failure can therefore be hidden by a later success, and an empty
                    // array returns "".
                    if (k <= 0)
                        price = "保存失败";
                    else
                        price = "保存成功";
                }
                return price;
            }
            catch (Exception ex)
            {
                // On an exception, the rows updated before the failing element stay updated, and
                // the message is returned instead of being thrown.
                return ex.Message;
            }

        }
        #endregion 报价详情
    }
}
