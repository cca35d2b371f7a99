/*
 * Reads and writes supplier performance data in three tables: weighted assessment items
 * (ICSPERFTEMPLATEMITEM), category targets (ICSPERFNORMALTARGET) and per-vendor scored result rows
 * (ICSPERFCHECKRESULT) grouped under a PERFCode. Read methods take a JSON query, append optional
 * filters to a WHERE 1=1 base, limit non-admin users to the work points in their Location, and
 * pass the text to a repository or SqlHelper pager. Transactional writes open their own
 * SqlConnection and hand one SqlCommand carrying the transaction to each SqlCommandHelper call.
 * Other writes collect a batch and run it once. Result rows move between CHECKSTATUS codes: 0 on
 * scoring or import, 1 when published, 2 when closed, and 3, 4 or 5 from the review methods.
 */
using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// Derives from RepositoryFactory&lt;LANTAVIAVendor&gt;. The this.Repository() call from that
    /// base supplies the FindTablePageBySql and FindTableBySql calls used below. Other queries go
    /// straight to SqlHelper, SqlCommandHelper or DbHelper. The class declares no fields, so each
    /// method reads the current operator again through OperatorProvider.
    /// </summary>
    public class PerFormanceApp: RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// Returns one page of assessment items. When queryJson is not blank, it must contain the
        /// WorkPoint, MITEMCODE and MITEMNAME keys. A missing key makes the JObject indexer return
        /// null, and the ToString call then throws. A key that is present but blank just skips that
        /// filter.
        /// </summary>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            JObject jo = queryJson.ToJObject();
           
            List<DbParameter> parameter = new List<DbParameter>();
            // The WHERE 1=1 base lets each optional filter below be appended as " and ..." without
            // tracking whether it is the first condition.
            string sql = $@"select 
                          ID
                          ,MITEMCODE
                          ,MITEMNAME
                          ,MITEMDESCRIPTION
                          ,MITEMSCORE as MITEMSCORE
                          ,WorkPoint
                          from  ICSPERFTEMPLATEMITEM a
                          WHERE 1=1";
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(jo["WorkPoint"].ToString()))
                {
                    sql += " and a.WorkPoint like @WorkPoint ";
                    // Wrapping the value in % turns the LIKE into a substring match, so entering
                    // 01 finds codes such as A01 and 010. The value is sent as a parameter, not
                    // spliced into the SQL text.
                    parameter.Add(new SqlParameter("@WorkPoint", "%" + jo["WorkPoint"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(jo["MITEMCODE"].ToString()))
                {
                    sql += " and a.MITEMCODE like @MITEMCODE ";
                    parameter.Add(new SqlParameter("@MITEMCODE", "%" + jo["MITEMCODE"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(jo["MITEMNAME"].ToString()))
                {
                    sql += " and a.MITEMNAME like @MITEMNAME ";
                    parameter.Add(new SqlParameter("@MITEMNAME", "%" + jo["MITEMNAME"].ToString() + "%"));
                }
               
            }
            // Non-admin operators see only rows whose WorkPoint is in their Location list.
            // Location is inserted as SQL text, so it has to be a comma-separated list of quoted
            // codes. A trailing comma, as in 'W1','W2', is removed first so the IN list stays
            // valid.
            if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
            {
                sql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            // The finished text and parameters go to the repository pager with jqgridparam by
            // reference. Paging settings flow in, and whatever the pager writes back reaches the
            // caller.
            return this.Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Returns a one-column row MITEMSCORE holding what remains of 100 after adding up the
        /// weights of all assessment items in every work point; weights 30 and 45 give 25. With no
        /// items, SUM yields NULL and so does 100 minus it. GetScore instead wraps the sum in
        /// ISNULL.
        /// </summary>
        public DataRow GetEMSCORE()
        {
            DataRow row = null;
            List<DbParameter> parameter = new List<DbParameter>();
            string sql = @" select distinct
						  100-Sum(MITEMSCORE)as MITEMSCORE
                          from  ICSPERFTEMPLATEMITEM a
                          WHERE 1=1
                          ";
            row = SqlHelper.GetDataRowBySql(sql);
            return row;
        }

        /// <summary>
        /// Lists scoring sheets. SUM(SCORE) is taken per combination of the grouped columns, so the
        /// item rows written for one vendor under one PERFCode collapse into one line with the
        /// total score. When queryJson is not blank, all seven filter keys must be present in it.
        /// </summary>
        public DataTable GetPerFormanceMarkGrid(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            JObject jo = queryJson.ToJObject();

            List<DbParameter> parameter = new List<DbParameter>();
            string sql = $@"SELECT a.VENDORCODE
                            ,b.VenName
                            ,a.CHECKSTATUS
                            ,a.CREATEUSER
                            ,a.CREATEDATE
                            ,SUM(a.SCORE)AS SCORE
                            ,a.ADDITION1
                            ,a.ADDITION2
                            ,a.RatingAttachment
                            ,a.WorkPoint
                            ,a.PERFCode
                            ,a.CHECKSTATUS as HIDDSTATUS
                            ,a.ScoreUser
                            FROM ICSPERFCHECKRESULT a
                            LEFT  JOIN  dbo.LANTAVIAVendor b ON a.VENDORCODE=b.VenCode AND a.WorkPoint=b.WorkPoint
                            WHERE　1=1
                            ";
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(jo["BeginDate"].ToString()))
                {
                    // Both date bounds are strict, so a row created exactly at BeginDate or
                    // EndDate is excluded. The strings are passed unchanged, and SQL Server
                    // converts them for the comparison with CREATEDATE.
                    sql += " and a.CREATEDATE > @BeginDate ";
                    parameter.Add(new SqlParameter("@BeginDate", jo["BeginDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jo["EndDate"].ToString()))
                {
                    sql += " and a.CREATEDATE < @EndDate ";
                    parameter.Add(new SqlParameter("@EndDate", jo["EndDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jo["WorkPoint"].ToString()))
                {
                    sql += " and a.WorkPoint like @WorkPoint ";
                    parameter.Add(new SqlParameter("@WorkPoint", "%" + jo["WorkPoint"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(jo["VenCode"].ToString()))
                {
                    sql += " and a.VENDORCODE like @VenCode ";
                    parameter.Add(new SqlParameter("@VenCode", "%" + jo["VenCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(jo["VenName"].ToString()))
                {
                    sql += " and b.cVenName like @VenName ";
                    parameter.Add(new SqlParameter("@VenName", "%" + jo["VenName"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(jo["ADDITION1"].ToString()))
                {
                    sql += " and a.ADDITION1 like @ADDITION1 ";
                    parameter.Add(new SqlParameter("@ADDITION1", "%" + jo["ADDITION1"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(jo["ADDITION2"].ToString()))
                {
                    sql += " and a.ADDITION2 like @ADDITION2 ";
                    parameter.Add(new SqlParameter("@ADDITION2", "%" + jo["ADDITION2"].ToString() + "%"));
                }
            }
            // Non-admin users get two restrictions in sequence: the work-point IN list, then
            // OrganizeByVendor_F_ParentId. That call receives the SQL built so far plus the user
            // code, and its result replaces sql. Both run before GROUP BY is appended, so anything
            // they add comes before the grouping.
            if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
            {
                sql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            //分管供应商的时候
            if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
            {
                //采购同事分管供应商
                sql = sql.OrganizeByVendor_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            }
            // GROUP BY lists every selected column except the SUM. HIDDSTATUS is only an alias of
            // CHECKSTATUS and needs no entry. A column added to the SELECT above must be added
            // here too, or SQL Server rejects the query.
            sql += " GROUP BY a.VENDORCODE,b.VenName,a.CHECKSTATUS,a.CREATEUSER,a.CREATEDATE,a.ADDITION1,a.ADDITION2,a.RatingAttachment ,a.WorkPoint ,a.PERFCode,a.ScoreUser";
            return this.Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Scoring sheets as seen after publishing. The base query keeps only CHECKSTATUS '1', the
        /// value PERFPublish sets, and returns FileName where the management grid returns
        /// RatingAttachment and ScoreUser. Vendor-role users are further limited to their own
        /// vendor codes.
        /// </summary>
        public DataTable GetPerFormanceMarkGridByVendor(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            JObject jo = queryJson.ToJObject();

            List<DbParameter> parameter = new List<DbParameter>();
            string sql = $@"SELECT a.VENDORCODE
                            ,b.VenName
                            ,a.CHECKSTATUS
                            ,a.CREATEUSER
                            ,a.CREATEDATE
                            ,SUM(a.SCORE)AS SCORE
                            ,a.ADDITION1
                            ,a.ADDITION2
                            ,a.FileName
                            ,a.WorkPoint
                            ,a.PERFCode
                            ,a.CHECKSTATUS as HIDDSTATUS
                            FROM ICSPERFCHECKRESULT a
                            LEFT  JOIN  dbo.LANTAVIAVendor b ON a.VENDORCODE=b.VenCode AND a.WorkPoint=b.WorkPoint
                            WHERE　1=1 and a.CHECKSTATUS='1'
                            ";
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(jo["BeginDate"].ToString()))
                {
                    sql += " and a.CREATEDATE > @BeginDate ";
                    parameter.Add(new SqlParameter("@BeginDate", jo["BeginDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jo["EndDate"].ToString()))
                {
                    sql += " and a.CREATEDATE < @EndDate ";
                    parameter.Add(new SqlParameter("@EndDate", jo["EndDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jo["WorkPoint"].ToString()))
                {
                    sql += " and a.WorkPoint like @WorkPoint ";
                    parameter.Add(new SqlParameter("@WorkPoint", "%" + jo["WorkPoint"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(jo["VenCode"].ToString()))
                {
                    sql += " and a.VENDORCODE like @VenCode ";
                    parameter.Add(new SqlParameter("@VenCode", "%" + jo["VenCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(jo["VenName"].ToString()))
                {
                    sql += " and b.cVenName like @VenName ";
                    parameter.Add(new SqlParameter("@VenName", "%" + jo["VenName"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(jo["ADDITION1"].ToString()))
                {
                    sql += " and a.ADDITION1 like @ADDITION1 ";
                    parameter.Add(new SqlParameter("@ADDITION1", "%" + jo["ADDITION1"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(jo["ADDITION2"].ToString()))
                {
                    sql += " and a.ADDITION2 like @ADDITION2 ";
                    parameter.Add(new SqlParameter("@ADDITION2", "%" + jo["ADDITION2"].ToString() + "%"));
                }
            }
            if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
            {
                sql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            //登录人判断 采购：能看 供应商：只能看自己的
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor") || OperatorProvider.Provider.GetCurrent().RoleEnCode == "TempVendor")
            {
                // A vendor login is matched to vendor records by name. Rows are kept when their
                // vendor code belongs to any LANTAVIAVendor whose VenName equals the operator's
                // UserName; a null UserName is sent as an empty string.
                sql += " and a.VENDORCODE in (SELECT VenCode FROM LANTAVIAVendor where VenName =@UserName)";
                parameter.Add(new SqlParameter("@UserName", OperatorProvider.Provider.GetCurrent().UserName ?? ""));
            }
            //分管供应商的时候
            if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
            {
                //采购同事分管供应商
                sql = sql.OrganizeByVendor_F_ParentIdBYDZ(OperatorProvider.Provider.GetCurrent().UserCode);
            }
            // This grouping mirrors this method's own SELECT list, which differs from the
            // management grid by FileName and by having no ScoreUser.
            sql += " GROUP BY a.VENDORCODE,b.VenName,a.CHECKSTATUS,a.CREATEUSER,a.CREATEDATE,a.ADDITION1,a.ADDITION2,a.FileName ,a.WorkPoint ,a.PERFCode";
            return this.Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Returns one PERFCode's scores for one work point as a cross table, with a row per vendor
        /// and a column per assessment item code; objArr carries the PERFCode. The batch copies
        /// matching rows into #Temp, collects the distinct MITEMCODE values, then executes a PIVOT
        /// built from them.
        /// </summary>
        public DataTable GetPerFormanceMarkByMain(ref Pagination jqgridparam, string  objArr, string WorkPoint)
        {
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();



            // In the batch, @sql grows by one bracketed code per distinct item, so items M01 and
            // M02 give " [M01], [M02]". PIVOT MAX(CastPrice) places each item's SCORE (0 when
            // NULL) in its column. FileName, VenPhone and SUMSCORE act as row keys, so a vendor's
            // rows collapse only when those values match. @sql is varchar(8000), which bounds the
            // column list.
            string sql = @" declare @sql varchar(8000)
SELECT DISTINCT b.VenCode as VENDORCODE,b.VenName AS VenName,a.FileName,b.VenPhone,a.MITEMCODE, ISNULL(a.SCORE,0) as CastPrice,SUMSCORE
into #Temp
                            FROM ICSPERFCHECKRESULT a
                            LEFT  JOIN  dbo.LANTAVIAVendor b ON a.VENDORCODE=b.VenCode AND a.WorkPoint=b.WorkPoint
							where a.PERFCode='{0}' and a.WorkPoint='{1}'
							select @sql=isnull(@sql+',','')+' ['+MITEMCODE+']'
from(select distinct MITEMCODE from #Temp)as a      

set @sql='SELECT * FROM #Temp PIVOT(MAX(CastPrice) FOR MITEMCODE IN ('+@sql+'))a  '

exec(@sql)

";
            // Both values are quote-escaped by SqlText and placed inside the '{0}' and '{1}'
            // literals. string.Format treats any other brace in the batch as a format item, so the
            // SQL text must contain none.
            sql = string.Format(sql, SqlText(objArr), SqlText(WorkPoint));

            // The helper receives the batch, the name of the temp table and a statement that drops
            // it, together with the paging object.
            DataTable dt1 = SqlHelper.FindTablePageBySql_OtherTemp3(sql.ToString(), " #Temp ", $" drop table #Temp", parameter.ToArray(), ref jqgridparam);
            return dt1;
        }
        /// <summary>
        /// Same cross table as GetPerFormanceMarkByMain, but RatingAttachment (a second time as
        /// RatingAttachmenthidden) and Rating replace FileName as row keys. A vendor's rows
        /// therefore split when those values differ between items.
        /// </summary>
        public DataTable GetPerFormanceMarkByMainUpdate(ref Pagination jqgridparam, string objArr, string WorkPoint)
        {
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();



            string sql = @" declare @sql varchar(8000)
SELECT DISTINCT b.VenCode as VENDORCODE,b.VenName AS VenName,a.RatingAttachment,b.VenPhone,a.MITEMCODE, ISNULL(a.SCORE,0) as CastPrice,SUMSCORE,a.RatingAttachment AS  RatingAttachmenthidden,a.Rating
into #Temp
                            FROM ICSPERFCHECKRESULT a
                            LEFT  JOIN  dbo.LANTAVIAVendor b ON a.VENDORCODE=b.VenCode AND a.WorkPoint=b.WorkPoint
							where a.PERFCode='{0}' and a.WorkPoint='{1}'
							select @sql=isnull(@sql+',','')+' ['+MITEMCODE+']'
from(select distinct MITEMCODE from #Temp)as a      

set @sql='SELECT * FROM #Temp PIVOT(MAX(CastPrice) FOR MITEMCODE IN ('+@sql+'))a  '

exec(@sql)

";
            sql = string.Format(sql, SqlText(objArr), SqlText(WorkPoint));

            DataTable dt1 = SqlHelper.FindTablePageBySql_OtherTemp3(sql.ToString(), " #Temp ", $" drop table #Temp", parameter.ToArray(), ref jqgridparam);
            return dt1;
        }
        /// <summary>
        /// Builds a price comparison for a bid: a row per bid line and a column per supplier
        /// VenName holding its CastPrice. It then writes into ZBVendor the supplier with the lowest
        /// positive price on that line.
        /// </summary>
        public DataTable GetPerFormanceMark(string BidCode,ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();

            List<DbParameter> parameter = new List<DbParameter>();

           
            
            // QUOTENAME brackets each supplier name, so names containing spaces or brackets still
            // form valid column identifiers. Inside the dynamic string, each pair of quotes
            // becomes one quote. The executed statement therefore selects '' as ZBVendor and keeps
            // rows with a non-empty BDID and a non-zero iscast.
            string sql = @" 
declare @sql varchar(8000)
SELECT distinct d.BDID,a.InvCode,b.INVNAME,e.VenName as SupplierCode,isnull(d.CastPrice,0) as CastPrice,g.VendorFileName,g.BidCode,d.isCast
into #Temp
                            FROM LANTAVIABidDocBD a 
                           LEFT JOIN LANTAVIABidDoc g on a.BidCode=g.BidCode and a.WorkPoint=g.WorkPoint
                           LEFT JOIN ICSINVENTORY b ON a.InvCode=b.InvCode and g.WorkPoint=b.WorkPoint
                           LEFT JOIN LANTAVIABidInfo c ON c.BidCode = a.BidCode and b.WorkPoint=c.WorkPoint
                           LEFT JOIN LANTAVIABidInfoDetail d ON d.InfoID = c.ID AND d.BDID = a.ID and c.WorkPoint=d.WorkPoint
                           LEFT JOIN LANTAVIAVendor e ON e.VenCode = c.SupplierCode and a.WorkPoint=e.WorkPoint
                           LEFT JOIN Sys_SRM_User f ON f.F_Account = e.cVenCode
							where a.BidCode='{0}'
							select @sql=isnull(@sql+',','')+' '+QUOTENAME(SupplierCode)
from(select distinct SupplierCode from #Temp)as a      

set @sql='SELECT *,'''' as ZBVendor FROM #Temp PIVOT(MAX(CastPrice) FOR SupplierCode IN ('+@sql+'))a Where a.BDID<>'''' and a.iscast<>0'

exec(@sql)

";
           // BidCode fills the single {0} placeholder after SqlText escaping.
           sql = string.Format(sql, SqlText(BidCode));

            // OtherTemp2 receives the same temp-table name and drop statement pattern as the
            // cross-table methods above.
            DataTable dt1 = SqlHelper.FindTablePageBySql_OtherTemp2(sql.ToString(), " #Temp ", $" drop table #Temp", parameter.ToArray(), ref jqgridparam);
            //选出最小值返回字段
            foreach (DataRow dr in dt1.Rows)//遍历每一行
            {
                // mymin holds the caption of the cheapest column found so far, and mjxsj holds its
                // price. Starting at decimal.MaxValue lets the first positive price win. A row
                // with no positive price keeps an empty ZBVendor.
                string mymin = "";
                decimal mjxsj = decimal.MaxValue;

                foreach (DataColumn dc in dt1.Columns)//在遍历这一行的所有列
                {
                    // These captions are the fixed, non-supplier columns of the pivot, so every
                    // other column is treated as a supplier price. A fixed column added to the SQL
                    // must be listed here, or it will be compared as a price.
                    if (dc.Caption == "InvCode" || dc.Caption== "ZBVendor" || dc.Caption == "INVNAME" || dc.Caption == "BDID" || dc.Caption == "VendorFileName" || dc.Caption == "BidCode" || dc.Caption == "isCast")
                    {
                        continue;
                    }
                    // Blank cells count as 0 and zero is excluded, so only positive prices
                    // compete. The strict < keeps the earlier column on a tie. Example: A blank, B
                    // 12.5 and C 10 give ZBVendor C.
                    if (Convert.ToDecimal(string.IsNullOrWhiteSpace(dr[dc.Caption].ToString())?0 : dr[dc.Caption]) < mjxsj && Convert.ToDecimal(string.IsNullOrWhiteSpace(dr[dc.Caption].ToString()) ? 0 : dr[dc.Caption]) > decimal.Zero)
                    {
                        //比较 存储最小值
                        mjxsj = Convert.ToDecimal(dr[dc]);
                        //存储对应的供应商
                        mymin = dc.Caption;
                    }
                   
                }
              // ZBVendor exists in the table because the pivot SQL selects it as an empty column,
              // so this assignment fills the returned table in place.
              dr["ZBVendor"] = mymin;
               
            }

           
            return dt1;
        }
        /// <summary>
        /// Returns every assessment item of all work points as ColCaption (the code) and
        /// ColFiledName (the name). The query has no WHERE clause.
        /// </summary>
        public DataTable GetPerFormanceMarkBYColumn(string BidCode)
        {
            string sql = @"SELECT MITEMCODE as ColCaption,MITEMNAME as ColFiledName FROM  ICSPERFTEMPLATEMITEM";
          
            sql = string.Format(sql, BidCode);

            DataTable dt1 = SqlHelper.GetDataTableBySql(sql.ToString());
            return dt1;
        }
        /// <summary>
        /// Loads one assessment item by code and work point, sending null arguments as empty
        /// strings. A failure is rethrown as a new Exception carrying only the original message.
        /// </summary>
        public DataRow GetList(string MITEMCODE,string WorkPoint)
        {
            DataRow row = null;
            string sql = string.Empty;
            try
            {
                sql = @"SELECT * FROM ICSPERFTEMPLATEMITEM
WHERE MITEMCODE=@MITEMCODE and  WorkPoint = @WorkPoint";
                row = SqlHelper.GetDataRowBySql(sql, new SqlParameter("@MITEMCODE", MITEMCODE ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? ""));

                return row;
            }
            catch (Exception ex)
            {

                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Saves assessment items inside one transaction. queryJson is an array of items and must
        /// hold at least one, since element 0 drives the duplicate check. ID names the record being
        /// edited; an ID not present in the table leads to inserts.
        /// </summary>
        public void SubmitPERFTEMPLATEMItem(string queryJson, string ID)
        {
            try
            {
                DataTable dt = new DataTable();
               List<DbParameter> parameter = new List<DbParameter>();
                ICSPERFTEMPLATEMITEM[] arrayAufnr = JsonConvert.DeserializeObject<ICSPERFTEMPLATEMITEM[]>(queryJson);
                string strsql = string.Empty;
                //事务
                string Connectionstrings = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                // The connection string comes from the connstr entry of the configuration file,
                // and the connection is opened here. cmd is bound to the connection and the
                // transaction, and each helper call below receives cmd.
                SqlConnection conn = new SqlConnection(Connectionstrings);
                conn.Open();
                // Start a local transaction
                SqlTransaction tx = conn.BeginTransaction();
                // Enlist a command in the current transaction
                SqlCommand cmd = new SqlCommand();
                cmd.Transaction = tx;
                cmd.Connection = conn;
                try
                {
                    string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
                    string _WorkPoint = OperatorProvider.Provider.GetCurrent().Location.Replace("'", "");


                    // Rejects the save when another row (one with a different ID) in any work
                    // point already uses the first item's code. The exception lands in the catch
                    // below, which rolls back. Both values are quote-escaped into literals.
                    strsql = " select * from ICSPERFTEMPLATEMITEM where MITEMCODE='" + SqlText(arrayAufnr[0].MITEMCODE) + "'and ID!='" + SqlText(ID) + "'";
                    dt = SqlCommandHelper.SQlReturnData(strsql, cmd);
                    if (dt != null && dt.Rows.Count>0)
                    {
                        throw new Exception($"绩效考核类型已存在！");
                    }
                    foreach (ICSPERFTEMPLATEMITEM item in arrayAufnr)
                    {
                        // Upsert keyed by the caller's ID. When no row has that ID, a row is
                        // inserted with a fresh NEWID(), so the caller's ID is used only to find
                        // and update an existing row. The update leaves WorkPoint and the creation
                        // columns unchanged.
                        strsql = @"IF NOT EXISTS(SELECT * FROM dbo.ICSPERFTEMPLATEMITEM WHERE ID=@ID)
                                BEGIN
                                INSERT INTO dbo.ICSPERFTEMPLATEMITEM
                                (ID
                                ,WorkPoint
                                ,MITEMCODE
                                ,MITEMDESCRIPTION
                                ,MITEMNAME
                                ,MITEMSCORE
                                ,CREATEDATE
                                ,CREATETIME
                                ,CREATEUSER
                                ,MODIFIEDDATE
                                ,MODIFIEDTIME
                                ,MODIFIEDUSER
                                ,ADDITION1
                                ,ADDITION2
                                )
                                VALUES
                                ( 
                               	 NEWID()
                                ,@WorkPoint
                                ,@MITEMCODE
                                ,@MITEMDESCRIPTION
                                ,@MITEMNAME
                                ,@MITEMSCORE
                                ,GETDATE()
                                ,CONVERT(varchar,GETDATE(),120)
                                ,@CREATEUSER
                                ,''
                                ,''
                                ,''
                                ,''
                                ,'')
                                END
                                ELSE
                                BEGIN
                                 UPDATE dbo.ICSPERFTEMPLATEMITEM SET
                                 MITEMCODE=@MITEMCODE
                                ,MITEMDESCRIPTION=@MITEMDESCRIPTION
                                ,MITEMNAME=@MITEMNAME
                                ,MITEMSCORE=@MITEMSCORE
                                ,MODIFIEDDATE=GETDATE()
                                ,MODIFIEDTIME=CONVERT(varchar,GETDATE(),120)
                                ,MODIFIEDUSER=@MODIFIEDUSER
                                WHERE ID=@ID
                                END";
                        SqlParameter[] parameterPER = {
                                 new SqlParameter("@ID", ID),
                                 new SqlParameter("@MITEMCODE", item.MITEMCODE),
                                 new SqlParameter("@MITEMDESCRIPTION", item.MITEMDESCRIPTION),
                                 new SqlParameter("@MITEMNAME", item.MITEMNAME),
                                 new SqlParameter("@MITEMSCORE", item.MITEMSCORE),
                                 new SqlParameter("@CREATEUSER", userCode),
                                 new SqlParameter("@WorkPoint", item.WorkPoint),
                                 new SqlParameter("@MODIFIEDUSER", userCode),
                        };
                        SqlCommandHelper.CmdExecuteNonQuery(strsql, parameterPER, cmd);
                    }
                    
                    // Commit runs only after every item has been written. Any exception before it
                    // reaches Rollback, and the finally block closes and disposes the connection
                    // in both cases.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    cmd.Transaction.Rollback();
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
                // The outer handler also catches failures before the transaction starts, such as
                // unreadable JSON or a missing connstr entry. It rethrows them as a plain
                // Exception with the message.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns item ID, code and name without paging. MITEMCODE is a substring match, but
        /// WorkPoint is an exact match here, unlike GetGridJson. When queryJson is not blank, both
        /// keys must exist in it.
        /// </summary>
        public DataTable GetICSPERFTEMPLATEMITEM(string queryJson)
        {
            JObject jo = queryJson.ToJObject();

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            List<SqlParameter> parameter = new List<SqlParameter>();
            string strsql = @"
                            SELECT DISTINCT 
                                   ID,
                                   a.MITEMCODE,
                                   a.MITEMNAME
                           FROM dbo.ICSPERFTEMPLATEMITEM a WHERE 1=1
                           ";
            if(!string.IsNullOrWhiteSpace(queryJson))
            {
                if(!string.IsNullOrWhiteSpace(jo["MITEMCODE"].ToString()))
                {
                    strsql += " and a.MITEMCODE like @MITEMCODE ";
                    parameter.Add(new SqlParameter("@MITEMCODE", "%" + jo["MITEMCODE"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(jo["WorkPoint"].ToString()))
                {
                    strsql += " and a.WorkPoint = @WorkPoint ";
                    parameter.Add(new SqlParameter("@WorkPoint", jo["WorkPoint"].ToString()));
                }
            }
            DataTable dt = SqlHelper.GetDataTableBySql(strsql, parameter.ToArray());
            return dt;
        }
        /// <summary>
        /// Creates blank result rows for a cross product: each item in queryJson paired with each
        /// vendor in queryJson2, so 3 items and 2 vendors give 6 inserts. Every row starts with
        /// SCORE 0, status NEW and null period dates. The whole set commits or rolls back together.
        /// </summary>
        public void SubmitICSPERFTEMPLATEMITEM(string queryJson,string queryJson2)
        {
            try
            {
                DataTable dt = new DataTable();
                List<DbParameter> parameter = new List<DbParameter>();
                ICSPERFCHECKRESULT[] arrayAufnr = JsonConvert.DeserializeObject<ICSPERFCHECKRESULT[]>(queryJson);
                LANTAVIAVendor[] arrayVendor = JsonConvert.DeserializeObject<LANTAVIAVendor[]>(queryJson2);
                string strsql = string.Empty;
                //事务
                string Connectionstrings = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                SqlConnection conn = new SqlConnection(Connectionstrings);
                conn.Open();
                // Start a local transaction
                SqlTransaction tx = conn.BeginTransaction();
                // Enlist a command in the current transaction
                SqlCommand cmd = new SqlCommand();
                cmd.Transaction = tx;
                cmd.Connection = conn;
                try
                {
                    string _WorkPoint = OperatorProvider.Provider.GetCurrent().Location.Trim(',');
                    string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
                    foreach (ICSPERFCHECKRESULT item in arrayAufnr)
                    {
                        foreach (LANTAVIAVendor itemVendor in arrayVendor)
                        {
                            // If this item code is already linked to this vendor in any work
                            // point, the exception ends both loops. The catch then rolls back
                            // every row inserted earlier in this call.
                            strsql = " select * from ICSPERFCHECKRESULT where MITEMCODE='" + SqlText(item.MITEMCODE) + "' and VENDORCODE = '" + SqlText(itemVendor.VenCode) + "'";
                            dt = SqlCommandHelper.SQlReturnData(strsql, cmd);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                throw new Exception($"供应商已经关联资料");
                            }
                            strsql = @"INSERT INTO dbo.ICSPERFCHECKRESULT
                                (ID,
                                WorkPoint,
                                VENDORCODE,
                                MITEMCODE,
                                MITEMNAME,
                                SCORE,
                                BeginDate,
                                EndDate,
                                CHECKSTATUS,
                                CREATEDATE,
                                CREATETIME,
                                CREATEUSER,
                                MODIFIEDDATE,
                                MODIFIEDTIME,
                                MODIFIEDUSER,
                                ADDITION1,
                                ADDITION2
                               )
                                VALUES
                                ( 
                                NEWID(),
                                @WorkPoint,
                                @VENDORCODE,
                                @MITEMCODE,
                                @MITEMNAME,
                                @SCORE,
                                null,
                                null,
                                'NEW',
                                GETDATE(),
                                CONVERT(varchar,GETDATE(),120),
                                @CREATEUSER,
                                '',
                                '',
                                '',
                                '',
                                '')
                                ";
                            SqlParameter[] parameterPER = {
                                 new SqlParameter("@WorkPoint", item.WorkPoint),
                                 new SqlParameter("@VENDORCODE", itemVendor.VenCode),
                                 new SqlParameter("@MITEMCODE", item.MITEMCODE),
                                 new SqlParameter("@MITEMNAME", item.MITEMNAME),
                                 new SqlParameter("@SCORE","0"),
                                 new SqlParameter("@CREATEUSER", userCode)
                                  };
                            SqlCommandHelper.CmdExecuteNonQuery(strsql, parameterPER, cmd);
                        }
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
                    if (conn.State == ConnectionState.Open)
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
       /// Deletes assessment items. ID arrives wrapped in one character on each side, such as a
       /// JSON string "a,b,". Substring drops the first and last character to give a,b, then the
       /// trailing comma goes and SqlInList yields 'a','b'. Input shorter than two characters
       /// throws before the try. Database errors come back as the returned text, and an empty
       /// string means success.
       /// </summary>
       public string DeletePerFormanceType(string ID)
        {
            string stt = string.Empty;
            string msg = "";
            ID = ID.Substring(1, ID.Length - 2);
            stt = @"delete FROM ICSPERFTEMPLATEMITEM where ID in ({0})";
            stt = string.Format(stt, SqlInList(ID.TrimEnd(',')));
            try
            {
                SqlHelper.ExecuteNonQuery(stt);
            }
            catch (Exception ex)
            {
                msg=  ex.Message;
            }
           return msg;
        }
        /// <summary>
        /// Writes the period dates and score of existing result rows, matched by ID, in one
        /// transaction. EndDate is parsed with Convert.ToDateTime and sent as yyyy-MM-dd text,
        /// dropping any time part; BeginDate is sent as given. A value that cannot be converted
        /// throws and rolls back the updates already made.
        /// </summary>
        public void SavePerFormance(string queryJson)
        {
            try
            {
                DataTable dt = new DataTable();
                List<DbParameter> parameter = new List<DbParameter>();
                ICSPERFCHECKRESULT[] arrayAufnr = JsonConvert.DeserializeObject<ICSPERFCHECKRESULT[]>(queryJson);
                string strsql = string.Empty;
                //事务
                string Connectionstrings = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                SqlConnection conn = new SqlConnection(Connectionstrings);
                conn.Open();
                // Start a local transaction
                SqlTransaction tx = conn.BeginTransaction();
                // Enlist a command in the current transaction
                SqlCommand cmd = new SqlCommand();
                cmd.Transaction = tx;
                cmd.Connection = conn;
                try
                {
                    string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
                    string _WorkPoint = OperatorProvider.Provider.GetCurrent().Location.Replace("'", "");
                    foreach (ICSPERFCHECKRESULT item in arrayAufnr)
                    {
                        strsql = " UPDATE dbo.ICSPERFCHECKRESULT SET\r\n" +
                                 " BeginDate=@BeginDate\r\n" +
                                "  ,EndDate=@EndDate\r\n" +
                                "  ,SCORE=@SCORE" +
                                 " ,MODIFIEDDATE=GETDATE()" +
                                " ,MODIFIEDTIME=CONVERT(varchar,GETDATE(),120)" +
                                " ,MODIFIEDUSER=@MODIFIEDUSER" +
                                " WHERE ID=@ID";
                        SqlParameter[] parameterPER = {
                                 new SqlParameter("@ID", item.ID),
                                 new SqlParameter("@BeginDate", item.BeginDate),
                                 new SqlParameter("@EndDate", Convert.ToDateTime(item.EndDate).ToString("yyyy-MM-dd")),
                                 new SqlParameter("@SCORE", item.SCORE),
                                 new SqlParameter("@MODIFIEDUSER", userCode)
                        };
                        SqlCommandHelper.CmdExecuteNonQuery(strsql, parameterPER, cmd);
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
                    if (conn.State == ConnectionState.Open)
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
        /// Computes supplier scores per vendor over a date range in one SQL batch. Four UNION ALL
        /// parts write one row per vendor and category into #jixiao, and #Scores weights those rows
        /// by the category targets. A PIVOT then turns categories into columns, and the last
        /// SELECT, which the filters extend, is paged. BeginDate and EndDate are read
        /// unconditionally, so queryJson must contain both keys.
        /// </summary>
        public DataTable GetPerFormanceMarkSearch(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            JObject jo = queryJson.ToJObject();

            List<DbParameter> parameter = new List<DbParameter>();
            // The dates are quote-escaped into literals rather than passed as parameters. Several
            // comparisons below are against yyyy-mm-dd text, so they need yyyy-MM-dd form to order
            // correctly.
            string beginDate = SqlText(jo["BeginDate"].ToString());
            string endDate = SqlText(jo["EndDate"].ToString());
            // A ## table is global in tempdb, so the name gets a 32-hex-digit GUID suffix to keep
            // concurrent calls apart. A second table with the same name plus s holds the final
            // result.
            string sumTable = "##SUMCount_" + Guid.NewGuid().ToString("N");
            // Leftover #jixiao and #Scores tables in this session are dropped first. First
            // category: SCORE times item weight divided by 100, summed per vendor and work point
            // over results whose period lies inside the range. With decimal-typed weights, scores
            // 80 and 90 on items weighted 40 and 60 give 32 + 54 = 86.
            string sql = $@"
if exists(select * from tempdb..sysobjects where id = object_id('tempdb..#jixiao')) 
DROP TABLE #jixiao
if exists(select * from tempdb..sysobjects where id = object_id('tempdb..#Scores')) 
DROP TABLE #Scores

SELECT SUM(a.SCORE*(b.MITEMSCORE/100))AS Qty ,a.VENDORCODE,'服务'AS type,c.VenName cVenName,a.WorkPoint
INTO #jixiao
 FROM  ICSPERFCHECKRESULT a
LEFT JOIN ICSPERFTEMPLATEMITEM b ON a.MITEMCODE=b.MITEMCODE AND a.MITEMNAME=b.MITEMNAME AND a.WorkPoint=b.WorkPoint
LEFT JOIN dbo.LANTAVIAVendor c ON a.VENDORCODE=c.VenCode AND a.WorkPoint=c.WorkPoint
WHERE a.BeginDate>='{beginDate}' AND a.EndDate<='{endDate}'GROUP BY a.VENDORCODE,c.VenName,a.WorkPoint "; 
            // Second category: the share of received lots in the range that have no inspection
            // with a non-zero unqualified quantity, as a percentage with two decimals. Example: 20
            // lots with 2 failing give (20 - 2) / 20 * 100 = 90.00.
            sql += $@" UNION ALL
SELECT CAST( cast(count(aa.LOTNO)-COUNT(c.LOTNO) as DECIMAL(20,2) )/cast( count(aa.LOTNO)as DECIMAL(20,2))*100 AS DECIMAL(20,2)) as Qty,aa.VenCode,'质量' AS type,aa.VenName,aa.WorkPoint
FROM (SELECT a.VenCode,a.VenName,a.WorkPoint,d.LOTNO FROM  LANTAVIAVendor a
LEFT JOIN dbo.ICSASN b ON a.VenCode=b.VenCode AND a.WorkPoint=b.WorkPoint
LEFT JOIN dbo.ICSASNDETAIL d ON b.ASNCode=d.ASNCode AND b.WorkPoint=d.WorkPoint
WHERE convert(varchar(10),d.MTIME,23)>='{beginDate}' AND  convert(varchar(10),d.MTIME,23)<='{endDate}'
--where convert(varchar(10),d.createtime,23) BETWEEN '2022-09-01' and '2022-09-30'
)aa
left join (SELECT LotNO,WorkPoint,MTIME FROM ICSINSPECTION WHERE UnqualifiedQuantity<>0  GROUP BY LotNO,WorkPoint,MTIME ) c on aa.LOTNO=c.LotNO AND aa.WorkPoint=c.WorkPoint
GROUP BY aa.VenCode,aa.VenName,aa.WorkPoint"; 
            // Third category: the number of non-null purchase-order quantities divided by the
            // number of non-null delivery-notice quantities among orders joined to notices in the
            // range, times 100. The end bound uses DATEADD so that the whole of EndDate is
            // included.
            sql += $@" UNION ALL
SELECT CAST( cast( count(a.Quantity)as DECIMAL(20,2))/cast(count(b.Quantity) as DECIMAL(20,2) )*100 AS DECIMAL(20,2)) as Qty,
a.VenCode,'交期' AS type,c.VenName,a.WorkPoint
FROM dbo.LANTAVIAPurchaseOrder a
LEFT JOIN  dbo.LANTAVIADeliveryNotice  b ON a.POID=b.POID AND a.WorkPoint=b.WorkPoint
LEFT JOIN  dbo.LANTAVIAVendor c ON a.VenCode=c.VenCode AND a.WorkPoint=c.WorkPoint
WHERE b.MTIME>='{beginDate}' AND  b.MTIME<DATEADD(day,1,'{endDate}') GROUP BY a.VenCode,c.VenName,a.WorkPoint "; 
            // Fourth category: per vendor, item and unit price, 100 * (MIN + MAX - UnitPrice) /
            // MAX when more than two vendors have ordered the item, with MIN and MAX taken over
            // that group; otherwise 100. SL counts the distinct vendors per item across all
            // purchase orders, without a date filter.
            sql += $@" UNION ALL
SELECT DISTINCT CASE WHEN c.SL>2 THEN 100*((MIN(a.UnitPrice)+MAX(a.UnitPrice)-a.UnitPrice)/MAX(a.UnitPrice)) else 100 End
 AS qty, a.VenCode,'成本'AS type,d.VenName,a.WorkPoint
  FROM dbo.LANTAVIAPurchaseOrder a
LEFT  JOIN dbo.ICSINVENTORY  b ON  a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
 LEFT JOIN (select count(b.VenCode)AS SL, b.InvCode FROM(SELECT InvCode,VenCode from LANTAVIAPurchaseOrder group by InvCode,VenCode) b GROUP BY b.InvCode)  c ON a.INVCODE=c.INVCODE
 LEFT JOIN dbo.LANTAVIAVendor d ON a.VenCode=d.VenCode AND a.WorkPoint=d.WorkPoint
 WHERE a.CreateDateTime>='{beginDate}' AND a.CreateDateTime<DATEADD(day,1,'{endDate}')GROUP BY a.VenCode,b.INVCODE, c.SL,a.UnitPrice,d.VenName,a.WorkPoint"; 
                // #Scores weights each category row by the TARGETSCORE of targets whose category
                // text equals the type label and whose validity lies inside the range. With
                // decimal-typed scores, Qty 90 against a target of 60 adds 54. The WHERE drops
                // targets outside the range, so a vendor with no matching target gets no row here.
                sql += $@"
 SELECT a.VENDORCODE,SUM(a.Qty*(isnull(b.TARGETSCORE,0)/100))AS Sacor,a.WorkPoint INTO #Scores FROM #jixiao  a LEFT  JOIN  ICSPERFNORMALTARGET b ON  a.type=b.NORMALTARGETCATEGORY WHERE b.EffDate>='{beginDate}' AND b.DisDate<='{endDate}' GROUP BY a.VENDORCODE,a.WorkPoint";
            // The PIVOT turns the four type labels into columns, and ISNULL makes a missing
            // category 0. The join attaches Sacor and takes WorkPoint from #Scores, so a vendor
            // without a weighted score has a NULL WorkPoint and drops out of any WorkPoint filter.
            // The final SELECT is the last statement of the batch, which is why the filters below
            // append to its WHERE 1=1.
            sql += $@"
 SELECT t.cVenName,t.VENDORCODE, ISNULL(t.服务,0)AS 服务, ISNULL(t.质量,0)AS 质量 ,ISNULL(t.交期,0)AS 交期,ISNULL( t.成本,0)AS 成本

into {sumTable} FROM #jixiao

PIVOT (

 SUM(qty) FOR type IN (服务,成本, 交期, 质量)

)AS T 

SELECT a.cVenName,a.VENDORCODE,a.服务,a.质量,a.交期,a.成本,isnull(b.Sacor,0)Sacor,b.WorkPoint  INTO {sumTable}s FROM {sumTable} a LEFT JOIN  #Scores b ON a.VENDORCODE=b.VENDORCODE WHERE 1=1

SELECT * from  {sumTable}s WHERE 1=1
";
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
              
                if (!string.IsNullOrWhiteSpace(jo["WorkPoint"].ToString()))
                {
                    // These filters are spliced into LIKE literals after SqlText escaping, because
                    // they apply to the final SELECT text. The parameter list passed on stays
                    // empty.
                    sql += " and WorkPoint like '%" + SqlText(jo["WorkPoint"].ToString()) + "%' ";
                }
                if (!string.IsNullOrWhiteSpace(jo["VenCode"].ToString()))
                {
                    sql += " and VENDORCODE like '%" + SqlText(jo["VenCode"].ToString()) + "%' ";
                }
                if (!string.IsNullOrWhiteSpace(jo["VenName"].ToString()))
                {
                    sql += " and cVenName like '%" + SqlText(jo["VenName"].ToString()) + "%' ";
                }
                
            }
            // The same non-admin work-point restriction, applied here to the final result table.
            if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
            {
                sql += " and WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            sql = String.Format(sql);
            // The pager receives the batch, the name of the final table, and one statement that
            // drops both global tables.
            return SqlHelper.FindTablePageBySql_OtherTemps(sql.ToString(), " " + sumTable + "s ", $"DROP TABLE {sumTable};DROP TABLE {sumTable}s", parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Pages category targets, returning dates as yyyy-mm-dd text (style 23). BeginDate keeps
        /// targets starting strictly after it, and EndDate keeps those ending strictly before it.
        /// When queryJson is not blank, all three filter keys must be present in it.
        /// </summary>
        public DataTable GetPerFormanceTarget(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            JObject jo = queryJson.ToJObject();

            List<DbParameter> parameter = new List<DbParameter>();
            string sql = @"SELECT
                            ID,
                            WorkPoint,
                            NORMALTARGETCATEGORY ,
                            NORMALTARGETValue,
                            TARGETSCORE,
                            CONVERT(NVARCHAR(50),EffDate,23) as EffDate,
                            CONVERT(NVARCHAR(50),DisDate,23) as DisDate,
                            REMARK,
                            CREATEDATE,
                            CREATETIME,
                            CREATEUSER,
                            MODIFIEDDATE,
                            MODIFIEDTIME,
                            MODIFIEDUSER,
                            ADDITION1,
                            ADDITION2
                            FROM ICSPERFNORMALTARGET WHERE 1=1";
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(jo["NORMALTARGETCATEGORY"].ToString()))
                {
                    sql += " and NORMALTARGETCATEGORY like @NORMALTARGETCATEGORY ";
                    parameter.Add(new SqlParameter("@NORMALTARGETCATEGORY", "%" + jo["NORMALTARGETCATEGORY"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(jo["BeginDate"].ToString()))
                {
                    sql += " and EffDate > @BeginDate ";
                    parameter.Add(new SqlParameter("@BeginDate", jo["BeginDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jo["EndDate"].ToString()))
                {
                    sql += " and DisDate <@EndDate ";
                    parameter.Add(new SqlParameter("@EndDate", jo["EndDate"].ToString()));
                }
            }
            if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
            {
                sql += " and WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            return this.Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Loads one target row by ID, sending a null ID as an empty string. Errors are rethrown
        /// with the message only.
        /// </summary>
        public DataRow GetPerFormanceTargetAdd(string ID)
        {
            DataRow row = null;
            string sql = string.Empty;
            try
            {
                sql = @"SELECT * FROM ICSPERFNORMALTARGET
                       WHERE ID=@ID";
                row = SqlHelper.GetDataRowBySql(sql, new SqlParameter("@ID", ID ?? ""));

                return row;
            }
            catch (Exception ex)
            {

                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Saves targets in one transaction, with the same upsert shape as SubmitPERFTEMPLATEMItem.
        /// An ID not in the table inserts a row with NEWID(); an existing ID updates value, score,
        /// period and remark. Category and WorkPoint are written only on insert, and no duplicate
        /// check runs first.
        /// </summary>
        public void SubmitPerFormanceTarget(string queryJson,string ID)
        {
            try
            {
                DataTable dt = new DataTable();
                List<DbParameter> parameter = new List<DbParameter>();
                ICSPERFNORMALTARGET[] arrayAufnr = JsonConvert.DeserializeObject<ICSPERFNORMALTARGET[]>(queryJson);
                string strsql = string.Empty;
                //事务
                string Connectionstrings = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                SqlConnection conn = new SqlConnection(Connectionstrings);
                conn.Open();
                // Start a local transaction
                SqlTransaction tx = conn.BeginTransaction();
                // Enlist a command in the current transaction
                SqlCommand cmd = new SqlCommand();
                cmd.Transaction = tx;
                cmd.Connection = conn;
                try
                {
                    string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
                    foreach (ICSPERFNORMALTARGET item in arrayAufnr)
                    {
                        strsql = @"IF NOT EXISTS(SELECT * FROM dbo.ICSPERFNORMALTARGET WHERE ID=@ID)
                                BEGIN
                                INSERT INTO dbo.ICSPERFNORMALTARGET
                                (ID
                                ,WorkPoint
                                ,NORMALTARGETCATEGORY
                                ,NORMALTARGETValue
                                ,TARGETSCORE
                                ,EffDate
                                ,DisDate
                                ,REMARK
                                ,CREATEDATE
                                ,CREATETIME
                                ,CREATEUSER
                                ,MODIFIEDDATE
                                ,MODIFIEDTIME
                                ,MODIFIEDUSER
                                ,ADDITION1
                                ,ADDITION2
                                )
                                VALUES
                                ( 
                               	 NEWID()
                                ,@WorkPoint
                                ,@NORMALTARGETCATEGORY
                                ,@NORMALTARGETValue
                                ,@TARGETSCORE
                                ,@EffDate
                                ,@DisDate
                                ,@REMARK
                                ,GETDATE()
                                ,CONVERT(varchar,GETDATE(),120)
                                ,@CREATEUSER
                                ,''
                                ,''
                                ,''
                                ,''
                                ,'')
                                END
                                ELSE
                                BEGIN
                                 UPDATE dbo.ICSPERFNORMALTARGET SET
                                 NORMALTARGETValue=@NORMALTARGETValue
                                ,TARGETSCORE=@TARGETSCORE
                                ,EffDate=@EffDate
                                ,DisDate=@DisDate
                                ,REMARK=@REMARK
                                ,MODIFIEDDATE=GETDATE()
                                ,MODIFIEDTIME=CONVERT(varchar,GETDATE(),120)
                                ,MODIFIEDUSER=@MODIFIEDUSER
                                WHERE ID=@ID
                                END";
                        SqlParameter[] parameterPER = {
                                 new SqlParameter("@NORMALTARGETCATEGORY", item.NORMALTARGETCATEGORY),
                                 new SqlParameter("@NORMALTARGETValue", item.NORMALTARGETValue),
                                 new SqlParameter("@TARGETSCORE", item.TARGETSCORE),
                                new SqlParameter("@EffDate", item.EffDate),
                                new SqlParameter("@DisDate", item.DisDate),
                                new SqlParameter("@REMARK", item.REMARK),
                                 new SqlParameter("@CREATEUSER", userCode),
                                new SqlParameter("@MODIFIEDUSER", userCode),
                                 new SqlParameter("@ID", ID),
                                new SqlParameter("@WorkPoint", item.WorkPoint)
                        };
                        SqlCommandHelper.CmdExecuteNonQuery(strsql, parameterPER, cmd);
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
                    if (conn.State == ConnectionState.Open)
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
        //删除绩效考核主单
        public string DeletePerFormance(string ID)
        {
            // Deletes result rows by ID, using the same input shape as DeletePerFormanceType. The
            // first and last characters are dropped, then a trailing comma, then SqlInList quotes
            // each ID.
            ID = ID.Substring(1, ID.Length - 2).TrimEnd(',');
            string msg = string.Empty;
            string stt = string.Format(@"DELETE
                         FROM dbo.ICSPERFCHECKRESULT
                         WHERE ID IN ({0}) ", SqlInList(ID));
            try
            {
                SqlHelper.ExecuteNonQuery(stt);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return msg;
        }

        /// <summary>
        /// Sums the item weights of one work point. ISNULL turns an empty set into 0, and an
        /// aggregate without GROUP BY returns one row. The method therefore returns 0 when nothing
        /// is configured.
        /// </summary>
        public Decimal GetScore(string WorkPoint)
        {
            decimal iii= new decimal();
            List<DbParameter> parameter = new List<DbParameter>();
            string sql = @" select distinct
						  ISNULL(Sum(MITEMSCORE),0)as MITEMSCORE
                          from  ICSPERFTEMPLATEMITEM a
                          WHERE 1=1 and WorkPoint=@WorkPoint";
            DataTable   row = SqlHelper.GetDataTableBySql(sql, new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            if(row.Rows.Count>0)
            {
                iii = Convert.ToDecimal(row.Rows[0]["MITEMSCORE"].ToString());
            }
            return iii;
        }

        /// <summary>
        /// Sums the TARGETSCORE of targets whose validity contains both given dates. The columns
        /// are compared as text produced by CONVERT(..., 23), i.e. yyyy-mm-dd, so the arguments
        /// must use that format to order correctly. Returns the sum as text, or an empty string if
        /// no row comes back.
        /// </summary>
        public string GetScoreByTarget(string EffDate,string DisDate)
        {
            string strrr = "";
            List<DbParameter> parameter = new List<DbParameter>();
            string sql = @"select distinct
						  ISNULL(Sum(TARGETSCORE),0)as MITEMSCORE
                          from  ICSPERFNORMALTARGET a
                           where @EffDate between CONVERT(varchar(12) ,EffDate, 23)  and CONVERT(varchar(12) ,DisDate, 23) AND @DisDate between CONVERT(varchar(12) ,EffDate, 23)  and CONVERT(varchar(12) ,DisDate, 23)";
            DataTable row = SqlHelper.GetDataTableBySql(sql, new SqlParameter("@EffDate", EffDate ?? ""), new SqlParameter("@DisDate", DisDate ?? ""));
            if (row.Rows.Count > 0)
            {
                strrr = row.Rows[0]["MITEMSCORE"].ToString();
            }
            return strrr;
        }
        /// <summary>
        /// Uses the same target selection as GetScoreByTarget but returns 100 minus the summed
        /// TARGETSCORE. Targets of 40 and 35 covering both dates give 25; no matching target gives
        /// 100.
        /// </summary>
        public DataRow GetEMSCOREByTarget(string EffDate, string DisDate)
        {
            DataRow row = null;
            List<DbParameter> parameter = new List<DbParameter>();
            string sql = @" select distinct
						  100-ISNULL(Sum(TARGETSCORE),0)as MITEMSCORE
                          from  ICSPERFNORMALTARGET a
                          where @EffDate between CONVERT(varchar(12) ,EffDate, 23)  and CONVERT(varchar(12) ,DisDate, 23) AND @DisDate between CONVERT(varchar(12) ,EffDate, 23)  and CONVERT(varchar(12) ,DisDate, 23)";
            row = SqlHelper.GetDataRowBySql(sql, new SqlParameter("@EffDate", EffDate ?? ""), new SqlParameter("@DisDate", DisDate ?? ""));
            return row;
        }

        /// <summary>
        /// Deletes result rows by ID. Here all leading and trailing double quotes are removed
        /// rather than one character per side, then a trailing comma. Both "a,b," and a,b therefore
        /// become 'a','b'.
        /// </summary>
        public string DeleteICSPERFCHECKRESULT(string ID)
        {
            ID = ID.TrimStart('"').TrimEnd('"').TrimEnd(',');
            string msg = "";
            string stt = string.Format(@"DELETE
                         FROM dbo.ICSPERFCHECKRESULT
                         WHERE ID IN ({0})  ", SqlInList(ID));
            try
            {
                SqlHelper.ExecuteNonQuery(stt);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return msg;
        }


        /// <summary>
        /// Saves scoring sheets from a JSON array. Each element carries VENDORCODE, WorkPoint,
        /// Year, Moth, SUMSCORE, Comment, RatingAttachment, Rating, PoOrgName, ScoreUser and a
        /// details array of colName, collable and colValue items. Type "1" inserts new sheets; any
        /// other value updates existing ones. All statements are gathered into one text and run by
        /// a single call at the end.
        /// </summary>
        public void SaveFormTiJiaoZB(string arrayShellFabricDetail, string Type)
        {
            string sql = string.Empty;
            string sqlHang = string.Empty;
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            try
            {
                JArray jarrayShellFabricDetail = (JArray)JsonConvert.DeserializeObject(arrayShellFabricDetail);
                if (Type== "1")
                {//插入
                    foreach (JToken item in jarrayShellFabricDetail)
                    {
                        JObject jobjectsell = (JObject)item;
                        // A vendor already scored for the same work point, year (ADDITION1) and
                        // month (ADDITION2) stops the whole call before anything runs. The check
                        // reads only the database, so two elements of one array for the same
                        // vendor and month do not detect each other.
                        string sqlhav = "SELECT * from ICSPERFCHECKRESULT WHERE VENDORCODE=@VENDORCODE and WorkPoint=@WorkPoint and ADDITION1=@Year and ADDITION2=@Moth";
                        DataTable dt = SqlHelper.GetDataTableBySql(sqlhav,
                            new SqlParameter("@VENDORCODE", jobjectsell["VENDORCODE"].ToString()),
                            new SqlParameter("@WorkPoint", jobjectsell["WorkPoint"].ToString()),
                            new SqlParameter("@Year", jobjectsell["Year"].ToString()),
                            new SqlParameter("@Moth", jobjectsell["Moth"].ToString()));
                        if (dt.Rows.Count > 0)
                        {
                            throw new Exception("打分供应商" + jobjectsell["VENDORCODE"].ToString() + ",年份" + jobjectsell["Year"].ToString() + "月份" + jobjectsell["Moth"].ToString() + " 已打分！");
                        }
                        // details is read as text and parsed again into a JArray of item scores.
                        JArray jarrayShellFabricDetailsell = (JArray)JsonConvert.DeserializeObject(jobjectsell["details"].ToString());
                        // Each vendor element gets one PERFCode, whose prefix is PERF plus today's
                        // yyyyMMdd. GetSerialCode receives that prefix, LANTAVIABidDoc and BidCode
                        // as the table and column arguments, and 3 as the number length. Every
                        // detail item of the element shares the code, producing one result row per
                        // item.
                        string date = "PERF" + System.DateTime.Now.ToString("yyyy") + System.DateTime.Now.ToString("MM") + System.DateTime.Now.ToString("dd");
                        string SerialCode = GetSerialCode(jobjectsell["WorkPoint"].ToString(), "LANTAVIABidDoc", "BidCode", date, 3);
                        foreach (JToken itemsell in jarrayShellFabricDetailsell)
                        {
                            // Each INSERT is built as text, with every value escaped by SqlText.
                            // colName becomes MITEMCODE, collable becomes MITEMNAME and colValue
                            // becomes SCORE. CHECKSTATUS is 0, and CREATEDATE and CREATETIME both
                            // receive today's yyyy-MM-dd.
                            sql += "INSERT INTO dbo.ICSPERFCHECKRESULT\r\n" +
                                             "(ID,WorkPoint,VENDORCODE,MITEMCODE,MITEMNAME,SCORE,ADDITION1,ADDITION2\r\n" +
                                            ",CHECKSTATUS,CREATEDATE,CREATETIME,CREATEUSER,\r\n" +
                                            "MODIFIEDDATE,MODIFIEDTIME,MODIFIEDUSER,SUMSCORE\r\n" +
                                            ",FileName,FilePath,Comment,PERFCode,RatingAttachment,Rating,PoOrgName,ScoreUser)\r\n" +
                                             "VALUES\r\n" +
                                            "( NEWID(),'" + SqlText(jobjectsell["WorkPoint"].ToString()) + "','" + SqlText(jobjectsell["VENDORCODE"].ToString()) + "','" + SqlText(itemsell["colName"].ToString()) + "','" + SqlText(itemsell["collable"].ToString()) + "','" + SqlText(itemsell["colValue"].ToString()) + "'\r\n" +
                                            ",'" + SqlText(jobjectsell["Year"].ToString()) + "','" + SqlText(jobjectsell["Moth"].ToString()) + "',0,'" + DateTime.Now.ToString("yyyy-MM-dd") + "','" + DateTime.Now.ToString("yyyy-MM-dd") + "','" + SqlText(userCode) + "'\r\n" +
                                             ",'','','','" + SqlText(jobjectsell["SUMSCORE"].ToString()) + "'\r\n" +
                                             ",'','','" + SqlText(jobjectsell["Comment"].ToString()) + "','" + SqlText(SerialCode) + "','" + SqlText(jobjectsell["RatingAttachment"].ToString()) + "','" + SqlText(jobjectsell["Rating"].ToString()) + "','" + SqlText(jobjectsell["PoOrgName"].ToString()) + "'" +
                                             ",'"+ SqlText(jobjectsell["ScoreUser"].ToString()) + "')";
                        }
                    }
                }
                else
                {
                    foreach (JToken item in jarrayShellFabricDetail)
                    {
                        JObject jobjectsell = (JObject)item;
                        JArray jarrayShellFabricDetailsell = (JArray)JsonConvert.DeserializeObject(jobjectsell["details"].ToString());
                        foreach (JToken itemsell in jarrayShellFabricDetailsell)
                        {
                            // Updates one result row per detail item, found by PERFCode (sent as
                            // objArr), vendor code and item code. The header fields are repeated
                            // onto each item row of the sheet. An update that matches no row
                            // raises no error.
                            sql += " UPDATE dbo.ICSPERFCHECKRESULT SET "+
                                "SCORE='" + SqlText(itemsell["colValue"].ToString()) + "',"+
                                "ADDITION1='" + SqlText(jobjectsell["Year"].ToString()) + "'," +
                                "ADDITION2='" + SqlText(jobjectsell["Moth"].ToString()) + "'," +
                                "SUMSCORE='" + SqlText(jobjectsell["SUMSCORE"].ToString()) + "'," +
                                "Comment='" + SqlText(jobjectsell["Comment"].ToString()) + "'," +
                                "RatingAttachment='" + SqlText(jobjectsell["RatingAttachment"].ToString()) + "'," +
                                "Rating='" + SqlText(jobjectsell["Rating"].ToString()) + "'," +
                                "PoOrgName='" + SqlText(jobjectsell["PoOrgName"].ToString()) + "'," +
                                "ScoreUser='" + SqlText(jobjectsell["ScoreUser"].ToString()) + "'" +
                                " WHERE PERFCode='" + SqlText(jobjectsell["objArr"].ToString()) + "' and VENDORCODE='" + SqlText(jobjectsell["VENDORCODE"].ToString())+ "' and MITEMCODE='" + SqlText(itemsell["colName"].ToString()) + "'";
                        }
                    }
                }
                // The batch runs only after all elements have been processed, so a duplicate found
                // on a later element means no statement has run yet.
                SqlHelper.CmdExecuteNonQueryLi(sql);
            }
            catch (Exception EX)
            {

                throw new Exception(EX.Message);
            }
        }

        /// <summary>
        /// Finishes the review of one sheet. Every row with PERFCode objArr gets CHECKSTATUS 5 when
        /// SUMSCORE is above 80 and 3 otherwise, plus Rating from CGComment and VendorRating from
        /// CYSComment. Exactly 80 gives 3, and a SUMSCORE that is not a number throws.
        /// </summary>
        public void SaveFormMarkMaintenance(string queryJson)
        {
            string sql = string.Empty;
            string sqlHang = string.Empty;
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            try
            {
                JObject jobject = queryJson.ToJObject();
                if(Convert.ToDecimal(jobject["SUMSCORE"].ToString())> 80)
                {
                    sql += "Update ICSPERFCHECKRESULT set  CHECKSTATUS='5',Rating=@Rating,VendorRating=@VendorRating where  PERFCode=@PERFCode";
                }
                else
                {
                    sql += "Update ICSPERFCHECKRESULT set  CHECKSTATUS='3',Rating=@Rating,VendorRating=@VendorRating where  PERFCode=@PERFCode";

                }
                SqlParameter[] parameters = {
                    new SqlParameter("@Rating", jobject["CGComment"].ToString()),
                    new SqlParameter("@VendorRating", jobject["CYSComment"].ToString()),
                    new SqlParameter("@PERFCode", jobject["objArr"].ToString())
                };

                SqlHelper.CmdExecuteNonQueryLi(sql, parameters);
            }
            catch (Exception ex)
            {

                throw new Exception(ex.Message);  
            }
        }
        /// <summary>
        /// Sets CHECKSTATUS 4 on the listed sheets. queryJson is a JSON-like list of PERFCodes.
        /// Splitting on commas and blanking brackets and double quotes turns ["P1","P2"] into
        /// ('P1','P2'), with each code quote-escaped.
        /// </summary>
        public void SaveFormOK(string queryJson)
        {
            string sql = string.Empty;
            string sqlHang = string.Empty;
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            try
            {
                string jobject = "(";
                string[] meScore = queryJson.Split(',');
                for (int i = 0; i < meScore.Length; i++)
                {
                    jobject += "'" + SqlText(meScore[i].Replace(']', ' ').Replace('[', ' ').Replace('"', ' ').Trim()) + "',";
                }
                jobject = jobject.Trim(',') + ")";
                sql += "Update ICSPERFCHECKRESULT set  CHECKSTATUS='4' where  PERFCode in {0}";
                sql = string.Format(sql, jobject);

                SqlHelper.CmdExecuteNonQueryLi(sql);
            }
            catch (Exception ex)
            {

                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Uses the same list parsing as SaveFormOK, but sets CHECKSTATUS 5.
        /// </summary>
        public void SaveFormNG(string queryJson)
        {
            string sql = string.Empty;
            string sqlHang = string.Empty;
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            try
            {
                string jobject = "(";
                string[] meScore = queryJson.Split(',');
                for (int i = 0; i < meScore.Length; i++)
                {
                    jobject += "'" + SqlText(meScore[i].Replace(']', ' ').Replace('[', ' ').Replace('"', ' ').Trim()) + "',";
                }
                jobject = jobject.Trim(',') + ")";
                sql += "Update ICSPERFCHECKRESULT set  CHECKSTATUS='5' where  PERFCode in {0} ";
                sql = string.Format(sql, jobject);

                SqlHelper.CmdExecuteNonQueryLi(sql);
            }
            catch (Exception ex)
            {

                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Executes the stored procedure Addins_GetSerialCode with the four text arguments escaped
        /// into literals and numLen as a bare number. It returns the first column of the first row
        /// as text; a null result makes ToString throw.
        /// </summary>
        public string GetSerialCode(string workPointCode, string tbName, string colName, string Pre, int numLen)
        {
            string sql = "EXEC Addins_GetSerialCode '{0}','{1}','{2}','{3}',{4}";
            sql = string.Format(sql, SqlText(workPointCode), SqlText(tbName), SqlText(colName), SqlText(Pre), numLen);
            return DbHelper.ExecuteScalar(CommandType.Text, sql).ToString();
        }
        /// <summary>
        /// 绩效考核》
        /// 供应商收到邮件问题
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string PERFPublish(string json)
        {
            // Publishes sheets. It builds the same quoted PERFCode list as SaveFormOK, e-mails
            // vendors with low scores when mailing is switched on, then sets CHECKSTATUS 1. Errors
            // are returned as the message text instead of thrown.
            string strReturn = string.Empty;

            try
            {
                string jobject = "(";
                string[] meScore = json.Split(',');
                for (int i = 0; i < meScore.Length; i++)
                {
                    jobject += "'" + SqlText(meScore[i].Replace(']', ' ').Replace('[', ' ').Replace('"', ' ').Trim()) + "',";
                }
                jobject = jobject.Trim(',') + ")";
                // MailOpen is read from the connectionStrings section of the configuration, like
                // the mail host, port, sender and password below. Only the exact text true enables
                // mailing.
                string open = System.Configuration.ConfigurationManager.ConnectionStrings["MailOpen"].ConnectionString;
                if (open == "true")//邮箱开关
                {

                    string host = System.Configuration.ConfigurationManager.ConnectionStrings["SendHost"].ConnectionString;
                    string SendPort = System.Configuration.ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString;
                    // Port 25 is the fallback when SendPort is empty. A non-numeric value throws,
                    // which through the outer catch also skips the status update.
                    int port = 25;
                    if (!string.IsNullOrEmpty(SendPort))
                        port = Convert.ToInt32(System.Configuration.ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString);
                    string displayName = System.Configuration.ConfigurationManager.ConnectionStrings["SendDisplayName"].ConnectionString;
                    string LoginName = System.Configuration.ConfigurationManager.ConnectionStrings["SendAddress"].ConnectionString;
                    string password = System.Configuration.ConfigurationManager.ConnectionStrings["SendPassword"].ConnectionString;
                    // 发邮件
                    string sql = "SELECT DISTINCT  F_EMail,VenDorCode,F_RealName,a.PERFCode,SUM(a.SCORE) AS SCORE \r\n                                    ,a.ADDITION1,a.ADDITION2\r\n                                    FROM ICSPERFCHECKRESULT a\r\n                                    inner JOIN sys_SRM_User  b ON a.VENDORCODE=b.F_VenCode  and a.workpoint=b.F_Location\r\n                                    where PERFCode in " + jobject+
                                    "\r\n\t\t\t\t\t\t\t\t\tGROUP BY  F_EMail,VenDorCode,F_RealName,a.PERFCode,a.ADDITION1,a.ADDITION2\r\n                                   ";
                    DataTable datal = SqlHelper.GetDataTableBySql(sql);
                    foreach (DataRow drl in datal.Rows)
                    {
                        decimal totalscore = Convert.ToDecimal(drl["SCORE"].ToString());
                        string vendorcode = drl["VenDorCode"].ToString();
                        string email = drl["F_Email"].ToString();
                        string year = drl["ADDITION1"].ToString();
                        string month = drl["ADDITION2"].ToString();
                        string[] Secnd_Email = email.Split(';');
                        // Mail goes out only when the summed score is below 80, so 79.5 triggers
                        // it and 80 does not. F_Email may hold several addresses separated by
                        // semicolons, and each address gets its own message.
                        if (totalscore < 80)
                        {
                            if (!string.IsNullOrEmpty(email))
                            {
                                foreach (string em in Secnd_Email)
                                {
                                    string CCList = "";
                                    string subject = "有来自示例SRM平台新发布的绩效打分信息";
                                    
                                    bool ishtml = false;
                                    string vendorName = drl["F_RealName"].ToString();
                                    string PERFCode = drl["PERFCode"].ToString();
                                    // The signature date uses the first long-date pattern of the
                                    // current culture.
                                    string date = Convert.ToString(System.DateTime.Now.GetDateTimeFormats('D')[0]);
                                    string fileAttach = "";
                                    string body = vendorName + "：";
                                    body = body + " \r\n\r\n\r\n "+vendorcode + ","+year+ "年"+ month+ "月评分低于标准总分（80分）请到SRM系统及时处理!!";
                                    body += "\r\n";
                                    body += "                                                                                                                                           " + "顺颂商祺！";
                                    body += "\r\n";
                                    body += "                                                                                                                                           " + "示例企业";
                                    body += "\r\n";
                                    body += "                                                                                                                                           " + date;

                                    string Connectionstrings = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                                    if (!string.IsNullOrEmpty(email))
                                    {
                                        try
                                        {
                                            LANTAVIASoft.SendMail.LANTAVIASendMail.SendEmail(Connectionstrings, host, port, displayName, LoginName, password,
                                                        em.ToString(), CCList, subject, ishtml, body);
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failed send throws out of the loop to the outer
                                            // catch. The remaining mails are not sent, the
                                            // CHECKSTATUS update below is skipped, and the caller
                                            // receives the vendor code with the error text.
                                            throw new Exception("供应商:" + vendorcode + "邮件发送失败！ \r\n" + ex.Message);
                                        }
                                    }
                                    else
                                    {
                                        strReturn = $"请先维护供应商：{vendorName}邮箱！";
                                    }

                                }
                            }
                        }

                    }
                }
                
                    // Runs whether or not mailing was enabled. Any updated row counts as success.
                    string strPR = "update ICSPERFCHECKRESULT set CHECKSTATUS='1' where PERFCode in " + jobject;
                    int iPR = DbHelper.ExecuteNonQuery(CommandType.Text, strPR);
                    if (iPR > 0)
                    {
                        strReturn = "发布成功!";
                    }
                    else
                    {
                        strReturn = "发布失败!";
                    }
               
              
            }
            catch (Exception ex)
            {
                strReturn = ex.Message;
            }

            return strReturn;
        }
        /// <summary>
        /// Closes the listed sheets by setting CHECKSTATUS 2, using the same list parsing as
        /// SaveFormOK. Returns a success text when any row changed, a failure text otherwise, and
        /// the exception message on error.
        /// </summary>
        public string PERFClose(string json)
        {

            try
            {
                string jobject = "(";
                string[] meScore = json.Split(',');
                for (int i = 0; i < meScore.Length; i++)
                {
                    jobject += "'" + SqlText(meScore[i].Replace(']', ' ').Replace('[', ' ').Replace('"', ' ').Trim()) + "',";
                }
                jobject = jobject.Trim(',') + ")";
                string strPR = "update ICSPERFCHECKRESULT set CHECKSTATUS='2' where PERFCode in " + jobject;
               
                int iPR = DbHelper.ExecuteNonQuery(CommandType.Text, strPR);
                if (iPR > 0)
                {
                    return "关闭成功!";
                }
                else
                {
                    return "关闭失败!";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Deletes every result row of the listed PERFCodes. An empty string means success,
        /// including a delete that matched no rows, because only a negative count produces the
        /// failure text. Errors return their message plus a failure suffix.
        /// </summary>
        public string PERFdelete(string json)
        {
            string strReturn = string.Empty;

            try
            {
                string jobject = "(";
                string[] meScore = json.Split(',');
                for (int i = 0; i < meScore.Length; i++)
                {
                    jobject += "'" + SqlText(meScore[i].Replace(']', ' ').Replace('[', ' ').Replace('"', ' ').Trim()) + "',";
                }
                jobject = jobject.Trim(',') + ")";
                string strPR = "delete  from  ICSPERFCHECKRESULT where PERFCode in"+jobject;
               
                int iPR = DbHelper.ExecuteNonQuery(CommandType.Text, strPR);
                if (iPR < 0)
                {
                    strReturn = "删除失败!";
                }
               
            }
            catch (Exception ex)
            {
                return ex.Message + "  删除失败！";
            }
            return strReturn;
        }

        /// <summary>
        /// Returns the header fields of one sheet in one work point, one row per item row of the
        /// sheet, without paging. Both values are quote-escaped into literals.
        /// </summary>
        public DataTable GetPerFormanceMarkInfo(string BidCode, string WorkPoint)
        {
            string sql = @"SELECT WorkPoint,CREATEUSER,ADDITION1,ADDITION2,Comment,CREATEDATE,
                           Rating,VendorRating,ScoreUser,PoOrgName
                           FROM ICSPERFCHECKRESULT
                           WHERE 1=1
                           and PERFCode='" + SqlText(BidCode) + "' and WorkPoint='" + SqlText(WorkPoint) + "'";
            return this.Repository().FindTableBySql(sql.ToString());
        }

        /// <summary>
        /// Imports scoring sheets from the spreadsheet at savePath inside one transaction, writing
        /// one result row with CHECKSTATUS 0 per spreadsheet row. Rows naming an unknown vendor are
        /// skipped and reported; any other failure stops the import. The returned text lists
        /// skipped vendors, followed by the success message.
        /// </summary>
        public string SetData_PR(string savePath)
        {
            string strReturn = "";
            string Connectionstrings = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
            SqlConnection conn = new SqlConnection(Connectionstrings);
            conn.Open();
            // Start a local transaction
            SqlTransaction tx = conn.BeginTransaction();
            // Enlist a command in the current transaction
            SqlCommand cmd = new SqlCommand();
            cmd.Transaction = tx;
            cmd.Connection = conn;
            string SerialCode = string.Empty;
            string buVenCode = string.Empty;
            try
            {
                string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
                string userName = OperatorProvider.Provider.GetCurrent().UserName;

                string sql = ""; int i = 0;
                // ToTable(true, ...) keeps only the listed columns and removes duplicate rows, so
                // identical spreadsheet lines import once. A sheet lacking one of these headers
                // throws.
                DataTable dtExcel= FileToExcel.ExcelToTable(savePath);
                DataTable dt = dtExcel.DefaultView.ToTable(true, new string[] { "供应商编码", "供应商名称", "评语", "考核类别", "考核类别名称", "分值", "总分", "打分年", "打分月", "组织","采购组织","打分人","打分日期","备注" });
                foreach (DataRow dr in dt.Rows)
                {
                    i += 1;
                    string ID = System.Guid.NewGuid().ToString();
                    // The first blank required cell throws. No Commit runs, so the rows written so
                    // far are discarded with the uncommitted transaction when the connection
                    // closes. Cells not checked here may be blank and are stored as empty text.
                    if (string.IsNullOrWhiteSpace(dr["供应商编码"].ToString())) throw new Exception($"供应商编码不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["供应商名称"].ToString())) throw new Exception($"供应商名称不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["考核类别"].ToString())) throw new Exception($"考核类别不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["考核类别名称"].ToString())) throw new Exception($"考核类别名称不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["分值"].ToString())) throw new Exception($"分值不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["总分"].ToString())) throw new Exception($"总分不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["打分年"].ToString())) throw new Exception($"打分年不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["打分月"].ToString())) throw new Exception($"打分月不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["组织"].ToString())) throw new Exception($"组织不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["采购组织"].ToString())) throw new Exception($"采购组织不能为空！");
                    //判断是否有供应商
                    string _Exc = ISHave(dr["供应商编码"].ToString());
                    if (_Exc == "1")
                    {
                        strReturn += "供应商编码" + dr["供应商编码"].ToString() + "不存在!";
                        continue;
                    }
                    // A new PERFCode is drawn whenever the vendor differs from the previously
                    // imported row, so rows must be grouped by vendor to share a sheet. For
                    // example, vendors V1, V1, V2, V1 get codes C1, C1, C2, C3. The code uses the
                    // row's work point and today's date, as in SaveFormTiJiaoZB.
                    if (buVenCode != dr["供应商编码"].ToString())
                    {
                        string date = "PERF" + System.DateTime.Now.ToString("yyyy") + System.DateTime.Now.ToString("MM") + System.DateTime.Now.ToString("dd");
                        SerialCode = GetSerialCode(dr["组织"].ToString(), "LANTAVIABidDoc", "BidCode", date, 3);
                    }
                    sql = $@"
                                INSERT INTO dbo.ICSPERFCHECKRESULT( ID,VENDORCODE,MITEMCODE,MITEMNAME,SCORE,CHECKSTATUS,CREATEDATE,CREATETIME,	
                                                            CREATEUSER,ADDITION1,ADDITION2,SUMSCORE,Comment,PERFCode,Rating,ScoreUser,WorkPoint,PoOrgName,MODIFIEDDATE,MODIFIEDTIME,MODIFIEDUSER)
                                                            VALUES  ( @ID,@VENDORCODE,@MITEMCODE,@MITEMNAME,@SCORE,@CHECKSTATUS,@CREATEDATE,	  @CREATETIME,@CREATEUSER,@ADDITION1,	@ADDITION2,
                                                            @SUMSCORE,@Comment,@PERFCode,@Rating,@ScoreUser,@WorkPoint,@PoOrgName
                                ,@MODIFIEDDATE,@MODIFIEDTIME,@MODIFIEDUSER)";
                    // The dates are written as text of the current time, CREATEUSER takes the
                    // operator's UserName rather than UserCode, and the modification columns start
                    // empty.
                    SqlParameter[] parameters = {
                                new SqlParameter("@ID",ID),
                                new SqlParameter("@VENDORCODE",dr["供应商编码"].ToString()),
                                new SqlParameter("@MITEMCODE",dr["考核类别"].ToString()),
                                new SqlParameter("@MITEMNAME",dr["考核类别名称"].ToString()),
                                new SqlParameter("@SCORE",dr["分值"].ToString()),
                                new SqlParameter("@CHECKSTATUS","0"),
                                new SqlParameter("@CREATEDATE",System.DateTime.Now.ToString("yyyy-MM-dd") ),
                                new SqlParameter("@CREATETIME",System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")), 
                                new SqlParameter("@CREATEUSER",userName),
                                new SqlParameter("@ADDITION1",dr["打分年"].ToString()),
                                new SqlParameter("@ADDITION2",dr["打分月"].ToString()),
                                new SqlParameter("@SUMSCORE",dr["总分"].ToString()),
                                new SqlParameter("@Comment",dr["备注"].ToString()),
                                new SqlParameter("@PERFCode",SerialCode),
                                new SqlParameter("@Rating",dr["评语"].ToString()),
                                new SqlParameter("@ScoreUser",dr["打分人"].ToString()),
                                new SqlParameter("@WorkPoint",dr["组织"].ToString()),
                                new SqlParameter("@PoOrgName",dr["采购组织"].ToString()),
                                new SqlParameter("@MODIFIEDDATE",""),
                                new SqlParameter("@MODIFIEDTIME",""),
                                new SqlParameter("@MODIFIEDUSER","")
                        };
                    SqlCommandHelper.CmdExecuteNonQuery(sql, parameters,cmd);
                    buVenCode = dr["供应商编码"].ToString();
                   
                }
                cmd.Transaction.Commit();
                strReturn += "导入成功";
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "！");

            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
                conn.Dispose();
            }
            return strReturn;

        }
        /// <summary>
        /// Returns "0" when a vendor with this code exists and "1" when none does. A null code is
        /// searched as an empty string.
        /// </summary>
        public string ISHave(string VenCode)
        {
            string sql = @"SELECT * FROM  LANTAVIAVenDor  WHERE VenCode=@VenCode";

            DataTable dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter("@VenCode", VenCode ?? ""));

            if (dt != null && dt.Rows.Count > 0)
            {
                return "0";
            }
            else
            {
                return "1";
            }
        }

        /// <summary>
        /// Lists vendors with two measures for one month. HGV is the qualified share of delivered
        /// quantity times the weight of the template item matched by the first MITEMNAME literal,
        /// defaulting to weight 1. OnTimeRate is the share of lot quantity whose latest delivery
        /// notice came no later than the planned arrival date, times the weight of the second item.
        /// </summary>
        public DataTable GetVendorList(string queryJson, ref Pagination jqgridparam,string WorkPoint, string year, string Moth, string Day)
        {
            JObject jo = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            // A lot's qualified quantity is its inspection QualifiedQuantity when InvIQC is 1, its
            // delivered quantity when InvIQC is 0 and it has no inspection, and 0 otherwise. With
            // decimal quantities, 95 of 100 delivered at weight 40 gives ROUND(0.95, 2) * 40 = 38.
            // In OnTimeRate, NULLIF turns a zero total into NULL, shown as 0; 800 of 1000 on time
            // at weight 30 gives 24.
            string  sql = @"SELECT DISTINCT  
    a.VenCode AS cVenCode,  
    a.VenName AS cVenName,  
    'ERP' AS Source,  
    isnull(b.HGV,0)as HGV ,
	isnull(c.OnTimeRate,0) as OnTimeRate
	--b.UnqualifiedQuantity,
	--b.quantity,
	--b.POCode

FROM   
    LANTAVIAVendor a  
LEFT JOIN   
    (  SELECT  ROUND( SUM(ISNULL(CASE WHEN
							 g.InvIQC ='1'
							 THEN ISNULL(e.QualifiedQuantity, 0)   
							 WHEN g.InvIQC ='0' AND e.LotNo IS NULL
							 THEN ISNULL(c.DNQuantity, 0)   END, 0))
 /   sum(c.DNQuantity), 2)* ISNULL(f.MITEMSCORE, 1) AS HGV 
    ,a.VenCode,  
     a.WorkPoint
     FROM LANTAVIAPurchaseOrder a
     inner JOIN LANTAVIAInventoryLotDetail b ON a.POCode = b.TransCode AND a.Sequence = b.TransSequence AND a.WorkPoint = b.WorkPoint  
     LEFT JOIN dbo.ICSASNDetail  c on  b.LotNo=c.LotNo AND a.WorkPoint=c.WorkPoint
     LEFT JOIN LANTAVIAInspection e ON b.LotNo = e.LotNo AND c.WorkPoint = e.WorkPoint and Enable=1  
     left join ICSPERFTEMPLATEMITEM f on f.MITEMNAME='品质管理'
     LEFT JOIN dbo.LANTAVIAInventory g ON a.InvCode=g.InvCode AND a.WorkPoint=g.WorkPoint
	 LEFT JOIN   ( SELECT MAX(MTIME)AS mtime ,ASNCode,WorkPoint  FROM  LANTAVIADeliveryNotice WHERE  DNType='1'and ASNCode is not null GROUP BY
   ASNCode,WorkPoint ) d ON c.ASNCode = d.ASNCode AND c.WorkPoint = d.WorkPoint 
     WHERE c.DNQuantity>0  and  d.mtime>=@BeginDate and d.mtime<DATEADD(day,1,@EndDate)
        GROUP BY   
            a.VenCode,  
            a.WorkPoint,
			f.MITEMSCORE
    ) b ON a.VenCode = b.VenCode AND a.WorkPoint = b.WorkPoint  
	left join (
	 SELECT  
    a.vencode,
    -- 计算按时交货的批次数量
    SUM(CASE WHEN d.MTIME <= a.PlanArriveDate THEN e.Quantity ELSE NULL END) AS OnTimeLotCount,
    -- 计算按时交货率
    ROUND(
        CAST(SUM(CASE WHEN d.MTIME <= a.PlanArriveDate THEN e.Quantity ELSE NULL END) AS FLOAT)
        / NULLIF(SUM(e.Quantity), 0) * f.MITEMSCORE, 2
    ) AS OnTimeRate
FROM  
    LANTAVIAPurchaseOrder a  
-- 连接 LANTAVIAInventoryLotDetail 表
INNER JOIN  
    LANTAVIAInventoryLotDetail b ON a.POCode = b.TransCode AND a.Sequence = b.TransSequence AND a.WorkPoint = b.WorkPoint  
-- 连接 LANTAVIAInventoryLot 表
INNER JOIN  
    LANTAVIAInventoryLot e ON b.LotNo = e.LotNo AND b.WorkPoint = e.WorkPoint  
-- 连接 ICSASNDetail 表
INNER JOIN  
    ICSASNDetail c ON b.LotNo = c.LotNo AND b.WorkPoint = c.WorkPoint  
-- 连接 LANTAVIADeliveryNotice 表，取最大 MTIME
INNER JOIN  
    (
        SELECT MAX(MTIME) AS mtime, ASNCode, WorkPoint  
        FROM  LANTAVIADeliveryNotice 
        WHERE  DNType = '1' AND ASNCode IS NOT NULL 
        GROUP BY ASNCode, WorkPoint 
    ) d ON c.ASNCode = d.ASNCode AND c.WorkPoint = d.WorkPoint 
-- 左连接 ICSPERFTEMPLATEMITEM 表
LEFT JOIN 
    ICSPERFTEMPLATEMITEM f ON f.MITEMNAME = '交期管理'
 where   a.PlanArriveDate >= @BeginDate and a.PlanArriveDate<DATEADD(day,1,@EndDate)
	group by a.vencode,f.MITEMSCORE
	) c on a.VenCode=c.vencode Where 1=1";
            // The range runs from day 01 of the given month through the given Day inclusive, with
            // the upper bound moved to the next day by DATEADD. Moth 03 with Day 31 covers days 1
            // to 31. The strings are joined as year-month-day and converted by SQL Server.
            parameter.Add(new SqlParameter("@BeginDate", year + "-" + Moth + "-01"));
            parameter.Add(new SqlParameter("@EndDate", year + "-" + Moth + "-" + Day));
            if (!string.IsNullOrEmpty(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(jo["cVenCode"].ToString()))
                {
                    sql += " and  a.VenCode like @cVenCode";
                    parameter.Add(new SqlParameter("@cVenCode", "%" + jo["cVenCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(jo["cVenName"].ToString()))
                {
                    sql += " and  a.VenName like @cVenName";
                    parameter.Add(new SqlParameter("@cVenName", "%" + jo["cVenName"].ToString() + "%"));
                }
            }
            // WorkPoint is a single parameter inside IN, so it matches exactly one work-point
            // code.
            sql += " and  a.WorkPoint in (@WorkPoint)";
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            //供应商搜索账户
            if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
            {
                // For non-admin users, OrganizeByVendor_F_ParentIdBYJX receives the assembled SQL
                // and the user code, and its result is what gets paged.
                sql = sql.OrganizeByVendor_F_ParentIdBYJX(OperatorProvider.Provider.GetCurrent().UserCode);
            }
            DataTable info = this.Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);

            return info;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal; for example, a'b
        /// becomes a''b. Null is returned as null, which string concatenation then renders as
        /// nothing.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns comma-separated ID text into a quoted SQL list. Each part is trimmed of spaces and
        /// of single or double quotes, empty parts are dropped, and the rest are escaped, so ' x
        /// ,"y",,' gives 'x','y'. Empty or null input returns an empty string.
        /// </summary>
        private static string SqlInList(string ids)
        {
            List<string> items = new List<string>();
            foreach (string part in (ids ?? "").Split(','))
            {
                string item = part.Trim().Trim('\'', '"').Trim();
                if (item.Length > 0)
                {
                    items.Add("'" + SqlText(item) + "'");
                }
            }
            return string.Join(",", items);
        }
    }
}
