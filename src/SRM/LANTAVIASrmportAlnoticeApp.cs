/*
 * Backs the portal notice screens: a paged, filterable notice list, a notice-type lookup, upsert
 * of notices from a JSON array, deletion by id list, single-notice fetch, and saving an uploaded
 * attachment to disk. Reads and deletes go through the shared repository and SqlHelper, while
 * saving opens its own SqlConnection and transaction, so every notice in one call commits or rolls
 * back together. The upload writes the posted file under ~/File/GGFile/ after rejecting extensions
 * found in a block list.
 */
using Newtonsoft.Json.Linq;
using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 门户公告模块方法
    /// </summary>
    public class LANTAVIASrmportAlnoticeApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// 获取公告GRID信息
        /// </summary>
        /// <param name="queryJson">查询条件</param>
        /// <param name="jqgridparam">分页控件</param>
        /// <returns>返回数据</returns>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            // With a non-blank queryJson the JObject indexer below must find NoticeContent,
            // NoticeTitle, TimeFrom, TimeTo and Status (empty values are fine); an absent key
            // yields null and ToString throws.
            var queryParam = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            // CONVERT style 23 turns NoValidDate and CreateDate into year-month-day text without
            // time, and IsOutPottal '1' is shown as '是' while anything else, NULL included, falls
            // to the ELSE label '否'.
            var sqlstr = "select "+
                            "NoticeContent,"+
                            "NoticeID,"+
                            "NoticeTitle,"+
                            "NoticeType,"+
                             "CONVERT(NVARCHAR(20),NoValidDate,23) AS   NoValidDate,"+
                            "Status,"+
                            "UserCode,"+
                            "VendorStatus,"+
                            "ViewCount,"+
                            "VISIBility,"+
                            "CASE when IsOutPottal='1' THEN '是'ELSE '否' END IsOutPottal,"+
                            "CONVERT(NVARCHAR(20),CreateDate,23) AS  CreateDate" +
                            "  from ICSSRMPORTALNOTICE a Where 1=1 ";
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["NoticeContent"].ToString()))
                {
                    // Content and title are substring matches, with the % wildcards added in SQL
                    // around the parameter value.
                    sqlstr = sqlstr + " and NoticeContent like '%'+@NoticeContent+'%' ";
                    parameter.Add(new SqlParameter("@NoticeContent", queryParam["NoticeContent"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["NoticeTitle"].ToString()))
                {
                    sqlstr = sqlstr + " and NoticeTitle like '%'+@NoticeTitle+'%' ";
                    parameter.Add(new SqlParameter("@NoticeTitle", queryParam["NoticeTitle"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["TimeFrom"].ToString()))
                {
                    // TimeFrom bounds StarTime and TimeTo bounds EndTime, so with both given the
                    // notice's span must lie inside the range.
                    sqlstr = sqlstr + " and a.StarTime >= @TimeFrom ";
                    parameter.Add(new SqlParameter("@TimeFrom", queryParam["TimeFrom"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["TimeTo"].ToString()))
                {
                    sqlstr = sqlstr + " and a.EndTime <= @TimeTo ";
                    parameter.Add(new SqlParameter("@TimeTo", queryParam["TimeTo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["Status"].ToString()))
                {
                    // Status is matched exactly, unlike the substring matches on content and
                    // title.
                    sqlstr = sqlstr + " and a.Status =@Status";
                    parameter.Add(new SqlParameter("@Status", queryParam["Status"].ToString()));
                }
            }
            // The Pagination is passed by ref so the repository can write paging results back into
            // the caller's object.
            return this.Repository().FindTablePageBySql(sqlstr.ToString(), parameter.ToArray(), ref jqgridparam);
        }


        /// <summary>
        /// 获取公告类型
        /// </summary>
        /// <returns>返回数据</returns>
        public DataTable GetNOTICETYPE()
        {
            string strSql = string.Empty;

            string BidCode = "";


            // UNION adds a leading blank code/name row as an empty choice and also removes
            // duplicate rows; there is no ORDER BY, so the blank row's position in the result is
            // not fixed.
            string sql = @"SELECT '' as F_ItemCode,'' as F_ItemName
                               Union
                               select  F_ItemCode,b.F_ItemName from [dbo].[Sys_SRM_Items] a
                               LEFT JOIN [dbo].[Sys_SRM_ItemsDetail] b on a.F_Id=b.F_itemID
							   where F_EnCode='NOTICETYPE'";
            sql = string.Format(sql, BidCode);
            var dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { });
            return dt;
        }


        /// <summary>
        /// 保存门户公告
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="ID"></param>
        public void SubmitSrmportAlnotice(string queryJson,string ID)
        {
            try
            {
                DataTable dt = new DataTable();
                List<DbParameter> parameter = new List<DbParameter>();
               
                var sqlstr = string.Empty;
                // queryJson is a JSON array of notices, and every element is written against the
                // same ID argument.
                ICSSRMPORTALNOTICEModel[] model = Newtonsoft.Json.JsonConvert.DeserializeObject<ICSSRMPORTALNOTICEModel[]>(queryJson);


                string strsql = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
               
                SqlConnection conn = new SqlConnection(strsql);

                // The connection is opened outside the inner try, so a failure to open goes
                // straight to the outer catch without a rollback.
                conn.Open();
                // 开启事务
                SqlTransaction trans = conn.BeginTransaction();
                SqlCommand myComm = new SqlCommand();//创建command对象
                myComm.Transaction = trans;
                myComm.Connection = conn;

                try
                {
                    #region
                    // The current operator is read once and stamped as creator, editor and
                    // UserCode on every notice in the loop.
                    string UserCode = OperatorProvider.Provider.GetCurrent().UserCode;

                    string CompanyCode = OperatorProvider.Provider.GetCurrent().Location.Replace("'", "");
                    foreach (ICSSRMPORTALNOTICEModel modeltail in model)
                    {

                        // Upsert keyed on the ID argument, not on a notice field: an unknown or
                        // empty ID inserts a row whose NOTICEID comes from NEWID(), so the passed
                        // ID is not the stored key; an existing ID updates that row. With two
                        // notices and a blank ID both are inserted, while with an existing ID both
                        // update the same row and the last one wins.
                        sqlstr = @"IF NOT EXISTS(SELECT * FROM dbo.ICSSRMPORTALNOTICE WHERE NoticeID=@ID)
                                BEGIN
                                INSERT INTO dbo.ICSSRMPORTALNOTICE
                                (CompanyCode
                                ,CreateDate
                                ,CreateUser
                                ,IsOutPottal
                                ,LogDate
                                ,LogUser
                                ,NoticeContent
                                ,NoticeTitle
                                ,NoticeType
                                ,NoValidDate
                                ,Status
                                ,UserCode
                                ,VendorStatus
                                ,ViewCount
                                ,VISIBility
                                ,NOTICEID
                                )
                                VALUES
                                ( 
                                 @CompanyCode  
                                ,@CreateDate  
                                ,@CreateUser
                                ,@IsOutPottal
                                ,@LogDate
                                ,@LogUser
                                ,@NoticeContent
                                ,@NoticeTitle
                                ,@NoticeType
                                ,@NoValidDate
                                ,@Status
                                ,@UserCode
                                ,@VendorStatus
                                ,@ViewCount
                                ,@VISIBility
                               	,NEWID()
                                )
                                END
                                ELSE
                                BEGIN
                                 UPDATE dbo.ICSSRMPORTALNOTICE SET
                                 CompanyCode=@CompanyCode
                                ,CreateDate=@CreateDate
                                ,CreateUser=@CreateUser
                                ,IsOutPottal=@IsOutPottal
                                ,LogDate=@LogDate
                                ,LogUser=@LogUser
                                ,NoticeContent=@NoticeContent
                                ,NoticeTitle=@NoticeTitle
                                ,NoticeType=@NoticeType
                                ,NoValidDate=@NoValidDate
                                ,UserCode=@UserCode
                                ,VendorStatus=@VendorStatus
                                ,VISIBility=@VISIBility
                                WHERE NOTICEID=@ID
                                END";
                        // Status defaults to "0" when null or empty, and ViewCount starts at 1;
                        // both are used only by the insert branch because the update sets neither,
                        // while the update does overwrite CreateDate and CreateUser.
                        SqlParameter[] SqlParameterRC = new SqlParameter[]
                                        {
                                    new SqlParameter("@CompanyCode", modeltail.CompanyCode),
                                    new SqlParameter("@CreateDate",DateTime.Now.ToString("yyyy-MM-dd")),
                                    new SqlParameter("@CreateUser", UserCode),
                                    new SqlParameter("@IsOutPottal", modeltail.IsOutPottal),
                                    new SqlParameter("@LogDate", DateTime.Now.ToString("yyyy-MM-dd")),
                                    new SqlParameter("@LogUser", UserCode),
                                    new SqlParameter("@NoticeContent",modeltail.NoticeContent),
                                    new SqlParameter("@NoticeTitle", modeltail.NoticeTitle),
                                    new SqlParameter("@NoticeType", modeltail.NoticeType),
                                    new SqlParameter("@NoValidDate", modeltail.NoValidDate),
                                    new SqlParameter("@ID", ID),
                                    new SqlParameter("@Status", modeltail.Status==""||modeltail.Status==null?"0": modeltail.Status),
                                    new SqlParameter("@UserCode", UserCode),
                                    new SqlParameter("@VendorStatus", modeltail.VendorStatus),
                                    new SqlParameter("@ViewCount",1),
                                    new SqlParameter("@VISIBility",modeltail.VISIBility),
                                   
                                        };
                        //执行插入操作
                        SqlCommandHelper.CmdExecuteNonQuery(sqlstr, SqlParameterRC, myComm);

                    }
                    // The commit happens once after the loop, so all notices in the array are
                    // saved together or not at all.
                    myComm.Transaction.Commit();
                    #endregion
                }
                catch (Exception ex)
                {
                    // The rollback undoes every notice written so far; the rethrown exception
                    // keeps only the original message text.
                    myComm.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers deserialization, configuration and connection opening,
                // and rethrows the message text the same way.
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        ///  根据主键删除记录
        /// </summary>
        /// <param name="NoticeID"></param>
        /// <returns></returns>
        public string DeleteSrmportAlnotice(string NoticeID)
        {
            string UserCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string CreateUser = OperatorProvider.Provider.GetCurrent().UserCode;
            // A null NoticeID throws here, before the try, so it surfaces as an exception rather
            // than a returned message. Leading and trailing quotes and trailing commas are
            // stripped, e.g. "a1,b2," wrapped in double quotes becomes a1,b2, so a trailing comma
            // does not produce an empty key.
            NoticeID = NoticeID.TrimStart('"').TrimEnd('"').TrimEnd(',');
            string sqlstr = string.Empty;
            sqlstr = @"delete FROM ICSSRMPORTALNOTICE where NOTICEID in ({0})";
            string[] keys = NoticeID.Split(',');
            List<SqlParameter> keyParams = new List<SqlParameter>();
            List<string> keyNames = new List<string>();
            for (int i = 0; i < keys.Length; i++)
            {
                keyNames.Add("@Key" + i);
                // Each id gets its own @KeyN parameter after trimming whitespace and quotes,
                // giving IN (@Key0,@Key1) for two ids.
                keyParams.Add(new SqlParameter("@Key" + i, keys[i].Trim().Trim('\'', '"')));
            }
            sqlstr = string.Format(sqlstr, string.Join(",", keyNames));
            string mssage = "";
            // A database error is caught and its text returned; an empty string means the delete
            // ran without throwing.
            try
            {
                SqlHelper.ExecuteNonQuery(sqlstr, keyParams.ToArray());
            }
            catch (Exception exMessage)
            {
                mssage = exMessage.Message;
            }
            return mssage;
        }


        /// <summary>
        ///  根据主键获取记录
        /// </summary>
        /// <param name="NoticeID"></param>
        /// <returns></returns>
        public DataTable LANTAVIASrmportAlnoticeByCreate(string NoticeID)
        {
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            string strSql = string.Empty;
            // Unlike the grid query, NoValidDate and CreateDate come back unformatted, IsOutPottal
            // keeps its raw value, and COMPANYCODE is included.
            strSql =@"select 
                            NoticeContent,
                            NoticeID,
                            NoticeTitle,
                            NoticeType,
                            NoValidDate,
                            Status,
                            UserCode,
                            VendorStatus,
                            ViewCount,
                            VISIBility,
                            IsOutPottal,
                            CreateDate
                            ,COMPANYCODE
                            from ICSSRMPORTALNOTICE Where 1=1 ";
            // The id is embedded as a literal with its single quotes doubled; null becomes an
            // empty string and matches only a NoticeID equal to ''.
            strSql += " and NoticeID='" + (NoticeID ?? "").Replace("'", "''") + "'";
            return this.Repository().FindTableBySql(strSql.ToString());
        }

        /// <summary>
        /// 服务器可执行的文件类型，不允许作为附件保存
        /// </summary>
        private static readonly string[] BlockedExtensions = new string[]
        {
            ".aspx", ".asp", ".ascx", ".ashx", ".asmx", ".asax", ".axd", ".svc", ".config",
            ".cshtml", ".vbhtml", ".master", ".soap", ".rem", ".cer", ".asa", ".cdx", ".idc",
            ".shtml", ".shtm", ".stm"
        };

        /// <summary>
        /// 上传公告附件
        /// </summary>
        public  object ImportOrder()
        {
            // The file must be posted in the form field txt_file; if it is absent the indexer
            // returns null and the next line throws.
            HttpPostedFile file = HttpContext.Current.Request.Files["txt_file"];
            //文件名
            string FileName = Path.GetFileNameWithoutExtension(file.FileName) + Path.GetExtension(file.FileName);
            // Joining the name without extension and the extension keeps only the file-name part,
            // with no client directory. Trailing dots and spaces are trimmed and the extension is
            // lower-cased before the block-list check, so 'a.ASPX ' yields '.aspx' and is
            // rejected.
            string fileExt = Path.GetExtension(FileName.TrimEnd('.', ' ')).ToLowerInvariant();
            if (BlockedExtensions.Contains(fileExt))
            {
                throw new Exception("不支持的文件类型");
            }
            // The target folder is created on the first upload.
            string filePath = HttpContext.Current.Server.MapPath("~/File/GGFile/");
           
            if (!Directory.Exists(filePath)) {
                Directory.CreateDirectory(filePath);
            }

            // The file is saved under its own name, and FileMode.Create truncates an existing
            // file, so an upload with the same name replaces the earlier one.
            string saveUrl = HttpContext.Current.Server.MapPath("~/File/GGFile/" + FileName);


            //获取文件大小
            int length = file.ContentLength;
            //建立一个字节数组
            byte[] barry = new byte[length];
            //把上传文件读到流中
            file.InputStream.Read(barry, 0, length);
            //以指定的路径和名称建立文件流,创建文件
            FileStream fs = new FileStream(saveUrl, FileMode.Create);
            //向文件流写入数据
            fs.Write(barry, 0, barry.Length);
            fs.Flush();
            fs.Close();
            fs.Dispose();
            // Returns an empty string on success; failures surface as exceptions.
            return "";
        }
    


    }
}
