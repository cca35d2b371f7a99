/*
 * Builds the SQL behind the bid result and bid process screens and runs it, returning a DataTable
 * from each public method for a grid, a detail pane, a price chart or an export. The list queries
 * (GetGrid, GetGridCourse, GetASNListExport) apply optional filters first and then narrow rows by
 * the current operator. Non-admin roles are limited to the work points in their Location list.
 * Roles whose code contains "Vendor" are limited to bids tied to a vendor whose name equals the
 * user name. Detail queries key on BidCode and WorkPoint, plus an item ID, InfoID or BDID where
 * needed. Values reach SQL either as SqlParameter objects or quoted inline after SqlEscape, and
 * the only state read between calls is the operator session from OperatorProvider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using AlviZo.Data;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using AlviZo.Code;
using AlviZo.Domain;
using System.Data.Common;

namespace AlviZo.Application.ALLARIX
{
    /// <summary>
    /// Query service for the bid result pages; Repository() from the base class runs every query
    /// here except the export, which goes through SqlHelper directly.
    /// </summary>
    public class PNBicDoc_BidResultApp : RepositoryFactory<Domain._03_Entity.SRM.LANTAVIAVendor>
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil; a null input returns null, which string concatenation and string.Format
        /// then render as empty text.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns one page of bid rows that are neither closed nor merely saved, with the current
        /// user's win or lose label per row; jqgridparam carries the paging and sort request in and
        /// is updated by the repository call.
        /// </summary>
        public DataTable GetGrid(string queryJson, ref Pagination jqgridparam)
        {
            DataTable wins = new DataTable();
            var queryParam = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            // The user name, not an account code, is what IsDids compares against ZBVendorCode, so
            // a row is labelled as won only when the winning vendor code equals this name.
            string F_Account = OperatorProvider.Provider.GetCurrent().UserName;

            // Subquery d keeps, for each BDID and MUSERName pair, only the detail rows carrying
            // that pair's latest MTIME, i.e. each user's last quote per bid item; rows tied on
            // that MTIME all survive. DISTINCT then folds the duplicate rows that the item join
            // (e) and the detail join produce for the same BidInfo ID.
            var strSql = @"		SELECT 
                                Distinct
                                b.ID,
                                a.BidCode ,
                                a.BidName ,
                                a.BidUser as F_RealName ,
                                a.StarTime ,
                                a.EndTime ,
                                a.BidStatus ,
                                a.Remark ,
                                u2.F_RealName as OpenName,
                                a.OpenTime ,
                                u3.VenName as Bidder ,
                                b.BidTime ,
                                CASE WHEN d.ZBVendorCode = @F_Account THEN '中标'  ELSE '未中标' END AS IsDids,
                                u4.F_RealName as AwardUser ,
                                a.BidTime as AwardTime,
                                a.WorkPoint
                                FROM LANTAVIABidDoc a
                                LEFT JOIN LANTAVIABidDocBD e on a.BidCode=e.BidCode
                                LEFT JOIN LANTAVIABidInfo b ON a.BidCode=b.BidCode and a.WorkPoint=b.WorkPoint
                                LEFT JOIN (
SELECT X.* FROM LANTAVIABidInfoDetail X
inner JOIN (
SELECT MAX(a.MTIME) AS Mtime ,a.BDID,a.MUSERName FROM LANTAVIABidInfoDetail a 
--WHERE a.BDID='6e17547d-0e77-4bed-b4bf-d1fe9ed75470'
GROUP BY a.BDID,a.MUSERName
) Y 
ON X.Mtime=Y.Mtime AND X.BDID=Y.BDID  AND X.MUSERName=Y.MUSERName) d ON d.InfoID = b.ID AND d.BDID = e.ID and a.WorkPoint=b.WorkPoint
                                LEFT JOIN LANTAVIAVendor c ON b.SupplierCode = c.VenCode and b.WorkPoint=c.WorkPoint
                                LEFT JOIN Sys_SRM_User u1 ON a.BidUser = u1.F_Account and a.WorkPoint=u1.F_Location
                                LEFT JOIN Sys_SRM_User u2 ON a.Tenders = u2.F_Account and a.WorkPoint=u2.F_Location
                                LEFT JOIN LANTAVIAVendor u3 ON b.SupplierCode = u3.VenCode and b.WorkPoint=u3.WorkPoint
                                LEFT JOIN Sys_SRM_User u4 ON a.Bidder = u4.F_Account and a.WorkPoint=u4.F_Location
                           WHERE 1=1 and a.BidCode<>'' AND a.BidStatus<>'已关闭' AND a.BidStatus<>'已保存'";
            // Always added because the IsDids CASE references @F_Account even when no filter is
            // set; a null user name becomes an empty string.
            parameter.Add(new SqlParameter("@F_Account", F_Account ?? ""));
            // The JSON is expected to carry BidCode, BeginDate and EndDate keys; a blank or
            // whitespace value for a key skips that filter.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["BidCode"].ToString()))
                {
                    // Substring match: a BidCode of 2023 matches stored codes such as ZB2023-01
                    // because the parameter is wrapped in % on the SQL side.
                    strSql += " and a.BidCode like '%' + @BidCode + '%' ";
                    parameter.Add(new SqlParameter("@BidCode", queryParam["BidCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["BeginDate"].ToString()))
                {
                    // Both date bounds apply to the bidder's BidTime from LANTAVIABidInfo, not to
                    // the bid's own start or end time, and are passed as strings for SQL Server to
                    // convert.
                    strSql += " and b.BidTime >= @BeginDate ";
                    parameter.Add(new SqlParameter("@BeginDate", queryParam["BeginDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["EndDate"].ToString()))
                {
                    strSql += " and b.BidTime <= @EndDate ";
                    parameter.Add(new SqlParameter("@EndDate", queryParam["EndDate"].ToString()));
                }
            }

            // Any role other than exactly "admin" is restricted to the operator's work points.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                // Location is inserted as written into the IN list after its trailing comma is
                // cut, so a Location of A,B, becomes IN (A,B); its entries must already be in SQL
                // literal form.
                strSql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            // A vendor role is also non-admin, so both the work point filter and this vendor
            // filter apply; the vendor is found by VenName equal to the user name within the row's
            // own work point.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                strSql += " and u3.VenCode in (SELECT VenCode FROM LANTAVIAVendor where VenName =@UserName AND WorkPoint=a.WorkPoint)";
                parameter.Add(new SqlParameter("@UserName", OperatorProvider.Provider.GetCurrent().UserName ?? ""));
            }
            // The repository applies paging on top of the finished SQL text and binds the
            // collected parameters.
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Returns the ASN detail lines whose STNO equals the given BidCode, with lot, carton,
        /// inventory and purchase order data, limited to lots of one fixed lot type.
        /// </summary>
        public DataTable GetSubGridJson(string BidCode, ref Pagination jqgridparam)
        {
            // Unlike the list queries, the work point restriction here does not depend on role, so
            // admins are also limited to their own Location list.
            string Str = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            DataTable wins = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();

            string strSql = @"SELECT a.ASNDETAILID, a.LOTNO,a.ITEMCODE,a.ITEMNAME,c.CartonNO,b.LOTQTY,
a.STNO,b.VenderLotNO,b.ORDERNO,b.TransNO,b.TransLine,d.INVDESC,d.INVTYPE,e.MEMO,d.INVSTD,d.INVPARSETYPE
FROM dbo.ICSASNDETAIL a 
LEFT JOIN dbo.ICSITEMLot b ON a.LOTNO =b.LotNO AND a.WorkPoint=b.WorkPoint
LEFT JOIN dbo.ICSITEMLot2Carton c ON b.LotNO=c.LotNo AND a.WorkPoint=c.WorkPoint
LEFT JOIN dbo.ICSINVENTORY d ON a.ITEMCODE=d.INVCODE AND a.WorkPoint=d.WorkPoint
LEFT JOIN dbo.ICSPO_PoMain e ON b.TransNO=e.POCode AND b.TransLine=e.PORow AND a.WorkPoint=e.WorkPoint
                            WHERE b.TYPE = '采购原料' AND  a.STNO = @BidCode and a.WorkPoint in (" + Str + ") ";
            // A null BidCode is bound as an empty string, which matches only rows with an empty
            // STNO.
            parameter.Add(new SqlParameter("@BidCode", BidCode ?? ""));
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Reads the header row of one bid by BidCode and WorkPoint without paging; both values are
        /// quoted inline after SqlEscape.
        /// </summary>
        public DataTable GetLANTAVIABidDocInfo(string BidCode, string WorkPoint)
        {
            string strSql = @"SELECT ID, BidCode, BidCurrenCY, BidName, BidUser, StarTime, EndTime, BidStatus,
                            BidType, Remark, Tenders, OpenTime, Bidder, BidTime, LogTime,
                            LogUser, WorkPoint, MUSER, MUSERName, MTIME, ENTTRIBUTE1 from dbo.LANTAVIABidDoc
                           WHERE 1=1
                           and BidCode='" + SqlEscape(BidCode) + "' and WorkPoint='" + SqlEscape(WorkPoint) + "'";
            return this.Repository().FindTableBySql(strSql.ToString());
        }
        /// <summary>
        /// Returns one page of a bid's item lines joined to every supplier quote detail, with a
        /// cast flag label and a won label computed against the current user name.
        /// </summary>
        public DataTable GetSubGridJsonResult(string BidCode, string WorkPoint, ref Pagination jqgridparam)
        {
            // Fills placeholder {2}, so IsDids marks a row as won only where ZBVendorCode equals
            // the user name.
            string F_Account = OperatorProvider.Provider.GetCurrent().UserName;
            string strSQL = @"SELECT distinct a.ID,a.BidCode,a.RowNo,a.Quantity,a.DeliveryTime,
                            a.InvCode,b.INVNAME AS InvName,b.InvUnit AS Unit,'ERP' as Source,
                            d.CastPrice,a.ENTTRIBUTE1,a.ItemType,a.Remark,
                            CASE WHEN d.IsCast =1 THEN '是' ELSE '否' END AS IsCasts,
                            CASE WHEN d.ZBVendorCode = '{2}' THEN '中标'  ELSE '未中标' END AS IsDids,f.F_RealName
                            FROM LANTAVIABidDocBD a 
                            LEFT JOIN ICSINVENTORY b ON a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
                            LEFT JOIN LANTAVIABidInfo c ON c.BidCode = a.BidCode AND a.WorkPoint=c.WorkPoint
                            LEFT JOIN LANTAVIABidInfoDetail d ON d.InfoID = c.ID AND d.BDID = a.ID AND a.WorkPoint=d.WorkPoint
                            LEFT JOIN LANTAVIAVendor e ON e.VenCode = c.SupplierCode AND a.WorkPoint=e.WorkPoint
                            LEFT JOIN Sys_SRM_User f ON f.F_VenCode = e.VenCode AND a.WorkPoint=f.F_Location
                            WHERE a.WorkPoint = '{0}'  AND c.BidCode='{1}'";
            // The vendor clause is appended before string.Format runs, so it becomes part of the
            // format string itself.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                // Braces in the user name are doubled so string.Format treats them as text: a name
                // like a{1} is written as a{{1}} and comes back out as a{1} instead of being
                // replaced by the BidCode argument.
                strSQL += " and f.F_VenCode in (SELECT VenCode FROM LANTAVIAVendor where VenName ='" + SqlEscape(OperatorProvider.Provider.GetCurrent().UserName).Replace("{", "{{").Replace("}", "}}") + "'" + "AND WorkPoint=a.WorkPoint)";

            }
            // Placeholders map in order to WorkPoint, BidCode and the user name; the arguments are
            // passed as values, so braces inside them need no doubling.
            strSQL = string.Format(strSQL, SqlEscape(WorkPoint), SqlEscape(BidCode), SqlEscape(F_Account));
            return this.Repository().FindTablePageBySql(strSQL.ToString(), ref jqgridparam);
        }
        /// <summary>
        /// Returns one page of bid headers for the bid process view, with the tender and award
        /// users' real names, filtered by code, start time range and a status choice.
        /// </summary>
        public DataTable GetGridCourse(string queryJson, ref Pagination jqgridparam)
        {
            DataTable wins = new DataTable();
            var queryParam = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            string F_Account = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            var strSql = @"SELECT 
                            a.ID,
                            a.BidCode ,
                            a.BidName ,
                            a.BidUser AS BidUser,
                            a.StarTime ,
                            a.EndTime ,
                            a.BidStatus ,
                            a.BidStatus as BidStatuss ,
                            a.Remark ,
                            c.F_RealName AS Tenders,
                            a.OpenTime ,
                            d.F_RealName AS Bidder,
                            a.BidTime ,
                            a.WorkPoint
                            FROM LANTAVIABidDoc a
                            LEFT JOIN Sys_SRM_User b ON a.BidUser=b.F_Account and a.WorkPoint=b.F_Location
                            LEFT JOIN Sys_SRM_User c ON a.Tenders=c.F_Account and a.WorkPoint=c.F_Location
                            LEFT JOIN Sys_SRM_User d ON a.Bidder=d.F_Account and a.WorkPoint=d.F_Location 
                            where 1=1 AND a.BidCode <>''
";
            // Expects BidCode, StarTime, EndTime and selShow keys in the JSON; each blank value
            // leaves its filter out.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["BidCode"].ToString()))
                {
                    strSql += " and a.BidCode like '%' + @BidCode + '%' ";
                    parameter.Add(new SqlParameter("@BidCode", queryParam["BidCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["StarTime"].ToString()))
                {
                    strSql += " and a.StarTime >= @StarTime ";
                    parameter.Add(new SqlParameter("@StarTime", queryParam["StarTime"].ToString()));
                }
                // Both the StarTime and EndTime keys bound the bid's StarTime column, giving a
                // window on when bids opened.
                if (!string.IsNullOrWhiteSpace(queryParam["EndTime"].ToString()))
                {
                    strSql += " and a.StarTime <= @EndTime ";
                    parameter.Add(new SqlParameter("@EndTime", queryParam["EndTime"].ToString()));
                }
                // selShow codes 1 to 4 each add one fixed status literal; any other value adds no
                // status filter.
                if (!string.IsNullOrWhiteSpace(queryParam["selShow"].ToString()))
                {

                    switch (queryParam["selShow"].ToString())
                    {
                        case "1":
                            strSql += " and BidStatus='已关闭'";
                            break;
                        case "2":
                            // These clauses start without a space and rely on the text before them
                            // ending in whitespace, which both the base query's trailing newline
                            // and each earlier clause's trailing space provide.
                            strSql += "and BidStatus='已决标'";
                            break;
                        case "3":
                            strSql += "and BidStatus='招标中'";
                            break;
                        case "4":
                            strSql += "and BidStatus='已结束'";
                            break;
                        default:
                            break;

                    }

                }
            }

            // Same role rule as GetGrid: any role other than exactly "admin" is limited to the
            // work points in Location.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                strSql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                // A vendor only sees bids where it has a LANTAVIABidInfo row, matched through the
                // vendor whose name equals the user name at the bid's work point.
                strSql += " and a.BidCode in (SELECT i.BidCode FROM LANTAVIABidInfo i inner join LANTAVIAVendor v on i.SupplierCode=v.VenCode and i.WorkPoint=v.WorkPoint where v.VenName =@UserName AND i.WorkPoint=a.WorkPoint)";
                parameter.Add(new SqlParameter("@UserName", OperatorProvider.Provider.GetCurrent().UserName ?? ""));

            }
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Returns one page of a bid's item lines with inventory name, spec and unit and any
        /// ZBVendorCode from the quote details; an item appears once per distinct ZBVendorCode
        /// among its detail rows.
        /// </summary>
        public DataTable GetSubGridJsonCourse(string BidCode, string WorkPoint, ref Pagination jqgridparam)
        {
            string strSQL = @"SELECT distinct a.*,b.INVNAME AS InvName,b.INVSTD AS InvStd,b.INVUOM AS Unit,'ERP' as Source,d.ZBVendorCode
                             FROM LANTAVIABidDocBD a 
                             LEFT JOIN ICSINVENTORY b ON a.InvCode = b.INVCODE and a.WorkPoint=b.WorkPoint
                             LEFT JOIN LANTAVIABidInfoDetail d ON  d.BDID = a.ID and a.WorkPoint=b.WorkPoint
                             WHERE a.BidCode = '{0}' and a.WorkPoint='{1}' ";
            // BidCode fills {0} and WorkPoint fills {1}, both quoted inline after SqlEscape.
            strSQL = string.Format(strSQL, SqlEscape(BidCode), SqlEscape(WorkPoint));
            return this.Repository().FindTablePageBySql(strSQL.ToString(), ref jqgridparam);
        }
        /// <summary>
        /// Reads one bid item with its inventory data and bid header name, unpaged; the item is
        /// selected by its LANTAVIABidDocBD ID.
        /// </summary>
        public DataTable GetBidCourseInfo(string BidCode, string WorkPoint, string ID)
        {
            string strSQL = @"SELECT a.ID,a.InvCode,b.INVNAME AS InvName,b.INVSTD AS InvStd,b.InvUnit AS InvUnit,
                           a.Quantity,a.DeliveryTime,a.ENTTRIBUTE1,a.ItemType,a.Remark,c.BidCode,c.BidName
                           FROM LANTAVIABidDocBD a
                           LEFT JOIN ICSINVENTORY b ON a.InvCode = b.INVCODE
                           LEFT JOIN LANTAVIABidDoc c ON a.BidCode = c.BidCode
                           WHERE a.BidCode='{0}' AND a.ID ='{1}' AND a.WorkPoint='{2}'";
            // The argument order is BidCode, ID, WorkPoint to match placeholders {0}, {1}, {2},
            // which differs from the method's parameter order.
            strSQL = string.Format(strSQL, SqlEscape(BidCode), SqlEscape(ID), SqlEscape(WorkPoint));
            return this.Repository().FindTableBySql(strSQL.ToString());
        }
        /// <summary>
        /// Returns one page of supplier quotes for a single bid item (ID is the BDID), each
        /// supplier's latest cast quote only, with a won or lost label.
        /// </summary>
        public DataTable GetSubGridJsonCourseInfo(string BidCode, string WorkPoint, string ID, ref Pagination jqgridparam)
        {
            // The latest-quote subquery is the same one GetGrid uses. Because b.BDID and b.IsCast
            // are tested in WHERE, suppliers with no latest detail row for this item drop out even
            // though b is a LEFT JOIN. ISDIDStatus stays empty until the bid reaches the decided
            // status; after that, IsDid 1 and 0 pick the two labels and any other value gives an
            // empty string.
            string strSQL = @" SELECT b.ID,c.VenCode cVenCode,c.VenName cVenName,'ERP'as Source,b.CastPrice,
                            b.IsDid,a.ID AS InfoID,b.BDID,d.BidStatus,b.ENTTRIBUTE1 AS Remark,
                           (CASE d.BidStatus WHEN '已决标' THEN (CASE b.IsDid WHEN '1' THEN '中标' WHEN '0' THEN '未中标' ELSE '' END) ELSE ''END) AS ISDIDStatus
                            FROM LANTAVIABidInfo a
                            LEFT JOIN (
                                SELECT X.* FROM LANTAVIABidInfoDetail X
                                inner JOIN (
                                SELECT MAX(a.MTIME) AS Mtime ,a.BDID,a.MUSERName FROM LANTAVIABidInfoDetail a 
                                --WHERE a.BDID='6e17547d-0e77-4bed-b4bf-d1fe9ed75470'
                                GROUP BY a.BDID,a.MUSERName
                            ) Y  ON X.Mtime=Y.Mtime AND X.BDID=Y.BDID  AND X.MUSERName=Y.MUSERName) b ON b.InfoID = a.ID AND a.WorkPoint=b.WorkPoint
                           LEFT JOIN dbo.LANTAVIAVendor c ON a.SupplierCode = c.VenCode and a.WorkPoint=c.WorkPoint
                           LEFT JOIN LANTAVIABidDoc d ON d.BidCode = a.BidCode and d.WorkPoint=a.WorkPoint
                           WHERE a.BidCode='{0}' AND b.BDID='{1}' 
                           AND b.IsCast = 1 
                           --AND a.IsSub = 1
                           AND a.WorkPoint='{2}' ";
            // ID fills the b.BDID placeholder {1}; WorkPoint fills {2}.
            strSQL = string.Format(strSQL, SqlEscape(BidCode), SqlEscape(ID), SqlEscape(WorkPoint));
            return this.Repository().FindTablePageBySql(strSQL.ToString(), ref jqgridparam);
        }
        /// <summary>
        /// Returns one page of every logged quote change for one supplier's bid entry (InfoID) on
        /// one item (BDID), with supplier, item and cast flag; all four keys are bound as
        /// parameters and nulls become empty strings.
        /// </summary>
        public DataTable BidCourseHistoryInfo(string BidCode, string WorkPoint, string InfoID, string BDID, ref Pagination jqgridparam)
        {
            DataTable wins = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();

            string strSQL = @"  SELECT
                            a.ID,
                           b.BidCode,
                           b.BidName,
                           e.INVCODE,
                           e.INVNAME,
                           g.VenCode cVenCode,
                           g.VenName cVenName,
                           CASE WHEN a.IsCast = 1 THEN '是' ELSE '否' END AS IsCasts,
                           a.CastPrice,
                           a.MTIME,
                           a.MUSERName
                           FROM LANTAVIABidInfoLog a
                           LEFT JOIN LANTAVIABidDoc b ON a.BidCode = b.BidCode and a.WorkPoint=b.WorkPoint
                           LEFT JOIN dbo.Sys_SRM_User c ON b.BidUser = c.F_Account and b.WorkPoint=c.F_Location
                           LEFT JOIN LANTAVIABidDocBD d ON a.BDID = d.ID and a.WorkPoint=d.WorkPoint
                           LEFT JOIN ICSINVENTORY e ON d.InvCode = e.INVCODE and d.WorkPoint=e.WorkPoint
                           LEFT JOIN LANTAVIABidInfo f ON a.InfoID = f.ID and a.WorkPoint=f.WorkPoint
                           LEFT JOIN dbo.LANTAVIAVendor g ON f.SupplierCode = g.VenCode and f.WorkPoint=g.WorkPoint";
            strSQL += @"
                           WHERE a.BidCode=@BidCode AND a.InfoID=@InfoID 
                           AND a.BDID=@BDID AND a.WorkPoint = @WorkPoint ";
            parameter.Add(new SqlParameter("@BidCode", BidCode ?? ""));
            parameter.Add(new SqlParameter("@InfoID", InfoID ?? ""));
            parameter.Add(new SqlParameter("@BDID", BDID ?? ""));
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            return this.Repository().FindTablePageBySql(strSQL.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Returns one page of a bid's item lines with inventory code, name, spec and unit of
        /// measure, keyed by BidCode and WorkPoint.
        /// </summary>
        public DataTable BidResultINVENTORY(string BidCode, string WorkPoint, ref Pagination jqgridparam)
        {
            DataTable wins = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            string strSQL = @"select a.ID,a.RowNo,b.INVCODE,b.INVNAME,b.INVSTD,b.INVUOM,'ERP' as Source ,a.DeliveryTime,a.Quantity from LANTAVIABidDocBD a 
							left join dbo.ICSINVENTORY b on a.InvCode=b.INVCODE and a.WorkPoint=b.WorkPoint 
							where a.BidCode=@BidCode and a.WorkPoint=@WorkPoint";
            parameter.Add(new SqlParameter("@BidCode", BidCode ?? ""));
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            return this.Repository().FindTablePageBySql(strSQL.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Returns one page of the suppliers listed on a bid in LANTAVIABidDocGYS, with each
        /// supplier's name looked up through cVenCode.
        /// </summary>
        public DataTable BidResultVendor(string BidCode, string WorkPoint, ref Pagination jqgridparam)
        {
            DataTable wins = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();

            string strSQL = @"select a.ID,a.RowNo,a.SupplierCode,b.cVenName ,'ERP' as Source from LANTAVIABidDocGYS a 
					left join dbo.LANTAVIAVendor b on a.SupplierCode=b.cVenCode and a.WorkPoint=b.WorkPoint
					where a.BidCode=@BidCode and a.WorkPoint=@WorkPoint";
            parameter.Add(new SqlParameter("@BidCode", BidCode ?? ""));
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            return this.Repository().FindTablePageBySql(strSQL.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Supplies the price-over-time series for one item of a bid: each log row gives the vendor
        /// name (under the SupplierCode alias), the quoted price and its time.
        /// </summary>
        public DataTable BidCourseHistoryInfoCahrs(string BidCode, string WorkPoint, string ID, string InvCode)
        {
            // ROW_NUMBER restarts for each vendor and counts quotes by time, so a vendor quoting
            // at 09:00 and 09:30 gets num 1 and 2 while another quoting once at 09:10 gets num 1;
            // since num differs within each vendor, DISTINCT only removes rows repeated across
            // vendors with equal names.
            string strSQL = @"SELECT DISTINCT ROW_NUMBER() OVER(PARTITION BY g.VenCode ORDER BY a.MTIME ASC) AS num,
                           g.VenName AS SupplierCode, a.CastPrice,a.MTIME
                           FROM LANTAVIABidInfoLog a
                           LEFT JOIN LANTAVIABidDoc b ON a.BidCode = b.BidCode and a.WorkPoint=b.WorkPoint
                           LEFT JOIN dbo.Sys_SRM_User c ON b.BidUser = c.F_Account and b.WorkPoint=c.F_Location
                           LEFT JOIN LANTAVIABidDocBD d ON a.BDID = d.ID and a.WorkPoint=d.WorkPoint
                           LEFT JOIN ICSINVENTORY e ON d.InvCode = e.INVCODE and d.WorkPoint=e.WorkPoint
                           LEFT JOIN LANTAVIABidInfo f ON a.InfoID = f.ID and a.WorkPoint=f.WorkPoint
                           LEFT JOIN dbo.LANTAVIAVendor g ON f.SupplierCode = g.VenCode and f.WorkPoint=g.WorkPoint";
            // Requires the item's InvCode to match as well as BDID, and orders the whole series by
            // MTIME.
            strSQL += @" WHERE a.BidCode='{0}'
            AND a.BDID='{1}' AND a.WorkPoint = '{2}' AND d.InvCode='{3}'  ORDER BY a.MTIME ASC ";
            // Placeholder order is BidCode, ID as BDID, WorkPoint, InvCode.
            strSQL = string.Format(strSQL, SqlEscape(BidCode), SqlEscape(ID), SqlEscape(WorkPoint), SqlEscape(InvCode));
            return this.Repository().FindTableBySql(strSQL.ToString());
        }
        /// <summary>
        /// Returns the distinct supplier codes that have at least one logged quote for one item (ID
        /// as BDID) of a bid, unpaged.
        /// </summary>
        public DataTable BidCourseHistoryInfoInvCode(string BidCode, string WorkPoint, string ID)
        {
            string strSQL = @"   SELECT
DISTINCT
f.SupplierCode
                           FROM LANTAVIABidInfoLog a
                           LEFT JOIN LANTAVIABidDoc b ON a.BidCode = b.BidCode and a.WorkPoint=b.WorkPoint
                           LEFT JOIN dbo.Sys_SRM_User c ON b.BidUser = c.F_Account and b.WorkPoint=c.F_Location
                           LEFT JOIN LANTAVIABidDocBD d ON a.BDID = d.ID and a.WorkPoint=d.WorkPoint
                           LEFT JOIN ICSINVENTORY e ON d.InvCode = e.INVCODE and d.WorkPoint=e.WorkPoint
                           LEFT JOIN LANTAVIABidInfo f ON a.InfoID = f.ID and a.WorkPoint=f.WorkPoint
                           LEFT JOIN dbo.LANTAVIAVendor g ON f.SupplierCode = g.cVenCode and f.WorkPoint=g.WorkPoint";
            strSQL += @"
                           WHERE a.BidCode='{0}'
                           AND a.BDID='{1}' AND a.WorkPoint = '{2}' ";
            strSQL = string.Format(strSQL, SqlEscape(BidCode), SqlEscape(ID), SqlEscape(WorkPoint));
            return this.Repository().FindTableBySql(strSQL.ToString());
        }
        /// <summary>
        /// Builds the same bid list as GetGridCourse from plain arguments instead of a JSON query,
        /// with display-language column aliases, and returns every matching row without paging for
        /// export.
        /// </summary>
        public DataTable GetASNListExport(string BidCode, string BeginDate, string EndDate, string selShow)
        {
            List<SqlParameter> parameter = new List<SqlParameter>();

            // The aliases become the export's column headers, so renaming them changes the
            // exported file's headings.
            var strSql = @"SELECT 
                            a.BidCode AS 招标编号 ,
                            a.BidName AS 标案名称 ,
                            a.BidUser AS 招标负责人,
                            a.StarTime AS 招标开始时间 ,
                            a.EndTime AS 招标结束时间 ,
                            a.BidStatus AS 招标状态 ,
                            a.Remark AS 招标备注 ,
                            c.F_RealName AS 招标人,
                            a.OpenTime AS 开标日期,
                            d.F_RealName AS 决标人,
                            a.BidTime AS 决标时间 ,
                            a.WorkPoint AS 站点
                            FROM LANTAVIABidDoc a
                            LEFT JOIN Sys_SRM_User b ON a.BidUser=b.F_Account and a.WorkPoint=b.F_Location
                            LEFT JOIN Sys_SRM_User c ON a.Tenders=c.F_Account and a.WorkPoint=c.F_Location
                            LEFT JOIN Sys_SRM_User d ON a.Bidder=d.F_Account and a.WorkPoint=d.F_Location 
                            where 1=1 AND a.BidCode <>''
";
            if (!string.IsNullOrWhiteSpace(BidCode))
            {
                strSql += " and a.BidCode like '%' + @BidCode + '%' ";
                parameter.Add(new SqlParameter("@BidCode", BidCode));
            }
            // As in GetGridCourse, both date arguments bound the bid's StarTime column.
            if (!string.IsNullOrWhiteSpace(BeginDate))
            {
                strSql += " and a.StarTime >= @BeginDate ";
                parameter.Add(new SqlParameter("@BeginDate", BeginDate));
            }
            if (!string.IsNullOrWhiteSpace(EndDate))
            {
                strSql += " and a.StarTime <= @EndDate ";
                parameter.Add(new SqlParameter("@EndDate", EndDate));
            }
            if (!string.IsNullOrWhiteSpace(selShow))
            {

                // Uses the same 1 to 4 status codes and the same reliance on preceding whitespace
                // as GetGridCourse.
                switch (selShow)
                {
                    case "1":
                        strSql += " and BidStatus='已关闭'";
                        break;
                    case "2":
                        strSql += "and BidStatus='已决标'";
                        break;
                    case "3":
                        strSql += "and BidStatus='招标中'";
                        break;
                    case "4":
                        strSql += "and BidStatus='已结束'";
                        break;
                    default:
                        break;

                }

            }

            // Role handling mirrors GetGridCourse, so an export returns the same rows the operator
            // sees in that grid under the same filters.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                strSql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                strSql += " and a.BidCode in (SELECT i.BidCode FROM LANTAVIABidInfo i inner join LANTAVIAVendor v on i.SupplierCode=v.VenCode and i.WorkPoint=v.WorkPoint where v.VenName =@UserName AND i.WorkPoint=a.WorkPoint)";
                parameter.Add(new SqlParameter("@UserName", OperatorProvider.Provider.GetCurrent().UserName ?? ""));

            }
            // Runs through SqlHelper rather than the repository, so no paging or sort from the
            // grid is applied.
            DataTable list = SqlHelper.GetDataTableBySql(strSql, parameter.ToArray());
            return list;
        }
    }
}
