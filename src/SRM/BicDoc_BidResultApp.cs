/*
 * Builds the read-only SQL queries behind the tender screens and returns each result as a
 * DataTable. The queries cover the tender result list, tender progress, item and supplier lines,
 * the latest bids per item, bid logs and an export. Each method assembles a SQL string, collects
 * named parameters through CreateParameter, and hands both to the repository, which pages the rows
 * (FindTablePageBySql with the grid Pagination passed by ref) or returns them unpaged. The list
 * queries read the current operator several times. Their role decides the plant and vendor
 * filters, and their user name is compared with the winning vendor code. No method writes data or
 * keeps state between calls.
 */
using AlviZo.Code;
using AlviZo.Data;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Domain._05_Repository.SRM;
using AlviZo.Repository;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
namespace AlviZo.Application.SRM
{
    /// <summary>
    /// Query service over the tender tables. The entity type given to RepositoryFactory only
    /// selects the repository, and every method here runs raw SQL through it.
    /// </summary>
    public class BicDoc_BidResultApp : RepositoryFactory<LANTAVIAVendor>
    {
        #region 获取数据
        /// <summary>
        /// 表格获取数据
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetGrid(string queryJson, ref Pagination jqgridparam)
        {
            DataTable result = new DataTable();
            // Parsed before the emptiness check below. The filter keys are only read when
            // queryJson has text.
            var queryParam = queryJson.ToJObject();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // The login user name serves two purposes: it marks the win flag in the query, and it
            // feeds the vendor filter further down.
            var UserCode = OperatorProvider.Provider.GetCurrent().UserName;
            // One row per bid header (b.ID) of each tender. Tenders with an empty code or with
            // status '已关闭' or '已保存' are left out. Subquery d keeps, for each item line (BDID) and
            // modifying user, only the detail rows with the newest MTIME. For example, rows at
            // 09:00, 09:05 and 09:10 for the same line and user leave just the 09:10 row, and
            // equal times keep all tied rows. IsDids is '中标' when that row's ZBVendorCode equals
            // the login user name. DISTINCT folds the copies that the item-line join creates.
            var StrSql = @"		SELECT 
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
                                CASE WHEN d.ZBVendorCode = @UserCode THEN '中标'  ELSE '未中标' END AS IsDids,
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

            // Added before any filter because the IsDids CASE in the SELECT always references
            // @UserCode.
            dbParameter.Add(CreateParameter("@UserCode", UserCode));


            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                // Substring match on the tender code: '023' matches 'ZB2023001'. The value goes in
                // as a parameter, so only the % wrappers are literal SQL.
                if (!string.IsNullOrWhiteSpace(queryParam["BidCode"].ToString()))
                {
                    StrSql += " and a.BidCode like '%' + @BidCode + '%' ";
                    dbParameter.Add(CreateParameter("@BidCode", queryParam["BidCode"].ToString()));
                }
                // Dates filter on b.BidTime, the bid header time, not on the tender window. The
                // string value is converted by SQL Server to the column type when compared.
                if (!string.IsNullOrWhiteSpace(queryParam["BeginDate"].ToString()))
                {
                    StrSql += " and b.BidTime >= @BeginDate ";
                    dbParameter.Add(CreateParameter("@BeginDate", queryParam["BeginDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["EndDate"].ToString()))
                {
                    StrSql += " and b.BidTime <= @EndDate ";
                    dbParameter.Add(CreateParameter("@EndDate", queryParam["EndDate"].ToString()));
                }
            }
            // Any role code other than exactly "admin" is limited to the operator's plants.
            // Location is pasted into the IN list after its trailing comma is trimmed, for example
            // "A,B," becomes "A,B". Its items must therefore already be valid SQL values.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                StrSql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            // This check is independent of the admin check, so a vendor role gets both the plant
            // limit and this supplier limit. Bids are kept only when their supplier code belongs
            // to a vendor whose name equals the login user name at the same plant.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                StrSql += " and u3.VenCode in (SELECT VenCode FROM LANTAVIAVendor where VenName =@UserName AND WorkPoint=a.WorkPoint)";
                dbParameter.Add(CreateParameter("@UserName", OperatorProvider.Provider.GetCurrent().UserName));
            }
            // Paged by the repository. jqgridparam is passed by ref so the repository can write
            // paging results back into it.
            return this.Repository().FindTablePageBySql(StrSql.ToString(), dbParameter.ToArray(), ref jqgridparam);

        }

        /// <summary>
        /// 获取二结果表格数据
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJson(string BidCode, ref Pagination jqgridparam)
        {

            // Trailing comma removed so the list fits the IN clause below. The list is
            // concatenated into the SQL, not parameterised.
            string workPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            DataTable result = new DataTable();
            List<DbParameter> dbParameter = new List<DbParameter>();

            // Goods-receipt (ASN) detail lines whose STNO equals the given code, restricted to
            // lots of type '采购原料' and to the operator's plants. Lot, carton, item master and
            // purchase order lines are attached by left joins. Because b.TYPE is tested in WHERE,
            // lines without a matching lot row drop out.
            string StrSql = @"SELECT a.ASNDETAILID, a.LOTNO,a.ITEMCODE,a.ITEMNAME,c.CartonNO,b.LOTQTY,
a.STNO,b.VenderLotNO,b.ORDERNO,b.TransNO,b.TransLine,d.INVDESC,d.INVTYPE,e.MEMO,d.INVSTD,d.INVPARSETYPE
FROM dbo.ICSASNDETAIL a 
LEFT JOIN dbo.ICSITEMLot b ON a.LOTNO =b.LotNO AND a.WorkPoint=b.WorkPoint
LEFT JOIN dbo.ICSITEMLot2Carton c ON b.LotNO=c.LotNo AND a.WorkPoint=c.WorkPoint
LEFT JOIN dbo.ICSINVENTORY d ON a.ITEMCODE=d.INVCODE AND a.WorkPoint=d.WorkPoint
LEFT JOIN dbo.ICSPO_PoMain e ON b.TransNO=e.POCode AND b.TransLine=e.PORow AND a.WorkPoint=e.WorkPoint
                            WHERE b.TYPE='采购原料' AND  a.STNO=@BidCode and a.WorkPoint in (" + workPoint + ") ";
            // CreateParameter turns a null code into '', which then matches only rows with an
            // empty STNO.
            dbParameter.Add(CreateParameter("@BidCode", BidCode));



            return this.Repository().FindTablePageBySql(StrSql.ToString(), dbParameter.ToArray(), ref jqgridparam);


        }
        /// <summary>
        /// Unpaged lookup of the tender header for one code at one plant. It returns zero rows when
        /// none match, and more than one only if the code repeats within that plant.
        /// </summary>
        public DataTable GetLANTAVIABidDocInfo(string BidCode, string WorkPoint)
        {
            List<DbParameter> dbParameter = new List<DbParameter>();
            string BidSql = @"SELECT ID, BidCode, BidCurrenCY, BidName, BidUser, StarTime, EndTime, BidStatus,
                            BidType, Remark, Tenders, OpenTime, Bidder, BidTime, LogTime,
                            LogUser, WorkPoint, MUSER, MUSERName, MTIME, ENTTRIBUTE1 from dbo.LANTAVIABidDoc
                           WHERE 1=1
                           and BidCode=@BidCode and WorkPoint=@WorkPoint";
            dbParameter.Add(CreateParameter("@BidCode", BidCode));
            dbParameter.Add(CreateParameter("@WorkPoint", WorkPoint));
            return this.Repository().FindTableBySql(BidSql.ToString(), dbParameter.ToArray());
        }


        /// <summary>
        /// 获取二结果表格数据
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJsonResult(string BidCode, string WorkPoint, ref Pagination jqgridparam)
        {
            List<DbParameter> dbParameter = new List<DbParameter>();
            // Compared with ZBVendorCode to mark each line '中标' or '未中标' for the current login.
            var UserCode = OperatorProvider.Provider.GetCurrent().UserName;
            // Item lines of one tender with their bid details. Although c is left joined, the
            // WHERE test on c.BidCode drops tenders with no bid header at all. Each line repeats
            // once per bidding supplier and detail row, and DISTINCT removes exact duplicates
            // only. IsCasts shows '是' when the detail's IsCast is 1.
            string StrSql = @"SELECT distinct a.ID,a.BidCode,a.RowNo,a.Quantity,a.DeliveryTime,
                            a.InvCode,b.INVNAME AS InvName,b.InvUnit AS Unit,'ERP' as Source,
                            d.CastPrice,a.ENTTRIBUTE1,a.ItemType,a.Remark,
                            CASE WHEN d.IsCast =1 THEN '是' ELSE '否' END AS IsCasts,
                            CASE WHEN d.ZBVendorCode = @UserCode THEN '中标'  ELSE '未中标' END AS IsDids,f.F_RealName
                            FROM LANTAVIABidDocBD a 
                            LEFT JOIN ICSINVENTORY b ON a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
                            LEFT JOIN LANTAVIABidInfo c ON c.BidCode = a.BidCode AND a.WorkPoint=c.WorkPoint
                            LEFT JOIN LANTAVIABidInfoDetail d ON d.InfoID = c.ID AND d.BDID = a.ID AND a.WorkPoint=d.WorkPoint
                            LEFT JOIN LANTAVIAVendor e ON e.VenCode = c.SupplierCode AND a.WorkPoint=e.WorkPoint
                            LEFT JOIN Sys_SRM_User f ON f.F_VenCode = e.VenCode AND a.WorkPoint=f.F_Location
                            WHERE a.WorkPoint = @WorkPoint  AND c.BidCode=@BidCode";
            // For vendor roles, only rows whose linked SRM user belongs to a vendor named like the
            // login user are kept.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                StrSql += " and f.F_VenCode in (SELECT VenCode FROM LANTAVIAVendor where VenName =@UserName AND WorkPoint=a.WorkPoint)";
                dbParameter.Add(CreateParameter("@UserName", OperatorProvider.Provider.GetCurrent().UserName));
            }
            // Named parameters, so adding them after the optional vendor clause is fine. Order in
            // the list does not matter, only names.
            dbParameter.Add(CreateParameter("@WorkPoint", WorkPoint));
            dbParameter.Add(CreateParameter("@BidCode", BidCode));
            dbParameter.Add(CreateParameter("@UserCode", UserCode));




            return this.Repository().FindTablePageBySql(StrSql.ToString(), dbParameter.ToArray(), ref jqgridparam);

        }


        /// <summary>
        /// 表格获取招标过程数据
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetGridCourse(string queryJson, ref Pagination jqgridparam)
        {
            // Same plant and vendor rules as GetGrid, but this query lists tender headers rather
            // than bid rows. It also adds a status picker.
            DataTable result = new DataTable();
            var queryParam = queryJson.ToJObject();
            List<DbParameter> dbParameter = new List<DbParameter>();
            var Worker = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');

            // One row per tender header with the tenderer and award user shown by real name.
            // BidStatus is selected twice, so the grid receives it under two column names.
            string StrSql = @"SELECT 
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

            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["BidCode"].ToString()))
                {
                    StrSql += " and a.BidCode like '%' + @BidCode + '%' ";
                    dbParameter.Add(CreateParameter("@BidCode", queryParam["BidCode"].ToString()));
                }
                // Both date bounds test a.StarTime, the tender start. EndTime bounds the start
                // date from above and is not compared with a.EndTime.
                if (!string.IsNullOrWhiteSpace(queryParam["StarTime"].ToString()))
                {
                    StrSql += " and a.StarTime >= @StarTime ";
                    dbParameter.Add(CreateParameter("@StarTime", queryParam["StarTime"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["EndTime"].ToString()))
                {
                    StrSql += " and a.StarTime <= @EndTime ";
                    dbParameter.Add(CreateParameter("@EndTime", queryParam["EndTime"].ToString()));
                }
                // Status picker values: "1" '已关闭', "2" '已决标', "3" '招标中', "4" '已结束'. Any other
                // value adds no status filter.
                if (!string.IsNullOrWhiteSpace(queryParam["selShow"].ToString()))
                {
                    string ts = queryParam["selShow"].ToString();
                    if (ts == "1")
                        StrSql += " and BidStatus='已关闭'";
                    else if (ts == "2")
                        StrSql += "and BidStatus='已决标'";
                    else if (ts == "3")
                        StrSql += "and BidStatus='招标中'";
                    else if (ts == "4")
                        StrSql += "and BidStatus='已结束'";
                }
            }
            // Same rule as in GetGrid: anyone other than exactly "admin" is limited to the plants
            // listed in Location.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                StrSql += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            // The vendor filter keeps tenders on which a vendor named like the login user has
            // placed a bid at that plant.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                StrSql += " and a.BidCode in (SELECT i.BidCode FROM LANTAVIABidInfo i inner join LANTAVIAVendor v on i.SupplierCode=v.VenCode and i.WorkPoint=v.WorkPoint where v.VenName =@UserName AND i.WorkPoint=a.WorkPoint)";
                dbParameter.Add(CreateParameter("@UserName", OperatorProvider.Provider.GetCurrent().UserName));
            }
            return this.Repository().FindTablePageBySql(StrSql.ToString(), dbParameter.ToArray(), ref jqgridparam);

        }

