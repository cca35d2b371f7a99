/*
 * Serves the advance shipping notice (ASN) screens. It reads ICSASN headers and ICSASNDetail lines
 * together with their lots, containers, purchase orders and inspection totals for paged grids and
 * exports. It also writes headers, details, lot records and shipping-report uploads. Every
 * statement is built as SQL text with SqlParameter values: comma-separated inputs are turned into
 * numbered parameters by AddInParameters, and batched writes give each row its own suffixed
 * parameter names inside one command. Most methods read the signed-in user from
 * OperatorProvider.Provider.GetCurrent() for work point (Location), role, vendor code and audit
 * fields. New ASN and lot numbers come from the Addins_GetSerialCode procedure through
 * GetSerialCode, and the ASNAudit setting decides whether a new header starts at status '2' or
 * '0'.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using AlviZo.Repository;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Code;
using AlviZo.Data;
using System.Data.Common;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Web;

namespace AlviZo.Application
{
    /// <summary>
    /// Repository() from the RepositoryFactory base pages the grid queries through
    /// FindTablePageBySql with the caller's Pagination. Every non-paged read and every write goes
    /// through the static SqlHelper instead.
    /// </summary>
    public class ASNManageApp : RepositoryFactory<LANTAVIAVendor>
    {

        /// <summary>
        /// Builds the paged ASN header grid for the signed-in user. It applies optional LIKE and
        /// range filters from queryJson, then a release-state filter on the derived status, then
        /// work-point and vendor scoping from the current operator. jqgridparam is passed by ref so
        /// the paging call can update it.
        /// </summary>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {
            string strParentId = string.Empty;
            DataTable dt = new DataTable();
            // Parsed once up front. The filters below index jparam by key, and a key absent from
            // the JSON gives null, so ToString on it throws. Every filter key read here must be
            // present, even when its value is empty.
            JObject jparam = queryJson.ToJObject();
            string sqlwhere = string.Empty;
            List<DbParameter> parameter = new List<DbParameter>();
            // The displayed status is derived: any LANTAVIADeliveryNotice row with the same
            // ASNCode forces '3', otherwise the stored ICSASN.Status is used. For example, a
            // header stored as '1' that already has a delivery notice shows '3'. The joins to e, f
            // and g fan each header out per detail lot and PO line only so InvCode and PoCode can
            // be filtered. None of their columns is selected, so DISTINCT folds the repeats back
            // toward one row per header. WHERE 1=1 lets every filter start with "and".
            string sql = @"SELECT distinct a.ID, a.ASNCode,a.VenCode,b.VenName AS VENDORNAME,w.WorkPointName,w.WorkPointCode,a.MUSERName,
                            a.MTIME,CONVERT(NVARCHAR(50),a.PlanArriveDate,23) as EXPARRIVALDATE,
                            CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END AS STATUS
                            ,a.EATTRIBUTE1,
                            CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END AS STATUSHidden
                            ,a.EATTRIBUTE2,a.EATTRIBUTE10,ISNULL(d.Quantity,0) AS Quantity,ISNULL(d.CountNum,0) as CountNum,convert(nvarchar(20),c.MTIME,120) DMTIME
                            FROM dbo.ICSASN a
						    LEFT JOIN (SELECT ISNULL(SUM(Quantity),0) AS Quantity,COUNT(*) AS CountNum,ASNCode,WorkPoint FROM  ICSASNDetail
						    GROUP BY ASNCode,WorkPoint) d on a.ASNCode=d.ASNCode and a.WorkPoint=d.WorkPoint
						    LEFT JOIN ICSASNDetail e  on a.ASNCode=e.ASNCode and a.WorkPoint=e.WorkPoint
							left join LANTAVIAInventoryLotDetail f on e.LotNo=f.LotNo and e.WorkPoint=f.WorkPoint
							left join LANTAVIAPurchaseOrder g on f.TransCode=g.POCode and f.TransSequence=g.Sequence and f.WorkPoint=g.WorkPoint
                            LEFT JOIN dbo.LANTAVIAVendor b ON a.VenCode=b.VenCode and a.WOrkPoint=b.WorkPoint
                            LEFT JOIN LANTAVIADeliveryNotice c ON a.ASNCode = c.ASNCode
                            LEFT JOIN Sys_WorkPoint w on a.WorkPoint=w.WorkPointCode 
                             WHERE 1=1";

            // STNO and VenCode are read only when queryJson has content. Both use LIKE with
            // wildcards on both sides, so A1 matches any code containing A1.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(jparam["STNO"].ToString()))
                {
                    sql += " and a.ASNCode like '%'+@STNO+'%' ";
                    parameter.Add(new SqlParameter("@STNO", jparam["STNO"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jparam["VenCode"].ToString()))
                {
                    sql += " and a.VenCode like '%'+@VenCode+'%' ";
                    parameter.Add(new SqlParameter("@VenCode", jparam["VenCode"].ToString()));
                }
            }

            // The filters from here on sit outside the queryJson check. They run on whatever
            // ToJObject returned and need the VenName, TimeFrom, TimeTo, InvCode, PoCode,
            // MUSERName and ReleaseState keys to exist.
            if (!string.IsNullOrWhiteSpace(jparam["VenName"].ToString()))
            {
                sql += " and b.VenName like '%'+@VenName+'%' ";
                parameter.Add(new SqlParameter("@VenName", jparam["VenName"].ToString()));
            }
            // TimeFrom and TimeTo are bound as strings and compared with the datetime MTIME, so
            // SQL Server converts them. A date-only TimeTo is read as midnight at the start of
            // that day, which leaves out later times on that day.
            if (!string.IsNullOrWhiteSpace(jparam["TimeFrom"].ToString()))
            {
                sql += " and a.MTIME >= @TimeFrom ";
                parameter.Add(new SqlParameter("@TimeFrom", jparam["TimeFrom"].ToString()));
            }
            if (!string.IsNullOrWhiteSpace(jparam["TimeTo"].ToString()))
            {
                sql += " and a.MTIME <= @TimeTo ";
                parameter.Add(new SqlParameter("@TimeTo", jparam["TimeTo"].ToString()));
            }
            // InvCode and PoCode filter on g, the purchase order line reached from each detail lot
            // through LANTAVIAInventoryLotDetail. A header matches when any one of its lots
            // belongs to a matching PO line.
            if (!string.IsNullOrWhiteSpace(jparam["InvCode"].ToString()))
            {
                sql += " and g.InvCode like '%'+@InvCode+'%' ";
                parameter.Add(new SqlParameter("@InvCode", jparam["InvCode"].ToString()));
            }
            if (!string.IsNullOrWhiteSpace(jparam["PoCode"].ToString()))
            {
                sql += " and g.POCode like '%'+@PoCode+'%' ";
                parameter.Add(new SqlParameter("@PoCode", jparam["PoCode"].ToString()));
            }
            if (!string.IsNullOrWhiteSpace(jparam["MUSERName"].ToString()))
            {
                sql += " and a.MUSERName like '%'+@MUSERName+'%' ";
                parameter.Add(new SqlParameter("@MUSERName", jparam["MUSERName"].ToString()));
            }
            // Filters on the same CASE expression as the STATUS column, so the filter and the
            // displayed state agree. Each of the values '0' to '4' selects one state, and any
            // other value adds no condition.
            if (!string.IsNullOrWhiteSpace(jparam["ReleaseState"].ToString()))
            {
                string relser = jparam["ReleaseState"].ToString();
                if (relser == "0")
                    sql += " AND CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END = '0'";
                else if (relser == "1")
                    sql += " and CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END = '1'";
                else if (relser == "2")
                    sql += " and CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END = '2'";
                else if (relser == "3")
                {
                    sql += " and CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END='3'";
                }
                else if (relser == "4")
                    sql += " and CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END = '4'";
            }
            // Non-admin users see only their own work points. Location is placed into the IN list
            // after its trailing comma is trimmed, so it must already be written as SQL list
            // items.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                sql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            // Any role code containing 'Vendor' is further restricted to the operator's own vendor
            // code, on top of the work-point limit.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                sql += " and a.VenCode='" + OperatorProvider.Provider.GetCurrent().VenCode + "'";
            }
            // The organisation parent id and the temp-leader flag of the current user together
            // choose the paging path below.
            strParentId = SqlHelper.Organize_F_ParentId(AlviZo.Code.OperatorProvider.Provider.GetCurrent().UserCode);// 调用组织架构的子节点函数


            Boolean isTempLeader = SqlHelper.IsTempLeader(AlviZo.Code.OperatorProvider.Provider.GetCurrent().UserCode);

            // A non-blank parent id other than '0', for a user who is not a temp leader, sends the
            // query with that id to FindTablePageBySql_OtherTemp; the same sql string goes in
            // twice. Every other case pages it through the repository.
            if (!string.IsNullOrWhiteSpace(strParentId) && strParentId != "0" && isTempLeader == false)
            {
                return SqlHelper.FindTablePageBySql_OtherTemp(sql.ToString(), sql, strParentId, parameter.ToArray(), ref jqgridparam);
            }
            else
            {
                return Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
            }
        }
        /// <summary>
        /// Header grid variant limited to stored status '1' or '2', with an ISRK column and filters
        /// on inventory name and code. Scoping and the choice of paging path follow GetGridJson.
        /// </summary>
        public DataTable GetGridJsonAdmin(string queryJson, ref Pagination jqgridparam)
        {
            string strParentId = string.Empty;
            DataTable dt = new DataTable();
            JObject jparam = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            // Unlike GetGridJson, c is joined on both ASNCode and WorkPoint, so a delivery notice
            // in another work point does not turn the derived status to '3'. ISRK takes the yes
            // literal when any detail lot of the header has a LANTAVIAWareHouseLotInfoLog row.
            // ISRK is part of the DISTINCT list, so a header whose lots differ on that point can
            // appear twice, once per value.
            string sql = @"SELECT  distinct a.ID, a.ASNCode,a.venCode,b.VenName ,CONVERT(NVARCHAR(50),a.Mtime,23)                as CREATETIME,w.WorkPointName,w.WorkPointCode,ISNULL(d.Quantity,0) AS Quantity,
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

            // As in GetGridJson, only STNO and VenCode depend on queryJson being non-blank. The
            // keys read after this block must exist in the parsed object.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(jparam["STNO"].ToString()))
                {
                    sql += " and a.ASNCode like '%'+@STNO+'%' ";
                    parameter.Add(new SqlParameter("@STNO", jparam["STNO"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jparam["VenCode"].ToString()))
                {
                    sql += " and a.venCode like '%'+@VenCode+'%' ";
                    parameter.Add(new SqlParameter("@VenCode", jparam["VenCode"].ToString()));
                }
            }

            if (!string.IsNullOrWhiteSpace(jparam["VenName"].ToString()))
            {
                sql += " and b.VenName like '%'+@VenName+'%' ";
                parameter.Add(new SqlParameter("@VenName", jparam["VenName"].ToString()));
            }
            // InvName and InvCode filter through o, the inventory record of the PO line behind
            // each detail lot. A header matches if any of its lots does.
            if (!string.IsNullOrWhiteSpace(jparam["InvName"].ToString()))
            {
                sql += " and o.InvName like '%'+@InvName+'%' ";
                parameter.Add(new SqlParameter("@InvName", jparam["InvName"].ToString()));
            }
            if (!string.IsNullOrWhiteSpace(jparam["InvCode"].ToString()))
            {
                sql += " and o.InvCode like '%'+@InvCode+'%' ";
                parameter.Add(new SqlParameter("@InvCode", jparam["InvCode"].ToString()));
            }
            if (!string.IsNullOrWhiteSpace(jparam["TimeFrom"].ToString()))
            {
                sql += " and a.Mtime >= @TimeFrom ";
                parameter.Add(new SqlParameter("@TimeFrom", jparam["TimeFrom"].ToString()));
            }
            if (!string.IsNullOrWhiteSpace(jparam["TimeTo"].ToString()))
            {
                sql += " and a.Mtime <= @TimeTo ";
                parameter.Add(new SqlParameter("@TimeTo", jparam["TimeTo"].ToString()));
            }

            // The base WHERE already keeps only stored status '1' or '2'. Choosing '3' here
            // therefore returns headers stored as '1' or '2' that have a delivery notice in the
            // same work point. Choosing '1' or '2' returns those without one, and other values add
            // nothing.
            if (!string.IsNullOrWhiteSpace(jparam["ReleaseState"].ToString()))
            {
                string relser1 = jparam["ReleaseState"].ToString();
                if (relser1 == "1")
                    sql += " and CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END = '1'";
                else if (relser1 == "2")
                    sql += " and CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END = '2'";
                else if (relser1 == "3")
                    sql += " and CASE WHEN c.DNCode IS NULL THEN a.Status ELSE '3' END= '3'";
            }


            // Same scoping as GetGridJson: work points from Location for non-admins, plus the
            // vendor's own code for roles containing 'Vendor'.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                sql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                sql += " and a.venCode='" + OperatorProvider.Provider.GetCurrent().VenCode + "'";
            }
            strParentId = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);// 调用组织架构的子节点函数


            Boolean isTempLeader = SqlHelper.IsTempLeader(AlviZo.Code.OperatorProvider.Provider.GetCurrent().UserCode);

            // The paging path is chosen exactly as in GetGridJson, from the parent id and the
            // temp-leader flag.
            if (!string.IsNullOrWhiteSpace(strParentId) && strParentId != "0" && isTempLeader == false)
            {
                return SqlHelper.FindTablePageBySql_OtherTemp(sql.ToString(), sql, strParentId, parameter.ToArray(), ref jqgridparam);
            }
            else
            {
                return Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
            }
        }
        /// <summary>
        /// Lists the detail lots of one ASN in one work point, with item, container, extension and
        /// PO data, paged.
        /// </summary>
        public DataTable GetSubGridJson(string STNO, ref Pagination jqgridparam, string WorkPoint)
        {
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // GetEATTRIBUTE supplies extra column names qualified with alias e (the purchase
            // order). The trailing comma is trimmed because the list is spliced in as the last
            // item of the SELECT.
            string EDate = AlviZo.Data.Extensions.SqlHelper.GetEATTRIBUTE("LANTAVIAPurchaseOrder", "e").TrimEnd(',');
            // x is the lot's container of type ContainerType01, and y is that container's parent
            // of type ContainerType04; they are returned as XH and ZB. ISRK is the yes literal
            // when a warehouse log row with BusinessCode '1' and EATTRIBUTE1 not '1' exists for
            // the lot. w is reached through the purchase order e, so the work-point name is empty
            // for a lot without a PO line. Only lots of TYPE '200', or whose EATTRIBUTE7 equals
            // the given literal, are listed.
            string sql = @"SELECT a.ID, a.LotNo,d.InvCode,d.InvName,x.ContainerCode as XH, 
                        y.ContainerCode  as ZB,b.Quantity,
                         a.ASNCode,f.BatchCode,f.ProjectCode,m.TransCode,m.TransSequence,d.InvDesc
                         ,d.ClassName,d.InvStd,w.WorkPointName,w.WorkPointCode,CASE WHEN p.LotNo IS NULL THEN  '否' ELSE '是' END ISRK
                         ," + EDate + @" 
                        FROM dbo.ICSASNDetail a 
                        LEFT JOIN dbo.LANTAVIAInventoryLot b ON a.LotNo =b.LotNo AND a.WorkPoint=b.WorkPoint
                        left join LANTAVIAExtension f on b.ExtensionID=f.ID and b.WorkPoint=f.WorkPoint  
                        left join LANTAVIAInventoryLotDetail m on b.LotNo=m.LotNo and b.WorkPoint=m.WorkPoint
                        LEFT JOIN dbo.LANTAVIAContainerLot c ON b.LotNo=c.LotNo AND a.WorkPoint=c.WorkPoint
                        LEFT JOIN dbo.LANTAVIAInventory d ON b.InvCode=d.InvCode AND a.WorkPoint=d.WorkPoint
                        LEFT JOIN dbo.LANTAVIAPurchaseOrder e ON m.TransCode=e.POCode AND m.TransSequence=e.Sequence AND a.WorkPoint=e.WorkPoint
                        LEFT JOIN Sys_WorkPoint w on e.WorkPoint=w.WorkPointCode
                        LEFT JOIN LANTAVIAContainer X ON c.ContainerID=X.ID AND c.WorkPoint=x.WorkPoint and X.ContainerType='ContainerType01'
						left join LANTAVIAContainer y on X.ContainerID=y.ID and X.WorkPoint=y.WorkPoint and y.ContainerType='ContainerType04'
                        LEFT JOIN dbo.LANTAVIAWareHouseLotInfoLog  p ON a.LotNo=p.LotNo AND a.WorkPoint=p.WorkPoint AND p.BusinessCode='1'and isnull(p.EATTRIBUTE1,'')<>'1'
                            WHERE (b.TYPE='200' OR ISNULL(b.EATTRIBUTE7,'') ='入库前分批') AND  a.ASNCode=@STNO and a.WorkPoint=@WorkPoint ";
            // A null STNO or WorkPoint binds as an empty string, so the query still runs and can
            // match only rows stored with empty values.
            parameter.Add(new SqlParameter("@STNO", STNO ?? ""));
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));

            return Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Lists an ASN's detail lots with container, extension batch and PO line. Each row carries
        /// its ID twice, as ID and as ZJID, the key UpdateICSASNAndDetail reads back to tell kept
        /// details from new ones.
        /// </summary>
        public DataTable GetSubGridJson_Add(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            JObject jparam = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            string sql = @"SELECT a.ID,a.ID as ZJID, a.LOTNO,d.InvCode,d.InvName,g.ContainerCode,b.Quantity,
                           a.ASNCode,m.BatchCode,f.POCode,f.Sequence,d.InvDesc,d.ClassName,d.InvStd
                           FROM dbo.ICSASNDetail a 
                           LEFT JOIN dbo.LANTAVIAInventoryLot b ON a.LotNo =b.LotNo AND a.WorkPoint=b.WorkPoint
						   left join LANTAVIAExtension m on b.ExtensionID=m.ID and b.WorkPoint=m.WorkPoint
                           LEFT JOIN dbo.LANTAVIAContainerLot c ON a.LotNo=c.LotNo AND a.WorkPoint=c.WorkPoint
                            left join dbo.LANTAVIAContainer g on c.ContainerID=g.ID and a.WorkPoint=g.WorkPoint
                           LEFT JOIN dbo.LANTAVIAInventory d ON b.InvCode=d.InvCode AND a.WorkPoint=d.WorkPoint
						   left join LANTAVIAInventoryLotDetail e on b.LotNo=e.LotNo and b.WorkPoint=e.WorkPoint
                           LEFT JOIN dbo.LANTAVIAPurchaseOrder f ON e.TransCode=f.POCode AND e.TransSequence=f.Sequence and a.WorkPoint=f.WorkPoint
                           WHERE 1=1
                           AND  a.ASNCode=@STNO  and a.WorkPoint=@WorkPoint ";
            // STNO and WorkPoint must both be present in queryJson; a missing key gives null, and
            // ToString throws before any query runs.
            parameter.Add(new SqlParameter("@STNO", jparam["STNO"].ToString()));
            parameter.Add(new SqlParameter("@WorkPoint", jparam["WorkPoint"].ToString()));
            return Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Lists the lots packed in one carton for the current operator, optionally followed by
        /// further ICSITEMLot rows picked by ID, all in one paged result.
        /// </summary>
        public DataTable GetSubGridJson(string CartonNo, string queryJson, ref Pagination jqgridparam)
        {
            // Location, trimmed of its trailing comma, is bound here as a single value. A user
            // with several work points therefore matches only rows whose WorkPoint equals the
            // whole string.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            string sql = @"SELECT a.ID,c.ItemCODE,d.INVNAME,c.VenderLotNO,c.LOTQTY,c.TYPE
 FROM dbo.ICSITEMLot2Carton a 
 LEFT JOIN dbo.LANTAVIACarton b ON a.CartonNO=b.CartonNO AND a.WorkPoint=b.WorkPoint
 LEFT JOIN dbo.ICSITEMLot c ON a.LotNo_ID=c.ID AND a.WorkPoint=c.WorkPoint
 LEFT JOIN dbo.ICSINVENTORY d ON c.ItemCODE=d.INVCODE AND a.WorkPoint=d.WorkPoint
                            WHERE a.CartonNO=@CartonNo and a.WorkPoint=@WorkPoint";
            parameter.Add(new SqlParameter("@CartonNo", CartonNo ?? ""));
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            List<SqlParameter> idParameters = new List<SqlParameter>();
            // A non-empty queryJson is read as a comma-separated list of ICSITEMLot IDs, not as
            // JSON. Those lots are added with UNION ALL, so a lot that is also in the carton
            // appears twice.
            if (!string.IsNullOrEmpty(queryJson))
            {
                sql += @"UNION ALL
                        SELECT a.ID,a.ItemCODE,b.INVNAME,a.VenderLotNO,a.LOTQTY,a.TYPE FROM 
dbo.ICSITEMLot a 
LEFT JOIN dbo.ICSINVENTORY b ON a.ItemCODE=b.INVCODE AND a.WorkPoint=b.WorkPoint
                        WHERE a.ID IN (" + AddInParameters(queryJson.TrimEnd(','), "ID", idParameters) + ") and a.WorkPoint=@WorkPoint";
                // The ID parameters are collected in their own list while the text is built and
                // then appended, so their @ID_n names sit beside @CartonNo and @WorkPoint in one
                // array.
                parameter.AddRange(idParameters);
            }
            return Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Returns one purchase-order line with its item data and two running lot totals from
        /// ICSITEMLot, for the current operator's work point.
        /// </summary>
        public DataTable GetSubGridJsonByCreate(string POCode, string PORow)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // CreatedQty sums LOTQTY over every lot created against the PO line. InQty sums only
            // the lots whose LotNO has a LANTAVIAWareHouseLotInfo row. Example: lots of 10, 10 and
            // 5, where the first and last are warehoused, give CreatedQty 25 and InQty 15. A line
            // with no lots shows 0 for both through ISNULL.
            string sql = @"SELECT a.ID, a.POCode,a.PORow,a.PODate,a.ORDERNO,a.VenCode,a.VenName,a.InvCode,
b.INVNAME,b.INVSTD,b.INVDESC,b.INVUOM,a.Quantity,ISNULL(c.CreatedQty,0) AS CreatedQty,isnull(c.InQty,0) as InQty,a.WorkPoint
FROM dbo.ICSPO_PoMain a 
LEFT JOIN dbo.ICSINVENTORY b ON a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
LEFT JOIN (SELECT SUM(x.LOTQTY) CreatedQty,TransNO,TransLine,x.WorkPoint,
SUM(CASE WHEN y.LotNO IS NOT NULL THEN x.LOTQTY ELSE 0 END) AS InQty
FROM dbo.ICSITEMLot x
LEFT JOIN dbo.LANTAVIAWareHouseLotInfo y ON x.LotNO=y.LotNO AND x.WorkPoint=y.WorkPoint
GROUP BY TransNO,TransLine,x.WorkPoint) c ON a.POCode=c.TransNO AND a.PORow=c.TransLine AND a.WorkPoint=c.WorkPoint
WHERE 1=1
                            and a.POCode=@POCode and a.PORow=@PORow and a.WorkPoint=@WorkPoint";
            SqlParameter[] parameters = {
                new SqlParameter("@POCode", POCode ?? ""),
                new SqlParameter("@PORow", PORow ?? ""),
                new SqlParameter("@WorkPoint", WorkPoint ?? "")
            };
            // Not paged: SqlHelper returns the whole result table for the single line.
            return SqlHelper.GetDataTableBySql(sql.ToString(), parameters);
        }
        /// <summary>
        /// Asks Addins_GetSerialCode for a vendor lot number in table ICSITEMLotNo, column
        /// VendorLotNo, with length argument 2. The prefix is VenCode followed by today's date as
        /// eight digits (yyyyMMdd), and the procedure's result table is returned unchanged.
        /// </summary>
        public DataTable GetVendorLotNo(string VenCode, string WorkPoint)
        {
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            string dateTimeStr = DateTime.Now.ToString("yyyyMMdd");
            string sql = @"EXEC Addins_GetSerialCode @WorkPoint,'ICSITEMLotNo','VendorLotNo',@Pre,2";
            SqlParameter[] parameters = {
                new SqlParameter("@WorkPoint", WorkPoint ?? ""),
                new SqlParameter("@Pre", VenCode + dateTimeStr)
            };
            return SqlHelper.GetDataTableBySql(sql.ToString(), parameters);
        }
        /// <summary>
        /// Creates createPageCount ICSITEMLot rows for one PO line. Every lot holds minPackQty,
        /// except that the last may be cut down so the total equals thisCreateQty. All INSERTs go
        /// to the database in one batch, and SqlHelper's result for that batch is returned.
        /// </summary>
        public int CreateItemLotNo(string POCode, string PORow, string keyValue)
        {
            JObject jparam = keyValue.ToJObject();
            // keyValue must carry createPageCount, minPackQty, thisCreateQty and VendorLot. A
            // missing key throws on ToString, and a non-numeric value throws in Convert.
            int createPageCount = Convert.ToInt32(jparam["createPageCount"].ToString());
            decimal minPackQty = Convert.ToDecimal(jparam["minPackQty"].ToString());
            decimal thisCreateQty = Convert.ToDecimal(jparam["thisCreateQty"].ToString());
            decimal thisCreateNumQty = minPackQty;

            // Location is used untrimmed here, both for the serial number and as @WorkPoint in the
            // INSERT's WHERE. ICSPO_PoMain rows are therefore matched against the full Location
            // string.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            // Lot numbers are prefixed with the PO line's vendor code and the date as yyMMdd. If
            // the line is not found, GetVendorCode returns an empty string and the prefix is the
            // date alone.
            string VenCode = GetVendorCode(POCode, PORow, WorkPoint);
            string NowDate = VenCode + DateTime.Now.ToString("yyMMdd");
            string strInsertSql = string.Empty;
            string VendorLot = jparam["VendorLot"].ToString();
            string crName = OperatorProvider.Provider.GetCurrent().UserCode;
            string crCode = OperatorProvider.Provider.GetCurrent().UserName;

            // The quantity split happens only on the last pass, and only when createPageCount ×
            // minPackQty exceeds thisCreateQty; then the last lot gets the remainder. Example: 3
            // lots, pack 10, total 25 give 10, 10 and 25 − 20 = 5. With a total of 30 the product
            // is not greater, so all three stay 10. With 35 they also stay 10, and 30 is created.
            // A count of 0 or less builds no INSERT at all.
            for (int i = 0; i < createPageCount; i++)
            {
                if ((i + 1) == createPageCount)
                {
                    if (minPackQty * createPageCount > thisCreateQty)
                    {
                        thisCreateNumQty = thisCreateQty - minPackQty * (createPageCount - 1);
                    }
                }

                // Each lot draws its number from the serial procedure, with length 5, inside the
                // loop. The INSERTs run only after the loop, so every number is drawn before any
                // lot row exists.
                string LotNo = GetSerialCode(WorkPoint, "ICSITEMLot", "LotNO", NowDate, 5);
                // LotNo and the quantity are formatted into the text; vendor lot, user, work point
                // and PO keys are shared parameters. Item, PO code and row, and ORDERNO are copied
                // from the ICSPO_PoMain line, so if that line does not exist the SELECT yields no
                // row and nothing is inserted. Exdate is a fixed far-future literal, and TYPE is a
                // fixed text literal.
                strInsertSql += string.Format(@"INSERT INTO dbo.ICSITEMLot
                                ( ID ,LotNO ,ItemCODE ,TransNO ,TransLine ,VENDORITEMCODE ,VENDORCODE ,
                                VenderLotNO ,PRODUCTDATE ,LOTQTY ,ACTIVE ,Exdate ,WorkPoint ,
                                MUSER ,MUSERName ,MTIME ,TYPE,ORDERNO)
                                SELECT NEWID(),'{0}',InvCode,POCode,PORow,'',NULL,
                        		@VendorLot,GETDATE(),'{1}','Y','2999-12-31 00:00:00.000',@WorkPoint,
                        		@MUser,@MUserName,GETDATE(),'采购原料',ORDERNO
                        FROM dbo.ICSPO_PoMain WHERE POCode=@POCode AND PORow=@PORow AND WorkPoint=@WorkPoint", LotNo, thisCreateNumQty);
                strInsertSql += "\r\n";
            }
            // One parameter set serves every INSERT in the batch. This works because only LotNo
            // and quantity vary, and those are already written into the text.
            SqlParameter[] parameters = {
                new SqlParameter("@VendorLot", VendorLot),
                new SqlParameter("@WorkPoint", WorkPoint ?? ""),
                new SqlParameter("@MUser", crName ?? ""),
                new SqlParameter("@MUserName", crCode ?? ""),
                new SqlParameter("@POCode", POCode ?? ""),
                new SqlParameter("@PORow", PORow ?? "")
            };
            int ret = SqlHelper.ExecuteNonQuery(strInsertSql, parameters);

            return ret;
        }
        /// <summary>
        /// Runs Addins_GetSerialCode with a work point, table, column, prefix and numeric length,
        /// and returns the first cell of its first result row as the new code.
        /// </summary>
        public string GetSerialCode(string workPointCode, string tbName, string colName, string Pre, int numLen)
        {
            string sql = "EXEC Addins_GetSerialCode @WorkPointCode,@TbName,@ColName,@Pre,@NumLen";
            SqlParameter[] parameters = {
                new SqlParameter("@WorkPointCode", workPointCode ?? ""),
                new SqlParameter("@TbName", tbName ?? ""),
                new SqlParameter("@ColName", colName ?? ""),
                new SqlParameter("@Pre", Pre ?? ""),
                new SqlParameter("@NumLen", numLen)
            };

            // An empty result table makes Rows[0] throw. A DBNull first cell becomes an empty
            // string through ToString.
            return SqlHelper.GetDataTableBySql(sql, parameters).Rows[0][0].ToString();
        }
        /// <summary>
        /// Looks up the vendor of one PO line. An empty string comes back when no table or no row
        /// is returned, and only the first row is read if several match.
        /// </summary>
        public string GetVendorCode(string POCode, string PORow, string WorkPoint)
        {
            string sql = @"SELECT VenCode FROM dbo.ICSPO_PoMain
                            WHERE POCode=@POCode AND PORow=@PORow AND WorkPoint=@WorkPoint";
            SqlParameter[] parameters = {
                new SqlParameter("@POCode", POCode ?? ""),
                new SqlParameter("@PORow", PORow ?? ""),
                new SqlParameter("@WorkPoint", WorkPoint ?? "")
            };
            DataTable dt = SqlHelper.GetDataTableBySql(sql, parameters);
            string VeNCode = string.Empty;
            if (dt != null && dt.Rows.Count > 0)
            {
                VeNCode = dt.Rows[0][0].ToString();
            }
            return VeNCode;
        }
        /// <summary>
        /// Removes the selected ASN detail rows by ID, after first removing every detail whose lot
        /// shares a container with one of them. Returns an empty string on success, or the message
        /// of a failure in the second DELETE.
        /// </summary>
        public string DeleteInfo(string keyValue, string WorkPoint)
        {
            string ReturnStr = "";
            List<SqlParameter> parameters = new List<SqlParameter>();
            // First pass: from the selected detail IDs, find their lots' ContainerIDs in the given
            // work point, then every lot in those containers, then every ICSASNDetail row holding
            // those lots, and delete them. Example: picking one detail whose lot sits in a box
            // with two other lots deletes all three details. The outer levels carry no WorkPoint
            // condition. An exception here is not caught and leaves the method.
            string sql = string.Format(@" DELETE FROM dbo.ICSASNDetail
 WHERE ID IN (
  SELECT ID FROM dbo.ICSASNDetail WHERE LotNo IN (
  SELECT LotNo FROM dbo.LANTAVIAContainerLot WHERE ContainerID IN (
 SELECT a.ContainerID 
 FROM dbo.LANTAVIAContainerLot a 
 LEFT JOIN dbo.ICSASNDetail b ON a.LotNO=b.LotNo AND a.WorkPoint=b.WorkPoint
 WHERE b.ID IN ({0}) AND a.WorkPoint=@WorkPoint)
 ))", AddInParameters(keyValue.TrimEnd(','), "ID", parameters));
            parameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());

            // A new list is built so the second statement gets its own @ID_n set. Reusing the
            // first list would add a second @WorkPoint and a second @ID_0 to one command.
            parameters = new List<SqlParameter>();
            // Second pass deletes the selected rows themselves. It is needed for details whose lot
            // is in no container, which the first pass cannot reach through LANTAVIAContainerLot.
            sql = string.Format(@" DELETE
 FROM dbo.ICSASNDetail
 WHERE ID IN ({0}) and WorkPoint =@WorkPoint ", AddInParameters(keyValue.TrimEnd(','), "ID", parameters));
            parameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            try
            {
                SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());
            }
            catch (Exception ex)
            {
                ReturnStr = ex.Message;
            }
            return ReturnStr;
        }
        /// <summary>
        /// Stamps MTIME and EATTRIBUTE1 on one ASN header. keyValue must be at least two characters
        /// long, because its first and last characters are cut off before splitting; shorter or
        /// null input throws.
        /// </summary>
        public string UpdateSTNO(string keyValue, string WorkPoint, string EATTRIBUTE1)
        {
            string ReturnStr = "";
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string[] asncodeArr = keyValue.Split(',');
            string sql = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();
            // IN (@WorkPoint) holds one bound value, so it matches only rows whose WorkPoint
            // equals the whole WorkPoint string.
            sql = @"UPDATE ICSASN SET MTIME = getdate(),EATTRIBUTE1=@EATTRIBUTE1 WHERE ASNCode = {0} AND WorkPoint in (@WorkPoint)";
            // Only the first comma-separated element left after the cut is used. It becomes
            // @ASNCode_0, and later elements are ignored.
            sql = string.Format(sql, AddInParameters(asncodeArr[0].TrimStart(',').TrimEnd(','), "ASNCode", parameters));
            parameters.Add(new SqlParameter("@EATTRIBUTE1", EATTRIBUTE1 ?? ""));
            parameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());
            return ReturnStr;
        }

        /// <summary>
        /// Deletes ASN headers and their details unless any of them already has a
        /// LANTAVIADeliveryNotice. In that case nothing is deleted, and one message per blocking
        /// code is joined into the return value. An empty string means the delete ran.
        /// </summary>
        public string DeleteSTNO(string keyValue, string WorkPoint, string EATTRIBUTE1)
        {
            string ReturnStr = "";
            // As in UpdateSTNO, the first and last characters of keyValue are dropped before it is
            // split into ASNCode parameters.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string sql = string.Empty;
            List<SqlParameter> selectParameters = new List<SqlParameter>();
            // The check has no work-point condition, so a delivery notice for the same code in any
            // work point blocks the delete.
            sql = @"SELECT ASNCode FROM dbo.LANTAVIADeliveryNotice WHERE ASNCode IN (" + AddInParameters(keyValue.TrimEnd(','), "ASNCode", selectParameters) + ")";
            DataTable dtb = SqlHelper.GetDataTableBySql(sql, selectParameters.ToArray());
            foreach (DataRow rows in dtb.Rows)
            {
                string hasId = rows["ASNCode"].ToString();
                if (!string.IsNullOrEmpty(hasId))
                {
                    ReturnStr = ReturnStr + "送货单号：" + hasId + "已生成到货单，无法删除！";
                }
            }
            if (string.IsNullOrEmpty(ReturnStr))
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                // Details are deleted before headers in the same batch. The {0} placeholder is
                // filled once and used by every statement, so they all share the same @ASNCode_n
                // parameters.
                sql = string.Format(@" DELETE FROM dbo.ICSASNDetail WHERE ASNCode IN ({0}) and WorkPoint in (@WorkPoint)
             DELETE FROM dbo.ICSASN WHERE ASNCode IN ({0}) and WorkPoint in (@WorkPoint)
             UPDATE ICSASN SET EATTRIBUTE1=@EATTRIBUTE1 WHERE ASNCode IN ({0}) and WorkPoint in (@WorkPoint)", AddInParameters(keyValue.TrimEnd(','), "ASNCode", parameters));
                parameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
                parameters.Add(new SqlParameter("@EATTRIBUTE1", EATTRIBUTE1 ?? ""));
                SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());
            }
            return ReturnStr;
        }

        /// <summary>
        /// Sets Status on every listed ASN code in every listed work point. Both arguments lose
        /// their first and last characters and are then split on commas. For example, keyValue
        /// [A1,A2] with WorkPoint [W1,W2] updates A1 and A2 in both W1 and W2.
        /// </summary>
        public int UpDateBySTNO(string keyValue, string Status, string WorkPoint)
        {
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string sql = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();
            sql = @"UPDATE ICSASN SET Status = @Status WHERE ASNCode IN ({0}) AND WorkPoint in({1})";
            // Both lists go into one parameter list under different prefixes, giving @ASNCode_0,
            // @ASNCode_1, @WorkPoint_0 and @WorkPoint_1 without name clashes. An empty list
            // becomes IN (NULL), which matches no row.
            sql = string.Format(sql, AddInParameters(keyValue.TrimEnd(','), "ASNCode", parameters), AddInParameters(WorkPoint.TrimEnd(','), "WorkPoint", parameters));
            parameters.Add(new SqlParameter("@Status", Status ?? ""));
            return SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());
        }

        /// <summary>
        /// Applies a per-header EATTRIBUTE1 value from a JSON array of objects carrying
        /// EATTRIBUTE1, objArr (the ASN code) and WorkPoint, all in one batch. Returns an empty
        /// string, or the exception message.
        /// </summary>
        public string UpDateBySTNODH(string keyValue)
        {
            string ReturnStr = "";

            string sql = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();
            int index = 0;
            JArray fullData = (JArray)JsonConvert.DeserializeObject(keyValue);
            foreach (JObject obj in fullData)
            {
                // Each object gets its own parameters suffixed with its index. The first object
                // uses @EATTRIBUTE10, @ASNCode0 and @WorkPoint0, and the second uses
                // @EATTRIBUTE11. The suffix is always the whole index, so names never repeat.
                sql += string.Format(@"
                          UPDATE ICSASN SET EATTRIBUTE1 =  @EATTRIBUTE1{0}  WHERE ASNCode =  @ASNCode{0} AND WorkPoint = @WorkPoint{0} ", index);
                // A missing property gives a null token, and Convert.ToString turns it into an
                // empty string instead of throwing.
                parameters.Add(new SqlParameter("@EATTRIBUTE1" + index, Convert.ToString(obj["EATTRIBUTE1"])));
                parameters.Add(new SqlParameter("@ASNCode" + index, Convert.ToString(obj["objArr"])));
                parameters.Add(new SqlParameter("@WorkPoint" + index, Convert.ToString(obj["WorkPoint"])));
                index++;
            }
            try
            {
                SqlHelper.CmdExecuteNonQueryLi(sql, parameters.ToArray());
            }
            catch (Exception ex)
            {
                ReturnStr = ex.Message;
            }
            return ReturnStr;
        }

        /// <summary>
        /// Same statement and argument handling as UpDateBySTNO: both lists are stripped, split and
        /// matched in every combination.
        /// </summary>
        public int UpDateBySTNOAdmin(string keyValue, string Status, string WorkPoint)
        {
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string sql = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();
            sql = @"UPDATE ICSASN SET Status = @Status WHERE ASNCode IN ({0}) AND WorkPoint in({1})";
            sql = string.Format(sql, AddInParameters(keyValue.TrimEnd(','), "ASNCode", parameters), AddInParameters(WorkPoint.TrimEnd(','), "WorkPoint", parameters));
            parameters.Add(new SqlParameter("@Status", Status ?? ""));
            return SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());
        }
        /// <summary>
        /// Deletes ASN details and headers keyed by STNO in the operator's work point, unless any
        /// listed STNO already appears in ICSPOArrive. In that case the joined messages are
        /// returned and nothing is deleted.
        /// </summary>
        public string ChangeStatusBySTNO(string keyValue)
        {
            // Location is bound untrimmed as a single @WorkPoint value in the DELETE statements.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string ReturnStr = "";
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string sql = string.Empty;
            List<SqlParameter> selectParameters = new List<SqlParameter>();
            // keyValue has lost its first and last characters. The ICSPOArrive check looks at STNO
            // alone, across every work point.
            sql = @"SELECT STNO FROM dbo.ICSPOArrive WHERE STNO IN (" + AddInParameters(keyValue.TrimEnd(','), "STNO", selectParameters) + ")";
            DataTable dt = SqlHelper.GetDataTableBySql(sql, selectParameters.ToArray());
            foreach (DataRow row in dt.Rows)
            {
                string STNO = row["STNO"].ToString();
                if (!string.IsNullOrEmpty(STNO))
                {
                    ReturnStr = ReturnStr + "送货单号：" + STNO + "已生成到货单，无法删除！";
                }
            }
            if (string.IsNullOrEmpty(ReturnStr))
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                sql = string.Format(@"DELETE FROM dbo.ICSASNDETAIL WHERE STNO IN ({0}) and WorkPoint =@WorkPoint
            DELETE FROM dbo.ICSASN WHERE STNO IN ({0}) and WorkPoint =@WorkPoint", AddInParameters(keyValue.TrimEnd(','), "STNO", parameters));
                parameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
                SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());
            }
            return ReturnStr;
        }
        /// <summary>
        /// Deletes cartons and their lot mappings in the operator's work point, but only when none
        /// of their lots is already in an ICSASNDETAIL row; otherwise nothing is removed and a
        /// message is returned. keyValue loses its first and last characters before being split
        /// into CartonNo parameters.
        /// </summary>
        public string DeleteCartonNo(string keyValue)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            List<SqlParameter> selectParameters = new List<SqlParameter>();
            string ReturnStr = "";
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            // A single lot of any listed carton that appears in a detail row of the same work
            // point is enough to refuse the whole request, including the other cartons.
            string sql = string.Format(@"SELECT * FROM dbo.ICSASNDETAIL 
                                WHERE LOTNO IN (
                                SELECT LotNO FROM dbo.ICSITEMLot2Carton WHERE CartonNO in ({0}) and WorkPoint=@WorkPoint) and WorkPoint=@WorkPoint", AddInParameters(keyValue.TrimEnd(','), "CartonNo", selectParameters));
            selectParameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            DataTable dt = SqlHelper.GetDataTableBySql(sql, selectParameters.ToArray());
            if (dt == null || dt.Rows.Count <= 0)
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                // The carton rows and the mapping rows are deleted in one batch that shares the
                // @CartonNo_n parameters.
                sql = string.Format(@"DELETE FROM dbo.LANTAVIACarton WHERE CartonNO in ({0}) and WorkPoint=@WorkPoint
                                             DELETE FROM dbo.ICSITEMLot2Carton WHERE CartonNO in ({0})  and WorkPoint=@WorkPoint ", AddInParameters(keyValue.TrimEnd(','), "CartonNo", parameters));
                parameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
                SqlHelper.ExecuteNonQuery(sql, parameters.ToArray());
            }
            else
            {
                ReturnStr = "所选箱号中已有加入送货单中，请先在送单号中删除！";
            }
            return ReturnStr;
        }
        /// <summary>
        /// Lists inventory lots that can still be added to an ASN in one work point, with optional
        /// LIKE filters from queryJson and an exact vendor match.
        /// </summary>
        public DataTable GetInfoBySelectItemCode(string queryJson, ref Pagination jqgridparam, string WorkPoint)
        {
            JObject jparam = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            // A lot qualifies when it is in no ASN detail, is in no container, has an empty
            // EATTRIBUTE1, is TYPE '200', and has a LANTAVIAWareHouseLotInfo row. e.Status <> '3'
            // also drops lots with no matching purchase order, because a comparison with NULL is
            // not true.
            string sql = @"SELECT a.ID, a.LotNO,d.InvCode,d.InvName,a.Quantity,a.TYPE,
g.ProjectCode,e.POCode,e.Sequence,d.InvDesc,d.ClassName,d.INVSTD,g.BatchCode,a.Amount,a.WorkPoint
 FROM dbo.LANTAVIAInventoryLot a 
 left join LANTAVIAExtension g on a.ExtensionID=g.ID and a.WorkPoint=g.WorkPoint
 LEFT JOIN dbo.LANTAVIAContainerLot b ON a.LotNo=b.LotNo AND a.WorkPoint=b.WorkPoint
 LEFT JOIN dbo.ICSASNDetail c ON a.LotNO=c.LotNO AND a.WorkPoint=c.WorkPoint
 LEFT JOIN dbo.LANTAVIAInventory d ON a.InvCode=d.InvCode AND a.WorkPoint=d.WorkPoint
 left join LANTAVIAInventoryLotDetail f on a.LotNo=f.LotNo and a.WorkPoint=f.WorkPoint
 LEFT JOIN dbo.LANTAVIAPurchaseOrder e ON f.TransCode=e.POCode AND f.TransSequence=e.Sequence 
 LEFT JOIN dbo.LANTAVIAWareHouseLotInfo W ON A.LotNo=W.LotNo
 WHERE c.LotNo is null and  B.LotNo  IS NULL and ISNULL(a.EATTRIBUTE1,'') ='' and a.Type='200' AND e.Status<>'3'
 AND w.LotNo is not null ";
            if (!string.IsNullOrEmpty(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(jparam["InvCode"].ToString()))
                {
                    sql = sql + " and d.InvCode like '%'+@InvCode+'%'";
                    parameter.Add(new SqlParameter("@InvCode", jparam["InvCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jparam["InvName"].ToString()))
                {
                    sql = sql + " and d.InvName like '%'+@InvName+'%'";
                    parameter.Add(new SqlParameter("@InvName", jparam["InvName"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jparam["OrderNo"].ToString()))
                {
                    // OrderNo is matched against the extension's ProjectCode, and TransLine is
                    // matched with LIKE against the PO Sequence.
                    sql = sql + " and g.ProjectCode like '%'+@OrderNo+'%'";
                    parameter.Add(new SqlParameter("@OrderNo", jparam["OrderNo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jparam["TransNo"].ToString()))
                {
                    sql = sql + " and e.POCode like '%'+@TransNo+'%'";
                    parameter.Add(new SqlParameter("@TransNo", jparam["TransNo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jparam["TransLine"].ToString()))
                {
                    sql = sql + " and e.Sequence like '%'+@TransLine+'%'";
                    parameter.Add(new SqlParameter("@TransLine", jparam["TransLine"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jparam["VenCode"].ToString()))
                {
                    // VenCode is an exact match on the PO's vendor, unlike the LIKE filters above.
                    sql = sql + " and e.VenCode=@VenCode";
                    parameter.Add(new SqlParameter("@VenCode", jparam["VenCode"].ToString()));
                }
            }
            // The work-point condition is appended last and is always present. A null WorkPoint
            // binds as an empty string.
            sql = sql + " and a.WorkPoint=@WorkPoint";
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            return Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Returns the vendor codes that have SRM users, with their names, preceded by one row of
        /// empty strings. Non-admins see only vendors in their work points.
        /// </summary>
        public DataTable GetVendor()
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string sql = @"select '' as F_VenCode,'' as cVenName 
union all
SELECT DISTINCT a.F_VenCode,isnull(b.VenName,'') as cVenName FROM dbo.Sys_SRM_User a 
                            LEFT JOIN dbo.LANTAVIAVendor b ON a.F_VenCode=b.VenCode and a.F_Location=b.WorkPoint
                            WHERE a.F_VenCode IS NOT NULL AND a.F_VenCode <>''";
            string roleencode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            // The work-point filter is on b, the left-joined vendor table. For non-admins, users
            // whose vendor has no LANTAVIAVendor row in those work points therefore drop out.
            if (roleencode != "admin")
            {
                sql += " and b.WorkPoint in(" + WorkPoint.TrimEnd(',') + ")";
            }
            DataTable dt = SqlHelper.GetDataTableBySql(sql, null);
            return dt;
        }

        /// <summary>
        /// Returns ASN codes in stored status '2', preceded by an empty row. Non-admins are limited
        /// to their work points, and a non-blank VenCode limits the list to that vendor. Both
        /// columns hold the ASN code.
        /// </summary>
        public DataTable GetASNCode(string VenCode)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string sql = @"
							select '' as F_VenCode,'' as cVenName 
                            union all
	                        SELECT asncode AS F_VenCod,asncode AS cVenName FROM icsasn a WHERE status='2'";
            string roleencode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            if (roleencode != "admin")
            {
                sql += " and a.WorkPoint in(" + WorkPoint.TrimEnd(',') + ")";
            }
            if (!string.IsNullOrWhiteSpace(VenCode))
            {
                sql += " AND vencode=@VenCode";
            }
            // @VenCode is supplied even when its condition is not appended, so one parameter array
            // works for both shapes of the query.
            DataTable dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@VenCode", VenCode ?? "") });
            return dt;
        }
        /// <summary>
        /// Returns each work point that at least one SRM user is located in, preceded by an empty
        /// row; the query text is the same for every role.
        /// </summary>
        public DataTable GetWorkPoint()
        {
            string roleencode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            string sql = @"					select '' as WorkPointCode,'' as WorkPointName 
union all
SELECT distinct  (b.WorkPointCode),b.WorkPointName FROM Sys_SRM_User a 
                           LEFT JOIN Sys_WorkPoint b ON   a.F_Location=b.WorkPointCode where b.WorkPointCode is not null";
            DataTable dt = SqlHelper.GetDataTableBySql(sql, null);
            return dt;
        }
        /// <summary>
        /// Creates a new ASN header for the signed-in vendor and returns its code, or an empty
        /// string for an operator without a vendor code.
        /// </summary>
        public string GetSTNO(string WorkPoint)
        {
            string STNO = string.Empty;
            string VendorCode = OperatorProvider.Provider.GetCurrent().VenCode; 
            // The WorkPoint argument is replaced by the operator's Location with its trailing
            // comma trimmed, so the caller's value is not used.
            WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            if (!string.IsNullOrEmpty(VendorCode))
            {
                string strYear = DateTime.Now.ToString("yy");
                // The prefix is 'DN' + vendor code + two-digit year. Vendor V01, for example,
                // gives DNV01 followed by the year digits, and GetSerialCode is asked for a number
                // part of length 5.
                string strSNHeader = "DN" + VendorCode + strYear;
                STNO = GetSerialCode(WorkPoint, "ICSASN", "STNO", strSNHeader, 5);
            }
            if (!string.IsNullOrEmpty(STNO))
            {
                string sql = string.Empty;
                string crName = OperatorProvider.Provider.GetCurrent().UserCode;
                string crCode = OperatorProvider.Provider.GetCurrent().UserName;
                string status = "";
				// When the ASNAudit setting is non-blank the header starts at status '2',
				// otherwise at '0'. GetSTNOByPerson and SaveICSASNAndDetail apply the same rule.
				string AsnAudit = SqlHelper.GetSHDZDSHItemsDetails("ASNAudit", WorkPoint);
                if (!string.IsNullOrWhiteSpace(AsnAudit))
                {
                    status = "2";
                }
                else
                {
                    status = "0";
                }
                // VendorCode fills both MUSER and VenCode through the single @VenCode parameter,
                // while MUSERNAME takes the operator's UserName.
                sql = @"INSERT INTO dbo.ICSASN( ID ,MTIME,MUSER,MUSERNAME ,ASNCode ,VenCode ,WorkPoint,Status)
                    VALUES  (NEWID(),GETDATE(),@VenCode,@MUserName,@STNO,@VenCode," + WorkPoint + ",@Status)";
                SqlParameter[] insertParameters = {
                    new SqlParameter("@VenCode", VendorCode ?? ""),
                    new SqlParameter("@MUserName", crCode ?? ""),
                    new SqlParameter("@STNO", STNO),
                    new SqlParameter("@Status", status)
                };
                // A failed insert surfaces as a new Exception carrying only the original message.
                // The serial number has already been drawn by then.
                try
                {
                    SqlHelper.ExecuteNonQuery(sql, insertParameters);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
            return STNO;
        }

        /// <summary>
        /// Creates a new ASN header for a given vendor and work point and returns its code. Unlike
        /// GetSTNO, it takes both values from its arguments and records the operator's UserCode as
        /// MUSER.
        /// </summary>
        public string GetSTNOByPerson(string VenCode, string ExpArrivalDate, string WorkPoint)
        {
            string STNO = string.Empty;
            string strYear = DateTime.Now.ToString("yy");
            string strSNHeader = "DN" + VenCode + strYear;
            // A null VenCode adds nothing to the prefix, which leaves 'DN' plus the year.
            // WorkPoint goes to the serial procedure as given.
            STNO = GetSerialCode(WorkPoint, "ICSASN", "STNO", strSNHeader, 5);
            if (!string.IsNullOrEmpty(STNO))
            {
                string sql = string.Empty;
                string crName = OperatorProvider.Provider.GetCurrent().UserCode;
                string crCode = OperatorProvider.Provider.GetCurrent().UserName;
                string status = "";
                string AsnAudit = SqlHelper.GetSHDZDSHItemsDetails("ASNAudit", WorkPoint);
                if (!string.IsNullOrWhiteSpace(AsnAudit))
                {
                    status = "2";
                }
                else
                {
                    status = "0";
                }
                sql = @"INSERT INTO dbo.ICSASN
                        ( ID ,ASNCode,VenCode,Status ,MUSER ,MUSERName ,MTIME,WorkPoint)
				VALUES  (NEWID(),@STNO,@VenCode,@Status,@MUser,@MUserName,getdate(),@WorkPoint)";
                SqlParameter[] parameters = {
                    new SqlParameter("@STNO", STNO),
                    new SqlParameter("@VenCode", VenCode ?? ""),
                    new SqlParameter("@Status", status),
                    new SqlParameter("@MUser", crName ?? ""),
                    new SqlParameter("@MUserName", crCode ?? ""),
                    new SqlParameter("@WorkPoint", WorkPoint ?? "")
                };
                try
                {
                    SqlHelper.ExecuteNonQuery(sql, parameters);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
            return STNO;
        }
        /// <summary>
        /// Adds the selected inventory lots (comma-separated LANTAVIAInventoryLot IDs in JsonData)
        /// to ASN STNO with one INSERT ... SELECT. Returns an empty string; failures are rethrown
        /// with the original message.
        /// </summary>
        public string CheckSTNO_ItemCode(string JsonData, string STNO, string WorkPoint)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            string crName = OperatorProvider.Provider.GetCurrent().UserCode;
            string crCode = OperatorProvider.Provider.GetCurrent().UserName;

            string strInsertSql = string.Empty;
            // Sequence is ROW_NUMBER partitioned by LotNO, so it restarts for every lot; three
            // different lots therefore each get Sequence 1. Amount is Quantity times the lot's
            // Amount, and DN quantity and amount start at 0.
            strInsertSql = @"INSERT INTO dbo.ICSASNDetail
                            ( ID ,ASNCode ,Sequence ,MUSER ,
                             LotNo , Quantity ,Amount ,DNQuantity ,DNAmount ,MUSERName,
                               MTIME,WorkPoint)
                    SELECT NEWID(),@STNO,ROW_NUMBER()over(partition by LotNO order by mtime desc),@MUser,
                    		a.LotNO,a.Quantity,a.Quantity*Amount as Amount,0,0,@MUserName,
                              getdate(),@WorkPointTrim
                    FROM dbo.LANTAVIAInventoryLot a 
                    WHERE a.ID IN (" + AddInParameters(JsonData.TrimEnd(','), "ID", parameters) + ")";
            parameters.Add(new SqlParameter("@STNO", STNO ?? ""));
            parameters.Add(new SqlParameter("@MUser", crName ?? ""));
            parameters.Add(new SqlParameter("@MUserName", crCode ?? ""));
            // The JsonData IDs are not limited by work point. The stored WorkPoint is the given
            // one with a trailing comma trimmed, and a null WorkPoint throws here.
            parameters.Add(new SqlParameter("@WorkPointTrim", WorkPoint.TrimEnd(',')));
            try
            {
                SqlHelper.ExecuteNonQuery(strInsertSql, parameters.ToArray());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Adds every lot of the selected containers (LANTAVIAContainer IDs) to ASN STNO with one
        /// INSERT ... SELECT. Returns an empty string, or rethrows the failure message.
        /// </summary>
        public string CheckSTNO_CartonNo(string JsonData, string STNO, string WorkPoint)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            string crName = OperatorProvider.Provider.GetCurrent().UserCode;
            string crCode = OperatorProvider.Provider.GetCurrent().UserName;

            string strInsertSql = string.Empty;
            // Sequence numbers all inserted rows 1..n by LotNO descending across the whole
            // selection; lots L1, L2 and L3, for example, get 3, 2 and 1. Quantity and Amount come
            // from the inventory lot b. Only each container's own lots, taken through
            // LANTAVIAContainerLot, are inserted.
            strInsertSql = @"INSERT INTO dbo.ICSASNDetail
                            ( ID ,ASNCode ,Sequence ,MUSER ,
                             LotNo , Quantity ,Amount ,DNQuantity ,DNAmount ,MUSERName,
                               MTIME,WorkPoint)
SELECT NEWID(),@STNO,ROW_NUMBER()over( order by b.LotNO desc),@MUser,
                    		a.LotNO,b.Quantity,b.Quantity*b.Amount as Amount,0,0,@MUserName
                              ,getdate(),@WorkPointTrim
                     FROM  LANTAVIAContainer d 
					 LEFT JOIN dbo.LANTAVIAContainerLot a ON a.ContainerID=d.ID
					 left JOIN dbo.LANTAVIAInventoryLot b ON a.LotNo=b.LotNo  AND a.WorkPoint=b.WorkPoint
                     LEFT JOIN dbo.LANTAVIAInventory c ON c.InvCode=b.InvCode  AND a.WorkPoint=c.WorkPoint
					 WHERE d.ID IN(" + AddInParameters(JsonData.TrimEnd(','), "ID", parameters) + ") and a.WorkPoint=@WorkPoint";
            parameters.Add(new SqlParameter("@STNO", STNO ?? ""));
            parameters.Add(new SqlParameter("@MUser", crName ?? ""));
            parameters.Add(new SqlParameter("@MUserName", crCode ?? ""));
            // Two forms of the work point are bound. @WorkPoint, as given, filters the container
            // lots, while the trimmed @WorkPointTrim is what gets stored. They differ only when
            // WorkPoint ends with a comma.
            parameters.Add(new SqlParameter("@WorkPointTrim", (WorkPoint ?? "").TrimEnd(',')));
            parameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            try
            {
                SqlHelper.ExecuteNonQuery(strInsertSql, parameters.ToArray());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return "";
        }

        /// <summary>
        /// 箱号列表
        /// </summary>
        public DataTable GetCartonGridJson(string queryJson, ref Pagination jqgridparam, string WorkPoint)
        {

            // Lists containers not yet used in any ASN, in one of two query shapes chosen by the
            // Type value in queryJson, then pages them. Type must be present in queryJson, since
            // it is read before the blank check.
            string strParentId = string.Empty;
            DataTable dt = new DataTable();


            JObject jparam = queryJson.ToJObject();
            string sqlwhere = string.Empty;
            List<DbParameter> parameter = new List<DbParameter>();
            // @WorkPoint is added first. The second query shape and the non-admin filter use it,
            // while the ContainerType01 shape has its work point written in as a literal.
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            string sql = string.Empty;
            if (jparam["Type"].ToString() == "ContainerType01")
            {
                // ContainerType01 shape. tablea holds type-01 containers whose lots are in no ASN
                // detail, with EATTRIBUTE1 '1', an empty parent ContainerID, and a vendor linked
                // to the current user in LANTAVIAUserVendor. tableb holds type-04 containers under
                // the same flags. The WHERE on tableb.ID makes the left join act as an inner join,
                // so a type-01 container is kept only when some type-04 container holds the same
                // InvCode, ProductDate, BatchCode and ProjectCode.
                sql = @"SELECT DISTINCT tablea.ContainerCode,tablea.ID,tablea.MUSERName, tablea.MTIME,tablea.F_ItemName,tablea.InvCode,tablea.InvName 
                        FROM (SELECT DISTINCT a.ContainerCode,Tef.BatchCode,Tef.ProjectCode,Tef.ProductDate, a.ID, a.MUSERName, a.MTIME, Dil.F_ItemName, d.InvCode,d.InvName,d.InvStd
                        FROM LANTAVIAContainer a
                        inner JOIN  dbo.LANTAVIAContainerLot c ON a.ID=c.ContainerID and a.WorkPoint=c.WorkPoint
                        LEFT join dbo.LANTAVIAInventoryLot lot on c.LotNo=lot.LotNo  and a.WorkPoint=lot.WorkPoint  and lot.Type='200'
 						left join LANTAVIAExtension Tef on lot.ExtensionID=Tef.ID and lot.WorkPoint=Tef.WorkPoint
                        left join Sys_SRM_ItemsDetail Dil on F_ItemId='6230217e-4413-4427-9bec-c67ba789eca9' and F_EnabledMark='1' and a.ContainerType=Dil.F_ItemCode
                        LEFT JOIN LANTAVIAInventory d ON d.InvCode=lot.InvCode AND d.WorkPoint=lot.WorkPoint
                        LEFT JOIN (SELECT b.ContainerID FROM dbo.ICSASNDETAIL a inner JOIN dbo.LANTAVIAContainerLot b ON a.LotNO =b.LotNO AND a.WorkPoint=b.WorkPoint) e ON a.id=e.ContainerID 
                        WHERE e.ContainerID IS null and a.EATTRIBUTE1='1'  and a.ContainerID='' and a.ContainerType='ContainerType01'  and a.WorkPoint='200'  and a.VendorCode in(select distinct VendorCode from [LANTAVIAUserVendor] where UserId='" + OperatorProvider.Provider.GetCurrent().UserCode + @"')) tablea
                      left join 
                     (select  a.ContainerCode,Tef.BatchCode,Tef.ProjectCode,Tef.ProductDate ,a.ID, b.InvCode, d.InvName ,d.InvStd
                        from LANTAVIAContainer a  
                        left join  dbo.LANTAVIAContainerLot c ON a.ID = c.ContainerID and a.WorkPoint = c.WorkPoint
                        left join LANTAVIAInventoryLot b on c.LotNo = b.LotNo and a.WorkPoint = b.WorkPoint and b.Type ='200'
						left join LANTAVIAExtension Tef on b.ExtensionID=Tef.ID and b.WorkPoint=Tef.WorkPoint
                        left join Sys_SRM_ItemsDetail Dil on F_ItemId = '6230217e-4413-4427-9bec-c67ba789eca9' and F_EnabledMark = '1' and a.ContainerType = Dil.F_ItemCode
                        LEFT JOIN  (select distinct TransNo  , TransLine ,vencode , ORDERNO , EATTRIBUTE6 ,POComplete , EATTRIBUTE3 ,cAddress from ICSITEMLot ) pomain
                        on b.TransCode = pomain.TransNO and b.TransSequence = pomain.TransLine
                        LEFT JOIN LANTAVIAInventory d ON d.InvCode = b.InvCode AND d.WorkPoint = b.WorkPoint
                        where a.EATTRIBUTE1='1'  and a.ContainerID='' and a.ContainerType='ContainerType04'  and a.WorkPoint='200') tableb
                        on tablea.InvCode =tableb.InvCode where tableb.ID is not null and tablea.ProductDate=tableb.ProductDate and tablea.BatchCode=tableb.BatchCode and tablea.ProjectCode=tableb.ProjectCode
                        group by  tablea.ContainerCode,tablea.ID,tablea.MUSERName, tablea.MTIME,tablea.F_ItemName,tablea.InvCode,tablea.InvName ";
            }
            else
            {
                // Other shape: outer containers a with EATTRIBUTE1 '1' and ContainerType 1 whose
                // child containers xz hold lots. The inner join on c drops containers whose
                // children hold no lot. A parent is still listed when at least one child has no
                // lot in an ASN detail.
                sql = @" SELECT DISTINCT a.ContainerCode,a.ID,
                       a.MUSERName, a.MTIME,Dil.F_ItemName
                        FROM LANTAVIAContainer a 
                       left join LANTAVIAContainer xz on a.ID=xz.ContainerID  and a.WorkPoint=xz.WorkPoint
                      inner JOIN  dbo.LANTAVIAContainerLot c ON xz.ID=c.ContainerID and xz.WorkPoint=c.WorkPoint
                      LEFT join dbo.LANTAVIAInventoryLot lot on c.LotNo=lot.LotNo  and a.WorkPoint=lot.WorkPoint  and lot.Type='200'
                      left join Sys_SRM_ItemsDetail Dil on F_ItemId='6230217e-4413-4427-9bec-c67ba789eca9' and F_EnabledMark='1'
                      and a.ContainerType =Dil.F_ItemCode
                       LEFT JOIN (SELECT b.ContainerID FROM dbo.ICSASNDETAIL a inner JOIN dbo.LANTAVIAContainerLot b ON a.LotNO =b.LotNO AND a.WorkPoint=b.WorkPoint) e ON  xz.ID=e.ContainerID
                       WHERE 
                       e.ContainerID IS NULL AND a.EATTRIBUTE1='1' AND a.ContainerType=1 and a.WorkPoint=@WorkPoint";

            }



            // Filters are collected in sqlwhere rather than appended at once, because in the
            // ContainerType01 shape they have to land inside tablea.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(jparam["CartonNo"].ToString()))
                {
                    sqlwhere += " and a.ContainerCode like '%'+@CartonNo+'%' ";
                    parameter.Add(new SqlParameter("@CartonNo", jparam["CartonNo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jparam["VenCode"].ToString()))
                {
                    sqlwhere += " and a.EATTRIBUTE8 = @VenCode ";
                    parameter.Add(new SqlParameter("@VenCode", jparam["VenCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jparam["Type"].ToString()))
                {
                    sqlwhere += " and a.ContainerType = @Type ";
                    parameter.Add(new SqlParameter("@Type", jparam["Type"].ToString()));
                }
            }

            // Non-admins get the bound work-point condition. In the second shape this repeats a
            // condition already in its WHERE.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                sqlwhere += " and a.WorkPoint=@WorkPoint";
            }
            // For ContainerType01, sqlwhere is spliced in just before ') tablea', so
            // a.ContainerCode, a.EATTRIBUTE8, a.ContainerType and a.WorkPoint refer to the type-01
            // container inside tablea. For the other shape, sqlwhere is appended at the end and
            // refers to the outer container.
            sql = jparam["Type"].ToString() == "ContainerType01" ? sql.Replace(") tablea", sqlwhere + ") tablea") : sql + sqlwhere;
            return Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Lists the lots mapped to one carton, with item, lot-detail, extension and PO warehouse
        /// columns, across the operator's work points, paged.
        /// </summary>
        public DataTable GetCartonSubGridJson(string CartonNo, ref Pagination jqgridparam)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            // Work points come from Location, placed into the query as an IN list. A user with
            // several work points therefore sees the carton's rows in each of them.
            string sql = @"SELECT a.LotNO, 
                        a.ID,c.ItemCODE,d.INVNAME,c.VenderLotNO,c.LOTQTY
                        ,c.TYPE ,b.EATTRIBUTE8 AS VENDERCODE,c.ORDERNO
                        ,c.TransNo,c.TransLine,d.INVDESC,d.INVTYPE,e.MEMO
                        ,d.INVSTD,d.INVPARSETYPE,c.DIFFOLDCONTAINERQTY,c.MTOOLINGEFFDATE1,c.Exdate
						,inv.AmountUnit,inv.InvUnit,ext.Version,ext.Brand as cFree8,ext.ProjectCode,ext.MaterialBatch,f.POWarehouse
                        FROM dbo.ICSITEMLot2Carton a 
                        LEFT JOIN dbo.LANTAVIACarton b ON a.CartonNO=b.CartonNO AND a.WorkPoint=b.WorkPoint
                        LEFT JOIN dbo.ICSITEMLot c ON a.LotNo_ID=c.ID AND a.WorkPoint=c.WorkPoint
                        LEFT JOIN dbo.ICSINVENTORY d ON c.ItemCODE=d.INVCODE AND a.WorkPoint=d.WorkPoint
                        LEFT JOIN  (SELECT DISTINCT TransNO,BatchCode FROM dbo.LANTAVIADeliveryPlanSchedule)  POS  ON c.TransNO=POS.TransNO AND c.BatchCode=POS.BatchCode
						left join LANTAVIAInventoryLotDetail lotD on c.ID=lotD.LotNo and c.WorkPoint=lotD.WorkPoint
						left join dbo.LANTAVIAInventoryLot lot on lotD.LotNo=lot.LotNo and lotD.WorkPoint=lot.WorkPoint 
						left join dbo.LANTAVIAInventory inv on lot.InvCode=inv.InvCode and lot.WorkPoint=inv.WorkPoint 
						left join dbo.LANTAVIAExtension ext on lot.ExtensionID=ext.ID  and lot.WorkPoint=ext.WorkPoint
						left join LANTAVIAPurchaseOrder f on lotD.TransCode=f.POCode and lotD.TransSequence=f.Sequence and lotD.WorkPoint=f.WorkPoint
                            WHERE a.CartonNO=@CartonNo and a.WorkPoint in (" + WorkPoint.TrimEnd(',') + ")";
            parameter.Add(new SqlParameter("@CartonNo", CartonNo ?? ""));
            return Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Detail-level ASN list, one row per lot, with vendor, PO line, a receive flag and
        /// quantity summaries. The result is paged and scoped to the operator.
        /// </summary>
        public DataTable GetASNListGridJson(string queryJson, ref Pagination jqgridparam)
        {
            string strParentId = string.Empty;
            DataTable dt = new DataTable();
            JObject jparam = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            // IsReceive is the yes literal once DNQuantity is not null. RepairQty is, for the PO
            // line and work point behind the lot, the total ASN quantity minus the total DN
            // quantity over all ASN details. Details of 10 and 6 with DN 10 and null, for example,
            // give 16 − 10 = 6. NGQTY and YLQTY sum the unqualified and the total inspected
            // quantity for that PO line, counting only lots whose EATTRIBUTE2 is null. All three
            // are cast to DECIMAL(18,3) and shown as 0 when missing.
            string sql = @"SELECT DISTINCT a.ID, a.ASNCode,b.InvCode,d.INVNAME,d.INVDESC,a.LOTNO,exc.BatchCode,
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
                if (!string.IsNullOrWhiteSpace(jparam["STNO"].ToString()))
                {
                    sql += " and a.AsnCode like '%'+@STNO+'%' ";
                    parameter.Add(new SqlParameter("@STNO", jparam["STNO"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jparam["VenCode"].ToString()))
                {
                    sql += " and e.VenCode like '%'+@VenCode+'%' ";
                    parameter.Add(new SqlParameter("@VenCode", jparam["VenCode"].ToString()));
                }
            }

            // VenName and the later filters are read outside the queryJson check, so their keys
            // must exist in the parsed JSON.
            if (!string.IsNullOrWhiteSpace(jparam["VenName"].ToString()))
            {
                sql += " and f.VenName like '%'+@VenName+'%' ";
                parameter.Add(new SqlParameter("@VenName", jparam["VenName"].ToString()));
            }
            if (!string.IsNullOrWhiteSpace(jparam["BeginDate"].ToString()))
            {
                sql += " and e.MTIME >= @BeginDate ";
                parameter.Add(new SqlParameter("@BeginDate", jparam["BeginDate"].ToString()));
            }
            if (!string.IsNullOrWhiteSpace(jparam["EndDate"].ToString()))
            {
                sql += " and e.MTIME <= @EndDate ";
                parameter.Add(new SqlParameter("@EndDate", jparam["EndDate"].ToString()));
            }
            // VenderLotNO filters on the extension BatchCode, the same column shown as BatchCode.
            if (!string.IsNullOrWhiteSpace(jparam["VenderLotNO"].ToString()))
            {
                sql += " and exc.BatchCode like '%'+@VenderLotNO+'%' ";
                parameter.Add(new SqlParameter("@VenderLotNO", jparam["VenderLotNO"].ToString()));
            }
            // IsReceive '1' keeps rows that have a DN quantity, '2' keeps rows without one, and
            // other values add nothing.
            if (!string.IsNullOrWhiteSpace(jparam["IsReceive"].ToString()))
            {
                string IsReceive = jparam["IsReceive"].ToString();
                if (IsReceive == "1")
                {
                    sql += " and case when a.DNQuantity is null then '否'else '是'end ='是' ";
                }
                else if (IsReceive == "2")
                {
                    sql += " and case when a.DNQuantity is null then '否'else '是'end ='否'  ";
                }
            }
            // Unlike GetGridJson, the work-point limit from Location applies to every role, admin
            // included.
            sql = sql + " and a.WorkPoint in(" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                sql += " and e.VenCode='" + OperatorProvider.Provider.GetCurrent().VenCode + "'";
            }
            strParentId = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);// 调用组织架构的子节点函数


            Boolean isTempLeader = SqlHelper.IsTempLeader(AlviZo.Code.OperatorProvider.Provider.GetCurrent().UserCode);

            if (!string.IsNullOrWhiteSpace(strParentId) && strParentId != "0" && isTempLeader == false)
            {
                return SqlHelper.FindTablePageBySql_OtherTemp(sql.ToString(), sql, strParentId, parameter.ToArray(), ref jqgridparam);
            }
            else
            {
                return Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
            }

        }
        /// <summary>
        /// Export of chosen detail rows. keyVaule is a comma-separated list of ICSASNDETAIL IDs,
        /// and the columns carry display headers and the same derived quantities as
        /// GetASNListGridJson. The result is not paged.
        /// </summary>
        public DataTable GetASNListExport(string keyVaule)
        {
            List<DbParameter> parameter = new List<DbParameter>();
            string sql = @"SELECT DISTINCT  a.ASNCode AS 送货单号,b.InvCode AS 物料编码,d.INVNAME AS 物料名称,d.InvStd AS 规格型号,case 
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
            // Blank items are skipped by AddInParameters, so a trailing comma in keyVaule does no
            // harm. An empty list becomes IN (NULL) and returns no rows.
            sql = sql + " and a.ID in (" + AddInParameters(keyVaule, "ID", parameters) + ")";
            sql = sql + " and a.WorkPoint in(" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            DataTable dr = SqlHelper.GetDataTableBySql(sql, parameters.ToArray());
            return dr;
        }
        /// <summary>
        /// Export by filters: the same query and columns as the ID-based export, with each
        /// non-blank argument adding one condition. The result is not paged.
        /// </summary>
        public DataTable GetASNListExport(string ORDERNO, string STNO, string BeginDate, string EndDate, string VenCode, string VenName, string VenderLotNO, string IsReceive)
        {
            List<SqlParameter> parameter = new List<SqlParameter>();
            string sql = @"SELECT DISTINCT  a.ASNCode AS 送货单号,b.InvCode AS 物料编码,d.INVNAME AS 物料名称,d.InvStd AS 规格型号,case 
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
                // ORDERNO is matched against a.ORDERNO on the detail row. The other filters use
                // the header e, the vendor f or the extension exc.
                sql = sql + " and a.ORDERNO like '%'+@ORDERNO+'%'";
                parameter.Add(new SqlParameter("@ORDERNO", ORDERNO));
            }
            if (!string.IsNullOrWhiteSpace(STNO))
            {
                sql = sql + " and a.ASNCode like '%'+@STNO+'%'";
                parameter.Add(new SqlParameter("@STNO", STNO));
            }
            if (!string.IsNullOrWhiteSpace(BeginDate))
            {
                sql = sql + " and e.MTIME >= @BeginDate";
                parameter.Add(new SqlParameter("@BeginDate", BeginDate));
            }
            if (!string.IsNullOrWhiteSpace(EndDate))
            {
                sql = sql + " and e.MTIME <= @EndDate";
                parameter.Add(new SqlParameter("@EndDate", EndDate));
            }
            if (!string.IsNullOrWhiteSpace(VenCode))
            {
                sql = sql + " and e.VenCode like '%'+@VenCode+'%'";
                parameter.Add(new SqlParameter("@VenCode", VenCode));
            }
            if (!string.IsNullOrWhiteSpace(VenName))
            {
                sql = sql + " and f.VenName like '%'+@VenName+'%'";
                parameter.Add(new SqlParameter("@VenName", VenName));
            }
            if (!string.IsNullOrWhiteSpace(VenderLotNO))
            {
                sql = sql + " and exc.BatchCode like '%'+@VenderLotNO+'%'";
                parameter.Add(new SqlParameter("@VenderLotNO", VenderLotNO));
            }
            // IsReceive has no blank check; any value other than '1' or '2', including null, adds
            // no condition.
            if (IsReceive == "1")
            {
                sql += " and case when a.DNQuantity is null then '否'else '是'end ='是' ";
            }
            else if (IsReceive == "2")
            {
                sql += " and case when a.DNQuantity is null then '否'else '是'end ='否'  ";
            }
            // Vendor roles are limited to their own code, and the work-point limit applies to all
            // roles.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                sql += " and e.VenCode='" + OperatorProvider.Provider.GetCurrent().VenCode + "'";
            }
            sql = sql + " and a.WorkPoint in(" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            DataTable dr = SqlHelper.GetDataTableBySql(sql, parameter.ToArray());
            return dr;
        }
        public string CheckIsAll(string STNO, string WorkPoint)
        {
            string query = "SELECT * FROM dbo.ICSASNDetail WHERE ASNCode=@STNO   AND ISNULL(DNQuantity,0)<>0";
            query = query + " and WorkPoint in(@WorkPoint)";
            SqlParameter[] parameters = {
                new SqlParameter("@STNO", STNO ?? ""),
                new SqlParameter("@WorkPoint", WorkPoint ?? "")
            };
            DataTable dt = SqlHelper.GetDataTableBySql(query, parameters);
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
        /// Reads the column settings for table code 'icsasn' in one work point, ordered by Code as
        /// an integer. A non-numeric Code makes the cast fail, and the query errors.
        /// </summary>
        public DataTable GetLoadShowForColumnByASN(string WorkPoint)
        {
            string sql = @"
select * from LANTAVIAColumnEnable  where TableCode='icsasn'  and WorkPoint=@WorkPoint order by cast(code as int) ";
            DataTable dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@WorkPoint", WorkPoint ?? "") });
            return dt;

        }

        /// <summary>
        /// Returns the ColumnCode of the settings with Enable '0' for 'icsasn' in the given work
        /// point, in the same Code order as GetLoadShowForColumnByASN.
        /// </summary>
        public DataTable SelectLANTAVIAColumnEnableForLotEnablebyASN(string WorkPoint)
        {
            string roleencode = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            string SelctText = @"
        select ColumnCode from LANTAVIAColumnEnable
            where Enable='0' and TableCode='icsasn' and WorkPoint=@WorkPoint order by cast(Code as int)";
            DataTable dt = SqlHelper.GetDataTableBySql(SelctText, new SqlParameter[] { new SqlParameter("@WorkPoint", WorkPoint ?? "") });
            return dt;
        }
        /// <summary>
        /// Stores a return remark in EATTRIBUTE2 and sets STATUS to '4'. The statement has no
        /// work-point condition, so headers with this ASNCode in every work point are changed.
        /// SqlHelper's result for the update is returned.
        /// </summary>
        public int UpdateBackRemark(string STNO, string ReturnRemark, string WorkPoint)
        {

            string sql = string.Empty;

            sql = @"UPDATE ICSASN SET EATTRIBUTE2 = @ReturnRemark,STATUS='4' WHERE ASNCode =@STNO";

            SqlParameter[] parameters = {
                new SqlParameter("@ReturnRemark", ReturnRemark ?? ""),
                new SqlParameter("@STNO", STNO ?? "")
            };
            return SqlHelper.ExecuteNonQuery(sql, parameters);
        }

        /// <summary>
        /// Draws a new code with prefix 'DN' + RoleEnCode + two-digit year and length 5, without
        /// inserting a header. The RoleEnCode argument is used only as that part of the prefix.
        /// </summary>
        public string GetICSASNCode(string RoleEnCode, string WorkPoint)
        {
            DataTable dt = new DataTable();

            string strYear = DateTime.Now.ToString("yy");
            string strSNHeader = "DN" + RoleEnCode + strYear;
            string STNO = GetSerialCode(WorkPoint, "ICSASN", "STNO", strSNHeader, 5);
            return STNO;
        }



        /// <summary>
        /// 获取料箱中所有级别的物料
        /// </summary>
        public DataTable GetLotByContainer(string Value,string WorkPoint)
        {
            // Value is a comma-separated list of container codes, and a null Value throws here.
            // The trailing comma is trimmed, though AddInParameters would also skip the empty
            // item.
            Value = Value.TrimEnd(',');

            // The recursive CTE starts at the listed containers (Level 0, SortSeq '1', Sort
            // '00001') and adds each container whose ContainerID points at a row already in it.
            // SortSeq appends '.' plus ROW_NUMBER, and Sort appends the same number left-padded to
            // five digits, so 3 becomes '00003' and 12 becomes '00012'. ROW_NUMBER runs over the
            // whole recursion step ordered by ContainerCode, not separately per parent.
            string sql = @"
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
            // {0} appears three times (the CTE anchor and both halves), and all three share the
            // @ContainerCode_n parameters. Both halves filter on bom.ContainerCode, a node's own
            // code, which keeps the listed containers. The first half returns lots in containers
            // whose parent is listed, the second lots held directly in a listed container. Amount
            // is Quantity × (Amount / Quantity), so a lot with Quantity 0 raises a divide-by-zero
            // error.
            sql = string.Format(sql, AddInParameters(Value, "ContainerCode", parameters));
            parameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            DataTable dt = SqlHelper.GetDataTableBySql(sql, parameters.ToArray());
            return dt;
        }

        /// <summary>
        /// 保存送货主从表
        /// </summary>
        public string SaveICSASNAndDetail(string ICSASN, string WorkPoint)
        {
            // Inserts ASN headers and their details from one JSON array in a single batch. Returns
            // an empty string, a refusal message, or the failure text.
            string crName = OperatorProvider.Provider.GetCurrent().UserCode;
            string crCode = OperatorProvider.Provider.GetCurrent().UserName;
            string ReturnStr = "";
            string sql = string.Empty;
            string transNo = null;

            string status = "";
            // The starting status for every header in the batch is '2' with the ASNAudit setting
            // and '0' without it, bound once as @Status.
            string AsnAudit = SqlHelper.GetSHDZDSHItemsDetails("ASNAudit", WorkPoint);
            if (!string.IsNullOrWhiteSpace(AsnAudit))
            {
                status = "2";
            }
            else
            {
                status = "0";
            }

            // When the ASNISManger setting is non-blank, every detail across all headers must
            // carry the same POCode. The first mismatch sets the refusal message, and then nothing
            // is written.
            string SendDocumentsOOrNot = SqlHelper.GetSHDZDSHItemsDetails("ASNISManger", WorkPoint);

            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@Status", status));
            parameters.Add(new SqlParameter("@MUser", crName ?? ""));
            parameters.Add(new SqlParameter("@MUserName", crCode ?? ""));
            int headIndex = 0;
            int detailIndex = 0;

            // ICSASN must be a JSON array of objects with ASNCode, VenCode, WorkPoint, EATTRIBUTE1
            // and Detail, where Detail is itself a JSON string holding the detail array. A missing
            // property casts to null, and ToString on it throws.
            JArray jar = (JArray)JsonConvert.DeserializeObject(ICSASN);
            foreach (JObject hsh in jar)
            {
                // Header parameters are suffixed with headIndex and detail parameters with
                // detailIndex. detailIndex is not reset between headers, so names stay unique
                // across the batch. Two headers with two and one details give @Sequence0 and
                // @Sequence1 for the first and @Sequence2 for the second, tied to @ASNCode0 and
                // @ASNCode1.
                sql += string.Format(@"  INSERT INTO dbo.ICSASN
                            ( ID  ,ASNCode  ,VenCode,Status,
                              MUSER ,MUSERName ,MTIME,WorkPoint,EATTRIBUTE1)
                    VALUES  ( newid(),@ASNCode{0},@VenCode{0},@Status,@MUser,@MUserName,getdate(),@WorkPoint{0},@EATTRIBUTE1{0})", headIndex);
                parameters.Add(new SqlParameter("@ASNCode" + headIndex, ((string)hsh["ASNCode"]).ToString()));
                parameters.Add(new SqlParameter("@VenCode" + headIndex, ((string)hsh["VenCode"]).ToString()));
                parameters.Add(new SqlParameter("@WorkPoint" + headIndex, ((string)hsh["WorkPoint"]).ToString()));
                parameters.Add(new SqlParameter("@EATTRIBUTE1" + headIndex, ((string)hsh["EATTRIBUTE1"]).ToString()));
                JArray jard = (JArray)JsonConvert.DeserializeObject(((string)hsh["Detail"]).ToString());
                foreach (JObject hash in jard)
                {
                    if (!string.IsNullOrWhiteSpace(SendDocumentsOOrNot))
                    {
                        // transNo keeps the first POCode seen over the whole array; a null first
                        // POCode leaves it null, so the next detail's code becomes the reference.
                        // break leaves only the current header's detail loop, and the message
                        // already set stops execution below.
                        string transNo2 = (string)hash["POCode"];
                        if (transNo == null)
                        {
                            transNo = transNo2;
                        }
                        else if (transNo != transNo2)
                        {
                            ReturnStr = "本次送货单条码存在多订单，请分单做送货单!!";
                            break;
                        }
                    }
                    JObject jaro = (JObject)hash;
                    // Each detail row is written with zero DN quantity and amount, and takes its
                    // header's ASN code and work point through @ASNCode{0} and @WorkPoint{0}.
                    sql += string.Format(@" INSERT INTO dbo.ICSASNDetail
                            ( ID  ,ASNCode  ,Sequence,LotNo,Quantity,Amount,DNQuantity,DNAmount,
                              MUSER ,MUSERName ,MTIME,WorkPoint)
                    VALUES  ( newid(),@ASNCode{0},@Sequence{1},@LotNo{1},@Quantity{1},@Amount{1},0,0,@MUser,@MUserName,getdate(),@WorkPoint{0})", headIndex, detailIndex);
                    parameters.Add(new SqlParameter("@Sequence" + detailIndex, ((string)jaro["Sequence"]).ToString()));
                    parameters.Add(new SqlParameter("@LotNo" + detailIndex, ((string)jaro["LotNo"]).ToString()));
                    parameters.Add(new SqlParameter("@Quantity" + detailIndex, ((string)jaro["Quantity"]).ToString()));
                    parameters.Add(new SqlParameter("@Amount" + detailIndex, ((string)jaro["Amount"]).ToString()));
                    detailIndex++;
                }
                headIndex++;
            }

            try
            {
                // The batch runs only when no refusal was recorded. A result of 0 or less from
                // CmdExecuteNonQueryLi is reported as an add failure.
                if (string.IsNullOrWhiteSpace(ReturnStr))
                {
                    if (SqlHelper.CmdExecuteNonQueryLi(sql, parameters.ToArray()) <= 0)
                    {
                        ReturnStr = "新增失败";
                    }
                }
            }
            catch (Exception ex)
            {
                ReturnStr = ex.Message;
            }
            return ReturnStr;
        }
        /// <summary>
        /// Synchronises an ASN's details with a JSON payload in one batch. New details (blank ZJID)
        /// are inserted under fresh GUIDs, existing ones are kept by ID, and every other detail of
        /// the ASN is deleted.
        /// </summary>
        public string UpdateICSASNAndDetail(string ICSASN)
        {
            string crName = OperatorProvider.Provider.GetCurrent().UserCode;
            string crCode = OperatorProvider.Provider.GetCurrent().UserName;
            string ReturnStr = "";
            string sql = string.Empty;
            string sqlWhere = "";
            // nowASNCode ends up holding the last header's code, and the final DELETE uses only
            // that code.
            string nowASNCode = "";
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@MUser", crName ?? ""));
            parameters.Add(new SqlParameter("@MUserName", crCode ?? ""));
            int detailIndex = 0;

            JArray jar = (JArray)JsonConvert.DeserializeObject(ICSASN);
            foreach (JObject hsh in jar)
            {
                nowASNCode = ((string)hsh["ASNCode"]).ToString();
                JArray jard = (JArray)JsonConvert.DeserializeObject(((string)hsh["Detail"]).ToString());
                foreach (JObject hash in jard)
                {
                    JObject jaro = (JObject)hash;
                    string idName = "@ID" + detailIndex;
                    // A detail whose ZJID is missing throws on ToString, and a blank ZJID marks a
                    // new row. New rows get a GUID made here rather than by NEWID(), so the same
                    // value can go into the keep list below.
                    if (string.IsNullOrWhiteSpace(((string)jaro["ZJID"]).ToString()))
                    {
                        string Guid = System.Guid.NewGuid().ToString();
                        sql += string.Format(@"INSERT INTO dbo.ICSASNDetail
                            ( ID  ,ASNCode  ,Sequence,LotNo,Quantity,Amount,DNQuantity,DNAmount,
                              MUSER ,MUSERName ,MTIME,WorkPoint)
                    VALUES  ( {0},@ASNCode{1},@Sequence{1},@LotNo{1},@Quantity{1},@Amount{1},0,0,@MUser,@MUserName,getdate(),@WorkPoint{1})", idName, detailIndex);
                        parameters.Add(new SqlParameter(idName, Guid));
                        parameters.Add(new SqlParameter("@ASNCode" + detailIndex, ((string)hsh["ASNCode"]).ToString()));
                        parameters.Add(new SqlParameter("@Sequence" + detailIndex, ((string)jaro["Sequence"]).ToString()));
                        parameters.Add(new SqlParameter("@LotNo" + detailIndex, ((string)jaro["LotNo"]).ToString()));
                        parameters.Add(new SqlParameter("@Quantity" + detailIndex, ((string)jaro["Quantity"]).ToString()));
                        parameters.Add(new SqlParameter("@Amount" + detailIndex, ((string)jaro["Amount"]).ToString()));
                        parameters.Add(new SqlParameter("@WorkPoint" + detailIndex, ((string)hsh["WorkPoint"]).ToString()));

                        sqlWhere = sqlWhere + idName + ",";
                    }
                    else
                    {
                        // Existing rows are not updated. Only their ID goes into the keep list, so
                        // changed Quantity or Sequence values for them are not written.
                        parameters.Add(new SqlParameter(idName, ((string)jaro["ZJID"]).ToString()));
                        sqlWhere = sqlWhere + idName + ",";
                    }
                    detailIndex++;
                }
            }

            // This DELETE runs after all the INSERTs in the same batch. Example: stored details X,
            // Y and Z, and a payload with X plus one new row N, give "DELETE ... where ASNCode =
            // @NowASNCode and id not in (@ID0,@ID1)", which removes Y and Z. An empty payload
            // leaves sqlWhere empty and removes every detail of the ASN.
            sql += string.Format(@"DELETE  ICSASNDetail  where ASNCode =@NowASNCode{0}", sqlWhere.Length > 0 ? " and id not in (" + sqlWhere.Substring(0, sqlWhere.Length - 1) + ")" : "");

            parameters.Add(new SqlParameter("@NowASNCode", nowASNCode));

            try
            {
                // A result of 0 or less from CmdExecuteNonQueryLi is reported as an edit failure,
                // and an exception as its message.
                if (SqlHelper.CmdExecuteNonQueryLi(sql, parameters.ToArray()) <= 0)
                {
                    ReturnStr = "修改失败";
                }
            }
            catch (Exception ex)
            {
                ReturnStr = ex.Message;
            }
            return ReturnStr;
        }

        /// <summary>
        /// For one ASN code, groups its details by item and extension BatchCode with their summed
        /// quantity, and joins the active (IsEable '1') shipping report for each group. FileName
        /// and CerateTime are empty where nothing has been uploaded. queryJson is parsed, but
        /// neither it nor WorkPoint is used in the query.
        /// </summary>
        public DataTable GetGridJsonUpload(string queryJson, string STNO, ref Pagination jqgridparam, string WorkPoint)
        {
            DataTable dt = new DataTable();
            JObject jparam = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            string sql = @" select b.InvCode,d.InvName ,b.BatchCode,b.BatchCodeNum,a.VenCode,e.VenName,c.FileName,c.CerateTime from dbo.ICSASN a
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
            return Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Same grouping and report lookup as GetGridJsonUpload, on ICSOASN and ICSOASNDetail keyed
        /// by OASNCode. The report table is still matched on its ASNCode column.
        /// </summary>
        public DataTable GetGridJsonUpload2(string queryJson, string STNO, ref Pagination jqgridparam, string WorkPoint)
        {
            DataTable dt = new DataTable();
            JObject jparam = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            string sql = @" select b.InvCode,d.InvName ,b.BatchCode,b.BatchCodeNum,a.VenCode,e.VenName,c.FileName,c.CerateTime from dbo.ICSOASN a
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
            return Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Records one uploaded report file for an ASN item and batch. The batch first sets IsEable
        /// '0' on every earlier type-'1' report for the same ASN, item and batch, then inserts the
        /// new row as active. After it runs, the new row is the only active type-'1' report for
        /// that key.
        /// </summary>
        public string UpLoadFile(string STNO, string InvCode, string BatchCode, string VenCode, string BatchCodeNum, string FileName, string PathName)
        {
            string crName = OperatorProvider.Provider.GetCurrent().UserCode;
            string crCode = OperatorProvider.Provider.GetCurrent().UserName;
            string ReturnStr = "";
            string sql = string.Empty;

            sql += "update ICSASNShippingReport set IsEable='0' where ASNCode=@STNO and InvCode=@InvCode and BatchCode=@BatchCode and EATTRIBUTE1='1'";
            sql += @"
INSERT INTO ICSASNShippingReport
                            ( ID, ASNCode, InvCode, BatchCode, BatchCodeQty, VenCode, FileName, FilePath, CerateTime, CreateUser,IsEable,EATTRIBUTE1)
                    VALUES  ( newid(),@STNO,@InvCode,@BatchCode,@BatchCodeNum,@VenCode,@FileName,@PathName,getdate(),@CreateUser,'1','1')";
            SqlParameter[] parameters = {
                new SqlParameter("@STNO", STNO ?? ""),
                new SqlParameter("@InvCode", InvCode ?? ""),
                new SqlParameter("@BatchCode", BatchCode ?? ""),
                new SqlParameter("@BatchCodeNum", BatchCodeNum ?? ""),
                new SqlParameter("@VenCode", VenCode ?? ""),
                new SqlParameter("@FileName", FileName ?? ""),
                new SqlParameter("@PathName", PathName ?? ""),
                new SqlParameter("@CreateUser", crName ?? "")
            };

            // The update and insert travel in one command. A result of 0 or less is reported as an
            // upload failure, and an exception as its message.
            try
            {
                if (SqlHelper.CmdExecuteNonQueryLi(sql, parameters) <= 0)
                {
                    ReturnStr = "上传失败";
                }
            }
            catch (Exception ex)
            {
                ReturnStr = ex.Message;
            }
            return ReturnStr;
        }
        /// <summary>
        /// Same as UpLoadFile, but for type-'2' reports, the type ISEableReport checks for ICSOASN
        /// documents.
        /// </summary>
        public string UpLoadFile2(string STNO, string InvCode, string BatchCode, string VenCode, string BatchCodeNum, string FileName, string PathName)
        {
            string crName = OperatorProvider.Provider.GetCurrent().UserCode;
            string crCode = OperatorProvider.Provider.GetCurrent().UserName;
            string ReturnStr = "";
            string sql = string.Empty;

            sql += "update ICSASNShippingReport set IsEable='0' where ASNCode=@STNO and InvCode=@InvCode and BatchCode=@BatchCode and EATTRIBUTE1='2'";
            sql += @"
INSERT INTO ICSASNShippingReport
                            ( ID, ASNCode, InvCode, BatchCode, BatchCodeQty, VenCode, FileName, FilePath, CerateTime, CreateUser,IsEable,EATTRIBUTE1)
                    VALUES  ( newid(),@STNO,@InvCode,@BatchCode,@BatchCodeNum,@VenCode,@FileName,@PathName,getdate(),@CreateUser,'1','2')";
            SqlParameter[] parameters = {
                new SqlParameter("@STNO", STNO ?? ""),
                new SqlParameter("@InvCode", InvCode ?? ""),
                new SqlParameter("@BatchCode", BatchCode ?? ""),
                new SqlParameter("@BatchCodeNum", BatchCodeNum ?? ""),
                new SqlParameter("@VenCode", VenCode ?? ""),
                new SqlParameter("@FileName", FileName ?? ""),
                new SqlParameter("@PathName", PathName ?? ""),
                new SqlParameter("@CreateUser", crName ?? "")
            };

            try
            {
                if (SqlHelper.CmdExecuteNonQueryLi(sql, parameters) <= 0)
                {
                    ReturnStr = "上传失败";
                }
            }
            catch (Exception ex)
            {
                ReturnStr = ex.Message;
            }
            return ReturnStr;
        }


        /// <summary>
        /// Returns "0" when the ASNAudit setting, read with an empty work point, is non-blank, and
        /// "1" otherwise.
        /// </summary>
        public string CheckIsASNAudit()
        {
            string AsnAudit = SqlHelper.GetSHDZDSHItemsDetails("ASNAudit", "");
            if (!string.IsNullOrWhiteSpace(AsnAudit))
            {
                return "0";
            }
            else
                return "1";
        }

        /// <summary>
        /// 检查送货数量是否报表维护问题
        /// </summary>
        public bool ISEableReport(string Code, string VenCode, string Type)
        {
            // Returns false only for vendors listed under the ANSReportEable items whose document
            // has a different number of active reports than item/batch groups. Vendors not listed
            // always pass.
            bool ret = true;
            string sql = "";
            string Seletext = @"SELECT * FROM Sys_SRM_ItemsDetail a 
                           LEFT JOIN Sys_SRM_Items b ON a.F_ItemId = b.F_Id
                            WHERE b.F_EnCode = 'ANSReportEable'  and a.F_EnabledMark = '1' and F_ItemCode = @VenCode";
            DataTable dt = SqlHelper.GetDataTableBySql(Seletext, new SqlParameter[] { new SqlParameter("@VenCode", VenCode ?? "") });
            if (dt.Rows.Count > 0)
            {
                // Type '1' checks an ICSASN code against type-'1' reports; any other Type checks
                // an ICSOASN code against type-'2' reports. Each branch sends two SELECTs in one
                // batch, read back as two tables.
                if (Type == "1")//送货单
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
                        sql=sql+" select * from ICSASNShippingReport where ASNCode=@Code and   IsEable='1' and  EATTRIBUTE1='1'";
                }
                else //到货单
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
                    sql = sql + " select * from ICSASNShippingReport where ASNCode=@Code and  IsEable='1' and  EATTRIBUTE1='2'";
                }
                DataSet ds=SqlHelper.GetDataSetBySql(sql, new SqlParameter[] { new SqlParameter("@Code", Code ?? "") });
                // Only the row counts are compared. For example, 3 item/batch groups and 2 active
                // reports fail, but 3 groups and 3 reports pass even if the reports belong to
                // other batches of that document.
                if (ds.Tables[0].Rows.Count != ds.Tables[1].Rows.Count)
                {
                    ret = false;
                }
            }
           return ret;
        }

		/// <summary>
		/// Returns the same work-point list as GetWorkPoint: each user work point that exists in
		/// Sys_WorkPoint, after one empty row.
		/// </summary>
		public DataTable GetVendorBYQcc()
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            string sql = @"	select '' as WorkPointCode,'' as WorkPointName 
                            union all
                            SELECT distinct  (b.WorkPointCode),b.WorkPointName FROM Sys_SRM_User a 
                            LEFT JOIN Sys_WorkPoint b ON   a.F_Location=b.WorkPointCode where b.WorkPointCode is not null";
            DataTable dt = SqlHelper.GetDataTableBySql(sql, null);
            return dt;
        }

        /// <summary>
        /// Returns "0" when the ASNByCarton setting, read with an empty work point, is non-blank,
        /// and "1" otherwise.
        /// </summary>
        public string IsASNByCarton()
        {
            string IsASNByCarton = SqlHelper.GetSHDZDSHItemsDetails("ASNByCarton", "");
            if (!string.IsNullOrWhiteSpace(IsASNByCarton))
            {
                return "0";
            }
            else
                return "1";
        }

        private static string AddInParameters(string values, string prefix, List<SqlParameter> parameters)
        {
            List<string> names = new List<string>();
            // null is treated as an empty list. Items are trimmed and blank ones skipped, so the
            // numbering follows only the items kept.
            foreach (string item in (values ?? "").Split(','))
            {
                string value = item.Trim();
                if (value.Length == 0)
                {
                    continue;
                }
                // An item wrapped in single quotes loses them, and doubled quotes inside are
                // undone, so 'A''B' becomes A'B. The blank check runs before this, so '' yields
                // one empty-string parameter.
                if (value.Length >= 2 && value[0] == '\'' && value[value.Length - 1] == '\'')
                {
                    value = value.Substring(1, value.Length - 2).Replace("''", "'");
                }
                // Names are numbered from the count of this call's names, so two calls that share
                // one parameters list must use different prefixes, as UpDateBySTNO does.
                string name = "@" + prefix + "_" + names.Count;
                parameters.Add(new SqlParameter(name, value));
                names.Add(name);
            }
            // When nothing is kept, the literal NULL is returned, so IN (NULL) matches no row and
            // the statement still parses.
            return names.Count > 0 ? string.Join(",", names) : "NULL";
        }
    }
}
