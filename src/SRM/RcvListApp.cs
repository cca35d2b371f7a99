/*
 * Lists receipt lines from an ERP database reached through four-part names, joined to local
 * reconciliation-detail and PO sign-back tables. The server and database names come from the first
 * Sys_DataBase row whose DBSourceName is 'ERP'. GetRcvLineSubGridJson reads its filters from a
 * JSON object and hands the finished SQL to the repository for paging. ExportRcvLineAll takes the
 * same filters as arguments, without the sign-back filter, uses display aliases and returns the
 * whole result. Both derive a reconciliation status per line and restrict users whose role code is
 * "Vendor" to their own supplier code.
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

namespace AlviZo.Application.SRM
{
    public class RCVListApp : RepositoryFactory<LANTAVIAVendor>
    {


        /// <summary>
        /// 采购管理-送货查询明细
        /// </summary>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        public DataTable GetRcvLineSubGridJson(string queryJson, ref Pagination jqgridparam)
        {
            // Every filter key read below (cPOID, cCode, PurOper, Code, BeginDate, EndDate,
            // IsReceive, VenName, ReleaseState) must be present. A missing key gives a null token,
            // and ToString then throws. The parameter list stays empty because all filter values
            // are written into the SQL text.
            var queryParam = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();


            // The ERP location is read from configuration rows, so the same query text targets
            // whichever database Sys_DataBase names.
            string DBSql = "SELECT DBIpAddress,DBName FROM dbo.Sys_DataBase WHERE DBSourceName='ERP'";
            // Only the first row is used, and at least one must exist or Rows[0] throws.
            DataTable dtBase = SqlHelper.GetDataTableBySql(DBSql);
            string ErpIp = dtBase.Rows[0]["DBIpAddress"].ToString();
            string ErpName = dtBase.Rows[0]["DBName"].ToString();

            // JSQty is ArriveQtyPU minus the PO line's TotalRtnDeductQtyTU: 100 minus 5 gives 95,
            // and it is null if either is null. The status reads unreconciled when ConfirmedQtyTU
            // is 0 with no ICSCANewDetail match, and in progress when it is 0 with a match. It
            // reads complete when received equals confirmed and is non-zero, and null otherwise,
            // so 10 received with 4 confirmed has no status. Sign-back maps 1 or no value to not
            // signed back, and 2, 3, 4 to pending, confirmed, returned.
            var sql3 = @"SELECT RCV.DOCNO cCode ,--到货单号
A41.name cVenName,--供应商编码
po.DocNO cPOID ,--采购单ID
POL.DOCLINENO  ivouchrowno,--采购行号
A7.Name PurOper, --业务员
rcvl.ArrivedTime,--入库时间
rcvl.RcvQtyTU, --入库数量
Item.Code,
Item.Name,
D.Name AS InvUnit,
rcvl.ConfirmedQtyTU,
rcvl.FinallyPriceTC,  --最终价
rcvl.ArriveQtyPU,  --实到数量
rcvl.DescFlexSegments_PubDescSeg14,--重量单位
rcvl.DescFlexSegments_PubDescSeg13,--实称总重
rcvl.DescFlexSegments_PubDescSeg12,--实称单重 
rcvl.TotalNetMnyTC iOriMoney,--立账未税额
rcvl.TotalTaxTC iOriTaxPrice,--立账税额
rcvl.TotalMnyTC ioriSum, --立账价税合计
pol.TotalRtnDeductQtyTU,
rcvl.ArriveQtyPU-pol.TotalRtnDeductQtyTU as JSQty,
CASE WHEN rcvl.ConfirmedQtyTU='0' AND ISNULL(rcsa.DocNO,'')='' THEN '未对账' WHEN rcvl.ConfirmedQtyTU='0' AND ISNULL(rcsa.DocNO,'')<>'' THEN '对账中'WHEN rcvl.RcvQtyTU=rcvl.ConfirmedQtyTU AND rcvl.ConfirmedQtyTU<>'0'  THEN '对账完成'END ststuas
  ,case  when srmpo.signBackstate=1 or ISNULL(srmpo.signBackstate,'')='' then '未回签' WHEN srmpo.signBackstate=2 then '待确认'WHEN srmpo.signBackstate=3 then '已确认'WHEN srmpo.signBackstate=4 then '退回' END as  signBackstate
 FROM [{0}].{1}.dbo.PM_Receivement rcv 
LEFT JOIN [{0}].{1}.dbo.PM_RcvLine rcvl  WITH(NOLOCK) ON rcv.id=rcvl.Receivement AND rcvl.SplitFlag IN (0,1)
LEFT JOIN  [{0}].{1}.dbo.PM_POLine pol WITH(NOLOCK)  ON rcvl.SrcDoc_SrcDocLine_EntityID = pol.id
LEFT JOIN [{0}].{1}.dbo.PM_PurchaseOrder po  WITH(NOLOCK) ON po.ID=pol.PurchaseOrder 
LEFT JOIN [{0}].{1}.dbo.CBO_ItemMaster ii  WITH(NOLOCK) ON ii.id=pol.ItemInfo_ItemID  
LEFT JOIN [{0}].{1}.dbo.CBO_Supplier  sup   WITH(NOLOCK) ON sup .ID=po.SUPPLIER_SUPPLIER  
LEFT JOIN [{0}].{1}.dbo.CBO_Supplier_Trl A41 ON ( sup.ID = A41.ID AND A41.SysMLFlag = 'zh-CN')
left join [{0}].{1}.dbo.[CBO_ItemMaster] as Item on pol.[ItemInfo_ItemID] = Item.[ID]
LEFT JOIN [{0}].{1}.dbo.[Base_UOM] AS C ON ( Item.[CostUOM] = C.[ID] )
LEFT JOIN [{0}].{1}.dbo.[Base_UOM_Trl] AS D ON ( C.[ID] = D.[ID]   AND D.SysMLFlag='zh-CN')
left join [{0}].{1}.dbo.[CBO_Operators] as A6 on (po.PurOper = A6.[ID]) 
left join [{0}].{1}.dbo.[CBO_Operators_Trl] as A7 on (A7.SysMlFlag = 'zh-CN') and (A6.[ID] = A7.[ID])
LEFT JOIN [dbo].[ICSCANewDetail] rcsa ON rcsa.EATTRIBUTE1=rcvl.id  AND rcsa.EATTRIBUTE2=RCV.DOCNO
LEFT JOIN ICSPO_POmain srmpo ON srmpo.pocode=po.DocNO AND srmpo.porow=pol.DOCLINENO
WHERE 1=1

";

            // Filling {0} and {1} turns each ERP table into a four-part name, so any literal brace
            // added to the template must be doubled or Format throws. Because the joins are left
            // joins, a line matched by several ICSCANewDetail rows is repeated once per match.
            sql3 = string.Format(sql3, ErpIp, ErpName);


            // With a blank queryJson no filter is appended, but the vendor restriction below still
            // applies.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["cPOID"].ToString()))
                {
                    // Text filters use LIKE '%value%' and match anywhere in the field. Doubling
                    // quotes keeps the value inside its literal, but % and _ typed in the value
                    // still act as wildcards.
                    sql3 += " and po.DocNO like '%" + queryParam["cPOID"].ToString().Replace("'", "''") + "%' ";
                }

                if (!string.IsNullOrWhiteSpace(queryParam["cCode"].ToString()))
                {
                    sql3 += " and RCV.DOCNO like '%" + queryParam["cCode"].ToString().Replace("'", "''") + "%' ";
                }
                if (!string.IsNullOrWhiteSpace(queryParam["PurOper"].ToString()))
                {
                    sql3 += " and (A7.Name like '%" + queryParam["PurOper"].ToString().Replace("'", "''") + "%' or po.PurOper like '%" + queryParam["PurOper"].ToString().Replace("'", "''") + "%') ";
                }
                if (!string.IsNullOrWhiteSpace(queryParam["Code"].ToString()))
                {
                    sql3 += " and Item.Code like '%" + queryParam["Code"].ToString().Replace("'", "''") + "%' ";
                }
                if (!string.IsNullOrWhiteSpace(queryParam["BeginDate"].ToString()))
                {
                    // Dates arrive as text and are converted by SQL Server. An EndDate with no
                    // time part compares as midnight, so arrivals later that day fall outside the
                    // range.
                    sql3 += " and rcvl.ArrivedTime >= '" + queryParam["BeginDate"].ToString().Replace("'", "''") + "' ";
                }
                if (!string.IsNullOrWhiteSpace(queryParam["EndDate"].ToString()))
                {
                    sql3 += " and rcvl.ArrivedTime <= '" + queryParam["EndDate"].ToString().Replace("'", "''") + "' ";
                }
                // The status CASE is repeated because WHERE cannot see the ststuas alias, so a
                // change to the status rules must be made in the SELECT and in all four filter
                // copies, in both methods. "0" adds nothing, "1" to "3" pick one status, and any
                // other value keeps unreconciled and in-progress rows. Rows with a null status,
                // such as partly confirmed ones, match none of these filters.
                if (!string.IsNullOrWhiteSpace(queryParam["IsReceive"].ToString()))
                {
                    var value = queryParam["IsReceive"].ToString();
                    switch (value)
                    {
                        case "0":
                            break;
                        case "1":
                            sql3 += @" and CASE WHEN rcvl.ConfirmedQtyTU='0' AND ISNULL(rcsa.DocNO,'')='' THEN '未对账' WHEN rcvl.ConfirmedQtyTU='0' AND ISNULL(rcsa.DocNO,'')<>'' THEN '对账中'WHEN rcvl.RcvQtyTU=rcvl.ConfirmedQtyTU AND rcvl.ConfirmedQtyTU<>'0'  THEN '对账完成'END ='未对账' ";
                            break;
                        case "2":
                            sql3 += @" and CASE WHEN rcvl.ConfirmedQtyTU='0' AND ISNULL(rcsa.DocNO,'')='' THEN '未对账' WHEN rcvl.ConfirmedQtyTU='0' AND ISNULL(rcsa.DocNO,'')<>'' THEN '对账中'WHEN rcvl.RcvQtyTU=rcvl.ConfirmedQtyTU AND rcvl.ConfirmedQtyTU<>'0'  THEN '对账完成'END ='对账中' ";
                            break;
                        case "3":
                            sql3 += @" and CASE WHEN rcvl.ConfirmedQtyTU='0' AND ISNULL(rcsa.DocNO,'')='' THEN '未对账' WHEN rcvl.ConfirmedQtyTU='0' AND ISNULL(rcsa.DocNO,'')<>'' THEN '对账中'WHEN rcvl.RcvQtyTU=rcvl.ConfirmedQtyTU AND rcvl.ConfirmedQtyTU<>'0'  THEN '对账完成'END ='对账完成' ";
                            break;
                        default:
                            sql3 += @" and CASE WHEN rcvl.ConfirmedQtyTU='0' AND ISNULL(rcsa.DocNO,'')='' THEN '未对账' WHEN rcvl.ConfirmedQtyTU='0' AND ISNULL(rcsa.DocNO,'')<>'' THEN '对账中'WHEN rcvl.RcvQtyTU=rcvl.ConfirmedQtyTU AND rcvl.ConfirmedQtyTU<>'0'  THEN '对账完成'END in('未对账','对账中') ";
                            break;
                    }
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    sql3 += " and A41.name like '%" + queryParam["VenName"].ToString().Replace("'", "''") + "%' ";
                }
                // "1" to "4" match the stored state exactly, "0" matches rows with no state or
                // state 0, and any other value adds nothing. A row shown as not signed back
                // because it has no ICSPO_POmain match is found with "0", not "1".
                if (!string.IsNullOrWhiteSpace(queryParam["ReleaseState"].ToString()))
                {
                    var value = queryParam["ReleaseState"].ToString();
                    switch (value)
                    {

                        case "1":
                            sql3 += @" and srmpo.SignBackState = '1'";
                            break;
                        case "2":
                            sql3 += @" and srmpo.SignBackState = '2'";
                            break;
                        case "3":
                            sql3 += @" and srmpo.SignBackState = '3'";
                            break;
                        case "0":
                            sql3 += @" and ISNULL(srmpo.signBackstate,'0') = '0'";
                            break;
                        case "4":
                            sql3 += @" and ISNULL(srmpo.signBackstate,'') = '4'";
                            break;

                    }
                }
            }

            // Vendor accounts are limited to the supplier whose code equals their user code,
            // whether or not any filter was supplied.
            if (Code.OperatorProvider.Provider.GetCurrent().RoleEnCode == "Vendor")
            {
                sql3 += " and sup.code='" + (Code.OperatorProvider.Provider.GetCurrent().UserCode ?? string.Empty).Replace("'", "''") + "'";
            }
            // No parameters are bound, so the pager receives finished SQL text, with jqgridparam
            // passed by ref.
            return this.Repository().FindTablePageBySql(sql3.ToString(), parameter.ToArray(), ref jqgridparam);

        }

        /// <summary>
        /// 采购订单导出全部数据
        /// </summary>
        /// <returns></returns>
        public DataTable ExportRcvLineAll(string cPOID, string cCode, string PurOper, string Code, string BeginDate, string EndDate, string IsReceive, string VenName)
        {
            // Each argument is applied only when it is non-blank. Unlike the paged query there is
            // no sign-back filter, no paging and no row limit.
            string F_ParentId = SqlHelper.Organize_F_ParentId(AlviZo.Code.OperatorProvider.Provider.GetCurrent().UserCode);
            List<DbParameter> parameter = new List<DbParameter>();

            string DBSql = "SELECT DBIpAddress,DBName FROM dbo.Sys_DataBase WHERE DBSourceName='ERP'";
            // This uses the same ERP lookup as the paged query and needs at least one row.
            DataTable dtBase = SqlHelper.GetDataTableBySql(DBSql);
            string ErpIp = dtBase.Rows[0]["DBIpAddress"].ToString();
            string ErpName = dtBase.Rows[0]["DBName"].ToString();
            // The joins and status logic match the paged query. The select list uses display
            // aliases, puts sign-back state second and omits TotalRtnDeductQtyTU and JSQty.
            var sql = @"SELECT RCV.DOCNO 入库单号 ,--到货单号
  case  when srmpo.signBackstate=1 or ISNULL(srmpo.signBackstate,'')='' then '未回签' WHEN srmpo.signBackstate=2 then '待确认'WHEN srmpo.signBackstate=3 then '已确认'WHEN srmpo.signBackstate=4 then '退回' END as  回签状态,
A41.name 供应商名称,--供应商编码
po.DocNO 采购订单号 ,--采购单ID
POL.DOCLINENO  采购订单行号,--采购行号
A7.Name 业务员, --业务员
rcvl.ArrivedTime 入库时间,--入库时间
rcvl.RcvQtyTU 入库数量, --入库数量
Item.Code 物料代码 ,
Item.Name 物料名称,
D.Name AS 规格型号,
rcvl.ConfirmedQtyTU 已对账数量,
rcvl.FinallyPriceTC 最终价,  --最终价
rcvl.ArriveQtyPU 实到数量,  --实到数量
rcvl.DescFlexSegments_PubDescSeg14 重量单位,--重量单位
rcvl.DescFlexSegments_PubDescSeg13 实称总重,--实称总重
rcvl.DescFlexSegments_PubDescSeg12 实称单重,--实称单重 
rcvl.TotalMnyTC 实到价税合计, --立账价税合计 
rcvl.TotalNetMnyTC 实到未税额,--立账未税额
rcvl.TotalTaxTC 实到税额,--立账税额
 
CASE WHEN rcvl.ConfirmedQtyTU='0' AND ISNULL(rcsa.DocNO,'')='' THEN '未对账' WHEN rcvl.ConfirmedQtyTU='0' AND ISNULL(rcsa.DocNO,'')<>'' THEN '对账中'WHEN rcvl.RcvQtyTU=rcvl.ConfirmedQtyTU AND rcvl.ConfirmedQtyTU<>'0'  THEN '对账完成'END 对账状态
 FROM [{0}].{1}.dbo.PM_Receivement rcv 
LEFT JOIN [{0}].{1}.dbo.PM_RcvLine rcvl  WITH(NOLOCK) ON rcv.id=rcvl.Receivement AND rcvl.SplitFlag IN (0,1)
LEFT JOIN  [{0}].{1}.dbo.PM_POLine pol WITH(NOLOCK)  ON rcvl.SrcDoc_SrcDocLine_EntityID = pol.id
LEFT JOIN [{0}].{1}.dbo.PM_PurchaseOrder po  WITH(NOLOCK) ON po.ID=pol.PurchaseOrder 
LEFT JOIN [{0}].{1}.dbo.CBO_ItemMaster ii  WITH(NOLOCK) ON ii.id=pol.ItemInfo_ItemID  
LEFT JOIN [{0}].{1}.dbo.CBO_Supplier  sup   WITH(NOLOCK) ON sup .ID=po.SUPPLIER_SUPPLIER  
LEFT JOIN [{0}].{1}.dbo.CBO_Supplier_Trl A41 ON ( sup.ID = A41.ID AND A41.SysMLFlag = 'zh-CN')
left join [{0}].{1}.dbo.[CBO_ItemMaster] as Item on pol.[ItemInfo_ItemID] = Item.[ID]
LEFT JOIN [{0}].{1}.dbo.[Base_UOM] AS C ON ( Item.[CostUOM] = C.[ID] )
LEFT JOIN [{0}].{1}.dbo.[Base_UOM_Trl] AS D ON ( C.[ID] = D.[ID]   AND D.SysMLFlag='zh-CN')
left join [{0}].{1}.dbo.[CBO_Operators] as A6 on (po.PurOper = A6.[ID]) 
left join [{0}].{1}.dbo.[CBO_Operators_Trl] as A7 on (A7.SysMlFlag = 'zh-CN') and (A6.[ID] = A7.[ID])
LEFT JOIN [dbo].[ICSCANewDetail] rcsa ON rcsa.EATTRIBUTE1=rcvl.id  AND rcsa.EATTRIBUTE2=RCV.DOCNO
LEFT JOIN ICSPO_POmain srmpo ON srmpo.pocode=po.DocNO AND srmpo.porow=pol.DOCLINENO
WHERE 1=1";

            // The same brace-doubling rule applies to this template.
            sql = string.Format(sql, ErpIp, ErpName);
            if (!string.IsNullOrWhiteSpace(cPOID))
                sql = sql + " and po.DocNO like '%" + cPOID.Replace("'", "''") + "%'";
            if (!string.IsNullOrWhiteSpace(cCode))
                sql = sql + " and RCV.DOCNO like '%" + cCode.Replace("'", "''") + "%'";
            if (!string.IsNullOrWhiteSpace(PurOper))
                sql = sql + " and (A7.Name like '%" + PurOper.Replace("'", "''") + "%' or po.PurOper like '%" + PurOper.Replace("'", "''") + "%')";
            if (!string.IsNullOrWhiteSpace(Code))
                sql = sql + " and Item.Code like '%" + Code.Replace("'", "''") + "%'";
            if (!string.IsNullOrWhiteSpace(BeginDate))
                sql = sql + " and rcvl.ArrivedTime >= '" + BeginDate.Replace("'", "''") + "'";
            if (!string.IsNullOrWhiteSpace(EndDate))
                sql = sql + " and rcvl.ArrivedTime <= '" + EndDate.Replace("'", "''") + "'";



            // This uses the same mapping as the paged query: "0" adds nothing, "1" to "3" choose
            // one status, and any other value keeps the first two.
            if (!string.IsNullOrWhiteSpace(IsReceive))
            {
                var value = IsReceive;
                switch (value)
                {
                    case "0":
                        break;
                    case "1":
                        sql += @" and CASE WHEN rcvl.ConfirmedQtyTU='0' AND ISNULL(rcsa.DocNO,'')='' THEN '未对账' WHEN rcvl.ConfirmedQtyTU='0' AND ISNULL(rcsa.DocNO,'')<>'' THEN '对账中'WHEN rcvl.RcvQtyTU=rcvl.ConfirmedQtyTU AND rcvl.ConfirmedQtyTU<>'0'  THEN '对账完成'END ='未对账' ";
                        break;
                    case "2":
                        sql += @" and CASE WHEN rcvl.ConfirmedQtyTU='0' AND ISNULL(rcsa.DocNO,'')='' THEN '未对账' WHEN rcvl.ConfirmedQtyTU='0' AND ISNULL(rcsa.DocNO,'')<>'' THEN '对账中'WHEN rcvl.RcvQtyTU=rcvl.ConfirmedQtyTU AND rcvl.ConfirmedQtyTU<>'0'  THEN '对账完成'END ='对账中' ";
                        break;
                    case "3":
                        sql += @" and CASE WHEN rcvl.ConfirmedQtyTU='0' AND ISNULL(rcsa.DocNO,'')='' THEN '未对账' WHEN rcvl.ConfirmedQtyTU='0' AND ISNULL(rcsa.DocNO,'')<>'' THEN '对账中'WHEN rcvl.RcvQtyTU=rcvl.ConfirmedQtyTU AND rcvl.ConfirmedQtyTU<>'0'  THEN '对账完成'END ='对账完成' ";
                        break;
                    default:
                        sql += @" and CASE WHEN rcvl.ConfirmedQtyTU='0' AND ISNULL(rcsa.DocNO,'')='' THEN '未对账' WHEN rcvl.ConfirmedQtyTU='0' AND ISNULL(rcsa.DocNO,'')<>'' THEN '对账中'WHEN rcvl.RcvQtyTU=rcvl.ConfirmedQtyTU AND rcvl.ConfirmedQtyTU<>'0'  THEN '对账完成'END in('未对账','对账中') ";
                        break;
                }
            }
            if (!string.IsNullOrWhiteSpace(VenName))
                sql = sql + " and A41.name like '%" + VenName.Replace("'", "''") + "%'";


            // The same Vendor restriction applies here, independent of the filter arguments.
            if (AlviZo.Code.OperatorProvider.Provider.GetCurrent().RoleEnCode == "Vendor")
            {
                sql = sql + " and sup.code='" + (AlviZo.Code.OperatorProvider.Provider.GetCurrent().UserCode ?? string.Empty).Replace("'", "''") + "'";
            }

            DataTable dt = AlviZo.Data.Extensions.SqlHelper.GetDataTableBySql(sql);

            return dt;

        }
    }
}
