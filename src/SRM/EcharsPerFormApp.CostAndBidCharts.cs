/*
 * Builds chart and grid data for purchasing and bidding by composing parameterized T-SQL text and
 * running it through SqlHelper.GetDataTableBySql. Three methods switch on the radios value between
 * a monthly and a yearly query: purchase cost change per period, and average day spans between bid
 * milestones per supplier. GetGridJsonByLB reads its filters from a JSON string, generates a table
 * of day, week or month buckets, and pivots summed order quantity into one column per bucket
 * through dynamic SQL. BuildInFilter and BuildExecArguments share one list of parameter names, so
 * every IN-list value bound in the outer batch is also passed on to the sp_executesql call.
 */
using AlviZo.Code;
using AlviZo.Data;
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
using System.Web.Configuration;

namespace AlviZo.Application.SRM
{
    public partial class EcharsPerFormApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// Returns purchase cost per period next to the cost of the period it is compared with.
        /// Only radios "月" (per item, month against the month before) and "年" (all items, month
        /// against the same month a year earlier, summed per year) build a query. Only BegionDate,
        /// EndDate and InvName reach the SQL.
        /// </summary>
        public DataTable GetPoJBPriceSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            try
            {
                // The date parameters are added before the branch because both queries declare
                // @StartDate and @EndDate from them.
                List<SqlParameter> parameters = new List<SqlParameter>();
                // A null date becomes an empty string, so the parameter is always bound with a
                // value.
                parameters.Add(new SqlParameter("@QueryBeginDate", BegionDate ?? ""));
                parameters.Add(new SqlParameter("@QueryEndDate", EndDate ?? ""));
                string sql = "";
                // With any radios value other than the two handled here, sql stays empty and is
                // still passed to SqlHelper.
                if (radios == "月")
                {
                    // MonthlyCosts truncates each MTIME to the first day of its month with
                    // DATEADD(MONTH, DATEDIFF(MONTH, 0, MTIME), 0) and sums UnitPrice*Quantity per
                    // item and month.
                    sql = @"DECLARE @StartDate DATE = @QueryBeginDate; -- 替换为您的开始日期
                        DECLARE @EndDate DATE = @QueryEndDate;   -- 替换为您的结束日期

                        -- 计算时间段内每个月的总采购成本
                         WITH MonthlyCosts AS (
                            SELECT InvCode,
                                DATEADD(MONTH, DATEDIFF(MONTH, 0, MTIME), 0) AS month,
                                SUM(UnitPrice*Quantity) AS total_cost
                            FROM dbo.LANTAVIAPurchaseOrder
                            WHERE MTIME BETWEEN @StartDate AND @EndDate";
                    // The item filter must come before GROUP BY, which is why the query text is
                    // split here. The value is wrapped in % signs, so it matches any InvCode that
                    // contains it.
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        sql += " and InvCode like @InvName";
                        parameters.Add(new SqlParameter("@InvName", "%" + InvName + "%"));
                    }

                    // The inner join keeps only item-months whose preceding month exists for the
                    // same InvCode. Example: an item costing 100 in one month and 80 in the next
                    // gives one row for the later month with current 80, previous 100 and
                    // reduction -20. The first month of the range never appears, because the WHERE
                    // clause needs the month before to fall inside it.
                    sql += @" GROUP BY DATEADD(MONTH, DATEDIFF(MONTH, 0, MTIME), 0), invCode
                        ),
                        -- 计算同比降本额（当前月与前一年同月对比）
                        YearOverYear AS (
                            SELECT
							bbb.InvCode,
                                bbb.month,
                                bbb.total_cost AS current_month_cost,
                                COALESCE(previous.total_cost, 0) AS previous_month_cost,
                                bbb.total_cost - COALESCE(previous.total_cost, 0) AS cost_reduction_mom
                            FROM MonthlyCosts bbb
                            inner JOIN MonthlyCosts previous ON bbb.month = DATEADD(MONTH, 1, previous.month) AND previous.InvCode = bbb.InvCode
                            WHERE DATEADD(MONTH, -1, bbb.month) BETWEEN @StartDate AND @EndDate -- 确保前一年同期在时间段内
							
                        )

                         --查询每月降本额结果
                        SELECT
						mom.InvCode,
                            mom.month,
                            mom.current_month_cost,
                            mom.previous_month_cost,
                            mom.cost_reduction_mom AS monthly_cost_reduction
                        FROM YearOverYear mom
                        ORDER BY mom.month;

                       ";
                }
                else if (radios == "年")
                {
                    // Same monthly cost sum as the month branch, but without InvCode in the
                    // grouping, so all matching items are added together per month.
                    sql = @"DECLARE @StartDate DATE = @QueryBeginDate; -- 替换为您的开始日期
                        DECLARE @EndDate DATE = @QueryEndDate;   -- 替换为您的结束日期

                        -- 计算时间段内每个月的总采购成本
                        WITH MonthlyCosts AS (
                            SELECT 
                                DATEADD(MONTH, DATEDIFF(MONTH, 0, MTIME), 0) AS month,
                                SUM(UnitPrice*Quantity) AS total_cost
                            FROM dbo.LANTAVIAPurchaseOrder
                            WHERE MTIME BETWEEN @StartDate AND @EndDate";
                    // Narrows the monthly sums to items whose code contains InvName. It is added
                    // before GROUP BY for the same reason as in the month branch.
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        sql += " and InvCode like @InvName";
                        parameters.Add(new SqlParameter("@InvName", "%" + InvName + "%"));
                    }

                    // The left join pairs each month with the same month one year earlier and
                    // treats a missing one as 0. The WHERE clause keeps only months whose
                    // year-earlier month lies in the range, so a range of two years yields only
                    // the second year. Months are then summed per calendar year, and the column
                    // named month holds the year number.
                    sql += @" GROUP BY DATEADD(MONTH, DATEDIFF(MONTH, 0, MTIME), 0)
                        ),
                        -- 计算同比降本额（当前月与前一年同月对比）
                        YearOverYear AS (
                            SELECT
                                bbb.month,
                                bbb.total_cost AS current_year_cost,
                                COALESCE(previous.total_cost, 0) AS previous_year_cost,
                                bbb.total_cost - COALESCE(previous.total_cost, 0) AS cost_reduction_yoy
                            FROM MonthlyCosts bbb
                            LEFT JOIN MonthlyCosts previous ON bbb.month = DATEADD(YEAR, 1, previous.month)
                            WHERE DATEADD(YEAR, -1, bbb.month) BETWEEN @StartDate AND @EndDate -- 确保前一年同期在时间段内
                        )