        /// <summary>
        /// 获取二招标过程数据
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJsonCourse(string BidCode, string WorkPoint, ref Pagination jqgridparam)
        {
            List<DbParameter> dbParameter = new List<DbParameter>();
            // Every column of each item line of one tender, plus item master data and the winning
            // vendor code of its bid details. A line appears once per distinct ZBVendorCode among
            // its details, so a line with no details still appears, with a null code.
            string StrSql = @"SELECT distinct a.*,b.INVNAME AS InvName,b.INVSTD AS InvStd,b.INVUOM AS Unit,'ERP' as Source,d.ZBVendorCode
                             FROM LANTAVIABidDocBD a 
                             LEFT JOIN ICSINVENTORY b ON a.InvCode = b.INVCODE and a.WorkPoint=b.WorkPoint
                             LEFT JOIN LANTAVIABidInfoDetail d ON  d.BDID = a.ID and a.WorkPoint=b.WorkPoint
                             WHERE a.BidCode = @BidCode and a.WorkPoint=@WorkPoint ";
            dbParameter.Add(CreateParameter("@BidCode", BidCode));
            dbParameter.Add(CreateParameter("@WorkPoint", WorkPoint));



            return this.Repository().FindTablePageBySql(StrSql.ToString(), dbParameter.ToArray(), ref jqgridparam);

        }

