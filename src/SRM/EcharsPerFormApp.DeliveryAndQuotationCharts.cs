/*
 * Builds and runs T-SQL batches that turn delivery notices, purchase orders and quotation records
 * into a vendor-by-period grid for charts, at day, week or month granularity chosen by the radios
 * string. Each public method first fills a temp table of periods with a recursive CTE between the
 * two dates, then left-joins the source table on the period and aggregates per period and vendor
 * into #tempcccc. It then cross-joins the distinct vendors with the distinct periods so each pair
 * gets a row, zero-filled where no data exists. Vendor and item filters are appended between the
 * two halves of the batch, and the dates are spliced in last through string.Format after SqlText
 * doubles their quotes.
 */
using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace AlviZo.Application.SRM
{
    public partial class EcharsPerFormApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted T-SQL literal, e.g. ab'c
        /// becomes ab''c, which SQL Server reads back as one quote; a null value is returned
        /// unchanged instead of throwing.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Per vendor and period, computes the ratio of type '2' to type '1' quantities in
        /// LANTAVIADeliveryNotice. BegionDate and EndDate end up as DATE literals in the batch, so
        /// they must be text SQL Server can convert to DATE, otherwise the DECLARE statements fail.
        /// </summary>
        public DataTable GetDeliveryNoticeType2Searcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            try
            {
                // Stays empty when radios matches none of the three labels, and that empty text is
                // still formatted and handed to FindTableBySql below.
                string str = string.Empty;
                // '日' builds one period per calendar day, '周' seven-day windows and '月' calendar
                // months; the == comparison is exact, so any other text, including null, matches
                // no branch.
                if(radios=="日")
                {
                     // The CTE yields every date from @StartDate through @EndDate inclusive, e.g.
                     // a three-day span gives three rows, and only the start date when the end is
                     // earlier. MAXRECURSION 0 lifts the default limit of 100 levels, so spans
                     // over 100 days work. Style 23 formats dates as yyyy-mm-dd, so a notice joins
                     // its day whatever its time of day. The ratio multiplies by 1.0 so integer
                     // sums are not truncated: 50 over 200 gives 0.25, and a zero type '1' total
                     // yields NULL rather than a divide-by-zero error.
                     str = @"DECLARE @StartDate DATE = '{0}'    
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


                                SELECT  CASE 
                                WHEN SUM(CASE WHEN DNType = '1' THEN Quantity ELSE 0 END) = 0 
                                THEN NULL
                                ELSE SUM(CASE WHEN DNType = '2' THEN Quantity ELSE 0 END) * 1.0 / SUM(CASE WHEN DNType = '1'THEN Quantity ELSE 0 END)
                                END AS quantity,b.VenCode,a.WeekNumber INTO #tempcccc  FROM #AllDates  a
                                LEFT JOIN  LANTAVIADeliveryNotice b ON  a.WeekNumber=CONVERT(NVARCHAR(20),b.mtime,23) 
								WHERE  1=1";
                    // These conditions sit in WHERE on notice columns, so they also remove the
                    // unmatched period rows whose b columns are NULL; with a filter present, only
                    // periods that have matching notices reach #tempcccc and the grid.
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        // Whatever SqlInList returns is pasted verbatim between the parentheses,
                        // so it has to form valid T-SQL IN-list syntax.
                        str += " and b.VenCode in (" + SqlInList(VenName) + ") ";
                    }
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        // In day mode the item filter is an exact IN match on InvCode, while the
                        // week and month branches match InvName as a substring with LIKE.
                        str += " and b.InvCode in (" + SqlInList(InvName) + ") ";
                    }

                    // Finishes the aggregate, then builds the grid: distinct non-null vendors go
                    // to #tEMPDDDD and distinct periods to #tEMPEEE, and LEFT JOIN ON 1=1 pairs
                    // each vendor with each period before looking up the ratio, with ISNULL
                    // turning missing or NULL ratios into 0. TypeCount and WeekCount repeat the
                    // grid size on every row, e.g. 3 vendors and 4 periods give 12 rows each
                    // carrying 3 and 4. The DROP TABLEs free the names so a later batch on the
                    // same connection can SELECT INTO them again.
                    str += @" GROUP BY a.WeekNumber,b.VenCode ORDER BY a.WeekNumber   ASC
                              
                                         SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL
                                          SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL
                                          SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity,
                                          (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount
                                           FROM #tEMPDDDD kk
										   LEFT JOIN #tEMPEEE kk2 ON 1=1 
										 LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber
										 WHERE kk.VenCode IS NOT null

										GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2

                                          DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE
                                          DROP TABLE #AllDates";
                }
                else if(radios=="周")
                {
                    // Windows start at @StartDate itself and step by one week, each WeekEnd seven
                    // days after its WeekStart; another window is added only while its start is on
                    // or before @EndDate, so a 20-day span gives windows starting at days 0, 7 and
                    // 14, and the last can reach past @EndDate. WeekNumber is the week-of-year of
                    // each window start, and a notice joins a window when its mtime lies between
                    // start and end inclusive.
                    str = @"DECLARE @StartDate DATE = '{0}'  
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


                                SELECT  CASE 
                                WHEN SUM(CASE WHEN DNType = '1' THEN Quantity ELSE 0 END) = 0 
                                THEN NULL
                                ELSE SUM(CASE WHEN DNType = '2' THEN Quantity ELSE 0 END) * 1.0 / SUM(CASE WHEN DNType = '1' THEN Quantity ELSE 0 END)
                                END AS quantity,b.VenCode,a.WeekNumber INTO #tempcccc  FROM #Days  a
                                 LEFT JOIN  LANTAVIADeliveryNotice b ON  a.WeekStart<=b.mtime and a.WeekEnd>=b.mtime 
								WHERE  1=1 ";
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        str += " and b.VenCode in (" + SqlInList(VenName) + ") ";
                    }
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        // The item text is wrapped in % wildcards for a substring match; SqlText
                        // only doubles quotes, so any % or _ inside InvName still acts as a LIKE
                        // wildcard.
                        str += " and b.InvCode like '%" + SqlText(InvName) + "%'";
                    }

                    // WeekNumber comes from DATEPART and is already an integer, so this ordering
                    // is numeric; the rest is the same vendor-by-period grid step as day mode,
                    // ending with DROP TABLE #Days instead of #AllDates.
                    str += @" GROUP BY a.WeekNumber,b.VenCode ORDER BY CAST(a.WeekNumber AS int)  ASC
                              
                                         SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL
                                          SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL
                                          SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity,
                                          (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount
                                           FROM #tEMPDDDD kk
										   LEFT JOIN #tEMPEEE kk2 ON 1=1 
										 LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber
										 WHERE kk.VenCode IS NOT null

										GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2

                                          DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE
                                          DROP TABLE #Days";
                }
                else if (radios=="月")
                {
                    // The first month snaps to day 1 of @StartDate's month and each MonthEnd is
                    // the first day of the next month; months are added while the next start is on
                    // or before @EndDate. The label joins month and year with an underscore and no
                    // leading zero, e.g. month 3 gives '3_' followed by the year. A notice joins a
                    // month when its mtime lies between MonthStart and MonthEnd inclusive.
                    str = @"DECLARE @StartDate DATE = '{0}'  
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


                                SELECT  CASE 
                                WHEN SUM(CASE WHEN DNType = '1' THEN Quantity ELSE 0 END) = 0 
                                THEN NULL
                                ELSE SUM(CASE WHEN DNType = '2' THEN Quantity ELSE 0 END) * 1.0 / SUM(CASE WHEN DNType = '1'THEN Quantity ELSE 0 END)
                                END AS quantity,b.VenCode,a.WeekNumber INTO #tempcccc  FROM #Months  a
                                LEFT JOIN  LANTAVIADeliveryNotice b ON  a.MonthStart<=b.mtime and a.MonthEnd>=b.mtime 
								WHERE  1=1 ";
                    // Same vendor filter as the other branches; it must be appended before the
                    // GROUP BY text below, or the batch no longer parses.
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        str += " and b.VenCode in (" + SqlInList(VenName) + ") ";
                    }
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        str += " and b.InvCode like '%" + SqlText(InvName) + "%'";
                    }

                    // MIN(a.MonthStart) is needed because MonthStart is not in the GROUP BY;
                    // within one label group it is simply that month's start.
                    str += @" GROUP BY a.WeekNumber,b.VenCode ORDER BY MIN(a.MonthStart)  ASC
                              
                                         SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL
                                          SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL
                                          SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity,
                                          (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount
                                           FROM #tEMPDDDD kk
										   LEFT JOIN #tEMPEEE kk2 ON 1=1 
										 LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber
										 WHERE kk.VenCode IS NOT null

										GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2

                                          DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE
                                          DROP TABLE #Months";
                }
                // Dates fill the {0} and {1} slots of whichever template was chosen; the SQL text
                // has no other braces, so any literal { or } added to these templates must be
                // doubled, or Format throws a FormatException that the catch turns into null.
                str = string.Format(str, SqlText(BegionDate), SqlText(EndDate));
                // The SELECT ... INTO statements send no rows to the client, so the only result
                // set of the batch is the final grid query.
                DataTable dt = Repository().FindTableBySql(str.ToString());
                // An empty grid, e.g. no vendor data in the range, is returned as null rather than
                // as an empty table, so callers must check for null.
                if (dt != null && dt.Rows.Count > 0)
                {
                    return dt;
                }
                return null;
            }
            catch (System.Exception)
            {
                // Any exception caught here, such as a SQL error or a Format failure, is reported
                // as null, the same value an empty result gives.
                return null;
            }
        }

        /// <summary>
        /// 及时交货率
        /// </summary>
        /// <param name="VenName"></param>
        /// <param name="InvName"></param>
        /// <param name="BegionDate"></param>
        /// <param name="EndDate"></param>
        /// <param name="DETP"></param>
        /// <param name="selectedValue"></param>
        /// <param name="radios"></param>
        /// <returns></returns>
        public DataTable GetDeliveryNoticeType2JQSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            // Builds the same vendor-by-period grid as the ratio method, but each cell's quantity
            // comes from one expression: purchase orders whose mtime is on or before ArriveDate,
            // divided by the total count of delivery notices, cast to DECIMAL(11,4). Neither count
            // refers to the period or vendor, so every pair present in #tempcccc holds the same
            // figure, e.g. 30 such orders over 120 notices gives 0.2500.
            try
            {
                string str = string.Empty;
                // Same three granularity labels as the ratio method; any other value leaves str
                // empty.
                if (radios == "日")
                {

                    // The day table and join are the same as in the ratio method; 1.0 * forces
                    // decimal division before the CAST. If LANTAVIADeliveryNotice has no rows the
                    // divisor is 0 and SQL Server raises a divide-by-zero error for the batch.
                    str = @"DECLARE @StartDate DATE = '{0}'    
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


                                SELECT CAST((1.0 * (SELECT COUNT(*) FROM LANTAVIAPurchaseOrder WHERE mtime <= ArriveDate)) / (SELECT COUNT(*) FROM LANTAVIADeliveryNotice) AS DECIMAL(11, 4)) AS quantity,b.VenCode,a.WeekNumber INTO #tempcccc  FROM #AllDates  a
                                LEFT JOIN  LANTAVIADeliveryNotice b ON  a.WeekNumber=CONVERT(NVARCHAR(20),b.mtime,23) 
								WHERE  1=1";
                    // The vendor filter narrows which vendors and periods appear, not the value of
                    // the ratio, since the scalar subqueries are not tied to b.
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        str += " and b.VenCode in (" + SqlInList(VenName) + ") ";
                    }
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        str += " and b.InvCode in (" + SqlInList(InvName) + ") ";
                    }

                    // Same grid step as elsewhere; here ISNULL only affects vendor-period pairs
                    // absent from #tempcccc, because the computed ratio itself is the same
                    // wherever a pair exists.
                    str += @" GROUP BY a.WeekNumber,b.VenCode ORDER BY a.WeekNumber   ASC
                              
                                         SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL
                                          SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL
                                          SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity,
                                          (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount
                                           FROM #tEMPDDDD kk
										   LEFT JOIN #tEMPEEE kk2 ON 1=1 
										 LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber
										 WHERE kk.VenCode IS NOT null

										GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2

                                          DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE
                                          DROP TABLE #AllDates";
                }
                else if (radios == "周")
                {
                    // Same seven-day windows and inclusive mtime join as the week branch of the
                    // ratio method; only the quantity expression differs.
                    str = @"DECLARE @StartDate DATE = '{0}'  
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


                                SELECT CAST((1.0 * (SELECT COUNT(*) FROM LANTAVIAPurchaseOrder WHERE mtime <= ArriveDate)) / (SELECT COUNT(*) FROM LANTAVIADeliveryNotice) AS DECIMAL(11, 4)) AS quantity,b.VenCode,a.WeekNumber INTO #tempcccc  FROM #Days  a
                                 LEFT JOIN  LANTAVIADeliveryNotice b ON  a.WeekStart<=b.mtime and a.WeekEnd>=b.mtime 
								WHERE  1=1 ";
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        str += " and b.VenCode in (" + SqlInList(VenName) + ") ";
                    }
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        // Substring match on InvCode, quoted through SqlText like the other week
                        // and month branches.
                        str += " and b.InvCode like '%" + SqlText(InvName) + "%'";
                    }

                    // Numeric ordering by week-of-year number, then the shared grid step and
                    // cleanup of #Days.
                    str += @" GROUP BY a.WeekNumber,b.VenCode ORDER BY CAST(a.WeekNumber AS int)  ASC
                              
                                         SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL
                                          SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL
                                          SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity,
                                          (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount
                                           FROM #tEMPDDDD kk
										   LEFT JOIN #tEMPEEE kk2 ON 1=1 
										 LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber
										 WHERE kk.VenCode IS NOT null

										GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2

                                          DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE
                                          DROP TABLE #Days";
                }
                else if (radios == "月")
                {
                    // Same calendar-month table and 'month_year' labels as the ratio method, with
                    // the same fixed purchase-order ratio in place of the quantity sums.
                    str = @"DECLARE @StartDate DATE = '{0}'  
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


                                SELECT CAST((1.0 * (SELECT COUNT(*) FROM LANTAVIAPurchaseOrder WHERE mtime <= ArriveDate)) / (SELECT COUNT(*) FROM LANTAVIADeliveryNotice) AS DECIMAL(11, 4)) AS quantity,b.VenCode,a.WeekNumber INTO #tempcccc  FROM #Months  a
                                LEFT JOIN  LANTAVIADeliveryNotice b ON  a.MonthStart<=b.mtime and a.MonthEnd>=b.mtime 
								WHERE  1=1 ";
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        str += " and b.VenCode in (" + SqlInList(VenName) + ") ";
                    }
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        str += " and b.InvCode like '%" + SqlText(InvName) + "%'";
                    }

                    // Month groups are ordered by their start date via MIN, since the label text
                    // alone would not give calendar order.
                    str += @" GROUP BY a.WeekNumber,b.VenCode ORDER BY MIN(a.MonthStart)  ASC
                              
                                         SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL
                                          SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL
                                          SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity,
                                          (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount
                                           FROM #tEMPDDDD kk
										   LEFT JOIN #tEMPEEE kk2 ON 1=1 
										 LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber
										 WHERE kk.VenCode IS NOT null

										GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2

                                          DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE
                                          DROP TABLE #Months";
                }
                // The dates fill the {0} and {1} slots here too, so the same rule about literal
                // braces applies.
                str = string.Format(str, SqlText(BegionDate), SqlText(EndDate));
                DataTable dt = Repository().FindTableBySql(str.ToString());
                // A batch that yields no grid rows is returned as null, matching the other two
                // methods.
                if (dt != null && dt.Rows.Count > 0)
                {
                    return dt;
                }
                return null;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 报价次数统计
        /// </summary>
        /// <param name="VenName"></param>
        /// <param name="InvName"></param>
        /// <param name="BegionDate"></param>
        /// <param name="EndDate"></param>
        /// <param name="DETP"></param>
        /// <param name="selectedValue"></param>
        /// <param name="radios"></param>
        /// <returns></returns>
        public DataTable GetVendorSORQUOTATIONSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            // Counts ICSSORQUOTATION rows per VENDORCODE and period, dating them by CREATETIME,
            // using the same day, week and month period tables and the same vendor-by-period grid
            // as the delivery methods.
            try
            {
                string str = string.Empty;
                if (radios == "日")
                {

                    // COUNT(*) counts joined rows, so with no filters a period without quotations
                    // still yields one row counting 1 with a NULL VENDORCODE; that row keeps the
                    // period in #tEMPEEE but is left out of the vendor list, so it never appears
                    // as a cell.
                    str = @"DECLARE @StartDate DATE = '{0}'    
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


                                SELECT COUNT(*)  as quantity,b.VENDORCODE,a.WeekNumber INTO #tempcccc  FROM #AllDates  a
                                LEFT JOIN  ICSSORQUOTATION b ON  a.WeekNumber=CONVERT(NVARCHAR(20),b.CREATETIME,23) 
								WHERE  1=1";
                    // The vendor filter targets VENDORCODE here, while the item filter still uses
                    // an InvCode column on ICSSORQUOTATION.
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        str += " and b.VENDORCODE in (" + SqlInList(VenName) + ") ";
                    }
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        str += " and b.InvCode in (" + SqlInList(InvName) + ") ";
                    }

                    // Same grid step keyed by VENDORCODE; pairs with no quotations get 0 from
                    // ISNULL, so each listed vendor has a count for each listed period.
                    str += @" GROUP BY a.WeekNumber,b.VENDORCODE ORDER BY a.WeekNumber   ASC
                              
                                         SELECT DISTINCT  VENDORCODE   INTO #tEMPDDDD  FROM  #tempcccc WHERE VENDORCODE IS NOT NULL
                                          SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL
                                          SELECT kk.VENDORCODE AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity,
                                          (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount
                                           FROM #tEMPDDDD kk
										   LEFT JOIN #tEMPEEE kk2 ON 1=1 
										 LEFT JOIN  #tempcccc  cc ON cc.VENDORCODE=kk.VENDORCODE AND cc.WeekNumber=kk2.WeekNumber
										 WHERE kk.VENDORCODE IS NOT null

										GROUP BY kk.VENDORCODE,cc.quantity,kk2.WeekNumber ORDER BY 1,2

                                          DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE
                                          DROP TABLE #AllDates";
                }
                else if(radios=="周")
                {
                    // Seven-day windows as in the other week branches, with quotations joined when
                    // CREATETIME lies between WeekStart and WeekEnd inclusive.
                    str = @"DECLARE @StartDate DATE = '{0}'  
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


                                SELECT COUNT(*)  as quantity,b.VENDORCODE,a.WeekNumber INTO #tempcccc  FROM #Days  a
                                 LEFT JOIN  ICSSORQUOTATION b ON  a.WeekStart<=b.CREATETIME and a.WeekEnd>=b.CREATETIME 
								WHERE  1=1 ";
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        str += " and b.VENDORCODE in (" + SqlInList(VenName) + ") ";
                    }
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        // Substring item match, as in the delivery week branches.
                        str += " and b.InvCode like '%" + SqlText(InvName) + "%'";
                    }

                    // Orders by integer week number, then builds and returns the vendor-by-period
                    // count grid and drops #Days.
                    str += @" GROUP BY a.WeekNumber,b.VENDORCODE ORDER BY CAST(a.WeekNumber AS int)  ASC
                              
                                         SELECT DISTINCT  VENDORCODE   INTO #tEMPDDDD  FROM  #tempcccc WHERE VENDORCODE IS NOT NULL
                                          SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL
                                          SELECT kk.VENDORCODE AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity,
                                          (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount
                                           FROM #tEMPDDDD kk
										   LEFT JOIN #tEMPEEE kk2 ON 1=1 
										 LEFT JOIN  #tempcccc  cc ON cc.VENDORCODE=kk.VENDORCODE AND cc.WeekNumber=kk2.WeekNumber
										 WHERE kk.VENDORCODE IS NOT null

										GROUP BY kk.VENDORCODE,cc.quantity,kk2.WeekNumber ORDER BY 1,2

                                          DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE
                                          DROP TABLE #Days";
                }
                else if (radios=="月")
                {
                    // Calendar months snapped to day 1, with quotations joined when CREATETIME
                    // lies between MonthStart and the next month's first day inclusive.
                    str = @"DECLARE @StartDate DATE = '{0}'  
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


                                SELECT COUNT(*)  as quantity,b.VENDORCODE,a.WeekNumber INTO #tempcccc  FROM #Months  a
                                 LEFT JOIN  ICSSORQUOTATION b ON  a.MonthStart<=b.CREATETIME and a.MonthEnd>=b.CREATETIME 
								WHERE  1=1 ";
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        str += " and b.VENDORCODE in (" + SqlInList(VenName) + ") ";
                    }
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        str += " and b.InvCode like '%" + SqlText(InvName) + "%'";
                    }

                    // MIN(a.MonthStart) again supplies a sortable value for each month label
                    // group.
                    str += @" GROUP BY a.WeekNumber,b.VENDORCODE ORDER BY MIN(a.MonthStart)  ASC
                              
                                         SELECT DISTINCT  VENDORCODE   INTO #tEMPDDDD  FROM  #tempcccc WHERE VENDORCODE IS NOT NULL
                                          SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL
                                          SELECT kk.VENDORCODE AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity,
                                          (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount
                                           FROM #tEMPDDDD kk
										   LEFT JOIN #tEMPEEE kk2 ON 1=1 
										 LEFT JOIN  #tempcccc  cc ON cc.VENDORCODE=kk.VENDORCODE AND cc.WeekNumber=kk2.WeekNumber
										 WHERE kk.VENDORCODE IS NOT null

										GROUP BY kk.VENDORCODE,cc.quantity,kk2.WeekNumber ORDER BY 1,2

                                          DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE
                                          DROP TABLE #Months";
                }
                // Same formatting step as the other methods: quote-doubled dates fill the {0} and
                // {1} slots.
                str = string.Format(str, SqlText(BegionDate), SqlText(EndDate));
                DataTable dt = Repository().FindTableBySql(str.ToString());
                if (dt != null && dt.Rows.Count > 0)
                {
                    return dt;
                }
                // No quotation grid rows gives null, not an empty table.
                return null;
            }
            catch (System.Exception)
            {
                // Errors from formatting or from the query surface as null, like the other two
                // methods.
                return null;
            }
        }
    }
}
