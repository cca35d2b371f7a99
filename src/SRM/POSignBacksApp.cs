/*
 * Runs the purchase-order sign-back workflow over LANTAVIAPurchaseOrder rows, where one order code
 * spans several detail rows. Two paged list queries (one buyer-side, one vendor-side) and a
 * line-detail query build SQL text in a StringBuilder, collect matching parameters in a parallel
 * list, and hand both to Repository().FindTablePageBySql together with the Pagination. The write
 * methods move SignBackStatus through its values: 2 after UpLoadFile, 3 after POBackCommit or
 * UpLoadFileCommint, and 4 after BackCommit; 1 or empty counts as not signed back. Scoping comes
 * from the current operator: a role containing "Vendor" narrows rows to that vendor, and the
 * operator's Location narrows WorkPoint.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// The repository base is typed on ICSPO_PoMain, but Repository() is used here only for the
    /// paged queries. Every update goes through SqlHelper, or through a connection and transaction
    /// that the method opens itself.
    /// </summary>
    public class POSignBacksApp : RepositoryFactory<ICSPO_PoMain>
    {
        #region 获取采购订单
        /// <summary>
        /// 获取采购订单
        /// </summary>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            // The JSON is parsed before the emptiness check below. Each filter then reads
            // queryParam[key].ToString(), so the JSON must carry every key read here, even if
            // blank: the JObject indexer returns null for a missing key, and calling ToString on
            // that throws.
            var queryParam = queryJson.ToJObject();
            var dp = new List<System.Data.Common.DbParameter>();
            // GetEATTRIBUTE returns column text for alias "a". Its trailing comma is trimmed so
            // the text can close the select list spliced in below.
            string strEATTR = SqlHelper.GetEATTRIBUTE("LANTAVIAPurchaseOrder", "a").TrimEnd(',');
            StringBuilder strSql = new StringBuilder();
            // The status CASE maps SignBackStatus 1 or null/empty, 2, 3 and 4 to display labels
            // and is emitted twice, as signBackstate and as STATUS. MAX over the two counters
            // returns a single value per grouped order, and ReleaseState='1' limits the rows to
            // released orders.
            strSql.Append(@" SELECT DISTINCT POCode
                        ,CONVERT(NVARCHAR(15),CreateDateTime,23) AS PODate
                        ,c.ProjectCode
                        ,a.VenCode
                        ,d.VenName
                        ,CreatePerson
                        ,a.Filename AS Filename
                        ,a.uploadcomment AS uploadcomment
                        ,MAX(a.uploadFrequency) AS uploadFrequency
                        ,MAX(a.DownloadFrequency) AS DownloadFrequency
                        ,case  when a.SignBackStatus=1 or ISNULL(a.SignBackStatus,'')='' then '未回签' WHEN a.SignBackStatus=2 then '待确认'WHEN a.SignBackStatus=3 then '已确认'WHEN a.SignBackStatus=4 then '退回' END as  signBackstate
 
                        ,a.WorkPoint,a.BackComment
                        ,case  when a.SignBackStatus=1 or ISNULL(a.SignBackStatus,'')='' then '未回签' WHEN a.SignBackStatus=2 then '待确认'WHEN a.SignBackStatus=3 then '已确认'WHEN a.SignBackStatus=4 then '退回' END as  STATUS
                          ," + strEATTR + @"
                        FROM dbo.LANTAVIAPurchaseOrder a
                        LEFT JOIN ICSINVENTORY b on a.InvCode=b.INVCODE and a.WorkPoint=b.WorkPoint
						LEFT JOIN dbo.LANTAVIAExtension c ON a.ExtensionID=c.ID AND a.WorkPoint=c.WorkPoint
						LEFT JOIN dbo.LANTAVIAVendor d ON a.VenCode=d.VenCode AND a.WorkPoint=d.WorkPoint
                        WHERE 1=1  and a.ReleaseState='1' --and a.Status<>'3'
                        ");
            // Every filter and the WorkPoint restriction are appended only when queryJson is
            // non-blank.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                //订单号
                if (!string.IsNullOrWhiteSpace(queryParam["POCode"].ToString()))
                {
                    // The user text is passed as a parameter and wrapped in '%' on the SQL side,
                    // so this is a substring match: "123" matches "PO1234".
                    strSql = strSql.Append(" and a.POCode like '%' + @POCode + '%' ");
                    dp.Add(new SqlParameter("@POCode", queryParam["POCode"].ToString()));
                }
                //开始时间
                if (!string.IsNullOrWhiteSpace(queryParam["BeginDate"].ToString()))
                {
                    // The dates are sent as strings and converted by SQL Server when compared with
                    // CreateDateTime.
                    strSql = strSql.Append(" and a.CreateDateTime >=@BeginDate ");
                    dp.Add(new SqlParameter("@BeginDate", queryParam["BeginDate"].ToString()));
                }
                //结束时间
                if (!string.IsNullOrWhiteSpace(queryParam["EndDate"].ToString()))
                {
                    // An EndDate with no time part compares as midnight, so "2020-01-31" excludes
                    // orders created later on that day.
                    strSql = strSql.Append(" and a.CreateDateTime <=@EndDate");
                    dp.Add(new SqlParameter("@EndDate", queryParam["EndDate"].ToString()));
                }
                //供应商代码
                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    strSql = strSql.Append(" and a.VenCode like '%' + @VenCode + '%' ");
                    dp.Add(new SqlParameter("@VenCode", queryParam["VenCode"].ToString()));
                }
                //供应商名称
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    strSql = strSql.Append(" and d.VenName like '%' + @VenName + '%'");
                    dp.Add(new SqlParameter("@VenName", queryParam["VenName"].ToString()));
                }
                //物料代码
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    strSql = strSql.Append(" and b.InvCode like '%' + @InvCode + '%' ");
                    dp.Add(new SqlParameter("@InvCode", queryParam["InvCode"].ToString()));
                }
                //物料名称
                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    strSql = strSql.Append(" and b.InvName like '%' + @InvName + '%'");
                    dp.Add(new SqlParameter("@InvName", queryParam["InvName"].ToString()));
                }
                // EATTRIBUTE12 is one of the extension columns, and the same substring match is
                // applied to it.
                if (!string.IsNullOrWhiteSpace(queryParam["EATTRIBUTE12"].ToString()))
                {
                    strSql = strSql.Append(" and a.EATTRIBUTE12 like '%' + @EATTRIBUTE12 + '%'");
                    dp.Add(new SqlParameter("@EATTRIBUTE12", queryParam["EATTRIBUTE12"].ToString()));
                }
                //上传状态
                if (!string.IsNullOrWhiteSpace(queryParam["U8Status"].ToString()))
                {
                    // U8Status "0" keeps rows whose Status is not '3', and "2" keeps only Status
                    // '3'. Any other value adds no condition.
                    switch (queryParam["U8Status"].ToString())
                    {
                        case "0": strSql.Append(" and isnull(Status,'')<>'3'"); break;
                        case "2": strSql.Append(" and isnull(Status,'')='3'"); break;
                    }
                }
                //发布状态
                if (!string.IsNullOrWhiteSpace(queryParam["ReleaseState"].ToString()))
                {

                    // Despite the key name, this filters SignBackStatus. "0" means not signed back
                    // (null, empty or 1), "1" to "3" match exactly, and "4" means returned. The
                    // vendor-side query uses a different code set.
                    switch (queryParam["ReleaseState"].ToString())
                    {
                        case "1": strSql.Append(" and a.SignBackStatus = '1'"); break;
                        case "2": strSql.Append(" and a.SignBackStatus = '2'"); break;
                        case "3": strSql.Append(" and a.SignBackStatus = '3'"); break;
                        case "0": strSql.Append(" and (ISNULL(a.SignBackStatus,'') = ''OR ISNULL(a.SignBackStatus,'') = '1')"); break;
                        case "4":
                            {
                                strSql.Append(" and ISNULL(a.SignBackStatus,0) = '4'");
                                break;
                            }
                    }
                }
                // For vendor roles, rows are limited to vendor codes whose VenName equals the
                // logged-in user name in the same work point.
                if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
                {
                    strSql.Append(" and a.VenCode in (SELECT VenCode FROM LANTAVIAVendor where VenName =@CurrentUserName AND a.WorkPoint=LANTAVIAVendor.WorkPoint)");
                    // A null user name becomes an empty string, so the subquery simply matches no
                    // vendor.
                    dp.Add(new SqlParameter("@CurrentUserName", OperatorProvider.Provider.GetCurrent().UserName ?? string.Empty));
                }
                string sql = string.Empty;
                var Location = OperatorProvider.Provider.GetCurrent().Location;
                // Location is spliced in as text after its trailing comma is trimmed, so it must
                // already be a SQL value list, for example "'01','02',".
                strSql.Append(@" and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")");
                // Grouping collapses the detail rows of one order into a single row per header
                // combination. Because the upload counter is incremented on every row of an order,
                // MAX yields that order's count.
                sql = @" GROUP BY POCode,CreateDateTime,c.ProjectCode,a.VenCode,d.VenName,a.SignBackStatus,CreatePerson,a.Filename,a.uploadcomment,a.BackComment,a.WorkPoint,ArriveDate ,a.EATTRIBUTE7,a.EATTRIBUTE8,
                           a.EATTRIBUTE9,a.EATTRIBUTE10 ,a.EATTRIBUTE11 ,a.EATTRIBUTE12   ";
                strSql.Append(sql);
            }
            // jqgridparam is passed by ref so the repository can write paging information back to
            // the caller.
            return Repository().FindTablePageBySql(strSql.ToString(), dp.ToArray(), ref jqgridparam);
        }
        #endregion

        #region 采购订单子表
        /// <summary>
        /// Checks whether an order may proceed. It returns a message when any row whose Status is
        /// not "3" has an empty ArriveDate, and otherwise returns an empty string.
        /// </summary>
        public string ChridenList(string keyValue, string WorkPoint)
        {
            // Both arguments arrive wrapped in one delimiter character on each side, for example
            // "'PO001'", and the first and last characters are cut off. A value shorter than two
            // characters makes Substring throw.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string alertMsg = "";
            string sql = "SELECT ArriveDate,Status FROM dbo.LANTAVIAPurchaseOrder WHERE  PoCode=@PoCode and WorkPoint=@WorkPoint";
            SqlParameter[] sqlParams ={
                                          new SqlParameter("@PoCode",keyValue),
                                          new SqlParameter("@WorkPoint",WorkPoint)
                                      };
            DataTable items = SqlHelper.GetDataTableBySql(sql, sqlParams);
            for (int i = 0; i < items.Rows.Count; i++)
            {
                if (items.Rows[i]["Status"].ToString() != "3")
                {
                    // The message is set, not appended, so several offending rows still yield one
                    // message.
                    if (items.Rows[i]["ArriveDate"].ToString() == "" || items.Rows[i]["ArriveDate"].ToString() == null)
                    {
                        alertMsg = "请先填写交期一！";
                    }
                }
            }
            return alertMsg;
        }
        #endregion
        #region 获取采购订单 供应商
        /// <summary>
        /// 获取采购订单
        /// </summary>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        public DataTable GetGridJsonCommint(string queryJson, ref Pagination jqgridparam)
        {
            // This is the vendor-side variant of GetGridJson. It selects ReleaseState, uses
            // different labels for statuses 2 and 3, and adds a CreatePerson filter.
            DataTable dt = new DataTable();
            var queryParam = queryJson.ToJObject();
            var dp = new List<System.Data.Common.DbParameter>();
            string strEATTR = SqlHelper.GetEATTRIBUTE("LANTAVIAPurchaseOrder","a").TrimEnd(',');
            StringBuilder strSql = new StringBuilder();
            // The join to Sys_SRM_User can repeat an order row once per user of that vendor and
            // work point. DISTINCT and the later grouping fold those duplicates back together.
            strSql.Append(@"   SELECT DISTINCT POCode
                        ,CONVERT(NVARCHAR(15),CreateDateTime,23) AS PODate
                        ,e.ProjectCode
                        ,a.VenCode
                        ,d.VenName
                        ,ReleaseState
                        ,CreatePerson
                        ,a.Filename Filename
                        ,a.uploadcomment uploadcomment
                        ,MAX(a.uploadFrequency) AS uploadFrequency
                        ,MAX(a.DownloadFrequency) AS DownloadFrequency
                        ,case  when a.SignBackStatus=1or ISNULL(a.SignBackStatus,'')='' then '未回签' WHEN a.SignBackStatus=2 then '确认中'WHEN a.SignBackStatus=3 then '已回签' WHEN a.SignBackStatus=4 then '退回' END as  signBackstate

                        ,a.WorkPoint,a.BackComment
                        ,case  when a.SignBackStatus=1or ISNULL(a.SignBackStatus,'')='' then '未回签' WHEN a.SignBackStatus=2 then '确认中'WHEN a.SignBackStatus=3 then '已回签' WHEN a.SignBackStatus=4 then '退回' END as  STATUS
                         ," + strEATTR + @"
                        FROM dbo.LANTAVIAPurchaseOrder a
						 LEFT JOIN dbo.Sys_SRM_User b ON a.VenCode=b.F_VenCode AND a.WorkPoint=b.F_Location
                         LEFT JOIN ICSINVENTORY c on a.InvCode=c.INVCODE and a.WorkPoint=c.WorkPoint
						 LEFT JOIN dbo.LANTAVIAVendor d ON a.VenCode=d.VenCode AND a.WorkPoint=d.WorkPoint
						 LEFT JOIN dbo.LANTAVIAExtension e ON a.ExtensionID=e.ID AND a.WorkPoint=e.WorkPoint
                         WHERE 1=1 and a.ReleaseState='1'  ");
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                //订单号
                if (!string.IsNullOrWhiteSpace(queryParam["POCode"].ToString()))
                {
                    strSql = strSql.Append(" and a.POCode like '%' + @POCode + '%' ");
                    dp.Add(new SqlParameter("@POCode", queryParam["POCode"].ToString()));
                }
                //开始时间
                if (!string.IsNullOrWhiteSpace(queryParam["BeginDate"].ToString()))
                {
                    strSql = strSql.Append(" and a.CreateDateTime >=@BeginDate ");
                    dp.Add(new SqlParameter("@BeginDate", queryParam["BeginDate"].ToString()));
                }
                //结束时间
                if (!string.IsNullOrWhiteSpace(queryParam["EndDate"].ToString()))
                {
                    strSql = strSql.Append(" and a.CreateDateTime <=@EndDate");
                    dp.Add(new SqlParameter("@EndDate", queryParam["EndDate"].ToString()));
                }
                //供应商代码
                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    strSql = strSql.Append(" and a.VenCode like '%' + @VenCode + '%' ");
                    dp.Add(new SqlParameter("@VenCode", queryParam["VenCode"].ToString()));
                }
                //供应商名称
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    strSql = strSql.Append(" and d.VenName like '%' + @VenName + '%'");
                    dp.Add(new SqlParameter("@VenName", queryParam["VenName"].ToString()));
                }
                //采购员
                if (!string.IsNullOrWhiteSpace(queryParam["CreatePerson"].ToString()))
                {
                    strSql = strSql.Append(" and a.CreatePerson like '%' + @CreatePerson + '%'");
                    dp.Add(new SqlParameter("@CreatePerson", queryParam["CreatePerson"].ToString()));
                }
                //物料代码
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    strSql = strSql.Append(" and c.InvCode like '%' + @InvCode + '%' ");
                    dp.Add(new SqlParameter("@InvCode", queryParam["InvCode"].ToString()));
                }
                //物料名称
                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    strSql = strSql.Append(" and c.InvName like '%' + @InvName + '%'");
                    dp.Add(new SqlParameter("@InvName", queryParam["InvName"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["EATTRIBUTE12"].ToString()))
                {
                    strSql = strSql.Append(" and a.EATTRIBUTE12 like '%' + @EATTRIBUTE12 + '%'");
                    dp.Add(new SqlParameter("@EATTRIBUTE12", queryParam["EATTRIBUTE12"].ToString()));
                }
                //上传状态
                if (!string.IsNullOrWhiteSpace(queryParam["U8Status"].ToString()))
                {
                    // This variant's codes are "0" for Status not '3' and "1" for Status '3'. The
                    // column is referenced without an alias.
                    switch (queryParam["U8Status"].ToString())
                    {
                        case "0": strSql.Append(" and isnull(STATUS,'')<>'3'"); break;
                        case "1": strSql.Append(" and isnull(STATUS,'')='3'"); break;
                    }
                }
                //发布状态
                if (!string.IsNullOrWhiteSpace(queryParam["ReleaseState"].ToString()))
                {

                    // Codes differ from the buyer-side query: "2" and "3" match exactly, "4" means
                    // not signed back (null, empty or 1), and "5" means returned. "1" adds no
                    // condition.
                    switch (queryParam["ReleaseState"].ToString())
                    {
                        case "2": strSql.Append(" and a.SignBackStatus = '2'"); break;
                        case "3": strSql.Append(" and a.SignBackStatus = '3'"); break;
                        case "4": strSql.Append(" and (ISNULL(a.SignBackStatus,'')='' OR ISNULL(a.SignBackStatus,'') = '1')"); break;
                        case "5": strSql.Append(" and ISNULL(a.SignBackStatus,'')='4'"); break;
                    }
                }
                if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
                {
                    strSql.Append(" and a.VenCode in (SELECT VenCode FROM LANTAVIAVendor where VenName =@CurrentUserName AND a.WorkPoint=LANTAVIAVendor.WorkPoint)");
                    dp.Add(new SqlParameter("@CurrentUserName", OperatorProvider.Provider.GetCurrent().UserName ?? string.Empty));
                }
                var Location = OperatorProvider.Provider.GetCurrent().Location;
                strSql.Append(@" and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")");
            }
            // For any user other than "admin", the SQL built so far is handed to
            // OrganizeByVendor_F_ParentIdByCommint, and its returned text replaces the builder. No
            // GROUP BY is appended on this path. Because dp is passed unchanged, the returned text
            // may use only the parameters already collected.
            if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
            {
                strSql = new StringBuilder(SqlHelper.OrganizeByVendor_F_ParentIdByCommint(strSql.ToString(), OperatorProvider.Provider.GetCurrent().UserCode));
            }
            else
            {
               // Only the admin path appends the GROUP BY directly.
               strSql.Append(@"  GROUP BY POCode,CreateDateTime,e.ProjectCode,a.VenCode,d.VenName,ReleaseState,CreatePerson,a.Filename,a.uploadcomment ,a.SignBackStatus,a.WorkPoint ,a.EATTRIBUTE7,a.EATTRIBUTE8,                           a.EATTRIBUTE9,a.EATTRIBUTE10 ,a.EATTRIBUTE11 ,a.EATTRIBUTE12,a.BackComment");
            }
            return Repository().FindTablePageBySql(strSql.ToString(), dp.ToArray(), ref jqgridparam);
        }
        #endregion

        #region 采购订单子表
        /// <summary>
        /// 采购订单子表
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJson(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();

            var dp = new List<System.Data.Common.DbParameter>();
            StringBuilder strSql = new StringBuilder();
            // Returns the detail lines of one order. The three dates are formatted with style 23
            // (yyyy-mm-dd), and DeliveryDate is exposed under the column name Free5.
            strSql.Append(@"SELECT a.Sequence,a.InvCode,b.INVNAME,b.INVSTD,b.InvUnit,a.Quantity,
                        CONVERT(NVARCHAR(50), a.PlanArriveDate,23) as PreArriveDate,CONVERT(NVARCHAR(50),a.ArriveDate,23) as ArriveDate,
                        CONVERT(NVARCHAR(50), a.DeliveryDate,23) as Free5,c.ProjectCode
                         FROM dbo.LANTAVIAPurchaseOrder a 
                         LEFT JOIN dbo.ICSINVENTORY b ON a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
						 LEFT JOIN dbo.LANTAVIAExtension c ON a.ExtensionID=c.id AND a.WorkPoint=c.WorkPoint
                         WHERE a.POCode=@POCode and (isnull(a.Status,'')<>'关闭'and isnull(a.Status,'')<>'弃审')");
            // Here queryJson is the order code itself, not JSON. Null becomes an empty string,
            // which matches no order.
            dp.Add(new SqlParameter("@POCode", queryJson ?? string.Empty));

            return Repository().FindTablePageBySql(strSql.ToString(), dp.ToArray(), ref jqgridparam);
        }
        #endregion

        /// <summary>
        /// 修改采购订单供应商备注
        /// </summary>
        /// <param name="POCode"></param>
        /// <returns></returns>
        public int UpdatePOBackRemark(string ReturnRemark, string POCode)
        {
            string Location = OperatorProvider.Provider.GetCurrent().Location;
            string sql = string.Empty;
            // There is no WorkPoint condition, so every row with this POCode in any work point
            // receives the remark. The return value is the affected row count, and 0 means no such
            // order.
            sql = "UPDATE LANTAVIAPurchaseOrder SET  uploadcomment= @ReturnRemark WHERE POCode = @POCode";
            SqlParameter[] sqlParams ={
                                          new SqlParameter("@POCode",POCode ?? string.Empty),
                                          new SqlParameter("@ReturnRemark",ReturnRemark ?? string.Empty)
                                      };

            return SqlHelper.ExecuteNonQuery(sql, sqlParams);
        }
        /// <summary>
        /// 采购订单 供应商提交
        /// </summary>
        /// <param name="queryJson"></param>
        public void POBackCommit(string queryJson)
        {
            try
            {
                // Only POCode is read from each deserialized element. An empty array commits a
                // transaction that changed nothing.
                ICSPO_PoMain[] entity = JsonConvert.DeserializeObject<ICSPO_PoMain[]>(queryJson);
                string sql = string.Empty;
                string strSql = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                SqlConnection cnsitem = new SqlConnection(strSql);
                cnsitem.Open();
                // All orders in the array are updated on one connection and one transaction, so a
                // failure on any order rolls back the earlier ones too.
                SqlTransaction myTrans = cnsitem.BeginTransaction();
                SqlCommand myCMD = new SqlCommand();
                myCMD.Transaction = myTrans;
                myCMD.Connection = cnsitem;
                try
                {
                    var userId = OperatorProvider.Provider.GetCurrent().UserCode;
                    // Quotes are stripped from Location, so "'01'," becomes "01," before the
                    // trailing comma is trimmed below.
                    string Location = OperatorProvider.Provider.GetCurrent().Location.Replace("'", "");
                    foreach (ICSPO_PoMain item in entity)
                    {
                        // Sets SignBackStatus to 3 and stamps MTIME with the server time.
                        sql = "UPDATE LANTAVIAPurchaseOrder SET  SignBackStatus= 3,MTIME=GETDATE()  WHERE POCode =@POCode  and @WorkPoint=@WorkPoint";
                        SqlParameter[] sqlParams ={
                                                      new SqlParameter("@POCode",item.POCode),
                                                       new SqlParameter("@WorkPoint",Location.TrimEnd(','))
                                                  };
                        // The helper runs each statement on the shared command, which carries both
                        // the connection and the transaction.
                        SqlCommandHelper.CmdExecuteNonQuery(sql, sqlParams, myCMD);

                    }
                    // The commit is reached only after every order has been updated.
                    myCMD.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    myCMD.Transaction.Rollback();
                    // Callers receive a plain Exception that carries only the original message.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    //关闭数据库连接
                    if (cnsitem.State == ConnectionState.Open)
                    {
                        cnsitem.Close();
                    }
                    // The connection is released on both success and failure.
                    cnsitem.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// 上传附件
        /// </summary>
        /// <param name="PoCode">订单号</param>
        /// <returns></returns>
        public string UpLoadFile(string PoCode, string FileName, string FilePath, string ReturnRemark, string WorkPoint)
        {
            // An empty string means success. Each step that affects zero rows sets the failure
            // message, but the later steps still run, and an exception's message is returned
            // instead of thrown.
            string result = "";
            try
            {
                // The remark is written first, through UpdatePOBackRemark, for all rows of the
                // order.
                int sign = UpdatePOBackRemark(ReturnRemark, PoCode);
                if (sign <= 0)
                {
                    result = "上传失败";
                }
                // Each upload raises the order's counter by one, starting from 0 when it is null.
                // GetGridJson shows this counter through MAX.
                string sql = @"UPDATE dbo.LANTAVIAPurchaseOrder
                           SET uploadFrequency=ISNULL(uploadFrequency,0)+1
                           WHERE PoCode = @PoCode and WorkPoint=@WorkPoint";
                SqlParameter[] sqlParams ={
                                              new SqlParameter("@PoCode",PoCode.TrimEnd(',')),
                                              new SqlParameter("@WorkPoint",WorkPoint ?? string.Empty)
                                          };
                // The three updates run as separate statements with no shared transaction, so an
                // exception in a later one leaves the earlier changes in place.
                int uploadFrequency = SqlHelper.ExecuteNonQuery(sql, sqlParams);
                if (uploadFrequency <= 0) result = "上传失败";
                // Recording the file moves the order to SignBackStatus 2, which the buyer-side
                // list shows as awaiting confirmation. This statement has no WorkPoint condition.
                string sqlAdd = "UPDATE LANTAVIAPurchaseOrder SET Filename = @FileName,FilePath = @FilePath,SignBackStatus=2 WHERE POCode = @POCode";
                SqlParameter[] addParams ={
                                              new SqlParameter("@POCode",PoCode),
                                              new SqlParameter("@FileName",FileName ?? string.Empty),
                                              new SqlParameter("@FilePath",FilePath ?? string.Empty)
                                          };

                int upload = SqlHelper.ExecuteNonQuery(sqlAdd, addParams);
                if (upload <= 0) result = "上传失败";
            }
            catch (Exception ex)
            {
                result = ex.Message.ToString();
            }
            return result;
        }
        /// <summary>
        /// 上传附件
        /// </summary>
        /// <param name="PoCode">订单号</param>
        /// <returns></returns>
        public string UpLoadFileCommint(string PoCode, string FileName, string FilePath, string ReturnRemark, string WorkPoint)
        {
            // Follows the same steps and result rules as UpLoadFile; only the final status
            // differs.
            string result = "";
            try
            {
                int sign = UpdatePOBackRemark(ReturnRemark, PoCode);
                if (sign <= 0)
                {
                    result = "上传失败";
                }
                string sql = @"UPDATE dbo.LANTAVIAPurchaseOrder
                           SET uploadFrequency=ISNULL(uploadFrequency,0)+1
                           WHERE PoCode = @PoCode and WorkPoint=@WorkPoint";
                SqlParameter[] sqlParams ={
                                              new SqlParameter("@PoCode",PoCode.TrimEnd(',')),
                                              new SqlParameter("@WorkPoint",WorkPoint ?? string.Empty)
                                          };
                int uploadFrequency = SqlHelper.ExecuteNonQuery(sql, sqlParams);
                if (uploadFrequency <= 0) result = "上传失败";
                // Here the file upload sets SignBackStatus straight to 3, skipping the
                // confirmation state 2 that UpLoadFile uses.
                string sqlAdd = "UPDATE LANTAVIAPurchaseOrder SET FileName = @FileName,FilePath = @FilePath,SignBackStatus=3 WHERE POCode = @POCode";
                SqlParameter[] addParams ={
                                              new SqlParameter("@POCode",PoCode),
                                              new SqlParameter("@FileName",FileName ?? string.Empty),
                                              new SqlParameter("@FilePath",FilePath ?? string.Empty)
                                          };

                int upload = SqlHelper.ExecuteNonQuery(sqlAdd, addParams);
                if (upload <= 0) result = "上传失败";
            }
            catch (Exception ex)
            {
                result = ex.Message.ToString();
            }
            return result;
        }

        #region  回签单确认退回
        /// <summary>
        /// 回签单确认退回
        /// </summary>
        /// <param name="keyValue"></param>
        public void BackCommit(string keyValue)
        {
            string sql = string.Empty;
            string sMailContent = string.Empty;
            try
            {
                var userId = OperatorProvider.Provider.GetCurrent().UserCode;
                var userName = OperatorProvider.Provider.GetCurrent().UserName;
                ICSPO_PoMain[] entity = JsonConvert.DeserializeObject<ICSPO_PoMain[]>(keyValue);
                // The mail switch and the main connection string are read from connectionStrings
                // entries. A missing entry makes .ConnectionString throw before any database work
                // starts.
                string MailOpen = ConfigurationManager.ConnectionStrings["MailOpen"].ConnectionString;
                string connstr = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                SqlConnection cnsitem = new SqlConnection(connstr);
                cnsitem.Open();
                SqlTransaction myTrans = cnsitem.BeginTransaction();
                SqlCommand myCMD = new SqlCommand();
                myCMD.Transaction = myTrans;
                myCMD.Connection = cnsitem;
                try
                {
                    // Each order is marked returned inside the shared transaction, and its vendor
                    // contacts are then looked up.
                    foreach (ICSPO_PoMain item in entity)
                    {
                        // Sets status 4 and stores the return reason, which comes from each
                        // element's EATTRIBUTE6. This statement has no WorkPoint condition.
                        sql = " UPDATE LANTAVIAPurchaseOrder SET SignBackStatus='4',BackComment=@BackCommit WHERE POCODE=@POCODE";//退回状态
                        SqlParameter[] sqlParams ={
                                                      new SqlParameter("@POCODE",item.POCode),
                                                      new SqlParameter("@BackCommit",item.EATTRIBUTE6),
                                                  };
                        SqlCommandHelper.CmdExecuteNonQuery(sql, sqlParams, myCMD);

                        // The lookup runs through SqlHelper on a separate connection, outside this
                        // transaction. NOLOCK lets it read the rows just updated without waiting
                        // on this transaction's locks.
                        string sb = @"SELECT DISTINCT c.F_Email,b.VenName  from LANTAVIAPurchaseOrder(NOLOCK) a 
                              LEFT JOIN dbo.LANTAVIAVendor(NOLOCK) b ON a.VenCode=b.VenCode AND a.WorkPoint=b.WorkPoint
                              LEFT JOIN dbo.Sys_SRM_User(NOLOCK) c ON b.VenCode=c.F_VenCode AND b.WorkPoint=c.F_Location
                              Where PoCode=@PoCode";
                        SqlParameter[] mailParams ={
                                                       new SqlParameter("@PoCode",item.POCode ?? string.Empty)
                                                   };
                        // A vendor with no matching user still produces a row with a null F_Email,
                        // which the blank check below skips.
                        DataTable dt = SqlHelper.GetDataTableBySql(sb, mailParams);
                        if (dt.Rows.Count > 0)
                        {
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                if (!string.IsNullOrWhiteSpace(dt.Rows[i]["F_Email"].ToString()))
                                {

                                    // Mail handling runs only when the setting is exactly "true";
                                    // comparison is case-sensitive.
                                    if (MailOpen == "true")
                                    {
                                        string sHost = ConfigurationManager.ConnectionStrings["SendHost"].ConnectionString;
                                        string _sPort = ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString;
                                        int sPort = 25;
                                        // The port defaults to 25 when the setting is blank. A
                                        // non-numeric value throws, and the whole batch rolls
                                        // back.
                                        if (!string.IsNullOrEmpty(_sPort))
                                            sPort = Convert.ToInt32(ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString);

                                        string sDisplayName = ConfigurationManager.ConnectionStrings["SendDisplayName"].ConnectionString;
                                        string sAddress = ConfigurationManager.ConnectionStrings["SendAddress"].ConnectionString;
                                        string sPassword = ConfigurationManager.ConnectionStrings["SendPassword"].ConnectionString;
                                        string recipients = dt.Rows[i]["F_Email"].ToString();
                                        // F_Email may hold several addresses separated by ';', and
                                        // the loop below visits each part.
                                        string[] sRe = recipients.Split(new char[] { ';' });

                                        if (!string.IsNullOrEmpty(recipients))
                                        {
                                            foreach (string s in sRe)
                                            {
                                                string VenName = dt.Rows[i]["VenName"].ToString();

                                                // Uses the first long-date pattern of the current
                                                // culture.
                                                string Date = DateTime.Now.GetDateTimeFormats('D')[0].ToString();
                                                // The body is rebuilt for each address from the
                                                // vendor name, the order code, a closing block and
                                                // the date, and is overwritten on each pass.
                                                sMailContent = "尊敬的" + VenName + "：";
                                                sMailContent += " \r\n 你的采购订单订单:" + item.POCode + "被回签确认退回，请前往系统查看详情！。";
                                                sMailContent += "\r\n";
                                                sMailContent += "                                                                                                                                           顺颂商祺！";
                                                sMailContent += "\r\n";
                                                sMailContent += "                                                                                                                                           华恒焊接(昆山)股份有限公司";
                                                sMailContent += "\r\n";
                                                sMailContent += "                                                                                                                                           " + Date;
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                    // The commit happens only after every order and its contact lookup have
                    // completed.
                    myCMD.Transaction.Commit();

                }
                catch (Exception ex)
                {
                    // Any failure, including a bad mail setting, undoes every status change made
                    // in this call.
                    myCMD.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    //关闭数据库连接
                    if (cnsitem.State == ConnectionState.Open)
                    {
                        cnsitem.Close();
                    }
                    cnsitem.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion
    }
}
