/*
 * Backs the supplier-portal message screens with raw SQL against a message header table and three
 * side tables for attachment, receiver and send records, all linked by MESSAGEID. The grid query
 * and the single-record query join all four tables with left joins, so a message with several side
 * rows appears once per combination. Saving deserializes a JSON array and, for each message,
 * upserts the header and each side row inside one SqlTransaction that commits only after every
 * message has been written. Deleting removes the given ids from all four tables in one batch and
 * reports a failure as a returned message rather than an exception.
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
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 消息模块方法
    /// </summary>
    public class LANTAVIASrmMessageApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// 获取消息GRID信息
        /// </summary>
        /// <param name="queryJson">查询条件</param>
        /// <param name="jqgridparam">分页控件</param>
        /// <returns>返回数据</returns>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            // queryParam is parsed before the blank check below, and each filter reads its key
            // with the JObject indexer, which yields null for an absent key, so a non-blank
            // queryJson must carry MESSAGETITLE, TimeFrom and TimeTo (empty values are fine) or
            // ToString throws.
            var queryParam = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            // Where 1=1 lets every optional filter below be appended as " and ..." without
            // tracking whether it is the first condition.
            var sqlstr = @"SELECT 
                            a.MESSAGEID
                            ,MESSAGECONTENT
                            ,MESSAGETITLE
                            ,c.USERCODE
                            ,a.CreateDate
                            ,c.VENDORCODE 
                            FROM ICSSRMMESSAGE a 
                          LEFT JOIN ICSSRMMESSAGEATTACHMENT b ON a.MESSAGEID=b.MESSAGEID
                          LEFT JOIN ICSSRMMESSAGEREVEIVER c ON a.MESSAGEID=c.MESSAGEID
                          LEFT JOIN ICSSRMMESSAGETO d ON a.MESSAGEID=d.MESSAGEID
                          Where 1=1 ";
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["MESSAGETITLE"].ToString()))
                {
                    // The title is matched as a substring: the value is passed as a parameter and
                    // SQL adds the % wildcards around it, so 'urgent' becomes LIKE '%urgent%'.
                    sqlstr = sqlstr + " and MESSAGETITLE like '%'+@MESSAGETITLE+'%' ";
                    parameter.Add(new SqlParameter("@MESSAGETITLE", queryParam["MESSAGETITLE"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["TimeFrom"].ToString()))
                {
                    // TimeFrom bounds the StarTime column and TimeTo bounds EndTime, so with both
                    // given a message's whole start-to-end span must lie inside the range; the
                    // values are passed as strings and converted by SQL Server.
                    sqlstr = sqlstr + " and a.StarTime >= @TimeFrom ";
                    parameter.Add(new SqlParameter("@TimeFrom", queryParam["TimeFrom"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["TimeTo"].ToString()))
                {
                    sqlstr = sqlstr + " and a.EndTime <= @TimeTo ";
                    parameter.Add(new SqlParameter("@TimeTo", queryParam["TimeTo"].ToString()));
                }
            }
            // The Pagination is passed by ref so the repository can write paging results back into
            // the caller's object.
            return this.Repository().FindTablePageBySql(sqlstr.ToString(), parameter.ToArray(), ref jqgridparam);
        }



        #region 新增 删除 保存

        /// <summary>
        ///  根据主键删除记录
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string DeleteLANTAVIASrmMessage(string keyValue)
        {
            string UserCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string CreateUser = OperatorProvider.Provider.GetCurrent().UserCode;
            string sqlstr = string.Empty;
            // The {0} placeholder is filled with a generated parameter list, and the four deletes
            // run as one batch in the listed order: header first, then attachment, receiver and
            // send rows.
            sqlstr = @" delete FROM ICSSRMMESSAGE where MESSAGEID in ({0})
                    delete FROM ICSSRMMESSAGEATTACHMENT where MESSAGEID in ({0})
                    delete FROM ICSSRMMESSAGEREVEIVER where MESSAGEID in ({0})
                    delete FROM ICSSRMMESSAGETO where MESSAGEID in ({0})";
            // keyValue is a comma-separated id list; a null value becomes a single empty key, so
            // the batch then targets rows whose MESSAGEID is an empty string.
            string[] keys = (keyValue ?? "").Split(',');
            List<SqlParameter> keyParams = new List<SqlParameter>();
            List<string> keyNames = new List<string>();
            for (int i = 0; i < keys.Length; i++)
            {
                keyNames.Add("@Key" + i);
                // Each id gets its own @KeyN parameter after trimming whitespace and then
                // surrounding quotes, e.g. "'a1', 'b2'" yields @Key0 = a1, @Key1 = b2 and the list
                // IN (@Key0,@Key1).
                keyParams.Add(new SqlParameter("@Key" + i, keys[i].Trim().Trim('\'', '"')));
            }
            sqlstr = string.Format(sqlstr, string.Join(",", keyNames));
            string mssage = "";
            // Any database error is caught and its text returned; an empty return value means the
            // batch ran without throwing.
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
        /// 保存消息
        /// </summary>
        /// <param name="queryJson"></param>
        public void SaveDetail(string queryJson)
        {
            string sqlstr = string.Empty;
            try
            {
                // 邮件设置信息
                string strHost = ConfigurationManager.ConnectionStrings["SendHost"].ConnectionString;
                // Mail settings are read from connectionStrings entries, not appSettings; an entry
                // that is absent makes the indexer return null, and the .ConnectionString access
                // then throws into the outer catch.
                string strPort = ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString;
                // The port defaults to 25 only when the SendPort entry is an empty string; a
                // non-numeric value makes Convert.ToInt32 throw a FormatException.
                int iPort = 25;
                if (!string.IsNullOrEmpty(strPort))
                {
                    iPort = Convert.ToInt32(ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString);
                }
                string strAddress = ConfigurationManager.ConnectionStrings["SendDisplayName"].ConnectionString;
                string strFromAddress = ConfigurationManager.ConnectionStrings["SendAddress"].ConnectionString;
                string strPassword = ConfigurationManager.ConnectionStrings["SendPassword"].ConnectionString;

                // queryJson must be a JSON array of messages; each element is saved independently
                // but within the single transaction opened below.
                ICSSRMMESSAGE[] model = Newtonsoft.Json.JsonConvert.DeserializeObject<ICSSRMMESSAGE[]>(queryJson);



                string strsql = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;

                SqlConnection conn = new SqlConnection(strsql);

                // The connection is opened outside the inner try, so a failure to open skips the
                // rollback and goes straight to the outer catch.
                conn.Open();
                // 开启事务
                SqlTransaction trans = conn.BeginTransaction();
                // One command object carries the transaction and connection, and every statement
                // below is run through this same command so all writes belong to that transaction.
                SqlCommand myComm = new SqlCommand();//创建command对象
                myComm.Transaction = trans;
                myComm.Connection = conn;

                string guid = "";
                try
                {
                    #region
                    // The current operator is read once and stamped as creator, last editor and
                    // receiver/sender user code on every row written in the loop.
                    string UserCode = OperatorProvider.Provider.GetCurrent().UserCode;
                    string UserName = OperatorProvider.Provider.GetCurrent().UserName;
                    foreach (ICSSRMMESSAGE moedel in model)
                    {
                        // A blank MESSAGEID marks a new message and gets a fresh GUID; a supplied
                        // one is reused, so the IF NOT EXISTS blocks below update the existing
                        // rows instead of inserting.
                        if (string.IsNullOrWhiteSpace(moedel.MESSAGEID))
                        {
                            guid = Guid.NewGuid().ToString();
                        }
                        else
                        {
                            guid = moedel.MESSAGEID;
                        }

                        #region 保存消息内容

                        // Upsert keyed on MESSAGEID: the insert sets the creation fields, while
                        // the update branch leaves CREATEDATE and CREATEUSER as first stored.
                        sqlstr = @"IF NOT EXISTS(SELECT * FROM dbo.ICSSRMMESSAGE WHERE MESSAGEID=@MESSAGEID)
                                BEGIN
                                INSERT INTO dbo.ICSSRMMESSAGE
                                    ( MESSAGEID
                                     ,MESSAGECONTENT
                                     ,MESSAGETITLE
                                     ,LOGDATE
                                     ,LogUser
                                     ,CREATEDATE
                                     ,CREATEUSER)
                                VALUES  ( @MESSAGEID
                                      , @MESSAGECONTENT
                                      , @MESSAGETITLE 
                                      , @LOGDATE 
                                      , @LogUser 
                                      , @CREATEDATE
                                      , @CREATEUSER)
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.ICSSRMMESSAGE SET
                                    MESSAGECONTENT=@MESSAGECONTENT
                                    ,MESSAGETITLE=@MESSAGETITLE
                                    ,LOGDATE=@LOGDATE
                                    ,LogUser=@LogUser 
                                    WHERE MESSAGEID=@MESSAGEID 
                                END";
                        // Dates are passed as "yyyy-MM-dd" strings, so only the day is recorded
                        // and the time of day is dropped.
                        SqlParameter[] SqlParameterRC = new SqlParameter[]
                                        {
                                            new SqlParameter("@MESSAGEID", guid),
                                      new SqlParameter("@MESSAGECONTENT",moedel.MessageContent),
                                            new SqlParameter("@MESSAGETITLE",moedel.MessageTitle),
                                            new SqlParameter("@LOGDATE", DateTime.Now.ToString("yyyy-MM-dd")),
                                            new SqlParameter("@LogUser",UserCode),
                                            new SqlParameter("@CREATEDATE", DateTime.Now.ToString("yyyy-MM-dd")),
                                            new SqlParameter("@CREATEUSER", UserCode),
                                        };
                        //执行插入操作
                        SqlCommandHelper.CmdExecuteNonQuery(sqlstr, SqlParameterRC, myComm);
                       
                        #endregion

                        //判断数据附件表中是否有附件涉及Model,如果有修改没有则在添加
                        #region 保存附件信息
                        // 判断是否存在附件
                        if (!string.IsNullOrWhiteSpace(moedel.ATTACHMENTNAME))
                        {
                            // The attachment upsert runs only when ATTACHMENTNAME is non-blank, so
                            // saving without a name keeps any attachment row already stored; a row
                            // with a NewID() key is inserted only when none exists for the
                            // MESSAGEID, otherwise every row with that MESSAGEID is updated.
                            sqlstr = @"IF NOT EXISTS(SELECT * FROM dbo.ICSSRMMESSAGEATTACHMENT WHERE MESSAGEID=@MESSAGEID)
                                BEGIN
                                INSERT INTO dbo.ICSSRMMESSAGEATTACHMENT( ATTACHMENTID,	ATTACHMENTNAME,	ATTACHMENTPATH,	ATTACHMENTURL,	MESSAGEID)
                                                   VALUES  ( NewID(),	@ATTACHMENTNAME,	@ATTACHMENTPATH,	@ATTACHMENTURL,	@MESSAGEID)
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.ICSSRMMESSAGEATTACHMENT SET ATTACHMENTNAME=@ATTACHMENTNAME,ATTACHMENTPATH=@ATTACHMENTPATH,ATTACHMENTURL=@ATTACHMENTURL
                                    WHERE MESSAGEID=@MESSAGEID
                                END";
                            SqlParameter[] SqlParameterRC1 = new SqlParameter[]
                                        {
                                      new SqlParameter("@ATTACHMENTNAME",moedel.ATTACHMENTNAME),
                                            new SqlParameter("@ATTACHMENTPATH",moedel.ATTACHMENTPATH),
                                            new SqlParameter("@ATTACHMENTURL",moedel.ATTACHMENTURL),
                                            new SqlParameter("@MESSAGEID", guid)
                                        };
                            //执行插入操作
                            SqlCommandHelper.CmdExecuteNonQuery(sqlstr, SqlParameterRC1, myComm);
                           
                        }
                        #endregion

                        #region 保存消息接受人
                        // Receiver row: the insert stores the model's VENDORCODE and a generated
                        // PARENTMESSAGEID, while the update branch refreshes only USERCODE,
                        // USERTYPE and the log fields, so VENDORCODE on an existing message keeps
                        // its first value.
                        sqlstr = @"IF NOT EXISTS(SELECT * FROM dbo.ICSSRMMESSAGEREVEIVER WHERE MESSAGEID=@MESSAGEID)
                                BEGIN
                                INSERT INTO dbo.ICSSRMMESSAGEREVEIVER 
                                        (MESSAGEID
                                        ,PARENTMESSAGEID
                                        ,USERCODE
                                        ,USERTYPE
                                        ,VENDORCODE
                                        ,CREATEDATE
                                        ,CREATEUSER
                                        ,LOGDATE
                                        ,LOGUSER)
                                VALUES  (@MESSAGEID
                                        , NewID()
                                        , @USERCODE
                                        , @USERTYPE
                                        , @VENDORCODE
                                        , @CREATEDATE
                                        , @CREATEUSER
                                        , @LOGDATE
                                        , @LOGUSER)
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.ICSSRMMESSAGEREVEIVER SET USERCODE=@USERCODE
                                    ,USERTYPE=@USERTYPE
                                    ,LOGDATE=@LOGDATE
                                    ,LOGUSER=@LOGUSER WHERE MESSAGEID=@MESSAGEID
                                END";
                        SqlParameter[] SqlParameterRC2 = new SqlParameter[]
                                        {
                                            new SqlParameter("@MESSAGEID", guid),
                                            new SqlParameter("@USERCODE",UserCode),
                                            new SqlParameter("@USERTYPE",UserCode),
                                            new SqlParameter("@VENDORCODE",moedel.VENDORCODE),
                                            new SqlParameter("@LOGDATE", DateTime.Now.ToString("yyyy-MM-dd")),
                                            new SqlParameter("@LOGUSER",UserCode),
                                            new SqlParameter("@CREATEDATE", DateTime.Now.ToString("yyyy-MM-dd")),
                                            new SqlParameter("@CREATEUSER", UserCode),
                                        };
                        //执行插入操作
                        SqlCommandHelper.CmdExecuteNonQuery(sqlstr, SqlParameterRC2, myComm);
                       
                        #endregion

                        #region 保存消息发送表
                        // Send record: STATUS is set to '1' only on insert; the update branch
                        // leaves STATUS as it is.
                        sqlstr = @"IF NOT EXISTS(SELECT * FROM dbo.ICSSRMMESSAGETO WHERE MESSAGEID=@MESSAGEID)
                                BEGIN
                                INSERT INTO dbo.ICSSRMMESSAGETO (
                                        MESSAGEID
                                        ,MESSAGETOID
                                        ,STATUS
                                        ,USERCODE
                                        ,CREATEDATE
                                        ,CREATEUSER
                                        ,LOGDATE
                                        ,LOGUSER)
                                        VALUES  
                                        (@MESSAGEID, newid(), @STATUS, @USERCODE,   @CREATEDATE, @CREATEUSER, @LOGDATE,@LOGUSER)
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.ICSSRMMESSAGETO SET USERCODE=@USERCODE, LOGDATE=@LOGDATE, LOGUSER=@LOGUSER
                                    WHERE MESSAGEID=@MESSAGEID 
                                END";
                        SqlParameter[] SqlParameterRC3 = new SqlParameter[]
                                        {
                                            new SqlParameter("@MESSAGEID", guid),
                                            new SqlParameter("@STATUS","1"),
                                            new SqlParameter("@USERCODE",UserCode),
                                            new SqlParameter("@LOGDATE", DateTime.Now.ToString("yyyy-MM-dd")),
                                            new SqlParameter("@LogUser",UserCode),
                                            new SqlParameter("@CREATEDATE", DateTime.Now.ToString("yyyy-MM-dd")),
                                            new SqlParameter("@CREATEUSER", UserCode),
                                        };
                        //执行插入操作
                        SqlCommandHelper.CmdExecuteNonQuery(sqlstr, SqlParameterRC3, myComm);
                        #endregion

                    }
                    // The commit happens once after the loop, so either every message in the array
                    // is saved or, on any exception, none is.
                    myComm.Transaction.Commit();
                    #endregion
                }
                catch (Exception ex)
                {
                    // The rollback undoes every message written so far; the rethrown exception
                    // keeps only the original message text, not its type or stack trace.
                    myComm.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // The finally block closes and disposes the connection on both the commit and
                    // the rollback path.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers the configuration reads, deserialization and connection
                // opening, and rethrows the message text in the same way.
                throw new Exception(ex.Message);
            }
        }


        #endregion
    


        #region 修改代码

        /// <summary>
        ///  根据主键获取记录
        /// </summary>
        /// <param name="MESSAGEID"></param>
        /// <returns></returns>
        public DataTable ICSICSSrmMessageByCreate(string MESSAGEID)
        {
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            string strSql = string.Empty;
            // Same four-table left join as the grid query, so one message can come back as several
            // rows when it has several attachment, receiver or send rows.
            strSql = @"SELECT 
                   a.MESSAGEID
                   ,MESSAGECONTENT
                   ,MESSAGETITLE
                   ,c.USERCODE
                   ,a.CreateDate
                   ,c.VENDORCODE 
                   FROM ICSSRMMESSAGE a 
                   LEFT JOIN ICSSRMMESSAGEATTACHMENT b ON a.MESSAGEID=b.MESSAGEID
                   LEFT JOIN ICSSRMMESSAGEREVEIVER c ON a.MESSAGEID=c.MESSAGEID
                   LEFT JOIN ICSSRMMESSAGETO d ON a.MESSAGEID=d.MESSAGEID
                   Where 1=1  ";
            // The id is embedded as a literal with its single quotes doubled, e.g. ab'c becomes
            // 'ab''c'; null becomes an empty string and matches only an empty MESSAGEID.
            strSql += " and a.MESSAGEID='" + (MESSAGEID ?? "").Replace("'", "''") + "'";
            return this.Repository().FindTableBySql(strSql.ToString());
        }


        #endregion
    }
}
