/*
 * Builds and runs T-SQL against SQL Server to manage shipping containers (carton numbers), the
 * inventory lots packed into them, and barcode lots created from purchase-order lines, for the
 * signed-in operator. Queries take the user's work points, role, vendor code and user code from
 * OperatorProvider.Provider.GetCurrent(), and paged grids go through the inherited repository's
 * FindTablePageBySql. A new carton comes from the Addins_GetSerialCode procedure, is written to
 * LANTAVIAContainer tagged 'SRM' (the tag GetGridJson filters on), then receives lots through
 * CheckCartonNo. Every delete first checks ICSASNDETAIL and refuses, returning a message, while
 * any affected lot is listed there. Free text spliced into SQL goes through EscapeSql or
 * ToSqlInList.
 */
using AlviZo.Code;
using AlviZo.Data;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;

namespace AlviZo.Application
{
    /// <summary>
    /// 箱号管理
    /// </summary>

    public class DXCartonNoManageApp : RepositoryFactory<LANTAVIAVendor>
    {

        /// <summary>
        /// 获取箱号列表
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dataSet = new DataTable();
            // Parsed before the emptiness check below; each key read later is dereferenced with
            // ToString(), so the JSON is expected to carry all six filter keys.
            var queryParam = queryJson.ToJObject();

            List<DbParameter> parameter = new List<DbParameter>();

