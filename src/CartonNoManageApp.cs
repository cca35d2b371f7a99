/*
 * Backs the carton (container) management screens. It lists containers and their lots for paged
 * grids and generates container and lot codes through the Addins_GetSerialCode procedure. It links
 * inventory lots to containers and removes containers or links, but the delete methods do so only
 * when no ASN detail row uses the lots involved. Most methods read the work point, role and user
 * from OperatorProvider's current operator. Grid queries go to the repository's FindTablePageBySql
 * and writes go through SqlHelper. Comma-separated ID lists become numbered SqlParameters through
 * AddInParameters, so each SQL text and its parameter list must be built together.
 */
using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlviZo.Repository;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System;
using System.Data.SqlClient;
using AlviZo.Domain._03_Entity.SRM;


namespace AlviZo.Application
{
    /// <summary>
    /// Repository() comes from RepositoryFactory; every query below is a raw SQL string passed to
    /// it or to SqlHelper rather than an entity lookup on the generic type.
    /// </summary>
    public class CartonNoManageApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// Builds the main container grid. queryJson must parse to an object holding Type,
        /// CartonNo, VenCode, VenName, InvCode, TimeFrom and TimeTo, because each key is read with
        /// ToString() on the indexer result, and a missing key gives null there.
        /// </summary>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            var queryParam = queryJson.ToJObject();
            List<DbParameter> parameter = new System.Collections.Generic.List<DbParameter>();
            // The lot, inventory-lot and inventory joins exist only so the InvCode filter can
            // reach e.InvCode; they produce one row per lot, and DISTINCT over the selected
            // container columns folds them back to one row per container. Style 23 renders MTIME
            // as yyyy-mm-dd text.
            var strSql = @"select distinct a.ID,a.ContainerCode,a.MUSERName, CONVERT(NVARCHAR(50),a.MTIME,23) as MTIME,b.VenName,w.WorkPointName,w.WorkPointCode,a.EATTRIBUTE8
                            FROM dbo.LANTAVIAContainer a 
                            LEFT JOIN Sys_WorkPoint w on a.WorkPoint=w.WorkPointCode
                            LEFT JOIN dbo.LANTAVIAVendor b ON a.EATTRIBUTE8=b.VenCode  AND a.WorkPoint=b.WorkPoint
							left join LANTAVIAContainerLot c on c.ContainerID=a.ID AND a.WorkPoint=c.WorkPoint
							LEFT JOIN dbo.LANTAVIAInventoryLot d ON c.LotNo=d.LotNo AND d.WorkPoint=c.WorkPoint
							 LEFT JOIN dbo.ICSINVENTORY e ON d.InvCode=e.INVCODE AND d.WorkPoint=e.WorkPoint
                            WHERE 1=1 and a.EATTRIBUTE3='SRM' and a.ContainerType='ContainerType01'   ";
            // Type "2" keeps containers whose EATTRIBUTE1 is '2' and "1" keeps '1'; any other
            // value adds no condition, so both kinds are listed. SaveLANTAVIAContainerForBox
            // writes Type into EATTRIBUTE1, which is what this filter reads.
            if (queryParam["Type"].ToString() == "2")  //等于2委外 
            {
                strSql += "and a.EATTRIBUTE1='2' ";
            }

