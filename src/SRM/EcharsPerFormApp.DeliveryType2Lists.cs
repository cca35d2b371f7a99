/*
 * Builds pivot tables of delivery-notice figures, one row per vendor code and one column per
 * period, and returns them as DataTables. Both public methods parse the JSON filter and choose a
 * day, week or month T-SQL batch from the radios value. They then append optional vendor and item
 * clauses and run the batch through SqlHelper.GetDataTableBySql with the same four parameters.
 * Each batch fills a temp table of period labels, joins the labels into a PIVOT column list, runs
 * the pivot through sp_executesql and drops the temp table. ToCodeList normalizes the
 * comma-separated code lists that both methods bind.
 */
using Newtonsoft.Json.Linq;
using AlviZo.Code;
using AlviZo.Data;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Domain._04_ViewModel.SRM;
using AlviZo.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq.Expressions;

namespace AlviZo.Application.SRM
{
    public partial class EcharsPerFormApp : RepositoryFactory<LANTAVIAVendor>
    {
        public DataTable GetDeliveryNoticeType2ByLB(string queryJson, ref Pagination jqgridparam)
        {
            DataTable DT = new DataTable();
            var jsonData = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            var sqlStr = "";
            // Day mode. In all three modes the ratio uses a CASE that yields NULL when the type 1
            // sum is zero, which avoids dividing by zero. Multiplying by 1.0 keeps integer
            // quantities from truncating: 20 of type 2 over 50 of type 1 gives 0.4, not 0.
            if (jsonData["radios"].ToString() == "日")
            {
                // The recursive CTE starts at @StartDate and adds a day while the previous day is
                // before @EndDate, so both ends are included. A start and end three days apart
                // give four yyyy-mm-dd labels, and a start after the end gives only the start day.
                // MAXRECURSION 0 lifts the default limit of 100 levels, so long ranges still run.
                // FOR XML PATH builds ",[label],[label]…", STUFF drops the first comma, and
                // DISTINCT removes the repeats the LEFT JOIN makes when a day has several notices.
                sqlStr = @"DECLARE @StartDate DATE = @BeginDateParam    
                            DECLARE @EndDate DATE = @EndDateParam    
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
  
                            -- 构建PIVOT的列标题  
                            SELECT @cols =   
					                  STUFF((SELECT DISTINCT ',' + QUOTENAME(CONVERT(NVARCHAR, dr.WeekNumber))  
                                    FROM #AllDates  dr
					                LEFT JOIN LANTAVIADeliveryNotice p ON CONVERT(NVARCHAR(20),p.mtime,23)= dr.WeekNumber
                                        FOR XML PATH(''), TYPE  
                                    ).value('.', 'NVARCHAR(MAX)')   
                                    ,1,1,'')  
  
                            -- 构建PIVOT查询  
                            SET @query = '  
                            SELECT *  
                            FROM (  
                                 SELECT 
                                 dr.WeekNumber, 
                                 CONVERT(NVARCHAR, p.VenCode) AS VenCode, 
                                 CASE 
                                 WHEN SUM(CASE WHEN DNType = ''1'' THEN Quantity ELSE 0 END) = 0 
                                 THEN NULL
                                 ELSE SUM(CASE WHEN DNType = ''2'' THEN Quantity ELSE 0 END) * 1.0 / SUM(CASE WHEN DNType = ''1'' THEN Quantity ELSE 0 END) END AS quantity
                                FROM #AllDates dr    
                                LEFT JOIN LANTAVIADeliveryNotice p ON CONVERT(NVARCHAR(20), p.mtime, 23) = dr.WeekNumber
                                WHERE 1=1";
                // These clauses go into the text of @query, so their quotes are doubled here and
                // become single quotes when the dynamic SQL runs. The vendor clause is added only
                // when VenName is not blank, but @VenCodesParam is bound in every case.
                if (!string.IsNullOrWhiteSpace(jsonData["VenName"].ToString()))
                {
                    // Wrapping both the code and the list in commas makes CHARINDEX match whole
                    // items only. With @VenCodes "A1,B2", code A1 gives ",A1," inside ",A1,B2,"
                    // and passes, while code A gives ",A," and fails.
                    sqlStr = sqlStr + " and CHARINDEX('','' + CONVERT(NVARCHAR(MAX), p.VenCode) + '','', '','' + @VenCodes + '','') > 0 ";
                }
                if (!string.IsNullOrWhiteSpace(jsonData["InvName"].ToString()))
                {
                    // In day mode the item clause uses the same whole-item match as vendors. That
                    // is why InvName goes through ToCodeList further down in this mode only.
                    sqlStr = sqlStr + " and CHARINDEX('','' + CONVERT(NVARCHAR(MAX), p.InvCode) + '','', '','' + @InvName + '','') > 0 ";
                }
                // Closes the inner query, grouped by period and vendor, and pivots it so that each
                // label in @cols becomes a column. Each period and vendor pair is a single row, so
                // SUM(quantity) returns that row's value, and periods with no row for a vendor
                // show NULL. Without a vendor filter, periods with no notices join to NULL columns
                // and form their own group with a NULL VenCode. sp_executesql declares @VenCodes
                // and @InvName for the dynamic text and fills them from the outer parameters.
                sqlStr = sqlStr + @" group by dr.WeekNumber,p.VenCode) x  
                            PIVOT (    
                                sum( quantity)
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query, N'@VenCodes NVARCHAR(MAX), @InvName NVARCHAR(MAX)', @VenCodes = @VenCodesParam, @InvName = @InvNameParam;  
			                DROP TABLE #AllDates";
            }
            else if (jsonData["radios"].ToString() == "周")
            {
                // Each row is one week: it starts at @StartDate and steps by 7 days. WeekEnd is
                // six days after WeekStart, and BETWEEN includes both ends. The column key is
                // DATEPART(WEEK), which restarts every January. For example, a range that crosses
                // a year end can give two different weeks the same key, and PIVOT then sums them
                // into one column.
                sqlStr = @"DECLARE @StartDate DATE = @BeginDateParam    
                            DECLARE @EndDate DATE = @EndDateParam    
                            DECLARE @cols AS NVARCHAR(MAX),  
                                    @query  AS NVARCHAR(MAX);  
  
                            ;WITH DateRanges AS (    
      							  SELECT     
                                        WeekStart = @StartDate,    
                                        WeekEnd = DATEADD(DAY, 6, @StartDate), -- 假设周六是每周的最后一天  
                                        WeekNumber = DATEPART(WEEK, @StartDate) -- 假设周一是每周的第一天  
                                    UNION ALL    
                                    SELECT     
                                        DATEADD(WEEK, 1, WeekStart),    
                                        DATEADD(DAY, 6, DATEADD(WEEK, 1, WeekStart)),  
                                        DATEPART(WEEK, DATEADD(WEEK, 1, WeekStart))  
                                    FROM DateRanges    
                                    WHERE DATEADD(WEEK, 1, WeekStart) <= @EndDate    
                                )  
                            SELECT WeekStart, WeekEnd, WeekNumber  
                            INTO #Days  
                            FROM DateRanges  
                            OPTION (MAXRECURSION 0);  
  
                            -- 构建PIVOT的列标题  
                            SELECT @cols =   
					                  STUFF((SELECT DISTINCT ',' + QUOTENAME(CONVERT(NVARCHAR, dr.WeekNumber))  
                                    FROM #Days  dr
					                LEFT JOIN LANTAVIADeliveryNotice p ON CONVERT(NVARCHAR(20),p.mtime,23) BETWEEN dr.WeekStart AND dr.WeekEnd  
                                        FOR XML PATH(''), TYPE  
                                    ).value('.', 'NVARCHAR(MAX)')   
                                    ,1,1,'')  
  
                            -- 构建PIVOT查询  
                            SET @query = '  
                            SELECT *  
                            FROM (  
                                SELECT 
        dr.WeekNumber, 
        CONVERT(NVARCHAR, p.VenCode) AS VenCode, 
        CASE 
            WHEN SUM(CASE WHEN DNType = ''1'' THEN Quantity ELSE 0 END) = 0 
            THEN NULL
            ELSE SUM(CASE WHEN DNType = ''2'' THEN Quantity ELSE 0 END) * 1.0 / SUM(CASE WHEN DNType = ''1'' THEN Quantity ELSE 0 END)
        END AS quantity
    FROM #Days dr    
    LEFT JOIN LANTAVIADeliveryNotice p ON CONVERT(NVARCHAR(20), p.mtime, 23) BETWEEN dr.WeekStart AND dr.WeekEnd
    WHERE 1=1 ";
                // Week mode. WeekStart advances seven days while the next start is on or before
                // @EndDate, so the last week's WeekEnd can fall after @EndDate and still collect
                // those notices. The join turns mtime into yyyy-mm-dd text, which converts back to
                // a date against the DATE bounds. A notice late in the day on WeekEnd therefore
                // still falls in that week.
                if (!string.IsNullOrWhiteSpace(jsonData["VenName"].ToString()))
                {
                    sqlStr = sqlStr + " and CHARINDEX('','' + CONVERT(NVARCHAR(MAX), p.VenCode) + '','', '','' + @VenCodes + '','') > 0 ";
                }
                // Week mode matches InvName as a substring with LIKE, so "A1" also matches "XA12".
                // The raw InvName is bound for this mode, without ToCodeList.
                if (!string.IsNullOrWhiteSpace(jsonData["InvName"].ToString()))
                {
                    sqlStr = sqlStr + " and InvCode like ''%'' + @InvName + ''%''";
                }
                // The pivot, parameter binding and cleanup are the same as in day mode, with #Days
                // as the temp table. The column labels are the bare DATEPART(WEEK) integers.
                sqlStr = sqlStr + @"  group by dr.WeekNumber,p.VenCode) x  
                            PIVOT (    
                                sum( quantity)
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query, N'@VenCodes NVARCHAR(MAX), @InvName NVARCHAR(MAX)', @VenCodes = @VenCodesParam, @InvName = @InvNameParam;  
			                DROP TABLE #Days";
            }
            else if (jsonData["radios"].ToString() == "月")
            {
                // Month mode anchors the first bucket at the first day of @StartDate's month. It
                // adds one month per row while the next month start is on or before @EndDate, so
                // the month that holds @EndDate is included. MonthEnd is the first day of the
                // following month. Labels are the month number, an underscore and the year, so
                // month three gives a label that starts with "3_". Unlike day and week mode, the
                // join compares the raw mtime with BETWEEN and does no text conversion.
                sqlStr = @"DECLARE @StartDate DATE = @BeginDateParam  
                            DECLARE @EndDate DATE = @EndDateParam  
                            DECLARE @cols AS NVARCHAR(MAX),  
                                    @query  AS NVARCHAR(MAX); 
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
  
                            -- 构建PIVOT的列标题  
                              SELECT @cols =   
					                  STUFF((SELECT DISTINCT ',' + QUOTENAME(CONVERT(NVARCHAR, dr.WeekNumber))  
                                       FROM #Months  dr
					                LEFT JOIN LANTAVIADeliveryNotice p ON p.mtime BETWEEN dr.MonthStart AND dr.MonthEnd
                                        FOR XML PATH(''), TYPE  
                                    ).value('.', 'NVARCHAR(MAX)')   
                                    ,1,1,'')  
  
                            -- 构建PIVOT查询  
                            SET @query = '  
                            SELECT *  
                            FROM (  
                                  SELECT 
                                    dr.WeekNumber, 
                                    CONVERT(NVARCHAR, p.VenCode) AS VenCode, 
                                    CASE 
                                        WHEN SUM(CASE WHEN DNType = ''1'' THEN Quantity ELSE 0 END) = 0 
                                        THEN NULL
                                        ELSE SUM(CASE WHEN DNType = ''2'' THEN Quantity ELSE 0 END) * 1.0 / SUM(CASE WHEN DNType = ''1'' THEN Quantity ELSE 0 END)
                                    END AS quantity
                                FROM #Months dr    
                                LEFT JOIN LANTAVIADeliveryNotice p ON p.mtime BETWEEN dr.MonthStart AND dr.MonthEnd
                                WHERE 1=1";
                // The vendor clause is the same whole-item CHARINDEX match used in the other
                // modes.
                if (!string.IsNullOrWhiteSpace(jsonData["VenName"].ToString()))
                {
                    sqlStr = sqlStr + " and CHARINDEX('','' + CONVERT(NVARCHAR(MAX), p.VenCode) + '','', '','' + @VenCodes + '','') > 0 ";
                }
                if (!string.IsNullOrWhiteSpace(jsonData["InvName"].ToString()))
                {
                    // Month mode matches items as a substring with LIKE, as week mode does, but it
                    // qualifies the column as p.InvCode.
                    sqlStr = sqlStr + " and p.InvCode like ''%'' + @InvName + ''%''";
                }
                // The pivot and binding are the same as in the other modes. #Months is dropped
                // only after sp_executesql has read it.
                sqlStr = sqlStr + @" group by dr.WeekNumber,p.VenCode) x  
                            PIVOT (    
                                sum( quantity)   
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query, N'@VenCodes NVARCHAR(MAX), @InvName NVARCHAR(MAX)', @VenCodes = @VenCodesParam, @InvName = @InvNameParam;  
			                DROP TABLE #Months";
            }

            // InvName is normalized only in day mode, because only there does it feed a whole-item
            // CHARINDEX list. Week and month mode use it as a LIKE pattern, so it is passed
            // exactly as received.
            var invName = jsonData["InvName"].ToString();
            if (jsonData["radios"].ToString() == "日")
            {
                invName = ToCodeList(invName);
            }
            // The dates are sent as the strings from the JSON and turned into DATE by the DECLARE
            // lines, so they must be values SQL Server can convert. The begin date is read from
            // the key spelled BegionDate. VenCodes is normalized and bound even when its clause
            // was not appended.
            var list = SqlHelper.GetDataTableBySql(sqlStr,
                new SqlParameter("@BeginDateParam", jsonData["BegionDate"].ToString()),
                new SqlParameter("@EndDateParam", jsonData["EndDate"].ToString()),
                new SqlParameter("@VenCodesParam", ToCodeList(jsonData["VenName"].ToString())),
                new SqlParameter("@InvNameParam", invName));
            // The table comes straight from SqlHelper and is not paged here.
            return list;
        }

        /// <summary>
        /// Mirrors GetDeliveryNoticeType2ByLB in period modes, filter clauses, parameters and temp
        /// tables. Each cell is built from two COUNT subqueries cast to DECIMAL(11,4) instead of
        /// from the notice quantity ratio. The denominator counts all of LANTAVIADeliveryNotice,
        /// whatever the period, vendor or filters.
        /// </summary>
        public DataTable GetDeliveryNoticeTypeJQ2ByLB(string queryJson, ref Pagination jqgridparam)
        {
            DataTable DT = new DataTable();
            var jsonData = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            var sqlStr = "";
            // Day mode, with the same daily labels and both ends included, as in the first method.
            if (jsonData["radios"].ToString() == "日")
            {
                // The quantity column counts purchase orders whose mtime is on or before
                // ArriveDate and divides by the count of all delivery notices. It is cast to
                // DECIMAL(11,4), so for example 37 over 50 gives 0.7400. If LANTAVIADeliveryNotice is
                // empty, this divides by zero and the query fails.
                sqlStr = @"DECLARE @StartDate DATE = @BeginDateParam    
                            DECLARE @EndDate DATE = @EndDateParam    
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
  
                            -- 构建PIVOT的列标题  
                            SELECT @cols =   
					                  STUFF((SELECT DISTINCT ',' + QUOTENAME(CONVERT(NVARCHAR, dr.WeekNumber))  
                                    FROM #AllDates  dr
					                LEFT JOIN LANTAVIADeliveryNotice p ON CONVERT(NVARCHAR(20),p.mtime,23)= dr.WeekNumber
                                        FOR XML PATH(''), TYPE  
                                    ).value('.', 'NVARCHAR(MAX)')   
                                    ,1,1,'')  
  
                            -- 构建PIVOT查询  
                            SET @query = '  
                            SELECT *  
                            FROM (  
                                 SELECT 
                                 dr.WeekNumber, 
                                 CONVERT(NVARCHAR, p.VenCode) AS VenCode, 
                                 CAST((1.0 * (SELECT COUNT(*) FROM LANTAVIAPurchaseOrder WHERE mtime <= ArriveDate)) / (SELECT COUNT(*) FROM LANTAVIADeliveryNotice) AS DECIMAL(11, 4)) AS quantity
                                FROM #AllDates dr    
                                LEFT JOIN LANTAVIADeliveryNotice p ON CONVERT(NVARCHAR(20), p.mtime, 23) = dr.WeekNumber
                                WHERE 1=1";
                // The whole-item vendor match is bound through @VenCodes, as in the first method.
                if (!string.IsNullOrWhiteSpace(jsonData["VenName"].ToString()))
                {
                    sqlStr = sqlStr + " and CHARINDEX('','' + CONVERT(NVARCHAR(MAX), p.VenCode) + '','', '','' + @VenCodes + '','') > 0 ";
                }
                if (!string.IsNullOrWhiteSpace(jsonData["InvName"].ToString()))
                {
                    // The whole-item item match pairs with the ToCodeList step on InvName further
                    // down.
                    sqlStr = sqlStr + " and CHARINDEX('','' + CONVERT(NVARCHAR(MAX), p.InvCode) + '','', '','' + @InvName + '','') > 0 ";
                }
                // Each period and vendor group yields one row, so the PIVOT SUM returns that row's
                // cast value.
                sqlStr = sqlStr + @" group by dr.WeekNumber,p.VenCode) x  
                            PIVOT (    
                                sum( quantity)
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query, N'@VenCodes NVARCHAR(MAX), @InvName NVARCHAR(MAX)', @VenCodes = @VenCodesParam, @InvName = @InvNameParam;  
			                DROP TABLE #AllDates";
            }
            else if (jsonData["radios"].ToString() == "周")
            {
                // Week mode builds the same seven-day windows and DATEPART(WEEK) labels as the
                // first method's week mode.
                sqlStr = @"DECLARE @StartDate DATE = @BeginDateParam    
                            DECLARE @EndDate DATE = @EndDateParam    
                            DECLARE @cols AS NVARCHAR(MAX),  
                                    @query  AS NVARCHAR(MAX);  
  
                            ;WITH DateRanges AS (    
      							  SELECT     
                                        WeekStart = @StartDate,    
                                        WeekEnd = DATEADD(DAY, 6, @StartDate), -- 假设周六是每周的最后一天  
                                        WeekNumber = DATEPART(WEEK, @StartDate) -- 假设周一是每周的第一天  
                                    UNION ALL    
                                    SELECT     
                                        DATEADD(WEEK, 1, WeekStart),    
                                        DATEADD(DAY, 6, DATEADD(WEEK, 1, WeekStart)),  
                                        DATEPART(WEEK, DATEADD(WEEK, 1, WeekStart))  
                                    FROM DateRanges    
                                    WHERE DATEADD(WEEK, 1, WeekStart) <= @EndDate    
                                )  
                            SELECT WeekStart, WeekEnd, WeekNumber  
                            INTO #Days  
                            FROM DateRanges  
                            OPTION (MAXRECURSION 0);  
  
                            -- 构建PIVOT的列标题  
                            SELECT @cols =   
					                  STUFF((SELECT DISTINCT ',' + QUOTENAME(CONVERT(NVARCHAR, dr.WeekNumber))  
                                    FROM #Days  dr
					                LEFT JOIN LANTAVIADeliveryNotice p ON CONVERT(NVARCHAR(20),p.mtime,23) BETWEEN dr.WeekStart AND dr.WeekEnd  
                                        FOR XML PATH(''), TYPE  
                                    ).value('.', 'NVARCHAR(MAX)')   
                                    ,1,1,'')  
  
                            -- 构建PIVOT查询  
                            SET @query = '  
                            SELECT *  
                            FROM (  
                                SELECT 
        dr.WeekNumber, 
        CONVERT(NVARCHAR, p.VenCode) AS VenCode, 
        CAST((1.0 * (SELECT COUNT(*) FROM LANTAVIAPurchaseOrder WHERE mtime <= ArriveDate)) / (SELECT COUNT(*) FROM LANTAVIADeliveryNotice) AS DECIMAL(11, 4)) AS quantity
    FROM #Days dr    
    LEFT JOIN LANTAVIADeliveryNotice p ON CONVERT(NVARCHAR(20), p.mtime, 23) BETWEEN dr.WeekStart AND dr.WeekEnd
    WHERE 1=1 ";
                // The vendor clause is the same comma-wrapped CHARINDEX test used in every mode.
                if (!string.IsNullOrWhiteSpace(jsonData["VenName"].ToString()))
                {
                    sqlStr = sqlStr + " and CHARINDEX('','' + CONVERT(NVARCHAR(MAX), p.VenCode) + '','', '','' + @VenCodes + '','') > 0 ";
                }
                if (!string.IsNullOrWhiteSpace(jsonData["InvName"].ToString()))
                {
                    // A substring LIKE on InvCode, so the raw InvName is bound for this mode.
                    sqlStr = sqlStr + " and InvCode like ''%'' + @InvName + ''%''";
                }
                // #Days is dropped after the dynamic pivot has run.
                sqlStr = sqlStr + @"  group by dr.WeekNumber,p.VenCode) x  
                            PIVOT (    
                                sum( quantity)
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query, N'@VenCodes NVARCHAR(MAX), @InvName NVARCHAR(MAX)', @VenCodes = @VenCodesParam, @InvName = @InvNameParam;  
			                DROP TABLE #Days";
            }
            else if (jsonData["radios"].ToString() == "月")
            {
                // Month mode builds the same month buckets and month_year labels, and uses the
                // same raw BETWEEN join on mtime.
                sqlStr = @"DECLARE @StartDate DATE = @BeginDateParam  
                            DECLARE @EndDate DATE = @EndDateParam  
                            DECLARE @cols AS NVARCHAR(MAX),  
                                    @query  AS NVARCHAR(MAX); 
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
  
                            -- 构建PIVOT的列标题  
                              SELECT @cols =   
					                  STUFF((SELECT DISTINCT ',' + QUOTENAME(CONVERT(NVARCHAR, dr.WeekNumber))  
                                       FROM #Months  dr
					                LEFT JOIN LANTAVIADeliveryNotice p ON p.mtime BETWEEN dr.MonthStart AND dr.MonthEnd
                                        FOR XML PATH(''), TYPE  
                                    ).value('.', 'NVARCHAR(MAX)')   
                                    ,1,1,'')  
  
                            -- 构建PIVOT查询  
                            SET @query = '  
                            SELECT *  
                            FROM (  
                                  SELECT 
                                    dr.WeekNumber, 
                                    CONVERT(NVARCHAR, p.VenCode) AS VenCode, 
                                   CAST((1.0 * (SELECT COUNT(*) FROM LANTAVIAPurchaseOrder WHERE mtime <= ArriveDate)) / (SELECT COUNT(*) FROM LANTAVIADeliveryNotice) AS DECIMAL(11, 4)) AS quantity
                                FROM #Months dr    
                                LEFT JOIN LANTAVIADeliveryNotice p ON p.mtime BETWEEN dr.MonthStart AND dr.MonthEnd
                                WHERE 1=1";
                if (!string.IsNullOrWhiteSpace(jsonData["VenName"].ToString()))
                {
                    sqlStr = sqlStr + " and CHARINDEX('','' + CONVERT(NVARCHAR(MAX), p.VenCode) + '','', '','' + @VenCodes + '','') > 0 ";
                }
                if (!string.IsNullOrWhiteSpace(jsonData["InvName"].ToString()))
                {
                    // The LIKE is qualified with p. here, as in the first method's month mode.
                    sqlStr = sqlStr + " and p.InvCode like ''%'' + @InvName + ''%''";
                }
                // #Months is dropped after the dynamic pivot has run.
                sqlStr = sqlStr + @" group by dr.WeekNumber,p.VenCode) x  
                            PIVOT (    
                                sum( quantity)   
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query, N'@VenCodes NVARCHAR(MAX), @InvName NVARCHAR(MAX)', @VenCodes = @VenCodesParam, @InvName = @InvNameParam;  
			                DROP TABLE #Months";
            }
            // As in the first method, only day mode turns InvName into a code list. The other
            // modes bind it unchanged for LIKE.
            var invName = jsonData["InvName"].ToString();
            if (jsonData["radios"].ToString() == "日")
            {
                invName = ToCodeList(invName);
            }
            // The parameters are the same four as in the first method, sent as strings, with
            // VenCodes normalized in every mode.
            var list = SqlHelper.GetDataTableBySql(sqlStr,
                new SqlParameter("@BeginDateParam", jsonData["BegionDate"].ToString()),
                new SqlParameter("@EndDateParam", jsonData["EndDate"].ToString()),
                new SqlParameter("@VenCodesParam", ToCodeList(jsonData["VenName"].ToString())),
                new SqlParameter("@InvNameParam", invName));
            return list;
        }

        /// <summary>
        /// Turns a loose comma-separated list into the compact form the comma-wrapped CHARINDEX
        /// test expects. For example, " 'A1' , ,B2 " becomes "A1,B2". Blank input returns an empty
        /// string. A null value fails at Split.
        /// </summary>
        private static string ToCodeList(string value)
        {
            var codes = new List<string>();
            foreach (var item in value.Split(','))
            {
                // Trims whitespace, then single quotes, then whitespace again, so both " 'A1' "
                // and "' A1 '" reduce to A1.
                var code = item.Trim().Trim('\'').Trim();
                // Skips items that are empty after trimming, so doubled or trailing commas add no
                // empty code. An empty code would otherwise create ",," in the list.
                if (code.Length > 0)
                {
                    codes.Add(code);
                }
            }
            // Joins with bare commas and no spaces, which the ',' + code + ',' test in the SQL
            // relies on.
            return string.Join(",", codes);
        }
    }
}