            // DISTINCT is needed because the joins through container lots, lot details and
            // purchase orders return one row per lot detail, which would otherwise repeat each
            // container.
            string sqlString = @"SELECT DISTINCT a.ID,a.ContainerCode,a.MUSERName, CONVERT(NVARCHAR(50),a.MTIME,23) as MTIME,b.VenName,w.WorkPointName,w.WorkPointCode,a.EATTRIBUTE8
                            FROM dbo.LANTAVIAContainer a 
                            LEFT JOIN LANTAVIAContainerLot c on a.ContainerID=c.ContainerID AND a.WorkPoint=c.WorkPoint
                            LEFT JOIN dbo.LANTAVIAInventoryLot d ON c.LotNo=d.LotNo AND c.WorkPoint=d.WorkPoint
							left join LANTAVIAInventoryLotDetail f on d.LOTNO=f.LotNO
                            LEFT JOIN dbo.LANTAVIAPurchaseOrder e ON f.TransCode=e.POCode AND f.TransSequence=e.Sequence AND f.WorkPoint=e.WorkPoint 
                            LEFT JOIN Sys_WorkPoint w on a.WorkPoint=w.WorkPointCode
                            LEFT JOIN dbo.LANTAVIAVendor b ON a.EATTRIBUTE8=b.VenCode  AND a.WorkPoint=b.WorkPoint
                            WHERE 1=1 and a.EATTRIBUTE3='SRM' ";
            // Each non-blank filter adds one AND clause and one parameter; text filters are
            // wrapped in % for a contains match, so CartonNo "A1" matches "XA12". The time bounds
            // are compared inclusively and passed through as text.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["CartonNo"].ToString()))
                {
                    sqlString += " and ContainerCode like @CartonNo ";
                    parameter.Add(new SqlParameter("@CartonNo", "%" + queryParam["CartonNo"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    sqlString += " and a.EATTRIBUTE8 like @VenCode ";
                    parameter.Add(new SqlParameter("@VenCode", "%" + queryParam["VenCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    sqlString += " and b.VenName like @VenName ";
                    parameter.Add(new SqlParameter("@VenName", "%" + queryParam["VenName"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["TimeFrom"].ToString()))
                {
                    sqlString += " and a.MTIME >= @TimeFrom ";
                    parameter.Add(new SqlParameter("@TimeFrom", queryParam["TimeFrom"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["TimeTo"].ToString()))
                {
                    sqlString += " and a.MTIME <= @TimeTo ";
                    parameter.Add(new SqlParameter("@TimeTo", queryParam["TimeTo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["ORDERNO"].ToString()))
                {
                    sqlString += " and e.EATTRIBUTE4 like @ORDERNO ";
                    parameter.Add(new SqlParameter("@ORDERNO", "%" + queryParam["ORDERNO"].ToString() + "%"));
                }
            }
            // Any role other than "admin" is limited to the operator's work points; Location is a
            // comma list whose trailing comma is trimmed and spliced into IN as is.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                sqlString += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";

            }
            // A "Vendor" user is also not "admin", so both restrictions apply: own work points and
            // only containers whose EATTRIBUTE8 equals the user's code.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode == "Vendor")
            {
                sqlString += " and a.EATTRIBUTE8='" + OperatorProvider.Provider.GetCurrent().UserCode + "'";
            }
            // The repository pages the result and writes paging details back through the ref
            // Pagination.
            return this.Repository().FindTablePageBySql(sqlString.ToString(), parameter.ToArray(), ref jqgridparam);
        }


        /// <summary>
        ///获取箱号明细中的子表数据 
        /// </summary>
        /// <param name="CartonNo"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJson(string CartonNo, ref Pagination jqgridparam)
        {
            // Trailing comma removed so the Location list can sit directly inside IN (...).
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            DataTable dataSet = new DataTable();

            List<DbParameter> parameter = new List<DbParameter>();
            // Filtering on b.ContainerCode in WHERE drops lot rows with no matching container, so
            // the LEFT JOIN to LANTAVIAContainer acts as an inner join here.
            string sqlString = @"

						   SELECT a.ID,c.InvCode,d.INVNAME,c.Quantity,c.TYPE,                      b.EATTRIBUTE8,g.ProjectCode,f.TransCode,f.TransSequence,a.LotNo,d.INVDESC,d.INVSTD,e.EATTRIBUTE4
                            FROM dbo.LANTAVIAContainerLot a 
                            LEFT JOIN dbo.LANTAVIAContainer b ON a.ContainerID=b.ContainerID AND a.WorkPoint=b.WorkPoint
                            LEFT JOIN dbo.LANTAVIAInventoryLot c ON a.LotNo=c.LotNo AND a.WorkPoint=c.WorkPoint
							 left join LANTAVIAInventoryLotDetail f on c.LOTNO=f.LotNO
                            LEFT JOIN dbo.ICSINVENTORY d ON c.InvCode=d.INVCODE AND a.WorkPoint=d.WorkPoint
                            LEFT JOIN dbo.LANTAVIAPurchaseOrder e ON f.TransCode=e.POCode AND f.TransSequence=e.Sequence AND a.WorkPoint=e.WorkPoint
							LEFT JOIN dbo.LANTAVIAExtension g ON e.ExtensionID=g.ID
                            WHERE b.ContainerCode=@CartonNo and a.WorkPoint in(" + WorkPoint + ")";
            // A null carton code becomes an empty string, which returns no rows instead of failing
            // on a null parameter.
            parameter.Add(new SqlParameter("@CartonNo", CartonNo ?? string.Empty));

            return this.Repository().FindTablePageBySql(sqlString.ToString(), parameter.ToArray(), ref jqgridparam);

        }

        /// <summary>
        /// 获取选择物料明细中的子表数据(新增)
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJson_Add(string queryJson, ref Pagination jqgridparam)
        {

            // Unlike GetSubGridJson, the work point is later compared with '=', so Location is
            // expected to hold a single code here.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            DataTable dataSet = new DataTable();
            var queryParam = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();

            // With a carton code, lists that carton's lots restricted to c.Type '200'; without
            // one, a single row of blank columns is returned so the grid still receives its column
            // set.
            if (!string.IsNullOrEmpty(queryParam["CartonNo"].ToString()))
            {
                string sqlString = @" SELECT a.ID,c.InvCode,d.INVNAME,c.Quantity,c.TYPE,
                            b.EATTRIBUTE8,g.ProjectCode,f.TransCode,f.TransSequence,a.LotNo,d.INVDESC,d.INVSTD
                            FROM dbo.LANTAVIAContainerLot a 
                            LEFT JOIN dbo.LANTAVIAContainer b ON a.ContainerID=b.ContainerID AND a.WorkPoint=b.WorkPoint
                            LEFT JOIN dbo.LANTAVIAInventoryLot c ON a.LotNo=c.LotNo AND a.WorkPoint=c.WorkPoint
							 left join LANTAVIAInventoryLotDetail f on c.LOTNO=f.LotNO
                            LEFT JOIN dbo.ICSINVENTORY d ON c.InvCode=d.INVCODE AND a.WorkPoint=d.WorkPoint
                            LEFT JOIN dbo.LANTAVIAPurchaseOrder e ON f.TransCode=e.POCode AND f.TransSequence=e.Sequence AND a.WorkPoint=e.WorkPoint
							LEFT JOIN dbo.LANTAVIAExtension g ON e.ExtensionID=g.ID
                            WHERE b.ContainerCode=@CartonNo and a.WorkPoint=" + WorkPoint + " and c.Type = '200'";
                parameter.Add(new SqlParameter("@CartonNo", queryParam["CartonNo"].ToString()));
                return this.Repository().FindTablePageBySql(sqlString.ToString(), parameter.ToArray(), ref jqgridparam);
            }
            else
            {
                // Column names here follow the ICSITEMLot layout, not the names used by the carton
                // query above.
                string sqlString = @"SELECT '' as LotNo,'' as ID,'' as ItemCODE,'' as INVNAME,'' as VenderLotNO,'' as LOTQTY,'' as TYPE,
                             '' as  EATTRIBUTE8,'' as ORDERNO,'' as TransNo,'' as TransLine,'' as INVDESC,'' as INVTYPE,'' as MEMO,'' as INVSTD,'' as INVPARSETYPE
                              ";
                return this.Repository().FindTablePageBySql(sqlString.ToString(), parameter.ToArray(), ref jqgridparam);
            }



        }

        /// <summary>
        ///获取选择物料明细中的子表数据(修改)
        /// </summary>
        /// <param name="CartonNo"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJson(string CartonNo, string queryJson, ref Pagination jqgridparam)
        {
            // Location is not trimmed here, so it is used inside IN exactly as stored.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            DataTable dataSet = new DataTable();

            List<DbParameter> parameter = new List<DbParameter>();
            // Returns the carton's current lots from ICSITEMLot2Carton and, when queryJson holds
            // lot IDs, appends those lots too, so the grid can show already packed and newly
            // chosen lots together.
            string sqlString = @"SELECT a.ID,c.ItemCODE,d.INVNAME,c.VenderLotNO,c.LOTQTY,c.TYPE
                            FROM dbo.ICSITEMLot2Carton a 
                            LEFT JOIN dbo.LANTAVIACarton b ON a.CartonNO=b.CartonNO AND a.WorkPoint=b.WorkPoint
                            LEFT JOIN dbo.ICSITEMLot c ON a.LotNo_ID=c.ID AND a.WorkPoint=c.WorkPoint
                            LEFT JOIN dbo.ICSINVENTORY d ON c.ItemCODE=d.INVCODE AND a.WorkPoint=d.WorkPoint
                            WHERE a.CartonNO=@CartonNo and a.WorkPoint in(" + WorkPoint + ")";
            parameter.Add(new SqlParameter("@CartonNo", CartonNo ?? string.Empty));
            if (!string.IsNullOrEmpty(queryJson))
            {
                // UNION ALL needs the same six columns in the same order as the first SELECT;
                // duplicates are kept.
                sqlString += @"UNION ALL
                        SELECT a.ID,a.ItemCODE,b.INVNAME,a.VenderLotNO,a.LOTQTY,a.TYPE 
                        FROM   dbo.ICSITEMLot a 
                        LEFT JOIN dbo.ICSINVENTORY b ON a.ItemCODE=b.INVCODE AND a.WorkPoint=b.WorkPoint
                        WHERE a.ID IN (" + ToSqlInList(queryJson) + ") and a.WorkPoint in (" + WorkPoint + ")";
            }

            return this.Repository().FindTablePageBySql(sqlString.ToString(), parameter.ToArray(), ref jqgridparam);

        }

        /// <summary>
        /// Returns one purchase-order line with CreatedQty, the total LOTQTY of barcode lots
        /// already made for that PO code and row, and InQty, the part of that total whose lots have
        /// a LANTAVIAWareHouseLotInfo record; ISNULL turns a line without lots into 0 for both.
        /// POCode and PORow are quoted with EscapeSql, the work points spliced in from Location.
        /// The result is not paged.
        /// </summary>
        public DataTable GetSubGridJsonByCreate(string POCode, string PORow)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            DataTable dataSet = new DataTable();
            

            List<DbParameter> parameter = new List<DbParameter>();
            string sqlString = @"SELECT a.ID, a.POCode,a.PORow, CONVERT(NVARCHAR(50),a.PODate,23) as PODate,a.ORDERNO,a.VenCode,a.VenName,a.InvCode,
b.INVNAME,b.INVSTD,b.INVDESC,b.INVUOM,a.Quantity,ISNULL(c.CreatedQty,0) AS CreatedQty,isnull(c.InQty,0) as InQty,a.WorkPoint
FROM dbo.ICSPO_PoMain a 
LEFT JOIN dbo.ICSINVENTORY b ON a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
LEFT JOIN (SELECT SUM(x.LOTQTY) CreatedQty,TransNO,TransLine,x.WorkPoint,
SUM(CASE WHEN y.LotNO IS NOT NULL THEN x.LOTQTY ELSE 0 END) AS InQty
FROM dbo.ICSITEMLot x
LEFT JOIN dbo.LANTAVIAWareHouseLotInfo y ON x.LotNO=y.LotNO AND x.WorkPoint=y.WorkPoint
GROUP BY TransNO,TransLine,x.WorkPoint) c ON a.POCode=c.TransNO AND a.PORow=c.TransLine AND a.WorkPoint=c.WorkPoint
WHERE 1=1
                            and a.POCode='" + EscapeSql(POCode) + "' and a.PORow='" + EscapeSql(PORow) + "' and a.WorkPoint in (" + WorkPoint + ")";
            return this.Repository().FindTableBySql(sqlString.ToString());

        }

        /// <summary>
        /// 获取供应商批次号
        /// </summary>
        /// <param name="VenCode"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public DataTable GetVendorLotNo(string VenCode, string WorkPoint)
        {
            // Builds a prefix of the vendor code plus today's date as yyyyMMdd and asks
            // Addins_GetSerialCode for the next VendorLotNo under it, with 2 passed as its last
            // argument; the procedure's result set is returned unchanged.
            DataTable dataSet = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            var pre = DateTime.Now.ToString("yyyyMMdd");
            string sqlString = @"EXEC Addins_GetSerialCode '" + EscapeSql(WorkPoint) + "','ICSITEMLotNo','VendorLotNo','" + EscapeSql(VenCode) + pre + "',2";

            return this.Repository().FindTableBySql(sqlString.ToString());

        }

        /// <summary>
        /// 创建物料条码
        /// </summary>
        /// <param name="POCode"></param>
        /// <param name="PORow"></param>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public int CreateItemLotNo(string POCode, string PORow, string keyValue)
        {
            // keyValue must hold numeric createPageCount, minPackQty and thisCreateQty plus
            // VendorLot; Convert throws on non-numeric text.
            var queryParam = keyValue.ToJObject();

            int createPageCount = Convert.ToInt32(queryParam["createPageCount"].ToString());
            decimal minPackQty = Convert.ToDecimal(queryParam["minPackQty"].ToString());
            decimal thisCreateQty = Convert.ToDecimal(queryParam["thisCreateQty"].ToString());
            // Every page gets minPackQty except possibly the last, which is shortened when full
            // packs would exceed the requested total.
            decimal DefQty = minPackQty;

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string vendorCode = GetVendorCode(POCode, PORow, WorkPoint);
            // Lot prefix is the PO line's vendor code plus yyMMdd; when GetVendorCode finds no
            // line, the prefix is the date alone.
            var pre = vendorCode + DateTime.Now.ToString("yyMMdd");
            string sqlString = string.Empty;
            string vendorLot = queryParam["VendorLot"].ToString();
            string createUserCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string createUserName = OperatorProvider.Provider.GetCurrent().UserName;
            // All INSERTs are concatenated and sent in one ExecuteNonQuery call; VendorLot, POCode
            // and PORow are shared parameters used by every statement.
            for (int i = 0; i < createPageCount; i++)
            {
                if (i + 1 == createPageCount)
                {
                    // Example: minPackQty 10, createPageCount 3, thisCreateQty 25 gives 10, 10 and
                    // a last page of 25 - 20 = 5; with thisCreateQty 35, 30 is not above 35, so
                    // the last page stays 10.
                    if (minPackQty * createPageCount > thisCreateQty)
                    {
                        DefQty = thisCreateQty - minPackQty * (createPageCount - 1);
                    }
                }
                // A serial is requested on each pass, one per page, with the LotNO column and 5 as
                // numLen.
                string LotCode = GetSerialCode(WorkPoint, "ICSITEMLot", "LotNO", pre, 5);
                // INSERT ... SELECT copies InvCode and ORDERNO from the PO line; if no
                // ICSPO_PoMain row matches POCode, PORow and WorkPoint, that statement inserts
                // nothing.
                sqlString += string.Format(@"INSERT INTO dbo.ICSITEMLot
                                ( ID ,LotNO ,ItemCODE ,TransNO ,TransLine ,VENDORITEMCODE ,VENDORCODE ,
                                  VenderLotNO ,PRODUCTDATE ,LOTQTY ,ACTIVE ,Exdate ,WorkPoint ,
                                  MUSER ,MUSERName ,MTIME ,TYPE,ORDERNO)
                        SELECT NEWID(),'{0}',InvCode,POCode,PORow,'',NULL,
                        		@VendorLot,GETDATE(),'{1}','Y','2999-12-31 00:00:00.000','{2}',
                        		'{3}','{4}',GETDATE(),'采购原料',ORDERNO
                        FROM dbo.ICSPO_PoMain WHERE POCode=@POCode AND PORow=@PORow AND WorkPoint='{2}'", LotCode, DefQty, WorkPoint, createUserCode, createUserName);
                sqlString += @"
";
            }


            var a = SqlHelper.ExecuteNonQuery(sqlString, new SqlParameter[]
            {
                new SqlParameter("@VendorLot", vendorLot),
                new SqlParameter("@POCode", POCode ?? string.Empty),
                new SqlParameter("@PORow", PORow ?? string.Empty)
            });
            // Returns whatever SqlHelper.ExecuteNonQuery reports for the whole batch.
            return a;



        }

        /// <summary>
        /// 获取系统编号
        /// </summary>
        /// <param name="workPointCode"></param>
        /// <param name="tbName"></param>
        /// <param name="colName"></param>
        /// <param name="Pre"></param>
        /// <param name="numLen"></param>
        /// <returns></returns>
        public string GetSerialCode(string workPointCode, string tbName, string colName, string Pre, int numLen)
        {
            // numLen is spliced in as a bare number; the four text arguments are quoted after
            // their single quotes are doubled.
            string sqlstr = "EXEC Addins_GetSerialCode '{0}','{1}','{2}','{3}',{4}";

            sqlstr = string.Format(sqlstr, EscapeSql(workPointCode), EscapeSql(tbName), EscapeSql(colName), EscapeSql(Pre), numLen);
            // The procedure's scalar result becomes the code, turned into a string.
            return DbHelper.ExecuteScalar(CommandType.Text, sqlstr).ToString();
        }

        /// <summary>
        /// Looks up the vendor code of one purchase-order line with parameters, returning the first
        /// column of the first row, or an empty string when no line matches.
        /// </summary>
        public string GetVendorCode(string POCode, string PORow, string WorkPoint)
        {
            string sqlString = @"SELECT VenCode FROM dbo.ICSPO_PoMain
                            WHERE POCode=@POCode AND PORow=@PORow AND WorkPoint=@WorkPoint";
            DataTable dt = SqlHelper.GetDataTableBySql(sqlString, new SqlParameter[]
            {
                new SqlParameter("@POCode", POCode ?? string.Empty),
                new SqlParameter("@PORow", PORow ?? string.Empty),
                new SqlParameter("@WorkPoint", WorkPoint ?? string.Empty)
            });
            string VenCode = string.Empty;
            if (dt != null && dt.Rows.Count > 0)
            {
                VenCode = dt.Rows[0][0].ToString();
            }
            return VenCode;

        }

        /// <summary>
        /// 删除条码
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string DeleteItemLot(string keyValue)     //已加入到送货单和送货单有关联的，不能删除
        {
            // Location is used unquoted inside '{1}', so this expects a single work-point code.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string ret = "";
            // keyValue arrives wrapped in one leading and one trailing character (such as [ ]),
            // which Substring strips; input shorter than two characters throws. Example: ["a","b"]
            // becomes 'a','b'.
            keyValue = ToSqlInList(keyValue.Substring(1, keyValue.Length - 2));
            // The IDs are checked against ICSASNDETAIL both as ICSITEMLot2Carton LotNo_ID values
            // and as ICSITEMLot IDs.
            string sql = string.Format(@"SELECT * FROM dbo.ICSASNDETAIL
WHERE LOTNO IN (
SELECT LotNo FROM dbo.ICSITEMLot2Carton WHERE LotNo_ID IN ({0})
) OR LOTNO IN (
SELECT LotNO  FROM dbo.ICSITEMLot WHERE ID IN ({0})
) and WorkPoint='{1}'", keyValue.TrimEnd(','), WorkPoint);

            DataTable dt = SqlHelper.GetDataTableBySql(sql);
            // Only when no ASN detail row is found are the carton links for those IDs removed; the
            // ICSITEMLot rows themselves are not deleted here.
            if (dt == null || dt.Rows.Count <= 0)
            {
                sql = string.Format(@"DELETE FROM dbo.ICSITEMLot2Carton WHERE LotNo_ID IN ({0}) and WorkPoint='{1}'; ", keyValue.TrimEnd(','), WorkPoint);
                DbHelper.ExecuteNonQuery(CommandType.Text, sql);
            }
            else
            {
                ret = "所选条码已加入送货单，请先在送货单管理页面删除该条码！";   //已加入到送货单和送货单有关联的，不能删除
            }
            // An empty string means the delete ran; otherwise it holds the message telling the
            // user to remove the barcode from the delivery note first.
            return ret;
        }

        /// <summary>
        /// 删除箱号
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string DeleteCartonNos(string keyValue, string WorkPoint)   //如果箱号在送货单中，不能删除
        {
            string result = "";
            // Here the keys are ContainerID values, stripped of their wrapping characters the same
            // way as in DeleteItemLot.
            keyValue = ToSqlInList(keyValue.Substring(1, keyValue.Length - 2));
            // WorkPoint, with its trailing comma removed, is escaped and placed inside one pair of
            // quotes, so it is matched as a single literal.
            string sql = string.Format(@"SELECT * FROM dbo.ICSASNDETAIL 
                            WHERE LOTNO IN (
                            SELECT LotNO FROM dbo.LANTAVIAContainerLot WHERE ContainerID in ({0}) and WorkPoint in ('{1}'))", keyValue.TrimEnd(','), EscapeSql(WorkPoint.TrimEnd(',')));
            DataTable dt = SqlHelper.GetDataTableBySql(sql);
            if (dt == null || dt.Rows.Count <= 0)
            {
                // Both deletes go in one batch: the container row and its lot links for the same
                // IDs and work point.
                sql = string.Format(@"DELETE FROM dbo.LANTAVIAContainer WHERE ContainerID in ({0})  and WorkPoint in ('{1}')
                                         DELETE FROM dbo.LANTAVIAContainerLot WHERE ContainerID in ({0})  and WorkPoint in ('{1}') ", keyValue.TrimEnd(','), EscapeSql(WorkPoint.TrimEnd(',')));
                DbHelper.ExecuteNonQuery(CommandType.Text, sql);
            }
            else
            {
                result = "所选箱号中已有加入送货单中，请先在送单号中删除！";
            }
            return result;

        }

        /// <summary>
        /// Same guarded delete as DeleteCartonNos but keyed by ContainerCode, with WorkPoint also
        /// arriving wrapped in one leading and one trailing character and turned into a quoted IN
        /// list by ToSqlInList.
        /// </summary>
        public string DeleteCartonNo(string keyValue, string WorkPoint)   //如果箱号在送货单中，不能删除
        {
            WorkPoint = ToSqlInList(WorkPoint.Substring(1, WorkPoint.Length - 2));
            string result = "";
            keyValue = ToSqlInList(keyValue.Substring(1, keyValue.Length - 2));
            string sql = string.Format(@"SELECT * FROM dbo.ICSASNDETAIL 
                             WHERE LOTNO IN (
                            SELECT LotNO FROM dbo.LANTAVIAContainer a
							LEFT JOIN  LANTAVIAContainerLot b ON a.ContainerID=b.ContainerID WHERE a.ContainerCode in ({0}) and a.WorkPoint in ({1}))", keyValue.TrimEnd(','), WorkPoint.TrimEnd(','));
            DataTable dt = SqlHelper.GetDataTableBySql(sql);
            if (dt == null || dt.Rows.Count <= 0)
            {
                // Lot links are deleted before their containers because the first DELETE finds its
                // rows by joining to LANTAVIAContainer on ContainerCode; once the container row is
                // gone that join no longer matches.
                sql = string.Format(@" DELETE a FROM dbo.LANTAVIAContainerLot  a
							           LEFT JOIN LANTAVIAContainer b ON a.ContainerID=b.ContainerID
							           WHERE b.ContainerCode in ({0})  AND a.WorkPoint in ({1})
                                       DELETE FROM dbo.LANTAVIAContainer WHERE ContainerCode in ({0})  and WorkPoint in ({1})
                                         		", keyValue.TrimEnd(','), WorkPoint.TrimEnd(','));
                DbHelper.ExecuteNonQuery(CommandType.Text, sql);
            }
            else
            {
                result = "所选箱号中已有加入送货单中，请先在送单号中删除！";
            }
            return result;

        }

        /// <summary>
        /// 根据物料编码类型获取相应信息
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetInfoBySelectItemCode(string queryJson, ref Pagination jqgridparam)
        {
            // Read before the emptiness check; CartonNo is dereferenced straight away, so the JSON
            // must contain it, along with each filter key read below.
            var queryparams = queryJson.ToJObject();

            List<DbParameter> parameter = new List<DbParameter>();

            // Offers only lots free to pack: the WHERE keeps rows with no LANTAVIAContainerLot
            // link, no ICSASNDETAIL line, and no link to the given container.
            string sqlString = @"SELECT a.ID, a.LotNO,a.InvCode,d.INVNAME,a.Quantity,a.TYPE,g.ProjectCode,f.TransCode,
                        f.TransSequence,d.INVDESC,d.INVSTD
                         FROM dbo.LANTAVIAInventoryLot a 
						 LEFT JOIN LANTAVIAInventoryLotDetail f ON a.LotNo=f.LotNo AND a.WorkPoint=f.WorkPoint
                         LEFT JOIN dbo.LANTAVIAContainerLot b ON a.LotNo=b.LotNo AND a.WorkPoint=b.WorkPoint
                        LEFT JOIN dbo.ICSASNDETAIL c ON a.LotNO=c.LOTNO AND a.WorkPoint=c.WorkPoint
                        LEFT JOIN dbo.ICSINVENTORY d ON a.InvCode=d.INVCODE AND a.WorkPoint=d.WorkPoint
                         LEFT JOIN dbo.LANTAVIAPurchaseOrder e ON f.TransCode=e.POCode AND f.TransSequence=e.Sequence AND a.WorkPoint=e.WorkPoint
                         left join  (SELECT LotNo FROM dbo.LANTAVIAContainerLot WHERE ContainerID = @CartonNo) ss on a.LotNo=ss.LotNO
						 LEFT JOIN dbo.LANTAVIAExtension g ON e.ExtensionID=g.ID AND e.WorkPoint=g.WorkPoint
                           WHERE  b.LotNo IS NULL AND c.LOTNO IS NULL   and ss.LotNo is NULL";

            parameter.Add(new SqlParameter("@CartonNo", queryparams["CartonNo"].ToString()));

            if (!string.IsNullOrEmpty(queryJson))
            {
                // Each non-blank filter adds a contains match; OrderNo is matched against the
                // extension's ProjectCode, and TransNo/TransLine against the lot detail's
                // TransCode/TransSequence.
                if (!string.IsNullOrWhiteSpace(queryparams["InvCode"].ToString())) { sqlString += " and a.InvCode like @InvCode"; parameter.Add(new SqlParameter("@InvCode", "%" + queryparams["InvCode"].ToString() + "%")); }
                if (!string.IsNullOrWhiteSpace(queryparams["InvName"].ToString())) { sqlString += " and d.INVNAME like @InvName"; parameter.Add(new SqlParameter("@InvName", "%" + queryparams["InvName"].ToString() + "%")); }
                if (!string.IsNullOrWhiteSpace(queryparams["OrderNo"].ToString())) { sqlString += " and g.ProjectCode like @OrderNo"; parameter.Add(new SqlParameter("@OrderNo", "%" + queryparams["OrderNo"].ToString() + "%")); }
                if (!string.IsNullOrWhiteSpace(queryparams["TransNo"].ToString())) { sqlString += " and f.TransCode like @TransNo"; parameter.Add(new SqlParameter("@TransNo", "%" + queryparams["TransNo"].ToString() + "%")); }
                if (!string.IsNullOrWhiteSpace(queryparams["TransLine"].ToString())) { sqlString += " and f.TransSequence like @TransLine"; parameter.Add(new SqlParameter("@TransLine", "%" + queryparams["TransLine"].ToString() + "%")); }
                if (!string.IsNullOrWhiteSpace(queryparams["VenCode"].ToString())) { sqlString += " and e.VenCode like @VenCode"; parameter.Add(new SqlParameter("@VenCode", "%" + queryparams["VenCode"].ToString() + "%")); }
                if (!string.IsNullOrWhiteSpace(queryparams["LotNo"].ToString())) { sqlString += " and a.LotNo like @LotNo"; parameter.Add(new SqlParameter("@LotNo", "%" + queryparams["LotNo"].ToString() + "%")); }
            }

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            // Appended without quotes and compared with '=', so the trimmed Location must be a
            // single work-point value valid in SQL as written.
            sqlString += " and a.WorkPoint=" + WorkPoint;

            return this.Repository().FindTablePageBySql(sqlString.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// 获取供应商
        /// </summary>
        /// <returns></returns>
        public DataTable GetVendor()
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            // The first row is a blank vendor, so a picker built from this table starts with an
            // empty choice.
            string sql = @"
select '' as F_VenCode, '' as cVenName
union all
SELECT DISTINCT a.F_VenCode,isnull(b.VenName,'') as cVenName  FROM dbo.Sys_SRM_User a 
LEFT JOIN dbo.LANTAVIAVendor b ON a.F_VenCode=b.VenCode
WHERE a.F_VenCode IS NOT NULL AND a.F_VenCode <>'' ";
            string roleEnCode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            // For non-admin roles the work-point condition is appended to the second SELECT's
            // WHERE, so the blank first row is always kept.
            if (roleEnCode != "admin")
            {
                sql += " and b.WorkPoint=" + WorkPoint;
            }
            DataTable dt = SqlHelper.GetDataTableBySql(sql);
            return dt;
        }

        /// <summary>
        /// 获取箱号
        /// </summary>
        /// <returns></returns>
        public string GetCartonNo()
        {
            string resCarton = string.Empty;
            string VenCode = OperatorProvider.Provider.GetCurrent().VenCode;
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');

            // A carton is only generated when the signed-in user carries a vendor code; otherwise
            // an empty string is returned and nothing is inserted.
            if (!string.IsNullOrEmpty(VenCode))
            {
                var pre = DateTime.Now.ToString("yyMMdd");
                // Prefix is "C", the vendor code, then yyMMdd, with 3 passed as numLen; e.g.
                // vendor V01 gives a prefix starting with "CV01".
                var ls_docpre = "C" + VenCode + pre;
                resCarton = GetSerialCode(WorkPoint, "LANTAVIACarton", "CartonNo", ls_docpre, 3);
            }

            if (!string.IsNullOrEmpty(resCarton))  //如果已创建箱号(没有获取到供应商代码则不创建)
            {
                string sqlString = string.Empty;
                string createUserCode = OperatorProvider.Provider.GetCurrent().UserCode;
                string createUserName = OperatorProvider.Provider.GetCurrent().UserName;
                // Each new container gets fresh NEWID() values for ID and ContainerID, the vendor
                // in EATTRIBUTE8 and 'SRM' in EATTRIBUTE3, which is what makes it appear in
                // GetGridJson.
                sqlString = @"INSERT INTO dbo.LANTAVIAContainer
                            ( ID  ,ContainerCode  ,ContainerID,ContainerName,InventoryMixed,ProjectMixed,BatchMixed,Multiplex,
                              MUSER ,MUSERName ,MTIME,WorkPoint,EATTRIBUTE8,EATTRIBUTE3)
                    VALUES  ( NEWID(),'" + resCarton + @"',NEWID(),'','','','','','" + createUserCode + @"','" + createUserName + @"',GETDATE()," +
                                WorkPoint + @",'" + VenCode + @"','SRM')";

                try
                {
                    SqlHelper.ExecuteNonQuery(sqlString);
                }
                catch (Exception ex)
                {
                    // Only the message of the original exception is carried into the new one.
                    throw new Exception(ex.Message);
                }
            }

            return resCarton;
        }

        /// <summary>
        /// Generates and inserts a carton like GetCartonNo but for a vendor and work point given by
        /// the caller; it does not check VenCode for emptiness, and binds WorkPoint and VenCode as
        /// parameters.
        /// </summary>
        public string GetCartonNoByPerson(string VenCode, string WorkPoint)
        {
            string resCarton = string.Empty;
            var pre = DateTime.Now.ToString("yyMMdd");
            var ls_docpre = "C" + VenCode + pre;
            resCarton = GetSerialCode(WorkPoint, "LANTAVIACarton", "CartonNo", ls_docpre, 3);

            if (!string.IsNullOrEmpty(resCarton))  //如果已创建箱号(没有获取到供应商代码则不创建)
            {
                string sqlString = string.Empty;
                string createUserCode = OperatorProvider.Provider.GetCurrent().UserCode;
                string createUserName = OperatorProvider.Provider.GetCurrent().UserName;
                sqlString = @"INSERT INTO dbo.LANTAVIAContainer
                            ( ID  ,ContainerCode  ,ContainerID,ContainerName,InventoryMixed,ProjectMixed,BatchMixed,Multiplex,
                              MUSER ,MUSERName ,MTIME,WorkPoint,EATTRIBUTE8,EATTRIBUTE3)
                    VALUES  ( NEWID(),'" + resCarton + @"',NEWID(),'','','','','','" + createUserCode + @"','" + createUserName + @"',GETDATE(),@WorkPoint,@VenCode,'SRM')";

                try
                {
                    SqlHelper.ExecuteNonQuery(sqlString, new SqlParameter[]
                    {
                        new SqlParameter("@WorkPoint", WorkPoint ?? string.Empty),
                        new SqlParameter("@VenCode", VenCode ?? string.Empty)
                    });
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }

            return resCarton;
        }

        /// <summary>
        /// Packs lots into a carton: finds the ContainerID for the carton code, then inserts one
        /// LANTAVIAContainerLot row per LANTAVIAInventoryLot whose ID is in the comma list JsonData
        /// and whose work point matches. The carton code must exist, since Rows[0] is read without
        /// a count check; the lookup is not limited by work point. Returns an empty string, or
        /// throws with the database message.
        /// </summary>
        public string CheckCartonNo(string JsonData, string CartonNo, string WorkPoint)
        {
            string UserCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string UserName = OperatorProvider.Provider.GetCurrent().UserName;
            string ret = "";

            string sqlstr = "";
            sqlstr = "SELECT ContainerID FROM LANTAVIAContainer WHERE ContainerCode=@CartonNo ";
            DataTable dt = SqlHelper.GetDataTableBySql(sqlstr, new SqlParameter[] { new SqlParameter("@CartonNo", CartonNo ?? string.Empty) });
            string ContainerID = dt.Rows[0]["ContainerID"].ToString();

            // WorkPoint passes through ToSqlInList, so "A01" becomes 'A01' both in the inserted
            // column and in the filter.
            sqlstr = @"INSERT INTO dbo.LANTAVIAContainerLot
                                ( ID ,ContainerID ,LotNo ,
                                  MUSER ,MUSERName ,MTIME ,WorkPoint )
                        SELECT NEWID(), '" + ContainerID + @"',a.LotNO,
                        '" + UserCode + @"','" + UserName + @"',getdate()," + ToSqlInList(WorkPoint) + @"
                        FROM dbo.LANTAVIAInventoryLot a
						left join LANTAVIAInventoryLotDetail b on a.LOTNO=b.LotNO
                        WHERE ID IN(" + ToSqlInList(JsonData) + ") and a.WorkPoint=" + ToSqlInList(WorkPoint) + "";

            try
            {
                SqlHelper.ExecuteNonQuery(sqlstr);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Removes container-lot links by their own IDs; unlike the other writes, a database error
        /// is caught and its message returned, with an empty string meaning success.
        /// </summary>
        public string DeleteInfo(string keyValue, string WorkPoint)
        {
            string res = "";
            string sqlstr = string.Format(@"DELETE FROM dbo.LANTAVIAContainerLot WHERE ID in ({0})  and WorkPoint in ('{1}') ", ToSqlInList(keyValue), EscapeSql(WorkPoint.TrimEnd(',')));
            try
            {
                SqlHelper.ExecuteNonQuery(sqlstr);
            }
            catch (Exception ex)
            {
                res = ex.Message;
            }

            return res;
        }


        /// <summary>
        /// Returns "0" when any lot in the named carton already appears in ICSASNDETAIL and "1"
        /// when none does, including when the carton has no lots or does not exist.
        /// </summary>
        public string CheckIsAll(string CartonNo)
        {
            string sqlString = @"SELECT a.ContainerCode,b.ID
                           FROM dbo.LANTAVIAContainer a
						    LEFT JOIN LANTAVIAContainerLot b ON a.ContainerID=b.ContainerID AND a.WorkPoint=b.WorkPoint
                           LEFT JOIN dbo.ICSASNDETAIL c ON c.LotNo=b.LOTNO AND a.WorkPoint=c.WorkPoint
                           WHERE a.ContainerCode=@CartonNo  AND c.ID IS not NULL";

            DataTable dt = SqlHelper.GetDataTableBySql(sqlString, new SqlParameter[] { new SqlParameter("@CartonNo", CartonNo ?? string.Empty) });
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
        /// Doubles single quotes so a value can sit inside a T-SQL string literal: O'Neil becomes
        /// O''Neil; null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma list into quoted T-SQL list items: entries are trimmed, stripped of
        /// surrounding ' or ", escaped and requoted, and empty entries dropped; e.g. " a,'b',,c"
        /// gives 'a','b','c'.
        /// </summary>
        private static string ToSqlInList(string value)
        {
            return string.Join(",", (value ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => "'" + EscapeSql(s.Trim().Trim('\'', '"')) + "'"));
        }
    }
}
