using Newtonsoft.Json.Linq;
using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.OpenHouse;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Web;
using System.Web.UI.WebControls;

namespace AlviZo.Application.SRM
{
    public partial class EcharsPerFormApp : RepositoryFactory<LANTAVIAVendor>
    {
        private static string SqlDate(JToken value)
        {
            string text = value.ToString();
            if (string.IsNullOrWhiteSpace(text))
            {
                return text;
            }
            // Re-formatting also means only digits and dashes reach the '{0}'/'{1}' placeholders,
            // never the raw text from the request.
            return DateTime.Parse(text).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private static string SqlQueryText(string value)
        {
            // The order of the replacements does not matter here, since neither replacement
            // produces a character that the other one handles.
            return value.Replace("'", "''''").Replace("{", "{{").Replace("}", "}}");
        }

        /// <summary>
        /// Turns a comma-separated code list into the body of an IN list for the dynamic query. For
        /// example, "A01, 'B02',," becomes ''A01'',''B02''. Blank entries are dropped, and
        /// surrounding quotes typed by the caller are stripped before escaping. If every entry is
        /// blank, the result is an empty string.
        /// </summary>
        private static string SqlQueryInList(string value)
        {
            var items = new List<string>();
            foreach (string item in value.Split(','))
            {
                // Quotes are trimmed after whitespace so that input like  'X'  still yields X, not
                // a value with quotes left inside.
                string code = item.Trim().Trim('\'');
                if (code.Length > 0)
                {
                    // Two quotes on each side because the list sits inside the @query literal,
                    // where each pair becomes the single quote that delimits the code.
                    items.Add("''" + SqlQueryText(code) + "''");
                }
            }
            return string.Join(",", items);
        }
        /// <summary>
        /// 获取采购员采购到货准时完成情况表
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetPorGridJsonByLB(string queryJson, ref Pagination jqgridparam)
        {
            DataTable temp = new DataTable();
            var queryParam = queryJson.ToJObject();
            // This must happen before the string.Format at the end, which inserts these values as
            // {0} and {1}.
            queryParam["BegionDate"] = SqlDate(queryParam["BegionDate"]);
            queryParam["EndDate"] = SqlDate(queryParam["EndDate"]);
            var parameter = new List<DbParameter>();
            string strSql = "";
            if (queryParam["radios"].ToString() == "日")
            {
                // Day mode: the recursive CTE emits every date from @StartDate to @EndDate
                // inclusive, so a 3-day range gives 3 columns. MAXRECURSION 0 lifts the default
                // limit of 100 levels, which would otherwise fail any range longer than about 100
                // days.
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
					                isnull(quantity,0)  as quantity
                                FROM #AllDates dr    
                                LEFT JOIN LANTAVIADeliveryNotice p ON CONVERT(NVARCHAR(20),p.mtime,23)= dr.WeekNumber   WHERE 1=1";
                // Filters are appended inside the still-open @query literal, so their values must
                // use the doubled-quote escaping from SqlQueryInList or SqlQueryText.
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    strSql += " and VenCode in (" + SqlQueryInList(queryParam["VenName"].ToString()) + ") ";
                }

                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    strSql += " and InvCode in (" + SqlQueryInList(queryParam["InvName"].ToString()) + ") ";
                }
                // This closes the @query literal. PIVOT columns come from @cols, which lists every
                // period, so periods with no data still get a column. LEFT JOIN rows with no match
                // add a row whose VenCode is NULL.
                strSql += @"  ) x  
                            PIVOT (    
                                SUM(quantity)    
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #AllDates";
            }
            else if (queryParam["radios"].ToString() == "周")
            {
                // Week mode: each row starts 7 days after the previous one, and BETWEEN includes
                // both ends. A timestamp that falls exactly on a WeekEnd therefore also matches
                // the next week. Column names are DATEPART(WEEK) numbers, which depend on the
                // session DATEFIRST setting and carry no year. Because @cols uses DISTINCT, weeks
                // with the same number in a range spanning years share one column.
                strSql = @"DECLARE @StartDate DATE = '{0}'    
                            DECLARE @EndDate DATE = '{1}'    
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
					                LEFT JOIN LANTAVIADeliveryNotice p ON p.mtime BETWEEN dr.WeekStart AND dr.WeekEnd  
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
                                LEFT JOIN LANTAVIADeliveryNotice p ON p.mtime BETWEEN dr.WeekStart AND dr.WeekEnd   WHERE 1=1";
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    strSql += " and VenCode in (" + SqlQueryInList(queryParam["VenName"].ToString()) + ") ";
                }

                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    // In this mode the item filter is a substring LIKE match, not an exact IN
                    // list. Its text goes through SqlQueryText, so quotes and braces are escaped for
                    // the nested literal.
                    strSql += " and InvCode like ''%" + SqlQueryText(queryParam["InvName"].ToString()) + "%''";
                }
                strSql += @"  ) x  
                            PIVOT (    
                                SUM(quantity)    
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #Days";
            }
            else if (queryParam["radios"].ToString() == "月")
            {
                // Month mode: ranges start on the first of the month that contains @StartDate and
                // run until the next month begins. Column names look like "3_" followed by the
                // year, so months in different years stay apart.
                strSql = @"DECLARE @StartDate DATE = '{0}'  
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
                                LEFT JOIN LANTAVIADeliveryNotice p ON p.mtime BETWEEN dr.MonthStart AND dr.MonthEnd WHERE 1=1";
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    strSql += " and VenCode in (" + SqlQueryInList(queryParam["VenName"].ToString()) + ") ";
                }

                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    strSql += " and InvCode like ''%" + SqlQueryText(queryParam["InvName"].ToString()) + "%''";
                }
                strSql += @") x  
                            PIVOT (    
                                SUM(quantity)    
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #Months";
            }

