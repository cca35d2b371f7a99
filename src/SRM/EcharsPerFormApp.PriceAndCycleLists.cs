/*
 * Produces supplier-by-period pivot tables of purchase-order amounts (UnitPrice times Quantity)
 * over a date range chosen by the caller. Both public methods parse the same JSON query and pass
 * the item-code list through QuoteInvCodes. They then pick one of three T-SQL batches by the
 * "radios" value: per day, per week or per month. Each batch fills a temp table of period buckets,
 * joins their labels into a column list, and runs a dynamic PIVOT over LANTAVIAPurchaseOrder
 * through sp_executesql, so the result's columns are only known at run time. The item-code filter
 * is spliced as text into that dynamic query, which is why QuoteInvCodes must run first, while the
 * two dates travel as SQL parameters to SqlHelper.GetDataTableBySql.
 */
using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Repository;
using System.Web;
using System.Data;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using AlviZo.Domain._03_Entity.SRM;
using LANTAVIASoft.SendMail;
namespace AlviZo.Application.SRM
{ 
    public partial class EcharsPerFormApp : RepositoryFactory<LANTAVIAVendor>
    {

        /// <summary>
        /// 按料号分析获取列表数据
        /// </summary>
        /// <param name="queryJson">查询参数</param>
        /// <returns>返回列表</returns>
        public DataTable GetPoPriceSumGridJsonByLB(string queryJson, ref Pagination jqgridparam)
        {
            // Reads the JSON keys InvName, radios, BegionDate and EndDate with no null check, so
            // each must be present. The returned table has a VenCode column plus one column per
            // period, each holding the summed amount for that supplier in that period, or NULL
            // where no row matched.
            DataTable dt = new DataTable();
            var queryParam = queryJson.ToJObject();
            // Rewrites the raw comma list into the doubly quoted form the dynamic SQL needs. An
            // input holding only blanks or commas becomes an empty string, which later skips the
            // item filter so every item is summed.
            queryParam["InvName"] = QuoteInvCodes(queryParam["InvName"].ToString());

            List<DbParameter> dbParameter = new List<DbParameter>();
            string sql = "";


            // Only the exact strings 日, 周 and 月 select a query. Any other value leaves sql as the
            // empty string, and that is what gets passed to SqlHelper.
            if (queryParam["radios"].ToString() == "日")
            {
                // Day mode: the recursive CTE emits every date from @StartDate through @EndDate
                // inclusive, labelled in style 23 (yyyy-mm-dd). MAXRECURSION 0 lifts the default
                // limit of 100 recursions, so ranges longer than about a hundred days still work.
                // Because the LEFT JOIN in the @cols query keeps every bucket, each day in range
                // becomes a pivot column even when it has no orders. QUOTENAME brackets the
                // hyphenated labels so they are legal column names.
                sql = @"DECLARE @StartDate DATE = @BeginDateValue    
                            DECLARE @EndDate DATE = @EndDateValue    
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
					                LEFT JOIN LANTAVIAPurchaseOrder p ON CONVERT(NVARCHAR(20),p.mtime,23)= dr.WeekNumber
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
					                isnull(UnitPrice,0)*p.Quantity  as UnitPrice 
                                FROM #AllDates dr    
                                LEFT JOIN LANTAVIAPurchaseOrder p ON CONVERT(NVARCHAR(20),p.mtime,23)= dr.WeekNumber   WHERE 1=1";

                // The filter is appended while the SET @query string literal is still open, so it
                // becomes part of the dynamic query text, not of the outer batch. That is why
                // codes arrive as N''code'' and turn into N'code' once the outer literal is
                // parsed.
                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    // Example: an InvName of A01,B02 yields in (N''A01'',N''B02'') inside the
                    // outer literal, which the dynamic query then sees as N'A01',N'B02'.
                    sql += " and InvCode in (" + queryParam["InvName"].ToString().TrimEnd(',') + ") ";
                }



                // Closes the derived table, pivots SUM(UnitPrice) by bucket label using the @cols
                // list, and ends the string literal. PIVOT groups by the one remaining column,
                // VenCode, giving one row per supplier. The temp table created by the outer batch
                // is visible inside sp_executesql, and it is dropped only after that call returns.
                sql += @"  ) x  
                            PIVOT (    
                                SUM(UnitPrice)    
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #AllDates";


            }
            if (queryParam["radios"].ToString() == "周")
            {
                // Week mode: each bucket starts at @StartDate plus a whole number of weeks, with
                // WeekEnd seven days later. New buckets are added while the next start is on or
                // before @EndDate; for example, a 20-day range starting at day 0 gives buckets
                // starting at days 0, 7 and 14. Column labels are DATEPART(WEEK) numbers, whose
                // values depend on the session's DATEFIRST setting.
                sql = @"DECLARE @StartDate DATE = @BeginDateValue    
                            DECLARE @EndDate DATE = @EndDateValue    
                            DECLARE @cols AS NVARCHAR(MAX),  
                                    @query  AS NVARCHAR(MAX);  

                            ;WITH DateRanges AS (    
                              SELECT     
                                    WeekStart = @StartDate,    
                                    WeekEnd = DATEADD(DAY, 7, @StartDate), -- 假设周六是每周的最后一天  
                                    WeekNumber = DATEPART(WEEK, @StartDate) -- 假设周一是每周的第一天  
                                UNION ALL    
                                SELECT     
                                    DATEADD(WEEK, 1, WeekStart),    
                                    DATEADD(DAY, 7, DATEADD(WEEK, 1, WeekStart)),  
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
					                LEFT JOIN LANTAVIAPurchaseOrder p ON p.mtime BETWEEN dr.WeekStart AND dr.WeekEnd  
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
					                isnull(UnitPrice,0)*p.Quantity  as UnitPrice 
                                FROM #Days dr    
                                LEFT JOIN LANTAVIAPurchaseOrder p ON p.mtime BETWEEN dr.WeekStart AND dr.WeekEnd   WHERE 1=1";
                // This is the same splice into the still-open dynamic query literal as in day
                // mode. Orders join a week when mtime falls BETWEEN WeekStart and WeekEnd, both
                // ends inclusive.
                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    sql += " and InvCode in (" + queryParam["InvName"].ToString().TrimEnd(',') + ") ";
                }



                // Week labels are plain numbers, so QUOTENAME in @cols turns them into bracketed
                // identifiers such as [12] that the PIVOT IN list accepts.
                sql += @"  ) x  
                            PIVOT (    
                                SUM(UnitPrice)    
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #Days";
            }
            if (queryParam["radios"].ToString() == "月")
            {
                // Month mode: the first bucket starts on the first day of @StartDate's month, even
                // when @StartDate falls mid-month, and each bucket ends on the first day of the
                // following month. Buckets continue while the next month start is on or before
                // @EndDate. Labels join the month number and the year with an underscore and no
                // zero padding, so the fifth month is labelled 5_ followed by the four-digit year.
                sql = @"DECLARE @StartDate DATE = @BeginDateValue  
                            DECLARE @EndDate DATE = @EndDateValue  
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
					                LEFT JOIN LANTAVIAPurchaseOrder p ON p.mtime BETWEEN dr.MonthStart AND dr.MonthEnd  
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
					                isnull(UnitPrice,0)*p.Quantity  as UnitPrice 
                                FROM #Months dr    
                                LEFT JOIN LANTAVIAPurchaseOrder p ON p.mtime BETWEEN dr.MonthStart AND dr.MonthEnd WHERE 1=1";
                // Matching orders fall BETWEEN MonthStart and MonthEnd inclusive. The item filter
                // is added only when QuoteInvCodes produced at least one code.
                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    sql += " and InvCode in (" + queryParam["InvName"].ToString().TrimEnd(',') + ") ";
                }

                // Same pivot and cleanup as the other modes, dropping #Months after the dynamic
                // query has read it.
                sql += @") x  
                            PIVOT (    
                                SUM(UnitPrice)    
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #Months";
            }
            // The dates are JSON strings passed as string parameters and converted by SQL Server
            // when assigned to the DATE variables @StartDate and @EndDate, so they must be in a
            // form the server can read as a date. The start date is read under the key BegionDate.
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@BeginDateValue", queryParam["BegionDate"].ToString()),
                new SqlParameter("@EndDateValue", queryParam["EndDate"].ToString())
            };
            // The batch yields a single result set, the pivot from sp_executesql, because the
            // SELECT INTO and the variable assignment send no rows to the client.
            DataTable db = SqlHelper.GetDataTableBySql(sql, parameters);

            return db;


        }
        /// <summary>
        /// 采购周期分析
        /// </summary>
        /// <param name="queryJson">查询参数</param>
        /// <returns>返回列表</returns>
        public DataTable GetProcurementcycleJsonByLB(string queryJson, ref Pagination jqgridparam)
        {
            // Takes the same query keys and runs the same three day, week and month batches as
            // GetPoPriceSumGridJsonByLB, so its columns also hold UnitPrice times Quantity summed
            // per supplier and period. An edit to one method's SQL does not carry over to the
            // other.
            DataTable dt = new DataTable();
            var queryParam = queryJson.ToJObject();
            // Quoting has to happen before any branch splices InvName into the dynamic SQL text.
            queryParam["InvName"] = QuoteInvCodes(queryParam["InvName"].ToString());

            List<DbParameter> dbParameter = new List<DbParameter>();
            string sql = "";


            // As in the price method, a radios value other than 日, 周 or 月 leaves sql empty.
            if (queryParam["radios"].ToString() == "日")
            {
                // Day buckets run from @StartDate to @EndDate inclusive. A range whose end equals
                // its start, or even precedes it, still yields the start day as its only column,
                // since the anchor row is always produced.
                sql = @"DECLARE @StartDate DATE = @BeginDateValue    
                            DECLARE @EndDate DATE = @EndDateValue    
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
					                LEFT JOIN LANTAVIAPurchaseOrder p ON CONVERT(NVARCHAR(20),p.mtime,23)= dr.WeekNumber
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
					                isnull(UnitPrice,0)*p.Quantity  as UnitPrice 
                                FROM #AllDates dr    
                                LEFT JOIN LANTAVIAPurchaseOrder p ON CONVERT(NVARCHAR(20),p.mtime,23)= dr.WeekNumber   WHERE 1=1";

                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    // This text ends up inside @query. With an empty InvName the branch is skipped
                    // and every item's orders are summed.
                    sql += " and InvCode in (" + queryParam["InvName"].ToString().TrimEnd(',') + ") ";
                }



                // sp_executesql runs the pivot against #AllDates, and the batch then drops the
                // temp table.
                sql += @"  ) x  
                            PIVOT (    
                                SUM(UnitPrice)    
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #AllDates";


            }
            if (queryParam["radios"].ToString() == "周")
            {
                // If @EndDate is before @StartDate, the anchor row still gives one week bucket
                // starting at @StartDate.
                sql = @"DECLARE @StartDate DATE = @BeginDateValue    
                            DECLARE @EndDate DATE = @EndDateValue    
                            DECLARE @cols AS NVARCHAR(MAX),  
                                    @query  AS NVARCHAR(MAX);  

                            ;WITH DateRanges AS (    
                              SELECT     
                                    WeekStart = @StartDate,    
                                    WeekEnd = DATEADD(DAY, 7, @StartDate), -- 假设周六是每周的最后一天  
                                    WeekNumber = DATEPART(WEEK, @StartDate) -- 假设周一是每周的第一天  
                                UNION ALL    
                                SELECT     
                                    DATEADD(WEEK, 1, WeekStart),    
                                    DATEADD(DAY, 7, DATEADD(WEEK, 1, WeekStart)),  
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
					                LEFT JOIN LANTAVIAPurchaseOrder p ON p.mtime BETWEEN dr.WeekStart AND dr.WeekEnd  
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
					                isnull(UnitPrice,0)*p.Quantity  as UnitPrice 
                                FROM #Days dr    
                                LEFT JOIN LANTAVIAPurchaseOrder p ON p.mtime BETWEEN dr.WeekStart AND dr.WeekEnd   WHERE 1=1";
                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    // Same quoted-list splice into the dynamic query as in the other branches.
                    sql += " and InvCode in (" + queryParam["InvName"].ToString().TrimEnd(',') + ") ";
                }



                // The pivot reads #Days inside sp_executesql before the outer batch drops it.
                sql += @"  ) x  
                            PIVOT (    
                                SUM(UnitPrice)    
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #Days";
            }
            if (queryParam["radios"].ToString() == "月")
            {
                // A range inside a single month yields one column. A range from mid-month to the
                // first day of the next month yields two, because that first day is on or before
                // @EndDate.
                sql = @"DECLARE @StartDate DATE = @BeginDateValue  
                            DECLARE @EndDate DATE = @EndDateValue  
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
					                LEFT JOIN LANTAVIAPurchaseOrder p ON p.mtime BETWEEN dr.MonthStart AND dr.MonthEnd  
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
					                isnull(UnitPrice,0)*p.Quantity  as UnitPrice 
                                FROM #Months dr    
                                LEFT JOIN LANTAVIAPurchaseOrder p ON p.mtime BETWEEN dr.MonthStart AND dr.MonthEnd WHERE 1=1";
                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    // The IN list is added only when at least one code survived QuoteInvCodes.
                    sql += " and InvCode in (" + queryParam["InvName"].ToString().TrimEnd(',') + ") ";
                }

                // Closes the dynamic query, pivots by month label, and removes #Months afterwards.
                sql += @") x  
                            PIVOT (    
                                SUM(UnitPrice)    
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #Months";
            }
            // These are the same date parameters as in the price method, with the start date again
            // read from the BegionDate key.
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@BeginDateValue", queryParam["BegionDate"].ToString()),
                new SqlParameter("@EndDateValue", queryParam["EndDate"].ToString())
            };
            // As above, the only result set returned is the supplier-by-period pivot.
            DataTable db = SqlHelper.GetDataTableBySql(sql, parameters);

            return db;


        }

        private static string QuoteInvCodes(string invName)
        {
            List<string> codes = new List<string>();
            foreach (string item in invName.Split(','))
            {
                // The order of trims matters: spaces outside the quotes go first, then the quotes,
                // then spaces that sat inside them, so ' C03 ' with surrounding blanks becomes
                // C03.
                string code = item.Trim().Trim('\'').Trim();
                if (code.Length > 0)
                {
                    // A quote inside a code becomes four quotes. For example, O'X becomes
                    // N''O''''X'', which the outer literal reduces to N'O''X', and the dynamic
                    // query reads that as O'X.
                    codes.Add("N''" + code.Replace("'", "''''") + "''");
                }
            }
            // Returns an empty string when no entry survived, which the callers treat as no item
            // filter.
            return string.Join(",", codes);
        }
    }
}
