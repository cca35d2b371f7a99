/*
 * Lists released purchase and outsourcing order lines with how much of each is already covered by
 * lots, shows the lots of one line, and creates or deletes those lots. The grid methods build one
 * large SQL query of per-line sums, then append filters taken from a JSON query and from the
 * current operator's role and work points. The create methods read the order data, draw lot and
 * container numbers one at a time through Addins_GetSerialCode, queue every INSERT in a single SQL
 * text, and end it with an MTIME update of the order line. Values spliced into that text pass once
 * through SqlText, SqlTextValues or SqlTextList, which double single quotes. The remaining helpers
 * read configuration rows, check an ERP order status across a linked server, and post JSON to an
 * ERP endpoint.
 */
using AlviZo.Code;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Configuration;
using System.Net;
using System.IO;
using System.Data.Common;
using AlviZo.Data.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlviZo.Application.BELBENEX
{
    /// <summary>
    /// Application service for creating lots against purchase and outsourcing order lines.
    /// Repository() from the RepositoryFactory base runs the paged and plain-table queries; the
    /// other SQL goes through the static SqlHelper and DbHelper. The class declares no fields, so
    /// every call rebuilds its SQL from its arguments and from the current operator returned by
    /// OperatorProvider.
    /// </summary>
    public class ZENNEDEXCreateItemLotApp : RepositoryFactory<ICSPO_PoMain>
    {

        #region 获取视图列表
        /// <summary>
        /// 获取采购订单制单列表
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {
            // Returns one page of released purchase order lines (ReleaseState '1', Status other
            // than '3'). The SQL text is built in three stages: the fixed query, optional filters
            // from queryJson, then restrictions for the current operator. The finished text goes
            // to one of two paging calls, with jqgridparam passed by ref so that the callee can
            // update the pagination it was given.
            string FPARNETID = "";
            DataTable resourcesUrl = new DataTable();

            var queryParam = queryJson.ToJObject();

            List<DbParameter> parameters = new List<DbParameter>();

            // GetEATTRIBUTE supplies a column list for alias a. TrimEnd drops a trailing comma,
            // because the list is followed directly by ',a.MTIME' in the select, and a leftover
            // comma would leave an empty column slot.
            string EATTRIBUTE = SqlHelper.GetEATTRIBUTE("LANTAVIAPurchaseOrder", "a").TrimEnd(',');

            // Each order line is joined to per-line sums keyed by code, sequence and work point.
            // bb adds the Quantity of lots whose EATTRIBUTE1 is empty. cc adds DNType '3'
            // delivery-notice quantities, found through the lot named in the notice's EATTRIBUTE1.
            // dd stacks DNType '2' notice quantities and two purchase-receive sums with UNION ALL.
            // eee is ASN Quantity minus DNQuantity for lots on DNType '1' notices. DISTINCT
            // removes only rows that match in every column, and dd can still give several rows per
            // line when its branches return different sums.
            string sql = $@"SELECT distinct a.ID, a.POCode,a.Sequence,CONVERT(NVARCHAR(15),a.CreateDateTime,23) AS PODate,
                            a.ExtensionID,a.VenCode,ee.VenName,a.InvCode,cc.NGQTY AS RefuseLotQty,dd.returnqty AS BackLotQty,
                            b.InvName,b.InvStd,b.InvUnit,a.Quantity,ISNULL(bb.LotQty,0) AS LotQty ,b.InvDesc,b.ClassCode,isnull(InQuantity,0) as InQuantity,a.WorkPoint as WorkPointCode
                            ,CreatePerson,e.ProjectCode,a.SignBackStatus as SignBackStatus ,{EATTRIBUTE}
                            ,a.MTIME,isnull(b.EATTRIBUTE2,0) as MINQty
                            ,b.EffectiveDays,b.EffectiveEnable,ISNULL(eee.qc,0)AS qc
                            FROM dbo.LANTAVIAPurchaseOrder a
							LEFT JOIN dbo.LANTAVIAExtension e ON a.ExtensionID=e.ID AND a.WorkPoint=e.WorkPoint 
                            LEFT JOIN dbo.LANTAVIAInventory b ON a.InvCode=b.InvCode AND a.WorkPoint=b.WorkPoint
                            LEFT JOIN (
                            SELECT mm.TransCode,mm.TransSequence,sum(isnull(ee.Quantity,0)) LOTQTY  ,ee.WorkPoint
                            FROM LANTAVIAInventoryLot ee
                            left join LANTAVIAInventoryLotDetail mm on ee.LotNo=mm.LotNo
                            WHERE ISNULL(ee.EATTRIBUTE1,'')=''
                             group by mm.TransCode,mm.TransSequence,ee.WorkPoint  ) bb 
                            on a.POCode=bb.TransCode and a.Sequence=bb.TransSequence AND a.WorkPoint=bb.WorkPoint
                            left join (
                            select c.TransCode,c.TransSequence,SUM(ISNULL(a.Quantity,0)) NGQTY,a.WorkPoint
                            from LANTAVIADeliveryNotice a
                            left join LANTAVIAInventoryLot b on a.EATTRIBUTE1=b.LotNo
                            left join LANTAVIAInventoryLotDetail c on b.LotNo=c.LotNo
                            group by c.TransCode,c.TransSequence,a.WorkPoint,DNType having  a.DNType='3') cc 
                            on a.POCode=cc.TransCode and a.Sequence=cc.TransSequence AND a.WorkPoint=cc.WorkPoint
                            left join (
                            select b.POCode,b.Sequence,sum(isnull(a.Quantity,0)) returnqty ,a.WorkPoint
                            FROM LANTAVIADeliveryNotice a
                            left join LANTAVIAPurchaseOrder b on a.PODetailID=b.PODetailID 
                            group by b.POCode,b.Sequence,a.DNType,a.WorkPoint having  a.DNType='2' 

                            UNION ALL
                            SELECT b.POCode,b.Sequence,sum(isnull(a.RCVQuantity,0)) returnqty ,a.WorkPoint
                            FROM  LANTAVIAPurchaseReceive a
                            left join LANTAVIADeliveryNotice aa on aa.DNCode=a.SourceCode and aa.Sequence=a.SourceSequence and a.WorkPoint=aa.WorkPoint
                            left join LANTAVIAPurchaseOrder b on aa.PODetailID=b.PODetailID  and b.WorkPoint=aa.WorkPoint
                            group by a.RCVCode,b.POCode,b.Sequence,a.WorkPoint 
                            UNION ALL
                            SELECT b.POCode,b.Sequence,sum(isnull(a.RCVQuantity,0)) returnqty ,a.WorkPoint
                            FROM  LANTAVIAPurchaseReceive a
                            left join LANTAVIAPurchaseOrder b on a.SourceCode=b.POCode  and a.SourceSequence=b.Sequence AND a.WorkPoint=b.WorkPoint
                            group by a.RCVCode,b.POCode,b.Sequence,a.WorkPoint )  dd
                            on a.POCode=dd.POCode and a.Sequence=dd.Sequence AND a.WorkPoint=dd.WorkPoint
                            left join LANTAVIAVendor ee on a.VenCode=ee.VenCode and a.WorkPoint=ee.WorkPoint
                            LEFT JOIN (SELECT sum(c.Quantity)-sum(c.DNQuantity)AS qc,b.TransCode,b.TransSequence
                            FROM dbo.LANTAVIAInventoryLot a
							LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.LotNo=b.LotNo AND a.WorkPoint=b.WorkPoint
							LEFT JOIN dbo.ICSASNDetail c ON b.LotNo=c.LotNo AND b.WorkPoint=c.WorkPoint
							LEFT JOIN dbo.LANTAVIADeliveryNotice d ON c.ASNCode=d.ASNCode  
                            WHERE ISNULL(d.ASNCode,'')<>'' AND d.Dntype='1'
							GROUP BY b.TransCode,b.TransSequence
							) eee ON a.poCode=eee.TransCode AND a.Sequence=eee.TransSequence 
                           WHERE 1=1 AND a.ReleaseState = '1' and a.Status<>'3'";
            // Filters apply only when queryJson has text. Every key read below must exist in that
            // JSON: the JObject indexer returns null for a missing key, and calling ToString on
            // null throws.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["ORDERNO"].ToString()))
                {
                    sql = sql + " and a.ExtensionID like @ORDERNO ";
                    // The % wildcards go into the parameter value rather than the SQL, so the text
                    // filters match anywhere in the column. For example, 'A1' also matches 'XA12'.
                    parameters.Add(new SqlParameter("@ORDERNO", "%" + queryParam["ORDERNO"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["POCode"].ToString()))
                {
                    sql = sql + " and a.POCode like @POCode ";
                    parameters.Add(new SqlParameter("@POCode", "%" + queryParam["POCode"].ToString() + "%"));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["BeginDate"].ToString()))
                {
                    // The creation time is cut to a yyyy-mm-dd string (style 23) before the
                    // comparison, so BeginDate and EndDate must use that same form. Both ends are
                    // inclusive: an EndDate equal to the creation day still matches, because the
                    // time of day has been removed.
                    sql = sql + " and CONVERT(NVARCHAR(15),a.CreateDateTime,23) >=@BeginDate ";
                    parameters.Add(new SqlParameter("@BeginDate", queryParam["BeginDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["EndDate"].ToString()))
                {
                    sql = sql + " and CONVERT(NVARCHAR(15),a.CreateDateTime,23) <=@EndDate";
                    parameters.Add(new SqlParameter("@EndDate", queryParam["EndDate"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["BeginMTIME"].ToString()))
                {
                    // MTIME, the line's last modification time, gets the same string-date
                    // treatment as the creation date above. Both bounds are inclusive at day
                    // level.
                    sql = sql + " and CONVERT(NVARCHAR(15),a.MTIME,23) >=@BeginMTIME ";
                    parameters.Add(new SqlParameter("@BeginMTIME", queryParam["BeginMTIME"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["EndMTIME"].ToString()))
                {
                    sql = sql + " and CONVERT(NVARCHAR(15),a.MTIME,23) <=@EndMTIME";
                    parameters.Add(new SqlParameter("@EndMTIME", queryParam["EndMTIME"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    sql = sql + " and a.VenCode like @VenCode ";
                    parameters.Add(new SqlParameter("@VenCode", "%" + queryParam["VenCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    // VenName is filtered on the vendor table joined as ee, so lines whose vendor
                    // has no LANTAVIAVendor row at that work point drop out when this filter is
                    // set.
                    sql = sql + " and ee.VenName like @VenName";
                    parameters.Add(new SqlParameter("@VenName", "%" + queryParam["VenName"].ToString() + "%"));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    sql = sql + " and a.InvCode like @InvCode";
                    parameters.Add(new SqlParameter("@InvCode", "%" + queryParam["InvCode"].ToString() + "%"));

                }

                // EATTRIBUTE12 is matched with a contains-style LIKE on the order line itself.
                // Only the purchase grids offer this filter.
                if (!string.IsNullOrWhiteSpace(queryParam["EATTRIBUTE12"].ToString()))
                {
                    sql = sql + " and a.EATTRIBUTE12 like @EATTRIBUTE12";
                    parameters.Add(new SqlParameter("@EATTRIBUTE12", "%" + queryParam["EATTRIBUTE12"].ToString() + "%"));

                }

                // POStatus '0' adds nothing. '1' keeps lines whose Quantity equals lots created
                // minus cc minus dd. Any other non-empty value keeps lines where Quantity is still
                // larger. Example: Quantity 100, LOTQTY 80, NGQTY 5 and returnqty 5 give 70, so
                // the line passes the default branch and not '1'. eee's qc plays no part in this
                // test.
                if (!string.IsNullOrWhiteSpace(queryParam["POStatus"].ToString()))
                {
                    switch (queryParam["POStatus"].ToString())
                    {
                        case "0":

                            break;
                        case "1":
                            sql += " and a.Quantity=ISNULL(bb.LOTQTY,0)-isnull(cc.NGQTY,0)-isnull(dd.returnqty,0)";
                            break;
                        default:
                            sql += " and a.Quantity>ISNULL(bb.LOTQTY,0)-isnull(cc.NGQTY,0)-isnull(dd.returnqty,0)";
                            break;
                    }
                }
            }

            // Operators whose RoleEnCode is not exactly 'admin' see only their own work points.
            // Location is spliced in after its trailing comma is dropped, so it must already be a
            // SQL list, such as quoted codes separated by commas. An empty Location leaves 'in
            // ()', which SQL Server rejects.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                sql += $" and a.WorkPoint in ({OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',')})";

            }
            // Any role whose code contains 'Vendor' is further limited to the operator's own
            // VenCode, which is placed directly into the text.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                sql += $" and a.VenCode='{OperatorProvider.Provider.GetCurrent().VenCode}'";
            }
            // Organize_F_ParentId returns a value for the user. When it is non-blank and not '0',
            // and the role is not exactly 'Vendor', the query goes through
            // FindTablePageBySql_OtherTemp, which receives the SQL twice plus that value. The role
            // test here is equality, while the filter above uses Contains, so a role such as
            // 'VendorA' gets the vendor filter and can still take this branch.
            FPARNETID = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            if (!string.IsNullOrWhiteSpace(FPARNETID) && FPARNETID != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
                return SqlHelper.FindTablePageBySql_OtherTemp(sql.ToString(), sql, FPARNETID, parameters.ToArray(), ref jqgridparam);
            }
            else
            {
                // Otherwise the repository from the base class runs the query with the collected
                // parameters and the same pagination object.
                return Repository().FindTablePageBySql(sql.ToString(), parameters.ToArray(), ref jqgridparam);
            }




        }


        public DataTable GetGridJsonByBB(string queryJson, ref Pagination jqgridparam)
        {
            // Variant of GetGridJson that keeps its filters, role restrictions and paging path but
            // changes the columns. It has no DISTINCT and no eee, and it adds SHQTY and InQty.
            // Each of the four grid methods carries its own copy of the filter blocks, so a change
            // to one copy does not reach the others.
            string FPARNETID = "";
            DataTable resourcesUrl = new DataTable();

            var queryParam = queryJson.ToJObject();

            List<DbParameter> parameters = new List<DbParameter>();

            string EATTRIBUTE = SqlHelper.GetEATTRIBUTE("LANTAVIAPurchaseOrder", "a").TrimEnd(',');

            // mm sums ASN detail Quantity for the lots tied to the line. It uses an inner join
            // inside the subquery and is matched on code and sequence only, so quantities from
            // every work point are added together. c sums lot Quantity where a
            // LANTAVIAWareHouseLotInfo row exists for the same lot and work point, giving InQty. A
            // lot without such a row adds 0 to InQty but still counts in CreatedQty.
            string sql = $@"SELECT a.ID, a.POCode,a.Sequence,CONVERT(NVARCHAR(15),a.CreateDateTime,23) AS PODate,mm.SHQTY,
                            a.ExtensionID,a.VenCode,ee.VenName,a.InvCode,cc.NGQTY AS RefuseLotQty,dd.returnqty AS BackLotQty,
                            b.InvName,b.InvStd,b.InvUnit,a.Quantity,ISNULL(bb.LotQty,0) AS LotQty ,b.InvDesc,b.ClassCode,isnull(InQuantity,0) as InQuantity,a.WorkPoint as WorkPointCode
                            ,CreatePerson,e.ProjectCode,a.SignBackStatus as SignBackStatus ,{EATTRIBUTE}
                            ,a.MTIME,isnull(b.EATTRIBUTE2,0) as MINQty
                            ,b.EffectiveDays,b.EffectiveEnable,c.InQty
                            FROM dbo.LANTAVIAPurchaseOrder a
							LEFT JOIN dbo.LANTAVIAExtension e ON a.ExtensionID=e.ID AND a.WorkPoint=e.WorkPoint 
                            LEFT JOIN dbo.LANTAVIAInventory b ON a.InvCode=b.InvCode AND a.WorkPoint=b.WorkPoint
                            left join (
							select a.TransCode,a.TransSequence,sum(b.Quantity) as SHQTY from dbo.LANTAVIAInventoryLotDetail a 
							inner join dbo.ICSASNDetail b on a.LotNo=b.LotNo and a.WorkPoint=b.WorkPoint 
							group by a.TransCode,a.TransSequence) mm on a.POCode=mm.TransCode and a.Sequence=mm.TransSequence
                            LEFT JOIN (
                            SELECT mm.TransCode,mm.TransSequence,sum(isnull(ee.Quantity,0)) LOTQTY  ,ee.WorkPoint
                            FROM LANTAVIAInventoryLot ee
                            left join LANTAVIAInventoryLotDetail mm on ee.LotNo=mm.LotNo
                            WHERE ISNULL(ee.EATTRIBUTE1,'')=''
                             group by mm.TransCode,mm.TransSequence,ee.WorkPoint  ) bb 
                            on a.POCode=bb.TransCode and a.Sequence=bb.TransSequence AND a.WorkPoint=bb.WorkPoint
                            left join (
                            select c.TransCode,c.TransSequence,SUM(ISNULL(a.Quantity,0)) NGQTY,a.WorkPoint
                            from LANTAVIADeliveryNotice a
                            left join LANTAVIAInventoryLot b on a.EATTRIBUTE1=b.LotNo
                            left join LANTAVIAInventoryLotDetail c on b.LotNo=c.LotNo
                            group by c.TransCode,c.TransSequence,a.WorkPoint,DNType having  a.DNType='3') cc 
                            on a.POCode=cc.TransCode and a.Sequence=cc.TransSequence AND a.WorkPoint=cc.WorkPoint
                            left join (
                            select b.POCode,b.Sequence,sum(isnull(a.Quantity,0)) returnqty ,a.WorkPoint
                            FROM LANTAVIADeliveryNotice a
                            left join LANTAVIAPurchaseOrder b on a.PODetailID=b.PODetailID 
                            group by b.POCode,b.Sequence,a.DNType,a.WorkPoint having  a.DNType='2' 

                            UNION ALL
                            SELECT b.POCode,b.Sequence,sum(isnull(a.RCVQuantity,0)) returnqty ,a.WorkPoint
                            FROM  LANTAVIAPurchaseReceive a
                            left join LANTAVIADeliveryNotice aa on aa.DNCode=a.SourceCode and aa.Sequence=a.SourceSequence and a.WorkPoint=aa.WorkPoint
                            left join LANTAVIAPurchaseOrder b on aa.PODetailID=b.PODetailID  and b.WorkPoint=aa.WorkPoint
                            group by a.RCVCode,b.POCode,b.Sequence,a.WorkPoint 
                            UNION ALL
                            SELECT b.POCode,b.Sequence,sum(isnull(a.RCVQuantity,0)) returnqty ,a.WorkPoint
                            FROM  LANTAVIAPurchaseReceive a
                            left join LANTAVIAPurchaseOrder b on a.SourceCode=b.POCode  and a.SourceSequence=b.Sequence AND a.WorkPoint=b.WorkPoint
                            group by a.RCVCode,b.POCode,b.Sequence,a.WorkPoint )  dd
                            on a.POCode=dd.POCode and a.Sequence=dd.Sequence AND a.WorkPoint=dd.WorkPoint
                            left join LANTAVIAVendor ee on a.VenCode=ee.VenCode and a.WorkPoint=ee.WorkPoint
                              LEFT JOIN (
                                SELECT SUM(x.Quantity) CreatedQty,z.TransCode,z.TransSequence,x.WorkPoint,
                                SUM(CASE WHEN y.LotNO IS NOT NULL THEN x.Quantity ELSE 0 END) AS InQty
                                FROM dbo.LANTAVIAInventoryLot x
                                LEFT JOIN dbo.LANTAVIAWareHouseLotInfo y ON x.LotNO=y.LotNO AND x.WorkPoint=y.WorkPoint
                                left join LANTAVIAInventoryLotDetail z on x.LotNo=z.LotNo
                                WHERE ISNULL(x.EATTRIBUTE1,'')=''
                                GROUP BY z.TransCode,z.TransSequence,x.WorkPoint
                                ) c ON a.POCode=c.TransCode AND a.Sequence=c.TransSequence AND a.WorkPoint=c.WorkPoint
                           WHERE 1=1 AND a.ReleaseState = '1' and a.Status<>'3'";
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["ORDERNO"].ToString()))
                {
                    sql = sql + " and a.ExtensionID like @ORDERNO ";
                    parameters.Add(new SqlParameter("@ORDERNO", "%" + queryParam["ORDERNO"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["POCode"].ToString()))
                {
                    sql = sql + " and a.POCode like @POCode ";
                    parameters.Add(new SqlParameter("@POCode", "%" + queryParam["POCode"].ToString() + "%"));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["BeginDate"].ToString()))
                {
                    sql = sql + " and CONVERT(NVARCHAR(15),a.CreateDateTime,23) >=@BeginDate ";
                    parameters.Add(new SqlParameter("@BeginDate", queryParam["BeginDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["EndDate"].ToString()))
                {
                    sql = sql + " and CONVERT(NVARCHAR(15),a.CreateDateTime,23) <=@EndDate";
                    parameters.Add(new SqlParameter("@EndDate", queryParam["EndDate"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["BeginMTIME"].ToString()))
                {
                    sql = sql + " and CONVERT(NVARCHAR(15),a.MTIME,23) >=@BeginMTIME ";
                    parameters.Add(new SqlParameter("@BeginMTIME", queryParam["BeginMTIME"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["EndMTIME"].ToString()))
                {
                    sql = sql + " and CONVERT(NVARCHAR(15),a.MTIME,23) <=@EndMTIME";
                    parameters.Add(new SqlParameter("@EndMTIME", queryParam["EndMTIME"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    sql = sql + " and a.VenCode like @VenCode ";
                    parameters.Add(new SqlParameter("@VenCode", "%" + queryParam["VenCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    sql = sql + " and ee.VenName like @VenName";
                    parameters.Add(new SqlParameter("@VenName", "%" + queryParam["VenName"].ToString() + "%"));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    sql = sql + " and a.InvCode like @InvCode";
                    parameters.Add(new SqlParameter("@InvCode", "%" + queryParam["InvCode"].ToString() + "%"));

                }

                if (!string.IsNullOrWhiteSpace(queryParam["EATTRIBUTE12"].ToString()))
                {
                    sql = sql + " and a.EATTRIBUTE12 like @EATTRIBUTE12";
                    parameters.Add(new SqlParameter("@EATTRIBUTE12", "%" + queryParam["EATTRIBUTE12"].ToString() + "%"));

                }

                // POStatus uses the same three cases as GetGridJson. SHQTY and InQty take no part
                // in them, so a line can show stored quantity and still count as open.
                if (!string.IsNullOrWhiteSpace(queryParam["POStatus"].ToString()))
                {
                    switch (queryParam["POStatus"].ToString())
                    {
                        case "0":

                            break;
                        case "1":
                            sql += " and a.Quantity=ISNULL(bb.LOTQTY,0)-isnull(cc.NGQTY,0)-isnull(dd.returnqty,0)";
                            break;
                        default:
                            sql += " and a.Quantity>ISNULL(bb.LOTQTY,0)-isnull(cc.NGQTY,0)-isnull(dd.returnqty,0)";
                            break;
                    }
                }
            }

            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                sql += $" and a.WorkPoint in ({OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',')})";

            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                sql += $" and a.VenCode='{OperatorProvider.Provider.GetCurrent().VenCode}'";
            }
            FPARNETID = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            // The organization branch and the repository fallback behave exactly as in
            // GetGridJson. The exact-'Vendor' test here is separate from the Contains test used
            // for the vendor filter.
            if (!string.IsNullOrWhiteSpace(FPARNETID) && FPARNETID != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
                return SqlHelper.FindTablePageBySql_OtherTemp(sql.ToString(), sql, FPARNETID, parameters.ToArray(), ref jqgridparam);
            }
            else
            {
                return Repository().FindTablePageBySql(sql.ToString(), parameters.ToArray(), ref jqgridparam);
            }




        }


        public DataTable GetGridJsonWeiWai(string queryJson, ref Pagination jqgridparam)
        {
            // Outsourcing counterpart of GetGridJson. Rows come from LANTAVIAOutsourcingOrder
            // keyed by OOCode, and the filter key named POCode is matched against OOCode. Paging,
            // role restrictions and the organization branch work as in the purchase version.
            string FPARNETID = "";
            DataTable resourcesUrl = new DataTable();

            var queryParam = queryJson.ToJObject();

            List<DbParameter> parameters = new List<DbParameter>();

            string EATTRIBUTE = SqlHelper.GetEATTRIBUTE("LANTAVIAPurchaseOrder", "a").TrimEnd(',');

            // Here cc and the first branch of dd read ICSODeliveryNotice with ODNType '3' and '2'.
            // The two receive branches still read LANTAVIAPurchaseReceive; the first of them links
            // through LANTAVIADeliveryNotice and matches its PODetailID to OODetailID. eee
            // subtracts ODNQuantity from ICSOASNDetail Quantity for ODNType '1' notices.
            // OODetailID is returned in addition to the purchase columns.
            string sql = $@"	   SELECT a.ID, a.OOCode,a.Sequence,CONVERT(NVARCHAR(15),a.CreateDateTime,23) AS PODate,a.OODetailID,
                            a.ExtensionID,a.VenCode,ee.VenName,a.InvCode,cc.NGQTY AS RefuseLotQty,dd.returnqty AS BackLotQty,
                            b.InvName,b.InvStd,b.InvUnit,a.Quantity,ISNULL(bb.LotQty,0) AS LotQty ,b.InvDesc,b.ClassCode,isnull(InQuantity,0) as InQuantity,a.WorkPoint as WorkPointCode,e.ProjectCode,{EATTRIBUTE}
                            ,a.MTIME,isnull(b.EATTRIBUTE2,0) as MINQty
                             ,b.EffectiveDays,b.EffectiveEnable,ISNULL(eee.qc,0)AS qc
                            FROM dbo.LANTAVIAOutsourcingOrder a 
							LEFT JOIN dbo.LANTAVIAExtension e ON a.ExtensionID=e.ID AND a.WorkPoint=e.WorkPoint 
                            LEFT JOIN dbo.LANTAVIAInventory b ON a.InvCode=b.InvCode AND a.WorkPoint=b.WorkPoint
                            LEFT JOIN (
                            SELECT mm.TransCode,mm.TransSequence,sum(isnull(ee.Quantity,0)) LOTQTY  ,ee.WorkPoint
                            FROM LANTAVIAInventoryLot ee
                            left join LANTAVIAInventoryLotDetail mm on ee.LotNo=mm.LotNo
                            WHERE ISNULL(ee.EATTRIBUTE1,'')=''
                             group by mm.TransCode,mm.TransSequence,ee.WorkPoint  ) bb 
                            on a.OOCode=bb.TransCode and a.Sequence=bb.TransSequence AND a.WorkPoint=bb.WorkPoint
                            left join (
                            select c.TransCode,c.TransSequence,SUM(ISNULL(a.Quantity,0)) NGQTY,a.WorkPoint
                            from ICSODeliveryNotice a
                                    left join LANTAVIAInventoryLot b on a.EATTRIBUTE1=b.LotNo
                                    left join LANTAVIAInventoryLotDetail c on b.LotNo=c.LotNo
                                     group by c.TransCode,c.TransSequence,a.WorkPoint,ODNType having  a.ODNType='3') cc
                            on a.OOCode=cc.TransCode and a.Sequence=cc.TransSequence AND a.WorkPoint=cc.WorkPoint
                            left join (select b.OOCode,b.Sequence,sum(isnull(a.Quantity,0)) returnqty ,a.WorkPoint
                            FROM ICSODeliveryNotice a
                            left join LANTAVIAOutsourcingOrder b on a.OODetailID=b.OODetailID 
                            group by b.OOCode,b.Sequence,a.ODNType,a.WorkPoint having  a.ODNType='2'
                            UNION ALL
                            SELECT b.OOCode,b.Sequence,sum(isnull(a.RCVQuantity,0)) returnqty ,a.WorkPoint
                            FROM  LANTAVIAPurchaseReceive a
                            left join LANTAVIADeliveryNotice aa on aa.DNCode=a.SourceCode and aa.Sequence=a.SourceSequence and a.WorkPoint=aa.WorkPoint
                            left join LANTAVIAOutsourcingOrder b on aa.PODetailID=b.OODetailID  and b.WorkPoint=aa.WorkPoint
                            group by a.RCVCode,b.OOCode,b.Sequence,a.WorkPoint 
                            UNION ALL
                            SELECT b.OOCode,b.Sequence,sum(isnull(a.RCVQuantity,0)) returnqty ,a.WorkPoint
                            FROM  LANTAVIAPurchaseReceive a
                            left join LANTAVIAOutsourcingOrder b on a.SourceCode=b.OOCode  and a.SourceSequence=b.Sequence AND a.WorkPoint=b.WorkPoint
                            group by a.RCVCode,b.OOCode,b.Sequence,a.WorkPoint ) dd
                            on a.OOCode=dd.OOCode and a.Sequence=dd.Sequence AND a.WorkPoint=dd.WorkPoint
                            left join LANTAVIAVendor ee on a.VenCode=ee.VenCode and a.WorkPoint=ee.WorkPoint
			                LEFT JOIN (SELECT sum(c.Quantity)-sum(c.ODNQuantity)AS qc,b.TransCode,b.TransSequence
                            FROM dbo.LANTAVIAInventoryLot a
							LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.LotNo=b.LotNo AND a.WorkPoint=b.WorkPoint
							LEFT JOIN dbo.ICSOASNDetail c ON b.LotNo=c.LotNo AND b.WorkPoint=c.WorkPoint
							LEFT JOIN dbo.ICSODeliveryNotice d ON c.OASNCode=d.OASNCode  
                            WHERE ISNULL(d.OASNCode,'')<>'' AND d.ODNType='1'
							GROUP BY b.TransCode,b.TransSequence
							) eee ON a.OOCode=eee.TransCode AND a.Sequence=eee.TransSequence 
                           WHERE 1=1 AND a.ReleaseState = '1' and a.Status<>'3'";
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["ORDERNO"].ToString()))
                {
                    sql = sql + " and a.ExtensionID like @ORDERNO ";
                    parameters.Add(new SqlParameter("@ORDERNO", "%" + queryParam["ORDERNO"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["POCode"].ToString()))
                {
                    sql = sql + " and a.OOCode like @POCode ";
                    parameters.Add(new SqlParameter("@POCode", "%" + queryParam["POCode"].ToString() + "%"));
                }

                // The date range here compares ReleaseDate directly, without the CONVERT used in
                // the purchase grid, so how the string parameter is compared depends on that
                // column's SQL type. There is no EATTRIBUTE12 filter in the outsourcing grids.
                if (!string.IsNullOrWhiteSpace(queryParam["BeginDate"].ToString()))
                {
                    sql = sql + " and a.ReleaseDate >=@BeginDate ";
                    parameters.Add(new SqlParameter("@BeginDate", queryParam["BeginDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["EndDate"].ToString()))
                {
                    sql = sql + " and a.ReleaseDate <=@EndDate";
                    parameters.Add(new SqlParameter("@EndDate", queryParam["EndDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["BeginMTIME"].ToString()))
                {
                    sql = sql + " and CONVERT(NVARCHAR(15),a.MTIME,23) >=@BeginMTIME ";
                    parameters.Add(new SqlParameter("@BeginMTIME", queryParam["BeginMTIME"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["EndMTIME"].ToString()))
                {
                    sql = sql + " and CONVERT(NVARCHAR(15),a.MTIME,23) <=@EndMTIME";
                    parameters.Add(new SqlParameter("@EndMTIME", queryParam["EndMTIME"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    sql = sql + " and a.VenCode like @VenCode ";
                    parameters.Add(new SqlParameter("@VenCode", "%" + queryParam["VenCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    sql = sql + " and ee.VenName like @VenName";
                    parameters.Add(new SqlParameter("@VenName", "%" + queryParam["VenName"].ToString() + "%"));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    sql = sql + " and a.InvCode like @InvCode";
                    parameters.Add(new SqlParameter("@InvCode", "%" + queryParam["InvCode"].ToString() + "%"));

                }
                // Same three POStatus cases as the purchase grid, computed with the outsourcing
                // versions of bb, cc and dd.
                if (!string.IsNullOrWhiteSpace(queryParam["POStatus"].ToString()))
                {
                    switch (queryParam["POStatus"].ToString())
                    {
                        case "0":

                            break;
                        case "1":
                            sql += " and a.Quantity=ISNULL(bb.LOTQTY,0)-isnull(cc.NGQTY,0)-isnull(dd.returnqty,0)";
                            break;
                        default:
                            sql += " and a.Quantity>ISNULL(bb.LOTQTY,0)-isnull(cc.NGQTY,0)-isnull(dd.returnqty,0)";
                            break;
                    }
                }
            }

            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                sql += $" and a.WorkPoint in ({OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',')})";

            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                sql += $" and a.VenCode='{OperatorProvider.Provider.GetCurrent().VenCode}'";
            }
            FPARNETID = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            if (!string.IsNullOrWhiteSpace(FPARNETID) && FPARNETID != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
                return SqlHelper.FindTablePageBySql_OtherTemp(sql.ToString(), sql, FPARNETID, parameters.ToArray(), ref jqgridparam);
            }
            else
            {
                return Repository().FindTablePageBySql(sql.ToString(), parameters.ToArray(), ref jqgridparam);
            }




        }

        public DataTable GetGridJsonWeiWaiByBB(string queryJson, ref Pagination jqgridparam)
        {
            // Outsourcing version of GetGridJsonByBB. SHQTY here sums ICSOASNDetail Quantity,
            // InQty comes from the same warehouse-lot subquery keyed by OOCode, and the filters
            // match GetGridJsonWeiWai, including ReleaseDate for the date range.
            string FPARNETID = "";
            DataTable resourcesUrl = new DataTable();

            var queryParam = queryJson.ToJObject();

            List<DbParameter> parameters = new List<DbParameter>();

            string EATTRIBUTE = SqlHelper.GetEATTRIBUTE("LANTAVIAPurchaseOrder", "a").TrimEnd(',');

            string sql = $@"	   SELECT a.ID, a.OOCode,a.Sequence,CONVERT(NVARCHAR(15),a.CreateDateTime,23) AS PODate,a.OODetailID,mm.SHQTY,
                            a.ExtensionID,a.VenCode,ee.VenName,a.InvCode,cc.NGQTY AS RefuseLotQty,dd.returnqty AS BackLotQty,
                            b.InvName,b.InvStd,b.InvUnit,a.Quantity,ISNULL(bb.LotQty,0) AS LotQty ,b.InvDesc,b.ClassCode,isnull(InQuantity,0) as InQuantity,a.WorkPoint as WorkPointCode,e.ProjectCode,{EATTRIBUTE}
                            ,a.MTIME,isnull(b.EATTRIBUTE2,0) as MINQty
                             ,b.EffectiveDays,b.EffectiveEnable,c.InQty
                            FROM dbo.LANTAVIAOutsourcingOrder a 
							LEFT JOIN dbo.LANTAVIAExtension e ON a.ExtensionID=e.ID AND a.WorkPoint=e.WorkPoint 
                            LEFT JOIN dbo.LANTAVIAInventory b ON a.InvCode=b.InvCode AND a.WorkPoint=b.WorkPoint
                          left join (
							select a.TransCode,a.TransSequence,sum(b.Quantity) as SHQTY from dbo.LANTAVIAInventoryLotDetail a 
							inner join dbo.ICSOASNDetail b on a.LotNo=b.LotNo and a.WorkPoint=b.WorkPoint 
							group by a.TransCode,a.TransSequence) mm on a.OOCode=mm.TransCode and a.Sequence=mm.TransSequence
                            LEFT JOIN (
                            SELECT mm.TransCode,mm.TransSequence,sum(isnull(ee.Quantity,0)) LOTQTY  ,ee.WorkPoint
                            FROM LANTAVIAInventoryLot ee
                            left join LANTAVIAInventoryLotDetail mm on ee.LotNo=mm.LotNo
                            WHERE ISNULL(ee.EATTRIBUTE1,'')=''
                             group by mm.TransCode,mm.TransSequence,ee.WorkPoint  ) bb 
                            on a.OOCode=bb.TransCode and a.Sequence=bb.TransSequence AND a.WorkPoint=bb.WorkPoint
                            left join (
                            select c.TransCode,c.TransSequence,SUM(ISNULL(a.Quantity,0)) NGQTY,a.WorkPoint
                            from ICSODeliveryNotice a
                                    left join LANTAVIAInventoryLot b on a.EATTRIBUTE1=b.LotNo
                                    left join LANTAVIAInventoryLotDetail c on b.LotNo=c.LotNo
                                     group by c.TransCode,c.TransSequence,a.WorkPoint,ODNType having  a.ODNType='3') cc
                            on a.OOCode=cc.TransCode and a.Sequence=cc.TransSequence AND a.WorkPoint=cc.WorkPoint
                            left join (select b.OOCode,b.Sequence,sum(isnull(a.Quantity,0)) returnqty ,a.WorkPoint
                            FROM ICSODeliveryNotice a
                            left join LANTAVIAOutsourcingOrder b on a.OODetailID=b.OODetailID 
                            group by b.OOCode,b.Sequence,a.ODNType,a.WorkPoint having  a.ODNType='2'
                            UNION ALL
                            SELECT b.OOCode,b.Sequence,sum(isnull(a.RCVQuantity,0)) returnqty ,a.WorkPoint
                            FROM  LANTAVIAPurchaseReceive a
                            left join LANTAVIADeliveryNotice aa on aa.DNCode=a.SourceCode and aa.Sequence=a.SourceSequence and a.WorkPoint=aa.WorkPoint
                            left join LANTAVIAOutsourcingOrder b on aa.PODetailID=b.OODetailID  and b.WorkPoint=aa.WorkPoint
                            group by a.RCVCode,b.OOCode,b.Sequence,a.WorkPoint 
                            UNION ALL
                            SELECT b.OOCode,b.Sequence,sum(isnull(a.RCVQuantity,0)) returnqty ,a.WorkPoint
                            FROM  LANTAVIAPurchaseReceive a
                            left join LANTAVIAOutsourcingOrder b on a.SourceCode=b.OOCode  and a.SourceSequence=b.Sequence AND a.WorkPoint=b.WorkPoint
                            group by a.RCVCode,b.OOCode,b.Sequence,a.WorkPoint ) dd
                            on a.OOCode=dd.OOCode and a.Sequence=dd.Sequence AND a.WorkPoint=dd.WorkPoint
                            left join LANTAVIAVendor ee on a.VenCode=ee.VenCode and a.WorkPoint=ee.WorkPoint
                                LEFT JOIN (
                                SELECT SUM(x.Quantity) CreatedQty,z.TransCode,z.TransSequence,x.WorkPoint,
                                SUM(CASE WHEN y.LotNO IS NOT NULL THEN x.Quantity ELSE 0 END) AS InQty
                                FROM dbo.LANTAVIAInventoryLot x
                                LEFT JOIN dbo.LANTAVIAWareHouseLotInfo y ON x.LotNO=y.LotNO AND x.WorkPoint=y.WorkPoint
                                left join LANTAVIAInventoryLotDetail z on x.LotNo=z.LotNo
                                WHERE ISNULL(x.EATTRIBUTE1,'')=''
                                GROUP BY z.TransCode,z.TransSequence,x.WorkPoint
                                ) c ON a.OOCode=c.TransCode AND a.Sequence=c.TransSequence AND a.WorkPoint=c.WorkPoint
                           WHERE 1=1 AND a.ReleaseState = '1' and a.Status<>'3'";
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["ORDERNO"].ToString()))
                {
                    sql = sql + " and a.ExtensionID like @ORDERNO ";
                    parameters.Add(new SqlParameter("@ORDERNO", "%" + queryParam["ORDERNO"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["POCode"].ToString()))
                {
                    sql = sql + " and a.OOCode like @POCode ";
                    parameters.Add(new SqlParameter("@POCode", "%" + queryParam["POCode"].ToString() + "%"));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["BeginDate"].ToString()))
                {
                    sql = sql + " and a.ReleaseDate >=@BeginDate ";
                    parameters.Add(new SqlParameter("@BeginDate", queryParam["BeginDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["EndDate"].ToString()))
                {
                    sql = sql + " and a.ReleaseDate <=@EndDate";
                    parameters.Add(new SqlParameter("@EndDate", queryParam["EndDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["BeginMTIME"].ToString()))
                {
                    sql = sql + " and CONVERT(NVARCHAR(15),a.MTIME,23) >=@BeginMTIME ";
                    parameters.Add(new SqlParameter("@BeginMTIME", queryParam["BeginMTIME"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["EndMTIME"].ToString()))
                {
                    sql = sql + " and CONVERT(NVARCHAR(15),a.MTIME,23) <=@EndMTIME";
                    parameters.Add(new SqlParameter("@EndMTIME", queryParam["EndMTIME"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    sql = sql + " and a.VenCode like @VenCode ";
                    parameters.Add(new SqlParameter("@VenCode", "%" + queryParam["VenCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    sql = sql + " and ee.VenName like @VenName";
                    parameters.Add(new SqlParameter("@VenName", "%" + queryParam["VenName"].ToString() + "%"));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    sql = sql + " and a.InvCode like @InvCode";
                    parameters.Add(new SqlParameter("@InvCode", "%" + queryParam["InvCode"].ToString() + "%"));

                }
                if (!string.IsNullOrWhiteSpace(queryParam["POStatus"].ToString()))
                {
                    switch (queryParam["POStatus"].ToString())
                    {
                        case "0":

                            break;
                        case "1":
                            sql += " and a.Quantity=ISNULL(bb.LOTQTY,0)-isnull(cc.NGQTY,0)-isnull(dd.returnqty,0)";
                            break;
                        default:
                            sql += " and a.Quantity>ISNULL(bb.LOTQTY,0)-isnull(cc.NGQTY,0)-isnull(dd.returnqty,0)";
                            break;
                    }
                }
            }

            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                sql += $" and a.WorkPoint in ({OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',')})";

            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                sql += $" and a.VenCode='{OperatorProvider.Provider.GetCurrent().VenCode}'";
            }
            FPARNETID = SqlHelper.Organize_F_ParentId(OperatorProvider.Provider.GetCurrent().UserCode);
            if (!string.IsNullOrWhiteSpace(FPARNETID) && FPARNETID != "0" && OperatorProvider.Provider.GetCurrent().RoleEnCode != "Vendor")
            {
                return SqlHelper.FindTablePageBySql_OtherTemp(sql.ToString(), sql, FPARNETID, parameters.ToArray(), ref jqgridparam);
            }
            else
            {
                return Repository().FindTablePageBySql(sql.ToString(), parameters.ToArray(), ref jqgridparam);
            }




        }



        public DataTable GetSubGridJson(string POCode, string PORow, string WorkPoint, ref Pagination jqgridparam)
        {
            DataTable resourcesUrl = new DataTable();
            List<DbParameter> parameters = new List<DbParameter>();
            // Lists the lots of one purchase order line whose EATTRIBUTE1 is empty. b counts
            // BusinessCode '1' log rows per lot, work point and quantity, and ruku is that logged
            // quantity when a row exists, otherwise 0. Because b also groups by Quantity, a lot
            // logged with two different quantities appears twice. XH is the ContainerType01
            // container holding the lot, ZB is the ContainerType04 container that XH's ContainerID
            // points to, and ASNCode comes from ASN detail rows for the lot.
            string sql = $@"SELECT c.TransCode,c.TransSequence,a.ID,a.LotNO,a.Quantity,a.PrintTimes,a.ProductDate,
                            CASE WHEN b.LotNoCount>0 THEN b.Quantity ELSE 0 END AS ruku,a.LastPrintTime,a.WorkPoint
                            ,x.ContainerCode as XH, 
						    y.ContainerCode  as ZB,z.ASNCode
                            FROM dbo.LANTAVIAInventoryLot a 
                            LEFT JOIN (SELECT COUNT(LotNO) LotNoCount,LotNO,WorkPoint,
                            Quantity from dbo.LANTAVIAWareHouseLotInfolog 
                            where BusinessCode='1' 
                            group BY LotNO,WorkPoint,Quantity) b ON a.LotNO=b.LotNO AND a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAInventoryLotDetail c on a.LotNo=c.LotNo
                            LEFT JOIN dbo.LANTAVIAContainerLot d ON c.LotNo=d.LotNo AND a.WorkPoint=d.WorkPoint
							LEFT JOIN LANTAVIAContainer X ON d.ContainerID=X.ID AND c.WorkPoint=x.WorkPoint and X.ContainerType='ContainerType01'
						    left join LANTAVIAContainer y on X.ContainerID=y.ID and X.WorkPoint=y.WorkPoint and y.ContainerType='ContainerType04'
                            LEFT JOIN dbo.ICSASNDetail z ON c.LotNo=z.LotNo AND c.WorkPoint=z.WorkPoint
                          WHERE c.TransCode=@POCode and c.TransSequence=@PORow and a.WorkPoint in (@WorkPoint) and ISNULL(a.EATTRIBUTE1,'') =''";
            // @WorkPoint is a single parameter, so 'in (@WorkPoint)' matches one work point value,
            // and a comma list passed here is compared as one string. Null arguments become empty
            // strings.
            parameters.Add(new SqlParameter("@POCode", POCode ?? ""));
            parameters.Add(new SqlParameter("@PORow", PORow ?? ""));
            parameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));

            // Paged through the base repository like the default grid path, with no role or
            // work-point restriction added beyond the argument.
            return Repository().FindTablePageBySql(sql.ToString(), parameters.ToArray(), ref jqgridparam);
        }
        public DataTable GetSubGridJsonByWeiWai(string POCode, string PORow, string WorkPoint, ref Pagination jqgridparam)
        {
            DataTable resourcesUrl = new DataTable();
            List<DbParameter> parameters = new List<DbParameter>();
            // Same lot listing for outsourcing lines, with two differences: log rows are counted
            // for BusinessCode '9', and LANTAVIAContainerLot is matched on the lot's own LotNo.
            // The lot-detail join is a LEFT JOIN, but the WHERE conditions on c.TransCode and
            // c.TransSequence drop lots without a detail row, so it behaves like the inner join of
            // the purchase version.
            string sql = $@"SELECT c.TransCode,c.TransSequence,a.ID,a.LotNO,a.Quantity,a.PrintTimes,a.ProductDate,
                            CASE WHEN b.LotNoCount>0 THEN b.Quantity ELSE 0 END AS ruku,a.LastPrintTime,a.WorkPoint
                              ,x.ContainerCode as XH, 
						    y.ContainerCode  as ZB,z.ASNCode
                            FROM dbo.LANTAVIAInventoryLot a 
                            LEFT JOIN (SELECT COUNT(LotNO) LotNoCount,LotNO,WorkPoint,
                            Quantity from dbo.LANTAVIAWareHouseLotInfolog 
                            where BusinessCode='9' 
                            group BY LotNO,WorkPoint,Quantity) b ON a.LotNO=b.LotNO AND a.WorkPoint=b.WorkPoint
                            left join LANTAVIAInventoryLotDetail c on a.LotNo=c.LotNo
                            LEFT JOIN dbo.LANTAVIAContainerLot d ON a.LotNo=d.LotNo AND a.WorkPoint=d.WorkPoint
							LEFT JOIN LANTAVIAContainer X ON d.ContainerID=X.ID AND c.WorkPoint=x.WorkPoint and X.ContainerType='ContainerType01'
						    left join LANTAVIAContainer y on X.ContainerID=y.ID and X.WorkPoint=y.WorkPoint and y.ContainerType='ContainerType04'
                            LEFT JOIN dbo.ICSASNDetail z ON c.LotNo=z.LotNo AND c.WorkPoint=z.WorkPoint
                          WHERE c.TransCode=@POCode and c.TransSequence=@PORow and a.WorkPoint in (@WorkPoint) and ISNULL(a.EATTRIBUTE1,'') =''";
            parameters.Add(new SqlParameter("@POCode", POCode ?? ""));
            parameters.Add(new SqlParameter("@PORow", PORow ?? ""));
            parameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));

            return Repository().FindTablePageBySql(sql.ToString(), parameters.ToArray(), ref jqgridparam);
        }
        public DataTable GetSubGridJsonByCreate(string POCode, string PORow, string WorkPoint)
        {
            DataTable resourcesUrl = new DataTable();
            List<DbParameter> parameters = new List<DbParameter>();
            // Returns the purchase order line being labelled, with the quantities that
            // CreateItemLotNo checks against. thisCreateQty is Quantity minus the lots already
            // created, plus rejected (cc), returned (dd) and eee's qc. Example: Quantity 100, 60
            // created, 5 rejected, 3 returned and qc 2 give 100-60+5+3+2 = 50 still available. bb,
            // cc and dd are matched on code and sequence only, so sums from other work points with
            // the same code also count. RepairQty is always 0 because ee selects a constant.
            string sql = $@"	SELECT a.ID, a.POCode,a.Sequence, CONVERT(NVARCHAR(50),a.CreateDateTime,23) as PODate,a.ExtensionID,a.VenCode,mm.VenName,a.InvCode,
                                (a.Quantity-ISNULL(bb.LOTQTY,0)+isnull(cc.NGQTY,0)+isnull(dd.returnqty,0)+isnull(eee.qc,0)) as thisCreateQty,
                                b.InvName,b.InvStd,b.InvDesc,b.InvUnit,a.Quantity,isnull(c.InQty,0) as InQty,a.WorkPoint,ISNULL(bb.LOTQTY,0) AS CreatedQty,
                                isnull(cc.NGQTY,0) AS RefuseLotQty,isnull(dd.returnqty,0) AS BackLotQty,ISNULL(ee.repairqty,0)  AS RepairQty,
								isnull(b.EffectiveEnable,0) as EffectiveEnable, CAST( isnull(b.EffectiveDays,0) as DECIMAL(18,2)) as EffectiveDays ,
								CAST( a.Amount as DECIMAL(18,2)) as Amount,isnull(eee.qc,0)as qc
                                FROM dbo.LANTAVIAPurchaseOrder a 
                                LEFT JOIN dbo.LANTAVIAInventory b ON a.InvCode=b.InvCode AND a.WorkPoint=b.WorkPoint
                                left join ( 
                                SELECT b.TransCode,b.TransSequence,sum(isnull(Quantity,0)) LOTQTY  
                                FROM LANTAVIAInventoryLot a
                                left join LANTAVIAInventoryLotDetail b on a.LotNo=b.LotNo
                                WHERE ISNULL(a.EATTRIBUTE1,'')=''
                                 group by b.TransCode,b.TransSequence
                                ) bb on a.POCode=bb.TransCode and a.Sequence=bb.TransSequence
                                left join (
                              select c.TransCode,c.TransSequence,SUM(ISNULL(a.Quantity,0)) NGQTY,a.WorkPoint
                                    from LANTAVIADeliveryNotice a
                                    left join LANTAVIAInventoryLot b on a.EATTRIBUTE1=b.LotNo
                                    left join LANTAVIAInventoryLotDetail c on b.LotNo=c.LotNo
                                     group by c.TransCode,c.TransSequence,a.WorkPoint,DNType having  a.DNType='3'
                                ) cc on a.POCode=cc.TransCode and a.Sequence=cc.TransSequence
                                left join (
                                select b.POCode,b.Sequence,sum(isnull(a.Quantity,0)) returnqty ,a.WorkPoint
                                FROM LANTAVIADeliveryNotice a
                                left join LANTAVIAPurchaseOrder b on a.PODetailID=b.PODetailID 
                                group by b.POCode,b.Sequence,a.DNType,a.WorkPoint having  a.DNType='2' 

                                UNION ALL
                                SELECT b.POCode,b.Sequence,sum(isnull(a.RCVQuantity,0)) returnqty ,a.WorkPoint
                                FROM  LANTAVIAPurchaseReceive a
                                left join LANTAVIADeliveryNotice aa on aa.DNCode=a.SourceCode and aa.Sequence=a.SourceSequence and a.WorkPoint=aa.WorkPoint
                                left join LANTAVIAPurchaseOrder b on aa.PODetailID=b.PODetailID  and b.WorkPoint=aa.WorkPoint
                                group by a.RCVCode,b.POCode,b.Sequence,a.WorkPoint 
                                UNION ALL
                                SELECT b.POCode,b.Sequence,sum(isnull(a.RCVQuantity,0)) returnqty ,a.WorkPoint
                                FROM  LANTAVIAPurchaseReceive a
                                left join LANTAVIAPurchaseOrder b on a.SourceCode=b.POCode  and a.SourceSequence=b.Sequence AND a.WorkPoint=b.WorkPoint
                                group by a.RCVCode,b.POCode,b.Sequence,a.WorkPoint) dd 
                                on a.POCode=dd.POCode and a.Sequence=dd.Sequence
                                LEFT JOIN (
                                SELECT SUM(x.Quantity) CreatedQty,z.TransCode,z.TransSequence,x.WorkPoint,
                                SUM(CASE WHEN y.LotNO IS NOT NULL THEN x.Quantity ELSE 0 END) AS InQty
                                FROM dbo.LANTAVIAInventoryLot x
                                LEFT JOIN dbo.LANTAVIAWareHouseLotInfo y ON x.LotNO=y.LotNO AND x.WorkPoint=y.WorkPoint
                                left join LANTAVIAInventoryLotDetail z on x.LotNo=z.LotNo
                                WHERE ISNULL(x.EATTRIBUTE1,'')=''
                                GROUP BY z.TransCode,z.TransSequence,x.WorkPoint
                                ) c ON a.POCode=c.TransCode AND a.Sequence=c.TransSequence AND a.WorkPoint=c.WorkPoint
                                LEFT JOIN (SELECT c.TransCode,c.TransSequence,
                                0 AS repairqty,a.WorkPoint 
                                FROM ICSASNDetail a
                                LEFT JOIN LANTAVIAInventoryLot b ON a.LotNO = b.LotNO AND a.WorkPoint = b.WorkPoint 
                                left join LANTAVIAInventoryLotDetail c on b.LotNo=c.LotNo and b.WorkPoint=c.WorkPoint
                                GROUP BY  c.TransCode,c.TransSequence,a.WorkPoint
                                ) ee ON a.POCode = ee.TransCode AND a.Sequence = ee.TransSequence AND a.WorkPoint = ee.WorkPoint
                                left join LANTAVIAVendor mm on a.VenCode=mm.VenCode  and a.WorkPoint=mm.WorkPoint
                               LEFT JOIN (SELECT sum(c.Quantity)-sum(c.DNQuantity)AS qc,b.TransCode,b.TransSequence  FROM dbo.LANTAVIAInventoryLot a
							    LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.LotNo=b.LotNo AND a.WorkPoint=b.WorkPoint
							    LEFT JOIN dbo.ICSASNDetail c ON b.LotNo=c.LotNo AND b.WorkPoint=c.WorkPoint
							    LEFT JOIN dbo.LANTAVIADeliveryNotice d ON c.ASNCode=d.ASNCode  WHERE ISNULL(d.ASNCode,'')<>'' AND d.Dntype='1'
							    GROUP BY b.TransCode,b.TransSequence
							    ) eee ON a.poCode=eee.TransCode AND a.Sequence=eee.TransSequence 
            WHERE 1 =1
                           and a.POCode=@POCode and a.Sequence=@PORow";
            // The work point condition is appended on its own but bound as a parameter like the
            // others. The result can hold several rows when cc or dd return more than one row for
            // the line, and CreateItemLotNo reads only the first row.
            sql +=" and a.WorkPoint=@WorkPoint";



            return SqlHelper.GetDataTableBySql(sql.ToString(), new SqlParameter("@POCode", POCode ?? ""), new SqlParameter("@PORow", PORow ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? ""));
        }

        public DataTable GetSubGridJsonByCreateWeiWai(string OOCode, string Sequence, string WorkPoint)
        {
            DataTable resourcesUrl = new DataTable();
            List<DbParameter> parameters = new List<DbParameter>();
            // Outsourcing equivalent of GetSubGridJsonByCreate, with the same thisCreateQty
            // formula built from ICSODeliveryNotice and ICSOASNDetail. It also returns pp.Enable
            // from the LANTAVIAConfiguration row coded 'CompleteVerification'. That join has no
            // condition on the order, so each matching configuration row repeats the line. The
            // vendor-name join here ignores work point, and the final qc column carries no alias.
            string sql = $@"								
			SELECT a.ID, pp.Enable,a.OOCode,a.Sequence,CAST( a.Amount as DECIMAL(18,2)) as Amount, CONVERT(NVARCHAR(50),a.CreateDateTime,23) as PODate,a.ExtensionID,a.VenCode,mm.VenName,a.InvCode,
                                (a.Quantity-ISNULL(bb.LOTQTY,0)+isnull(cc.NGQTY,0)+isnull(dd.returnqty,0)+isnull(eee.qc,0)) as thisCreateQty,
                                b.InvName,b.InvStd,b.InvDesc,b.InvUnit,a.Quantity,isnull(c.InQty,0) as InQty,a.WorkPoint,ISNULL(bb.LOTQTY,0) AS CreatedQty,
                                isnull(cc.NGQTY,0) AS RefuseLotQty,isnull(dd.returnqty,0) AS BackLotQty,ISNULL(ee.repairqty,0)  AS RepairQty,
								isnull(b.EffectiveEnable,0) as EffectiveEnable, CAST( isnull(b.EffectiveDays,0) as DECIMAL(18,2)) as EffectiveDays,isnull(eee.qc,0)
                                FROM dbo.LANTAVIAOutsourcingOrder a 
                                LEFT JOIN dbo.LANTAVIAInventory b ON a.InvCode=b.InvCode AND a.WorkPoint=b.WorkPoint
                                left join ( 
                                SELECT b.TransCode,b.TransSequence,sum(isnull(Quantity,0)) LOTQTY  
                                FROM LANTAVIAInventoryLot a
                                left join LANTAVIAInventoryLotDetail b on a.LotNo=b.LotNo
                                WHERE ISNULL(a.EATTRIBUTE1,'')=''
                                 group by b.TransCode,b.TransSequence
                                ) bb on a.OOCode=bb.TransCode and a.Sequence=bb.TransSequence
                                left join (
                                   select c.TransCode,c.TransSequence,SUM(ISNULL(a.Quantity,0)) NGQTY,a.WorkPoint
                            from ICSODeliveryNotice a
                                    left join LANTAVIAInventoryLot b on a.EATTRIBUTE1=b.LotNo
                                    left join LANTAVIAInventoryLotDetail c on b.LotNo=c.LotNo
                                     group by c.TransCode,c.TransSequence,a.WorkPoint,ODNType having  a.ODNType='3'
                                ) cc on a.OOCode=cc.TransCode and a.Sequence=cc.TransSequence
                                left join (
                                select b.OOCode,b.Sequence,sum(isnull(a.Quantity,0)) returnqty ,a.WorkPoint
                                from ICSODeliveryNotice a
                                left join LANTAVIAOutsourcingOrder b on a.OODetailID=b.OODetailID
                                group by b.OOCode,b.Sequence,a.ODNType,a.WorkPoint 
                                having  a.ODNType='2'
                                UNION ALL
                                SELECT b.OOCode,b.Sequence,sum(isnull(a.RCVQuantity,0)) returnqty ,a.WorkPoint
                                FROM  LANTAVIAPurchaseReceive a
                                left join LANTAVIADeliveryNotice aa on aa.DNCode=a.SourceCode and aa.Sequence=a.SourceSequence and a.WorkPoint=aa.WorkPoint
                                left join LANTAVIAOutsourcingOrder b on aa.PODetailID=b.OODetailID  and b.WorkPoint=aa.WorkPoint
                                group by a.RCVCode,b.OOCode,b.Sequence,a.WorkPoint 
                                UNION ALL
                                SELECT b.OOCode,b.Sequence,sum(isnull(a.RCVQuantity,0)) returnqty ,a.WorkPoint
                                FROM  LANTAVIAPurchaseReceive a
                                left join LANTAVIAOutsourcingOrder b on a.SourceCode=b.OOCode  and a.SourceSequence=b.Sequence AND a.WorkPoint=b.WorkPoint
                                group by a.RCVCode,b.OOCode,b.Sequence,a.WorkPoint ) dd 
                                on a.OOCode=dd.OOCode and a.Sequence=dd.Sequence
                                LEFT JOIN (
                                SELECT SUM(x.Quantity) CreatedQty,z.TransCode,z.TransSequence,x.WorkPoint,
                                SUM(CASE WHEN y.LotNO IS NOT NULL THEN x.Quantity ELSE 0 END) AS InQty
                                FROM dbo.LANTAVIAInventoryLot x
                                LEFT JOIN dbo.LANTAVIAWareHouseLotInfo y ON x.LotNO=y.LotNO AND x.WorkPoint=y.WorkPoint
                                left join LANTAVIAInventoryLotDetail z on x.LotNo=z.LotNo
                                WHERE ISNULL(x.EATTRIBUTE1,'')=''
                                GROUP BY z.TransCode,z.TransSequence,x.WorkPoint
                                ) c ON a.OOCode=c.TransCode AND a.Sequence=c.TransSequence AND a.WorkPoint=c.WorkPoint
                                LEFT JOIN (SELECT c.TransCode,c.TransSequence,
                                0 AS repairqty,a.WorkPoint 
                                FROM ICSOASNDetail a
                                LEFT JOIN LANTAVIAInventoryLot b ON a.LotNO = b.LotNO AND a.WorkPoint = b.WorkPoint 
                                left join LANTAVIAInventoryLotDetail c on b.LotNo=c.LotNo and b.WorkPoint=c.WorkPoint
                                GROUP BY  c.TransCode,c.TransSequence,a.WorkPoint
                                ) ee ON a.OOCode = ee.TransCode AND a.Sequence = ee.TransSequence AND a.WorkPoint = ee.WorkPoint
                                left join LANTAVIAVendor mm on a.VenCode=mm.VenCode
							left join LANTAVIAConfiguration pp on pp.Code='CompleteVerification'
                                 LEFT JOIN (SELECT sum(c.Quantity)-sum(c.ODNQuantity)AS qc,b.TransCode,b.TransSequence
                                FROM dbo.LANTAVIAInventoryLot a
							    LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.LotNo=b.LotNo AND a.WorkPoint=b.WorkPoint
							    LEFT JOIN dbo.ICSOASNDetail c ON b.LotNo=c.LotNo AND b.WorkPoint=c.WorkPoint
							    LEFT JOIN dbo.ICSODeliveryNotice d ON c.OASNCode=d.OASNCode  
                                WHERE ISNULL(d.OASNCode,'')<>'' AND d.ODNType='1'
							    GROUP BY b.TransCode,b.TransSequence
							    ) eee ON a.OOCode=eee.TransCode AND a.Sequence=eee.TransSequence 
            WHERE 1 =1

                           and a.OOCode=@OOCode and a.Sequence=@Sequence";
            sql += " and a.WorkPoint=@WorkPoint";

            return SqlHelper.GetDataTableBySql(sql.ToString(), new SqlParameter("@OOCode", OOCode ?? ""), new SqlParameter("@Sequence", Sequence ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? ""));
        }

        public DataTable GetVendorLotNo(string InvCode, string WorkPoint)
        {
            DataTable resourcesUrl = new DataTable();
            // Reads the item's EATTRIBUTE1 at the given work point. The first row is used without
            // a row check, so an unknown item or work point throws before any serial is requested.
            string sql1 = "SELECT EATTRIBUTE1 FROM LANTAVIAInventory WHERE InvCode=@InvCode and WorkPoint=@WorkPoint";
            DataTable dt = SqlHelper.GetDataTableBySql(sql1, new SqlParameter("@InvCode", InvCode ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? ""));


            // The prefix is that value followed by today's eight-digit yyyyMMdd. A DBNull
            // EATTRIBUTE1 converts to an empty string, which leaves only the date digits.
            string code = dt.Rows[0]["EATTRIBUTE1"].ToString() + DateTime.Now.ToString("yyyyMMdd");


            // Calls the same Addins_GetSerialCode procedure that GetSerialCode uses, with table
            // LANTAVIAInventoryLot, column BatchCode and length 4. The call goes through the
            // repository's FindTableBySql so that the caller receives a table. Both string values
            // pass through SqlText because the statement is plain text.
            string sql = "EXEC Addins_GetSerialCode '" + SqlText(WorkPoint) + "','LANTAVIAInventoryLot','BatchCode','" + SqlText(code) + "',4";

            return Repository().FindTableBySql(sql.ToString());
        }

        public string GetPoStatus(string POCode, string PORow)
        {
            string message = "";
            // Finds the ERP database: the first Sys_DataBase row whose DBSourceName is 'ERP'
            // supplies the server address and database name. These are used below in four-part
            // names of the form [server].db.dbo.table. Without such a row, Rows[0] throws.
            string B = $@"SELECT DBIpAddress,DBName FROM dbo.Sys_DataBase WHERE DBSourceName='ERP'";

            DataTable d = SqlHelper.GetDataTableBySql(B);

            string ip = d.Rows[0]["DBIpAddress"].ToString();

            string name = d.Rows[0]["DBName"].ToString();
            // Joins ERP order headers, lines, shipment lines and organizations. It keeps
            // organizations whose code is in the operator's Location list, rebuilt as quoted
            // literals by SqlTextList, plus the given document number and line number as
            // parameters.
            string sql = $@"select a.docno,b.DocLineNo,b.status,d.code 组织
            from [{ip}].{name}.dbo.PM_PurchaseOrder A
            LEFT JOIN [{ip}].{name}.dbo.PM_POLine B ON A.ID=B.PurchaseOrder and a.Org=b.CurrentOrg
            LEFT JOIN [{ip}].{name}.dbo.pm_poshipline C ON B.ID=C.poline and a.Org=c.CurrentOrg
            left join [{ip}].{name}.dbo.Base_Organization d with (nolock) on a.org=d.id 
            left join [{ip}].{name}.dbo.Base_Organization_trl e with (nolock) on d.id=e.ID
            WHERE d.code in ("+SqlTextList(OperatorProvider.Provider.GetCurrent().Location)+") "+
          "and  a.docno=@POCode and b.doclineno=@PORow";
            DataTable dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter("@POCode", POCode ?? ""), new SqlParameter("@PORow", PORow ?? ""));

            // Only the first returned row decides. Status '2', or no row at all, leaves the
            // message empty, which is this method's pass result. Any other status returns a
            // refusal saying the line is not in approved state and lots cannot be generated.
            if (dt != null && dt.Rows.Count > 0)
            {
                //满足订单条件  可以 否则不让新增
                string POStatus = dt.Rows[0]["status"].ToString();

                if (POStatus != "2")
                {
                    message = $"该订单行不是审核状态，无法生成条码！";
                }



            }

            return message;
        }
        #endregion
        #region 数据提交
        /// <summary>
        /// 创建条码
        /// </summary>
        /// <param name="POCode"></param>
        /// <param name="PORow"></param>
        /// <param name="keyValue"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public int CreateItemLotNo(string POCode, string PORow, string keyValue, string WorkPoint, string IsEable)
        {
            // PORowZero is a configured width for the row number inside lot prefixes and must
            // parse as an integer. createPageCount, minPackQty and thisCreateQty are parsed next,
            // so a missing or non-numeric value throws before any lot or serial number is
            // requested.
            int PORowZero = Convert.ToInt32(SqlHelper.GetItemsDetails("PORowZero"));
            var queryParam = keyValue.ToJObject();
            var code = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            int createPageCount = Convert.ToInt32(queryParam["createPageCount"].ToString());
            decimal minPackQty = Convert.ToDecimal(queryParam["minPackQty"].ToString());
            decimal thisCreateQty = Convert.ToDecimal(queryParam["thisCreateQty"].ToString());
            // The remaining quantity is read again from the database and compared with the
            // requested thisCreateQty. Asking for more than the first row's thisCreateQty throws:
            // with 50 remaining, a request for 60 fails and a request for 50 passes. Rows[0]
            // assumes the line exists for that code, row and work point.
            DataTable dt = GetSubGridJsonByCreate(POCode, PORow, WorkPoint);
            if (thisCreateQty > Convert.ToDecimal(dt.Rows[0]["thisCreateQty"]))
            {
                throw new Exception("超订单生成数量！！");
            }
            decimal PageNUM = Convert.ToDecimal(queryParam["PageNUM"].ToString());
            decimal Quantity = Convert.ToDecimal(queryParam["Quantity"].ToString());
            // thisQTY is the quantity of the next lot. It starts at the minimum pack size and is
            // lowered only for the final lot, to hold the remainder.
            decimal thisQTY = minPackQty;
            string VenCode = GetVendorCode(POCode, PORow, WorkPoint);


            // Lot prefix: the order code followed by the row number, left-padded with zeros to
            // PORowZero digits. For example, code 'PO01', row '3' and width 4 give 'PO010003'. The
            // prefix and serialWorkPoint are taken before escaping because GetSerialCode escapes
            // its own arguments, and passing already-escaped forms would double quotes twice.
            string LANTAVIAInventoryLotNo = POCode + PORow.PadLeft(PORowZero, '0');
            string serialWorkPoint = WorkPoint;
            POCode = SqlText(POCode);
            PORow = SqlText(PORow);
            WorkPoint = SqlText(WorkPoint);
            VenCode = SqlText(VenCode);
            // From here on, every top-level string in queryParam has its single quotes doubled in
            // place, so the values can be spliced into SQL literals. This pass must run once only,
            // because a second pass would turn '' into ''''. The numbers parsed above are
            // unaffected because they contain no quotes.
            SqlTextValues(queryParam);
            // Container code prefix: 'CR' plus the current four-digit year and two-digit month. It
            // is passed to GetSerialCode with a five-digit counter.
            string http = "CR" + DateTime.Now.ToString("yyyy") + DateTime.Now.ToString("MM");
            string userCode = SqlText(OperatorProvider.Provider.GetCurrent().UserCode);
            string userName = SqlText(OperatorProvider.Provider.GetCurrent().UserName);
            string PRODUCTDATE = queryParam["PRODUCTDATE"].ToString();
            string sqllist = string.Empty;

            string selectICSEXTENSIONidstr = "";
            string ExtensionID = "";
            // The fourteen extension fields are joined with '~' into the Colspan key. For example,
            // ProjectCode 'P1', BatchCode 'B1' and the rest empty give 'P1~B1' followed by twelve
            // tildes. An existing LANTAVIAExtension row with that key and work point is reused.
            // The lookup runs now, while any insert is only queued.
            selectICSEXTENSIONidstr = queryParam["ProjectCode"].ToString() + '~' + queryParam["BatchCode"].ToString()
                                  + '~' + queryParam["Version"].ToString() + '~' + queryParam["Brand"].ToString()
                                + '~' + queryParam["cFree1"].ToString() + '~' + queryParam["cFree2"].ToString()
                                + '~' + queryParam["cFree3"].ToString() + '~' + queryParam["cFree4"].ToString()
                                + '~' + queryParam["cFree5"].ToString() + '~' + queryParam["cFree6"].ToString()
                                + '~' + queryParam["cFree7"].ToString() + '~' + queryParam["cFree8"].ToString()
                                + '~' + queryParam["cFree9"].ToString() + '~' + queryParam["cFree10"].ToString();
            selectICSEXTENSIONidstr = $"select ID from LANTAVIAExtension where Colspan='{selectICSEXTENSIONidstr}' and WorkPoint='{WorkPoint}'";
            object selectICSEXTENSIONid = SqlHelper.ExecuteScalar(selectICSEXTENSIONidstr);
            // When no matching row exists, a new GUID becomes the ExtensionID and its insert goes
            // into sqllist. The extension row is therefore sent in the same command text as the
            // lot rows that refer to it.
            if (selectICSEXTENSIONid == null)
            {
                ExtensionID = Guid.NewGuid().ToString();
                sqllist += $@"Insert into LANTAVIAExtension(ID, Colspan, ProjectCode, BatchCode, Version, Brand, cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10, MTIME, MUSER, MUSERName, WorkPoint) 
                Values('{ExtensionID}','{queryParam["ProjectCode"].ToString() + '~' + queryParam["BatchCode"].ToString()
                                  + '~' + queryParam["Version"].ToString() + '~' + queryParam["Brand"].ToString()
                                + '~' + queryParam["cFree1"].ToString() + '~' + queryParam["cFree2"].ToString()
                                + '~' + queryParam["cFree3"].ToString() + '~' + queryParam["cFree4"].ToString()
                                + '~' + queryParam["cFree5"].ToString() + '~' + queryParam["cFree6"].ToString()
                                + '~' + queryParam["cFree7"].ToString() + '~' + queryParam["cFree8"].ToString()
                                + '~' + queryParam["cFree9"].ToString() + '~' + queryParam["cFree10"].ToString()}'
                                ,'{queryParam["ProjectCode"].ToString()}','{queryParam["BatchCode"].ToString()}'
                                ,'{queryParam["Version"].ToString()}','{queryParam["Brand"].ToString()}'
                                ,'{queryParam["cFree1"].ToString()}','{queryParam["cFree2"].ToString()}'
                                ,'{queryParam["cFree3"].ToString()}','{queryParam["cFree4"].ToString()}'
                                ,'{queryParam["cFree5"].ToString()}','{queryParam["cFree6"].ToString()}'
                                ,'{queryParam["cFree7"].ToString()}','{queryParam["cFree8"].ToString()}'
                                ,'{queryParam["cFree9"].ToString()}','{queryParam["cFree10"].ToString()}'
                                ,getdate(),'{userCode}','{userName}','{WorkPoint}' )";
            }
            else if (selectICSEXTENSIONid != null)
            {
                ExtensionID = selectICSEXTENSIONid.ToString();
            }

            // IsEable blank or '0' creates plain lots without containers. Any other value packs
            // the lots into containers.
            if (IsEable == "" || IsEable == "0")
            {
                for (int i = 0; i < createPageCount; i++)
                {
                    // Only the last lot is adjusted, and only when full packs would overshoot.
                    // Example: thisCreateQty 250, minPackQty 100 and createPageCount 3 give 300 >
                    // 250, so the third lot gets 250 - 200 = 50. When createPageCount times
                    // minPackQty does not exceed thisCreateQty, every lot keeps minPackQty.
                    if (i + 1 == createPageCount)
                    {
                        if (minPackQty * createPageCount > thisCreateQty)
                        {
                            thisQTY = thisCreateQty - (minPackQty * (createPageCount - 1));
                        }
                    }
                    // Each lot number comes from its own Addins_GetSerialCode call, built from the
                    // lot prefix and a four-digit counter. The call runs at once, outside the
                    // queued batch.
                    string LotNo = GetSerialCode(serialWorkPoint, "ICSITEMLot", "LotNO", LANTAVIAInventoryLotNo, 4);
                    // The detail row ties the lot to the order code and row. The lot queries in
                    // this class find a lot's order only through this row.
                    sqllist += $@"Insert into LANTAVIAInventoryLotDetail(LotNo, TransCode,TransSequence,MUSER,MUSERName,MTIME,WorkPoint) 
                           Values('{LotNo}','{POCode}','{PORow}','{userCode}','{userName}',getdate(),'{WorkPoint}' )";
                    // The lot row is copied from the order line with INSERT … SELECT, so InvCode
                    // comes from LANTAVIAPurchaseOrder. If no line matches code, row and work
                    // point, the detail row is still written but no lot row is. Type is '200'.
                    // Amount is prorated by quantity: Amount 500 for a pack of 100 gives 250 for a
                    // lot of 50. A minPackQty of 0 makes this decimal division throw.
                    sqllist += $@" insert into LANTAVIAInventoryLot 
                                    (ID,LotNo,InvCode,ProductDate,ExpirationDate,Quantity,ExtensionID,Type,MUSER,MUSERName,MTIME,WorkPoint,Amount
                                    ,EATTRIBUTE1,EATTRIBUTE2,EATTRIBUTE3,EATTRIBUTE4,EATTRIBUTE5,EATTRIBUTE6,EATTRIBUTE7,EATTRIBUTE8,EATTRIBUTE9,EATTRIBUTE10)
                                    select 
                                    newid(),'{LotNo}',InvCode,'{PRODUCTDATE}','{queryParam["ExpirationDate"].ToString()}','{thisQTY}','{ExtensionID}','200','{userCode}','{userName}', getdate(),'{WorkPoint}'
                                    ,'{Convert.ToDecimal(queryParam["Amount"].ToString()) / minPackQty * thisQTY}'
                                    ,'{queryParam["EATTRIBUTE1"].ToString()}','{queryParam["EATTRIBUTE2"].ToString()}','{queryParam["EATTRIBUTE3"].ToString()}','{queryParam["EATTRIBUTE4"].ToString()}','{queryParam["EATTRIBUTE5"].ToString()}','{queryParam["EATTRIBUTE6"].ToString()}','{queryParam["EATTRIBUTE7"].ToString()}','{queryParam["EATTRIBUTE8"].ToString()}','{queryParam["EATTRIBUTE9"].ToString()}','{queryParam["EATTRIBUTE10"].ToString()}'
                                    from LANTAVIAPurchaseOrder where POCode='{POCode}' and Sequence='{PORow}' and WorkPoint='{WorkPoint}' ";
                    // A line break separates each lot's statements inside the single batch text.
                    sqllist += "\r\n";
                }
            }
            else
            {
                // Lots per container is createPageCount divided by PageNUM, rounded up: 7 lots
                // over 3 containers gives ceil(2.33) = 3. The division is decimal because PageNUM
                // is decimal, so a PageNUM of 0 throws.
                decimal containerNum = Math.Ceiling(createPageCount / PageNUM);
                decimal num = 0;
                // One container per PageNUM. Each gets a fresh GUID, written to its ContainerID
                // column and later to LANTAVIAContainerLot, plus a serial code with the CR prefix
                // and the vendor code in EATTRIBUTE8. The container INSERT is queued even if no
                // lots end up in it.
                for (int i = 0; i < PageNUM; i++)
                {
                    object containerID = Guid.NewGuid();
                    string container = GetSerialCode(serialWorkPoint, "LANTAVIAContainer", "ContainerCode", http, 5);
                    sqllist += @"INSERT INTO dbo.LANTAVIAContainer
                            ( ID,ContainerCode  ,
                              MUSER ,MUSERName ,MTIME,WorkPoint,EATTRIBUTE8,EATTRIBUTE3,ContainerID,ContainerName,InventoryMixed,ProjectMixed,BatchMixed,Multiplex)
                    VALUES  ( NEWID(),'" + container + "','" + userCode + "','" + userName + "',GETDATE(),'" + WorkPoint + "','" + VenCode + "','SRM','" + containerID + "','" + container + "',1,1,1,1)";


                    for (int j = 0; j < containerNum; j++)
                    {
                        // Lot creation stops once the running total num reaches Quantity, even
                        // partway through a container. Worked case: Quantity and thisCreateQty
                        // 250, minPackQty 100, createPageCount 3 and PageNUM 2 give 2 lots per
                        // container. The first container gets 100 and 100; the second gets 50 and
                        // then stops at 250.
                        if (num >= Quantity)
                        {
                            break;
                        }
                        // In the last container, the lot size drops to whatever is left of
                        // thisCreateQty when that is below a full pack. Once lowered, thisQTY
                        // stays lowered for any later lot in the loop.
                        if ((i + 1) == PageNUM)
                        {
                            if (thisCreateQty - num < minPackQty)
                            {
                                thisQTY = thisCreateQty - num;
                            }
                        }
                        string LotNo = GetSerialCode(serialWorkPoint, "ICSITEMLot", "LotNO", LANTAVIAInventoryLotNo, 4);
                        sqllist += $@"Insert into LANTAVIAInventoryLotDetail(LotNo, TransCode,TransSequence,MUSER,MUSERName,MTIME,WorkPoint) 
                           Values('{LotNo}','{POCode}','{PORow}','{userCode}','{userName}',getdate(),'{WorkPoint}' )";
                        sqllist += $@" insert into LANTAVIAInventoryLot 
                                    (ID,LotNo,InvCode,ProductDate,ExpirationDate,Quantity,ExtensionID,Type,MUSER,MUSERName,MTIME,WorkPoint,Amount
                                    ,EATTRIBUTE1,EATTRIBUTE2,EATTRIBUTE3,EATTRIBUTE4,EATTRIBUTE5,EATTRIBUTE6,EATTRIBUTE7,EATTRIBUTE8,EATTRIBUTE9,EATTRIBUTE10)
                                    select 
                                    newid(),'{LotNo}',InvCode,'{PRODUCTDATE}','{queryParam["ExpirationDate"].ToString()}','{thisQTY}','{ExtensionID}','200','{userCode}','{userName}', getdate(),'{WorkPoint}'
                                    ,'{Convert.ToDecimal(queryParam["Amount"].ToString()) / minPackQty * thisQTY}'
                                    ,'{queryParam["EATTRIBUTE1"].ToString()}','{queryParam["EATTRIBUTE2"].ToString()}','{queryParam["EATTRIBUTE3"].ToString()}','{queryParam["EATTRIBUTE4"].ToString()}','{queryParam["EATTRIBUTE5"].ToString()}','{queryParam["EATTRIBUTE6"].ToString()}','{queryParam["EATTRIBUTE7"].ToString()}','{queryParam["EATTRIBUTE8"].ToString()}','{queryParam["EATTRIBUTE9"].ToString()}','{queryParam["EATTRIBUTE10"].ToString()}'
                                    from LANTAVIAPurchaseOrder where POCode='{POCode}' and Sequence='{PORow}' and WorkPoint='{WorkPoint}' ";
                        sqllist += "\r\n";
                        // Links the new lot to its container through the same containerID GUID
                        // that was written on the container row.
                        sqllist += $@"INSERT INTO dbo.LANTAVIAContainerLot
                                ( ID ,ContainerID ,LotNo ,
                                  MUSER ,MUSERName ,MTIME ,WorkPoint )
                         Values( newid(),'{containerID}','{LotNo}','{userCode}','{userName}',getdate(),'{WorkPoint}' )";
                        // num counts the quantity assigned so far across all containers and drives
                        // the stop test above.
                        num = num + thisQTY;
                    }
                }

            }

            // The order line's MTIME is updated in the same batch. CmdExecuteNonQueryLi then
            // receives everything queued (extension, containers, lots, links and this update) as
            // one command text, and its result is returned.
            sqllist += $"UPDATE LANTAVIAPurchaseOrder set MTIME=GETDATE() where POCode='{POCode}' and Sequence='{PORow}' and WorkPoint='{WorkPoint}' ";
            int dwr = SqlHelper.CmdExecuteNonQueryLi(sqllist);

            return dwr;
        }


        public int BatchSubmitForm(string keyValue)
        {
            // Creates lots for several order lines from a JSON array. Each element needs POCode,
            // PORow, WorkPoint, the extension fields, PRODUCTDATE, ExpirationDate, Amount,
            // minPackQty, thisCreateQty and, for split lots, createPageCount. Each element is
            // built and executed as its own batch, so earlier elements have already been sent if a
            // later one throws. dwr ends as the last batch's result, or 0 for an empty array.
            int PORowZero = Convert.ToInt32(SqlHelper.GetItemsDetails("PORowZero"));
            int dwr = 0;
            // The cast requires keyValue to be a JSON array. A JSON object deserializes to a
            // JObject, and the cast then throws InvalidCastException.
            JArray jarry = (JArray)JsonConvert.DeserializeObject(keyValue);

            foreach (JToken jo in jarry)
            {
                JObject queryParam = (JObject)jo;


                // The vendor code, lot prefix and serial work point use the raw element values,
                // before SqlTextValues escapes the element in place.
                string VenCode = GetVendorCode(queryParam["POCode"].ToString(), queryParam["PORow"].ToString(), queryParam["WorkPoint"].ToString());

                string LANTAVIAInventoryLotNo = queryParam["POCode"].ToString() + queryParam["PORow"].ToString().PadLeft(PORowZero, '0');
                string serialWorkPoint = queryParam["WorkPoint"].ToString();
                SqlTextValues(queryParam);

                string http = "CR" + DateTime.Now.ToString("yyyy") + DateTime.Now.ToString("MM");
                string userCode = SqlText(OperatorProvider.Provider.GetCurrent().UserCode);
                string userName = SqlText(OperatorProvider.Provider.GetCurrent().UserName);
                string PRODUCTDATE = queryParam["PRODUCTDATE"].ToString();
                string sqllist = string.Empty;

                string selectICSEXTENSIONidstr = "";
                string ExtensionID = "";
                selectICSEXTENSIONidstr = queryParam["ProjectCode"].ToString() + '~' + queryParam["BatchCode"].ToString()
                                      + '~' + queryParam["Version"].ToString() + '~' + queryParam["Brand"].ToString()
                                    + '~' + queryParam["cFree1"].ToString() + '~' + queryParam["cFree2"].ToString()
                                    + '~' + queryParam["cFree3"].ToString() + '~' + queryParam["cFree4"].ToString()
                                    + '~' + queryParam["cFree5"].ToString() + '~' + queryParam["cFree6"].ToString()
                                    + '~' + queryParam["cFree7"].ToString() + '~' + queryParam["cFree8"].ToString()
                                    + '~' + queryParam["cFree9"].ToString() + '~' + queryParam["cFree10"].ToString();
                selectICSEXTENSIONidstr = $"select ID from LANTAVIAExtension where Colspan='{selectICSEXTENSIONidstr}' and WorkPoint='{queryParam["WorkPoint"].ToString()}'";
                object selectICSEXTENSIONid = SqlHelper.ExecuteScalar(selectICSEXTENSIONidstr);
                if (selectICSEXTENSIONid == null)
                {
                    ExtensionID = Guid.NewGuid().ToString();
                    sqllist += $@"Insert into LANTAVIAExtension(ID, Colspan, ProjectCode, BatchCode, Version, Brand, cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10, MTIME, MUSER, MUSERName, WorkPoint) 
                Values('{ExtensionID}','{queryParam["ProjectCode"].ToString() + '~' + queryParam["BatchCode"].ToString()
                                      + '~' + queryParam["Version"].ToString() + '~' + queryParam["Brand"].ToString()
                                    + '~' + queryParam["cFree1"].ToString() + '~' + queryParam["cFree2"].ToString()
                                    + '~' + queryParam["cFree3"].ToString() + '~' + queryParam["cFree4"].ToString()
                                    + '~' + queryParam["cFree5"].ToString() + '~' + queryParam["cFree6"].ToString()
                                    + '~' + queryParam["cFree7"].ToString() + '~' + queryParam["cFree8"].ToString()
                                    + '~' + queryParam["cFree9"].ToString() + '~' + queryParam["cFree10"].ToString()}'
                                ,'{queryParam["ProjectCode"].ToString()}','{queryParam["BatchCode"].ToString()}'
                                ,'{queryParam["Version"].ToString()}','{queryParam["Brand"].ToString()}'
                                ,'{queryParam["cFree1"].ToString()}','{queryParam["cFree2"].ToString()}'
                                ,'{queryParam["cFree3"].ToString()}','{queryParam["cFree4"].ToString()}'
                                ,'{queryParam["cFree5"].ToString()}','{queryParam["cFree6"].ToString()}'
                                ,'{queryParam["cFree7"].ToString()}','{queryParam["cFree8"].ToString()}'
                                ,'{queryParam["cFree9"].ToString()}','{queryParam["cFree10"].ToString()}'
                                ,getdate(),'{userCode}','{userName}','{queryParam["WorkPoint"].ToString()}' )";
                }
                else if (selectICSEXTENSIONid != null)
                {
                    ExtensionID = selectICSEXTENSIONid.ToString();
                }


                // One lot for the whole thisCreateQty when minPackQty is the text '0' or is larger
                // than thisCreateQty. For example, minPackQty 100 with thisCreateQty 40 makes a
                // single lot of 40. The first test compares text, so only exactly '0' matches it.
                if (queryParam["minPackQty"].ToString() == "0" || Convert.ToDecimal(queryParam["minPackQty"].ToString()) > Convert.ToDecimal(queryParam["thisCreateQty"].ToString()))
                {
                    string LotNo = GetSerialCode(serialWorkPoint, "ICSITEMLot", "LotNO", LANTAVIAInventoryLotNo, 4);
                    sqllist += $@"Insert into LANTAVIAInventoryLotDetail(LotNo, TransCode,TransSequence,MUSER,MUSERName,MTIME,WorkPoint) 
                           Values('{LotNo}','{queryParam["POCode"].ToString()}','{queryParam["PORow"].ToString()}','{userCode}','{userName}',getdate(),'{queryParam["WorkPoint"].ToString()}' )";
                    // These lot rows carry no EATTRIBUTE values, and Amount is written as given
                    // for every lot instead of being prorated by quantity as in CreateItemLotNo.
                    sqllist += $@" insert into LANTAVIAInventoryLot 
                                    (ID,LotNo,InvCode,ProductDate,ExpirationDate,Quantity,ExtensionID,Type,MUSER,MUSERName,MTIME,WorkPoint,Amount
                                 )
                                    select 
                                    newid(),'{LotNo}',InvCode,'{PRODUCTDATE}','{queryParam["ExpirationDate"].ToString()}','{queryParam["thisCreateQty"].ToString()}','{ExtensionID}','200','{userCode}','{userName}', getdate(),'{queryParam["WorkPoint"].ToString()}','{queryParam["Amount"].ToString() }'
                                    
                                    from LANTAVIAPurchaseOrder where POCode='{queryParam["POCode"].ToString()}' and Sequence='{queryParam["PORow"].ToString()}' and WorkPoint='{queryParam["WorkPoint"].ToString()}' ";
                    sqllist += "\r\n";
                }
                else
                {
                    // Split case: the same last-lot rule as CreateItemLotNo, so 250 in packs of
                    // 100 over 3 lots gives 100, 100 and 50.
                    int createPageCount = Convert.ToInt32(queryParam["createPageCount"].ToString());
                    decimal minPackQty = Convert.ToDecimal(queryParam["minPackQty"].ToString());
                    decimal thisCreateQty = Convert.ToDecimal(queryParam["thisCreateQty"].ToString());
                    decimal thisQTY = minPackQty;

                    for (int i = 0; i < createPageCount; i++)
                    {
                        if (i + 1 == createPageCount)
                        {
                            if (minPackQty * createPageCount > thisCreateQty)
                            {
                                thisQTY = thisCreateQty - (minPackQty * (createPageCount - 1));
                            }
                        }
                        string LotNo = GetSerialCode(serialWorkPoint, "ICSITEMLot", "LotNO", LANTAVIAInventoryLotNo, 4);
                        sqllist += $@"Insert into LANTAVIAInventoryLotDetail(LotNo, TransCode,TransSequence,MUSER,MUSERName,MTIME,WorkPoint) 
                           Values('{LotNo}','{queryParam["POCode"].ToString()}','{queryParam["PORow"].ToString()}','{userCode}','{userName}',getdate(),'{queryParam["WorkPoint"].ToString()}' )";
                        sqllist += $@" insert into LANTAVIAInventoryLot 
                                    (ID,LotNo,InvCode,ProductDate,ExpirationDate,Quantity,ExtensionID,Type,MUSER,MUSERName,MTIME,WorkPoint,Amount
                                    )
                                    select 
                                    newid(),'{LotNo}',InvCode,'{PRODUCTDATE}','{queryParam["ExpirationDate"].ToString()}','{thisQTY}','{ExtensionID}','200','{userCode}','{userName}', getdate(),'{queryParam["WorkPoint"].ToString()}','{ queryParam["Amount"].ToString()}'
                                    from LANTAVIAPurchaseOrder where POCode='{queryParam["POCode"].ToString()}' and Sequence='{queryParam["PORow"].ToString()}' and WorkPoint='{queryParam["WorkPoint"].ToString()}' ";
                        sqllist += "\r\n";
                    }

                }

                sqllist += $"UPDATE LANTAVIAPurchaseOrder set MTIME=GETDATE() where POCode='{queryParam["POCode"].ToString()}' and Sequence='{queryParam["PORow"].ToString()}' and WorkPoint='{queryParam["WorkPoint"].ToString()}' ";
                // Each element's batch, ending with its own MTIME update, runs here before the
                // next element is read.
                dwr = SqlHelper.CmdExecuteNonQueryLi(sqllist);
            }
            return dwr;
        }

        /// <summary>
        /// 创建条码
        /// </summary>
        /// <param name="OOCode"></param>
        /// <param name="Sequence"></param>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public int SubmitFormWeiWai(string OOCode, string Sequence, string keyValue, string WorkPoint, string IsEable)
        {
            // Outsourcing counterpart of CreateItemLotNo. The steps are the same, but the
            // remaining quantity is taken from thisCreateQty as sent in keyValue. Lots read
            // InvCode from LANTAVIAOutsourcingOrder and get Type '201', and the batch runs through
            // SqlHelper.ExecuteNonQuery.
            int POSequenceZero = Convert.ToInt32(SqlHelper.GetItemsDetails("PORowZero"));
            var queryParam = keyValue.ToJObject();
            var code = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            int createPageCount = Convert.ToInt32(queryParam["createPageCount"].ToString());
            decimal minPackQty = Convert.ToDecimal(queryParam["minPackQty"].ToString());//最小包装量
            decimal PageNUM = Convert.ToDecimal(queryParam["PageNUM"].ToString());
            decimal Quantity = Convert.ToDecimal(queryParam["Quantity"].ToString()); //生成数量
            decimal thisCreateQty = Convert.ToDecimal(queryParam["thisCreateQty"].ToString());//现在剩数量
            decimal thisQTY = minPackQty;


            // GetVendorCode looks the code and sequence up in LANTAVIAPurchaseOrder. When no row
            // matches, VenCode is empty and each container's EATTRIBUTE8 is written empty.
            string VenCode = GetVendorCode(OOCode, Sequence, WorkPoint);


            string LANTAVIAInventoryLotNo = OOCode + Sequence.PadLeft(POSequenceZero, '0');
            string serialWorkPoint = WorkPoint;
            OOCode = SqlText(OOCode);
            Sequence = SqlText(Sequence);
            WorkPoint = SqlText(WorkPoint);
            VenCode = SqlText(VenCode);
            SqlTextValues(queryParam);

            string sqllist = string.Empty;

            string http = "CR" + DateTime.Now.ToString("yyyy") + DateTime.Now.ToString("MM");
            string userCode = SqlText(OperatorProvider.Provider.GetCurrent().UserCode);
            string userName = SqlText(OperatorProvider.Provider.GetCurrent().UserName);
            string PRODUCTDATE = queryParam["PRODUCTDATE"].ToString();
            string selectICSEXTENSIONidstr = "";
            string ExtensionID = "";
            selectICSEXTENSIONidstr = queryParam["ProjectCode"].ToString() + '~' + queryParam["BatchCode"].ToString()
                                  + '~' + queryParam["Version"].ToString() + '~' + queryParam["Brand"].ToString()
                                + '~' + queryParam["cFree1"].ToString() + '~' + queryParam["cFree2"].ToString()
                                + '~' + queryParam["cFree3"].ToString() + '~' + queryParam["cFree4"].ToString()
                                + '~' + queryParam["cFree5"].ToString() + '~' + queryParam["cFree6"].ToString()
                                + '~' + queryParam["cFree7"].ToString() + '~' + queryParam["cFree8"].ToString()
                                + '~' + queryParam["cFree9"].ToString() + '~' + queryParam["cFree10"].ToString();
            // Same Colspan lookup as the purchase path, using the escaped WorkPoint. Matching rows
            // are reused, and a new extension row is otherwise queued ahead of the lots.
            selectICSEXTENSIONidstr = $"select ID from LANTAVIAExtension where Colspan='{selectICSEXTENSIONidstr}' and WorkPoint='{WorkPoint}'";
            object selectICSEXTENSIONid = SqlHelper.ExecuteScalar(selectICSEXTENSIONidstr);
            if (selectICSEXTENSIONid == null)
            {
                ExtensionID = Guid.NewGuid().ToString();
                sqllist += $@"Insert into LANTAVIAExtension(ID, Colspan, ProjectCode, BatchCode, Version, Brand, cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10, MTIME, MUSER, MUSERName, WorkPoint) 
                Values('{ExtensionID}','{queryParam["ProjectCode"].ToString() + '~' + queryParam["BatchCode"].ToString()
                                  + '~' + queryParam["Version"].ToString() + '~' + queryParam["Brand"].ToString()
                                + '~' + queryParam["cFree1"].ToString() + '~' + queryParam["cFree2"].ToString()
                                + '~' + queryParam["cFree3"].ToString() + '~' + queryParam["cFree4"].ToString()
                                + '~' + queryParam["cFree5"].ToString() + '~' + queryParam["cFree6"].ToString()
                                + '~' + queryParam["cFree7"].ToString() + '~' + queryParam["cFree8"].ToString()
                                + '~' + queryParam["cFree9"].ToString() + '~' + queryParam["cFree10"].ToString()}'
                                ,'{queryParam["ProjectCode"].ToString()}','{queryParam["BatchCode"].ToString()}'
                                ,'{queryParam["Version"].ToString()}','{queryParam["Brand"].ToString()}'
                                ,'{queryParam["cFree1"].ToString()}','{queryParam["cFree2"].ToString()}'
                                ,'{queryParam["cFree3"].ToString()}','{queryParam["cFree4"].ToString()}'
                                ,'{queryParam["cFree5"].ToString()}','{queryParam["cFree6"].ToString()}'
                                ,'{queryParam["cFree7"].ToString()}','{queryParam["cFree8"].ToString()}'
                                ,'{queryParam["cFree9"].ToString()}','{queryParam["cFree10"].ToString()}'
                                ,getdate(),'{userCode}','{userName}','{WorkPoint}' )";
            }
            else if (selectICSEXTENSIONid != null)
            {
                ExtensionID = selectICSEXTENSIONid.ToString();
            }



            // Same branch rule as CreateItemLotNo: blank or '0' creates plain lots, and any other
            // value packs the lots into containers.
            if (IsEable == "" || IsEable == "0")
            {
                for (int i = 0; i < createPageCount; i++)
                {
                    if (i + 1 == createPageCount)
                    {
                        if (minPackQty * createPageCount > thisCreateQty)
                        {
                            thisQTY = thisCreateQty - (minPackQty * (createPageCount - 1));
                        }
                    }
                    // This branch asks the serial procedure for a five-digit counter, while the
                    // container branch below asks for four.
                    string LotNo = GetSerialCode(serialWorkPoint, "ICSITEMLot", "LotNO", LANTAVIAInventoryLotNo, 5);
                    sqllist += $@"Insert into LANTAVIAInventoryLotDetail(LotNo, TransCode,TransSequence,MUSER,MUSERName,MTIME,WorkPoint) 
                           Values('{LotNo}','{OOCode}','{Sequence}','{userCode}','{userName}',getdate(),'{WorkPoint}' )";
                    // The last-lot remainder rule and the prorated Amount match the purchase path.
                    // A minPackQty of 0 likewise makes the Amount division throw.
                    sqllist += $@" 	insert into LANTAVIAInventoryLot 
                                    (ID,LotNo,InvCode,ProductDate,ExpirationDate,Quantity,ExtensionID,Type,MUSER,MUSERName,MTIME,WorkPoint,Amount
                                    ,EATTRIBUTE1,EATTRIBUTE2,EATTRIBUTE3,EATTRIBUTE4,EATTRIBUTE5,EATTRIBUTE6,EATTRIBUTE7,EATTRIBUTE8,EATTRIBUTE9,EATTRIBUTE10)
                                    select 
                                    newid(),'{LotNo}',InvCode,'{PRODUCTDATE}','{queryParam["ExpirationDate"].ToString()}','{thisQTY}','{ExtensionID}','201','{userCode}','{userName}', getdate(),'{WorkPoint}','{Convert.ToDecimal(queryParam["Amount"].ToString()) / minPackQty * thisQTY}'
                                  ,'{queryParam["EATTRIBUTE1"].ToString()}','{queryParam["EATTRIBUTE2"].ToString()}','{queryParam["EATTRIBUTE3"].ToString()}','{queryParam["EATTRIBUTE4"].ToString()}','{queryParam["EATTRIBUTE5"].ToString()}','{queryParam["EATTRIBUTE6"].ToString()}','{queryParam["EATTRIBUTE7"].ToString()}','{queryParam["EATTRIBUTE8"].ToString()}','{queryParam["EATTRIBUTE9"].ToString()}','{queryParam["EATTRIBUTE10"].ToString()}'
                                    from LANTAVIAOutsourcingOrder where OOCode='{OOCode}' and Sequence='{Sequence}' and WorkPoint='{WorkPoint}' ";
                    sqllist += "\r\n";



                }
            }
            else
            {
                // Lots per container is ceil(createPageCount / PageNUM), as in the purchase path.
                // For example, 5 lots over 2 containers gives 3 per container.
                decimal containerNum = Math.Ceiling(createPageCount / PageNUM);
                decimal num = 0;
                for (int i = 0; i < PageNUM; i++)
                {
                    object containerID = Guid.NewGuid();
                    string container = GetSerialCode(serialWorkPoint, "LANTAVIAContainer", "ContainerCode", http, 5);
                    // ContainerName here holds the escaped lot prefix, whereas the purchase
                    // version stores the container code in it.
                    sqllist += @"INSERT INTO dbo.LANTAVIAContainer
                            ( ID,ContainerCode  ,
                              MUSER ,MUSERName ,MTIME,WorkPoint,EATTRIBUTE8,EATTRIBUTE3,ContainerID,ContainerName,InventoryMixed,ProjectMixed,BatchMixed,Multiplex)
                    VALUES  ( NEWID(),'" + container + "','" + userCode + "','" + userName + "',GETDATE(),'" + WorkPoint + "','" + VenCode + "','SRM','" + containerID + "','" + SqlText(LANTAVIAInventoryLotNo) + "',1,1,1,1)";


                    for (int j = 0; j < containerNum; j++)
                    {
                        // Creation stops when the running total reaches Quantity. In the last
                        // container, thisQTY drops to the remainder once less than a full pack is
                        // left.
                        if (num >= Quantity)
                        {
                            break;
                        }
                        if ((i + 1) == PageNUM)
                        {
                            if (thisCreateQty - num < minPackQty)

                            {
                                thisQTY = thisCreateQty - num;
                            }
                        }
                        string LotNo = GetSerialCode(serialWorkPoint, "ICSITEMLot", "LotNO", LANTAVIAInventoryLotNo, 4);
                        sqllist += $@"Insert into LANTAVIAInventoryLotDetail(LotNo, TransCode,TransSequence,MUSER,MUSERName,MTIME,WorkPoint) 
                           Values('{LotNo}','{OOCode}','{Sequence}','{userCode}','{userName}',getdate(),'{WorkPoint}' )";
                        sqllist += $@" 	insert into LANTAVIAInventoryLot 
                                    (ID,LotNo,InvCode,ProductDate,ExpirationDate,Quantity,ExtensionID,Type,MUSER,MUSERName,MTIME,WorkPoint,Amount
                                    ,EATTRIBUTE1,EATTRIBUTE2,EATTRIBUTE3,EATTRIBUTE4,EATTRIBUTE5,EATTRIBUTE6,EATTRIBUTE7,EATTRIBUTE8,EATTRIBUTE9,EATTRIBUTE10)
                                    select 
                                    newid(),'{LotNo}',InvCode,'{PRODUCTDATE}','{queryParam["ExpirationDate"].ToString()}','{thisQTY}','{ExtensionID}','201','{userCode}','{userName}', getdate(),'{WorkPoint}','{Convert.ToDecimal(queryParam["Amount"].ToString()) / minPackQty * thisQTY}'
                                  ,'{queryParam["EATTRIBUTE1"].ToString()}','{queryParam["EATTRIBUTE2"].ToString()}','{queryParam["EATTRIBUTE3"].ToString()}','{queryParam["EATTRIBUTE4"].ToString()}','{queryParam["EATTRIBUTE5"].ToString()}','{queryParam["EATTRIBUTE6"].ToString()}','{queryParam["EATTRIBUTE7"].ToString()}','{queryParam["EATTRIBUTE8"].ToString()}','{queryParam["EATTRIBUTE9"].ToString()}','{queryParam["EATTRIBUTE10"].ToString()}'
                                    from LANTAVIAOutsourcingOrder where OOCode='{OOCode}' and Sequence='{Sequence}' and WorkPoint='{WorkPoint}' ";
                        sqllist += "\r\n";
                        sqllist += $@"INSERT INTO dbo.LANTAVIAContainerLot
                                ( ID ,ContainerID ,LotNo ,
                                  MUSER ,MUSERName ,MTIME ,WorkPoint )
                         Values( newid(),'{containerID}','{LotNo}','{userCode}','{userName}',getdate(),'{WorkPoint}' )";
                        // num accumulates across containers, so the stop test above sees the total
                        // for the whole request.
                        num = num + thisQTY;
                    }

                }
            }

            sqllist += $"UPDATE LANTAVIAOutsourcingOrder set MTIME=GETDATE() where OOCode='{OOCode}' and Sequence='{Sequence}' and WorkPoint='{WorkPoint}' ";
            // Everything queued for this request, ending with the MTIME update of the outsourcing
            // line, is sent in one ExecuteNonQuery call, whose result is returned.
            int dwr = SqlHelper.ExecuteNonQuery(sqllist);

            return dwr;
        }



        /// <summary>
        /// 取流水码
        /// </summary>
        /// <param name="tbName"></param>
        /// <param name="colName"></param>
        /// <param name="Pre"></param>
        /// <param name="numLen"></param>
        /// <returns></returns>
        public string GetSerialCode(string workPointCode, string tbName, string colName, string Pre, int numLen)
        {
            // Builds a text EXEC of Addins_GetSerialCode with the four strings quoted after
            // SqlText and numLen as a bare number, then runs it immediately through
            // DbHelper.ExecuteScalar. A null scalar makes ToString throw. Callers pass unescaped
            // values, because the escaping happens here.
            string strSql = "EXEC Addins_GetSerialCode '{0}','{1}','{2}','{3}',{4}";
            strSql = string.Format(strSql, SqlText(workPointCode), SqlText(tbName), SqlText(colName), SqlText(Pre), numLen);
            return DbHelper.ExecuteScalar(CommandType.Text, strSql).ToString();
        }

        private static string SqlText(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal; for
            // example, a'b becomes a''b. Null passes through as null, which string concatenation
            // and interpolation then render as empty.
            return value == null ? null : value.Replace("'", "''");
        }

        private static void SqlTextValues(JObject values)
        {
            // Escapes the top-level property values of the JObject in place; ToList takes a
            // snapshot of the properties before any value is reassigned. Only values whose text
            // contains a quote are replaced, and they become JSON strings, so a nested object or
            // array is flattened to its JSON text in that case. Calling this twice on the same
            // object doubles the quotes again.
            foreach (JProperty property in values.Properties().ToList())
            {
                string text = property.Value.ToString();
                if (text.Contains("'"))
                {
                    property.Value = SqlText(text);
                }
            }
        }

        private static string SqlTextList(string values)
        {
            // Turns a comma list into quoted SQL literals. A trailing comma is dropped, and each
            // item is trimmed of spaces and surrounding quotes, escaped and quoted again, so both
            // A,B, and 'A','B' become 'A','B'. An empty input yields '' as one item, and a null
            // input throws.
            return string.Join(",", values.TrimEnd(',').Split(',').Select(v => "'" + SqlText(v.Trim().Trim('\'')) + "'"));
        }

        #endregion
        #region 辅助方法
        /// <summary>
        /// 获取供应商编号
        /// </summary>
        /// <param name="POCode"></param>
        /// <returns></returns>
        public string GetVendorCode(string POCode, string PORow, string WorkPoint)
        {
            // Queries LANTAVIAPurchaseOrder for the given code, sequence and work point, all bound
            // as parameters. Null arguments become empty strings.
            string strSql = $@"SELECT VenCode FROM dbo.LANTAVIAPurchaseOrder
                            WHERE POCode=@POCode AND Sequence=@PORow AND WorkPoint=@WorkPoint";
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter("@POCode", POCode ?? ""), new SqlParameter("@PORow", PORow ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            string strVenCode = string.Empty;
            // Returns the VenCode of the first matching row, or an empty string when there is
            // none. A DBNull VenCode also comes back empty.
            if (dt != null && dt.Rows.Count > 0)
            {
                strVenCode = dt.Rows[0][0].ToString();
            }
            return strVenCode;
        }

        //判断是否已经送货
        public string DeleteItemLot(string keyValue, string WorkPoint)
        {
            // keyValue is a comma list of LANTAVIAInventoryLot IDs, turned into quoted literals,
            // and WorkPoint is a single value. Deletion happens only when none of the lots is on
            // an ASN detail and none is in a container. Both checks run, so the returned message
            // can carry both refusals. An empty return means the delete was sent.
            string message = string.Empty;
            string ids = SqlTextList(keyValue);
            WorkPoint = SqlText(WorkPoint);
            string strSql = $@"SELECT * FROM dbo.ICSASNDetail
                WHERE LotNo IN (SELECT LotNO FROM dbo.LANTAVIAInventoryLot WHERE ID IN ({ids})) and WorkPoint in ('{WorkPoint}')";
            DataTable dt = SqlHelper.GetDataTableBySql(strSql);
            if (dt != null && dt.Rows.Count > 0)
            {
                message = "所选条码已有加入送货单中，请先在送货单中删除！";
            }


            strSql = $@"SELECT * FROM dbo.LANTAVIAContainerLot WHERE LotNO IN 
                    (SELECT LotNO FROM dbo.LANTAVIAInventoryLot WHERE ID IN ({ids})) and WorkPoint in ('{WorkPoint}')";
            DataTable dt1 = SqlHelper.GetDataTableBySql(strSql);
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                message += "所选条码已有加入箱号中，请先在箱号中删除！";
            }

            if (string.IsNullOrEmpty(message))
            {
                // Detail rows are removed first through a join on the lot rows. Deleting the lot
                // rows first would leave this join nothing to match, and the detail rows would
                // stay. Both statements go in one ExecuteNonQuery call.
                strSql = $@"delete b from
LANTAVIAInventoryLot a
inner join dbo.LANTAVIAInventoryLotDetail b on a.LotNo = b.LotNo WHERE a.ID IN({ids}) and a.WorkPoint in  ('{WorkPoint}')";
                strSql += $@" DELETE FROM dbo.LANTAVIAInventoryLot WHERE ID IN ({ids}) and WorkPoint in  ('{WorkPoint}')";
                SqlHelper.ExecuteNonQuery(strSql);
            }

            return message;
        }



        public DataTable SelectLANTAVIAExtensionEnable(string BeginTime, string EndTime)
        {
            // Lists the ColCode values of extension fields whose Enable is 0, ordered numerically
            // by EATTRIBUTE1. A non-numeric EATTRIBUTE1 makes the CAST fail, and the query then
            // throws.
            string strSql = $@"select ColCode from LANTAVIAExtensionEnable where Enable=0  order by cast(EATTRIBUTE1 as int)" ;
            DataTable dt = SqlHelper.GetDataTableBySql(strSql);
            return dt;
        }


        public DataTable SelectLANTAVIAInventoryEnable(string InvCode)
        {
            // Returns one row per matching item, with AmountEnable shown as the Chinese yes text
            // when it is 1 and as the no text otherwise, including null. No work-point filter is
            // applied, so an item defined at several work points gives several rows.
            string strSql = $@"SELECT  case when AmountEnable=1 then '是' else '否' end as  AmountEnable from  dbo.LANTAVIAInventory   WHERE InvCode=@InvCode" ;
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter("@InvCode", InvCode ?? ""));
            return dt;
        }

        public DataTable SelectLANTAVIAColumnEnableForLotEnable(string WorkPoint)
        {
            string code = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            // Column codes of LANTAVIAInventoryLot marked Enable '0' at the given work point,
            // ordered numerically by Code. A non-numeric Code makes the CAST throw.
            string strSql = $@"        select ColumnCode from LANTAVIAColumnEnable
            where Enable='0' and TableCode='LANTAVIAInventoryLot' and WorkPoint=@WorkPoint order by cast(Code as int)";
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter("@WorkPoint", WorkPoint ?? ""));

            return dt;
        }

        public object GetQiSetNum(string keyValue)
        {
            int code = 0;
            string asd = "";
            // The ERP API base address is stored as the connection string named ERPAPIURL.
            // 'POCheck' is appended directly, so any separator it needs must already end the
            // stored value.
            string url = ConfigurationManager.ConnectionStrings["ERPAPIURL"].ConnectionString + "POCheck";
            string requestJson = HttpPost(url, keyValue);
            var obj1 = (JObject)JsonConvert.DeserializeObject(requestJson);

            string Message=obj1["Message"].ToString();
            string Success = obj1["Success"].ToString();

            // Success is compared case-insensitively with 'FALSE'; when it matches, Message is
            // returned and Data stays 0. Message and Success must both be present in the response,
            // or ToString throws.
            if (Success.ToUpper() == "FALSE")
            {              
                asd= Message;
            }


          
            if (asd == "")
            {
                // Data must hold JSON whose own Data member is an integer. It is parsed, turned
                // back into text and parsed again as a dynamic object, and dt.Data is converted to
                // int at run time, so a missing or non-integer member throws.
                var obj = JsonConvert.DeserializeObject(obj1["Data"].ToString());


               dynamic  dt = JsonConvert.DeserializeObject<object>(obj.ToString());
              


               code = dt.Data;

            }


            // Returns an anonymous object whose Message is empty when the check passed, and whose
            // Data is 0 unless it was read from the response.
            return new { Message = asd, Data = code };
        }

        public DataTable GetWWComplete(string BeginTime, string EndTime)
        {
            // Reads Enable of the configuration row coded CompleteVerification004. An empty table
            // means that row is absent.
            string strSql = $@"select Enable from LANTAVIAConfiguration where Code='CompleteVerification004'" ;
            DataTable dt = SqlHelper.GetDataTableBySql(strSql);
            return dt;
        }

        public DataTable GetLoadShowForColumn(string WorkPoint)
        {
            // Returns every column of LANTAVIAColumnEnable for LANTAVIAInventoryLot at the work
            // point, ordered numerically by code, including disabled entries.
            // SelectLANTAVIAColumnEnableForLotEnable, by contrast, returns only codes with Enable
            // '0'.
            string strSql = $@"
select * from LANTAVIAColumnEnable  where TableCode='LANTAVIAInventoryLot'  and WorkPoint=@WorkPoint order by cast(code as int) " ;
          
            DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            return dt;
        }



        public static string HttpPost(string url, string body)
        {
            try
            {
                // The body is encoded as UTF-8, matching the charset declared in ContentType
                // below, and the response is decoded with the same encoding whatever the server
                // declares.
                Encoding encoding = Encoding.UTF8;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                request.Method = "POST";
                request.Accept = "application/json, text/javascript, */*";
                request.ContentType = "application/json; charset=utf-8";


                byte[] buffer = encoding.GetBytes(body);
                // ContentLength is set from the encoded byte count before GetRequestStream,
                // because HttpWebRequest does not accept a length change once the request stream
                // has been obtained.
                request.ContentLength = buffer.Length;
                request.GetRequestStream().Write(buffer, 0, buffer.Length);

                // GetResponse raises WebException for error status codes as well as for network
                // failures.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                // The WebException is rethrown as a plain Exception carrying only its message, so
                // the status code and response body do not reach the caller.
                throw new Exception(ex.Message);
            }
        }
        public DataTable GetInventoryIsEnable(string InvCode, string WorkPoint)
        {
            DataTable resourcesUrl = new DataTable();
            List<DbParameter> parameters = new List<DbParameter>();
            // ContainerEnable is cast to text, and rows are matched on InvCode alone, so one row
            // can come back for each work point that defines the item.
            string sql = "SELECT  CAST(ContainerEnable as nvarchar(20)) ContainerEnable FROM LANTAVIAInventory WHERE invcode=@InvCode";

            return SqlHelper.GetDataTableBySql(sql.ToString(), new SqlParameter("@InvCode", InvCode ?? ""));
        }



        public DataTable GetInvBatchEnable(string InvCode)
        {
            // Restricted to the operator's work points by splicing Location, as in the grid
            // methods. DISTINCT gives one row per different BatchEnable value across those work
            // points.
            string code = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            string strSql = $@"select distinct BatchEnable from LANTAVIAInventory where InvCode=@InvCode and WorkPoint in({code}) ";

            DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter("@InvCode", InvCode ?? ""));

            return dt;
        }
        /// <summary>
        /// 供応商批次卡控0：不卡控；1：创建日期；2：收货日期
        /// </summary>
        /// <param name="InvCode"></param>
        /// <param name="BatchCode"></param>
        /// <param name="PRODUCTDATE"></param>
        /// <returns></returns>
        public bool GetInvBatchCardControl(string InvCode,string BatchCode,string PRODUCTDATE)
        {
            bool Msg = false;
            string code = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            // The check runs only when an enabled CreateLotCardControl001 row exists in
            // Sys_SRM_ItemsDetail; the row's contents are not read.
            string strSql = $@"select * from dbo.Sys_SRM_ItemsDetail where F_ItemCode='CreateLotCardControl001' and F_EnabledMark='1'";

            DataTable dt = SqlHelper.GetDataTableBySql(strSql);
            if (dt.Rows.Count>0)
            {
                string strSql2 = $@"
				select top 1 a.ProductDate from dbo.LANTAVIAInventoryLot a
						inner join dbo.LANTAVIAExtension b on a.ExtensionID=b.ID and a.WorkPoint=b.WorkPoint
						where a.InvCode=@InvCode and  b.BatchCode=@BatchCode and a.ProductDate>=@PRODUCTDATE";

                // True means some lot of the same item, whose extension has the same BatchCode,
                // has a ProductDate on or after PRODUCTDATE. False means there is no such lot, or
                // the control is off.
                object dt1 = SqlHelper.ExecuteScalar(strSql2, new SqlParameter("@InvCode", InvCode ?? ""), new SqlParameter("@BatchCode", BatchCode ?? ""), new SqlParameter("@PRODUCTDATE", PRODUCTDATE ?? ""));
                if (dt1 != null && dt1.ToString() != "")
                {
                    Msg = true;
                }
            }

            return Msg;

         }
        /// <summary>
        /// 判断采购单价是否退货
        /// </summary>
        /// <returns></returns>
        public string ISPOBack()
        {
            string Msg = "";
            // Returns whatever GetSHDZDSHItemsDetails gives for POBack with an empty second
            // argument.
            Msg = SqlHelper.GetSHDZDSHItemsDetails("POBack", "");
            return Msg;

        }
        /// <summary>
        /// 判断订单时间是否满足条件
        /// </summary>
        /// <param name="VenCode"></param>
        /// <param name="InvCode"></param>
        /// <param name="WorkPoint"></param>
        /// <param name="PODate"></param>
        /// <returns></returns>
        public bool IsDDSX(string VenCode, string InvCode, string WorkPoint, string PODate,string POCode,string Sequence, string DDSX)
        {
            // DDSX is a column name, not a value: it is spliced into both queries as SQL text, so
            // it must name a date-like column of LANTAVIAPurchaseOrder. This first query reads
            // that column for the current line, matched on code and sequence without work point.
            string strSql = $@"select "+ DDSX + " from LANTAVIAPurchaseOrder where POCode=@POCode and Sequence=@Sequence" ;
            object PODateF = SqlHelper.ExecuteScalar(strSql, new SqlParameter("@POCode", POCode ?? ""), new SqlParameter("@Sequence", Sequence ?? ""));
            bool Msg = false;

            // Looks for other released lines of the same vendor, item and work point that still
            // have quantity left and whose DDSX date, formatted yyyy-MM-dd, is earlier than this
            // line's. Quantity left means Quantity above lots created minus rejected minus DNType
            // '2' returns; there is no receipt branch here. Example: an open line dated one day
            // earlier returns true, while lines fully covered by lots do not count.
            string strSql2 = $@"	  SELECT a.ID, a.POCode,a.Sequence,CONVERT(NVARCHAR(15),a.CreateDateTime,23) AS PODate,
                            a.ExtensionID,a.VenCode,ee.VenName,a.InvCode,cc.NGQTY AS RefuseLotQty,dd.returnqty AS BackLotQty,
                            b.InvName,b.InvStd,b.InvUnit,a.Quantity,ISNULL(bb.LotQty,0) AS LotQty ,b.InvDesc,b.ClassCode,isnull(InQuantity,0) as InQuantity,a.WorkPoint as WorkPointCode
                            ,CreatePerson,e.ProjectCode,a.SignBackStatus as SignBackStatus,a.MTIME,isnull(b.EATTRIBUTE2,0) as MINQty
                            ,b.EffectiveDays,b.EffectiveEnable
                            FROM dbo.LANTAVIAPurchaseOrder a
							LEFT JOIN dbo.LANTAVIAExtension e ON a.ExtensionID=e.ID AND a.WorkPoint=e.WorkPoint 
                            LEFT JOIN dbo.LANTAVIAInventory b ON a.InvCode=b.InvCode AND a.WorkPoint=b.WorkPoint
                            LEFT JOIN (
                            SELECT mm.TransCode,mm.TransSequence,sum(isnull(ee.Quantity,0)) LOTQTY  ,ee.WorkPoint
                            FROM LANTAVIAInventoryLot ee
                            left join LANTAVIAInventoryLotDetail mm on ee.LotNo=mm.LotNo
                            WHERE ISNULL(ee.EATTRIBUTE1,'')=''
                             group by mm.TransCode,mm.TransSequence,ee.WorkPoint  ) bb 
                            on a.POCode=bb.TransCode and a.Sequence=bb.TransSequence AND a.WorkPoint=bb.WorkPoint
                            left join (
                            select c.TransCode,c.TransSequence,SUM(ISNULL(a.Quantity,0)) NGQTY,a.WorkPoint
                                    from LANTAVIADeliveryNotice a
                                    left join LANTAVIAInventoryLot b on a.EATTRIBUTE1=b.LotNo
                                    left join LANTAVIAInventoryLotDetail c on b.LotNo=c.LotNo
                                     group by c.TransCode,c.TransSequence,a.WorkPoint,DNType having  a.DNType='3') cc 
                            on a.POCode=cc.TransCode and a.Sequence=cc.TransSequence AND a.WorkPoint=cc.WorkPoint
                            left join (select b.POCode,b.Sequence,sum(isnull(a.Quantity,0)) returnqty ,a.WorkPoint
                            FROM LANTAVIADeliveryNotice a
                            left join LANTAVIAPurchaseOrder b on a.PODetailID=b.PODetailID 
                            group by b.POCode,b.Sequence,a.DNType,a.WorkPoint having  a.DNType='2' ) dd
                            on a.POCode=dd.POCode and a.Sequence=dd.Sequence AND a.WorkPoint=dd.WorkPoint
                            left join LANTAVIAVendor ee on a.VenCode=ee.VenCode and a.WorkPoint=ee.WorkPoint
                           WHERE 1=1 AND a.ReleaseState = '1' and a.Status<>'3' AND a.VenCode = @VenCode and a.InvCode=@InvCode and a.WorkPoint=@WorkPoint and a.Quantity>ISNULL(bb.LOTQTY,0)-isnull(cc.NGQTY,0)-isnull(dd.returnqty,0) 
and format(a."+ DDSX + " , 'yyyy-MM-dd')    < @PODate";

            // The reference date is the value read by the first query, converted with ToDate and
            // formatted yyyy-MM-dd so that it compares as text with the formatted column.
            DataTable dt = SqlHelper.GetDataTableBySql(strSql2, new SqlParameter("@VenCode", VenCode ?? ""), new SqlParameter("@InvCode", InvCode ?? ""), new SqlParameter("@WorkPoint", WorkPoint ?? ""), new SqlParameter("@PODate", (PODateF.ToDate()).ToString("yyyy-MM-dd")));
            if (dt.Rows.Count>0)
            {
                Msg = true;
            }

            return Msg;

        }


        /// <summary>
        /// 最长天数
        /// </summary>
        /// <param name="VenCode"></param>
        /// <param name="InvCode"></param>
        /// <param name="WorkPoint"></param>
        /// <param name="PODate"></param>
        /// <returns></returns>
        public string ISEableDDSX(string VenCode, string InvCode, string WorkPoint, string PODate,string POCode,string Sequence)
        {
            string Msg = string.Empty;
            try
            {
             
                string DDSX = string.Empty;
                // The column name comes from F_Define1 of the first enabled detail under the item
                // whose F_EnCode is DDSX. When none is configured, or it is blank, no check is
                // made and the message stays empty.
                string strS = $@"SELECT a.F_Define1 FROM Sys_SRM_ItemsDetail a 
                           LEFT JOIN Sys_SRM_Items b ON a.F_ItemId = b.F_Id
                            WHERE b.F_EnCode = 'DDSX'  and a.F_EnabledMark='1'";

                DataTable dt = SqlHelper.GetDataTableBySql(strS);
          
                if (dt.Rows.Count > 0)
                {
                    DDSX = dt.Rows[0]["F_Define1"].ToString();
                }
                if (!string.IsNullOrWhiteSpace(DDSX))
                {
                    // A true result means an earlier open line exists, and the refusal asks the
                    // user to create lots for the earlier-dated lines first. Any exception from
                    // either query, including one caused by a bad column name, is caught and its
                    // message returned instead.
                    if (IsDDSX(VenCode, InvCode, WorkPoint, PODate, POCode, Sequence, DDSX))
                    {
                        Msg = "请先生成日期前的数据";
                    }
                }
              
            }
            catch (Exception e)
            {
                Msg = e.Message;
            }

            return Msg;
        }


        /// <summary>
        /// 采购现型界面生码按什么列表控制
        /// </summary>
        /// <returns></returns>
        public DataTable SeachCreateLotOrderByPO()
        {

            // Returns the code, name and two define fields of the enabled CreateLotOrderBy001 row.
            // An empty table means the setting is off or absent.
            string  strSql = "select F_ItemCode,F_ItemName,F_Define1,F_Define2 from [Sys_SRM_ItemsDetail] where F_ItemCode ='CreateLotOrderBy001' and F_EnabledMark='1'" +"";
            DataTable dt = SqlHelper.GetDataTableBySql(strSql);

            return dt;

        }
        /// <summary>
        /// 委外现型界面生码按什么列表控制
        /// </summary>
        /// <returns></returns>
        public DataTable SeachCreateLotOrderByOO()
        {

            // Same lookup for the outsourcing screen, using item code CreateLotOrderBy002. An
            // empty table again means the setting is off or absent.
            string strSql = "select F_ItemCode,F_ItemName,F_Define1,F_Define2 from [Sys_SRM_ItemsDetail] where F_ItemCode ='CreateLotOrderBy002' and F_EnabledMark='1'" + "";
            DataTable dt = SqlHelper.GetDataTableBySql(strSql);

            return dt;

        }

        /// <summary>
        /// 是否存在到货日期和兑现日期
        /// </summary>
        /// <param name="Code"></param>
        /// <param name="Row"></param>
        /// <param name="Type">1是现货2是委外</param>
        /// <returns></returns>
        public bool SeachPoArriveDate(string Code, string Row,string Type)
        {
            bool MSg = false;
            string strSql = string.Empty;

            // Type '1' reads the purchase line. Any other value, not only '2', reads the
            // outsourcing line.
            if (Type=="1")
            {
                strSql = $@"select ArriveDate,DeliveryDate,EATTRIBUTE29 from dbo.LANTAVIAPurchaseOrder where POCode=@Code and Sequence=@Row";
            }
            else
            {
                strSql = $@"select ArriveDate,DeliveryDate,EATTRIBUTE29 from dbo.LANTAVIAOutsourcingOrder where OOCode=@Code and Sequence=@Row";
            }

            DataTable dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter("@Code", Code ?? ""), new SqlParameter("@Row", Row ?? ""));

            // True when any of ArriveDate, DeliveryDate or EATTRIBUTE29 is filled on the first
            // matching row. DBNull converts to an empty string, so a null column counts as empty.
            // Rows[0] throws when the code and row match nothing.
            if ((dt.Rows[0]["ArriveDate"].ToString()!="") || (dt.Rows[0]["DeliveryDate"].ToString() != "")|| (dt.Rows[0]["EATTRIBUTE29"].ToString() != ""))
            {
                MSg = true;
            }

            return MSg;

        }

        #endregion
    }
}
