/*
 * Builds and runs SQL Server statements for shipping notices: headers in ICSASN and ICSOASN, their
 * detail rows, containers, item lots and uploaded shipping-report files. Each method assembles SQL
 * text with bound parameters and runs it in one of two ways. Paged grids go through
 * this.Repository(), while plain reads and batched writes go through SqlHelper. BuildInList
 * expands comma-separated codes into numbered parameters. Most methods read the signed-in operator
 * from OperatorProvider.Provider.GetCurrent() for work-point scope, role, vendor code and user
 * stamps. New codes come from the Addins_GetSerialCode procedure via GetSerialCode, and detail
 * inserts take the header code as an argument, so callers must create or obtain that code first.
 */
using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using AlviZo.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Data.Common;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace AlviZo.Application.ALLARIX
{
    /// <summary>
    /// Inherits RepositoryFactory&lt;LANTAVIAVendor&gt; to reach this.Repository(), whose
    /// FindTablePageBySql pages the raw SQL built here using the Pagination passed by ref; the
    /// class declares no fields, so each call depends only on its arguments, the current operator
    /// and the database.
    /// </summary>
    public class ASNManageWWApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// Returns one page of outsourced notice headers from ICSOASN for a list grid. Optional
        /// keys in queryJson filter the rows first; the operator's work points, vendor code and
        /// organisation then scope them, in that order.
        /// </summary>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {
            string location = "";
            DataTable dtData = new DataTable();
            JObject queryParam = queryJson.ToJObject();
            string col = string.Empty;
            List<DbParameter> dbParameter = new List<DbParameter>();
            StringBuilder strSql = new StringBuilder();
            // DISTINCT is needed because the join to detail rows g repeats a header once per line;
            // the quantity comes instead from subquery d, which sums per OASNCode and WorkPoint
            // before joining, so that repetition cannot inflate it. STATUS is derived: a matching
            // delivery notice forces '3', otherwise the stored Status shows. Example: a header
            // stored as '1' with a notice row reads '3', without one it reads '1'. Two notices
            // with different MTIME values still give two rows, since DMTIME differs.
            strSql.Append(@"SELECT distinct a.ID, a.OASNCode as ASNCode ,a.VenCode,b.VenName AS VENDORNAME,w.WorkPointName,w.WorkPointCode,a.MUSERName,
                            a.MTIME,CONVERT(NVARCHAR(50),a.PlanArriveDate,23) as EXPARRIVALDATE,
                            CASE WHEN c.ODNCode IS NULL THEN a.Status ELSE '3' END AS STATUS
                            ,a.EATTRIBUTE1,
                            CASE WHEN c.ODNCode IS NULL THEN a.Status ELSE '3' END AS STATUSHidden
                            ,a.EATTRIBUTE2,a.EATTRIBUTE10,ISNULL(d.Quantity,0) AS Quantity,convert(nvarchar(20),c.MTIME,120) DMTIME
                            FROM dbo.ICSOASN a
						    LEFT JOIN (SELECT ISNULL(SUM(Quantity),0) AS Quantity,OASNCode,WorkPoint FROM  ICSOASNDetailDocuments
						    GROUP BY OASNCode,WorkPoint) d on a.OASNCode=d.OASNCode and a.WorkPoint=d.WorkPoint
                            LEFT JOIN dbo.LANTAVIAVendor b ON a.VenCode=b.VenCode and a.WOrkPoint=b.WorkPoint
                            LEFT JOIN ICSODeliveryNotice c ON a.OASNCode = c.OASNCode and a.WorkPoint=c.WorkPoint
                            LEFT JOIN Sys_WorkPoint w on a.WorkPoint=w.WorkPointCode 
                            LEFT JOIN ICSOASNDetailDocuments g ON a.OASNCode=g.OASNCode and a.WorkPoint=g.WorkPoint
                             WHERE 1=1");
            // Filters are added only when queryJson has text; each appends an AND clause and its
            // bound parameter, and the leading WHERE 1=1 lets every clause start with AND
            // whichever ones are present.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["STNO"].ToString()))
                {
                    // The LIKE with '%' on both sides makes this a substring match, so STNO 'A12'
                    // finds any code containing A12; the value itself stays a bound parameter and
                    // only the wildcards are written into the SQL.
                    strSql.Append(" and a.OASNCode like '%'+@STNO+'%' ");
                    dbParameter.Add(new SqlParameter("@STNO", queryParam["STNO"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    strSql.Append(" and a.VenCode like '%'+@VenCode+'%' ");
                    dbParameter.Add(new SqlParameter("@VenCode", queryParam["VenCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    strSql.Append(" and b.VenName like '%'+@VenName+'%' ");
                    dbParameter.Add(new SqlParameter("@VenName", queryParam["VenName"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["TimeFrom"].ToString()))
                {
                    // The time bounds are bound as strings and SQL Server converts them when
                    // comparing with MTIME; a bare date converts to midnight at the start of that
                    // day, which is the exact cut-off for both the lower and the upper bound.
                    strSql.Append(" and a.MTIME >= @TimeFrom ");
                    dbParameter.Add(new SqlParameter("@TimeFrom", queryParam["TimeFrom"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["TimeTo"].ToString()))
                {
                    strSql.Append(" and a.MTIME <= @TimeTo ");
                    dbParameter.Add(new SqlParameter("@TimeTo", queryParam["TimeTo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    // InvCode and PoCode test the detail join g, so a header qualifies when any
                    // one of its lines matches, and DISTINCT keeps it to a single row.
                    strSql.Append(" and g.InvCode like '%'+@InvCode+'%' ");
                    dbParameter.Add(new SqlParameter("@InvCode", queryParam["InvCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["PoCode"].ToString()))
                {
                    strSql.Append(" and g.SourceCode like '%'+@PoCode+'%' ");
                    dbParameter.Add(new SqlParameter("@PoCode", queryParam["PoCode"].ToString()));
                }
                // Only the values '0' to '4' add a condition on the derived status; any other
                // non-blank ReleaseState leaves the list unfiltered. Example: '3' returns headers
                // that have a delivery notice as well as headers stored with Status '3'.
                if (!string.IsNullOrWhiteSpace(queryParam["ReleaseState"].ToString()))
                {
                    string releaseState = queryParam["ReleaseState"].ToString();
                    if (releaseState == "0") strSql.Append(" AND CASE WHEN c.ODNCode IS NULL THEN a.Status ELSE '3' END = '0'");
                    else if (releaseState == "1") strSql.Append(" and CASE WHEN c.ODNCode IS NULL THEN a.Status ELSE '3' END = '1'");
                    else if (releaseState == "2") strSql.Append(" and CASE WHEN c.ODNCode IS NULL THEN a.Status ELSE '3' END = '2'");
                    else if (releaseState == "3") { strSql.Append(" and CASE WHEN c.ODNCode IS NULL THEN a.Status ELSE '3' END='3'"); }
                    else if (releaseState == "4") strSql.Append(" and CASE WHEN c.ODNCode IS NULL THEN a.Status ELSE '3' END = '4'");
                  
                }
            }
            // Non-admin operators see only their work points: Location is trimmed of its trailing
            // comma and pasted into the IN list as raw text, so it must already be in SQL list
            // form, for example quoted codes separated by commas.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                strSql.Append(" and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")");
            }

            // Any role code containing 'Vendor' is also tied to the operator's own vendor code; a
            // null VenCode binds as an empty string, which matches only headers stored with an
            // empty VenCode.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                strSql.Append(" and a.VenCode=@CurrentVenCode");
                dbParameter.Add(new SqlParameter("@CurrentVenCode", OperatorProvider.Provider.GetCurrent().VenCode ?? ""));
            }
            // Organize_F_ParentId returns a value for the user code; when that value is non-blank
            // and not '0', the same SQL, passed twice, goes with it to
            // FindTablePageBySql_OtherTemp. The role test here is an exact match on 'Vendor',
            // unlike the Contains test above, so only that exact role code is kept on the
            // repository pager.
            location = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            if (!string.IsNullOrWhiteSpace(location) && location != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
               return SqlHelper.FindTablePageBySql_OtherTemp(strSql.ToString(), strSql.ToString(), location, dbParameter.ToArray(), ref jqgridparam);
            }
            else
            {
               return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
            }
        }
        /// <summary>
        /// Returns a page of ICSASN headers whose stored Status is '1' or '2', with line count,
        /// summed quantity and a stocked flag, filtered by queryJson and then scoped to the
        /// operator like GetGridJson.
        /// </summary>
        public DataTable GetGridJsonAdmin(string queryJson, ref Pagination jqgridparam)
        {
            string location = "";
            DataTable dtData = new DataTable();
            JObject queryParam = queryJson.ToJObject();
            List<DbParameter> dbParameter = new List<DbParameter>();
            StringBuilder strSql = new StringBuilder();
            // Subquery d pre-aggregates ICSASNDetail per code and work point into Quantity and
            // CountNum (number of detail rows), which the later join e cannot multiply. e leads on
            // to lots, purchase-order lines and inventory so item filters can work. p sets ISRK to
            // the yes label when a lot has a warehouse lot log row. Because DISTINCT compares
            // whole rows, a header whose lots are only partly logged appears once with each label.
            strSql.Append(@"SELECT  distinct a.ID, a.ASNCode,a.venCode,b.VenName ,CONVERT(NVARCHAR(50),a.Mtime,23)                as CREATETIME,w.WorkPointName,w.WorkPointCode,ISNULL(d.Quantity,0) AS Quantity,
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
                           WHERE 1=1 and a.status in ( '1','2')");
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["STNO"].ToString()))
                {
                    strSql.Append(" and a.ASNCode like '%'+@STNO+'%' ");
                    dbParameter.Add(new SqlParameter("@STNO", queryParam["STNO"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    strSql.Append(" and a.venCode like '%'+@VenCode+'%' ");
                    dbParameter.Add(new SqlParameter("@VenCode", queryParam["VenCode"].ToString()));
                }
            }
            if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
            {
                strSql.Append(" and b.VenName like '%'+@VenName+'%' ");
                dbParameter.Add(new SqlParameter("@VenName", queryParam["VenName"].ToString()));
            }
            // Item filters go through the chain e, m, n, o (detail lot, lot detail, purchase-order
            // line, inventory), so a header matches when any of its lots traces to a matching
            // item; lots without a purchase-order link never satisfy these filters.
            if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
            {
                strSql.Append(" and o.InvName like '%'+@InvName+'%' ");
                dbParameter.Add(new SqlParameter("@InvName", queryParam["InvName"].ToString()));
            }
            if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
            {
                strSql.Append(" and o.InvCode like '%'+@InvCode+'%' ");
                dbParameter.Add(new SqlParameter("@InvCode", queryParam["InvCode"].ToString()));
            }
            if (!string.IsNullOrWhiteSpace(queryParam["TimeFrom"].ToString()))
            {
                strSql.Append(" and a.Mtime >= @TimeFrom ");
                dbParameter.Add(new SqlParameter("@TimeFrom", queryParam["TimeFrom"].ToString()));
            }
            if (!string.IsNullOrWhiteSpace(queryParam["TimeTo"].ToString()))
            {
                strSql.Append(" and a.Mtime <= @TimeTo ");
                dbParameter.Add(new SqlParameter("@TimeTo", queryParam["TimeTo"].ToString()));
            }
            // Only '1', '2' and '3' are handled. Since the base WHERE keeps stored Status '1' or
            // '2', ReleaseState '3' returns only headers that have a delivery notice, while '1' or
            // '2' return those with that stored status and no notice.
            if (!string.IsNullOrWhiteSpace(queryParam["ReleaseState"].ToString()))
            {
                string releaseState = queryParam["ReleaseState"].ToString();
                if (releaseState == "1") strSql.Append(" and CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END = '1'");
                else if (releaseState == "2") strSql.Append(" and CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END = '2'");
                else if(releaseState=="3") strSql.Append(" and CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END= '3'");
            }
            // Work-point, vendor and organisation scoping below mirror GetGridJson, with the
            // vendor filter on a.venCode.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                strSql.Append(" and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")");
            }

            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                strSql.Append(" and a.venCode=@CurrentVenCode");
                dbParameter.Add(new SqlParameter("@CurrentVenCode", OperatorProvider.Provider.GetCurrent().VenCode ?? ""));
            }
            location = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            if (!string.IsNullOrWhiteSpace(location) && location != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
                return SqlHelper.FindTablePageBySql_OtherTemp(strSql.ToString(), strSql.ToString(), location, dbParameter.ToArray(), ref jqgridparam);
            }
            else
            {
                return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
            }
        }
        /// <summary>
        /// Lists the detail lines of one outsourced notice, chosen by code and work point, with
        /// inventory names and extension fields reached through the outsourcing-order line each
        /// detail points at.
        /// </summary>
        public DataTable GetSubGridJson(string STNO, ref Pagination jqgridparam, string WorkPoint)
        {
            DataTable dtData = new DataTable();
            List<DbParameter> dbParameter = new List<DbParameter>();
            string EATTRIBUTE = SqlHelper.GetEATTRIBUTE("LANTAVIAPurchaseOrder", "e").TrimEnd(',');
            // The outsourcing order c is an INNER JOIN on source code and sequence, so a detail
            // whose source line does not exist is left out, while a missing inventory or extension
            // row only blanks those columns.
            string strSql = @"	select a.SourceCode,a.SourceSequence,a.InvCode,b.InvName,b.InvStd,a.Quantity,a.Amount,a.DNQuantity,a.DNAmount,a.RTQuantity,a.RTAmount,a.MUSER,a.MUSERName,a.MTIME ,
							 f.Colspan,f.ProjectCode,f.BatchCode,f.Version,f.Brand,f.cFree1	,f.cFree2,f.cFree3,f.cFree4,f.cFree5,f.cFree6,f.cFree7,f.cFree8,f.cFree9,f.cFree10, 
							 a.EATTRIBUTE1,a.EATTRIBUTE2,a.EATTRIBUTE3,a.EATTRIBUTE4,a.EATTRIBUTE5,a.EATTRIBUTE6,a.EATTRIBUTE7,a.EATTRIBUTE8,a.EATTRIBUTE9,a.EATTRIBUTE10
							from dbo.ICSOASNDetailDocuments a
							left join dbo.LANTAVIAInventory b on a.InvCode=b.InvCode and a.WorkPoint=b.WorkPoint
							inner join dbo.LANTAVIAOutsourcingOrder c on a.SourceCode=c.OOCode and a.SourceSequence=c.Sequence
							left join dbo.LANTAVIAExtension f on c.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint
							where a.OASNCode=@STNO and a.WorkPoint=@WorkPoint";
            // Null arguments bind as empty strings, so an absent code yields an empty page.
            dbParameter.Add(new SqlParameter("@STNO", STNO ?? ""));
            dbParameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));

            return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
    	}
        /// <summary>
        /// Returns the outsourcing-order lines already placed on a given outsourced notice, each
        /// with the quantity and amount recorded on that notice; the notice code and work point
        /// come from queryJson.
        /// </summary>
        public DataTable GetSubGridJson_Add(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dtData = new DataTable();
            JObject queryParam = queryJson.ToJObject();
            List<DbParameter> dbParameter = new List<DbParameter>();

            // Although c is a LEFT JOIN, the WHERE test on c.OASNCode discards unmatched rows, so
            // only order lines present on the notice come back, and an order line listed twice on
            // the notice appears twice.
            string strSql = @"
  select a.ID,a.OOCode as Code ,a.Sequence,a.InvCode,b.InvName,b.InvStd,c.Quantity,c.Amount ,
 f.Colspan,f.ProjectCode,f.BatchCode,f.Version,f.Brand,f.cFree1	,f.cFree2,f.cFree3,f.cFree4,f.cFree5,f.cFree6,f.cFree7,f.cFree8,f.cFree9,f.cFree10, 
 a.EATTRIBUTE1,a.EATTRIBUTE2,a.EATTRIBUTE3,a.EATTRIBUTE4,a.EATTRIBUTE5,a.EATTRIBUTE6,a.EATTRIBUTE7,a.EATTRIBUTE8,a.EATTRIBUTE9,a.EATTRIBUTE10
 from dbo.LANTAVIAOutsourcingOrder a
 left join dbo.LANTAVIAInventory b on a.InvCode=b.InvCode and a.WorkPoint=b.WorkPoint
 left join dbo.LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint
 left join ICSOASNDetailDocuments c on a.OOCode=c.SourceCode and a.Sequence=c.SourceSequence and a.WorkPoint=c.WorkPoint
 where  c.OASNCode=@STNO";
            // Both keys are read unconditionally, so queryJson must carry STNO and WorkPoint.
            dbParameter.Add(new SqlParameter("@STNO", queryParam["STNO"].ToString()));

            strSql += " and a.WorkPoint=@WorkPoint";
            dbParameter.Add(new SqlParameter("@WorkPoint", queryParam["WorkPoint"].ToString()));
            return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Returns the lots already linked to a carton and, when queryJson is not empty, appends
        /// further lots by ID; queryJson here is a plain comma-separated list of ICSITEMLot IDs,
        /// not JSON.
        /// </summary>
        public DataTable GetSubGridJson(string CartonNo, string queryJson, ref Pagination jqgridparam)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            DataTable dtData = new DataTable();
            List<DbParameter> dbParameter = new List<DbParameter>();
            List<SqlParameter> idParameters = new List<SqlParameter>();
            string strSql = @"SELECT a.ID,c.ItemCODE,d.INVNAME,c.VenderLotNO,c.LOTQTY,c.TYPE
 FROM dbo.ICSITEMLot2Carton a 
 LEFT JOIN dbo.LANTAVIACarton b ON a.CartonNO=b.CartonNO AND a.WorkPoint=b.WorkPoint
 LEFT JOIN dbo.ICSITEMLot c ON a.LotNo_ID=c.ID AND a.WorkPoint=c.WorkPoint
 LEFT JOIN dbo.ICSINVENTORY d ON c.ItemCODE=d.INVCODE AND a.WorkPoint=d.WorkPoint
                            WHERE a.CartonNO=@CartonNo and a.WorkPoint='" + WorkPoint + "'";
            dbParameter.Add(new SqlParameter("@CartonNo", CartonNo ?? ""));

            if (!string.IsNullOrEmpty(queryJson))
            {
                // UNION ALL keeps duplicates, so a lot that is both in the carton and in the ID
                // list is listed twice. Example: queryJson 'x,y,' is trimmed to 'x,y' and becomes
                // @LotID0,@LotID1, names distinct from @CartonNo, so both sets share one parameter
                // array.
                strSql += @"UNION ALL
                        SELECT a.ID,a.ItemCODE,b.INVNAME,a.VenderLotNO,a.LOTQTY,a.TYPE FROM 
dbo.ICSITEMLot a 
LEFT JOIN dbo.ICSINVENTORY b ON a.ItemCODE=b.INVCODE AND a.WorkPoint=b.WorkPoint
                        WHERE a.ID IN (" + BuildInList(queryJson.TrimEnd(','), "@LotID", idParameters) + ") and a.WorkPoint='" + WorkPoint + "'";
                dbParameter.AddRange(idParameters);
            }
            return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Returns one purchase-order line from ICSPO_PoMain with how much of it has already been
        /// labelled into ICSITEMLot and how much of that has a warehouse lot record.
        /// </summary>
        public DataTable GetSubGridJsonByCreate(string POCode, string PORow)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            DataTable dtData = new DataTable();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // Subquery c sums LOTQTY per PO code, row and work point as CreatedQty, while InQty
            // adds only lots with a LANTAVIAWareHouseLotInfo row. Example: lots of 10, 10 and 5
            // where the first two are in the warehouse give CreatedQty 25 and InQty 20; a line
            // with no lots shows 0 for both through ISNULL.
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
                            and a.POCode=@POCode and a.PORow=@PORow and a.WorkPoint='" + WorkPoint + "'";
            return SqlHelper.GetDataTableBySql(strSql.ToString(),
                new SqlParameter("@POCode", POCode ?? ""),
                new SqlParameter("@PORow", PORow ?? ""));
        }
        /// <summary>
        /// Asks Addins_GetSerialCode for the next number under a prefix of the vendor code followed
        /// by the server's current date as eight digits (year, month, day), passing 2 as the length
        /// argument, and returns the procedure's first result set as a DataTable.
        /// </summary>
        public DataTable GetVendorLotNo(string VenCode, string WorkPoint)
        {
            DataTable dtData = new DataTable();
            List<DbParameter> dbParameter = new List<DbParameter>();
            string Pre = DateTime.Now.ToString("yyyyMMdd");
            string strSql = @"EXEC Addins_GetSerialCode @WorkPoint,'ICSITEMLotNo','VendorLotNo',@Pre,2";
            return SqlHelper.GetDataTableBySql(strSql.ToString(),
                new SqlParameter("@WorkPoint", WorkPoint ?? ""),
                new SqlParameter("@Pre", VenCode + Pre));
        }



        /// <summary>
        /// Creates createPageCount lot rows in ICSITEMLot for one purchase-order line, each
        /// carrying minPackQty except that the last may take the remainder, and returns the
        /// affected-row figure from running all inserts as one batch.
        /// </summary>
        public int CreateItemLotNo(string POCode, string PORow, string keyValue)
        {
            JObject jsonData = keyValue.ToJObject();
            // keyValue is a JSON object; createPageCount, minPackQty, thisCreateQty and VendorLot
            // are read without checks, so a missing key or non-numeric value throws before
            // anything is written.
            int createPageCount = Convert.ToInt32(jsonData["createPageCount"].ToString());//页数
            decimal minPackQty = Convert.ToDecimal(jsonData["minPackQty"].ToString());//最小包装
            decimal thisCreateQty = Convert.ToDecimal(jsonData["thisCreateQty"].ToString());//本次生成数量

            decimal SubQty = minPackQty;//最后一行的数量
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            string VenderCode = GetVendorCode(POCode, PORow, WorkPoint);
            // Lot numbers use the prefix vendor code plus the date as yyMMdd; when the PO line is
            // not found GetVendorCode returns an empty string and the prefix is the date alone.
            string Pre = VenderCode + DateTime.Now.ToString("yyMMdd");
            string sqlstr = string.Empty;
            string VendorLotNo = jsonData["VendorLot"].ToString();
            string psotUser = OperatorProvider.Provider.GetCurrent().UserCode;
            string psotUsername = OperatorProvider.Provider.GetCurrent().UserName;

            for (int i = 0; i < createPageCount; i++)
            {
                // Only the last iteration can shrink its quantity, and only when full packs would
                // exceed the requested total. Example: thisCreateQty 25, minPackQty 10,
                // createPageCount 3 gives 30 > 25, so the last lot gets 25 - 10*2 = 5 and the lots
                // are 10, 10, 5. With thisCreateQty of 30 or more every lot stays at 10.
                if (i + 1 == createPageCount)
                {
                    if (minPackQty * createPageCount > thisCreateQty)
                    {
                        SubQty = thisCreateQty - minPackQty * (createPageCount - 1);
                    }
                }
                // GetSerialCode calls its procedure once per lot inside the loop, before the batch
                // runs, so each INSERT embeds its own number, requested with five as the length
                // argument.
                string LotNo = GetSerialCode(WorkPoint, "ICSITEMLot", "LotNO", Pre, 5);
                // Lot number, quantity and work point are formatted into the text while the rest
                // are bound. The INSERT ... SELECT copies item, PO code, row and order number from
                // the PO line, so when no PO line matches, that statement inserts nothing; the
                // product date is the insert time and Exdate is a fixed far-future value.
                sqlstr += string.Format(@"INSERT INTO dbo.ICSITEMLot
                                ( ID ,LotNO ,ItemCODE ,TransNO ,TransLine ,VENDORITEMCODE ,VENDORCODE ,
                                VenderLotNO ,PRODUCTDATE ,LOTQTY ,ACTIVE ,Exdate ,WorkPoint ,
                                MUSER ,MUSERName ,MTIME ,TYPE,ORDERNO)
                                SELECT NEWID(),'{0}',InvCode,POCode,PORow,'',NULL,
                        		@VendorLot,GETDATE(),'{1}','Y','2999-12-31 00:00:00.000','{2}',
                        		@MUser,@MUserName,GETDATE(),'采购原料',ORDERNO
                        FROM dbo.ICSPO_PoMain WHERE POCode=@POCode AND PORow=@PORow AND WorkPoint='{2}'", LotNo, SubQty, WorkPoint);
                sqlstr += @"
";
            }

            // The whole batch goes through one ExecuteNonQuery with shared parameters, so every
            // lot gets the same VendorLot and user stamps; with createPageCount 0 the loop never
            // runs and an empty batch is passed.
            int count = SqlHelper.ExecuteNonQuery(sqlstr,
                new SqlParameter("@VendorLot", VendorLotNo),
                new SqlParameter("@MUser", psotUser ?? ""),
                new SqlParameter("@MUserName", psotUsername ?? ""),
                new SqlParameter("@POCode", POCode ?? ""),
                new SqlParameter("@PORow", PORow ?? ""));
            return count;
        }

        /// <summary>
        /// 生成流水号
        /// </summary>
        /// <param name="WorkPointCode"></param>
        /// <param name="tbName"></param>
        /// <param name="colName"></param>
        /// <param name="Pre"></param>
        /// <param name="numLen"></param>
        /// <returns></returns>
        public  string GetSerialCode(string workPointCode, string tbName, string colName, string Pre, int numLen)
        {
            string sqlStr = @"EXEC Addins_GetSerialCode @WorkPointCode,@TbName,@ColName,@Pre,@NumLen";
            DataTable dt = SqlHelper.GetDataTableBySql(sqlStr,
                new SqlParameter("@WorkPointCode", (workPointCode ?? "").Trim().Trim('\'')),
                new SqlParameter("@TbName", tbName ?? ""),
                new SqlParameter("@ColName", colName ?? ""),
                new SqlParameter("@Pre", Pre ?? ""),
                new SqlParameter("@NumLen", numLen));

            return dt.Rows[0][0].ToString();
        }

        private static string BuildInList(string values, string prefix, List<SqlParameter> parameters)
        {
            List<string> names = new List<string>();
            foreach (string item in (values ?? string.Empty).Split(','))
            {
                // Blank items are skipped without using an index, so trailing commas are harmless;
                // a null, empty or all-blank input returns an empty string, and the caller's IN ()
                // then fails to parse.
                if (string.IsNullOrWhiteSpace(item))
                {
                    continue;
                }
                // Names restart at 0 on every call, so two calls feeding one parameter list need
                // different prefixes, as DeleteSTNO and UpDateBySTNO do with @ASNCode and
                // @WorkPoint.
                string name = prefix + names.Count;
                parameters.Add(new SqlParameter(name, item.Trim().Trim('\'')));
                names.Add(name);
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// Looks up the vendor on one purchase-order line and returns the first row's VenCode, or
        /// an empty string when no row matches; CreateItemLotNo uses the result as its lot-number
        /// prefix.
        /// </summary>
        public string GetVendorCode(string POCode, string PORow, string WorkPoint)
        {
            string sqlStr = @"SELECT VenCode FROM dbo.ICSPO_PoMain
                            WHERE POCode=@POCode AND PORow=@PORow AND WorkPoint=@WorkPoint";
            DataTable dt = SqlHelper.GetDataTableBySql(sqlStr,
                new SqlParameter("@POCode", POCode ?? ""),
                new SqlParameter("@PORow", PORow ?? ""),
                new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            string VenCode = string.Empty;
            if (dt != null && dt.Rows.Count > 0)
            {
                VenCode = dt.Rows[0][0].ToString();
            }
            return VenCode;
        }


        /// <summary>
        /// 删除送货单明细
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public string DeleteInfo(string keyValue, string WorkPoint)
        {
            string result = "";
            List<SqlParameter> parameters = new List<SqlParameter>();
            string idList = BuildInList(keyValue.TrimEnd(','), "@ID", parameters);
            parameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            //检查是否所选箱单有相同LOTNO,先删除箱单中的批次
            string sqlCheck = string.Format(@" DELETE FROM dbo.ICSASNDetail
 WHERE ID IN (
  SELECT ID FROM dbo.ICSASNDetail WHERE LotNo IN (
  SELECT LotNo FROM dbo.LANTAVIAContainerLot WHERE ContainerID IN (
SELECT a.ContainerID 
FROM dbo.LANTAVIAContainerLot a 
LEFT JOIN dbo.ICSASNDetail b ON a.LotNO=b.LotNo AND a.WorkPoint=b.WorkPoint
WHERE b.ID IN ({0}) AND a.WorkPoint=@WorkPoint)
 ))", idList);
            // The first pass finds every container in this work point that holds a lot of a
            // selected detail row. It then deletes every detail row whose lot sits in any of those
            // containers, so lots packed together leave the notice together. Example: selecting
            // one lot of container K also removes the other lots of K from ICSASNDetail.
            SqlHelper.ExecuteNonQuery(sqlCheck, parameters.ToArray());

            // The second pass deletes the selected rows themselves, covering rows whose lot is in
            // no container; rows already removed by the first pass are simply not found.
            sqlCheck = string.Format(@" DELETE
 FROM dbo.ICSASNDetail
 WHERE ID IN ({0}) and WorkPoint =@WorkPoint ", idList);
            try
            {
                 // Fresh copies are built from name and value because SqlClient rejects a
                 // SqlParameter that is still attached to another command's collection, which the
                 // first delete's parameters may be.
                 SqlHelper.ExecuteNonQuery(sqlCheck, parameters.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray());
            }
            catch(Exception e)
            {
                result = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Sets EATTRIBUTE1 and the modification time on a single ICSASN header. keyValue arrives
        /// wrapped, for example "['DN1']". The outer characters are cut off and the text is split
        /// on commas. Only the first element, stripped of commas, spaces and quotes, becomes
        /// ASNCode.
        /// </summary>
        public string UpdateSTNO(string keyValue, string WorkPoint, string EATTRIBUTE1)
        {
            string result = "";
            // A keyValue shorter than two characters makes Substring throw
            // ArgumentOutOfRangeException. result is never changed, so callers always get an empty
            // string and see failures only as exceptions.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string[] sourceLine = keyValue.Split(',');
            string sqlCheck = string.Empty;

            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@EATTRIBUTE1", EATTRIBUTE1 ?? ""));
            parameters.Add(new SqlParameter("@ASNCode", sourceLine[0].TrimStart(',').TrimEnd(',').Trim().Trim('\'')));
            sqlCheck = "UPDATE ICSASN SET MTIME = getdate(),EATTRIBUTE1=@EATTRIBUTE1 WHERE ASNCode = @ASNCode AND WorkPoint in ({0})";
            // WorkPoint may name several work points; BuildInList expands it after @ASNCode is
            // already in the list, and the @WorkPoint prefix keeps the names apart.
            sqlCheck = string.Format(sqlCheck, BuildInList(WorkPoint, "@WorkPoint", parameters));

            SqlHelper.ExecuteNonQuery(sqlCheck, parameters.ToArray());
            return result;
        }
        /// <summary>
        /// Deletes whole ICSASN notices with their details, but only when none of the codes has a
        /// row in LANTAVIADeliveryNotice; otherwise it returns one message per blocking code and
        /// deletes nothing.
        /// </summary>
        public string DeleteSTNO(string keyValue, string WorkPoint,string EATTRIBUTE1)
        {
            string result = "";
            //删除主单,明细单
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string sqlCheck = string.Empty;
            List<SqlParameter> checkParameters = new List<SqlParameter>();
            // The delivery-notice check matches on code alone, so a notice in any work point
            // blocks deletion. Example: for DN1 and DN2 where only DN2 has a notice, the result
            // names DN2 and neither notice is removed.
            sqlCheck = "SELECT ASNCode FROM dbo.LANTAVIADeliveryNotice WHERE ASNCode IN (" + BuildInList(keyValue.TrimEnd(','), "@ASNCode", checkParameters) + ")";
            DataTable dtResult = SqlHelper.GetDataTableBySql(sqlCheck, checkParameters.ToArray());
            foreach (DataRow dr in dtResult.Rows)
            {
                string stno = dr["ASNCode"].ToString();
                if (!string.IsNullOrEmpty(stno))
                {
                    result = result + "送货单号：" + stno + "已生成到货单，无法删除！";
                }
            }
            if (string.IsNullOrEmpty(result))
            {
                // A new parameter list is built for the delete batch instead of reusing
                // checkParameters; codes and work points get separate prefixes so @ASNCode0 and
                // @WorkPoint0 can coexist, and details are deleted before headers within the
                // batch.
                List<SqlParameter> parameters = new List<SqlParameter>();
                string codeList = BuildInList(keyValue.TrimEnd(','), "@ASNCode", parameters);
                string workPointList = BuildInList(WorkPoint, "@WorkPoint", parameters);
                parameters.Add(new SqlParameter("@EATTRIBUTE1", EATTRIBUTE1 ?? ""));
                sqlCheck = string.Format(@" DELETE FROM dbo.ICSASNDetail WHERE ASNCode IN ({0}) and WorkPoint in ({1})
             DELETE FROM dbo.ICSASN WHERE ASNCode IN ({0}) and WorkPoint in ({1})
             UPDATE ICSASN SET EATTRIBUTE1=@EATTRIBUTE1 WHERE ASNCode IN ({0}) and WorkPoint in ({1})", codeList, workPointList);

                SqlHelper.ExecuteNonQuery(sqlCheck, parameters.ToArray());
            }

            return result;
        }

        /// <summary>
        /// Sets Status on the listed ICSASN headers in the listed work points and returns the
        /// affected-row count. Both arguments arrive wrapped and lose their first and last
        /// characters; for example "[DN1,DN2]" becomes "DN1,DN2". BuildInList then turns each into
        /// its own IN list.
        /// </summary>
        public int UpDateBySTNO(string keyValue, string Status, string WorkPoint)
        {
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string sqlCheck = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();
            string codeList = BuildInList(keyValue.TrimEnd(','), "@ASNCode", parameters);
            string workPointList = BuildInList(WorkPoint.TrimEnd(','), "@WorkPoint", parameters);
            parameters.Add(new SqlParameter("@Status", Status ?? ""));
            sqlCheck = @"UPDATE ICSASN SET Status = @Status WHERE ASNCode IN ({0}) AND WorkPoint in({1})";
            sqlCheck = string.Format(sqlCheck, codeList, workPointList);
            return SqlHelper.ExecuteNonQuery(sqlCheck, parameters.ToArray());
        }

        /// <summary>
        /// Writes a per-notice remark into EATTRIBUTE1. keyValue is a JSON array of objects with
        /// EATTRIBUTE1, objArr (the notice code) and WorkPoint. Each element adds one UPDATE with
        /// parameters suffixed by its index, and all of them run as one CmdExecuteNonQueryLi batch.
        /// Returns an empty string or the exception message.
        /// </summary>
        public string UpDateBySTNODH(string keyValue)
        {
            string result = "";
            string sqlCheck = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();
            int index = 0;
            JArray jsonDatas = (JArray)JsonConvert.DeserializeObject(keyValue);
            foreach (JToken json in jsonDatas)
            {
                JObject json2 = (JObject)json;
                sqlCheck += string.Format(@"
                          UPDATE ICSASN SET EATTRIBUTE1 =  @Remark{0}  WHERE ASNCode =  @ASNCode{0} AND WorkPoint = @WorkPoint{0} ", index);
                // Convert.ToString turns a missing key into an empty string rather than throwing,
                // so an element lacking WorkPoint updates only rows whose WorkPoint is empty.
                parameters.Add(new SqlParameter("@Remark" + index, Convert.ToString(json2["EATTRIBUTE1"])));
                parameters.Add(new SqlParameter("@ASNCode" + index, Convert.ToString(json2["objArr"])));
                parameters.Add(new SqlParameter("@WorkPoint" + index, Convert.ToString(json2["WorkPoint"])));
                index++;
            }
            try
            {
                SqlHelper.CmdExecuteNonQueryLi(sqlCheck, parameters.ToArray());
            }
            catch (Exception e)
            {
                result = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Same statement and input shape as UpDateBySTNO: strips the wrapping characters from both
        /// lists, expands them with BuildInList and returns the number of headers whose Status
        /// changed.
        /// </summary>
        public int UpDateBySTNOAdmin(string keyValue, string Status, string WorkPoint)
        {
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string sqlCheck = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();
            string codeList = BuildInList(keyValue.TrimEnd(','), "@ASNCode", parameters);
            string workPointList = BuildInList(WorkPoint.TrimEnd(','), "@WorkPoint", parameters);
            parameters.Add(new SqlParameter("@Status", Status ?? ""));
            sqlCheck = @"UPDATE ICSASN SET Status = @Status WHERE ASNCode IN ({0}) AND WorkPoint in({1})";
            sqlCheck = string.Format(sqlCheck, codeList, workPointList);
            return SqlHelper.ExecuteNonQuery(sqlCheck, parameters.ToArray());
        }

        /// <summary>
        /// Deletes ICSASNDETAIL and ICSASN rows matched on their STNO column in the operator's work
        /// point, after checking ICSPOArrive; any code found there adds a message, blocks the whole
        /// delete, and the joined messages are returned.
        /// </summary>
        public string ChangeStatusBySTNO(string keyValue)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            //删除主单,明细单
            string result = "";
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string sqlCheck = string.Empty;
            List<SqlParameter> checkParameters = new List<SqlParameter>();
            // The check and the delete each build their own parameter list from the same text, so
            // both produce @STNO0, @STNO1 and so on without clashing.
            sqlCheck = "SELECT STNO FROM dbo.ICSPOArrive WHERE STNO IN (" + BuildInList(keyValue.TrimEnd(','), "@STNO", checkParameters) + ")";
            DataTable dtResult = SqlHelper.GetDataTableBySql(sqlCheck, checkParameters.ToArray());
            foreach (DataRow dr in dtResult.Rows)
            {
                string stno = dr["STNO"].ToString();
                if (!string.IsNullOrEmpty(stno))
                {
                    result = result + "送货单号：" + stno + "已生成到货单，无法删除！";
                }
            }
            if (string.IsNullOrEmpty(result))
            {
                List<SqlParameter> deleteParameters = new List<SqlParameter>();
                // The work point from Location is placed between quotes in the text while the
                // codes stay parameters; details are removed before headers in the same batch.
                sqlCheck = string.Format(@"DELETE FROM dbo.ICSASNDETAIL WHERE STNO IN ({0}) and WorkPoint ='{1}'
            DELETE FROM dbo.ICSASN WHERE STNO IN ({0}) and WorkPoint ='{1}'", BuildInList(keyValue.TrimEnd(','), "@STNO", deleteParameters), WorkPoint);

                SqlHelper.ExecuteNonQuery(sqlCheck, deleteParameters.ToArray());
            }

            return result;
        }

        /// <summary>
        /// Deletes cartons and their lot links from LANTAVIACarton and ICSITEMLot2Carton, but only
        /// when no ICSASNDETAIL row in the work point holds a lot from any of them; otherwise it
        /// returns a fixed message and deletes nothing.
        /// </summary>
        public string DeleteCartonNo(string keyValue)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string result = "";
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            List<SqlParameter> checkParameters = new List<SqlParameter>();
            // The check covers all listed cartons at once, so one carton already on a notice
            // blocks deleting the others too; keyValue loses its first and last characters before
            // splitting, as in the other wrapped-list methods.
            string strSql = string.Format(@"SELECT * FROM dbo.ICSASNDETAIL 
                                WHERE LOTNO IN (
                                SELECT LotNO FROM dbo.ICSITEMLot2Carton WHERE CartonNO in ({0}) and WorkPoint='{1}') and WorkPoint='{1}'", BuildInList(keyValue.TrimEnd(','), "@CartonNo", checkParameters), WorkPoint);
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, checkParameters.ToArray());
            if (dt == null || dt.Rows.Count == 0)
            {
                List<SqlParameter> deleteParameters = new List<SqlParameter>();
                strSql = string.Format(@"DELETE FROM dbo.LANTAVIACarton WHERE CartonNO in ({0}) and WorkPoint='{1}'
                                             DELETE FROM dbo.ICSITEMLot2Carton WHERE CartonNO in ({0})  and WorkPoint='{1}' ", BuildInList(keyValue.TrimEnd(','), "@CartonNo", deleteParameters), WorkPoint);

                SqlHelper.ExecuteNonQuery(strSql, deleteParameters.ToArray());
            }
            else
            {
                result = "所选箱号中已有加入送货单中，请先在送单号中删除！";
            }
            return result;
        }

        /// <summary>
        /// Returns a page of outsourcing-order lines that still have quantity left to ship, limited
        /// to Status '2' and ReleaseState '1' in the requested work point, with optional item,
        /// project, order and vendor filters.
        /// </summary>
        public DataTable GetInfoBySelectItemCode(string queryJson, ref Pagination jqgridparam)
        {
            JObject queryParam = queryJson.ToJObject();
            List<DbParameter> dbParameter = new List<DbParameter>();

            // Remaining quantity is ordered minus already noticed plus returned, with subquery c
            // summing all notice lines per source line. Example: ordered 100, noticed 70, returned
            // 10 gives 40. The WHERE keeps any non-zero remainder, so a negative one is listed
            // too, while a line with exactly 0 left drops out.
            string strSql = @"    select a.ID ,a.OOCode ,a.Sequence,a.InvCode,b.InvName,b.InvStd, isnull(a.Quantity,0)-isnull(c.Quantity,0)+isnull(RTQuantity,0) as Quantity,a.Amount ,
 f.Colspan,f.ProjectCode,f.BatchCode,f.Version,f.Brand,f.cFree1	,f.cFree2,f.cFree3,f.cFree4,f.cFree5,f.cFree6,f.cFree7,f.cFree8,f.cFree9,f.cFree10, 
 a.EATTRIBUTE1,a.EATTRIBUTE2,a.EATTRIBUTE3,a.EATTRIBUTE4,a.EATTRIBUTE5,a.EATTRIBUTE6,a.EATTRIBUTE7,a.EATTRIBUTE8,a.EATTRIBUTE9,a.EATTRIBUTE10
 from dbo.LANTAVIAOutsourcingOrder a
 left join dbo.LANTAVIAInventory b on a.InvCode=b.InvCode and a.WorkPoint=b.WorkPoint
 left join dbo.LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint
 left join  (select a.SourceCode,a.SourceSequence,a.WorkPoint,sum(a.Quantity) as Quantity,sum(a.RTQuantity) as  RTQuantity from ICSOASNDetailDocuments a group by a.SourceCode,a.SourceSequence,a.WorkPoint) c on a.OOCode=c.SourceCode and a.Sequence=c.SourceSequence and a.WorkPoint=c.WorkPoint
 where  isnull(a.Quantity,0)-isnull(c.Quantity,0)+isnull(RTQuantity,0)<>0  and a.Status ='2' and a.ReleaseState='1' ";
            if (!string.IsNullOrEmpty(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    strSql += " and a.InvCode like '%'+@InvCode+'%'";
                    dbParameter.Add(new SqlParameter("@InvCode", queryParam["InvCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    strSql += " and b.InvName like '%'+@InvName+'%'";
                    dbParameter.Add(new SqlParameter("@InvName", queryParam["InvName"].ToString()));
                }
                // OrderNo filters on the extension's ProjectCode and TransNo on the order's
                // POCode, both as substring matches, whereas VenCode below must match exactly.
                if (!string.IsNullOrWhiteSpace(queryParam["OrderNo"].ToString()))
                {
                    strSql += " and f.ProjectCode like '%'+@OrderNo+'%'";
                    dbParameter.Add(new SqlParameter("@OrderNo", queryParam["OrderNo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["TransNo"].ToString()))
                {
                    strSql += " and a.POCode like '%'+@TransNo+'%'";
                    dbParameter.Add(new SqlParameter("@TransNo", queryParam["TransNo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["TransLine"].ToString()))
                {
                    strSql += " and a.Sequence like '%'+@TransLine+'%'";
                    dbParameter.Add(new SqlParameter("@TransLine", queryParam["TransLine"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    strSql += " and a.VenCode=@VenCode";
                    dbParameter.Add(new SqlParameter("@VenCode", queryParam["VenCode"].ToString()));
                }
            }
            // WorkPoint is always applied and is read from queryJson outside the emptiness check,
            // so the JSON must supply it on every call.
            strSql += " and a.WorkPoint=@WorkPoint";
            dbParameter.Add(new SqlParameter("@WorkPoint", queryParam["WorkPoint"].ToString()));
            return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Returns a vendor picker list: a blank first row, then each distinct vendor code found on
        /// user accounts with the vendor's name, or an empty name when no vendor row matches.
        /// </summary>
        public DataTable GetVendor()
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string strSql = @"select '' as F_VenCode,'' as cVenName 
union all
SELECT DISTINCT a.F_VenCode,isnull(b.VenName,'') as cVenName FROM dbo.Sys_SRM_User a 
                            LEFT JOIN dbo.LANTAVIAVendor b ON a.F_VenCode=b.VenCode and a.F_Location=b.WorkPoint
                            WHERE a.F_VenCode IS NOT NULL AND a.F_VenCode <>''";
            string roleCode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            if (roleCode != "admin")
            {
                // For non-admins the condition on b.WorkPoint attaches to the second SELECT only;
                // since b is the LEFT JOIN side, it also drops users whose vendor has no row in
                // those work points, while the blank row stays.
                strSql += " and b.WorkPoint in(" + WorkPoint.TrimEnd(',') + ")";
            }
            DataTable dt = SqlHelper.GetDataTableBySql(strSql);
            return dt;
        }
        /// <summary>
        /// Returns a picker of ICSASN codes with Status '2' after a blank first row, optionally
        /// limited to one vendor and, for non-admins, to the operator's work points.
        /// </summary>
        public DataTable GetASNCode(string VenCode)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            List<SqlParameter> parameters = new List<SqlParameter>();
            // A UNION takes its column names from the first SELECT, so the result exposes
            // F_VenCode and cVenName even though the second SELECT aliases the code as F_VenCod;
            // the same code fills both columns. Conditions appended later attach to the second
            // SELECT only, so the blank row is always present.
            string strSql = @"
							select '' as F_VenCode,'' as cVenName 
                            union all
	                        SELECT asncode AS F_VenCod,asncode AS cVenName FROM icsasn a WHERE status='2'";
            string roleCode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            if (roleCode != "admin")
            {
                strSql += " and a.WorkPoint in(" + WorkPoint.TrimEnd(',') + ")";
            }
            if(!string.IsNullOrWhiteSpace(VenCode))
            {
                strSql += " AND vencode=@VenCode";
                parameters.Add(new SqlParameter("@VenCode", VenCode));
            }
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, parameters.ToArray());
            return dt;
        }

        /// <summary>
        /// Returns a blank row followed by each work point that at least one user account points at
        /// through F_Location; the IS NOT NULL test removes users whose location has no
        /// Sys_WorkPoint row.
        /// </summary>
        public DataTable GetWorkPoint()
        {
            string roleCode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            string strSql = @"							select '' as WorkPointCode,'' as WorkPointName 
union all
SELECT distinct  (b.WorkPointCode),b.WorkPointName FROM Sys_SRM_User a 
                           LEFT JOIN Sys_WorkPoint b ON   a.F_Location=b.WorkPointCode where b.WorkPointCode is not null";

            DataTable dt = SqlHelper.GetDataTableBySql(strSql);
            return dt;
        }

        /// <summary>
        /// Creates a new notice header for the signed-in vendor and returns its code, or an empty
        /// string when the operator has no vendor code; the WorkPoint argument is replaced by the
        /// operator's Location before use.
        /// </summary>
        public string GetSTNO(string WorkPoint)
        {
            string result = string.Empty;
            //生成码规则 ASNCode 
            string VendorCode = OperatorProvider.Provider.GetCurrent().VenCode;//供应商编码
            WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');

            if (!string.IsNullOrEmpty(VendorCode))
            {
                // Codes use the prefix DN, then the vendor code, then the two-digit year, with
                // five as the length argument to Addins_GetSerialCode.
                string Pre = DateTime.Now.ToString("yy");
                string Pre2 = "DN" + VendorCode + Pre;
                result = GetSerialCode(WorkPoint, "ICSASN", "STNO", Pre2, 5);
            }
            if (!string.IsNullOrEmpty(result))
            {
                //生成送货单主表
                string sqlStr = string.Empty;
                string psotUser = OperatorProvider.Provider.GetCurrent().UserCode;
                string psotUsername = OperatorProvider.Provider.GetCurrent().UserName;
                string status = "";
                // Status depends on the ASNAudit setting for the work point: any non-blank value
                // starts the header at '2', otherwise at '0'; CheckIsASNAudit reads the same
                // setting.
                string isaudit = SqlHelper.GetSHDZDSHItemsDetails("ASNAudit", WorkPoint);
                if (!string.IsNullOrWhiteSpace(isaudit))
                {
                    status = "2";
                }
                else
                {
                    status = "0";
                }

                // The work point is pasted into VALUES as raw text, so Location must already be a
                // single SQL literal such as a quoted code; @VenCode is bound once and fills both
                // MUSER and VenCode.
                sqlStr = @"INSERT INTO dbo.ICSASN( ID ,MTIME,MUSER,MUSERNAME ,ASNCode ,VenCode ,WorkPoint,Status)
                    VALUES  (NEWID(),GETDATE(),@VenCode,@MUserName,@ASNCode,@VenCode," + WorkPoint + ",@Status)";
                try
                {
                    SqlHelper.ExecuteNonQuery(sqlStr,
                        new SqlParameter("@VenCode", VendorCode),
                        new SqlParameter("@MUserName", psotUsername ?? ""),
                        new SqlParameter("@ASNCode", result),
                        new SqlParameter("@Status", status));
                }
                catch (Exception e)
                {
                    // Errors are rethrown as a new Exception carrying only the message, so callers
                    // get the text but not the original exception type.
                    throw new Exception(e.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a notice header for a vendor, work point and user given explicitly, binding
        /// every value, and returns the new code; it inserts whenever the procedure returns a
        /// non-empty code, even for an empty VenCode.
        /// </summary>
        public string GetSTNOByPerson(string VenCode, string ExpArrivalDate, string WorkPoint)
        {
            string result = string.Empty;
            //生成码规则 ASNCode 
            string Pre = DateTime.Now.ToString("yy");
            string Pre2 = "DN" + VenCode + Pre;
            result = GetSerialCode(WorkPoint, "ICSASN", "STNO", Pre2, 5);
            if (!string.IsNullOrEmpty(result))
            {
                //生成送货单主表
                string sqlStr = string.Empty;
                string psotUser = OperatorProvider.Provider.GetCurrent().UserCode;
                string psotUsername = OperatorProvider.Provider.GetCurrent().UserName;
                string status = "";
                // Same audit rule as GetSTNO: a non-blank ASNAudit setting for this work point
                // gives Status '2', otherwise '0'.
                string isaudit = SqlHelper.GetSHDZDSHItemsDetails("ASNAudit", WorkPoint);
                if (!string.IsNullOrWhiteSpace(isaudit))
                {
                    status = "2";
                }
                else
                {
                    status = "0";
                }
                sqlStr = @"INSERT INTO dbo.ICSASN
                        ( ID ,ASNCode,VenCode,Status ,MUSER ,MUSERName ,MTIME,WorkPoint)
		                VALUES  (NEWID(),@ASNCode,@VenCode,@Status,@MUser,@MUserName,getdate(),@WorkPoint)";
                try
                {
                    SqlHelper.ExecuteNonQuery(sqlStr,
                        new SqlParameter("@ASNCode", result),
                        new SqlParameter("@VenCode", VenCode ?? ""),
                        new SqlParameter("@Status", status),
                        new SqlParameter("@MUser", psotUser ?? ""),
                        new SqlParameter("@MUserName", psotUsername ?? ""),
                        new SqlParameter("@WorkPoint", WorkPoint ?? ""));
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Adds the selected LANTAVIAInventoryLot rows as detail rows of notice STNO; JsonData is a
        /// comma-separated list of their IDs. Each row copies the lot number and quantity, prices
        /// Amount as quantity times the lot's amount and starts the delivered figures at 0. Returns
        /// an empty string, and errors are rethrown with their message.
        /// </summary>
        public string CheckSTNO_ItemCode(string JsonData, string STNO, string WorkPoint)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            string psotUser = OperatorProvider.Provider.GetCurrent().UserCode;
            string psotUsername = OperatorProvider.Provider.GetCurrent().UserName;
            string result = "";
            string sqlStr = string.Empty;
            // Sequence comes from ROW_NUMBER partitioned by LotNO, so numbering restarts for each
            // lot and a lot selected once gets 1. The work point is bound after trimming commas,
            // spaces and quotes, so a value such as 'W1', binds as W1.
            sqlStr = @"INSERT INTO dbo.ICSASNDetail
                            ( ID ,ASNCode ,Sequence ,MUSER ,
                             LotNo , Quantity ,Amount ,DNQuantity ,DNAmount ,MUSERName,
                               MTIME,WorkPoint)
                    SELECT NEWID(),@STNO,ROW_NUMBER()over(partition by LotNO order by mtime desc),@MUser,
                    	a.LotNO,a.Quantity,a.Quantity*Amount as Amount,0,0,@MUserName,
                              getdate(),@DetailWorkPoint
                    FROM dbo.LANTAVIAInventoryLot a 
                    WHERE a.ID IN (" + BuildInList(JsonData.TrimEnd(','), "@LotID", parameters) + ")";
            try
            {
                parameters.Add(new SqlParameter("@STNO", STNO ?? ""));
                parameters.Add(new SqlParameter("@MUser", psotUser ?? ""));
                parameters.Add(new SqlParameter("@MUserName", psotUsername ?? ""));
                parameters.Add(new SqlParameter("@DetailWorkPoint", WorkPoint.TrimEnd(',').Trim().Trim('\'')));
                SqlHelper.ExecuteNonQuery(sqlStr, parameters.ToArray());
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            return result;
        }
        /// <summary>
        /// Adds every lot packed in the selected containers (JsonData holds container IDs) as
        /// detail rows of notice STNO, taking quantity and amount from LANTAVIAInventoryLot and
        /// numbering rows by lot number descending across the whole insert.
        /// </summary>
        public string CheckSTNO_CartonNo(string JsonData, string STNO, string WorkPoint)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            string psotUser = OperatorProvider.Provider.GetCurrent().UserCode;
            string psotUsername = OperatorProvider.Provider.GetCurrent().UserName;
            string result = "";
            string sqlStr = string.Empty;
            // The join to container lots a is a LEFT JOIN, but the WHERE test on a.WorkPoint
            // rejects its nulls, so containers without lots add no rows; @WorkPoint filters with
            // the value as given, while @DetailWorkPoint stores it with trailing commas trimmed.
            sqlStr = @"INSERT INTO dbo.ICSASNDetail
                            ( ID ,ASNCode ,Sequence ,MUSER ,
                             LotNo , Quantity ,Amount ,DNQuantity ,DNAmount ,MUSERName,
                               MTIME,WorkPoint)
SELECT NEWID(),@STNO,ROW_NUMBER()over( order by b.LotNO desc),@MUser,
                    	a.LotNO,b.Quantity,b.Quantity*b.Amount as Amount,0,0,@MUserName
                              ,getdate(),@DetailWorkPoint
                     FROM  LANTAVIAContainer d 
					 LEFT JOIN dbo.LANTAVIAContainerLot a ON a.ContainerID=d.ID
					 left JOIN dbo.LANTAVIAInventoryLot b ON a.LotNo=b.LotNo  AND a.WorkPoint=b.WorkPoint
                     LEFT JOIN dbo.LANTAVIAInventory c ON c.InvCode=b.InvCode  AND a.WorkPoint=c.WorkPoint
					 WHERE d.ID IN(" + BuildInList(JsonData.TrimEnd(','), "@ContainerID", parameters) + ") and a.WorkPoint=@WorkPoint";
            try
            {
                parameters.Add(new SqlParameter("@STNO", STNO ?? ""));
                parameters.Add(new SqlParameter("@MUser", psotUser ?? ""));
                parameters.Add(new SqlParameter("@MUserName", psotUsername ?? ""));
                parameters.Add(new SqlParameter("@DetailWorkPoint", WorkPoint.TrimEnd(',')));
                parameters.Add(new SqlParameter("@WorkPoint", WorkPoint));
                SqlHelper.ExecuteNonQuery(sqlStr, parameters.ToArray());
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            return result;
        }

        /// <summary>
        /// Returns a page of containers whose EATTRIBUTE1 is '1' and none of whose lots are on a
        /// notice detail yet. queryJson's Type chooses between two listings: single containers
        /// shown per item, or parent containers holding child containers.
        /// </summary>
        public DataTable GetCartonGridJson(string queryJson, ref Pagination jqgridparam, string WorkPoint)
        {
            string strSql = string.Empty; 
            DataTable dtData = new DataTable();
            JObject queryParam = queryJson.ToJObject();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // For Type ContainerType01 only containers with an empty ContainerID are listed, one
            // row per container and item, and the row ID is the container ID joined to the item
            // code so the grid keys stay distinct. Example: a container with lots of two items
            // gives two rows.
            if (queryParam["Type"].ToString() == "ContainerType01")//用料箱：箱号
            {
                // The lot type condition sits in the join to lot, so lots of another type blank
                // the item columns instead of removing the container; Dil supplies the display
                // name of the container type.
                strSql = @"SELECT DISTINCT a.ContainerCode,a.ID+d.InvCode as ID,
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
                // Otherwise a parent row is built from each child xz whose lots are not on a
                // notice; the INNER JOIN to the child's lots drops parents whose children hold no
                // lots, and DISTINCT merges parents reached through several children.
                strSql = @"SELECT DISTINCT a.ContainerCode,a.ID,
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
            // Filters apply when queryJson has text: CartonNo as a substring of ContainerCode,
            // VenCode exactly against EATTRIBUTE8, and Type again as an equality on ContainerType,
            // which also limits the first branch to that type.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["CartonNo"].ToString()))
                {
                    strSql += " and a.ContainerCode like '%'+@CartonNo+'%' ";
                    dbParameter.Add(new SqlParameter("@CartonNo", queryParam["CartonNo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    strSql += " and a.EATTRIBUTE8 = @VenCode ";
                    dbParameter.Add(new SqlParameter("@VenCode", queryParam["VenCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["Type"].ToString()))
                {
                    strSql += " and a.ContainerType = @Type ";
                    dbParameter.Add(new SqlParameter("@Type", queryParam["Type"].ToString()));
                }
            }

            // Non-admins are limited to the WorkPoint argument bound as a single value, while
            // admins see every work point.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                strSql += " and a.WorkPoint=@WorkPoint";
                dbParameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            }
            return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Returns the lots linked to one carton with item details, the carton's EATTRIBUTE8 and
        /// the memo of the purchase-order line each lot came from; the work point is the operator's
        /// Location as stored, placed between quotes.
        /// </summary>
        public DataTable GetCartonSubGridJson(string CartonNo, ref Pagination jqgridparam)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            DataTable dtData = new DataTable();
            List<DbParameter> dbParameter = new List<DbParameter>();

            string strSql = @"SELECT a.LotNO, a.ID,c.ItemCODE,d.INVNAME,c.VenderLotNO,c.LOTQTY,
c.TYPE,b.EATTRIBUTE8,c.ORDERNO,c.TransNO,c.TransLine,d.INVDESC,d.INVTYPE,e.MEMO,d.INVSTD,d.INVPARSETYPE
FROM dbo.ICSITEMLot2Carton a 
LEFT JOIN dbo.LANTAVIACarton b ON a.CartonNO=b.CartonNO AND a.WorkPoint=b.WorkPoint
LEFT JOIN dbo.ICSITEMLot c ON a.LotNo_ID=c.ID AND a.WorkPoint=c.WorkPoint
LEFT JOIN dbo.ICSINVENTORY d ON c.ItemCODE=d.INVCODE AND a.WorkPoint=d.WorkPoint
LEFT JOIN dbo.ICSPO_PoMain e ON c.TransNO=e.POCode AND c.TransLine =e.PORow AND a.WorkPoint=e.WorkPoint
                            WHERE a.CartonNO=@CartonNo and a.WorkPoint='" + WorkPoint + "'";
            dbParameter.Add(new SqlParameter("@CartonNo", CartonNo ?? ""));

            return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Returns a page of notice detail rows, one per lot, with item, container and vendor data.
        /// It adds the purchase-order line, a received flag and per-line quantities for
        /// replenishment, inspection passes and failures. Scoping works like GetGridJson, except
        /// that the work-point filter applies to every role.
        /// </summary>
        public DataTable GetASNListGridJson(string queryJson, ref Pagination jqgridparam)
        {
            string location = "";
            JObject queryParam = queryJson.ToJObject();
            List<DbParameter> dbParameter = new List<DbParameter>();
            string col = string.Empty;
            StringBuilder strSql = new StringBuilder();
            // IsReceive shows the yes label whenever DNQuantity is not null, even at 0. II gives
            // per purchase-order line total noticed minus total received: lots of 50 and 30 with
            // 50 received give RepairQty 30, repeated on every lot of that line. cc sums
            // inspection failures and totals per line, and its HAVING can test EATTRIBUTE2 because
            // that column is in the GROUP BY.
            strSql.Append(@"SELECT DISTINCT a.ID, a.ASNCode,b.InvCode,d.INVNAME,d.INVDESC,a.LOTNO,exc.BatchCode,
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
                where 1=1 ");
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["STNO"].ToString()))
                {
                    strSql.Append(" and a.AsnCode like '%'+@STNO+'%' ");
                    dbParameter.Add(new SqlParameter("@STNO", queryParam["STNO"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    strSql.Append(" and e.VenCode like '%'+@VenCode+'%' ");
                    dbParameter.Add(new SqlParameter("@VenCode", queryParam["VenCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    strSql.Append(" and f.VenName like '%'+@VenName+'%' ");
                    dbParameter.Add(new SqlParameter("@VenName", queryParam["VenName"].ToString()));
                }
                // BeginDate and EndDate compare with the header's MTIME rather than the detail's,
                // so every lot of a notice falls in or out of the range together.
                if (!string.IsNullOrWhiteSpace(queryParam["BeginDate"].ToString()))
                {
                    strSql.Append(" and e.MTIME >= @BeginDate ");
                    dbParameter.Add(new SqlParameter("@BeginDate", queryParam["BeginDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["EndDate"].ToString()))
                {
                    strSql.Append(" and e.MTIME <= @EndDate ");
                    dbParameter.Add(new SqlParameter("@EndDate", queryParam["EndDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenderLotNO"].ToString()))
                {
                    strSql.Append(" and exc.BatchCode like '%'+@VenderLotNO+'%' ");
                    dbParameter.Add(new SqlParameter("@VenderLotNO", queryParam["VenderLotNO"].ToString()));
                }
                // '1' keeps received rows and '2' keeps unreceived ones; any other value adds no
                // condition.
                if (!string.IsNullOrWhiteSpace(queryParam["IsReceive"].ToString()))
                {
                    string IsReceive = queryParam["IsReceive"].ToString();
                    if (IsReceive == "1")
                    {
                        strSql.Append(@" and case when a.DNQuantity is null then '否'else '是'end ='是' ");

                    }
                    else if (IsReceive == "2")
                    {
                        strSql.Append(@" and case when a.DNQuantity is null then '否'else '是'end ='否'  ");
                    }

                }
            }
            // Unlike GetGridJson, the Location list applies here to admins as well.
            strSql.Append(@" and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")");
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                strSql.Append(" and e.VenCode=@CurrentVenCode");
                dbParameter.Add(new SqlParameter("@CurrentVenCode", OperatorProvider.Provider.GetCurrent().VenCode ?? ""));
            }
            location = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            if (!string.IsNullOrWhiteSpace(location) && location != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
                return SqlHelper.FindTablePageBySql_OtherTemp(strSql.ToString(), strSql.ToString(), location, dbParameter.ToArray(), ref jqgridparam);
            }
            else
            {
                return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
            }
        }

        /// <summary>
        /// Returns selected notice detail rows for export under Chinese column headings, using the
        /// same joins and derived quantities as GetASNListGridJson. keyVaule is a comma-separated
        /// list of ICSASNDETAIL IDs, and a trailing comma is harmless because BuildInList skips
        /// blank items. Only the Location list scopes the rows here, with no vendor-role filter.
        /// </summary>
        public DataTable GetASNListExport(string keyVaule)
        {
            List<DbParameter> dbParameter = new List<DbParameter>();
            string strSql = @"SELECT DISTINCT  a.ASNCode AS 送货单号,b.InvCode AS 物料编码,d.INVNAME AS 物料名称,d.InvStd AS 规格型号,case 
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
            List<SqlParameter> parameters = new List<SqlParameter>();
            strSql += " and a.ID in (" + BuildInList(keyVaule, "@ID", parameters) + ")";
            strSql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, parameters.ToArray());
            return dt;
        }



        /// <summary>
        /// Export variant driven by individual filter arguments instead of IDs; each non-blank
        /// argument adds the same condition as the grid, ORDERNO matches a.ORDERNO as a substring,
        /// and vendor roles are tied to their own vendor code before the Location list is applied.
        /// </summary>
        public DataTable GetASNListExport(string ORDERNO, string STNO, string BeginDate, string EndDate, string VenCode, string VenName, string VenderLotNO, string IsReceive)
        {
            List<SqlParameter> dbParameter = new List<SqlParameter>();
            string strSql = @"SELECT DISTINCT  a.ASNCode AS 送货单号,b.InvCode AS 物料编码,d.INVNAME AS 物料名称,d.InvStd AS 规格型号,case 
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
            if (!string.IsNullOrWhiteSpace(ORDERNO))
            {
                strSql += " and a.ORDERNO like '%'+@ORDERNO+'%'";
                dbParameter.Add(new SqlParameter("@ORDERNO", ORDERNO));
            }
            if (!string.IsNullOrWhiteSpace(STNO))
            {
                strSql += " and a.ASNCode like '%'+@STNO+'%'";
                dbParameter.Add(new SqlParameter("@STNO", STNO));
            }
            if (!string.IsNullOrWhiteSpace(BeginDate))
            {
                strSql += " and e.MTIME >= @BeginDate";
                dbParameter.Add(new SqlParameter("@BeginDate", BeginDate));
            }
            if (!string.IsNullOrWhiteSpace(EndDate))
            {
                strSql += " and e.MTIME <= @EndDate";
                dbParameter.Add(new SqlParameter("@EndDate", EndDate));
            }
            if (!string.IsNullOrWhiteSpace(VenCode))
            {
                strSql += " and e.VenCode like '%'+@VenCode+'%'";
                dbParameter.Add(new SqlParameter("@VenCode", VenCode));
            }
            if (!string.IsNullOrWhiteSpace(VenName))
            {
                strSql += " and f.VenName like '%'+@VenName+'%'";
                dbParameter.Add(new SqlParameter("@VenName", VenName));
            }
            if (!string.IsNullOrWhiteSpace(VenderLotNO))
            {
                strSql += " and exc.BatchCode like '%'+@VenderLotNO+'%'";
                dbParameter.Add(new SqlParameter("@VenderLotNO", VenderLotNO));
            }
            // IsReceive is compared directly: '1' keeps received rows, '2' unreceived ones, and
            // any other value, including null, keeps both.
            if (IsReceive == "1")
            {
                strSql += @" and case when a.DNQuantity is null then '否'else '是'end ='是' ";

            }
            else if (IsReceive == "2")
            {
                strSql += @" and case when a.DNQuantity is null then '否'else '是'end ='否'  ";
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                strSql += " and e.VenCode=@CurrentVenCode";
                dbParameter.Add(new SqlParameter("@CurrentVenCode", OperatorProvider.Provider.GetCurrent().VenCode ?? ""));
            }
            strSql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, dbParameter.ToArray());
            return dt;
        }

        /// <summary>
        /// Returns "0" when any detail row of the notice in the work point has a non-zero
        /// DNQuantity and "1" when none does, including when the notice has no details. Example:
        /// received quantities 0 and null give "1", while one row with 5 gives "0".
        /// </summary>
        public string CheckIsAll(string STNO, string WorkPoint)
        {
            string strSql = @"SELECT * FROM dbo.ICSASNDetail WHERE ASNCode=@STNO" + "   AND ISNULL(DNQuantity,0)<>0";
            // IN (@WorkPoint) holds a single parameter, so it acts as equality; a comma-separated
            // list is compared as one string and is not expanded.
            strSql += " and WorkPoint in(@WorkPoint)";
            DataTable dt = SqlHelper.GetDataTableBySql(strSql,
                new SqlParameter("@STNO", STNO ?? ""),
                new SqlParameter("@WorkPoint", WorkPoint ?? ""));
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
        /// 送货单列设置
        /// </summary>
        /// <returns></returns>
        public DataTable GetLoadShowForColumnByASN(string WorkPoint)
        {
            // Settings rows for table code icsasn are ordered by code as a number, so '10' sorts
            // after '9', and a non-numeric code makes the CAST fail.
            string strSql = @"
select * from LANTAVIAColumnEnable  where TableCode='icsasn'  and WorkPoint=@WorkPoint order by cast(code as int) ";
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter("@WorkPoint", WorkPoint ?? ""));

            return dt;

        }

        /// <summary>
        /// 送货单列设置以及隐藏的列
        /// </summary>
        /// <returns></returns>
        public DataTable SelectLANTAVIAColumnEnableForLotEnablebyASN(string WorkPoint)
        {
            string WorkPoint2 = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            // Only the codes of columns with Enable '0' are returned, in the same numeric order as
            // GetLoadShowForColumnByASN.
            string strSqlForColumn = @"
        select ColumnCode from LANTAVIAColumnEnable
            where Enable='0' and TableCode='icsasn' and WorkPoint=@WorkPoint order by cast(Code as int)";
            DataTable dtColumn = SqlHelper.GetDataTableBySql(strSqlForColumn, new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            return dtColumn;
        }



        /// <summary>
        /// Stores the return remark in EATTRIBUTE2 and sets STATUS '4', matching on ASNCode alone,
        /// so headers with that code in every work point change; returns the affected-row count.
        /// </summary>
        public int UpdateBackRemark(string STNO, string ReturnRemark,string WorkPoint)
        {
            string sqlStr = string.Empty;
            sqlStr = @"UPDATE ICSASN SET EATTRIBUTE2 = @ReturnRemark,STATUS='4' WHERE ASNCode =@STNO";
            return SqlHelper.ExecuteNonQuery(sqlStr,
                new SqlParameter("@ReturnRemark", ReturnRemark ?? ""),
                new SqlParameter("@STNO", STNO ?? ""));
        }

        /// <summary>
        /// Only obtains a code and inserts no header: prefix DN, then the RoleEnCode argument, then
        /// the two-digit year, with five as the length argument; GetWWICSASNCode below builds the
        /// identical request.
        /// </summary>
        public string GetICSASNCode(string RoleEnCode,string WorkPoint)
        {
            DataTable dtData = new DataTable();
            //生成码规则 ASNCode 
            string Pre = DateTime.Now.ToString("yy");
            string Pre2 = "DN" + RoleEnCode + Pre;

            string result = GetSerialCode(WorkPoint, "ICSASN", "STNO", Pre2, 5);
            return result;
        }

        /// <summary>
        /// Same request as GetICSASNCode; both pass table ICSASN and column STNO to the procedure.
        /// </summary>
        public string GetWWICSASNCode(string RoleEnCode, string WorkPoint)
        {
            DataTable dtData = new DataTable();
            //生成码规则 ASNCode 
            string Pre = DateTime.Now.ToString("yy");
            string Pre2 = "DN" + RoleEnCode + Pre;

            string result = GetSerialCode(WorkPoint, "ICSASN", "STNO", Pre2, 5);
            return result;
        }

        /// <summary>
        /// Returns the lots stored in the given containers and in their direct child containers for
        /// one work point, with order line, item and extension fields. Value is a comma-separated
        /// list of container codes.
        /// </summary>
        public DataTable GetLotByContainer(string Value, string WorkPoint)
        {
            Value = Value.TrimEnd(',');
            // The recursive CTE starts with each listed container at Level 0 and adds any
            // container whose ContainerID equals a row's ID, building SortSeq like 1.2 and a
            // padded Sort like 00001.00002. The final filters test bom.ContainerCode, the node's
            // own code. The first SELECT therefore takes lots whose container's parent is listed,
            // and the second takes lots directly in a listed container.
            string strSqlForColumn = @"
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
            List<SqlParameter> parameters = new List<SqlParameter>();
            // The {0} placeholder appears three times and Format fills each with the same
            // parameter names, which one command can reuse; WorkPoint is added to the list
            // afterwards.
            strSqlForColumn = string.Format(strSqlForColumn, BuildInList(Value, "@ContainerCode", parameters));
            parameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            // A lot with Quantity 0 makes the Amount expression divide by zero and fails the whole
            // query; lots lacking an extension or inventory row are dropped by the INNER JOINs.
            DataTable dtColumn = SqlHelper.GetDataTableBySql(strSqlForColumn, parameters.ToArray());
            return dtColumn;
        }


        /// <summary>
        /// Inserts new outsourced notices into ICSOASN with their lines in ICSOASNDetailDocuments
        /// as one batch. ICSASN is a JSON array of headers carrying ASNCode, VenCode, WorkPoint,
        /// EATTRIBUTE1 and Detail. Returns an empty string, a fixed failure message when the batch
        /// affects no rows, or an exception message.
        /// </summary>
        public string SaveICSASNAndDetail(string ICSASN, string WorkPoint)
        {
            string psotUser = OperatorProvider.Provider.GetCurrent().UserCode;
            string psotUsername = OperatorProvider.Provider.GetCurrent().UserName;
            string result = "";
            string sqlStr = string.Empty;
            string VendorCode = "";
            string ASNCode = null;
            string id = System.Guid.NewGuid().ToString();
            string status = "";
            // Audit rule as in GetSTNO, read for the WorkPoint argument: a non-blank ASNAudit
            // value starts every new header at Status '2', otherwise '0'; status and user stamps
            // are bound once and shared by all statements.
            string isaudit = SqlHelper.GetSHDZDSHItemsDetails("ASNAudit", WorkPoint);
            if (!string.IsNullOrWhiteSpace(isaudit))
            {
                status = "2";
            }
            else
            {
                status = "0";
            }

            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@Status", status));
            parameters.Add(new SqlParameter("@MUser", psotUser ?? ""));
            parameters.Add(new SqlParameter("@MUserName", psotUsername ?? ""));
            // headIndex numbers headers and detailIndex runs across all details of all headers, so
            // no parameter name repeats in the batch. Example: two headers with two and one lines
            // give @ASNCode0, @ASNCode1 and @Sequence0 to @Sequence2, the third line pointing at
            // @ASNCode1.
            int headIndex = 0;
            int detailIndex = 0;
            JArray jsonData = (JArray)JsonConvert.DeserializeObject(ICSASN);
            foreach (JToken json in jsonData)
            {
                JObject json2 = (JObject)json;
                sqlStr += string.Format(@"  INSERT INTO dbo.ICSOASN
                            ( ID  ,OASNCode  ,VenCode,Status,
                              MUSER ,MUSERName ,MTIME,WorkPoint,EATTRIBUTE1)
                    VALUES  ( newid(),@ASNCode{0},@VenCode{0},@Status,@MUser,@MUserName,getdate(),@WorkPoint{0},@EATTRIBUTE1{0})", headIndex);
                parameters.Add(new SqlParameter("@ASNCode" + headIndex, json2["ASNCode"].ToString()));
                parameters.Add(new SqlParameter("@VenCode" + headIndex, json2["VenCode"].ToString()));
                parameters.Add(new SqlParameter("@WorkPoint" + headIndex, json2["WorkPoint"].ToString()));
                parameters.Add(new SqlParameter("@EATTRIBUTE1" + headIndex, json2["EATTRIBUTE1"].ToString()));
                // Detail is parsed from its ToString text, which works whether it arrives as a
                // nested array or as a string holding JSON. Each line maps Sequences to Sequence,
                // Code to SourceCode and Sequence to SourceSequence. Quantity and Amount are bound
                // as text for SQL Server to convert.
                JArray jsonData2 = (JArray)JsonConvert.DeserializeObject(json2["Detail"].ToString());
                foreach (JToken json3 in jsonData2)
                {
                    JObject json4 = (JObject)json3;
                    sqlStr += string.Format(@"  INSERT INTO dbo.ICSOASNDetailDocuments
                            ( ID  ,OASNCode  ,Sequence,SourceCode,SourceSequence,InvCode,Quantity,Amount,DNQuantity,DNAmount,RTQuantity,RTAmount,
                              MUSER ,MUSERName ,MTIME,WorkPoint)
                    VALUES  ( newid(),@ASNCode{0},@Sequence{1},@SourceCode{1},@SourceSequence{1},@InvCode{1},@Quantity{1},@Amount{1},0,0,0,0,@MUser,@MUserName,getdate(),@WorkPoint{0})", headIndex, detailIndex);
                    parameters.Add(new SqlParameter("@Sequence" + detailIndex, json4["Sequences"].ToString()));
                    parameters.Add(new SqlParameter("@SourceCode" + detailIndex, json4["Code"].ToString()));
                    parameters.Add(new SqlParameter("@SourceSequence" + detailIndex, json4["Sequence"].ToString()));
                    parameters.Add(new SqlParameter("@InvCode" + detailIndex, json4["InvCode"].ToString()));
                    parameters.Add(new SqlParameter("@Quantity" + detailIndex, json4["Quantity"].ToString()));
                    parameters.Add(new SqlParameter("@Amount" + detailIndex, json4["Amount"].ToString()));
                    detailIndex++;
                }
                headIndex++;
            }
            try
            {
                if (string.IsNullOrWhiteSpace(result))
                {
                    //执行送货单Insert脚本
                    if (SqlHelper.CmdExecuteNonQueryLi(sqlStr, parameters.ToArray()) > 0)
                    {
                    }
                    else
                    {
                        result = "新增失败";
                    }
                }
            }
            catch (Exception e)
            {
                result = e.Message;
            }
            return result;
        }
        /// <summary>
        /// Reconciles the lines of one outsourced notice with the posted list. Lines without an ID
        /// are inserted with a new GUID, and lines with an ID are kept as stored. Every stored line
        /// of the notice not in the list is then deleted, all in one batch.
        /// </summary>
        public string UpdateICSASNAndDetail(string ICSASN)
        {
            string psotUser = OperatorProvider.Provider.GetCurrent().UserCode;
            string psotUsername = OperatorProvider.Provider.GetCurrent().UserName;
            string result = "";
            string sqlStr = string.Empty;
            string oldID = "";
            string ASNCode = "";
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@MUser", psotUser ?? ""));
            parameters.Add(new SqlParameter("@MUserName", psotUsername ?? ""));
            int index = 0;
            JArray jsonData = (JArray)JsonConvert.DeserializeObject(ICSASN);
            foreach (JToken json in jsonData)
            {
                JObject json2 = (JObject)json;
                JArray jsonData2 = (JArray)JsonConvert.DeserializeObject(json2["Detail"].ToString());
                ASNCode = json2["ASNCode"].ToString();
                foreach (JToken json3 in jsonData2)
                {
                    JObject json4 = (JObject)json3;
                    // Each line, new or kept, gets a @KeepID parameter holding its ID, and the
                    // names collect in oldID for the final NOT IN. Example: lines with IDs x and
                    // blank produce @KeepID0 = x and @KeepID1 = the new GUID, so the fresh row
                    // survives the delete that follows its insert.
                    string keepName = "@KeepID" + index;
                    if (string.IsNullOrWhiteSpace(json4["ID"].ToString()))
                    {
                        string id = System.Guid.NewGuid().ToString();
                        sqlStr += string.Format(@"  INSERT INTO dbo.ICSOASNDetailDocuments
                            ( ID  ,OASNCode  ,Sequence,SourceCode,SourceSequence,InvCode,Quantity,Amount,DNQuantity,DNAmount,RTQuantity,RTAmount,
                              MUSER ,MUSERName ,MTIME,WorkPoint)
                    VALUES  ( @ID{0},@ASNCode{0},@Sequence{0},@SourceCode{0},@SourceSequence{0},@InvCode{0},@Quantity{0},@Amount{0},0,0,0,0,@MUser,@MUserName,getdate(),@WorkPoint{0})", index);
                        parameters.Add(new SqlParameter("@ID" + index, id));
                        parameters.Add(new SqlParameter("@ASNCode" + index, json2["ASNCode"].ToString()));
                        parameters.Add(new SqlParameter("@Sequence" + index, json4["Sequences"].ToString()));
                        parameters.Add(new SqlParameter("@SourceCode" + index, json4["Code"].ToString()));
                        parameters.Add(new SqlParameter("@SourceSequence" + index, json4["Sequence"].ToString()));
                        parameters.Add(new SqlParameter("@InvCode" + index, json4["InvCode"].ToString()));
                        parameters.Add(new SqlParameter("@Quantity" + index, json4["Quantity"].ToString()));
                        parameters.Add(new SqlParameter("@Amount" + index, json4["Amount"].ToString()));
                        parameters.Add(new SqlParameter("@WorkPoint" + index, json2["WorkPoint"].ToString()));
                        parameters.Add(new SqlParameter(keepName, id));
                    }
                    else
                    {
                        // A line that carries an ID contributes only that ID, so its other posted
                        // values are not written.
                        parameters.Add(new SqlParameter(keepName, json4["ID"].ToString()));
                    }
                    oldID = oldID + keepName + ",";
                    index++;
                }
            }
            // The DELETE runs last in the batch and uses the ASNCode of the last header read, so
            // only that notice is trimmed; with no lines at all the plain DELETE removes every
            // line of the notice.
            sqlStr += oldID.Length > 0
                ? string.Format(@"DELETE  ICSOASNDetailDocuments  where OASNCode =@DeleteASNCode and id not in ({0})", oldID.Substring(0, oldID.Length - 1))
                : @"DELETE  ICSOASNDetailDocuments  where OASNCode =@DeleteASNCode";
            parameters.Add(new SqlParameter("@DeleteASNCode", ASNCode));
            try
            {
                // A batch affecting no rows is reported with a fixed failure message, and errors
                // come back as their message instead of being thrown.
                if (SqlHelper.CmdExecuteNonQueryLi(sqlStr, parameters.ToArray()) > 0)
                {
                }
                else
                {
                    result = "修改失败";
                }
            }
            catch (Exception e)
            {
                result = e.Message;
            }
            return result;
        }
        /// <summary>
        /// Returns a page with one row per item and batch on an ICSASN notice, the summed quantity
        /// of its detail lots, and the file of any active shipping report (IsEable '1') for that
        /// code, item and batch.
        /// </summary>
        public DataTable GetGridJsonUpload(string queryJson, string STNO, ref Pagination jqgridparam, string WorkPoint)
        {
            DataTable dtData = new DataTable();
            JObject queryParam = queryJson.ToJObject();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // Subquery b groups detail quantities by notice, item, batch and work point; the
            // report join does not test EATTRIBUTE1, so an active report of either kind matches,
            // and a pair with two active reports shows twice.
            string strSql = @" select b.InvCode,d.InvName ,b.BatchCode,b.BatchCodeNum,a.VenCode,e.VenName,c.FileName,c.CerateTime from dbo.ICSASN a
left join (select ASNCode,InvCode ,BatchCode,a.WorkPoint,sum(a.Quantity) as BatchCodeNum from dbo.ICSASNDetail a 
left join dbo.LANTAVIAInventoryLot b on a.LotNo=b.LotNo and a.WorkPoint=b.WorkPoint
left join dbo.LANTAVIAExtension c on b.ExtensionID=c.ID and b.WorkPoint=c.WorkPoint
 group by a.ASNCode,b.InvCode,c.BatchCode,a.WorkPoint)b on a.ASNCode=b.ASNCode and a.WorkPoint=b.WorkPoint
left join ICSASNShippingReport c on a.ASNCode=c.ASNCode and b.InvCode=c.InvCode and b.BatchCode=c.BatchCode and c.IsEable='1'
left join dbo.LANTAVIAInventory d on b.InvCode=d.InvCode and a.WorkPoint=d.WorkPoint
left join dbo.LANTAVIAVendor e on a.VenCode=e.VenCode and a.WorkPoint=e.WorkPoint
where a.ASNCode=@STNO
";
            dbParameter.Add(new SqlParameter("@STNO", STNO ?? ""));
            return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);

        }
        /// <summary>
        /// Same grid for outsourced notices, reading ICSOASN and ICSOASNDetail and matching reports
        /// whose ASNCode equals the OASNCode.
        /// </summary>
        public DataTable GetGridJsonUpload2(string queryJson, string STNO, ref Pagination jqgridparam, string WorkPoint)
        {
            DataTable dtData = new DataTable();
            JObject queryParam = queryJson.ToJObject();
            List<DbParameter> dbParameter = new List<DbParameter>();
            string strSql = @" select b.InvCode,d.InvName ,b.BatchCode,b.BatchCodeNum,a.VenCode,e.VenName,c.FileName,c.CerateTime from dbo.ICSOASN a
left join (select OASNCode,InvCode ,BatchCode,a.WorkPoint,sum(a.Quantity) as BatchCodeNum from dbo.ICSOASNDetail a 
left join dbo.LANTAVIAInventoryLot b on a.LotNo=b.LotNo and a.WorkPoint=b.WorkPoint
left join dbo.LANTAVIAExtension c on b.ExtensionID=c.ID and b.WorkPoint=c.WorkPoint
 group by a.OASNCode,b.InvCode,c.BatchCode,a.WorkPoint)b on a.OASNCode=b.OASNCode and a.WorkPoint=b.WorkPoint
left join ICSASNShippingReport c on a.OASNCode=c.ASNCode and b.InvCode=c.InvCode and b.BatchCode=c.BatchCode and c.IsEable='1'
left join dbo.LANTAVIAInventory d on b.InvCode=d.InvCode and a.WorkPoint=d.WorkPoint
left join dbo.LANTAVIAVendor e on a.VenCode=e.VenCode and a.WorkPoint=e.WorkPoint
where a.OASNCode=@STNO
";
            dbParameter.Add(new SqlParameter("@STNO", STNO ?? ""));
            return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);

        }
        /// <summary>
        /// Records an uploaded report file for one notice, item and batch. The batch first marks
        /// every earlier kind-'1' report for that triple inactive, then inserts the new one as
        /// active. After a successful upload, the new row is therefore the only active kind-'1'
        /// report for the triple.
        /// </summary>
        public string UpLoadFile(string STNO, string InvCode, string BatchCode, string VenCode, string BatchCodeNum, string FileName, string PathName)
        {
            string psotUser = OperatorProvider.Provider.GetCurrent().UserCode;
            string psotUsername = OperatorProvider.Provider.GetCurrent().UserName;
            string result = "";
            string sqlStr = string.Empty;
            // Kind '1' is the value ISEableReport counts for Type '1' (ICSASN notices);
            // UpLoadFile2 writes kind '2' for outsourced ones.
            sqlStr += @"update ICSASNShippingReport set IsEable='0' where ASNCode=@ASNCode and InvCode=@InvCode and BatchCode=@BatchCode and EATTRIBUTE1='1'";
            sqlStr += @"
INSERT INTO ICSASNShippingReport
                            ( ID, ASNCode, InvCode, BatchCode, BatchCodeQty, VenCode, FileName, FilePath, CerateTime, CreateUser,IsEable,EATTRIBUTE1)
                    VALUES  ( newid(),@ASNCode,@InvCode,@BatchCode,@BatchCodeQty,@VenCode,@FileName,@FilePath,getdate(),@CreateUser,'1','1')";
            try
            {
                // Both statements run as one CmdExecuteNonQueryLi call; a non-positive result
                // reports a fixed failure message, and exceptions return their message.
                if (SqlHelper.CmdExecuteNonQueryLi(sqlStr,
                    new SqlParameter("@ASNCode", STNO ?? ""),
                    new SqlParameter("@InvCode", InvCode ?? ""),
                    new SqlParameter("@BatchCode", BatchCode ?? ""),
                    new SqlParameter("@BatchCodeQty", BatchCodeNum ?? ""),
                    new SqlParameter("@VenCode", VenCode ?? ""),
                    new SqlParameter("@FileName", FileName ?? ""),
                    new SqlParameter("@FilePath", PathName ?? ""),
                    new SqlParameter("@CreateUser", psotUser ?? "")) > 0)
                {
                }
                else
                {
                    result = "上传失败";
                }
            }
            catch (Exception e)
            {
                result = e.Message;
            }

            return result;
        }
        /// <summary>
        /// Same as UpLoadFile for outsourced notices, deactivating and inserting reports of kind
        /// '2'.
        /// </summary>
        public string UpLoadFile2(string STNO, string InvCode, string BatchCode, string VenCode, string BatchCodeNum, string FileName, string PathName)
        {
            string psotUser = OperatorProvider.Provider.GetCurrent().UserCode;
            string psotUsername = OperatorProvider.Provider.GetCurrent().UserName;
            string result = "";
            string sqlStr = string.Empty;
            sqlStr += @"update ICSASNShippingReport set IsEable='0' where ASNCode=@ASNCode and InvCode=@InvCode and BatchCode=@BatchCode and EATTRIBUTE1='2'";
            sqlStr += @"
INSERT INTO ICSASNShippingReport
                            ( ID, ASNCode, InvCode, BatchCode, BatchCodeQty, VenCode, FileName, FilePath, CerateTime, CreateUser,IsEable,EATTRIBUTE1)
                    VALUES  ( newid(),@ASNCode,@InvCode,@BatchCode,@BatchCodeQty,@VenCode,@FileName,@FilePath,getdate(),@CreateUser,'1','2')";
            try
            {
                if (SqlHelper.CmdExecuteNonQueryLi(sqlStr,
                    new SqlParameter("@ASNCode", STNO ?? ""),
                    new SqlParameter("@InvCode", InvCode ?? ""),
                    new SqlParameter("@BatchCode", BatchCode ?? ""),
                    new SqlParameter("@BatchCodeQty", BatchCodeNum ?? ""),
                    new SqlParameter("@VenCode", VenCode ?? ""),
                    new SqlParameter("@FileName", FileName ?? ""),
                    new SqlParameter("@FilePath", PathName ?? ""),
                    new SqlParameter("@CreateUser", psotUser ?? "")) > 0)
                {
                }
                else
                {
                    result = "上传失败";
                }
            }
            catch (Exception e)
            {
                result = e.Message;
            }

            return result;
        }

        /// <summary>
        /// Returns "0" when the ASNAudit setting read with an empty work point is non-blank and "1"
        /// otherwise; the same setting, read per work point, decides whether GetSTNO,
        /// GetSTNOByPerson and SaveICSASNAndDetail start headers at Status '2'.
        /// </summary>
        public string CheckIsASNAudit()
        {
            string isaudit = SqlHelper.GetSHDZDSHItemsDetails("ASNAudit", "");
            if(!string.IsNullOrWhiteSpace(isaudit))
            {
                return "0";
            }
            else 
            {
                return "1";
            }
        }
        /// <summary>
        /// Returns false when the vendor is enabled for report checking and the notice's count of
        /// active report files differs from its count of item-batch groups; every other case,
        /// including vendors not enabled, returns true.
        /// </summary>
        public bool ISEableReport(string Code,string VenCode,string Type)
        {
            bool result = true;
            string CheckStr = "";
            // A vendor is checked only if its code is an enabled item detail under the
            // Sys_SRM_Items entry with F_EnCode ANSReportEable.
            string StrSql2 = "SELECT * FROM Sys_SRM_ItemsDetail a " +
                            " LEFT JOIN Sys_SRM_Items b ON a.F_ItemId = b.F_Id"+
                            " WHERE b.F_EnCode = 'ANSReportEable'  and a.F_EnabledMark = '1' and F_ItemCode = @VenCode";
            DataTable dtVen = SqlHelper.GetDataTableBySql(StrSql2, new SqlParameter("@VenCode", VenCode ?? ""));
            if(dtVen.Rows.Count>0)
            {
                // Type '1' checks ICSASN against report kind '1', and any other Type checks
                // ICSOASN against kind '2'; both queries go in one batch and come back as two
                // tables.
                if (Type == "1")
                {
                    CheckStr = @" select b.InvCode,d.InvName ,b.BatchCode,b.BatchCodeNum,a.VenCode,e.VenName,c.FileName,c.CerateTime from dbo.ICSASN a
                                left join (select ASNCode,InvCode ,BatchCode,a.WorkPoint,sum(a.Quantity) as BatchCodeNum from dbo.ICSASNDetail a 
                                left join dbo.LANTAVIAInventoryLot b on a.LotNo=b.LotNo and a.WorkPoint=b.WorkPoint
                                left join dbo.LANTAVIAExtension c on b.ExtensionID=c.ID and b.WorkPoint=c.WorkPoint
                                 group by a.ASNCode,b.InvCode,c.BatchCode,a.WorkPoint)b on a.ASNCode=b.ASNCode and a.WorkPoint=b.WorkPoint
                                left join ICSASNShippingReport c on a.ASNCode=c.ASNCode and b.InvCode=c.InvCode and b.BatchCode=c.BatchCode and c.IsEable='1'
                                left join dbo.LANTAVIAInventory d on b.InvCode=d.InvCode and a.WorkPoint=d.WorkPoint
                                left join dbo.LANTAVIAVendor e on a.VenCode=e.VenCode and a.WorkPoint=e.WorkPoint
                                where a.ASNCode=@Code                    ";
                    CheckStr += @" select * from ICSASNShippingReport where ASNCode=@Code and   IsEable='1' and  EATTRIBUTE1='1'";
                }
                else
                {
                    CheckStr = @" select b.InvCode,d.InvName ,b.BatchCode,b.BatchCodeNum,a.VenCode,e.VenName,c.FileName,c.CerateTime from dbo.ICSOASN a
                                left join (select OASNCode,InvCode ,BatchCode,a.WorkPoint,sum(a.Quantity) as BatchCodeNum from dbo.ICSOASNDetail a 
                                left join dbo.LANTAVIAInventoryLot b on a.LotNo=b.LotNo and a.WorkPoint=b.WorkPoint
                                left join dbo.LANTAVIAExtension c on b.ExtensionID=c.ID and b.WorkPoint=c.WorkPoint
                                 group by a.OASNCode,b.InvCode,c.BatchCode,a.WorkPoint)b on a.OASNCode=b.OASNCode and a.WorkPoint=b.WorkPoint
                                left join ICSASNShippingReport c on a.OASNCode=c.ASNCode and b.InvCode=c.InvCode and b.BatchCode=c.BatchCode and c.IsEable='1'
                                left join dbo.LANTAVIAInventory d on b.InvCode=d.InvCode and a.WorkPoint=d.WorkPoint
                                left join dbo.LANTAVIAVendor e on a.VenCode=e.VenCode and a.WorkPoint=e.WorkPoint
                                where a.OASNCode=@Code                   ";
                    CheckStr += @" select * from ICSASNShippingReport where ASNCode=@Code and  IsEable='1' and  EATTRIBUTE1='2'";
                }
                DataSet dtResult = SqlHelper.GetDataSetBySql(CheckStr, new SqlParameter("@Code", Code ?? ""));
                // Only row counts are compared, not which item-batch has which file. Example:
                // three groups and two active reports give false. A notice without details still
                // yields one header row in the first table, so it needs one report to pass.
                if (dtResult.Tables[0].Rows.Count != dtResult.Tables[1].Rows.Count)
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the same query as GetWorkPoint, returning a blank row plus each work point that
        /// user accounts point at.
        /// </summary>
        public DataTable GetVendorBYQcc()
        {
            string roleCode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            string strSql = @"	select '' as WorkPointCode,'' as WorkPointName 
                            union all
                            SELECT distinct  (b.WorkPointCode),b.WorkPointName FROM Sys_SRM_User a 
                            LEFT JOIN Sys_WorkPoint b ON   a.F_Location=b.WorkPointCode where b.WorkPointCode is not null";

            DataTable dt = SqlHelper.GetDataTableBySql(strSql);
            return dt;
        }

        /// <summary>
        /// Returns "0" when the ASNByCarton setting, read with an empty work point, is non-blank
        /// and "1" otherwise, the same encoding CheckIsASNAudit uses.
        /// </summary>
        public string IsASNByCarton()
        {
            string isaudit = SqlHelper.GetSHDZDSHItemsDetails("ASNByCarton", "");
            if (!string.IsNullOrWhiteSpace(isaudit))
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
