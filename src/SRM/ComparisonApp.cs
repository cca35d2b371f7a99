/*
 * Supports a price-comparison screen for supplier quotations. It lists quotation lines grouped
 * under a compare code, lists approved prices and shows detail for one item. It also changes
 * compare codes and statuses on quotation lines. Read methods turn an optional JSON filter object
 * into WHERE conditions with named SqlParameters, then pass the SQL, the parameters and a
 * Pagination object to the repository to get a paged DataTable. Write methods parse a wrapped,
 * comma-separated code list into @Code parameters and run UPDATEs through SqlHelper. Work points
 * from the operator's comma-separated Location limit rows: the two list queries apply this only to
 * non-admin role codes, while the detail and write methods always apply it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Domain.IRepository.SRM;
using AlviZo.Repository;
using System.Data.SqlClient;
using AlviZo.Domain;
using AlviZo.Code;
using System.Data;
using System.Data.Common;
using AlviZo.Data;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using AlviZo.Domain._05_ViewModel.Letter;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// Paged reads go through this.Repository().FindTablePageBySql, and the Pagination argument is
    /// passed by reference so the repository works on the caller's own object. Updates do not use
    /// the repository; they call SqlHelper.ExecuteNonQuery directly.
    /// </summary>
    public class ComparisonApp : RepositoryFactory<LANTAVIAVendor>
    {

            /// <summary>
            /// Lists quotation lines that have a non-empty COMPARECODE and a PPstatus of 0 or null.
            /// DeleteCOMPARECODE empties COMPARECODE in this same table, so lines it clears drop
            /// out of this list. Each group shows its largest COMPARECODE.
            /// </summary>
            public System.Data.DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
            {
                DataTable dt = new DataTable();
                var queryParam = queryJson.ToJObject();
                var parameter = new List<System.Data.Common.DbParameter>();

                // The base query already opens the WHERE clause, so every optional filter below
                // starts with " and ". The joins are left joins, so a line with no matching RFQ,
                // item or purchasing-group row still appears, with nulls in those columns.
                string sqlWhere = @"select distinct max(a.COMPARECODE) as COMPARECODE,b.INVCODE,b.INVNAME,b.INVSTD,e.PURCHUGCODE,e.PURCHUGNAME,e.PURCHUGCONECT,a.ppStatus,d.RFQCODE,d.RFQNAME,h.F_ItemName as PURTEAM
                           from dbo.ICSSORQUODETAILNORMAL a 
						   left join dbo.ICSSORQUOTATION c on  a.QUOTATIONCODE=c.QUOTATIONCODE and a.WorkPoint=c.WorkPoint
						   left join lantaviaSORRFQ d on c.RFQCODE=d.RFQCODE and a.WorkPoint=d.workpoint
                           left join dbo.ICSINVENTORY b on a.ITEMCODE=b.INVCODE and b.WorkPoint=a.WorkPoint
						   left join dbo.ICSPURCHUG e on d.PURCHUGCODE=e.PURCHUGCODE and a.WorkPoint=e.WorkPoint
                           left join Sys_SRM_ItemsDetail h on h.F_ItemCode=d.purteam
                           where (a.PPstatus in(0) or a.PPstatus is null) and  isnull(a.COMPARECODE,'') <>''";
                if (!string.IsNullOrWhiteSpace(queryJson))
                {
                    // A filter applies only when its key holds non-blank text. Text filters use
                    // LIKE '%' + @x + '%', a substring match, so "abc" matches "xabcx". The value
                    // is bound as a parameter and is not written into the SQL text.
                    if (!string.IsNullOrWhiteSpace(queryParam["PURCHUG"].ToString()))
                    {
                        sqlWhere = sqlWhere + (" and e.PURCHUGCONECT like '%' + @PURCHUG + '%' ");
                        parameter.Add(new SqlParameter("@PURCHUG", queryParam["PURCHUG"].ToString()));
                    }
                    if (!string.IsNullOrWhiteSpace(queryParam["PURCHUGCODE"].ToString()))
                    {
                        sqlWhere = sqlWhere + (" and e.PURCHUGCODE like '%' + @PURCHUGCODE + '%' ");
                        parameter.Add(new SqlParameter("@PURCHUGCODE", queryParam["PURCHUGCODE"].ToString()));
                    }
                    if (!string.IsNullOrWhiteSpace(queryParam["PURCHUGNAME"].ToString()))
                    {
                        sqlWhere = sqlWhere + (" and e.PURCHUGNAME like '%' + @PURCHUGNAME + '%' ");
                        parameter.Add(new SqlParameter("@PURCHUGNAME", queryParam["PURCHUGNAME"].ToString()));
                    }
                    if (!string.IsNullOrWhiteSpace(queryParam["ITEMCODE"].ToString()))
                    {
                        sqlWhere = sqlWhere + (" and b.INVCODE like '%' + @ITEMCODE + '%' ");
                        parameter.Add(new SqlParameter("@ITEMCODE", queryParam["ITEMCODE"].ToString()));
                    }
                    if (!string.IsNullOrWhiteSpace(queryParam["ITEMName"].ToString()))
                    {
                        sqlWhere = sqlWhere + (" and b.INVNAME like '%' + @ITEMName + '%' ");
                        parameter.Add(new SqlParameter("@ITEMName", queryParam["ITEMName"].ToString()));
                    }
                    // TimeFrom and TimeTo bound the item's CREATEDATE inclusively at both ends.
                    // The values are passed as strings, and SQL Server converts them for the
                    // comparison.
                    if (!string.IsNullOrWhiteSpace(queryParam["TimeFrom"].ToString()))
                    {
                        sqlWhere = sqlWhere + (" and b.CREATEDATE >= @TimeFrom ");
                        parameter.Add(new SqlParameter("@TimeFrom", queryParam["TimeFrom"].ToString()));
                    }
                    if (!string.IsNullOrWhiteSpace(queryParam["TimeTo"].ToString()))
                    {
                        sqlWhere = sqlWhere + (" and b.CREATEDATE <= @TimeTo ");
                        parameter.Add(new SqlParameter("@TimeTo", queryParam["TimeTo"].ToString()));
                    }
                    if (!string.IsNullOrWhiteSpace(queryParam["INVSTD"].ToString()))
                    {
                        sqlWhere = sqlWhere + (" and b.INVSTD like '%' + @INVSTD + '%' ");
                        parameter.Add(new SqlParameter("@INVSTD", queryParam["INVSTD"].ToString()));
                    }
                    // Stuts and COMPARECODE are comma lists matched exactly with IN. The trailing
                    // comma is trimmed first, and BuildListParameters gives each item its own
                    // parameter, so "0,1," becomes in(@Stuts0,@Stuts1).
                    if (!string.IsNullOrWhiteSpace(queryParam["Stuts"].ToString()))
                    {
                        sqlWhere = sqlWhere + (" and a.ppStatus in( " + BuildListParameters(queryParam["Stuts"].ToString().TrimEnd(','), "Stuts", parameter) + ") ");
                    }
                    if (!string.IsNullOrWhiteSpace(queryParam["COMPARECODE"].ToString()))
                    {
                        sqlWhere = sqlWhere + (" and a.COMPARECODE in( " + BuildListParameters(queryParam["COMPARECODE"].ToString().TrimEnd(','), "COMPARECODE", parameter) + ") ");
                    }
                }
                // Non-admin operators see only their own work points. The Location list, minus its
                // trailing comma, is placed into the IN list as text, not as parameters.
                if (OperatorProvider.Provider.GetCurrent().RoleEnCode!= "admin")
                {
                    sqlWhere += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
                }
                // The GROUP BY must remain the last addition, after every WHERE condition.
                // Grouping by a.CREATEDATE, which is not selected, keeps lines with different
                // creation dates in separate groups. DISTINCT then merges any groups whose shown
                // columns are identical.
                sqlWhere += @"group by a.CREATEDATE,b.INVCODE,b.INVNAME,b.INVSTD, e.PURCHUGCODE,e.PURCHUGNAME,e.PURCHUGCONECT,a.ppStatus,d.RFQCODE,d.RFQNAME,h.F_ItemName ";

                return this.Repository().FindTablePageBySql(sqlWhere.ToString(), parameter.ToArray(), ref jqgridparam);
            }

            private static string BuildListParameters(string values, string prefix, List<System.Data.Common.DbParameter> parameter)
            {
                var names = new List<string>();
                foreach (string item in values.Split(','))
                {
                    string value = item.Trim();
                    if (value.Length == 0)
                    {
                        continue;
                    }
                    string name = "@" + prefix + names.Count;
                    names.Add(name);
                    parameter.Add(new SqlParameter(name, value));
                }
                // If every piece was blank, one parameter named by the bare prefix holds the raw
                // string. This keeps the IN list from being empty, so the SQL stays valid.
                if (names.Count == 0)
                {
                    names.Add("@" + prefix);
                    parameter.Add(new SqlParameter("@" + prefix, values));
                }
                return string.Join(",", names);
            }





            /// <summary>
            /// Lists approved prices: only detail lines whose QUOSTATUS is 'PricingApprove'.
            /// AuditCompareCode and UpdateCompareCode both set that status on
            /// lantaviaSORQUODETAILNORMAL, the table this query reads as e.
            /// </summary>
            public System.Data.DataTable GetGridPrice(string queryJson, ref Pagination jqgridparam)
            {
                DataTable dt = new DataTable();
                var queryParam = queryJson.ToJObject();
                var parameter = new List<System.Data.Common.DbParameter>();


                // The shown price is the buyer price when it is non-null and non-zero, otherwise
                // the vendor's quoted price. So QUOBUYERPRICE 0 with QUOPRICE 12.5 gives 12.5, and
                // QUOBUYERPRICE 11 gives 11. The inner joins drop quotations whose item or vendor
                // is missing for the same work point. The WHERE test on e.QUOSTATUS also drops
                // rows where the left join to e found nothing.
                string sqlWhere = @"select distinct  b.RFQCODE ,c.PURCHUGNAME,d.ITEMCODE,d.ITEMNAME,a.VENDORCODE,CASE WHEN ISNULL(e.QUOBUYERPRICE,0)<>0 THEN e.QUOBUYERPRICE ELSE e.QUOPRICE END AS QUOPRICE,e.UNIT,
							e.CURRENCY,f.invSTD,j.VenName cVenName,j.VenCode cVenCode,e.QUOSTATUS,h.F_ItemName as PURTEAM,a.WorkPoint
                            from dbo.ICSSORQUOTATION a 
                            left join dbo.ICSSORRFQ2NORMALITEM d on a.RFQCODE=d.RFQCODE 
							inner join ICSINVENTORY f on d.ITEMCODE=f.INVCODE AND a.WorkPoint=f.WorkPoint
							inner join LANTAVIAVendor j on a.VENDORCODE=j.venCode AND a.WorkPoint=j.WorkPoint
							left join lantaviaSORQUODETAILNORMAL e on a.QUOTATIONCODE=e.QUOTATIONCODE AND d.ITEMCODE=e.ITEMCODE
                            left join dbo.ICSSORRFQ b on a.RFQCODE=b.RFQCODE and a.COMPANYCODE=b.COMPANYCODE
                            left join dbo.ICSPURCHUG c on b.PURCHUGCODE=c.PURCHUGCODE
							left join Sys_SRM_ItemsDetail h on h.F_ItemCode=b.purteam
                            where   e.QUOSTATUS='PricingApprove' and isnull(d.ITEMCODE,'' )<>''
                            ";


                if (!string.IsNullOrWhiteSpace(queryJson))
                {
                    if (!string.IsNullOrWhiteSpace(queryParam["RFQCODE"].ToString()))
                    {
                        sqlWhere = sqlWhere + (" and b.RFQCODE like '%' + @RFQCODE + '%' ");
                        parameter.Add(new SqlParameter("@RFQCODE", queryParam["RFQCODE"].ToString()));
                    }
                    // Here PURCHUG matches the purchasing group code, whereas in GetGridJson the
                    // same key matches PURCHUGCONECT.
                    if (!string.IsNullOrWhiteSpace(queryParam["PURCHUG"].ToString()))
                    {
                        sqlWhere = sqlWhere + (" and c.PURCHUGCODE like '%' + @PURCHUG + '%' ");
                        parameter.Add(new SqlParameter("@PURCHUG", queryParam["PURCHUG"].ToString()));
                    }

                    if (!string.IsNullOrWhiteSpace(queryParam["PURTEAM"].ToString()))
                    {
                        sqlWhere = sqlWhere + (" and h.F_ItemName like '%' + @PURTEAM + '%' ");
                        parameter.Add(new SqlParameter("@PURTEAM", queryParam["PURTEAM"].ToString()));
                    }


                    if (!string.IsNullOrWhiteSpace(queryParam["ITEMCODE"].ToString()))
                    {
                        sqlWhere = sqlWhere + (" and d.ITEMCODE like '%' + @ITEMCODE + '%' ");
                        parameter.Add(new SqlParameter("@ITEMCODE", queryParam["ITEMCODE"].ToString()));
                    }
                    if (!string.IsNullOrWhiteSpace(queryParam["ITEMName"].ToString()))
                    {
                        sqlWhere = sqlWhere + (" and d.ITEMNAME like '%' + @ITEMName + '%' ");
                        parameter.Add(new SqlParameter("@ITEMName", queryParam["ITEMName"].ToString()));
                    }

                    if (!string.IsNullOrWhiteSpace(queryParam["INVSTD"].ToString()))
                    {
                        sqlWhere = sqlWhere + (" and f.INVSTD like '%' + @INVSTD + '%' ");
                        parameter.Add(new SqlParameter("@INVSTD", queryParam["INVSTD"].ToString()));
                    }


                    // Vencode and VenName are exact-match lists. They are not trimmed of a
                    // trailing comma first, but BuildListParameters skips the blank last piece
                    // anyway.
                    if (!string.IsNullOrWhiteSpace(queryParam["Vencode"].ToString()))
                    {
                        sqlWhere = sqlWhere + (" and j.cVenCode in( " + BuildListParameters(queryParam["Vencode"].ToString(), "Vencode", parameter) + ") ");
                    }
                    if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                    {
                        sqlWhere = sqlWhere + (" and j.cVenName in( " + BuildListParameters(queryParam["VenName"].ToString(), "VenName", parameter) + ") ");
                    }

                }
                // Applies the same work-point rule for non-admin operators as GetGridJson.
                if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
                {
                    sqlWhere += " and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")";
                }
                return this.Repository().FindTablePageBySql(sqlWhere.ToString(), parameter.ToArray(), ref jqgridparam);
            }





            /// <summary>
            /// Returns the quotation detail for one item, vendor and RFQ, always limited to the
            /// operator's work points whatever the role. The Sources label and SourcesNum follow
            /// COMPARECODE: when it is empty, SourcesNum is the RFQCODE; otherwise it is the
            /// COMPARECODE.
            /// </summary>
            public System.Data.DataTable GetGridMaterial(ref Pagination jqgridparam, string ITEMCODE, string VenCode, string RFQCODE)
            {

                DataTable dt = new DataTable();
                string WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
                var parameter = new List<System.Data.Common.DbParameter>();
                // lantaviaSORQUOTATION is joined twice: as b to find the vendor name, and as cc
                // for the payment clause, the tax-rate join and the vendor filter.
                string sqlWhere = @" select a.QUOSTATUS,a.ITEMCODE ,a.ITEMNAME,b.VENDORCODE,CASE WHEN ISNULL(a.QUOBUYERPRICE,0)<>0 THEN a.QUOBUYERPRICE ELSE a.QUOPRICE END AS QUOPRICE,a.UNIT,a.CURRENCY,hh.PURCHUGNAME,j.cVenName,
							 dd.TAXRATECODE,cc.paymentClause,a.COSTDETAILSREFERCODE,h.F_ItemName as PURTEAM,
							 case when isnull(a.COMPARECODE,'')='' then '询价' else '比价' end as Sources,
							 case when isnull(a.COMPARECODE,'')='' then a.RFQCODE else a.COMPARECODE end as SourcesNum,ii.INVSTD as INVTYPE
							from lantaviaSORQUODETAILNORMAL a
							inner join lantaviaSORQUOTATION b on a.QUOTATIONCODE=b.QUOTATIONCODE and a.WorkPoint=b.WorkPoint
							inner join dbo.ICSSORRFQ c on a.RFQCODE=c.RFQCODE and a.COMPANYCODE=c.COMPANYCODE  and a.WorkPoint=c.workpoint
							inner join LANTAVIAVendor j on  b.VENDORCODE=j.cVenCode and a.WorkPoint=j.WorkPoint 
							inner join lantaviaSORQUOTATION cc  on a.COMPANYCODE=cc.COMPANYCODE and a.QUOTATIONCODE=cc.QUOTATIONCODE and a.WorkPoint=cc.WorkPoint
							left join lantaviaVENDORTAXRATE dd on cc.VENDORCODE=dd.VENDORCODE and a.WorkPoint=dd.WorkPoint
							left join Sys_SRM_ItemsDetail h on h.F_ItemCode=c.purteam 
							left join dbo.ICSPURCHUG hh on c.PURCHUGCODE=hh.PURCHUGCODE 
                            left join dbo.ICSINVENTORY ii on a.ITEMCODE=ii.INVCODE and a.WorkPoint=ii.WorkPoint
where a.ITEMCODE=@ITEMCODE and cc.VENDORCODE=@VENDORCODE and c.RFQCODE=@RFQCODE and a.WorkPoint in({0}) ";
                // Only the work-point list is formatted into {0}; the three codes stay as
                // parameters.
                sqlWhere = string.Format(sqlWhere, WorkPoint);
                // Null arguments become empty strings, so each parameter carries a value instead
                // of null.
                parameter.Add(new SqlParameter("@ITEMCODE", ITEMCODE ?? ""));
                parameter.Add(new SqlParameter("@VENDORCODE", VenCode ?? ""));
                parameter.Add(new SqlParameter("@RFQCODE", RFQCODE ?? ""));

                return this.Repository().FindTablePageBySql(sqlWhere.ToString(), parameter.ToArray(), ref jqgridparam);
            }

            /// <summary>
            /// For each compare code in keyValue, sets PPstatus to 1 and QUOSTATUS to
            /// 'PricingApprove' on the matching lines in the operator's work points. It always
            /// returns an empty string, including when no code is given and nothing runs.
            /// </summary>
            public string UpdateCompareCode(string keyValue)
            {
                string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
                string int_Result = "";
                // keyValue must be at least two characters long, because its first and last
                // characters are dropped as wrappers. For example, "['C1','C2']" becomes
                // "'C1','C2'", which then yields @Code0='C1' and @Code1='C2'.
                keyValue = keyValue.Substring(1, keyValue.Length - 2);
                string strSql = string.Empty;
                var parameter = new List<SqlParameter>();
                string codeNames = BuildCodeParameters(keyValue.TrimEnd(','), parameter);
                // When no usable code is left, the method returns before the UPDATE, so it never
                // runs an empty IN ().
                if (parameter.Count == 0)
                {
                    return int_Result;
                }
                strSql = "UPDATE lantaviaSORQUODETAILNORMAL SET PPstatus = {1},QUOSTATUS='PricingApprove' WHERE CompareCode in ({0}) and WorkPoint in ({2}) ";
                // {0} receives the parameter names, {1} the literal status 1, and {2} the work
                // points with the trailing comma removed.
                strSql = string.Format(strSql, codeNames, 1, WorkPoint.TrimEnd(','));

                SqlHelper.ExecuteNonQuery(strSql, parameter.ToArray());
                return int_Result;
            }

            private static string BuildCodeParameters(string codes, List<SqlParameter> parameter)
            {
                var names = new List<string>();
                foreach (string item in codes.Split(','))
                {
                    string code = item.Trim();
                    if (code.Length >= 2 && code[0] == '\'' && code[code.Length - 1] == '\'')
                    {
                        code = code.Substring(1, code.Length - 2).Replace("''", "'");
                    }
                    if (code.Length == 0)
                    {
                        continue;
                    }
                    string name = "@Code" + names.Count;
                    names.Add(name);
                    parameter.Add(new SqlParameter(name, code));
                }
                return string.Join(",", names);
            }

            /// <summary>
            /// Lists every quotation line under one compare code, showing the item, the effective
            /// price (the buyer price when non-zero), the start date and the vendor. Rows are
            /// always limited to the operator's work points, and a null code is sent as an empty
            /// string.
            /// </summary>
            public System.Data.DataTable GetSelectPrice(string COMPARECODE, ref Pagination jqgridparam)
            {
                string WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
                System.Data.DataTable dt = new System.Data.DataTable();
                var parameter = new List<System.Data.Common.DbParameter>();
                string strSqlWhere = @"	select DISTINCT a.COMPARECODE,b.INVCODE,b.INVNAME,b.INVSTD, CASE WHEN ISNULL(a.QUOBUYERPRICE,0)<>0 THEN a.QUOBUYERPRICE ELSE a.QUOPRICE END AS QUOPRICE ,a.STARTDATE,c.VENDORCODE,f.cVenName  
						 from dbo.ICSSORQUODETAILNORMAL a 
						left join dbo.ICSSORQUOTATION c on  a.QUOTATIONCODE=c.QUOTATIONCODE and a.WorkPoint=c.WorkPoint
						   left join lantaviaSORRFQ d on c.RFQCODE=d.RFQCODE and a.WorkPoint = d.workpoint
                           left join dbo.ICSINVENTORY b on a.ITEMCODE=b.INVCODE and a.WorkPoint=b.WorkPoint
						   left join dbo.ICSPURCHUG e on d.PURCHUGCODE=e.PURCHUGCODE 
						   left join LANTAVIAVendor f on c.VENDORCODE=f.cVenCode and a.WorkPoint=f.WorkPoint
						 where a.COMPARECODE=@COMPARECODE and a.WorkPoint in ({0})";
                strSqlWhere = string.Format(strSqlWhere, WorkPoint);
                parameter.Add(new SqlParameter("@COMPARECODE", COMPARECODE ?? ""));
                return this.Repository().FindTablePageBySql(strSqlWhere.ToString(), parameter.ToArray(), ref jqgridparam);
            }

            /// <summary>
            /// Sets COMPARECODE to an empty string on lines belonging to the listed compare codes.
            /// Those lines then leave GetGridJson, which requires a non-empty COMPARECODE, and
            /// GetSelectPrice for that code. keyValue uses the same wrapped format as
            /// UpdateCompareCode, and the method always returns an empty string.
            /// </summary>
            public string DeleteCOMPARECODE(string keyValue)
            {
                string WorkPoint = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
                string int_Result = "";
                keyValue = keyValue.Substring(1, keyValue.Length - 2);
                string strSql = string.Empty;
                var parameter = new List<SqlParameter>();
                string codeNames = BuildCodeParameters(keyValue.TrimEnd(','), parameter);
                if (parameter.Count == 0)
                {
                    return int_Result;
                }
                strSql = string.Format("update ICSSORQUODETAILNORMAL set COMPARECODE=''  where COMPARECODE in ({0}) and WorkPoint in ({1})", codeNames ,WorkPoint);
                SqlHelper.ExecuteNonQuery(strSql, parameter.ToArray());
                return int_Result;
            }

            /// <summary>
            /// Sets QUOSTATUS to 'PricingApprove' for one vendor's lines under one compare code,
            /// within the operator's work points, so they then qualify for GetGridPrice. Because
            /// the WHERE clause tests b.VENDORCODE, the left join acts like an inner join: lines
            /// with no quotation header are never updated. The method always returns an empty
            /// string.
            /// </summary>
            public string AuditCompareCode(string COMPARECODE,string VENDORCODE)
            {
                string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
                string int_Result = "";
                string strSql = string.Empty;
                strSql = "update a set a.QUOSTATUS='PricingApprove' from  lantaviaSORQUODETAILNORMAL a left join lantaviaSORQUOTATION b on a.QUOTATIONCODE=b.QUOTATIONCODE where  a.CompareCode = @COMPARECODE and b.VENDORCODE=@VENDORCODE and a.WorkPoint in (" + WorkPoint.TrimEnd(',') + ")  ";
                // Null codes are sent as empty strings, so each parameter carries a value.
                SqlHelper.ExecuteNonQuery(strSql, new SqlParameter("@COMPARECODE", COMPARECODE ?? ""), new SqlParameter("@VENDORCODE", VENDORCODE ?? ""));
                return int_Result;
            }


        


    }
}
