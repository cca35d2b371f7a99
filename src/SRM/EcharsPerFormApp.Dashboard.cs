/*
 * Builds SQL Server queries for a purchasing dashboard: one paged grid that joins each
 * purchase-order row with lot, ASN, arrival, CA and invoice totals, plus fixed aggregate queries
 * for charts. Each method builds its SQL as a string, runs it through the repository or SqlHelper,
 * and returns a DataTable. The grid and the inventory list read the current operator and limit
 * rows to that operator's WorkPoints unless the role code is "admin". The grid also limits vendor
 * roles to their own orders. The chart methods take no input, work out their date windows from
 * GETDATE() on the server, and return null both for an empty result and for any exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Domain.ViewModel;
using AlviZo.Repository;

namespace AlviZo.Application.SRM
{
    public partial class EcharsPerFormApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// Returns one page of the purchase-order tracking grid. jqgridparam carries paging in and
        /// is passed by ref, so FindTablePageBySql can write back into it. Each filter is appended
        /// as an AND clause after the fixed WHERE 1=1, so every filter is optional and they can be
        /// added in any order.
        /// </summary>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {
            DataTable data = new DataTable();
            var queryParam = queryJson.ToJObject();
            // Each parameter added here is matched by name to an @ placeholder appended to strSql,
            // so every Append that introduces a placeholder must be paired with its Add.
            List<DbParameter> dbParameter = new List<DbParameter>();
            
            // wqty is ordered quantity minus lot quantity, and asnwqty is ordered quantity minus
            // ASN planned quantity. For example, Quantity 100, LOTQTY 60 and PLANQTY 40 give wqty
            // 40 and asnwqty 60. ISNULL turns a missing joined row into 0, so unmatched orders
            // still appear. Subqueries b and c are grouped per order row, while d is grouped per
            // order code only. Subqueries e and f also group by DocNo, so one order row can appear
            // once for each CA or invoice document.
            StringBuilder strSql = new StringBuilder("SELECT a.POCode,a.PORow,a.MTIME,a.VenName,a.VenCode,a.CreatePerson,a.InvCode,a.Quantity,ISNULL(a.Quantity,0)-ISNULL(b.LOTQTY,0) AS wqty,ISNULL(b.LOTQTY,0) AS Yqty,\r\n                        ISNULL(c.PLANQTY,0)AS PLANQTY,ISNULL(a.Quantity,0)-ISNULL(c.PLANQTY,0) AS asnwqty,ISNULL(d.iQuantity,0)AS iQuantity,ISNULL(e.qty,0)AS qty,ISNULL(e.RQty,0)AS RQty,e.DocNo as CADocNo,ISNULL(f.INVqty,0) AS INVqty,f.DocNo as InvDocNo,f.PaperNo,a.WorkPoint\r\n                        FROM dbo.ICSPO_PoMain a\r\n                        LEFT JOIN \r\n                        (SELECT ISNULL(SUM(LOTQTY),0) AS LOTQTY,TransNO,TransLine,WorkPoint FROM  dbo.ICSITEMLot GROUP BY TransNO,TransLine,WorkPoint) b ON a.POCode=b.TransNO AND a.PORow=b.TransLine AND a.WorkPoint=b.WorkPoint\r\n                        LEFT JOIN (SELECT SUM(b.PLANQTY)AS PLANQTY,c.TransNO,c.TransLine FROM dbo.ICSASN a\r\n                                   LEFT JOIN dbo.ICSASNDETAIL b ON a.STNO=b.STNO AND a.WorkPoint=b.WorkPoint\r\n                                   LEFT JOIN dbo.ICSITEMLot c ON b.LOTNO=c.LotNO AND b.WorkPoint=c.WorkPoint\r\n                                   GROUP BY c.TransNO,c.TransLine)c ON c.TransNO=a.poCode AND c.TransLine=a.PORow\r\n                        LEFT JOIN ( SELECT SUM(iQuantity) AS iQuantity,POCode FROM  dbo.ICSPOArrive GROUP BY POCode) d ON a.POCode=d.POCode\r\n                        LEFT JOIN (SELECT SUM(CONVERT(decimal(18,2),b.qty )) AS qty,SUM(ISNULL(CAST(c.YRKQty AS DECIMAL(18,2)),0)) AS RQty, c.POCode,c.PORow,a.DocNo  FROM ICSCA a\r\n                                   LEFT JOIN ICSCADetail b ON a.DocNo = b.DocNo AND a.WorkPoint = b.WorkPoint\r\n\t\t\t\t\t\t           LEFT JOIN view_PoMain c ON b.Src_ASNDocNo =c.DNNO and b.Src_ASNDocLineNo=c.DNLine\r\n\t\t\t\t\t               GROUP BY  c.POCode,c.PORow,a.DocNo) e ON a.POCode=e.POCode AND a.PORow=e.PORow\r\n                        LEFT JOIN (SELECT SUM(CONVERT(decimal(18,2),a.qty )) AS INVqty,SUM(ISNULL(CAST(b.YRKQty AS DECIMAL(18,2)),0)) AS INVRQty, b.POCode,b.PORow,c.DocNo,PaperNo FROM LANTAVIAInvoiceDetail a\r\n                                  left JOIN view_PoMain b ON a.ASNNo = b.DNNO AND a.InvCode = b.InvCode  and a.ASNLine=b.DNLine        \r\n                                  left join LANTAVIAInvoice c on a.DocNo=c.DocNo     and a.WorkPoint=c.WorkPoint\r\n\t\t\t\t\t\t          GROUP BY b.POCode,b.PORow,c.DocNo,PaperNo ) f ON a.POCode=f.POCode AND a.PORow=f.PORow \r\n                        Where 1=1 ");
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["POCode"].ToString()))
                {
                    // A LIKE with '%' on both sides matches the value anywhere in the order code.
                    // The value is bound as a parameter, so its text is not parsed as SQL, but %
                    // or _ typed inside it still act as wildcards.
                    strSql.Append(" and a.POCode like '%' + @POCode + '%' ");
                    dbParameter.Add(new SqlParameter("@POCode", queryParam["POCode"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["STNO"].ToString()))
                {
                    strSql.Append(" and c.STNO like '%' + @STNO + '%' ");
                    dbParameter.Add(new SqlParameter("@STNO", queryParam["STNO"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["Ca"].ToString()))
                {
                    // Ca filters on the document number from join e. Because e is a LEFT JOIN, a
                    // non-empty Ca also drops orders that have no CA document.
                    strSql.Append(" and e.DocNo like '%' + @Ca + '%' ");
                    dbParameter.Add(new SqlParameter("@Ca", queryParam["Ca"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["CreatePerson"].ToString()))
                {
                    strSql.Append(" and a.CreatePerson like '%' + @CreatePerson + '%' ");
                    dbParameter.Add(new SqlParameter("@CreatePerson", queryParam["CreatePerson"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["InvDocNo"].ToString()))
                {
                    // InvDocNo works the same way against the invoice document number from join f.
                    strSql.Append(" and f.DocNo like '%' + @InvDocNo + '%' ");
                    dbParameter.Add(new SqlParameter("@InvDocNo", queryParam["InvDocNo"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["BegionTime"].ToString()))
                {
                    // The begin and end values are sent as strings and compared inclusively
                    // against MTIME, so SQL Server converts them for the comparison.
                    strSql.Append(" and a.MTIME >= @BegionTime ");
                    dbParameter.Add(new SqlParameter("@BegionTime", queryParam["BegionTime"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["EndTime"].ToString()))
                {
                    strSql.Append(" and a.MTIME <= @EndTime ");
                    dbParameter.Add(new SqlParameter("@EndTime", queryParam["EndTime"].ToString()));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["Status"].ToString()))
                {
                    // Status code 0 keeps rows whose ASN planned quantity differs from the ordered
                    // quantity. Codes 2 and 3 keep rows that have a CA or invoice document, and
                    // codes 4 and 5 keep rows without one. Any other value adds no clause.
                    string yy = queryParam["Status"].ToString();
                    if (yy == "0")
                        strSql.Append(" and ISNULL(a.Quantity,0)-ISNULL(c.PLANQTY,0)<>0");
                    else if (yy == "1")
                        strSql.Append(" and c.STNO is not null");
                    else if (yy == "2")
                        strSql.Append(" and  e.DocNo IS NOT NULL ");
                    else if (yy == "3")
                        strSql.Append(" and f.DocNo IS NOT NULL");
                    else if (yy == "4")
                        strSql.Append(" and e.DocNo is NULL");
                    else if (yy == "5")
                        strSql.Append(" and f.DocNo is NULL");

                }

            }
            // Location holds a comma-separated list that is written straight into the IN list.
            // TrimEnd removes a trailing comma so the list does not end in an empty item.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                strSql.Append(" and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")");
            }
            // This check is separate from the admin check, so a role code containing "Vendor" is
            // also limited to orders whose VenCode belongs to a vendor row, at the same WorkPoint,
            // whose cVenName equals the login user name. A null user name is sent as an empty
            // string.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                strSql.Append(" and a.VenCode  in (SELECT cVenCode FROM LANTAVIAVendor where cVenName =@UserName AND WorkPoint=a.WorkPoint)");
                dbParameter.Add(new SqlParameter("@UserName", OperatorProvider.Provider.GetCurrent().UserName ?? string.Empty));
            }
            return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Returns inventory codes and names, headed by one row in which both columns are empty
        /// strings.
        /// </summary>
        public DataTable GetInvCode()
        {
            string loc = OperatorProvider.Provider.GetCurrent().Location;
            string strSql = @"select '' as InvCode,'' as InvName 
            union all
            SELECT InvCode,InvName FROM LANTAVIAInventory";
            string RoleEnCode = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            if (RoleEnCode != "admin")
            {
                // The WHERE is appended after the UNION ALL, so it filters only the second SELECT
                // and the empty leading row is kept whatever the WorkPoint.
                strSql += " where WorkPoint in(" + loc.TrimEnd(',') + ")";
            }
            DataTable dt = SqlHelper.GetDataTableBySql(strSql);
            return dt;
        }

        /// <summary>
        /// Returns purchase totals for the current year and the three years before it, newest
        /// first, divided by 10000 and cast to two decimals. The recursive CTE starts at Y, adds
        /// Y-1, Y-2 and Y-3, and stops because Y-3 is not greater than Y-3. Years with no orders
        /// still appear with 0 through the LEFT JOIN and COALESCE.
        /// </summary>
        public DataTable GetNCGJE()
        {
            try
            {
                string str = @"DECLARE @CurrentYear INT = YEAR(GETDATE()); -- 获取当前年份  
  
-- 使用CTE（公用表表达式）来生成近四年的年份列表  
WITH Years AS (  
    SELECT @CurrentYear AS YearValue  
    UNION ALL  
    SELECT YearValue - 1 FROM Years WHERE YearValue > @CurrentYear - 3  
),  
-- 使用CTE来计算每年的采购金额总和  
PurchaseTotals AS (  
    SELECT  
        y.YearValue,  
       CAST(SUM(COALESCE(p.UnitPrice*p.Quantity, 0))/10000 AS DECIMAL(16,2))  AS TotalPurchaseAmount 
    FROM  
        Years y  
    LEFT JOIN  
        LANTAVIAPurchaseOrder p ON p.MTIME >= DATEFROMPARTS(y.YearValue, 1, 1)  
                           AND p.MTIME < DATEFROMPARTS(y.YearValue + 1, 1, 1)  
    GROUP BY  
        y.YearValue  
)  
-- 选择结果  
SELECT *  
FROM PurchaseTotals  
ORDER BY YearValue DESC;

 ";

                DataTable dt = this.Repository().FindTableBySql(str.ToString());
                if (dt != null && dt.Rows.Count > 0)
                {
                    return dt;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex) { return null; }
        }
        /// <summary>
        /// Returns totals for the six months ending with the current month, oldest first, divided
        /// by 10000.0 and rounded to two places. ROW_NUMBER over six rows of sys.all_objects yields
        /// 1 to 6, which become month offsets -5 to 0 from GETDATE(). Months with no orders still
        /// appear with 0. Orders are matched to a month by the YEAR and MONTH of MTIME.
        /// </summary>
        public DataTable GetYCGJE()
        {
            try
            {
                string str = @"-- 创建一个包含过去6个月（包括当前月）的月份和年份的CTE  
;WITH MonthsCTE AS (  
    SELECT  
        YEAR(DATEADD(MONTH, -6 + ROW_NUMBER() OVER (ORDER BY (SELECT NULL)), GETDATE())) AS YearValue,  
        MONTH(DATEADD(MONTH, -6 + ROW_NUMBER() OVER (ORDER BY (SELECT NULL)), GETDATE())) AS MonthValue  
    FROM  
        (SELECT TOP 6 * FROM sys.all_objects ORDER BY object_id) AS x  -- 使用系统表生成数字序列，这里只需要6行  
)  
-- 左连接采购订单表到月份CTE  
SELECT  
    m.YearValue,  
    m.MonthValue,  
    ISNULL(ROUND(SUM(COALESCE(p.UnitPrice * p.Quantity, 0)) / 10000.0, 2), 0) AS TotalPurchaseAmountInThousands  
FROM  
    MonthsCTE m  
LEFT JOIN  
    LANTAVIAPurchaseOrder p ON YEAR(p.MTIME) = m.YearValue AND MONTH(p.MTIME) = m.MonthValue  
GROUP BY  
    m.YearValue,  
    m.MonthValue  
ORDER BY  
    m.YearValue,  
    m.MonthValue;

 ";

                DataTable dt = this.Repository().FindTableBySql(str.ToString());
                if (dt != null && dt.Rows.Count > 0)
                {
                    return dt;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex) { return null; }
        }



        /// <summary>
        /// Returns up to ten inventory names with the largest purchase amounts in the current
        /// calendar year, each with its share of the year's total as a percentage to two decimals.
        /// For example, amounts of 300 and 100 give shares of 75.00 and 25.00. Orders are grouped
        /// by InvName after a LEFT JOIN on InvCode and WorkPoint, so orders with no matching
        /// inventory row fall into a single group with a null name.
        /// </summary>
        public DataTable GetWLCGJEZB()
        {
            try
            {
                string str = @"WITH YearlyPurchases AS (  
    SELECT  
        b.InvName,  
		 CAST(SUM(COALESCE(UnitPrice*Quantity, 0)) AS DECIMAL(16,2))  AS TotalPurchaseAmount 
    FROM  
        LANTAVIAPurchaseOrder a
		LEFT JOIN dbo.LANTAVIAInventory b ON a.InvCode=b.InvCode AND a.WorkPoint=b.WorkPoint
		 
    WHERE  
        YEAR(a.MTIME) = YEAR(GETDATE())  
    GROUP BY  
        InvName  
),  
TotalYearlyPurchase AS (  
    SELECT  
        SUM(TotalPurchaseAmount) AS Total  
    FROM  
        YearlyPurchases  
),  
MaterialPurchaseShares AS (  
    SELECT  
        yp.InvName,  
        yp.TotalPurchaseAmount,  
        CAST((yp.TotalPurchaseAmount * 100.0) / t.Total AS DECIMAL(16,2))  AS SharePercentage  
    FROM  
        YearlyPurchases yp  
    CROSS JOIN  
        TotalYearlyPurchase t  
)  
SELECT TOP 10  
    MaterialPurchaseShares.InvName,  
    TotalPurchaseAmount,
	SharePercentage
FROM  
    MaterialPurchaseShares  
ORDER BY  
    SharePercentage DESC;

 ";

                DataTable dt = this.Repository().FindTableBySql(str.ToString());
                if (dt != null && dt.Rows.Count > 0)
                {
                    return dt;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex) { return null; }
        }

        /// <summary>
        /// Works like GetWLCGJEZB, but groups by vendor name after joining on VenCode and
        /// WorkPoint. Orders with no matching vendor row therefore share one group with a null
        /// name.
        /// </summary>
        public DataTable GetGYSCGJEZB()
        {
            try
            {
                string str = @"WITH YearlyPurchases AS (  
    SELECT  
        b.VenName,  
		 CAST(SUM(COALESCE(UnitPrice*Quantity, 0)) AS DECIMAL(16,2))  AS TotalPurchaseAmount 
    FROM  
        LANTAVIAPurchaseOrder a
		LEFT JOIN dbo.LANTAVIAVendor b ON a.VenCode=b.VenCode AND a.WorkPoint=b.WorkPoint
		 
    WHERE  
        YEAR(a.MTIME) = YEAR(GETDATE())  
    GROUP BY  
        VenName  
),  
TotalYearlyPurchase AS (  
    SELECT  
        SUM(TotalPurchaseAmount) AS Total  
    FROM  
        YearlyPurchases  
),  
MaterialPurchaseShares AS (  
    SELECT  
        yp.VenName,  
        yp.TotalPurchaseAmount,  
        CAST((yp.TotalPurchaseAmount * 100.0) / t.Total AS DECIMAL(16,2))  AS SharePercentage  
    FROM  
        YearlyPurchases yp  
    CROSS JOIN  
        TotalYearlyPurchase t  
)  
SELECT TOP 10  
    MaterialPurchaseShares.VenName,  
    TotalPurchaseAmount,
	SharePercentage
FROM  
    MaterialPurchaseShares  
ORDER BY  
    SharePercentage DESC;


 ";

                DataTable dt = this.Repository().FindTableBySql(str.ToString());
                if (dt != null && dt.Rows.Count > 0)
                {
                    return dt;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex) { return null; }
        }

        /// <summary>
        /// For each calendar month from six months before today, returns the sum of UnitPrice, the
        /// previous month's sum, and the difference between them, ordered by year and month. The
        /// previous month is found where Year is equal and Month is one less. For example, a sum of
        /// 500 after 400 gives CostReduction 100. When no such row exists, the previous amount is 0
        /// and CostReduction equals the month's own sum.
        /// </summary>
        public DataTable GetCGJBE()
        {
            try
            {
                string str = @";WITH MonthlyPurchases AS (  
    SELECT  
        YEAR(MTIME) AS Year,  
        MONTH(MTIME) AS Month,  
        SUM(UnitPrice) AS TotalMonthlyAmount  
    FROM  
        dbo.LANTAVIAPurchaseOrder  
    WHERE  
        MTIME >= DATEADD(MONTH, -6, CAST(GETDATE() AS DATE))  
    GROUP BY  
        YEAR(MTIME),  
        MONTH(MTIME)  
),  
MonthlySavings AS (  
    SELECT  
        a.Year,  
        a.Month,  
        a.TotalMonthlyAmount,  
        ISNULL((SELECT b.TotalMonthlyAmount  
                FROM MonthlyPurchases b  
                WHERE b.Year = a.Year AND b.Month = a.Month - 1), 0) AS PreviousMonthAmount,  
        (a.TotalMonthlyAmount - ISNULL((SELECT b.TotalMonthlyAmount  
                                        FROM MonthlyPurchases b  
                                        WHERE b.Year = a.Year AND b.Month = a.Month - 1), 0)) AS CostReduction  
    FROM  
        MonthlyPurchases a  
)  
SELECT  
    Year,  
    Month,  
    TotalMonthlyAmount,  
    PreviousMonthAmount,  
    CostReduction  
FROM  
    MonthlySavings  
ORDER BY  
    Year,  
    Month;

 ";

                DataTable dt = this.Repository().FindTableBySql(str.ToString());
                if (dt != null && dt.Rows.Count > 0)
                {
                    return dt;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex) { return null; }
        }

        /// <summary>
        /// Returns five rows, each with a literal status label and the order quantity created
        /// within the last month, plus a percentage of the TotalOrders sum, sorted by quantity
        /// descending. The first two rows filter directly on ReleaseState '0' and Status '3'. The
        /// last three rows follow order lines through lot detail and ASN detail, and the last two
        /// also through delivery notice. Rows are sorted into those three by whether the ASN or
        /// delivery notice row is missing. ISNULL gives a percentage of 0 when the total is null.
        /// </summary>
        public DataTable GetCGSDZT()
        {
            try
            {
                string str = @"-- 假设您有一个名为'OrderDate'的字段来表示订单的日期  
DECLARE @StartDate DATE = DATEADD(MONTH, -1, GETDATE());  
  
-- 定义一个CTE来计算每种状态在近一个月内的总订单数量  
WITH StatusSums AS (  
    SELECT '审核未发布的' AS Status, ISNULL(SUM(Quantity),0) AS Quantity  
    FROM dbo.LANTAVIAPurchaseOrder  
    WHERE ReleaseState = '0' AND CreateDateTime >= @StartDate  
  
    UNION ALL  
  
    SELECT '关闭的' AS Status, ISNULL(SUM(Quantity),0)  
    FROM dbo.LANTAVIAPurchaseOrder  
    WHERE Status = '3' AND CreateDateTime >= @StartDate -- 假设Status字段也在这个表中  
  
    UNION ALL  
  
    SELECT '已发布未送货的' AS Status, ISNULL(SUM(a.Quantity),0)
    FROM dbo.LANTAVIAPurchaseOrder a  
    LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.POCode = b.TransCode AND a.Sequence = b.TransSequence  
    LEFT JOIN dbo.ICSASNDetail c ON b.LotNo = c.LotNo AND b.WorkPoint = c.WorkPoint  
    WHERE a.ReleaseState = '1' AND c.ASNCode IS NULL AND a.CreateDateTime >= @StartDate  
  
    UNION ALL  
  
    SELECT '已送货未到货的' AS Status, ISNULL(SUM(a.Quantity),0)  
    FROM dbo.LANTAVIAPurchaseOrder a  
    LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.POCode = b.TransCode AND a.Sequence = b.TransSequence  
    LEFT JOIN dbo.ICSASNDetail c ON b.LotNo = c.LotNo AND b.WorkPoint = c.WorkPoint  
    LEFT JOIN dbo.LANTAVIADeliveryNotice d ON c.ASNCode = d.ASNCode AND c.WorkPoint = d.WorkPoint  
    WHERE a.ReleaseState = '1' AND d.DNCode IS NULL AND a.CreateDateTime >= @StartDate  
  
    UNION ALL  
  
    SELECT '已到货的' AS Status, ISNULL(SUM(a.Quantity),0)  
    FROM dbo.LANTAVIAPurchaseOrder a  
    LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.POCode = b.TransCode AND a.Sequence = b.TransSequence  
    LEFT JOIN dbo.ICSASNDetail c ON b.LotNo = c.LotNo AND b.WorkPoint = c.WorkPoint  
    LEFT JOIN dbo.LANTAVIADeliveryNotice d ON c.ASNCode = d.ASNCode AND c.WorkPoint = d.WorkPoint  
    WHERE a.ReleaseState = '1' AND d.DNCode IS NOT NULL AND a.CreateDateTime >= @StartDate  
),  
TotalOrders AS (  
    SELECT SUM(Quantity) AS TotalQuantity  
    FROM (  
        SELECT Quantity FROM dbo.LANTAVIAPurchaseOrder  
        WHERE CreateDateTime >= @StartDate  
        UNION ALL  
        -- 注意：这里我们不再需要按Status或ReleaseState过滤，因为我们只想要近一个月的总订单数  
        SELECT a.Quantity  
        FROM dbo.LANTAVIAPurchaseOrder a  
        LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.POCode = b.TransCode AND a.Sequence = b.TransSequence  
        LEFT JOIN dbo.ICSASNDetail c ON b.LotNo = c.LotNo AND b.WorkPoint = c.WorkPoint  
        WHERE a.CreateDateTime >= @StartDate AND (a.ReleaseState = '0' OR a.ReleaseState = '1')  
        -- 注意：这里我们简化了连接，因为只需要计算总数量，不需要具体的状态过滤  
    ) AS AllOrders  
)  
  
-- 计算每种状态的百分比  
SELECT   
    s.Status,  
    s.Quantity,  
    ISNULL(CAST(s.Quantity * 100.0 / t.TotalQuantity AS DECIMAL(5, 2)),0) AS Percentage  
FROM   
    StatusSums s  
CROSS JOIN   
    TotalOrders t  
ORDER BY   
    s.Quantity DESC;  
  
-- 注意：在计算TotalOrders时，我简化了子查询以避免重复计算，因为我们只需要近一个月的总订单数  
-- 并且这个总数应该包括所有相关的订单，无论它们的状态如何

 

 ";

                DataTable dt = this.Repository().FindTableBySql(str.ToString());
                if (dt != null && dt.Rows.Count > 0)
                {
                    return dt;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex) { return null; }
        }

        /// <summary>
        /// Returns two rows, each tagged with a literal label in the type column. The first counts
        /// distinct vendor codes whose MTIME falls in the last six months, and the second counts
        /// those in the last month.
        /// </summary>
        public DataTable GetGYSTZ()
        {
            try
            {
                string str = @"
    (SELECT COUNT(DISTINCT VenCode) AS Qty,'供应商总数' AS type FROM dbo.LANTAVIAVendor WHERE MTIME >= DATEADD(MONTH, -6, GETDATE()))  UNION ALL
    
    (SELECT COUNT(DISTINCT VenCode)AS Qty,'新进供应商数量' FROM dbo.LANTAVIAVendor WHERE MTIME >= DATEADD(MONTH, -1, GETDATE())) 

 ";

                DataTable dt = this.Repository().FindTableBySql(str.ToString());
                if (dt != null && dt.Rows.Count > 0)
                {
                    return dt;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex) { return null; }
        }

        /// <summary>
        /// Looks at orders with MTIME in the last three months and counts orders for each inventory
        /// code and vendor pair. It keeps only pairs ordered more than once, then sums those counts
        /// per vendor. For example, a vendor with item X ordered three times, item Y twice and item
        /// Z once gets qty 5, because Z's single order is dropped.
        /// </summary>
        public DataTable GetWLCFCGBL()
        {
            try
            {
                string str = @"SELECT VenCode,SUM( purchase_frequency) AS qty FROM ( SELECT   
    InvCode,  
	VenCode,
    COUNT(*) AS purchase_frequency  
FROM   
      dbo.LANTAVIAPurchaseOrder

WHERE   
    MTIME >= DATEADD(MONTH, -3, GETDATE())  

GROUP BY   
    InvCode , 
	VenCode	
)aa WHERE purchase_frequency>1
GROUP BY VenCode


 ";

                DataTable dt = this.Repository().FindTableBySql(str.ToString());
                if (dt != null && dt.Rows.Count > 0)
                {
                    return dt;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex) { return null; }
        }
    }
}