        /// <summary>
        /// 获取三招标过程数据
        /// </summary>
        /// <param name="BidCode">标表</param>
        /// <param name="ID">明细ID</param>
        /// <param name="WorkPoint">站点</param>
        /// <returns></returns>
        public DataTable GetBidCourseInfo(string BidCode, string WorkPoint, string ID)
        {
            List<DbParameter> dbParameter = new List<DbParameter>();
            // Single item line with its tender code and name, used as the header of the bid view.
            // Only the BD table is filtered by plant, and the joined tables match on code alone.
            string StrSql = @"SELECT a.ID,a.InvCode,b.INVNAME AS InvName,b.INVSTD AS InvStd,b.InvUnit AS InvUnit,
                           a.Quantity,a.DeliveryTime,a.ENTTRIBUTE1,a.ItemType,a.Remark,c.BidCode,c.BidName
                           FROM LANTAVIABidDocBD a
                           LEFT JOIN ICSINVENTORY b ON a.InvCode = b.INVCODE
                           LEFT JOIN LANTAVIABidDoc c ON a.BidCode = c.BidCode
                           WHERE a.BidCode=@BidCode AND a.ID =@ID AND a.WorkPoint=@WorkPoint";
            dbParameter.Add(CreateParameter("@BidCode", BidCode));
            dbParameter.Add(CreateParameter("@ID", ID));
            dbParameter.Add(CreateParameter("@WorkPoint", WorkPoint));

            return this.Repository().FindTableBySql(StrSql.ToString(), dbParameter.ToArray());
        }


