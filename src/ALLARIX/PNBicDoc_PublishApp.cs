/*
 * Backs a tender-document workflow on SQL Server: paged lookups of bid headers, item lines,
 * invited suppliers, inventory, vendors and purchase-requisition lines, plus the writes that save,
 * publish, close, delete, import and submit a bid. Reads mostly go through
 * BaseRepository().FindTablePageBySql with a Pagination passed by ref, and single statements
 * through SqlHelper. SaveDetail and SetData_PR each open their own connection and transaction so a
 * header and all its rows commit together. Scope comes from the current operator (role, user code
 * and a comma-separated Location list of work points). AddInParameters turns comma-separated ID or
 * code lists into numbered parameters for IN clauses. SubmitOARejict chains httpGet, UploadLog and
 * HttpPost to start an external OA workflow.
 */
using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace AlviZo.Application.ALLARIX
{
    /// <summary>
    /// Inherits BaseRepository() from RepositoryFactory&lt;LANTAVIAVendor&gt;; the generic argument
    /// is only the repository's entity type, while every method here reads or writes its tables
    /// through raw SQL text and SqlParameter lists.
    /// </summary>
    public class PNBicDoc_PublishApp:RepositoryFactory<LANTAVIAVendor>
    {
        #region 获取例表
        /// <summary>
        /// 获取例表
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {

            DataTable dt = new DataTable();
            // jo is only indexed inside the non-blank check below, and each of the four keys
            // BidCode, TimeFrom, TimeTo and BidStatus is read with ToString, so the client must
            // send all four keys; Newtonsoft's indexer returns null for a missing key, and calling
            // ToString on that throws.
            JObject jo = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            // WHERE 1=1 lets every optional filter be appended as " and ...". Status<>'0' hides
            // the blank placeholder headers that InsertID writes with Status 0 until SaveDetail
            // sets Status to '1'. BidStatus is returned twice, under BidStatus and BidStatuss, so
            // the grid can bind two columns to it.
            string strsql = @"	SELECT 
a.ID, 
a.BidCode  ,
a.BidName  , 
a.BidUser UserName  ,
a.StarTime  ,
a.EndTime  ,
a.BidStatus ,
a.BidStatus AS BidStatuss,
a.Remark  , 
c.F_RealName UserName1  ,
a.OpenTime  ,a.MTIME,
a.WorkPoint,
a.BidTime
FROM LANTAVIABidDoc a
LEFT JOIN Sys_SRM_User b ON a.BidUser=b.F_Account
LEFT JOIN Sys_SRM_User c ON a.Tenders=c.F_Account
WHERE 1=1 and a.Status<>'0' ";
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(jo["BidCode"].ToString()))
                {
                    // The '%' wildcards are concatenated inside SQL, so the user text stays a
                    // parameter value while giving a substring match; "01" matches codes such as
                    // "A0123".
                    strsql += " and a.BidCode like '%' + @BidCode + '%' ";
                    parameter.Add(new SqlParameter("@BidCode", jo["BidCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jo["TimeFrom"].ToString()))
                {
                    // TimeFrom is tested against StarTime and TimeTo against EndTime, so the
                    // filter keeps bids whose whole period lies inside the range; the strings are
                    // left to SQL Server to convert to dates.
                    strsql += " and a.StarTime >= @TimeFrom ";
                    parameter.Add(new SqlParameter("@TimeFrom", jo["TimeFrom"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jo["TimeTo"].ToString()))
                {
                    strsql += " and a.EndTime <= @TimeTo ";
                    parameter.Add(new SqlParameter("@TimeTo", jo["TimeTo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jo["BidStatus"].ToString()))
                {
                    strsql += " and a.BidStatus =@BidStatus";
                    parameter.Add(new SqlParameter("@BidStatus", jo["BidStatus"].ToString()));
                }


            }

            // Any role other than "admin" is limited to the work points in the operator's
            // Location. TrimEnd drops the trailing comma, so "A,B," becomes "A,B". The entries are
            // placed into the IN list as SQL text, so each must already be a valid SQL literal.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {

                strsql += " and a.WorkPoint in (" + (OperatorProvider.Provider.GetCurrent().Location).TrimEnd(',') + ")";
            }

            // Grouping on every selected column collapses rows that the user joins duplicate, such
            // as two user records with the same account and name.
            strsql += @"  group by a.ID,a.MTIME, a.BidCode  ,a.BidName  , a.BidUser,a.StarTime  ,a.EndTime  ,a.BidStatus  ,a.Remark  , c.F_RealName  ,a.OpenTime ,a.WorkPoint,a.BidTime";
            // The Pagination is passed by ref so the repository can write paging results back into
            // the caller's object while it applies the page to this SQL.
            return this.BaseRepository().FindTablePageBySql(strsql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        #endregion

        #region 根据编码获取数据字典项
        /// <summary>
        /// 根据编码获取数据字典项
        /// </summary>
        /// <param name="WorkPoint"></param>
        public DataTable GetBidUser(string WorkPoint)
        {
            string result = string.Empty;
            string str = string.Empty;
            // The first SELECT adds one blank code/name row for an empty choice; UNION also
            // removes duplicate rows. Dictionary items are matched when their F_EnCode contains
            // the given work point text.
            string strSql = @"SELECT '' as F_ItemCode,'' as F_ItemName
                               Union
                               select  F_ItemCode,b.F_ItemName from [dbo].[Sys_SRM_Items] a
                               LEFT JOIN [dbo].[Sys_SRM_ItemsDetail] b on a.F_Id=b.F_itemID
							   where F_EnCode like '%' + @WorkPoint + '%'";

            // A null WorkPoint is sent as DBNull; '%' + NULL + '%' is NULL under SQL Server's
            // default null concatenation, so the LIKE matches nothing and only the blank row comes
            // back.
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@WorkPoint", (object)WorkPoint ?? DBNull.Value) });
            return dt;
        }

        #endregion

        /// <summary>
        /// 根据招标书编号获取对应的明细
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetBidDocBDInfoByCode(string ID, ref Pagination jqgridparam)
        {
            // The operator's Location list, not a caller argument, limits which work points the
            // header may belong to.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // Strips the double quotes of a JSON-encoded string, so "\"abc\"" becomes abc.
            ID = ID.TrimStart('"').TrimEnd('"');
            // Lines join their header on both BidCode and WorkPoint. Source reads 'ERP' when cCode
            // is empty and the requisition label when cCode holds a requisition number, as carried
            // in from GetBicDocByPU. Because b comes from a LEFT JOIN, b.BidCode != '' also
            // removes headers with no lines, since NULL != '' is not true.
            string strSql = @"		 SELECT b.ID	,b.InvCode INVCODE,b.Quantity,b.DeliveryTime,b.RowNO 
		,c.INVNAME , c.InvUnit  ,case when isnull(b.cCode,'')='' then 'ERP' else '请购单' end as Source,b.Remark,c.InvStd,b.cCode FROM  LANTAVIABidDoc a 
                            LEFT JOIN  LANTAVIABidDocBD  b ON a.BidCode = b.BidCode and a.WorkPoint=b.WorkPoint
                            left JOIN ICSINVENTORY c on b.InvCode = c.INVCODE and b.WorkPoint=c.WorkPoint
                            WHERE a.ID= @ID and a.WorkPoint in ({0})and b.BidCode !='' ";

            // The trimmed Location fills the {0} IN list as literal SQL text, so Location "A,B,"
            // becomes IN (A,B).
            strSql = string.Format(strSql, WorkPoint.TrimEnd(','));
            parameter.Add(new SqlParameter("@ID", ID));
            return this.BaseRepository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);

        }
        /// <summary>
        /// 根据招标编号查询表身
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetBidDocBDInfoByBidCode(string BidCode, ref Pagination jqgridparam,string WorkPoint)
        {
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // Removes the quotes around a JSON string; a value such as "\"BID01\"" becomes BID01.
            BidCode = BidCode.TrimStart('"').TrimEnd('"');
            // WorkPoint is one parameter, so IN (@WorkPoint) compares against a single value; a
            // comma list such as "A,B" is matched as that exact string, not as two work points.
            string strSql = @"SELECT a.ID	,a.InvCode INVCODE,a.Quantity,a.DeliveryTime,a.RowNO 
		,b.INVNAME , b.INVUOM  ,a.Remark,b.InvStd ,
		case when isnull(a.cCode,'')='' then 'ERP' else '请购单' end as Source
		from LANTAVIABidDocBD a 
                            LEFT JOIN ICSINVENTORY b ON a.InvCode = b.INVCODE and a.WorkPoint=b.WorkPoint
                            LEFT JOIN LANTAVIABidDoc c ON a.BidCode = c.BidCode and b.WorkPoint=c.WorkPoint
                            WHERE a.BidCode= @BidCode and a.WorkPoint in (@WorkPoint)";
            parameter.Add(new SqlParameter("@BidCode", BidCode));
            // A null WorkPoint becomes an empty string, which only matches lines stored with an
            // empty work point.
            parameter.Add(new SqlParameter("@WorkPoint", (object)WorkPoint ?? string.Empty));

            return this.BaseRepository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);

        }
        /// <summary>
        /// 根据招标书编号获取对应的供应商信息
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetBidDocGYSInfoByCode(string ID, ref Pagination jqgridparam, string WorkPoint)
        {
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            ID = ID.TrimStart('"').TrimEnd('"');
            // Filtering on c.ID makes the LEFT JOINs act as inner joins. Because c is joined
            // through b.WorkPoint, a supplier row whose code has no LANTAVIAVendor match leaves
            // b.WorkPoint NULL and is left out. Source is always reported as 'ERP'.
            string strSql = @"SELECT a.ID,a.SupplierCode cVenCode,b.VenName AS  cVenName ,'ERP' Source,a.RowNO--,case when  EarnestMoney='1' Then '是'Else'否' End as EarnestMoney 
                            FROM LANTAVIABidDocGYS a
                            LEFT JOIN LANTAVIAVendor b on a.SupplierCode=b.VenCode and a.WorkPoint=b.WorkPoint 
                            LEFT JOIN LANTAVIABidDoc c ON a.BidCode = c.BidCode and b.WorkPoint=c.WorkPoint
                            WHERE c.ID = @ID and a.WorkPoint = @WorkPoint ";
            parameter.Add(new SqlParameter("@ID", ID));
            parameter.Add(new SqlParameter("@WorkPoint", (object)WorkPoint ?? string.Empty));
            return this.BaseRepository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);

        }
        /// <summary>
        /// 获取物料档案信息
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetItemList(string queryJson, ref Pagination jqgridparam, string WorkPoint)
        {
            JObject jo = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            // Rows whose ClassName is the production-type label are hidden; SaveDetail gives that
            // class to manually added items. ISNULL keeps rows with no class.
            string strSql = @"SELECT  ID,INVCODE  ,INVNAME  , InvUnit  ,'ERP'  Source,InvStd
                              FROM ICSINVENTORY  WHERE 1=1 and ISNULL(ClassName,'')!='生产类型' ";
            // Only the blank test guards jo here; a non-blank queryJson must carry both INVCODE
            // and INVNAME keys for the ToString calls below.
            if (!string.IsNullOrEmpty(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(jo["INVCODE"].ToString()))
                {
                    strSql += " and  INVCODE like '%' + @INVCODE + '%'";
                    parameter.Add(new SqlParameter("@INVCODE", jo["INVCODE"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jo["INVNAME"].ToString()))
                {
                    strSql += " and  INVNAME like '%' + @INVNAME + '%'";
                    parameter.Add(new SqlParameter("@INVNAME", jo["INVNAME"].ToString()));
                }
            }
            // Work point is an equality test on one value; a null argument becomes an empty string
            // and matches only rows with an empty work point.
            strSql += " and  WorkPoint=(@WorkPoint)";
            parameter.Add(new SqlParameter("@WorkPoint", (object)WorkPoint ?? string.Empty));
            return this.BaseRepository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);

        }
        /// <summary>
        /// 获取表头信息
        /// </summary>
        /// <param name="tmpID"></param>
        /// <returns></returns>
        public DataRow GetFormDetail(string tmpID, string WorkPoint)
        {
            DataRow dr = null;
            string strSql = string.Empty;
            try
            {
                // The ID is a parameter, while the allowed work points come from the operator's
                // Location as literal SQL text; the WorkPoint argument is not used.
                strSql = "SELECT * FROM LANTAVIABidDoc"
                    + " WHERE ID=@ID and  WorkPoint in ("+ OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') +")";
                dr = SqlHelper.GetDataRowBySql(strSql, new SqlParameter[] { new SqlParameter("@ID", (object)tmpID ?? DBNull.Value) });
                return dr;
            }
            catch (Exception ex)
            {

                // Re-throws as a plain Exception that carries only the message text, so callers
                // see neither the original exception type nor its stack.
                throw new Exception(ex.Message);
            }

        }
        #region 获取供应商列表
        /// <summary>
        /// 获取供应商列表
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetVendorList(string queryJson, ref Pagination jqgridparam,string WorkPoint)
        {

            JObject jo = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            // DISTINCT folds vendors that repeat with the same code and name. Source is fixed to
            // 'ERP' for every row.
            string strSql = @" SELECT DISTINCT  VenCode AS  cVenCode ,VenName AS  cVenName  ,'ERP' Source--,case when  EarnestMoney='1' Then '是'Else'否' End as EarnestMoney
                           FROM  LANTAVIAVendor WHERE 1=1";
            if (!string.IsNullOrEmpty(queryJson))
            {
                // When queryJson is non-empty, both cVenCode and cVenName keys are read, so both
                // must be present.
                if (!string.IsNullOrWhiteSpace(jo["cVenCode"].ToString()))
                {
                    strSql += " and  VenCode like '%' + @cVenCode + '%'";
                    parameter.Add(new SqlParameter("@cVenCode", jo["cVenCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jo["cVenName"].ToString()))
                {
                    strSql += " and  VenName like '%' + @cVenName + '%'";
                    parameter.Add(new SqlParameter("@cVenName", jo["cVenName"].ToString()));
                }
            }
            // A single parameter inside IN means one work point value, compared as a whole string.
            strSql += " and  WorkPoint in (@WorkPoint)";
            parameter.Add(new SqlParameter("@WorkPoint", (object)WorkPoint ?? string.Empty));
            // This method tests the user code against "admin", whereas GetGridJson tests the role
            // code. Other users get their SQL rewritten by SqlHelper.OrganizeByVendor_F_ParentId,
            // and the parameters added above must still fit the text it returns.
            if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
            {
                strSql = SqlHelper.OrganizeByVendor_F_ParentId(strSql, OperatorProvider.Provider.GetCurrent().UserCode);
            }

            return this.BaseRepository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);

        }
        #endregion
        #region 保存明细
        /// <summary>
        /// 保存明细
        /// </summary>
        /// <param name="details"></param>
        public void SaveDetail(LANTAVIABicDoc details)
        {
            string strSql = string.Empty;
            try
            {
                #region 反序列化对象
                // The line and supplier lists arrive as JSON text inside the entity and are parsed
                // before any connection opens, so malformed JSON fails before anything is written.
                List <LANTAVIABidDocBD> arrayDocBD = JsonConvert.DeserializeObject<List<LANTAVIABidDocBD>>(details.arrayBidDocBD);
                List <LANTAVIABidDocGYS> arrayDocGYS = JsonConvert.DeserializeObject<List<LANTAVIABidDocGYS>>(details.arrayBidDocGYS);
                #endregion
                // One connection, one transaction and one command carry every statement below, so
                // the header, lines, inventory additions and suppliers commit or roll back as a
                // unit.
                string connstr = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                SqlConnection conn = new SqlConnection(connstr);
                conn.Open();
                SqlTransaction trans = conn.BeginTransaction();
                SqlCommand comm = new SqlCommand();
                comm.Transaction = trans;
                comm.Connection = conn;
                try
                {
                    string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
                    string userName = OperatorProvider.Provider.GetCurrent().UserName;
                    // Checks for another document (different ID) in the same work point that
                    // already uses this BidCode. A match throws before anything is written, and
                    // the catch below rolls back the still-empty transaction.
                    strSql = @"select * from LANTAVIABidDoc where BidCode=@BidCode and ID!=@ID and WorkPoint=@WorkPoint";
                    comm.CommandText = strSql;
                    comm.Parameters.Clear();
                    comm.Parameters.Add(new SqlParameter("@BidCode", (object)details.BidCode ?? string.Empty));
                    comm.Parameters.Add(new SqlParameter("@ID", (object)details.ID ?? string.Empty));
                    comm.Parameters.Add(new SqlParameter("@WorkPoint", (object)details.WorkPoint ?? string.Empty));
                    DataTable stBidBidCode = new DataTable();
                    using (SqlDataAdapter adapter = new SqlDataAdapter(comm))
                    {
                        adapter.Fill(stBidBidCode);
                    }
                    // Empties the shared command's parameters after the lookup so they are not
                    // carried into the helper calls that reuse comm.
                    comm.Parameters.Clear();
                    if (stBidBidCode != null && stBidBidCode.Rows.Count > 0)
                    {
                        throw new Exception("招标书编号已存在");
                    }

                    #region 保存表头
                    // Upserts the header by ID. A new ID inserts the header and a log row with the
                    // 'new' description; an existing ID updates it and logs a 'change' row.
                    // UpDateByDocNo, CloseBidding and DeleteBidDoc each write their own log row by
                    // selecting from the rows with the 'new' description. When InsertID has
                    // already created a placeholder with this ID, the UPDATE branch runs.
                    strSql = @"IF NOT EXISTS(SELECT * FROM dbo.LANTAVIABidDoc WHERE ID=@ID)
                                BEGIN
                                INSERT INTO dbo.LANTAVIABidDoc
                                    ( ID,	BidCode,	BidName,	BidUser,	StarTime,	EndTime,	BidStatus,	BidType,	Remark,	
                                     LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME,Status)
                            VALUES  ( @ID, @BidCode, @BidName , @BidUser , @StarTime ,  @EndTime , @BidStatus , @BidType , @Remark  ,  
                                   getdate() ,  @LogUser , @WorkPoint ,@MUSER , @MUSERName ,  getdate(),@Status)
                                 INSERT INTO dbo.LANTAVIABidLog
                                    ( ID,	BidCode,	LogType,	LogDes,	LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                            VALUES  ( newid(), @BidCode, '企业' , '招标书-新增' ,   getdate() ,  @LogUser , @WorkPoint ,@MUSER , @MUSERName ,  getdate())
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.LANTAVIABidDoc SET
                                       BidCode=@BidCode , BidName=@BidName ,BidUser=@BidUser, StarTime=@StarTime , EndTime=@EndTime , Remark=@Remark ,
                                      BidStatus=@BidStatus, BidType=@BidType , LogUser=@LogUser , LogTime=GETDATE(),Status=@Status  WHERE ID=@ID
                                     INSERT INTO dbo.LANTAVIABidLog
                                    ( ID,	BidCode,	LogType,	LogDes,	LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                            VALUES  ( newid(), @BidCode, '企业' , '招标书-变更' ,   getdate() ,  @LogUser , @WorkPoint ,@MUSER , @MUSERName ,  getdate())
                                END";
                    // Every save forces BidStatus to the saved text and Status to '1', so a
                    // published or closed bid that is saved again returns to the saved state and
                    // becomes visible in GetGridJson.
                    SqlParameter[] paraDetailh =
                    {    new SqlParameter("@ID", details.ID),
                         new SqlParameter("@BidCode", details.BidCode),
                         new SqlParameter("@BidName", details.BidName),
                         new SqlParameter("@BidUser", details.BidUser),
                         new SqlParameter("@StarTime", details.StarTime),
                         new SqlParameter("@EndTime", details.EndTime),
                         new SqlParameter("@BidStatus", "已保存"),
                         new SqlParameter("@BidType", details.BidType),
                         new SqlParameter("@Remark", details.Remark),
                         new SqlParameter("@LogUser", userCode),
                         new SqlParameter("@WorkPoint", details.WorkPoint),
                         new SqlParameter("@Status", "1"),
                         new SqlParameter("@MUSER",userCode),
                         new SqlParameter("@MUSERName",userName),
                    };
                    SqlCommandHelper.CmdExecuteNonQuery(strSql, paraDetailh, comm);
                    #endregion

                    #region 保存表身
                    // Each line's existence test uses BidCode and InvCode, without WorkPoint,
                    // while the UPDATE branch finds the row by the line's ID. The document's
                    // BidCode and WorkPoint are applied to every line.
                    foreach (LANTAVIABidDocBD bd in arrayDocBD)
                    {
                        strSql = @"IF NOT EXISTS(SELECT * FROM dbo.LANTAVIABidDocBD WHERE BidCode=@BidCode and InvCode=@InvCode)
                                BEGIN
                                INSERT INTO dbo.LANTAVIABidDocBD( ID,	BidCode,	InvCode,	ItemType,	Remark,	Quantity,	DeliveryTime,	RowNo,	
                                                            WorkPoint,	MUSER,	MUSERName,	MTIME,cCode,ManuFacturer,ManuFacturerInvCode)
                                                   VALUES  ( @ID,	@BidCode,	@InvCode,	@ItemType,	@Remark,	@Quantity,	@DeliveryTime,	@RowNo,	
                                                           @WorkPoint,	@MUSER,	@MUSERName,	GETDATE(),@cCode,@ManuFacturer,@ManuFacturerInvCode)
                                    --UPDATE ICSPU_AppVouch SET BidCode=@BidCode WHERE cCode=@cCode and  cInvCode=@InvCode and WorkPoint=@WorkPoint
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.LANTAVIABidDocBD SET BidCode=@BidCode,InvCode=@InvCode,ItemType=@ItemType,
                                	Remark=@Remark,Quantity=@Quantity ,	DeliveryTime=@DeliveryTime,RowNo=@RowNo,cCode=@cCode,ManuFacturer=@ManuFacturer,ManuFacturerInvCode=@ManuFacturerInvCode
                                    WHERE ID=@ID
                                    --UPDATE ICSPU_AppVouch SET BidCode=@BidCode WHERE cCode=@cCode and  cInvCode=@InvCode and WorkPoint=@WorkPoint
                                END";
                        SqlParameter[] paraDetailbd =
                     {    new SqlParameter("@ID", bd.ID),
                          new SqlParameter("@BidCode", details.BidCode),
                          new SqlParameter("@InvCode", bd.InvCode),
                          new SqlParameter("@ItemType", bd.ItemType),
                          new SqlParameter("@Remark", bd.Remark),
                          new SqlParameter("@Quantity", bd.Quantity),
                          new SqlParameter("@DeliveryTime", bd.DeliveryTime),
                          new SqlParameter("@RowNo", bd.RowNo),
                          new SqlParameter("@WorkPoint", details.WorkPoint),
                          new SqlParameter("@MUSER",userCode),
                         new SqlParameter("@MUSERName",userName),
                          new SqlParameter("@cCode",bd.cCode),
                          new SqlParameter("@ManuFacturer",bd.ManuFacturer),
                          new SqlParameter("@ManuFacturerInvCode",bd.ManuFacturerInvCode),
                     };
                        SqlCommandHelper.CmdExecuteNonQuery(strSql, paraDetailbd, comm);    
                    }
                    // This runs after all lines are saved. Lines whose Source is the manual label
                    // create an inventory record, reusing the line's ID as the inventory ID,
                    // unless the ID or the code in this work point already exists. The
                    // production-type class given here keeps these items out of GetItemList.
                    foreach (LANTAVIABidDocBD bd in arrayDocBD)
                    {
                        if (bd.Source == "手工")
                        {
                            strSql = @"IF NOT EXISTS(SELECT * FROM dbo.ICSINVENTORY WHERE ID=@ID OR (INVCODE=@INVCODE and WorkPoint=@WorkPoint))
                                INSERT INTO dbo.ICSINVENTORY
                                ( 
                                    ID
                                  ,INVCODE
                                  ,INVNAME
                                  ,InvUnit
                                  ,INVSTD
								  ,ClassCode
                                  ,ClassName
								  ,MUSER
								  ,MUSERName
								  ,MTIME
								  ,WorkPoint
                                )
                                 VALUES  ( 
                                    @ID
                                  ,@INVCODE
                                  ,@INVNAME
                                  ,@InvUnit
                                  ,@INVSTD
								  ,@ClassCode
                                  ,@ClassName
								  ,@MUSER
								  ,@MUSERName
								  ,Getdate()
								  ,@WorkPoint
                                    )
                               ";
                            SqlParameter[] oldInvent =
                    {
                         new SqlParameter("@ID", bd.ID),
                         new SqlParameter("@INVCODE", bd.InvCode),
                         new SqlParameter("@INVNAME",bd.INVNAME),
                         new SqlParameter("@InvUnit", bd.INVUOM),
                         new SqlParameter("@INVSTD", bd.InvStd),
                         new SqlParameter("@ClassCode", "生产类型"),
                          new SqlParameter("@ClassName", "生产类型"),
                         new SqlParameter("@WorkPoint", details.WorkPoint),
                         new SqlParameter("@MUSER",userCode),
                         new SqlParameter("@MUSERName",userName),
                    };
                            SqlCommandHelper.CmdExecuteNonQuery(strSql, oldInvent, comm);
                        }

                    }
                    #endregion

                    #region 保存供应商
                    // For each supplier, the supplier row is upserted by ID, and then
                    // LANTAVIABidInfo is upserted by BidCode and SupplierCode with IsSub reset to
                    // 0. UpDateByDocNo joins LANTAVIABidInfo to find the supplier mail addresses.
                    foreach (LANTAVIABidDocGYS dg in arrayDocGYS)
                    {
                        strSql = @"IF NOT EXISTS(SELECT * FROM dbo.LANTAVIABidDocGYS WHERE ID=@ID)
                                BEGIN
                                INSERT INTO dbo.LANTAVIABidDocGYS (ID,	BidCode,	SupplierCode,	RowNo,	ResultConfirmed,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                                                     VALUES  (@ID, @BidCode, @SupplierCode, @RowNo, @ResultConfirmed, @WorkPoint, @MUSER, @MUSERName,GETDATE())
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.LANTAVIABidDocGYS SET BidCode=@BidCode, SupplierCode=@SupplierCode, RowNo=@RowNo,
                                	ResultConfirmed=@ResultConfirmed WHERE ID=@ID
                                END";
                        SqlParameter[] paraDetailgy =
                     {    new SqlParameter("@ID", dg.ID),
                          new SqlParameter("@BidCode", details.BidCode),
                          new SqlParameter("@SupplierCode", dg.SupplierCode),
                          new SqlParameter("@RowNo", dg.RowNo),
                          new SqlParameter("@ResultConfirmed", dg.ResultConfirmed),
                          new SqlParameter("@WorkPoint",details.WorkPoint),
                          new SqlParameter("@MUSER",userCode),
                         new SqlParameter("@MUSERName",userName),
                     };
                        SqlCommandHelper.CmdExecuteNonQuery(strSql, paraDetailgy, comm);//保存供应商细表
                        strSql = @"IF NOT EXISTS(SELECT * FROM dbo.LANTAVIABidInfo WHERE BidCode=@BidCode and SupplierCode=@SupplierCode)
                                BEGIN
                                INSERT INTO dbo.LANTAVIABidInfo (ID,	BidCode,	SupplierCode,	IsSub,	WorkPoint,	MUSER,	MUSERName,	MTIME)
                                                     VALUES  (@ID, @BidCode, @SupplierCode, 0,   @WorkPoint, @MUSER, @MUSERName,GETDATE())
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.LANTAVIABidInfo SET BidCode=@BidCode, SupplierCode=@SupplierCode, IsSub=0 WHERE BidCode=@BidCode and SupplierCode=@SupplierCode
                                END";
                        SqlParameter[] paraDetailgy2 =
                     {    new SqlParameter("@ID", dg.ID),
                          new SqlParameter("@BidCode", details.BidCode),
                          new SqlParameter("@SupplierCode", dg.SupplierCode),
                          new SqlParameter("@WorkPoint",details.WorkPoint),
                          new SqlParameter("@MUSER",userCode),
                         new SqlParameter("@MUSERName",userName),
                     };
                        SqlCommandHelper.CmdExecuteNonQuery(strSql, paraDetailgy2, comm);//保存供应商表头
                    }
                    #endregion
                    // Commit happens only after every loop has finished; any exception in between
                    // reaches the catch and undoes all of the statements.
                    comm.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back and re-throws with only the message; the outer catch wraps that
                    // message once more.
                    comm.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Closes and disposes the connection whether the commit or the rollback path
                    // ran.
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

        #endregion
        /// <summary>
        /// 发布标书
        /// </summary>
        /// <param name="ID"></param>
        public int UpDateByDocNo(string ID, string BidCode, string WorkPoint)
        {
            string strSql;
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserCode;
            // Strips quotes and then a trailing comma. For "\"a,b,\"", TrimStart leaves a,b," then
            // TrimEnd('"') leaves a,b, and TrimEnd(',') leaves a,b. The order of these trims
            // matters because the comma sits inside the closing quote.
            ID = ID.TrimStart('"').TrimEnd('"').TrimEnd(',');
            BidCode = BidCode.TrimStart('"').TrimEnd('"').TrimEnd(',');
            //供应商邮件提醒
            if (ConfigurationManager.ConnectionStrings["MailOpen"].ConnectionString == "true")//判断邮件功能是否开启
            {
                string SendHost = ConfigurationManager.ConnectionStrings["SendHost"].ConnectionString;
                string SendPortStr = ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString;
                // The port falls back to 25 when SendPort is empty; a non-numeric value makes
                // Convert.ToInt32 throw before any mail is sent.
                int SendPort = 25;
                if (!string.IsNullOrEmpty(SendPortStr))
                    SendPort = Convert.ToInt32(ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString);
                string SendDisplayName = ConfigurationManager.ConnectionStrings["SendDisplayName"].ConnectionString;
                string SendAddress = ConfigurationManager.ConnectionStrings["SendAddress"].ConnectionString;
                string SendPassword = ConfigurationManager.ConnectionStrings["SendPassword"].ConnectionString;
                List<SqlParameter> mailParameters = new List<SqlParameter>();
                // Returns one row per invited supplier (LANTAVIABidInfo) per bid, with the
                // matching supplier user's email. A bid with no invitations or no matching user
                // still gives a row with an empty address, and the empty check below skips it.
                string sqlo = @"SELECT SupplierCode,c.F_Email,c.F_RealName,a.StarTime,a.EndTime,a.BidCode FROM LANTAVIABidDoc a
                                    LEFT JOIN	LANTAVIABidInfo b ON b.BidCode=a.BidCode and a.WorkPoint=b.WorkPoint
                                    LEFT JOIN SYS_SRM_USER c ON b.SupplierCode=c.F_VenCode  AND b.WorkPoint=c.F_location
                               WHERE a.BIdCode in (" + AddInParameters(BidCode, "BidCode", mailParameters) + ") and a.WorkPoint=@WorkPoint";
                // AddInParameters has already added @BidCode0, @BidCode1, … to mailParameters;
                // @WorkPoint is appended after them.
                mailParameters.Add(new SqlParameter("@WorkPoint", (object)WorkPoint ?? string.Empty));
                DataTable dt = SqlHelper.GetDataTableBySql(sqlo, mailParameters.ToArray());
                foreach (DataRow stDr in dt.Rows)
                {
                    string SupplierCode = stDr["SupplierCode"].ToString();
                    string ToAddress = stDr["F_Email"].ToString();

                    // F_Email may hold several addresses separated by ';', and each one gets its
                    // own message. SendEmail then splits each piece again on ','.
                    string[] sArray = ToAddress.Split(';');
                    #region 获取邮箱方法参数替换

                    if (!string.IsNullOrEmpty(ToAddress))
                    {
                        foreach (string To in sArray)
                        {
                            string CCAddress = "";//抄送邮箱
                            string Subject = "有来自佑伦SRM平台新发布的标书信息";//邮件标题
                            bool IsBodyHtml = false;//是否支持Html
                            //邮件模板替换操作 开始
                            string IRealName = stDr["F_RealName"].ToString();
                            string IEndTime = stDr["EndTime"].ToString();
                            string IBidCode = stDr["BidCode"].ToString();
                            // Uses the first long-date pattern of the current culture for the date
                            // line of the sign-off.
                            string Date = DateTime.Now.GetDateTimeFormats('D')[0].ToString();
                            // Builds a plain-text body (IsBodyHtml is false): a greeting with the
                            // supplier's real name, the bid code and end time, then a sign-off
                            // pushed right with spaces.
                            string Body = IRealName + "：";
                            Body += "\r\n";
                            Body += " \r\n\r\n\r\n 您有一个 招投书 待投标 ，招标书编号：" + IBidCode + "，投标截止时间：" + IEndTime + "，请尽快登录SRM进行投标！";
                            Body += "\r\n";
                            Body += "                                                                                                                                           顺颂商祺！";
                            Body += "\r\n";
                            Body += "                                                                                                                                           佑伦真空设备科技有限公司";
                            Body += "\r\n";
                            Body += "                                                                                                                                           " + Date;
                            //邮件模板替换操作 结束
                            string ConnectionString = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                            if (!string.IsNullOrEmpty(ToAddress))
                            {
                                try
                                {
                                    AlviZo.Application.ALLARIX.PNBicDoc_PublishApp.SendEmail(ConnectionString, SendHost, SendPort, SendDisplayName, SendAddress, SendPassword,
                                   To.ToString(), CCAddress, Subject, IsBodyHtml, Body);
                                }
                                catch (Exception ex)
                                {

                                    // The first failed send throws here, before the status update
                                    // below runs, so none of the bids is marked as bidding.
                                    // Messages already sent to earlier suppliers stay sent.
                                    throw new Exception("供应商:" + SupplierCode + "邮件发送失败！" + " \r\n" + ex.Message);
                                }

                            }

                        }
                    }


                    #endregion
                }
            }
            strSql = string.Empty;
            //招标书更新为招标中状态
            strSql = @"UPDATE dbo.LANTAVIABidDoc SET  OpenTime=GETDATE() ,
                                      Tenders=@UserCode, BidStatus='招标中' , LogUser=@UserCode , LogTime=GETDATE() WHERE ID in ({0})
                        INSERT INTO dbo.LANTAVIABidLog
                                    ( ID,	BidCode,	LogType,	LogDes,	LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                            SELECT newid(),	BidCode,	'企业',	'招标书-开标',	GETDATE(),	@UserCode,	@WorkPoint,	@UserCode,	@UserName,	GETDATE() 
FROM LANTAVIABidLog WHERE BidCode in ({1}) and LogDes='招标书-新增'";
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Placeholders are numbered from the shared list's count. For IDs "a,b" and codes
            // "x,y", {0} becomes @ID0,@ID1 and {1} becomes @BidCode2,@BidCode3.
            strSql = string.Format(strSql, AddInParameters(ID, "ID", parameters), AddInParameters(BidCode, "BidCode", parameters));
            parameters.Add(new SqlParameter("@UserCode", (object)userCode ?? string.Empty));
            parameters.Add(new SqlParameter("@WorkPoint", (object)WorkPoint ?? string.Empty));
            parameters.Add(new SqlParameter("@UserName", (object)userName ?? string.Empty));
            // Returns the affected-row count that SqlHelper.ExecuteNonQuery reports for the whole
            // UPDATE and INSERT batch.
            return SqlHelper.ExecuteNonQuery(strSql, parameters.ToArray());
        }
        #region 发送邮件
        /// <summary>
        /// Sends one message over SMTP with the given credentials; the ConnectionString argument is
        /// not read here.
        /// </summary>
        public static void SendEmail(string ConnectionString, string SendHost, int SendPort, string SendDisplayName, string SendAddress, string SendPassword,
                   string TOAddress, string CCAddress, string Subject, bool IsBodyHtml, string Body)
        {
            try
            {
                System.Net.Mail.SmtpClient Client = new System.Net.Mail.SmtpClient();
                Client.UseDefaultCredentials = false;
                Client.Host = SendHost;
                Client.Port = SendPort;
                // UseDefaultCredentials is set to false before explicit credentials are assigned,
                // so the sender address and password are used to log in to the server.
                Client.Credentials = new System.Net.NetworkCredential(SendAddress, SendPassword);

                System.Net.Mail.MailMessage Message = new System.Net.Mail.MailMessage();
                Message.Subject = Subject;
                // Subject and body are encoded as UTF-8 so the Chinese text reaches the recipient
                // intact.
                Message.SubjectEncoding = System.Text.Encoding.GetEncoding("utf-8");
                Message.BodyEncoding = System.Text.Encoding.GetEncoding("utf-8");
                Message.From = new System.Net.Mail.MailAddress(SendAddress, SendDisplayName);
                Message.IsBodyHtml = IsBodyHtml;
                Message.Body = Body;

                // Splits the recipients on ',' and skips empty pieces, so "x@a," adds one
                // recipient.
                string[] To = TOAddress.Split(',');
                foreach (string obj in To)
                {
                    if (!string.IsNullOrEmpty(obj))
                    {
                        Message.To.Add(obj);
                    }
                }
                // An empty CCAddress splits into one empty string, which is skipped, so no CC is
                // added.
                string[] CC = CCAddress.Split(',');
                foreach (string obj in CC)
                {
                    if (!string.IsNullOrEmpty(obj))
                    {
                        Message.CC.Add(obj);
                    }
                }
                // Sends synchronously; an SMTP failure propagates to UpDateByDocNo, which wraps it
                // with the supplier code.
                Client.Send(Message);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        /// <summary>
        /// 删除招标书
        /// </summary>
        /// <param name="BidCode"></param>
        public string DeleteBidDoc(string BidCode, string WorkPoint)
        {
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserCode;
            // Strips the JSON quotes and a trailing comma, so "\"B1,B2,\"" becomes B1,B2.
            BidCode = BidCode.TrimStart('"').TrimEnd('"').TrimEnd(',');
            string str  = string.Empty;
            // One batch first writes a 'delete' log row copied from each 'new' log row, then
            // removes the invitations, lines, suppliers and the header. Last, it sets BidCode back
            // to null on requisition lines so GetBicDocByPU offers them again. Every delete
            // matches on BidCode only, across all work points.
            str = @"INSERT INTO dbo.LANTAVIABidLog
                                    ( ID,	BidCode,	LogType,	LogDes,	LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                            SELECT newid(),	BidCode,	'企业',	'招标书-删除',	GETDATE(),	@UserCode,	@WorkPoint,	@UserCode,	@UserName,	GETDATE() 
FROM LANTAVIABidLog WHERE BidCode in ({0}) and LogDes='招标书-新增'

delete FROM LANTAVIABidInfo where BidCode in ({0})
delete FROM LANTAVIABidDocBD where BidCode in ({0})
delete FROM LANTAVIABidDocGYS where BidCode in ({0})
delete FROM LANTAVIABidDoc where BidCode in ({0})
update ICSPU_AppVouch set BidCode=null where BidCode in ({0})";
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Each {0} gets the same placeholder list, so "B1,B2" becomes @BidCode0,@BidCode1 in
            // all six statements while the values are added only once.
            str = string.Format(str, AddInParameters(BidCode, "BidCode", parameters));
            parameters.Add(new SqlParameter("@UserCode", (object)userCode ?? string.Empty));
            parameters.Add(new SqlParameter("@WorkPoint", (object)WorkPoint ?? string.Empty));
            parameters.Add(new SqlParameter("@UserName", (object)userName ?? string.Empty));
            string result = "";
            // Returns an empty string on success and the exception text on failure, so callers
            // must check the string rather than catch an exception.
            try
            {
                SqlHelper.ExecuteNonQuery(str, parameters.ToArray());
            }
            catch (Exception ex)
            {

                result = ex.Message;
            }
            return result;

        }

        /// <summary>
        /// 关闭标书
        /// </summary>
        /// <param name="ID"></param>
        public int CloseBidding(string ID, string BidCode, string WorkPoint)
        {
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserCode;
            ID = ID.TrimStart('"').TrimEnd('"').TrimEnd(',');
            BidCode = BidCode.TrimStart('"').TrimEnd('"').TrimEnd(',');
            string strSql = string.Empty;
            //招标书更新为关闭状态
            strSql = @"UPDATE dbo.LANTAVIABidDoc SET  OpenTime=GETDATE() ,
                                      Tenders=@UserCode, BidStatus='已关闭' , LogUser=@UserCode , LogTime=GETDATE() WHERE ID in ({0})
update LANTAVIABidInfo set IsLock=0 where BidCode in ({1})
                        INSERT INTO dbo.LANTAVIABidLog
                                    ( ID,	BidCode,	LogType,	LogDes,	LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                            SELECT newid(),	BidCode,	'企业',	'招标书-关闭',	GETDATE(),	@UserCode,	@WorkPoint,	@UserCode,	@UserName,	GETDATE() 
FROM LANTAVIABidLog WHERE BidCode in ({1}) and LogDes='招标书-新增'";
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Same numbering as in UpDateByDocNo: the ID placeholders come first, and the BidCode
            // placeholders continue the count.
            strSql = string.Format(strSql, AddInParameters(ID, "ID", parameters), AddInParameters(BidCode, "BidCode", parameters));
            parameters.Add(new SqlParameter("@UserCode", (object)userCode ?? string.Empty));
            parameters.Add(new SqlParameter("@WorkPoint", (object)WorkPoint ?? string.Empty));
            parameters.Add(new SqlParameter("@UserName", (object)userName ?? string.Empty));
            return SqlHelper.ExecuteNonQuery(strSql, parameters.ToArray());
        }

        #region 删除供应商
        /// <summary>
        /// 删除供应商表身
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public string DeleteSup(string ID, string WorkPoint)
        {
            #region 参数处理
            // Removes the JSON quotes and a trailing comma so AddInParameters receives a bare list
            // such as a,b.
            ID = ID.TrimStart('"').TrimEnd('"').TrimEnd(',');
            #endregion
            string result = "";
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Deletes only the listed supplier rows that also belong to the given work point; IDs
            // from another work point are left untouched.
            string sql = string.Format(@"DELETE
                         FROM dbo.LANTAVIABidDocGYS
                         WHERE ID IN ({0}) and WorkPoint =@WorkPoint ", AddInParameters(ID, "ID", parameters));
            parameters.Add(new SqlParameter("@WorkPoint", (object)WorkPoint ?? string.Empty));
            try
            {
                SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());
            }
            catch (Exception ex)
            {

                result = ex.Message;
            }
            return result;
        }
        #endregion
        #region 删除明细
        /// <summary>
        /// 删除明细
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public string DeleteBD(string ID, string WorkPoint)
        {

            // Empty string means success; otherwise the exception message is returned instead of
            // thrown.
            string result = "";
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Unlike DeleteSup, the ID list is not stripped of double quotes here, so callers must
            // pass bare comma-separated IDs. Single quotes and spaces are still removed per item
            // by AddInParameters.
            string sql = string.Format(@"DELETE
                         FROM dbo.LANTAVIABidDocBD
                         WHERE ID IN ({0}) and WorkPoint =@WorkPoint ", AddInParameters(ID, "ID", parameters));
            parameters.Add(new SqlParameter("@WorkPoint", (object)WorkPoint ?? string.Empty));
            try
            {
                SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());
            }
            catch (Exception ex)
            {

                result = ex.Message;
            }
            return result;
        }
        #endregion
        /// <summary>
        /// 将逗号分隔的值列表转换为参数列表
        /// </summary>
        private static string AddInParameters(string values, string prefix, List<SqlParameter> parameters)
        {
            // Builds one parameter per comma-separated item and returns their names joined by
            // commas for an IN list.
            List<string> names = new List<string>();
            // A null or empty input splits into one empty item, so the IN list always holds at
            // least one parameter (matching '') and the SQL stays valid.
            foreach (string item in (values ?? string.Empty).Split(','))
            {
                // Names are taken from the shared list's current count, so several calls on the
                // same list never reuse a name: the first call gives @ID0, @ID1, and the next
                // continues at @X2.
                string name = "@" + prefix + parameters.Count;
                // Each item is trimmed of spaces and then of single quotes, so " 'A01' " is stored
                // as A01.
                parameters.Add(new SqlParameter(name, item.Trim().Trim('\'')));
                names.Add(name);
            }
            return string.Join(",", names);
        }
        private string GUID = System.Guid.NewGuid().ToString();
        #region 保存文件
        /// <summary>
        /// Holds a file's raw bytes.
        /// </summary>
        public class ASn
        {
            public byte[] File { get; set; }
        }
        public class DeleteLANTAVIAAsndet
        {
            /// <summary>
            /// Initialised to an empty list, so a new instance can be added to without a null
            /// check.
            /// </summary>
            public List<ASn> icsasn = new List<ASn>() { };

        }
        /// <summary>
        /// 保存附件名称
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        public int UpLoadFile(string FilePath, string FileName, string BidCode, string ID)
        {
            DataTable dt = new DataTable();
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string strsql;
            strsql = string.Empty;
            // Stores the FilePath argument in the FileName column. SubmitOARejict later splits
            // that column on ';' and looks for each name under File\ZTBFile\<BidCode>, so the
            // value is expected to be a ';'-separated list of file names.
            strsql += @"update LANTAVIABidDoc set FileName=@FileName
                                   where ID=@ID";
            strsql += "\r\n";
            // Returns the number of headers updated; 0 means no header has that ID.
            return SqlHelper.ExecuteNonQuery(strsql, new SqlParameter[] { new SqlParameter("@FileName", (object)FilePath ?? string.Empty), new SqlParameter("@ID", (object)ID ?? string.Empty) });
        }
        #endregion

        #region 判断物料是否存在
        public string ISHave(string InvCode)
        {
            // Checks LANTAVIAInventory rather than ICSINVENTORY.
            string strSql = @"SELECT * FROM  LANTAVIAInventory WHERE InvCode=@InvCode";
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@InvCode", (object)InvCode ?? DBNull.Value) });
            // The result is inverted: "0" means the item exists and "1" means it is missing, which
            // SetData_PR treats as a skip.
            if (dt != null && dt.Rows.Count > 0)
            {
                return "0";
            }
            else
            {
                return "1";
            }

        }
        #endregion
        #region 导Excel
        /// <summary>
        /// 导入Excel
        /// </summary>
        /// <param name="savePath"></param>
        /// <returns></returns>
        public string SetData_PR(string savePath, string ID, string BidCode, string WorkPoint)
        {
            string ErrorStr = "";
            // The import runs in its own transaction on this connection, so the delete of old
            // lines and every insert commit together.
            string connstr = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
            SqlConnection conn = new SqlConnection(connstr);
            conn.Open();
            SqlTransaction trans = conn.BeginTransaction();
            SqlCommand comm = new SqlCommand();
            comm.Transaction = trans;
            comm.Connection = conn;
            try
            {
                // A non-empty BidCode first removes all existing lines of that bid, so the sheet
                // replaces the old lines instead of merging with them.
                if (BidCode != "")
                {
                    string strSql = "Delete LANTAVIABidDocBD Where BidCode=@BidCode";
                    SqlCommandHelper.CmdExecuteNonQuery(strSql, new SqlParameter[] { new SqlParameter("@BidCode", (object)BidCode ?? DBNull.Value) }, comm);
                }
                string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
                string userName = OperatorProvider.Provider.GetCurrent().UserName;
                string strSql2 = "";
                int inTmpCount = 0;
                // Converts the uploaded workbook at savePath into a DataTable.
                DataTable excelTable = FileToExcel.ExcelToTable(savePath);//根据地址转换
                // Keeps only the six named columns and removes duplicate rows (distinct = true); a
                // sheet missing any of these columns throws here.
                DataTable dt = excelTable.DefaultView.ToTable(true, new string[] { "物料编码", "物料名称", "计划采购数量", "单位", "交期", "备注" });
                foreach (DataRow dr in dt.Rows)
                {
                    // The counter goes up before any skip, so RowNo follows sheet order: if row 2
                    // names a missing item, rows 1 and 3 are saved with RowNo 1 and 3.
                    inTmpCount++;
                    string ReID = Guid.NewGuid().ToString();
                    // Any blank required cell throws and aborts the whole import; nothing is
                    // committed, and disposing the connection discards the open transaction. The
                    // remark column may be blank.
                    if (string.IsNullOrWhiteSpace(dr["物料编码"].ToString()))
                        throw new Exception("物料编码不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["物料名称"].ToString()))
                        throw new Exception("物料名称不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["计划采购数量"].ToString()))
                        throw new Exception("计划采购数量不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["单位"].ToString()))
                        throw new Exception("单位不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["交期"].ToString()))
                        throw new Exception("交期不能为空！");
                    // An unknown item is recorded in ErrorStr and skipped, not treated as fatal.
                    string notExist = ISHave(dr["物料编码"].ToString());
                    if (notExist == "1")
                    {
                        ErrorStr += "物料" + dr["物料编码"].ToString() + "不存在!";
                        continue;
                    }
                    else
                    {
                        // ReID is a fresh GUID for every row, so in practice the INSERT branch
                        // runs. Imported lines get an empty ItemType and no requisition code.
                        strSql2 = @"IF NOT EXISTS(SELECT * FROM dbo.LANTAVIABidDocBD WHERE ID=@ID)
                                BEGIN
                                INSERT INTO dbo.LANTAVIABidDocBD( ID,	BidCode,	InvCode,	ItemType,	Remark,	Quantity,	DeliveryTime,	RowNo,	
                                                            WorkPoint,	MUSER,	MUSERName,	MTIME)
                                                   VALUES  ( @ID,	@BidCode,	@InvCode,	@ItemType,	@Remark,	@Quantity,	@DeliveryTime,	@RowNo,	
                                                           @WorkPoint,	@MUSER,	@MUSERName,	GETDATE())
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.LANTAVIABidDocBD SET BidCode=@BidCode,InvCode=@InvCode,ItemType=@ItemType,
                                	Remark=@Remark,Quantity=@Quantity ,	DeliveryTime=@DeliveryTime,RowNo=@RowNo
                                    WHERE ID=@ID
                                END";
                        SqlParameter[] paradetail =
                 {
                     new SqlParameter("@ID",  ReID),
                     new SqlParameter("@BidCode", BidCode),
                     new SqlParameter("@InvCode", dr["物料编码"].ToString()),
                     new SqlParameter("@ItemType", ""),
                     new SqlParameter("@Remark", dr["备注"].ToString()),
                     new SqlParameter("@Quantity", dr["计划采购数量"].ToString()),
                     new SqlParameter("@DeliveryTime", dr["交期"].ToString()),
                     new SqlParameter("@RowNo", inTmpCount),
                     new SqlParameter("@WorkPoint",WorkPoint),
                     new SqlParameter("@MUSER",userCode),
                         new SqlParameter("@MUSERName",userName),
                 };
                        SqlCommandHelper.CmdExecuteNonQuery(strSql2, paradetail, comm);
                    }

                }
                comm.Transaction.Commit();
                // The success text is appended after any skip messages, so the caller can receive
                // both in one string.
                ErrorStr += "导入成功";
            }
            catch (Exception ex)
            {

                // Appends an exclamation mark to the message and re-throws; the finally block
                // below still closes the connection.
                throw new Exception(ex.Message + "！");
            }
            finally
            {

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                }
                conn.Dispose();
            }
            return ErrorStr;
        }
        #endregion
        #region 获取ID插入ICSBidDoc
        public string InsertID(string ID, string WorkPoints)
        {
            string UserCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string UserName = OperatorProvider.Provider.GetCurrent().UserName;
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            // Inserts a placeholder header with blank fields and Status 0, which GetGridJson hides
            // until SaveDetail updates this ID. The first entry of Location is written into the
            // SQL text: "A,B," trims to "A,B" and gives A, so it must be a valid SQL literal.
            string insert = " INSERT INTO dbo.LANTAVIABidDoc"
                                + @"( ID,	BidCode, BidName, BidUser, StarTime, EndTime, BidStatus, BidType, Remark, 
                                     LogTime, LogUser, WorkPoint, MUSER, MUSERName, MTIME,Status )"
                                + "VALUES  ( @ID, '', '' ,'','' , '' ,  '' ,  '', ''  , getdate() ,   '' ,  "
                                + WorkPoint.Trim(',').Split(',')[0] + ", @UserCode ,  @UserName,  getdate(),0)";
            int UPresultB = SqlHelper.ExecuteNonQuery(insert, new SqlParameter[] {
                new SqlParameter("@ID", (object)ID ?? string.Empty),
                new SqlParameter("@UserCode", (object)UserCode ?? string.Empty),
                new SqlParameter("@UserName", (object)UserName ?? string.Empty) });
            // Returns the caller's ID unchanged, whatever the insert reported.
            return ID;
        }
        #endregion
        #region 招标子页面关联
        /// <summary>
        /// 招标子页面关联
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJsonBid(string queryJson, ref Pagination jqgridparam, string WorkPoint)
        {
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // Joining suppliers on BidCode repeats each line once per invited supplier: 2 lines
            // and 3 suppliers give 6 rows.
            string strSql = @"	SELECT a.ID,b.INVCODE, b.INVNAME AS InvName,b.INVStd AS InvStd,b.INVUOM AS Unit,a.Quantity ,a.DeliveryTime,'ERP'as Source,a.ENTTRIBUTE1,d.cVenCode,d.cVenName
							FROM LANTAVIABidDocBD a 
                            LEFT JOIN LANTAVIAInventory b ON a.InvCode = b.INVCODE and a.WorkPoint=b.WorkPoint
							left join LANTAVIABidDocGYS c on a.BidCode=c.BidCode and b.WorkPoint=c.WorkPoint
							LEFT JOIN LANTAVIAVendor d on c.SupplierCode=d.cVenCode and c.WorkPoint=d.WorkPoint
                            WHERE a.BidCode = @BidCode and a.WorkPoint in ({0})";
            // The work point list goes into its own list, so its names start at @WorkPoint0. The
            // names cannot clash with @BidCode, and AddRange then merges them.
            List<SqlParameter> workPoints = new List<SqlParameter>();
            strSql = string.Format(strSql, AddInParameters(WorkPoint, "WorkPoint", workPoints));
            // queryJson is used directly as the BidCode value; it is not parsed as JSON here.
            parameter.Add(new SqlParameter("@BidCode", (object)queryJson ?? string.Empty));
            parameter.AddRange(workPoints);
            return this.BaseRepository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);

        }
        #endregion
        #region 请购单带入
        /// <summary>
        /// 请购单带入
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetBicDocByPU(string queryJson, ref Pagination jqgridparam, string WorkPoint)
        {
            JObject jo = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            DataTable dt = new DataTable();
            // Lists only requisition lines not yet tied to a bid (BidCode IS NULL). Style 23
            // formats the dates as yyyy-mm-dd.
            string strSql = @"	SELECT 
                            '请购单'as Source,
                            ID,
                            cCode,
                            ivouchrowno,
                            CONVERT(NVARCHAR(20),dDate,23) AS dDate,
                            cInvCode,
                            cInvName,
                            cInvStd,
                            INVUOM,
                             CONVERT(NVARCHAR(20),dRequirDate,23) AS dRequirDate,
                            CONVERT(NVARCHAR(20),dArriveDate,23) AS dArriveDate,
                            fQuantity,
                            WorkPoint,
                            Free1   
                            FROM  dbo.ICSPU_AppVouch WHERE BidCode is NUll  ";
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                // When queryJson is non-blank, all five keys cCode, BegiondDate, EnddDate, InvCode
                // and InvName must be present.
                if (!string.IsNullOrWhiteSpace(jo["cCode"].ToString()))
                {
                    strSql += " and cCode like '%' + @cCode + '%' ";
                    parameter.Add(new SqlParameter("@cCode", jo["cCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jo["BegiondDate"].ToString()))
                {
                    strSql += " and dDate >= @BegiondDate ";
                    parameter.Add(new SqlParameter("@BegiondDate", jo["BegiondDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jo["EnddDate"].ToString()))
                {
                    strSql += " and dDate <= @EnddDate ";
                    parameter.Add(new SqlParameter("@EnddDate", jo["EnddDate"].ToString()));
                }
                // Item code and name are exact matches, while cCode above is a substring match.
                if (!string.IsNullOrWhiteSpace(jo["InvCode"].ToString()))
                {
                    strSql += " and cInvCode =@InvCode ";
                    parameter.Add(new SqlParameter("@InvCode", jo["InvCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jo["InvName"].ToString()))
                {
                    strSql += " and cInvName =@InvName ";
                    parameter.Add(new SqlParameter("@InvName", jo["InvName"].ToString()));
                }
                // The work point filter is added only inside the queryJson branch, so a blank
                // query returns unassigned requisitions from every work point.
                if (!string.IsNullOrWhiteSpace(WorkPoint))
                {
                    strSql += " and WorkPoint =@WorkPoint ";
                    parameter.Add(new SqlParameter("@WorkPoint", WorkPoint));
                }
            }

            return this.BaseRepository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);

        }
        #endregion
        #region 当前登录人所属工厂
        /// <summary>
        /// 当前登录人所属工厂
        /// </summary>
        public DataTable GetWorkPointByUser()
        {
            DataRow dr = null;
            string strSql = string.Empty;
            string UserCode = OperatorProvider.Provider.GetCurrent().UserCode;
            try
            {
                // Returns the stored F_Location of the logged-in account as a table, one row per
                // matching account.
                strSql = @"SELECT F_Location FROM  sys_SRM_USer
                        WHERE F_Account=@UserCode";
                DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@UserCode", (object)UserCode ?? string.Empty) });
                return dt;
            }
            catch (Exception ex)
            {

                throw new Exception(ex.Message);
            }

        }
        #endregion
        #region 生成单号
        /// <summary>
        /// 生成单号
        /// </summary>
        /// <param name="WorkPoint"></param>
        /// <param name="Vendor"></param>
        /// <returns></returns>
        public string GetBidCode(string WorkPoint, string Vendor)
        {
            string newId = string.Empty;
            // Reads the numbering-rule entries of dictionary code 'ZTBGZ01'; F_Description
            // supplies the code prefix.
            string strsql = @"SELECT a.F_ItemCode,a.F_ItemName,a.F_Description FROM Sys_SRM_ItemsDetail a 
                              LEFT JOIN Sys_SRM_Items b ON a.F_ItemId = b.F_Id
                              WHERE b.F_EnCode = 'ZTBGZ01'";
                       // The work point filter is added only when one is given; otherwise every
                       // rule row qualifies and the first one is used.
                       if(!string.IsNullOrWhiteSpace(WorkPoint))
            {
                strsql = strsql + "and a.F_ItemCode=@WorkPoint";
            }
            DataTable dtc = SqlHelper.GetDataTableBySql(strsql, new SqlParameter[] { new SqlParameter("@WorkPoint", (object)WorkPoint ?? DBNull.Value) });
            // Throws when no dictionary row matches, so the numbering rule must be kept in the
            // dictionary before bids can get codes.
            if (dtc.Rows.Count <= 0 || dtc.Rows[0]["F_Description"].ToString() == null)
            {
                throw new Exception("请先维护数据字典！");
            }
            string codeTitle = dtc.Rows.Count > 0 && dtc.Rows[0]["F_Description"].ToString() != null ? dtc.Rows[0]["F_Description"].ToString() : "";
            if (!string.IsNullOrEmpty(WorkPoint))
            {
                string year = DateTime.Now.ToString("yyyy");
                string month = DateTime.Now.ToString("MM");
                string day = DateTime.Now.ToString("dd");
                // The prefix is followed by the current date as yyyyMMdd. With prefix P the serial
                // stem is P plus eight date digits, and GetSerialCode then adds a two-digit
                // running number.
                string yearMonthday = codeTitle + year + month + day;
                newId = GetSerialCode(WorkPoint, "LANTAVIABidDoc", "BidCode", yearMonthday, 2);
            }
            // The new code is checked against every existing BidCode in all work points and throws
            // if it is taken. With no work point, newId stays empty and is returned as "".
            if (!string.IsNullOrWhiteSpace(newId))
            {
                string sql = @"SELECT BidCode FROM LANTAVIABidDoc a 
                              WHERE a.BidCode = @BidCode";
                DataTable dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@BidCode", newId) });
                if (dt.Rows.Count > 0)
                {
                    throw new Exception("标书已存在！");
                }
            }


            return newId;
        }
        public string GetBidItemCode(string WorkPoint, string Vendor)
        {
            string newId = string.Empty;
            if (!string.IsNullOrEmpty(WorkPoint))
            {
                string year = DateTime.Now.ToString("yy");
                string month = DateTime.Now.ToString("MM");
                string day = DateTime.Now.ToString("dd");
                // The prefix is "SRM" plus the work point, with a five-digit running number
                // requested against LANTAVIABidDoc.BidCode. The collision check below looks at
                // ICSINVENTORY item codes instead.
                string yearMonthday = "SRM" + WorkPoint;
                newId = GetSerialCode(WorkPoint, "LANTAVIABidDoc", "BidCode", yearMonthday, 5);
            }
            if (!string.IsNullOrWhiteSpace(newId))
            {
                string sql = @"SELECT InvCode FROM ICSINVENTORY a 
                              WHERE a.InvCode = @InvCode";
                DataTable dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@InvCode", newId) });
                if (dt.Rows.Count > 0)
                {
                    throw new Exception("正式物料已存在！");
                }
            }
            return newId;
        }

        #endregion
        #region 获取ID
        /// <summary>
        /// 存储过程
        /// </summary>
        /// <param name="workPointCode"></param>
        /// <param name="tbName"></param>
        /// <param name="colName"></param>
        /// <param name="Pre"></param>
        /// <param name="numLen"></param>
        /// <returns></returns>
        public string GetSerialCode(string workPointCode, string tbName/* 表名*/, string colName/*列名*/, string Pre, int numLen)
        {
            //函数说明：得到共有的编码 工厂 表名  编码类型栏位  编码前缀 流水号位数
            // 调用 GetSerialCode('H3', 'M_CUSTOMER', 'CUSTOMER_CODE ', 'CST01', 5)
            string sSql = "EXEC Addins_GetSerialCode @WorkPointCode,@TbName,@ColName,@Pre,@NumLen";
            // The using blocks own and dispose the connection and command. The stored procedure is
            // called through a text EXEC with five parameters, and its first column of the first
            // row is returned; the procedure must return a row, or ExecuteScalar yields null and
            // ToString throws.
            string connstr = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
            using (SqlConnection conn = new SqlConnection(connstr))
            using (SqlCommand cmd = new SqlCommand(sSql, conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SqlParameter("@WorkPointCode", (object)workPointCode ?? string.Empty));
                cmd.Parameters.Add(new SqlParameter("@TbName", (object)tbName ?? string.Empty));
                cmd.Parameters.Add(new SqlParameter("@ColName", (object)colName ?? string.Empty));
                cmd.Parameters.Add(new SqlParameter("@Pre", (object)Pre ?? string.Empty));
                cmd.Parameters.Add(new SqlParameter("@NumLen", numLen));
                conn.Open();
                return cmd.ExecuteScalar().ToString();
            }
        }
        #endregion
        /// <summary>
        /// 提交OA审核
        /// </summary>
        /// <param name="BidCode"></param>
        /// <returns></returns>
        public string SubmitOARejict(string BidCode, string WorkPoint)
        {
            string Sqlu = string.Empty;
            string UserCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string result = "";
            DataTable dt = new DataTable();
            // Builds the token URL from the OAURL setting and the current user code as loginName.
            string url = ConfigurationManager.ConnectionStrings["OAURL"].ConnectionString + "seeyon/rest/token/REST_USER/REST_PASSWORD?loginName=" + UserCode;
            // The token request runs before the try, so a network or HTTP error is thrown to the
            // caller, while every later failure is returned as text in result.
            string json = httpGet(url);
            try
            {
                string prefix = "HH-SRM" + WorkPoint;
                // Takes a three-digit document number with the prefix "HH-SRM" plus the work
                // point.
                string DocCode = GetSerialCode(WorkPoint, "LANTAVIABidDoc", "code", prefix, 3);
                JObject job = (JObject)JsonConvert.DeserializeObject(json);
                // The token response carries the token in id and the bound user as a nested
                // object, whose id, departmentId and postId fill the form's person fields.
                string Token = job["id"].ToString();
                JObject job1 = (JObject)JsonConvert.DeserializeObject(job["bindingUser"].ToString());
                string UserNameL = job1["id"].ToString();
                string departmentId = job1["departmentId"].ToString();
                string postId = job1["postId"].ToString();
                #region OA流程
                if (!string.IsNullOrWhiteSpace(Token))
                {
                    #region 插入附件关联表数据
                    LANTAVIABidDocOA.thirdAttachments Attachments = new LANTAVIABidDocOA.thirdAttachments();
                    List<LANTAVIABidDocOA.thirdAttachments> thirdAttachment = new List<LANTAVIABidDocOA.thirdAttachments>();
                    LANTAVIABidDocOA.datadetail datadetail = new LANTAVIABidDocOA.datadetail();
                    LANTAVIABidDocOA.datass datass = new LANTAVIABidDocOA.datass();
                    string strSql = @"SELECT FileName FROM LANTAVIABidDoc Where BidCode=@BidCode and WorkPoint=@WorkPoint";
                    DataTable dt1 = SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@BidCode", (object)BidCode ?? DBNull.Value), new SqlParameter("@WorkPoint", (object)WorkPoint ?? DBNull.Value) });
                    // Reads the ';'-separated file list saved by UpLoadFile. Rows[0] requires the
                    // header to exist; if it does not, the exception is caught and its message
                    // returned.
                    string D = dt1.Rows[0]["FileName"].ToString().TrimEnd(';');
                    string[] sArray = D.Split(';');
                    int number = 0;
                    Random oRand = new Random();
                    // A single random number is used as subReference for every attachment and as
                    // the form's attachment field, which ties the uploaded files to that field.
                    number = oRand.Next();
                    int i = 1;
                    string fileUrlS = "";
                    if (!string.IsNullOrWhiteSpace(D))
                    {
                        foreach (string sArrays in sArray)
                        {
                            // Each file is read from File\ZTBFile\<BidCode>\<name> under the web
                            // root, so this needs a live HttpContext.
                            string PostUrl = System.Web.HttpContext.Current.Server.MapPath("~\\File\\ZTBFile\\" + BidCode + @"\" + sArrays.ToString());
                            string ippath = ConfigurationManager.ConnectionStrings["OAURL"].ConnectionString + "seeyon/rest/attachment?token=" + Token;
                            string upload = UploadLog(PostUrl, ippath);
                            JObject job2 = (JObject)JsonConvert.DeserializeObject(upload);
                            // Only the last fileUrl of the response's atts array is kept for this
                            // file.
                            JArray results = (JArray)JsonConvert.DeserializeObject(job2["atts"].ToString());
                            foreach (JToken SubObj in results)
                            {
                                JObject Subjob = (JObject)SubObj;
                                fileUrlS = Subjob["fileUrl"].ToString();
                            }
                            Attachments = new LANTAVIABidDocOA.thirdAttachments();
                            Attachments.subReference = number;
                            Attachments.fileUrl = fileUrlS;
                            // sort counts from 1 in file order.
                            Attachments.sort = i;
                            thirdAttachment.Add(Attachments);
                            i++;
                        }
                        datass.thirdAttachments.AddRange(thirdAttachment);
                    }
                    #endregion
                    #region 招标单表头
                    LANTAVIABidDocOA BidDocOA = new LANTAVIABidDocOA();
                    BidDocOA.appName = "collaboration";
                    List<LANTAVIABidDocOA.attachments> attachments = new List<LANTAVIABidDocOA.attachments>();
                    LANTAVIABidDocOA.attachments attachment = new LANTAVIABidDocOA.attachments();
                    attachment.ID = "";
                    attachments.Add(attachment);
                    datadetail.templateCode = "SRM01";
                    datadetail.draft = "0";
                    datadetail.relateDoc = "";
                    datadetail.subject = "";
                    #endregion
                    #region 表头供应商
                    strSql = @"SELECT a.SupplierCode,b.VenName cVenName,b.cVenRegCode,b.Free1 FROM dbo.LANTAVIABidDocGYS a
                                LEFT JOIN dbo.LANTAVIAVendor b ON a.SupplierCode=b.VenCode AND a.WorkPoint=b.WorkPoint 
                                WHERE BidCode=@BidCode and a.WorkPoint=@WorkPoint";
                    DataTable dtGY = SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@BidCode", (object)BidCode ?? DBNull.Value), new SqlParameter("@WorkPoint", (object)WorkPoint ?? DBNull.Value) });
                    // Adds one invited-supplier row per LANTAVIABidDocGYS row of this bid, with
                    // code, tax number and name.
                    for (int i1 = 0; i1 < dtGY.Rows.Count; i1++)
                    {
                        List<LANTAVIABidDocOA.formson_0023> formson_0023 = new List<LANTAVIABidDocOA.formson_0023>();
                        LANTAVIABidDocOA.formson_0023 lin = new LANTAVIABidDocOA.formson_0023();
                        lin.邀标供应商编码 = dtGY.Rows[i1]["SupplierCode"].ToString();
                        lin.邀标供应商税号 = dtGY.Rows[i1]["cVenRegCode"].ToString();
                        lin.邀标供应商名称 = dtGY.Rows[i1]["cVenName"].ToString();
                        lin.邀标供应商备注 = "";
                        datass.formson_0023.Add(lin);
                    }
                    #endregion
                    #region 表头物料
                    strSql = @"SELECT a.InvCode,b.INVNAME,b.INVSTD,b.INVUOM,a.Quantity,a.DeliveryTime,a.Remark FROM dbo.LANTAVIABidDocBD a
                                LEFT JOIN dbo.ICSINVENTORY b ON a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
                                WHERE BidCode=@BidCode and a.WorkPoint=@WorkPoint";
                    DataTable dtBD = SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@BidCode", (object)BidCode ?? DBNull.Value), new SqlParameter("@WorkPoint", (object)WorkPoint ?? DBNull.Value) });
                    // Adds one item row per bid line. Quantity and DeliveryTime must be present
                    // and convertible, because Convert.ToDecimal and Convert.ToDateTime throw on
                    // empty or DBNull values.
                    for (int i2 = 0; i2 < dtBD.Rows.Count; i2++)
                    {
                        List<LANTAVIABidDocOA.formson_0022> formson_0022 = new List<LANTAVIABidDocOA.formson_0022>();
                        LANTAVIABidDocOA.formson_0022 lin1 = new LANTAVIABidDocOA.formson_0022();
                        lin1.物料编码 = dtBD.Rows[i2]["InvCode"].ToString();
                        lin1.物料名称 = dtBD.Rows[i2]["INVNAME"].ToString();
                        lin1.规格型号 = dtBD.Rows[i2]["INVSTD"].ToString();
                        lin1.物料单位 = dtBD.Rows[i2]["INVUOM"].ToString();
                        lin1.采购数量 = Convert.ToDecimal(dtBD.Rows[i2]["Quantity"].ToString());
                        lin1.交期 = Convert.ToDateTime(dtBD.Rows[i2]["DeliveryTime"]).ToString("yyyy-MM-dd HH:mm:ss.fff");
                        lin1.备注 = dtBD.Rows[i2]["Remark"].ToString();
                        datass.formson_0022.Add(lin1);
                    }
                    #endregion
                    #region 表身
                    // Joins the header to ICSOAEnum by work point; the first row's b.ID fills both
                    // company fields of the form.
                    strSql = @"SELECT BidCode,BidName,StarTime,EndTime,b.ID,a.Remark FROM dbo.LANTAVIABidDoc a
                                LEFT JOIN ICSOAEnum b ON a.WorkPoint=b.WorkPoint
                                WHERE a.BidCode=@BidCode and a.WorkPoint=@WorkPoint";
                    DataTable dtHT = SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@BidCode", (object)BidCode ?? DBNull.Value), new SqlParameter("@WorkPoint", (object)WorkPoint ?? DBNull.Value) });
                    LANTAVIABidDocOA.formmain_0021 formmain_0021 = new LANTAVIABidDocOA.formmain_0021();
                    formmain_0021.日期 = DateTime.Now.ToString("yyyy-MM-dd");
                    formmain_0021.公司 = dtHT.Rows[0]["ID"].ToString();
                    formmain_0021.编号 = DocCode;
                    formmain_0021.姓名 = UserNameL;
                    formmain_0021.部门 = departmentId;
                    formmain_0021.岗位 = postId;
                    formmain_0021.招标编号 = dtHT.Rows[0]["BidCode"].ToString();
                    formmain_0021.标案名称 = dtHT.Rows[0]["BidName"].ToString();
                    formmain_0021.招标公司 = dtHT.Rows[0]["ID"].ToString();
                    formmain_0021.招标负责人 = UserNameL;
                    // Start and end times are sent as text in yyyy-MM-dd HH:mm:ss.fff form.
                    formmain_0021.招标开始时间 = Convert.ToDateTime(dtHT.Rows[0]["StarTime"]).ToString("yyyy-MM-dd HH:mm:ss.fff");
                    formmain_0021.招标结束时间 = Convert.ToDateTime(dtHT.Rows[0]["EndTime"]).ToString("yyyy-MM-dd HH:mm:ss.fff");
                    formmain_0021.是否缴纳保证金 = "";
                    formmain_0021.保证金额 = "";
                    formmain_0021.备注说明 = dtHT.Rows[0]["Remark"].ToString();
                    formmain_0021.附件 = number;
                    #endregion
                    datass.formmain_0021 = formmain_0021;
                    #region 发送OA
                    datadetail.data = datass;
                    BidDocOA.data = datadetail;
                    // Serialises the nested form (header, suppliers, items, attachments) into the
                    // JSON body of the start-process call.
                    string jsonStr = JsonConvert.SerializeObject(BidDocOA);
                    string ippath0 = ConfigurationManager.ConnectionStrings["OAURL"].ConnectionString + "seeyon/rest/bpm/process/start?token=" + Token;
                    string returns = HttpPost(ippath0, jsonStr);
                    JObject returnjson = (JObject)JsonConvert.DeserializeObject(returns);
                    string returniData = returnjson["code"].ToString();
                    // Only a response code of "0" moves the bid to the OA-review status; any other
                    // code leaves the status as it is and returns a failure message.
                    if (returniData == "0")
                    {
                        Sqlu = "Update LANTAVIABidDoc set  BidStatus='OA审核中' Where BidCode=@BidCode";
                        SqlHelper.CmdExecuteNonQueryLi(Sqlu, new SqlParameter[] { new SqlParameter("@BidCode", (object)BidCode ?? DBNull.Value) });
                    }
                    else
                    {
                        result = "OA上传OA失败！";
                    }
                    #endregion
                }
                else
                {
                    result = "获取Token失败";
                }
                #endregion
            }
            catch (Exception ex)
            {

                result = ex.Message;
            }
            // An empty string means the workflow started and the status was updated.
            return result;
        }
        #region 发送OA
        #region 获取Token
        /// <summary>
        /// 获取Token
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private static string httpGet(string url)
        {
            // Replaces the request headers with an empty collection and clears the user agent
            // before a plain GET.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            WebHeaderCollection myWebHeaderCollection = new WebHeaderCollection();
            request.UserAgent = null;
            request.Headers = myWebHeaderCollection;
            request.Method = "GET";
            // HttpWebRequest throws a WebException on error status codes, so the 200 test below
            // only separates 200 from other success or redirect codes.
            HttpWebResponse myResp = (HttpWebResponse)request.GetResponse();
            int code = (int)myResp.StatusCode;
            Console.WriteLine("返回码为 {0}", code);
            if (code == 200)
            {
                Stream newStream = myResp.GetResponseStream();
                // Reads the body as UTF-8 and closes both the reader and the stream before
                // returning it.
                StreamReader sr = new StreamReader(newStream, System.Text.Encoding.GetEncoding("utf-8"));

                //得到回应的字符串  
                String retString = sr.ReadToEnd();
                sr.Close();
                newStream.Close();
                return retString;
            }
            else
            {
                Console.WriteLine("未返回数据 {0}", code);
                throw new Exception("no data response");
            }
        }
        #endregion
        #region 附件上传接口
        /// <summary>
        /// 附件上传接口
        /// </summary>
        /// <param name="file"></param>
        /// <param name="fileippath"></param>
        public static string UploadLog(string file, string fileippath)
        {
            string url = fileippath;
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            req.AllowAutoRedirect = true;
            req.Method = "POST";
            //分界线   
            string boundary = DateTime.Now.Ticks.ToString("X"); // 随机分隔线 
            req.ContentType = "multipart/form-data;charset=utf-8;boundary=" + boundary;

            // The part opens with CRLF--boundary and the body closes with CRLF--boundary--, which
            // is the multipart framing the ContentType header announces.
            byte[] itemBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");
            byte[] endBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            // Takes the file name after the last backslash, so a Windows path such as C:\x\a.pdf
            // uploads as a.pdf.
            int pos = file.LastIndexOf("\\");

            string fileName = file.Substring(pos + 1); //要上传的文件名
            //请求头部信息 
            StringBuilder sbHeader = new StringBuilder(string.Format("Content-Disposition:form-data;name=\"file\";filename=\"{0}\"\r\nContent-Type:application/octet-stream\r\n\r\n", fileName));
            byte[] postHeaderBytes = Encoding.UTF8.GetBytes(sbHeader.ToString());
            // Reads the whole file into memory before the request stream opens; the file must
            // exist under the path MapPath produced.
            FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);

            byte[] bArr = new byte[fs.Length];
            fs.Read(bArr, 0, bArr.Length);
            fs.Close();
            Stream postStream = req.GetRequestStream();
            postStream.Write(itemBoundaryBytes, 0, itemBoundaryBytes.Length);
            postStream.Write(postHeaderBytes, 0, postHeaderBytes.Length);
            postStream.Write(bArr, 0, bArr.Length);
            postStream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
            postStream.Close();
            // Returns the raw response text, which SubmitOARejict parses for atts[].fileUrl.
            HttpWebResponse response = req.GetResponse() as HttpWebResponse;
            Stream stream = response.GetResponseStream();
            StreamReader streamReader = new StreamReader(stream, Encoding.UTF8);
            string result = streamReader.ReadToEnd();
            return result;
        }
        #endregion
        #region 发起协同
        /// <summary>
        /// 发起协同
        /// </summary>
        /// <param name="url"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        public static string HttpPost(string url, string body)
        {
            try
            {
                Encoding encoding = Encoding.UTF8;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.Accept = "application/json, text/javascript, */*";
                request.ContentType = "application/json; charset=utf-8";
                byte[] buffer = encoding.GetBytes(body);
                // ContentLength is set to the UTF-8 byte count before the body is written, as
                // HttpWebRequest requires for a buffered POST.
                request.ContentLength = buffer.Length;
                request.GetRequestStream().Write(buffer, 0, buffer.Length);
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                // Network and HTTP errors are re-thrown as a plain Exception with only the
                // message, which SubmitOARejict then returns as its result text.
                throw new Exception(ex.Message);
            }
        }
        #endregion
        #endregion
    }
}
