/*
 * Data access for bid documents (tender documents). It covers paged list queries, saving a bid
 * with its material and supplier rows, opening, closing and deleting bids, Excel import of
 * material rows, serial-code generation, and submitting a bid to an external OA workflow over
 * HTTP. Paged reads build SQL text and hand it with its parameters to
 * Repository().FindTablePageBySql. Writes go either through SqlHelper or through one SqlCommand
 * bound to a transaction. The current operator from OperatorProvider supplies the user code, user
 * name and Location, a comma list of work points that limits what non-admins see. BuildInClause
 * turns comma-separated ID or code lists into numbered parameters for SQL IN lists.
 */
using AlviZo.Code;
using AlviZo.Data;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Configuration;
using System.IO;
using System.Net;
using System.Web;
using AlviZo.Data.Extensions;
using System.Web.UI.WebControls;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// Holds no state of its own apart from the GUID field, so each method stands alone.
    /// Cross-method rules live in the data: InsertID creates a hidden Status 0 header, SaveDetail
    /// fills it in and sets Status 1, and the open, close and delete logs copy from the '招标书-新增'
    /// (created) log row.
    /// </summary>
    public class BicDoc_PublishApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// Returns one page of bid headers with Status other than '0', so placeholders made by
        /// InsertID stay hidden until SaveDetail sets Status to '1'. queryJson is a JSON object of
        /// filter values. Each non-blank value adds one AND clause and one parameter.
        /// </summary>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            JObject queryHelpJObject = queryJson.ToJObject();

            List<DbParameter> para = new List<DbParameter>();

            // WHERE 1=1 lets every optional filter be appended as " and ...". Join c maps the
            // Tenders account to a real name shown as UserName1. Join b is not selected, and
            // BidStatus is returned twice, the second time as BidStatuss.
            string strSql = @"	SELECT 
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
                // The keys are indexed directly, so a non-blank queryJson must carry BidCode,
                // TimeFrom, TimeTo and BidStatus. A missing key gives a null token, and ToString
                // on it throws.
                if (!string.IsNullOrWhiteSpace(queryHelpJObject["BidCode"].ToString()))
                {
                    strSql += " and a.BidCode like @BidCode ";
                    // Wrapping the value in % gives a contains match: "B01" becomes "%B01%" and
                    // matches any code holding B01.
                    para.Add(new SqlParameter("@BidCode", "%" + queryHelpJObject["BidCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryHelpJObject["TimeFrom"].ToString()))
                {
                    // TimeFrom is compared with StarTime and TimeTo with EndTime, so with both set
                    // a bid is listed only if its whole period falls inside the range.
                    strSql += " and a.StarTime >= @TimeFrom ";
                    para.Add(new SqlParameter("@TimeFrom", queryHelpJObject["TimeFrom"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryHelpJObject["TimeTo"].ToString()))
                {
                    strSql += " and a.EndTime <= @TimeTo ";
                    para.Add(new SqlParameter("@TimeTo", queryHelpJObject["TimeTo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryHelpJObject["BidStatus"].ToString()))
                {
                    strSql += " and a.BidStatus =@BidStatus";
                    para.Add(new SqlParameter("@BidStatus", queryHelpJObject["BidStatus"].ToString()));
                }
            }

            // Users whose role code is not "admin" see only their own work points. Location
            // carries a trailing comma, so "1001,1002," becomes the IN list 1001,1002.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                strSql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }

            // The GROUP BY names every selected non-aggregate column, which removes duplicate rows
            // that the joins could produce. A column added to the SELECT must also be added here,
            // or SQL Server rejects the query.
            strSql += "  group by a.ID,a.MTIME, a.BidCode  ,a.BidName  , a.BidUser,a.StarTime  ,a.EndTime  ,a.BidStatus  ,a.Remark  , " +
                      "c.F_RealName  ,a.OpenTime ,a.WorkPoint,a.BidTime";
            // Pagination is passed by ref so the repository can read and update the grid's paging
            // state.
            return this.Repository().FindTablePageBySql(strSql.ToString(), para.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// 获取标书OA归档用户
        /// </summary>
        /// <returns></returns>
        public DataTable GetBidUser(string WorkPoint)
        {
            string sqlvf = string.Empty;
            string sql1 = string.Empty;
            // The UNION adds a row with empty code and name, which gives pickers a blank first
            // choice, and also drops duplicate rows. F_EnCode is matched as a contains test, so a
            // null WorkPoint becomes '' and the pattern '%%' matches every item.
            string sql = @"SELECT '' as F_ItemCode,'' as F_ItemName
                               Union
                               select  F_ItemCode,b.F_ItemName from [dbo].[Sys_SRM_Items] a
                               LEFT JOIN [dbo].[Sys_SRM_ItemsDetail] b on a.F_Id=b.F_itemID
						       where F_EnCode like '%' + @WorkPoint + '%'";
            DataTable dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@WorkPoint", WorkPoint ?? "") });

            return dt;
        }

        /// <summary>
        /// 根据开标单编号获取开标单物料明细表
        /// </summary>
        /// <param name="ID">开标单编号</param>
        /// <param name="jqgridparam">表格分页参数</param>
        /// <returns></returns>
        public DataTable GetBidDocBDInfoByCode(string ID, ref Pagination jqgridparam)
        {
            // Location, not a parameter, decides the work points here. It is formatted into the
            // {0} slot of the SQL below.
            string wp = OperatorProvider.Provider.GetCurrent().Location;
            DataTable dt = new DataTable();
            List<DbParameter> para = new List<DbParameter>();
            // TrimStart and TrimEnd remove every leading and trailing double quote, so "\"abc\""
            // becomes abc.
            ID = ID.TrimStart('\"').TrimEnd('\"');
            // Source shows '手工' (manual) when the row has no requisition code cCode, and '请购'
            // (requisition) otherwise. The test b.BidCode != '' fails for NULL, so a header with
            // no material rows returns nothing despite the LEFT JOIN.
            string strSql = @" SELECT b.ID	,b.InvCode INVCODE,b.Quantity,b.DeliveryTime,b.RowNO 
		,c.INVNAME , c.InvUnit  , 
		case when isnull(b.cCode,'')='' then '手工' else '请购' end as Source,
		b.ENTTRIBUTE1 Remark,c.InvStd,b.cCode,b.ManuFacturer AS 制造商,b.ManuFacturerInvCode AS 制造商编码
                            FROM  LANTAVIABidDoc a 
                            LEFT JOIN  LANTAVIABidDocBD  b ON a.BidCode = b.BidCode and a.WorkPoint=b.WorkPoint
                            left JOIN ICSINVENTORY c on b.InvCode = c.INVCODE and b.WorkPoint=c.WorkPoint
                            WHERE a.ID= @ID and a.WorkPoint in ({0})and b.BidCode !='' ";
            // string.Format treats braces as placeholders, so literal braces added to this SQL
            // would have to be doubled.
            strSql = string.Format(strSql, wp.TrimEnd(','));
            para.Add(new SqlParameter("@ID", ID));
            return this.Repository().FindTablePageBySql(strSql.ToString(), para.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// 根据开标单编号获取开标单物料明细表
        /// </summary>
        /// <param name="BidCode">开标单编号</param>
        /// <param name="jqgridparam">表格分页参数</param>
        /// <returns></returns>
        public DataTable GetBidDocBDInfoByBidCode(string BidCode, ref Pagination jqgridparam, string WorkPoint)
        {
            DataTable dt = new DataTable();
            List<DbParameter> para = new List<DbParameter>();
            BidCode = BidCode.TrimStart('\"').TrimEnd('\"');
            // Rows are looked up by BidCode rather than header ID. @WorkPoint is one parameter
            // inside IN, so it matches only one exact work point value; a comma list would be
            // compared as a single string.
            string strSql = @"SELECT a.ID	,a.InvCode INVCODE,a.Quantity,a.DeliveryTime,a.RowNO 
		,b.INVNAME , b.INVUOM  ,
		case when isnull(a.cCode,'')='' then '手工' else '请购' end as Source,
		a.ENTTRIBUTE1 Remark,b.InvStd ,b.ManuFacturer AS 制造商,b.ManuFacturerInvCode AS 制造商编码
		from LANTAVIABidDocBD a 
                            LEFT JOIN ICSINVENTORY b ON a.InvCode = b.INVCODE and a.WorkPoint=b.WorkPoint
                            LEFT JOIN LANTAVIABidDoc c ON a.BidCode = c.BidCode and b.WorkPoint=c.WorkPoint
                            WHERE a.BidCode= @BidCode and a.WorkPoint in (@WorkPoint)";
            para.Add(new SqlParameter("@BidCode", BidCode));
            para.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            return this.Repository().FindTablePageBySql(strSql.ToString(), para.ToArray(), ref jqgridparam);
        }
        public DataTable GetBidDocGYSInfoByCode(string ID, ref Pagination jqgridparam, string WorkPoint)
        {
            DataTable dt = new DataTable();
            List<DbParameter> para = new List<DbParameter>();
            ID = ID.TrimStart('\"').TrimEnd('\"');
            string strSql = @"SELECT a.ID,a.SupplierCode cVenCode,b.VenName AS  cVenName ,'手工' Source,a.RowNO
                            FROM LANTAVIABidDocGYS a
                            LEFT JOIN LANTAVIAVendor b on a.SupplierCode=b.VenCode and a.WorkPoint=b.WorkPoint 
                            LEFT JOIN LANTAVIABidDoc c ON a.BidCode = c.BidCode and b.WorkPoint=c.WorkPoint
                            WHERE c.ID = @ID and a.WorkPoint = @WorkPoint ";
            para.Add(new SqlParameter("@ID", ID));
            para.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            return this.Repository().FindTablePageBySql(strSql.ToString(), para.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// 获取ic物料表List
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetItemList(string queryJson, ref Pagination jqgridparam, string WorkPoint)
        {
            JObject queryHelpJObject = queryJson.ToJObject();
            List<DbParameter> para = new List<DbParameter>();

            string strSql = @"SELECT   ID,INVCODE  ,INVNAME  , InvUnit  ,'ERP'  Source,InvStd,b.ManuFacturer AS 制造商,b.ManuFacturerInvCode AS 制造商编码
                              FROM ICSINVENTORY b WHERE 1=1 and ISNULL(ClassName,'')!='生产类型' ";
            if (!string.IsNullOrEmpty(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryHelpJObject["INVCODE"].ToString()))
                {
                    strSql += " and  INVCODE like @INVCODE";
                    para.Add(new SqlParameter("@INVCODE", "%" + queryHelpJObject["INVCODE"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryHelpJObject["INVNAME"].ToString()))
                {
                    strSql += " and  INVNAME like @INVNAME";
                    para.Add(new SqlParameter("@INVNAME", "%" + queryHelpJObject["INVNAME"].ToString() + "%"));
                }

            }
            // The work point filter is added even when queryJson is empty. A null WorkPoint
            // becomes '' and then matches only rows whose WorkPoint is empty.
            strSql += " and  WorkPoint=(@WorkPoint)";
            para.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            return this.Repository().FindTablePageBySql(strSql.ToString(), para.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Fetches the whole header row with the given ID, limited to the operator's Location work
        /// points rather than the WorkPoint argument. Any failure is rethrown as a plain Exception
        /// that carries only the message.
        /// </summary>
        public DataRow GetFormDetail(string tmpID, string WorkPoint)
        {
            DataRow dt = null;
            string strSql = string.Empty;
            try
            {
                strSql = "SELECT * FROM LANTAVIABidDoc" +
                        " WHERE ID=@ID and  WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
                dt = SqlHelper.GetDataRowBySql(strSql, new SqlParameter[] { new SqlParameter("@ID", tmpID ?? "") });
                return dt;

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 获取ic供应商表List
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetVendorList(string queryJson, ref Pagination jqgridparam, string WorkPoint)
        {
            JObject queryHelpJObject = queryJson.ToJObject();
            List<DbParameter> para = new List<DbParameter>();
            string strSql = @" SELECT DISTINCT  VenCode AS  cVenCode ,VenName AS  cVenName  ,'ERP' Source
                           FROM  LANTAVIAVendor WHERE 1=1";
            if (!string.IsNullOrEmpty(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryHelpJObject["cVenCode"].ToString()))
                {
                    strSql += " and  VenCode like @cVenCode";
                    para.Add(new SqlParameter("@cVenCode", "%" + queryHelpJObject["cVenCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryHelpJObject["cVenName"].ToString()))
                {
                    strSql += " and  VenName like @cVenName";
                    para.Add(new SqlParameter("@cVenName", "%" + queryHelpJObject["cVenName"].ToString() + "%"));
                }

            }
            strSql += " and  WorkPoint in (@WorkPoint)";
            para.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
            {
                strSql = SqlHelper.OrganizeByVendor_F_ParentId(strSql, OperatorProvider.Provider.GetCurrent().UserCode);
            }
            return this.Repository().FindTablePageBySql(strSql.ToString(), para.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Saves a bid from the form model in one transaction. The steps run in order:
        /// duplicate-code check, upsert of the header plus a log row, upsert of each material row,
        /// creation of inventory items for manual materials, then upsert of each supplier row and
        /// its LANTAVIABidInfo row. All must succeed before commit; any failure rolls back and
        /// surfaces as an Exception carrying only the message.
        /// </summary>
        public void SaveDetail(LANTAVIABicDoc details)
        {
            string sql = string.Empty;
            try
            {
                //新增物料列表和供应商列表
                List<LANTAVIABidDocBD> listBD = JsonConvert.DeserializeObject<List<LANTAVIABidDocBD>>(details.arrayBidDocBD);
                // Both arrays are parsed before the connection opens, so a malformed array fails
                // without touching the database. The JSON literal null yields a null list, and the
                // foreach loops below then throw.
                List<LANTAVIABidDocGYS> listGYS = JsonConvert.DeserializeObject<List<LANTAVIABidDocGYS>>(details.arrayBidDocGYS);

                string strcon = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                SqlConnection con = new SqlConnection(strcon);
                con.Open();
                // Every later write passes cmd to SqlCommandHelper.CmdExecuteNonQuery, which puts
                // all those statements inside this one transaction.
                SqlTransaction sqltran = con.BeginTransaction();
                SqlCommand cmd = new SqlCommand();
                cmd.Transaction = sqltran;
                cmd.Connection = con;
                try
                {
                    string Usename = OperatorProvider.Provider.GetCurrent().UserCode;
                    string UsenameM = OperatorProvider.Provider.GetCurrent().UserName;

                    //检查招标书编号是否已使用
                    sql = "select * from LANTAVIABidDoc where BidCode=@BidCode and ID!=@ID and WorkPoint=@WorkPoint";
                    // This check runs through SqlHelper rather than cmd, so it is not part of the
                    // transaction. It rejects a BidCode already used by a different header ID in
                    // the same work point; re-saving the same ID passes.
                    DataTable dtPUR = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] {
                                               new SqlParameter("@BidCode", details.BidCode ?? ""),
                                               new SqlParameter("@ID", details.ID ?? ""),
                                               new SqlParameter("@WorkPoint", details.WorkPoint ?? "") });
                    if (dtPUR != null && dtPUR.Rows.Count > 0)
                    {
                        // Thrown before any write, so the rollback in the catch below has nothing
                        // to undo.
                        throw new Exception("招标书编号已存在");
                    }

                    //保存主表信息
                    sql = @"IF NOT EXISTS(SELECT * FROM dbo.LANTAVIABidDoc WHERE ID=@ID)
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
                    // BidStatus is always reset to '已保存' (saved), BidType to '企业' and Status to
                    // '1'. Status 1 makes the header visible in GetGridJson. A null model property
                    // leaves its parameter without a value, and SQL Server then rejects the
                    // command for a missing parameter.
                    SqlParameter[] param = {
                                               new SqlParameter("@ID",details.ID),
                                               new SqlParameter("@BidCode",details.BidCode),
                                               new SqlParameter("@BidName", details.BidName),
                                               new SqlParameter("@BidUser",details.BidUser),
                                               new SqlParameter("@StarTime", details.StarTime),
                                               new SqlParameter("@EndTime", details.EndTime),
                                               new SqlParameter("@BidStatus","已保存"),
                                               new SqlParameter("@BidType","企业"),
                                               new SqlParameter("@Remark", details.Remark),
                                               new SqlParameter("@LogUser", Usename),
                                               new SqlParameter("@WorkPoint", details.WorkPoint),
                                               new SqlParameter("@Status", "1" ),
                                               new SqlParameter("@MUSER", Usename ) ,
                                               new SqlParameter("@MUSERName", UsenameM ),
                                             };
                    SqlCommandHelper.CmdExecuteNonQuery(sql, param, cmd);

                    //明细表信息
                    foreach (LANTAVIABidDocBD info in listBD)
                    {
                        // Existence is tested on BidCode and InvCode, but the update matches on
                        // ID. An incoming row whose InvCode is already on this bid under a
                        // different ID therefore goes to the update branch and changes no row.
                        // Neither test looks at WorkPoint.
                        sql = @"IF NOT EXISTS(SELECT * FROM dbo.LANTAVIABidDocBD WHERE BidCode=@BidCode and InvCode=@InvCode)
                                BEGIN
                                INSERT INTO dbo.LANTAVIABidDocBD( ID,	BidCode,	InvCode,	ItemType,	Remark,	Quantity,	DeliveryTime,	RowNo,	
                                                            WorkPoint,	MUSER,	MUSERName,	MTIME,cCode)
                                                   VALUES  ( @ID,	@BidCode,	@InvCode,	@ItemType,	@Remark,	@Quantity,	@DeliveryTime,	@RowNo,	
                                                           @WorkPoint,	@MUSER,	@MUSERName,	GETDATE(),@cCode)
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.LANTAVIABidDocBD SET BidCode=@BidCode,InvCode=@InvCode,ItemType=@ItemType,
                                	Remark=@Remark,Quantity=@Quantity ,	DeliveryTime=@DeliveryTime,RowNo=@RowNo,cCode=@cCode
                                    WHERE ID=@ID
                                END";
                        SqlParameter[] paramBD = {
                                               new SqlParameter("@ID",info.ID),
                                               new SqlParameter("@BidCode",details.BidCode),
                                               new SqlParameter("@InvCode",info.InvCode),
                                               new SqlParameter("@ItemType", info.ItemType),
                                               new SqlParameter("@Remark",info.Remark),
                                               new SqlParameter("@Quantity",info.Quantity),
                                               new SqlParameter("@DeliveryTime", info.DeliveryTime),
                                               new SqlParameter("@RowNo", info.RowNo),
                                               new SqlParameter("@WorkPoint", details.WorkPoint),
                                               new SqlParameter("@MUSER",Usename),
                                               new SqlParameter("@MUSERName",UsenameM),
                                            new SqlParameter("@cCode",info.cCode),
                                             };
                        SqlCommandHelper.CmdExecuteNonQuery(sql, paramBD, cmd);
                           }


                    // The second pass handles only rows whose Source is '手工'. It creates an
                    // ICSINVENTORY item reusing the detail row's ID, unless an item with that ID,
                    // or with that code in this work point, already exists. Class code and name
                    // are set to '生产类型'.
                    foreach (LANTAVIABidDocBD info in listBD)
                    {
                         if(info.Source=="手工")
                        {
                            sql = @"IF NOT EXISTS(SELECT * FROM dbo.ICSINVENTORY WHERE ID=@ID OR (INVCODE=@INVCODE and WorkPoint=@WorkPoint))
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
                            SqlParameter[] _param = { 
                                                     new SqlParameter("@ID",info.ID),
                                                    new SqlParameter("@INVCODE", info.InvCode),
                                                    new SqlParameter("@INVNAME", info.INVNAME),
                                                    new SqlParameter("@InvUnit", info.INVUOM),
                                                    new SqlParameter("@INVSTD", info.InvStd),
                                                     new SqlParameter("@ClassCode","生产类型"),
                                                    new SqlParameter("@ClassName","生产类型"),
                                                    new SqlParameter("@WorkPoint", details.WorkPoint),
                                                    new SqlParameter("@MUSER",Usename),
                                               new SqlParameter("@MUSERName",UsenameM) 
                                                    };
                            SqlCommandHelper.CmdExecuteNonQuery(sql, _param, cmd);
                        }
                    }
                    //明细表信息
                    foreach (LANTAVIABidDocGYS info in listGYS)
                    {
                        sql = @"IF NOT EXISTS(SELECT * FROM dbo.LANTAVIABidDocGYS WHERE ID=@ID)
                                BEGIN
                                INSERT INTO dbo.LANTAVIABidDocGYS (ID,	BidCode,	SupplierCode,	RowNo,	ResultConfirmed,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                                                     VALUES  (@ID, @BidCode, @SupplierCode, @RowNo, @ResultConfirmed, @WorkPoint, @MUSER, @MUSERName,GETDATE())
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.LANTAVIABidDocGYS SET BidCode=@BidCode, SupplierCode=@SupplierCode, RowNo=@RowNo,
                                	ResultConfirmed=@ResultConfirmed WHERE ID=@ID 
                                END";
                        SqlParameter[] paramGYS = {
                                               new SqlParameter("@ID",info.ID),
                                               new SqlParameter("@BidCode",details.BidCode),
                                               new SqlParameter("@SupplierCode",info.SupplierCode),
                                               new SqlParameter("@RowNo", info.RowNo),
                                               new SqlParameter("@ResultConfirmed", info.ResultConfirmed),
                                               new SqlParameter("@WorkPoint", details.WorkPoint),
                                               new SqlParameter("@MUSER",Usename),
                                               new SqlParameter("@MUSERName",UsenameM),
                                             };
                        SqlCommandHelper.CmdExecuteNonQuery(sql, paramGYS, cmd);


                        // On insert the LANTAVIABidInfo row reuses the supplier row's ID. On
                        // update only IsSub actually changes, because BidCode and SupplierCode are
                        // set to the values already used to find the row.
                        sql = @"IF NOT EXISTS(SELECT * FROM dbo.LANTAVIABidInfo WHERE BidCode=@BidCode and SupplierCode=@SupplierCode)
                                BEGIN
                                INSERT INTO dbo.LANTAVIABidInfo (ID,	BidCode,	SupplierCode,	IsSub,	WorkPoint,	MUSER,	MUSERName,	MTIME)
                                                     VALUES  (@ID, @BidCode, @SupplierCode, 0,   @WorkPoint, @MUSER, @MUSERName,GETDATE())
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.LANTAVIABidInfo SET BidCode=@BidCode, SupplierCode=@SupplierCode, IsSub=0 WHERE BidCode=@BidCode and SupplierCode=@SupplierCode
                                END";
                        SqlParameter[] paramGYSF = {
                                               new SqlParameter("@ID",info.ID),
                                               new SqlParameter("@BidCode",details.BidCode),
                                               new SqlParameter("@SupplierCode",info.SupplierCode),
                                               new SqlParameter("@WorkPoint", details.WorkPoint),
                                               new SqlParameter("@MUSER",Usename),
                                               new SqlParameter("@MUSERName",UsenameM),
                                             };
                        SqlCommandHelper.CmdExecuteNonQuery(sql, paramGYSF, cmd);
                    }

                    // Commit happens only after every header, material and supplier statement has
                    // run.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Undoes every write made through cmd in this call. The new Exception keeps
                    // the message but not the original exception type or stack.
                    cmd.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Runs on success and failure alike, so the connection is always closed and
                    // disposed.
                    if (con.State == ConnectionState.Open)
                    {
                        con.Close();
                    }
                    con.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The outer catch also receives JSON parsing errors and the rethrow from the inner
                // catch, wrapping the message once more.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 开标
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public int UpDateByDocNo(string ID, string BidCode, string WorkPoint)
        {

            string Formcode = OperatorProvider.Provider.GetCurrent().UserCode;
            string Usename = OperatorProvider.Provider.GetCurrent().UserCode;
            // Strips wrapping quotes and a trailing comma: "\"a1,a2,\"" becomes a1,a2.
            ID = ID.TrimStart('\"').TrimEnd('\"').TrimEnd(',');
            BidCode = BidCode.TrimStart('\"').TrimEnd('\"').TrimEnd(',');

            #region Email邮件
            // Mail settings are read from the connectionStrings section. Any value other than
            // exactly "true" skips mailing entirely.
            string email = System.Configuration.ConfigurationManager.ConnectionStrings["MailOpen"].ConnectionString;
            if (email == "true")
            {

                string SendHost = System.Configuration.ConfigurationManager.ConnectionStrings["SendHost"].ConnectionString;
                string SendPort = System.Configuration.ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString;
                int port = 25;
                // An empty SendPort keeps port 25. A non-numeric value makes Convert.ToInt32 throw
                // FormatException, which stops the bid from opening.
                if (!string.IsNullOrEmpty(SendPort))
                    port = Convert.ToInt32(System.Configuration.ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString);
                string SendDisplayName = System.Configuration.ConfigurationManager.ConnectionStrings["SendDisplayName"].ConnectionString;
                string SendAddress = System.Configuration.ConfigurationManager.ConnectionStrings["SendAddress"].ConnectionString;
                string SendPassword = System.Configuration.ConfigurationManager.ConnectionStrings["SendPassword"].ConnectionString;

                List<SqlParameter> mailPara = new List<SqlParameter>();
                // Fills mailPara with @BidCode0, @BidCode1 and so on, and returns their names for
                // the IN list.
                string mailCodeIn = BuildInClause(BidCode, "BidCode", mailPara);
                mailPara.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
                // Suppliers are reached through LANTAVIABidInfo, which SaveDetail fills. Contact
                // users are matched on vendor code and location. Because of the LEFT JOINs, a bid
                // with no supplier rows still returns a row with an empty email, which the check
                // below skips.
                string sqlvld = @"SELECT SupplierCode,c.F_Email,c.F_RealName,a.StarTime,a.EndTime,a.BidCode FROM LANTAVIABidDoc a
                                    LEFT JOIN	LANTAVIABidInfo b ON b.BidCode=a.BidCode and a.WorkPoint=b.WorkPoint
                                    LEFT JOIN SYS_SRM_USER c ON b.SupplierCode=c.F_VenCode  AND b.WorkPoint=c.F_location
                               WHERE a.BIdCode in (" + mailCodeIn + ") and a.WorkPoint=@WorkPoint";
                DataTable dtvlds = SqlHelper.GetDataTableBySql(sqlvld, mailPara.ToArray());
                foreach (DataRow dr in dtvlds.Rows)
                {
                    string SupplierCode = dr["SupplierCode"].ToString();//供应商编码
                    string emailAdd = dr["F_Email"].ToString();//供应商EMAIL
                    // F_Email may hold several addresses separated by semicolons. Each address
                    // gets its own message, and SendEmail further splits each piece on commas.
                    string[] emailArray = emailAdd.Split(';');//分号分割
                    if (!string.IsNullOrEmpty(emailAdd))
                    {
                        foreach (var it in emailArray)
                        {
                            string CCAddress = "";//抄送
                            string Subject = @"有来自佑伦SRM平台新发布的标书信息";
                            bool IsBodyHtml = false;
                            string RealName = dr["F_RealName"].ToString();//供应商负责人
                            string EndTime = dr["EndTime"].ToString();//结标时间
                            string BidCode1 = dr["BidCode"].ToString();//招标编号
                            // Long date pattern of the server's current culture, written at the
                            // foot of the body.
                            string Date = DateTime.Now.GetDateTimeFormats('D')[0].ToString();//当前时间
                            string body = RealName + "：";

                            body += "\r\n";
                            body += " \r\n\r\n\r\n 您有一个 招投书 待投标 ，招标书编号：" + BidCode1 + "，投标截止时间：" + EndTime + "，请尽快登录SRM进行投标！";
                            body += "\r\n";
                            body += "                                                                                                                                           顺颂商祺！";
                            body += "\r\n";
                            body += "                                                                                                                                           佑伦真空设备科技有限公司";
                            body += "\r\n";
                            body = body + "                                                                                                                                           " + Date;
                            string ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                            if (!string.IsNullOrEmpty(emailAdd))
                            {
                                try
                                {
                                    SendEmail(ConnectionString, SendHost, port, SendDisplayName, SendAddress, SendPassword, it.ToString(), CCAddress, Subject, IsBodyHtml, body);
                                }
                                catch (Exception ex)
                                {
                                    // One failed send aborts the whole method before the status
                                    // update. Mails already sent stay sent, while the bids remain
                                    // unopened.
                                    throw new Exception("供应商:" + SupplierCode + "邮件发送失败！ \r\n" + ex.Message);
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            string result = string.Empty;
                //直接开标
                List<SqlParameter> openPara = new List<SqlParameter>();
                // ID values become @ID0.. and codes become @BidCode0.. in the same list. Different
                // prefixes keep the names from clashing even though each call numbers from 0.
                string openIdIn = BuildInClause(ID, "ID", openPara);
                string openCodeIn = BuildInClause(BidCode, "BidCode", openPara);
                // The log INSERT selects from LANTAVIABidLog itself: each matching '招标书-新增' row
                // yields one new row. A bid with no such row, for example one first created by
                // InsertID, gets no '开标' log entry. The header UPDATE does not filter by
                // WorkPoint; @WorkPoint only fills the log column.
                result = @"UPDATE dbo.LANTAVIABidDoc SET  OpenTime=GETDATE() ,
                                      Tenders=@Formcode, BidStatus='招标中' , LogUser=@Formcode , LogTime=GETDATE() WHERE ID in (" + openIdIn + @")
                        INSERT INTO dbo.LANTAVIABidLog
                                    ( ID,	BidCode,	LogType,	LogDes,	LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                            SELECT newid(),	BidCode,	'企业',	'招标书-开标',	GETDATE(),	@Formcode,	@WorkPoint,	@Formcode,	@Usename,	GETDATE() 
FROM LANTAVIABidLog WHERE BidCode in (" + openCodeIn + @") and LogDes='招标书-新增'";
                openPara.Add(new SqlParameter("@Formcode", Formcode ?? ""));
                openPara.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
                openPara.Add(new SqlParameter("@Usename", Usename ?? ""));
            return SqlHelper.ExecuteNonQuery(result, openPara.ToArray());
        }

        private static string BuildInClause(string list, string prefix, List<SqlParameter> para)
        {
            List<string> names = new List<string>();
            foreach (string item in (list ?? "").Split(','))
            {
                string name = "@" + prefix + names.Count;
                names.Add(name);
                para.Add(new SqlParameter(name, item.Trim().Trim('\'')));
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="ConnectionString">数据库连接字符串</param>
        /// <param name="SendHost">邮件服务器域名</param>
        /// <param name="SendPort">邮件服务器端口</param>
        /// <param name="SendDisplayName">邮件发送者显示名称</param>
        /// <param name="SendAddress">邮件发送者地址</param>
        /// <param name="SendPassword">邮件发送密码</param>
        /// <param name="TOAddress">发送目标邮件地址</param>
        public static void SendEmail(string ConnectionString, string SendHost, int SendPort, string SendDisplayName, string SendAddress, string SendPassword, string TOAddress, string CCAddress, string Subject, bool IsBodyHtml, string Body)
        {
            try
            {
                System.Net.Mail.SmtpClient objSMTP = new System.Net.Mail.SmtpClient();
                objSMTP.UseDefaultCredentials = false;
                //实例化邮件发送客户端
                objSMTP.Host = SendHost;
                objSMTP.Port = SendPort;
                //设置发送邮件客户端的邮箱账户和密码
                objSMTP.Credentials = new System.Net.NetworkCredential(SendAddress, SendPassword);
                System.Net.Mail.MailMessage objEmail = new System.Net.Mail.MailMessage();
                //邮件标题
                objEmail.Subject = Subject;
                //标题采用UTF-8编码
                objEmail.SubjectEncoding = System.Text.Encoding.GetEncoding("utf-8");
                //邮件正文采用UTF-8编码
                objEmail.BodyEncoding = System.Text.Encoding.GetEncoding("utf-8");
                //邮件发送者
                objEmail.From = new System.Net.Mail.MailAddress(SendAddress, SendDisplayName);
                //发送邮件的目标一个或多个
                string[] te = TOAddress.Split(',');
                foreach (var _te in te)
                {
                    if (!string.IsNullOrEmpty(_te)) objEmail.To.Add(_te);
                }
                //邮件抄送
                string[] cc = CCAddress.Split(',');
                foreach (var _cc in cc)
                {
                    if (!string.IsNullOrEmpty(_cc)) objEmail.CC.Add(_cc);
                }
                //邮件正文是否为HTML
                objEmail.IsBodyHtml = IsBodyHtml;
                //邮件正文
                objEmail.Body = Body;
                objSMTP.Send(objEmail);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public string DeleteBidDoc(string BidCode, string WorkPoint)
        {
            string Usename = OperatorProvider.Provider.GetCurrent().UserCode;
            string UsenameM = OperatorProvider.Provider.GetCurrent().UserCode;
            BidCode = BidCode.TrimStart('\"').TrimEnd('\"').TrimEnd(',');

            string result = string.Empty;

            List<SqlParameter> delPara = new List<SqlParameter>();
            string delCodeIn = BuildInClause(BidCode, "BidCode", delPara);
            delPara.Add(new SqlParameter("@Usename", Usename ?? ""));
            delPara.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            delPara.Add(new SqlParameter("@UsenameM", UsenameM ?? ""));

            // The deletes match BidCode alone, so rows with the same code in other work points are
            // removed too.
            result = @"INSERT INTO dbo.LANTAVIABidLog
                                    ( ID,	BidCode,	LogType,	LogDes,	LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                            SELECT newid(),	BidCode,	'企业',	'招标书-删除',	GETDATE(),	@Usename,	@WorkPoint,	@Usename,	@UsenameM,	GETDATE() 
FROM LANTAVIABidLog WHERE BidCode in (" + delCodeIn + @") and LogDes='招标书-新增'

delete FROM LANTAVIABidInfo where BidCode in (" + delCodeIn + @")
delete FROM LANTAVIABidDocBD where BidCode in (" + delCodeIn + @")
delete FROM LANTAVIABidDocGYS where BidCode in (" + delCodeIn + @")
delete FROM LANTAVIABidDoc where BidCode in (" + delCodeIn + @")
update ICSPU_AppVouch set BidCode=null where BidCode in (" + delCodeIn + @")";

            string msg = "";
            try
            {
                SqlHelper.ExecuteNonQuery(result, delPara.ToArray());
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return msg;
        }

        /// <summary>
        /// 关闭招标
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public int CloseBidding(string ID, string BidCode, string WorkPoint)
        {
            string Formcode = OperatorProvider.Provider.GetCurrent().UserCode;
            string Usename = OperatorProvider.Provider.GetCurrent().UserCode;
            ID = ID.TrimStart('\"').TrimEnd('\"').TrimEnd(',');
            BidCode = BidCode.TrimStart('\"').TrimEnd('\"').TrimEnd(',');
            string result = string.Empty;
            List<SqlParameter> closePara = new List<SqlParameter>();
            string closeIdIn = BuildInClause(ID, "ID", closePara);
            string closeCodeIn = BuildInClause(BidCode, "BidCode", closePara);
            closePara.Add(new SqlParameter("@Formcode", Formcode ?? ""));
            closePara.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            closePara.Add(new SqlParameter("@Usename", Usename ?? ""));
            result = @"UPDATE dbo.LANTAVIABidDoc SET  OpenTime=GETDATE() ,
                                      Tenders=@Formcode, BidStatus='已关闭' , LogUser=@Formcode , LogTime=GETDATE() WHERE ID in (" + closeIdIn + @")
update LANTAVIABidInfo set IsLock=0 where BidCode in (" + closeCodeIn + @")
                        INSERT INTO dbo.LANTAVIABidLog
                                    ( ID,	BidCode,	LogType,	LogDes,	LogTime,	LogUser,	WorkPoint,	MUSER,	MUSERName,	MTIME	)
                            SELECT newid(),	BidCode,	'企业',	'招标书-关闭',	GETDATE(),	@Formcode,	@WorkPoint,	@Formcode,	@Usename,	GETDATE() 
FROM LANTAVIABidLog WHERE BidCode in (" + closeCodeIn + @") and LogDes='招标书-新增'";
            return SqlHelper.ExecuteNonQuery(result, closePara.ToArray());
        }

        /// <summary>
        /// 删除供应商
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public string DeleteSup(string ID, string WorkPoint)
        {
            ID = ID.TrimStart('\"').TrimEnd('\"').TrimEnd(',');
            string str = "";
            List<SqlParameter> supPara = new List<SqlParameter>();
            string supIdIn = BuildInClause(ID, "ID", supPara);
            supPara.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            string sql = @"DELETE
                         FROM dbo.LANTAVIABidDocGYS
                         WHERE ID IN (" + supIdIn + @") and WorkPoint =@WorkPoint ";

            try
            {
                SqlHelper.ExecuteNonQuery(sql, supPara.ToArray());
            }
            catch (Exception ex)
            {
                str = ex.Message;
            }
            return str;
        }
        /// <summary>
        /// 删除物料
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public string DeleteBD(string ID, string WorkPoint)
        {
            string str = "";
            List<SqlParameter> bdPara = new List<SqlParameter>();
            string bdIdIn = BuildInClause(ID, "ID", bdPara);
            bdPara.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            string sql = @"DELETE
                         FROM dbo.LANTAVIABidDocBD
                         WHERE ID IN (" + bdIdIn + @") and WorkPoint =@WorkPoint ";
            try
            {
                SqlHelper.ExecuteNonQuery(sql, bdPara.ToArray());
            }
            catch (Exception ex)
            {
                str = ex.Message;
            }
            return str;
        }

        /// <summary>
        /// 招标书上传文件
        /// </summary>
        /// <returns></returns>
        public int UpLoadFile(string FilePath, string FileName, string BidCode, string ID)
        {
            DataTable dt = new DataTable();
            string locate = OperatorProvider.Provider.GetCurrent().Location;
            string strSql = "";

            strSql += @"update LANTAVIABidDoc set FileName=@FileName
                                   where ID=@ID";
            strSql += "\r\n";
            return SqlHelper.ExecuteNonQuery(strSql, new SqlParameter[] {
                                       new SqlParameter("@FileName", FilePath ?? ""),
                                       new SqlParameter("@ID", ID ?? "") });
        }

        /// <summary>
        /// 检查物料是否存在
        /// </summary>
        /// <returns></returns>
        public string ISHave(string InvCode)
        {
            string Sql = "SELECT * FROM  LANTAVIAInventory WHERE InvCode=@InvCode";
            DataTable dt = SqlHelper.GetDataTableBySql(Sql, new SqlParameter[] { new SqlParameter("@InvCode", InvCode ?? "") });
            if (dt != null && dt.Rows.Count > 0)
            {
                return "0";
            }
            else
            {
                return "1";
            }
        }
        //导入物料明细
        public string SetData_PR(string savePath, string ID, string BidCode, string WorkPoint)
        {
            string stdError = "";

            string strcon = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
            SqlConnection con = new SqlConnection(strcon);
            con.Open();
            SqlTransaction sqltran = con.BeginTransaction();
            SqlCommand cmd = new SqlCommand();
            cmd.Transaction = sqltran;
            cmd.Connection = con;
            try
            {
                if (BidCode != "")
                {
                    string MasDel33 = @"Delete LANTAVIABidDocBD Where BidCode=@BidCode";
                    SqlCommandHelper.CmdExecuteNonQuery(MasDel33, new SqlParameter[] { new SqlParameter("@BidCode", BidCode) }, cmd);
                }
                string Formcode = OperatorProvider.Provider.GetCurrent().UserCode;
                string UserName = OperatorProvider.Provider.GetCurrent().UserName;
                string sqlds = "";
                int serialdsId = 0;

                //遍历导入的Excel表格，逐行进行操作
                DataTable iDt = FileToExcel.ExcelToTable(savePath);
                // ToTable(true, ...) keeps only these six columns and merges identical rows, so
                // repeated lines import once. A sheet lacking any of these headers makes ToTable
                // throw.
                DataTable iDtT = iDt.DefaultView.ToTable(true, "物料编码", "物料名称", "计划采购数量", "单位", "交期", "备注");
                foreach (DataRow row in iDtT.Rows)
                {
                    // The counter advances for skipped rows too. If the second of three rows names
                    // a missing code, the saved rows get RowNo 1 and 3.
                    serialdsId = serialdsId + 1;
                    // A fresh ID each row means the IF NOT EXISTS below always takes the insert
                    // branch.
                    string newID = Guid.NewGuid().ToString();
                    // A blank required cell throws. The finally then closes the connection without
                    // a commit, which discards the delete and every insert made so far.
                    if (string.IsNullOrWhiteSpace(row["物料编码"].ToString()))
                        throw new Exception("物料编码不能为空！");
                    if (string.IsNullOrWhiteSpace(row["物料名称"].ToString()))
                        throw new Exception("物料名称不能为空！");
                    if (string.IsNullOrWhiteSpace(row["计划采购数量"].ToString()))
                        throw new Exception("计划采购数量不能为空！");
                    if (string.IsNullOrWhiteSpace(row["单位"].ToString()))
                        throw new Exception("单位不能为空！");
                    if (string.IsNullOrWhiteSpace(row["交期"].ToString()))
                        throw new Exception("交期不能为空！");


                    // ISHave runs on its own connection, outside this transaction.
                    string sfz = ISHave(row["物料编码"].ToString());
                    if (sfz == "1")
                    {
                        stdError = stdError + "物料" + row["物料编码"].ToString() + "不存在!";
                    }
                    else
                    {
                        sqlds = @"IF NOT EXISTS(SELECT * FROM dbo.LANTAVIABidDocBD WHERE ID=@ID)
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

                        SqlParameter[] paramds = {
                                               new SqlParameter("@ID",newID),
                                               new SqlParameter("@BidCode",BidCode ),
                                               new SqlParameter("@InvCode",row["物料编码"].ToString()),
                                               new SqlParameter("@ItemType","" ),
                                               new SqlParameter("@Remark",row["备注"].ToString()),
                                               new SqlParameter("@Quantity", row["计划采购数量"].ToString()),
                                               new SqlParameter("@DeliveryTime",row["交期"].ToString()),
                                               new SqlParameter("@RowNo", serialdsId),
                                               new SqlParameter("@WorkPoint", WorkPoint),
                                               new SqlParameter("@MUSER",Formcode),
                                               new SqlParameter("@MUSERName",UserName),
                                             };
                        SqlCommandHelper.CmdExecuteNonQuery(sqlds, paramds, cmd);
                    }
                }
                // Commit happens only after every row has been handled; the success text is
                // appended even when some codes were reported missing.
                cmd.Transaction.Commit();
                stdError += "导入成功";
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "！");
            }
            finally
            {
                if (con.State == ConnectionState.Open)
                {
                    con.Close();
                }
                con.Dispose();
            }
            return stdError;
        }

        /// <summary>
        /// 插入标书ID
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="WorkPoints"></param>
        /// <returns></returns>
        public string InsertID(string ID, string WorkPoints)
        {
            string UserName = OperatorProvider.Provider.GetCurrent().UserCode;
            string Usename = OperatorProvider.Provider.GetCurrent().UserName;
            string Locan = OperatorProvider.Provider.GetCurrent().Location;
            //保存主表信息
            string sql = @" INSERT INTO dbo.LANTAVIABidDoc
                                    ( ID,	BidCode, BidName, BidUser, StarTime, EndTime, BidStatus, BidType, Remark, 
                                     LogTime, LogUser, WorkPoint, MUSER, MUSERName, MTIME,Status )
                            VALUES  ( @ID, '', '' ,'','' , '' ,  '' ,  '', ''  , getdate() ,   '' ,  " + Locan.Trim(',').Split(',')[0] + ", @MUSER ,  @MUSERName,  getdate(),0)";
            SqlParameter[] param = {
                                       new SqlParameter("@ID", ID ?? ""),
                                       new SqlParameter("@MUSER", UserName ?? ""),
                                       new SqlParameter("@MUSERName", Usename ?? ""),
                                   };
            int C = SqlHelper.ExecuteNonQuery(sql, param);
            return ID;
        }


        /// <summary>
        /// Holds one file's bytes in File.
        /// </summary>
        public class ASn
        {
            public byte[] File { get; set; }
        }

        /// <summary>
        /// The list is created with the object, so items can be added without a null check.
        /// </summary>
        public class DeleteLANTAVIAAsndet
        {
            public List<ASn> icsasn = new List<ASn>();
        }

        /// <summary>
        /// 获取标书明细表
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public DataTable GetSubGridJsonBid(string queryJson, ref Pagination jqgridparam, string WorkPoint)
        {

            DataTable dt = new DataTable();
            List<DbParameter> para = new List<DbParameter>();
            string strSql = @"	SELECT DISTINCT a.ID,b.INVCODE, b.INVNAME AS InvName,b.INVStd AS InvStd,b.INVUOM AS Unit,a.Quantity ,a.DeliveryTime,'ERP'as Source
							FROM LANTAVIABidDocBD a 
                            LEFT JOIN LANTAVIAInventory b ON a.InvCode = b.INVCODE and a.WorkPoint=b.WorkPoint
							left join LANTAVIABidDocGYS c on a.BidCode=c.BidCode and b.WorkPoint=c.WorkPoint
                            WHERE a.BidCode = @BidCode and a.WorkPoint = (@WorkPoint)";
            para.Add(new SqlParameter("@BidCode", queryJson ?? ""));
            para.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            return this.Repository().FindTablePageBySql(strSql.ToString(), para.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// 根据请购base获取标书信息
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public DataTable GetBicDocByPU(string queryJson, ref Pagination jqgridparam, string WorkPoint)
        {
            JObject queryHelpJObject = queryJson.ToJObject();
            DataTable dt = new DataTable();
            List<DbParameter> para = new List<DbParameter>();
            string strSql = @"SELECT DISTINCT a.ID
  ,a.cCode
		  ,a.ivouchrowno
		  ,CONVERT(NVARCHAR(20), dDate, 23) AS dDate
		  ,a.cInvCode
		  ,a.cInvName
		  ,a.cInvStd
		  ,a.INVUOM
		  ,isnull(CONVERT(NVARCHAR(20), dRequirDate, 23),CONVERT(NVARCHAR(20),getdate(),23)) AS dRequirDate
		  ,CONVERT(NVARCHAR(20), dArriveDate, 23) AS dArriveDate
		  ,isnull(fQuantity,0) AS fQuantity
		  ,a.WorkPoint
		  ,a.Free1
		  ,a.Free2
		  ,b.FYPrice
		  ,a.BidCode
		  ,a.fQuantity AS SupNum
		  ,d.Free7--定制周期
    ,d.Free8--采销员周期
    ,d.Free9--交付周期
  ,case when isnull(FYPrice,0)>0 then 1 else 0 end as budgetOrNot
FROM   dbo.ICSPU_AppVouch a
left join LANTAVIARequisition b on a.cCode=b.cCode and a.cInvCode=b.cInvCode and a.WorkPoint=b.WorkPoint
LEFT JOIN dbo.ICSPO_OrderBody c ON a.cInvCode = c.cInvCode and  a.ccode = c.Free3 and a.WorkPoint = c.WorkPoint  
left JOIN dbo.ICSPO_Order d ON c.cCode = d.cCode   and d.WorkPoint = c.WorkPoint and isnull(d.Free6,'')!='作废'  
WHERE a.BidCode is null and isnull(a.Free5,'')!='是'   ";
            // All filters, WorkPoint included, are added only when queryJson is non-blank. Each
            // named key must then be present, or ToString on the missing token throws.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryHelpJObject["cCode"].ToString()))
                {
                    strSql += " and a.cCode like @cCode ";
                    para.Add(new SqlParameter("@cCode", "%" + queryHelpJObject["cCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryHelpJObject["BegiondDate"].ToString()))
                {
                    strSql += " and a.dDate >= @BegiondDate ";
                    para.Add(new SqlParameter("@BegiondDate", queryHelpJObject["BegiondDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryHelpJObject["EnddDate"].ToString()))
                {
                    strSql += " and a.dDate <= @EnddDate ";
                    para.Add(new SqlParameter("@EnddDate", queryHelpJObject["EnddDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryHelpJObject["InvCode"].ToString()))
                {
                    strSql += " and a.cInvCode =@InvCode ";
                    para.Add(new SqlParameter("@InvCode", queryHelpJObject["InvCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryHelpJObject["InvName"].ToString()))
                {
                    strSql += " and a.cInvName =@InvName ";
                    para.Add(new SqlParameter("@InvName", queryHelpJObject["InvName"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(WorkPoint))
                {
                    strSql += " and a.WorkPoint =@WorkPoint ";
                    para.Add(new SqlParameter("@WorkPoint", WorkPoint));
                }
            }
            return this.Repository().FindTablePageBySql(strSql.ToString(), para.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// 获取个人权限工厂
        /// </summary>
        /// <returns></returns>
        public DataTable GetWorkPointByUser()
        {
            DataRow dt = null;
            string strSql = string.Empty;
            string UserCode = OperatorProvider.Provider.GetCurrent().UserCode;
            try
            {
                strSql = @"SELECT F_Location FROM  sys_SRM_USer
                        WHERE F_Account=@UserCode";
                DataTable dat = SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@UserCode", UserCode ?? "") });
                return dat;

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        /// <summary>
        /// 获取标书编码-临时物料
        /// </summary>
        /// <param name="WorkPoint"></param>
        /// <param name="Vendor"></param>
        /// <returns></returns>
        public string GetBidCode(string WorkPoint, string Vendor)
        {
            string result = string.Empty;
            string query = @"SELECT a.F_ItemCode,a.F_ItemName,a.F_Description FROM Sys_SRM_ItemsDetail a 
                              LEFT JOIN Sys_SRM_Items b ON a.F_ItemId = b.F_Id
                              WHERE b.F_EnCode = 'ZTBGZ01'";

            if (!string.IsNullOrWhiteSpace(WorkPoint))
            {
                query = query + "and a.F_ItemCode=@WorkPoint";

            }
            DataTable dat = SqlHelper.GetDataTableBySql(query, new SqlParameter[] { new SqlParameter("@WorkPoint", WorkPoint ?? "") });
            // Rows[0] is read only after Count is checked, so the short-circuit || keeps an empty
            // result from indexing a missing row.
            if (dat.Rows.Count <= 0 || (dat.Rows[0]["F_Description"].ToString() == null))
            {
                throw new Exception("请先维护数据字典！");
            }

            string preSin = dat.Rows.Count > 0 && (dat.Rows[0]["F_Description"].ToString() != null) ? dat.Rows[0]["F_Description"].ToString() : "";

            if (!string.IsNullOrEmpty(WorkPoint))
            {
                string year = DateTime.Now.ToString("yyyy");
                string month = DateTime.Now.ToString("MM");
                string day = DateTime.Now.ToString("dd");
                string prefix = preSin + year + month + day;
                // The serial comes from Addins_GetSerialCode, scoped by work point, table
                // LANTAVIABidDoc and column BidCode.
                result = GetSerialCode(WorkPoint, "LANTAVIABidDoc", "BidCode", prefix, 2);
            }

            //查重
            if (!string.IsNullOrWhiteSpace(result))
            {
                string strSql = @"SELECT BidCode FROM LANTAVIABidDoc a 
                              WHERE a.BidCode = @BidCode";
                DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@BidCode", result) });
                if (dt.Rows.Count > 0)
                {
                    throw new Exception("标书已存在！");
                }
            }

            return result;
        }

        /// <summary>
        /// 获取标书编码-正式物料
        /// </summary>
        /// <param name="WorkPoint"></param>
        /// <param name="Vendor"></param>
        /// <returns></returns>
        public string GetBidItemCode(string WorkPoint, string Vendor)
        {
            string result = string.Empty;

            if (!string.IsNullOrEmpty(WorkPoint))
            {
                string year = DateTime.Now.ToString("yy");
                string month = DateTime.Now.ToString("MM");
                string day = DateTime.Now.ToString("dd");
                string prefix = "SRM" + WorkPoint;
                result = GetSerialCode(WorkPoint, "LANTAVIABidDoc", "BidCode", prefix, 5);
            }

            //查重
            if (!string.IsNullOrWhiteSpace(result))
            {
                string strSql = @"SELECT InvCode FROM ICSINVENTORY a 
                              WHERE a.InvCode = @InvCode";
                DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter[] { new SqlParameter("@InvCode", result) });
                if (dt.Rows.Count > 0)
                {
                    throw new Exception("正式物料已存在！");
                }
            }

            return result;
        }
        #region SerialCode

        /// <summary>
        /// Runs the Addins_GetSerialCode procedure with all five values as parameters and returns
        /// its scalar result as text. A NULL result makes ToString throw NullReferenceException.
        /// </summary>
        public string GetSerialCode(string workPointCode, string tbName, string colName, string Pre, int numLen)
        {
            string sql = "EXEC Addins_GetSerialCode @WorkPointCode,@TbName,@ColName,@Pre,@NumLen";
            SqlParameter[] param = {
                                       new SqlParameter("@WorkPointCode", workPointCode ?? ""),
                                       new SqlParameter("@TbName", tbName ?? ""),
                                       new SqlParameter("@ColName", colName ?? ""),
                                       new SqlParameter("@Pre", Pre ?? ""),
                                       new SqlParameter("@NumLen", numLen),
                                   };
            return DbHelper.ExecuteScalar(System.Data.CommandType.Text, sql, param).ToString();
        }
        #endregion


        /// <summary>
        /// Submits one bid to the OA workflow. It fetches a token for the current user, uploads
        /// each attached file, and assembles the header, supplier and material forms into one JSON
        /// request to start a process. If the OA answers with code "0", the bid's status becomes
        /// 'OA审核中' (under OA review). Returns "" on success or an error text. The token request
        /// sits outside the try, so a failure there throws to the caller instead.
        /// </summary>
        public string SubmitOARejict(string BidCode, string WorkPoint)
        {
            string message = "";
            string Formcode = OperatorProvider.Provider.GetCurrent().UserCode;
            string sqld = "";
            DataTable dt = new DataTable();

            //获取Token
            string _webUrl = ConfigurationManager.ConnectionStrings["OAURL"].ConnectionString + "seeyon/rest/token/REST_USER/REST_PASSWORD?loginName=" + Formcode;
            string resultd = httpGet(_webUrl);

            try
            {
                string prefix = "HH-SRM" + WorkPoint;
                // The form number uses prefix "HH-SRM" plus the work point and a 3-digit serial,
                // drawn against the "code" column of LANTAVIABidDoc.
                string code = GetSerialCode(WorkPoint, "LANTAVIABidDoc", "code", prefix, 3);

                //2.1 token转成jobject用于CA认证
                JObject ed = (JObject)JsonConvert.DeserializeObject(resultd);
                // A response without "id" makes ToString throw, which ends up in the returned
                // message. The blank check below therefore only catches an empty id.
                string token = ed["id"].ToString();

                //2.2 token里面获取当前登录人的信息，对其中字段赋值
                JObject userd = (JObject)JsonConvert.DeserializeObject(ed["bindingUser"].ToString());
                string user_id = userd["id"].ToString();
                string user_departmentId = userd["departmentId"].ToString();
                string user_postId = userd["postId"].ToString();
                if (!string.IsNullOrWhiteSpace(token))
                {
                    //组装标书方式
                    LANTAVIABidDocOA.thirdAttachments thirdAttachme = new LANTAVIABidDocOA.thirdAttachments();
                    List<LANTAVIABidDocOA.thirdAttachments> thirdAttachmel = new List<LANTAVIABidDocOA.thirdAttachments>();
                    LANTAVIABidDocOA.datadetail data = new LANTAVIABidDocOA.datadetail();
                    LANTAVIABidDocOA.datass datass = new LANTAVIABidDocOA.datass();


                    //附件
                    string strSql000 = @"SELECT FileName FROM LANTAVIABidDoc Where BidCode=@BidCode and WorkPoint=@WorkPoint";
                    DataTable dt000 = SqlHelper.GetDataTableBySql(strSql000, new SqlParameter[] { new SqlParameter("@BidCode", BidCode ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? "") });
                    // Rows[0] throws when no header matches BidCode and WorkPoint, which also
                    // becomes the returned message. TrimEnd drops a trailing separator, so
                    // "a.pdf;b.docx;" yields a.pdf and b.docx.
                    string Stringa = dt000.Rows[0]["FileName"].ToString().TrimEnd(';');
                    string[] DocaIds = Stringa.Split(';');
                    int ref1 = 0;
                    Random rd1 = new Random();
                    // One random number is shared by every attachment's subReference and the main
                    // form's 附件 (attachment) field, tying the uploaded files to the form.
                    ref1 = rd1.Next();

                    int i = 1;
                    string filepath = "";
                    if (!string.IsNullOrWhiteSpace(Stringa))
                    {
                        foreach (string id in DocaIds)
                        {
                            // HttpContext.Current is only available inside a web request, so this
                            // path cannot be resolved from a background thread.
                            string tmpFilePathdA = System.Web.HttpContext.Current.Server.MapPath("~\\File\\ZTBFile\\" + BidCode + "\\" + id.ToString());
                            string URLLDd = ConfigurationManager.ConnectionStrings["OAURL"].ConnectionString + "seeyon/rest/attachment?token=" + token;
                            string resultdA = UploadLog(tmpFilePathdA, URLLDd);
                            JObject aaDd = (JObject)JsonConvert.DeserializeObject(resultdA);
                            JArray aaQqDd = (JArray)JsonConvert.DeserializeObject(aaDd["atts"].ToString());
                            // filepath ends with the last fileUrl in the response. When a response
                            // lists no files, the URL from the previous attachment carries over.
                            foreach (JToken ayDd in aaQqDd)
                            {
                                JObject aaWwDd = (JObject)ayDd;
                                filepath = aaWwDd["fileUrl"].ToString();
                            }
                            thirdAttachme = new LANTAVIABidDocOA.thirdAttachments();
                            thirdAttachme.subReference = ref1;

                            thirdAttachme.fileUrl = filepath;
                            // sort numbers attachments from 1 in file-name order.
                            thirdAttachme.sort = i;
                            thirdAttachmel.Add(thirdAttachme);
                            i++;
                        }
                        datass.thirdAttachments.AddRange(thirdAttachmel);
                    }

                    //采购信息
                    LANTAVIABidDocOA ic0021 = new LANTAVIABidDocOA();
                    ic0021.appName = "collaboration";
                    List<LANTAVIABidDocOA.attachments> a = new List<LANTAVIABidDocOA.attachments>();
                    LANTAVIABidDocOA.attachments at = new LANTAVIABidDocOA.attachments();
                    at.ID = "";
                    a.Add(at);
                    data.templateCode = "SRM01";
                    data.draft = "0";
                    data.relateDoc = "";
                    data.subject = "";
                    //供应商明细表
                    sqld = @"SELECT a.SupplierCode,b.VenName cVenName,b.cVenRegCode,b.Free1 FROM dbo.LANTAVIABidDocGYS a
                                LEFT JOIN dbo.LANTAVIAVendor b ON a.SupplierCode=b.VenCode AND a.WorkPoint=b.WorkPoint 
                                WHERE BidCode=@BidCode and a.WorkPoint=@WorkPoint";
                    DataTable dtGYS = SqlHelper.GetDataTableBySql(sqld, new SqlParameter[] { new SqlParameter("@BidCode", BidCode ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? "") });
                    // Each supplier row becomes one formson_0023 entry, with code, tax number and
                    // name; the remark is left empty.
                    for (int il = 0; il < dtGYS.Rows.Count; il++)
                    {
                        List<LANTAVIABidDocOA.formson_0023> GYSre = new List<LANTAVIABidDocOA.formson_0023>();
                        LANTAVIABidDocOA.formson_0023 GYS = new LANTAVIABidDocOA.formson_0023();
                        GYS.邀标供应商编码 = dtGYS.Rows[il]["SupplierCode"].ToString();
                        GYS.邀标供应商税号 = dtGYS.Rows[il]["cVenRegCode"].ToString();
                        GYS.邀标供应商名称 = dtGYS.Rows[il]["cVenName"].ToString();
                        GYS.邀标供应商备注 = "";

                        datass.formson_0023.Add(GYS);
                    }

                    //物料明细表
                    sqld = @"SELECT a.InvCode,b.INVNAME,b.INVSTD,b.INVUOM,a.Quantity,a.DeliveryTime,a.Remark FROM dbo.LANTAVIABidDocBD a
                                LEFT JOIN dbo.ICSINVENTORY b ON a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
                                WHERE BidCode=@BidCode and a.WorkPoint=@WorkPoint";
                    DataTable dtBD = SqlHelper.GetDataTableBySql(sqld, new SqlParameter[] { new SqlParameter("@BidCode", BidCode ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? "") });

                    for (int iq = 0; iq < dtBD.Rows.Count; iq++)
                    {
                        List<LANTAVIABidDocOA.formson_0022> BDre = new List<LANTAVIABidDocOA.formson_0022>();
                        LANTAVIABidDocOA.formson_0022 BD = new LANTAVIABidDocOA.formson_0022();
                        BD.物料编码 = dtBD.Rows[iq]["InvCode"].ToString();
                        BD.物料名称 = dtBD.Rows[iq]["INVNAME"].ToString();
                        BD.规格型号 = dtBD.Rows[iq]["INVSTD"].ToString();
                        BD.物料单位 = dtBD.Rows[iq]["INVUOM"].ToString();
                        // An empty quantity or a NULL delivery date makes these conversions throw,
                        // failing the whole submission with that message.
                        BD.采购数量 = Convert.ToDecimal(dtBD.Rows[iq]["Quantity"].ToString());
                        BD.交期 = Convert.ToDateTime(dtBD.Rows[iq]["DeliveryTime"]).ToString("yyyy-MM-dd HH:mm:ss.fff");
                        BD.备注 = dtBD.Rows[iq]["Remark"].ToString();

                        datass.formson_0022.Add(BD);
                    }
                    // The company ID comes from ICSOAEnum by work point; when several rows match,
                    // the first one is used. The same value fills both 公司 (company) and 招标公司
                    // (tendering company).
                    sqld = @"SELECT BidCode,BidName,StarTime,EndTime,b.ID ID,a.Remark FROM dbo.LANTAVIABidDoc a
                                LEFT JOIN ICSOAEnum b ON a.WorkPoint=b.WorkPoint
                                WHERE a.BidCode=@BidCode and a.WorkPoint=@WorkPoint";
                    DataTable dtdoc = SqlHelper.GetDataTableBySql(sqld, new SqlParameter[] { new SqlParameter("@BidCode", BidCode ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? "") });
                    LANTAVIABidDocOA.formmain_0021 formmain_0021 = new LANTAVIABidDocOA.formmain_0021();
                    formmain_0021.日期 = DateTime.Now.ToString("yyyy-MM-dd");
                    formmain_0021.公司 = dtdoc.Rows[0]["ID"].ToString();
                    formmain_0021.编号 = code;
                    formmain_0021.姓名 = user_id;
                    formmain_0021.部门 = user_departmentId;
                    formmain_0021.岗位 = user_postId;
                    formmain_0021.招标编号 = dtdoc.Rows[0]["BidCode"].ToString();
                    formmain_0021.标案名称 = dtdoc.Rows[0]["BidName"].ToString();
                    formmain_0021.招标公司 = dtdoc.Rows[0]["ID"].ToString();
                    formmain_0021.招标负责人 = user_id;
                    // Dates are sent as yyyy-MM-dd HH:mm:ss.fff text; a NULL StarTime or EndTime
                    // throws here.
                    formmain_0021.招标开始时间 = Convert.ToDateTime(dtdoc.Rows[0]["StarTime"]).ToString("yyyy-MM-dd HH:mm:ss.fff");
                    formmain_0021.招标结束时间 = Convert.ToDateTime(dtdoc.Rows[0]["EndTime"]).ToString("yyyy-MM-dd HH:mm:ss.fff");
                    formmain_0021.是否缴纳保证金 = "";
                    formmain_0021.保证金额 = "";
                    formmain_0021.备注说明 = dtdoc.Rows[0]["Remark"].ToString();
                    formmain_0021.附件 = ref1;

                    datass.formmain_0021 = formmain_0021;
                    //把datass拼进data大类，再把data拼进ic0021大类
                    data.data = datass;
                    ic0021.data = data;

                    // Newtonsoft serializes the nested objects using their property names,
                    // including the Chinese ones, as the JSON keys the OA template expects.
                    string json1 = JsonConvert.SerializeObject(ic0021);

                    string _webUrl1 = ConfigurationManager.ConnectionStrings["OAURL"].ConnectionString + "seeyon/rest/bpm/process/start?token=" + token;
                    string result0021 = HttpPost(_webUrl1, json1);
                    JObject j = (JObject)JsonConvert.DeserializeObject(result0021);
                    //OA返回的值 0为成功，1为失败
                    string Code = j["code"].ToString();
                    if (Code == "0")
                    {
                        // The status update matches BidCode alone, so headers with that code in
                        // other work points change too.
                        sqld = @"Update LANTAVIABidDoc set  BidStatus='OA审核中' Where BidCode=@BidCode";
                        SqlHelper.CmdExecuteNonQueryLi(sqld, new SqlParameter[] { new SqlParameter("@BidCode", BidCode ?? "") });
                    }
                    else
                    {
                        message = @"OA上传OA失败！";
                    }
                }
                else
                {
                    message = "获取Token失败";
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            return message;
        }

        /// <summary>
        /// Sends a GET and returns the body read as UTF-8 when the status is 200.
        /// HttpWebRequest.GetResponse already throws WebException for error statuses, so the else
        /// branch only sees other non-error codes.
        /// </summary>
        private static string httpGet(string url)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            WebHeaderCollection headers = new WebHeaderCollection();
            webRequest.UserAgent = null;
            webRequest.Headers = headers;
            webRequest.Method = "GET";
            HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
            int result = (int)webResponse.StatusCode;

            Console.WriteLine("返回码为 {0}", result);
            if (result == 200)
            {
                Stream responseStream = webResponse.GetResponseStream();
                StreamReader sr = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
                string resultStr = sr.ReadToEnd();
                sr.Close();
                responseStream.Close();
                return resultStr;
            }
            else
            {
                Console.WriteLine("未返回数据 {0}", result);
                throw new Exception("no data response");
            }
        }

        //上传附件需要通过此方法
        public static string UploadLog(string file, string fileippath)
        {
            string url = fileippath;

            // 1.建立连接
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
            req.AllowAutoRedirect = true;
            req.Method = "POST";

            // 2.设置http/https连接信息
            string boundaryLine = DateTime.Now.Ticks.ToString("X");

            // 3.设置http请求消息头
            req.ContentType = "multipart/form-data;charset=utf-8;boundary=" + boundaryLine;
            byte[] BOUNDARYBytes = Encoding.UTF8.GetBytes("\r\n--" + boundaryLine + "\r\n");
            byte[] ENDBOUNDARYBytes = Encoding.UTF8.GetBytes("\r\n--" + boundaryLine + "--\r\n");

            //4.设置http请求上传文件用的流
            int loc = file.LastIndexOf("\\");
            string filename = file.Substring(loc + 1);

            StringBuilder sb = new StringBuilder(string.Format("Content-Disposition:form-data;name=\"file\";filename=\"{0}\"\r\nContent-Type:application/octet-stream\r\n\r\n", filename));
            byte[] postHeaderBytes = Encoding.UTF8.GetBytes(sb.ToString());
            FileStream fStream = new FileStream(file, FileMode.Open, FileAccess.Read);
            byte[] bArr = new byte[fStream.Length];
            fStream.Read(bArr, 0, bArr.Length);
            fStream.Close();
            // 将文件上传写入http请求流中
            Stream stream = req.GetRequestStream();
            // Order matters: opening boundary, part headers, file bytes, then the closing boundary
            // with the trailing "--" that ends the multipart body.
            stream.Write(BOUNDARYBytes, 0, BOUNDARYBytes.Length);
            stream.Write(postHeaderBytes, 0, postHeaderBytes.Length);
            stream.Write(bArr, 0, bArr.Length);

            stream.Write(ENDBOUNDARYBytes, 0, ENDBOUNDARYBytes.Length);
            stream.Close();


            // 5.从服务器读取信息
            HttpWebResponse response = req.GetResponse() as HttpWebResponse;

            Stream s = response.GetResponseStream();
            StreamReader sRead = new StreamReader(s, Encoding.UTF8);

            string postContent = sRead.ReadToEnd();
            return postContent;
        }

        /// <summary>
        /// POSTs a JSON body and returns the reply text. ContentLength is the UTF-8 byte count, not
        /// the character count; each Chinese character takes 3 bytes, so using body.Length would
        /// cut the request short. A WebException, including one for an HTTP error status, is
        /// rethrown as a plain Exception carrying only its message.
        /// </summary>
        public static string HttpPost(string url, string body)
        {
            try
            {
                Encoding encoding = Encoding.UTF8;
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.Method = "POST";
                httpRequest.Accept = "application/json, text/javascript, */*";
                httpRequest.ContentType = "application/json; charset=utf-8";

                byte[] buffer = encoding.GetBytes(body);
                httpRequest.ContentLength = buffer.Length;
                httpRequest.GetRequestStream().Write(buffer, 0, buffer.Length);


                HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse();


                using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
                {


                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex) { throw new Exception(ex.Message); }
        }

        /// <summary>
        /// 导出文件生成的Guid
        /// </summary>
        private String GUID = Guid.NewGuid().ToString();
    }
}
