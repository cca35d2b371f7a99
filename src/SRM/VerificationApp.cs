/*
 * Serves the vendor certification review screen with five operations: a paged, filtered list of
 * certification items joined to their valid detail row; a purchasing approval that records vendor
 * type and level; a final approval; a purchasing rejection that can also expire detail rows and
 * end-date the vendor in the ERP database; and an unpaged export of the same list with Chinese
 * column headings. The list and the export build the same query and filters and differ only in how
 * filters arrive and how rows are returned. The three write methods return "" on success or the
 * exception message on failure. SplitList and QuoteList normalise the comma lists these methods
 * receive.
 */
using AlviZo.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlviZo.Data;
using AlviZo.Data.Extensions;
using AlviZo.Code;
using AlviZo.Domain.Entity.SystemManage;
using System.Data.SqlClient;
using AlviZo.Domain._03_Entity.SRM;
using Newtonsoft.Json;
using BrilaTro.SendMail;
using Newtonsoft.Json.Linq;
using System.Net.Mail;
using System.Data.Common;

namespace AlviZo.Application.SRM
{
    public class VerificationApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// 获取供应商认证列表DataTable
        /// </summary>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {
            DataTable TS = new DataTable();
            var queryParam = queryJson.ToJObject();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // The inner join keeps only detail rows whose STATUS is '有效', and items in state 'New'
            // are excluded. TEMPVENDORCODE is the pre-vendor code found by vendor code (f) when no
            // pre-vendor matches the user's account (e), and otherwise the user's account. Each
            // filter below is appended with AND.
            var tsql = @"select a.ID, b.GGUID,a.VENDORCODE,c.VenName cVenName,a.AUDITRESULT,a.AUDITRESULT as AUDITRESULTS,a.CERTIFICATETPYECODE,a.CERTIFICATETYPENAME,a.CERTIFICATEITEMCODE,a.CERTIFICATEITEMNAME,
                            a.ISKEYTASK,a.NEEDUPLOADFILE,b.BEGINDATE,b.ENDDATE,b.CERTIFICATETYPENFilePath,b.CERTIFICATETYPENFileName,a.CREATEDATE as MODIFIEDTIME,a.WorkPoint,
                            b.CERTIFICATIONINSTITUTIONS,b.CERTIFICATENO,b.CERTIFICATETYPENAME as BCERTIFICATETYPENAME,a.Remark as Remark,b.Type,b.ADDITION1,
                            case when  isnull(e.TEMPVENDORCODE,'')='' then f.TEMPVENDORCODE else d.F_Account end  as TEMPVENDORCODE,a.VenType,a.Supplierlevel
                            from ICSCERTIFICATEITEM a 
                             inner join ICSCERTIFICATEITEMDETAIL b on a.ID=b.GGUID and a.WorkPoint=b.WorkPoint and b.STATUS='有效'
                            left join  LANTAVIAVendor c on a.VENDORCODE=c.VenCode and b.WorkPoint=c.WorkPoint
							left join  Sys_SRM_User d on c.VenCode=d.F_VenCode and c.WorkPoint=d.F_Location
							left join ICSPREVENDOR e on d.F_Account=e.TEMPVENDORCODE and a.WorkPoint=e.WorkPoint
							left join ICSPREVENDOR f on c.VenCode=f.VenCode and a.WorkPoint=f.WorkPoint
							where a.AUDITRESULT<>'New'
                          ";

            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                // JObject's indexer returns null for a missing key, and calling ToString on it
                // throws. Every filter key must therefore be present in queryJson, even if its
                // value is empty.
                if (!string.IsNullOrWhiteSpace(queryParam["CERTIFICATETYPENAME"].ToString()))
                {
                    tsql += " and a.CERTIFICATETYPENAME like @CERTIFICATETYPENAME ";
                    // The text filters are substring matches: each value is wrapped in % and bound
                    // as a parameter.
                    dbParameter.Add(new SqlParameter("@CERTIFICATETYPENAME", "%" + queryParam["CERTIFICATETYPENAME"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["CERTIFICATEITEMNAME"].ToString()))
                {
                    tsql += " and a.CERTIFICATEITEMNAME like @CERTIFICATEITEMNAME ";
                    dbParameter.Add(new SqlParameter("@CERTIFICATEITEMNAME", "%" + queryParam["CERTIFICATEITEMNAME"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VENDORCODE"].ToString()))
                {
                    tsql += " and a.VENDORCODE like @VENDORCODE ";
                    dbParameter.Add(new SqlParameter("@VENDORCODE", "%" + queryParam["VENDORCODE"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VENDORCODEName"].ToString()))
                {
                    tsql += " and c.VenName like @VENDORCODEName ";
                    dbParameter.Add(new SqlParameter("@VENDORCODEName", "%" + queryParam["VENDORCODEName"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["TimeFrom"].ToString()))
                {
                    // The date bounds filter on MODIFIEDDATE, not on the CREATEDATE column the
                    // grid shows as MODIFIEDTIME. The values are bound as strings for SQL Server
                    // to convert.
                    tsql += " and a.MODIFIEDDATE >= @TimeFrom ";
                    dbParameter.Add(new SqlParameter("@TimeFrom", queryParam["TimeFrom"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["TimeTo"].ToString()))
                {
                    tsql += " and a.MODIFIEDDATE <= @TimeTo ";
                    dbParameter.Add(new SqlParameter("@TimeTo", queryParam["TimeTo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["status"].ToString()))
                {
                    // Each status value gets its own numbered parameter. For example,
                    // "PurchasingPass,'Pass'" binds @status0='PurchasingPass' and @status1='Pass',
                    // giving "in( @status0,@status1)". If every entry is blank, as with ",", the
                    // clause becomes IN (NULL) and matches no row.
                    string[] statusValues = SplitList(queryParam["status"].ToString());
                    List<string> statusNames = new List<string>();
                    for (int i = 0; i < statusValues.Length; i++)
                    {
                        statusNames.Add("@status" + i);
                        dbParameter.Add(new SqlParameter("@status" + i, statusValues[i]));
                    }
                    tsql += " and a.AUDITRESULT in( " + (statusNames.Count > 0 ? string.Join(",", statusNames) : "NULL") + ") ";
                }

            }

            // Non-admin operators see only their plants. Location is inserted as SQL text after a
            // trailing comma is trimmed, so it must already be a comma list of quoted literals.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                tsql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }

            // Roles whose code contains "Vendor" are further limited to vendors whose name equals
            // the operator's user name. This test is independent of the admin check above.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                tsql += " and c.VenCode in (SELECT VenCode FROM LANTAVIAVendor where VenName =@UserName)";
                dbParameter.Add(new SqlParameter("@UserName", OperatorProvider.Provider.GetCurrent().UserName ?? ""));
            }
            // Paging is handed to the repository, which receives jqgridparam by reference.
            return this.Repository().FindTablePageBySql(tsql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// 认证
        /// </summary>
        /// <returns></returns>
        public string Audit(string keyValue)
        {

            string results = "";
            string s = string.Empty;
            try
            {
                // keyValue must be a JSON array of objects, each with ID, WorkPoint, VenType and
                // Supplierlevel. Bad JSON or a missing key throws, and the catch below returns the
                // message.
                JArray data = (JArray)JsonConvert.DeserializeObject(keyValue);

                foreach (JObject item in data)
                {
                    // Each item appends a fresh template, and then the whole accumulated text is
                    // formatted again. Earlier statements have no placeholders left, so only the
                    // new one takes this item's values, with single quotes doubled.
                    s += "UPDATE ICSCERTIFICATEITEM SET AUDITRESULT = 'PurchasingPass',VenType='{2}',Supplierlevel='{3}' WHERE ID ='{0}' and WorkPoint='{1}' ";

                    s = string.Format(s, item["ID"].ToString().Replace("'", "''"), item["WorkPoint"].ToString().Replace("'", "''"), item["VenType"].ToString().Replace("'", "''"), item["Supplierlevel"].ToString().Replace("'", "''"));

                }
                // All the statements go in one call. An empty array sends an empty string.
                SqlHelper.CmdExecuteNonQueryLi(s);

            }
            catch (Exception e)
            {
                // Any parse or SQL failure comes back as its message; an empty result means
                // success.
                results = e.Message;
            }
            return results;
        }

        /// <summary>
        /// Final approval sets 'Pass' on the given IDs within one WorkPoint. Both arguments carry
        /// one wrapper character at each end, which Substring removes. An argument shorter than two
        /// characters throws, and its message is returned.
        /// </summary>
        public string AuditJL(string keyValue, string WorkPoint)
        {
            string results = "";

            try
            {
                keyValue = keyValue.Substring(1, keyValue.Length - 2);
                WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
                string s = string.Empty;
                s = "UPDATE ICSCERTIFICATEITEM SET AUDITRESULT = 'Pass' WHERE ID IN ({0}) and WorkPoint='{1}' ";

                // QuoteList turns "a,'b'" into "'a','b'". An empty list produces "IN ()", which
                // fails in SQL, and that error is returned.
                s = string.Format(s, QuoteList(keyValue), WorkPoint.Replace("'", "''"));

                SqlHelper.ExecuteNonQuery(s);

            }
            catch (Exception e)
            {
                results = e.Message;
            }
            return results;
        }
        /// <summary>
        /// 采购撤销
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public string CancelAudit(string keyValue, string WorkPoint, string VENDORCODE, string Type, string Remark)
        {
            string results = "";
            string s = "";
            string sql = string.Empty;
            //获取ERP数据库地址
            string sqls = @"SELECT DBIpAddress,DBName FROM dbo.Sys_DataBase WHERE DBSourceName='ERP'";
            // The ERP server and database names are read before the try block. A missing 'ERP' row
            // therefore throws out of the method instead of being returned as a message.
            DataTable dts = SqlHelper.GetDataTableBySql(sqls);
            string DBIpAddress = dts.Rows[0]["DBIpAddress"].ToString();
            string DBName = dts.Rows[0]["DBName"].ToString();
            try
            {
                //获取同步标志
                string sqlCode = @"select F_ItemCode from [dbo].[Sys_SRM_Items] a
                               LEFT JOIN [dbo].[Sys_SRM_ItemsDetail] b on a.F_Id=b.F_itemID
							   where F_EnCode='Vendor001'";
                // The sync flag is the first F_ItemCode under 'Vendor001'. With no rows, s stays
                // "" and the ERP update is skipped.
                DataTable dt2 = SqlHelper.GetDataTableBySql(sqlCode);
                if (dt2.Rows.Count > 0)
                {
                    s = dt2.Rows[0]["F_ItemCode"].ToString();
                }

                string CREATEUSER = OperatorProvider.Provider.GetCurrent().UserCode;
                // Like AuditJL, each argument has its first and last character stripped.
                // VENDORCODE is then used as one code.
                keyValue = keyValue.Substring(1, keyValue.Length - 2);
                WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
                VENDORCODE = VENDORCODE.Substring(1, VENDORCODE.Length - 2);
                Type = Type.Substring(1, Type.Length - 2);
                Remark = Remark.Substring(1, Remark.Length - 2);
                // The selected items in the one WorkPoint become 'REJECT', and the remark is
                // stored with its quotes doubled.
                sql += string.Format("UPDATE ICSCERTIFICATEITEM SET AUDITRESULT = 'REJECT',Remark='{2}' WHERE ID IN ({0}) and WorkPoint='{1}' ", QuoteList(keyValue), WorkPoint.Replace("'", "''"), Remark.Replace("'", "''"));

                // Type "1" also expires each item's newest detail row. The TOP 1 subquery, ordered
                // by CREATETIME desc, is the update target, so only that row gets STATUS '失效', the
                // modified stamps and 'REJECT'. This subquery is not filtered by WorkPoint.
                if (Type == "1")
                {
                    foreach (string id in SplitList(keyValue))
                        sql += string.Format(@"update b set b.STATUS='失效',b.MODIFIEDDATE=getdate(),b.MODIFIEDTIME=getdate(),b.MODIFIEDUSER='{0}',b.AUDITRESULT='REJECT' from (select top 1 * from  ICSCERTIFICATEITEMDETAIL a where a.gguid={1} order by a.CREATETIME desc )  b ", (CREATEUSER ?? "").Replace("'", "''"), QuoteList(id));
                }

                // The rejections and detail expiries go in one call. The ERP update runs only if
                // that call does not throw.
                SqlHelper.CmdExecuteNonQueryLi(sql);
                if (s == "1")
                {
                    // When the flag is "1", the vendor's dEndDate in the ERP database is set to
                    // now. The table is reached by a four-part name built from the address and
                    // database read above.
                    string sqlv = string.Format("UPDATE [{0}].{1}.dbo.Vendor set dEndDate=GetDate() where cVenCode='{2}'", DBIpAddress, DBName, VENDORCODE.Replace("'", "''"));
                    SqlHelper.ExecuteNonQuery(sqlv);
                }
            }
            catch (Exception e)
            {
                results = e.Message;
            }
            return results;
        }

        /// <summary>
        /// 导出全部
        /// </summary>
        /// <returns></returns>
        public DataTable ExportAll(string CERTIFICATETYPENAME,
          string CERTIFICATEITEMNAME,
          string VENDORCODE,
          string VENDORCODEName,
          string TimeFrom,
          string TimeTo,
          string status)
        {
            string vendorCode = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);

            List<SqlParameter> dbParameter = new List<SqlParameter>();

            // Uses the same joins and filters as GetGridJson, but labels columns in Chinese and
            // turns flags into text: '0' becomes '是', '1' becomes '否', and other values become
            // null. Supplierlevel appears twice under the same heading.
            var tsqls = @"select 
                            a.VenType 供应商类型,
							a.Supplierlevel 供应商等级,
							a.CERTIFICATETYPENAME 认证类型名称,
							a.CERTIFICATEITEMNAME 认证项目名称,
                            a.VENDORCODE 供应商代码,
                            c.VenName 供应商名称,
                            a.AUDITRESULT as 状态,
                            a.Supplierlevel 供应商等级,
                            CASE WHEN  a.ISKEYTASK='0' THEN '是' WHEN a.ISKEYTASK='1' THEN '否' END  是否关键项,
                            CASE WHEN  a.NEEDUPLOADFILE='0' THEN '是' WHEN a.NEEDUPLOADFILE='1' THEN '否' END  是否传附件,
                            b.BEGINDATE 生效日期,
                            b.ENDDATE 失效日期,
                            a.CREATEDATE as 维护日期,
                            a.Remark as 审核备注,
                            b.ADDITION1 是否长期
                            from ICSCERTIFICATEITEM a 
                            inner join ICSCERTIFICATEITEMDETAIL b on a.ID=b.GGUID and a.WorkPoint=b.WorkPoint and b.STATUS='有效'
                            left join  LANTAVIAVendor c on a.VENDORCODE=c.VenCode and b.WorkPoint=c.WorkPoint
							left join  Sys_SRM_User d on c.VenCode=d.F_VenCode and c.WorkPoint=d.F_Location
							left join ICSPREVENDOR e on d.F_Account=e.TEMPVENDORCODE and a.WorkPoint=e.WorkPoint
							left join ICSPREVENDOR f on c.VenCode=f.VenCode and a.WorkPoint=f.WorkPoint
							where a.AUDITRESULT<>'New'
                          ";

            // Filters arrive here as plain arguments, so a null or blank one is simply skipped.
            // This differs from GetGridJson, which needs every key present.
            if (!string.IsNullOrWhiteSpace(CERTIFICATETYPENAME))
            {
                tsqls += " and a.CERTIFICATETYPENAME like @CERTIFICATETYPENAME ";
                dbParameter.Add(new SqlParameter("@CERTIFICATETYPENAME", "%" + CERTIFICATETYPENAME + "%"));
            }
            if (!string.IsNullOrWhiteSpace(CERTIFICATEITEMNAME))
            {
                tsqls += " and a.CERTIFICATEITEMNAME like @CERTIFICATEITEMNAME ";
                dbParameter.Add(new SqlParameter("@CERTIFICATEITEMNAME", "%" + CERTIFICATEITEMNAME + "%"));
            }
            if (!string.IsNullOrWhiteSpace(VENDORCODE))
            {
                tsqls += " and a.VENDORCODE like @VENDORCODE ";
                dbParameter.Add(new SqlParameter("@VENDORCODE", "%" + VENDORCODE + "%"));
            }
            if (!string.IsNullOrWhiteSpace(VENDORCODEName))
            {
                tsqls += " and c.VenName like @VENDORCODEName ";
                dbParameter.Add(new SqlParameter("@VENDORCODEName", "%" + VENDORCODEName + "%"));
            }
            if (!string.IsNullOrWhiteSpace(TimeFrom))
            {
                tsqls += " and a.MODIFIEDDATE >= @TimeFrom ";
                dbParameter.Add(new SqlParameter("@TimeFrom", TimeFrom));
            }
            if (!string.IsNullOrWhiteSpace(TimeTo))
            {
                tsqls += " and a.MODIFIEDDATE <= @TimeTo ";
                dbParameter.Add(new SqlParameter("@TimeTo", TimeTo));
            }
            if (!string.IsNullOrWhiteSpace(status))
            {
                string[] statusValues = SplitList(status);
                List<string> statusNames = new List<string>();
                for (int i = 0; i < statusValues.Length; i++)
                {
                    statusNames.Add("@status" + i);
                    dbParameter.Add(new SqlParameter("@status" + i, statusValues[i]));
                }
                tsqls += " and a.AUDITRESULT in( " + (statusNames.Count > 0 ? string.Join(",", statusNames) : "NULL") + ") ";
            }

            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                tsqls += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                tsqls += " and c.VenCode in (SELECT VenCode FROM LANTAVIAVendor where VenName =@UserName)";
                dbParameter.Add(new SqlParameter("@UserName", OperatorProvider.Provider.GetCurrent().UserName ?? ""));
            }
            // The whole result is returned unpaged in one table.
            DataTable QUOTATIONCODE = SqlHelper.GetDataTableBySql(tsqls, dbParameter.ToArray());

            return QUOTATIONCODE;
        }

        /// <summary>
        /// Splits on commas, trims spaces and then single quotes from each end of each piece, and
        /// drops empty pieces. For example, " 'A', ,B'" gives ["A","B"], and null gives an empty
        /// array.
        /// </summary>
        private static string[] SplitList(string list)
        {
            return (list ?? "").Split(',').Select(v => v.Trim().Trim('\'')).Where(v => v.Length > 0).ToArray();
        }

        private static string QuoteList(string list)
        {
            // Wraps each piece in quotes after doubling inner quotes, so "A,O'B" gives
            // "'A','O''B'". Empty input gives "".
            return string.Join(",", SplitList(list).Select(v => "'" + v.Replace("'", "''") + "'"));
        }
    }
}
