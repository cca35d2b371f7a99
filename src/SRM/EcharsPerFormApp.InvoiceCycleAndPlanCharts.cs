/*
 * Builds and runs T-SQL batches that split a date range into day, week or month periods. For each
 * period they total invoice amounts or purchase-order unit prices per supplier or inventory code.
 * Each query method picks a batch by the radios value and splices filter lists into the JOIN
 * condition. It then puts the quote-escaped start and end dates into the {0} and {1} placeholders
 * with string.Format and runs the text through this.Repository().FindTableBySql. EscapeSqlLiteral
 * and BuildSqlInList are the only quoting applied to caller text before it becomes SQL. Each query
 * method returns null both when no rows come back and when an exception occurs.
 */
using LANTAVIASoft.SendMail;
using AlviZo.Code;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Domain._03_Entity.Sys;
using AlviZo.Repository;
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace AlviZo.Application.SRM
{
    public partial class EcharsPerFormApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// Returns one row per supplier code and period, holding the summed Qty times TaxPriceSell
        /// of that supplier's invoices dated in the period, or zero where there were none. The
        /// columns are Type (supplier code), WeekNumber (period label), quantity, TypeCount
        /// (distinct suppliers) and WeekCount (distinct periods). So 2 suppliers over 3 days give 6
        /// rows, each with TypeCount 2 and WeekCount 3. radios chooses the period: 日 for day, 周 for
        /// week, 月 for month.
        /// </summary>
        public DataTable GetInvoicePriceSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            try
            {
                // Stays empty when radios matches none of the three branches, and that empty text
                // is what gets formatted and passed to FindTableBySql.
                string sqlStr = string.Empty;

                #region

                if (radios == "日")
                {
                    // The recursive CTE emits every calendar day from @StartDate through @EndDate
                    // inclusive as style-23 yyyy-mm-dd text. An end 3 days after the start gives 4
                    // rows, and an end before the start still gives the start day alone.
                    // MAXRECURSION 0 lifts the default limit of 100 recursion levels. Invoices
                    // match a day by their mtime converted to the same text, and the date table is
                    // on the left, so days without invoices still yield a row with a null
                    // supplier.
                    sqlStr = @"DECLARE @StartDate DATE = '{0}'    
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


                                SELECT SUM(isnull(c.Qty,0)* isnull(c.TaxPriceSell,0))  as quantity,b.SupplierCode VenCode,a.WeekNumber INTO #tempcccc  FROM #AllDates  a
                                LEFT JOIN  LANTAVIAInvoiceNew b ON a.WeekNumber=CONVERT(NVARCHAR(20),b.mtime,23) ";
                    // The filter is appended to the ON clause of the invoice join, not to a WHERE,
                    // so it narrows which invoices are counted while every generated period still
                    // appears in the output.
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        sqlStr = sqlStr + " and b.SupplierCode in (" + BuildSqlInList(VenName) + ") ";
                    }
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        // In the day branch the inventory filter is an exact IN list, while the
                        // week and month branches below match InvName as a substring with LIKE.
                        sqlStr = sqlStr + " and b.InvCode in (" + BuildSqlInList(InvName) + ") ";
                    }
                    // ISNULL on both Qty and TaxPriceSell makes a period with no invoice sum to 0
                    // rather than null. The next statements take the distinct non-null suppliers
                    // and the distinct periods and pair them all through the always-true join.
                    // They then left join the sums back, so missing pairs show 0. The final GROUP
                    // BY collapses duplicate pairs, and ORDER BY 1,2 sorts by supplier code, then
                    // by period label.
                    sqlStr += @"LEFT JOIN dbo.LANTAVIAInvoiceNewDetail c ON b.DocNo=c.DocNo AND b.WorkPoint=c.WorkPoint GROUP BY a.WeekNumber,b.SupplierCode ORDER BY CAST(a.WeekNumber AS int)  ASC 
                                    SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL 
                                    SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL 
                                    SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity,
                                    (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1 
                                    LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber WHERE kk.VenCode IS NOT null
                                    GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2
                                     DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE
                                    DROP TABLE #AllDates";
                }




                // Each branch assigns sqlStr rather than appending to it, and radios holds one
                // value, so only the matching branch's SQL is used.
                if (radios == "周")
                {
                    // Weeks begin at @StartDate itself and step by seven days, not at calendar
                    // week boundaries. Each WeekEnd is seven days after its WeekStart, and the
                    // join is inclusive at both ends, so an invoice stamped exactly where one week
                    // ends and the next begins counts in both. WeekNumber is the DATEPART
                    // week-of-year number, so weeks from different years with the same number fall
                    // into one group.
                    sqlStr = @"DECLARE @StartDate DATE = '{0}'  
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


                                       SELECT SUM(isnull(c.Qty,0)* isnull(c.TaxPriceSell,0))  as quantity,b.SupplierCode VenCode,a.WeekNumber INTO #tempcccc  FROM #Days  a
                                LEFT JOIN  LANTAVIAInvoiceNew b ON  a.WeekStart<=b.mtime and a.WeekEnd>=b.mtime ";
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        sqlStr = sqlStr + " and b.SupplierCode in (" + BuildSqlInList(VenName) + ") ";
                    }
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        // EscapeSqlLiteral only doubles quotes, so % and _ typed in InvName keep
                        // their LIKE wildcard meaning.
                        sqlStr = sqlStr + " and b.InvCode like '%" + EscapeSqlLiteral(InvName) + "%'";
                    }
                    sqlStr += @"LEFT JOIN dbo.LANTAVIAInvoiceNewDetail c ON b.DocNo=c.DocNo AND b.WorkPoint=c.WorkPoint GROUP BY a.WeekNumber,b.SupplierCode ORDER BY CAST(a.WeekNumber AS int)  ASC 
                                    SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL 
                                    SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL 
                                    SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity,
                                    (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1 
                                    LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber WHERE kk.VenCode IS NOT null
                                    GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2 
                                     DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE
                                    DROP TABLE #Days";
                }
                else if (radios == "月")
                {
                    // Months start on the first day of @StartDate's month even for a mid-month
                    // start date, and continue while the next month start is not after @EndDate.
                    // The label is the month number, an underscore and the year, so month 3
                    // becomes 3_ followed by the four-digit year. These labels are text and
                    // compare as strings.
                    sqlStr = @"DECLARE @StartDate DATE = '{0}'  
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

                            SELECT SUM(isnull(c.Qty,0)* isnull(c.TaxPriceSell,0))  as quantity,b.SupplierCode VenCode,a.WeekNumber INTO #tempcccc  FROM #Days  a
                             LEFT JOIN  LANTAVIAInvoiceNew b ON  a.WeekStart<=b.mtime and a.WeekEnd>=b.mtime";
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        sqlStr = sqlStr + " and b.SupplierCode in (" + BuildSqlInList(VenName) + ") ";
                    }
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        sqlStr = sqlStr + " and b.InvCode like '%" + EscapeSqlLiteral(InvName) + "%'";
                    }
                    sqlStr = sqlStr + @"LEFT JOIN dbo.LANTAVIAInvoiceNewDetail c ON b.DocNo=c.DocNo AND b.WorkPoint=c.WorkPoint
                            GROUP BY a.WeekNumber,b.SupplierCode ORDER BY CAST(a.WeekNumber AS int)  ASC 
                                    SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL 
                                    SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL 
                                    SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity,
                                    (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1 
                                    LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber WHERE kk.VenCode IS NOT null
                                    GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2 
                                     DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE
                                    DROP TABLE #Months";
                }

                #endregion



                // Format runs after the filter text has been appended, so a brace in VenName or
                // InvName makes Format throw, and the catch returns null. The dates are only
                // quote-escaped, not parsed, so text SQL Server cannot convert to DATE raises an
                // error in the DECLARE, which also ends in null.
                sqlStr = string.Format(sqlStr, EscapeSqlLiteral(BegionDate), EscapeSqlLiteral(EndDate));

                // Every statement except the final SELECT either declares variables, fills temp
                // tables or drops them, so the final SELECT is the only one that returns rows.
                DataTable dataTable = this.Repository().FindTableBySql(sqlStr.ToString());
                // Callers get null rather than an empty table when nothing comes back, so they
                // must test for null.
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    return dataTable;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                // Any failure, whether from Format or from the SQL batch, is reported only as null
                // and cannot be told apart from an empty result.
                return null;
            }
        }
        /// <summary>
        /// Returns only the period axis for a date range, built with the same period generation and
        /// labels as the query methods use for the same radios value, so their rows can be lined up
        /// by WeekNumber. The week branch returns WeekNumber alone, the month branch returns
        /// MonthStart, MonthEnd and WeekNumber, and the day branch returns WeekNumber as yyyy-mm-dd
        /// text. No invoice or order table is read.
        /// </summary>
        public DataTable GetProcurementcycle(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            try
            {
                string sqlStr = string.Empty;

                #region

                if (radios == "周")
                {
                    // ORDER BY casts WeekNumber to int, so weeks are listed by week-of-year number
                    // rather than by date, and a range that crosses a year end lists the new
                    // year's low numbers first.
                    sqlStr = @"DECLARE @StartDate DATE = '{0}'  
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


                                SELECT a.WeekNumber  FROM #Days  a
                               
                                 ORDER BY CAST(a.WeekNumber AS int)  ASC DROP TABLE #Days";
                }
                else if (radios == "月")
                {
                    // The rows come from SELECT * with no ORDER BY, so the order of the months is
                    // not fixed by the query.
                    sqlStr = @"DECLARE @StartDate DATE = '{0}'  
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


                            SELECT * FROM #Months

                            DROP TABLE #Months";
                }
                else if (radios == "日")
                {
                    // Gives the same inclusive day list as the other day branches: each day from
                    // start to end as yyyy-mm-dd text in the WeekNumber column.
                    sqlStr = @"DECLARE @StartDate DATE = '{0}'  -- 请用实际值替换这里  
                            DECLARE @EndDate DATE = '{1}'    -- 请用实际值替换这里  
  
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
                            OPTION (MAXRECURSION 0)  
  
                            SELECT * FROM #AllDates  
  
                            DROP TABLE #AllDates";
                }

                #endregion



                // Only the two escaped dates are inserted here, since none of these branches
                // appends caller filter text.
                sqlStr = string.Format(sqlStr, EscapeSqlLiteral(BegionDate), EscapeSqlLiteral(EndDate));

                DataTable dataTable = this.Repository().FindTableBySql(sqlStr.ToString());
                // The anchor row of each CTE means a range whose dates convert normally yields at
                // least one row, so null here mostly comes from an empty or unrecognised radios or
                // a failed batch.
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    return dataTable;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns one row per key and period with the summed UnitPrice of LANTAVIAPurchaseOrder
        /// rows dated in that period, or zero, plus TypeCount and WeekCount as in
        /// GetInvoicePriceSearcs. The day branch groups by VenCode, so Type holds supplier codes
        /// for 日. The week and month branches group by InvCode, so Type holds inventory codes for 周
        /// and 月. InvName narrows the orders as an exact IN list in every branch.
        /// </summary>
        public DataTable GetJHImplementSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            try
            {
                string sqlStr = string.Empty;

                #region

                // This branch is a separate if and the week and month pair is an if/else if, but
                // radios holds one value, so at most one branch assigns sqlStr.
                if (radios == "日")
                {

                    // Day periods are built as in GetInvoicePriceSearcs, and orders match a day by
                    // their mtime formatted as yyyy-mm-dd text.
                    sqlStr = @"DECLARE @StartDate DATE = '{0}'    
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


                                SELECT ISNULL(SUM(UnitPrice),0) AS UnitPrice,b.VenCode,a.WeekNumber INTO #tempcccc  FROM #AllDates  a
                                LEFT JOIN  LANTAVIAPurchaseOrder b ON   a.WeekNumber=CONVERT(NVARCHAR(20),b.mtime,23)  ";
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        sqlStr = sqlStr + " and b.InvCode in (" + BuildSqlInList(InvName) + ") ";
                    }
                    // ORDER BY uses the label text directly, and yyyy-mm-dd text sorts in date
                    // order. The closing statements build the zero-filled key-by-period grid as in
                    // GetInvoicePriceSearcs, but they sum UnitPrice.
                    sqlStr = sqlStr + @" GROUP BY a.WeekNumber,b.VenCode ORDER BY a.WeekNumber   ASC 
                                    SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL 
                                    SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL 
                                    SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.UnitPrice,0)UnitPrice,
                                    (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1 
                                    LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber WHERE kk.VenCode IS NOT null
                                    GROUP BY kk.VenCode,cc.UnitPrice,kk2.WeekNumber ORDER BY 1,2
                                     DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE
                                    DROP TABLE #AllDates";
                }

                if (radios == "周")
                {
                    // Week periods match the invoice week branch: seven-day spans from @StartDate,
                    // inclusive at both ends, labelled by week-of-year number.
                    sqlStr = @"DECLARE @StartDate DATE = '{0}'  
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


                                SELECT ISNULL(SUM(UnitPrice),0) AS UnitPrice,b.InvCode,a.WeekNumber INTO #tempcccc  FROM #Days  a
                                LEFT JOIN  LANTAVIAPurchaseOrder b ON  a.WeekStart<=b.mtime and a.WeekEnd>=b.mtime ";
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        sqlStr = sqlStr + " and b.InvCode in (" + BuildSqlInList(InvName) + ") ";
                    }
                    // Grouping switches to InvCode here, so the grid pairs every inventory code
                    // that had an order with every week.
                    sqlStr = sqlStr + @" GROUP BY a.WeekNumber,b.InvCode ORDER BY CAST(a.WeekNumber AS int)  ASC 
                                    SELECT DISTINCT  InvCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE InvCode IS NOT NULL 
                                    SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL 
                                    SELECT kk.InvCode AS Type,kk2.WeekNumber,ISNULL(cc.UnitPrice,0)UnitPrice,
                                    (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1 
                                    LEFT JOIN  #tempcccc  cc ON cc.InvCode=kk.InvCode AND cc.WeekNumber=kk2.WeekNumber WHERE kk.InvCode IS NOT null
                                    GROUP BY kk.InvCode,cc.UnitPrice,kk2.WeekNumber ORDER BY 1,2 
                                     DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE
                                    DROP TABLE #Days";
                }
                else if (radios == "月")
                {
                    // MonthEnd is the first day of the following month and the join is inclusive
                    // at both ends, so an order stamped at midnight on the first of a month counts
                    // in that month and in the month before.
                    sqlStr = @"DECLARE @StartDate DATE = '{0}'  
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


                                SELECT ISNULL(SUM(UnitPrice),0) AS UnitPrice,b.InvCode,a.WeekNumber INTO #tempcccc  FROM #Months  a
                                LEFT JOIN  LANTAVIAPurchaseOrder b ON  a.MonthStart<=b.mtime and a.MonthEnd>=b.mtime ";
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        sqlStr = sqlStr + " and b.InvCode in (" + BuildSqlInList(InvName) + ") ";
                    }
                    // The ORDER BY on this SELECT INTO does not set the output order. The final
                    // statement sorts by Type and then by label text, so month 10 comes before
                    // month 9 of the same year.
                    sqlStr = sqlStr + @" GROUP BY a.WeekNumber,b.InvCode ORDER BY MIN(a.MonthStart)  ASC 
                                    SELECT DISTINCT  InvCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE InvCode IS NOT NULL 
                                    SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL 
                                    SELECT kk.InvCode AS Type,kk2.WeekNumber,ISNULL(cc.UnitPrice,0)UnitPrice,
                                    (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1 
                                    LEFT JOIN  #tempcccc  cc ON cc.InvCode=kk.InvCode AND cc.WeekNumber=kk2.WeekNumber WHERE kk.InvCode IS NOT null
                                    GROUP BY kk.InvCode,cc.UnitPrice,kk2.WeekNumber ORDER BY 1,2 
                                     DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE
                                    DROP TABLE #Months";
                }

                #endregion



                // The InvName list was already quoted by BuildSqlInList before this call, but any
                // brace in it still reaches Format and makes it throw, which the catch turns into
                // null.
                sqlStr = string.Format(sqlStr, EscapeSqlLiteral(BegionDate), EscapeSqlLiteral(EndDate));

                DataTable dataTable = this.Repository().FindTableBySql(sqlStr.ToString());
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    return dataTable;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Prepares text for placement between single quotes in a T-SQL literal by doubling each
        /// single quote so it cannot end the literal early: ab'c becomes ab''c. Null yields an
        /// empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated list into quoted SQL literals for an IN clause. Trailing commas
        /// are removed first. Each item is then trimmed of spaces and of surrounding single quotes
        /// before inner quotes are doubled, so " A01, 'B02',," becomes 'A01','B02'. Only trailing
        /// commas are dropped, so "A,,B" gives 'A','','B'. A null list would throw, and the callers
        /// here pass only text that has passed IsNullOrWhiteSpace.
        /// </summary>
        private static string BuildSqlInList(string values)
        {
            return string.Join(",", values.TrimEnd(',').Split(',')
                .Select(v => "'" + v.Trim().Trim('\'').Replace("'", "''") + "'"));
        }
    }
}
