/*
 * Builds T-SQL batches for SRM dashboard charts, runs them and returns the results as DataTables.
 * The queries cover four kinds of output: supplier quotation counts pivoted by day, week or month;
 * purchase cost compared month over month or year over year; weekly ratios of inspections to
 * arrivals and of arrivals to planned arrivals for one year; and five pairs of counts for the home
 * workbench. Each method fills the {0}/{1} placeholders in its SQL template with string.Format and
 * executes it through SqlHelper or the repository's FindTableBySql. The two weekly methods first
 * call GetMaxWeek and give the resulting week limit both to their SQL and to ReSet_PurDT. No state
 * is kept between calls.
 */
using Newtonsoft.Json.Linq;
using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace AlviZo.Application.SRM
{
    public partial class EcharsPerFormApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// 获取供应商提交建议书分析
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetVendorSORQUOTATIONByLB(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            // The keys read below are VenName, InvName, radios, BegionDate and EndDate. A key
            // missing from the JSON makes the JObject indexer return null, so the ToString call on
            // it throws.
            var queryParam = queryJson.ToJObject();
            List<System.Data.Common.DbParameter> parameter = new List<System.Data.Common.DbParameter>();
            string ssql = "";
            // The vendor filter goes through ToCodeList in every branch. The item filter is
            // converted only in the day branch; the week and month branches pass InvName unchanged
            // into a LIKE pattern.
            string venValue = ToCodeList(queryParam["VenName"].ToString());
            string invValue = queryParam["InvName"].ToString();
            // radios selects the period grain. When it matches none of the three values, ssql
            // stays empty, and that empty text is what gets formatted and sent.
            if (queryParam["radios"].ToString() == "日")
            {
                invValue = ToCodeList(invValue);
                // The batch has three steps. A recursive CTE lists every date from @StartDate to
                // @EndDate as a yyyy-mm-dd label (style 23) in #AllDates. @cols then collects,
                // through STUFF/FOR XML PATH, the bracketed labels of dates that have at least one
                // quotation. Finally @query pivots the per-vendor counts onto those columns.
                // MAXRECURSION 0 removes the default 100-level limit, so ranges longer than 100
                // days still expand.
                ssql = @"DECLARE @StartDate DATE = '{0}'    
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
  
                            -- 构建PIVOT的列标题  
                            SELECT @cols =   
					                  STUFF((SELECT DISTINCT ',' + QUOTENAME(CONVERT(NVARCHAR, dr.WeekNumber))  
                                    FROM #AllDates  dr
					                inner JOIN ICSSORQUOTATION p ON CONVERT(NVARCHAR(20),p.CREATETIME,23)= dr.WeekNumber
                                        FOR XML PATH(''), TYPE  
                                    ).value('.', 'NVARCHAR(MAX)')   
                                    ,1,1,'')  
  
                            -- 构建PIVOT查询  
                            SET @query = '  
                            SELECT *  
                            FROM (  
                                  SELECT 
                                    dr.WeekNumber, 
                                    CONVERT(NVARCHAR, p.VENDORCODE) AS VenCode, 
					                   COUNT(*)  as quantity
                                FROM #AllDates dr    
                                LEFT JOIN ICSSORQUOTATION p ON   CONVERT(NVARCHAR(20),p.CREATETIME,23) = dr.WeekNumber
								WHERE  1=1";

                // These clauses are appended inside the @query string literal, which is why every
                // quote is doubled. Wrapping both sides in commas turns CHARINDEX into an exact
                // match against a comma-separated list. For example, vendor V01 against @VenName
                // 'V01,V02' looks for ',V01,' inside ',V01,V02,' and finds it, while V0 would not
                // match.
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    ssql = ssql + " and CHARINDEX('','' + CONVERT(NVARCHAR(MAX), p.VENDORCODE) + '','', '','' + @VenName + '','') > 0 ";
                }
                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    ssql = ssql + " and CHARINDEX('','' + CONVERT(NVARCHAR(MAX), p.InvCode) + '','', '','' + @InvName + '','') > 0 ";
                }

               
                // This closes the inner select and pivots it, giving one row per VenCode and one
                // column per date label. Each cell is the summed count, or NULL where the vendor
                // had no quotations. sp_executesql always declares both @VenName and @InvName,
                // even when neither filter clause was added, so the outer batch must always supply
                // both values.
                ssql = ssql + @" group by dr.WeekNumber,p.VENDORCODE) x  
                            PIVOT (    
                                sum( quantity)
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query, N'@VenName NVARCHAR(MAX), @InvName NVARCHAR(MAX)', @VenName, @InvName;  
			                DROP TABLE #AllDates";
            }
            else if (queryParam["radios"].ToString() == "周")
            {
                // Week ranges start at @StartDate and step forward seven days at a time, each
                // covering start to start+6 days. The column label is DATEPART(WEEK, start), which
                // depends on the session's DATEFIRST setting. For example, a start of 2024-01-03
                // gives the range 01-03 to 01-09, then 01-10 to 01-16. The last range can run past
                // @EndDate.
                ssql = @"DECLARE @StartDate DATE = '{0}'    
                            DECLARE @EndDate DATE = '{1}'    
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
					                inner JOIN ICSSORQUOTATION p ON CONVERT(NVARCHAR(20),p.CREATETIME,23) BETWEEN dr.WeekStart AND dr.WeekEnd  
                                        FOR XML PATH(''), TYPE  
                                    ).value('.', 'NVARCHAR(MAX)')   
                                    ,1,1,'')  
  
                            -- 构建PIVOT查询  
                            SET @query = '  
                            SELECT *  
                            FROM (  
                                SELECT 
                                    dr.WeekNumber, 
                                    CONVERT(NVARCHAR, p.VENDORCODE) AS VenCode, 
					                COUNT(*)  as quantity
                                FROM #Days dr    
                                inner JOIN ICSSORQUOTATION p ON   CONVERT(NVARCHAR(20),p.CREATETIME,23) BETWEEN dr.WeekStart AND dr.WeekEnd
								WHERE  1=1 ";

                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    ssql = ssql + " and CHARINDEX('','' + CONVERT(NVARCHAR(MAX), p.VENDORCODE) + '','', '','' + @VenName + '','') > 0 ";
                }
                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    // In the week and month branches the item filter is a substring match rather
                    // than the list match used in the day branch. For example, InvName 'A1' also
                    // matches item code 'XA12'.
                    ssql = ssql + " and InvCode like ''%'' + @InvName + ''%''";
                }

                ssql = ssql + @"  group by dr.WeekNumber,p.VENDORCODE) x  
                            PIVOT (    
                                sum( quantity)
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query, N'@VenName NVARCHAR(MAX), @InvName NVARCHAR(MAX)', @VenName, @InvName;  
			                DROP TABLE #Days";
            }
            else if (queryParam["radios"].ToString() == "月")
            {
                // Month rows start at the first day of the month holding @StartDate and continue
                // while the next month start is on or before @EndDate. Each label is month_year
                // without zero padding; March 2024 becomes '3_2024', and that text becomes the
                // pivot column name.
                ssql = @"DECLARE @StartDate DATE = '{0}'  
                            DECLARE @EndDate DATE = '{1}'  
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
					                inner JOIN ICSSORQUOTATION p ON p.CREATETIME BETWEEN dr.MonthStart AND dr.MonthEnd
                                        FOR XML PATH(''), TYPE  
                                    ).value('.', 'NVARCHAR(MAX)')   
                                    ,1,1,'')  
  
                            -- 构建PIVOT查询  
                            SET @query = '  
                            SELECT *  
                            FROM (  
                                  SELECT 
                                    dr.WeekNumber, 
                                    CONVERT(NVARCHAR, p.VENDORCODE) AS VenCode, 
					                COUNT(*)  as quantity
                                FROM #Months dr    
                                inner JOIN ICSSORQUOTATION p ON p.CREATETIME BETWEEN dr.MonthStart AND dr.MonthEnd 
								WHERE 1=1";
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    ssql = ssql + " and CHARINDEX('','' + CONVERT(NVARCHAR(MAX), p.VENDORCODE) + '','', '','' + @VenName + '','') > 0 ";
                }
                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    ssql = ssql + " and p.InvCode like ''%'' + @InvName + ''%''";
                }

                ssql = ssql + @" group by dr.WeekNumber,p.VENDORCODE) x  
                            PIVOT (    
                                sum( quantity)   
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query, N'@VenName NVARCHAR(MAX), @InvName NVARCHAR(MAX)', @VenName, @InvName;  
			                DROP TABLE #Months";
            }

            // Doubling any single quote keeps each date value inside its '...' literal in the
            // DECLARE statement. A value that SQL Server cannot convert to DATE makes the batch
            // fail when it runs. The templates contain no other braces, so string.Format only
            // substitutes {0} and {1}.
            ssql = string.Format(ssql, queryParam["BegionDate"].ToString().Replace("'", "''"), queryParam["EndDate"].ToString().Replace("'", "''"));
            // Both parameters are sent on every call so the EXEC line can always resolve @VenName
            // and @InvName, including when their filters are empty.
            DataTable dtOriginal = SqlHelper.GetDataTableBySql(ssql, new SqlParameter[] { new SqlParameter("@VenName", venValue), new SqlParameter("@InvName", invValue) });

            return dtOriginal;
        }
        /// <summary>
        /// 获取采购降本分析
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetPoJBPriceByLB(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            var queryParam = queryJson.ToJObject();
            List<System.Data.Common.DbParameter> parameter = new List<System.Data.Common.DbParameter>();
            string ssql = "";
            // The month branch compares each month's purchase total with the previous month. The
            // year branch compares each month with the same month a year earlier and then totals
            // by year.
            if (queryParam["radios"].ToString() == "月")
            {
                // MonthlyCosts truncates MTIME to the first day of its month, through
                // DATEADD/DATEDIFF against day 0, and sums UnitPrice*Quantity. For example, rows
                // at 2024-03-05 and 2024-03-28 both fall under 2024-03-01.
                ssql = @"DECLARE @StartDate DATE = '{0}'; -- 替换为您的开始日期
                        DECLARE @EndDate DATE = '{1}';   -- 替换为您的结束日期

                        -- 计算时间段内每个月的总采购成本
                        WITH MonthlyCosts AS (
                            SELECT 
                                DATEADD(MONTH, DATEDIFF(MONTH, 0, MTIME), 0) AS month,
                                SUM(UnitPrice*Quantity) AS total_cost
                            FROM dbo.LANTAVIAPurchaseOrder
                            WHERE MTIME BETWEEN @StartDate AND @EndDate";
                // The item filter uses the parameter built in the Execute call below, which always
                // wraps InvName in % signs, so this clause is a substring match.
                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    ssql = ssql + " and InvCode like @InvName";
                }

                // Each month is left-joined to the month before it, and a missing earlier month
                // counts as 0. The WHERE keeps only months whose preceding month starts within the
                // range, which drops the first month. For example, March 1200 against February
                // 1000 gives monthly_cost_reduction 200; a positive value means the cost rose.
                ssql = ssql + @" GROUP BY DATEADD(MONTH, DATEDIFF(MONTH, 0, MTIME), 0)
                        ),

                        -- 计算同比降本额（当前月与前一年同月对比）
                        YearOverYear AS (
                            SELECT
                                bbb.month,
                                bbb.total_cost AS current_month_cost,
                                COALESCE(previous.total_cost, 0) AS previous_month_cost,
                                bbb.total_cost - COALESCE(previous.total_cost, 0) AS cost_reduction_mom
                            FROM MonthlyCosts bbb
                            LEFT JOIN MonthlyCosts previous ON bbb.month = DATEADD(MONTH, 1, previous.month)
                            WHERE DATEADD(MONTH, -1, bbb.month) BETWEEN @StartDate AND @EndDate -- 确保前一年同期在时间段内
                        )

                         --查询每月降本额结果
                        SELECT
                            mom.month,
                            mom.current_month_cost,
                            mom.previous_month_cost,
                            mom.cost_reduction_mom AS monthly_cost_reduction
                        FROM YearOverYear mom
                        ORDER BY mom.month;

                       ";
            }
            else if (queryParam["radios"].ToString() == "年")
            {
                // The template is the same as the month branch up to MonthlyCosts; only the
                // comparison step differs.
                ssql = @"DECLARE @StartDate DATE = '{0}'; -- 替换为您的开始日期
                        DECLARE @EndDate DATE = '{1}';   -- 替换为您的结束日期

                        -- 计算时间段内每个月的总采购成本
                        WITH MonthlyCosts AS (
                            SELECT 
                                DATEADD(MONTH, DATEDIFF(MONTH, 0, MTIME), 0) AS month,
                                SUM(UnitPrice*Quantity) AS total_cost
                            FROM dbo.LANTAVIAPurchaseOrder
                            WHERE MTIME BETWEEN @StartDate AND @EndDate";
                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    ssql = ssql + " and InvCode like @InvName";
                }

                // Each month is joined to the same month one year earlier, and the results are
                // summed per calendar year. For example, March 2024 at 500 against March 2023 at
                // 800 adds -300 to yearly_cost_reduction for 2024. Months whose year-earlier start
                // falls outside the range are excluded.
                ssql = ssql + @" GROUP BY DATEADD(MONTH, DATEDIFF(MONTH, 0, MTIME), 0)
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
                            YEAR(yoy.month) AS year,
                            SUM(yoy.current_year_cost) AS current_year_total_cost,
                            SUM(yoy.previous_year_cost) AS previous_year_total_cost,
                            SUM(yoy.cost_reduction_yoy) AS yearly_cost_reduction
                        FROM YearOverYear yoy
                        GROUP BY YEAR(yoy.month)
                        ORDER BY year;";
            }

            ssql = string.Format(ssql, queryParam["BegionDate"].ToString().Replace("'", "''"), queryParam["EndDate"].ToString().Replace("'", "''"));
            // @InvName is supplied even when its clause was not appended; in that case the SQL
            // simply does not reference it.
            DataTable dtOriginal = SqlHelper.GetDataTableBySql(ssql, new SqlParameter[] { new SqlParameter("@InvName", "%" + queryParam["InvName"].ToString() + "%") });

            return dtOriginal;
        }
        /// <summary>
        /// ZL
        /// </summary>
        /// <param name="Year"></param>
        /// <returns></returns>
        public DataTable GetZL(string Year)
        {
            try
            {
                // Week numbers above this limit are excluded from the inspection join below, and
                // the same limit goes to ReSet_PurDT. A non-numeric Year throws, either here or in
                // Convert.ToInt32 below, and the catch turns that into null.
                int Weeknum = GetMaxWeek(Year);

                // #Days holds 53 weeks, numbered 1 to 53 from spt_values type 'p' numbers 0 to 52.
                // Each week runs from StartDay+7n to one second before the next week's start. Week
                // 1 is clamped so it does not begin before 1 January. Weeks 52 and later are
                // clamped to end at the last second of the year. @YearStrNext is Year+1 converted
                // through decimal, so 2024 gives 2025. Both temp tables are dropped first if
                // present, so the batch can run again on the same connection.
                var Sql = @"
DECLARE @YearStr  varchar(10) ='{0}'
DECLARE @YearStrNext  varchar(10) = ''
set @YearStrNext =Convert(decimal(18,0),@YearStr) +1
 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempSS'))
			 drop table #TempSS 

		 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#Days'))
			 drop table	 #Days 
SELECT    DATEADD(wk,  DATEDIFF(wk,0,dateadd(wk , 1 , @YearStr+'-01-01')),  0) - 7  StartDay into #TempSS

select week,
case when week=1 and DayFrom<@YearStr+'-01-01' then @YearStr+'-01-01' else DayFrom end DayFrom,
case when week>=52 and DayTo>=@YearStrNext+'-01-01' then DATEADD(ss,-1,@YearStrNext+'-01-01') else DayTo end DayTo
into #Days
from(
select vv.NUMBER+1 week, DATEADD(DAY ,vv.NUMBER*7,ss.StartDay)   DayFrom  ,DATEADD(ss ,-1,DATEADD(DAY ,(vv.NUMBER+1)*7,ss.StartDay) )	 DayTo	from master.dbo.spt_values VV
LEFT JOIN #TempSS SS ON 1=1
where vv.type='p'   
and vv.number<=52
) ff

select gg.weekStr,sum(Num)as PoSum,isnull (SUM(Nums),'')as sumjj,CAST( cast( SUM(Nums)as DECIMAL(20,2))/cast(sum(Num) as DECIMAL(20,2) )AS DECIMAL(20,2)) as ss 
from (
select   dd.[week]  weekStr ,case when st.MTime is not null then 1 else 0 end Num,st.LOTNO
 from #Days  dd  
left join (select a.MTime,b.LOTNO from   ICSPOArrive a left join ICSASNDETAIL b on a.STNO=b.STNO  )st on  dd.DayFrom<=st.MTime and dd.DayTo>=st.MTime 
) gg
Left join 
(select  a.*, dd.[week]  weekStr ,case when a.MTime is not null then 1 else 0 end Nums
 from #Days  dd  
left join ICSINSPECTION a on dd.DayFrom<=a.MTime and dd.DayTo>=a.MTime
) sss on gg.LOTNO=sss.LotNO
 and gg.weekStr<=" + Weeknum.ToString() + @"
 group by gg.weekStr ORDER BY gg.weekStr 
 ";

                // Only {0} is replaced by the year text; Weeknum was already concatenated into the
                // SQL.
                Sql = string.Format(Sql, Year);
                var ss = base.Repository().FindTableBySql(Sql.ToString());
                // The table goes through ReSet_PurDT before the empty check, so that check applies
                // to whatever ReSet_PurDT returns.
                ss = ReSet_PurDT(ss, Weeknum, Convert.ToInt32(Year));
                if (ss != null && ss.Rows.Count > 0)
                {

                    return ss;
                }
                return null;
            }
            catch (Exception)
            {
                // Any exception, including a database error such as a zero divisor in a week with
                // no arrivals, results in null, the same value as an empty result.
                return null;
            }
        }

        /// <summary>
        /// DO
        /// </summary>
        /// <param name="Year"></param>
        /// <returns></returns>
        public DataTable GetDelayOrder(string Year)
        {
            try
            {
                // The week limit works the same way as in GetZL.
                int Weeknum = GetMaxWeek(Year);

                // The week table is built exactly as in GetZL. Num counts purchase orders whose
                // planned arrival date falls in each week. Nums counts arrivals in that week whose
                // order was planned on or before the week's start. The two sides are joined by
                // POCode. SUMLV is arrivals divided by planned orders, rounded to two decimals.
                // For example, 3 of 4 gives 0.75.
                var Sql = @"
DECLARE @YearStr  varchar(10) ='{0}'
DECLARE @YearStrNext  varchar(10) = ''
set @YearStrNext =Convert(decimal(18,0),@YearStr) +1
 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempSS'))
			 drop table #TempSS 

		 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#Days'))
			 drop table	 #Days 
SELECT    DATEADD(wk,  DATEDIFF(wk,0,dateadd(wk , 1 , @YearStr+'-01-01')),  0) - 7  StartDay into #TempSS

select week,
case when week=1 and DayFrom<@YearStr+'-01-01' then @YearStr+'-01-01' else DayFrom end DayFrom,
case when week>=52 and DayTo>=@YearStrNext+'-01-01' then DATEADD(ss,-1,@YearStrNext+'-01-01') else DayTo end DayTo
into #Days
from(
select vv.NUMBER+1 week, DATEADD(DAY ,vv.NUMBER*7,ss.StartDay)   DayFrom  ,DATEADD(ss ,-1,DATEADD(DAY ,(vv.NUMBER+1)*7,ss.StartDay) )	 DayTo	from master.dbo.spt_values VV
LEFT JOIN #TempSS SS ON 1=1
where vv.type='p'   
and vv.number<=52
) ff


select sum(Num)as PoSum,gg.weekStr,isnull(SUM(Nums),0)as prsum, CAST( cast( SUM(Nums)as DECIMAL(20,2))/cast(sum(Num) as DECIMAL(20,2) )AS DECIMAL(20,2)) as SUMLV
from (
select   a.*,dd.[week]  weekStr ,case when a.PreArriveDate is not null then 1 else 0 end Num
 from #Days  dd  
left join  icspo_pomain a  on  dd.DayFrom<=a.PreArriveDate and dd.DayTo>=a.PreArriveDate 
) gg
left join 
(
select   a.*,dd.[week]  weekStr ,case when a.MTime is not null then 1 else 0 end Nums
 from #Days  dd  
left join  ICSPOArrive a  on  dd.DayFrom<=a.MTime and dd.DayTo>=a.MTime 
inner join icspo_pomain b on a.POCode=b.POCode and dd.DayFrom>=b.PreArriveDate
) ss on gg.POCode=ss.POCode
 and gg.weekStr<=" + Weeknum.ToString() + @"
 group by gg.weekStr ORDER BY gg.weekStr 
 ";

                Sql = string.Format(Sql, Year);
                var ss = base.Repository().FindTableBySql(Sql.ToString());

                // ReSet_PurDT receives the same week limit and numeric year as in GetZL.
                ss = ReSet_PurDT(ss, Weeknum, Convert.ToInt32(Year));
                if (ss != null && ss.Rows.Count > 0)
                {

                    return ss;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the highest week number to report for Year, as computed by SQL Server's
        /// DATEPART(wk), so the result follows the server's DATEFIRST setting.
        /// </summary>
        private int GetMaxWeek(string Year)
        {
            string Sql = "";
            // For the current year the limit is the earlier of the week holding 31 December and
            // the current week plus four. For example, in week 20 of a 53-week year the limit is
            // 24.
            if (Year == DateTime.Now.Year.ToString())
            {
                // dateadd(year, n, -1), where n is the number of years from 1900 to next year,
                // lands on 31 December of the current year, because day -1 is 1899-12-31.
                Sql = @" select   case when datepart(wk,cast(dateadd(year, datediff(year, 0, dateadd(year, 1, getdate())), -1) as datetime))>= datepart(wk,cast(getdate() as datetime))+4 
                    then datepart(wk,cast(getdate() as datetime))+4 
                    else datepart(wk,cast(dateadd(year, datediff(year, 0, dateadd(year, 1, getdate())), -1) as datetime)) end  

                    ";
            }
            else
            {
                // For any other year, the week number is taken from the day before 1 January of
                // Year+1, which is 31 December of Year. A non-numeric Year makes Convert.ToInt32
                // throw.
                Sql = "select datepart(wk,dateadd(day,-1,CONVERT(datetime,   '" + (Convert.ToInt32(Year) + 1).ToString() + "'+'-01-01 00:00:00',20))) ";
            }
            DataTable dt = SqlHelper.GetDataTableBySql(Sql);
            // The code reads the first cell of the first row, which holds the single value both
            // queries select.
            int max = Convert.ToInt32(dt.Rows[0][0].ToString());
            return max;
        }


        /// <summary>
        /// 首页工作台
        /// body
        /// </summary>
        /// <returns></returns>
        public DataTable GetPoMain()
        {
            try
            {
                // The query returns five rows, each with two counts, under the column names of the
                // first SELECT. Row 1 holds all orders and orders with ReleaseState '0'. Row 2
                // holds orders with ReleaseState '1' and orders with SignBackStatus '2'. Row 3
                // holds all ASNs and ASNs without a delivery notice. Row 4 holds order lines whose
                // delivery notice time is after ArriveDate, and that count divided by all orders
                // as DECIMAL(16,3); for example, 15 of 200 gives 0.075. Row 5 holds delivery
                // notices whose lots lack an inspection and inspections whose lots lack a
                // warehouse log.
                var Sql = @"SELECT   
    (SELECT COUNT(*) FROM dbo.LANTAVIAPurchaseOrder) AS TotalOrders,  
    (SELECT COUNT(*) FROM dbo.LANTAVIAPurchaseOrder WHERE ReleaseState = '0') AS UnreleasedOrders
	UNION ALL
    
	SELECT   
    (SELECT COUNT(*) FROM dbo.LANTAVIAPurchaseOrder WHERE ReleaseState = '1') AS TotalOrders,  
    (SELECT COUNT(*) FROM dbo.LANTAVIAPurchaseOrder  WHERE SignBackStatus='2') AS UnreleasedOrders
		UNION ALL

		SELECT   
    (SELECT COUNT(*) FROM dbo.ICSASN ) AS TotalOrders,  
    (SELECT COUNT(*) FROM dbo.ICSASN a
	LEFT JOIN dbo.LANTAVIADeliveryNotice b ON a.ASNCode=b.ASNCode AND a.WorkPoint=b.WorkPoint
	WHERE b.ASNCode IS NULL) AS UnreleasedOrders
		UNION ALL

SELECT  
   
    (SELECT COUNT(*)  
     FROM dbo.LANTAVIAPurchaseOrder a  
     LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.POCode = b.TransCode AND a.Sequence = b.TransSequence AND a.WorkPoint = b.WorkPoint  
     LEFT JOIN dbo.ICSASNDetail c ON b.LotNo = c.LotNo AND b.WorkPoint = c.WorkPoint  
     LEFT JOIN dbo.LANTAVIADeliveryNotice d ON c.ASNCode = d.ASNCode AND c.WorkPoint = d.WorkPoint  
     WHERE d.MTIME IS NOT NULL AND a.ArriveDate < d.MTIME) AS TotalOrders,  
    CAST((SELECT COUNT(*)  
     FROM dbo.LANTAVIAPurchaseOrder a  
     LEFT JOIN dbo.LANTAVIAInventoryLotDetail b ON a.POCode = b.TransCode AND a.Sequence = b.TransSequence AND a.WorkPoint = b.WorkPoint  
     LEFT JOIN dbo.ICSASNDetail c ON b.LotNo = c.LotNo AND b.WorkPoint = c.WorkPoint  
     LEFT JOIN dbo.LANTAVIADeliveryNotice d ON c.ASNCode = d.ASNCode AND c.WorkPoint = d.WorkPoint  
     WHERE d.MTIME IS NOT NULL AND a.ArriveDate < d.MTIME) * 1.0 /  
    (SELECT COUNT(*) FROM dbo.LANTAVIAPurchaseOrder)AS DECIMAL(16,3)) AS UnreleasedOrders

	UNION ALL

SELECT   (SELECT COUNT(*) FROM dbo.LANTAVIADeliveryNotice a
LEFT JOIN dbo.ICSASNDetail b ON a.ASNCode=b.ASNCode
LEFT JOIN dbo.LANTAVIAInspection c ON b.LotNo=c.LotNo 
WHERE  c.LotNo IS NULL)AS TotalOrders,

(SELECT COUNT(*) FROM dbo.LANTAVIAInspection a
LEFT JOIN dbo.LANTAVIAWareHouseLotInfoLog b ON a.LotNo=b.LotNo
WHERE  b.LotNo IS NULL) AS UnreleasedOrders ";

                // With no arguments, string.Format returns the text unchanged, because the query
                // contains no braces; a lone brace added later would make it throw
                // FormatException.
                Sql = string.Format(Sql);
                var ss = base.Repository().FindTableBySql(Sql.ToString());
                if (ss != null && ss.Rows.Count > 0)
                {

                    return ss;
                }
                return null;
            }
            catch (Exception)
            {
                // Errors, such as division by a zero order total in row 4, are returned as null in
                // the same way as an empty result.
                return null;
            }
        }
    }
}
