/*
 * Manages supplier invoice documents, with headers in LANTAVIAInvoiceNew and lines in
 * LANTAVIAInvoiceNewDetail, from creation to ERP posting, along with the lot, carton and
 * delivery-note (ASN) queries and maintenance that sit beside them. The grid methods start from a
 * fixed SELECT and add a LIKE or range clause for each non-blank key in a JSON query. They then
 * narrow the rows by the current operator's role and location and hand the text to the repository
 * pager. Mutating methods turn comma-separated key strings into numbered SQL parameters through
 * BuildInList. An invoice gets a serial DocNo, is filled from received-goods lines, is published
 * (Status 1), and is then posted to the ERP, either by writing into the ERP database inside one
 * transaction or by posting JSON to an HTTP endpoint, after which Status becomes 2. Many entry
 * points expect key strings wrapped in one extra character at each end and strip those two
 * characters before use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Repository;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Net;
using AlviZo.Domain._03_Entity.SRM;
using Newtonsoft.Json;
using System.IO;
using System.Text;

namespace AlviZo.Application
{
    /// <summary>
    /// Application service for invoice, lot, carton and ASN screens. The base RepositoryFactory
    /// supplies Repository(), which every paged grid query goes through. Non-paged reads and all
    /// writes go through SqlHelper instead.
    /// </summary>
    public class InvoiceManageApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// Returns one page of invoice headers in every status for the invoice maintenance grid.
        /// Filters come from queryJson, and operator scoping comes from OperatorProvider.
        /// </summary>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            // Every filter key read below must be present in the JSON. A missing key makes the
            // indexer return null, and the following ToString call then throws
            // NullReferenceException.
            var queryParam = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            // The derived table b has one row per invoice line and purchase-order line, so joining
            // it multiplies header rows. DISTINCT collapses them back to one row per header while
            // still letting the PO, CA and inventory filters act on line data. The CASE
            // expressions turn the numeric Status, InvoiceType and IsERP into display text.
            // CONVERT style 23 formats dates as yyyy-mm-dd.
            var str_sql = @"SELECT DISTINCT a.ID,a.DocNo,a.MUSER,a.MUSERName,CONVERT(VARCHAR(100),a.MTIME,23) AS MTIME,
                           CASE Status WHEN 0 THEN '开立' WHEN 1 THEN '发布' WHEN 2 THEN '记账' WHEN 3 THEN '退回' END STATUS,
                           CASE Status WHEN 0 THEN '开立' WHEN 1 THEN '发布' WHEN 2 THEN '记账' WHEN 3 THEN '退回' END HIDDSTATUS,
                           CASE InvoiceType WHEN 02 THEN '普票' WHEN 01 THEN '专票' END INVOICETYPE,Tax,
                           CASE ISNULL(IsERP, 0) WHEN 0 THEN '否' WHEN 1 THEN '是' END ISERP,
                           SupplierCode,SupplierName,PubUser,CONVERT(VARCHAR(100),PubTime,23) AS PubTime,Remark,PaperNo,a.WorkPoint,a.dVouDate,a.Filename,a.FilePath
                           FROM LANTAVIAInvoiceNew a
						   left join ( select distinct a.DocNo,e.CreatePerson,a.WorkPoint,e.pocode,b.src_CADocNo,e.InvCode FROM LANTAVIAInvoiceNew a 
						   left join LANTAVIAInvoiceNewDetail b on a.DocNo=b.DocNo and a.WorkPoint=b.WorkPoint
						   left join dbo.ICSCANewdetail c on b.Src_CadocNO=c.DocNO  and b.WorkPoint=c.WorkPoint
						   left join dbo.LANTAVIAPurchaseOrder e on c.POCode=e.POCode and c.PORow=e.Sequence and c.WorkPoint=e.WorkPoint) b  on a.DocNo=b.DocNo   and a.WorkPoint=b.WorkPoint
						   left join ICSINVENTORY f on b.InvCode=f.invCode and b.WorkPoint=f.WorkPoint
                           WHERE 1=1";
            //单号
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                // Each optional filter follows the same pattern: a blank value adds nothing, and a
                // non-blank value adds a clause plus a named parameter, so user text never lands
                // in the SQL string itself.
                if (!string.IsNullOrWhiteSpace(queryParam["DocNo"].ToString()))
                {
                    str_sql += " and a.DocNo like '%' + @DocNo + '%' ";
                    parameter.Add(new SqlParameter("@DocNo", queryParam["DocNo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["SupplierCode"].ToString()))
                {
                    str_sql += " and a.SupplierCode like '%' + @SupplierCode + '%' ";
                    parameter.Add(new SqlParameter("@SupplierCode", queryParam["SupplierCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["SupplierName"].ToString()))
                {
                    str_sql += " and a.SupplierName like '%' + @SupplierName + '%' ";
                    parameter.Add(new SqlParameter("@SupplierName", queryParam["SupplierName"].ToString()));
                }
                // TimeFrom and TimeTo are passed as strings and compared with MTIME as inclusive
                // bounds, so SQL Server converts them to datetime.
                if (!string.IsNullOrWhiteSpace(queryParam["TimeFrom"].ToString()))
                {
                    str_sql += " and a.MTIME >= @TimeFrom ";
                    parameter.Add(new SqlParameter("@TimeFrom", queryParam["TimeFrom"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["TimeTo"].ToString()))
                {
                    str_sql += " and a.MTIME <= @TimeTo ";
                    parameter.Add(new SqlParameter("@TimeTo", queryParam["TimeTo"].ToString()));
                }
                // PoCode and CACOde filter on columns of the line-level derived table b. A header
                // matches when any of its lines matches, and DISTINCT then removes the duplicates.
                if (!string.IsNullOrWhiteSpace(queryParam["PoCode"].ToString()))
                {
                    str_sql += " and b.PoCode like '%' + @PoCode + '%' ";
                    parameter.Add(new SqlParameter("@PoCode", queryParam["PoCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["CACOde"].ToString()))
                {
                    str_sql += " and b.src_CADocNo like '%' + @CACOde + '%' ";
                    parameter.Add(new SqlParameter("@CACOde", queryParam["CACOde"].ToString()));
                }

                // InvCode and InvName filter on the inventory table f, which is joined through the
                // line's purchase-order item.
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    str_sql += " and f.InvCode like '%' + @InvCode + '%'";
                    parameter.Add(new SqlParameter("@InvCode", queryParam["InvCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    str_sql += " and f.InvName like '%' + @InvName + '%'";
                    parameter.Add(new SqlParameter("@InvName", queryParam["InvName"].ToString()));
                }
                
            }

            // Operators other than admin only see their own work points. Location is pasted in as
            // the IN list after a trailing comma is trimmed, so it has to already be a valid SQL
            // list of values.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
                str_sql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            // Vendor-role users are limited to invoices whose SupplierCode belongs to a vendor
            // named after their UserName and whose SupplierName equals that UserName. The name is
            // quote-doubled by EscapeText before it is inlined.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
                str_sql += " and a.SupplierCode in (SELECT VenCode FROM LANTAVIAVendor where VenName ='" + EscapeText(OperatorProvider.Provider.GetCurrent().UserName) + "'AND WorkPoint=b.WorkPoint)" +
                    "AND a.SupplierName='" + EscapeText(OperatorProvider.Provider.GetCurrent().UserName) + "'";
            // The pager gets the finished text and parameters and updates jqgridparam (page,
            // total, records) through the ref argument.
            return this.Repository().FindTablePageBySql(str_sql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        //选择的数据中是都全部已生成明细
        public string ChridenList(string keyValue, string WorkPoint)
        {
            // The wrapper character at each end of both arguments is dropped; a string shorter
            // than two characters makes Substring throw. keyValue is then a comma-separated DocNo
            // list, and WorkPoint is used as one value.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string result = "";
            List<SqlParameter> parameters = new List<SqlParameter>();
            // BuildInList adds @DocNo0, @DocNo1, … to parameters first, so @WorkPoint is added
            // afterwards and does not disturb the numbering.
            string sql = @"SELECT DocNo FROM dbo.LANTAVIAInvoiceNewDetail WHERE  DocNo in (" + BuildInList(keyValue, "DocNo", parameters) + ") and WorkPoint=@WorkPoint";
            parameters.Add(new SqlParameter("@WorkPoint", WorkPoint));
            DataTable dt = SqlHelper.GetDataTableBySql(sql, parameters.ToArray());
            int count = dt.Rows.Count;
            // The result is a non-empty message only when none of the given DocNos has a detail
            // row at that work point. If at least one has lines, the empty string means "ok".
            if (!(count > 0))
            {
                result = "该单据无表单明细信息,请点开查看！";
            }
            return result;
        }
        //已发布
        public DataTable GetGridJsonAdmin(string queryJson, ref Pagination jqgridparam)
        {
            // Returns one page of invoice headers for the review screen. It works like GetGridJson
            // but only shows Status 1, 2 or 3, adds a CreatePerson filter, and adds a further
            // per-user rewrite of the query.
            DataTable dt = new DataTable();
            var queryParam = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            // The base WHERE keeps only published, posted or returned documents (Status 1, 2, 3);
            // open documents (Status 0) never appear here.
            var str_sql = @"		  		   SELECT DISTINCT a.ID,a.DocNo,a.MUSER,a.MUSERName,CONVERT(VARCHAR(100),a.MTIME,23) AS MTIME,
                           CASE Status WHEN 0 THEN '开立' WHEN 1 THEN '发布' WHEN 2 THEN '记账' WHEN 3 THEN '退回' END STATUS,
                           CASE Status WHEN 0 THEN '开立' WHEN 1 THEN '发布' WHEN 2 THEN '记账' WHEN 3 THEN '退回' END HIDDSTATUS,
                           CASE a.InvoiceType WHEN 02 THEN '普票' WHEN 01 THEN '专票' END INVOICETYPE,a.Tax,
                           CASE ISNULL(a.IsERP, 0) WHEN 0 THEN '否' WHEN 1 THEN '是' END ISERP,
                           a.SupplierCode,a.SupplierName,a.PubUser,CONVERT(VARCHAR(100),a.PubTime,23) AS PubTime,a.Remark,a.PaperNo,a.WorkPoint,a.dVouDate,a.Filename,a.FilePath
                           FROM LANTAVIAInvoiceNew  a
						   left join ( select distinct a.DocNo,e.CreatePerson,a.WorkPoint,e.pocode,b.src_CADocNo,e.InvCode FROM LANTAVIAInvoiceNew a 
						   left join LANTAVIAInvoiceNewDetail b on a.DocNo=b.DocNo and a.WorkPoint=b.WorkPoint
						   left join dbo.ICSCANewdetail c on b.Src_CadocNO=c.DocNO  and b.WorkPoint=c.WorkPoint
						   left join dbo.LANTAVIAPurchaseOrder e on c.POCode=e.POCode and c.PORow=e.Sequence and c.WorkPoint=e.WorkPoint
                            ) b on a.DocNo=b.DocNo   and a.WorkPoint=b.WorkPoint left join ICSINVENTORY f on b.InvCode=f.invCode and b.WorkPoint=f.WorkPoint WHERE 1=1 AND a.Status IN (1,2,3)";
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                //单号
                if (!string.IsNullOrWhiteSpace(queryParam["DocNo"].ToString()))
                {
                    str_sql += " and a.DocNo like '%' + @DocNo + '%' ";
                    parameter.Add(new SqlParameter("@DocNo", queryParam["DocNo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["SupplierCode"].ToString()))
                {
                    str_sql += " and a.SupplierCode like '%' + @SupplierCode + '%' ";
                    parameter.Add(new SqlParameter("@SupplierCode", queryParam["SupplierCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["SupplierName"].ToString()))
                {
                    str_sql += " and a.SupplierName like '%' + @SupplierName + '%' ";
                    parameter.Add(new SqlParameter("@SupplierName", queryParam["SupplierName"].ToString()));
                }
                // CreatePerson filters on the purchase-order creator carried in the line-level
                // derived table b.
                if (!string.IsNullOrWhiteSpace(queryParam["CreatePerson"].ToString()))
                {
                    str_sql += " and b.CreatePerson like '%' + @CreatePerson + '%' ";
                    parameter.Add(new SqlParameter("@CreatePerson", queryParam["CreatePerson"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["TimeFrom"].ToString()))
                {
                    str_sql += " and a.MTIME >= @TimeFrom ";
                    parameter.Add(new SqlParameter("@TimeFrom", queryParam["TimeFrom"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["TimeTo"].ToString()))
                {
                    str_sql += " and a.MTIME <= @TimeTo ";
                    parameter.Add(new SqlParameter("@TimeTo", queryParam["TimeTo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["PoCode"].ToString()))
                {
                    str_sql += " and b.PoCode like '%' + @PoCode + '%' ";
                    parameter.Add(new SqlParameter("@PoCode", queryParam["PoCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["CACOde"].ToString()))
                {
                    str_sql += " and b.src_CADocNo like '%' + @CACOde + '%' ";
                    parameter.Add(new SqlParameter("@CACOde", queryParam["CACOde"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    str_sql += " and f.InvCode like '%' + @InvCode + '%'";
                    parameter.Add(new SqlParameter("@InvCode", queryParam["InvCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    str_sql += " and f.InvName like '%' + @InvName + '%'";
                    parameter.Add(new SqlParameter("@InvName", queryParam["InvName"].ToString()));
                }
                // ReleaseState narrows the list to one status. Only "1", "2" and "3" add a clause;
                // any other non-blank value leaves the base 1–3 filter as is.
                if (!string.IsNullOrWhiteSpace(queryParam["ReleaseState"].ToString()))
                {
                    string data = queryParam["ReleaseState"].ToString();
                    if (data == "1")
                        str_sql += " and a.Status = '1'";
                    else if (data == "2")
                        str_sql += " and a.Status = '2'";
                    else if (data == "3")
                        str_sql += " and a.Status = '3'";
                }
                    
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
                str_sql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            // Unlike GetGridJson, the vendor subquery here ties the vendor's WorkPoint to the
            // header (a.WorkPoint) rather than to the line table.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
                str_sql += " and a.SupplierCode in (SELECT VenCode FROM LANTAVIAVendor where VenName ='" + EscapeText(OperatorProvider.Provider.GetCurrent().UserName) + "'AND WorkPoint=a.WorkPoint)" +
                    "AND a.SupplierName='" + EscapeText(OperatorProvider.Provider.GetCurrent().UserName) + "'";
            // For every user other than admin, the finished SQL text and the user code are passed
            // to SqlHelper.OrganizeByVendor_F_ParentIdBYDZ, and the text it returns is what gets
            // paged.
            if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
            {
                str_sql = SqlHelper.OrganizeByVendor_F_ParentIdBYDZ(str_sql, OperatorProvider.Provider.GetCurrent().UserCode);
            }
            return this.Repository().FindTablePageBySql(str_sql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Returns the lines of one invoice: ID is the DocNo, and WorkPoint is taken as-is, without
        /// stripping.
        /// </summary>
        public DataTable GetSubGridJson(string ID, ref Pagination jqgridparam, string WorkPoint)
        {
            string str_ITEM = SqlHelper.GetItemsDetails("ERP001", WorkPoint);
            // The text returned for the "ViewsWorkpoint2" item at this work point is inlined as
            // the table or view aliased g, which supplies the amounts iOriMoney, iOriTaxPrice and
            // ioriSum.
            string str_Workpoint = SqlHelper.GetItemsDetails("ViewsWorkpoint2", WorkPoint);
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // Each invoice line is traced back through its CA document and line (c, e) to the
            // joined row in g via EATTRIBUTE1 = AutoID, then to the purchase order f and the
            // inventory j. Missing links yield NULLs, and ISNULL turns the two money columns into
            // 0 in that case.
            var strSql = @"SELECT DISTINCT a.ID,a.InvCode,j.InvName,a.Qty,j.InvUnit AS  InvUom,
                           CAST(a.TaxPriceSell AS DECIMAL(18,2)) AS Price,CAST(g.ioriSum AS DECIMAL(18,2)) AS Total,
                           a.Src_CADocNo AS CACOde,f.POCode,ISNULL(g.iOriMoney,0) AS iOriMoney,ISNULL(g.iOriTaxPrice,0) AS iOriTaxPrice
                           FROM LANTAVIAInvoiceNewDetail a 
                           left join ICSCANew c on a.Src_CADocNo=c.DocNo     and a.WorkPoint=c.WorkPoint 
						   LEFT JOIN ICSCANewdetail e ON c.DocNo=e.DocNo AND a.Src_CADocLineNo=e.DocLineNo AND  a.InvCode=e.InvCode
                            LEFT JOIN " + str_Workpoint + @" g  ON e.EATTRIBUTE1=g.AutoID
						    LEFT JOIN dbo.LANTAVIAPurchaseOrder f ON e.POCode=f.POCode AND e.porow=f.Sequence and e.WorkPoint=f.WorkPoint and e.InvCode=f.InvCode
						   LEFT JOIN ICSINVENTORY j ON f.invcode=j.invCode AND j.WorkPoint=f.WorkPoint
                           WHERE a.DocNo = @DocNo AND a.WorkPoint = @WorkPoint  ";
            // A null ID or WorkPoint becomes an empty string, which then matches no rows.
            parameter.Add(new SqlParameter("@DocNo", ID ?? ""));
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Returns the aggregated lines of one invoice for the edit screen, where queryJson must
        /// hold both DocNo and WorkPoint.
        /// </summary>
        public DataTable GetSubGridJson_Add(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            var queryParam = queryJson.ToJObject();
            string str_ITEM = SqlHelper.GetItemsDetails("ERP001", queryParam["WorkPoint"].ToString());
            // WorkPoint picks which "ViewsWorkpoint" item supplies the inlined amount source g,
            // keyed by the CA line's EATTRIBUTE1.
            string str_Workpoint = SqlHelper.GetItemsDetails("ViewsWorkpoint", queryParam["WorkPoint"].ToString());

            List<DbParameter> parameter = new List<DbParameter>();
            // The derived table b sums Qty per (Src_CADocNo, DocNo, Src_CADocLineNo, InvCode). For
            // example, two invoice lines of 3 and 4 for the same CA line become one row with Qty 7
            // before the CA, PO and inventory joins.
            var strSql = @"SELECT DISTINCT a.ID,a.DocNo AS ASDocNo,e.InvCode,f.InvName,f.InvStd,b.Src_CADocNo AS CACOde, 
                           b.Qty,
                           f.InvStd InvUom,CAST(e.UnitPrice AS DECIMAL(18,2)) AS Price,
                           ISNULL(g.ioriSum,0)  AS Total,
                           CONVERT(VARCHAR(100),a.MTIME,23) AS ASDate,
                           CASE a.Status WHEN 0 THEN '开立' WHEN 1 THEN '发布' WHEN 2 THEN '完成' WHEN 3 THEN '退回' END STATUS,
                           e.POCode AS POCode,CONVERT(VARCHAR(100),e.ReleaseDate,23) AS PODate,a.SupplierCode,a.PaperNo,d.EATTRIBUTE1
                           ,ISNULL(g.iOriMoney,0) AS iOriMoney,ISNULL(g.iOriTaxPrice,0) AS iOriTaxPrice
                           FROM LANTAVIAInvoiceNew a
                           INNER JOIN (select sum(Qty )AS Qty,Src_CADocNo,DocNo,Src_CADocLineNo,InvCode from  LANTAVIAInvoiceNewDetail group by Src_CADocNo,DocNo,Src_CADocLineNo,InvCode) b ON a.DocNo = b.DocNo 
                           LEFT JOIN ICSCANewDetail d on b.Src_CADocNo=d.DocNo and b.Src_CADocLineNo=d.DocLineNo and b.InvCode=d.InvCode
                           left join dbo.LANTAVIAPurchaseOrder e on d.PoCode=e.POCode and d.PoRow=e.Sequence
                           LEFT JOIN " + str_Workpoint + @" g  ON d.EATTRIBUTE1=g.AutoID
                           
                           left join ICSINVENTORY f on d.InvCode=f.INVCODE and d.WorkPoint=f.WorkPoint
                           WHERE a.DocNo = @DocNo ";
            // Only DocNo is bound as a parameter; the WorkPoint key was used only to choose the
            // amount source.
            parameter.Add(new SqlParameter("@DocNo", queryParam["DocNo"].ToString()));
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Returns the lots packed in one carton and, when queryJson is given, also the extra lots
        /// listed in it by ID. This serves a carton-editing grid.
        /// </summary>
        public DataTable GetSubGridJson(string CartonNo, string queryJson, ref Pagination jqgridparam)
        {
            // The operator's Location is pasted into both WHERE clauses as one quoted value, so it
            // is expected to name a single work point here.
            string work = OperatorProvider.Provider.GetCurrent().Location;
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            string strSql = @"SELECT a.ID,c.ItemCODE,d.INVNAME,c.VenderLotNO,c.LOTQTY,c.TYPE
 FROM dbo.ICSITEMLot2Carton a 
 LEFT JOIN dbo.LANTAVIACarton b ON a.CartonNO=b.CartonNO AND a.WorkPoint=b.WorkPoint
 LEFT JOIN dbo.ICSITEMLot c ON a.LotNo_ID=c.ID AND a.WorkPoint=c.WorkPoint
 LEFT JOIN dbo.ICSINVENTORY d ON c.ItemCODE=d.INVCODE AND a.WorkPoint=d.WorkPoint
                            WHERE a.CartonNO=@CartonNo and a.WorkPoint='" + work + "'";
            parameter.Add(new SqlParameter("@CartonNo", CartonNo ?? ""));
            // queryJson is treated as a comma-separated list of ICSITEMLot IDs, not as JSON.
            // Because @CartonNo is already in the list, the generated names start at @ID1, so
            // "5,9" becomes @ID1,@ID2.
            if (!string.IsNullOrEmpty(queryJson))
            {
                // UNION ALL keeps duplicates, so a lot that is both in the carton and listed by ID
                // appears twice.
                strSql += @"UNION ALL
                        SELECT a.ID,a.ItemCODE,b.INVNAME,a.VenderLotNO,a.LOTQTY,a.TYPE FROM 
dbo.ICSITEMLot a 
LEFT JOIN dbo.ICSINVENTORY b ON a.ItemCODE=b.INVCODE AND a.WorkPoint=b.WorkPoint
                        WHERE a.ID IN (" + BuildInList(queryJson, "ID", parameter) + ") and a.WorkPoint='" + work + "'";
            }
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Returns one purchase-order line from ICSPO_PoMain with its item data and with how much
        /// of it already has lots.
        /// </summary>
        public DataTable GetSubGridJsonByCreate(string POCode, string PORow)
        {
            string work = OperatorProvider.Provider.GetCurrent().Location;
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // Subquery c sums LOTQTY of all lots per PO line and work point as CreatedQty. InQty
            // only counts lots that also have a LANTAVIAWareHouseLotInfo row. Both default to 0
            // when the line has no lots.
            string strSql = @"SELECT a.ID, a.POCode,a.PORow,a.PODate,a.ORDERNO,a.VenCode,a.VenName,a.InvCode,
b.INVNAME,b.INVSTD,b.INVDESC,b.INVUOM,a.Quantity,ISNULL(c.CreatedQty,0) AS CreatedQty,isnull(c.InQty,0) as InQty,a.WorkPoint
FROM dbo.ICSPO_PoMain a 
LEFT JOIN dbo.ICSINVENTORY b ON a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
LEFT JOIN (SELECT SUM(x.LOTQTY) CreatedQty,TransNO,TransLine,x.WorkPoint,
SUM(CASE WHEN y.LotNO IS NOT NULL THEN x.LOTQTY ELSE 0 END) AS InQty
FROM dbo.ICSITEMLot x
LEFT JOIN dbo.LANTAVIAWareHouseLotInfo y ON x.LotNO=y.LotNO AND x.WorkPoint=y.WorkPoint
GROUP BY TransNO,TransLine,x.WorkPoint) c ON a.POCode=c.TransNO AND a.PORow=c.TransLine AND a.WorkPoint=c.WorkPoint
WHERE 1=1
                            and a.POCode=@POCode and a.PORow=@PORow and a.WorkPoint='" + work + "'";
            // This read goes through SqlHelper rather than the pager, so it returns every matching
            // row with no paging.
            return SqlHelper.GetDataTableBySql(strSql.ToString(), new SqlParameter("@POCode", POCode ?? ""), new SqlParameter("@PORow", PORow ?? ""));
        }

        //供应商批次
        public DataTable GetVendorLotNo(string VenCode, string WorkPoint)
        {
            // Returns the next vendor lot number from the serial procedure Addins_GetSerialCode,
            // with the table, column and a 2-digit suffix length fixed.
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // The prefix is VenCode followed by today's date as yyyyMMdd, so vendor "V01" yields
            // "V01" plus eight date digits, and the procedure appends the suffix.
            string date = DateTime.Now.ToString("yyyyMMdd");
            string sql = "EXEC Addins_GetSerialCode @WorkPoint,'ICSITEMLotNo','VendorLotNo',@Pre,2";
            return SqlHelper.GetDataTableBySql(sql.ToString(), new SqlParameter("@WorkPoint", WorkPoint ?? ""), new SqlParameter("@Pre", VenCode + date));
        }
        /// <summary>
        ///　生成批次
        /// </summary>
        /// <param name="POCode"></param>
        /// <param name="PORow"></param>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public int CreateItemLotNo(string POCode, string PORow, string keyValue)
        {
            // Creates createPageCount lot rows for one PO line in a single batch and returns the
            // total affected row count. keyValue is JSON with createPageCount, minPackQty,
            // thisCreateQty and VendorLot.
            JObject jo = Json.ToJObject(keyValue);
            int createPageCount = Convert.ToInt32(jo["createPageCount"].ToString());
            decimal minPackQty = Convert.ToDecimal(jo["minPackQty"].ToString());//最小包装量
            decimal thisCreateQty = Convert.ToDecimal(jo["thisCreateQty"].ToString());//本次生成数量
            decimal packQty = minPackQty;//当前生成数
            string workcode = OperatorProvider.Provider.GetCurrent().Location;
            string suppcode = GetVendorCode(POCode, PORow, workcode);
            // Lot numbers are prefixed with the PO line's vendor code and yyMMdd. If GetVendorCode
            // finds no PO line, the prefix is the date alone.
            string Lotno = suppcode + DateTime.Now.ToString("yyMMdd");//批次前缀
            string sql = string.Empty;
            string VendorBtt = jo["VendorLot"].ToString();
            string vencode = OperatorProvider.Provider.GetCurrent().UserCode;
            string venname = OperatorProvider.Provider.GetCurrent().UserName;
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@VenderLotNO", VendorBtt ?? ""));
            parameters.Add(new SqlParameter("@WorkPoint", workcode ?? ""));
            parameters.Add(new SqlParameter("@MUSER", vencode ?? ""));
            parameters.Add(new SqlParameter("@MUSERName", venname ?? ""));
            parameters.Add(new SqlParameter("@POCode", POCode ?? ""));
            parameters.Add(new SqlParameter("@PORow", PORow ?? ""));
            // Every lot gets minPackQty except possibly the last one, which receives whatever
            // remains when full packs would exceed thisCreateQty.
            for (int i = 0; i < createPageCount; i++)
            {
                if (i + 1 == createPageCount)
                {
                    // Worked example: 3 pages, minPackQty 10, thisCreateQty 25. Here 30 > 25, so
                    // the last lot gets 25 − 10×2 = 5 and the lots are 10, 10, 5. With
                    // thisCreateQty 35 the condition fails and all three lots stay at 10.
                    if ((minPackQty * createPageCount) > thisCreateQty)
                    {
                        packQty = thisCreateQty - (minPackQty * (createPageCount - 1));
                    }
                }
                //生成批次
                string batchNo = GetSerialCode(workcode, "ICSITEMLot", "LotNO", Lotno, 5);
                // INSERT…SELECT copies InvCode and ORDERNO from the PO line, so when no
                // ICSPO_PoMain row matches POCode, PORow and WorkPoint, that statement inserts
                // nothing. ACTIVE and the fixed expiry date are constants, and TYPE is a fixed
                // literal.
                sql += string.Format(@"INSERT INTO dbo.ICSITEMLot
                                ( ID ,LotNO ,ItemCODE ,TransNO ,TransLine ,VENDORITEMCODE ,VENDORCODE ,
                                  VenderLotNO ,PRODUCTDATE ,LOTQTY ,ACTIVE ,Exdate ,WorkPoint ,
                                  MUSER ,MUSERName ,MTIME ,TYPE,ORDERNO)
                        SELECT NEWID(),@LotNO{0},InvCode,POCode,PORow,'',NULL,
                        		@VenderLotNO,GETDATE(),@LOTQTY{0},'Y','2999-12-31 00:00:00.000',@WorkPoint,
                        		@MUSER,@MUSERName,GETDATE(),'采购原料',ORDERNO
                        FROM dbo.ICSPO_PoMain WHERE POCode=@POCode AND PORow=@PORow AND WorkPoint=@WorkPoint", i);
                // Per-lot parameters are suffixed with the loop index (@LotNO0, @LOTQTY0, …),
                // matching the {0} placeholders formatted into each INSERT. The shared parameters
                // were added once before the loop.
                parameters.Add(new SqlParameter("@LotNO" + i, batchNo));
                parameters.Add(new SqlParameter("@LOTQTY" + i, packQty));
                sql += @"
";
            }
            // All INSERTs run as one batch, and ExecuteNonQuery returns the rows affected summed
            // over the batch, which is normally createPageCount.
            int num = SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());
            return num;
        }
        /// <summary>
        /// 获取序列
        /// </summary>
        /// <param name="workPointCode">站点</param>
        /// <param name="tbName">表名</param>
        /// <param name="colName">列名</param>
        /// <param name="Pre">前缀</param>
        /// <param name="numLen">数字长度 如00002为末位数字长度为5</param>
        /// <returns></returns>
        public string GetSerialCode(string workPointCode, string tbName, string colName, string Pre, int numLen)
        {
            // Wraps Addins_GetSerialCode, which receives the work point, table, column, prefix and
            // suffix length and returns the next code in its first cell.
            string sqlText = "EXEC Addins_GetSerialCode @WorkPoint,@TbName,@ColName,@Pre,@NumLen";
            DataTable dt = SqlHelper.GetDataTableBySql(sqlText, new SqlParameter("@WorkPoint", workPointCode ?? ""), new SqlParameter("@TbName", tbName ?? ""), new SqlParameter("@ColName", colName ?? ""), new SqlParameter("@Pre", Pre ?? ""), new SqlParameter("@NumLen", numLen));
            // Assumes the procedure returns at least one row; an empty result makes Rows[0] throw.
            return dt.Rows[0][0].ToString();
        }
        /// <summary>
        /// 获取供应商代码
        /// </summary>
        /// <param name="POCode"></param>
        /// <param name="PORow"></param>
        /// <returns></returns>
        public string GetVendorCode(string POCode, string PORow, string WorkPoint)
        {
            // Looks up the vendor code of one PO line at a work point and returns an empty string
            // when the line is not found.
            string sql = @"SELECT VenCode FROM dbo.ICSPO_PoMain
                            WHERE POCode=@POCode AND PORow=@PORow AND WorkPoint=@WorkPoint";
            DataTable dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter("@POCode", POCode ?? ""), new SqlParameter("@PORow", PORow ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            string venCode = string.Empty;
            if (dt != null && dt.Rows.Count > 0)
            {
                venCode = dt.Rows[0][0].ToString();
            }
            return venCode;
        }


        //删除
        public string DeleteInfo(string keyValue, string WorkPoint,string objInvCode)
        {
            // Deletes invoice lines whose source CA document is in keyValue and whose InvCode is
            // in objInvCode, then deletes headers whose ID is in keyValue, all at one work point.
            // Any database error is returned as text rather than thrown.
            string strResult = "";
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Both lists share one parameter collection, so numbering runs on. With keys "A,B" and
            // codes "X" the names are @Key0, @Key1 and @InvCode2, and @WorkPoint comes last.
            string keyList = BuildInList(keyValue, "Key", parameters);
            string invList = BuildInList(objInvCode, "InvCode", parameters);
            parameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            // Both DELETE statements go in one batch; the {0} list is used for Src_CADocNo in the
            // first statement and for ID in the second.
            string strSql = string.Format(@"DELETE FROM LANTAVIAInvoiceNewDetail WHERE Src_CADocNo IN ({0}) and WorkPoint =@WorkPoint and InvCode in({1})
                DELETE FROM LANTAVIAInvoiceNew WHERE ID IN ({0}) and WorkPoint =@WorkPoint", keyList, invList);
           
            try
            {
                SqlHelper.ExecuteNonQuery(strSql, parameters.ToArray());
            }
            catch (Exception ex)
            {
                 strResult = ex.Message;
            }
            return strResult;
        }
        public string DeleteDocNo(string keyValue, string WorkPoint)
        {
            // Deletes whole invoices, lines first and then headers, for a wrapped, comma-separated
            // DocNo list at one work point. Errors from ExecuteNonQuery propagate to the caller.
            string strResult = "";
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string strSql = string.Empty;
            if (string.IsNullOrEmpty(strResult))
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                // The same @DocNo0… names serve both DELETE statements, since string.Format fills
                // the {0} list into both.
                strSql = string.Format(@"DELETE FROM LANTAVIAInvoiceNewDetail WHERE DocNo IN ({0}) and WorkPoint =@WorkPoint
                DELETE FROM LANTAVIAInvoiceNew WHERE DocNo IN ({0}) and WorkPoint =@WorkPoint", BuildInList(keyValue, "DocNo", parameters));
                parameters.Add(new SqlParameter("@WorkPoint", WorkPoint));
                SqlHelper.ExecuteNonQuery(strSql, parameters.ToArray());
            }

            return strResult;
        }

        public string UpdatePaperNo(string keyValue, string PaperNo, string WorkPoint,string dVouDate)
        {
            // Sets the paper (invoice) number and voucher date of one invoice by DocNo; WorkPoint
            // is not used in the update.
            string strResult = "";
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            dVouDate = dVouDate.Substring(1, dVouDate.Length - 2);
            string strSql = string.Empty;
            if (string.IsNullOrEmpty(strResult))
            {
                strSql = "UPDATE LANTAVIAInvoiceNew SET PaperNo=@PaperNo,dVouDate=@dVouDate WHERE DocNo=@DocNo";
                // keyValue is reduced to a single DocNo. For example, after the wrapper is
                // removed, "'D1'," loses its trailing comma, spaces and quotes to become D1.
                // dVouDate is passed through as stripped text.
                SqlHelper.ExecuteNonQuery(strSql, new SqlParameter("@PaperNo", PaperNo ?? ""), new SqlParameter("@dVouDate", dVouDate), new SqlParameter("@DocNo", keyValue.TrimEnd(',').Trim().Trim('\'')));
            }

            return strResult;
        }

        //发布
        public int UpDateByDocNo(string keyValue, string Status, string WorkPoint)
        {
            // Publishes (Status "1") or unpublishes (Status "0") the wrapped DocNo list and
            // returns the affected row count.
            string Comptuser = OperatorProvider.Provider.GetCurrent().UserCode;
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string strSql = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();
            // The DocNo values travel as parameters, while Status and the publishing user code are
            // formatted into the text.
            string docList = BuildInList(keyValue, "DocNo", parameters);
            // Unpublishing clears PubUser and PubTime, and publishing stamps them with the current
            // user and GETDATE().
            if (Status == "0")
            {
                strSql = @"UPDATE LANTAVIAInvoiceNew SET STATUS = '{1}',PubUser = NULL,PubTime = NULL WHERE DocNo IN ({0})";
                strSql = string.Format(strSql, docList, Status);
            }
            else if (Status == "1")
            {
                strSql = @"UPDATE LANTAVIAInvoiceNew SET STATUS = '{1}',PubUser = '{2}',PubTime = GETDATE() WHERE DocNo IN ({0})";
                strSql = string.Format(strSql, docList, Status, Comptuser);
            }


            return SqlHelper.ExecuteNonQuery(strSql, parameters.ToArray());

        }
        //判断送货单是否已到货
        public void UpDateByDocNoBYPush(string keyValue, string Status, string WorkPoint)
        {
            // Publishes or unpublishes like UpDateByDocNo, but first checks that every line still
            // reaches a row in the site's "ViewsWorkpoint" source. Any error comes back as a plain
            // Exception carrying the same message.
            string Comptuser = OperatorProvider.Provider.GetCurrent().UserCode;
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string str_ITEM = SqlHelper.GetItemsDetails("ERP001", WorkPoint);
            string str_Workpoint = SqlHelper.GetItemsDetails("ViewsWorkpoint", WorkPoint);
            string strSql = string.Empty;
           
            try
            {
                // Each invoice line is followed to its CA line, matched on document and line
                // number, and then to the view row whose AutoID equals the CA line's EATTRIBUTE1.
                // A NULL AutoID means that link is gone.
                strSql = @"select  d.AutoID as EATTRIBUTE2
                        FROM LANTAVIAInvoiceNew a 
                        left join LANTAVIAInvoiceNewDetail b on a.DocNo=b.DocNo and a.WorkPoint=b.WorkPoint
                        left join dbo.ICSCANewdetail c on b.Src_CadocNO=c.DocNO  and b.WorkPoint=c.WorkPoint  AND  b.Src_CADocLineNo=c.DocLineNo
                        LEFT JOIN " + str_Workpoint + @" d ON  c.EATTRIBUTE1 = d.AutoID
                    where a.DocNo in ({0})";
                List<SqlParameter> parameters = new List<SqlParameter>();
                string docList = BuildInList(keyValue, "DocNo", parameters);
                strSql = string.Format(strSql, docList, str_ITEM);
                DataTable dt = SqlHelper.GetDataTableBySql(strSql, parameters.ToArray());
                // One unmatched line is enough to abort before any status is written, with a
                // message asking the user to contact purchasing.
                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    if (string.IsNullOrWhiteSpace(dt.Rows[j]["EATTRIBUTE2"].ToString()))
                    {
                        throw new Exception("采购入库单已发生变更，请联系采购员！");
                    }
                }
                if (Status == "0")
                {
                    strSql = @"UPDATE LANTAVIAInvoiceNew SET STATUS = '{1}',PubUser = NULL,PubTime = NULL WHERE DocNo IN ({0})";
                    strSql = string.Format(strSql, docList, Status);
                }
                else if (Status == "1")
                {
                    strSql = @"UPDATE LANTAVIAInvoiceNew SET STATUS = '{1}',PubUser = '{2}',PubTime = GETDATE() WHERE DocNo IN ({0})";
                    strSql = string.Format(strSql, docList, Status, Comptuser);
                }
                // The update gets a new parameter list, rebuilt from the same keyValue. Numbering
                // restarts at 0, so its @DocNo0… names match the docList text made earlier.
                List<SqlParameter> updateParameters = new List<SqlParameter>();
                BuildInList(keyValue, "DocNo", updateParameters);
                SqlHelper.ExecuteNonQuery(strSql, updateParameters.ToArray());
            }
            catch (Exception ex)
            {

                throw new Exception(ex.Message);
            }
        }
        public int UpDateByDocNoAdmin(string keyValue, string Status)
        {
            // Admin review step: Status "2" marks the wrapped DocNo list as checked and stamps the
            // CA completion and modify fields with the current user. Status "3" returns the
            // documents and clears those fields.
            string Comptuser = OperatorProvider.Provider.GetCurrent().UserCode;
            string loc = OperatorProvider.Provider.GetCurrent().Location;
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string strSql = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();
            string docList = BuildInList(keyValue, "DocNo", parameters);
            if (Status == "2")
            {
                strSql = @"UPDATE LANTAVIAInvoiceNew SET STATUS = '{1}',CAComptTime = GETDATE(),CAComptUser = '{2}',ModifyTime = GETDATE(),ModifyUser = '{2}'
                        WHERE DocNo IN ({0})";
                strSql = string.Format(strSql, docList, Status, Comptuser);
            }
            else if (Status == "3")
            {
                strSql = @"UPDATE LANTAVIAInvoiceNew SET STATUS = '{1}',CAComptTime = NULL,CAComptUser = NULL,ModifyTime =NULL,ModifyUser = NULL
                        WHERE DocNo IN ({0})";
                strSql = string.Format(strSql, docList, Status);
            }

            return SqlHelper.ExecuteNonQuery(strSql, parameters.ToArray());

        }


        public void Bookkeeping2(string keyValue, string PaperNo, string WorkPoint)
        {
            // Posts invoices straight into the ERP database: one PurBillVouch header per document,
            // one PurBillVouchs line per invoice line, then write-backs to purchase-order details.
            // All ERP writes run in one transaction on a connection picked by work point.
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string str_Workpoint = SqlHelper.GetItemsDetails("ViewsWorkpoint", WorkPoint);
            string str_ITEM = SqlHelper.GetItemsDetails("ERP001", WorkPoint);
            string sql = string.Empty;
            string strConn=string.Empty;
            string Msg = string.Empty;
            // Work points "01", "02" and "03" each map to their own connection-string entry, and
            // any other value uses the same entry as "01".
            if (WorkPoint=="01")
            {
                strConn = System.Configuration.ConfigurationManager.ConnectionStrings["U8connstr"].ConnectionString;
            }
            else if (WorkPoint == "02")
            {
                strConn = System.Configuration.ConfigurationManager.ConnectionStrings["U8connstr02"].ConnectionString;
            }
            else if (WorkPoint == "03")
            {
                strConn = System.Configuration.ConfigurationManager.ConnectionStrings["U8connstr03"].ConnectionString;
            }
            else { strConn = System.Configuration.ConfigurationManager.ConnectionStrings["U8connstr"].ConnectionString; }

            // keyValue (DocNos) and PaperNo (paper numbers) are both wrapped lists and must be
            // parallel: the i-th paper number becomes the ERP invoice code of the i-th document. A
            // shorter PaperNo list makes sss[i] throw.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            PaperNo = PaperNo.Substring(1, PaperNo.Length - 2);
            DateTime now = Convert.ToDateTime(DateTime.Now);
            string vencode = OperatorProvider.Provider.GetCurrent().UserCode;
            // Only ERP writes go through this command and transaction. Reads of local tables use
            // SqlHelper, and ERP lookups use GetDataTableWithConn, which opens its own connection,
            // so none of those reads take part in the transaction.
            SqlConnection conn = new SqlConnection(strConn);
            conn.Open();
            SqlTransaction trn = conn.BeginTransaction();
            SqlCommand command = new SqlCommand();
            command.Transaction = trn;
            command.Connection = conn;
            try
            {
                string str1 = string.Empty;
                string cterpcode = string.Empty;
                // All quotes are stripped before splitting. For example, "'D1','D2'," becomes the
                // array D1, D2.
                string STNO = keyValue.TrimEnd(',').Replace("'", "");
                string[] ss = STNO.Split(',');
                PaperNo = PaperNo.TrimEnd(',');
                string[] sss = PaperNo.Split(',');
                string Supp = string.Empty;
                for (int i = 0; i <= ss.Length - 1; i++)
                {
                    // The paper number is trimmed of spaces and quotes and is used as cPBVCode,
                    // the ERP invoice code.
                    string cPBVCode = sss[i].ToString().Trim().Trim('\'');
                    // str_ITEM fills {1} as the database prefix of RdRecords01 (placeholder {0} is
                    // not in the text). Every line must still reach a receipt row through
                    // EATTRIBUTE1; otherwise the whole batch is aborted.
                    sql = @"select  d.AutoID as EATTRIBUTE2
                        FROM LANTAVIAInvoiceNew a 
                        left join LANTAVIAInvoiceNewDetail b on a.DocNo=b.DocNo and a.WorkPoint=b.WorkPoint
                        left join dbo.ICSCANewdetail c on b.Src_CadocNO=c.DocNO  and b.WorkPoint=c.WorkPoint
                        left join {1}.dbo.RdRecords01 d on c.EATTRIBUTE1=d.AutoID
                    where a.DocNo=@DocNo";
                    sql = string.Format(sql, ss[i].ToString(),str_ITEM);
                    DataTable dt0 = SqlHelper.GetDataTableBySql(sql, new SqlParameter("@DocNo", ss[i].ToString()));
                    for (int j = 0; j < dt0.Rows.Count; j++)
                    {
                        if (string.IsNullOrWhiteSpace(dt0.Rows[j]["EATTRIBUTE2"].ToString()))
                        {
                            throw new Exception("采购入库单已发生变更，请联系采购员！");
                        }
                    }
                    #region 记录供应商编号
                    // SupplierCode of the header is used below as the vendor key for the ERP
                    // contact lookup.
                    sql = @"SELECT SupplierCode FROM LANTAVIAInvoiceNew WHERE DocNo = @DocNo";
                    DataTable dtHeadVender = SqlHelper.GetDataTableBySql(sql, new SqlParameter("@DocNo", ss[i].ToString()));
                    if (dtHeadVender != null && dtHeadVender.Rows.Count > 0 && !string.IsNullOrWhiteSpace(dtHeadVender.Rows[0][0].ToString()))
                        Supp = dtHeadVender.Rows[0][0].ToString();
                    #endregion

                    #region 判断发票是否已存在

                    // The ERP invoice code must not exist yet: a row in PurBillVouch with this
                    // cPBVCode aborts the batch.
                    sql = @"SELECT * FROM PurBillVouch WHERE cPBVCode = @cPBVCode";
                    DataTable cu = GetDataTableWithConn(strConn, sql, new SqlParameter("@cPBVCode", cPBVCode));
                    if (cu != null && cu.Rows.Count > 0 && !string.IsNullOrWhiteSpace(cu.Rows[0][0].ToString()))
                    {
                        throw new Exception("发票号" + sss[i].ToString().Trim() + "已存在!");
                    }

                    #endregion

                    #region
                    //联系人
                    string Per = @"SELECT a.cVenCode,b.cContactCode,b.cContactName 
                                   FROM Vendor a 
                                   LEFT JOIN Ven_Contact b ON a.cVenPerson = b.cContactName
                                   WHERE a.cVenCode=@cVenCode";
                    // Looks up the ERP vendor and the contact that matches its cVenPerson by name.
                    // When a row exists but cVenCode is blank, the batch is aborted; otherwise the
                    // contact code and name feed the header insert.
                    DataTable dtPer = GetDataTableWithConn(strConn, Per, new SqlParameter("@cVenCode", Supp ?? ""));
                    if (dtPer != null && dtPer.Rows.Count > 0)
                    {
                        if (string.IsNullOrWhiteSpace(dtPer.Rows[0]["cVenCode"].ToString()))
                        {
                            throw new Exception("发票号" + ss[i].ToString() + "U8供应商不存在!");
                        }
                        cterpcode = dtPer.Rows[0]["cContactCode"].ToString();
                        str1 = dtPer.Rows[0]["cContactName"].ToString();
                    }
                    // Gives one row per invoice line, with the header fields needed for the ERP
                    // header (read from row 0), the receipt code and row number (ReturnDoc,
                    // ReturnDocLine) reached through the CA line's EATTRIBUTE1, and the line
                    // quantity.
                    sql = @"SELECT DISTINCT a.invcode as cinvcode ,b.DocNo,e.InvoiceType,e.SupplierCode,e.Tax,e.ComptUser,c.CreatePerson,f. VenPayCond cVenPayCond,f.VenBank cVenBank,f.VenAccount cVenAccount,c.DepCode GroupCode,c.POCode,
                           h.cCode as ReturnDoc,
						   g.irowno as ReturnDocLine,
						   e.dVouDate,a.Qty as Qty,c.POType SubjectCode
                           --g.iQuantity as Qty
						 
                                from  LANTAVIAInvoiceNewDetail a
						        LEFT JOIN LANTAVIAInvoiceNew e ON a.DocNo = e.DocNo  AND a.WorkPoint = e.WorkPoint
						        LEFT JOIN ICSCANEWdetail b ON a.Src_Cadocno=b.DocNo and a.InvCode =b.InvCode AND a.sRC_CadocLineNO=b.DocLineNo 
                              
                           --LEFT JOIN view_PoMain b ON a.ASNNo = b.DNNO AND a.InvCode = b.InvCode 
						   LEFT JOIN  dbo.LANTAVIAPurchaseOrder c ON b.POCode=c.POCode AND b.PORow=c.Sequence 
						   LEFT JOIN dbo.LANTAVIAVendor f ON c.VenCode=f.VenCode AND c.WorkPoint=f.WorkPoint
                           -- LEFT JOIN {1}.dbo.rdrecords01 g ON b.EATTRIBUTE1=g.AutoID
						   --LEFT JOIN {1}.dbo.rdrecord01 h ON g.ID=h.ID
                           LEFT JOIN (SELECT irowno,iQuantity,AutoID,ID  FROM {1}.dbo.rdrecords01 )g ON b.EATTRIBUTE1=g.AutoID
						   LEFT JOIN (SELECT cCode,ID FROM {1}.dbo.rdrecord01) h ON g.ID=h.ID
                           WHERE a.DocNO = @DocNo";
                    sql = string.Format(sql, ss[i].ToString(), str_ITEM);
                    DataTable dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter("@DocNo", ss[i].ToString()));
                    // Takes the three characters that follow "UFDATA_" in the connection string.
                    // For a string containing "UFDATA_123_…" this gives "123", which is passed to
                    // GetAllCode.
                    string date = strConn.Substring(strConn.IndexOf("UFDATA_") + 7, 3);

                    //判断是否审核
                    string selectReview = @"  select * from " + str_Workpoint + @" v
                                       LEFT JOIN ICSCANEWdetail b ON b.EATTRIBUTE1=v.AutoID 
									   LEFT JOIN LANTAVIAInvoiceNewDetail c ON c.Src_Cadocno = b.DocNo and c.Src_CADocLineNo=b.DocLineNo  AND b.WorkPoint = c.WorkPoint
				                       LEFT JOIN  LANTAVIAInvoiceNew e ON c.DocNo = e.DocNo  AND c.WorkPoint = e.WorkPoint
					                 where e.DocNO =@DocNo";
                    // The document must still have at least one matching row in the site's
                    // "ViewsWorkpoint" source; with none, posting is refused and the paper number
                    // is named in the message.
                    selectReview = string.Format(selectReview, ss[i].ToString(), str_ITEM);
                    DataTable dtReview = SqlHelper.GetDataTableBySql(selectReview, new SqlParameter("@DocNo", ss[i].ToString()));
                    if (dtReview == null || !(dtReview.Rows.Count > 0))
                    {
                        throw new Exception("发票号:" + sss[i].ToString().Trim() + "中的入库单已在U8中开票,无法记账!");
                    }

                    sql = "";
                    string Znames1 = "";

                    if (dt != null)
                    {
                        //定义自动编号
                        Dictionary<string, int> AllCodes = SqlHelper.GetAllCode(date == null ? "" : date, "PURBILL", dt.Rows.Count.ToString());
                        // GetAllCode is asked for ids for dt.Rows.Count lines. The header uses
                        // iFatherId, and the lines use iChildId counting downward.
                        int iFatherId = Convert.ToInt32(AllCodes["iFatherId"].ToString());//主表
                        int iChildId = Convert.ToInt32(AllCodes["iChildId"].ToString());//子表
                        //表头必要字段
                        //发票类型
                        string BillType = dt.Rows[0]["InvoiceType"].ToString();
                        //科目编码
                        string Subjectcode = dt.Rows[0]["SubjectCode"].ToString();
                        //供应商编码
                        string VendorCode = dt.Rows[0]["SupplierCode"].ToString();
                        //税率
                        string Tax = dt.Rows[0]["Tax"].ToString();
                        //制单人
                        string Person = dt.Rows[0]["CreatePerson"].ToString();
                        // A document whose first line has no purchase-order creator cannot be
                        // posted, because CreatePerson becomes the invoice maker.
                        if (string.IsNullOrWhiteSpace(Person))
                        {
                            throw new Exception("发票号" + ss[i].ToString() + "制单人不存在!");
                        }
                        //部门编码
                        string DepCode = dt.Rows[0]["GroupCode"].ToString();
                        string cVenPayCond = dt.Rows[0]["cVenPayCond"].ToString();
                        string cVenBank = dt.Rows[0]["cVenBank"].ToString();
                        string cVenAccount = dt.Rows[0]["cVenAccount"].ToString();
                        string dVouDate = dt.Rows[0]["dVouDate"].ToString();
                        string isnull = "";
                        // The two header INSERTs differ only in cPayCode: a non-empty vendor
                        // payment condition is bound as @cPayCode, and an empty one writes NULL.
                        if (cVenPayCond != "")
                        {
                                isnull = @" INSERT INTO PurBillVouch (PBVID,cPBVBillType,cPBVCode,cPTCode,dPBVDate,
                        cVenCode,cUnitCode,cexch_name,cExchRate,iPBVTaxRate,cPBVMemo,cInCode,cBusType,
                        cPBVMaker,bNegative,bOriginal,bFirst,iVTid,cSource,iDiscountTaxType,
                        cContactCode,cVenPerson,IsWfControlled,cDepCode,cPayCode ,cVenAccount
                        ,cVenBank,dVouDate,cPersonCode )
                        VALUES({0},@cPBVBillType,@cPBVCode,@cPTCode,CONVERT(varchar(12),GETDATE(),23),
                        @cVenCode,@cVenCode,'人民币',1,{1},'','cInCode','普通采购',
                        @cPBVMaker,0,0,0,131468,'采购',0
                        ,@cContactCode,@cVenPerson,0,@cDepCode,@cPayCode,@cVenAccount,@cVenBank,@dVouDate,@cPersonCode)";
                        }
                        else
                        {
                                isnull = @" INSERT INTO PurBillVouch (PBVID,cPBVBillType,cPBVCode,cPTCode,dPBVDate,
                        cVenCode,cUnitCode,cexch_name,cExchRate,iPBVTaxRate,cPBVMemo,cInCode,cBusType,
                        cPBVMaker,bNegative,bOriginal,bFirst,iVTid,cSource,iDiscountTaxType,
                        cContactCode,cVenPerson,IsWfControlled,cDepCode,cPayCode ,cVenAccount,
                        cVenBank,dVouDate,cPersonCode )
                        VALUES({0},@cPBVBillType,@cPBVCode,@cPTCode,CONVERT(varchar(12),GETDATE(),23),
                        @cVenCode,@cVenCode,'人民币',1,{1},'','cInCode','普通采购',
                        @cPBVMaker,0,0,0,131468,'采购',0
                        ,@cContactCode,@cVenPerson,0,@cDepCode,NUll,@cVenAccount,@cVenBank,@dVouDate,@cPersonCode)";
                        }


                        // The header id and the tax rate, converted to decimal, are formatted into
                        // the text; the other header values are bound as parameters below.
                        isnull = string.Format(isnull, iFatherId, Convert.ToDecimal(Tax));
                        command.CommandText = isnull;
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@cPBVBillType", BillType);
                        command.Parameters.AddWithValue("@cPBVCode", cPBVCode);
                        command.Parameters.AddWithValue("@cPTCode", Subjectcode);
                        command.Parameters.AddWithValue("@cVenCode", VendorCode);
                        command.Parameters.AddWithValue("@cPBVMaker", Person);
                        command.Parameters.AddWithValue("@cContactCode", cterpcode ?? "");
                        command.Parameters.AddWithValue("@cVenPerson", str1 ?? "");
                        command.Parameters.AddWithValue("@cDepCode", DepCode);
                        command.Parameters.AddWithValue("@cPayCode", cVenPayCond);
                        command.Parameters.AddWithValue("@cVenAccount", cVenAccount);
                        command.Parameters.AddWithValue("@cVenBank", cVenBank);
                        command.Parameters.AddWithValue("@dVouDate", dVouDate);
                        command.Parameters.AddWithValue("@cPersonCode", vencode ?? "");
                        try
                        {
                            //执行更新
                            int rows = command.ExecuteNonQuery();
                            // A header insert that affects no rows is treated as a failure, and
                            // the wrapping exception carries the document number and the inner
                            // message.
                            if (!(rows > 0))
                            {
                                throw new Exception("发票号" + ss[i].ToString() + "生成发票单表头失败，受影响行数<=0；");
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("发票号" + ss[i].ToString() + "生成发票单表头失败！异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                        }
                        //表身必要字段
                        int iRowId = 0;
                        //存货编码
                        foreach (DataRow row in dt.Rows)
                        {
                            iRowId = iRowId + 1;//子表的自动编号

                            string cinvcode = row["cinvcode"].ToString();
                            decimal Qty = Convert.ToDecimal(row["Qty"].ToString());
                            string Returnrdid = row["ReturnDoc"].ToString();
                            string Rdsl = row["ReturnDocLine"].ToString();

                            // The invoice line is copied from the receipt line that matches @cCode
                            // and @irowno: costs, prices, tax and amounts are rounded to 4 or 2
                            // decimals, and RdsId links back to the receipt line. The exch join
                            // filters on the current year {7} and month {8}.
                            string synch = @" 
                            INSERT INTO PurBillVouchs 
                            (ID,PBVID,cInvCode,bExBill,iPBVQuantity,
                            iNum,iOriCost,iOriTaxCost,iOriTaxPrice,iOriMoney,
                            iOriSum,iCost,iMoney,iTaxPrice,iSum,
                            iTaxRate,RdsId,UpSoType,bCosting,bTaxCost,
                            iinvexchrate,brettax,ivouchrowno,iPOsID)
                            select {0},{1},@cInvCode, 0,{3},
                            0,b.iOriCost,
round(iOriTaxCost,4) AS iOriTaxCost,--原币含税单价 
round(iOriTaxPrice,2) AS iOriTaxPrice ,--原币税额
round(iOriMoney,2)AS iOriMoney,--原币金额
round(b.iOriSum,2) AS iOriSum,--原币价税合计 
round(iUnitCost,4) AS iCost,--本币无税单价 
round(b.iPrice,2) AS iMoney,--本币金额 
round(iTaxPrice,2)  AS iTaxPrice, --本币税额 
--round(round(round(iOriCost*a.iExchRate,4)*{3} ,2)*(1+b.iTaxRate /100),2) AS iSum,
round(b.iSum,2) AS iSum,--本币价税合计 
b.iTaxRate,
                            b.AutoID ,'rd',0,1,0,
                            0,{4},b.iPOsID     
                             from  RdRecord01 a
                           Left join  RdRecords01 b on a.ID =b.ID 
                            LEFT JOIN dbo.exch z ON a.cExch_Name =z.cexch_name AND z.itype='2'  AND z.iYear='{7}' AND z.iperiod='{8}'
                            Where cCode =@cCode and irowno=@irowno";

                            // In the same batch, iSumBillQuantity of the receipt line is
                            // recalculated as the total iPBVQuantity of all PurBillVouchs rows
                            // pointing at it, so it includes the row just inserted.
                            synch += @" 
                            update b set iSumBillQuantity=isnull(c.iPBVQuantity,0)
                             from RdRecord01 a inner join RdRecords01 b  on a.id=b.ID
                            Left join RdRecord01 d on a.ID =d.ID 
                             left join (
                             select RdsId,sum(isnull(iPBVQuantity ,0)) iPBVQuantity from PurBillVouchs group by RdsId) c on b.autoid=c.RdsId
                            Where d.cCode =@cCode and b.irowno=@irowno";
                            // Indices used in the text are {0} child id, {1} header id, {3}
                            // quantity, {4} row number, {7} year and {8} month. Item code, receipt
                            // code and row number are bound as parameters.
                            synch = string.Format(synch, iChildId, iFatherId, cinvcode, Qty, iRowId, Returnrdid, Rdsl, now.Year, now.Month);
                            command.CommandText = synch;
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@cInvCode", cinvcode);
                            command.Parameters.AddWithValue("@cCode", Returnrdid);
                            command.Parameters.AddWithValue("@irowno", Rdsl);

                            try
                            {
                                //执行更新
                                int rows = command.ExecuteNonQuery();
                                // ExecuteNonQuery returns the rows affected summed over both
                                // statements of the batch, so this check passes as long as either
                                // the insert or the update touched a row.
                                if (!(rows > 0))
                                {
                                    throw new Exception("发票号" + ss[i].ToString() + "生成发票单表体失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("发票号" + ss[i].ToString() + "生成发票单表体失败！异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                            }
                            // Worked example: with iChildId 500 and three lines, the lines get ids
                            // 500, 499 and 498.
                            iChildId = iChildId - 1;
                        }
                        //主要用来回写链路数据
                        Znames1 = @"update x set iInvQTY=y.iQuantity,fPoValidQuantity=y.iQuantity
                                        from PO_Podetails x inner join (
                                        select a.iPOsID ,sum(a.iQuantity)iQuantity from  RdRecords01 a right join   PurBillVouchs  b  on a.autoid=b.RdsId 
                                        inner join PurBillVouch c on b.pbvid=c.pbvid where cPBVCode  in ({0}) 
                                        group by a.iPOsID) y on x.ID=y.iPOsID
                                        ";
                        Znames1 += @"update aa set iInvMoney=bb.iOriSum,iNatInvMoney=bb.iSum 
                                        from PO_Podetails  aa
                                        right join 
                                        (select iPOsID,sum(isnull(iOriSum ,0)) as iOriSum,sum(isnull(iSum ,0)) as iSum 
                                        from PurBillVouch a inner JOIN PurBillVouchs b on a.pbvid=b.pbvid
                                        where  cPBVCode  in ({0})   
                                        group by iPOsID)  bb on aa.id=bb.iPOsID

                                        ";

                        // {0} becomes the parameter name itself, so "IN (@cPBVCode)" limits both
                        // write-backs to the invoice just built. The first sets PO detail invoiced
                        // quantities from the linked receipt lines; the second sets invoiced
                        // original and local amounts.
                        Znames1 = string.Format(Znames1, "@cPBVCode");
                        command.CommandText = Znames1;
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@cPBVCode", cPBVCode);

                        try
                        {
                            //执行更新
                            int rows = command.ExecuteNonQuery();
                            if (!(rows > 0))
                            {
                                throw new Exception("发票号" + ss[i].ToString() + "回写采购订单失败，受影响行数<=0；");
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("发票号" + ss[i].ToString() + "回写采购订单失败！异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                        }
                    }

                    #endregion
                }
                // The ERP transaction is committed once, after every document has been written.
                command.Transaction.Commit();

                // After the commit, the local documents are set to Status 2 with IsERP = 1 through
                // SqlHelper, outside the ERP transaction.
                sql = @"UPDATE LANTAVIAInvoiceNew SET Status = '2',ModifyUser = '{1}',ModifyTime = GETDATE(),
                                        ComptUser = '{1}',ComptTime = GETDATE(),IsERP = 1
                                        WHERE DocNo IN ({0})";
                List<SqlParameter> doneParameters = new List<SqlParameter>();
                sql = string.Format(sql, BuildInList(keyValue, "DocNo", doneParameters), vencode);
                SqlHelper.ExecuteNonQuery(sql, doneParameters.ToArray());
            }
            catch (Exception ex)
            {
                // On any failure, every document in the batch is reset to Status 1 with the
                // completion and ERP fields cleared, and then the ERP transaction is rolled back
                // before the message is rethrown.
                string strErr = @"UPDATE LANTAVIAInvoiceNew SET Status = '1',ModifyUser = NULL,ModifyTime = NULL,
                                    ComptUser = NULL,ComptTime = NULL,IsERP = NULL
                                    WHERE DocNo IN ({0})";
                List<SqlParameter> errParameters = new List<SqlParameter>();
                strErr = string.Format(strErr, BuildInList(keyValue, "DocNo", errParameters));
                SqlHelper.ExecuteNonQuery(strErr, errParameters.ToArray());
                Msg += ex.Message;
                command.Transaction.Rollback();
                throw new Exception(ex.Message);
            }
            finally
            {
                // The connection is closed and disposed whether posting succeeded or not.
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
                conn.Dispose();
            }
        }

        /// <summary>
        /// 采购发票记账
        /// </summary>
        /// <param name="keyValue">送货单号集合</param>
        /// <param name="PaperNo">发票号</param>
        /// <param name="WorkPoint">站点</param>
        public string Bookkeeping(string keyValue, string PaperNo, string WorkPoint)
        {
            // Posts the wrapped DocNo list to the ERP through the HTTP "PurBillVouch/Create"
            // endpoint instead of writing its database. It returns "" on success or the exception
            // message on failure, and sets Status 2 only after the endpoint reports success.
            string str = string.Empty;
            string strResult = string.Empty;
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            DateTime dt = Convert.ToDateTime(DateTime.Now);
            string vencode = OperatorProvider.Provider.GetCurrent().UserCode;
            string venname = OperatorProvider.Provider.GetCurrent().UserName;

            try
            {
                // One batch fills #TempERP with one row per invoice line and returns two result
                // sets: headers (DISTINCT per document) and details, both keyed by Costre. The
                // temp table is then dropped. Maker and contact come from the current user,
                // quote-doubled.
                str = @"SELECT DISTINCT 
 a.DocNo+a.WorkPoint as Costre,
 a.DocNo,a.WorkPoint,
e.PaperNo,
e.InvoiceType cPBVBillType,
e.SupplierCode cVenCode,cast(e.Tax as nvarchar(50)) iPBVTaxRate,
e.ComptUser,f. VenPayCond ,f.VenBank cVenBank,
f.VenAccount cVenAccount,c.DepCode DepCode,
						   e.dVouDate dPBVDate
						   ,c.POType SubjectCode,
				a.invcode as cInvCode ,
			 cast(a.Qty as nvarchar(50)) as iPBVQuantity,
			 b.EATTRIBUTE2 as ReturnDocID,
             b.EATTRIBUTE1 as ReturnDocLineID,
			 cast(year(GETDATE()) as nvarchar(50)) [Year],
			 cast(MONTH(GETDATE()) as nvarchar(50)) [Month],
             b.DeductionAmount
			  INTO #TempERP
                                from  LANTAVIAInvoiceNewDetail a
						        LEFT JOIN LANTAVIAInvoiceNew e ON a.DocNo = e.DocNo  AND a.WorkPoint = e.WorkPoint
						        LEFT JOIN ICSCANEWdetail b ON a.Src_Cadocno=b.DocNo and a.InvCode =b.InvCode AND a.sRC_CadocLineNO=b.DocLineNo 
						   LEFT JOIN  dbo.LANTAVIAPurchaseOrder c ON b.POCode=c.POCode AND b.PORow=c.Sequence 
						   LEFT JOIN dbo.LANTAVIAVendor f ON c.VenCode=f.VenCode AND c.WorkPoint=f.WorkPoint
            where a.DocNo in (" + QuoteList(keyValue) + @")


select distinct  Costre,WorkPoint,cPBVBillType,PaperNo as cPBVCode,dPBVDate,cVenCode,iPBVTaxRate,'" + EscapeText(venname) + "' as cPBVMaker, '" + EscapeText(vencode) + "' as cContactCode,'" + EscapeText(vencode) + "' as MUSER,SubjectCode,getdate(),cVenBank,cVenAccount,VenPayCond,DepCode,'' as cContactName FROM #TempERP " + @"
select  Costre, WorkPoint,cInvCode,iPBVQuantity, ReturnDocID,ReturnDocLineID,Year,Month,DeductionAmount FROM #TempERP
 DROP TABLE #TempERP";
                //字符串=》dateset=》json
                DataSet SetERP = SqlHelper.GetDataSetBySql(str);
                // The data set is turned into JSON with the "details" set nested under Costre,
                // which is DocNo concatenated with WorkPoint. For example, DocNo BI1 at WorkPoint
                // 01 gives "BI101".
                string msg = SqlHelper.DataSetToJson(SetERP, "details", "Costre");
                // The endpoint base address is read from the connection-string entry "ERPAPIURL"
                // and followed directly by the resource path, so the stored base must end with a
                // separator.
                string url = System.Configuration.ConfigurationManager.ConnectionStrings["ERPAPIURL"].ConnectionString + "PurBillVouch/Create";
                string result = HttpPost(url, msg);
                JObject jb = (JObject)JsonConvert.DeserializeObject(result);
                string Message = jb["Message"].ToString();
                string Success = jb["Success"].ToString();
                // The response must be a JSON object with Message and Success. A Success of
                // "false" in any letter case turns into an exception carrying the endpoint's
                // message.
                if (Success.ToUpper() == "FALSE")
                {
                    throw new Exception("ERP接口调用失败:" + Message);
                }

                //更新状态	
                str = @"UPDATE LANTAVIAInvoiceNew SET Status = '2',ModifyUser = '{1}',ModifyTime = GETDATE(),
                                        ComptUser = '{1}',ComptTime = GETDATE(),IsERP = 1
                                        WHERE DocNo IN ({0})";
                // The status update builds its own parameter list with numbering from 0, so its
                // @DocNo names match the formatted IN list.
                List<SqlParameter> doneParameters = new List<SqlParameter>();
                str = string.Format(str, BuildInList(keyValue, "DocNo", doneParameters), vencode);
                SqlHelper.ExecuteNonQuery(str, doneParameters.ToArray());
            }
            catch (Exception ex)
            {
                // Errors from the query, the HTTP call, JSON parsing or the status update are
                // returned as text; nothing is thrown to the caller.
                strResult = ex.Message;
            }

            return strResult;
        }


        /// <summary>
        /// 接口发送
        /// </summary>
        /// <param name="url"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        public static string HttpPost(string url, string body)
        {
            try
            {
                // Sends body as UTF-8 JSON in a POST and returns the whole response body read as
                // UTF-8.
                Encoding encoding = Encoding.UTF8;
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";
                req.Accept = "application/json, text/javascript, */*";
                req.ContentType = "application/json; charset=utf-8";
                byte[] data = encoding.GetBytes(body);
                req.ContentLength = data.Length;
                // ContentLength is set to the byte count, not the character count, before the body
                // is written, so multi-byte characters are counted correctly.
                req.GetRequestStream().Write(data, 0, data.Length);
                HttpWebResponse response = (HttpWebResponse)req.GetResponse();
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {

                // GetResponse raises WebException for error HTTP statuses as well as network
                // failures, and either is rethrown here as a plain Exception with only its
                // message.
                throw new Exception(ex.Message);
            }
        }
        public int ReturnByDocNo(string keyValue, string WorkPoint)
        {
            // Marks the wrapped DocNo list as returned (Status 3) and clears IsERP, so the
            // documents show as not posted.
            string Comptuser = OperatorProvider.Provider.GetCurrent().UserCode;
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string strSql = @"UPDATE LANTAVIAInvoiceNew SET Status = '3',IsERP = NULL
                           WHERE DocNo IN ({0})";
            List<SqlParameter> parameters = new List<SqlParameter>();
            strSql = string.Format(strSql, BuildInList(keyValue, "DocNo", parameters));
            return SqlHelper.ExecuteNonQuery(strSql, parameters.ToArray());

        }

        
        /// <summary>
        /// 检查送货单下是否已有到货单生成,有则无法删除
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string ChangeStatusBySTNO(string keyValue)
        {
            // Deletes delivery notes (ICSASN and its lines) for the wrapped STNO list at the
            // user's Location, but only when none of them appears in ICSPOArrive.
            string loc = OperatorProvider.Provider.GetCurrent().Location;
            string msg = "";
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string sql = string.Empty;
            List<SqlParameter> selectParameters = new List<SqlParameter>();
            sql = "SELECT STNO FROM dbo.ICSPOArrive WHERE STNO IN (" + BuildInList(keyValue, "STNO", selectParameters) + ")";
            DataTable dt = SqlHelper.GetDataTableBySql(sql, selectParameters.ToArray());
            // Every STNO already found in ICSPOArrive adds its own sentence to msg, so all
            // blocking notes are reported at once.
            foreach (DataRow dr in dt.Rows)
            {
                string dnno = dr["STNO"].ToString();
                if (!(string.IsNullOrEmpty(dnno)))
                {
                    msg += "送货单号：" + dnno + "已生成到货单，无法删除！";
                }
            }
            if (string.IsNullOrEmpty(msg))
            {
                // The delete uses a new parameter list because the numbering in BuildInList starts
                // from the list's current count; reusing selectParameters would create @STNO names
                // the new text does not use.
                List<SqlParameter> deleteParameters = new List<SqlParameter>();
                sql = string.Format(@"DELETE FROM dbo.ICSASNDETAIL WHERE STNO IN ({0}) and WorkPoint =@WorkPoint
            DELETE FROM dbo.ICSASN WHERE STNO IN ({0}) and WorkPoint =@WorkPoint", BuildInList(keyValue, "STNO", deleteParameters));
                deleteParameters.Add(new SqlParameter("@WorkPoint", loc ?? ""));
                SqlHelper.ExecuteNonQuery(sql, deleteParameters.ToArray());
            }
            return msg;
        }
        /// <summary>
        /// 删除箱号，前置判断关联信息
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string DeleteCartonNo(string keyValue)
        {
            // Deletes cartons and their lot links for the wrapped CartonNO list, unless any lot in
            // those cartons is already on a delivery-note line.
            string loc = OperatorProvider.Provider.GetCurrent().Location;
            string msg = "";
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            List<SqlParameter> selectParameters = new List<SqlParameter>();
            // Finds ASN lines whose LOTNO is in the selected cartons; Location is inlined as the
            // work point for both the subquery and the outer query.
            string sql = string.Format(@"SELECT * FROM dbo.ICSASNDETAIL 
                                WHERE LOTNO IN (
                                SELECT LotNO FROM dbo.ICSITEMLot2Carton WHERE CartonNO in ({0}) and WorkPoint='{1}') and WorkPoint='{1}'", BuildInList(keyValue, "CartonNO", selectParameters), loc);
            DataTable dt = SqlHelper.GetDataTableBySql(sql, selectParameters.ToArray());
            // Deletion only happens when that lookup returns no rows; otherwise the user gets a
            // message to remove the cartons from the delivery note first.
            if (dt == null || dt.Rows.Count <= 0)
            {
                List<SqlParameter> deleteParameters = new List<SqlParameter>();
                sql = string.Format(@"DELETE FROM dbo.LANTAVIACarton WHERE CartonNO in ({0}) and WorkPoint='{1}'
                                             DELETE FROM dbo.ICSITEMLot2Carton WHERE CartonNO in ({0})  and WorkPoint='{1}' ", BuildInList(keyValue, "CartonNO", deleteParameters), loc);
                SqlHelper.ExecuteNonQuery(sql, deleteParameters.ToArray());
            }
            else
            {
                msg = "所选箱号中已有加入送货单中，请先在送单号中删除！";
            }
            return msg;
        }
        
        #region 采购订单查询
        /// <summary>
        ///　列表信息
        /// </summary>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        public DataTable GetInfoByVenCode(string queryJson, ref Pagination jqgridparam, string WorkPoint)
        {
            // Returns one page of CA lines in Status 2 that are not yet on any invoice line, for
            // picking lines into an invoice. WorkPoint is a wrapped single value.
            var queryParam = queryJson.ToJObject();
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);

            List<DbParameter> parameter = new List<DbParameter>();
            string str_ITEM = SqlHelper.GetItemsDetails("ERP001", WorkPoint);
            string str_Workpoint = SqlHelper.GetItemsDetails("ViewsWorkpoint", WorkPoint);
            // The LEFT JOIN to LANTAVIAInvoiceNewDetail together with "e.DocNo IS NULL" keeps only
            // CA lines with no invoice line. TotalPrice multiplies the PO unit price by the header
            // Tax. The view row f supplies EATTRIBUTE2, the linked receipt AutoID.
            var strSql = @"SELECT b.ID,a.DocNo AS ASDocNo,c.InvCode,d.InvName,d.InvStd,
                            sum(CAST(b.qty AS DECIMAL(18,2))) AS RkQty,
                           d.InvUnit InvUom,CAST(c.UnitPrice AS DECIMAL(18,2)) AS PoPrice,
                           CAST(c.UnitPrice*a.Tax AS DECIMAL(18,2)) AS TotalPrice,
                           CONVERT(VARCHAR(100),a.MTIME,23) AS ASDate,
                           CASE a.Status WHEN 0 THEN '开立' WHEN 1 THEN '发布' WHEN 2 THEN '完成' WHEN 3 THEN '退回' END STATUS,
                           c.POCode AS POCode,CONVERT(VARCHAR(100),c.ReleaseDate,23) AS PODate,a.SupplierCode,f.AutoID as EATTRIBUTE2
                           FROM ICSCANew a
                           INNER JOIN ICSCANewDetail b ON a.DocNo = b.DocNo 
                            LEFT JOIN " + str_Workpoint + @" f ON  b.EATTRIBUTE1=f.AutoID
                           LEFT JOIN dbo.LANTAVIAPurchaseOrder c ON b.pocode = c.pocode AND b.porow=c.Sequence
						   LEFT JOIN ICSINVENTORY d ON c.invCode=d.invCode AND d.WorkPoint=c.WorkPoint
                           LEFT  JOIN LANTAVIAInvoiceNewDetail e ON b.DocNo=e.Src_CADocNo AND b.DocLineNo=e.Src_CADocLineNo
                           WHERE 1=1 AND a.Status = 2 AND e.DocNo IS NULL";

            if (!string.IsNullOrEmpty(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["ASDocNo"].ToString()))
                {
                    strSql += " AND a.DocNo like '%' + @ASDocNo + '%'";
                    parameter.Add(new SqlParameter("@ASDocNo", queryParam["ASDocNo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    strSql += " AND c.InvCode like '%' + @InvCode + '%'";
                    parameter.Add(new SqlParameter("@InvCode", queryParam["InvCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    strSql += " AND d.InvName like '%' + @InvName + '%'";
                    parameter.Add(new SqlParameter("@InvName", queryParam["InvName"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["POCode"].ToString()))
                {
                    strSql += " AND c.POCode like '%' + @POCode + '%'";
                    parameter.Add(new SqlParameter("@POCode", queryParam["POCode"].ToString()));
                }
            }

            // Vendor-role users see their own vendor codes, resolved from their UserName. Everyone
            // else must send a VenCode key in queryJson, which is bound as an exact SupplierCode
            // match.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
                strSql += " AND a.SupplierCode in (SELECT VenCode FROM LANTAVIAVendor where VenName = '" + EscapeText(OperatorProvider.Provider.GetCurrent().UserName) + "'AND WorkPoint=a.WorkPoint)";
            else
            {
                strSql += " AND a.SupplierCode = @VenCode";
                parameter.Add(new SqlParameter("@VenCode", queryParam["VenCode"].ToString()));
            }

            strSql += " AND a.WorkPoint=@WorkPoint";
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint));
            // RkQty is a SUM, so every other selected column has to appear in this GROUP BY.
            strSql += @" GROUP BY b.ID,a.DocNo,c.InvCode,d.InvName,d.InvStd,d.InvUnit,c.UnitPrice,a.MTIME,a.Status,
                        c.POCode,c.ReleaseDate,a.SupplierCode,a.Tax,f.AutoID ";
            // string.Format runs over the whole assembled text, so a brace anywhere in it,
            // including the inlined view name, makes this call throw FormatException.
            strSql = string.Format(strSql, str_ITEM);
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        #endregion

        public DataTable GetVendor()
        {
            // Returns the vendor codes of SRM users with their vendor names, for a dropdown.
            string code = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            // The first UNION row is a blank code and name, so the list starts with an empty
            // choice.
            var str_sql = @"
select '' as F_VenCode,'' as cVenName 
union all
SELECT DISTINCT a.F_VenCode,isnull(b.VenName,'') as cVenName FROM dbo.Sys_SRM_User a 
                            LEFT JOIN dbo.LANTAVIAVendor b ON a.F_VenCode=b.VenCode and a.F_Location=b.WorkPoint
                            WHERE a.F_VenCode IS NOT NULL AND a.F_VenCode <>''";
            string rolecode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            // Non-admins only get vendors whose LANTAVIAVendor row is at one of their Location
            // work points. Because this filters on the joined table b, users without a vendor row
            // drop out here.
            if (rolecode != "admin")
            {
                str_sql += " and b.WorkPoint in (" + code + ")";
            }
            DataTable dt = SqlHelper.GetDataTableBySql(str_sql);
            return dt;
        }
        public string GetDocNo(string InvoiceType, string WorkPoint, string Vendor)
        {
            // Creates an open invoice header (Status 0, Tax 17) for the given vendor and returns
            // its DocNo. It returns an empty string and inserts nothing when Vendor is empty.
            string DocNo = string.Empty;
            string SupplierName = string.Empty;
            if (!string.IsNullOrEmpty(Vendor))
            {
                string year = System.DateTime.Now.ToString("yy");
                // The DocNo prefix is "BI", then the vendor code, then the two-digit year,
                // followed by a 5-digit serial. For example, vendor V01 gives "BIV01", the year
                // digits, and then five digits.
                string val = "BI" + Vendor + year;
                DocNo = GetSerialCode(WorkPoint, "LANTAVIAInvoiceNew", "DocNo", val, 5);
                SupplierName = GetSupplierName(Vendor, WorkPoint);
            }
            if (!string.IsNullOrEmpty(DocNo))
            {
                string strSql = string.Empty;
                string code = OperatorProvider.Provider.GetCurrent().UserCode;
                string name = OperatorProvider.Provider.GetCurrent().UserName;
                // SupplierName comes from LANTAVIAVendor and is an empty string when the code is
                // unknown; creator fields come from the current user.
                strSql += @"INSERT INTO LANTAVIAInvoiceNew (ID,DocNo,Status,BizType,SupplierCode,SupplierName,Tax,InvoiceType,MUSER,MUSERName,MTIME,WorkPoint)
                        VALUES (NEWID(),@DocNo,0,0,@SupplierCode,@SupplierName,17,@InvoiceType,@MUSER,@MUSERName,GETDATE(),@WorkPoint)";
                SqlParameter[] parameters =
                {
                    new SqlParameter("@DocNo", DocNo),
                    new SqlParameter("@SupplierCode", Vendor ?? ""),
                    new SqlParameter("@SupplierName", SupplierName ?? ""),
                    new SqlParameter("@InvoiceType", InvoiceType ?? ""),
                    new SqlParameter("@MUSER", code ?? ""),
                    new SqlParameter("@MUSERName", name ?? ""),
                    new SqlParameter("@WorkPoint", WorkPoint ?? "")
                };
                try
                {
                    SqlHelper.ExecuteNonQuery(strSql, parameters);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
            return DocNo;
        }
        //供应商自动生成账单
        public string GetDocNoByPerson(string SupplierCode, string InvoiceType, string WorkPoint)
        {
            // Same as GetDocNo, but with no empty-vendor check, and the new header is stored with
            // Tax 0 instead of 17.
            string DocNo = string.Empty;
            string year = DateTime.Now.ToString("yy");
            string vendor = "BI" + SupplierCode + year;
            DocNo = GetSerialCode(WorkPoint, "LANTAVIAInvoiceNew", "DocNo", vendor, 5);
            if (!string.IsNullOrEmpty(DocNo))
            {
                string strSql = string.Empty;
                string code = OperatorProvider.Provider.GetCurrent().UserCode;
                string name = OperatorProvider.Provider.GetCurrent().UserName;
                string SupplierName = GetSupplierName(SupplierCode, WorkPoint);
                // The header insert is only attempted when the serial procedure returned a code.
                strSql += @"INSERT INTO LANTAVIAInvoiceNew (ID,DocNo,Status,BizType,SupplierCode,SupplierName,Tax,InvoiceType,MUSER,MUSERName,MTIME,WorkPoint)
                        VALUES (NEWID(),@DocNo,0,0,@SupplierCode,@SupplierName,0,@InvoiceType,@MUSER,@MUSERName,GETDATE(),@WorkPoint)";
                SqlParameter[] parameters =
                {
                    new SqlParameter("@DocNo", DocNo),
                    new SqlParameter("@SupplierCode", SupplierCode ?? ""),
                    new SqlParameter("@SupplierName", SupplierName ?? ""),
                    new SqlParameter("@InvoiceType", InvoiceType ?? ""),
                    new SqlParameter("@MUSER", code ?? ""),
                    new SqlParameter("@MUSERName", name ?? ""),
                    new SqlParameter("@WorkPoint", WorkPoint ?? "")
                };
                try
                {
                    SqlHelper.ExecuteNonQuery(strSql, parameters);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
            return DocNo;
        }

        public string GetSupplierName(string SupplierCode, string WorkPoint)
        {
            // Returns the vendor name for a code at a work point, or an empty string when there is
            // no row or the name is empty.
            string strSql = @"SELECT VenName as cVenName FROM LANTAVIAVendor WHERE VenCode = @SupplierCode and WorkPoint=@WorkPoint";
            try
            {
                var dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter("@SupplierCode", SupplierCode ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? ""));
                if (dt != null && dt.Rows.Count > 0 && !string.IsNullOrEmpty(dt.Rows[0][0].ToString()))
                    return dt.Rows[0][0].ToString();
                else
                    return "";
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        public string CheckSTNO_ItemCode(string JsonData, string DocNo, string WorkPoint)
        {
            // Adds the selected CA lines to invoice DocNo and copies the CA header's Tax onto the
            // invoice. JsonData is a comma-separated list of ICSCANewDetail IDs. Errors come back
            // as text.
            string Comptuser = OperatorProvider.Provider.GetCurrent().UserCode;
            string CompUserName = OperatorProvider.Provider.GetCurrent().UserName;
            string str_Result = "";
            //明细
            var strSql = string.Empty;
            // A trailing comma is removed before splitting; an empty JsonData still yields one
            // empty ID, which matches no CA line.
            string[] data = JsonData.TrimEnd(',').Split(',');
            for (int i = 0; i < data.Length; i++)
            {
                // blockStart marks where this iteration's text begins, so that only the new block
                // is passed through string.Format.
                int blockStart = strSql.Length;
                // Each ID inserts its CA line as an invoice line with DocLineNo fixed at 1.
                // Quantity and price are cast to two decimals, and the total is unit price times
                // CA quantity.
                strSql += @"INSERT INTO LANTAVIAInvoiceNewDetail (ID,DocNo,DocLineNo,Src_CADocNo,Src_CADocLineNo,InvCode,Qty,InvUom,
                    TaxPriceSell,TotalMoneySell,MUSER,MUSERName,MTIME,WorkPoint)
                    SELECT NEWID(),'{0}',1,a.DocNo,b.DocLineNo,c.InvCode,
                    CAST(b.qty AS DECIMAL(18,2)) AS RkQty,d.InvUnit,
                    CAST(c.UnitPrice AS DECIMAL(18,2)) AS PoPrice,
                     CAST(c.UnitPrice*b.Qty AS DECIMAL(18,2)) AS TotalPrice,'{1}','{2}',GETDATE(),'{3}'
                    FROM ICSCANew a
                    LEFT JOIN ICSCANewDetail b ON a.DocNo = b.DocNo 
                    LEFT JOIN LANTAVIAPurchaseOrder c ON b.pocode = c.pocode AND b.porow=c.Sequence
					LEFT JOIN ICSINVENTORY d ON c.invCode=d.invCode AND d.WorkPoint=c.WorkPoint
                    WHERE b.ID in({4})";

                // Each block also sets the invoice's Tax from the CA header that owns this line,
                // so the last ID processed decides the final Tax.
                strSql += @"UPDATE LANTAVIAInvoiceNew SET Tax=b.Tax  from 
                        (select a.Tax from dbo.ICSCANew a
					    LEFT JOIN ICSCANewDetail b ON a.DOcNo=b.DOcNo AND a.WorkPoint=b.WorkPoint 
                        WHERE  b.ID = {4}) b  
                          Where  LANTAVIAInvoiceNew.DocNo='{0}'";
                // Formatting only the new suffix keeps text that was substituted earlier from
                // being read as format placeholders again. DocNo, user and WorkPoint are
                // quote-doubled, and the ID is quoted by QuoteList, so 5 becomes '5'.
                strSql = strSql.Substring(0, blockStart) + string.Format(strSql.Substring(blockStart), EscapeText(DocNo), EscapeText(Comptuser), EscapeText(CompUserName), EscapeText(WorkPoint), QuoteList(data[i]));
            }
            try
            {
                // All blocks for all IDs are sent as one command text.
                SqlHelper.CmdExecuteNonQueryLi(strSql);
            }
            catch (Exception ex)
            {

                str_Result = ex.Message;
            }
            return str_Result;
        }


        public string CheckSTNO_CartonNo(string JsonData, string STNO)
        {
            // Adds every lot in the given cartons to delivery note STNO as new ICSASNDETAIL lines
            // at the user's Location. It returns an empty string on success and rethrows any error
            // with its message.
            string Comptuser = OperatorProvider.Provider.GetCurrent().UserCode;
            string CompUserName = OperatorProvider.Provider.GetCurrent().UserName;
            string workp = OperatorProvider.Provider.GetCurrent().Location;
            string str_Result = "";
            //明细
            var strSql = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();
            // @STNO is added first, so the carton names BuildInList creates start at @CartonNO1.
            parameters.Add(new SqlParameter("@STNO", STNO ?? ""));
            // Each row of ICSITEMLot2Carton in the cartons becomes one ASN line: PLANQTY comes
            // from the lot's LOTQTY, STDSTATUS is '0' and STLINE is 0. The creator and the work
            // point are inlined.
            strSql = @"INSERT INTO dbo.ICSASNDETAIL
                             ( ASNDETAILID ,CREATEDATE ,CREATETIME ,CREATEUSER ,
                               ITEMCODE ,ITEMNAME ,LOGDATE ,LOGTIME ,LOGUSER ,
                               LOTNO ,PLANQTY ,STDSTATUS ,STLINE ,
                               STNO ,WorkPoint)
                     SELECT NEWID(),GETDATE(),GETDATE(),'" + Comptuser + @"',
                     	a.INVCODE,b.INVNAME,GETDATE(),GETDATE(),'" + Comptuser + @"',
                     		a.LotNO,c.LOTQTY,'0',0,
                            @STNO,'" + workp + @"'
                     FROM dbo.ICSITEMLot2Carton a
                     LEFT JOIN dbo.ICSINVENTORY b ON a.INVCODE=b.INVCODE  AND a.WorkPoint=b.WorkPoint
                     LEFT JOIN dbo.ICSITEMLot c ON a.LotNo_ID=c.ID  AND a.WorkPoint=c.WorkPoint
                     WHERE a.CartonNO IN (" + BuildInList(JsonData, "CartonNO", parameters) + ") and a.WorkPoint='" + workp + "'";
            try
            {
                SqlHelper.ExecuteNonQuery(strSql, parameters.ToArray());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return str_Result;
        }
        #region 箱号
        /// <summary>
        /// 关联箱号界面箱号查询
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetCartonGridJson(string queryJson, ref Pagination jqgridparam)
        {
            // Returns one page of SRM cartons (EATTRIBUTE3 = 'SRM') that hold at least one lot and
            // have no lot on any delivery-note line yet, so they can be linked to a new delivery
            // note.
            DataTable dt = new DataTable();
            var queryParam = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            // Subquery b counts lot links per carton and work point; the requirement LotNoCount >
            // 0 drops empty cartons. The NOT IN list excludes every carton that has any lot
            // already used in ICSASNDETAIL.
            var str_sql = @"SELECT Serial,a.CartonNO,CartonStatus,PrintTimes,
lastPrintTime,a.MUSERName,a.MTIME,EATTRIBUTE8
FROM dbo.LANTAVIACarton a 
LEFT JOIN 
(SELECT COUNT(x.LotNO) AS LotNoCount,CartonNO,x.WorkPoint FROM dbo.ICSITEMLot2Carton x
LEFT JOIN dbo.ICSITEMLot y ON x.LotNO=y.LotNO AND x.WorkPoint=y.WorkPoint
GROUP BY CartonNO,x.WorkPoint) b ON a.CartonNO=b.CartonNO AND a.WorkPoint=b.WorkPoint
WHERE b.LotNoCount>0 and a.EATTRIBUTE3='SRM' 
AND a.CartonNo not IN
 (SELECT b.CartonNO FROM dbo.ICSASNDETAIL a inner JOIN dbo.ICSITEMLot2Carton b ON a.LOTNO =b.LotNO AND a.WorkPoint=b.WorkPoint)
";
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["CartonNo"].ToString()))
                {
                    str_sql += " and a.CartonNO like '%' + @CartonNo + '%' ";
                    parameter.Add(new SqlParameter("@CartonNo", queryParam["CartonNo"].ToString()));
                }
                // OrderNo, TransNo and TransLine use EXISTS over the carton's lots, so a carton
                // matches when any one of its lots matches, without multiplying rows.
                if (!string.IsNullOrWhiteSpace(queryParam["OrderNo"].ToString()))
                {
                    str_sql += " and exists (SELECT 1 FROM dbo.ICSITEMLot2Carton x INNER JOIN dbo.ICSITEMLot y ON x.LotNO=y.LotNO AND x.WorkPoint=y.WorkPoint WHERE x.CartonNO=a.CartonNO AND x.WorkPoint=a.WorkPoint AND y.ORDERNO like '%' + @OrderNo + '%') ";
                    parameter.Add(new SqlParameter("@OrderNo", queryParam["OrderNo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["TransNo"].ToString()))
                {
                    str_sql += " and exists (SELECT 1 FROM dbo.ICSITEMLot2Carton x INNER JOIN dbo.ICSITEMLot y ON x.LotNO=y.LotNO AND x.WorkPoint=y.WorkPoint WHERE x.CartonNO=a.CartonNO AND x.WorkPoint=a.WorkPoint AND y.TransNO like '%' + @TransNo + '%') ";
                    parameter.Add(new SqlParameter("@TransNo", queryParam["TransNo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["TransLine"].ToString()))
                {
                    str_sql += " and exists (SELECT 1 FROM dbo.ICSITEMLot2Carton x INNER JOIN dbo.ICSITEMLot y ON x.LotNO=y.LotNO AND x.WorkPoint=y.WorkPoint WHERE x.CartonNO=a.CartonNO AND x.WorkPoint=a.WorkPoint AND y.TransLine like '%' + @TransLine + '%') ";
                    parameter.Add(new SqlParameter("@TransLine", queryParam["TransLine"].ToString()));
                }
                // VenCode is matched against the carton's EATTRIBUTE8.
                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    str_sql += " and a.EATTRIBUTE8 like '%' + @VenCode + '%' ";
                    parameter.Add(new SqlParameter("@VenCode", queryParam["VenCode"].ToString()));
                }
            }
            // Non-admins are limited to their Location as a single quoted work point.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
                str_sql += " and a.WorkPoint='" + OperatorProvider.Provider.GetCurrent().Location + "'";
            return this.Repository().FindTablePageBySql(str_sql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        public DataTable GetCartonSubGridJson(string CartonNo, ref Pagination jqgridparam)
        {
            // Returns one page of the lots in one carton at the user's Location, with lot, item
            // and PO-line details.
            string work = OperatorProvider.Provider.GetCurrent().Location;
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            string strSql = @"SELECT a.LotNO, a.ID,c.ItemCODE,d.INVNAME,c.VenderLotNO,c.LOTQTY,
c.TYPE,b.EATTRIBUTE8,c.ORDERNO,c.TransNO,c.TransLine,d.INVDESC,d.INVTYPE,e.MEMO,d.INVSTD,d.INVPARSETYPE
FROM dbo.ICSITEMLot2Carton a 
LEFT JOIN dbo.LANTAVIACarton b ON a.CartonNO=b.CartonNO AND a.WorkPoint=b.WorkPoint
LEFT JOIN dbo.ICSITEMLot c ON a.LotNo_ID=c.ID AND a.WorkPoint=c.WorkPoint
LEFT JOIN dbo.ICSINVENTORY d ON c.ItemCODE=d.INVCODE AND a.WorkPoint=d.WorkPoint
LEFT JOIN dbo.ICSPO_PoMain e ON c.TransNO=e.POCode AND c.TransLine =e.PORow AND a.WorkPoint=e.WorkPoint
                            WHERE a.CartonNO=@CartonNo and a.WorkPoint='" + work + "'";
            parameter.Add(new SqlParameter("@CartonNo", CartonNo ?? ""));
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        #endregion

        #region 箱号配送
        /// <summary>
        ///　配送清单列表
        /// </summary>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        public DataTable GetASNListGridJson(string queryJson, ref Pagination jqgridparam)
        {
            // Returns one page of delivery-note lines with lot, carton, item, vendor and
            // maintainer details, plus an IsReceive flag that shows whether RECEIVEQTY is set.
            var queryParam = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            // The flag IsReceive is "yes" when RECEIVEQTY is not NULL. The IsReceive filter below
            // instead treats NULL and 0 alike as not received.
            var strSql = @"SELECT a.ASNDETAILID, a.STNO,a.ITEMCODE,d.INVNAME,d.INVTYPE,d.INVDESC,h.ReMark,a.LOTNO,b.VenderLotNO,
b.LOTQTY,c.CartonNO,e.VENDORCODE,f.cVenName,
b.TransNO,b.TransLine,g.F_RealName,CONVERT(NVARCHAR(50),e.CREATETIME,23) as CREATETIME,d.INVSTD,d.INVPARSETYPE,case 
when a.RECEIVEQTY is null then '否'
else '是'
end as IsReceive

FROM dbo.ICSASNDETAIL a 
LEFT JOIN dbo.ICSITEMLot b ON a.LOTNO=b.LotNO AND a.WorkPoint=b.WorkPoint
LEFT JOIN dbo.ICSITEMLot2Carton c ON a.LOTNO=c.LotNO AND a.WorkPoint=c.WorkPoint
LEFT JOIN dbo.ICSINVENTORY d ON a.ITEMCODE=d.INVCODE AND a.WorkPoint=d.WorkPoint
LEFT JOIN dbo.ICSASN e ON a.STNO=e.STNO AND a.WorkPoint=e.WorkPoint
LEFT JOIN dbo.LANTAVIAVendor f ON e.VENDORCODE=f.VenCode AND a.WorkPoint=f.WorkPoint
LEFT JOIN dbo.Sys_SRM_User g ON e.LOGUSER=g.F_Account  and g.F_Location=a.WorkPoint
LEFT JOIN dbo.ICSPO_PoMain h  ON b.TransNO=h.POCode AND b.TransLine=h.PORow AND a.WorkPoint=h.WorkPoint where 1=1";
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["STNO"].ToString()))
                {
                    strSql += " and a.STNO like '%' + @STNO + '%' ";
                    parameter.Add(new SqlParameter("@STNO", queryParam["STNO"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    strSql += " and e.VENDORCODE like '%' + @VenCode + '%' ";
                    parameter.Add(new SqlParameter("@VenCode", queryParam["VenCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    strSql += " and f.cVenName like '%' + @VenName + '%' ";
                    parameter.Add(new SqlParameter("@VenName", queryParam["VenName"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["BeginDate"].ToString()))
                {
                    strSql += " and e.CREATETIME >= @BeginDate ";
                    parameter.Add(new SqlParameter("@BeginDate", queryParam["BeginDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["EndDate"].ToString()))
                {
                    strSql += " and e.CREATETIME <= @EndDate ";
                    parameter.Add(new SqlParameter("@EndDate", queryParam["EndDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenderLotNO"].ToString()))
                {
                    strSql += " and b.VenderLotNO like '%' + @VenderLotNO + '%' ";
                    parameter.Add(new SqlParameter("@VenderLotNO", queryParam["VenderLotNO"].ToString()));
                }
                // IsReceive "1" keeps lines with a nonzero received quantity, "2" keeps lines with
                // none, and any other value adds no clause.
                if (!string.IsNullOrWhiteSpace(queryParam["IsReceive"].ToString()))
                {
                    string data = queryParam["IsReceive"].ToString();
                    if (data == "1")
                    {
                        strSql += " and isnull(a.RECEIVEQTY,0) <>0 ";
                    }
                    else if (data == "2")
                    {
                        strSql += " and isnull(a.RECEIVEQTY,0)=0 ";
                    }
                }

            }
            // This work-point limit is added for every role, admin included.
            strSql += " and a.WorkPoint='" + OperatorProvider.Provider.GetCurrent().Location + "'";
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
                strSql += " and e.VenCode in (SELECT VenCode FROM LANTAVIAVendor where VenName ='" + EscapeText(OperatorProvider.Provider.GetCurrent().UserName) + "'AND WorkPoint=a.WorkPoint)";
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// 根据ID导出数据
        /// </summary>
        /// <returns></returns>
        public DataTable GetASNListExport(string keyVaule)
        {
            // Returns the delivery-note lines with the given comma-separated ASNDETAILID list at
            // the user's Location. Columns carry display headings for export.
            List<DbParameter> parameter = new List<DbParameter>();
            var strSql = @"SELECT a.STNO AS 送货单号,a.ITEMCODE 物料编码,d.INVNAME 物料名称,d.INVSTD AS 规格型号,
d.INVPARSETYPE AS 存货代码
,d.INVTYPE 描述1,d.INVDESC 描述2,h.ReMark 行备注,case 
when a.RECEIVEQTY is null then '否'
else '是'
end as 是否到货,
a.LOTNO 条码,b.VenderLotNO 条码批次,
b.LOTQTY 数量,c.CartonNO 箱号,e.VENDORCODE 供应商编码,f.cVenName 供应商名称,
b.TransNO 采购单号,b.TransLine 采购单行,g.F_RealName 维护人, CONVERT(NVARCHAR(50),e.CREATETIME,23) 维护时间
FROM dbo.ICSASNDETAIL a 
LEFT JOIN dbo.ICSITEMLot b ON a.LOTNO=b.LotNO AND a.WorkPoint=b.WorkPoint
LEFT JOIN dbo.ICSITEMLot2Carton c ON a.LOTNO=c.LotNO AND a.WorkPoint=c.WorkPoint
LEFT JOIN dbo.ICSINVENTORY d ON a.ITEMCODE=d.INVCODE AND a.WorkPoint=d.WorkPoint
LEFT JOIN dbo.ICSASN e ON a.STNO=e.STNO AND a.WorkPoint=e.WorkPoint
LEFT JOIN dbo.LANTAVIAVendor f ON e.VENDORCODE=f.VenCode AND a.WorkPoint=f.WorkPoint
LEFT JOIN dbo.Sys_SRM_User g ON e.LOGUSER=g.F_Account
LEFT JOIN dbo.ICSPO_PoMain h  ON b.TransNO=h.POCode AND b.TransLine=h.PORow AND a.WorkPoint=h.WorkPoint where 1=1";
            List<SqlParameter> idParameters = new List<SqlParameter>();
            // The IDs become @ASNDETAILID0, @ASNDETAILID1, … in the order given.
            strSql += @" and a.ASNDETAILID in (" + BuildInList(keyVaule, "ASNDETAILID", idParameters) + ")";
            strSql += @" and a.WorkPoint='" + OperatorProvider.Provider.GetCurrent().Location + "'";
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, idParameters.ToArray());
            return dt;
        }

        public DataTable GetASNListExport(string ORDERNO, string STNO, string BeginDate, string EndDate, string VenCode, string VenName, string VenderLotNO, string IsReceive)
        {
            // Export version of GetASNListGridJson that takes the filters as separate arguments;
            // it adds a project-number column taken from the PO line.
            List<SqlParameter> parameter = new List<SqlParameter>();
            var strSql = @"SELECT a.STNO AS 送货单号,h.ORDERNO as 项目号,a.ITEMCODE 物料编码,d.INVNAME 物料名称,
d.INVSTD AS 规格型号,d.INVPARSETYPE AS 存货代码,
d.INVTYPE 描述1,d.INVDESC 描述2,h.ReMark 行备注,case 
when a.RECEIVEQTY is null then '否'
else '是'
end as 是否到货,
a.LOTNO 条码,b.VenderLotNO 条码批次,
b.LOTQTY 数量,c.CartonNO 箱号,e.VENDORCODE 供应商编码,f.cVenName 供应商名称,
b.TransNO 采购单号,b.TransLine 采购单行,g.F_RealName 维护人,CONVERT(NVARCHAR(50),e.CREATETIME,23)  维护时间
FROM dbo.ICSASNDETAIL a 
LEFT JOIN dbo.ICSITEMLot b ON a.LOTNO=b.LotNO AND a.WorkPoint=b.WorkPoint
LEFT JOIN dbo.ICSITEMLot2Carton c ON a.LOTNO=c.LotNO AND a.WorkPoint=c.WorkPoint
LEFT JOIN dbo.ICSINVENTORY d ON a.ITEMCODE=d.INVCODE AND a.WorkPoint=d.WorkPoint
LEFT JOIN dbo.ICSASN e ON a.STNO=e.STNO AND a.WorkPoint=e.WorkPoint
LEFT JOIN dbo.LANTAVIAVendor f ON e.VENDORCODE=f.VenCode AND a.WorkPoint=f.WorkPoint
LEFT JOIN dbo.Sys_SRM_User g ON e.LOGUSER=g.F_Account
LEFT JOIN dbo.ICSPO_PoMain h  ON b.TransNO=h.POCode AND b.TransLine=h.PORow AND a.WorkPoint=h.WorkPoint where 1=1";
            // ORDERNO filters on the ASN line's own ORDERNO column, while the exported
            // project-number column comes from the PO line h.
            if (!string.IsNullOrWhiteSpace(ORDERNO))
            {
                strSql += @" and a.ORDERNO like '%' + @ORDERNO + '%'";
                parameter.Add(new SqlParameter("@ORDERNO", ORDERNO));
            }
            if (!string.IsNullOrWhiteSpace(STNO))
            {
                strSql += @" and a.STNO like '%' + @STNO + '%'";
                parameter.Add(new SqlParameter("@STNO", STNO));
            }
            if (!string.IsNullOrWhiteSpace(BeginDate))
            {
                strSql += @" and e.CREATETIME >= @BeginDate";
                parameter.Add(new SqlParameter("@BeginDate", BeginDate));
            }
            if (!string.IsNullOrWhiteSpace(EndDate))
            {
                strSql += @" and e.CREATETIME <= @EndDate";
                parameter.Add(new SqlParameter("@EndDate", EndDate));
            }
            if (!string.IsNullOrWhiteSpace(VenCode))
            {
                strSql += @" and e.VENDORCODE like '%' + @VenCode + '%'";
                parameter.Add(new SqlParameter("@VenCode", VenCode));
            }
            if (!string.IsNullOrWhiteSpace(VenName))
            {
                strSql += @" and f.cVenName like '%' + @VenName + '%'";
                parameter.Add(new SqlParameter("@VenName", VenName));
            }
            if (!string.IsNullOrWhiteSpace(VenderLotNO))
            {
                strSql += @" and b.VenderLotNO like '%' + @VenderLotNO + '%'";
                parameter.Add(new SqlParameter("@VenderLotNO", VenderLotNO));
            }
            // IsReceive works as in the grid: "1" means received nonzero, "2" means zero or NULL,
            // and anything else applies no filter.
            if (IsReceive == "1")
            {
                strSql += " and isnull(a.RECEIVEQTY,0)<>0";
            }
            else if (IsReceive == "2")
            {
                strSql += " and isnull(a.RECEIVEQTY,0)=0";
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
                strSql += " and e.VenCode in (SELECT VenCode FROM LANTAVIAVendor where VenName ='" + EscapeText(OperatorProvider.Provider.GetCurrent().UserName) + "'AND WorkPoint=a.WorkPoint)";
            strSql += @" and a.WorkPoint='" + OperatorProvider.Provider.GetCurrent().Location + "'";
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, parameter.ToArray());
            return dt;
        }


        public string CheckIsAll(string STNO)
        {
            // Checks delivery note STNO at the user's Location for lines with a nonzero received
            // quantity.
            string strSql = @"SELECT * FROM dbo.ICSASNDETAIL WHERE STNO=@STNO   AND ISNULL(RECEIVEQTY,0)<>0";
            strSql += @" and WorkPoint='" + OperatorProvider.Provider.GetCurrent().Location + "'";
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter("@STNO", STNO ?? ""));
            // Returns "0" when any line has been received and "1" when none has, including when
            // the note has no lines at all.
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
        /// <summary>
        /// 按发票号查询
        /// </summary>
        /// <param name="PaperNo"></param>
        /// <returns></returns>
        public DataTable ISPaperNo(string PaperNo)
        {
             // Returns every invoice header with this PaperNo, at any work point, so callers can
             // detect paper numbers that are already in use.
             string workp = OperatorProvider.Provider.GetCurrent().Location;
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            string strSql = @"SELECT * FROM  LANTAVIAInvoiceNew WHERE  PaperNo=@PaperNo ";
            dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter("@PaperNo", PaperNo ?? ""));
            return dt;
        }

        public string GetVendorWorkPoint(string WorkPoint)
        {
            // Finds the vendor code recorded for the current user's name at WorkPoint and returns
            // JSON with f0 = that code and f1 = a message. Exactly one of the two is non-empty.
            string Vendor = OperatorProvider.Provider.GetCurrent().UserName;
            string msg = "";
            string Vencode = "";
            string sql = @" SELECT VenCode FROM dbo.LANTAVIAVendor WHERE VenName='" + EscapeText(Vendor) + "'and WorkPoint=@WorkPoint";
            DataTable dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            if (dt.Rows.Count > 0)
            {
                // When several vendor rows share the name, the first row returned is used.
                Vencode = dt.Rows[0]["VenCode"].ToString();
            }
            else
            {
                msg = "该站点没有供应商信息，请确认！";
            }

            return Json.ToJson(new { f0 = Vencode, f1 = msg });
        }
        /// <summary>
        /// 送货单附件
        /// </summary>
        /// <param name="DocNo"></param>
        /// <returns></returns>
        public DataTable GetInvoiceFile(string DocNo)
        {
            // Returns the Filename values stored on ICSSORRFQ rows whose RFQCODE equals DocNo.
            DataTable dt = new DataTable();
            string strSql = @"SELECT Filename FROM   ICSSORRFQ  WHERE  RFQCODE=@DocNo";
            dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter("@DocNo", DocNo ?? ""));
            return dt;
        }

        public string UpLoadFile(string PoCode, string FileName, string FilePath, string WorkPoint)
        {
            string result = "";
            try
            {
                // Records an uploaded attachment's name and path on invoice DocNo (the PoCode
                // argument) at WorkPoint.
                string strSql = "UPDATE LANTAVIAInvoiceNew SET Filename = @FileName,FilePath = @FilePath WHERE DocNo = @DocNo and WorkPoint=@WorkPoint";
                int num = SqlHelper.ExecuteNonQuery(strSql, new SqlParameter("@DocNo", PoCode ?? ""), new SqlParameter("@FileName", FileName ?? ""), new SqlParameter("@FilePath", FilePath ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? ""));
                // Zero updated rows, meaning no such invoice at that work point, gives the
                // upload-failed message; a database error gives its message; success gives an
                // empty string.
                bool flag = num <= 0;
                if (flag)
                {
                    result = "上传失败";
                }
            }
            catch (Exception ex)
            {
                result = ex.Message.ToString();
            }
            return result;
        }

        private static string BuildInList(string list, string prefix, System.Collections.IList parameters)
        {
            // Turns a comma-separated list into a placeholder list and appends one SqlParameter
            // per item to parameters. Names are prefix plus the collection's current count, so
            // numbering continues from whatever is already in the collection.
            List<string> names = new List<string>();
            foreach (string item in list.TrimEnd(',').Split(','))
            {
                // Worked example: an empty collection and "'A', 'B'," give @DocNo0 = A and @DocNo1
                // = B, because the trailing comma, spaces and quotes are stripped. An empty string
                // gives one parameter with value "", and a null list throws.
                string name = "@" + prefix + parameters.Count;
                parameters.Add(new SqlParameter(name, item.Trim().Trim('\'')));
                names.Add(name);
            }
            return string.Join(",", names);
        }

        private static string QuoteList(string list)
        {
            // Builds a literal IN list: each item is trimmed and unquoted, its inner quotes are
            // doubled, and it is re-quoted. For example, "A, B'x," becomes 'A','B''x'.
            List<string> items = new List<string>();
            foreach (string item in list.TrimEnd(',').Split(','))
            {
                items.Add("'" + item.Trim().Trim('\'').Replace("'", "''") + "'");
            }
            return string.Join(",", items);
        }

        private static string EscapeText(string value)
        {
            // Doubles single quotes so a value can sit inside a quoted SQL literal; null becomes
            // an empty string.
            return (value ?? "").Replace("'", "''");
        }

        private static DataTable GetDataTableWithConn(string connectionString, string sql, params SqlParameter[] parameters)
        {
            // Runs one query on its own connection to the given connection string and disposes the
            // connection and command afterwards; it never joins a caller's transaction.
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(sql, connection))
            {
                cmd.Parameters.AddRange(parameters);
                DataTable dt = new DataTable();
                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    // Fill opens the closed connection for the query and closes it again, so no
                    // explicit Open is needed.
                    adapter.Fill(dt);
                }
                return dt;
            }
        }
    }
}