            // Runs last because the appended filters rely on their doubled braces being collapsed
            // here. Any other brace in the template would be read as a format item.
            strSql = string.Format(strSql, queryParam["BegionDate"].ToString(), queryParam["EndDate"].ToString());
            DataTable dt = SqlHelper.GetDataTableBySql(strSql);
            return dt;
        }
        /// <summary>
        /// 采购员发票价格差异分析
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetInvoicePriceByLB(string queryJson, ref Pagination jqgridparam)
        {
            DataTable temp = new DataTable();
            var queryParam = queryJson.ToJObject();
            // These must be normalized before the final string.Format inserts them into the
            // DECLAREs.
            queryParam["BegionDate"] = SqlDate(queryParam["BegionDate"]);
            queryParam["EndDate"] = SqlDate(queryParam["EndDate"]);
            var parameter = new List<DbParameter>();
            string strSql = "";
            if (queryParam["radios"].ToString() == "日")
            {
                // Day mode: one column per date from @StartDate to @EndDate inclusive.
                // MAXRECURSION 0 allows ranges longer than 100 days.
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
  
                            -- 构建PIVOT的列标题  
                            SELECT @cols =   
					                  STUFF((SELECT DISTINCT ',' + QUOTENAME(CONVERT(NVARCHAR, dr.WeekNumber))  
                                    FROM #AllDates  dr
					                LEFT JOIN LANTAVIAInvoiceNew p ON CONVERT(NVARCHAR(20),p.mtime,23)= dr.WeekNumber
                                        FOR XML PATH(''), TYPE  
                                    ).value('.', 'NVARCHAR(MAX)')   
                                    ,1,1,'')  
  
                            -- 构建PIVOT查询  
                            SET @query = '  
                            SELECT *  
                            FROM (  
                                  SELECT 
                                    dr.WeekNumber, 
                                    CONVERT(NVARCHAR, p.SupplierCode) AS VenCode, 
					                  SUM(isnull(detail.Qty,0)* isnull(detail.TaxPriceSell,0))  as quantity
                                FROM #AllDates dr    
                                LEFT JOIN LANTAVIAInvoiceNew p ON CONVERT(NVARCHAR(20),p.mtime,23)= dr.WeekNumber
								LEFT JOIN LANTAVIAInvoiceNewDetail detail ON p.DocNo=detail.DocNo  WHERE 1=1";
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    strSql += " and p.SupplierCode in (" + SqlQueryInList(queryParam["VenName"].ToString()) + ") ";
                }

                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    strSql += " and p.InvCode in (" + SqlQueryInList(queryParam["InvName"].ToString()) + ") ";
                }
                // The inner GROUP BY already totals per period and supplier, so the PIVOT SUM sees
                // at most one value per cell.
                strSql += @" group by dr.WeekNumber,p.SupplierCode ) x  
                            PIVOT (    
                                SUM(quantity)    
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #AllDates";
            }
            else if (queryParam["radios"].ToString() == "周")
            {
                // Week mode: both joins compare mtime converted to a yyyy-MM-dd string against
                // the week bounds. Week numbers carry no year and depend on DATEFIRST.
                strSql = @"DECLARE @StartDate DATE = '{0}'    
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
					                LEFT JOIN LANTAVIAInvoiceNew p ON CONVERT(NVARCHAR(20),p.mtime,23) BETWEEN dr.WeekStart AND dr.WeekEnd  
                                        FOR XML PATH(''), TYPE  
                                    ).value('.', 'NVARCHAR(MAX)')   
                                    ,1,1,'')  
  
                            -- 构建PIVOT查询  
                            SET @query = '  
                            SELECT *  
                            FROM (  
                                SELECT 
                                    dr.WeekNumber, 
                                    CONVERT(NVARCHAR, p.SupplierCode) AS VenCode, 
					                  SUM(isnull(detail.Qty,0)* isnull(detail.TaxPriceSell,0))  as quantity
                                FROM #Days dr    
                                LEFT JOIN LANTAVIAInvoiceNew p ON   CONVERT(NVARCHAR(20),p.mtime,23) BETWEEN dr.WeekStart AND dr.WeekEnd
								LEFT JOIN LANTAVIAInvoiceNewDetail detail ON p.DocNo=detail.DocNo  WHERE 1=1";
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    strSql += " and p.SupplierCode in (" + SqlQueryInList(queryParam["VenName"].ToString()) + ") ";
                }

                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    strSql += " and detail.InvCode like ''%" + SqlQueryText(queryParam["InvName"].ToString()) + "%''";
                }
                strSql += @"  group by dr.WeekNumber,p.SupplierCode) x  
                            PIVOT (    
                                SUM(quantity)    
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #Days";
            }
            else if (queryParam["radios"].ToString() == "月")
            {
                // Month mode: labels look like "month_year", and each range runs from the first of
                // a month to the first of the next, both ends inclusive.
                strSql = @"DECLARE @StartDate DATE = '{0}'  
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
					                LEFT JOIN LANTAVIAInvoiceNew p ON p.mtime BETWEEN dr.MonthStart AND dr.MonthEnd  
                                        FOR XML PATH(''), TYPE  
                                    ).value('.', 'NVARCHAR(MAX)')   
                                    ,1,1,'')  
  
                            -- 构建PIVOT查询  
                            SET @query = '  
                            SELECT *  
                            FROM (  
                                  SELECT 
                                    dr.WeekNumber, 
                                    CONVERT(NVARCHAR, p.SupplierCode) AS VenCode, 
					                  SUM(isnull(detail.Qty,0)* isnull(detail.TaxPriceSell,0))  as quantity
                                FROM #Months dr    
                                LEFT JOIN LANTAVIAInvoiceNew p ON p.mtime BETWEEN dr.MonthStart AND dr.MonthEnd 
								LEFT JOIN LANTAVIAInvoiceNewDetail detail ON p.DocNo=detail.DocNo  WHERE 1=1";
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    strSql += " and p.SupplierCode in (" + SqlQueryInList(queryParam["VenName"].ToString()) + ") ";
                }

                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    // Here the item filter matches detail.InvCode as a substring, so it selects
                    // individual invoice lines rather than whole invoices.
                    strSql += " and detail.InvCode like ''%" + SqlQueryText(queryParam["InvName"].ToString()) + "%''";
                }
                strSql += @" group by dr.WeekNumber,p.SupplierCode) x  
                            PIVOT (    
                                SUM(quantity)    
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #Months";
            }

            // This must stay after all filter concatenation so that the escaped braces in the
            // filters are collapsed exactly once.
            strSql = string.Format(strSql, queryParam["BegionDate"].ToString(), queryParam["EndDate"].ToString());
            DataTable dt = SqlHelper.GetDataTableBySql(strSql);
            return dt;
        }

        /// <summary>
        /// 采购MRP计划执行表
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetJHImplementByLB(string queryJson, ref Pagination jqgridparam)
        {
            DataTable temp = new DataTable();
            var queryParam = queryJson.ToJObject();
            // The dates are normalized here because string.Format inserts them into the batch
            // after the filters are appended.
            queryParam["BegionDate"] = SqlDate(queryParam["BegionDate"]);
            queryParam["EndDate"] = SqlDate(queryParam["EndDate"]);
            var parameter = new List<DbParameter>();
            string strSql = "";
            if (queryParam["radios"].ToString() == "日")
            {
                // Day mode: one column per date in the inclusive range. MAXRECURSION 0 removes the
                // 100-level recursion limit for long ranges.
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
					                isnull(UnitPrice,0)  as UnitPrice
                                FROM #AllDates dr    
                                LEFT JOIN LANTAVIAPurchaseOrder p ON CONVERT(NVARCHAR(20),p.mtime,23)= dr.WeekNumber   WHERE 1=1";


                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    strSql += " and InvCode in (" + SqlQueryInList(queryParam["InvName"].ToString()) + ") ";
                }
                strSql += @"  ) x  
                            PIVOT (    
                                SUM(UnitPrice)    
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #AllDates";
            }
            else if (queryParam["radios"].ToString() == "周")
            {
                // Week mode: 7-day steps from @StartDate, with inclusive BETWEEN bounds. Column
                // names are DATEPART(WEEK) numbers with no year.
                strSql = @"DECLARE @StartDate DATE = '{0}'    
                            DECLARE @EndDate DATE = '{1}'    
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
					                isnull(UnitPrice,0)  as UnitPrice
                                FROM #Days dr    
                                LEFT JOIN LANTAVIAPurchaseOrder p ON p.mtime BETWEEN dr.WeekStart AND dr.WeekEnd   WHERE 1=1";

                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    strSql += " and InvCode in (" + SqlQueryInList(queryParam["InvName"].ToString()) + ") ";
                }
                strSql += @"  ) x  
                            PIVOT (    
                                SUM(UnitPrice)    
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #Days";
            }
            else if (queryParam["radios"].ToString() == "月")
            {
                // Month mode: month-aligned ranges starting at the month that contains @StartDate,
                // with columns named month_year.
                strSql = @"DECLARE @StartDate DATE = '{0}'  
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
					                isnull(UnitPrice,0)  as UnitPrice
                                FROM #Months dr    
                                LEFT JOIN LANTAVIAPurchaseOrder p ON p.mtime BETWEEN dr.MonthStart AND dr.MonthEnd WHERE 1=1";

                if (!string.IsNullOrWhiteSpace(queryParam["InvName"].ToString()))
                {
                    strSql += " and InvCode in (" + SqlQueryInList(queryParam["InvName"].ToString()) + ") ";
                }
                strSql += @") x  
                            PIVOT (    
                                SUM(UnitPrice)    
                                FOR WeekNumber IN (' + @cols + ')  
                            ) p  
                            ';  
                            EXEC sp_executesql @query;  
			                DROP TABLE #Months";
            }

            // Must follow the filter appends, for the same brace-escaping reason as in the other
            // reports.
            strSql = string.Format(strSql, queryParam["BegionDate"].ToString(), queryParam["EndDate"].ToString());
            DataTable dt = SqlHelper.GetDataTableBySql(strSql);
            return dt;
        }


    }
}
