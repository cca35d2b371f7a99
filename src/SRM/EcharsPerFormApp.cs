/*
 * Builds chart data by writing T-SQL text, running it through Repository().FindTableBySql and
 * returning the DataTable, or null when no rows come back or anything throws. Caller values are
 * spliced into the text: dates and the year go through SqlEscape into string.Format placeholders,
 * and supplier and item filters become IN lists via SqlInList or, in two GetPorSearcs branches, a
 * LIKE pattern. GetPoQuantity lists the period labels for a date range. Given the same radios and
 * dates, GetPoSearcs and GetPorSearcs return supplier-by-period quantity grids keyed by those same
 * labels. GetJQDC returns weekly arrival ratios for one year, and ReSet_PurDT with GetWeekOfYear
 * can pad the weeks from the current one onward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using AlviZo.Repository;
using AlviZo.Domain._03_Entity.SRM;
using System.Data;
using AlviZo.IRepository;
using AlviZo.Repository.ADO;
using AlviZo.Domain._03_Entity.SupplierPotal;
using AlviZo.Domain._ViewModel;
using AlviZo.Domain._ViewModel.SRM;

namespace AlviZo.Application.SRM
{
    public partial class EcharsPerFormApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// Weeks start on Monday, and week 1 is the week holding 1 January however few of its days
        /// fall in the year. So if 1 January is a Sunday, the next day already starts week 2. The
        /// result can reach 53, or 54 when the year ends early in a week.
        /// </summary>
        public static int GetWeekOfYear(DateTime dt)
        {
            System.Globalization.GregorianCalendar gc = new System.Globalization.GregorianCalendar();
            return gc.GetWeekOfYear(dt, System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Monday);
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' literal in the spliced
        /// SQL; for example a'b becomes a''b. Null passes through as null, and string.Format then
        /// writes it as empty text.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated code list into the body of an IN (...) clause. Each item is
        /// trimmed and blank items are dropped. One pair of surrounding quotes is stripped and any
        /// doubled quotes inside are undone, then the item is escaped and quoted again, so
        /// pre-quoted and bare input give the same text. Example: "A01, 'B02',,C'3" becomes
        /// 'A01','B02','C''3'. Every caller checks for null or blank first, because Split on null
        /// throws.
        /// </summary>
        private static string SqlInList(string value)
        {
            var items = value.Split(',')
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .Select(s => s.Length >= 2 && s.StartsWith("'") && s.EndsWith("'") ? s.Substring(1, s.Length - 2).Replace("''", "'") : s)
                .Select(s => "'" + SqlEscape(s) + "'");
            // Items keep their input order and repeats are kept; IN treats a repeated code the
            // same as a single one.
            return string.Join(",", items);
        }

        /// <summary>
        /// Changes the table only for the current calendar year and only when it has a column named
        /// Week (the lookup ignores case). For each week from the current week up to maxweek that
        /// has no row, it appends a row with that Week and 0 in every other column, then returns a
        /// copy sorted by Week. Weeks before the current one are not filled. Example: current week
        /// 20, maxweek 52, rows for weeks 1 to 21 present → rows 22 to 52 are added as zeros.
        /// </summary>
        private DataTable ReSet_PurDT(DataTable dt, int maxweek,int Year)//补全数据列(WEEK1-WEEK52)部分,当部分周数据没有时,设置为0
        {
            try
            {
                // Any other year comes back untouched, because the padding starts from today's
                // week number.
                if (Year== DateTime.Now.Year)
                {
                    int nowweek = GetWeekOfYear(DateTime.Now);
                    if (dt != null && dt.Columns.Count > 0 && dt.Columns.Contains("Week"))
                    {
                        // Every non-Week column receives 0 in a padded row. A column whose type
                        // cannot take 0 makes the assignment throw, and the catch then returns dt
                        // with whatever rows were already added.
                        List<string> clist = new List<string>();
                        for (int i = 0; i < dt.Columns.Count; i++)
                        {
                            if (dt.Columns[i].ColumnName != "Week")
                            {
                                clist.Add(dt.Columns[i].ColumnName);
                            }
                        }
                        // When the current week is already past maxweek the loop body never runs
                        // and the table is only re-sorted.
                        for (int i = nowweek; i <= maxweek; i++)//需补的最大周数 
                        {
                            // A filter match means the week already has a row, so nothing is added
                            // for it.
                            if (dt.Select("Week=" + i).Length == 0)
                            {
                                DataRow dr = dt.NewRow();
                                dr["Week"] = i;
                                foreach (string item in clist)
                                {
                                    dr[item] = 0;
                                }
                                dt.Rows.Add(dr);
                            }
                        }
                        // ToTable copies the rows in the view's sort order, so the caller gets a
                        // new table object rather than dt itself.
                        DataView view = dt.DefaultView;
                        view.Sort = " Week ";//排序
                        return view.ToTable();
                    }
                    else
                    {
                        return dt;
                    }
                }
                else
                {
                    return dt;
                }
               
            }
            catch (Exception ex)
            {
                // Failures are swallowed here and the input table is returned, so callers never
                // see the exception.
                return dt;
            }
        }

        /// <summary>
        /// Returns one row per week of the year with PoSum (joined order rows whose PreArriveDate
        /// falls in that week) and prsum (joined arrival rows for those orders). SUMLV is prsum
        /// divided by PoSum. sumdjd divides instead the count of arrivals whose MTime, shifted
        /// forward seven days, lands in a week. Both ratios are rounded to two decimals. Year must
        /// be digit text, because it is used both in SQL date literals and in Convert.ToInt32.
        /// </summary>
        public DataTable GetJQDC(string Year)
        {
            // Arrival rows join to order rows on POCode and the aa limit only, so an arrival is
            // counted in the week of its order's PreArriveDate, whatever week it arrived in. Weeks
            // after aa keep their order count but get 0 for prsum and both ratios, because the
            // join condition gg.weekStr <= aa fails and the arrival columns stay null.
            try
            {
                //获取指定年份的最后一周
                int aa = GetMaxWeek(Year);
                // Only {0} may appear as a brace in this text. string.Format runs after aa has
                // been joined in, so any other literal brace would make Format throw. #Days is a
                // session temp table, and it is dropped first if it exists so a rerun does not fail
                // on SELECT INTO. The day table is built from spt_values numbers 0 to 52, which
                // gives 53 seven-day buckets starting at StartDay. Each DayTo is one second before
                // the next bucket starts. Week 1 is clipped to start on 1 January, and weeks 52
                // and 53 are clipped to end at the last second of the year.
                var strSql = @"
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


select sum(Num)as PoSum,gg.weekStr,isnull(SUM(ss.Nums),0)as prsum, CASE WHEN  ISNULL(SUM(ss.Nums),0)>0 THEN
CAST(CAST(ISNULL(SUM(ss.Nums),0) AS DECIMAL(10, 2))/CAST(sum(Num) AS DECIMAL(10, 2)) AS DECIMAL(10, 2)) ELSE'0' END SUMLV,CASE WHEN  ISNULL(SUM(ss.Nums),0)>0 THEN
CAST(CAST(ISNULL(SUM(hh.Numss),0) AS DECIMAL(10, 2))/CAST(sum(Num) AS DECIMAL(10, 2)) AS DECIMAL(10, 2)) ELSE'0' END  sumdjd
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
) ss on gg.POCode=ss.POCode
 and gg.weekStr<=" + aa.ToString() + @"
 LEFT JOIN (
 select   a.*,dd.[week]  weekStr ,case when a.MTime is not null then 1 else 0 end Numss
 from #Days  dd  
left join  ICSPOArrive a  on  dd.DayFrom<=DATEADD( DAY,7,a.MTime) and dd.DayTo>=DATEADD( DAY,7,a.MTime) 
) hh on gg.POCode=hh.POCode
 and gg.weekStr<=" + aa.ToString()+ @"
 group by gg.weekStr ORDER BY gg.weekStr 
 ";
                // Worked example for one week: 4 joined order rows and 3 matched arrival rows give
                // PoSum 4, prsum 3 and SUMLV 0.75. Both ratios are computed only when prsum is
                // above 0. A matched arrival needs a matched order with a PreArriveDate, so PoSum
                // is at least 1 whenever the division runs. Otherwise the '0' text converts to
                // decimal 0, and sumdjd also shows 0 then, even if the seven-day-shifted join
                // found rows.
                strSql = string.Format(strSql, SqlEscape(Year));
                //获取数据转换为报表数据格式
                DataTable dtz = Repository().FindTableBySql(strSql.ToString());
                //转换数据格式
                dtz = ReSet_PurDT(dtz, aa, Convert.ToInt32(Year));
                // A null or empty table becomes null, so callers must test for null rather than
                // for zero rows.
                if (dtz != null && dtz.Rows.Count > 0)
                {
                    return dtz;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether a bad Year, a SQL error or an exception from GetMaxWeek,
                // gives the same null as an empty result.
                return null;
            }
        }



        /// <summary>
        /// Returns the period labels between BegionDate and EndDate in a column named WeekNumber,
        /// built by the same rules GetPoSearcs and GetPorSearcs use: "周" gives seven-day periods,
        /// "月" months and "日" single days. Any other radios value leaves the SQL text empty.
        /// </summary>
        public DataTable GetPoQuantity(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            try
            {
                string strSql = string.Empty;

                if (radios == "周")
                {
                    // Periods are seven-day steps from the start date itself, not from a calendar
                    // week start, and they continue while the next start is on or before EndDate.
                    // Example: a 20-day range gives starts at day 0, 7 and 14, so three labels.
                    // Each label is DATEPART(WEEK), whose numbering follows the server's DATEFIRST
                    // setting. The sort is by that number, so a range across a year end lists the
                    // new year's low numbers first. MAXRECURSION 0 removes SQL Server's default
                    // limit of 100 recursion levels.
                    strSql = @"DECLARE @StartDate DATE = '{0}'  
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
                    // Months run from the first day of the start month to the first day of the
                    // next month, stepping while the next month start is on or before EndDate. The
                    // label is the month number, an underscore and the year, with no zero padding.
                    // This branch also returns MonthStart and MonthEnd because it selects every
                    // column, and it sets no ORDER BY.
                    strSql = @"DECLARE @StartDate DATE = '{0}'  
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
                    // Gives one row per calendar day from start to end inclusive, labelled with
                    // CONVERT style 23 (yyyy-mm-dd text). The anchor row is always produced, so an
                    // end before the start still yields the start day, as the week and month
                    // branches also do.
                    strSql = @"DECLARE @StartDate DATE = '{0}'  -- 请用实际值替换这里  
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

                // Both dates land inside DATE literals, so text that SQL Server cannot read as a
                // date fails the batch and the catch returns null.
                strSql = string.Format(strSql, SqlEscape(BegionDate), SqlEscape(EndDate));

                DataTable dtz = Repository().FindTableBySql(strSql.ToString());

                // As in the other queries, zero rows and a null table both come back as null.
                if (dtz != null && dtz.Rows.Count > 0)
                {
                    return dtz;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }


        /// <summary>
        /// Ordered quantity from LANTAVIAPurchaseOrder per supplier and period. Each result row holds
        /// Type (the VenCode), WeekNumber and quantity, plus TypeCount and WeekCount, the number of
        /// distinct suppliers and periods. Every supplier gets a row for every period, with 0 where
        /// it has no orders, so the chart can lay out a full grid.
        /// </summary>
        public DataTable GetPoSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            try
            {
                string strSql = string.Empty;
                // Day mode matches an order to a day by comparing the yyyy-mm-dd text of its mtime
                // with the label, so the time of day plays no part.
                if (radios == "日")
                {
                    strSql = @"DECLARE @StartDate DATE = '{0}'    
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


                                SELECT ISNULL(SUM(quantity),0) AS quantity,b.VenCode,a.WeekNumber INTO #tempcccc  FROM #AllDates  a
                                LEFT JOIN  LANTAVIAPurchaseOrder b ON   a.WeekNumber=CONVERT(NVARCHAR(20),b.mtime,23)  ";
                    // The supplier and item filters are appended to the LEFT JOIN's ON clause, not
                    // to a WHERE clause. A period with no matching order therefore still yields a
                    // row with a null VenCode and quantity 0, which keeps that period in the
                    // distinct-period table and so in the grid.
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        strSql += " and b.VenCode in (" + SqlInList(VenName) + ") ";
                    }

                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        strSql += " and b.InvCode in (" + SqlInList(InvName) + ") ";
                    }

                    // The tail builds the grid. Distinct non-null suppliers are cross joined (ON
                    // 1=1) with distinct periods, each pair picks up its sum or 0, and every row
                    // repeats the two counts as TypeCount and WeekCount. Example: 2 suppliers and
                    // 3 periods give 6 rows with TypeCount 2 and WeekCount 3. With no matching
                    // orders at all the supplier table is empty, no rows come back and the method
                    // returns null.
                    strSql += @" GROUP BY a.WeekNumber,b.VenCode ORDER BY a.WeekNumber   ASC     SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL   SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL    SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity,  (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1   LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber WHERE kk.VenCode IS NOT null GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2 DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE DROP TABLE #AllDates";
                }

                else if (radios == "周")
                {
                    // Week mode labels are DATEPART(WEEK) integers, so ORDER BY 1,2 sorts them
                    // numerically within each supplier. The ranges are stepped as in
                    // GetPoQuantity.
                    strSql = @"DECLARE @StartDate DATE = '{0}'  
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


                                SELECT ISNULL(SUM(quantity),0) AS quantity,b.VenCode,a.WeekNumber INTO #tempcccc  FROM #Days  a
                                LEFT JOIN  LANTAVIAPurchaseOrder b ON  a.WeekStart<=b.mtime and a.WeekEnd>=b.mtime ";
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        strSql += " and b.VenCode in (" + SqlInList(VenName) + ") ";
                    }

                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        strSql += " and b.InvCode in (" + SqlInList(InvName) + ") ";
                    }

                    strSql += @" GROUP BY a.WeekNumber,b.VenCode ORDER BY CAST(a.WeekNumber AS int)  ASC     SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL   SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL    SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity,  (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1   LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber WHERE kk.VenCode IS NOT null GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2 DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE DROP TABLE #Days";
                }
                else if (radios == "月")
                {
                    // Month mode labels are text made of the month number, an underscore and the
                    // year, so the final ORDER BY sorts them as strings and month 10 comes before
                    // month 2.
                    strSql = @"DECLARE @StartDate DATE = '{0}'  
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


                                SELECT ISNULL(SUM(quantity),0) AS quantity,b.VenCode,a.WeekNumber INTO #tempcccc  FROM #Months  a
                                LEFT JOIN  LANTAVIAPurchaseOrder b ON  a.MonthStart<=b.mtime and a.MonthEnd>=b.mtime ";
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        strSql += " and b.VenCode in (" + SqlInList(VenName) + ") ";
                    }

                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        strSql += " and b.InvCode in (" + SqlInList(InvName) + ") ";
                    }

                    strSql += @" GROUP BY a.WeekNumber,b.VenCode ORDER BY a.WeekNumber   ASC     SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL   SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL    SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity,  (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1   LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber WHERE kk.VenCode IS NOT null GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2 DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE DROP TABLE #Months";
                }
                #region
                // Placeholders are filled only after the filter text has been appended, so VenName
                // and InvName must not contain braces. string.Format reads any brace as a format
                // item, and SqlInList and SqlEscape only deal with quotes.
                strSql = string.Format(strSql, SqlEscape(BegionDate), SqlEscape(EndDate));

                DataTable dtz = Repository().FindTableBySql(strSql.ToString());

                // An empty grid, as when nothing matches, is returned as null.
                if (dtz != null && dtz.Rows.Count > 0)
                {
                    return dtz;
                }
                else
                {
                    return null;
                } 
                #endregion
            }
            catch (Exception ex)
            {
                return null;
            }
        }



        /// <summary>
        /// Same result shape as GetPoSearcs, summed from LANTAVIADeliveryNotice instead of
        /// LANTAVIAPurchaseOrder. Here InvName is an exact code list for "日" but a substring match for
        /// "周" and "月".
        /// </summary>
        public DataTable GetPorSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            try
            {
                string strSql = string.Empty;
                // Apart from the source table and the LIKE item filter in the week and month
                // branches, each branch builds the same query as its counterpart in GetPoSearcs.
                if (radios == "日")
                {
                    strSql = @"DECLARE @StartDate DATE = '{0}'    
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


                                SELECT ISNULL(SUM(quantity),0) AS quantity,b.VenCode,a.WeekNumber INTO #tempcccc  FROM #AllDates  a
                                LEFT JOIN  LANTAVIADeliveryNotice b ON   a.WeekNumber=CONVERT(NVARCHAR(20),b.mtime,23)  ";
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        strSql += " and b.VenCode in (" + SqlInList(VenName) + ") ";
                    }

                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        strSql += " and b.InvCode in (" + SqlInList(InvName) + ") ";
                    }

                    strSql += @" GROUP BY a.WeekNumber,b.VenCode ORDER BY a.WeekNumber   ASC     SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL   SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL    SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity,  (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1   LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber WHERE kk.VenCode IS NOT null GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2 DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE DROP TABLE #AllDates";
                }

                else if (radios == "周")
                {
                    strSql = @"DECLARE @StartDate DATE = '{0}'  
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


                                SELECT ISNULL(SUM(quantity),0) AS quantity,b.VenCode,a.WeekNumber INTO #tempcccc  FROM #Days  a
                                LEFT JOIN  LANTAVIADeliveryNotice b ON  a.WeekStart<=b.mtime and a.WeekEnd>=b.mtime ";
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        strSql += " and b.VenCode in (" + SqlInList(VenName) + ") ";
                    }

                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        // Only quotes are escaped here, so % and _ in InvName act as LIKE
                        // wildcards. A comma-separated value is matched as one pattern, commas
                        // included, rather than as a list.
                        strSql += " and b.InvCode like '%" + SqlEscape(InvName) + "%'";
                    }

                    strSql += @" GROUP BY a.WeekNumber,b.VenCode ORDER BY CAST(a.WeekNumber AS int)  ASC     SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL   SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL    SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity,  (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1   LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber WHERE kk.VenCode IS NOT null GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2 DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE DROP TABLE #Days";
                }
                else if (radios == "月")
                {
                    strSql = @"DECLARE @StartDate DATE = '{0}'  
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


                                SELECT ISNULL(SUM(quantity),0) AS quantity,b.VenCode,a.WeekNumber INTO #tempcccc  FROM #Months  a
                                LEFT JOIN  LANTAVIADeliveryNotice b ON  a.MonthStart<=b.mtime and a.MonthEnd>=b.mtime ";
                    if (!string.IsNullOrWhiteSpace(VenName))
                    {
                        strSql += " and b.VenCode in (" + SqlInList(VenName) + ") ";
                    }

                    if (!string.IsNullOrWhiteSpace(InvName))
                    {
                        // The month branch applies the same substring test as the week branch,
                        // while VenName still goes through SqlInList.
                        strSql += " and b.InvCode like '%" + SqlEscape(InvName) + "%'";
                    }

                    strSql += @" GROUP BY a.WeekNumber,b.VenCode ORDER BY a.WeekNumber   ASC     SELECT DISTINCT  VenCode   INTO #tEMPDDDD  FROM  #tempcccc WHERE VenCode IS NOT NULL   SELECT DISTINCT  WeekNumber INTO #tEMPEEE FROM  #tempcccc WHERE WeekNumber IS NOT NULL    SELECT kk.VenCode AS Type,kk2.WeekNumber,ISNULL(cc.quantity,0)quantity,  (SELECT  COUNT(1)   FROM   #tEMPDDDD  KK )  TypeCount,(SELECT  COUNT(1)   FROM   #tEMPEEE  KK ) WeekCount FROM #tEMPDDDD kk LEFT JOIN #tEMPEEE kk2 ON 1=1   LEFT JOIN  #tempcccc  cc ON cc.VenCode=kk.VenCode AND cc.WeekNumber=kk2.WeekNumber WHERE kk.VenCode IS NOT null GROUP BY kk.VenCode,cc.quantity,kk2.WeekNumber ORDER BY 1,2 DROP TABLE #tempcccc  drop table #tEMPDDDD drop Table #tEMPEEE DROP TABLE #Months";
                }

                // The same brace rule holds here: the filter text has already been appended, so
                // any brace in it reaches string.Format.
                strSql = string.Format(strSql, SqlEscape(BegionDate), SqlEscape(EndDate));

                DataTable dtz = Repository().FindTableBySql(strSql.ToString());

                // Callers get null both for a grid with no suppliers and for a failed query, and
                // cannot tell the two apart.
                if (dtz != null && dtz.Rows.Count > 0)
                {
                    return dtz;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
