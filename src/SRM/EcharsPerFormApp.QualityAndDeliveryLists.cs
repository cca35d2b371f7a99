/*
 * Counts records per vendor in each day, week or month of a requested range, returning one row per
 * vendor code and one column per time bucket. GetVendorQualifiedQuantityByLB counts inspection
 * rows with a positive qualified quantity, reaching the vendor code through lot detail and
 * purchase order lines. GetDeliveryNoticeByLB counts type 2 delivery notice rows directly. Both
 * read a JSON query and pick a T-SQL batch by its "radios" value. They then splice vendor and item
 * filters into a dynamic PIVOT string, fill in the two dates with string.Format and run the batch
 * through SqlHelper. ToInList and EscapeQueryText quote text for that nested string and double
 * braces so that string.Format leaves them alone.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlviZo.Code;
using AlviZo.Data;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Domain._03_Entity.SRM.ViewModel;
using AlviZo.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Runtime.Remoting.Contexts;
using System.Security.Principal;
using System.Linq.Expressions;
using AlviZo.Domain._03_Entity.Basedata;
using AlviZo.Repository.WMS;
using AlviZo.Domain._03_Entity.WMS;

namespace AlviZo.Application.SRM
{
    public partial class EcharsPerFormApp : RepositoryFactory<LANTAVIAVendor>
    {
        
        /// <summary>
        /// 获取供应商合质量格图表数据 柱状图
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetVendorQualifiedQuantityByLB(string queryJson, ref Pagination jqgridparam)
        {

            DataTable dt = new DataTable();

            JObject jObject = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            string sql = "";
            // The JSON must contain radios, VenName, InvName, BegionDate and EndDate, because a
            // missing key makes the JObject indexer return null and ToString then throws. radios
            // picks the bucket size: 日 for days, 周 for weeks, 月 for months. Any other value leaves
            // sql empty, and that empty text is still formatted and handed to SqlHelper.
            if (jObject["radios"].ToString() == "日")
            {
                // The batch works in three steps. A recursive CTE writes one row per day from
                // @StartDate to @EndDate inclusive into #AllDates, labelled yyyy-mm-dd by style
                // 23, so a start of day D and an end of D+2 give three labels. MAXRECURSION 0
                // removes the default limit of 100 levels so long ranges still work. @cols then
                // gathers the distinct labels that have at least one matching inspection,
                // bracketed by QUOTENAME and comma-joined, and STUFF drops the leading comma.
                // #AllDates is a temp table rather than a CTE because the code run by
                // sp_executesql must still see it.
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
  
                            -- 构建PIVOT的列标题  
                            SELECT @cols =   
					                  STUFF((SELECT DISTINCT ',' + QUOTENAME(CONVERT(NVARCHAR, dr.WeekNumber))  
                                    FROM #AllDates  dr
					                LEFT JOIN LANTAVIAInspection p ON CONVERT(NVARCHAR(20),p.mtime,23)= dr.WeekNumber
                                    inner JOIN dbo.LANTAVIAInventoryLotDetail b ON p.LotNo=b.LotNo AND p.WorkPoint=b.WorkPoint
                                    inner JOIN dbo.LANTAVIAPurchaseOrder c ON b.TransCode=c.POCode AND b.TransSequence=c.Sequence
                                    WHERE p.QualifiedQuantity>0 
                                        FOR XML PATH(''), TYPE  
                                    ).value('.', 'NVARCHAR(MAX)')   
                                    ,1,1,'')  
  
                            -- 构建PIVOT查询  
                            SET @query = '  
                            SELECT *  
                            FROM (  
                                  SELECT 
                                    dr.WeekNumber, 
                                    CONVERT(NVARCHAR, c.VenCode) AS VenCode, 
					                   COUNT(*)  as quantity
                                FROM #AllDates dr    
                                LEFT JOIN LANTAVIAInspection p ON   CONVERT(NVARCHAR(20),p.mtime,23) = dr.WeekNumber
								inner JOIN dbo.LANTAVIAInventoryLotDetail b ON p.LotNo=b.LotNo AND p.WorkPoint=b.WorkPoint
                                inner JOIN dbo.LANTAVIAPurchaseOrder c ON b.TransCode=c.POCode AND b.TransSequence=c.Sequence
                                WHERE p.QualifiedQuantity>0 ";
                // Everything appended from here lands inside the @query string literal, one
                // quoting level deeper than the outer batch, so the filters use doubled quotes. A
                // VenName of V1,V2 adds "and c.VenCode in (''V1'',''V2'')", which the dynamic
                // query reads as in ('V1','V2'). The vendor and item filters reach only this inner
                // query and not the @cols lookup, so the column set does not change with the
                // filters.
                if (!string.IsNullOrWhiteSpace(jObject["VenName"].ToString()))
                {
                    sql += " and c.VenCode in (" + ToInList(jObject["VenName"].ToString()) + ") ";
                }
                // In day mode the item filter matches whole codes from a comma list against
                // b.InvCode; the week and month branches match a substring with LIKE instead.
                if (!string.IsNullOrWhiteSpace(jObject["InvName"].ToString()))
                {
                    sql += " and b.InvCode in (" + ToInList(jObject["InvName"].ToString()) + ") ";
                }
                // This closes the inner query and the @query literal. PIVOT turns each bucket
                // label into a column and leaves one row per vendor code, with the count as the
                // cell value; a vendor with no rows in a bucket gets NULL there. CONVERT(NVARCHAR)
                // without a length caps vendor codes at 30 characters. The temp table is dropped
                // in the same batch after sp_executesql returns.
                sql += @" group by dr.WeekNumber,c.VenCode) x  
                            PIVOT (    
                                sum( quantity)
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #AllDates";
            }
            else if (jObject["radios"].ToString() == "周")
            {
                // Each step advances one week from @StartDate rather than from a calendar week
                // boundary. WeekEnd is start + 6 days, and BETWEEN includes both ends. Columns are
                // named by DATEPART(WEEK) numbers, and that result depends on the server's
                // DATEFIRST setting.
                sql = @"DECLARE @StartDate DATE = '{0}'    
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
					                LEFT JOIN LANTAVIAInspection p ON CONVERT(NVARCHAR(20),p.mtime,23) BETWEEN dr.WeekStart AND dr.WeekEnd  
                                    inner JOIN dbo.LANTAVIAInventoryLotDetail b ON p.LotNo=b.LotNo AND p.WorkPoint=b.WorkPoint
                                    inner JOIN dbo.LANTAVIAPurchaseOrder c ON b.TransCode=c.POCode AND b.TransSequence=c.Sequence
                                    WHERE p.QualifiedQuantity>0 
                                        FOR XML PATH(''), TYPE  
                                    ).value('.', 'NVARCHAR(MAX)')   
                                    ,1,1,'')  
  
                            -- 构建PIVOT查询  
                            SET @query = '  
                            SELECT *  
                            FROM (  
                                SELECT 
                                    dr.WeekNumber, 
                                    CONVERT(NVARCHAR, c.VenCode) AS VenCode, 
					                COUNT(*)  as quantity
                                FROM #Days dr    
                                LEFT JOIN LANTAVIAInspection p ON   CONVERT(NVARCHAR(20),p.mtime,23) BETWEEN dr.WeekStart AND dr.WeekEnd
								inner JOIN dbo.LANTAVIAInventoryLotDetail b ON p.LotNo=b.LotNo AND p.WorkPoint=b.WorkPoint
                                inner JOIN dbo.LANTAVIAPurchaseOrder c ON b.TransCode=c.POCode AND b.TransSequence=c.Sequence
                                WHERE p.QualifiedQuantity>0 ";
                // The CTE above stops once the next week start would pass @EndDate, so the last
                // bucket can reach up to six days beyond it. A start of D and an end of D+10 give
                // the buckets D to D+6 and D+7 to D+13, and rows up to D+13 are counted.
                if (!string.IsNullOrWhiteSpace(jObject["VenName"].ToString()))
                {
                    sql += " and c.VenCode in (" + ToInList(jObject["VenName"].ToString()) + ") ";
                }
                if (!string.IsNullOrWhiteSpace(jObject["InvName"].ToString()))
                {
                    // This is a substring match. EscapeQueryText doubles quotes twice and braces
                    // once, so an item text of A'1 reaches the dynamic query as LIKE '%A''1%',
                    // which finds A'1 anywhere in the code. Percent and underscore in the text
                    // still act as wildcards.
                    sql += " and InvCode like ''%" + EscapeQueryText(jObject["InvName"].ToString()) + "%''";
                }
                // Rows are grouped by the week number alone, so when the range spans more than a
                // year, weeks with the same DATEPART number in different years fall into one
                // column and their counts add up.
                sql += @"  group by dr.WeekNumber,c.VenCode) x  
                            PIVOT (    
                                sum( quantity)
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #Days";
            }
            else if (jObject["radios"].ToString() == "月")
            {
                // Month buckets begin on the first day of the month that holds @StartDate. They
                // advance one month at a time while the next start is on or before @EndDate, so
                // the month holding @EndDate is included: a start in month 3 and an end in month 5
                // give three buckets. MonthEnd is the first day of the next month and BETWEEN
                // includes it, so a row stamped exactly at that midnight matches two buckets.
                // Labels are month_year with no zero padding, and here mtime is compared with its
                // time of day rather than converted to a date string.
                sql = @"DECLARE @StartDate DATE = '{0}'  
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
					                LEFT JOIN LANTAVIAInspection p ON p.mtime BETWEEN dr.MonthStart AND dr.MonthEnd
                                    inner JOIN dbo.LANTAVIAInventoryLotDetail b ON p.LotNo=b.LotNo AND p.WorkPoint=b.WorkPoint
                                    inner JOIN dbo.LANTAVIAPurchaseOrder c ON b.TransCode=c.POCode AND b.TransSequence=c.Sequence
                                    WHERE p.QualifiedQuantity>0 
                                        FOR XML PATH(''), TYPE  
                                    ).value('.', 'NVARCHAR(MAX)')   
                                    ,1,1,'')  
  
                            -- 构建PIVOT查询  
                            SET @query = '  
                            SELECT *  
                            FROM (  
                                  SELECT 
                                    dr.WeekNumber, 
                                    CONVERT(NVARCHAR, c.VenCode) AS VenCode, 
					                COUNT(*)  as quantity
                                FROM #Months dr    
                                LEFT JOIN LANTAVIAInspection p ON p.mtime BETWEEN dr.MonthStart AND dr.MonthEnd 
								inner JOIN dbo.LANTAVIAInventoryLotDetail b ON p.LotNo=b.LotNo AND p.WorkPoint=b.WorkPoint
                                inner JOIN dbo.LANTAVIAPurchaseOrder c ON b.TransCode=c.POCode AND b.TransSequence=c.Sequence
                                WHERE p.QualifiedQuantity>0";
                // Vendor codes are matched exactly in every branch of both methods; only the form
                // of the item filter changes.
                if (!string.IsNullOrWhiteSpace(jObject["VenName"].ToString()))
                {
                    sql += " and c.VenCode in (" + ToInList(jObject["VenName"].ToString()) + ") ";
                }
                if (!string.IsNullOrWhiteSpace(jObject["InvName"].ToString()))
                {
                    // This is the same doubled quoting as the week branch, but with the item code
                    // qualified as b.InvCode.
                    sql += " and b.InvCode like ''%" + EscapeQueryText(jObject["InvName"].ToString()) + "%''";
                }
                sql += @" group by dr.WeekNumber,c.VenCode) x  
                            PIVOT (    
                                sum( quantity)   
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #Months";
            }
            // Formatting runs last so that {0} and {1} become @StartDate and @EndDate. The
            // templates have no other braces, and every brace from user filters was doubled by
            // EscapeQueryText, so Format keeps those literal. The dates sit in the outer batch
            // only, so one doubling of quotes is enough, and their text must convert to DATE or
            // the batch fails at the DECLARE.
            sql = string.Format(sql, jObject["BegionDate"].ToString().Replace("'", "''"), jObject["EndDate"].ToString().Replace("'", "''"));
            // The returned table is what the final SELECT of the dynamic PIVOT produces: VenCode
            // first, then one column per bucket label, in the order @cols listed them.
            DataTable dtResult = SqlHelper.GetDataTableBySql(sql);
          
            return dtResult;
        }
        
        
        /// <summary>
        /// 检验单统计/采购入库单统计/ 累计欠料量（按供应商分组）
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetDeliveryNoticeByLB(string queryJson, ref Pagination jqgridparam)
        {

            DataTable dt = new DataTable();

            JObject jObject = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            string sql = "";
            // This follows the same structure as GetVendorQualifiedQuantityByLB, but counts
            // delivery notices with DNType 2 straight from LANTAVIADeliveryNotice, with no lot or order
            // join.
            if (jObject["radios"].ToString() == "日")
            {
                // These are the same day buckets as the vendor report. The type filter is written
                // '2' in the @cols lookup, which runs in the outer batch, and ''2'' inside @query,
                // which is one quoting level deeper.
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
  
                            -- 构建PIVOT的列标题  
                            SELECT @cols =   
					                  STUFF((SELECT DISTINCT ',' + QUOTENAME(CONVERT(NVARCHAR, dr.WeekNumber))  
                                    FROM #AllDates  dr
					                LEFT JOIN LANTAVIADeliveryNotice p ON CONVERT(NVARCHAR(20),p.mtime,23)= dr.WeekNumber
                                    WHERE  DNType='2'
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
					                   COUNT(*)  as quantity
                                FROM #AllDates dr    
                                LEFT JOIN LANTAVIADeliveryNotice p ON   CONVERT(NVARCHAR(20),p.mtime,23) = dr.WeekNumber
								WHERE  DNType=''2''";
                // These filters use the notice's own VenCode and InvCode columns, since no lot or
                // order tables are joined here.
                if (!string.IsNullOrWhiteSpace(jObject["VenName"].ToString()))
                {
                    sql += " and p.VenCode in (" + ToInList(jObject["VenName"].ToString()) + ") ";
                }
                if (!string.IsNullOrWhiteSpace(jObject["InvName"].ToString()))
                {
                    // Item codes form an exact list in day mode and a substring match in the week
                    // and month branches.
                    sql += " and p.InvCode in (" + ToInList(jObject["InvName"].ToString()) + ") ";
                }
                // The PIVOT gives one row per notice vendor code and one column per day label that
                // has a type 2 notice; cells for days without notices from that vendor are NULL.
                sql += @" group by dr.WeekNumber,p.VenCode) x  
                            PIVOT (    
                                sum( quantity)
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #AllDates";

            }
            else if (jObject["radios"].ToString() == "周")
            {
                // The weekly step, the six-day inclusive span and the DATEPART labels match the
                // vendor report's week branch, including the last bucket reaching past @EndDate.
                sql = @"DECLARE @StartDate DATE = '{0}'    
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
					                LEFT JOIN LANTAVIADeliveryNotice p ON CONVERT(NVARCHAR(20),p.mtime,23) BETWEEN dr.WeekStart AND dr.WeekEnd  
                                    WHERE  DNType='2'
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
					                COUNT(*)  as quantity
                                FROM #Days dr    
                                LEFT JOIN LANTAVIADeliveryNotice p ON   CONVERT(NVARCHAR(20),p.mtime,23) BETWEEN dr.WeekStart AND dr.WeekEnd
								WHERE  DNType=''2'' ";
                if (!string.IsNullOrWhiteSpace(jObject["VenName"].ToString()))
                {
                    sql += " and p.VenCode in (" + ToInList(jObject["VenName"].ToString()) + ") ";
                }
                if (!string.IsNullOrWhiteSpace(jObject["InvName"].ToString()))
                {
                    // Only LANTAVIADeliveryNotice is joined besides #Days, which has no InvCode
                    // column, so the bare InvCode is the notice's column.
                    sql += " and InvCode like ''%" + EscapeQueryText(jObject["InvName"].ToString()) + "%''";
                }
                sql += @"  group by dr.WeekNumber,p.VenCode) x  
                            PIVOT (    
                                sum( quantity)
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #Days";
            }
            else if (jObject["radios"].ToString() == "月")
            {
                // These are the same month buckets and month_year labels as the vendor report,
                // with BETWEEN again including the first midnight of the next month.
                sql = @"DECLARE @StartDate DATE = '{0}'  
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
					                LEFT JOIN LANTAVIADeliveryNotice p ON p.mtime BETWEEN dr.MonthStart AND dr.MonthEnd
                                    WHERE  DNType='2'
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
					                COUNT(*)  as quantity
                                FROM #Months dr    
                                LEFT JOIN LANTAVIADeliveryNotice p ON p.mtime BETWEEN dr.MonthStart AND dr.MonthEnd 
								WHERE  DNType=''2''";
                // Vendor codes here are compared against the notice's VenCode, using the same
                // doubled-quote list as in the other branches.
                if (!string.IsNullOrWhiteSpace(jObject["VenName"].ToString()))
                {
                    sql += " and p.VenCode in (" + ToInList(jObject["VenName"].ToString()) + ") ";
                }
                if (!string.IsNullOrWhiteSpace(jObject["InvName"].ToString()))
                {
                    // The substring pattern is built the same way as in the week branch, here on
                    // the qualified p.InvCode.
                    sql += " and p.InvCode like ''%" + EscapeQueryText(jObject["InvName"].ToString()) + "%''";
                }
                sql += @" group by dr.WeekNumber,p.VenCode) x  
                            PIVOT (    
                                sum( quantity)   
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #Months";

            }
            // The start date is read from the BegionDate key, as in the vendor report, and both
            // dates are only quote-doubled because they are arguments to Format and not part of
            // the format text.
            sql = string.Format(sql, jObject["BegionDate"].ToString().Replace("'", "''"), jObject["EndDate"].ToString().Replace("'", "''"));
            DataTable dtResult = SqlHelper.GetDataTableBySql(sql);

            return dtResult;
        }

        /// <summary>
        /// 将逗号分隔的编码转换为动态SQL中的字符串列表
        /// </summary>
        private static string ToInList(string value)
        {
            List<string> items = new List<string>();
            // Empty pieces are dropped, so ", V1,,V2," yields V1 and V2, and a value of only
            // commas yields an empty string.
            foreach (string item in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Whitespace is trimmed, then any single quotes at either end, then whitespace
                // again, so " ' V1 ' " becomes V1. Quotes inside a code stay and are escaped on
                // the next line.
                string code = item.Trim().Trim('\'').Trim();
                // Each code is wrapped in two quote characters on each side because the list sits
                // inside the @query literal: V1 becomes ''V1'', which the dynamic query reads as
                // 'V1'.
                items.Add("''" + EscapeQueryText(code) + "''");
            }
            // Items are joined by commas without spaces, giving ''V1'',''V2'' for two codes.
            return string.Join(",", items);
        }

        /// <summary>
        /// 转义嵌入动态SQL字符串常量中的文本
        /// </summary>
        private static string EscapeQueryText(string value)
        {
            // Quotes are doubled twice because the text sits in a literal inside the @query
            // literal: O'K becomes O''''K, the outer batch stores O''K in @query, and the dynamic
            // query reads O'K. Braces are doubled because string.Format runs over the whole SQL
            // afterwards, so {x} becomes {{x}} here and is turned back into {x} by Format.
            return value.Replace("'", "''''").Replace("{", "{{").Replace("}", "}}");
        }
    }
}