                        -- 查询每年降本额（需要对月份进行汇总以得到年度数据）
                        SELECT
                            YEAR(yoy.month) AS month,
                            SUM(yoy.current_year_cost) AS current_month_cost,
                            SUM(yoy.previous_year_cost) AS previous_year_total_cost,
                            SUM(yoy.cost_reduction_yoy) AS yearly_cost_reduction
                        FROM YearOverYear yoy
                        GROUP BY YEAR(yoy.month)
                        ORDER BY month;";
                }
                // An empty result and a null table are both turned into null below, so callers
                // only have to check for null.
                DataTable aa = SqlHelper.GetDataTableBySql(sql, parameters.ToArray());
                if ((aa != null) && (aa.Rows.Count > 0))
                {
                    return aa;
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any exception, including a database error, is also reported as null, the same as
                // "no rows".
                return null;
            }
        }  //获取降本额数据

        /// <summary>
        /// Returns the average number of days from a bid document's StarTime to its detail's MTIME,
        /// per supplier and per StarTime month ("月") or year ("年"). Only InvName and VenName narrow
        /// the rows; the other arguments are not read.
        /// </summary>
        public DataTable GetBidChartsTBSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                string sql = "";
                // Parameters are collected per branch and are only added when the matching filter
                // is filled in.
                if (radios == "月")
                {
                    // Only bid info rows that have a detail with a non-null MTIME are kept. A
                    // missing LANTAVIABidDoc row gives a null StarTime, so DATEDIFF is null and
                    // AVG skips it, and the row falls into a null period group. AVG over the
                    // integer DATEDIFF returns an integer, e.g. spans of 3 and 4 days average to
                    // 3. The period label is built as text from the year, 年, the month and 月.
                    sql = @"
	                    SELECT  
                        a.SupplierCode,  
                        CONVERT(NVARCHAR(20),YEAR(d.StarTime)) +'年'+  CONVERT(NVARCHAR(20), MONTH(d.StarTime))+'月' AS BidYear,  
    
                        AVG(DATEDIFF(DAY, d.StarTime, b.MTIME)) AS average_bid_cycle_days  
                    FROM  
                        LANTAVIABidInfo a  
                    LEFT JOIN  
                        LANTAVIABidInfoDetail b ON b.InfoID = a.ID AND a.WorkPoint = b.WorkPoint AND b.MTIME IS NOT NULL  
                     LEFT JOIN LANTAVIABidDoc d ON d.BidCode = a.BidCode and d.WorkPoint=a.WorkPoint
                     WHERE  
                        b.MTIME IS NOT NULL  
                   ";
                    // Both filters match by substring on InvCode and SupplierCode, and each one is
                    // appended only when its value is not blank.
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        sql += " and a.InvCode like @InvName";
                        parameters.Add(new SqlParameter("@InvName", "%" + InvName + "%"));
                    }
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        sql += " and a.SupplierCode like @VenName";
                        parameters.Add(new SqlParameter("@VenName", "%" + VenName + "%"));
                    }
                    // The result is ordered by the numeric YEAR and MONTH rather than by the text
                    // label, so month 10 sorts after month 2 instead of before it.
                    sql += @" GROUP BY  
                        a.SupplierCode,  
                        YEAR(d.StarTime),  
                        MONTH(d.StarTime)  
                    ORDER BY  
                        a.SupplierCode,  
                        YEAR(d.StarTime),  
                        MONTH(d.StarTime) ";
                }
                else if (radios == "年")
                {
                    // The yearly form uses the same joins and filters but groups by
                    // YEAR(StarTime). Here BidYear is numeric, so ordering by it is chronological.
                    sql = @"   SELECT  
                        a.SupplierCode,  
                        YEAR(d.StarTime) AS BidYear,  
    
                        AVG(DATEDIFF(DAY, d.StarTime, b.MTIME)) AS average_bid_cycle_days  
                    FROM  
                        LANTAVIABidInfo a  
                    LEFT JOIN  
                        LANTAVIABidInfoDetail b ON b.InfoID = a.ID AND a.WorkPoint = b.WorkPoint AND b.MTIME IS NOT NULL  
                     LEFT JOIN LANTAVIABidDoc d ON d.BidCode = a.BidCode and d.WorkPoint=a.WorkPoint
                     WHERE  
                        b.MTIME IS NOT NULL  ";
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        sql += " and a.InvCode like @InvName";
                        parameters.Add(new SqlParameter("@InvName", "%" + InvName + "%"));
                    }
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        sql += " and a.SupplierCode like @VenName";
                        parameters.Add(new SqlParameter("@VenName", "%" + VenName + "%"));
                    }
                    sql += @" GROUP BY  
                        a.SupplierCode,  
                        YEAR(d.StarTime)  
                    ORDER BY  
                        a.SupplierCode,  
                        BidYear ";
                }
                // Same result handling as the cost query: no rows, a null table or any exception
                // all give null.
                DataTable aa = SqlHelper.GetDataTableBySql(sql, parameters.ToArray());
                if ((aa != null) && (aa.Rows.Count > 0))
                {
                    return aa;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }   //获取投标筹备折线图数据

        /// <summary>
        /// Mirrors GetBidChartsTBSearcs but measures from the detail MTIME to the bid document's
        /// BidTime, and groups by the period of MTIME instead of StarTime.
        /// </summary>
        public DataTable GetBidChartsJBSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                string sql = "";
                if (radios == "月")
                {
                    // Because b.MTIME is never null after the WHERE clause, the period label is
                    // always set. Only a missing BidTime drops a row's value out of the average.
                    sql = @"
	                    SELECT  
                        a.SupplierCode,  
                        CONVERT(NVARCHAR(20),YEAR(b.MTIME)) +'年'+  CONVERT(NVARCHAR(20), MONTH(b.MTIME))+'月' AS BidYear,   
    
                        AVG(DATEDIFF(DAY, b.MTIME, d.BidTime)) AS average_bid_cycle_days  
                    FROM  
                        LANTAVIABidInfo a  
                    LEFT JOIN  
                        LANTAVIABidInfoDetail b ON b.InfoID = a.ID AND a.WorkPoint = b.WorkPoint AND b.MTIME IS NOT NULL  
                     LEFT JOIN LANTAVIABidDoc d ON d.BidCode = a.BidCode and d.WorkPoint=a.WorkPoint
                     WHERE  
                        b.MTIME IS NOT NULL  
                   ";
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        sql += " and a.InvCode like @InvName";
                        parameters.Add(new SqlParameter("@InvName", "%" + InvName + "%"));
                    }
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        sql += " and a.SupplierCode like @VenName";
                        parameters.Add(new SqlParameter("@VenName", "%" + VenName + "%"));
                    }
                    // As in the other monthly query, the numeric YEAR and MONTH parts set the
                    // order so the text label does not affect it.
                    sql += @" GROUP BY  
                        a.SupplierCode,  
                        YEAR(b.MTIME),  
                        MONTH(b.MTIME)  
                    ORDER BY  
                        a.SupplierCode,  
                        YEAR(b.MTIME),  
                        MONTH(b.MTIME) ";
                }
                else if (radios == "年")
                {
                    // The yearly variant groups by YEAR(b.MTIME) and orders by that numeric
                    // BidYear.
                    sql = @"   SELECT  
                        a.SupplierCode,  
                        YEAR(b.MTIME) AS BidYear,  
    
                        AVG(DATEDIFF(DAY, b.MTIME, d.BidTime)) AS average_bid_cycle_days  
                    FROM  
                        LANTAVIABidInfo a  
                    LEFT JOIN  
                        LANTAVIABidInfoDetail b ON b.InfoID = a.ID AND a.WorkPoint = b.WorkPoint AND b.MTIME IS NOT NULL  
                     LEFT JOIN LANTAVIABidDoc d ON d.BidCode = a.BidCode and d.WorkPoint=a.WorkPoint
                     WHERE  
                        b.MTIME IS NOT NULL  ";
                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        sql += " and a.InvCode like @InvName";
                        parameters.Add(new SqlParameter("@InvName", "%" + InvName + "%"));
                    }
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        sql += " and a.SupplierCode like @VenName";
                        parameters.Add(new SqlParameter("@VenName", "%" + VenName + "%"));
                    }
                    sql += @" GROUP BY  
                        a.SupplierCode,  
                        YEAR(b.MTIME) 
                    ORDER BY  
                        a.SupplierCode,  
                        BidYear ";
                }
                DataTable aa = SqlHelper.GetDataTableBySql(sql, parameters.ToArray());
                if ((aa != null) && (aa.Rows.Count > 0))
                {
                    return aa;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }   //获取投标周期折线图数据

        /// <summary>
        /// Builds a pivot with one row per VenCode and one column per day, week or month bucket
        /// between BegionDate and EndDate, each cell holding summed order quantity. queryJson is
        /// read for radios, VenName, InvName, BegionDate and EndDate with ToString(), so each of
        /// them is expected to be present. Unlike the other queries, nothing here catches
        /// exceptions. jqgridparam is not read.
        /// </summary>
        public DataTable GetGridJsonByLB(string queryJson, ref AlviZo.Code.Pagination jqgridparam)
        { 
            var queryParam = Json.ToJObject(queryJson);
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Collects the names of the IN-list parameters that BuildInFilter creates, so
            // BuildExecArguments can pass the same names into the dynamic query.
            List<string> filterNames = new List<string>();
            string sql = "";
            // Only "日", "周" and "月" build a query; any other value leaves sql empty.
            if (queryParam["radios"].ToString()=="日")
            {
                // The recursive CTE produces one row per day from @StartDate to @EndDate, labelled
                // in yyyy-mm-dd text (style 23). MAXRECURSION 0 lifts the default limit of 100
                // levels, so ranges longer than 100 days still work. STUFF removes the leading
                // comma from the FOR XML PATH list of quoted labels, so a three-day range gives
                // @cols with three bracketed column names. The text after SET @query is a string
                // literal that runs on in the code below.
                sql = @"DECLARE @StartDate DATE = @QueryBeginDate    
                            DECLARE @EndDate DATE = @QueryEndDate    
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
					                isnull(quantity,0)  as quantity
                                FROM #AllDates dr    
                                LEFT JOIN LANTAVIAPurchaseOrder p ON CONVERT(NVARCHAR(20),p.mtime,23)= dr.WeekNumber   WHERE 1=1";
                // The filter text is added inside the @query literal, so its placeholders are only
                // resolved when sp_executesql runs. That is why they are passed on through
                // BuildExecArguments further down.
                if(!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    sql += BuildInFilter("VenCode", queryParam["VenName"].ToString().TrimEnd(','), "VenCode", parameters, filterNames);
                }
                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    sql += BuildInFilter("InvCode", queryParam["InvName"].ToString().TrimEnd(','), "InvCode", parameters, filterNames);
                }
                // Closes the dynamic query, pivots SUM(quantity) into the @cols columns, and runs
                // it with the collected IN-list parameters. The temporary table is dropped at the
                // end of the same batch.
                sql+=@"  ) x  
                            PIVOT (    
                                SUM(quantity)    
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query" + BuildExecArguments(filterNames) + @";  
			                DROP TABLE #AllDates";
            }
            else if (queryParam["radios"].ToString()== "周")
            {
                // Buckets start at @StartDate and advance one week at a time, each spanning seven
                // days. Each bucket is labelled with DATEPART(WEEK) of its start, and that label
                // becomes the pivot column name. Recursion stops once the next start would pass
                // @EndDate.
                sql = @"DECLARE @StartDate DATE = @QueryBeginDate    
                            DECLARE @EndDate DATE = @QueryEndDate    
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
					                isnull(quantity,0)  as quantity
                                FROM #Days dr    
                                LEFT JOIN LANTAVIAPurchaseOrder p ON p.mtime BETWEEN dr.WeekStart AND dr.WeekEnd   WHERE 1=1";
                // Same VenCode and InvCode IN filters as the daily branch, placed inside the
                // dynamic query text.
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    sql += BuildInFilter("VenCode", queryParam["VenName"].ToString().TrimEnd(','), "VenCode", parameters, filterNames);
                }
                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    sql += BuildInFilter("InvCode", queryParam["InvName"].ToString().TrimEnd(','), "InvCode", parameters, filterNames);
                }
                // Pivots the weekly sums and drops #Days in the same batch.
                sql += @"  ) x  
                            PIVOT (    
                                SUM(quantity)    
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query" + BuildExecArguments(filterNames) + @";  
			                DROP TABLE #Days";
            }
            else if (queryParam["radios"].ToString() == "月")
            {
                // Buckets begin on the first day of @StartDate's month and run to the first day of
                // the next month. Each is labelled as the month number, an underscore and the
                // year, so the same month in different years gets different columns. The loop
                // stops once the next month start passes @EndDate.
                sql = @"DECLARE @StartDate DATE = @QueryBeginDate  
                            DECLARE @EndDate DATE = @QueryEndDate  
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
					                isnull(quantity,0)  as quantity
                                FROM #Months dr    
                                LEFT JOIN LANTAVIAPurchaseOrder p ON p.mtime BETWEEN dr.MonthStart AND dr.MonthEnd WHERE 1=1";
                // Same IN filters as the other branches, again inside the @query literal.
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    sql += BuildInFilter("VenCode", queryParam["VenName"].ToString().TrimEnd(','), "VenCode", parameters, filterNames);
                }
                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    sql += BuildInFilter("InvCode", queryParam["InvName"].ToString().TrimEnd(','), "InvCode", parameters, filterNames);
                }
                // Pivots the monthly sums and drops #Months after the dynamic query has run.
                sql += @") x  
                            PIVOT (    
                                SUM(quantity)    
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query" + BuildExecArguments(filterNames) + @";  
			                DROP TABLE #Months";
            }
            // The date parameters are bound after the filter parameters; SqlParameter is matched
            // by name, so the order in the list does not matter to the batch.
            parameters.Add(new SqlParameter("@QueryBeginDate", queryParam["BegionDate"].ToString()));
            parameters.Add(new SqlParameter("@QueryEndDate", queryParam["EndDate"].ToString()));
            // The result comes back without a null check, so callers receive whatever SqlHelper
            // returns.
            DataTable s_q = SqlHelper.GetDataTableBySql(sql, parameters.ToArray());
            return s_q;
        }  //获取采购数量透视数据

        /// <summary>
        /// Turns a comma-separated list into an AND ... IN clause with one bound parameter per
        /// value. The parameters are added to the shared list and their names are recorded in
        /// names.
        /// </summary>
        private static string BuildInFilter(string column, string list, string prefix, List<SqlParameter> parameters, List<string> names)
        {
            // Each value is trimmed of spaces and single quotes, and empty values are dropped.
            // Example: "A01, 'B02',," becomes A01 and B02.
            var items = list.Split(',').Select(v => v.Trim().Trim('\'').Trim()).Where(v => v.Length > 0).ToList();
            // If nothing is left after cleaning, no parameters are added and an empty string is
            // returned, so the caller's SQL is unchanged.
            if (items.Count == 0)
            {
                return "";
            }
            var placeholders = new List<string>();
            foreach (var item in items)
            {
                // The suffix is taken from names.Count, which both calls share, so numbering
                // continues across columns. Example: two vendor codes become @VenCode0 and
                // @VenCode1, and the next item code becomes @InvCode2, so no two names collide.
                string name = "@" + prefix + names.Count;
                names.Add(name);
                parameters.Add(new SqlParameter(name, item));
                placeholders.Add(name);
            }
            // Example: column InvCode with values A01 and B02 gives " and InvCode in
            // (@InvCode0,@InvCode1) ".
            return " and " + column + " in (" + string.Join(",", placeholders) + ") ";
        }

        /// <summary>
        /// Builds the parameter declaration and the assignments that sp_executesql needs to pass
        /// outer parameters into dynamic SQL. An empty list gives an empty string, so the EXEC then
        /// runs the query without parameters.
        /// </summary>
        private static string BuildExecArguments(List<string> names)
        {
            if (names.Count == 0)
            {
                return "";
            }
            // Example: for @VenCode0 and @VenCode1 this returns ", N'@VenCode0
            // NVARCHAR(MAX),@VenCode1 NVARCHAR(MAX)', @VenCode0 = @VenCode0, @VenCode1 =
            // @VenCode1". Each name is declared as NVARCHAR(MAX) and given the outer parameter's
            // value.
            return ", N'" + string.Join(",", names.Select(n => n + " NVARCHAR(MAX)")) + "', " + string.Join(", ", names.Select(n => n + " = " + n));
        }
    }
}
