using AlviZo.Code;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using System;
using System.Data;
using System.Linq;

namespace AlviZo.Application.SRM
{
    public partial class EcharsPerFormApp : RepositoryFactory<LANTAVIAVendor>
    {

        public DataTable GetPoPriceSumSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue,string radios)
        {
            try
            {
                String sql = string.Empty;
                // When radios is not 日, 周 or 月, sql stays empty, the query has nothing to run, and
                // the method returns null or whatever FindTableBySql gives for an empty command.
                // The day series runs from @StartDate to @EndDate inclusive, one row per day. Each
                // key is a yyyy-mm-dd string (style 23), compared with mtime converted the same
                // way.
                if (radios == "日")
                {
                    sql = @"DECLARE @StartDate DATE = '{0}'    
                            DECLARE @EndDate DATE = '{1}'    
                            DECLARE @cols AS NVARCHAR(MAX),  
                                    @query  AS NVARCHAR(MAX);  
  
                                                        ;WITH DateRanges AS (  
                                SELECT   
                                    DateValue = @StartDate  
                                UNION ALL  
                                SELECT   
                                    DATEADD(DAY, 1, DateValue)  
                                FROM DateRanges  
                                WHERE DateValue < @EndDate  
                            )  
                            SELECT   
                                    CONVERT(NVARCHAR(20),DateValue,23)     AS WeekNumber
                            INTO #AllDates  
                            FROM DateRanges  
                            OPTION (MAXRECURSION 0);  


                               SELECT ISNULL(SUM(UnitPrice*b.Quantity),0) AS UnitPrice,b.VenCode,a.WeekNumber INTO #tempcccc  FROM #AllDates  a
                                LEFT JOIN  LANTAVIAPurchaseOrder b ON   a.WeekNumber=CONVERT(NVARCHAR(20),b.mtime,23)  ";

                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        // The item filter is appended to the LEFT JOIN's ON clause, not to a
                        // WHERE. Days with no matching order still keep a row, with a null
                        // VenCode, and the IS NOT NULL filters below drop those rows.
                        sql = sql + " and b.InvCode in (" + SqlInList(InvName) + ") ";
                    }
                    // #tEMPDDDD lists the vendors and #tEMPEEE lists the periods seen. Crossing
                    // the two with ON 1=1 gives every vendor a row for every period, with zero
                    // where there was no amount, so chart series line up. TypeCount and WeekCount
                    // repeat the two sizes on every row. Row count = TypeCount × WeekCount, for
                    // example 3 vendors × 7 days = 21 rows.
                    sql = sql + @" GROUP BY a.WeekNumber,b.VenCode ORDER BY a.WeekNumber   ASC

                    SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL
 
                    SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL
  
                    SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.UnitPrice,0)UnitPrice
                    ,  (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount
                    ,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1  
                    LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber 
                    WHERE kk.VenCode IS NOT null GROUP BY kk.VenCode,cc.UnitPrice,kk2.WeekNumber ORDER BY 1,2



                    DROP TABLE #tempcccc  
                    drop table #tEMPDDDD
                    drop Table #tEMPEEE
                    DROP TABLE #AllDates";
                }
                else if (radios == "周")
                {
                    // Each week bucket spans WeekStart to WeekStart+7 days, and both ends are
                    // inclusive in the join below. A record at exactly the boundary is therefore
                    // counted in two adjacent weeks. The next step starts one week on and stops
                    // once it passes @EndDate. WeekNumber is DATEPART(WEEK), which restarts at 1
                    // each year, so a range crossing New Year merges weeks that share the same
                    // number.
                    sql = @"DECLARE @StartDate DATE = '{0}'  
                               DECLARE @EndDate DATE = '{1}'  
  
                                ;WITH DateRanges AS (  
                                    SELECT   
                                        WeekStart = @StartDate,  
                                        WeekEnd = DATEADD(DAY, 7, @StartDate) -- 假设周日是每周的最后一天  
                                    UNION ALL  
                                    SELECT   
                                        DATEADD(WEEK, 1, WeekStart),  
                                        DATEADD(DAY, 7, DATEADD(WEEK, 1, WeekStart))  
                                    FROM DateRanges  
                                    WHERE DATEADD(WEEK, 1, WeekStart) <= @EndDate  
                                )  
                                SELECT   
                                    WeekStart,  
                                    WeekEnd,  
                                    WeekNumber = DATEPART(WEEK, WeekStart) -- 如果需要基于周日为每周第一天的周数  
	                                INTO #Days
                                FROM DateRanges  
                                OPTION (MAXRECURSION 0) -- 由于我们使用了递归 CTE，所以需要设置 MAXRECURSION 选项


                                SELECT ISNULL(SUM(UnitPrice*b.Quantity),0) AS UnitPrice,b.InvCode,a.WeekNumber INTO #tempcccc  FROM #Days  a
                                LEFT JOIN  LANTAVIAPurchaseOrder b ON  a.WeekStart<=b.mtime and a.WeekEnd>=b.mtime ";

                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        sql = sql + " and b.InvCode in (" + SqlInList(InvName) + ") ";
                    }
                    // This branch groups by InvCode, not VenCode as the day branch does, so Type
                    // holds item codes here.
                    sql = sql + @" GROUP BY a.WeekNumber,b.InvCode ORDER BY CAST(a.WeekNumber AS int)  ASC

                    SELECT DISTINCT  InvCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE InvCode IS NOT NULL
 
                    SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL
  
                    SELECT kk.InvCode AS Type,kk2.WeekNumber,ISNULL(cc.UnitPrice,0)UnitPrice
                    ,  (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount
                    ,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1  
                    LEFT JOIN  #tempcccc  cc ON cc.InvCode=kk.InvCode AND cc.WeekNumber=kk2.WeekNumber 
                    WHERE kk.InvCode IS NOT null GROUP BY kk.InvCode,cc.UnitPrice,kk2.WeekNumber ORDER BY 1,2



                    DROP TABLE #tempcccc  
                    drop table #tEMPDDDD
                    drop Table #tEMPEEE
                    DROP TABLE #Days";

                }
                else if (radios == "月")
                {
                    // The month buckets start on the first of @StartDate's month. MonthEnd is the
                    // first of the next month and both ends are inclusive, so a record at midnight
                    // on the 1st falls in two months. The key is month_year, for example 3_2024.
                    // DATEFROMPARTS needs SQL Server 2012 or later.
                    sql = @"DECLARE @StartDate DATE = '{0}'  
                            DECLARE @EndDate DATE = '{1}'  

                            ;WITH MonthRanges AS (  
                                SELECT   
                                    MonthStart = DATEFROMPARTS(YEAR(@StartDate), MONTH(@StartDate), 1),  
                                    MonthEnd = DATEADD(MONTH, 1, DATEFROMPARTS(YEAR(@StartDate), MONTH(@StartDate), 1)) 
                                UNION ALL  
                                SELECT   
                                    DATEADD(MONTH, 1, MonthStart),  
                                    DATEADD(MONTH, 1, MonthEnd) 
                                FROM MonthRanges  
                                WHERE DATEADD(MONTH, 1, MonthStart) <= @EndDate  
                            )  
                            SELECT   
                                MonthStart,  
                                MonthEnd,  
                                WeekNumber = CONVERT(NVARCHAR(30),DATEPART(MONTH, MonthStart))+'_'+CONVERT(NVARCHAR(30),DATEPART(YEAR, MonthStart)) 
                                INTO #Months
                            FROM MonthRanges  
                            OPTION (MAXRECURSION 0)


                                SELECT ISNULL(SUM(UnitPrice*b.Quantity),0) AS UnitPrice,b.InvCode,a.WeekNumber INTO #tempcccc  FROM #Months  a
                                LEFT JOIN  LANTAVIAPurchaseOrder b ON  a.MonthStart<=b.mtime and a.MonthEnd>=b.mtime ";

                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        sql = sql + " and b.InvCode in (" + SqlInList(InvName) + ") ";
                    }
                    // A month_year string such as 3_2024 is not a number, so the rows are
                    // ordered by the first day of each month instead.
                    sql = sql + @" GROUP BY a.WeekNumber,b.InvCode ORDER BY MIN(a.MonthStart)  ASC

                    SELECT DISTINCT  InvCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE InvCode IS NOT NULL
 
                    SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL
  
                    SELECT kk.InvCode AS Type,kk2.WeekNumber,ISNULL(cc.UnitPrice,0)UnitPrice
                    ,  (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount
                    ,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1  
                    LEFT JOIN  #tempcccc  cc ON cc.InvCode=kk.InvCode AND cc.WeekNumber=kk2.WeekNumber 
                    WHERE kk.InvCode IS NOT null GROUP BY kk.InvCode,cc.UnitPrice,kk2.WeekNumber ORDER BY 1,2



                    DROP TABLE #tempcccc  
                    drop table #tEMPDDDD
                    drop Table #tEMPEEE
                    DROP TABLE #Months";
                }
                 
                // This must run after every filter has been appended, because the appended
                // fragments are also part of the format string. A literal brace in a filter value
                // would make Format throw, and the catch turns that into null.
                sql = string.Format(sql, SqlSafe(BegionDate), SqlSafe(EndDate));
              
                DataTable dt = Repository().FindTableBySql(sql.ToString());
                // An empty result is returned as null, the same as an error, so callers cannot
                // tell the two apart.
                if (dt != null && dt.Rows.Count > 0)
                {
                    return dt;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }



        /// <summary>
        /// Returns one row with the total vendor count in Venqty. An aggregate always yields a row,
        /// so null appears only on error.
        /// </summary>
        public DataTable GetVendorQuantitySearcs()
        {
            try
            {
                String sql = string.Empty;
                sql = @"SELECT COUNT(*) AS Venqty FROM dbo.LANTAVIAVendor ";

                DataTable dt = Repository().FindTableBySql(sql.ToString());
                if (dt != null && dt.Rows.Count > 0)
                {
                    return dt;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }



        /// <summary>
        /// On-time ratio = orders whose arrival date equals the planned date ÷ orders that have
        /// arrived, compared by calendar day. For example 45 ÷ 60 gives 0.75. With no arrived
        /// orders the division is by zero, which errors in SQL Server by default, and the catch
        /// returns null.
        /// </summary>
        public DataTable GetPOMaintenanceSearcs()
        {
            try
            {
                String sql = string.Empty;
                sql = @"
                SELECT 
                    CAST(
                        (SELECT COUNT(*) * 1.0
                         FROM dbo.LANTAVIAPurchaseOrder  
                         WHERE CONVERT(NVARCHAR(20), PlanArriveDate, 23) = CONVERT(NVARCHAR(20), ArriveDate, 23) 
                           AND ArriveDate IS NOT NULL) / 
                        (SELECT COUNT(*) * 1.0
                         FROM dbo.LANTAVIAPurchaseOrder 
                         WHERE ArriveDate IS NOT NULL) AS DECIMAL(16,2)
                    ) AS Ratio
 ";    

                DataTable dt = Repository().FindTableBySql(sql.ToString());
                if (dt != null && dt.Rows.Count > 0)
                {
                    return dt;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }



        /// <summary>
        /// Counts inspection rows per vendor and period that have QualifiedQuantity &gt; 0. The
        /// vendor is reached through the lot detail and the purchase order line. The filters sit in
        /// WHERE, so the LEFT JOIN behaves like an inner join: periods with nothing inspected drop
        /// out of #tEMPEEE, and their rows are missing rather than zero.
        /// </summary>
        public DataTable GetVendorQualifiedQuantitySearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            try
            {
                String sql = string.Empty;
                if (radios == "日")
                {
                    sql = @"DECLARE @StartDate DATE = '{0}'    
                            DECLARE @EndDate DATE = '{1}'    
                            DECLARE @cols AS NVARCHAR(MAX),  
                                    @query  AS NVARCHAR(MAX);  
  
                                                        ;WITH DateRanges AS (  
                                SELECT   
                                    DateValue = @StartDate  
                                UNION ALL  
                                SELECT   
                                    DATEADD(DAY, 1, DateValue)  
                                FROM DateRanges  
                                WHERE DateValue < @EndDate  
                            )  
                            SELECT   
                                    CONVERT(NVARCHAR(20),DateValue,23)     AS WeekNumber
                            INTO #AllDates  
                            FROM DateRanges  
                            OPTION (MAXRECURSION 0);  


                                SELECT COUNT(*)  as quantity,d.VenCode,a.WeekNumber INTO #tempcccc  FROM #AllDates  a
                                LEFT JOIN  LANTAVIAInspection b ON  a.WeekNumber=CONVERT(NVARCHAR(20),b.mtime,23) 
								inner JOIN dbo.LANTAVIAInventoryLotDetail c ON b.LotNo=c.LotNo AND b.WorkPoint=c.WorkPoint
                                inner JOIN dbo.LANTAVIAPurchaseOrder d ON c.TransCode=d.POCode AND c.TransSequence=d.Sequence
								WHERE b.QualifiedQuantity>0   ";

                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        sql = sql + " and d.VenCode in (" + SqlInList(VenName) + ") ";
                    }
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        sql = sql + " and b.InvCode in (" + SqlInList(InvName) + ") ";
                    }
                    sql = sql + @" GROUP BY a.WeekNumber,d.VenCode ORDER BY a.WeekNumber   ASC

                    SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL
 
                    SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL
  
                    SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity
                    ,  (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount
                    ,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1  
                    LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber 
                    WHERE kk.VenCode IS NOT null GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2



                    DROP TABLE #tempcccc  
                    drop table #tEMPDDDD
                    drop Table #tEMPEEE
                    DROP TABLE #AllDates";
                }
                else if (radios == "周")
                {
                    sql = @"DECLARE @StartDate DATE = '{0}'  
                               DECLARE @EndDate DATE = '{1}'  
  
                                ;WITH DateRanges AS (  
                                    SELECT   
                                        WeekStart = @StartDate,  
                                        WeekEnd = DATEADD(DAY, 7, @StartDate) -- 假设周日是每周的最后一天  
                                    UNION ALL  
                                    SELECT   
                                        DATEADD(WEEK, 1, WeekStart),  
                                        DATEADD(DAY, 7, DATEADD(WEEK, 1, WeekStart))  
                                    FROM DateRanges  
                                    WHERE DATEADD(WEEK, 1, WeekStart) <= @EndDate  
                                )  
                                SELECT   
                                    WeekStart,  
                                    WeekEnd,  
                                    WeekNumber = DATEPART(WEEK, WeekStart) -- 如果需要基于周日为每周第一天的周数  
	                                INTO #Days
                                FROM DateRanges  
                                OPTION (MAXRECURSION 0) -- 由于我们使用了递归 CTE，所以需要设置 MAXRECURSION 选项


                                SELECT COUNT(*)  as quantity,d.VenCode,a.WeekNumber INTO #tempcccc  FROM #Days  a
                                 LEFT JOIN  LANTAVIAInspection b ON  a.WeekStart<=b.mtime and a.WeekEnd>=b.mtime 
								inner JOIN dbo.LANTAVIAInventoryLotDetail c ON b.LotNo=c.LotNo AND b.WorkPoint=c.WorkPoint
                                inner JOIN dbo.LANTAVIAPurchaseOrder d ON c.TransCode=d.POCode AND c.TransSequence=d.Sequence
								WHERE b.QualifiedQuantity>0  ";

                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        sql = sql + " and d.VenCode in (" + SqlInList(VenName) + ") ";
                    }
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        sql = sql + " and b.InvCode in (" + SqlInList(InvName) + ") ";
                    }
                    sql = sql + @" GROUP BY a.WeekNumber,d.VenCode ORDER BY CAST(a.WeekNumber AS int)  ASC

                    SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL
 
                    SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL
  
                    SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity
                    ,  (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount
                    ,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1  
                    LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber 
                    WHERE kk.VenCode IS NOT null GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2



                    DROP TABLE #tempcccc  
                    drop table #tEMPDDDD
                    drop Table #tEMPEEE
                    DROP TABLE #Days";
                }
                else if (radios == "月")
                {
                    sql = @"DECLARE @StartDate DATE = '{0}'  
                            DECLARE @EndDate DATE = '{1}'  

                            ;WITH MonthRanges AS (  
                                SELECT   
                                    MonthStart = DATEFROMPARTS(YEAR(@StartDate), MONTH(@StartDate), 1),  
                                    MonthEnd = DATEADD(MONTH, 1, DATEFROMPARTS(YEAR(@StartDate), MONTH(@StartDate), 1)) 
                                UNION ALL  
                                SELECT   
                                    DATEADD(MONTH, 1, MonthStart),  
                                    DATEADD(MONTH, 1, MonthEnd) 
                                FROM MonthRanges  
                                WHERE DATEADD(MONTH, 1, MonthStart) <= @EndDate  
                            )  
                            SELECT   
                                MonthStart,  
                                MonthEnd,  
                                WeekNumber = CONVERT(NVARCHAR(30),DATEPART(MONTH, MonthStart))+'_'+CONVERT(NVARCHAR(30),DATEPART(YEAR, MonthStart)) 
                                INTO #Months
                            FROM MonthRanges  
                            OPTION (MAXRECURSION 0)


                                SELECT COUNT(*)  as quantity,d.VenCode,a.WeekNumber INTO #tempcccc  FROM #Months  a
                                 LEFT JOIN  LANTAVIAInspection b ON  a.MonthStart<=b.mtime and a.MonthEnd>=b.mtime 
								inner JOIN dbo.LANTAVIAInventoryLotDetail c ON b.LotNo=c.LotNo AND b.WorkPoint=c.WorkPoint
                                inner JOIN dbo.LANTAVIAPurchaseOrder d ON c.TransCode=d.POCode AND c.TransSequence=d.Sequence
								WHERE b.QualifiedQuantity>0  ";

                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        sql = sql + " and d.VenCode in (" + SqlInList(VenName) + ") ";
                    }
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        sql = sql + " and b.InvCode in (" + SqlInList(InvName) + ") ";
                    }
                    sql = sql + @" GROUP BY a.WeekNumber,d.VenCode ORDER BY MIN(a.MonthStart)  ASC

                    SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL
 
                    SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL
  
                    SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity
                    ,  (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount
                    ,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1  
                    LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber 
                    WHERE kk.VenCode IS NOT null GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2



                    DROP TABLE #tempcccc  
                    drop table #tEMPDDDD
                    drop Table #tEMPEEE
                    DROP TABLE #Months";
                }

                // This must run after every filter has been appended, because the appended
                // fragments are also part of the format string. A literal brace in a filter value
                // would make Format throw, and the catch turns that into null.
                sql = string.Format(sql, SqlSafe(BegionDate), SqlSafe(EndDate));

                DataTable dt = Repository().FindTableBySql(sql.ToString());
                if (dt != null && dt.Rows.Count > 0)
                {
                    return dt;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Counts delivery notices with DNType '2' per vendor and period. The filter is in WHERE,
        /// so periods with no such notice vanish from the series rather than showing zero.
        /// </summary>
        public DataTable GetDeliveryNoticeSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            try
            {
                String sql = string.Empty;
                if (radios == "日")
                {
                    sql = @"DECLARE @StartDate DATE = '{0}'    
                            DECLARE @EndDate DATE = '{1}'    
                            DECLARE @cols AS NVARCHAR(MAX),  
                                    @query  AS NVARCHAR(MAX);  
  
                                                        ;WITH DateRanges AS (  
                                SELECT   
                                    DateValue = @StartDate  
                                UNION ALL  
                                SELECT   
                                    DATEADD(DAY, 1, DateValue)  
                                FROM DateRanges  
                                WHERE DateValue < @EndDate  
                            )  
                            SELECT   
                                    CONVERT(NVARCHAR(20),DateValue,23)     AS WeekNumber
                            INTO #AllDates  
                            FROM DateRanges  
                            OPTION (MAXRECURSION 0);  


                                SELECT COUNT(*)  as quantity,b.VenCode,a.WeekNumber INTO #tempcccc  FROM #AllDates  a
                                LEFT JOIN  LANTAVIADeliveryNotice b ON  a.WeekNumber=CONVERT(NVARCHAR(20),b.mtime,23) 
								WHERE  DNType='2'";

                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        sql = sql + " and b.VenCode in (" + SqlInList(VenName) + ") ";
                    }
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        sql = sql + " and b.InvCode in (" + SqlInList(InvName) + ") ";
                    }
                    sql = sql + @" GROUP BY a.WeekNumber,b.VenCode ORDER BY a.WeekNumber   ASC

                    SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL
 
                    SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL
  
                    SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity
                    ,  (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount
                    ,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1  
                    LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber 
                    WHERE kk.VenCode IS NOT null GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2



                    DROP TABLE #tempcccc  
                    drop table #tEMPDDDD
                    drop Table #tEMPEEE
                    DROP TABLE #AllDates";
                }
                else if (radios == "周")
                {
                    sql = @"DECLARE @StartDate DATE = '{0}'  
                               DECLARE @EndDate DATE = '{1}'  
  
                                ;WITH DateRanges AS (  
                                    SELECT   
                                        WeekStart = @StartDate,  
                                        WeekEnd = DATEADD(DAY, 7, @StartDate) -- 假设周日是每周的最后一天  
                                    UNION ALL  
                                    SELECT   
                                        DATEADD(WEEK, 1, WeekStart),  
                                        DATEADD(DAY, 7, DATEADD(WEEK, 1, WeekStart))  
                                    FROM DateRanges  
                                    WHERE DATEADD(WEEK, 1, WeekStart) <= @EndDate  
                                )  
                                SELECT   
                                    WeekStart,  
                                    WeekEnd,  
                                    WeekNumber = DATEPART(WEEK, WeekStart) -- 如果需要基于周日为每周第一天的周数  
	                                INTO #Days
                                FROM DateRanges  
                                OPTION (MAXRECURSION 0) -- 由于我们使用了递归 CTE，所以需要设置 MAXRECURSION 选项


                                SELECT COUNT(*)  as quantity,b.VenCode,a.WeekNumber INTO #tempcccc  FROM #Days  a
                                 LEFT JOIN  LANTAVIADeliveryNotice b ON  a.WeekStart<=b.mtime and a.WeekEnd>=b.mtime 
								WHERE  DNType='2' ";

                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        sql = sql + " and b.VenCode in (" + SqlInList(VenName) + ") ";
                    }
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        sql = sql + " and b.InvCode in (" + SqlInList(InvName) + ") ";
                    }
                    sql = sql + @" GROUP BY a.WeekNumber,b.VenCode ORDER BY CAST(a.WeekNumber AS int)  ASC

                    SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL
 
                    SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL
  
                    SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity
                    ,  (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount
                    ,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1  
                    LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber 
                    WHERE kk.VenCode IS NOT null GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2



                    DROP TABLE #tempcccc  
                    drop table #tEMPDDDD
                    drop Table #tEMPEEE
                    DROP TABLE #Days";
                }
                else if (radios == "月")
                {
                    sql = @"DECLARE @StartDate DATE = '{0}'  
                            DECLARE @EndDate DATE = '{1}'  

                            ;WITH MonthRanges AS (  
                                SELECT   
                                    MonthStart = DATEFROMPARTS(YEAR(@StartDate), MONTH(@StartDate), 1),  
                                    MonthEnd = DATEADD(MONTH, 1, DATEFROMPARTS(YEAR(@StartDate), MONTH(@StartDate), 1)) 
                                UNION ALL  
                                SELECT   
                                    DATEADD(MONTH, 1, MonthStart),  
                                    DATEADD(MONTH, 1, MonthEnd) 
                                FROM MonthRanges  
                                WHERE DATEADD(MONTH, 1, MonthStart) <= @EndDate  
                            )  
                            SELECT   
                                MonthStart,  
                                MonthEnd,  
                                WeekNumber = CONVERT(NVARCHAR(30),DATEPART(MONTH, MonthStart))+'_'+CONVERT(NVARCHAR(30),DATEPART(YEAR, MonthStart)) 
                                INTO #Months
                            FROM MonthRanges  
                            OPTION (MAXRECURSION 0)


                                SELECT COUNT(*)  as quantity,b.VenCode,a.WeekNumber INTO #tempcccc  FROM #Months  a
                                 LEFT JOIN  LANTAVIADeliveryNotice b ON  a.MonthStart<=b.mtime and a.MonthEnd>=b.mtime 
								WHERE  DNType='2'  ";

                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        sql = sql + " and b.VenCode in (" + SqlInList(VenName) + ") ";
                    }
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        sql = sql + " and b.InvCode in (" + SqlInList(InvName) + ") ";
                    }
                    sql = sql + @" GROUP BY a.WeekNumber,b.VenCode ORDER BY MIN(a.MonthStart)  ASC

                    SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL
 
                    SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL
  
                    SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity
                    ,  (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount
                    ,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1  
                    LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber 
                    WHERE kk.VenCode IS NOT null GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2



                    DROP TABLE #tempcccc  
                    drop table #tEMPDDDD
                    drop Table #tEMPEEE
                    DROP TABLE #Months";
                }

                // This must run after every filter has been appended, because the appended
                // fragments are also part of the format string. A literal brace in a filter value
                // would make Format throw, and the catch turns that into null.
                sql = string.Format(sql, SqlSafe(BegionDate), SqlSafe(EndDate));

                DataTable dt = Repository().FindTableBySql(sql.ToString());
                if (dt != null && dt.Rows.Count > 0)
                {
                    return dt;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal. For example
        /// O'Neil becomes O''Neil. Null stays null, and string.Format then writes it as nothing, so
        /// '{0}' becomes ''.
        /// </summary>
        private static string SqlSafe(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