            else if (queryParam["Type"].ToString() == "1")
            {
                strSql += "and a.EATTRIBUTE1='1' ";
            }
            else
                strSql = strSql ?? "";

            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                // Each optional filter is added only when its value is non-blank, and the value
                // travels as a parameter wrapped in % on the SQL side, so "12" matches any
                // container code containing 12.
                if (!string.IsNullOrWhiteSpace(queryParam["CartonNo"].ToString()))
                {
                    //查询条件
                    strSql += " and ContainerCode like '%' + @CartonNo + '%' ";
                    parameter.Add(new SqlParameter("@CartonNo", queryParam["CartonNo"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    //查询条件
                    strSql += " and a.EATTRIBUTE8 like '%' + @VenCode + '%' ";
                    parameter.Add(new SqlParameter("@VenCode", queryParam["VenCode"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    //查询条件
                    strSql += " and b.VenName like '%' + @VenName + '%' ";
                    parameter.Add(new SqlParameter("@VenName", queryParam["VenName"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString())) //原料编码
                {
                    strSql += " and e.InvCode like '%' + @InvCode + '%' ";
                    parameter.Add(new SqlParameter("@InvCode", queryParam["InvCode"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["TimeFrom"].ToString()))
                {
                    // The comparison is between strings, because MTIME is converted to yyyy-mm-dd
                    // text, so TimeFrom and TimeTo give date order only when written in that same
                    // zero-padded form; the time of day is dropped, so a TimeTo of a given day
                    // includes all of that day.
                    strSql += " and  CONVERT(NVARCHAR(50),a.MTIME,23)  >= @TimeFrom ";
                    parameter.Add(new SqlParameter("@TimeFrom", queryParam["TimeFrom"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["TimeTo"].ToString()))
                {
                    strSql += " and  CONVERT(NVARCHAR(50),a.MTIME,23)  <= @TimeTo ";
                    parameter.Add(new SqlParameter("@TimeTo", queryParam["TimeTo"].ToString()));
                }
            }

            // Non-admin operators see only their own work points. Location has its trailing comma
            // trimmed and is spliced in as raw SQL text, so it must already be valid inside IN
            // (...).
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                strSql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            // This check runs independently of the admin check. Any role code containing "Vendor"
            // (case-sensitive) is limited to containers whose EATTRIBUTE8, the vendor code written
            // when a container is created, equals the operator's user code.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor")) //供应商登入  只能看自己的
            {
                strSql += " and a.EATTRIBUTE8=@UserCode";
                parameter.Add(new SqlParameter("@UserCode", OperatorProvider.Provider.GetCurrent().UserCode ?? ""));
            }


            // jqgridparam is passed on by ref, so whatever paging values the repository sets on it
            // reach the caller.
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// 明细
        /// </summary>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJson(string CartonNo, ref Pagination jqgridparam)
        {
            // The operator's Location, with its trailing comma trimmed, scopes the detail rows to
            // the operator's work points. It is spliced into the IN list as raw text.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new System.Collections.Generic.List<DbParameter>();

            // Join path: link row → container → inventory lot → lot detail (matched on lot number
            // only) → inventory master → purchase order line by TransCode/TransSequence →
            // extension for ProjectCode. A lot with several detail rows appears once per detail
            // row.
            var strSql = @"

						   SELECT a.ID,c.InvCode,d.INVNAME,c.Quantity,c.TYPE,
                            b.EATTRIBUTE8,g.ProjectCode,f.TransCode,f.TransSequence,a.LotNo,d.INVDESC,d.INVSTD
                            FROM dbo.LANTAVIAContainerLot a 
                            LEFT JOIN dbo.LANTAVIAContainer b ON a.ContainerID=b.ID AND a.WorkPoint=b.WorkPoint
                            LEFT JOIN dbo.LANTAVIAInventoryLot c ON a.LotNo=c.LotNo AND a.WorkPoint=c.WorkPoint
							 left join LANTAVIAInventoryLotDetail f on c.LOTNO=f.LotNO
                            LEFT JOIN dbo.ICSINVENTORY d ON c.InvCode=d.INVCODE AND a.WorkPoint=d.WorkPoint
                            LEFT JOIN dbo.LANTAVIAPurchaseOrder e ON f.TransCode=e.POCode AND f.TransSequence=e.Sequence AND a.WorkPoint=e.WorkPoint
							LEFT JOIN dbo.LANTAVIAExtension g ON e.ExtensionID=g.ID
                            WHERE b.ContainerCode=@CartonNo and a.WorkPoint in(" + WorkPoint + ")";
            // A null CartonNo is sent as an empty string, so the query matches containers with an
            // empty code instead of failing on a null parameter value.
            parameter.Add(new SqlParameter("@CartonNo", CartonNo ?? ""));

            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// 明细 PDA使用
        /// </summary>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJsons(string CartonNo, string WorkPointCode, ref Pagination jqgridparam)
        {
            // Same query as the operator-scoped detail above, but the work point comes from the
            // caller, for use where there is no operator Location to splice in.
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new System.Collections.Generic.List<DbParameter>();

            // The IN list holds a single parameter, so WorkPointCode is compared as one value. A
            // comma-separated list such as A,B would be matched as the literal text "A,B".
            var strSql = @"

						   SELECT a.ID,c.InvCode,d.INVNAME,c.Quantity,c.TYPE,
                            b.EATTRIBUTE8,g.ProjectCode,f.TransCode,f.TransSequence,a.LotNo,d.INVDESC,d.INVSTD
                            FROM dbo.LANTAVIAContainerLot a 
                            LEFT JOIN dbo.LANTAVIAContainer b ON a.ContainerID=b.ID AND a.WorkPoint=b.WorkPoint
                            LEFT JOIN dbo.LANTAVIAInventoryLot c ON a.LotNo=c.LotNo AND a.WorkPoint=c.WorkPoint
							 left join LANTAVIAInventoryLotDetail f on c.LOTNO=f.LotNO
                            LEFT JOIN dbo.ICSINVENTORY d ON c.InvCode=d.INVCODE AND a.WorkPoint=d.WorkPoint
                            LEFT JOIN dbo.LANTAVIAPurchaseOrder e ON f.TransCode=e.POCode AND f.TransSequence=e.Sequence AND a.WorkPoint=e.WorkPoint
							LEFT JOIN dbo.LANTAVIAExtension g ON e.ExtensionID=g.ID
                            WHERE b.ContainerCode=@CartonNo and a.WorkPoint in(@WorkPointCode)";
            parameter.Add(new SqlParameter("@CartonNo", CartonNo ?? ""));
            parameter.Add(new SqlParameter("@WorkPointCode", WorkPointCode ?? ""));

            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }


        /// <summary>
        /// 新增页面  点击添加加载数据
        /// </summary>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJson_Add(string queryJson, string WorkPoint, ref Pagination jqgridparam)
        {
            // Strips the first and last character, e.g. 'WP01' with quotes becomes WP01. The input
            // needs at least two characters; shorter input makes Substring throw.
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            DataTable dt = new DataTable();
            var queryParam = queryJson.ToJObject();
            List<DbParameter> parameter = new System.Collections.Generic.List<DbParameter>();

            // Lists the lots already in one container. ID is repeated as ZJID, which
            // UpdateLANTAVIAContainerForBox reads to tell existing link rows (ZJID set) from newly
            // added ones (ZJID blank).
            var strSql = @" SELECT a.ID,a.ID as ZJID,c.InvCode,d.INVNAME,c.Quantity,c.TYPE,
                            b.EATTRIBUTE8,g.ProjectCode,f.TransCode,f.TransSequence,a.LotNo,d.INVDESC,d.INVSTD
                            FROM dbo.LANTAVIAContainerLot a 
                            LEFT JOIN dbo.LANTAVIAContainer b ON a.ContainerID=b.ID AND a.WorkPoint=b.WorkPoint
                            LEFT JOIN dbo.LANTAVIAInventoryLot c ON a.LotNo=c.LotNo AND a.WorkPoint=c.WorkPoint
							 left join LANTAVIAInventoryLotDetail f on c.LOTNO=f.LotNO
                            LEFT JOIN dbo.ICSINVENTORY d ON c.InvCode=d.INVCODE AND a.WorkPoint=d.WorkPoint
                            LEFT JOIN dbo.LANTAVIAPurchaseOrder e ON f.TransCode=e.POCode AND f.TransSequence=e.Sequence AND a.WorkPoint=e.WorkPoint
							LEFT JOIN dbo.LANTAVIAExtension g ON e.ExtensionID=g.ID
                            WHERE b.ContainerCode=@CartonNo and a.WorkPoint=@WorkPoint ";
            parameter.Add(new SqlParameter("@CartonNo", queryParam["CartonNo"].ToString()));
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint));
            // Type "2" keeps lots of type 201 and any other value keeps 200, the same mapping
            // GetInfoBySelectItemCode applies.
            if (queryParam["Type"].ToString() == "2")
            {
                // No leading space is needed here because the base query ends with a space after
                // @WorkPoint.
                strSql += @"and c.Type = '201'";
            }
            else
            {
                strSql += @"and c.Type = '200'";
            }




            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// 新增页面  通过ASN查询装箱单
        /// </summary>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJson_AddByAsn(string queryJson, string WorkPoint, ref Pagination jqgridparam)
        {
            // Removes the wrapping character at each end of WorkPoint, as in GetSubGridJson_Add;
            // input shorter than two characters makes Substring throw.
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            DataTable dt = new DataTable();
            var queryParam = queryJson.ToJObject();
            List<DbParameter> parameter = new System.Collections.Generic.List<DbParameter>();

            // Lists the lots of one ASN that can still be boxed. e.LotNo IS NULL drops lots
            // already in any container, and f.ASNCode IS NULL drops ASNs that have a delivery
            // notice of DNType '2'. The inner joins also drop lots lacking a lot row, a detail row
            // or a matching purchase order line. The row ID is the ASN detail ID, and ProjectCode
            // is always returned empty.
            var strSql = @"  SELECT b.ID, b.LotNo,'' AS ProjectCode,d.TransCode,d.TransSequence,a.ASNCode,a.VenCode,g.InvCode,h.INVDESC,h.INVSTD,c.Quantity,c.Type FROM dbo.ICSASN a
                            inner JOIN dbo.ICSASNDetail b ON a.ASNCode=b.ASNCode AND a.WorkPoint=b.WorkPoint
							inner JOIN dbo.LANTAVIAInventoryLot c ON b.LotNo=c.LotNo AND b.WorkPoint=c.WorkPoint
                            inner JOIN dbo.LANTAVIAInventoryLotDetail d ON c.LotNo=d.LotNo AND c.WorkPoint=d.WorkPoint
                            LEFT JOIN LANTAVIAContainerLot e ON d.LotNo=e.LotNo AND d.WorkPoint=e.WorkPoint
                            LEFT JOIN dbo.LANTAVIADeliveryNotice f ON a.ASNCode=f.ASNCode AND a.WorkPoint=f.WorkPoint AND f.DNType='2'
							inner JOIN dbo.LANTAVIAPurchaseOrder g ON d.TransCode=g.POCode AND d.TransSequence=g.Sequence AND d.WorkPoint=g.WorkPoint
							LEFT JOIN dbo.LANTAVIAInventory h ON g.InvCode=h.InvCode AND g.WorkPoint=h.WorkPoint
                            WHERE a.ASNCode=@ASNCode and a.WorkPoint=@WorkPoint AND e.LotNo IS NULL AND f.ASNCode IS NULL";
            // ASNCode, InvCode, InvName, TransNo, TransLine and LotNo must all be present in
            // queryJson; the optional ones add a contains-style LIKE only when non-blank.
            parameter.Add(new SqlParameter("@ASNCode", queryParam["ASNCode"].ToString()));
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint));
            if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
            {
                strSql += " and g.InvCode like '%' + @InvCode + '%' ";
                parameter.Add(new SqlParameter("@InvCode", queryParam["InvCode"].ToString()));
            }
            if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
            {
                strSql += " and h.InvName like '%' + @InvName + '%' ";
                parameter.Add(new SqlParameter("@InvName", queryParam["InvName"].ToString()));
            }


            if (!string.IsNullOrWhiteSpace(queryParam["TransNo"].ToString()))
            {
                strSql += " and d.TransCode like '%' + @TransNo + '%' ";
                parameter.Add(new SqlParameter("@TransNo", queryParam["TransNo"].ToString()));
            }
            if (!string.IsNullOrWhiteSpace(queryParam["TransLine"].ToString()))
            {
                strSql += " and d.TransSequence like '%' + @TransLine + '%' ";
                parameter.Add(new SqlParameter("@TransLine", queryParam["TransLine"].ToString()));
            }
            if (!string.IsNullOrWhiteSpace(queryParam["LotNo"].ToString()))
            {
                strSql += " and c.LotNo like '%' + @LotNo + '%' ";
                parameter.Add(new SqlParameter("@LotNo", queryParam["LotNo"].ToString()));
            }

            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// 明细  编辑时使用
        /// </summary>
        /// <param name="jqgridparam"></param>

        /// <returns></returns>
        public DataTable GetSubGridJson(string CartonNo, string queryJson, ref Pagination jqgridparam)
        {
            // Unlike the other detail query, this one reads the lot-to-carton link and item lot
            // tables, and it splices the operator's Location into both IN lists as raw text.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new System.Collections.Generic.List<DbParameter>();

            var strSql = @"SELECT a.ID,c.ItemCODE,d.INVNAME,c.VenderLotNO,c.LOTQTY,c.TYPE
                            FROM dbo.ICSITEMLot2Carton a 
                            LEFT JOIN dbo.LANTAVIACarton b ON a.CartonNO=b.CartonNO AND a.WorkPoint=b.WorkPoint
                            LEFT JOIN dbo.ICSITEMLot c ON a.LotNo_ID=c.ID AND a.WorkPoint=c.WorkPoint
                            LEFT JOIN dbo.ICSINVENTORY d ON c.ItemCODE=d.INVCODE AND a.WorkPoint=d.WorkPoint
                            WHERE a.CartonNO=@CartonNo and a.WorkPoint in(" + WorkPoint + ")";
            parameter.Add(new SqlParameter("@CartonNo", CartonNo ?? ""));

            // A non-empty queryJson is treated as a comma list of item lot IDs, and those lots are
            // appended with UNION ALL so the edit grid shows linked lots plus newly picked ones.
            // For example "a1,b2," yields @ID0=a1 and @ID1=b2 in the same parameter list.
            if (!string.IsNullOrEmpty(queryJson))
            {
                strSql += @"UNION ALL
                        SELECT a.ID,a.ItemCODE,b.INVNAME,a.VenderLotNO,a.LOTQTY,a.TYPE 
                        FROM   dbo.ICSITEMLot a 
                        LEFT JOIN dbo.ICSINVENTORY b ON a.ItemCODE=b.INVCODE AND a.WorkPoint=b.WorkPoint
                        WHERE a.ID IN (" + AddInParameters(queryJson.TrimEnd(','), "ID", parameter) + ") and a.WorkPoint in (" + WorkPoint + ")";
            }


            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }



        /// <summary>
        /// 明细
        /// </summary>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJsonByCreate(string POCode, string PORow)
        {
            // Returns the rows of one purchase order line with its ordered, created and received
            // quantities, without paging.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new System.Collections.Generic.List<DbParameter>();

            // Subquery c totals item lots per order number, line and work point: CreatedQty sums
            // every LOTQTY, and InQty sums only lots that have a warehouse lot row. Lots of 10, 10
            // and 5 with only the first in the warehouse give CreatedQty 25 and InQty 10. ISNULL
            // turns a line with no lots into 0 and 0.
            var strSql = @"SELECT a.ID, a.POCode,a.PORow, CONVERT(NVARCHAR(50),a.PODate,23) as PODate,a.ORDERNO,a.VenCode,a.VenName,a.InvCode,
b.INVNAME,b.INVSTD,b.INVDESC,b.INVUOM,a.Quantity,ISNULL(c.CreatedQty,0) AS CreatedQty,isnull(c.InQty,0) as InQty,a.WorkPoint
FROM dbo.ICSPO_PoMain a 
LEFT JOIN dbo.ICSINVENTORY b ON a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
LEFT JOIN (SELECT SUM(x.LOTQTY) CreatedQty,TransNO,TransLine,x.WorkPoint,
SUM(CASE WHEN y.LotNO IS NOT NULL THEN x.LOTQTY ELSE 0 END) AS InQty
FROM dbo.ICSITEMLot x
LEFT JOIN dbo.LANTAVIAWareHouseLotInfo y ON x.LotNO=y.LotNO AND x.WorkPoint=y.WorkPoint
GROUP BY TransNO,TransLine,x.WorkPoint) c ON a.POCode=c.TransNO AND a.PORow=c.TransLine AND a.WorkPoint=c.WorkPoint
WHERE 1=1
                            and a.POCode='" + (POCode ?? "").Replace("'", "''") + "' and a.PORow='" + (PORow ?? "").Replace("'", "''") + "' and a.WorkPoint in (" + WorkPoint + ")";


            // POCode and PORow are embedded with single quotes doubled, so a value such as A'1 is
            // sent as 'A''1'.
            return this.Repository().FindTableBySql(strSql.ToString());
        }

        /// <summary>
        /// Asks the serial procedure for the next vendor lot number, using the prefix VenCode plus
        /// an eight-digit yyyyMMdd date and a serial length of 2, and returns the procedure's whole
        /// result table. A null VenCode leaves the prefix as just the date.
        /// </summary>
        public DataTable GetVendorLotNo(string VenCode, string WorkPoint)
        {
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new System.Collections.Generic.List<DbParameter>();
            string Pre = System.DateTime.Now.ToString("yyyyMMdd");
            var strSql = "EXEC Addins_GetSerialCode '" + (WorkPoint ?? "").Replace("'", "''") + "','ICSITEMLotNo','VendorLotNo','" + (VenCode + Pre).Replace("'", "''") + "',2";
            return this.Repository().FindTableBySql(strSql.ToString());
        }

        /// <summary>
        /// 创建条码
        /// </summary>
        /// <param name="POCode">PO单号</param>
        /// <param name="PORow">PO项次</param>
        /// <param name="keyValue">创建数量</param>
        /// <returns></returns>
        public int CreateItemLotNo(string POCode, string PORow, string keyValue)
        {
            // keyValue must hold createPageCount, minPackQty, thisCreateQty and VendorLot. Each
            // page becomes one lot row of minPackQty, and only the last page may be smaller.
            JObject jsonObj = keyValue.ToJObject();
            //创建条码的页数
            int pageCount = Convert.ToInt32(jsonObj["createPageCount"].ToString());
            //整包数量
            decimal minPackageQty = Convert.ToDecimal(jsonObj["minPackQty"].ToString());
            //需创建的总数量
            decimal thisCreateQty = Convert.ToDecimal(jsonObj["thisCreateQty"].ToString());
            decimal thisPackageQty = minPackageQty;

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            //获取供应商编码
            string venCode = GetVendorCode(POCode, PORow, WorkPoint);
            //获取供应商编码+日期的前缀
            string pre = venCode + DateTime.Now.ToString("yyMMdd");
            //供应商批次
            string vendorLotNo = "";
            vendorLotNo = jsonObj["VendorLot"].ToString();
            string strSql = string.Empty;
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;
            for (int i = 0; i < pageCount; i++)
            {

                if (i + 1 == pageCount) //最后一页
                {
                    // Trace: minPackQty 100, 3 pages, total 250. Since 300 > 250, the last lot
                    // gets 250 − 200 = 50, giving lots of 100, 100 and 50. If the total is at
                    // least minPackQty × pages, every lot stays a full pack.
                    if (minPackageQty * pageCount > thisCreateQty)
                    {
                        thisPackageQty = thisCreateQty - (minPackageQty * (pageCount - 1));
                    }
                }

                // The serial procedure is called once per page, so N pages make N calls before any
                // insert runs, each returning the next lot number under the same prefix.
                string lotNo = GetSerialCode(WorkPoint, "ICSITEMLot", "LotNO", pre, 5);
                // Only the lot number and quantity are formatted into the text; all other values
                // are named parameters shared by every statement in the batch. INSERT … SELECT
                // copies item code, order number and line from the PO line, so a PO line that
                // doesn't match inserts nothing.
                strSql += string.Format(@"INSERT INTO dbo.ICSITEMLot
                                ( ID ,LotNO ,ItemCODE ,TransNO ,TransLine ,VENDORITEMCODE ,VENDORCODE ,
                                  VenderLotNO ,PRODUCTDATE ,LOTQTY ,ACTIVE ,Exdate ,WorkPoint ,
                                  MUSER ,MUSERName ,MTIME ,TYPE,ORDERNO)
                        SELECT NEWID(),'{0}',InvCode,POCode,PORow,'',NULL,
                        		@VendorLot,GETDATE(),'{1}','Y','2999-12-31 00:00:00.000',@WorkPoint,
                        		@UserCode,@UserName,GETDATE(),'采购原料',ORDERNO
                        FROM dbo.ICSPO_PoMain WHERE POCode=@POCode AND PORow=@PORow AND WorkPoint=@WorkPoint", lotNo, thisPackageQty);
                // The line break only separates consecutive INSERT statements in the single batch
                // text.
                strSql += "\r\n";
            }

            // One parameter set serves every INSERT in the batch, because each statement uses the
            // same parameter names.
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@VendorLot", vendorLotNo),
                new SqlParameter("@WorkPoint", WorkPoint ?? ""),
                new SqlParameter("@UserCode", userCode ?? ""),
                new SqlParameter("@UserName", userName ?? ""),
                new SqlParameter("@POCode", POCode ?? ""),
                new SqlParameter("@PORow", PORow ?? "")
            };
            // The whole batch is sent as one command, and the method returns what
            // SqlHelper.ExecuteNonQuery reports for it.
            int res = SqlHelper.ExecuteNonQuery(strSql, parameters);
            return res;
        }

        /// <summary>
        /// 获取流水号
        /// </summary>
        /// <param name="workPointCode">工厂编码</param>
        /// <param name="tbName">表名</param>
        /// <param name="colName">列名</param>
        /// <param name="Pre">前缀</param>
        /// <param name="numLen">流水号长度</param>
        /// <returns></returns>
        public string GetSerialCode(string workPointCode, string tbName, string colName, string Pre,int numLen)
        {
            // The four text arguments are quoted with single quotes doubled and numLen stays a
            // bare integer. For example ("WP01","T","C","P",3) becomes EXEC Addins_GetSerialCode
            // 'WP01','T','C','P',3.
            string serialCode = "EXEC Addins_GetSerialCode '{0}','{1}','{2}','{3}',{4}";
            serialCode = string.Format(serialCode, (workPointCode ?? "").Replace("'", "''"), (tbName ?? "").Replace("'", "''"), (colName ?? "").Replace("'", "''"), (Pre ?? "").Replace("'", "''"), numLen);

            // ExecuteScalar returns the first column of the first row the procedure yields, and
            // that value is returned as the code.
            return DbHelper.ExecuteScalar(CommandType.Text, serialCode).ToString();
        }

        /// <summary>
        /// 获取供应商编码
        /// </summary>
        /// <param name="POCode">PO单号</param>
        /// <param name="PORow">PO项次</param>
        /// <param name="WorkPoint">工厂编码</param>
        /// <returns></returns>
        public string GetVendorCode(string POCode, string PORow, string WorkPoint)
        {
            // Looks up the vendor code of one purchase order line in one work point.
            string serialCode = @"SELECT VenCode FROM dbo.ICSPO_PoMain
                            WHERE POCode=@POCode AND PORow=@PORow AND WorkPoint=@WorkPoint";

            DataTable dt = SqlHelper.GetDataTableBySql(serialCode, new SqlParameter[]
            {
                new SqlParameter("@POCode", POCode ?? ""),
                new SqlParameter("@PORow", PORow ?? ""),
                new SqlParameter("@WorkPoint", WorkPoint ?? "")
            });
            string vencode = string.Empty;
            if (dt != null && dt.Rows.Count > 0)
            {
                // If several rows match, the first one's VenCode is used; with no rows the method
                // returns an empty string.
                vencode = dt.Rows[0][0].ToString();
            }
            return vencode;
        }
        /// <summary>
        /// 删除条码
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string DeleteItemLot(string keyValue)
        {
            // keyValue carries one wrapping character at each end, which is removed, e.g.
            // [id1,id2,] becomes id1,id2,. The IDs then become @Key0, @Key1 and so on.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string res = "";
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            List<SqlParameter> parameter = new List<SqlParameter>();
            string keys = AddInParameters(keyValue.TrimEnd(','), "Key", parameter);
            // Looks for ASN detail rows using either the lot numbers linked to these IDs or the
            // item lots with these IDs. Because AND binds tighter than OR, the WorkPoint condition
            // applies only to the second IN branch.
            string strCheckSql = string.Format(@"SELECT * FROM dbo.ICSASNDETAIL
WHERE LOTNO IN (
SELECT LotNo FROM dbo.ICSITEMLot2Carton WHERE LotNo_ID IN ({0})
) OR LOTNO IN (
SELECT LotNO  FROM dbo.ICSITEMLot WHERE ID IN ({0})
) and WorkPoint='{1}'", keys, WorkPoint);
            DataTable dt = SqlHelper.GetDataTableBySql(strCheckSql, parameter.ToArray());
            if (dt == null || dt.Rows.Count <= 0)
            {
                strCheckSql = string.Format(@"DELETE FROM dbo.ICSITEMLot2Carton WHERE LotNo_ID IN ({0}) and WorkPoint='{1}'; ", keys, WorkPoint);
                // Only the lot-to-carton link rows are deleted; the item lots themselves remain.
                // Fresh SqlParameter copies are built because a parameter already added to one
                // command's collection cannot be added to another's unless it is removed first.
                SqlHelper.ExecuteNonQuery(strCheckSql, parameter.ConvertAll(p => new SqlParameter(p.ParameterName, p.Value)).ToArray());
            }
            else
            {
                // An empty return means the delete ran; otherwise this message tells the caller
                // that a selected lot is already on a delivery document.
                res = "所选条码已加入送货单，请先在送货单管理页面删除该条码！";
            }

            return res;
        }

        /// <summary>
        /// 删除箱号
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string DeleteCartonNos(string keyValue, string WorkPoint)
        {
            // Deletes containers by their IDs, but only when no lot in them appears in an ASN
            // detail row. WorkPoint becomes a single parameter after its trailing comma is
            // trimmed, so IN (@WorkPoint) matches one code.
            string res = "";
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            List<SqlParameter> parameter = new List<SqlParameter>();
            string keys = AddInParameters(keyValue.TrimEnd(','), "Key", parameter);
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint.TrimEnd(',')));
            string strCheckSql = string.Format(@"SELECT * FROM dbo.ICSASNDETAIL 
                            WHERE LOTNO IN (
                            SELECT LotNO FROM dbo.LANTAVIAContainerLot WHERE ContainerID in ({0}) and WorkPoint in (@WorkPoint))"
                            , keys);
            DataTable dt = SqlHelper.GetDataTableBySql(strCheckSql, parameter.ToArray());
            if (dt == null || dt.Rows.Count <= 0)
            {
                // Both DELETEs run in one batch and are scoped by the same work point: the
                // container rows and every link row pointing at them.
                strCheckSql = string.Format(@"DELETE FROM dbo.LANTAVIAContainer WHERE ID in ({0})  and WorkPoint in (@WorkPoint)
                                         DELETE FROM dbo.LANTAVIAContainerLot WHERE ContainerID in ({0})  and WorkPoint in (@WorkPoint) "
                    , keys);

                SqlHelper.ExecuteNonQuery(strCheckSql, parameter.ConvertAll(p => new SqlParameter(p.ParameterName, p.Value)).ToArray());
            }
            else
            {
                res = "所选箱号中已有加入送货单中，请先在送单号中删除！";
            }

            return res;
        }

        public string DeleteCartonNo(string keyValue, string WorkPoint)
        {
            // Deletes containers by code. Both keyValue and WorkPoint arrive wrapped and
            // comma-separated, and both are expanded into parameter lists. The distinct prefixes
            // Key and WorkPoint keep the numbered names from colliding, e.g. @Key0 and
            // @WorkPoint0.
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string res = "";
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            List<SqlParameter> parameter = new List<SqlParameter>();
            keyValue = AddInParameters(keyValue.TrimEnd(','), "Key", parameter);
            WorkPoint = AddInParameters(WorkPoint.TrimEnd(','), "WorkPoint", parameter);
            string strCheckSql = string.Format(@"SELECT * FROM dbo.ICSASNDETAIL 
                             WHERE LOTNO IN (
                            SELECT LotNO FROM dbo.LANTAVIAContainer a
							LEFT JOIN  LANTAVIAContainerLot b ON a.ID=b.ContainerID WHERE a.ContainerCode in ({0}) and a.WorkPoint in ({1}))"
                            , keyValue.TrimEnd(','), WorkPoint.TrimEnd(','));
            DataTable dt = SqlHelper.GetDataTableBySql(strCheckSql, parameter.ToArray());
            if (dt == null || dt.Rows.Count <= 0)
            {
              
                // The link rows are deleted first because that DELETE finds them through a join on
                // the container code. If the containers went first, the join would match nothing
                // and the links would remain.
                strCheckSql = string.Format(@" DELETE a FROM dbo.LANTAVIAContainerLot  a
							           LEFT JOIN LANTAVIAContainer b ON a.ContainerID=b.ID
							           WHERE b.ContainerCode in ({0})  AND a.WorkPoint in ({1})
                                       DELETE FROM dbo.LANTAVIAContainer WHERE ContainerCode in ({0})  and WorkPoint in ({1})
                                         		", keyValue.TrimEnd(','), WorkPoint.TrimEnd(','));

                SqlHelper.ExecuteNonQuery(strCheckSql, parameter.ConvertAll(p => new SqlParameter(p.ParameterName, p.Value)).ToArray());
            }
            else
            {
                res = "所选箱号中已有加入送货单中，请先在送单号中删除！";
            }

            return res;
        }

        /// <summary>
        /// 新增扫描条码获取关联数据
        /// </summary>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetInfoBySelectItemCode(string queryJson, ref Pagination jqgridparam)
        {
            // Lists inventory lots that can be added to a container. A lot qualifies only if it is
            // in no container, on no ASN detail row and not already in this carton, has an empty
            // EATTRIBUTE1, and its order line's Status is not '3'.
            string in1 = string.Empty;
            var queryParam = queryJson.ToJObject();
            List<DbParameter> parameter = new System.Collections.Generic.List<DbParameter>();

            // Placeholder {0} receives the order join chosen by Type, which supplies alias e for
            // the extension join and the WHERE. Because e.Status<>'3' is in the WHERE, a lot with
            // no matching order row has NULL status and is excluded. The text holds no other
            // braces, which string.Format would reject.
            string strSql = @"SELECT a.ID, a.LotNO,a.InvCode,d.INVNAME,a.Quantity,a.TYPE,g.ProjectCode,f.TransCode,
                        f.TransSequence,d.INVDESC,d.INVSTD,CONVERT(NVARCHAR(20), a.ProductDate,23) AS ProductDate
                         FROM dbo.LANTAVIAInventoryLot a 
						 LEFT JOIN LANTAVIAInventoryLotDetail f ON a.LotNo=f.LotNo AND a.WorkPoint=f.WorkPoint
                         LEFT JOIN dbo.LANTAVIAContainerLot b ON a.LotNo=b.LotNo AND a.WorkPoint=b.WorkPoint
                        LEFT JOIN dbo.ICSASNDETAIL c ON a.LotNO=c.LOTNO AND a.WorkPoint=c.WorkPoint
                        LEFT JOIN dbo.ICSINVENTORY d ON a.InvCode=d.INVCODE AND a.WorkPoint=d.WorkPoint
                        {0}
                         left join  (SELECT LotNo FROM dbo.LANTAVIAContainerLot a
						 LEFT JOIN LANTAVIAContainer b ON a.ContainerID=b.ID WHERE b.ContainerCode = @CartonNo) ss on a.LotNo=ss.LotNO
						 LEFT JOIN dbo.LANTAVIAExtension g ON e.ExtensionID=g.ID AND e.WorkPoint=g.WorkPoint
                           WHERE  b.LotNo IS NULL AND c.LOTNO IS NULL   and ss.LotNo is NULL and ISNULL(a.EATTRIBUTE1,'')='' AND e.Status<>'3' ";


            // Type "2" joins outsourcing orders on OOCode; any other value joins purchase orders
            // on POCode, with the same e alias either way.
            if (queryParam["Type"].ToString() == "2") // 2是委外  
            {
                in1 = @"	LEFT JOIN dbo.LANTAVIAOutsourcingOrder e ON f.TransCode=e.OOCode AND f.TransSequence=e.Sequence AND a.WorkPoint=e.WorkPoint    ";
            }
            else
            {
                in1 = @"	LEFT JOIN dbo.LANTAVIAPurchaseOrder e ON f.TransCode=e.POCode AND f.TransSequence=e.Sequence AND a.WorkPoint=e.WorkPoint    ";
            }

            strSql = string.Format(strSql, in1);
            // CartonNo feeds the ss subquery, which excludes lots already in the carton being
            // edited. The key must be present, since its value is not null-coalesced.
            parameter.Add(new SqlParameter("@CartonNo", queryParam["CartonNo"].ToString()));

            if (!string.IsNullOrEmpty(queryJson))
            {
                // Type "2" limits to lot type 201 and anything else to 200. The optional filters
                // below all use contains-style LIKE.
                if (queryParam["Type"].ToString() == "2")
                {
                    strSql += " and a.Type='201'  ";
                }
                else
                {
                    strSql += " and a.Type='200'  ";
                }

                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString())) //原料编码
                {
                    strSql += " and a.InvCode like '%' + @InvCode + '%'";
                    parameter.Add(new SqlParameter("@InvCode", queryParam["InvCode"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))  //原料名称
                {
                    strSql += " and d.INVNAME like '%' + @InvName + '%'";
                    parameter.Add(new SqlParameter("@InvName", queryParam["InvName"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["OrderNo"].ToString())) //订单编码
                {
                    strSql += " and g.ProjectCode like '%' + @OrderNo + '%'";
                    parameter.Add(new SqlParameter("@OrderNo", queryParam["OrderNo"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["TransNo"].ToString()))  //采购编码
                {
                    strSql += " and f.TransCode like '%' + @TransNo + '%'";
                    parameter.Add(new SqlParameter("@TransNo", queryParam["TransNo"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["TransLine"].ToString()))   //采购项次
                {
                    strSql += " and f.TransSequence like '%' + @TransLine + '%'";
                    parameter.Add(new SqlParameter("@TransLine", queryParam["TransLine"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))  //供应商编号
                {
                    strSql += " and e.VenCode like '%' + @VenCode + '%'";
                    parameter.Add(new SqlParameter("@VenCode", queryParam["VenCode"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["LotNo"].ToString()))   //条码
                {
                    strSql += " and a.LotNo like '%' + @LotNo + '%'";
                    parameter.Add(new SqlParameter("@LotNo", queryParam["LotNo"].ToString()));
                }
            }
            // The work point here comes from queryJson rather than from the operator, so the
            // WorkPoint key must be present.
            strSql += " and a.WorkPoint=@WorkPoint";
            parameter.Add(new SqlParameter("@WorkPoint", queryParam["WorkPoint"].ToString()));
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// 获取供应商
        /// </summary>
        /// <returns></returns>
        public DataTable GetVendor()
        {

            // Builds a vendor list from SRM users that have a vendor code. A UNION ALL row with
            // empty code and name is placed before the vendor rows.
            string workPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');

            string strsql = @"
select '' as F_VenCode, '' as cVenName
union all
SELECT DISTINCT a.F_VenCode,isnull(b.VenName,'') as cVenName  FROM dbo.Sys_SRM_User a 
LEFT JOIN dbo.LANTAVIAVendor b ON a.F_VenCode=b.VenCode
WHERE a.F_VenCode IS NOT NULL AND a.F_VenCode <>'' ";

            string RoleEnCode = OperatorProvider.Provider.GetCurrent().RoleEnCode;

            if (RoleEnCode != "admin")
            {
                // For non-admin roles, filtering on the left-joined vendor table's WorkPoint also
                // removes users with no matching vendor row. The trimmed Location is spliced after
                // = as one SQL value.
                strsql += @" and b.WorkPoint=" + workPoint;
            }

            DataTable dt_SRM = SqlHelper.GetDataTableBySql(strsql);

            return dt_SRM;
        }

        /// <summary>
        /// 新增箱号
        /// </summary>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public string GetCartonNo(string WorkPoint)
        {
            // The vendor code comes from the current operator. Without one, no code is generated,
            // nothing is inserted, and an empty string is returned.
            string id = string.Empty;
            string vencode = OperatorProvider.Provider.GetCurrent().VenCode;
            if (!string.IsNullOrEmpty(vencode))
            {
                string Pre = System.DateTime.Now.ToString("yyMMdd");

                // The prefix is "C" plus the vendor code plus a six-digit yyMMdd date, with a
                // serial length of 3; the procedure's result is used whole as the container code.
                string PreCartonNo = "C" + vencode + Pre;
                id = GetSerialCode(WorkPoint, "LANTAVIACarton", "CartonNo", PreCartonNo, 3);
            }

            if (!string.IsNullOrEmpty(id))
            {
                string strCartonSql = string.Empty;
                string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
                string userName = OperatorProvider.Provider.GetCurrent().UserName;

                // The fixed values EATTRIBUTE3 'SRM' and ContainerType01 are the ones GetGridJson
                // filters on, so the new container appears in that grid. EATTRIBUTE8 holds the
                // vendor code that vendor logins are matched against.
                strCartonSql = @"INSERT INTO dbo.LANTAVIAContainer
                            ( ID  ,ContainerCode  ,ContainerID,ContainerName,InventoryMixed,ProjectMixed,BatchMixed,Multiplex,
                              MUSER ,MUSERName ,MTIME,WorkPoint,EATTRIBUTE8,EATTRIBUTE3,ContainerType)
                    VALUES  ( NEWID(),@ContainerCode,'','','','','','',@UserCode,@UserName,GETDATE(),@WorkPoint,@VenCode,'SRM','ContainerType01')";

                try
                {
                    SqlHelper.ExecuteNonQuery(strCartonSql, new SqlParameter[]
                    {
                        new SqlParameter("@ContainerCode", id),
                        new SqlParameter("@UserCode", userCode ?? ""),
                        new SqlParameter("@UserName", userName ?? ""),
                        new SqlParameter("@WorkPoint", WorkPoint ?? ""),
                        new SqlParameter("@VenCode", vencode)
                    });
                }
                catch (Exception ex)
                {
                    // Callers receive a plain Exception carrying only the original message text.
                    throw new Exception(ex.Message);
                }
            }

            return id;
        }

        /// <summary>
        /// 通过供应商带入
        /// </summary>
        /// <param name="VenCode"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public string GetCartonNoByPerson(string VenCode, string WorkPoint)
        {
            // Same as GetCartonNo, except the vendor code comes from the caller. The serial
            // procedure is called even when VenCode is empty, and then the prefix is just "C" plus
            // the date.
            string id = string.Empty;

            string Pre = System.DateTime.Now.ToString("yyMMdd");

            string PreCartonNo = "C" + VenCode + Pre;
            id = GetSerialCode(WorkPoint, "LANTAVIACarton", "CartonNo", PreCartonNo, 3);


            if (!string.IsNullOrEmpty(id))
            {
                string strCartonSql = string.Empty;
                string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
                string userName = OperatorProvider.Provider.GetCurrent().UserName;

                strCartonSql = @"INSERT INTO dbo.LANTAVIAContainer
                            ( ID  ,ContainerCode  ,ContainerID,ContainerName,InventoryMixed,ProjectMixed,BatchMixed,Multiplex,
                              MUSER ,MUSERName ,MTIME,WorkPoint,EATTRIBUTE8,EATTRIBUTE3,ContainerType)
                    VALUES  ( NEWID(),@ContainerCode,'','','','','','',@UserCode,@UserName,GETDATE(),@WorkPoint,@VenCode,'SRM','ContainerType01')";

                try
                {
                    SqlHelper.ExecuteNonQuery(strCartonSql, new SqlParameter[]
                    {
                        new SqlParameter("@ContainerCode", id),
                        new SqlParameter("@UserCode", userCode ?? ""),
                        new SqlParameter("@UserName", userName ?? ""),
                        new SqlParameter("@WorkPoint", WorkPoint ?? ""),
                        new SqlParameter("@VenCode", VenCode ?? "")
                    });
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }

            return id;
        }
        /// <summary>
        /// 新增校验箱号
        /// </summary>
        /// <param name="JsonData"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public string CheckCartonNo(string JsonData, string CartonNo, string WorkPoint)
        {
            // Links the selected inventory lots to an existing container and returns an empty
            // string; failures surface as exceptions.
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;

            string strResCaoRuSql = "";
            string sql = "";
            sql = @"SELECT ID FROM LANTAVIAContainer WHERE ContainerCode=@CartonNo ";
            DataTable dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@CartonNo", CartonNo ?? "") });
            // The container is found by code across all work points and the first row's ID is
            // used, so at least one container with that code must exist or Rows[0] throws.
            string ContainerID = dt.Rows[0]["ID"].ToString();
            List<SqlParameter> parameter = new List<SqlParameter>();
            // One link row is inserted for each inventory lot whose ID is in the comma list
            // JsonData at the given work point. A lot with several detail rows in the left join
            // yields one link per detail row.
            sql = @"INSERT INTO dbo.LANTAVIAContainerLot
                                ( ID ,ContainerID ,LotNo ,
                                  MUSER ,MUSERName ,MTIME ,WorkPoint )
                        SELECT NEWID(), @ContainerID,a.LotNO,
                        @UserCode,@UserName,getdate(),@WorkPoint
                        FROM dbo.LANTAVIAInventoryLot a
						left join LANTAVIAInventoryLotDetail b on a.LOTNO=b.LotNO
                        WHERE ID IN(" + AddInParameters(JsonData.TrimEnd(','), "ID", parameter) + ") and a.WorkPoint=@WorkPoint";

            try
            {
                parameter.Add(new SqlParameter("@ContainerID", ContainerID));
                parameter.Add(new SqlParameter("@UserCode", userCode ?? ""));
                parameter.Add(new SqlParameter("@UserName", userName ?? ""));
                // Surrounding whitespace and quotes are removed, so 'WP01' with quotes is matched
                // as WP01.
                parameter.Add(new SqlParameter("@WorkPoint", (WorkPoint ?? "").Trim().Trim('\'')));
                SqlHelper.ExecuteNonQuery(sql, parameter.ToArray());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return strResCaoRuSql;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string DeleteInfo(string keyValue, string WorkPoint)
        {
            // Deletes container-lot link rows by their own IDs. A database error is returned as
            // its message text instead of thrown, and an empty string means success.
            string res = "";
            List<SqlParameter> parameter = new List<SqlParameter>();
            string strCheckSql = string.Format(@"DELETE FROM dbo.LANTAVIAContainerLot WHERE ID in ({0})  and WorkPoint in (@WorkPoint) ", AddInParameters(keyValue.TrimEnd(','), "Key", parameter));
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint.TrimEnd(',')));
            try
            {
                SqlHelper.ExecuteNonQuery(strCheckSql, parameter.ToArray());
            }
            catch (Exception ex)
            {
                res = ex.Message;
            }

            return res;
        }

        private static string AddInParameters(string list, string prefix, System.Collections.IList parameters)
        {
            string names = "";
            int k = 0;
            foreach (string part in list.Split(','))
            {
                if (string.IsNullOrWhiteSpace(part))
                    continue;
                string name = "@" + prefix + k++;
                parameters.Add(new SqlParameter(name, part.Trim().Trim('\'')));
                names += name + ",";
            }
            return names.TrimEnd(',');
        }
        #region 修改
        /// <summary>
        /// 是否已经操作  如果操作了不能修改
        /// </summary>
        /// <param name="CartonNo"></param>
        /// <returns></returns>
        public string CheckIsAll(string CartonNo)
        {
            // Returns "0" when any lot in the container with this code appears in an ASN detail
            // row, and "1" otherwise; c.ID IS NOT NULL turns the left join into an existence test.
            string sql1 = @"SELECT a.ContainerCode,b.ID
                           FROM dbo.LANTAVIAContainer a
						    LEFT JOIN LANTAVIAContainerLot b ON a.ID=b.ContainerID AND a.WorkPoint=b.WorkPoint
                           LEFT JOIN dbo.ICSASNDETAIL c ON c.LotNo=b.LOTNO AND a.WorkPoint=c.WorkPoint
                           WHERE a.ContainerCode=@CartonNo  AND c.ID IS not NULL";
            DataTable dt1 = SqlHelper.GetDataTableBySql(sql1, new SqlParameter[] { new SqlParameter("@CartonNo", CartonNo ?? "") });
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                return "0";
            }
            else
            {
                return "1";
            }
        }
        #endregion
        #region 检查条码
        /// <summary>
        /// Only generates the next container code, with prefix "C" plus RoleEnCode plus yyMMdd and
        /// serial length 3; nothing is inserted.
        /// </summary>
        public string GetContainerCode(string RoleEnCode, string WorkPoint)
        {
            DataTable dt = new DataTable();

            string Pre = System.DateTime.Now.ToString("yyMMdd");

            string PreContainerCode = "C" + RoleEnCode + Pre;
            string ConainerCodeRes = GetSerialCode(WorkPoint, "LANTAVIAContainer", "ContainerCode", PreContainerCode, 3);
            return ConainerCodeRes;
        }
        #endregion
        /// <summary>
        /// ICSASN is a JSON array of containers, each with ContainerCode, WorkPoint, VenCode, Type
        /// and Detail (a list of items with LotNo). All containers and links are inserted in one
        /// batch, and an empty string is returned on success.
        /// </summary>
        public string SaveLANTAVIAContainerForBox(string ICSASN)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;
            string res = "";
            string LANTAVIAContainersql = string.Empty;
            string has = System.Guid.NewGuid().ToString();
            List<SqlParameter> parameter = new List<SqlParameter>();
            parameter.Add(new SqlParameter("@ID", has));
            parameter.Add(new SqlParameter("@UserCode", userCode ?? ""));
            parameter.Add(new SqlParameter("@UserName", userName ?? ""));
            int i = 0;
            int j = 0;
            JArray SHDZarray = (JArray)JsonConvert.DeserializeObject(ICSASN);
            foreach (JObject item in SHDZarray)
            {
                // Each container gets a fresh GUID as @IDi, and its Type is stored in EATTRIBUTE1,
                // which GetGridJson filters on.
                LANTAVIAContainersql += @" INSERT INTO dbo.LANTAVIAContainer
                            ( ID  ,ContainerCode  ,ContainerName,InventoryMixed,ProjectMixed,BatchMixed,Multiplex,
                              MUSER ,MUSERName ,MTIME,WorkPoint,EATTRIBUTE8,EATTRIBUTE3,ContainerType,ContainerID,EATTRIBUTE1)
                    VALUES  ( @ID{0},@ContainerCode{0},@ContainerCode{0},'1','1','1','1',@UserCode,@UserName,getdate(),@WorkPoint{0},@VenCode{0},'SRM','ContainerType01','',@Type{0})";
                // Format runs over the whole accumulated text, but earlier placeholders were
                // already replaced, so only the newly appended {0} is filled. This works only
                // because each append is formatted at once and the SQL holds no other braces.
                LANTAVIAContainersql = string.Format(LANTAVIAContainersql, i);
                has = System.Guid.NewGuid().ToString();
                parameter.Add(new SqlParameter("@ID" + i, has));
                parameter.Add(new SqlParameter("@ContainerCode" + i, item["ContainerCode"].ToString()));
                parameter.Add(new SqlParameter("@WorkPoint" + i, item["WorkPoint"].ToString()));
                parameter.Add(new SqlParameter("@VenCode" + i, item["VenCode"].ToString()));
                parameter.Add(new SqlParameter("@Type" + i, item["Type"].ToString()));
                // Detail is turned into text and parsed again, which accepts either a nested array
                // or a string holding JSON.
                JArray SHDZDarray = (JArray)JsonConvert.DeserializeObject(item["Detail"].ToString());
                foreach (JObject items in SHDZDarray)
                {
                    LANTAVIAContainersql += @" INSERT INTO dbo.LANTAVIAContainerLot
                            ( ID  ,ContainerID  ,LotNo,
                              MUSER ,MUSERName ,MTIME,WorkPoint,EATTRIBUTE1)
                    VALUES  ( newid(),@ID{1},@LotNo{0},@UserCode,@UserName,getdate(),@WorkPoint{1},@ContainerCode{1})";
                    // {0} is the lot index j and {1} the container index i. Trace: container 0
                    // with two lots uses @LotNo0 and @LotNo1 against @ID0; container 1's first lot
                    // is @LotNo2 against @ID1. Because j never resets, lot parameter names stay
                    // unique across containers.
                    LANTAVIAContainersql = string.Format(LANTAVIAContainersql, j, i);
                    parameter.Add(new SqlParameter("@LotNo" + j, items["LotNo"].ToString()));
                    j++;
                }
                i++;
            }

            try
            {
                // A result greater than 0 counts as success; 0 rows returns the failure message,
                // and an exception's message is returned instead of thrown.
                if (SqlHelper.CmdExecuteNonQueryLi(LANTAVIAContainersql, parameter.ToArray()) > 0)
                {

                }
                else
                {
                    res = "新增失败";
                }
            }
            catch (Exception ex)
            {
                res = ex.Message;
            }

            return res;
        }


        /// <summary>
        /// Same batch build as SaveLANTAVIAContainerForBox, except the link rows do not store the
        /// container code in EATTRIBUTE1.
        /// </summary>
        public string SaveLANTAVIAContainerForBoxByAsn(string ICSASN)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;
            string res = "";
            string LANTAVIAContainersql = string.Empty;
            string has = System.Guid.NewGuid().ToString();
            List<SqlParameter> parameter = new List<SqlParameter>();
            parameter.Add(new SqlParameter("@ID", has));
            parameter.Add(new SqlParameter("@UserCode", userCode ?? ""));
            parameter.Add(new SqlParameter("@UserName", userName ?? ""));
            int i = 0;
            int j = 0;
            JArray SHDZarray = (JArray)JsonConvert.DeserializeObject(ICSASN);
            foreach (JObject item in SHDZarray)
            {
                LANTAVIAContainersql += @" INSERT INTO dbo.LANTAVIAContainer
                            ( ID  ,ContainerCode  ,ContainerName,InventoryMixed,ProjectMixed,BatchMixed,Multiplex,
                              MUSER ,MUSERName ,MTIME,WorkPoint,EATTRIBUTE8,EATTRIBUTE3,ContainerType,ContainerID,EATTRIBUTE1)
                    VALUES  ( @ID{0},@ContainerCode{0},@ContainerCode{0},'1','1','1','1',@UserCode,@UserName,getdate(),@WorkPoint{0},@VenCode{0},'SRM','ContainerType01','',@Type{0})";
                LANTAVIAContainersql = string.Format(LANTAVIAContainersql, i);
                has = System.Guid.NewGuid().ToString();
                parameter.Add(new SqlParameter("@ID" + i, has));
                parameter.Add(new SqlParameter("@ContainerCode" + i, item["ContainerCode"].ToString()));
                parameter.Add(new SqlParameter("@WorkPoint" + i, item["WorkPoint"].ToString()));
                parameter.Add(new SqlParameter("@VenCode" + i, item["VenCode"].ToString()));
                parameter.Add(new SqlParameter("@Type" + i, item["Type"].ToString()));
                JArray SHDZDarray = (JArray)JsonConvert.DeserializeObject(item["Detail"].ToString());
                foreach (JObject items in SHDZDarray)
                {
                    LANTAVIAContainersql += @" INSERT INTO dbo.LANTAVIAContainerLot
                            ( ID  ,ContainerID  ,LotNo,
                              MUSER ,MUSERName ,MTIME,WorkPoint)
                    VALUES  ( newid(),@ID{1},@LotNo{0},@UserCode,@UserName,getdate(),@WorkPoint{1})";
                    LANTAVIAContainersql = string.Format(LANTAVIAContainersql, j, i);
                    parameter.Add(new SqlParameter("@LotNo" + j, items["LotNo"].ToString()));
                    j++;
                }
                i++;
            }

            try
            {
                if (SqlHelper.CmdExecuteNonQueryLi(LANTAVIAContainersql, parameter.ToArray()) > 0)
                {
                }
                else
                {
                    res = "新增失败";
                }
            }
            catch (Exception ex)
            {
                res = ex.Message;
            }

            return res;
        }

        /// <summary>
        /// For each container (ID, WorkPoint, Detail), reconciles its link rows with the submitted
        /// detail list in one batch: new items are inserted, and links not listed are deleted.
        /// </summary>
        public string UpdateLANTAVIAContainerForBox(string ICSASN)
        {

            string userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string userName = OperatorProvider.Provider.GetCurrent().UserName;
            string res = "";
            string strSql1 = string.Empty;
            string SSql = "";
            string ID = "";
            List<SqlParameter> parameter = new List<SqlParameter>();
            parameter.Add(new SqlParameter("@UserCode", userCode ?? ""));
            parameter.Add(new SqlParameter("@UserName", userName ?? ""));
            int i = 0;
            int j = 0;
            JArray SHDZarray = (JArray)JsonConvert.DeserializeObject(ICSASN);
            foreach (JObject item in SHDZarray)
            {
                ID = item["ID"].ToString();
                parameter.Add(new SqlParameter("@ContainerID" + i, item["ID"].ToString()));
                parameter.Add(new SqlParameter("@WorkPoint" + i, item["WorkPoint"].ToString()));
                JArray SHDZDarray = (JArray)JsonConvert.DeserializeObject(item["Detail"].ToString());
                foreach (JObject items in SHDZDarray)
                {
                    // Every detail item must carry ZJID. A blank ZJID means a new link, inserted
                    // with a fresh GUID; a set ZJID keeps the existing link row with that ID.
                    if (string.IsNullOrWhiteSpace(items["ZJID"].ToString()))
                    {
                        string others = System.Guid.NewGuid().ToString();
                        strSql1 += @" INSERT INTO dbo.LANTAVIAContainerLot
                            ( ID  ,ContainerID  ,LotNo,
                              MUSER ,MUSERName ,MTIME,WorkPoint)
                    VALUES  ( @LotID{0},@ContainerID{1},@LotNo{0},@UserCode,@UserName,getdate(),@WorkPoint{1})";
                        strSql1 = string.Format(strSql1, j, i);
                        parameter.Add(new SqlParameter("@LotID" + j, others));
                        parameter.Add(new SqlParameter("@LotNo" + j, items["LotNo"].ToString()));
                        // Both new and kept link IDs go into the keep list, so the DELETE that
                        // follows spares the rows just inserted.
                        SSql += "@LotID" + j + ",";
                    }
                    else
                    {
                        parameter.Add(new SqlParameter("@LotID" + j, items["ZJID"].ToString()));
                        SSql += "@LotID" + j + ",";
                    }
                    j++;
                }
                // The DELETE comes after the container's INSERTs and removes that container's
                // links whose ID is not kept. Example: kept {L1} plus new {N1} leaves only L1 and
                // N1. An empty Detail leaves the list empty, so every link of that container is
                // deleted.
                strSql1 += " DELETE  LANTAVIAContainerLot  where ContainerID =@ContainerID" + i + (SSql.Length > 0 ? " and id not in (" + SSql.TrimEnd(',') + ")" : "") + " ";
                SSql = "";
                i++;
            }
            parameter.Add(new SqlParameter("@ID", ID));
            try
            {
                // Any rows affected counts as success; 0 returns the failure message, and an
                // exception's message is returned instead of thrown.
                if (SqlHelper.CmdExecuteNonQueryLi(strSql1, parameter.ToArray()) > 0)
                {
                }
                else
                {
                    res = "修改失败";
                }
            }
            catch (Exception ex)
            {
                res = ex.Message;
            }

            return res;
        }

        public string IsProductDate()
        {
            // Returns "0" when SqlHelper.GetSHDZDSHItemsDetails("ProductDate", "") yields
            // non-blank text, and "1" otherwise.
            string ASNNo = SqlHelper.GetSHDZDSHItemsDetails("ProductDate", "");
            if (!string.IsNullOrWhiteSpace(ASNNo))
            {
                return "0";
            }
            else
            {
                return "1";
            }
        }

        public string IsInvCode()
        {
            // Same rule as IsProductDate, applied to the "InvCode" item: non-blank text gives "0",
            // blank gives "1".
            string ASNNo = SqlHelper.GetSHDZDSHItemsDetails("InvCode", "");
            if (!string.IsNullOrWhiteSpace(ASNNo))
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
