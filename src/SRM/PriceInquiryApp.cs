/*
 * Runs the request-for-quotation workflow. Buyers create purchasing requests and edit them,
 * publish them, and allocate their lines to buyers. Those lines are turned into RFQs with vendor
 * lists, vendors quote against them, and the chosen quotes are approved for pricing. Read methods
 * build SQL text, fill DataTables through Repository() or SqlHelper, and return grid pages sized
 * by a Pagination passed by ref. The Add...ByPN save methods open their own SqlConnection and
 * SqlTransaction, send their statements through one SqlCommand bound to it, and commit after the
 * last step or roll back and rethrow. A session-held DataTable keeps unsaved item rows that the
 * item-list readers append, and RFQ lines point back to their request through ADDITION2, which
 * several queries join on.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Text;
using AlviZo.Domain._03_Entity.SRM;
using System.Configuration;
using LANTAVIASoft.SendMail;
using AlviZo.Data.Extensions;
using AlviZo.Code;
using AlviZo.Repository;
using Newtonsoft.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// Inherits Repository() from RepositoryFactory&lt;ICSPO_PoMain&gt;, and the DataTable reads
    /// use it. Apart from one static session-backed property, the class holds no fields, so each
    /// method works only from its arguments, the current operator from OperatorProvider,
    /// configuration and the session table.
    /// </summary>
    public class PriceInquiryApp : RepositoryFactory<ICSPO_PoMain>
    {
        /// <summary>
        /// Holds the session's unsaved item rows. SessionTable returns the table under this fixed
        /// key on every access. AddinvtoTemp creates its columns on first use and adds rows,
        /// UpdateInvRow edits them, and ClearTempTab empties them. GetInvTabByPN,
        /// GetInvTabICSSORRFQRequestFrom and GetInvTable append these rows to what they read from
        /// the database.
        /// </summary>
        public static DataTable Invmes { get { return SessionTable.Get("PriceInquiryApp.Invmes"); } }
        /// <summary>
        /// 根据询价单号获取存货信息
        /// </summary>
        /// <param name="rfqno"></param>
        /// <returns></returns>
        public DataTable GetInvTabByPN(string rfqno)
        {
            // The Chinese aliases become the grid's column names. They must match the column names
            // AddinvtoTemp gives the session table, because the later Merge lines columns up by
            // name. RFQITEMREFERCODE is selected twice, once as the file path column and once as
            // HiddenFile, so the grid can show one copy and keep the raw value in the other. The
            // inventory join matches on both item code and work point.
            string str = @"select companycode as 公司代码,
                        COSTANALYSISTEMPLATE as 成本分析模板,
                        CREATEDATE as 创建日期,
                        CreateTime as 创建时间,
                        CREATEUSER as 创建用户,
                        HASCOSTDETAILS as 成本明细,
                        ISINCLUDETAX as 是否含税,
                        ITEMCLASSID as 物料分类代码,
                        a.itemcode as 物料代码,
                        a.itemname as 物料名称,
                        CASE a.ITEMTYPE WHEN 'Real' then '正式物料' else '临时物料' end as 物料类型,
                        a.invstd as 物料规格,
                        logdate as 更新日期,
                        logtime as 更新时间,
                        LOGUSER as 更新用户,
                        memo as 备注,
                        PRINCINGITEMCODE as 定价物料编码,
                        REFERPRICE as 参考价格,
                        CURRENCY as 币种,
                        REQUESTQUANTITY as 预计需求量,
                        RFQCODE as 询价单编码,
                        RFQITEMREFERCODE as 文件路径,
                        startdate as 有效期开始,
                        Requirements as 技术要求,
                        RFQITEMREFERCODE as HiddenFile,
                        unit as 单位,
                        a.ID,
                        b.workpoint,
                        a.InvDesc AS 物料描述,
                        a.ManuFacturer AS 制造商,
                        a.ManuFacturerInvCode AS 制造商编码,
                        a.YearQty AS 年用量,
                        a.ProjectInfo AS 项目信息,
                        a.MaterialGrade AS 物料等级,
                        a.CustomerSpecified AS 是否为客户指定,
                        a.TechnicalDirector AS 技术负责人,
                        a.Purchasing AS 采购负责人,
                        a.Status AS 状态,
                        a.Purchasing
                        from lantaviaSORRFQ2NORMALITEM a
                        left  join ICSINVENTORY b on b.invcode=a.itemcode and b.workpoint=a.workpoint
                        where RFQCODE='" + EscapeSql(rfqno) + @"' ";
            // Only the first result set is used. The query yields exactly one set, so Tables[0] is
            // always present; it is empty when the RFQ code has no lines.
            DataTable dataTable1 = Repository().FindDataSetBySql(str).Tables[0];
            // Clone copies the schema without rows. Each column's DataType is switched to string
            // here, while the copy is still empty, because ADO.NET refuses a type change once a
            // column holds data.
            DataTable dataTable2 = dataTable1.Clone();
            foreach (DataColumn column in dataTable2.Columns)
                column.DataType = typeof(string);
            // Each database row is copied into the all-string table through ToString, so DBNull
            // becomes an empty string and numbers and dates become their text form. That keeps
            // every column's type equal to the string-typed session table, which DataTable.Merge
            // requires; it throws on a column type mismatch.
            foreach (DataRow row1 in dataTable1.Rows)
            {
                DataRow row2 = dataTable2.NewRow();
                foreach (DataColumn column in dataTable2.Columns)
                    row2[column.ColumnName] = row1[column.ColumnName].ToString();
                dataTable2.Rows.Add(row2);
            }
            // Session rows are appended after the database rows only when any exist. With
            // preserveChanges false and no primary key on the copy, Merge simply adds them, and
            // columns the session table lacks (for example the manufacturer fields) stay empty in
            // those rows.
            if (Invmes.Rows.Count > 0)
                dataTable2.Merge(Invmes, false);
            return dataTable2;
        }

        /// <summary>
        /// 获取列表数据
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetGridJsonByPN(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            JObject jobj = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            // DISTINCT collapses the rows multiplied by joining lines, vendors, quotations and
            // quotation details. A missing quotation code shows a fixed not-yet-quoted text
            // instead of NULL. QUOSTATUS becomes WBJ when there is no quotation, YBJ when there is
            // a quotation whose detail status is empty, and otherwise the detail status itself.
            string sqlstr = @"	select distinct a.RFQCODE,a.RFQNAME,a.PURCHUGCODE,a.[STATUS] ,a.CREATEUSER,a.CREATEDATE,c.PURCHUGNAME,f.VenName cVenName,
                            case when  isnull(g.QUOTATIONCODE,'')='' then '暂未报价' else g.QUOTATIONCODE end QUOTATIONCODE,g.LOGTIME,a.WorkPoint,case when  isnull(g.QUOTATIONCODE,'')='' then 'WBJ' WHEN isnull(g.QUOTATIONCODE,'')<>'' AND isnull(h.QUOSTATUS,'')='' THEN 'YBJ'  else h.QUOSTATUS end QUOSTATUS
                            from dbo.ICSSORRFQ a 
                            left join ICSSORRFQ2NORMALITEM b on a.RFQCODE=b.RFQCODE and a.WorkPoint=b.WorkPoint
							left join dbo.ICSPURCHUG c on a.PURCHUGCODE=c.PURCHUGCODE 
							left join ICSSORRFQ2VENDOR d on a.RFQCODE=d.RFQCODE and a.workpoint=d.WorkPoint
                            LEFT JOIN dbo.LANTAVIAVendor f ON d.VENDORCODE=f.VenCode and a.workpoint=f.WorkPoint
							left join dbo.ICSSORRFQ2NORMALITEM e on a.RFQCODE=e.RFQCODE and b.ITEMCODE=e.ITEMCODE and a.workpoint=e.WorkPoint
							left join ICSSORQUOTATION g on a.RFQCODE=g.RFQCODE and a.workpoint=g.WorkPoint AND d.VENDORCODE=g.VENDORCODE
                            left join ICSSORQUODETAILNORMAL h on g.QUOTATIONCODE=h.QUOTATIONCODE and g.WorkPoint=h.WorkPoint
							--where a.STATUS='Publish'
                             where (ISNULL(a.STATUS,'')<>'New'OR ISNULL(a.STATUS,'')<>'Close')
                           ";

            // Each filter appends a clause and binds its value as a parameter. The JSON must carry
            // every key read below, even with an empty value: a missing key makes jobj[...] return
            // null, and the ToString call then throws NullReferenceException.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                //报价单编号
                if (!string.IsNullOrWhiteSpace(jobj["QUOTATIONCODE"].ToString()))
                {
                    // The LIKE pattern is assembled inside SQL from the bound value, so a value of
                    // 01 matches any quotation code containing 01, and the input needs no quoting.
                    sqlstr = sqlstr + " and g.QUOTATIONCODE like '%' + @QUOTATIONCODE + '%' ";
                    parameter.Add(new SqlParameter("@QUOTATIONCODE", jobj["QUOTATIONCODE"].ToString()));
                }
                //询价单编码
                if (!string.IsNullOrWhiteSpace(jobj["RFQCODE"].ToString()))
                {
                    sqlstr = sqlstr + " and a.RFQCODE like '%' + @RFQCODE + '%' ";
                    parameter.Add(new SqlParameter("@RFQCODE", jobj["RFQCODE"].ToString()));
                }
                //询价单名称
                if (!string.IsNullOrWhiteSpace(jobj["RFQName"].ToString()))
                {
                    sqlstr = sqlstr + " and a.RFQNAME like '%' + @RFQName + '%' ";
                    parameter.Add(new SqlParameter("@RFQName", jobj["RFQName"].ToString()));
                }
                //物料编码
                if (!string.IsNullOrWhiteSpace(jobj["ItemCode"].ToString()))
                {
                    sqlstr = sqlstr + " and e.ITEMCODE like '%' + @ItemCode + '%' ";
                    parameter.Add(new SqlParameter("@ItemCode", jobj["ItemCode"].ToString()));
                }
                //物料名称
                if (!string.IsNullOrWhiteSpace(jobj["ItemName"].ToString()))
                {
                    sqlstr = sqlstr + " and e.ITEMNAME like '%' + @ItemName + '%' ";
                    parameter.Add(new SqlParameter("@ItemName", jobj["ItemName"].ToString()));
                }
                //开始时间
                if (!string.IsNullOrWhiteSpace(jobj["BeginDate"].ToString()))
                {
                    // The date arrives as text and SQL Server converts it when comparing with
                    // CREATEDATE. BeginDate and EndDate together give an inclusive range.
                    sqlstr = sqlstr + " and a.CREATEDATE >=@BeginDate ";
                    parameter.Add(new SqlParameter("@BeginDate", jobj["BeginDate"].ToString()));
                }
                //结束时间
                if (!string.IsNullOrWhiteSpace(jobj["EndDate"].ToString()))
                {
                    sqlstr = sqlstr + " and a.CREATEDATE <=@EndDate";
                    parameter.Add(new SqlParameter("@EndDate", jobj["EndDate"].ToString()));
                }
                //未审核
                if (!string.IsNullOrWhiteSpace(jobj["StatusNew"].ToString()))
                {
                    // The three status filters are each equality tests joined with AND. Setting
                    // two of them to different values, for example New and Publish, returns no
                    // rows; they narrow the result and never widen it.
                    sqlstr = sqlstr + " and a.[STATUS] = @StatusNew ";
                    parameter.Add(new SqlParameter("@StatusNew", jobj["StatusNew"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jobj["StatusPublish"].ToString()))
                {
                    sqlstr = sqlstr + " and a.[STATUS] = @StatusPublish ";
                    parameter.Add(new SqlParameter("@StatusPublish", jobj["StatusPublish"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jobj["StatusClose"].ToString()))
                {
                    sqlstr = sqlstr + " and a.[STATUS] = @StatusClose ";
                    parameter.Add(new SqlParameter("@StatusClose", jobj["StatusClose"].ToString()));
                }

                //发布状态
                if (!string.IsNullOrWhiteSpace(jobj["ReleaseState"].ToString()))
                {
                    //未报价
                    if (jobj["ReleaseState"].ToString() == "0")
                    {
                        // ReleaseState 0 keeps only rows without a quotation code and 2 keeps only
                        // rows with one. Any other non-empty value adds no clause.
                        sqlstr += " and isnull(g.QUOTATIONCODE, '') = ''";
                    }
                    //已报价
                    else if (jobj["ReleaseState"].ToString() == "2")
                    {
                        sqlstr += " and isnull(g.QUOTATIONCODE, '') <> ''";
                    }
                }
            }
            // Users whose role code is not admin see only their own work points. Location, with a
            // trailing comma removed, is pasted straight into the IN list, so it must already be
            // in SQL list form.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                sqlstr += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            // Vendor users see only RFQs assigned to their vendor code. Contains("Vendor") already
            // matches a TempVendor role. A null VenCode binds as an empty string, and the pattern
            // then becomes '%%', which matches every non-null vendor code.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor") || OperatorProvider.Provider.GetCurrent().RoleEnCode == "TempVendor")
            {
                sqlstr += " and d.VENDORCODE like '%' + @VenCode + '%'";
                parameter.Add(new SqlParameter("@VenCode", OperatorProvider.Provider.GetCurrent().VenCode ?? ""));
            }

            // The provider pages the query using jqgridparam. It receives the pagination by ref so
            // that it can write values back into it.
            return Repository().FindTablePageBySql(sqlstr.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// 获供应商端据询价单号查询存货信息
        /// </summary>
        /// <param name="rfqno"></param>
        /// <returns></returns>
        public DataTable GetInvTabByPNForVendor(string rfqno)
        {
            // Uses the same column list as GetInvTabByPN plus Vendorsing. The result keeps the
            // database column types and does not include the session's unsaved rows.
            string sql = @"select companycode as 公司代码,
                        COSTANALYSISTEMPLATE as 成本分析模板,
                        CREATEDATE as 创建日期,
                        CreateTime as 创建时间,
                        CREATEUSER as 创建用户,
                        HASCOSTDETAILS as 成本明细,
                        ISINCLUDETAX as 是否含税,
                        ITEMCLASSID as 物料分类代码,
                        a.itemcode as 物料代码,
                        a.itemname as 物料名称,
                        CASE a.ITEMTYPE WHEN 'Real' then '正式物料' else '临时物料' end as 物料类型,
                        a.invstd as 物料规格,
                        logdate as 更新日期,
                        logtime as 更新时间,
                        LOGUSER as 更新用户,
                        memo as 备注,
                        PRINCINGITEMCODE as 定价物料编码,
                        REFERPRICE as 参考价格,
                        CURRENCY as 币种,
                        REQUESTQUANTITY as 预计需求量,
                        RFQCODE as 询价单编码,
                        RFQITEMREFERCODE as 文件路径,
                        startdate as 有效期开始,
                        Requirements as 技术要求,
                        RFQITEMREFERCODE as HiddenFile,
                        unit as 单位,
                        a.ID,
                        b.workpoint,
                        a.InvDesc AS 物料描述,
                        a.ManuFacturer AS 制造商,
                        a.ManuFacturerInvCode AS 制造商编码,
                        a.YearQty AS 年用量,
                        a.ProjectInfo AS 项目信息,
                        a.MaterialGrade AS 物料等级,
                        a.CustomerSpecified AS 是否为客户指定,
                        a.TechnicalDirector AS 技术负责人,
                        a.Purchasing AS 采购负责人,
                        a.Status AS 状态,
                        a.Purchasing,
                        a.Vendorsing
                        from lantaviaSORRFQ2NORMALITEM a
                        left  join ICSINVENTORY b on b.invcode=a.itemcode and b.workpoint=a.workpoint
                        where RFQCODE='" + rfqno + @"' ";
            //采购端只看到自己的行号
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Business"))
            {
                // The Purchasing column is matched with LIKE, so a user code matches any line
                // whose Purchasing text contains it; for example, code U1 also matches a line
                // assigned to U12.
                sql += @"  AND a.Purchasing LIKE '%" + OperatorProvider.Provider.GetCurrent().UserCode + "%'";
            }
            System.Data.DataTable dt = Repository().FindDataSetBySql(sql).Tables[0];
            return dt;
        }
        /// <summary>
        /// 按行号新增询价单信息
        /// </summary>
        /// <param name="details"></param>
        public void AddRFQByPN(ICSSORRFQ details)
        {
            // Saves an RFQ header with its lines as one transaction and adds inventory records for
            // manually entered items. Header and lines are upserted, so the same call serves both
            // create and edit.
            string str = string.Empty;
            try
            {
                // The lines arrive as a JSON array in arrayBidDocBD and are parsed before any
                // connection opens, so bad JSON fails without touching the database.
                List<ICSSORRFQ2NORMALITEM> items = JsonConvert.DeserializeObject<List<ICSSORRFQ2NORMALITEM>>(details.arrayBidDocBD);
                string connctionString = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                SqlConnection cnn = new SqlConnection(connctionString);
                cnn.Open();
                // The command is tied to both the connection and the transaction. Every
                // SqlCommandHelper call below receives this command, so all statements commit or
                // roll back together.
                SqlTransaction sqlTran = cnn.BeginTransaction();
                SqlCommand cmd = new SqlCommand();
                cmd.Transaction = sqlTran;
                cmd.Connection = cnn;
                try
                {
                    string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
                    string userName = OperatorProvider.Provider.GetCurrent().UserName;
                    // RFQstatus 2 marks a create request. It fails with an already-exists message
                    // if a header with this code and work point is found, before anything is
                    // written. Any other value goes straight to the upsert, which updates an
                    // existing header.
                    if (details.RFQstatus == "2")
                    {
                        str = "select * from ICSSORRFQ where RFQCODE ='" + EscapeSql(details.RFQCODE) + "' and WorkPoint='" + EscapeSql(details.WorkPoint) + "'";
                        DataTable dt = SqlCommandHelper.SQlReturnData(str, cmd);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            throw new Exception("询价单已存在！");
                        }
                    }
                    #region 询价单抬头
                    // Inserts the header with status New, or updates it. The update branch leaves
                    // status, createuser, poct and companycode as they were, so editing never
                    // reopens or re-owns an RFQ.
                    str = @"IF NOT EXISTS(SELECT * FROM dbo.ICSSORRFQ WHERE RFQCODE=@RFQCODE and WorkPoint=@workpoint)
                                BEGIN
                                INSERT INTO dbo.ICSSORRFQ( 
                                    begindate,COSTANALYSISTEMPLATE,costtype,createdate,createtime,
                                    createuser,ISUNIFYANALYSISTEMPLATE,logdate,logtime,loguser,
                                    poct,rfqname,status,
                                    workpoint,companycode,rfqcode,memo,HASCOSTDETAILS,FileName
                                    )
                            VALUES (@begindate,@COSTANALYSISTEMPLATE,@costtype,getdate(),getdate() ,
                                    @createuser,@ISUNIFYANALYSISTEMPLATE,getdate(),getdate(),@loguser,
                                    @poct,@rfqname,@status,
                                    @workpoint,@companycode,@rfqcode,@memo,@HASCOSTDETAILS,@FileName)
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.ICSSORRFQ SET
                                    begindate=@begindate ,
                                    COSTANALYSISTEMPLATE=@COSTANALYSISTEMPLATE ,
                                    costtype=@costtype, 
                                    ISUNIFYANALYSISTEMPLATE=@ISUNIFYANALYSISTEMPLATE , 
                                    logdate=getdate() , 
                                    logtime=getdate() ,
                                    loguser=@loguser, 
                                    rfqname=@rfqname ,
                                    memo=@memo, 
                                    HASCOSTDETAILS=@HASCOSTDETAILS,
                                    FileName=@FileName
                                    WHERE RFQCODE=@RFQCODE AND WorkPoint=@workpoint
                                    
                                END";
                    // companycode is filled from WorkPoint. createuser and loguser both get the
                    // user name rather than the user code.
                    SqlParameter[] sqlParams = new SqlParameter[]
                            {
                            new SqlParameter("@begindate",details.BEGINDATE),
                            new SqlParameter("@COSTANALYSISTEMPLATE",details.COSTANALYSISTEMPLATE),
                            new SqlParameter("@costtype",details.COSTTYPE),
                            new SqlParameter("@createuser",userName),

                            new SqlParameter("@ISUNIFYANALYSISTEMPLATE",details.ISUNIFYANALYSISTEMPLATE),
                            new SqlParameter("@loguser",userName),
                            new SqlParameter("@poct",details.POCT),
                            new SqlParameter("@rfqname",details.RFQNAME),
                            new SqlParameter("@status","New"),
                            new SqlParameter("@workpoint",details.WorkPoint),
                            new SqlParameter("@companycode",details.WorkPoint),
                            new SqlParameter("@rfqcode",details.RFQCODE),
                            new SqlParameter("@memo",details.MEMO),
                            new SqlParameter("@HASCOSTDETAILS",details.HASCOSTDETAILS),
                            new SqlParameter("@FileName",details.FileName),
                            };
                    SqlCommandHelper.CmdExecuteNonQuery(str, sqlParams, cmd);
                    #endregion
                    #region 询价单行号
                    // Each line is looked up by its ID together with the line's own WorkPoint. An
                    // insert writes NewID() instead of item.ID, so a new line gets a fresh server
                    // ID and the client ID only decides which branch runs. The update branch
                    // changes only memo, requirements, quantity, cost flag, file path and log
                    // fields, and it clears Status to NULL. Convert.ToDecimal turns a null price
                    // or quantity into 0.
                    foreach (var item in items)
                    {
                        str = @"IF NOT EXISTS(SELECT * FROM dbo.ICSSORRFQ2NORMALITEM WHERE ID='" + EscapeSql(item.ID) + "' and WorkPoint='" + EscapeSql(item.WorkPoint) + @"')
                                BEGIN
                                INSERT INTO dbo.ICSSORRFQ2NORMALITEM( 
                                COMPANYCODE,COSTANALYSISTEMPLATE,CREATEDATE,CREATETIME,CREATEUSER,
                                HASCOSTDETAILS,ISINCLUDETAX,ITEMCLASSID,ITEMCODE,ITEMNAME,
                                ITEMTYPE,LOGDATE,LOGTIME,LOGUSER,MEMO,
                                PRINCINGITEMCODE,REFERPRICE,CURRENCY,REQUESTQUANTITY,RFQCODE,
                                RFQITEMREFERCODE,UNIT,ID,workpoint,
                                Requirements,InvStd,InvDesc,ManuFacturer,ManuFacturerInvCode,YearQty,ProjectInfo
                                ,MaterialGrade,CustomerSpecified,TechnicalDirector)
                                VALUES  ( 
                                '" + EscapeSql(details.WorkPoint) + "','" + EscapeSql(item.COSTANALYSISTEMPLATE) + @"',getdate(),getdate(),'" + userName + @"',
                                '" + EscapeSql(item.HASCOSTDETAILS) + @"','" + EscapeSql(item.ISINCLUDETAX) + "','" + EscapeSql(item.ITEMCLASSID) + "','" + EscapeSql(item.ITEMCODE) + "','" + EscapeSql(item.ITEMNAME) + @"',
                                '" + EscapeSql(item.ITEMTYPE) + @"',getdate(),getdate(),'" + userName + "','" + EscapeSql(item.MEMO) + @"',
                                '" + EscapeSql(item.PRINCINGITEMCODE) + "', " + Convert.ToDecimal(item.REFERPRICE).ToString() + ",'" + EscapeSql(item.CURRENCY) + @"'," + Convert.ToDecimal(item.REQUESTQUANTITY).ToString() + @",'" + EscapeSql(details.RFQCODE) + "','" + EscapeSql(item.RFQITEMREFERCODE) + @"','" + EscapeSql(item.UNIT) + @"',NewID(),'" + EscapeSql(details.WorkPoint) + @"','" + EscapeSql(item.Requirements) + "','" + EscapeSql(item.InvStd) + "','" + EscapeSql(item.InvDesc) + "','" + EscapeSql(item.ManuFacturer) + "', '" + EscapeSql(item.ManuFacturerInvCode) + "', '" + item.YearQty.ToString() + "', '" + EscapeSql(item.ProjectInfo) + "', '" + EscapeSql(item.MaterialGrade) + "', '" + EscapeSql(item.CustomerSpecified) + @"','" + EscapeSql(item.TechnicalDirector) + @"'
                                )
                                END 
                                ELSE
                                BEGIN
                                	UPDATE dbo.ICSSORRFQ2NORMALITEM SET
                                    MEMO='" + EscapeSql(item.MEMO) + @"' ,
                                    Requirements='" + EscapeSql(item.Requirements) + @"' ,
                                    REQUESTQUANTITY=" + Convert.ToDecimal(item.REQUESTQUANTITY).ToString() + @", 
                                    HASCOSTDETAILS='" + EscapeSql(item.HASCOSTDETAILS) + @"' , 
                                    RFQITEMREFERCODE='" + EscapeSql(item.RFQITEMREFERCODE) + @"' , 
                                    LOGDATE=getdate() ,
                                    LOGTIME=getdate(), 
                                    LOGUSER='" + userName + @"',
                                    Status=NULL
                                    WHERE ID='" + EscapeSql(item.ID) + "' AND WorkPoint='" + EscapeSql(item.WorkPoint) + @"'
                                END
                              ";
                        SqlCommandHelper.CmdExecuteNonQuery(str, cmd);
                    }
                    #endregion
                    // A second pass adds an inventory record for each line whose Source is the
                    // manual-entry marker. It uses the line's client ID and fixed type, class and
                    // import/export values. Because it runs in the same transaction, any failing
                    // insert here also undoes the header and lines.
                    foreach (var item in items)
                    {
                        if (item.Source == "手工")
                        {
                            str = @"INSERT INTO dbo.ICSINVENTORY
                                ( 
                                    ID
                                  ,INVCODE
                                  ,INVNAME
                                  ,INVUOM
                                  ,INVSTD
									  ,INVTYPE
									  ,INVCLASS
									  ,INVEXPORTIMPORT
									  ,MUSER
									  ,MUSERName
									  ,MTIME
									  ,WorkPoint
                                )
                                 VALUES  ( 
                                    @ID
                                  ,@INVCODE
                                  ,@INVNAME
                                  ,@INVUOM
                                  ,@INVSTD
									  ,@INVTYPE
									  ,@INVCLASS
									  ,@INVEXPORTIMPORT
									  ,@MUSER
									  ,@MUSERName
									  ,Getdate()
									  ,@WorkPoint
                                    )
                               ";
                            SqlParameter[] sqlInvParams = new SqlParameter[]
                            {
                            new SqlParameter("@ID",item.ID),
                            new SqlParameter("@INVCODE",item.ITEMCODE),
                            new SqlParameter("@INVNAME",item.ITEMNAME),
                            new SqlParameter("@INVUOM",item.UNIT),
                            new SqlParameter("@INVSTD",item.InvStd),
                            new SqlParameter("@INVTYPE","生产类型"),
                            new SqlParameter("@INVCLASS","生产类型"),
                            new SqlParameter("@INVEXPORTIMPORT","生产类型"),
	                        new SqlParameter("@WorkPoint",details.WorkPoint),
	                        new SqlParameter("@MUSER",userCode),
	                        new SqlParameter("@MUSERName",userName),
                            };
                            SqlCommandHelper.CmdExecuteNonQuery(str, sqlInvParams, cmd);
                        }
                    }
                    // Commit is reached only after the header, every line and every inventory
                    // insert have succeeded.
                    cmd.Transaction.Commit();

                }
                catch (Exception ex)
                {
                    // The transaction is rolled back first. A new Exception then carries only the
                    // message, and the outer catch wraps it once more, so callers get the text but
                    // not the original exception type or stack.
                    cmd.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // The connection is closed and disposed whether the save committed or failed.
                    if (cnn.State == System.Data.ConnectionState.Open)
                    {
                        cnn.Close();
                    }
                    cnn.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// 按行号新增询价单信息（采购端）
        /// </summary>
        /// <param name="details"></param>
        public void AddRFQByPNPurchasing(ICSSORRFQ details)
        {
            string str = string.Empty;
            // The connection is opened before the try block, so a failure to connect propagates
            // directly and no rollback is attempted.
            string connctionString = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
            SqlConnection cnn = new SqlConnection(connctionString);
            cnn.Open();
            SqlTransaction sqlTran = cnn.BeginTransaction();
            SqlCommand cmd = new SqlCommand();
            cmd.Transaction = sqlTran;
            cmd.Connection = cnn;
            List<string> emailsArry = new List<string>();
            try
            {
                // The lines here are purchasing-request lines, parsed from the same arrayBidDocBD
                // property used by the RFQ save methods.
                List<ICSSORRFQRequestFrom2NORMALITEM> items = JsonConvert.DeserializeObject<List<ICSSORRFQRequestFrom2NORMALITEM>>(details.arrayBidDocBD);
                #region 分发询价单行号供应商允部
                // Lines are grouped by assigned buyer code. For example, lines L1 and L2 for U1
                // plus L3 for U2 give two groups. Lines with a null buyer form their own group.
                var selectgroup = items.GroupBy(item => item.Purchasing);
                string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
                string userName = OperatorProvider.Provider.GetCurrent().UserName;
                foreach (var select in selectgroup)
                {
                    #region MyRegion
                    try
                    {
                        #region 询价单抬头
                        // The request header is updated to Allocated once per group with identical
                        // values. Only UPDATE is issued, so a missing header is not created and no
                        // error is raised when no row matches.
                        str = @"UPDATE dbo.ICSSORRFQRequestFrom SET
                                    begindate=@begindate ,
                                    COSTANALYSISTEMPLATE=@COSTANALYSISTEMPLATE ,
                                    costtype=@costtype, 
                                    ISUNIFYANALYSISTEMPLATE=@ISUNIFYANALYSISTEMPLATE , 
                                    STATUS=@status,
                                    logdate=getdate() , 
                                    logtime=getdate() ,
                                    loguser=@loguser, 
                                    rfqname=@rfqname ,
                                    memo=@memo, 
                                    HASCOSTDETAILS=@HASCOSTDETAILS,
                                    FileName=@FileName
                                    WHERE RFQCODE=@RFQCODE AND WorkPoint=@workpoint
                               ";
                        SqlParameter[] sqlParams = new SqlParameter[]
                                {
                            new SqlParameter("@begindate",details.BEGINDATE),
                            new SqlParameter("@COSTANALYSISTEMPLATE",details.COSTANALYSISTEMPLATE),
                            new SqlParameter("@costtype",details.COSTTYPE),
                            new SqlParameter("@createuser",userName),
                            new SqlParameter("@ISUNIFYANALYSISTEMPLATE",details.ISUNIFYANALYSISTEMPLATE),
                            new SqlParameter("@loguser",userName),
                            new SqlParameter("@poct",details.POCT),
                            new SqlParameter("@purchugcode",details.PURCHUGCODE),
                            new SqlParameter("@rfqname",details.RFQNAME),
                            new SqlParameter("@status","Allocated"),
                            new SqlParameter("@PURTeam",details.PURTeam),
                            new SqlParameter("@workpoint",details.WorkPoint),
                            new SqlParameter("@companycode",details.WorkPoint),
                            new SqlParameter("@rfqcode",details.RFQCODE),
                            new SqlParameter("@memo",details.MEMO),
                            new SqlParameter("@HASCOSTDETAILS",details.HASCOSTDETAILS),
                            new SqlParameter("@FileName",details.FileName),
                                };
                        SqlCommandHelper.CmdExecuteNonQuery(str, sqlParams, cmd);
                        #endregion
                        #region 询价单行号
                        Dictionary<string, string> dic = new Dictionary<string, string>();
                        // The list is cleared for each group and collects buyer codes, not
                        // addresses. Every line in a group shares one Purchasing value, so after
                        // Distinct it holds exactly one code.
                        emailsArry.Clear();
                        foreach (var item in select)
                        {
                            emailsArry.Add(item.Purchasing);
                            // Each line gets its buyer written to Purchasing, and its Status is
                            // reset to NULL. The line is found by ID and the line's own WorkPoint.
                            str = @"
	UPDATE dbo.ICSSORRFQRequestFrom2NORMALITEM SET
                                    MEMO='" + EscapeSql(item.MEMO) + @"' ,
                                    Requirements='" + EscapeSql(item.Requirements) + @"' ,
                                    REQUESTQUANTITY=" + Convert.ToDecimal(item.REQUESTQUANTITY).ToString() + @", 
                                    HASCOSTDETAILS='" + EscapeSql(item.HASCOSTDETAILS) + @"' , 
                                    RFQITEMREFERCODE='" + EscapeSql(item.RFQITEMREFERCODE) + @"' , 
                                    LOGDATE=getdate() ,
                                    LOGTIME=getdate(), 
                                    LOGUSER='" + EscapeSql(userName) + @"',
                                    Status=NULL,
                                    Purchasing='" + EscapeSql(item.Purchasing) + @"'
                                    WHERE ID='" + EscapeSql(item.ID) + "' AND WorkPoint='" + EscapeSql(item.WorkPoint) + @"'
                         ";
                            SqlCommandHelper.CmdExecuteNonQuery(str, cmd);
                        }
                        emailsArry = emailsArry.Distinct().ToList();
                        // SendEmail runs before Commit and uses its own database access. If a
                        // later group throws and the transaction rolls back, mail for earlier
                        // groups has already been handed to the mailer.
                        foreach (var email in emailsArry)
                        {
                            SendEmail(details.RFQCODE, email, details.WorkPoint);
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // Errors are rewrapped here and then reach the outer catch, which rolls
                        // back the whole allocation.
                        throw new Exception(ex.Message);
                    }

                    #endregion
                }

                #endregion
                cmd.Transaction.Commit();

            }
            catch (Exception ex)
            {
                cmd.Transaction.Rollback();
                throw new Exception(ex.Message);
            }
            finally
            {
                if (cnn.State == System.Data.ConnectionState.Open)
                {
                    cnn.Close();
                }
                cnn.Dispose();
            }
        }
        /// <summary>
        /// 询价单分发发送 邮件到供应商
        /// </summary>
        /// <param name="RFQCODE"></param>
        /// <param name="UserCode"></param>
        /// <param name="WorkPoint"></param>
        public void SendEmail(string RFQCODE, string UserCode, string WorkPoint)
        {
            // Every mail setting is read from the connectionStrings section. Mail goes out only
            // when MailOpen is exactly the text true; otherwise the method returns without doing
            // anything.
            string Port = ConfigurationManager.ConnectionStrings["MailOpen"].ConnectionString;

            if (Port == "true")
            {
                string SendHost = ConfigurationManager.ConnectionStrings["SendHost"].ConnectionString;
                string CusterJC = ConfigurationManager.ConnectionStrings["CusterJC"].ConnectionString;
                string CusterQC = ConfigurationManager.ConnectionStrings["CusterQC"].ConnectionString;
                string port = ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString;
                // An empty SendPort falls back to port 25. A non-numeric SendPort makes
                // Convert.ToInt32 throw FormatException.
                int SendPorts = 25;
                if (!string.IsNullOrEmpty(port))
                    SendPorts = Convert.ToInt32(ConfigurationManager.ConnectionStrings["SendPort"].ConnectionString);
                string SendDisplayName = ConfigurationManager.ConnectionStrings["SendDisplayName"].ConnectionString;
                string SendAddress = ConfigurationManager.ConnectionStrings["SendAddress"].ConnectionString;
                string SendPassword = ConfigurationManager.ConnectionStrings["SendPassword"].ConnectionString;
                // The configured comment text is fetched once and added to every body.
                string comm = SqlHelper.GetItemsDetailsbySendMail("POSendMailComment");
                string VendorName = UserCode;
                // UserCode is treated as a user account and looked up with the work point.
                // GetVendorEmail returns addresses ending in a comma; that final comma is trimmed,
                // and the rest is split on semicolons. With rows a and b the result is a,b, which
                // stays one entry because the split finds no semicolon.
                string mails = GetVendorEmail(VendorName, WorkPoint).TrimEnd(',');
                string[] Mail = mails.Split(';');
                // No stored address means no mail. The same check is repeated inside the loop.
                if (!string.IsNullOrEmpty(mails))
                {
                    foreach (var emails in Mail)
                    {
                        string ToEMail = "";
                        // Subject and body are rebuilt for each recipient as plain text, since
                        // IsBodyHtml is false. The long runs of spaces push the closing lines to
                        // the right when the body is shown as plain text.
                        string subject = "有来自" + CusterJC + "SRM平台新发布的采购订单信息";
                        bool IsBodyHtml = false;
                        // GetDateTimeFormats('D') yields the current culture's long date patterns,
                        // and the first one is used.
                        string da = DateTime.Now.GetDateTimeFormats('D')[0].ToString();   //按照dddd, dd MMMM yyyy格式输出长日期
                        string textbody = VendorName + "：";
                        textbody += Environment.NewLine;
                        textbody += "                               您好！有来自" + CusterJC + "SRM新发布的技术需求单：" + RFQCODE + " ，请在24小时内确认订单，可登陆" + CusterJC + "SRM系统查看相关信息！";
                        textbody += Environment.NewLine;
                        textbody += comm;
                        textbody += Environment.NewLine;
                        textbody += "                                                                                                                                           顺颂商祺！";
                        textbody += Environment.NewLine;
                        textbody += "                                                                                                                                           " + CusterQC;
                        textbody += Environment.NewLine;
                        textbody += "                                                                                                                                           " + da;
                        if (!string.IsNullOrEmpty(mails))
                        {
                            string connctionString = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                            // The mail library receives the database connection string along with
                            // the SMTP settings. Each split entry is the main recipient and the
                            // second address argument is empty.
                            LANTAVIASoft.SendMail.LANTAVIASendMail.SendEmail(connctionString, SendHost, SendPorts, SendDisplayName, SendAddress, SendPassword, emails.ToString(), ToEMail, subject, IsBodyHtml, textbody);
                        }
                    }
                }

            }


        }
        /// <summary>
        /// 根据供应商编码获取邮箱
        /// </summary>
        /// <param name="VenCode"></param>
        /// <returns></returns>
        public string GetVendorEmail(string VenCode, string WorkPoint)
        {
            // Looks up the email of the user with this account at this work point. Null arguments
            // bind as empty strings.
            string sql = @" SELECT F_Email FROM dbo.Sys_SRM_User WHERE F_Account=@VenCode and F_Location=@WorkPoint  ";
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@VenCode", VenCode ?? ""),
                new SqlParameter("@WorkPoint", WorkPoint ?? "")
            };
            DataTable dataTable = SqlHelper.GetDataTableBySql(sql, parameters);
            string mails = string.Empty;
            // Each address is followed by a comma, so one row a yields "a," and no rows yield an
            // empty string. A NULL email adds only a comma.
            foreach (DataRow da in dataTable.Rows)
            {
                mails += da["F_Email"].ToString() + ",";
            }
            return mails;
        }
        /// <summary>
        /// 按行号新增询价单信息（询价端端）
        /// </summary>
        /// <param name="details"></param>
        public void AddRFQByPNVendorsing(ICSSORRFQ details)
        {
            // Builds a new RFQ from request lines. It generates a fresh RFQ code, upserts the
            // header and its lines, and attaches the vendor list to it, all in one transaction.
            string str = string.Empty;
            try
            {
                List<ICSSORRFQ2NORMALITEM> items = JsonConvert.DeserializeObject<List<ICSSORRFQ2NORMALITEM>>(details.arrayBidDocBD);
                // The vendor list comes from a second JSON array, arrayBidDocGYS, that sits beside
                // the lines.
                List<ICSSORRFQ2VENDOR> ICSSORRFQ2VENDORs = JsonConvert.DeserializeObject<List<ICSSORRFQ2VENDOR>>(details.arrayBidDocGYS);

                string connctionString = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                SqlConnection cnn = new SqlConnection(connctionString);
                cnn.Open();
                SqlTransaction sqlTran = cnn.BeginTransaction();
                SqlCommand cmd = new SqlCommand();
                cmd.Transaction = sqlTran;
                cmd.Connection = cnn;
                try
                {
                    string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
                    string userName = OperatorProvider.Provider.GetCurrent().UserName;
                    // A new code is drawn from the serial procedure on every call, through
                    // Repository() and not through cmd. The header and line statements below use
                    // this code instead of details.RFQCODE, so they normally take the insert
                    // branch.
                    string FPRFQCODE = GetRFQCODEICSSORRFQRequestFrom(details.WorkPoint);
                    #region 询价单抬头
                    // Unlike AddRFQByPN, this upsert also writes purchugcode and purteam, and the
                    // update branch changes them too.
                    str = @"IF NOT EXISTS(SELECT * FROM dbo.ICSSORRFQ WHERE RFQCODE=@RFQCODE and WorkPoint=@workpoint)
                                BEGIN
                                INSERT INTO dbo.ICSSORRFQ( 
                                    begindate,COSTANALYSISTEMPLATE,costtype,createdate,createtime,
                                    createuser,ISUNIFYANALYSISTEMPLATE,logdate,logtime,loguser,
                                    poct,purchugcode,rfqname,status,purteam,
                                    workpoint,companycode,rfqcode,memo,HASCOSTDETAILS,FileName
                                    )
                            VALUES (@begindate,@COSTANALYSISTEMPLATE,@costtype,getdate(),getdate() ,
                                    @createuser,@ISUNIFYANALYSISTEMPLATE,getdate(),getdate(),@loguser,
                                    @poct,@purchugcode,@rfqname,@status,@purteam,
                                    @workpoint,@companycode,@rfqcode,@memo,@HASCOSTDETAILS,@FileName)
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.ICSSORRFQ SET
                                    begindate=@begindate ,
                                    COSTANALYSISTEMPLATE=@COSTANALYSISTEMPLATE ,
                                    costtype=@costtype, 
                                    ISUNIFYANALYSISTEMPLATE=@ISUNIFYANALYSISTEMPLATE , 
                                    logdate=getdate() , 
                                    logtime=getdate() ,
                                    loguser=@loguser, 
                                    purchugcode=@purchugcode , 
                                    rfqname=@rfqname ,
                                    purteam=@purteam,
                                    memo=@memo, 
                                    HASCOSTDETAILS=@HASCOSTDETAILS,
                                    FileName=@FileName
                                    WHERE RFQCODE=@RFQCODE AND WorkPoint=@workpoint
                                    
                                END";
                    // The RFQ name is a fixed prefix plus the generated code, so it is not taken
                    // from details.RFQNAME.
                    SqlParameter[] sqlParams = new SqlParameter[]
                            {
                            new SqlParameter("@begindate",details.BEGINDATE),
                            new SqlParameter("@COSTANALYSISTEMPLATE",details.COSTANALYSISTEMPLATE),
                            new SqlParameter("@costtype",details.COSTTYPE),
                            new SqlParameter("@createuser",userName),
                            new SqlParameter("@ISUNIFYANALYSISTEMPLATE",details.ISUNIFYANALYSISTEMPLATE),
                            new SqlParameter("@loguser",userName),
                            new SqlParameter("@poct",details.POCT),
                            new SqlParameter("@purchugcode",details.PURCHUGCODE),
                            new SqlParameter("@rfqname","询价单"+ FPRFQCODE),
                            new SqlParameter("@status","New"),
                            new SqlParameter("@PURTeam",details.PURTeam),
                            new SqlParameter("@workpoint",details.WorkPoint),
                            new SqlParameter("@companycode",details.WorkPoint),
                            new SqlParameter("@rfqcode",FPRFQCODE),
                            new SqlParameter("@memo",details.MEMO),
                            new SqlParameter("@HASCOSTDETAILS",details.HASCOSTDETAILS),
                            new SqlParameter("@FileName",details.FileName),
                            };
                    SqlCommandHelper.CmdExecuteNonQuery(str, sqlParams, cmd);
                    #endregion
                    #region 询价单行号
                    // Each line is stored under the new RFQ code, with ADDITION2 set to the
                    // request code it came from. GetSubGridJsonICSSORRFQRequestFrom,
                    // GetInvTabICSSORRFQRequestFrom and GetPriceInquiryItem join on ADDITION2 to
                    // find it again. Vendorsing must not be null, because TrimEnd is called on it
                    // and the NullReferenceException would roll the save back.
                    foreach (var item in items)
                    {
                        str = @"IF NOT EXISTS(SELECT * FROM dbo.ICSSORRFQ2NORMALITEM WHERE ID='" + EscapeSql(item.ID) + "' and WorkPoint='" + EscapeSql(item.WorkPoint) + @"')
                                BEGIN
                                INSERT INTO dbo.ICSSORRFQ2NORMALITEM( 
                                COMPANYCODE,COSTANALYSISTEMPLATE,CREATEDATE,CREATETIME,CREATEUSER,
                                HASCOSTDETAILS,ISINCLUDETAX,ITEMCLASSID,ITEMCODE,ITEMNAME,
                                ITEMTYPE,LOGDATE,LOGTIME,LOGUSER,MEMO,
                                PRINCINGITEMCODE,REFERPRICE,CURRENCY,REQUESTQUANTITY,RFQCODE,
                                RFQITEMREFERCODE,UNIT,ID,workpoint,
                                Requirements,InvStd,InvDesc,ManuFacturer,ManuFacturerInvCode,YearQty,ProjectInfo
                                ,MaterialGrade,CustomerSpecified,TechnicalDirector,Vendorsing,ADDITION2,EATTRIBUTE18)
                                VALUES  ( 
                                '" + EscapeSql(details.WorkPoint) + "','" + EscapeSql(item.COSTANALYSISTEMPLATE) + @"',getdate(),getdate(),'" + EscapeSql(userName) + @"',
                                '" + EscapeSql(item.HASCOSTDETAILS) + @"','" + EscapeSql(item.ISINCLUDETAX) + "','" + EscapeSql(item.ITEMCLASSID) + "','" + EscapeSql(item.ITEMCODE) + "','" + EscapeSql(item.ITEMNAME) + @"',
                                '" + EscapeSql(item.ITEMTYPE) + @"',getdate(),getdate(),'" + EscapeSql(userName) + "','" + EscapeSql(item.MEMO) + @"',
                                '" + EscapeSql(item.PRINCINGITEMCODE) + "', " + Convert.ToDecimal(item.REFERPRICE).ToString() + ",'" + EscapeSql(item.CURRENCY) + @"'," + Convert.ToDecimal(item.REQUESTQUANTITY).ToString() + @",'" + FPRFQCODE + "','" + EscapeSql(item.RFQITEMREFERCODE) + @"','" + EscapeSql(item.UNIT) + @"',NewID(),'" + EscapeSql(details.WorkPoint) + "','" + EscapeSql(item.Requirements) + "','" + EscapeSql(item.InvStd) + "','" + EscapeSql(item.InvDesc) + "','" + EscapeSql(item.ManuFacturer) + "', '" + EscapeSql(item.ManuFacturerInvCode) + "', '" + item.YearQty.ToString() + "', '" + EscapeSql(item.ProjectInfo) + "', '" + EscapeSql(item.MaterialGrade) + "', '" + EscapeSql(item.CustomerSpecified) + @"','" + EscapeSql(item.TechnicalDirector) + @"','" + EscapeSql(item.Vendorsing.TrimEnd(',')) + @"','" + EscapeSql(item.RFQCODE) + @"','" + EscapeSql(item.EATTRIBUTE18) + @"'
                                )
                                END 
                                ELSE
                                BEGIN
                                	UPDATE dbo.ICSSORRFQ2NORMALITEM SET
                                    MEMO='" + EscapeSql(item.MEMO) + @"' ,
                                    Requirements='" + EscapeSql(item.Requirements) + @"' ,
                                    REQUESTQUANTITY=" + Convert.ToDecimal(item.REQUESTQUANTITY).ToString() + @", 
                                    HASCOSTDETAILS='" + EscapeSql(item.HASCOSTDETAILS) + @"' , 
                                    RFQITEMREFERCODE='" + EscapeSql(item.RFQITEMREFERCODE) + @"' , 
                                    LOGDATE=getdate() ,
                                    LOGTIME=getdate(), 
                                    LOGUSER='" + EscapeSql(userName) + @"',
                                    Vendorsing='" + EscapeSql(item.Vendorsing.TrimEnd(',')) + @"'
                                    WHERE ID='" + EscapeSql(item.ID) + "' AND WorkPoint='" + EscapeSql(item.WorkPoint) + @"'
                                END
                              ";
                        SqlCommandHelper.CmdExecuteNonQuery(str, cmd);
                        #region 询价单供应商行号
                        // The vendor loop sits inside the line loop, so the whole vendor list is
                        // written once per line, keyed by vendor row ID and WorkPoint. With three
                        // lines and two new vendors, two inserts run on the first pass and four
                        // updates follow. The updates touch only the payment condition, the
                        // show-price flag and the log fields.
                        foreach (var item1 in ICSSORRFQ2VENDORs)
                        {
                            str = @"IF NOT EXISTS(SELECT * FROM dbo.ICSSORRFQ2VENDOR WHERE ID='" + EscapeSql(item1.ID) + "' and WorkPoint='" + EscapeSql(item1.WorkPoint) + @"')
                                BEGIN
                                INSERT INTO dbo.ICSSORRFQ2VENDOR
                                (COMPANYCODE,CREATEDATE,CREATETIME,CREATEUSER,CURRENCY,
                                ISCLOSED,ISSHOWPRICE,LOCATIONCODE,LOGDATE,LOGTIME,
                                LOGUSER,PAYMENTCONDITION,PRINCINGVENDORCODE,RFQCODE,TAXRATE
                                ,VENDORCODE,VENDORTYPE,ADDITION1,ID,workpoint,addition2)
                                 VALUES 
                                ('" + EscapeSql(details.WorkPoint) + @"',getdate(),getdate(),'" + EscapeSql(userName) + @"','" + EscapeSql(item1.CURRENCY) + "',"
                               + "'" + EscapeSql(item1.ISCLOSED) + "','" + EscapeSql(item1.ISSHOWPRICE) + "','" + EscapeSql(item1.LOCATIONCODE) + @"',getdate(),getdate(),"
                                + "'" + EscapeSql(userName) + "','" + EscapeSql(item1.PAYMENTCONDITION) + "','" + EscapeSql(item1.PRINCINGVENDORCODE) + "','" + FPRFQCODE + "','" + EscapeSql(item1.TAXRATE) + @"'
                                ,'" + EscapeSql(item1.VENDORCODE) + "','" + EscapeSql(item1.VENDORTYPE) + "','" + EscapeSql(item1.ADDITION1) + "','" + EscapeSql(item1.ID) + "','" + EscapeSql(details.WorkPoint) + "','" + EscapeSql(details.ADDITION2) + @"')
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.ICSSORRFQ2VENDOR SET
                                    PAYMENTCONDITION='" + EscapeSql(item1.PAYMENTCONDITION) + @"' ,
                                    ISSHOWPRICE='" + EscapeSql(item1.ISSHOWPRICE) + @"',
                                    LOGDATE=getdate() ,
                                    LOGTIME=getdate(), 
                                    LOGUSER='" + EscapeSql(userName) + @"'
                                    WHERE ID='" + EscapeSql(item1.ID) + "' AND WorkPoint='" + EscapeSql(item1.WorkPoint) + @"'
                                END
                                ";
                            SqlCommandHelper.CmdExecuteNonQuery(str, cmd);
                        }
                        #endregion
                    }
                    if (details.isUpdate)
                    {
                        str = "Update  ICSSORRFQRequest set Status='UpgradeOrder' where RFQCODE in ('" + details.RFQCODE + "')";
                    }
                    #endregion
                    // Commit happens after every line and vendor statement has run on the shared
                    // command.
                    cmd.Transaction.Commit();

                }
                catch (Exception ex)
                {
                    cmd.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (cnn.State == System.Data.ConnectionState.Open)
                    {
                        cnn.Close();
                    }
                    cnn.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        ///获取业务员
        /// </summary>
        public DataTable GetSelectBuiess(string WorkPoint)
        {
            // Lists the account and real name of each user at this work point whose role code is
            // Purchasing Staff. The filter on the joined role turns the LEFT JOIN into a
            // match-only join.
            string sql = @"SELECT a.F_Account,a.F_RealName FROM dbo.Sys_SRM_User  a
                            LEFT JOIN dbo.Sys_SRM_Role b ON a.F_RoleId=b.F_Id 
                            WHERE b.F_EnCode='Purchasing Staff'AND a.F_Location=@WorkPoint
						  ";
            DataTable dataTable = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@WorkPoint", WorkPoint ?? "") });
            return dataTable;
        }
        public DataTable GetSelectVendor(string WorkPoint)
        {
            // A row with an empty code and name is placed before the real vendors, so the list
            // opens with a blank choice. DISTINCT removes duplicates produced by the user join.
            string sql = @"		SELECT '' AS cvencode,''AS cvenname
                UNION ALL
                SELECT DISTINCT  a.VenCode cvencode,a.VenName cvenname
                           from LANTAVIAVendor a
			               LEFT JOIN  dbo.Sys_SRM_User b ON a.VenCode=b.F_VenCode AND a.WorkPoint=b.F_Location
			               where 1=1 AND a.WorkPoint=@WorkPoint
						  ";
            DataTable dataTable = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@WorkPoint", WorkPoint ?? "") });
            return dataTable;
        }
        /// <summary>
        /// 退回采购询价数据
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string InvCodeBack(string keyValue, string RFQNO)
        {
            string sqlStr = string.Empty;
            try
            {
                // Both values are lists joined by the three characters ',' and one parameter list
                // collects them. The prefixes id and RFQNO keep the generated names apart:
                // keyValue A','B with RFQNO R1 binds @id0, @id1 and @RFQNO0.
                List<SqlParameter> parameters = new List<SqlParameter>();
                // One batch marks the chosen request lines with status 2 and sets their request
                // headers to Back.
                string sql = "Update  ICSSORRFQRequestFrom2NORMALITEM set Status='2' where id in (" + InParameters(keyValue, "id", parameters) + @")         UPDATE ICSSORRFQRequestFrom SET STATUS='Back' where RFQCODE in (" + InParameters(RFQNO, "RFQNO", parameters) + @")  ";
                int i = SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());
                // An empty return means success. A non-positive count or an exception is reported
                // as text and never thrown.
                if (i <= 0)
                {
                    sqlStr = @"  删除失败！";
                }
            }
            catch (Exception ex)
            {
                sqlStr = ex.Message + @"  删除失败！";
            }
            return sqlStr;
        }
        /// <summary>
        /// 添加临时询价单数据
        /// </summary>
        /// <param name="json"></param>
        public void AddinvtoTemp(string json)
        {
            // Adds a new unsaved item row to the session table, or edits an existing row when the
            // JSON carries an id.
            JObject jobj = json.ToJObject();
            // The session table's columns are created only the first time it is used, all typed as
            // string. The names mirror the Chinese aliases of the item queries so that Merge can
            // line them up.
            if (!(Invmes.Columns.Count > 0))
            {
                //询价明细表
                Invmes.Columns.Add("公司代码", typeof(string));
                Invmes.Columns.Add("成本分析模板", typeof(string));
                Invmes.Columns.Add("创建日期", typeof(string));
                Invmes.Columns.Add("创建时间", typeof(string));
                Invmes.Columns.Add("创建用户", typeof(string));
                Invmes.Columns.Add("成本明细", typeof(string));
                Invmes.Columns.Add("是否含税", typeof(string));
                Invmes.Columns.Add("物料分类代码", typeof(string));
                Invmes.Columns.Add("物料代码", typeof(string));
                Invmes.Columns.Add("物料名称", typeof(string));
                Invmes.Columns.Add("物料类型", typeof(string));
                Invmes.Columns.Add("物料规格", typeof(string));
                Invmes.Columns.Add("更新日期", typeof(string));
                Invmes.Columns.Add("更新时间", typeof(string));
                Invmes.Columns.Add("更新用户", typeof(string));
                Invmes.Columns.Add("备注", typeof(string));
                Invmes.Columns.Add("定价物料编码", typeof(string));
                Invmes.Columns.Add("参考价格", typeof(string));
                Invmes.Columns.Add("币种", typeof(string));
                Invmes.Columns.Add("预计需求量", typeof(string));
                Invmes.Columns.Add("询价单编码", typeof(string));
                Invmes.Columns.Add("文件路径", typeof(string));
                Invmes.Columns.Add("有效期开始", typeof(string));
                Invmes.Columns.Add("单位", typeof(string));
                Invmes.Columns.Add("ID", typeof(string));
                Invmes.Columns.Add("workpoint", typeof(string));
                Invmes.Columns.Add("技术要求", typeof(string));
            }
            // The JSON must contain an id key, even if it is empty. A non-empty id goes to
            // UpdateInvRow, which edits the database row or the session row; an empty id adds a
            // new session row.
            if (!string.IsNullOrEmpty(jobj["id"].ToString()))
            {
                UpdateInvRow(jobj["id"].ToString(), json);
            }
            else
            {
                // Creator and updater are always the current user code, whatever the JSON says.
                string UserCode = OperatorProvider.Provider.GetCurrent().UserCode;
                DataRow drNew = Invmes.NewRow();
                drNew["公司代码"] = jobj["companycode"];
                drNew["成本分析模板"] = jobj["COSTANALYSISTEMPLATE"];
                drNew["创建日期"] = jobj["CREATEDATE"];
                drNew["创建时间"] = jobj["CreateTime"];
                drNew["创建用户"] = UserCode;
                drNew["成本明细"] = jobj["HASCOSTDETAILS"];
                drNew["是否含税"] = jobj["ISINCLUDETAX"];
                drNew["物料分类代码"] = jobj["itemclass"];
                drNew["物料代码"] = jobj["itemcode"];
                drNew["物料名称"] = jobj["itemname"];
                drNew["物料类型"] = jobj["invtype"];
                drNew["物料规格"] = jobj["itemstd"];
                drNew["更新日期"] = jobj["logdate"];
                drNew["更新时间"] = jobj["logtime"];
                drNew["更新用户"] = UserCode;
                drNew["备注"] = jobj["memo"];
                drNew["定价物料编码"] = jobj["PRINCINGITEMCODE"];
                drNew["参考价格"] = jobj["REFERPRICE"];
                drNew["币种"] = jobj["currency"];
                drNew["预计需求量"] = jobj["REQUESTQUANTITY"];
                drNew["询价单编码"] = jobj["RFQCODE"];
                drNew["文件路径"] = jobj["RFQITEMREFERCODE"];
                drNew["有效期开始"] = jobj["startdate"];
                drNew["单位"] = jobj["unit"];
                // The row ID comes from GetNewid, a database round trip. That gives UpdateInvRow a
                // unique key to Select on later.
                drNew["ID"] = GetNewid();
                drNew["workpoint"] = jobj["workpoint"];
                drNew["技术要求"] = jobj["Requirements"];
                // The row exists only in the session until a save method writes it. ClearTempTab
                // discards it.
                Invmes.Rows.Add(drNew);
            }
        }
        /// <summary>
        /// 清除临时存货数据
        /// </summary>
        public void ClearTempTab()
        {
            // Rows.Clear keeps the columns, so the next AddinvtoTemp call skips rebuilding the
            // schema.
            Invmes.Rows.Clear();
        }
        /// <summary>
        /// 获取不重复ID
        /// </summary>
        /// <returns></returns>
        public string GetNewid()
        {
            // SQL Server generates the GUID, and its text form is read back from the single
            // returned row.
            string strSql = @"select newid() AS ID";
            return this.Repository().FindTableBySql(strSql, null).Rows[0]["ID"].ToString();

        }
        /// <summary>
        /// 行修改
        /// </summary>
        /// <param name="id"></param>
        /// <param name="json"></param>
        public void UpdateInvRow(string id, string json)
        {
            // Tries a database update first and falls back to the session row. Every key read
            // below must be present in the JSON except memo and unit, which use ?. and so fall
            // back to an empty string through EscapeSql.
            JObject jobj = json.ToJObject();
            string UserCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string updateSql = @"update lantaviaSORRFQ2NORMALITEM set COSTANALYSISTEMPLATE='" + EscapeSql(jobj["COSTANALYSISTEMPLATE"].ToString()) + @"',
                HASCOSTDETAILS='" + EscapeSql(jobj["HASCOSTDETAILS"].ToString()) + "',ISINCLUDETAX='" + EscapeSql(jobj["ISINCLUDETAX"].ToString()) + @"',itemcode='" + EscapeSql(jobj["itemcode"].ToString()) + @"',
         itemname='" + EscapeSql(jobj["itemname"].ToString()) + @"',ITEMTYPE='" + EscapeSql(jobj["invtype"].ToString()) + @"',logdate='" + EscapeSql(jobj["logdate"].ToString()) + "',logtime='" + EscapeSql(jobj["logtime"].ToString()) + @"',
         LOGUSER='" + EscapeSql(UserCode.ToString()) + @"',memo='" + EscapeSql(jobj["memo"]?.ToString()) + @"',PRINCINGITEMCODE='" + EscapeSql(jobj["PRINCINGITEMCODE"].ToString()) + @"',REQUESTQUANTITY='" + EscapeSql(jobj["REQUESTQUANTITY"].ToString()) + @"',
         RFQCODE='" + EscapeSql(jobj["RFQCODE"].ToString()) + @"',RFQITEMREFERCODE='" + EscapeSql(jobj["RFQITEMREFERCODE"].ToString()) + @"',STARTDATE='" + EscapeSql(jobj["startdate"].ToString()) + "',unit='" + EscapeSql(jobj["unit"]?.ToString()) + @"',CURRENCY='" + EscapeSql(jobj["currency"].ToString()) + @"',REFERPRICE='" + EscapeSql(jobj["REFERPRICE"].ToString()) + @"' 
         WHERE ID='" + EscapeSql(id) + @"'
      ";
            // Zero affected rows means no database row has this ID, so the ID is treated as
            // belonging to an unsaved session row.
            int i = DbHelper.ExecuteNonQuery(CommandType.Text, updateSql);
            if (i <= 0)
            {
                // Single throws InvalidOperationException when the ID matches no session row or
                // more than one. An ID found neither in the database nor in the session therefore
                // fails here.
                DataRow dr = Invmes.Select("ID ='" + id + "'").Single();
                dr["成本分析模板"] = jobj["COSTANALYSISTEMPLATE"];
                dr["成本明细"] = jobj["HASCOSTDETAILS"];
                dr["是否含税"] = jobj["ISINCLUDETAX"];
                dr["物料分类代码"] = jobj["itemclass"];
                dr["物料代码"] = jobj["itemcode"];
                dr["物料名称"] = jobj["itemname"];
                dr["物料类型"] = jobj["invtype"];
                dr["物料规格"] = jobj["itemstd"];
                dr["更新日期"] = jobj["logdate"];
                dr["更新时间"] = jobj["logtime"];
                dr["更新用户"] = UserCode;
                dr["备注"] = jobj["memo"];
                dr["定价物料编码"] = jobj["PRINCINGITEMCODE"];
                dr["预计需求量"] = jobj["REQUESTQUANTITY"];
                dr["询价单编码"] = jobj["RFQCODE"];
                dr["文件路径"] = jobj["RFQITEMREFERCODE"];
                dr["有效期开始"] = jobj["startdate"];
                dr["单位"] = jobj["unit"];
            }
        }
        /// <summary>
        /// 获取询价单抬头信息
        /// </summary>
        /// <param name="RFQCODE"></param>
        /// <returns></returns>
        public DataTable GetTxtInfoByPN(string RFQCODE)
        {
            // Reads the RFQ header with its lines, vendors, vendor names and quotations. The
            // purchasing group name and team name come from the item dictionary tables, the team
            // matched by F_ItemCode against PURTeam. DISTINCT removes rows that the fan-out joins
            // duplicate.
            string sql = @"SELECT DISTINCT a.RFQCODE,a.RFQNAME,a.PURCHUGCODE,b.ITEMTYPE ,
                            g.F_FullName AS PURCHUGNAME,h.F_ItemName AS PURCHUGCONECT,d.VENDORCODE,e.VenName cVenName,d.VENDORTYPE ,b.CURRENCY,d.TAXRATE,d.PAYMENTCONDITION,a.MEMO  ,b.COMPANYCODE  
                            ,a.HASCOSTDETAILS,a.FileName
                            FROM dbo.ICSSORRFQ a 
                            LEFT JOIN ICSSORRFQ2NORMALITEM b ON a.RFQCODE=b.RFQCODE
                            --left join dbo.ICSPURCHUG c on a.PURCHUGCODE=c.PURCHUGCODE 
                            LEFT JOIN dbo.ICSSORRFQ2VENDOR d ON a.RFQCODE=d.RFQCODE
                            LEFT JOIN LANTAVIAVendor e ON d.VENDORCODE=e.VenCode 
                            LEFT JOIN ICSSORQUOTATION f ON a.RFQCODE=f.RFQCODE
							LEFT JOIN dbo.Sys_SRM_Items g ON a.purchugcode=g.F_EnCode
							LEFT JOIN dbo.Sys_SRM_ItemsDetail h ON g.F_Id=h.F_ItemId AND a.PURTeam=h.F_ItemCode
                            WHERE  a.RFQCODE=@RFQCODE";
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@RFQCODE", RFQCODE ?? ""));
            // Vendor roles see only rows for their own vendor code, matched as a substring. A null
            // VenCode binds as an empty string.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                sql += @" and d.VENDORCODE like  '%' + @VenCode + '%'";
                parameters.Add(new SqlParameter("@VenCode", OperatorProvider.Provider.GetCurrent().VenCode ?? ""));
            }
            DataTable dataTable = SqlHelper.GetDataTableBySql(sql, parameters.ToArray());
            return dataTable;
        }
        /// <summary>
        /// 按询价单号获取报价行表
        /// </summary>
        /// <param name="RFQCODE"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable SelectOfferByPN(string RFQCODE, ref Pagination jqgridparam, string WorkPoint)
        {
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // The vendor code is looked up for every caller, but only roles containing Vendor use
            // it as a filter.
            string VenCode=GetVendorCode(WorkPoint);
            // Produces a blank quotation template with one row per RFQ line. newid() gives a new
            // ID on every call and EnquiryID carries the RFQ line ID. The quote fields are empty
            // strings and QUOSTATUS is New, to be filled in by the vendor. A HASCOSTDETAILS of
            // NULL or 0 shows the Chinese word for no; anything else shows yes.
            string sqlstr = @"select newid() as ID, b.ID as EnquiryID, b.ITEMCODE, b.ITEMNAME as INVNAME,case when b.ITEMTYPE='Real' then '正式物料' else '临时物料' end as ITEMTYPE ,
                            b.RFQITEMREFERCODE ,b.RFQITEMREFERCODE as RFQITEMREFERCODEName, d.InvUnit as UNIT,b.REFERPRICE ,'' as QUOPRICE ,'New' as QUOSTATUS,'' as COSTDETAILSREFERCODE,b.REQUESTQUANTITY,'' as VENDORREJECTREASON, '' as QUOBUYERPRICE,'' as VENDORMEMO,'' as LoadQUOPRICE,b.MEMO as PurchaseMEMO,
						case when 	isnull(b.HASCOSTDETAILS,0)=0 then '否' else '是' end HASCOSTDETAILS,d.InvStd,'' as ADDITION1,'' as UnitQUOPRICE,'' as TaxAmount,'' as Currency,'' as MinPackQuantity,'' as MOQ,'' as VenFullName,a.CREATEUSER as Purchaser,'' as Origin,'' as DailyMetalPrices,'' as ProcessingFee,b.ManuFacturer,b.ManuFacturerInvCode
                            from ICSSORRFQ a 
                            left join  ICSSORRFQ2NORMALITEM b on a.RFQCODE=b.RFQCODE and a.workpoint=b.WorkPoint
                            left join ICSSORRFQ2VENDOR  c on a.RFQCODE=c.RFQCODE and a.workpoint=b.WorkPoint
                            left join ICSINVENTORY d on b.ITEMCODE=d.INVCODE and b.WorkPoint=d.WorkPoint
                            LEFT JOIN dbo.LANTAVIAVendor e ON c.VENDORCODE=e.VenCode and a.workpoint=e.WorkPoint
                            where a.RFQCODE=@RFQCODE";
            parameter.Add(new SqlParameter("@RFQCODE", RFQCODE ?? ""));
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                sqlstr += @" and c.VENDORCODE like '%' + @VenCode + '%'";
                parameter.Add(new SqlParameter("@VenCode", VenCode ?? ""));
            }
            return Repository().FindTablePageBySql(sqlstr.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// 获取供应商编码
        /// </summary>
        public string GetVendorCode(string WorkPoint)
        {
            string sql = string.Empty;
            string vencode = string.Empty;
            string UserName = OperatorProvider.Provider.GetCurrent().UserName;
            string F_Account = OperatorProvider.Provider.GetCurrent().UserCode;
            // The user name admin returns an empty code. Others get the code from the vendor table
            // joined on F_VenCode. If that finds nothing, or a blank, the raw F_VenCode is read
            // instead; for example, a user whose F_VenCode V9 has no vendor record gets V9 from
            // the second query.
            if (UserName != "admin")
            {
                sql = @"select b.VenCode cVenCode from Sys_SRM_User a
                        left join LANTAVIAVendor b on a.F_VenCode=b.VenCode
                        where F_Account=@F_Account and a.F_Location=@WorkPoint";
                DataTable vencodeDa = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@F_Account", F_Account ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? "") });
                if (vencodeDa.Rows.Count > 0
                    && vencodeDa.Rows[0]["cVenCode"].ToString() != "")
                {
                    vencode = vencodeDa.Rows[0]["cVenCode"].ToString();
                }
                else
                {
                    sql = @"		select a.F_VenCode cVenCode from Sys_SRM_User a
                        left join LANTAVIAVendor b on a.F_VenCode=b.VenCode
                        where F_Account=@F_Account and a.F_Location=@WorkPoint";
                    DataTable vencodeDas = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@F_Account", F_Account ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? "") });
                    if (vencodeDas.Rows.Count > 0)
                    {
                        vencode = vencodeDas.Rows[0]["cVenCode"].ToString();
                    }
                }
            }
            return vencode;
        }
        /// <summary>
        /// 供应商报价二次修改
        /// </summary>
        /// <param name="RFQCODE"></param>
        /// <param name="QUOTATIONCODE"></param>
        /// <returns></returns>
        public DataTable SecondGetTxtInfoByPN(string RFQCODE, string QUOTATIONCODE)
        {
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // Reads the header of one existing quotation for a second round of editing. The vendor
            // rows are joined on the quotation's own vendor code, so only that vendor's terms
            // appear.
            string sql = @"	select distinct a.RFQCODE,a.RFQNAME,a.PURCHUGCODE,b.ITEMTYPE  ,
                            c.PURCHUGNAME ,c.PURCHUGCONECT ,d.VENDORCODE,e.VenName cVenName,d.VENDORTYPE ,b.CURRENCY,d.TAXRATE,d.PAYMENTCONDITION,a.MEMO  ,b.COMPANYCODE  ,
							g.VENDORMEMO,g.QUOTATIONCODE,g.QUOTEDATE,a.HASCOSTDETAILS,b.ManuFacturer ,b.ManuFacturerInvCode
                            from dbo.ICSSORRFQ a 
                            left join ICSSORRFQ2NORMALITEM b on a.RFQCODE=b.RFQCODE and a.workpoint=b.WorkPoint
							left join ICSSORQUOTATION g on a.RFQCODE=g.RFQCODE and a.workpoint=g.WorkPoint
                            left join dbo.ICSPURCHUG c on a.PURCHUGCODE=c.PURCHUGCODE and a.workpoint=c.WorkPoint
                            left join dbo.ICSSORRFQ2VENDOR d on a.RFQCODE=d.RFQCODE and a.workpoint=d.WorkPoint and g.VENDORCODE=d.VENDORCODE
                            left join LANTAVIAVendor e on d.VENDORCODE=e.VenCode  and a.workpoint=e.WorkPoint
                            left join ICSSORQUOTATION f on a.RFQCODE=f.RFQCODE and a.workpoint=f.WorkPoint
                            where a.RFQCODE=@RFQCODE and g.QUOTATIONCODE=@QUOTATIONCODE  ";
            parameter.Add(new SqlParameter("@RFQCODE", RFQCODE ?? ""));
            parameter.Add(new SqlParameter("@QUOTATIONCODE", QUOTATIONCODE ?? ""));
            return Repository().FindTableBySql(sql.ToString(), parameter.ToArray());
        }
        /// <summary>
        /// 供应商报价二次修改
        /// </summary>
        /// <param name="RFQCODE"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable SecondSelectOfferByPN(string RFQCODE, string QUOTATIONCODE, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // Reads the saved detail rows of one quotation. ID is the detail ID, so saving it
            // again through SaveQuotationByPN takes the update branch. EATTRIBUTE20 to
            // EATTRIBUTE29 are renamed back to the named fields SaveQuotationByPN stores in them.
            string sqlstr = @"select 
                            b.ID as ID,
                            c.ID as EnquiryID, 
                            b.ITEMCODE, b.ITEMNAME as INVNAME,
                            c.RFQITEMREFERCODE ,c.RFQITEMREFERCODE  as RFQITEMREFERCODEName, d.InvUnit as UNIT,b.REFERPRICE ,b.QUOPRICE, b.QUOPRICE as LoadQUOPRICE , b.COSTDETAILSREFERCODE,b.REQUESTQUANTITY, b.QUOBUYERPRICE ,b.COSTDETAILSREFERCODE as COSTDETAILSREFERCODEName,b.VENDORMEMO,c.MEMO as PurchaseMEMO
                             ,b.QUOSTATUS,case when 	isnull(c.HASCOSTDETAILS,0)=0 then '否' else '是' end HASCOSTDETAILS
                            ,b.ADDITION1,b.EATTRIBUTE20 as UnitQUOPRICE,b.EATTRIBUTE21 as TaxAmount,b.EATTRIBUTE22 as Currency,b.EATTRIBUTE23 as MinPackQuantity,b.EATTRIBUTE24 as MOQ,b.EATTRIBUTE25 as VenFullName,b.EATTRIBUTE26 as Purchaser,b.EATTRIBUTE27 as Origin,b.EATTRIBUTE28 as DailyMetalPrices,b.EATTRIBUTE29 as ProcessingFee,c.ManuFacturer ,c.ManuFacturerInvCode
                            from ICSSORQUOTATION a
                            left join ICSSORQUODETAILNORMAL b on a.QUOTATIONCODE=b.QUOTATIONCODE and a.WorkPoint=b.WorkPoint
                            left join ICSSORRFQ2NORMALITEM c on b.RFQCODE=c.RFQCODE and b.ITEMCODE=c.ITEMCODE and a.WorkPoint=c.WorkPoint
                            left join ICSINVENTORY d on b.ITEMCODE=d.INVCODE and b.WorkPoint=d.WorkPoint
                            LEFT JOIN dbo.LANTAVIAVendor e ON a.VENDORCODE=e.VenCode and a.workpoint=e.WorkPoint
                            where a.RFQCODE=@RFQCODE and a.QUOTATIONCODE=@QUOTATIONCODE";
            parameter.Add(new SqlParameter("@RFQCODE", RFQCODE ?? ""));
            parameter.Add(new SqlParameter("@QUOTATIONCODE", QUOTATIONCODE ?? ""));
            return Repository().FindTablePageBySql(sqlstr.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// 采购员端询价单列表数据
        /// </summary>
        /// <param name="Json"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetGridJson(string Json, ref Pagination jqgridparam)
        {
            // Lists RFQ headers for the buyer side. It assembles literal WHERE clauses with quotes
            // doubled and pages the result through one of two providers.
            string Organize_F_ParentId = "";

            DataTable dt = new DataTable();
            JObject jobj = Json.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            string where = "";
            // Each filter key must exist in the JSON, because ToString on a missing key throws.
            // Values are embedded as text with their quotes doubled by EscapeSql.
            if (!string.IsNullOrEmpty(jobj["PruOrganize"].ToString()))
            {
                where += @" and c.PURCHUGNAME like '%" + EscapeSql(jobj["PruOrganize"].ToString()) + "%' ";
            }
            if (!string.IsNullOrEmpty(jobj["PruTeam"].ToString()))
            {
                where += @" and h.F_ItemName like '%" + EscapeSql(jobj["PruTeam"].ToString()) + "%'";
            }
            if (!string.IsNullOrEmpty(jobj["RFQCode"].ToString()))
            {
                where += @" and a.RFQCode like '%" + EscapeSql(jobj["RFQCode"].ToString()) + "%'";
            }
            if (!string.IsNullOrEmpty(jobj["RFQName"].ToString()))
            {
                where += @" and a.RFQName like '%" + EscapeSql(jobj["RFQName"].ToString()) + "%'";
            }
            if (!string.IsNullOrEmpty(jobj["SupplierCode"].ToString()))
            {
                where += @" and B.SupplierCode like '%" + EscapeSql(jobj["SupplierCode"].ToString()) + "%'";
            }
            if (!string.IsNullOrEmpty(jobj["SupplierName"].ToString()))
            {
                where += @" and b.SupplierName like '%" + EscapeSql(jobj["SupplierName"].ToString()) + "%'";
            }
            if (!string.IsNullOrEmpty(jobj["InvCode"].ToString()))
            {
                where += @" and e.itemcode like '%" + EscapeSql(jobj["InvCode"].ToString()) + "%'";
            }
            if (!string.IsNullOrEmpty(jobj["InvName"].ToString()))
            {
                where += @" and e.itemname like '%" + EscapeSql(jobj["InvName"].ToString()) + "%'";
            }
            if (!string.IsNullOrEmpty(jobj["InvStd"].ToString()))
            {
                where += @" and f.InvStd like '%" + EscapeSql(jobj["InvStd"].ToString()) + "%'";
            }
            if (!string.IsNullOrEmpty(jobj["TimeFrom"].ToString()))//开始时间
            {
                where += @" and a.BEGINDATE>='" + EscapeSql(jobj["TimeFrom"].ToString()) + "'";
            }
            if (!string.IsNullOrEmpty(jobj["TimeTo"].ToString()))//结束时间
            {
                where += @" and a.BEGINDATE<='" + EscapeSql(jobj["TimeTo"].ToString()) + "'";
            }
            // ReleaseState is stripped of commas at both ends. When the result is exactly
            // 'Examine' or 'HasExamine', quotes included, no status clause is added. Otherwise a
            // trailing quote and comma are cut and the value is wrapped as an IN list:
            // New','Close', becomes ('New','Close').
            if (!string.IsNullOrEmpty(jobj["ReleaseState"].ToString().Trim(',')))
            {
                if (jobj["ReleaseState"].ToString().Trim(',') != "'Examine'"
               && jobj["ReleaseState"].ToString().Trim(',') != "'HasExamine'")
                {
                    where += @" and a.status in ('" + jobj["ReleaseState"].ToString().TrimEnd('\'').TrimEnd(',') + "')";
                }
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                where += @" and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            // Purchasing Staff see only RFQs with a line whose Purchasing text contains their user
            // code.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode == "Purchasing Staff")
            {
                where += @" and e.Purchasing like '%"+ OperatorProvider.Provider.GetCurrent().UserCode + "%'";
            }
            // A Purchasing Manager sees only Unallocated headers, which are the ones JSPublish
            // produces.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode== "Purchasing Manager")
            {
                where+=" and a.STATUS ='Unallocated'";
            }
            #region 管理查询条件
            // STATUS and HIDDSTATUS use the same CASE, which maps codes to Chinese labels; a code
            // not listed becomes NULL. DISTINCT removes the duplicates created by the line,
            // inventory and quotation joins.
            StringBuilder strScr = new StringBuilder(@"select distinct a.RFQCODE,RFQNAME,
case a.STATUS
when 'Publish' then '发布'
when 'Examine' then '未审核'
when 'HasExamine' THEN '已审核'
WHEN 'New' THEN '新增'
when 'Close' then '关闭'
when 'PricingApprove' then '定价通过'
when 'PricingApproveByOA' then 'OA待审核'
when 'PricingApproveByOASH' then 'OA已审核'
when 'PricingApproveByOABack' then 'OA审核拒绝'
when 'Unallocated' then '未分配'
WHEN 'Allocated'then '已分配'
WHEN 'Back'then '退回'
end as STATUS,
case a.STATUS
when 'Publish' then '发布'
when 'Examine' then '未审核'
when 'HasExamine' THEN '已审核'
WHEN 'New' THEN '新增'
when 'Close' then '关闭'
when 'PricingApprove' then '定价通过'
when 'PricingApproveByOA' then 'OA待审核'
when 'PricingApproveByOASH' then 'OA已审核'
when 'PricingApproveByOABack' then 'OA审核拒绝'
when 'Unallocated' then '未分配'
WHEN 'Allocated'then '已分配'
WHEN 'Back'then '退回'
end as HIDDSTATUS,
a.BEGINDATE,a.ENDDATE,a.CREATEUSER,a.CREATETIME,c.PURCHUGNAME,h.F_ItemName as PURTEAM,c.PURCHUGNAME as PURORG
 ,b.SupplierName as COMPANYNAME,A.LOGDATE,A.LOGUSER,A.workpoint
,a.ADDITION1
,a.ADDITION2
 from lantaviaSORRFQ A
left join BASE_SUPPLIER B ON B.SupplierCode = a.COMPANYCODE
left join LANTAVIAPurChug c on c.PURCHUGCODE = a.PURCHUGCODE
--left join ICSPURCHUGSON d on d.PURCHUGSONCODE = a.PURTeam 
left join lantaviaSORRFQ2NORMALITEM e on e.RFQCODE=a.RFQCODE
left join ICSINVENTORY f on f.INVCODE=e.ITEMCODE
left join lantaviaSORQUOTATION g on g.RFQCODE=a.Rfqcode
left join Sys_SRM_ItemsDetail h on h.F_ItemCode=A.purteam
where 1=1 ");
            #endregion
            strScr.Append(where);
            // An organisation parent id other than empty or 0 sends non-Vendor users to
            // SqlHelper's LOGUSER-based paging, which receives the query text twice. Otherwise the
            // repository pages it.
            Organize_F_ParentId = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            if (!string.IsNullOrWhiteSpace(Organize_F_ParentId) && Organize_F_ParentId != "0"
                 && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
                return SqlHelper.FindTablePageBySql_OtherTempbyLOGUSER(strScr.ToString(), strScr.ToString(), Organize_F_ParentId, parameter.ToArray(), ref jqgridparam);
            else
                return Repository().FindTablePageBySql(strScr.ToString(), parameter.ToArray(), ref jqgridparam);

        }
        /// <summary>
        /// 采购端询价单列表数据
        /// </summary>
        /// <param name="Json"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetGridJsonICSSORRFQRequestFrom(string Json, ref Pagination jqgridparam)
        {
            // Runs the same list logic as GetGridJson over the purchasing-request tables. It adds
            // a label for the End status and has no purchasing-organisation join; filter values
            // are embedded as given.
            string Organize_F_ParentId = "";

            DataTable dt = new DataTable();
            JObject jobj = Json.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            string where = "";
            if (!string.IsNullOrEmpty(jobj["RFQCode"].ToString()))
            {
                where += @" and a.RFQCode like '%" + jobj["RFQCode"].ToString() + "%'";
            }
            if (!string.IsNullOrEmpty(jobj["RFQName"].ToString()))
            {
                where += @" and a.RFQName like '%" + jobj["RFQName"].ToString() + "%'";
            }
            if (!string.IsNullOrEmpty(jobj["SupplierCode"].ToString()))
            {
                where += @" and B.SupplierCode like '%" + jobj["SupplierCode"].ToString() + "%'";
            }
            if (!string.IsNullOrEmpty(jobj["SupplierName"].ToString()))
            {
                where += @" and b.SupplierName like '%" + jobj["SupplierName"].ToString() + "%'";
            }
            if (!string.IsNullOrEmpty(jobj["InvCode"].ToString()))
            {
                where += @" and e.itemcode like '%" + jobj["InvCode"].ToString() + "%'";
            }
            if (!string.IsNullOrEmpty(jobj["InvName"].ToString()))
            {
                where += @" and e.itemname like '%" + jobj["InvName"].ToString() + "%'";
            }
            if (!string.IsNullOrEmpty(jobj["InvStd"].ToString()))
            {
                where += @" and f.InvStd like '%" + jobj["InvStd"].ToString() + "%'";
            }
            if (!string.IsNullOrEmpty(jobj["TimeFrom"].ToString()))//开始时间
            {
                where += @" and a.BEGINDATE>='" + jobj["TimeFrom"].ToString() + "'";
            }
            if (!string.IsNullOrEmpty(jobj["TimeTo"].ToString()))//结束时间
            {
                where += @" and a.BEGINDATE<='" + jobj["TimeTo"].ToString() + "'";
            }
            if (!string.IsNullOrEmpty(jobj["ReleaseState"].ToString().Trim(',')))
            {

                if (jobj["ReleaseState"].ToString().Trim(',') != "'Examine'"
               && jobj["ReleaseState"].ToString().Trim(',') != "'HasExamine'")
                {
                    where += @" and a.status in ('" + jobj["ReleaseState"].ToString().TrimEnd('\'').TrimEnd(',') + "')";
                }
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                where += @" and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode == "Purchasing Staff")
            {
                where += @" and e.Purchasing like '%" + OperatorProvider.Provider.GetCurrent().UserCode + "%'";
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode == "Purchasing Manager")
            {
                where += " and a.STATUS ='Unallocated'";
            }
            #region 采购询价列表查询条件
            StringBuilder strScr = new StringBuilder(@"select distinct a.RFQCODE,RFQNAME,
case a.STATUS
when 'Publish' then '发布'
when 'Examine' then '未审核'
when 'HasExamine' THEN '已审核'
WHEN 'New' THEN '新增'
when 'Close' then '关闭'
when 'PricingApprove' then '定价通过'
when 'PricingApproveByOA' then 'OA待审核'
when 'PricingApproveByOASH' then 'OA已审核'
when 'PricingApproveByOABack' then 'OA审核拒绝'
when 'Unallocated' then '未分配'
WHEN 'Allocated'then '已分配'
WHEN 'Back'then '退回'
WHEN 'End'then '已结束'
end as STATUS,
case a.STATUS
when 'Publish' then '发布'
when 'Examine' then '未审核'
when 'HasExamine' THEN '已审核'
WHEN 'New' THEN '新增'
when 'Close' then '关闭'
when 'PricingApprove' then '定价通过'
when 'PricingApproveByOA' then 'OA待审核'
when 'PricingApproveByOASH' then 'OA已审核'
when 'PricingApproveByOABack' then 'OA审核拒绝'
when 'Unallocated' then '未分配'
WHEN 'Allocated'then '已分配'
WHEN 'Back'then '退回'
WHEN 'End'then '已结束'
end as HIDDSTATUS,
a.BEGINDATE,a.ENDDATE,a.CREATEUSER,a.CREATETIME,h.F_ItemName as PURTEAM,A.LOGDATE,A.LOGUSER,A.workpoint
,a.ADDITION1
,a.ADDITION2
 from ICSSORRFQRequestFrom A
left join BASE_SUPPLIER B ON B.SupplierCode = a.COMPANYCODE
left join ICSSORRFQRequestFrom2NORMALITEM e on e.RFQCODE=a.RFQCODE
left join ICSINVENTORY f on f.INVCODE=e.ITEMCODE
left join Sys_SRM_ItemsDetail h on h.F_ItemCode=A.purteam
where 1=1  ");
            #endregion
            strScr.Append(where);
            Organize_F_ParentId = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            if (!string.IsNullOrWhiteSpace(Organize_F_ParentId) && Organize_F_ParentId != "0"
                 && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
                return SqlHelper.FindTablePageBySql_OtherTempbyLOGUSER(strScr.ToString(), strScr.ToString(), Organize_F_ParentId, parameter.ToArray(), ref jqgridparam);
            else
                return Repository().FindTablePageBySql(strScr.ToString(), parameter.ToArray(), ref jqgridparam);

        }
        /// <summary>
        /// 采购询价列表子网格数据
        /// </summary>
        /// <param name="RFQCODE"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJsonICSSORRFQRequestFrom(string RFQCODE, ref Pagination jqgridparam, string WorkPoint)
        {
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // Lists the lines of one request with their inventory spec. It also shows the code of
            // any RFQ built from the request, through the distinct ADDITION2 subquery, so a
            // request used by two RFQs yields a row for each.
            string sqlstr = @"SELECT b.itemcode,b.itemname,b.ITEMTYPE,a.invstd,b.unit,b.REQUESTQUANTITY,b.memo ,c.RFQCODE
                           FROM ICSSORRFQRequestFrom2NORMALITEM b
				           left  join ICSINVENTORY a on a.invcode=b.itemcode and a.workpoint=b.workpoint
						   	   left join (select distinct ADDITION2,RFQCODE from lantaviaSORRFQ2NORMALITEM) c on c.ADDITION2=b.RFQCODE
                           where b.RFQCODE=@RFQCODE";
            parameter.Add(new SqlParameter("@RFQCODE", RFQCODE ?? ""));
            return Repository().FindTablePageBySql(sqlstr.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// 采购询价发布
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string JSPublish(string json)
        {
            string str = string.Empty;
            // json is an array text such as ["R1","R2"]. Brackets and double quotes become spaces,
            // and each value is trimmed and has its single quotes doubled, giving ('R1','R2'). A
            // value that itself contains a comma is split in two.
            string jstr = "(";
            string[] array = json.Split(',');
            for (int i = 0; i < array.Length; i++)
            {
                jstr += "'" + array[i].Replace(']', ' ').Replace('[', ' ').Replace('"', ' ').Trim().Replace("'", "''") + "',";
            }
            jstr = jstr.Trim(',') + ")";
            // Publishing sets the status to Unallocated, the status that the Purchasing Manager
            // list filters on.
            string selectsql = "update ICSSORRFQRequestFrom set STATUS='Unallocated' where RFQCODE in " + jstr;
            int count = DbHelper.ExecuteNonQuery(CommandType.Text, selectsql);
            if (count > 0)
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
        /// 删除询价单
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string DELETEICSSORRFQRequestFrom(string json)
        {
            try
            {
                // Parses the list the same way as JSPublish. The request headers and their lines
                // are deleted in one batch.
                string jstr = "(";
                string[] array = json.Split(',');
                for (int i = 0; i < array.Length; i++)
                {
                    jstr += "'" + array[i].Replace(']', ' ').Replace('[', ' ').Replace('"', ' ').Trim().Replace("'", "''") + "',";
                }
                jstr = jstr.Trim(',') + ")";
                string sql = "delete  from  ICSSORRFQRequestFrom where RFQCODE in" + jstr;
                sql += " delete  from  ICSSORRFQRequestFrom2NORMALITEM where RFQCODE in" + jstr;
                int count = DbHelper.ExecuteNonQuery(CommandType.Text, sql);
                if (count > 0)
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
                return ex.Message + @"  删除失败！";
            }
        }
        /// <summary>
        /// 询价分发自动编号
        /// </summary>
        /// <param name="workpoint"></param>
        /// <returns></returns>
        public string GetSercodeICSSORRFQRequestFrom(string workpoint)
        {
            // Asks the serial procedure for the next request code in ICSSORRFQRequestFrom.RFQCODE,
            // using prefix SQD, the current date as yyyyMMdd and a three-digit number length. The
            // first cell of the result is the code.
            string dateString = DateTime.Now.ToString("yyyyMMdd");
            SqlParameter[] sqlPars = new SqlParameter[5]
            {
                    new SqlParameter("@WorkPoint", workpoint),
                    new SqlParameter("@TbName", "ICSSORRFQRequestFrom"),
                    new SqlParameter("@CodeCol", "RFQCODE"),
                    new SqlParameter("@Pre", "SQD" + dateString),
                    new SqlParameter("@NumLen", 3)
            };
            var sqlstu = Repository().FindTableByProc("Addins_GetSerialCode", sqlPars);
            return sqlstu.Rows[0][0].ToString();
        }
        /// <summary>
        /// 询价自动编号
        /// </summary>
        /// <param name="workpoint"></param>
        /// <returns></returns>
        public string GetRFQCODEICSSORRFQRequestFrom(string workpoint)
        {
            // Uses the same procedure for RFQ codes in ICSSORRFQ with prefix XJD.
            // AddRFQByPNVendorsing calls it once per save.
            string dateString = DateTime.Now.ToString("yyyyMMdd");
            SqlParameter[] sqlPars = new SqlParameter[5]
            {
                    new SqlParameter("@WorkPoint", workpoint),
                    new SqlParameter("@TbName", "ICSSORRFQ"),
                    new SqlParameter("@CodeCol", "RFQCODE"),
                    new SqlParameter("@Pre", "XJD" + dateString),
                    new SqlParameter("@NumLen", 3)
            };
            var sqlstu = Repository().FindTableByProc("Addins_GetSerialCode", sqlPars);
            return sqlstu.Rows[0][0].ToString();
        }
        /// <summary>
        /// 根据询价单号获取存货信息
        /// </summary>
        /// <param name="rfqno"></param>
        /// <returns></returns>
        public DataTable GetInvTabICSSORRFQRequestFrom(string rfqno)
        {
            // Reads the lines of one request plus the Vendorsing of any RFQ line created from it,
            // matched on ADDITION2 and item code. The rows are converted to strings and the
            // session rows are merged in, as GetInvTabByPN does.
            string str = @"select b.companycode as 公司代码,b.COSTANALYSISTEMPLATE as 成本分析模板 ,b.CREATEDATE as 创建日期,
                            b.CreateTime as 创建时间,b.CREATEUSER as 创建用户,b.HASCOSTDETAILS as 成本明细,b.ISINCLUDETAX as 是否含税,
                            b.ITEMCLASSID as 物料分类代码,b.itemcode as 物料代码,b.itemname as 物料名称,
                            CASE b.ITEMTYPE WHEN 'Real' then '正式物料' else '临时物料' end as 物料类型,a.invstd as 物料规格,
                            b.logdate as 更新日期,b.logtime as 更新时间,b.LOGUSER as 更新用户,b.memo as 备注,b.PRINCINGITEMCODE as 定价物料编码,
                            b.REFERPRICE as 参考价格,b.CURRENCY as 币种,b.REQUESTQUANTITY as 预计需求量,b.RFQCODE as 询价单编码,
                            b.RFQITEMREFERCODE as 文件路径,b.startdate as 有效期开始,b.Requirements as 技术要求,b.RFQITEMREFERCODE as HiddenFile,b.Status,
                            b.unit as 单位,B.ID,b.workpoint,b.InvDesc AS 物料描述,b.ManuFacturer AS 制造商,b.ManuFacturerInvCode AS 制造商编码,b.YearQty AS 年用量,b.ProjectInfo AS 项目信息,b.MaterialGrade AS 物料等级,b.CustomerSpecified AS 是否为客户指定,b.TechnicalDirector AS 技术负责人,c.Vendorsing,b.EATTRIBUTE18
                            from ICSSORRFQRequestFrom2NORMALITEM b
                            left  join ICSINVENTORY a on a.invcode=b.itemcode and a.workpoint=b.workpoint
                            	left JOIN dbo.ICSSORRFQ2NORMALITEM c ON b.RFQCODE=c.ADDITION2 AND b.itemcode=c.itemcode
                           where b.RFQCODE='" + rfqno + @"'
                            ";
            string RoleCode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            // Purchasing Staff see only request lines whose Purchasing text contains their user
            // code.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Purchasing Staff"))
            {
                str += @"  AND b.Purchasing LIKE '%" + OperatorProvider.Provider.GetCurrent().UserCode + "%'";
            }
            DataTable dt1 = Repository().FindDataSetBySql(str).Tables[0];
            DataTable dt2 = dt1.Clone();
            foreach (DataColumn col in dt2.Columns)
                col.DataType = typeof(string);
            foreach (DataRow dr1 in dt1.Rows)
            {
                DataRow dr2 = dt2.NewRow();
                foreach (DataColumn col in dt2.Columns)
                    dr2[col.ColumnName] = dr1[col.ColumnName].ToString();
                dt2.Rows.Add(dr2);
            }
            if (Invmes.Rows.Count > 0)
                dt2.Merge(Invmes, false);
            return dt2;
        }
        /// <summary>
        /// 根据询价单号获取询价单抬头
        /// </summary>
        /// <param name="Rfqcode"></param>
        /// <returns></returns>
        public DataRow GetICSSORRFQRequestFromrow(string Rfqcode)
        {
            // Style 120 renders createdate as yyyy-mm-dd hh:mi:ss, and VARCHAR(10) keeps the date
            // part.
            string str = @"select begindate,COSTANALYSISTEMPLATE,costtype,CONVERT(VARCHAR(10),
                           createdate,120)AS createdate,createtime,createuser,ISUNIFYANALYSISTEMPLATE,
                           logdate,logtime,loguser,poct,a.purchugcode,b.PURCHUGNAME,rfqname,status,
                           purteam,a.workpoint,companycode,rfqcode,memo,a.FileName,a.HASCOSTDETAILS
                           from ICSSORRFQRequestFrom a
                           LEFT JOIN dbo.LANTAVIAPurChug b ON a.PURCHUGCODE=b.PURCHUGCODE
                           where rfqcode=@Rfqcode";
            // Rows[0] throws IndexOutOfRangeException when no request has this code, so callers
            // must pass an existing code.
            DataTable dt = Repository().FindTableBySql(str, new DbParameter[] { new SqlParameter("@Rfqcode", Rfqcode ?? "") });
            return dt.Rows[0];
        }
        /// <summary>
        /// 供应商端文件下载
        /// </summary>
        /// <returns></returns>
        public DataTable GetICSSORRFQRequestFromVenDorFile(string rfqcode)
        {
            DataTable _dtb = new DataTable();
            string str = @"SELECT Filename FROM   ICSSORRFQRequestFrom  WHERE  RFQCODE=@RFQCODE";
            _dtb = SqlHelper.GetDataTableBySql(str, new SqlParameter[] { new SqlParameter("@RFQCODE", rfqcode ?? "") });
            return _dtb;
        }
        /// <summary>
        /// 采购端单行物料删除
        /// </summary>
        /// <returns></returns>
        public string DeleteInvRowICSSORRFQRequestFrom(string keyValue)
        {
            string str = string.Empty;
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                // Deletes the chosen request lines through bound IN parameters. Success returns an
                // empty string even when no row matched; only an exception produces text.
                string sql = "delete  from  ICSSORRFQRequestFrom2NORMALITEM where id in (" + InParameters(keyValue, "id", parameters) + @")";
                int i = SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());
            }
            catch (Exception ex)
            {
                str = ex.Message + @"  删除失败！";
            }
            return str;
        }
        /// <summary>
        /// 按行号新增询价单信息(采购端新增)
        /// </summary>
        /// <param name="details"></param>
        public void AddICSSORRFQRequestFromByPN(ICSSORRFQ details)
        {
            // Saves a purchasing request header with its lines in one transaction. It follows the
            // steps of AddRFQByPN but writes the request tables.
            string str = string.Empty;
            try
            {
                List<ICSSORRFQRequestFrom2NORMALITEM> items = JsonConvert.DeserializeObject<List<ICSSORRFQRequestFrom2NORMALITEM>>(details.arrayBidDocBD);
                string connctionString = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                SqlConnection cnn = new SqlConnection(connctionString);
                cnn.Open();
                SqlTransaction sqlTran = cnn.BeginTransaction();
                SqlCommand cmd = new SqlCommand();
                cmd.Transaction = sqlTran;
                cmd.Connection = cnn;
                try
                {
                    string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
                    string userName = OperatorProvider.Provider.GetCurrent().UserName;
                    // In create mode a request that already exists with this code and work point
                    // aborts the save before any write.
                    if (details.RFQstatus == "2")
                    {
                        str = "select * from ICSSORRFQRequestFrom where RFQCODE ='" + EscapeSql(details.RFQCODE) + "' and WorkPoint='" + EscapeSql(details.WorkPoint) + "'";
                        DataTable dt = SqlCommandHelper.SQlReturnData(str, cmd);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            throw new Exception("询价单已存在！");
                        }
                    }
                    #region 询价单抬头
                    // Unlike the RFQ header upsert, the update branch here also rewrites status,
                    // so re-saving can move a request between New and Publish.
                    str = @"IF NOT EXISTS(SELECT * FROM dbo.ICSSORRFQRequestFrom WHERE RFQCODE=@RFQCODE and WorkPoint=@workpoint)
                                BEGIN
                                INSERT INTO dbo.ICSSORRFQRequestFrom( 
                                    begindate,COSTANALYSISTEMPLATE,costtype,createdate,createtime,
                                    createuser,ISUNIFYANALYSISTEMPLATE,logdate,logtime,loguser,
                                    poct,rfqname,status,
                                    workpoint,companycode,rfqcode,memo,HASCOSTDETAILS,FileName
                                    )
                            VALUES (@begindate,@COSTANALYSISTEMPLATE,@costtype,getdate(),getdate() ,
                                    @createuser,@ISUNIFYANALYSISTEMPLATE,getdate(),getdate(),@loguser,
                                    @poct,@rfqname,@status,
                                    @workpoint,@companycode,@rfqcode,@memo,@HASCOSTDETAILS,@FileName)
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.ICSSORRFQRequestFrom SET
                                    begindate=@begindate ,
                                    COSTANALYSISTEMPLATE=@COSTANALYSISTEMPLATE ,
                                    costtype=@costtype, 
                                    ISUNIFYANALYSISTEMPLATE=@ISUNIFYANALYSISTEMPLATE , 
                                    logdate=getdate() , 
                                    logtime=getdate() ,
                                    loguser=@loguser, 
                                    rfqname=@rfqname ,
                                    status=@status,
                                    memo=@memo, 
                                    HASCOSTDETAILS=@HASCOSTDETAILS,
                                    FileName=@FileName
                                    WHERE RFQCODE=@RFQCODE AND WorkPoint=@workpoint
                                    
                                END";
                    // STATUS 1 saves the request as Publish and any other value saves it as New.
                    SqlParameter[] sqlParams = new SqlParameter[]
                            {
                            new SqlParameter("@begindate",details.BEGINDATE),
                            new SqlParameter("@COSTANALYSISTEMPLATE",details.COSTANALYSISTEMPLATE),
                            new SqlParameter("@costtype",details.COSTTYPE),
                            new SqlParameter("@createuser",userName),
                            new SqlParameter("@ISUNIFYANALYSISTEMPLATE",details.ISUNIFYANALYSISTEMPLATE),
                            new SqlParameter("@loguser",userName),
                            new SqlParameter("@poct",details.POCT),
                            new SqlParameter("@rfqname",details.RFQNAME),
                            new SqlParameter("@status", details.STATUS=="1"?"Publish":"New"),
                            new SqlParameter("@workpoint",details.WorkPoint),
                            new SqlParameter("@companycode",details.WorkPoint),
                            new SqlParameter("@rfqcode",details.RFQCODE),
                            new SqlParameter("@memo",details.MEMO),
                            new SqlParameter("@HASCOSTDETAILS",details.HASCOSTDETAILS),
                            new SqlParameter("@FileName",details.FileName),
                            };
                    SqlCommandHelper.CmdExecuteNonQuery(str, sqlParams, cmd);
                    #endregion
                    #region 询价单行号
                    // Line upsert rules match AddRFQByPN: the line is found by ID and its own
                    // WorkPoint, new lines get NewID(), and an update clears Status to NULL.
                    foreach (var item in items)
                    {
                        str = @"IF NOT EXISTS(SELECT * FROM dbo.ICSSORRFQRequestFrom2NORMALITEM WHERE ID='" + EscapeSql(item.ID) + "' and WorkPoint='" + EscapeSql(item.WorkPoint) + @"')
                                BEGIN
                                INSERT INTO dbo.ICSSORRFQRequestFrom2NORMALITEM( 
                                COMPANYCODE,COSTANALYSISTEMPLATE,CREATEDATE,CREATETIME,CREATEUSER,
                                HASCOSTDETAILS,ISINCLUDETAX,ITEMCLASSID,ITEMCODE,ITEMNAME,
                                ITEMTYPE,LOGDATE,LOGTIME,LOGUSER,MEMO,
                                PRINCINGITEMCODE,REFERPRICE,CURRENCY,REQUESTQUANTITY,RFQCODE,
                                RFQITEMREFERCODE,UNIT,ID,workpoint,
                                Requirements,InvStd,InvDesc,ManuFacturer,ManuFacturerInvCode,YearQty,ProjectInfo
                                ,MaterialGrade,CustomerSpecified,TechnicalDirector)
                                VALUES  ( 
                                '" + EscapeSql(details.WorkPoint) + "','" + EscapeSql(item.COSTANALYSISTEMPLATE) + @"',getdate(),getdate(),'" + userName + @"',
                                '" + EscapeSql(item.HASCOSTDETAILS) + @"','" + EscapeSql(item.ISINCLUDETAX) + "','" + EscapeSql(item.ITEMCLASSID) + "','" + EscapeSql(item.ITEMCODE) + "','" + EscapeSql(item.ITEMNAME) + @"',
                                '" + EscapeSql(item.ITEMTYPE) + @"',getdate(),getdate(),'" + userName + "','" + EscapeSql(item.MEMO) + @"',
                                '" + EscapeSql(item.PRINCINGITEMCODE) + "', " + Convert.ToDecimal(item.REFERPRICE).ToString() + ",'" + EscapeSql(item.CURRENCY) + @"'," + Convert.ToDecimal(item.REQUESTQUANTITY).ToString() + @",'" + EscapeSql(details.RFQCODE) + "','" + EscapeSql(item.RFQITEMREFERCODE) + @"','" + EscapeSql(item.UNIT) + @"',NewID(),'" + EscapeSql(details.WorkPoint) + "','" + EscapeSql(item.Requirements) + "','" + EscapeSql(item.InvStd) + "','" + EscapeSql(item.InvDesc) + "','" + EscapeSql(item.ManuFacturer) + "', '" + EscapeSql(item.ManuFacturerInvCode) + "', '" + item.YearQty.ToString() + "', '" + EscapeSql(item.ProjectInfo) + "', '" + EscapeSql(item.MaterialGrade) + "', '" + EscapeSql(item.CustomerSpecified) + @"','" + EscapeSql(item.TechnicalDirector) + @"'
                                )
                                END 
                                ELSE
                                BEGIN
                                	UPDATE dbo.ICSSORRFQRequestFrom2NORMALITEM SET
                                    MEMO='" + EscapeSql(item.MEMO) + @"' ,
                                    Requirements='" + EscapeSql(item.Requirements) + @"' ,
                                    REQUESTQUANTITY=" + Convert.ToDecimal(item.REQUESTQUANTITY).ToString() + @", 
                                    HASCOSTDETAILS='" + EscapeSql(item.HASCOSTDETAILS) + @"' , 
                                    RFQITEMREFERCODE='" + EscapeSql(item.RFQITEMREFERCODE) + @"' , 
                                    LOGDATE=getdate() ,
                                    LOGTIME=getdate(), 
                                    LOGUSER='" + userName + @"',
                                    Status=NULL
                                    WHERE ID='" + EscapeSql(item.ID) + "' AND WorkPoint='" + EscapeSql(item.WorkPoint) + @"'
                                END
                              ";
                        SqlCommandHelper.CmdExecuteNonQuery(str, cmd);
                    }

                    #endregion
                    // Manually entered items are added to inventory inside the same transaction,
                    // as in AddRFQByPN.
                    foreach (var item in items)
                    {
                        if (item.Source == "手工")
                        {
                            str = @"INSERT INTO dbo.ICSINVENTORY
                                ( 
                                    ID
                                  ,INVCODE
                                  ,INVNAME
                                  ,INVUOM
                                  ,INVSTD
									  ,INVTYPE
									  ,INVCLASS
									  ,INVEXPORTIMPORT
									  ,MUSER
									  ,MUSERName
									  ,MTIME
									  ,WorkPoint
                                )
                                 VALUES  ( 
                                    @ID
                                  ,@INVCODE
                                  ,@INVNAME
                                  ,@INVUOM
                                  ,@INVSTD
									  ,@INVTYPE
									  ,@INVCLASS
									  ,@INVEXPORTIMPORT
									  ,@MUSER
									  ,@MUSERName
									  ,Getdate()
									  ,@WorkPoint
                                    )
                               ";
                            SqlParameter[] sqlInvParams = new SqlParameter[]
                            {
                            new SqlParameter("@ID",item.ID),
                            new SqlParameter("@INVCODE",item.ITEMCODE),
                            new SqlParameter("@INVNAME",item.ITEMNAME),
                            new SqlParameter("@INVUOM",item.UNIT),
                            new SqlParameter("@INVSTD",item.InvStd),
                            new SqlParameter("@INVTYPE","生产类型"),
                            new SqlParameter("@INVCLASS","生产类型"),
                            new SqlParameter("@INVEXPORTIMPORT","生产类型"),
	                        new SqlParameter("@WorkPoint",details.WorkPoint),
	                        new SqlParameter("@MUSER",userCode),
	                        new SqlParameter("@MUSERName",userName),
                            };
                            SqlCommandHelper.CmdExecuteNonQuery(str, sqlInvParams, cmd);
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
                    if (cnn.State == System.Data.ConnectionState.Open)
                    {
                        cnn.Close();
                    }
                    cnn.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// 根据询价单号获取存货信息
        /// </summary>
        /// <param name="rfqno"></param>
        /// <returns></returns>
        public DataTable GetInvTable(string rfqno)
        {
            // Reads the RFQ lines with Status, without Purchasing, then converts them to strings
            // and merges the session rows, as GetInvTabByPN does.
            string str = @"select companycode as 公司代码,COSTANALYSISTEMPLATE as 成本分析模板 ,CREATEDATE as 创建日期,
                            CreateTime as 创建时间,CREATEUSER as 创建用户,HASCOSTDETAILS as 成本明细,ISINCLUDETAX as 是否含税,
                            ITEMCLASSID as 物料分类代码,b.itemcode as 物料代码,b.itemname as 物料名称,
                            CASE b.ITEMTYPE WHEN 'Real' then '正式物料' else '临时物料' end as 物料类型,a.invstd as 物料规格,
                            logdate as 更新日期,logtime as 更新时间,LOGUSER as 更新用户,memo as 备注,PRINCINGITEMCODE as 定价物料编码,
                            REFERPRICE as 参考价格,CURRENCY as 币种,REQUESTQUANTITY as 预计需求量,RFQCODE as 询价单编码,
                            RFQITEMREFERCODE as 文件路径,startdate as 有效期开始,Requirements as 技术要求,RFQITEMREFERCODE as HiddenFile,Status,
                            unit as 单位,B.ID,b.workpoint,b.InvDesc AS 物料描述,b.ManuFacturer AS 制造商,ManuFacturerInvCode AS 制造商编码,YearQty AS 年用量,ProjectInfo AS 项目信息,MaterialGrade AS 物料等级,CustomerSpecified AS 是否为客户指定,TechnicalDirector AS 技术负责人
                            from lantaviaSORRFQ2NORMALITEM b
                            left  join ICSINVENTORY a on a.invcode=b.itemcode and a.workpoint=b.workpoint
                           where RFQCODE='" + rfqno + @"'
                            ";
            DataTable dt1 = Repository().FindDataSetBySql(str).Tables[0];
            DataTable dt2 = dt1.Clone();
            foreach (DataColumn col in dt2.Columns)
                col.DataType = typeof(string);
            foreach (DataRow dr1 in dt1.Rows)
            {
                DataRow dr2 = dt2.NewRow();
                foreach (DataColumn col in dt2.Columns)
                    dr2[col.ColumnName] = dr1[col.ColumnName].ToString();
                dt2.Rows.Add(dr2);
            }
            if (Invmes.Rows.Count > 0)
                dt2.Merge(Invmes, false);
            return dt2;
        }
        /// <summary>
        /// 询价单定价列表数据
        /// </summary>
        /// <param name="queryJson">查询参数</param>
        /// <param name="jqgridparam">表格参数</param>
        /// <returns>返回列表数据</returns>
        public DataTable GetGridPriceByPN(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            JObject jobj = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            // Only detail rows in PricingApprove status with a non-empty item code appear. The
            // shown price prefers the buyer price when it is non-zero: a buyer price of 0 with a
            // quote of 12.5 shows 12.5, and a buyer price of 11 shows 11.
            string sqlstr = @"	select distinct a.RFQCODE,a.RFQCODE AS FPRFQCODE  ,d.ITEMCODE,d.ITEMNAME,c.VENDORCODE,CASE WHEN ISNULL(e.QUOBUYERPRICE,0)<>0 THEN e.QUOBUYERPRICE ELSE e.QUOPRICE END AS QUOPRICE,e.UNIT,
							e.CURRENCY,f.invSTD,j.VenName cVenName,j.VenCode cVenCode,e.QUOSTATUS,a.WorkPoint
				FROM ICSSORRFQ a
				LEFT JOIN ICSSORQUOTATION c ON a.RFQCODE= c.RFQCODE 
				left join dbo.ICSSORRFQ2NORMALITEM d on a.RFQCODE=d.RFQCODE 
				left join ICSINVENTORY f on d.ITEMCODE=f.INVCODE AND a.WorkPoint=f.WorkPoint
				left join LANTAVIAVendor j on c.VENDORCODE=j.venCode AND c.WorkPoint=j.WorkPoint
				left join lantaviaSORQUODETAILNORMAL e on c.QUOTATIONCODE=e.QUOTATIONCODE AND d.ITEMCODE=e.ITEMCODE
				left join Sys_SRM_ItemsDetail h on h.F_ItemCode=a.purteam
				where   e.QUOSTATUS='PricingApprove' and isnull(d.ITEMCODE,'' )<>''
                            ";
            // The vendor filters paste their value inside in('...'), so a value A','B selects two
            // vendors, A and B.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                //询价单编号
                if (!string.IsNullOrWhiteSpace(jobj["RFQCODE"].ToString()))
                {
                    sqlstr = sqlstr + " and a.RFQCODE like '%' + @RFQCODE + '%' ";
                    parameter.Add(new SqlParameter("@RFQCODE", jobj["RFQCODE"].ToString()));
                }
                //采购组
                if (!string.IsNullOrWhiteSpace(jobj["PURTEAM"].ToString()))
                {
                    sqlstr = sqlstr + " and h.F_ItemName like '%' + @PURTEAM + '%' ";
                    parameter.Add(new SqlParameter("@PURTEAM", jobj["PURTEAM"].ToString()));
                }
                //物料编码
                if (!string.IsNullOrWhiteSpace(jobj["ITEMCODE"].ToString()))
                {
                    sqlstr = sqlstr + " and d.ITEMCODE like '%' + @ITEMCODE + '%' ";
                    parameter.Add(new SqlParameter("@ITEMCODE", jobj["ITEMCODE"].ToString()));
                }
                //物料名称
                if (!string.IsNullOrWhiteSpace(jobj["ITEMName"].ToString()))
                {
                    sqlstr = sqlstr + " and d.ITEMNAME like '%' + @ITEMName + '%' ";
                    parameter.Add(new SqlParameter("@ITEMName", jobj["ITEMName"].ToString()));
                }
                //物料规格
                if (!string.IsNullOrWhiteSpace(jobj["INVSTD"].ToString()))
                {
                    sqlstr = sqlstr + " and f.INVSTD like '%' + @INVSTD + '%' ";
                    parameter.Add(new SqlParameter("@INVSTD", jobj["INVSTD"].ToString()));
                }
                //供应商编码
                if (!string.IsNullOrWhiteSpace(jobj["Vencode"].ToString()))
                    sqlstr = sqlstr + " and j.VenCode in( '" + jobj["Vencode"].ToString() + "') ";
                //供应商名称
                if (!string.IsNullOrWhiteSpace(jobj["VenName"].ToString()))
                    sqlstr = sqlstr + " and j.VenName in( '" + jobj["VenName"].ToString() + "') ";
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                sqlstr += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            return Repository().FindTablePageBySql(sqlstr.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// 询价单定价同意
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string AgreeByPN(string json)
        {
            string ERPOpen = ConfigurationManager.ConnectionStrings["ERPOpen"].ConnectionString;
            DateTime defaultDate = new DateTime(2099, 12, 31, 00, 00, 00, 000);
            String result = "";
            try
            {
                string Erpbuid = Guid.NewGuid().ToString();
                // Each element must carry rfqno, ITEMCODE, Remark and a ZBVendorCode array. A
                // parse or SQL failure comes back as the exception message rather than as a thrown
                // exception.
                JArray ja1 = JArray.Parse(json);

                bool Point;
                string str = string.Empty;
                for (int i = 0; i < ja1.Count; i++)
                {
                    // Each ZBVendorCode entry is compared with the vendor's VenName column, so the
                    // entries act as vendor names.
                    JToken[] ob1 = ja1[i]["ZBVendorCode"].ToArray();
                    for (int f = 0; f < ob1.Length; f++)
                    {
                        string VenName = EscapeSql(ob1[f].ToString());
                        //处理询价单物料定价批量修改
                        #region
                        string bre1 = "";
                        //定价物料单
                        bre1 = @"SELECT ITEMCODE,ITEMNAME,UNIT,1 AS bTaxCost,1 AS iSupplyType,'人民币' cExch_Name,a.WorkPoint,'' AS  dEnableDate,'' AS dDisableDate 
                            ,a.QUOTATIONCODE,b.VENDORCODE FROM lantaviaSORQUODETAILNORMAL a
                            LEFT JOIN lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint
                            LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                            where b.RFQCODE='" + EscapeSql(ja1[i]["rfqno"]?.ToString()) + "' and ITEMCODE='" + EscapeSql(ja1[i]["ITEMCODE"]?.ToString()) + "' and c.VenName='" + VenName + "'";
                        //报价单
                        DataTable pricePointQuant1 = Repository().FindTableBySql(bre1.ToString());

                        // Treats VENDORMEMO as a tax percentage to derive a pre-tax unit price: a
                        // quote of 113 with 13 gives ROUND(113/1.13, 2) = 100.00.
                        bre1 = @"SELECT  0 AS  iLowerLimit, REQUESTQUANTITY AS iUpperLimit, QUOPRICE as iTaxUnitPrice ,b.VENDORMEMO AS iTaxRate,ROUND(ROUND( QUOPRICE,2)/(1+(b.VENDORMEMO/CAST(100 AS float))),2)  AS iUnitPrice,a.WorkPoint,a.QUOTATIONCODE,b.VENDORCODE   FROM lantaviaSORQUODETAILNORMAL a
                            LEFT JOIN lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint 
                            LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                            where b.RFQCODE='" + EscapeSql(ja1[i]["rfqno"]?.ToString()) + "' and ITEMCODE='" + EscapeSql(ja1[i]["ITEMCODE"]?.ToString()) + "' and c.VenName='" + VenName + "'";
                        DataTable pricePointPrice1 = Repository().FindTableBySql(bre1.ToString());

                        List<ICSSSSROCS> ICSSSSROCS1 = new List<ICSSSSROCS>();
                        // For every matched quotation detail row, the same batch runs again. It
                        // sets that RFQ/item/vendor detail to PricingApprove, sets the RFQ header
                        // to PricingApprove, and writes Remark onto the RFQ line. result is
                        // overwritten each time, so the last batch decides the message; no
                        // matching row leaves it unchanged.
                        for (int j = 0; j < pricePointQuant1.Rows.Count; j++)
                        {
                            Point = true;

                            bre1 = @"update a
                                set a.QUOSTATUS='PricingApprove'
                                from lantaviaSORQUODETAILNORMAL a 
        left join lantaviaSORQUOTATION b ON a.QUOTATIONCODE=b.QUOTATIONCODE AND a.WorkPoint=b.WorkPoint
                                LEFT JOIN dbo.LANTAVIAVendor c ON b.VENDORCODE=c.VenCode AND b.WorkPoint=c.WorkPoint
                               where b.RFQCODE='" + EscapeSql(ja1[i]["rfqno"]?.ToString()) + "' and ITEMCODE='" + EscapeSql(ja1[i]["ITEMCODE"]?.ToString()) + "' and c.VenName='" + VenName + "'";
                            bre1 += @" UPDATE lantaviaSORRFQ SET STATUS='PricingApprove' where RFQCODE='" + EscapeSql(ja1[i]["rfqno"]?.ToString()) + "' UPDATE lantaviaSORRFQ2NORMALITEM SET Remark='" + EscapeSql(ja1[i]["Remark"]?.ToString()) + "' where RFQCODE='" + EscapeSql(ja1[i]["rfqno"]?.ToString()) + "' and ITEMCODE='" + EscapeSql(ja1[i]["ITEMCODE"]?.ToString()) + "'";
                            int GX = DbHelper.ExecuteNonQuery(CommandType.Text, bre1);
                            if (!(GX > 0)) result = "保存失败" + str;
                            else result = "保存成功";
                        }
                        #endregion
                    }

                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return result;
        }
        /// <summary>
        /// 根据导入模板采购询价单抬头和行表
        /// </summary>
        /// <param name="savePath">上传路径</param>
        /// <param name="ID">临时表ID</param>
        /// <param name="BidCode">询价单号</param>
        /// <returns></returns>
        public DataTable SetData_PR(string savePath, string ID, string BidCode,string WorkPoint)
        {
            // Opens a connection and transaction, but only reads and checks the uploaded Excel
            // file; nothing is written, and finally closes the connection.
            string sqlStr = "";
            string connctionString = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
            SqlConnection cnn = new SqlConnection(connctionString);
            cnn.Open();
            SqlTransaction sqlTran = cnn.BeginTransaction();
            SqlCommand cmd = new SqlCommand();
            cmd.Transaction = sqlTran;
            cmd.Connection = cnn;
            DataTable dt = null;
            try
            {
                string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
                string userName = OperatorProvider.Provider.GetCurrent().UserName;
                string Iscontinue = "";
                int e = 0;
                dt = FileToExcel.ExcelToTable(savePath);

                // ToTable with true keeps distinct rows over the listed columns, so duplicate rows
                // are checked once. A sheet missing any listed column fails here.
                DataTable table1 = dt.DefaultView.ToTable(true, new string[] {"物料代码","物料名称",
                "计划采购数量","单位","交期","物料规格","物料描述","制造商编码","制造商","年用量","项目信息","物料等级","是否为客户指定","技术负责人","备注" });
                // Fields are checked in a fixed order, and the first empty one throws with its own
                // message; the catch adds a final exclamation mark. Remarks are not checked. The
                // full sheet table is returned, not the distinct copy.
                foreach (DataRow dr in table1.Rows)
                {
                    e++;
                    string id = Guid.NewGuid().ToString();
                    if (string.IsNullOrWhiteSpace(dr["物料代码"].ToString()))
                        throw new Exception("物料代码不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["物料名称"].ToString()))
                        throw new Exception("物料名称不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["计划采购数量"].ToString()))
                        throw new Exception("计划采购数量不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["单位"].ToString()))
                        throw new Exception("单位不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["交期"].ToString()))
                        throw new Exception("交期不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["物料规格"].ToString()))
                        throw new Exception("物料规格不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["物料描述"].ToString()))
                        throw new Exception("物料描述不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["制造商编码"].ToString()))
                        throw new Exception("制造商编码不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["制造商"].ToString()))
                        throw new Exception("制造商不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["年用量"].ToString()))
                        throw new Exception("年用量不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["项目信息"].ToString()))
                        throw new Exception("项目信息不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["物料等级"].ToString()))
                        throw new Exception("物料等级不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["是否为客户指定"].ToString()))
                        throw new Exception("是否为客户指定不能为空！");
                    if (string.IsNullOrWhiteSpace(dr["技术负责人"].ToString()))
                        throw new Exception("技术负责人不能为空！");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + "！");
            }
            finally
            {
                if (cnn.State == System.Data.ConnectionState.Open)
                {
                    cnn.Close();
                }
                cnn.Dispose();
            }
            return dt;
        }
        /// <summary>
        /// 判断物料是否存在
        /// </summary>
        /// <param name="InvCode"></param>
        /// <returns></returns>
        public string ISHave(string InvCode)
        {
            // Returns 0 when the inventory item exists and 1 when it does not. A null code binds
            // as an empty string.
            string abc = "";
            string sql = @"SELECT * FROM  LANTAVIAInventory WHERE InvCode=@InvCode";
            DataTable _dtb = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@InvCode", InvCode ?? "") });
            if (_dtb != null && _dtb.Rows.Count > 0)
            {
                abc = "0";
            }
            else
            {
                abc = "1";
            }
            return abc;
        }
        /// <summary>
        /// 获取指定采购员&供应商编码
        /// </summary>
        /// <param name="VenCode"></param>
        /// <returns></returns>
        public string GetPurchasing(string VenCode)
        {
            string str = string.Empty;
            string Vecode = "";
            string UserCode = string.Empty;
            try
            {
                // The argument is bound as an item code. The query returns the Purchasing of the
                // first grouped row it yields, or an empty string when no line for the item has a
                // buyer.
                str = @"SELECT TOP 1 MAX(LOGTIME),Purchasing FROM dbo.ICSSORRFQ2NORMALITEM WHERE ITEMCODE=@ITEMCODE AND Purchasing IS NOT NULL GROUP BY Purchasing  ";
                DataTable _dtb = SqlHelper.GetDataTableBySql(str, new SqlParameter[] { new SqlParameter("@ITEMCODE", VenCode ?? "") });
                if (_dtb != null && _dtb.Rows.Count > 0)
                {
                    Vecode = _dtb.Rows[0]["Purchasing"].ToString();
                }

                return Vecode;

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// 采购员询报价供应商附件下载
        /// </summary>
        /// <returns></returns>
        public DataTable GetVenDorFileSSORByPN(string FPRFQCODE)
        {
            DataTable _dtb = new DataTable();
            // Lists each quotation's attachment, vendor code and quotation code for the given RFQ.
            // A vendor with several user accounts appears once per account because of the user
            // join.
            string str = @"			SELECT b.GYSFile,b.VENDORCODE,b.QUOTATIONCODE,c.F_Account FROM LantaViaSORRFQ a
                           LEFT JOIN ICSSORQUOTATION b ON a.RFQCODE=b.RFQCODE AND a.workpoint=b.WorkPoint
						   left join Sys_SRM_User c on b.VENDORCODE=c.F_VenCode
                           WHERE a.RFQCODE=@FPRFQCODE";
            _dtb = SqlHelper.GetDataTableBySql(str, new SqlParameter[] { new SqlParameter("@FPRFQCODE", FPRFQCODE ?? "") });
            return _dtb;

        }
        /// <summary>
        /// 获取历史成交信息
        /// </summary>
        /// <param name="FPRFQCODE"></param>
        /// <returns></returns>
        public DataTable SORRFQCourseHistoryInfoCahrsByPN(string FPRFQCODE, string workpoint, string ITEMCODE)
        {
            // Reads the price history rows that SaveQuotationByPN appends on every save, joined
            // through the quotation detail ID. ROW_NUMBER restarts for each vendor and counts in
            // time order, so a vendor's three prices get num 1, 2 and 3.
            string str = @"   SELECT
                            DISTINCT
                            ROW_NUMBER() OVER(PARTITION BY b.VENDORCODE ORDER BY a.CreateTime ASC) AS num,d.VenName AS SupplierCode, a.Price as QUOPRICE,a.CreateTime as LOGDATE
                           FROM lantaviaSORQUOTATION b  
				  LEFT JOIN lantaviaSORRFQ2VENDOR e ON b.RFQCODE=e.RFQCODE AND b.WorkPoint=e.WorkPoint AND b.VENDORCODE=e.VENDORCODE
			  	 LEFT JOIN lantaviaSORQUODETAILNORMAL c   ON c.RFQCODE=e.RFQCODE AND e.WorkPoint=c.WorkPoint AND c.QUOTATIONCODE=b.QUOTATIONCODE
				  LEFT JOIN  dbo.LANTAVIAQuoteHistory a ON a.QuotationID=c.ID AND a.WorkPoint=c.WorkPoint 
				  LEFT JOIN dbo.LANTAVIAVendor d ON b.VENDORCODE=d.VenCode AND b.WorkPoint=d.WorkPoint
                            WHERE c.RFQCODE=@FPRFQCODE  AND c.workpoint=@workpoint  AND c.ITEMCODE =@ITEMCODE  ORDER BY a.CreateTime ASC ";
            DbParameter[] parameters = new DbParameter[]
            {
                new SqlParameter("@FPRFQCODE", FPRFQCODE ?? ""),
                new SqlParameter("@workpoint", workpoint ?? ""),
                new SqlParameter("@ITEMCODE", ITEMCODE ?? "")
            };
            return Repository().FindTableBySql(str.ToString(), parameters);
        }
        /// <summary>
        /// 定价物料表       
        /// </summary>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetGridMaterialByPN(ref Pagination jqgridparam, string ITEMCODE, string VenCode, string FPRFQCODE)
        {
            DataTable dt = new DataTable();

            // The operator's Location, trailing comma removed, is put into the IN list by
            // string.Format. The query has no other braces, so {0} is the only placeholder.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            List<DbParameter> parameter = new List<DbParameter>();
            // The inner joins drop detail rows without a header, RFQ, vendor record or second
            // header match. Sources shows the inquiry label when COMPARECODE is empty and the
            // comparison label otherwise, and SourcesNum shows the matching number.
            string sql = @" select a.QUOSTATUS,a.ITEMCODE ,a.ITEMNAME,b.VENDORCODE,CASE WHEN ISNULL(a.QUOBUYERPRICE,0)<>0 THEN a.QUOBUYERPRICE ELSE a.QUOPRICE END AS QUOPRICE,a.UNIT,a.CURRENCY,hh.PURCHUGNAME,j.VenName,
							 dd.TAXRATECODE,cc.paymentClause,a.COSTDETAILSREFERCODE,h.F_ItemName as PURTEAM,
							 case when isnull(a.COMPARECODE,'')='' then '询价' else '比价' end as Sources,
							 case when isnull(a.COMPARECODE,'')='' then a.RFQCODE else a.COMPARECODE end as SourcesNum,ii.INVSTD as INVTYPE
							from lantaviaSORQUODETAILNORMAL a
							inner join lantaviaSORQUOTATION b on a.QUOTATIONCODE=b.QUOTATIONCODE and a.WorkPoint=b.WorkPoint
							inner join dbo.ICSSORRFQ c on a.RFQCODE=c.RFQCODE  and a.WorkPoint=c.workpoint
							inner join LANTAVIAVendor j on  b.VENDORCODE=j.VenCode and a.WorkPoint=j.WorkPoint 
							inner join lantaviaSORQUOTATION cc  on a.QUOTATIONCODE=cc.QUOTATIONCODE and a.WorkPoint=cc.WorkPoint
							left join lantaviaVENDORTAXRATE dd on cc.VENDORCODE=dd.VENDORCODE and a.WorkPoint=dd.WorkPoint
							left join Sys_SRM_ItemsDetail h on h.F_ItemCode=c.purteam 
							left join dbo.ICSPURCHUG hh on c.PURCHUGCODE=hh.PURCHUGCODE 
                            left join dbo.ICSINVENTORY ii on a.ITEMCODE=ii.INVCODE and a.WorkPoint=ii.WorkPoint
where a.ITEMCODE=@ITEMCODE and cc.VENDORCODE=@VenCode and c.RFQCODE=@FPRFQCODE and a.WorkPoint in({0}) ";
            sql = string.Format(sql, WorkPoint);
            parameter.Add(new SqlParameter("@ITEMCODE", ITEMCODE ?? ""));
            parameter.Add(new SqlParameter("@VenCode", VenCode ?? ""));
            parameter.Add(new SqlParameter("@FPRFQCODE", FPRFQCODE ?? ""));

            return Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        ///保存询价单报价
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public String SaveQuotationByPN(string keyValue)
        {
            // Turns the submitted quotations into one SQL batch covering header upserts, detail
            // upserts and history inserts, runs it in one call, and returns an empty string on
            // success.
            string sqlStr = "";
            string Message = string.Empty;
            JArray jsonObj = (JArray)JsonConvert.DeserializeObject(keyValue);

            string UserCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string UserName = OperatorProvider.Provider.GetCurrent().UserName;
            foreach (JToken obj in jsonObj)
            {
                JObject jobj = (JObject)obj;
                // Only the newly appended template is passed to FormatSql. Text formatted in
                // earlier iterations may contain braces from user data, which string.Format would
                // misread or reject with a FormatException.
                int headStart = sqlStr.Length;
                // The header is matched on quotation code and work point. An existing header has
                // only the vendor memo, log fields, work point and attachment updated.
                sqlStr += @"  
                           IF NOT EXISTS(SELECT * FROM dbo.ICSSORQUOTATION WHERE QUOTATIONCODE='{4}'and WorkPoint = '{8}')
                            BEGIN
                                INSERT INTO dbo.ICSSORQUOTATION 
                                (
                                 ID,  BUYERMEMO,COMPANYCODE,CREATEDATE,CREATETIME,CREATEUSER,LOGDATE,LOGTIME, LOGUSER, PROCESSDATE, QUOTATIONCODE,
								  QUOTEDATE,RFQCODE, VENDORCODE,VENDORMEMO,WorkPoint,GYSFile
                                )
                                VALUES 
                                (newid(),'{0}','{1}',getdate(),getdate(),'{2}',getdate(),getdate(),'{3}',getdate(),'{4}',getdate(),'{5}','{6}','{7}','{8}','{9}')
                            END
                                ELSE
                            BEGIN
                                UPDATE dbo.ICSSORQUOTATION
                                SET VENDORMEMO='{7}',LOGDATE=getdate(),LOGTIME=getdate(),LOGUSER='{3}', WorkPoint='{8}',GYSFile='{9}'
                                WHERE QUOTATIONCODE='{4}' and WorkPoint = '{8}'
                            END   ";
                // Placeholders map in order: {0} MEMO, {1} company (WorkPoint), {2} and {3}
                // UserCode, {4} QuotationNo, {5} RFQCODE, {6} VENDORCODE, {7} Description as
                // vendor memo, {8} WorkPoint and {9} GYSFile. Each key must exist in the JSON.
                sqlStr = sqlStr.Substring(0, headStart) + FormatSql(sqlStr.Substring(headStart), jobj["MEMO"].ToString(),
                    jobj["WorkPoint"].ToString(), UserCode, UserCode, jobj["QuotationNo"].ToString(),
                    jobj["RFQCODE"].ToString(), jobj["VENDORCODE"].ToString(), jobj["Description"].ToString(),
                    jobj["WorkPoint"].ToString(), jobj["GYSFile"].ToString());
                // Details holds the detail array. Its text is parsed again, which works whether it
                // arrived as a JSON string or as a nested array.
                JArray details = (JArray)JsonConvert.DeserializeObject(jobj["Details"].ToString());

                foreach (JToken obj1 in details)
                {
                    JObject jobj1 = (JObject)obj1;
                    int detailStart = sqlStr.Length;
                    // A detail is matched on ID alone. The update branch changes the price, memo,
                    // cost file, ADDITION1, TotalPrice and log fields, so EATTRIBUTE20 to
                    // EATTRIBUTE29 are written only when the detail is first inserted.
                    sqlStr += @"   IF NOT EXISTS(SELECT * FROM dbo.ICSSORQUODETAILNORMAL WHERE  ID='{0}')
                              BEGIN
                                    INSERT INTO dbo.ICSSORQUODETAILNORMAL 
                                  (ID, BUYERMEMO, COMPANYCODE, COSTDETAILSREFERCODE, CREATEDATE, 
                                   CREATETIME,CREATEUSER,ITEMCODE,ITEMNAME,LOGDATE,
                                   LOGTIME,LOGUSER,QUOBUYERPRICE,QUOPRICE,QUOTATIONCODE,
                                   QUOTEDATE,REQUESTQUANTITY,RFQCODE,UNIT,VENDORMEMO,
                                   WorkPoint,ADDITION1,EATTRIBUTE20,EATTRIBUTE21,EATTRIBUTE22,
                                   EATTRIBUTE23,EATTRIBUTE24,EATTRIBUTE25,EATTRIBUTE26,EATTRIBUTE27,
                                   EATTRIBUTE28,EATTRIBUTE29,TotalPrice
                                  )
                                  VALUES 
                                  ('{0}','{1}','{2}','{3}',getdate(),
                                    getdate(),'{4}','{5}','{6}',getdate(),
                                    getdate(),'{7}','{8}','{9}','{10}',
                                    getdate(),'{11}','{12}','{13}','{14}',
                                    '{15}','{17}','{18}','{19}','{20}',
                                    '{21}','{22}','{23}','{24}','{25}'
                                    ,'{26}','{27}','{28}')
                              END
                                ELSE
                             BEGIN
                                UPDATE dbo.ICSSORQUODETAILNORMAL
                                SET QUOPRICE='{9}',LOGDATE=getdate(),LOGTIME=getdate(),LOGUSER='{7}',QUOTEDATE=getdate(),WorkPoint='{15}',COSTDETAILSREFERCODE='{3}',VENDORMEMO='{14}',ADDITION1='{17}',TotalPrice='{28}'
                                WHERE ID='{0}'
                             END ";

                    //报价历史信息                                            
                    sqlStr += @"   INSERT INTO dbo.LANTAVIAQuoteHistory 
                                (
                                    ID, QuotationID, EnquiryID, Price, CreateUser, CreateTime,WorkPoint
                                )
                                VALUES 
                                (newid(),'{0}','{16}','{9}','{4}',getdate(),'{15}')";
                    // Mapping in order: {0} detail ID, {9} QUOPRICE (an empty one becomes 0), {16}
                    // EnquiryID, {17} ADDITION1, {18} to {27} EATTRIBUTE20 to EATTRIBUTE29, and
                    // {28} TotalPrice. The appended history insert adds a row on every save, even
                    // when the price has not changed.
                    sqlStr = sqlStr.Substring(0, detailStart) + FormatSql(sqlStr.Substring(detailStart), jobj1["ID"].ToString(), jobj["MEMO"].ToString(),
                        jobj["WorkPoint"].ToString(), jobj1["COSTDETAILSREFERCODE"].ToString(), UserCode, jobj1["ITEMCODE"].ToString(),
                        jobj1["INVNAME"].ToString(), UserCode, jobj1["QUOBUYERPRICE"].ToString(),
                        jobj1["QUOPRICE"].ToString() == "" ? 0 : Convert.ToDecimal(jobj1["QUOPRICE"].ToString()), jobj["QuotationNo"].ToString(), jobj1["REQUESTQUANTITY"].ToString(),
                        jobj["RFQCODE"].ToString(), jobj1["UNIT"].ToString(), jobj1["VENDORMEMO"].ToString(),
                        jobj["WorkPoint"].ToString(), jobj1["EnquiryID"].ToString(), jobj1["ADDITION1"].ToString(),
                        jobj1["EATTRIBUTE20"].ToString(), jobj1["EATTRIBUTE21"].ToString(), jobj1["EATTRIBUTE22"].ToString(), jobj1["EATTRIBUTE23"].ToString(), jobj1["EATTRIBUTE24"].ToString(), jobj1["EATTRIBUTE25"].ToString(), jobj1["EATTRIBUTE26"].ToString(), jobj1["EATTRIBUTE27"].ToString(), jobj1["EATTRIBUTE28"].ToString(), jobj1["EATTRIBUTE29"].ToString(), jobj1["TotalPrice"].ToString());
                }
            }
            try
            {
                // The whole batch runs as one statement. A positive count leaves Message empty,
                // which signals success; a non-positive count or an exception produces text.
                if (SqlHelper.CmdExecuteNonQueryLi(sqlStr) > 0)
                {
                }
                else
                {
                    Message = @"发布报价失败!";
                }
            }
            catch (Exception ex)
            {
                Message += ex.Message;
            }
            return Message;
        }

        /// <summary>
        ///获取采购询报价物料信息
        /// </summary>
        /// <returns></returns>
        public System.Data.DataTable GetPriceInquiryItem(string invcode, ref Pagination jqgridparam, string workpoint, string InvName, string sfqcode)
        {
            // Lists lines of one request that no RFQ line yet points back to through ADDITION2 and
            // item code, so items already turned into an RFQ drop out. Optional code and name
            // filters use bound LIKE patterns.
            List<DbParameter> parameter = new List<DbParameter>();
            DataTable _dtb = new DataTable();
            string sql = "";
            if (!string.IsNullOrEmpty(invcode))
            {
                sql += " and b.itemcode like '%' + @invcode + '%'";
                parameter.Add(new SqlParameter("@invcode", invcode));
            }
            if (!string.IsNullOrEmpty(InvName))
            {
                sql += " and b.itemname like '%' + @InvName + '%'";
                parameter.Add(new SqlParameter("@InvName", InvName));
            }
            string str = @"SELECT  DISTINCT b.itemcode as 物料代码,b.itemname as 物料名称,d.invstd as 物料规格,b.unit as 单位,b.REQUESTQUANTITY as 预计需求量,b.memo as 备注,b.RFQITEMREFERCODE as 文件路径 ,b.ManuFacturer AS 制造商,b.ManuFacturerInvCode AS 制造商料号
                FROM ICSSORRFQRequestFrom a
                LEFT JOIN ICSSORRFQRequestFrom2NORMALITEM b ON a.RFQCODE=b.RFQCODE 
                LEFT JOIN ICSSORRFQ2NORMALITEM c ON b.RFQCODE=c.ADDITION2 AND b.ItemCode=c.ItemCode
                left  join ICSINVENTORY d on d.invcode=b.itemcode and a.workpoint=b.workpoint
                            WHERE  c.RFQCODE IS NULL and a.RFQCODE=@sfqcode and a.workpoint=@workpoint" + sql + "";
            parameter.Add(new SqlParameter("@sfqcode", sfqcode ?? ""));
            parameter.Add(new SqlParameter("@workpoint", workpoint ?? ""));
            return this.Repository().FindTablePageBySql(str.ToString(), parameter.ToArray(), ref jqgridparam);


        }
        /// <summary>
        /// 导出SQ行信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetSQListExport(string RFQCODE, string WorkPoint)
        {
            // Reads one request's lines for export, with the inventory spec joined on item code
            // and work point.
            string sql = @"SELECT b.itemcode 物料代码,
                            b.itemname 物料描述,
                            a.invstd 物料规格,
                            b.unit 单位,
                            REQUESTQUANTITY 预计需求量,
                            memo 询价备注 
                           FROM ICSSORRFQRequestFrom2NORMALITEM b
				           left  join ICSINVENTORY a on a.invcode=b.itemcode and a.workpoint=b.workpoint
                           where RFQCODE=@RFQCODE";
            DataTable dataTable = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@RFQCODE", RFQCODE ?? "") });
            return dataTable;
        }

        /// <summary>
        /// Makes a value fit inside a single-quoted SQL literal. Null becomes an empty string and
        /// each single quote is doubled, so a'b becomes a''b.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        // A list arrives as its values joined by the three characters ',' (the text between the outer quotes of an IN list).
        private static string InParameters(string list, string prefix, List<SqlParameter> parameters)
        {
            // Splitting on the three-character separator gives one bound parameter per value:
            // X','Y yields @id0 = X and @id1 = Y and returns @id0,@id1. A null or empty list still
            // yields one parameter holding an empty string.
            List<string> names = new List<string>();
            foreach (string value in (list ?? "").Split(new[] { "','" }, StringSplitOptions.None))
            {
                names.Add("@" + prefix + names.Count);
                parameters.Add(new SqlParameter(names[names.Count - 1], value));
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// Escapes every argument with EscapeSql before string.Format fills the template, so each
        /// value lands as text with its quotes doubled.
        /// </summary>
        private static string FormatSql(string template, params object[] args)
        {
            return string.Format(template, args.Select(a => (object)EscapeSql(a)).ToArray());
        }
    }
}
