/*
 * Builds and runs SQL Server queries and batches for shipping notices (送货单). It covers header and
 * detail grids, carton and lot lookups, notice and lot numbering, saving and editing notices with
 * their document lines, status changes, deletions and inspection report uploads. Read methods
 * start from a fixed SQL text and append optional filters, sending each user-entered value as a
 * SqlParameter. They then narrow rows to the current operator's work points and vendor from
 * OperatorProvider, and pass the text either to the inherited Repository() for paged grids or to
 * SqlHelper. Write methods usually build one batch string, often one statement per JSON element
 * with index-suffixed parameter names, and run it in a single call. BuildInParameters turns
 * comma-separated key lists into numbered IN parameters, and GetSerialCode supplies new numbers
 * before any header row that uses them is inserted.
 */
using AlviZo.Code;
using AlviZo.Data.Extensions;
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

namespace AlviZo.Application.ALLARIX
{
    /// <summary>
    /// Repository() comes from RepositoryFactory and serves the paged grid readers, while one-off
    /// reads and all writes go through SqlHelper. The class holds no state of its own: every method
    /// reads the current operator afresh from OperatorProvider.
    /// </summary>
    public class ASNManageApp : RepositoryFactory<LANTAVIAVendor>
    {
        #region 获取数据
        /// <summary>
        /// 获取发货通知单主表
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {
            var FParentId = "";
            DataTable tbl = new DataTable();
            var queryParam = queryJson.ToJObject();
            var where = string.Empty;
            var parameter = new List<DbParameter>();

            // STATUS reports '3' whenever a delivery notice row exists for the same ASNCode and
            // WorkPoint, and the stored Status otherwise; STATUSHidden repeats the same value.
            // Quantity is the summed quantity of the notice's document lines per ASNCode and
            // WorkPoint, and is 0 when there are none. DMTIME is the delivery notice's MTIME in
            // style 120 (yyyy-mm-dd hh:mi:ss). DISTINCT folds rows that the joins make identical.
            var sqlAll = @"SELECT distinct a.ID, a.ASNCode,a.VenCode,b.VenName AS VENDORNAME,
                            w.WorkPointName,w.WorkPointCode,
                            a.MUSERName,a.MTIME,
                            CONVERT(NVARCHAR(50),a.PlanArriveDate,23) as EXPARRIVALDATE,
                            CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END AS STATUS,
                            a.EATTRIBUTE1,
							CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END AS STATUSHidden,
                            a.EATTRIBUTE2,a.EATTRIBUTE10
							,ISNULL(d.Quantity,0) AS Quantity,
							convert(nvarchar(20),c.MTIME,120) DMTIME
                            FROM dbo.ICSASN a
						    LEFT JOIN (SELECT ISNULL(SUM(Quantity),0) AS Quantity,ASNCode,WorkPoint FROM  ICSASNDetailDocuments a
						    GROUP BY ASNCode,WorkPoint) d on a.ASNCode=d.ASNCode and a.WorkPoint=d.WorkPoint
                            LEFT JOIN dbo.LANTAVIAVendor b ON a.VenCode=b.VenCode and a.WOrkPoint=b.WorkPoint
                            LEFT JOIN LANTAVIADeliveryNotice c ON a.ASNCode = c.ASNCode and a.WorkPoint=c.WorkPoint
                            LEFT JOIN Sys_WorkPoint w on a.WorkPoint=w.WorkPointCode 
                             WHERE 1=1";
            // Filters are added only when queryJson has text. Every key read below is dereferenced
            // with ToString, so the query object must carry each key, even as an empty string.
            // LIKE filters wrap the parameter in % on the SQL side, so 'A01' matches 'XA01Y'.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["STNO"].ToString()))
                {
                    sqlAll += " and a.ASNCode like '%'+@STNO+'%' ";
                    parameter.Add(new SqlParameter("@STNO", queryParam["STNO"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    sqlAll += " and a.VenCode like '%'+@VenCode+'%' ";
                    parameter.Add(new SqlParameter("@VenCode", queryParam["VenCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    sqlAll += " and b.VenName like '%'+@VenName+'%' ";
                    parameter.Add(new SqlParameter("@VenName", queryParam["VenName"].ToString()));
                }
                // Both time bounds are passed as strings and compared with a.MTIME, so SQL Server
                // does the conversion. Both bounds are inclusive.
                if (!string.IsNullOrWhiteSpace(queryParam["TimeFrom"].ToString()))
                {
                    sqlAll += " and a.MTIME >= @TimeFrom ";
                    parameter.Add(new SqlParameter("@TimeFrom", queryParam["TimeFrom"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["TimeTo"].ToString()))
                {
                    sqlAll += " and a.MTIME <= @TimeTo ";
                    parameter.Add(new SqlParameter("@TimeTo", queryParam["TimeTo"].ToString()));
                }
                // The item and purchase order filters use EXISTS over the notice's document lines
                // instead of a join. A notice with several matching lines therefore still yields
                // one row.
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    sqlAll += " and exists (select 1 from ICSASNDetailDocuments g where g.ASNCode=a.ASNCode and g.WorkPoint=a.WorkPoint and g.InvCode like '%'+@InvCode+'%') ";
                    parameter.Add(new SqlParameter("@InvCode", queryParam["InvCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["PoCode"].ToString()))
                {
                    sqlAll += " and exists (select 1 from ICSASNDetailDocuments g where g.ASNCode=a.ASNCode and g.WorkPoint=a.WorkPoint and g.SourceCode like '%'+@PoCode+'%') ";
                    parameter.Add(new SqlParameter("@PoCode", queryParam["PoCode"].ToString()));
                }

                // The release state filter repeats the STATUS expression instead of naming the
                // alias, because a SELECT alias cannot be used in WHERE. Values '0' to '4' each
                // add a match; any other value adds no filter.
                if (!string.IsNullOrWhiteSpace(queryParam["ReleaseState"].ToString()))
                {
                    var releaseState = queryParam["ReleaseState"].ToString();
                    if (releaseState == "0")
                        sqlAll += " AND CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END = '0'";

                    else if (releaseState == "1")
                        sqlAll += " and CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END = '1'";

                    else if (releaseState == "2")
                        sqlAll += " and CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END = '2'";

                    else if (releaseState == "3")
                        sqlAll += " and CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END='3'";

                    else if (releaseState == "4")
                        sqlAll += " and CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END = '4'";
                }



            }
            // Operators other than admin see only their own work points. Location, with its
            // trailing comma removed, is placed into the IN list as it stands, so it has to be a
            // ready SQL list of values.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {

                sqlAll += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            // Any role whose code contains 'Vendor' is further narrowed to its own VenCode.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor")) {
                sqlAll += " and a.VenCode='" + OperatorProvider.Provider.GetCurrent().VenCode + "'";
            }

            //获取用户关联工厂的FParentId
            FParentId = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            // The paging path depends on the organization parent id from
            // SqlHelper.Organize_F_ParentId. A nonblank value other than '0' sends the query
            // through FindTablePageBySql_OtherTemp, unless the role is exactly 'Vendor'. This
            // check uses equality while the vendor filter above uses Contains, so a role such as
            // 'XVendor' gets both the vendor filter and this path.
            if (!string.IsNullOrWhiteSpace(FParentId) && FParentId != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
                return SqlHelper.FindTablePageBySql_OtherTemp(sqlAll.ToString(), sqlAll, FParentId, parameter.ToArray(), ref jqgridparam);
            }
            else
            {
                return this.Repository().FindTablePageBySql(sqlAll.ToString(), parameter.ToArray(), ref jqgridparam);
            }
        }

        /// <summary>
        /// Admin-side header grid with the same scoping and paging as GetGridJson, but limited to
        /// notices with status '1' or '2'. Quantity and CountNum come from the lot-level detail
        /// rows (ICSASNDetail) instead of the document lines. ISRK is '是' when the joined lot
        /// appears in the warehouse lot log and '否' otherwise. It is worked out per joined lot, so
        /// a notice with both logged and unlogged lots can appear once with each value.
        /// </summary>
        public DataTable GetGridJsonAdmin(string queryJson, ref Pagination jqgridparam)
        {
            var FParentId = "";
            DataTable tbl = new DataTable();
            var queryParam = queryJson.ToJObject();
            var parameter = new List<DbParameter>();

            var sqlAll = @"SELECT  distinct a.ID, a.ASNCode,a.venCode,b.VenName ,
                           CONVERT(NVARCHAR(50),a.Mtime,23)                as CREATETIME,w.WorkPointName,w.WorkPointCode,
ISNULL(d.Quantity,0) AS Quantity,
                           a.MUserName,                       
                           CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END AS STATUS,
                           CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END AS STATUSHidden
                           ,a.EATTRIBUTE10,ISNULL(d.CountNum,0) as CountNum
                           ,CASE WHEN p.LotNo IS NULL THEN  '否' ELSE '是' END ISRK
                           FROM dbo.ICSASN a 
                           LEFT JOIN (SELECT ISNULL(SUM(Quantity),0) AS Quantity,COUNT(*) AS CountNum,ASNCode,WorkPoint
                           FROM ICSASNDetail
						   GROUP BY ASNCode,WorkPoint) d on a.ASNCode=d.ASNCode and a.WorkPoint=d.WorkPoint
						   LEFT JOIN ICSASNDetail e  on a.ASNCode=e.ASNCode and a.WorkPoint=e.WorkPoint
                           LEFT JOIN dbo.LANTAVIAVendor b ON a.venCOde=b.venCOde and a.WOrkPoint=b.WorkPoint
                           LEFT JOIN (SELECT ASNCode,WorkPoint,DNCode 
                                     FROM  LANTAVIADeliveryNotice)
                           c ON a.ASNCode = c.ASNCode AND a.WorkPoint=c.WorkPoint
                           LEFT JOIN Sys_WorkPoint w on a.WorkPoint=w.WorkPointCode
						   LEFT join LANTAVIAInventoryLotDetail m on e.LotNo=m.LotNo and e.WorkPoint=m.WorkPoint
						   LEFT JOIN dbo.LANTAVIAPurchaseOrder n ON m.TransCode=n.POCode AND m.TransSequence=n.Sequence AND a.WorkPoint=n.WorkPoint
                           LEFT JOIN dbo.LANTAVIAInventory  o ON n.InvCode=o.InvCode AND n.WorkPoint=o.WorkPoint
                           LEFT JOIN dbo.LANTAVIAWareHouseLotInfoLog  p ON e.LotNo=p.LotNo AND e.WorkPoint=p.WorkPoint
                           WHERE 1=1 and a.status in ( '1','2')";
            // Only the code and vendor filters sit inside this check. The filters after it read
            // queryParam even when queryJson is blank.
            if (!string.IsNullOrWhiteSpace(queryJson) )
            {
                if (!string.IsNullOrWhiteSpace(queryParam["STNO"].ToString()))
                {
                    sqlAll += " and a.ASNCode like '%'+@STNO+'%' ";
                    parameter.Add(new SqlParameter("@STNO", queryParam["STNO"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    sqlAll += " and a.venCode like '%'+@VenCode+'%' ";
                    parameter.Add(new SqlParameter("@VenCode", queryParam["VenCode"].ToString()));
                }
            }
               
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    sqlAll += " and b.VenName like '%'+@VenName+'%' ";
                    parameter.Add(new SqlParameter("@VenName", queryParam["VenName"].ToString()));
                }
                // InvName and InvCode filter through the inventory row reached via lot detail and
                // purchase order. They keep notices that have at least one lot of a matching item.
                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    sqlAll += " and o.InvName like '%'+@InvName+'%' ";
                    parameter.Add(new SqlParameter("@InvName", queryParam["InvName"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    sqlAll += " and o.InvCode like '%'+@InvCode+'%' ";
                    parameter.Add(new SqlParameter("@InvCode", queryParam["InvCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["TimeFrom"].ToString()))
                {
                    sqlAll += " and a.Mtime >= @TimeFrom ";
                    parameter.Add(new SqlParameter("@TimeFrom", queryParam["TimeFrom"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["TimeTo"].ToString()))
                {
                    sqlAll += " and a.Mtime <= @TimeTo ";
                    parameter.Add(new SqlParameter("@TimeTo", queryParam["TimeTo"].ToString()));
                }

                // Only states '1' to '3' are recognised here. Because the base query keeps status
                // '1' or '2', state '3' matches only notices that already have a delivery notice
                // row.
                if (!string.IsNullOrWhiteSpace(queryParam["ReleaseState"].ToString()))
                {
                    var releaseState = queryParam["ReleaseState"].ToString();

                    if (releaseState == "1")
                        sqlAll += " and CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END = '1'";
                    else if (releaseState == "2")
                        sqlAll += " and CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END = '2'";

                    else if (releaseState == "3")
                        sqlAll += " and CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END= '3'";
                }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {

                sqlAll += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                sqlAll += " and a.venCode='" + OperatorProvider.Provider.GetCurrent().VenCode + "'";
            }

            // 获取用户关联工厂的FParentId
            FParentId = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            if (!string.IsNullOrWhiteSpace(FParentId) && FParentId != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
                return SqlHelper.FindTablePageBySql_OtherTemp(sqlAll.ToString(), sqlAll, FParentId, parameter.ToArray(), ref jqgridparam);
            }
            else
            {
                return this.Repository().FindTablePageBySql(sqlAll.ToString(), parameter.ToArray(), ref jqgridparam);
            }
        }

        /// <summary>
        /// 获取发货通知单明细
        /// </summary>
        /// <param name="STNO"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJson(string STNO, ref Pagination jqgridparam, string WorkPoint)
        {
            DataTable tbl = new DataTable();
            var parameter = new List<DbParameter>();
            var EATTRIBUTE = SqlHelper.GetEATTRIBUTE("LANTAVIAPurchaseOrder", "e").TrimEnd(',');
            // Lists the document lines of one notice in one work point, with item data, purchase
            // order extension fields and the ten extra attributes. The inner join to the purchase
            // order drops lines whose SourceCode and SourceSequence match no purchase order row.
            var sqlAll = @"	select a.SourceCode,a.SourceSequence,a.InvCode,b.InvName,b.InvStd,a.Quantity,a.Amount,a.DNQuantity,a.DNAmount,a.RTQuantity,a.RTAmount,a.MUSER,a.MUSERName,a.MTIME ,
							 f.Colspan,f.ProjectCode,f.BatchCode,f.Version,f.Brand,f.cFree1	,f.cFree2,f.cFree3,f.cFree4,f.cFree5,f.cFree6,f.cFree7,f.cFree8,f.cFree9,f.cFree10, 
							 a.EATTRIBUTE1,a.EATTRIBUTE2,a.EATTRIBUTE3,a.EATTRIBUTE4,a.EATTRIBUTE5,a.EATTRIBUTE6,a.EATTRIBUTE7,a.EATTRIBUTE8,a.EATTRIBUTE9,a.EATTRIBUTE10
							from dbo.ICSASNDetailDocuments a
							left join dbo.LANTAVIAInventory b on a.InvCode=b.InvCode and a.WorkPoint=b.WorkPoint
							inner join dbo.LANTAVIAPurchaseOrder c on a.SourceCode=c.POCode and a.SourceSequence=c.Sequence
							left join dbo.LANTAVIAExtension f on c.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint
							where a.ASNCode=@STNO and a.WorkPoint=@WorkPoint";
            // Null arguments are sent as empty strings instead of DBNull; the same holds wherever
            // ?? "" appears in this class.
            parameter.Add(new SqlParameter("@STNO", STNO ?? ""));
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));

            return this.Repository().FindTablePageBySql(sqlAll.ToString(), parameter.ToArray(), ref jqgridparam);

        }

        /// <summary>
        /// 获取送货单明细
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJson_Add(string queryJson, ref Pagination jqgridparam)
        {
            DataTable tbl = new DataTable();
            var queryParam = queryJson.ToJObject();
            var parameter = new List<DbParameter>();
            // Starts from purchase order lines and returns those referenced by the given notice's
            // document lines, together with the document's Quantity and Amount. The WHERE on
            // c.ASNCode discards rows where the left join found nothing, so order lines not on the
            // notice never appear.
            var sqlAll = @"  select a.ID,a.POCode as Code ,a.Sequence,a.InvCode,b.InvName,b.InvStd,c.Quantity,c.Amount ,
 f.Colspan,f.ProjectCode,f.BatchCode,f.Version,f.Brand,f.cFree1	,f.cFree2,f.cFree3,f.cFree4,f.cFree5,f.cFree6,f.cFree7,f.cFree8,f.cFree9,f.cFree10, 
 a.EATTRIBUTE1,a.EATTRIBUTE2,a.EATTRIBUTE3,a.EATTRIBUTE4,a.EATTRIBUTE5,a.EATTRIBUTE6,a.EATTRIBUTE7,a.EATTRIBUTE8,a.EATTRIBUTE9,a.EATTRIBUTE10
 from dbo.LANTAVIAPurchaseOrder a
 left join dbo.LANTAVIAInventory b on a.InvCode=b.InvCode and a.WorkPoint=b.WorkPoint
 left join dbo.LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint
 left join ICSASNDetailDocuments c on a.POCode=c.SourceCode and a.Sequence=c.SourceSequence and a.WorkPoint=c.WorkPoint
 where  c.ASNCode=@STNO";
            // STNO and WorkPoint are both required keys in queryJson; this method has no branch
            // for empty input.
            parameter.Add(new SqlParameter("@STNO", queryParam["STNO"].ToString()));
            sqlAll += " and a.WorkPoint=@WorkPoint";
            parameter.Add(new SqlParameter("@WorkPoint", queryParam["WorkPoint"].ToString()));



            return this.Repository().FindTablePageBySql(sqlAll.ToString(), parameter.ToArray(), ref jqgridparam);

        }


        /// <summary>
        /// 获取发货通用单对应的箱号明细
        /// </summary>
        /// <param name="CartonNo"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJson(string CartonNo,string queryJson, ref Pagination jqgridparam)
        {
            var parameter = new List<DbParameter>();
            // The work point comes from the operator's Location with its trailing comma trimmed.
            // It is spliced into the SQL inside quotes, so it is compared as one literal value.
            var WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            DataTable tbl = new DataTable();
            // The first part lists the lots packed into the carton, joined through the carton-lot
            // link table by lot ID.
            var cartonSql = @"SELECT a.ID,c.ItemCODE,d.INVNAME,c.VenderLotNO,c.LOTQTY,c.TYPE
 FROM dbo.ICSITEMLot2Carton a 
 LEFT JOIN dbo.LANTAVIACarton b ON a.CartonNO=b.CartonNO AND a.WorkPoint=b.WorkPoint
 LEFT JOIN dbo.ICSITEMLot c ON a.LotNo_ID=c.ID AND a.WorkPoint=c.WorkPoint
 LEFT JOIN dbo.ICSINVENTORY d ON c.ItemCODE=d.INVCODE AND a.WorkPoint=d.WorkPoint
                            WHERE a.CartonNO=@CartonNo and a.WorkPoint='" + WorkPoint + "'";
            parameter.Add(new SqlParameter("@CartonNo", CartonNo ?? ""));
            // When queryJson holds a comma-separated list of lot IDs, those lots are appended with
            // UNION ALL, so a lot that is both in the carton and in the list appears twice.
            // BuildInParameters adds @ID0, @ID1 and so on to the list that already holds
            // @CartonNo; the names differ, so they don't clash.
            if (!string.IsNullOrEmpty(queryJson))
            {
                cartonSql += @"UNION ALL
                        SELECT a.ID,a.ItemCODE,b.INVNAME,a.VenderLotNO,a.LOTQTY,a.TYPE FROM 
dbo.ICSITEMLot a 
LEFT JOIN dbo.ICSINVENTORY b ON a.ItemCODE=b.INVCODE AND a.WorkPoint=b.WorkPoint
                        WHERE a.ID IN (" + BuildInParameters(queryJson, "ID", parameter) + ") and a.WorkPoint='"+ WorkPoint + "'";

            }
            return this.Repository().FindTablePageBySql(cartonSql.ToString(), parameter.ToArray(), ref jqgridparam);

        }

        /// <summary>
        /// 获取采购单对应的数据明细
        /// </summary>
        /// <param name="POCode"></param>
        /// <param name="PORow"></param>
        /// <returns></returns>
        public DataTable GetSubGridJsonByCreate(string POCode, string PORow)
        {
            var WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            var parameter = new List<DbParameter>();
            DataTable tbl = new DataTable();
            // Returns the purchase order line with CreatedQty, the total quantity of lots already
            // made for it, and InQty, the part of that total whose lot is recorded in warehouse
            // lot info. For example, lots of 10 and 15 with only the first in the warehouse give
            // CreatedQty 25 and InQty 10. With no lots, both are 0 through ISNULL.
            var sqlAll = @"SELECT a.ID, a.POCode,a.PORow,a.PODate,a.ORDERNO,a.VenCode,a.VenName,a.InvCode,
b.INVNAME,b.INVSTD,b.INVDESC,b.INVUOM,a.Quantity,ISNULL(c.CreatedQty,0) AS CreatedQty,isnull(c.InQty,0) as InQty,a.WorkPoint
FROM dbo.ICSPO_PoMain a 
LEFT JOIN dbo.ICSINVENTORY b ON a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
LEFT JOIN (SELECT SUM(x.LOTQTY) CreatedQty,TransNO,TransLine,x.WorkPoint,
SUM(CASE WHEN y.LotNO IS NOT NULL THEN x.LOTQTY ELSE 0 END) AS InQty
FROM dbo.ICSITEMLot x
LEFT JOIN dbo.LANTAVIAWareHouseLotInfo y ON x.LotNO=y.LotNO AND x.WorkPoint=y.WorkPoint
GROUP BY TransNO,TransLine,x.WorkPoint) c ON a.POCode=c.TransNO AND a.PORow=c.TransLine AND a.WorkPoint=c.WorkPoint
WHERE 1=1
                            and a.POCode=@POCode and a.PORow=@PORow and a.WorkPoint='" + WorkPoint + "'";

            return SqlHelper.GetDataTableBySql(sqlAll.ToString(), new SqlParameter[] {
                new SqlParameter("@POCode", POCode ?? ""),
                new SqlParameter("@PORow", PORow ?? "") });
        }
        /// <summary>
        /// 批次号
        /// </summary>
        /// <param name="VenCode"></param>
        /// <returns></returns>
        public DataTable GetVendorLotNo(string VenCode, string WorkPoint)
        {
            DataTable tbl = new DataTable();
            var parameter = new List<DbParameter>();
            // The prefix handed to the procedure is the vendor code followed by today's date as
            // yyyyMMdd. The table and column go in as fixed literals, with a number length of 2.
            string yyyyMMdd = DateTime.Now.ToString("yyyyMMdd");
            var sqlAll = "EXEC Addins_GetSerialCode @WorkPoint,'ICSITEMLotNo','VendorLotNo',@Pre,2";


            // The procedure's whole result table goes back to the caller, unlike GetSerialCode,
            // which reads only its first cell.
            return SqlHelper.GetDataTableBySql(sqlAll.ToString(), new SqlParameter[] {
                new SqlParameter("@WorkPoint", WorkPoint ?? ""),
                new SqlParameter("@Pre", VenCode + yyyyMMdd) });
        }

        /// <summary>
        /// 生成条码
        /// </summary>
        /// <param name="POCode"></param>
        /// <param name="PORow"></param>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public int CreateItemLotNo(string POCode, string PORow, string keyValue)
        {
            var queryParam = keyValue.ToJObject();
            // keyValue must hold createPageCount, minPackQty, thisCreateQty and VendorLot. A
            // missing key throws on ToString, and a non-numeric value throws in the conversion.
            int createPageCount = Convert.ToInt32(queryParam["createPageCount"].ToString());
            decimal minPackQty = Convert.ToDecimal(queryParam["minPackQty"].ToString());
            decimal thisCreateQty = Convert.ToDecimal(queryParam["thisCreateQty"].ToString());
            // tempQty is the quantity each lot receives; it stays at minPackQty for every lot
            // except possibly the last.
            decimal tempQty = minPackQty;
            // Location is used untrimmed here. GetSerialCode strips commas and quotes itself, but
            // GetVendorCode and the inserted WorkPoint receive the raw value.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string VendCode = GetVendorCode(POCode, PORow,WorkPoint);
            // Lot numbers start with the vendor of the order line followed by the date as yyMMdd.
            // An order line with no matching row leaves the vendor part empty.
            string LgtNoPre = VendCode + DateTime.Now.ToString("yyMMdd");
            string sql = string.Empty;
            string VendLotNo = queryParam["VendorLot"].ToString();
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;
            for (int i = 0; i < createPageCount; i++)
            {
                // Only the last lot may be shortened, and only when full packs would exceed the
                // requested total. For example, with 3 lots, a pack of 10 and a total of 25, 30 >
                // 25, so the last lot gets 25 - 20 = 5. With a total of 30 or more, every lot
                // keeps 10.
                if ((i + 1) == createPageCount)
                {
                    if (minPackQty * createPageCount > thisCreateQty)
                    {
                        tempQty = thisCreateQty - minPackQty * (createPageCount - 1);
                    }
                }
                // A new lot number is requested on each pass, before any insert of this batch has
                // run; the number part is 5 digits long.
                string LgtNo = GetSerialCode(WorkPoint, "ICSITEMLot", "LotNO", LgtNoPre, 5);
                // Each statement copies item, order code and line from the order row and fills in
                // the lot number, quantity, work point and user through string.Format. Vendor lot,
                // order code and line are shared parameters reused by every statement. The expiry
                // is fixed far in the future, and the type is the literal '采购原料'.
                sql += string.Format(@"INSERT INTO dbo.ICSITEMLot
                                ( ID ,LotNO ,ItemCODE ,TransNO ,TransLine ,VENDORITEMCODE ,VENDORCODE ,
                                VenderLotNO ,PRODUCTDATE ,LOTQTY ,ACTIVE ,Exdate ,WorkPoint ,
                                MUSER ,MUSERName ,MTIME ,TYPE,ORDERNO)
                                SELECT NEWID(),'{0}',InvCode,POCode,PORow,'',NULL,
                        		@VendLotNo,GETDATE(),'{1}','Y','2999-12-31 00:00:00.000','{2}',
                        		'{3}','{4}',GETDATE(),'采购原料',ORDERNO
                        FROM dbo.ICSPO_PoMain WHERE POCode=@POCode AND PORow=@PORow AND WorkPoint='{2}'", LgtNo, tempQty, WorkPoint, userCode, userName);
                // Statements are separated by a line break and sent together, so all lots are
                // inserted in one ExecuteNonQuery call. A createPageCount of 0 or less leaves the
                // batch empty.
                sql += "\r\n";
            }


            var ret = SqlHelper.ExecuteNonQuery(sql, new SqlParameter[] {
                new SqlParameter("@VendLotNo", VendLotNo),
                new SqlParameter("@POCode", POCode ?? ""),
                new SqlParameter("@PORow", PORow ?? "") });
            // Returns whatever SqlHelper.ExecuteNonQuery reports for the whole batch.
            return ret;
        }

        /// <summary>
        /// 获取指定表的条码如：T0000001
        /// </summary>
        /// <param name="tbName"></param>
        /// <param name="colName"></param>
        /// <param name="Pre"></param>
        /// <param name="numLen"></param>
        /// <returns></returns>
        public string GetSerialCode(string workPointCode, string tbName, string colName, string Pre, int numLen)
        {
            //调用存储过程
            string commString = "EXEC Addins_GetSerialCode @WorkPoint,@TbName,@ColName,@Pre,@NumLen";
            // The work point is cleaned before use: trailing commas, surrounding spaces and single
            // quotes are removed, so "'1001'," becomes 1001. Null arguments are sent as empty
            // strings.
            DataTable dtSerial = SqlHelper.GetDataTableBySql(commString, new SqlParameter[] {
                new SqlParameter("@WorkPoint", (workPointCode ?? "").TrimEnd(',').Trim().Trim('\'')),
                new SqlParameter("@TbName", tbName ?? ""),
                new SqlParameter("@ColName", colName ?? ""),
                new SqlParameter("@Pre", Pre ?? ""),
                new SqlParameter("@NumLen", numLen) });
            // Only the first cell of the first row is returned; an empty result table throws
            // IndexOutOfRangeException here.
            return dtSerial.Rows[0][0].ToString();
        }
        /// <summary>
        /// Looks up the vendor of one purchase order line in one work point. Returns an empty
        /// string when no row matches, and the first row's value when several do.
        /// </summary>
        public string GetVendorCode(string POCode, string PORow, string WorkPoint)
        {
            string sql = @"SELECT VenCode FROM dbo.ICSPO_PoMain
                            WHERE POCode=@POCode AND PORow=@PORow AND WorkPoint=@WorkPoint";
            var dtTemp = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] {
                new SqlParameter("@POCode", POCode ?? ""),
                new SqlParameter("@PORow", PORow ?? ""),
                new SqlParameter("@WorkPoint", WorkPoint ?? "") });
            string VendCode = string.Empty;
            if (dtTemp != null && dtTemp.Rows.Count > 0)
            {
                VendCode = dtTemp.Rows[0][0].ToString();
            }
            return VendCode;
        }
        #endregion

        #region 提交数据


        /// <summary>
        /// 根据条码ID删除送货单中的条码明细
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string DeleteInfo(string keyValue, string WorkPoint)
        {
            string str = "";




            // Each statement gets its own parameter list because BuildInParameters numbers names
            // from zero on every call. Reusing one list for two calls with the prefix ID would add
            // @ID0 twice.
            var cartonParameters = new List<SqlParameter> { new SqlParameter("@WorkPoint", WorkPoint ?? "") };
            //删除整箱条码
            string sql = string.Format(@" DELETE FROM dbo.ICSASNDetail
 WHERE ID IN (
  SELECT ID FROM dbo.ICSASNDetail WHERE LotNo IN (
  SELECT LotNo FROM dbo.LANTAVIAContainerLot WHERE ContainerID IN (
 SELECT a.ContainerID 
 FROM dbo.LANTAVIAContainerLot a 
 LEFT JOIN dbo.ICSASNDetail b ON a.LotNO=b.LotNo AND a.WorkPoint=b.WorkPoint
 WHERE b.ID IN ({0}) AND a.WorkPoint=@WorkPoint)
 ))", BuildInParameters(keyValue, "ID", cartonParameters));
            // This whole-carton step finds every container that holds the lot of a selected detail
            // row, then deletes all detail rows whose lots belong to that container. Removing one
            // lot of a carton therefore removes the whole carton from the notice. Only the
            // innermost container lookup checks the work point; the outer selects match on ID and
            // lot number.
            SqlHelper.ExecuteNonQuery(sql, cartonParameters.ToArray());

            //删除条码
            var lotParameters = new List<SqlParameter> { new SqlParameter("@WorkPoint", WorkPoint ?? "") };
            // Next the selected rows themselves are deleted; rows already removed by the first
            // step simply match nothing. Only this step is wrapped: its error message is returned,
            // while an error in the first step propagates to the caller.
            sql = string.Format(@" DELETE
 FROM dbo.ICSASNDetail
 WHERE ID IN ({0}) and WorkPoint =@WorkPoint ", BuildInParameters(keyValue, "ID", lotParameters));
            try
            {
                SqlHelper.ExecuteNonQuery(sql, lotParameters.ToArray());
            }
            catch (Exception e)
            {
                str = e.Message;
            }
            // An empty string means both deletes ran without error.
            return str;
        }

        public string UpdateSTNO(string keyValue, string WorkPoint, string EATTRIBUTE1)
        {
            string str = "";

            // keyValue arrives with one wrapping character at each end, which is cut off, so
            // "[A1,A2]" becomes A1,A2. A value shorter than two characters throws, and only the
            // first code in the list is updated.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string[] ASNCode = keyValue.Split(',');
            string sql = string.Empty;
            // WorkPoint is a single parameter inside IN, so a row matches only when its stored
            // work point equals the whole passed string.
            sql = "UPDATE ICSASN SET MTIME = getdate(),EATTRIBUTE1=@EATTRIBUTE1 WHERE ASNCode =@ASNCode " +
                "AND WorkPoint in(@WorkPoint)";
            SqlHelper.ExecuteNonQuery(sql, new SqlParameter[] {
                new SqlParameter("@ASNCode", ASNCode[0].Trim().Trim('\'', '"')),
                new SqlParameter("@EATTRIBUTE1", EATTRIBUTE1 ?? ""),
                new SqlParameter("@WorkPoint", WorkPoint ?? "") });
            return str;
        }


        /// <summary>
        /// 根据条码ID删除送货单
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string DeleteSTNO(string keyValue, string WorkPoint,string EATTRIBUTE1)
        {
            string str = "";

            // Strips one wrapping character at each end, as in UpdateSTNO, and treats the rest as
            // a comma-separated list of notice codes.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string sql = string.Empty;
            var selectParameters = new List<SqlParameter>();
            // Any notice that already has a delivery notice row blocks the whole call. The message
            // names every such code, and nothing is deleted.
            sql = "SELECT ASNCode FROM dbo.LANTAVIADeliveryNotice WHERE ASNCode IN (" + BuildInParameters(keyValue, "ASNCode", selectParameters) + ")";
            var dt = SqlHelper.GetDataTableBySql(sql, selectParameters.ToArray());
            foreach (DataRow dr in dt.Rows)
            {
                var ASNCode = dr["ASNCode"].ToString();
                if (!string.IsNullOrEmpty(ASNCode))
                {
                    str = str + "送货单号：" + ASNCode + "已生成到货单，无法删除！";
                }
            }

            if (string.IsNullOrEmpty(str))
            {
                var parameters = new List<SqlParameter> {
                    new SqlParameter("@WorkPoint", WorkPoint ?? ""),
                    new SqlParameter("@EATTRIBUTE1", EATTRIBUTE1 ?? "") };
                // string.Format fills all three {0} slots with the same parameter names, so one
                // BuildInParameters call serves all three statements. Detail rows are deleted
                // before their header within the same batch.
                sql = string.Format(@" DELETE FROM dbo.ICSASNDetail WHERE ASNCode IN ({0}) and WorkPoint in (@WorkPoint)
             DELETE FROM dbo.ICSASN WHERE ASNCode IN ({0}) and WorkPoint in (@WorkPoint)
             UPDATE ICSASN SET EATTRIBUTE1=@EATTRIBUTE1 WHERE ASNCode IN ({0}) and WorkPoint in (@WorkPoint)", BuildInParameters(keyValue, "ASNCode", parameters));
                SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());
            }
            return str;
        }
        /// <summary>
        /// 根据到货单修改状态
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public int UpDateBySTNO(string keyValue, string Status, string WorkPoint)
        {
            // Both keyValue and WorkPoint lose their wrapping characters and become numbered
            // parameters, @ASNCode0.. and @WorkPoint0.., in one list; the different prefixes keep
            // the names apart. For example, "'A1,A2'" and "'1001'" update notices A1 and A2 in
            // work point 1001.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string sql = string.Empty;
            var parameters = new List<SqlParameter> { new SqlParameter("@Status", Status ?? "") };
            sql = "UPDATE ICSASN SET Status = @Status WHERE ASNCode IN ({0}) AND WorkPoint in({1})";
            sql = string.Format(sql, BuildInParameters(keyValue, "ASNCode", parameters), BuildInParameters(WorkPoint, "WorkPoint", parameters));
            // Returns the count that SqlHelper.ExecuteNonQuery reports.
            return SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());

        }

        public string UpDateBySTNODH(string keyValue)
        {
            string str = "";

            string sql = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();
            int index = 0;

            // keyValue is a JSON array. Each element needs objArr (the notice code), EATTRIBUTE1
            // and WorkPoint, and becomes one UPDATE whose parameters carry its position as a
            // suffix, such as @ASNCode0 and @ASNCode1 for two elements. Convert.ToString turns a
            // missing key into an empty string.
            JArray jobuomArray = (JArray)JsonConvert.DeserializeObject(keyValue);
            foreach (JToken item in jobuomArray)
            {
                JObject jo = (JObject)item;
                sql += string.Format(@"
                          UPDATE ICSASN SET EATTRIBUTE1 = @EATTRIBUTE1{0} WHERE ASNCode = @ASNCode{0} AND WorkPoint = @WorkPoint{0} ", index);
                parameters.Add(new SqlParameter("@EATTRIBUTE1" + index, Convert.ToString(jo["EATTRIBUTE1"])));
                parameters.Add(new SqlParameter("@ASNCode" + index, Convert.ToString(jo["objArr"])));
                parameters.Add(new SqlParameter("@WorkPoint" + index, Convert.ToString(jo["WorkPoint"])));
                index++;
            }

            // The batch runs through CmdExecuteNonQueryLi. An exception's message is returned, and
            // an empty string means it ran without error.
            try
            {
                SqlHelper.CmdExecuteNonQueryLi(sql, parameters.ToArray());
            }
            catch (Exception e)
            {
                str = e.Message;
            }
           
            return str;

        }


        /// <summary>
        /// 根据到货单修改状态
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public int UpDateBySTNOAdmin(string keyValue, string Status, string WorkPoint)
        {
            // Same steps as UpDateBySTNO: both lists lose their wrapping characters and become
            // numbered IN parameters with distinct prefixes.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string sql = string.Empty;
            var parameters = new List<SqlParameter> { new SqlParameter("@Status", Status ?? "") };
            sql = "UPDATE ICSASN SET Status = @Status WHERE ASNCode IN ({0}) AND WorkPoint in({1})";
            sql = string.Format(sql, BuildInParameters(keyValue, "ASNCode", parameters), BuildInParameters(WorkPoint, "WorkPoint", parameters));
            return SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());

        }

        /// <summary>
        /// 根据到货单修改状态
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string ChangeStatusBySTNO(string keyValue)
        {
            // The operator's Location is used untrimmed, as one parameter value for the deletes
            // below.
            var WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string str = "";

            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string sql = string.Empty;
            var selectParameters = new List<SqlParameter>();
            // Notices already present in ICSPOArrive under the same STNO block the call, and the
            // message lists each of them.
            sql = "SELECT STNO FROM dbo.ICSPOArrive WHERE STNO IN (" + BuildInParameters(keyValue, "STNO", selectParameters) + ")";
            var dt = SqlHelper.GetDataTableBySql(sql, selectParameters.ToArray());
            foreach (DataRow dr in dt.Rows)
            {
                var ASNCode = dr["STNO"].ToString();
                if (!string.IsNullOrEmpty(ASNCode))
                {
                    str = str + "送货单号：" + ASNCode + "已生成到货单，无法删除！";
                }
            }

            if (string.IsNullOrEmpty(str))
            {
                var parameters = new List<SqlParameter> { new SqlParameter("@WorkPoint", WorkPoint ?? "") };
                // Otherwise detail rows are deleted first, then the headers, matching on the STNO
                // column and the single work point value.
                sql = string.Format(@"DELETE FROM dbo.ICSASNDETAIL WHERE STNO IN ({0}) and WorkPoint =@WorkPoint
            DELETE FROM dbo.ICSASN WHERE STNO IN ({0}) and WorkPoint =@WorkPoint", BuildInParameters(keyValue, "STNO", parameters));
                SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());
            }

            return str;

        }

        /// <summary>
        /// 删除箱码
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string DeleteCartonNo(string keyValue)
        {
            var WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string str = "";

            // keyValue loses its wrapping characters and is then split into carton numbers.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            var selectParameters = new List<SqlParameter> { new SqlParameter("@WorkPoint", WorkPoint ?? "") };
            // Refuses when any lot packed in these cartons already sits on a notice detail row in
            // the same work point. In that case nothing is deleted and a message is returned.
            string sql = string.Format(@"SELECT * FROM dbo.ICSASNDETAIL 
                                WHERE LOTNO IN (
                                SELECT LotNO FROM dbo.ICSITEMLot2Carton WHERE CartonNO in ({0}) and WorkPoint=@WorkPoint) and WorkPoint=@WorkPoint", BuildInParameters(keyValue, "CartonNo", selectParameters));
            var dt = SqlHelper.GetDataTableBySql(sql, selectParameters.ToArray());
            if (dt == null || dt.Rows.Count <= 0)
            {
                var deleteParameters = new List<SqlParameter> { new SqlParameter("@WorkPoint", WorkPoint ?? "") };
                // Otherwise the cartons and their lot links are removed together in one batch, and
                // an empty string signals success.
                sql = string.Format(@"DELETE FROM dbo.LANTAVIACarton WHERE CartonNO in ({0}) and WorkPoint=@WorkPoint
                                             DELETE FROM dbo.ICSITEMLot2Carton WHERE CartonNO in ({0})  and WorkPoint=@WorkPoint ", BuildInParameters(keyValue, "CartonNo", deleteParameters));
                SqlHelper.ExecuteNonQuery(sql, deleteParameters.ToArray());
            }
            else
            {
                str = "所选箱号中已有加入送货单中，请先在送单号中删除！";
            }

            return str;
        }

        #endregion

        #region 创建送单获取数据

        /// <summary>
        /// 获取选择物料号信息
        /// </summary>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetInfoBySelectItemCode(string queryJson, ref Pagination jqgridparam)
        {
            var queryParam = queryJson.ToJObject();
            var parameter = new List<DbParameter>();
            // Quantity is what can still be shipped on a purchase order line: ordered, minus the
            // total on notice lines, plus the total returned. For example, 100 ordered, 60 on
            // notices and 10 returned gives 50. Lines with a remainder of 0 are hidden, and so are
            // lines not at Status '2' with ReleaseState '1'.
            string sql = @"    select a.ID ,a.POCode ,a.Sequence,a.InvCode,b.InvName,b.InvStd, isnull(a.Quantity,0)-isnull(c.Quantity,0)+isnull(RTQuantity,0) as Quantity,a.Amount ,
 f.Colspan,f.ProjectCode,f.BatchCode,f.Version,f.Brand,f.cFree1	,f.cFree2,f.cFree3,f.cFree4,f.cFree5,f.cFree6,f.cFree7,f.cFree8,f.cFree9,f.cFree10, 
 a.EATTRIBUTE1,a.EATTRIBUTE2,a.EATTRIBUTE3,a.EATTRIBUTE4,a.EATTRIBUTE5,a.EATTRIBUTE6,a.EATTRIBUTE7,a.EATTRIBUTE8,a.EATTRIBUTE9,a.EATTRIBUTE10
 from dbo.LANTAVIAPurchaseOrder a
 left join dbo.LANTAVIAInventory b on a.InvCode=b.InvCode and a.WorkPoint=b.WorkPoint
 left join dbo.LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint
 left join  (select a.SourceCode,a.SourceSequence,a.WorkPoint,sum(a.Quantity) as Quantity,sum(a.RTQuantity) as  RTQuantity from ICSASNDetailDocuments a group by a.SourceCode,a.SourceSequence,a.WorkPoint) c on a.POCode=c.SourceCode and a.Sequence=c.SourceSequence and a.WorkPoint=c.WorkPoint
 where  isnull(a.Quantity,0)-isnull(c.Quantity,0)+isnull(RTQuantity,0)<>0  and a.Status ='2' and a.ReleaseState='1' ";
            if (!string.IsNullOrEmpty(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    sql += " and a.InvCode like '%'+@InvCode+'%'";
                    parameter.Add(new SqlParameter("@InvCode", queryParam["InvCode"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    sql += " and b.InvName like '%'+@InvName+'%'";
                    parameter.Add(new SqlParameter("@InvName", queryParam["InvName"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["OrderNo"].ToString()))
                {
                    sql += " and f.ProjectCode like '%'+@OrderNo+'%'";
                    parameter.Add(new SqlParameter("@OrderNo", queryParam["OrderNo"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["TransNo"].ToString()))
                {
                    sql += " and a.POCode like '%'+@TransNo+'%'";
                    parameter.Add(new SqlParameter("@TransNo", queryParam["TransNo"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["TransLine"].ToString()))
                {
                    sql += " and a.Sequence like '%'+@TransLine+'%'";
                    parameter.Add(new SqlParameter("@TransLine", queryParam["TransLine"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    // VenCode is an exact match here, unlike the LIKE filters above.
                    sql += " and a.VenCode=@VenCode";
                    parameter.Add(new SqlParameter("@VenCode", queryParam["VenCode"].ToString()));
                }
            }
            // The work point filter is added even without queryJson, so WorkPoint is always read
            // from queryParam and must be present.
            sql += " and a.WorkPoint=@WorkPoint";
            parameter.Add(new SqlParameter("@WorkPoint", queryParam["WorkPoint"].ToString()));
            return this.Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// 获取供应商
        /// </summary>
        /// <returns></returns>
        public DataTable GetVendor()
        {
            var WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            // The first branch puts one row of empty strings ahead of the vendors, and the UNION
            // takes its column names from that first SELECT.
            string sql = @"select '' as F_VenCode,'' as cVenName 
union all
SELECT DISTINCT a.F_VenCode,isnull(b.VenName,'') as cVenName FROM dbo.Sys_SRM_User a 
                            LEFT JOIN dbo.LANTAVIAVendor b ON a.F_VenCode=b.VenCode and a.F_Location=b.WorkPoint
                            WHERE a.F_VenCode IS NOT NULL AND a.F_VenCode <>''";
            string RoleEnCode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            // For non-admin operators, the Location list narrows the vendor join. The clause
            // attaches to the second SELECT only, and users whose vendor code has no vendor row
            // get a null b.WorkPoint and drop out.
            if (RoleEnCode != "admin")
            {
                sql += " and b.WorkPoint in(" + WorkPoint.TrimEnd(',') + ")";
            }
            DataTable dtVend = SqlHelper.GetDataTableBySql(sql);
            return dtVend;
        }

        /// <summary>
        /// 获取送货单号
        /// </summary>
        /// <returns></returns>
        public DataTable GetASNCode(string VenCode)
        {
            var WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            var parameter = new List<SqlParameter>();
            // A UNION takes its column names from the first SELECT, so the second SELECT's aliases
            // do not matter. Rows come back as F_VenCode and cVenName, with the notice code in
            // both. Only notices with status '2' are listed.
            string sql = @"
							select '' as F_VenCode,'' as cVenName 
                            union all
	                        SELECT asncode AS F_VenCod,asncode AS cVenName FROM icsasn a WHERE status='2'";
            string RoleEnCode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            // Work point and vendor filters attach to the second SELECT, so the empty first row is
            // always kept.
            if (RoleEnCode != "admin")
            {
                sql += " and a.WorkPoint in(" + WorkPoint.TrimEnd(',') + ")";
            }
            if (!string.IsNullOrWhiteSpace(VenCode))
            {
                sql += " AND vencode=@VenCode";
                parameter.Add(new SqlParameter("@VenCode", VenCode));
            }
            DataTable dtVend = SqlHelper.GetDataTableBySql(sql, parameter.ToArray());
            return dtVend;
        }

        public DataTable GetWorkPoint()
        {
            var RoleEnCode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            // Returns an empty first row, then each distinct work point that some user is located
            // in. The WHERE drops users whose location has no work point row.
            string sql = @"							select '' as WorkPointCode,'' as WorkPointName 
union all
SELECT distinct  (b.WorkPointCode),b.WorkPointName FROM Sys_SRM_User a 
                           LEFT JOIN Sys_WorkPoint b ON   a.F_Location=b.WorkPointCode where b.WorkPointCode is not null";
            DataTable dt = SqlHelper.GetDataTableBySql(sql);
            return dt;
        }



        /// <summary>
        /// 生成送单号
        /// </summary>
        /// <returns></returns>
        public string GetSTNO(string WorkPoint)
        {
            string strRet = string.Empty;
            // Without a vendor code on the operator, no number is generated, nothing is inserted
            // and an empty string is returned.
            string vendCode = OperatorProvider.Provider.GetCurrent().VenCode;
            // The WorkPoint argument is replaced by the operator's Location without its trailing
            // comma.
            WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            if (!string.IsNullOrEmpty(vendCode))
            {
                string pre = DateTime.Now.ToString("yy");
                // The prefix is DN, then the vendor code, then the two-digit year; the procedure
                // is asked for a 5-digit number.
                string Code = "DN" + vendCode + pre;
                strRet = GetSerialCode(WorkPoint, "ICSASN", "STNO", Code, 5);
            }
            if (!string.IsNullOrEmpty(strRet))
            {
                string sql = string.Empty;
                string strTemp = string.Empty;

                string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
                string userName = OperatorProvider.Provider.GetCurrent().UserName;
                string Status = "";
                // A nonblank ASNAudit setting for the work point makes the new header start at
                // status '2'; a blank setting gives '0'.
                string ASNAudit = SqlHelper.GetSHDZDSHItemsDetails("ASNAudit", WorkPoint);
                if (!string.IsNullOrWhiteSpace(ASNAudit))//需要审核
                {
                    Status = "2";
                }
                else
                {
                    Status = "0";
                }

                // The header is inserted at once, with the vendor code as MUSER. WorkPoint goes
                // into VALUES as it stands, with no quotes added here.
                sql = @"INSERT INTO dbo.ICSASN( ID ,MTIME,MUSER,MUSERNAME ,ASNCode ,VenCode ,WorkPoint,Status)
                    VALUES  (NEWID(),GETDATE(),'" + vendCode + "','" + userName + "','" + strRet + "','" + vendCode + "'," + WorkPoint + ",'" + Status + "')";

                try
                {
                    SqlHelper.ExecuteNonQuery(sql);
                }
                catch (Exception exp)
                {
                    // The error is rethrown as a plain Exception carrying only the message, so
                    // callers see neither the original type nor its stack.
                    throw new Exception(exp.Message);
                }
            }
            return strRet;
        }


        /// <summary>
        /// 生成送单号
        /// </summary>
        /// <returns></returns>
        public string GetSTNOByPerson(string VenCode, string ExpArrivalDate, string WorkPoint)
        {
            string strRet = string.Empty;

            string pre = DateTime.Now.ToString("yy");
            // Works like GetSTNO, except that vendor and work point come from the arguments, the
            // number is generated without checking for an empty vendor, and MUSER is the
            // operator's user code.
            string Code = "DN" + VenCode + pre;
            strRet = GetSerialCode(WorkPoint, "ICSASN", "STNO", Code, 5);

            if (!string.IsNullOrEmpty(strRet))
            {
                string sql = string.Empty;

                string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
                string userName = OperatorProvider.Provider.GetCurrent().UserName;
                string Status = "";

                string ASNAudit = SqlHelper.GetSHDZDSHItemsDetails("ASNAudit", WorkPoint);
                if (!string.IsNullOrWhiteSpace(ASNAudit))//需要审核
                {
                    Status = "2";
                }
                else
                {
                    Status = "0";
                }
                sql = @"INSERT INTO dbo.ICSASN
                        ( ID ,ASNCode,VenCode,Status ,MUSER ,MUSERName ,MTIME,WorkPoint)
		                VALUES  (NEWID(),@ASNCode,@VenCode,'" + Status + "','" + userCode + "','" + userName + "',getdate(),@WorkPoint)";

                try
                {
                    SqlHelper.ExecuteNonQuery(sql, new SqlParameter[] {
                        new SqlParameter("@ASNCode", strRet),
                        new SqlParameter("@VenCode", VenCode ?? ""),
                        new SqlParameter("@WorkPoint", WorkPoint ?? "") });
                }
                catch (Exception exp)
                {
                    throw new Exception(exp.Message);
                }
            }
            return strRet;
        }


        #region 保存送货单

        /// <summary>
        /// 保存送货单
        /// </summary>
        /// <returns></returns>
        public string CheckSTNO_ItemCode(string JsonData, string STNO, string WorkPoint)
        {
            var parameters = new List<SqlParameter>();
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;
            string strRet = "";

            string sql = string.Empty;
            // Copies each selected inventory lot into a detail row of notice @STNO. Amount is the
            // lot quantity times the lot Amount, and the delivered fields start at 0. Sequence is
            // ROW_NUMBER within each LotNO, so a lot selected once gets 1.
            sql = @"INSERT INTO dbo.ICSASNDetail
                            ( ID ,ASNCode ,Sequence ,MUSER ,
                             LotNo , Quantity ,Amount ,DNQuantity ,DNAmount ,MUSERName,
                               MTIME,WorkPoint)
                    SELECT NEWID(),@STNO,ROW_NUMBER()over(partition by LotNO order by mtime desc),'" + userCode + @"',
                    		a.LotNO,a.Quantity,a.Quantity*Amount as Amount,0,0,'" + userName + @"',
                              getdate(),@WorkPointCode
                    FROM dbo.LANTAVIAInventoryLot a 
                    WHERE a.ID IN (" + BuildInParameters(JsonData, "ID", parameters) + @")";

            try
            {
                // The IN parameters were added while the SQL was built; these are added
                // afterwards, which works because parameters bind by name, not order. A null
                // WorkPoint throws at TrimEnd.
                parameters.Add(new SqlParameter("@STNO", STNO ?? ""));
                parameters.Add(new SqlParameter("@WorkPointCode", WorkPoint.TrimEnd(',')));
                SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());
            }
            catch (Exception Ep)
            {
                throw new Exception(Ep.Message);
            }


            // Returns an empty string on success; a failure is rethrown with only its message.
            return strRet;
        }

        /// <summary>
        /// 保存送货单
        /// </summary>
        /// <returns></returns>
        public string CheckSTNO_CartonNo(string JsonData, string STNO, string WorkPoint)
        {
            var parameters = new List<SqlParameter>();
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;
            string strRet = "";

            string sql = string.Empty;
            // Expands the selected containers into their lots and adds one detail row per lot,
            // numbered by ROW_NUMBER over lot number descending. The WHERE on a.WorkPoint means a
            // container with no lot rows adds nothing.
            sql = @"INSERT INTO dbo.ICSASNDetail
                            ( ID ,ASNCode ,Sequence ,MUSER ,
                             LotNo , Quantity ,Amount ,DNQuantity ,DNAmount ,MUSERName,
                               MTIME,WorkPoint)
SELECT NEWID(),@STNO,ROW_NUMBER()over( order by b.LotNO desc),'" + userCode + @"',
                    		a.LotNO,b.Quantity,b.Quantity*b.Amount as Amount,0,0,'" + userName + @"'
                              ,getdate(),@WorkPointCode
                     FROM  LANTAVIAContainer d 
					 LEFT JOIN dbo.LANTAVIAContainerLot a ON a.ContainerID=d.ID
					 left JOIN dbo.LANTAVIAInventoryLot b ON a.LotNo=b.LotNo  AND a.WorkPoint=b.WorkPoint
                     LEFT JOIN dbo.LANTAVIAInventory c ON c.InvCode=b.InvCode  AND a.WorkPoint=c.WorkPoint
					 WHERE d.ID IN(" + BuildInParameters(JsonData, "ID", parameters) + ") and a.WorkPoint=@WorkPoint";

            try
            {
                parameters.Add(new SqlParameter("@STNO", STNO ?? ""));
                parameters.Add(new SqlParameter("@WorkPointCode", WorkPoint.TrimEnd(',')));
                // @WorkPoint, untrimmed, filters the lot links, while @WorkPointCode, with the
                // trailing comma removed, is stored on the new rows.
                parameters.Add(new SqlParameter("@WorkPoint", WorkPoint));
                SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());
            }
            catch (Exception Ep)
            {
                throw new Exception(Ep.Message);
            }

            return strRet;
        }

        #endregion

        #endregion

        #region 箱码
        /// <summary>
        /// 获取箱号主表
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetCartonGridJson(string queryJson, ref Pagination jqgridparam, string WorkPoint)
        {
            string str = "";
            DataTable tbl = new DataTable();
            var queryParam = queryJson.ToJObject();
            var parameter = new List<DbParameter>();
            // Type is read before the queryJson check, so the query object must always carry it.
            if (queryParam["Type"].ToString() == "ContainerType01")
            {
                // ContainerType01 lists containers that hold lots directly and have no parent
                // (ContainerID is empty). It gives one row per container and item, with ID made
                // from the container ID followed by the item code.
                str = @"SELECT DISTINCT a.ContainerCode,a.ID+d.InvCode as ID,
a.MUSERName, a.MTIME,Dil.F_ItemName,d.InvCode,d.InvName,d.InvStd
FROM LANTAVIAContainer a
inner JOIN  dbo.LANTAVIAContainerLot c ON a.ID=c.ContainerID and a.WorkPoint=c.WorkPoint
LEFT join dbo.LANTAVIAInventoryLot lot on c.LotNo=lot.LotNo  and a.WorkPoint=lot.WorkPoint  and lot.Type='200'
left join Sys_SRM_ItemsDetail Dil on F_ItemId='6230217e-4413-4427-9bec-c67ba789eca9' and F_EnabledMark='1' and a.ContainerType=Dil.F_ItemCode
LEFT JOIN LANTAVIAInventory d ON d.InvCode=lot.InvCode AND d.WorkPoint=lot.WorkPoint
WHERE 
 a.ID not IN
 (SELECT b.ContainerID FROM dbo.ICSASNDETAIL a inner JOIN dbo.LANTAVIAContainerLot b ON a.LotNO =b.LotNO AND a.WorkPoint=b.WorkPoint)
and a.EATTRIBUTE1='1'  and a.ContainerID='' 


";
            }
            else
            {
                // Any other type lists parent containers: their lots are found through the child
                // containers (xz), but the parent's own row is returned. Both branches require
                // EATTRIBUTE1 '1' and leave out containers whose lots already appear on a notice
                // detail row.
                str = @"SELECT DISTINCT a.ContainerCode,a.ID,
a.MUSERName, a.MTIME,Dil.F_ItemName
FROM LANTAVIAContainer a
left join LANTAVIAContainer xz on a.ID=xz.ContainerID  and a.WorkPoint=xz.WorkPoint
inner JOIN  dbo.LANTAVIAContainerLot c ON xz.ID=c.ContainerID and xz.WorkPoint=c.WorkPoint
LEFT join dbo.LANTAVIAInventoryLot lot on c.LotNo=lot.LotNo  and a.WorkPoint=lot.WorkPoint  and lot.Type='200'
left join Sys_SRM_ItemsDetail Dil on F_ItemId='6230217e-4413-4427-9bec-c67ba789eca9' and F_EnabledMark='1' and a.ContainerType=Dil.F_ItemCode
WHERE 
 xz.ID not IN
 (SELECT b.ContainerID FROM dbo.ICSASNDETAIL a inner JOIN dbo.LANTAVIAContainerLot b ON a.LotNO =b.LotNO AND a.WorkPoint=b.WorkPoint)
and 
a.EATTRIBUTE1='1'


";
            }
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["CartonNo"].ToString()))
                {
                    str += " and a.ContainerCode like '%'+@CartonNo+'%' ";
                    parameter.Add(new SqlParameter("@CartonNo", queryParam["CartonNo"].ToString()));
                }
                // VenCode is matched exactly against the container's EATTRIBUTE8.
                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    str += " and a.EATTRIBUTE8 = @VenCode ";
                    parameter.Add(new SqlParameter("@VenCode", queryParam["VenCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["Type"].ToString()))
                {
                    str += " and a.ContainerType = @Type ";
                    parameter.Add(new SqlParameter("@Type", queryParam["Type"].ToString()));
                }
            }
            // Non-admin operators are limited to the WorkPoint argument; admins see every work
            // point.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                str += " and a.WorkPoint=@WorkPoint";
                parameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            }

            return this.Repository().FindTablePageBySql(str.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// 获取箱号明细
        /// </summary>
        /// <param name="CartonNo"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetCartonSubGridJson(string CartonNo, ref Pagination jqgridparam)
        {
            var WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            DataTable tbl = new DataTable();
            var parameter = new List<DbParameter>();
            // Lists the lots in one carton within the operator's Location, with item data and the
            // memo of the purchase order line each lot was made for.
            var cartonSql = @"SELECT a.LotNO, a.ID,c.ItemCODE,d.INVNAME,c.VenderLotNO,c.LOTQTY,
c.TYPE,b.EATTRIBUTE8,c.ORDERNO,c.TransNO,c.TransLine,d.INVDESC,d.INVTYPE,e.MEMO,d.INVSTD,d.INVPARSETYPE
FROM dbo.ICSITEMLot2Carton a 
LEFT JOIN dbo.LANTAVIACarton b ON a.CartonNO=b.CartonNO AND a.WorkPoint=b.WorkPoint
LEFT JOIN dbo.ICSITEMLot c ON a.LotNo_ID=c.ID AND a.WorkPoint=c.WorkPoint
LEFT JOIN dbo.ICSINVENTORY d ON c.ItemCODE=d.INVCODE AND a.WorkPoint=d.WorkPoint
LEFT JOIN dbo.ICSPO_PoMain e ON c.TransNO=e.POCode AND c.TransLine =e.PORow AND a.WorkPoint=e.WorkPoint
                            WHERE a.CartonNO=@CartonNo and a.WorkPoint='" + WorkPoint + "'";
            parameter.Add(new SqlParameter("@CartonNo", CartonNo ?? ""));

            return this.Repository().FindTablePageBySql(cartonSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        #endregion

        #region 送货单详细

        /// <summary>
        /// 获取送单明细数据
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetASNListGridJson(string queryJson, ref Pagination jqgridparam)
        {
            var FParentId = "";
            var queryParam = queryJson.ToJObject();
            var parameter = new List<DbParameter>();
            var where = string.Empty;
            // Returns one row per notice detail lot, with item, container, vendor, source order
            // line and work point. RepairQty is the total shipped minus the total received on
            // notice details, per order line and work point; for example, 100 shipped and 80
            // received give 20. NGQTY and YLQTY sum the unqualified and inspected quantities of
            // inspection rows whose lot has no EATTRIBUTE2. IsReceive is '是' once DNQuantity is
            // set, even when it is 0.
            var sql = @"SELECT DISTINCT a.ID, a.ASNCode,b.InvCode,d.INVNAME,d.INVDESC,a.LOTNO,exc.BatchCode,
b.Quantity,c.ContainerID,e.VenCode,f.VenName,
det.TransCode,det.TransSequence,g.F_RealName,CONVERT(NVARCHAR(50),e.MTIME,23) as CREATETIME,d.INVSTD,case 
when a.DNQuantity is null then '否'
else '是'
end as IsReceive
,w.WorkPointName,w.WorkPointCode,CAST(ISNULL(II.repairqty,0) AS DECIMAL(18,3)) AS RepairQty,CAST(ISNULL(cc.NGQTY,0) AS DECIMAL(18,3))as NGQTY,CAST(ISNULL(cc.YLQTY,0) AS DECIMAL(18,3)) as YLQTY
FROM dbo.ICSASNDETAIL a 
LEFT JOIN dbo.LANTAVIAInventoryLot b ON a.LOTNO=b.LotNO AND a.WorkPoint=b.WorkPoint
LEFT JOIN dbo.LANTAVIAInventoryLotDetail det ON  b.LotNO=det.LotNo AND b.WorkPoint=det.WorkPoint
LEFT JOIN dbo.LANTAVIAContainerLot c ON a.LOTNO=c.LotNO AND a.WorkPoint=c.WorkPoint
LEFT JOIN dbo.ICSINVENTORY d ON b.InvCode=d.InvCode AND a.WorkPoint=d.WorkPoint
LEFT JOIN dbo.LANTAVIAExtension exc ON b.ExtensionID=exc.ID
LEFT JOIN dbo.ICSASN e ON a.ASNCode=e.ASNCode AND a.WorkPoint=e.WorkPoint
LEFT JOIN dbo.LANTAVIAVendor f ON e.VenCode=f.VenCode AND a.WorkPoint=f.WorkPoint
LEFT JOIN dbo.Sys_SRM_User g ON e.VenCode=g.F_Account  and g.F_Location=a.WorkPoint
LEFT JOIN dbo.LANTAVIAPurchaseOrder h  ON det.TransCode=h.POCode AND det.TransSequence=h.Sequence AND a.WorkPoint=h.WorkPoint 
LEFT JOIN dbo.Sys_WorkPoint w ON a.WorkPoint=w.WorkPointCode
LEFT JOIN (	SELECT c.TransCode,c.TransSequence,
                           (SUM(ISNULL(a.Quantity, 0)) - SUM(ISNULL(a.DNQuantity, 0))) AS repairqty,a.WorkPoint 
                           FROM ICSASNDETAIL a
                           LEFT JOIN dbo.LANTAVIAInventoryLot b ON a.LOTNO = b.LotNO AND a.WorkPoint = b.WorkPoint AND a.Quantity IS NOT NULL
						   LEFT JOIN dbo.LANTAVIAInventoryLotDetail c ON b.LotNo=c.LotNo AND b.WorkPoint=c.WorkPoint
                           GROUP BY c.TransCode,c.TransSequence,a.WorkPoint
 ) II ON h.POCode = II.TransCode AND h.Sequence = II.TransSequence AND h.WorkPoint = II.WorkPoint
left join (
                     
     select c.TransCode,c.TransSequence,sum(isnull(a.UnqualifiedQuantity,0)) NGQTY,sum(isnull(a.Quantity,0)) YLQTY,a.WorkPoint from ICSINSPECTION a
                           left join dbo.LANTAVIAInventoryLot b on a.LOTNO=b.LotNO AND a.WorkPoint=b.WorkPoint
						   LEFT JOIN dbo.LANTAVIAInventoryLotDetail c ON b.LotNo=c.LotNo AND b.WorkPoint=c.WorkPoint
                           group by c.TransCode,c.TransSequence,b.EATTRIBUTE2,a.WorkPoint
                           having b.EATTRIBUTE2 is null) cc on h.POCode=cc.TransCode and h.Sequence=cc.TransSequence AND h.WorkPoint=cc.WorkPoint
                where 1=1 ";
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["STNO"].ToString()))
                {
                    sql += " and a.AsnCode like '%'+@STNO+'%' ";
                    parameter.Add(new SqlParameter("@STNO", queryParam["STNO"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    sql += " and e.VenCode like '%'+@VenCode+'%' ";
                    parameter.Add(new SqlParameter("@VenCode", queryParam["VenCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    sql += " and f.VenName like '%'+@VenName+'%' ";
                    parameter.Add(new SqlParameter("@VenName", queryParam["VenName"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["BeginDate"].ToString()))
                {
                    sql += " and e.MTIME >= @BeginDate ";
                    parameter.Add(new SqlParameter("@BeginDate", queryParam["BeginDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["EndDate"].ToString()))
                {
                    sql += " and e.MTIME <= @EndDate ";
                    parameter.Add(new SqlParameter("@EndDate", queryParam["EndDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenderLotNO"].ToString()))
                {
                    sql += " and exc.BatchCode like '%'+@VenderLotNO+'%' ";
                    parameter.Add(new SqlParameter("@VenderLotNO", queryParam["VenderLotNO"].ToString()));
                }
                // IsReceive '1' keeps received lots and '2' keeps unreceived ones; any other value
                // adds no filter.
                if (!string.IsNullOrWhiteSpace(queryParam["IsReceive"].ToString()))
                {
                    var IsReceive = queryParam["IsReceive"].ToString();
                    if (IsReceive == "1")
                    {
                        sql += " and case when a.DNQuantity is null then '否'else '是'end ='是' ";
                    }
                    else if (IsReceive == "2")
                    {
                        sql += " and case when a.DNQuantity is null then '否'else '是'end ='否'  ";
                    }
                }
            }
            // Unlike the header grids, this Location filter applies to every role, admin included.
            sql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";

            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                sql += " and e.VenCode='" + OperatorProvider.Provider.GetCurrent().VenCode + "'";
            }

            //获取用户关联工厂的FParentId
            FParentId = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            if (!string.IsNullOrWhiteSpace(FParentId) && FParentId != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
                return SqlHelper.FindTablePageBySql_OtherTemp(sql.ToString(), sql, FParentId, parameter.ToArray(), ref jqgridparam);
            }
            else
            {
                return this.Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
            }
        }


        /// <summary>
        /// 获取送单明细数据
        /// </summary>
        /// <param name="keyVaule"></param>
        /// <returns></returns>
        public DataTable GetASNListExport(string keyVaule)
        {

            var parameter = new List<DbParameter>();
            // Export form of the detail grid: the same joins and derived quantities, with Chinese
            // column aliases.
            var sql = @"SELECT DISTINCT  a.ASNCode AS 送货单号,b.InvCode AS 物料编码,d.INVNAME AS 物料名称,d.InvStd AS 规格型号,case 
when a.DNQuantity is null then '否'
else '是'
end as 是否到货,a.LOTNO AS 条码,exc.BatchCode AS 条码批次,
b.Quantity AS 数量,CAST(ISNULL(II.repairqty,0) AS DECIMAL(18,3)) AS 补货数量,CAST(ISNULL(cc.YLQTY,0) AS DECIMAL(18,3)) as 合格数量
,CAST(ISNULL(cc.NGQTY,0) AS DECIMAL(18,3))as 不合格数量
,c.ContainerID AS 箱号,e.VenCode AS 供应商编码,f.VenName AS 供应商名称,
det.TransCode AS 采购单号,det.TransSequence AS 采购单行,g.F_RealName AS 维护人,CONVERT(NVARCHAR(50),e.MTIME,23) as 维护时间
,w.WorkPointName AS 组织名称,w.WorkPointCode AS 组织号
FROM dbo.ICSASNDETAIL a 
LEFT JOIN dbo.LANTAVIAInventoryLot b ON a.LOTNO=b.LotNO AND a.WorkPoint=b.WorkPoint
LEFT JOIN dbo.LANTAVIAInventoryLotDetail det ON  b.LotNO=det.LotNo AND b.WorkPoint=det.WorkPoint
LEFT JOIN dbo.LANTAVIAContainerLot c ON a.LOTNO=c.LotNO AND a.WorkPoint=c.WorkPoint
LEFT JOIN dbo.ICSINVENTORY d ON b.InvCode=d.InvCode AND a.WorkPoint=d.WorkPoint
LEFT JOIN dbo.LANTAVIAExtension exc ON b.ExtensionID=exc.ID
LEFT JOIN dbo.ICSASN e ON a.ASNCode=e.ASNCode AND a.WorkPoint=e.WorkPoint
LEFT JOIN dbo.LANTAVIAVendor f ON e.VenCode=f.VenCode AND a.WorkPoint=f.WorkPoint
LEFT JOIN dbo.Sys_SRM_User g ON e.VenCode=g.F_Account  and g.F_Location=a.WorkPoint
LEFT JOIN dbo.LANTAVIAPurchaseOrder h  ON det.TransCode=h.POCode AND det.TransSequence=h.Sequence AND a.WorkPoint=h.WorkPoint 
LEFT JOIN dbo.Sys_WorkPoint w ON a.WorkPoint=w.WorkPointCode
LEFT JOIN (	SELECT c.TransCode,c.TransSequence,
                           (SUM(ISNULL(a.Quantity, 0)) - SUM(ISNULL(a.DNQuantity, 0))) AS repairqty,a.WorkPoint 
                           FROM ICSASNDETAIL a
                           LEFT JOIN dbo.LANTAVIAInventoryLot b ON a.LOTNO = b.LotNO AND a.WorkPoint = b.WorkPoint AND a.Quantity IS NOT NULL
						   LEFT JOIN dbo.LANTAVIAInventoryLotDetail c ON b.LotNo=c.LotNo AND b.WorkPoint=c.WorkPoint
                           GROUP BY c.TransCode,c.TransSequence,a.WorkPoint
 ) II ON h.POCode = II.TransCode AND h.Sequence = II.TransSequence AND h.WorkPoint = II.WorkPoint
left join (
                     
     select c.TransCode,c.TransSequence,sum(isnull(a.UnqualifiedQuantity,0)) NGQTY,sum(isnull(a.Quantity,0)) YLQTY,a.WorkPoint from ICSINSPECTION a
                           left join dbo.LANTAVIAInventoryLot b on a.LOTNO=b.LotNO AND a.WorkPoint=b.WorkPoint
						   LEFT JOIN dbo.LANTAVIAInventoryLotDetail c ON b.LotNo=c.LotNo AND b.WorkPoint=c.WorkPoint
                           group by c.TransCode,c.TransSequence,b.EATTRIBUTE2,a.WorkPoint
                           having b.EATTRIBUTE2 is null) cc on h.POCode=cc.TransCode and h.Sequence=cc.TransSequence AND h.WorkPoint=cc.WorkPoint
                where 1=1 ";
            // Limited to the comma-separated detail IDs in keyVaule, then to the operator's
            // Location.
            sql += " and a.ID in (" + BuildInParameters(keyVaule, "ID", parameter) + ")";

            sql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            // The list is typed as DbParameter, but BuildInParameters adds only SqlParameter
            // objects, so the Cast succeeds.
            return SqlHelper.GetDataTableBySql(sql, parameter.Cast<SqlParameter>().ToArray());
        }


        /// <summary>
        /// 获取送单明细数据
        /// </summary>
        /// <returns></returns>
        public DataTable GetASNListExport(string ORDERNO, string STNO, string BeginDate, string EndDate, string VenCode, string VenName, string VenderLotNO,string IsReceive)
        {

            var parameter = new List<SqlParameter>();
            var sql = @"SELECT DISTINCT  a.ASNCode AS 送货单号,b.InvCode AS 物料编码,d.INVNAME AS 物料名称,d.InvStd AS 规格型号,case 
when a.DNQuantity is null then '否'
else '是'
end as 是否到货,a.LOTNO AS 条码,exc.BatchCode AS 条码批次,
b.Quantity AS 数量,CAST(ISNULL(II.repairqty,0) AS DECIMAL(18,3)) AS 补货数量,CAST(ISNULL(cc.YLQTY,0) AS DECIMAL(18,3)) as 合格数量
,CAST(ISNULL(cc.NGQTY,0) AS DECIMAL(18,3))as 不合格数量
,c.ContainerID AS 箱号,e.VenCode AS 供应商编码,f.VenName AS 供应商名称,
det.TransCode AS 采购单号,det.TransSequence AS 采购单行,g.F_RealName AS 维护人,CONVERT(NVARCHAR(50),e.MTIME,23) as 维护时间
,w.WorkPointName AS 组织名称,w.WorkPointCode AS 组织号
FROM dbo.ICSASNDETAIL a 
LEFT JOIN dbo.LANTAVIAInventoryLot b ON a.LOTNO=b.LotNO AND a.WorkPoint=b.WorkPoint
LEFT JOIN dbo.LANTAVIAInventoryLotDetail det ON  b.LotNO=det.LotNo AND b.WorkPoint=det.WorkPoint
LEFT JOIN dbo.LANTAVIAContainerLot c ON a.LOTNO=c.LotNO AND a.WorkPoint=c.WorkPoint
LEFT JOIN dbo.ICSINVENTORY d ON b.InvCode=d.InvCode AND a.WorkPoint=d.WorkPoint
LEFT JOIN dbo.LANTAVIAExtension exc ON b.ExtensionID=exc.ID
LEFT JOIN dbo.ICSASN e ON a.ASNCode=e.ASNCode AND a.WorkPoint=e.WorkPoint
LEFT JOIN dbo.LANTAVIAVendor f ON e.VenCode=f.VenCode AND a.WorkPoint=f.WorkPoint
LEFT JOIN dbo.Sys_SRM_User g ON e.VenCode=g.F_Account  and g.F_Location=a.WorkPoint
LEFT JOIN dbo.LANTAVIAPurchaseOrder h  ON det.TransCode=h.POCode AND det.TransSequence=h.Sequence AND a.WorkPoint=h.WorkPoint 
LEFT JOIN dbo.Sys_WorkPoint w ON a.WorkPoint=w.WorkPointCode
LEFT JOIN (	SELECT c.TransCode,c.TransSequence,
                           (SUM(ISNULL(a.Quantity, 0)) - SUM(ISNULL(a.DNQuantity, 0))) AS repairqty,a.WorkPoint 
                           FROM ICSASNDETAIL a
                           LEFT JOIN dbo.LANTAVIAInventoryLot b ON a.LOTNO = b.LotNO AND a.WorkPoint = b.WorkPoint AND a.Quantity IS NOT NULL
						   LEFT JOIN dbo.LANTAVIAInventoryLotDetail c ON b.LotNo=c.LotNo AND b.WorkPoint=c.WorkPoint
                           GROUP BY c.TransCode,c.TransSequence,a.WorkPoint
 ) II ON h.POCode = II.TransCode AND h.Sequence = II.TransSequence AND h.WorkPoint = II.WorkPoint
left join (
                     
     select c.TransCode,c.TransSequence,sum(isnull(a.UnqualifiedQuantity,0)) NGQTY,sum(isnull(a.Quantity,0)) YLQTY,a.WorkPoint from ICSINSPECTION a
                           left join dbo.LANTAVIAInventoryLot b on a.LOTNO=b.LotNO AND a.WorkPoint=b.WorkPoint
						   LEFT JOIN dbo.LANTAVIAInventoryLotDetail c ON b.LotNo=c.LotNo AND b.WorkPoint=c.WorkPoint
                           group by c.TransCode,c.TransSequence,b.EATTRIBUTE2,a.WorkPoint
                           having b.EATTRIBUTE2 is null) cc on h.POCode=cc.TransCode and h.Sequence=cc.TransSequence AND h.WorkPoint=cc.WorkPoint
                where 1=1 ";
            // Each nonblank argument adds one filter; ORDERNO is matched against the detail row's
            // own ORDERNO column.
            if (!string.IsNullOrWhiteSpace(ORDERNO))
            {
                sql += " and a.ORDERNO like '%'+@ORDERNO+'%'";
                parameter.Add(new SqlParameter("@ORDERNO", ORDERNO));
            }

            if (!string.IsNullOrWhiteSpace(STNO))
            {
                sql += " and a.ASNCode like '%'+@STNO+'%'";
                parameter.Add(new SqlParameter("@STNO", STNO));
            }

            if (!string.IsNullOrWhiteSpace(BeginDate))
            {
                sql += " and e.MTIME >= @BeginDate";
                parameter.Add(new SqlParameter("@BeginDate", BeginDate));
            }

            if (!string.IsNullOrWhiteSpace(EndDate))
            {
                sql += " and e.MTIME <= @EndDate";
                parameter.Add(new SqlParameter("@EndDate", EndDate));
            }

            if (!string.IsNullOrWhiteSpace(VenCode))
            {
                sql += " and e.VenCode like '%'+@VenCode+'%'";
                parameter.Add(new SqlParameter("@VenCode", VenCode));
            }

            if (!string.IsNullOrWhiteSpace(VenName))
            {
                sql += " and f.VenName like '%'+@VenName+'%'";
                parameter.Add(new SqlParameter("@VenName", VenName));
            }

            if (!string.IsNullOrWhiteSpace(VenderLotNO))
            {
                sql += " and exc.BatchCode like '%'+@VenderLotNO+'%'";
                parameter.Add(new SqlParameter("@VenderLotNO", VenderLotNO));
            }

            // IsReceive works as in GetASNListGridJson: '1' keeps received lots, '2' keeps
            // unreceived ones, and anything else leaves them unfiltered.
            if (IsReceive == "1")
            {
                sql += " and case when a.DNQuantity is null then '否'else '是'end ='是' ";
            }
            else if (IsReceive == "2")
            {
                sql += " and case when a.DNQuantity is null then '否'else '是'end ='否'  ";
            }


            // The vendor and Location filters are applied after the optional ones, on every call.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                sql += " and e.VenCode='" + OperatorProvider.Provider.GetCurrent().VenCode + "'";
            }
            sql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";


            return SqlHelper.GetDataTableBySql(sql, parameter.ToArray());
        }


        /// <summary>
        /// 校验是否全部到货,
        /// </summary>
        /// <param name="STNO"></param>
        /// <returns></returns>
        public string CheckIsAll(string STNO, string WorkPoint)
        {
            // Looks for detail rows of the notice whose DNQuantity is not zero; a null DNQuantity
            // counts as 0.
            string strsql = "SELECT * FROM dbo.ICSASNDetail WHERE ASNCode=@STNO   AND ISNULL(DNQuantity,0)<>0";
            strsql += " and WorkPoint in(@WorkPoint)";
            DataTable dt = SqlHelper.GetDataTableBySql(strsql, new SqlParameter[] {
                new SqlParameter("@STNO", STNO ?? ""),
                new SqlParameter("@WorkPoint", WorkPoint ?? "") });
            // Returns "0" if any such row exists, and "1" otherwise, including when the notice has
            // no detail rows at all.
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

        #region 条码列查询 （送货单IN OASN）
        /// <summary>
        /// 获取OrderLoadShow中送货单模块的字段
        /// </summary>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public DataTable GetLoadShowForColumnByASN(string WorkPoint)
        {
            // Reads the column settings for table code icsasn in one work point, sorted by Code as
            // a number, so '10' comes after '9'. Every Code must convert to int, or the query
            // fails.
            string str = @"
select * from LANTAVIAColumnEnable  where TableCode='icsasn'  and WorkPoint=@WorkPoint order by cast(code as int) ";
            DataTable dt = SqlHelper.GetDataTableBySql(str, new SqlParameter[] { new SqlParameter("@WorkPoint", WorkPoint ?? "") });
            return dt;
        }
        public DataTable SelectLANTAVIAColumnEnableForLotEnablebyASN(string WorkPoint)
        {
            var WorkPoint1 = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');

            // Returns only the codes of columns whose Enable is '0', in the same numeric order.
            string sql = @"        select ColumnCode from LANTAVIAColumnEnable
            where Enable='0' and TableCode='icsasn' and WorkPoint=@WorkPoint order by cast(Code as int)";
            DataTable dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@WorkPoint", WorkPoint ?? "") });
            return dt;
        }


        #endregion

        #region 送货单条码退回

        /// <summary>
        /// 箱号退回记录退回原因和退回时间
        /// </summary>
        /// <param name="STNO"></param>
        /// <param name="ReturnRemark"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public int UpdateBackRemark(string STNO, string ReturnRemark, string WorkPoint)
        {
            string sql = string.Empty;
            // Stores the return remark in EATTRIBUTE2 and sets the status to '4', the value that
            // GetGridJson's release state '4' selects.
            sql = "UPDATE ICSASN SET EATTRIBUTE2 = @ReturnRemark,STATUS='4' WHERE ASNCode =@STNO";
            return SqlHelper.ExecuteNonQuery(sql, new SqlParameter[] {
                new SqlParameter("@ReturnRemark", ReturnRemark ?? ""),
                new SqlParameter("@STNO", STNO ?? "") });
        }
        #endregion

        #region 生成送货单号

        /// <summary>
        ///生成送单号
        /// </summary>
        /// <returns></returns>
        public string GetICSASNCode(string RoleEnCode, string WorkPoint)
        {
            DataTable dt = new DataTable();
            string pre = DateTime.Now.ToString("yy");
            // Builds the same DN prefix as GetSTNO, with the RoleEnCode argument in place of the
            // vendor code. It returns only the number and inserts no header.
            string Code = "DN" + RoleEnCode + pre;
            string strRet = GetSerialCode(WorkPoint, "ICSASN", "STNO", Code, 5);
            return strRet;
        }
        #endregion

        #region 箱码增加送货单
        /// <summary>
        /// 根据箱号获取条码数据
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public DataTable GetLotByContainer(string Value, string WorkPoint)
        {
            // Value is a comma-separated list of container codes. A trailing comma is dropped, and
            // BuildInParameters also skips any blank items.
            Value = Value.TrimEnd(',');
            // The recursive CTE starts from the listed containers at level 0. Each pass adds the
            // containers whose ContainerID points at a row already found, one level deeper.
            // SortSeq records the path, as in 1.2.1, and Sort pads each step to five digits, so
            // the second child of a root gets 00001.00002.
            string strsql = @"
WITH LANTAVIABomALL AS
                                    (
	                                    SELECT
		                                    ContainerCode AS TContainerCode,
		                                    ContainerCode AS PContainerCode,
		                                    ContainerCode AS ContainerCode,
		                                    ID,
		                                    ContainerID,
		                                    0 AS [Level],
		                                    CAST(1 AS nvarchar(MAX)) AS SortSeq,
		                                    CAST('00001' AS nvarchar(MAX)) AS Sort
	                                    FROM LANTAVIAContainer
	                                    WHERE ContainerCode in ({0})
                                    UNION ALL
	                                    SELECT
		                                    b.TContainerCode,
		                                    b.ContainerCode AS PContainerCode,
		                                    a.ContainerCode,
		                                    a.ID,
		                                    a.ContainerID,
		                                    b.[Level]+1 AS [Level],
		                                    CAST(b.SortSeq AS nvarchar(MAX))+'.'+CAST(row_number() over (order by a.ContainerCode) AS nvarchar(MAX)) AS SortSeq,
		                                    CAST(b.Sort+'.'+REPLICATE('0',5-len(row_number() over (order by a.ContainerCode)))+CAST(row_number() over (order by a.ContainerCode) AS nvarchar(MAX)) AS nvarchar(MAX)) AS Sort
	                                    FROM
		                                    LANTAVIAContainer a
	                                    INNER JOIN LANTAVIABomALL b ON a.ID=b.ContainerID
                                    )
                                    SELECT a.ID,
                                    con.ContainerCode,
                                    con.ContainerName,
                                    a.LotNo,
									lotD.TransCode,
									lotD.TransSequence,
                                    a.InvCode,
                                    inv.InvName,
                                    inv.InvStd,
                                    inv.InvUnit,
	                                inv.InvDesc,
                                    a.Quantity AS Quantity,
                                    a.Quantity*(a.Amount/a.Quantity) AS Amount,
                                    '' AS WHCode,
                                    '' AS WHName,
                                    '' AS LocationCode,
                                    '' AS LocationName,
                                    ext.BatchCode AS BatchCode,
                                    inv.AmountUnit,
                                    ext.ID AS ExtensionID,
                                    ext.ProjectCode,
                                    ext.Version,
                                    --ext.BatchCode,
                                    ext.Brand,
                                    ext.cFree1,
                                    ext.cFree2,
                                    ext.cFree3,
                                    ext.cFree4,
                                    ext.cFree5,
                                    ext.cFree6,
                                    ext.cFree7,
                                    ext.cFree8,
                                    ext.cFree9,
                                    ext.cFree10,
                                    a.MUSER AS [User],
                                    a.MTIME AS [MTime],
                                    a.WorkPoint
                                    FROM LANTAVIAInventoryLot a
									left join dbo.LANTAVIAInventoryLotDetail lotD on a.LotNo=lotD.LotNo and a.WorkPoint=lotD.WorkPoint
                                    INNER JOIN LANTAVIAExtension ext ON a.ExtensionID=ext.ID AND a.WorkPoint=ext.WorkPoint
                                    LEFT JOIN LANTAVIAContainerLot conlot ON a.LotNo=conlot.LotNo AND a.WorkPoint=conlot.WorkPoint
                                    
                                    LEFT JOIN LANTAVIAContainer con ON conlot.ContainerID=con.ID AND conlot.WorkPoint=con.WorkPoint
																		
LEFT JOIN LANTAVIABomALL bom ON bom.ID=con.ContainerID
                                    INNER JOIN LANTAVIAInventory inv ON a.InvCode=inv.InvCode AND a.WorkPoint=inv.WorkPoint
                                    WHERE  bom.ContainerCode in ({0}) AND a.WorkPoint=@WorkPoint
UNION ALL
SELECT a.ID,
                                    con.ContainerCode,
                                    con.ContainerName,
                                    a.LotNo,
									lotD.TransCode,
									lotD.TransSequence,
                                    a.InvCode,
                                    inv.InvName,
                                    inv.InvStd,
                                    inv.InvUnit,
	                                inv.InvDesc,
                                    a.Quantity AS Quantity,
                                    a.Quantity*(a.Amount/a.Quantity) AS Amount,
                                    '' AS WHCode,
                                    '' AS WHName,
                                    '' AS LocationCode,
                                    '' AS LocationName,
                                    ext.BatchCode AS BatchCode,
                                    inv.AmountUnit,
                                    ext.ID AS ExtensionID,
                                    ext.ProjectCode,
                                    ext.Version,
                                    --ext.BatchCode,
                                    ext.Brand,
                                    ext.cFree1,
                                    ext.cFree2,
                                    ext.cFree3,
                                    ext.cFree4,
                                    ext.cFree5,
                                    ext.cFree6,
                                    ext.cFree7,
                                    ext.cFree8,
                                    ext.cFree9,
                                    ext.cFree10,
                                    a.MUSER AS [User],
                                    a.MTIME AS [MTime],
                                    a.WorkPoint
                                    FROM LANTAVIAInventoryLot a
									left join dbo.LANTAVIAInventoryLotDetail lotD on a.LotNo=lotD.LotNo and a.WorkPoint=lotD.WorkPoint
                                    INNER JOIN LANTAVIAExtension ext ON a.ExtensionID=ext.ID AND a.WorkPoint=ext.WorkPoint
                                    LEFT JOIN LANTAVIAContainerLot conlot ON a.LotNo=conlot.LotNo AND a.WorkPoint=conlot.WorkPoint
                                    
                                    LEFT JOIN LANTAVIAContainer con ON conlot.ContainerID=con.ID AND conlot.WorkPoint=con.WorkPoint
																		
LEFT JOIN LANTAVIABomALL bom ON bom.ID=conlot.ContainerID
                                    INNER JOIN LANTAVIAInventory inv ON a.InvCode=inv.InvCode AND a.WorkPoint=inv.WorkPoint
                                    WHERE  bom.ContainerCode in ({0}) AND a.WorkPoint=@WorkPoint
";
            var parameters = new List<SqlParameter> { new SqlParameter("@WorkPoint", WorkPoint ?? "") };
            // string.Format fills all three {0} slots with the same parameter names. The final
            // filter keeps tree nodes whose own code is in the list. The first SELECT returns lots
            // in containers whose parent is such a node, and the second, after UNION ALL, returns
            // lots directly in such a node. Amount is Quantity times Amount/Quantity, so a lot
            // with Quantity 0 makes the division fail.
            strsql = string.Format(strsql, BuildInParameters(Value, "ContainerCode", parameters));
            DataTable dt = SqlHelper.GetDataTableBySql(strsql, parameters.ToArray());
            return dt;
        }
        #endregion

        #region 插入送单主表和子表自动审核（送货单-IN-OASN）

        /// <summary>
        /// 插入到货单主表和子表
        /// </summary>
        /// <param name="ICSASN"></param>
        /// <returns></returns>
        public string SaveICSASNAndDetail(string ICSASN, string WorkPoint)
        {
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;
            string str = "";

            string sql = string.Empty;
            string newSTNO = "";
            string ASNCodeMaster = null;
            string id = Guid.NewGuid().ToString();
            string status;
            // New headers start at status '2' when the ASNAudit setting for the work point is
            // nonblank, and at '0' otherwise. Status, user code and user name are formatted into
            // the SQL text, while row values go in as parameters.
            string ASNAudit = SqlHelper.GetSHDZDSHItemsDetails("ASNAudit", WorkPoint);
            if (!string.IsNullOrWhiteSpace(ASNAudit))//需要审核
            {
                status = "2";
            }
            else
            {
                status = "0";
            }
            List<SqlParameter> parameters = new List<SqlParameter>();
            int index = 0;
            // ICSASN is a JSON array of headers, each with ASNCode, VenCode, WorkPoint,
            // EATTRIBUTE1 and a Detail array. Detail is read through ToString, so either an array
            // or a string holding array JSON works.
            JArray jobuomArray = (JArray)JsonConvert.DeserializeObject(ICSASN);
            foreach (JToken item in jobuomArray)
            {
                JObject jo = (JObject)item;
                sql += string.Format(@"  INSERT INTO dbo.ICSASN
                            ( ID  ,ASNCode  ,VenCode,Status,
                              MUSER ,MUSERName ,MTIME,WorkPoint,EATTRIBUTE1)
                    VALUES  ( newid(),@ASNCode{0},@VenCode{0},'{1}','{2}','{3}',getdate(),@WorkPoint{0},@EATTRIBUTE1{0})", index, status, userCode, userName);
                parameters.Add(new SqlParameter("@ASNCode" + index, Convert.ToString(jo["ASNCode"])));
                parameters.Add(new SqlParameter("@VenCode" + index, Convert.ToString(jo["VenCode"])));
                parameters.Add(new SqlParameter("@WorkPoint" + index, Convert.ToString(jo["WorkPoint"])));
                parameters.Add(new SqlParameter("@EATTRIBUTE1" + index, Convert.ToString(jo["EATTRIBUTE1"])));
                JArray jobuomArray2 = (JArray)JsonConvert.DeserializeObject(jo["Detail"].ToString());
                int detailIndex = 0;
                foreach (JToken item2 in jobuomArray2)
                {
                    JObject jo2 = (JObject)item2;
                    string name = index + "_" + detailIndex;
                    sql += string.Format(@"  INSERT INTO dbo.ICSASNDetailDocuments
                            ( ID  ,ASNCode  ,Sequence,SourceCode,SourceSequence,InvCode,Quantity,Amount,DNQuantity,DNAmount,RTQuantity,RTAmount,
                              MUSER ,MUSERName ,MTIME,WorkPoint)
                    VALUES  ( newid(),@ASNCode{0},@Sequence{1},@SourceCode{1},@SourceSequence{1},@InvCode{1},@Quantity{1},@Amount{1},0,0,0,0,'{2}','{3}',getdate(),@WorkPoint{0})", index, name, userCode, userName);
                    // The Sequences key supplies Sequence, the Sequence key supplies
                    // SourceSequence, and Code is the source order code.
                    parameters.Add(new SqlParameter("@Sequence" + name, Convert.ToString(jo2["Sequences"])));
                    parameters.Add(new SqlParameter("@SourceCode" + name, Convert.ToString(jo2["Code"])));
                    parameters.Add(new SqlParameter("@SourceSequence" + name, Convert.ToString(jo2["Sequence"])));
                    parameters.Add(new SqlParameter("@InvCode" + name, Convert.ToString(jo2["InvCode"])));
                    parameters.Add(new SqlParameter("@Quantity" + name, Convert.ToString(jo2["Quantity"])));
                    parameters.Add(new SqlParameter("@Amount" + name, Convert.ToString(jo2["Amount"])));
                    detailIndex++;
                }
                index++;
            }
            try
            {
                if (string.IsNullOrWhiteSpace(str))
                {
                    // Every header and line reaches the database in one CmdExecuteNonQueryLi call.
                    // A result of 0 or less returns 新增失败, an exception returns its message, and an
                    // empty string means success.
                    if (SqlHelper.CmdExecuteNonQueryLi(sql, parameters.ToArray()) > 0)
                    {

                    }
                    else
                    {
                        str = "新增失败";
                    }
                }
            }
            catch (Exception ep)
            {
                str = ep.Message;
            }
            return str;
        }
        #endregion

        #region 插入送单主表和子表（送货单-IN-OASN）

        /// <summary>
        /// 修改主表和子表
        /// </summary>
        /// <param name="ICSASN"></param>
        /// <returns></returns>
        public string UpdateICSASNAndDetail(string ICSASN)
        {
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;
            string str = "";

            string sql = string.Empty;
            string newSTNO = "";
            string ASNCodeMaster = "";
            List<SqlParameter> parameters = new List<SqlParameter>();
            // index counts detail lines across all headers, giving each line its own @ID and
            // parameter suffix.
            int index = 0;
            JArray jobuomArray = (JArray)JsonConvert.DeserializeObject(ICSASN);
            foreach (JToken item in jobuomArray)
            {
                JObject jo = (JObject)item;
                JArray jobuomArray2 = (JArray)JsonConvert.DeserializeObject(jo["Detail"].ToString());
                // ASNCodeMaster ends up holding the last header's code, and the final delete is
                // limited to that notice.
                ASNCodeMaster = jo["ASNCode"].ToString();
                foreach (JToken item2 in jobuomArray2)
                {
                    JObject jo2 = (JObject)item2;
                    // A line with a blank ID is new: it gets a fresh GUID and an INSERT. A line
                    // that has an ID is only kept; none of its values are updated.
                    if (string.IsNullOrWhiteSpace(jo2["ID"].ToString()))
                    {
                        string ID = Guid.NewGuid().ToString();
                        sql += string.Format(@"  INSERT INTO dbo.ICSASNDetailDocuments
                            ( ID  ,ASNCode  ,Sequence,SourceCode,SourceSequence,InvCode,Quantity,Amount,DNQuantity,DNAmount,RTQuantity,RTAmount,
                              MUSER ,MUSERName ,MTIME,WorkPoint)
                    VALUES  ( @ID{0},@ASNCode{0},@Sequence{0},@SourceCode{0},@SourceSequence{0},@InvCode{0},@Quantity{0},@Amount{0},0,0,0,0,'{1}','{2}',getdate(),@WorkPoint{0})", index, userCode, userName);
                        parameters.Add(new SqlParameter("@ASNCode" + index, Convert.ToString(jo["ASNCode"])));
                        parameters.Add(new SqlParameter("@Sequence" + index, Convert.ToString(jo2["Sequences"])));
                        parameters.Add(new SqlParameter("@SourceCode" + index, Convert.ToString(jo2["Code"])));
                        parameters.Add(new SqlParameter("@SourceSequence" + index, Convert.ToString(jo2["Sequence"])));
                        parameters.Add(new SqlParameter("@InvCode" + index, Convert.ToString(jo2["InvCode"])));
                        parameters.Add(new SqlParameter("@Quantity" + index, Convert.ToString(jo2["Quantity"])));
                        parameters.Add(new SqlParameter("@Amount" + index, Convert.ToString(jo2["Amount"])));
                        parameters.Add(new SqlParameter("@WorkPoint" + index, Convert.ToString(jo["WorkPoint"])));
                        // Every line's @ID, new or kept, goes into the keep list. The delete that
                        // follows in the same batch therefore spares the rows inserted just before
                        // it.
                        newSTNO = newSTNO + "@ID" + index + ",";
                        parameters.Add(new SqlParameter("@ID" + index, ID));

                    }
                    else
                    {
                        newSTNO = newSTNO + "@ID" + index + ",";
                        parameters.Add(new SqlParameter("@ID" + index, jo2["ID"].ToString()));

                    }
                    index++;
                }
            }

            // Deletes the notice's document lines that are not in the keep list. For example, an
            // existing line X plus one new line give @ID0 = X and @ID1 = a new GUID, and every
            // other line of the notice is removed. With no lines at all, every document line of
            // the notice is deleted.
            sql += newSTNO.Length > 0
                ? string.Format(@"DELETE  ICSASNDetailDocuments  where ASNCode =@ASNCodeMaster and id not in ({0})", newSTNO.Substring(0, newSTNO.Length - 1))
                : @"DELETE  ICSASNDetailDocuments  where ASNCode =@ASNCodeMaster";
            parameters.Add(new SqlParameter("@ASNCodeMaster", ASNCodeMaster));

            try
            {
                // A result of 0 or less returns 修改失败, and an exception returns its message.
                if (SqlHelper.CmdExecuteNonQueryLi(sql, parameters.ToArray()) > 0)
                {

                }
                else
                {
                    str = "修改失败";
                }
            }
            catch (Exception ep)
            {
                str = ep.Message;
            }
            return str;
        }
        #endregion

        #region 送货检验报告及申报资料上传（送货单-IN-OASN）
        /// <summary>
        /// 获取送货检验报告及申报资料上传数据
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="STNO"></param>
        /// <param name="jqgridparam"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public DataTable GetGridJsonUpload(string queryJson, string STNO, ref Pagination jqgridparam, string WorkPoint)
        {
            DataTable tbl = new DataTable();
            var queryParam = queryJson.ToJObject();
            var parameter = new List<DbParameter>();
            // For one notice, groups the lot detail quantities by item and batch code into
            // BatchCodeNum and attaches the active report (IsEable '1') for that item and batch.
            // FileName is null where nothing has been uploaded. Only STNO filters the rows.
            var sql = @" select b.InvCode,d.InvName ,b.BatchCode,b.BatchCodeNum,a.VenCode,e.VenName,c.FileName,c.CerateTime from dbo.ICSASN a
left join (select ASNCode,InvCode ,BatchCode,a.WorkPoint,sum(a.Quantity) as BatchCodeNum from dbo.ICSASNDetail a 
left join dbo.LANTAVIAInventoryLot b on a.LotNo=b.LotNo and a.WorkPoint=b.WorkPoint
left join dbo.LANTAVIAExtension c on b.ExtensionID=c.ID and b.WorkPoint=c.WorkPoint
 group by a.ASNCode,b.InvCode,c.BatchCode,a.WorkPoint)b on a.ASNCode=b.ASNCode and a.WorkPoint=b.WorkPoint
left join ICSASNShippingReport c on a.ASNCode=c.ASNCode and b.InvCode=c.InvCode and b.BatchCode=c.BatchCode and c.IsEable='1'
left join dbo.LANTAVIAInventory d on b.InvCode=d.InvCode and a.WorkPoint=d.WorkPoint
left join dbo.LANTAVIAVendor e on a.VenCode=e.VenCode and a.WorkPoint=e.WorkPoint
where a.ASNCode=@STNO
";
            parameter.Add(new SqlParameter("@STNO", STNO ?? ""));
            return this.Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        public DataTable GetGridJsonUpload2(string queryJson, string STNO, ref Pagination jqgridparam, string WorkPoint)
        {
            DataTable tbl = new DataTable();
            var queryParam = queryJson.ToJObject();
            var parameter = new List<DbParameter>();
            // Same view for the OASN tables, keyed by OASNCode. Reports for both kinds live in
            // ICSASNShippingReport, with the OASN code stored in its ASNCode column.
            var sql = @" select b.InvCode,d.InvName ,b.BatchCode,b.BatchCodeNum,a.VenCode,e.VenName,c.FileName,c.CerateTime from dbo.ICSOASN a
left join (select OASNCode,InvCode ,BatchCode,a.WorkPoint,sum(a.Quantity) as BatchCodeNum from dbo.ICSOASNDetail a 
left join dbo.LANTAVIAInventoryLot b on a.LotNo=b.LotNo and a.WorkPoint=b.WorkPoint
left join dbo.LANTAVIAExtension c on b.ExtensionID=c.ID and b.WorkPoint=c.WorkPoint
 group by a.OASNCode,b.InvCode,c.BatchCode,a.WorkPoint)b on a.OASNCode=b.OASNCode and a.WorkPoint=b.WorkPoint
left join ICSASNShippingReport c on a.OASNCode=c.ASNCode and b.InvCode=c.InvCode and b.BatchCode=c.BatchCode and c.IsEable='1'
left join dbo.LANTAVIAInventory d on b.InvCode=d.InvCode and a.WorkPoint=d.WorkPoint
left join dbo.LANTAVIAVendor e on a.VenCode=e.VenCode and a.WorkPoint=e.WorkPoint
where a.OASNCode=@STNO
";
            parameter.Add(new SqlParameter("@STNO", STNO ?? ""));
            return this.Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
        }


        /// <summary>
        /// 送货检验报告及申报资料上传文件（送货单-IN-OASN）
        /// </summary>
        /// <returns></returns>
        public string UpLoadFile(string STNO, string InvCode, string BatchCode, string VenCode, string BatchCodeNum, string FileName, string PathName)
        {
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;
            string str = "";

            string sql = string.Empty;
            // Earlier active reports of kind '1' for the same notice, item and batch are switched
            // off before the new row is inserted as active. The grid join on IsEable '1' then
            // finds only the latest one. Both statements run in one batch.
            sql += @"update ICSASNShippingReport set IsEable='0' where ASNCode=@ASNCode and InvCode=@InvCode and BatchCode=@BatchCode and EATTRIBUTE1='1'";
            sql += @"
INSERT INTO ICSASNShippingReport
                            ( ID, ASNCode, InvCode, BatchCode, BatchCodeQty, VenCode, FileName, FilePath, CerateTime, CreateUser,IsEable,EATTRIBUTE1)
                    VALUES  ( newid(),@ASNCode,@InvCode,@BatchCode,@BatchCodeQty,@VenCode,@FileName,@FilePath,getdate(),@CreateUser,'1','1')";
            SqlParameter[] parameters = new SqlParameter[] {
                new SqlParameter("@ASNCode", STNO ?? ""),
                new SqlParameter("@InvCode", InvCode ?? ""),
                new SqlParameter("@BatchCode", BatchCode ?? ""),
                new SqlParameter("@BatchCodeQty", BatchCodeNum ?? ""),
                new SqlParameter("@VenCode", VenCode ?? ""),
                new SqlParameter("@FileName", FileName ?? ""),
                new SqlParameter("@FilePath", PathName ?? ""),
                new SqlParameter("@CreateUser", userCode ?? "") };
            try
            {
                // A result of 0 or less gives 上传失败, an exception gives its message, and an empty
                // string means success.
                if (SqlHelper.CmdExecuteNonQueryLi(sql, parameters) > 0)
                {

                }
                else
                {
                    str = "上传失败";
                }
            }
            catch (Exception ep)
            {
                str = ep.Message;
            }
            return str;
        }
        public string UpLoadFile2(string STNO, string InvCode, string BatchCode, string VenCode, string BatchCodeNum, string FileName, string PathName)
        {
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;
            string str = "";

            string sql = string.Empty;
            // Same as UpLoadFile but for report kind '2' in EATTRIBUTE1, the kind ISEableReport
            // checks for any Type other than '1'.
            sql += @"update ICSASNShippingReport set IsEable='0' where ASNCode=@ASNCode and InvCode=@InvCode and BatchCode=@BatchCode and EATTRIBUTE1='2'";
            sql += @"
INSERT INTO ICSASNShippingReport
                            ( ID, ASNCode, InvCode, BatchCode, BatchCodeQty, VenCode, FileName, FilePath, CerateTime, CreateUser,IsEable,EATTRIBUTE1)
                    VALUES  ( newid(),@ASNCode,@InvCode,@BatchCode,@BatchCodeQty,@VenCode,@FileName,@FilePath,getdate(),@CreateUser,'1','2')";
            SqlParameter[] parameters = new SqlParameter[] {
                new SqlParameter("@ASNCode", STNO ?? ""),
                new SqlParameter("@InvCode", InvCode ?? ""),
                new SqlParameter("@BatchCode", BatchCode ?? ""),
                new SqlParameter("@BatchCodeQty", BatchCodeNum ?? ""),
                new SqlParameter("@VenCode", VenCode ?? ""),
                new SqlParameter("@FileName", FileName ?? ""),
                new SqlParameter("@FilePath", PathName ?? ""),
                new SqlParameter("@CreateUser", userCode ?? "") };
            try
            {
                if (SqlHelper.CmdExecuteNonQueryLi(sql, parameters) > 0)
                {

                }
                else
                {
                    str = "上传失败";
                }
            }
            catch (Exception ep)
            {
                str = ep.Message;
            }
            return str;
        }
        /// <summary>
        /// 是否上传送货单检验报告
        /// </summary>
        /// <returns></returns>
        public string CheckIsASNAudit()
        {
            // Reads the ASNAudit setting with an empty work point. Returns "0" when the setting is
            // nonblank and "1" when it is blank.
            string IsASN = SqlHelper.GetSHDZDSHItemsDetails("ASNAudit", "");
            if (!string.IsNullOrWhiteSpace(IsASN))//需要上传报告
            {
                return "0";
            }
            else
            {
                return "1";
            }
        }


        public bool ISEableReport(string Code, string VenCode, string Type)
        {
            bool btrue = true;
            //判断是否上传检验报告
            string sql = "";
            // Only vendors listed under the ANSReportEable items with F_EnabledMark '1' are
            // checked; any other vendor passes with true.
            var sqlStr = @"SELECT * FROM Sys_SRM_ItemsDetail a 
                           LEFT JOIN Sys_SRM_Items b ON a.F_ItemId = b.F_Id
                            WHERE b.F_EnCode = 'ANSReportEable'  and a.F_EnabledMark = '1' and F_ItemCode = @VenCode";
            DataTable dtKeyValue = SqlHelper.GetDataTableBySql(sqlStr, new SqlParameter[] { new SqlParameter("@VenCode", VenCode ?? "") });
            if (dtKeyValue.Rows.Count > 0)
            {
                // Type '1' checks a notice in the ICSASN tables against reports of kind '1'; any
                // other Type checks an OASN against kind '2'. The two SELECTs go in one batch, so
                // the DataSet holds two tables.
                if (Type == "1")
                {
                    sql = @" select b.InvCode,d.InvName ,b.BatchCode,b.BatchCodeNum,a.VenCode,e.VenName,c.FileName,c.CerateTime from dbo.ICSASN a
                                left join (select ASNCode,InvCode ,BatchCode,a.WorkPoint,sum(a.Quantity) as BatchCodeNum from dbo.ICSASNDetail a 
                                left join dbo.LANTAVIAInventoryLot b on a.LotNo=b.LotNo and a.WorkPoint=b.WorkPoint
                                left join dbo.LANTAVIAExtension c on b.ExtensionID=c.ID and b.WorkPoint=c.WorkPoint
                                 group by a.ASNCode,b.InvCode,c.BatchCode,a.WorkPoint)b on a.ASNCode=b.ASNCode and a.WorkPoint=b.WorkPoint
                                left join ICSASNShippingReport c on a.ASNCode=c.ASNCode and b.InvCode=c.InvCode and b.BatchCode=c.BatchCode and c.IsEable='1'
                                left join dbo.LANTAVIAInventory d on b.InvCode=d.InvCode and a.WorkPoint=d.WorkPoint
                                left join dbo.LANTAVIAVendor e on a.VenCode=e.VenCode and a.WorkPoint=e.WorkPoint
                                where a.ASNCode=@Code                    ";
                    sql += @" select * from ICSASNShippingReport where ASNCode=@Code and   IsEable='1' and  EATTRIBUTE1='1'";

                }
                else
                {
                    sql = @" select b.InvCode,d.InvName ,b.BatchCode,b.BatchCodeNum,a.VenCode,e.VenName,c.FileName,c.CerateTime from dbo.ICSOASN a
                                left join (select OASNCode,InvCode ,BatchCode,a.WorkPoint,sum(a.Quantity) as BatchCodeNum from dbo.ICSOASNDetail a 
                                left join dbo.LANTAVIAInventoryLot b on a.LotNo=b.LotNo and a.WorkPoint=b.WorkPoint
                                left join dbo.LANTAVIAExtension c on b.ExtensionID=c.ID and b.WorkPoint=c.WorkPoint
                                 group by a.OASNCode,b.InvCode,c.BatchCode,a.WorkPoint)b on a.OASNCode=b.OASNCode and a.WorkPoint=b.WorkPoint
                                left join ICSASNShippingReport c on a.OASNCode=c.ASNCode and b.InvCode=c.InvCode and b.BatchCode=c.BatchCode and c.IsEable='1'
                                left join dbo.LANTAVIAInventory d on b.InvCode=d.InvCode and a.WorkPoint=d.WorkPoint
                                left join dbo.LANTAVIAVendor e on a.VenCode=e.VenCode and a.WorkPoint=e.WorkPoint
                                where a.OASNCode=@Code                   ";
                    sql += @" select * from ICSASNShippingReport where ASNCode=@Code and  IsEable='1' and  EATTRIBUTE1='2'";

                }
                // Only the counts are compared: 3 item-batch rows and 2 active reports return
                // false, and 3 and 3 return true, however the rows pair up.
                DataSet ds = SqlHelper.GetDataSetBySql(sql, new SqlParameter[] { new SqlParameter("@Code", Code ?? "") });

                //<=======上传检验报告=======判断上传的检验报告个数和送货批次物料个数是否一致========>
                if (ds.Tables[0].Rows.Count != ds.Tables[1].Rows.Count)
                {
                    btrue = false;
                }
            }
            return btrue;
        }
        #endregion

        /// <summary>
        /// Returns the same empty-first list of work points as GetWorkPoint.
        /// </summary>
        public DataTable GetVendorBYQcc()
        {
            var WorkPoint = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            string sql = @"	select '' as WorkPointCode,'' as WorkPointName 
                            union all
                            SELECT distinct  (b.WorkPointCode),b.WorkPointName FROM Sys_SRM_User a 
                            LEFT JOIN Sys_WorkPoint b ON   a.F_Location=b.WorkPointCode where b.WorkPointCode is not null";
            DataTable dt = SqlHelper.GetDataTableBySql(sql);
            return dt;
        }

        private static string BuildInParameters(string list, string prefix, System.Collections.IList parameters)
        {
            var names = new List<string>();
            foreach (string item in (list ?? "").Split(','))
            {
                // Blank items are skipped without using up a number, so the names stay
                // consecutive.
                if (string.IsNullOrWhiteSpace(item))
                    continue;
                // Numbering restarts at 0 on every call, so two calls with the same prefix on one
                // list would produce duplicate names. The callers use distinct prefixes or a fresh
                // list for that reason.
                string name = "@" + prefix + names.Count;
                names.Add(name);
                // Each item is trimmed of spaces and then of single and double quotes, so quoted
                // and unquoted lists give the same values.
                parameters.Add(new SqlParameter(name, item.Trim().Trim('\'', '"')));
            }
            // A null or all-blank list returns an empty string, leaving the caller's IN () with
            // nothing inside.
            return string.Join(",", names);
        }

        public string IsASNByCarton()
        {
            // Same shape as CheckIsASNAudit, for the ASNByCarton setting: "0" when it is nonblank
            // and "1" when it is blank.
            string IsASN = SqlHelper.GetSHDZDSHItemsDetails("ASNByCarton", "");
            if (!string.IsNullOrWhiteSpace(IsASN))
            {
                return "0";
            }
            else
            {
                return "1";
            }
        }
    }
}