        /// <summary>
        /// 获取四招标过程数据
        /// </summary>
        /// <param name="BidCode">标表</param>
        /// <param name="WorkPoint">站点</param>
        /// <param name="ID">明细ID</param>
        /// <param name="jqgridparam">表格数据</param>
        /// <returns></returns>
        public DataTable GetSubGridJsonCourseInfo(string BidCode, string WorkPoint, string ID, ref Pagination jqgridparam)
        {
            List<DbParameter> dbParameter = new List<DbParameter>();
            // For one item line (BDID), this returns the latest submitted price per supplier bid
            // header, using the same newest-MTIME subquery as GetGrid. The WHERE tests on b.BDID
            // and b.IsCast = 1 turn the left join into an effective inner join. ISDIDStatus is
            // filled only once the tender is '已决标': IsDid '1' gives '中标', '0' gives '未中标', and
            // anything else gives ''. Before award, it is always ''.
            string StrSql = @" SELECT b.ID,c.VenCode cVenCode,c.VenName cVenName,'ERP'as Source,b.CastPrice,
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
                           WHERE a.BidCode=@BidCode AND b.BDID=@ID 
                           AND b.IsCast = 1 
                           --AND a.IsSub = 1
                           AND a.WorkPoint=@WorkPoint ";

            dbParameter.Add(CreateParameter("@BidCode", BidCode));
            dbParameter.Add(CreateParameter("@ID", ID));
            dbParameter.Add(CreateParameter("@WorkPoint", WorkPoint));
            return this.Repository().FindTablePageBySql(StrSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }


        /// <summary>
        /// 获取历史记录子表格数据
        /// </summary>
        /// <param name="BidCode">标单</param>
        /// <param name="WorkPoint">站点</param>
        /// <param name="ID">明细ID</param>
        /// <param name="jqgridparam">表格数据</param>
        /// <returns></returns>
        public DataTable BidCourseHistoryInfo(string BidCode, string WorkPoint, string InfoID, string BDID, ref Pagination jqgridparam)
        {
            DataTable result = new DataTable();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // Every logged bid change from LANTAVIABidInfoLog for one bid header and one item
            // line. The tender, item and vendor names are attached for display. IsCasts maps
            // IsCast = 1 to '是' and everything else, including null, to '否'. The SQL sets no
            // order, so row order depends on the paging call.
            string StrSql = @"  SELECT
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
                           LEFT JOIN dbo.LANTAVIAVendor g ON f.SupplierCode = g.VenCode and f.WorkPoint=g.WorkPoint
                           WHERE a.BidCode=@BidCode AND a.InfoID=@InfoID 
                           AND a.BDID=@BDID AND a.WorkPoint = @WorkPoint ";
            dbParameter.Add(CreateParameter("@BidCode", BidCode));
            dbParameter.Add(CreateParameter("@InfoID", InfoID));
            dbParameter.Add(CreateParameter("@BDID", BDID));
            dbParameter.Add(CreateParameter("@WorkPoint", WorkPoint));


            return this.Repository().FindTablePageBySql(StrSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }


        /// <summary>
        /// 标单明细
        /// </summary>
        /// <param name="BidCode">标单编号</param>
        /// <param name="WorkPoint">工厂</param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable BidResultINVENTORY(string BidCode, string WorkPoint, ref Pagination jqgridparam)
        {
            // Pairs with BidResultVendor to show the items and the invited suppliers of one tender
            // at one plant.
            DataTable result = new DataTable();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // Item list of a tender for the detail view, one row per LANTAVIABidDocBD line.
            var StrSql = @"select a.ID,a.RowNo,b.INVCODE,b.INVNAME,b.INVSTD,b.INVUOM,'ERP' as Source ,a.DeliveryTime,a.Quantity from LANTAVIABidDocBD a 
							left join dbo.ICSINVENTORY b on a.InvCode=b.INVCODE and a.WorkPoint=b.WorkPoint 
							where a.BidCode=@BidCode and a.WorkPoint=@WorkPoint";
            dbParameter.Add(CreateParameter("@BidCode", BidCode));
            dbParameter.Add(CreateParameter("@WorkPoint", WorkPoint));
            return this.Repository().FindTablePageBySql(StrSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// 标单供应商
        /// </summary>
        /// <param name="BidCode">标单编号</param>
        /// <param name="WorkPoint">工厂</param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable BidResultVendor(string BidCode, string WorkPoint, ref Pagination jqgridparam)
        {
            // One row per supplier line of the tender. A supplier with no vendor match still
            // appears, with an empty name.
            DataTable result = new DataTable();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // Invited suppliers of a tender (LANTAVIABidDocGYS). The vendor name comes from the
            // cVenCode/cVenName columns.
            var StrSql = @"select a.ID,a.RowNo,a.SupplierCode,b.cVenName ,'ERP' as Source from LANTAVIABidDocGYS a 
					left join dbo.LANTAVIAVendor b on a.SupplierCode=b.cVenCode and a.WorkPoint=b.WorkPoint
					where a.BidCode=@BidCode and a.WorkPoint=@WorkPoint";
            dbParameter.Add(CreateParameter("@BidCode", BidCode));
            dbParameter.Add(CreateParameter("@WorkPoint", WorkPoint));

            return this.Repository().FindTablePageBySql(StrSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// 获取出价历史情况数据
        /// </summary>
        /// <param name="BidCode">标单</param>
        /// <param name="WorkPoint">站点</param>
        /// <param name="ID">明细ID</param>
        /// <returns></returns>
        public DataTable BidCourseHistoryInfoCahrs(string BidCode, string WorkPoint, string ID, string InvCode)
        {
            List<DbParameter> dbParameter = new List<DbParameter>();
            // Price history for a chart: all logged prices for one item line, oldest first. The
            // column named SupplierCode holds the vendor name. num counts each vendor's own bids
            // in time order, so vendor X bidding at 09:00 and 09:05 yields 1 and 2, while another
            // vendor starts again at 1. Since num is computed before DISTINCT, rows only merge
            // when vendor name, price, time and number all match. Testing d.InvCode in WHERE drops
            // log rows whose line is not found.
            string StrSql = @"SELECT DISTINCT ROW_NUMBER() OVER(PARTITION BY g.VenCode ORDER BY a.MTIME ASC) AS num,
                           g.VenName AS SupplierCode, a.CastPrice,a.MTIME
                           FROM LANTAVIABidInfoLog a
                           LEFT JOIN LANTAVIABidDoc b ON a.BidCode = b.BidCode and a.WorkPoint=b.WorkPoint
                           LEFT JOIN dbo.Sys_SRM_User c ON b.BidUser = c.F_Account and b.WorkPoint=c.F_Location
                           LEFT JOIN LANTAVIABidDocBD d ON a.BDID = d.ID and a.WorkPoint=d.WorkPoint
                           LEFT JOIN ICSINVENTORY e ON d.InvCode = e.INVCODE and d.WorkPoint=e.WorkPoint
                           LEFT JOIN LANTAVIABidInfo f ON a.InfoID = f.ID and a.WorkPoint=f.WorkPoint
                           LEFT JOIN dbo.LANTAVIAVendor g ON f.SupplierCode = g.VenCode and f.WorkPoint=g.WorkPoint
                         WHERE a.BidCode=@BidCode
            AND a.BDID=@ID AND a.WorkPoint = @WorkPoint AND d.InvCode=@InvCode  ORDER BY a.MTIME ASC ";
            dbParameter.Add(CreateParameter("@BidCode", BidCode));
            dbParameter.Add(CreateParameter("@ID", ID));
            dbParameter.Add(CreateParameter("@WorkPoint", WorkPoint));
            dbParameter.Add(CreateParameter("@InvCode", InvCode));


            return this.Repository().FindTableBySql(StrSql.ToString(), dbParameter.ToArray());
        }
        /// <summary>
        /// 获取物料供应商历史情况数据
        /// </summary>
        /// <param name="BidCode">标单</param>
        /// <param name="WorkPoint">站点</param>
        /// <param name="ID">明细ID</param>
        /// <returns></returns>
        public DataTable BidCourseHistoryInfoInvCode(string BidCode, string WorkPoint, string ID)
        {
            List<DbParameter> dbParameter = new List<DbParameter>();
            // Distinct supplier codes that have logged at least one bid for the given item line. A
            // log row without a matching bid header yields a single null code.
            string StrSql = @"   SELECT
DISTINCT
f.SupplierCode
                           FROM LANTAVIABidInfoLog a
                           LEFT JOIN LANTAVIABidDoc b ON a.BidCode = b.BidCode and a.WorkPoint=b.WorkPoint
                           LEFT JOIN dbo.Sys_SRM_User c ON b.BidUser = c.F_Account and b.WorkPoint=c.F_Location
                           LEFT JOIN LANTAVIABidDocBD d ON a.BDID = d.ID and a.WorkPoint=d.WorkPoint
                           LEFT JOIN ICSINVENTORY e ON d.InvCode = e.INVCODE and d.WorkPoint=e.WorkPoint
                           LEFT JOIN LANTAVIABidInfo f ON a.InfoID = f.ID and a.WorkPoint=f.WorkPoint
                           LEFT JOIN dbo.LANTAVIAVendor g ON f.SupplierCode = g.cVenCode and f.WorkPoint=g.WorkPoint
                           WHERE a.BidCode=@BidCode
                           AND a.BDID=@ID AND a.WorkPoint = @WorkPoint ";
            dbParameter.Add(CreateParameter("@BidCode", BidCode));
            dbParameter.Add(CreateParameter("@ID", ID));
            dbParameter.Add(CreateParameter("@WorkPoint", WorkPoint));


            return this.Repository().FindTableBySql(StrSql.ToString(), dbParameter.ToArray());
        }

        /// <summary>
        /// 导出招标过程数据
        /// </summary>
        /// <param name="BidCode">标单</param>
        /// <param name="BeginDate"></param>
        /// <param name="EndDate"></param>
        /// <param name="selShow"></param>
        /// <returns></returns>
        public DataTable ExportAll(string BidCode, string BeginDate, string EndDate, string selShow)
        {
            // SqlParameter list, because the export helper takes SqlParameter[]. CreateParameter
            // returns that type, so it serves both kinds of list.
            List<SqlParameter> dbParameter = new List<SqlParameter>();
            // Same header query and filters as GetGridCourse, but the arguments come in directly
            // instead of as JSON. The column aliases become the export headers. Blank arguments
            // add no filter, and there is no paging, so every matching tender is returned.
            string StrSqlExcel = @"SELECT 
                            a.BidCode AS 招标编号 ,
                            a.BidName AS 标案名称 ,
                            a.BidUser AS 招标负责人,
                            a.StarTime AS 投标开始时间 ,
                            a.EndTime AS 投标截止时间 ,
                            a.BidStatus AS 招标状态 ,
                            a.Remark AS 招标备注 ,
                            c.F_RealName AS 招标人,
                            a.OpenTime AS 开标日期 ,
                            d.F_RealName AS 决标人,
                            a.BidTime AS 决标时间 ,
                            a.WorkPoint AS 站点
                            FROM LANTAVIABidDoc a
                            LEFT JOIN Sys_SRM_User b ON a.BidUser=b.F_Account and a.WorkPoint=b.F_Location
                            LEFT JOIN Sys_SRM_User c ON a.Tenders=c.F_Account and a.WorkPoint=c.F_Location
                            LEFT JOIN Sys_SRM_User d ON a.Bidder=d.F_Account and a.WorkPoint=d.F_Location 
                            where 1=1 AND a.BidCode <>''";
            if (!string.IsNullOrWhiteSpace(BidCode))
            {
                StrSqlExcel += " and a.BidCode like '%' + @BidCode + '%' ";
                dbParameter.Add(CreateParameter("@BidCode", BidCode));
            }
            if (!string.IsNullOrWhiteSpace(BeginDate))
            {
                StrSqlExcel += " and a.StarTime >= @BeginDate ";
                dbParameter.Add(CreateParameter("@BeginDate", BeginDate));
            }
            if (!string.IsNullOrWhiteSpace(EndDate))
            {
                StrSqlExcel += " and a.StarTime <= @EndDate ";
                dbParameter.Add(CreateParameter("@EndDate", EndDate));
            }
            if (!string.IsNullOrWhiteSpace(selShow))
            {
                string ts = selShow;
                // Same mapping as the grid: "1" '已关闭', "2" '已决标', "3" '招标中', "4" '已结束'. Any other
                // value is ignored.
                if (ts == "1")
                    StrSqlExcel += " and BidStatus='已关闭'";
                else if (ts == "2")
                    StrSqlExcel += "and BidStatus='已决标'";
                else if (ts == "3")
                    StrSqlExcel += "and BidStatus='招标中'";
                else if (ts == "4")
                    StrSqlExcel += "and BidStatus='已结束'";
            }
            // Same rules as the grid: plants limited unless the role is exactly "admin", plus the
            // vendor bid check for vendor roles.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                StrSqlExcel += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                StrSqlExcel += " and a.BidCode in (SELECT i.BidCode FROM LANTAVIABidInfo i inner join LANTAVIAVendor v on i.SupplierCode=v.VenCode and i.WorkPoint=v.WorkPoint where v.VenName =@UserName AND i.WorkPoint=a.WorkPoint)";
                dbParameter.Add(CreateParameter("@UserName", OperatorProvider.Provider.GetCurrent().UserName));
            }
            // Runs through the string extension GetDataTableBySql rather than the repository, so
            // the whole result comes back in one table.
            DataTable dt = StrSqlExcel.GetDataTableBySql(dbParameter.ToArray());
            return dt;

        }

        /// <summary>
        /// 创建查询参数
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="value">参数值</param>
        /// <returns></returns>
        private static SqlParameter CreateParameter(string name, string value)
        {
            // A null value is stored as an empty string, not DBNull. A comparison with a null
            // argument therefore looks for '' instead of matching nothing. The parameter type is
            // inferred from the string value.
            return new SqlParameter(name, (object)value ?? string.Empty);
        }

        #endregion
    }
}
