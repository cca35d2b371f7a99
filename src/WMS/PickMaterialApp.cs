/*
 * Reads and merges material-picking demand from eleven kinds of source documents, chosen by a Type
 * string "1" to "11" that matches the suffix of each GetGridJsonN and GetSubGridJsonN pair. Each
 * pair returns a paged header list and the lines of one document code, limited to the operator's
 * Location. A row is marked merged when an ICSMOPickMerge row's SourceID equals the line's ID.
 * MergeMaterial writes such rows under one new MergeID, which flips those marks. The two
 * GetICSMOPickMergeTemp methods turn chosen codes into a lot-by-lot stock allocation and append
 * the shared static Invmes table, and ToInList builds every quoted IN list.
 */
using Newtonsoft.Json.Linq;
using AlviZo.Code;
using AlviZo.Data;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace AlviZo.Application.WMS
{
    /// <summary>
    /// Of the base class, only the inherited Repository() accessor is used here; other database
    /// access goes through the static SqlHelper. Each public method reads what it needs from
    /// OperatorProvider itself, so the methods need no set-up and can be called in any order.
    /// </summary>
    public class PickMaterialApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// Static, so one table is shared by every instance and every caller in the process.
        /// Whenever it holds rows, both lot-allocation methods merge those rows into their results.
        /// Nothing in this class writes to it.
        /// </summary>
        public static DataTable Invmes = new DataTable();

        /// <summary>
        /// Type 1 header grid over production orders. The inner join keeps only MOs that have at
        /// least one ICSMOPick line. Code, time, creator and extension columns come from the ICSMO
        /// row (a), while the merge mark is taken from the pick lines (b).
        /// </summary>
        public System.Data.DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {

            // The operator's Location is the work point. It is embedded directly in the SQL text
            // and limits every table of the query.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            var queryParam = queryJson.ToJObject();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            string strSql = "";
            // IsNew is computed with MAX over the merge rows of a group. MAX ignores NULLs, so a
            // group gets the merged label as soon as one of its pick lines has an ICSMOPickMerge
            // row. For example, for an MO with three pick lines of which one was merged,
            // MAX(d.SourceID) is that line's ID and the row reads as merged.
            strSql = @"select 
									a.MOCode as Code,a.CreateDateTime as MTIME,a.createperson as MUSER,case when max(d.SourceID) is null then '未合并' else '已合并' end as IsNew
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
   
								from ICSMO a 
									inner join ICSMOPick b on  b.MODetailID=a.MODetailID and b.WorkPoint=a.WorkPoint
							    left join ICSMOPickMerge d on d.SourceID=b.ID and d.WorkPoint=b.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
									where   a.WorkPoint='{0}'";
            // Appended only after the optional filters, because GROUP BY must follow the whole
            // WHERE clause. The extension columns are part of the key, so one MO whose rows carry
            // two different extensions yields two grid rows with the same Code.
            string strGroupBy = @"
								group by a.MOCode, a.WorkPoint,a.CreateDateTime,a.createperson,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10";
            // The work point fills {0}, the only placeholder in the text.
            strSql = string.Format(strSql, WorkPoint);
            strSql = string.Format(strSql, DbHelper.GetErpIp(), DbHelper.GetErpName());  //ERP使用
            // A non-blank queryJson must hold both POCode and InvCode. Indexing a missing key
            // returns null, and the ToString call on it then throws a NullReferenceException. An
            // empty value for either key simply skips that filter.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                //单据号
                if (!string.IsNullOrWhiteSpace(queryParam["POCode"].ToString()))
                {
                    // Contains match: the input is wrapped in % and sent as a parameter. So
                    // searching MO1 also finds XMO10, and any % or _ the user types acts as a LIKE
                    // wildcard.
                    strSql = strSql + " and a.MOCode like @POCode ";
                    dp.Add(new SqlParameter("@POCode", "%" + queryParam["POCode"].ToString() + "%"));
                }
                //物料编码
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    // Matches the MO's own InvCode on ICSMO (a), not the material code of its pick
                    // lines.
                    strSql = strSql + " and a.InvCode like @InvCode ";
                    dp.Add(new SqlParameter("@InvCode", "%" + queryParam["InvCode"].ToString() + "%"));
                }
            }
            // The GROUP BY goes last so that every condition added above stays in the WHERE
            // clause.
            strSql = strSql + strGroupBy;
            // jqgridparam is passed by ref, so the repository may write paging results back into
            // the caller's object. What gets paged is the grouped result, not the raw joined rows.
            return this.Repository().FindTablePageBySql(strSql.ToString(), dp.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Lines of one MO code: every ICSMOPick line whose MO detail carries that MOCode at the
        /// work point. IsNew is judged per line here, without MAX, so it can differ between lines
        /// that share one header row.
        /// </summary>
        public System.Data.DataTable GetSubGridJson1(string Code)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            // Sequence is the pick line's Sequence, a hyphen, then the MO line's Sequence. ICSMO
            // is left-joined, but the WHERE on b.MOCode keeps only pick lines that do find their
            // MO row.
            string strSql = @"	select a.ID,b.MOCode as Code,a.Sequence+'-'+b.Sequence AS Sequence,a.MTIME,a.MUSERName,a.MUSER,a.WHCode,c.WarehouseName,a.InvCode,d.InvName,d.InvDesc,d.InvStd,d.InvUnit,
							case when e.SourceID is null then '未合并' else '已合并' end as IsNew,a.Quantity
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
							
							from ICSMOPick a 
							left join ICSMO b on a.MODetailID=b.MODetailID and a.WorkPoint=b.WorkPoint
							left join LANTAVIAWarehouse c on a.WHCode=c.WarehouseCode and a.WorkPoint=c.WorkPoint
							left join LANTAVIAInventory d on a.InvCode=d.InvCode and a.WorkPoint=d.WorkPoint
							left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
where b.MOCode='{0}' and a.WorkPoint='{1}'";
            // Code goes inside a quoted literal, so each single quote is doubled (a code A'1
            // becomes A''1). A null Code becomes an empty literal, and the work point fills {1}.
            strSql = string.Format(strSql, (Code ?? "").Replace("'", "''"), WorkPoint);
            // Not paged: all lines of the code are returned at once.
            return this.Repository().FindTableBySql(strSql.ToString());
        }
        /// <summary>
        /// Type 2 header grid read straight from ICSMOApply, with no header table. Code, creation
        /// time and creator therefore come from the lines themselves. Lines of one ApplyCode that
        /// differ in CreateDateTime, creator or extension show up as separate rows.
        /// </summary>
        public System.Data.DataTable GetGridJson2(string queryJson, ref Pagination jqgridparam)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            var queryParam = queryJson.ToJObject();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            string strSql = "";
            // The merge join is on the ICSMOApply row's own ID, the value MergeMaterial stores as
            // SourceID for Type 2.
            strSql = @"
					select a.ApplyCode as Code,a.CreateDateTime as MTIME,a.createperson as MUSER,
					case when max(e.SourceID) is null then '未合并' else '已合并' end as IsNew,f.Colspan	,f.ProjectCode
					,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
  
                    from ICSMOApply a
					left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
                    where a.WorkPoint='{0}'";
            string strGroupBy = @"
					group by a.ApplyCode, a.WorkPoint,a.CreateDateTime,a.createperson,f.Colspan	,f.ProjectCode
					,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10";
            strSql = string.Format(strSql, WorkPoint);
            strSql = string.Format(strSql, DbHelper.GetErpIp(), DbHelper.GetErpName());  //ERP使用

            // Same key rule as GetGridJson1: when queryJson is not blank, it must contain both
            // POCode and InvCode.
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                //单据号
                if (!string.IsNullOrWhiteSpace(queryParam["POCode"].ToString()))
                {
                    strSql = strSql + " and a.ApplyCode like @POCode ";
                    dp.Add(new SqlParameter("@POCode", "%" + queryParam["POCode"].ToString() + "%"));
                }
                //物料编码
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    // InvCode here belongs to the application line itself, so only groups built
                    // from lines with a matching material remain.
                    strSql = strSql + " and a.InvCode like @InvCode ";
                    dp.Add(new SqlParameter("@InvCode", "%" + queryParam["InvCode"].ToString() + "%"));
                }
            }
            strSql = strSql + strGroupBy;
            return this.Repository().FindTablePageBySql(strSql.ToString(), dp.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Lines of one ApplyCode. The work point is tested on ICSMOApply itself, so a line whose
        /// warehouse, inventory or extension row is absent is still returned, with NULLs in those
        /// columns.
        /// </summary>
        public System.Data.DataTable GetSubGridJson2(string Code)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            string strSql = @"select a.ID,a.ApplyCode as Code,a.Sequence,a.MTIME,a.MUSERName,a.MUSER,a.WHCode,b.WarehouseName ,a.InvCode,d.InvName,d.InvDesc,d.InvStd,d.InvUnit,
					 case when e.SourceID is null then '未合并' else '已合并' end as IsNew,a.Quantity
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
                    from ICSMOApply a
					left join LANTAVIAWarehouse b on a.WHCode=b.WarehouseCode and a.WorkPoint=b.WorkPoint
					left join LANTAVIAInventory d on a.InvCode=d.InvCode and a.WorkPoint=d.WorkPoint
					left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
                    where a.ApplyCode='{0}' and a.WorkPoint='{1}'";
            // Same quoting as GetSubGridJson1: quotes are doubled and a null Code is treated as
            // empty.
            strSql = string.Format(strSql, (Code ?? "").Replace("'", "''"), WorkPoint);


            return this.Repository().FindTableBySql(strSql.ToString());
        }


        /// <summary>
        /// Type 3 header grid over ICSMOIssue. It is built like GetGridJson2 but keyed by
        /// IssueCode.
        /// </summary>
        public System.Data.DataTable GetGridJson3(string queryJson, ref Pagination jqgridparam)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            var queryParam = queryJson.ToJObject();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            string strSql = "";
            // The merge join uses the ICSMOIssue line ID, which is the value MergeMaterial inserts
            // as SourceID for Type 3.
            strSql = @"select a.IssueCode as Code,a.CreateDateTime as MTIME,a.createperson as MUSER,
			case when max(e.SourceID) is null then '未合并' else '已合并' end as IsNew
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
			from ICSMOIssue a
			left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint 
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
			  where a.WorkPoint='{0}'";
            // Unlike types 1 and 2, a.WorkPoint is not in the key. The WHERE already fixes it to
            // one value, so the groups come out the same.
            string strGroupBy = @"
					group by a.IssueCode, a.CreateDateTime,a.createperson,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10";
            strSql = string.Format(strSql, WorkPoint);
            strSql = string.Format(strSql, DbHelper.GetErpIp(), DbHelper.GetErpName());  //ERP使用

            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                //单据号
                if (!string.IsNullOrWhiteSpace(queryParam["POCode"].ToString()))
                {
                    strSql = strSql + " and a.IssueCode like @POCode ";
                    dp.Add(new SqlParameter("@POCode", "%" + queryParam["POCode"].ToString() + "%"));
                }
                //物料编码
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    strSql = strSql + " and a.InvCode like @InvCode ";
                    dp.Add(new SqlParameter("@InvCode", "%" + queryParam["InvCode"].ToString() + "%"));
                }
            }
            // RoleEnCode is compared with "admin" by exact, case-sensitive string equality. Any
            // other role code, including null, takes this branch.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                strSql = strSql + " and a.WorkPoint='" + OperatorProvider.Provider.GetCurrent().Location + "'";
            }
            strSql = strSql + strGroupBy;
            return this.Repository().FindTablePageBySql(strSql.ToString(), dp.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Lines of one IssueCode from ICSMOIssue. As in GetSubGridJson2, the work point test sits
        /// on the line table, so lines without warehouse or inventory matches are kept.
        /// </summary>
        public System.Data.DataTable GetSubGridJson3(string Code)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            // ICSMOIssue carries Sequence and WHCode itself, so no header join is needed. The
            // extension comes from each line's ExtensionID.
            string strSql = @"select a.ID,a.IssueCode as Code,a.Sequence,a.MTIME,a.MUSERName,a.MUSER,a.WHCode ,b.WarehouseName ,a.InvCode,d.InvName,d.InvDesc,d.InvStd,d.InvUnit,
             case when e.SourceID is null then '未合并' else '已合并' end as IsNew,a.Quantity
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
                           from ICSMOIssue a
            left join LANTAVIAWarehouse b on a.WHCode=b.WarehouseCode and a.WorkPoint=b.WorkPoint
            left join LANTAVIAInventory d on a.InvCode=d.InvCode and a.WorkPoint=d.WorkPoint
            left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
where a.IssueCode='{0}' and a.WorkPoint='{1}'";
            strSql = string.Format(strSql, (Code ?? "").Replace("'", "''"), WorkPoint);


            return this.Repository().FindTableBySql(strSql.ToString());
        }


        /// <summary>
        /// Lists outsourcing orders through their pick lines. The header fields come from
        /// LANTAVIAOutsourcingOrder (b), but the extension comes from the pick line (a).
        /// </summary>
        public System.Data.DataTable GetGridJson4(string queryJson, ref Pagination jqgridparam)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            var queryParam = queryJson.ToJObject();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            string strSql = "";
            // The inner join drops pick lines with no matching outsourcing order detail, and the
            // base filter is on the order's work point (b). Grouping by OOCode folds the pick
            // lines of all details of one order into one row per extension.
            strSql = @"select b.OOCode as Code, b.CreateDateTime as MTIME,b.CreatePerson as MUSER,
				case when max(e.SourceID) is null then '未合并' else '已合并' end as IsNew
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
							from ICSOOPick a 
							inner join LANTAVIAOutsourcingOrder b on a.OODetailID=b.OODetailID and a.WorkPoint=b.WorkPoint
							left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
								WHERE b.WorkPoint='{0}'";
            string strGroupBy = @"
									group by b.OOCode,b.CreateDateTime,b.CreatePerson,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10";
            strSql = string.Format(strSql, WorkPoint);
            strSql = string.Format(strSql, DbHelper.GetErpIp(), DbHelper.GetErpName());  //ERP使用
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                //单据号
                if (!string.IsNullOrWhiteSpace(queryParam["POCode"].ToString()))
                {
                    strSql = strSql + " and b.OOCode like @POCode ";
                    dp.Add(new SqlParameter("@POCode", "%" + queryParam["POCode"].ToString() + "%"));
                }
                //物料编码
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    // The InvCode filter is on the pick line (a), the picked material, while the
                    // code filter is on the order (b).
                    strSql = strSql + " and a.InvCode like @InvCode ";
                    dp.Add(new SqlParameter("@InvCode", "%" + queryParam["InvCode"].ToString() + "%"));
                }
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                // Here the appended condition is on the pick line's work point (a), not the
                // order's.
                strSql = strSql + " and a.WorkPoint='" + OperatorProvider.Provider.GetCurrent().Location + "'";
            }
            strSql = strSql + strGroupBy;
            return this.Repository().FindTablePageBySql(strSql.ToString(), dp.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Lines of one outsourcing order. The order is left-joined, but the WHERE on b.OOCode and
        /// b.WorkPoint keeps only pick lines that match an order detail at the work point.
        /// </summary>
        public System.Data.DataTable GetSubGridJson4(string Code)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            // Sequence, WHCode and the extension are the pick line's own; only the Code column is
            // the order's OOCode.
            string strSql = @"select a.ID,b.OOCode as Code,a.Sequence,a.MTIME,a.MUSERName,a.MUSER,a.WHCode,c.WarehouseName ,a.InvCode,d.InvName,d.InvDesc,d.InvStd,d.InvUnit,
					case when e.SourceID is null then '未合并' else '已合并' end as IsNew,a.Quantity
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
							from ICSOOPick a 
							left join LANTAVIAOutsourcingOrder b on a.OODetailID=b.OODetailID and a.WorkPoint=b.WorkPoint
							left join LANTAVIAWarehouse c on a.WHCode=c.WarehouseCode and a.WorkPoint=c.WorkPoint
							left join LANTAVIAInventory d on a.InvCode=d.InvCode and a.WorkPoint=d.WorkPoint
							left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
							where b.OOCode='{0}'  and  b.WorkPoint='{1}'";
            strSql = string.Format(strSql, (Code ?? "").Replace("'", "''"), WorkPoint);


            return this.Repository().FindTableBySql(strSql.ToString());
        }


        /// <summary>
        /// Type 5 header grid over ICSOApply, keyed by ApplyCode.
        /// </summary>
        public System.Data.DataTable GetGridJson5(string queryJson, ref Pagination jqgridparam)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            var queryParam = queryJson.ToJObject();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            string strSql = "";
            // Header rows come straight from ICSOApply lines. Lines of one ApplyCode with
            // different CreateDateTime, creator or extension therefore give separate grid rows.
            strSql = @"select  a.ApplyCode as Code, a.CreateDateTime as MTIME,a.CreatePerson as MUSER,
				case when max(e.SourceID) is null then '未合并' else '已合并' end as IsNew
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
						    from ICSOApply a
							left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
							where  a.WorkPoint='{0}'";
            string strGroupBy = @"
								group by  a.ApplyCode,a.CreateDateTime,a.CreatePerson,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10";
            strSql = string.Format(strSql, WorkPoint);
            strSql = string.Format(strSql, DbHelper.GetErpIp(), DbHelper.GetErpName());  //ERP使用

            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                //单据号
                if (!string.IsNullOrWhiteSpace(queryParam["POCode"].ToString()))
                {
                    strSql = strSql + " and a.ApplyCode like @POCode ";
                    dp.Add(new SqlParameter("@POCode", "%" + queryParam["POCode"].ToString() + "%"));
                }
                //物料编码
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    strSql = strSql + " and a.InvCode like @InvCode ";
                    dp.Add(new SqlParameter("@InvCode", "%" + queryParam["InvCode"].ToString() + "%"));
                }
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                strSql = strSql + " and a.WorkPoint='" + OperatorProvider.Provider.GetCurrent().Location + "'";
            }
            strSql = strSql + strGroupBy;
            return this.Repository().FindTablePageBySql(strSql.ToString(), dp.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Lines of one outsourcing request. The work point filter is on the warehouse join (b), so
        /// a line whose warehouse has no matching LANTAVIAWarehouse row is filtered out.
        /// </summary>
        public System.Data.DataTable GetSubGridJson5(string Code)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            // Columns and joins match GetSubGridJson2, with ICSOApply as the line table.
            string strSql = @"select a.ID,a.ApplyCode as Code,a.Sequence,a.MTIME,a.MUSERName,a.MUSER,a.WHCode,b.WarehouseName,a.InvCode,d.InvName,d.InvDesc,d.InvStd,d.InvUnit,
            case when e.SourceID is null then '未合并' else '已合并' end as IsNew,a.Quantity
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
              from ICSOApply a
            left join LANTAVIAWarehouse b on a.WHCode=b.WarehouseCode and a.WorkPoint=b.WorkPoint
            left join LANTAVIAInventory d on a.InvCode=d.InvCode and a.WorkPoint=d.WorkPoint
            left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
            where a.ApplyCode='{0}'  and  b.WorkPoint='{1}'";
            strSql = string.Format(strSql, (Code ?? "").Replace("'", "''"), WorkPoint);

            return this.Repository().FindTableBySql(strSql.ToString());
        }

        /// <summary>
        /// Type 6 header grid over ICSOIssue, keyed by IssueCode.
        /// </summary>
        public System.Data.DataTable GetGridJson6(string queryJson, ref Pagination jqgridparam)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            var queryParam = queryJson.ToJObject();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            string strSql = "";
            // IsNew uses MAX over the lines' merge rows, so one merged line marks the whole group
            // as merged.
            strSql = @"select  a.IssueCode as Code, a.CreateDateTime as MTIME,a.CreatePerson as MUSER,
				case when max(e.SourceID) is null then '未合并' else '已合并' end as IsNew
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
						    from ICSOIssue a
							left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
							where  a.WorkPoint='{0}'";
            string strGroupBy = @"
						    group by  a.IssueCode,a.CreateDateTime,a.CreatePerson,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10";
            strSql = string.Format(strSql, WorkPoint);
            strSql = string.Format(strSql, DbHelper.GetErpIp(), DbHelper.GetErpName());  //ERP使用
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                //单据号
                if (!string.IsNullOrWhiteSpace(queryParam["POCode"].ToString()))
                {
                    strSql = strSql + " and a.IssueCode like @POCode ";
                    dp.Add(new SqlParameter("@POCode", "%" + queryParam["POCode"].ToString() + "%"));
                }
                //物料编码
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    strSql = strSql + " and a.InvCode like @InvCode ";
                    dp.Add(new SqlParameter("@InvCode", "%" + queryParam["InvCode"].ToString() + "%"));
                }
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                strSql = strSql + " and a.WorkPoint='" + OperatorProvider.Provider.GetCurrent().Location + "'";
            }
            strSql = strSql + strGroupBy;
            return this.Repository().FindTablePageBySql(strSql.ToString(), dp.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// Lines of one ICSOIssue IssueCode. The work point is tested on the warehouse join (b), so
        /// a line whose WHCode has no LANTAVIAWarehouse row at the work point is left out.
        /// </summary>
        public System.Data.DataTable GetSubGridJson6(string Code)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            string strSql = @"select a.ID,a.IssueCode as Code,a.Sequence,a.MTIME,a.MUSERName,a.MUSER,a.WHCode,b.WarehouseCode,a.InvCode,d.InvName,d.InvDesc,d.InvStd,d.InvUnit,
						case when e.SourceID is null then '未合并' else '已合并' end as IsNew,a.Quantity
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
						    from ICSOIssue a 
							left join LANTAVIAWarehouse b on a.WHCode=b.WarehouseCode and a.WorkPoint=b.WorkPoint
							left join LANTAVIAInventory d on a.InvCode=d.InvCode and a.WorkPoint=d.WorkPoint
							left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
            where a.IssueCode='{0}'  and  b.WorkPoint='{1}'";
            strSql = string.Format(strSql, (Code ?? "").Replace("'", "''"), WorkPoint);

            return this.Repository().FindTableBySql(strSql.ToString());
        }


        /// <summary>
        /// Type 7 header grid over ICSSDN, keyed by SDNCode. No role-based condition is appended in
        /// this method.
        /// </summary>
        public System.Data.DataTable GetGridJson7(string queryJson, ref Pagination jqgridparam)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            var queryParam = queryJson.ToJObject();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            string strSql = "";
            // The merge mark comes from ICSSDN line IDs, which are the SourceID values
            // MergeMaterial writes for Type 7.
            strSql = @"select  a.SDNCode as Code, a.CreateDateTime as MTIME,a.CreatePerson as MUSER,
				case when max(e.SourceID) is null then '未合并' else '已合并' end as IsNew
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
						    from ICSSDN a
							left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
							where  a.WorkPoint='{0}'";
            string strGroupBy = @"
								group by  a.SDNCode,a.CreateDateTime,a.CreatePerson,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10";
            strSql = string.Format(strSql, WorkPoint);
            strSql = string.Format(strSql, DbHelper.GetErpIp(), DbHelper.GetErpName());  //ERP使用

            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                //单据号
                if (!string.IsNullOrWhiteSpace(queryParam["POCode"].ToString()))
                {
                    strSql = strSql + " and a.SDNCode like @POCode ";
                    dp.Add(new SqlParameter("@POCode", "%" + queryParam["POCode"].ToString() + "%"));
                }
                //物料编码
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    strSql = strSql + " and a.InvCode like @InvCode ";
                    dp.Add(new SqlParameter("@InvCode", "%" + queryParam["InvCode"].ToString() + "%"));
                }
            }
            strSql = strSql + strGroupBy;
            return this.Repository().FindTablePageBySql(strSql.ToString(), dp.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Lines of one SDNCode. As in GetSubGridJson5, lines whose warehouse has no
        /// LANTAVIAWarehouse row at the work point drop out.
        /// </summary>
        public System.Data.DataTable GetSubGridJson7(string Code)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            string strSql = @"select a.ID,a.SDNCode as Code,a.Sequence,a.MTIME,a.MUSERName,a.MUSER,a.WHCode,b.WarehouseName,a.InvCode,d.InvName,d.InvDesc,d.InvStd,d.InvUnit,
							case when e.SourceID is null then '未合并' else '已合并' end as IsNew,a.Quantity
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
						    from ICSSDN a
							left join LANTAVIAWarehouse b on a.WHCode=b.WarehouseCode and a.WorkPoint=b.WorkPoint
							left join LANTAVIAInventory d on a.InvCode=d.InvCode and a.WorkPoint=d.WorkPoint
							left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
            where a.SDNCode='{0}'  and  b.WorkPoint='{1}'";
            strSql = string.Format(strSql, (Code ?? "").Replace("'", "''"), WorkPoint);

            return this.Repository().FindTableBySql(strSql.ToString());
        }

        /// <summary>
        /// Lists other outbound documents (LANTAVIAOtherOut) per code and extension, whether or not they
        /// come from a transfer.
        /// </summary>
        public System.Data.DataTable GetGridJson8(string queryJson, ref Pagination jqgridparam)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            var queryParam = queryJson.ToJObject();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            string strSql = "";
            // There is no Status test and no transfer join here. The other-out documents that
            // GetGridJson11 lists under Type 11 therefore appear in this list as well.
            strSql = @"select  a.OutCode as Code, a.CreateDateTime as MTIME,a.CreatePerson as MUSER,
				case when max(e.SourceID) is null then '未合并' else '已合并' end as IsNew
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
						    from LANTAVIAOtherOut a
							left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
							where  a.WorkPoint='{0}'";
            string strGroupBy = @"
								group by  a.OutCode,a.CreateDateTime,a.CreatePerson,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10";
            strSql = string.Format(strSql, WorkPoint);
            strSql = string.Format(strSql, DbHelper.GetErpIp(), DbHelper.GetErpName());  //ERP使用

            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                //单据号
                if (!string.IsNullOrWhiteSpace(queryParam["POCode"].ToString()))
                {
                    strSql = strSql + " and a.OutCode like @POCode ";
                    dp.Add(new SqlParameter("@POCode", "%" + queryParam["POCode"].ToString() + "%"));
                }
                //物料编码
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    strSql = strSql + " and a.InvCode like @InvCode ";
                    dp.Add(new SqlParameter("@InvCode", "%" + queryParam["InvCode"].ToString() + "%"));
                }
            }
            strSql = strSql + strGroupBy;
            return this.Repository().FindTablePageBySql(strSql.ToString(), dp.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Lines of one OutCode, with no transfer link or Status required. The work point filter on
        /// the warehouse join drops lines with no warehouse match.
        /// </summary>
        public System.Data.DataTable GetSubGridJson8(string Code)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            string strSql = @"select a.ID,a.OutCode as Code,a.Sequence,a.MTIME,a.MUSERName,a.MUSER,a.WHCode,b.WarehouseName,a.InvCode,d.InvName,d.InvDesc,d.InvStd,d.InvUnit,
							case when e.SourceID is null then '未合并' else '已合并' end as IsNew,a.Quantity
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
							from LANTAVIAOtherOut a
							left join LANTAVIAWarehouse b on a.WHCode=b.WarehouseCode and a.WorkPoint=b.WorkPoint
							left join LANTAVIAInventory d on a.InvCode=d.InvCode and a.WorkPoint=d.WorkPoint
							left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
            where a.OutCode='{0}'  and  b.WorkPoint='{1}'";
            strSql = string.Format(strSql, (Code ?? "").Replace("'", "''"), WorkPoint);

            return this.Repository().FindTableBySql(strSql.ToString());
        }

        /// <summary>
        /// Lists loan documents (LANTAVIABrrow) per code and extension.
        /// </summary>
        public System.Data.DataTable GetGridJson9(string queryJson, ref Pagination jqgridparam)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            var queryParam = queryJson.ToJObject();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            string strSql = "";
            // LANTAVIABrrow lines are grouped by BrrowCode, time, creator and extension, and one
            // merged line marks its whole group.
            strSql = @"select  a.BrrowCode as Code, a.CreateDateTime as MTIME,a.CreatePerson as MUSER,
				case when max(e.SourceID) is null then '未合并' else '已合并' end as IsNew
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
						    from LANTAVIABrrow a
							left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
							where  a.WorkPoint='{0}'";
            string strGroupBy = @"
								group by  a.BrrowCode,a.CreateDateTime,a.CreatePerson,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10";
            strSql = string.Format(strSql, WorkPoint);
            strSql = string.Format(strSql, DbHelper.GetErpIp(), DbHelper.GetErpName());  //ERP使用

            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                //单据号
                if (!string.IsNullOrWhiteSpace(queryParam["POCode"].ToString()))
                {
                    strSql = strSql + " and a.BrrowCode like @POCode ";
                    dp.Add(new SqlParameter("@POCode", "%" + queryParam["POCode"].ToString() + "%"));
                }
                //物料编码
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    strSql = strSql + " and a.InvCode like @InvCode ";
                    dp.Add(new SqlParameter("@InvCode", "%" + queryParam["InvCode"].ToString() + "%"));
                }
            }
            // For non-admin roles, an a.WorkPoint condition with the operator's Location is added
            // as literal SQL text.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                strSql = strSql + " and a.WorkPoint='" + OperatorProvider.Provider.GetCurrent().Location + "'";
            }
            strSql = strSql + strGroupBy;
            return this.Repository().FindTablePageBySql(strSql.ToString(), dp.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Lines of one BrrowCode. The work point is checked on the warehouse join, so lines with
        /// an unmatched WHCode are not returned.
        /// </summary>
        public System.Data.DataTable GetSubGridJson9(string Code)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            string strSql = @"select a.ID,a.BrrowCode as Code,a.Sequence,a.MTIME,a.MUSERName,a.MUSER,a.WHCode,b.WarehouseName,a.InvCode,d.InvName,d.InvDesc,d.InvStd,d.InvUnit,
							case when e.SourceID is null then '未合并' else '已合并' end as IsNew,a.Quantity
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
							from LANTAVIABrrow a
							left join LANTAVIAWarehouse b on a.WHCode=b.WarehouseCode and a.WorkPoint=b.WorkPoint
							left join LANTAVIAInventory d on a.InvCode=d.InvCode and a.WorkPoint=d.WorkPoint
							left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
            where a.BrrowCode='{0}'  and  b.WorkPoint='{1}'";
            strSql = string.Format(strSql, (Code ?? "").Replace("'", "''"), WorkPoint);

            return this.Repository().FindTableBySql(strSql.ToString());
        }

        /// <summary>
        /// 调拨单（领料出库）
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public System.Data.DataTable GetGridJson10(string queryJson, ref Pagination jqgridparam)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            var queryParam = queryJson.ToJObject();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            string strSql = "";
            // Only rows with Status '1' are read. The test is applied per line before grouping, so
            // a TransferNO whose lines carry mixed statuses lists only its status-'1' lines.
            strSql = @"select  a.TransferNO as Code, a.CreateDateTime as MTIME,a.CreatePerson as MUSER,
				case when max(e.SourceID) is null then '未合并' else '已合并' end as IsNew
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
						    from LANTAVIATransfer a
							left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
	where  a.WorkPoint='{0}' and a.Status='1'";
            string strGroupBy = @"
								group by  a.TransferNO,a.CreateDateTime,a.CreatePerson,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10";
            strSql = string.Format(strSql, WorkPoint);
            strSql = string.Format(strSql, DbHelper.GetErpIp(), DbHelper.GetErpName());  //ERP使用

            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                //单据号
                if (!string.IsNullOrWhiteSpace(queryParam["POCode"].ToString()))
                {
                    strSql = strSql + " and a.TransferNO like @POCode ";
                    dp.Add(new SqlParameter("@POCode", "%" + queryParam["POCode"].ToString() + "%"));
                }
                //物料编码
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    strSql = strSql + " and a.InvCode like @InvCode ";
                    dp.Add(new SqlParameter("@InvCode", "%" + queryParam["InvCode"].ToString() + "%"));
                }
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                strSql = strSql + " and a.WorkPoint='" + OperatorProvider.Provider.GetCurrent().Location + "'";
            }
            strSql = strSql + strGroupBy;
            return this.Repository().FindTablePageBySql(strSql.ToString(), dp.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Lines of one TransferNO. Unlike GetGridJson10 there is no Status test, so every line of
        /// the code is returned.
        /// </summary>
        public System.Data.DataTable GetSubGridJson10(string Code)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            // The source warehouse (FromWarehouseCode) is returned under the WHCode name that the
            // other line grids use, and its name is looked up through that code.
            // GetICSMOPickMergeTemp also takes Type 10 lots from this same warehouse.
            string strSql = @"select a.ID,a.TransferNO as Code,a.Sequence,a.MTIME,a.MUSERName,a.MUSER,a.FromWarehouseCode as WHCode,b.WarehouseName,a.InvCode,d.InvName,d.InvDesc,d.InvStd,d.InvUnit,
							case when e.SourceID is null then '未合并' else '已合并' end as IsNew,a.Quantity
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
							from LANTAVIATransfer a
							left join LANTAVIAWarehouse b on a.FromWarehouseCode=b.WarehouseCode and a.WorkPoint=b.WorkPoint
							left join LANTAVIAInventory d on a.InvCode=d.InvCode and a.WorkPoint=d.WorkPoint
							left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
            where a.TransferNO='{0}'  and  b.WorkPoint='{1}'";
            strSql = string.Format(strSql, (Code ?? "").Replace("'", "''"), WorkPoint);

            return this.Repository().FindTableBySql(strSql.ToString());
        }

        /// <summary>
        /// 调拨单对应的其他出库单（领料出库）
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public System.Data.DataTable GetGridJson11(string queryJson, ref Pagination jqgridparam)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            var queryParam = queryJson.ToJObject();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            string strSql = "";
            // A document qualifies only with Status '2' and at least one LANTAVIATransfer row
            // sharing its TransferDetailID and work point. If several transfer rows share that ID,
            // the GROUP BY folds the repeated join rows together.
            strSql = @"select  a.OutCode as Code, a.CreateDateTime as MTIME,a.CreatePerson as MUSER,
				case when max(e.SourceID) is null then '未合并' else '已合并' end as IsNew
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
						 FROM LANTAVIAOtherOut a
            INNER JOIN LANTAVIATransfer tra ON a.TransferDetailID=tra.TransferDetailID AND a.WorkPoint=tra.WorkPoint
							left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
where  a.WorkPoint='{0}' and a.Status='2'";
            string strGroupBy = @"
								group by  a.OutCode,a.CreateDateTime,a.CreatePerson,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10";
            strSql = string.Format(strSql, WorkPoint);
            strSql = string.Format(strSql, DbHelper.GetErpIp(), DbHelper.GetErpName());  //ERP使用

            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                //单据号
                if (!string.IsNullOrWhiteSpace(queryParam["POCode"].ToString()))
                {
                    strSql = strSql + " and a.OutCode like @POCode ";
                    dp.Add(new SqlParameter("@POCode", "%" + queryParam["POCode"].ToString() + "%"));
                }
                //物料编码
                if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
                {
                    strSql = strSql + " and a.InvCode like @InvCode ";
                    dp.Add(new SqlParameter("@InvCode", "%" + queryParam["InvCode"].ToString() + "%"));
                }
            }
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                strSql = strSql + " and a.WorkPoint='" + OperatorProvider.Provider.GetCurrent().Location + "'";
            }
            strSql = strSql + strGroupBy;
            return this.Repository().FindTablePageBySql(strSql.ToString(), dp.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Lines of one OutCode that have a transfer link. No Status test is applied here.
        /// </summary>
        public System.Data.DataTable GetSubGridJson11(string Code)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            DataTable dataTable = new DataTable();

            // 虚拟参数 
            var dp = new List<DbParameter>();

            // The inner join to LANTAVIATransfer returns one copy of an other-out line for each
            // transfer row with the same TransferDetailID and work point.
            string strSql = @"	select a.ID,a.OutCode as Code,a.Sequence,a.MTIME,a.MUSERName,a.MUSER,a.WHCode ,b.WarehouseName,a.InvCode,d.InvName,d.InvDesc,d.InvStd,d.InvUnit,
							case when e.SourceID is null then '未合并' else '已合并' end as IsNew,a.Quantity
,f.Colspan	,f.ProjectCode	,f.BatchCode	,f.Version	,f.Brand	,f.cFree1	,f.cFree2	,f.cFree3	,f.cFree4	
,f.cFree5	,f.cFree6	,f.cFree7	,f.cFree8	,f.cFree9	,f.cFree10
							 FROM LANTAVIAOtherOut a
            INNER JOIN LANTAVIATransfer tra ON a.TransferDetailID=tra.TransferDetailID AND a.WorkPoint=tra.WorkPoint
							left join LANTAVIAWarehouse b on a.WHCode=b.WarehouseCode and a.WorkPoint=b.WorkPoint
							left join LANTAVIAInventory d on a.InvCode=d.InvCode and a.WorkPoint=d.WorkPoint
							left join ICSMOPickMerge e on a.ID=e.SourceID and a.WorkPoint=e.WorkPoint
	left join LANTAVIAExtension f on a.ExtensionID=f.ID and a.WorkPoint=f.WorkPoint  
            where a.OutCode='{0}'  and  b.WorkPoint='{1}'";
            strSql = string.Format(strSql, (Code ?? "").Replace("'", "''"), WorkPoint);

            return this.Repository().FindTableBySql(strSql.ToString());
        }



        /// <summary>
        /// Type-driven lot allocation for the codes in ID, a comma-separated list. Demand is summed
        /// per code, item, warehouse and extension, then joined to positive lot stock in the same
        /// warehouse. It is trimmed in lot order so that, per code and item, only the lots needed
        /// to cover the demand remain. Every column is returned as text, followed by any rows of
        /// Invmes.
        /// </summary>
        public System.Data.DataTable GetICSMOPickMergeTemp(string ID, string Type)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            // rowNo orders rows by Code, InvCode, then lot MTIME and LotNO, and the loop walks
            // them in that order, so lots with earlier MTIME come first. A lot joins only if it
            // lies in the demand's warehouse, has Quantity above zero and, through
            // LANTAVIAInventoryLot, shares the demand's ExtensionID. A demand with a NULL or empty
            // ExtensionID accepts any lot. QTYTotal sums all lot rows of that item and warehouse,
            // with no quantity or extension filter. Demand with no lot still yields one row, with
            // QTY 0.
            string strSqlSum = @"SELECT row_number() over (order by c.Code,c.InvCode,d.MTIME,d.LotNO) AS rowNo,
	                        c.Code,
	                        c.InvCode,
	                        c.InvName,
	                        c.InvStd,
	                        FLOOR(c.iQuantity) AS iQuantity,
	                        d.WarehouseCode,
	                        d.LocationCode,
	                        d.LotNO,
	                        FLOOR(ISNULL(d.Quantity, 0)) AS QTY,
	                        CONVERT(varchar(100),d.MTIME, 23) MTIME,
	                        FLOOR(f.QTYTotal) QTYTotal  INTO #temp 
                        FROM
                        ({0}) c
                        LEFT JOIN (LANTAVIAWareHouseLotInfo d
                        inner join LANTAVIAInventoryLot m on d.LotNo=m.LotNo and d.WorkPoint=m.WorkPoint) ON c.InvCode=d.INVCode AND c.WhCode=d.WarehouseCode  AND d.WorkPoint='{1}' AND d.Quantity>0 and (c.ExtensionID=m.ExtensionID or ISNULL(c.ExtensionID,'')='')
                        LEFT JOIN (SELECT INVCode,WarehouseCode,SUM(Quantity) AS QTYTotal FROM LANTAVIAWareHouseLotInfo  WHERE WorkPoint='{1}' GROUP BY INVCode,WarehouseCode) f ON c.InvCode=f.INVCode AND c.WhCode=f.WarehouseCode
                        

DECLARE @ItemCode VARCHAR(50),
	@Code VARCHAR(50),
	@CodeCurrent VARCHAR(50),
	@QTY DECIMAL(18,3), 
	@ItemCodeCurrent VARCHAR(50),
	@QTYCurrent DECIMAL(18,3),
	@iQuantityCurrent DECIMAL(18,3),
	@CanDelete BIT,
	@Row INT,
	@rowCurrent INT
SET @Row = @@rowcount
SET @rowCurrent=1
SET @CanDelete=0
SET @ItemCode=''
SET @Code=''

WHILE @rowCurrent<=@Row
	BEGIN
		SELECT @CodeCurrent=Code,@ItemCodeCurrent=InvCode,@QTYCurrent=QTY,@iQuantityCurrent=iQuantity FROM #temp WHERE rowNo=@rowCurrent

PRINT(@rowCurrent)
		IF @ItemCode<>@ItemCodeCurrent OR @Code<>@CodeCurrent
		BEGIN
			SET @ItemCode=@ItemCodeCurrent
			SET @Code=@CodeCurrent
			SET @QTY=0
			SET @CanDelete=0
		END

		IF @CanDelete=1 
		BEGIN
			DELETE FROM #temp WHERE rowNo=@rowCurrent
			SET @rowCurrent += 1
			CONTINUE
		END

		SET @QTY += @QTYCurrent
		IF @QTY>=@iQuantityCurrent
		BEGIN
			SET @CanDelete=1 
		END
		
		SET @rowCurrent += 1
	END
SELECT * FROM #temp
DROP TABLE #temp
";
            // Type chooses the demand query that becomes derived table c. The checks are separate
            // ifs on distinct values, so at most one matches. A Type outside "1" to "11" leaves
            // strSql empty, so c becomes an empty parenthesised query that SQL Server cannot
            // parse.
            string strSql = "";
            if (Type == "1")
            {
                // Type 1 demand: ICSMOPick lines summed per MOCode, item, warehouse and extension,
                // with ICSMO supplying MOCode. ICSINVENTORY only supplies names, so an absent
                // inventory row leaves InvName and InvStd NULL.
                strSql = @" SELECT
	                        c.MOCode as Code,
	                        a.InvCode,
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.WhCode,
							a.ExtensionID
                        FROM
	                        ICSMOPick a
							inner join ICSMO c on a.MODetailID=c.MODetailID and a.WorkPoint=c.WorkPoint
                            LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
                            WHERE  c.MOCode  in ({0}) AND a.WorkPoint = '{1}'
                            GROUP BY c.MOCode,a.InvCode,b.InvName,b.InvStd,a.WhCode,a.ExtensionID";

            }
            if (Type == "2")
            {
                // Type 2 demand comes from ICSMOApply alone, summed per ApplyCode. ISNULL counts a
                // NULL Quantity as 0.
                strSql = @"   select
	                        a.ApplyCode as Code,
	                        a.InvCode,
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.WhCode,
							a.ExtensionID
                        FROM
	                        ICSMOApply a
                        LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
                        WHERE a.ApplyCode in ({0}) AND a.WorkPoint = '{1}'
                        GROUP BY a.ApplyCode,a.InvCode,b.InvName,b.InvStd,a.WhCode,a.ExtensionID";
            }
            if (Type == "3")
            {
                strSql = @"  select
	                        a.IssueCode as Code,
	                        a.InvCode,
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.WhCode,
							a.ExtensionID
                        FROM
	                        ICSMOIssue a
                        LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
                        WHERE a.IssueCode in ({0}) AND a.WorkPoint = '{1}'
                        GROUP BY a.IssueCode,a.InvCode,b.InvName,b.InvStd,a.WhCode,a.ExtensionID";
            }
            if (Type == "4")
            {
                // Type 4 left-joins the order, but the IN test on c.OOCode keeps only pick lines
                // that match an order detail. The pick line's own WhCode and ExtensionID drive the
                // lot lookup.
                strSql= @"								select
	                        c.OOCode as Code,
	                        a.InvCode,
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.WhCode,
												a.ExtensionID
                        FROM
	                        ICSOOPick a
							left join LANTAVIAOutsourcingOrder c on a.OODetailID=c.OODetailID and a.WorkPoint=c.WorkPoint
                        LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
                     WHERE c.OOCode in ({0}) AND a.WorkPoint = '{1}'
                        GROUP BY c.OOCode,a.InvCode,b.InvName,b.InvStd,a.WhCode,	a.ExtensionID";
            }
            if (Type == "5")
            {
                strSql = @"   	select
	                        a.ApplyCode as Code,
	                        a.InvCode,
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.WhCode,
														a.ExtensionID
                        FROM
	                        ICSOApply a
                        LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
                        WHERE a.ApplyCode in ({0}) AND a.WorkPoint = '{1}'
                        GROUP BY a.ApplyCode,a.InvCode,b.InvName,b.InvStd,a.WhCode,a.ExtensionID";
            }
            if (Type == "6")
            {
                strSql = @" 	select
	                        a.IssueCode as Code,
	                        a.InvCode,
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.WhCode,
a.ExtensionID
                        FROM
	                        ICSOIssue a
                        LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
                     WHERE a.IssueCode in ({0}) AND a.WorkPoint = '{1}'
                        GROUP BY a.IssueCode,a.InvCode,b.InvName,b.InvStd,a.WhCode,a.ExtensionID";
            }
            if (Type == "7")
            {
                strSql = @"   select
	                        a.SDNCode as Code,
	                        a.InvCode,
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.WhCode,
a.ExtensionID
                        FROM
	                        ICSSDN a
                        LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
                     WHERE a.SDNCode in ({0}) AND a.WorkPoint = '{1}'
                        GROUP BY a.SDNCode,a.InvCode,b.InvName,b.InvStd,a.WhCode,a.ExtensionID";
            }
            if (Type == "8")
            {
                strSql = @" select
	                        a.OutCode as Code,
	                        a.InvCode,
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.WhCode,
a.ExtensionID
                        FROM
	                        LANTAVIAOtherOut a
                        LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
                        WHERE a.OutCode in ({0}) AND a.WorkPoint = '{1}'
                        GROUP BY a.OutCode,a.InvCode,b.InvName,b.InvStd,a.WhCode,a.ExtensionID";
            }
            if (Type == "9")
            {
                strSql = @"select
	                        a.BrrowCode as Code,
	                        a.InvCode,
						
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.WhCode,
a.ExtensionID
                        FROM
	                        LANTAVIABrrow a
                        LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
                        WHERE a.BrrowCode in ({0}) AND a.WorkPoint = '{1}'
                        GROUP BY a.BrrowCode,a.InvCode,b.InvName,b.InvStd,a.WhCode,a.ExtensionID";
            }
            if (Type == "10")//调拨单
            {

                // Type 10 reports FromWarehouseCode as WhCode, so lots are looked up in the
                // transfer's source warehouse.
                strSql = @"						select
	                        a.TransferNO as Code,
	                        a.InvCode,
						
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.FromWarehouseCode as WhCode,
a.ExtensionID
                        FROM
	                        LANTAVIATransfer a
                        LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
						 WHERE a.TransferNO in ({0}) AND a.WorkPoint = '{1}'
                        GROUP BY a.TransferNO,a.InvCode,b.InvName,b.InvStd,a.FromWarehouseCode,a.ExtensionID";

            }
            if (Type == "11")//子其他出库单
            {

                // Type 11 counts only other-out lines that have a LANTAVIATransfer row with the
                // same TransferDetailID and work point. No Status test is applied.
                strSql = @"select
	                        a.OutCode as Code,
	                        a.InvCode,
						
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.WHCode ,
a.ExtensionID
                     from  LANTAVIAOtherOut a
                        INNER JOIN LANTAVIATransfer tra ON a.TransferDetailID=tra.TransferDetailID AND a.WorkPoint=tra.WorkPoint
                        LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
						 WHERE a.OutCode in ({0}) AND a.WorkPoint = '{1}'
                        GROUP BY a.OutCode,a.InvCode,b.InvName,b.InvStd,a.WHCode,a.ExtensionID";

            }
         
            // ToInList turns ID into a quoted IN list for {0}, and the work point fills {1}. The
            // demand query is formatted first because it becomes an argument of the next Format.
            strSql = string.Format(strSql, ToInList(ID), WorkPoint);
            // The demand query is passed as an argument, not as format text, so any braces inside
            // it are left alone. {1} in the batch receives the work point used by both lot
            // lookups.
            strSqlSum = string.Format(strSqlSum, strSql, WorkPoint);
            // @Row is read from @@ROWCOUNT after the SELECT INTO and bounds the walk over rowNo.
            // The loop keeps a running QTY per Code and InvCode, resetting it when either changes.
            // Once the sum reaches iQuantity, every later row of that pair is deleted. For
            // example, demand 100 with lots of 40, 50, 30 and 20 keeps the first three (running
            // 40, 90, 120) and deletes the fourth. Warehouses and extensions of one code and item
            // share one running total.
            DataTable data=this.Repository().FindDataSetBySql(strSqlSum).Tables[0];
              // Clone copies only the schema. Switching each column to string is allowed because
              // the clone has no rows yet. FLOOR already truncated quantities to whole numbers,
              // and CONVERT style 23 made MTIME date-only text.
              DataTable dataCopy = data.Clone(); //克隆表结构
            foreach (DataColumn col in dataCopy.Columns)
            {
                col.DataType = typeof(string);
            } 
            // Values are copied by column name; the names line up because dataCopy is a clone of
            // data.
            foreach (DataRow dr in data.Rows)
            {
                DataRow drNew = dataCopy.NewRow();
                foreach (DataColumn col in dataCopy.Columns)
                {
                    // DBNull.ToString() yields an empty string, so NULL lots, warehouses and dates
                    // arrive as empty text rather than DBNull.
                    drNew[col.ColumnName] = dr[col.ColumnName].ToString();
                }
                dataCopy.Rows.Add(drNew);
            }
            // With no primary key set, DataTable.Merge appends Invmes rows after the query rows.
            // Columns that Invmes has and the result lacks are added.
            if (Invmes.Rows.Count > 0)
            {
                dataCopy.Merge(Invmes);
            }
            return dataCopy;
        }

        /// <summary>
        /// Same allocation as GetICSMOPickMergeTemp, but limited to source lines that already have
        /// ICSMOPickMerge rows, with each row carrying its MergeID. A line merged under two
        /// MergeIDs contributes to a demand row for each.
        /// </summary>
        public System.Data.DataTable GetICSMOPickMergeTemp2(string ID, string Type)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            // The batch matches GetICSMOPickMergeTemp's except for the MergeID column. The
            // trimming loop still resets only on Code or InvCode, so demand rows for one code and
            // item under different MergeIDs share one running total.
            string strSqlSum = @"SELECT row_number() over (order by c.Code,c.InvCode,d.MTIME,d.LotNO) AS rowNo,
                            c.MergeID,
	                        c.Code,
	                        c.InvCode,
	                        c.InvName,
	                        c.InvStd,
	                        FLOOR(c.iQuantity) AS iQuantity,
	                        d.WarehouseCode,
	                        d.LocationCode,
	                        d.LotNO,
	                        FLOOR(ISNULL(d.Quantity, 0)) AS QTY,
	                        CONVERT(varchar(100),d.MTIME, 23) MTIME,
	                        FLOOR(f.QTYTotal) QTYTotal  INTO #temp 
                        FROM
                        ({0}) c
                        LEFT JOIN (LANTAVIAWareHouseLotInfo d
  inner join LANTAVIAInventoryLot m on d.LotNo=m.LotNo and d.WorkPoint=m.WorkPoint) ON c.InvCode=d.INVCode AND c.WhCode=d.WarehouseCode  AND d.WorkPoint='{1}' AND d.Quantity>0 and (c.ExtensionID=m.ExtensionID or ISNULL(c.ExtensionID,'')='')
                        LEFT JOIN (SELECT INVCode,WarehouseCode,SUM(Quantity) AS QTYTotal FROM LANTAVIAWareHouseLotInfo WHERE WorkPoint='{1}' GROUP BY INVCode,WarehouseCode) f ON c.InvCode=f.INVCode AND c.WhCode=f.WarehouseCode

DECLARE @ItemCode VARCHAR(50),
	@Code VARCHAR(50),
	@CodeCurrent VARCHAR(50),
	@QTY DECIMAL(18,3), 
	@ItemCodeCurrent VARCHAR(50),
	@QTYCurrent DECIMAL(18,3),
	@iQuantityCurrent DECIMAL(18,3),
	@CanDelete BIT,
	@Row INT,
	@rowCurrent INT
SET @Row = @@rowcount
SET @rowCurrent=1
SET @CanDelete=0
SET @ItemCode=''
SET @Code=''

WHILE @rowCurrent<=@Row
	BEGIN
		SELECT @CodeCurrent=Code,@ItemCodeCurrent=InvCode,@QTYCurrent=QTY,@iQuantityCurrent=iQuantity FROM #temp WHERE rowNo=@rowCurrent

PRINT(@rowCurrent)
		IF @ItemCode<>@ItemCodeCurrent OR @Code<>@CodeCurrent
		BEGIN
			SET @ItemCode=@ItemCodeCurrent
			SET @Code=@CodeCurrent
			SET @QTY=0
			SET @CanDelete=0
		END

		IF @CanDelete=1 
		BEGIN
			DELETE FROM #temp WHERE rowNo=@rowCurrent
			SET @rowCurrent += 1
			CONTINUE
		END

		SET @QTY += @QTYCurrent
		IF @QTY>=@iQuantityCurrent
		BEGIN
			SET @CanDelete=1 
		END
		
		SET @rowCurrent += 1
	END
SELECT * FROM #temp
DROP TABLE #temp
";
            string strSql = "";
            if (Type == "1")
            {
                // Type 1 inner-joins ICSMOPickMerge, so unmerged pick lines are excluded, and
                // MergeID joins the grouping key.
                strSql = @" select
							x.MergeID,
	                        c.MOCode as Code,
                  
	                        a.InvCode,
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.WhCode,
a.ExtensionID
                        FROM
	                        ICSMOPick a
							inner join ICSMOPickMerge x on a.ID=x.SourceID and a.WorkPoint=x.WorkPoint
							inner join ICSMO c on a.MODetailID=c.MODetailID and a.WorkPoint=c.WorkPoint
                            LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
                            WHERE  c.MOCode  in ({0}) AND a.WorkPoint = '{1}'
                            GROUP BY c.MOCode,a.InvCode,b.InvName,b.InvStd,a.WhCode,x.MergeID,a.ExtensionID";

            }
            if (Type == "2")
            {
                // Here the ID list is matched against x.SourceID, not ApplyCode as in the other
                // branches. For Type 2, the caller's list has to hold source line IDs to find
                // anything.
                strSql = @" select
							 x.MergeID,
	                        a.ApplyCode as Code,
	                        a.InvCode,
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.WhCode,
							a.ExtensionID
                        FROM
	                        ICSMOApply a
						inner join ICSMOPickMerge x on a.ID=x.SourceID and a.WorkPoint=x.WorkPoint
                        LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
                       WHERE x.SourceID in ({0}) AND a.WorkPoint = '{1}'
                        GROUP BY a.ApplyCode,a.InvCode,b.InvName,b.InvStd,a.WhCode,x.MergeID,a.ExtensionID";
            }
            if (Type == "3")
            {
                strSql = @" select
							 x.MergeID,
	                        a.IssueCode as Code,
	                        a.InvCode,
						
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.WhCode,
a.ExtensionID
                        FROM
	                        ICSMOIssue a
						inner join ICSMOPickMerge x on a.ID=x.SourceID and a.WorkPoint=x.WorkPoint
                        LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
                        WHERE a.IssueCode in ({0}) AND a.WorkPoint = '{1}'
                        GROUP BY a.IssueCode,a.InvCode,b.InvName,b.InvStd,a.WhCode,a.ExtensionID,x.MergeID";
            }
            if (Type == "4")
            {
                // Type 4 keeps the left join to the outsourcing order, but the IN test on c.OOCode
                // means a matching order detail is needed.
                strSql = @"   select
							 x.MergeID,
	                        c.OOCode as Code,
	                        a.InvCode,
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.WhCode,
a.ExtensionID
                        FROM
	                        ICSOOPick a
							inner join ICSMOPickMerge x on a.ID=x.SourceID and a.WorkPoint=x.WorkPoint
							left join LANTAVIAOutsourcingOrder c on a.OODetailID=c.OODetailID and a.WorkPoint=c.WorkPoint
                        LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
                     WHERE  c.OOCode in ({0}) AND a.WorkPoint = '{1}'
                        GROUP BY c.OOCode,a.InvCode,b.InvName,b.InvStd,a.WhCode,a.ExtensionID, x.MergeID";
            }
            if (Type == "5")
            {
                strSql = @"   select
							 x.MergeID,
	                        a.ApplyCode as Code,
	                        a.InvCode,
						
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.WhCode,
a.ExtensionID
                        FROM
	                        ICSOApply a
							inner join ICSMOPickMerge x on a.ID=x.SourceID and a.WorkPoint=x.WorkPoint
                        LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
                        WHERE  a.ApplyCode in ({0}) AND a.WorkPoint = '{1}'
                        GROUP BY a.ApplyCode,a.InvCode,b.InvName,b.InvStd,a.WhCode,a.ExtensionID,x.MergeID";
            }
            if (Type == "6")
            {
                strSql = @" select
							x.MergeID,
	                        a.IssueCode as Code,
	                        a.InvCode,
						
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.WhCode,
a.ExtensionID
                        FROM
	                        ICSOIssue a
							inner join ICSMOPickMerge x on a.ID=x.SourceID and a.WorkPoint=x.WorkPoint
                        LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
                    WHERE  a.IssueCode in ({0}) AND a.WorkPoint = '{1}'
                        GROUP BY a.IssueCode,a.InvCode,b.InvName,b.InvStd,a.WhCode,a.ExtensionID,x.MergeID";
            }
            if (Type == "7")
            {
                strSql = @"  select
						    x.MergeID,
	                        a.SDNCode as Code,
	                        a.InvCode,
						
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.WhCode,
a.ExtensionID
                        FROM
	                        ICSSDN a
							inner join ICSMOPickMerge x on a.ID=x.SourceID and a.WorkPoint=x.WorkPoint
                        LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
                    WHERE a.SDNCode in ({0}) AND a.WorkPoint = '{1}'
                        GROUP BY a.SDNCode,a.InvCode,b.InvName,b.InvStd,a.WhCode,a.ExtensionID,x.MergeID";
            }
            if (Type == "8")
            {
                strSql = @" select
						x.MergeID,
	                        a.OutCode as Code,
	                        a.InvCode,
						
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.WhCode,
a.ExtensionID
                        FROM
	                        LANTAVIAOtherOut a
							inner join ICSMOPickMerge x on a.ID=x.SourceID and a.WorkPoint=x.WorkPoint
                        LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
                        WHERE  a.OutCode in ({0}) AND a.WorkPoint = '{1}'
                        GROUP BY a.OutCode,a.InvCode,b.InvName,b.InvStd,a.WhCode,a.ExtensionID,x.MergeID";
            }
            if (Type == "9")
            {
                strSql = @" select
						x.MergeID,
	                        a.BrrowCode as Code,
	                        a.InvCode,
						
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.WhCode,
a.ExtensionID
                        FROM
	                        LANTAVIABrrow a
							inner join ICSMOPickMerge x on a.ID=x.SourceID and a.WorkPoint=x.WorkPoint
                        LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
                        WHERE  a.BrrowCode in ({0}) AND a.WorkPoint = '{1}'
                        GROUP BY a.BrrowCode,a.InvCode,b.InvName,b.InvStd,a.WhCode,a.ExtensionID,x.MergeID";
            }
            if (Type == "10")
            {
                // Type 10 again looks up lots in FromWarehouseCode, the transfer's source
                // warehouse.
                strSql = @" 			select
						x.MergeID,
	                        a.TransferNO as Code,
	                        a.InvCode,
						
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.FromWarehouseCode as WhCode,
a.ExtensionID
                        FROM
	                        LANTAVIATransfer a
							inner join ICSMOPickMerge x on a.ID=x.SourceID and a.WorkPoint=x.WorkPoint
                        LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
                        WHERE  a.TransferNO in ({0}) AND a.WorkPoint = '{1}'
                        GROUP BY a.TransferNO,a.InvCode,b.InvName,b.InvStd,a.FromWarehouseCode,a.ExtensionID,x.MergeID";
            }
            if (Type == "11")//子其他出库单
            {
                strSql = @"select
						x.MergeID,
	                        a.OutCode as Code,
	                        a.InvCode,
						
	                        b.InvName,
	                        b.InvStd,
	                        SUM(ISNULL(a.Quantity, 0)) AS iQuantity,
	                        a.WHCode as WhCode,
a.ExtensionID
                        FROM
	                       LANTAVIAOtherOut a
                       INNER JOIN LANTAVIATransfer tra ON a.TransferDetailID=tra.TransferDetailID AND a.WorkPoint=tra.WorkPoint
							inner join ICSMOPickMerge x on a.ID=x.SourceID and a.WorkPoint=x.WorkPoint
                        LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint=b.WorkPoint
WHERE  a.OutCode in ({0}) AND a.WorkPoint = '{1}'
                        GROUP BY a.OutCode,a.InvCode,b.InvName,b.InvStd,a.WHCode,a.ExtensionID,x.MergeID";

            }
            // The codes are quoted by ToInList, and the work point fills {1}, as in the other
            // allocation method.
            strSql = string.Format(strSql, ToInList(ID), WorkPoint);
            strSqlSum = string.Format(strSqlSum, strSql, WorkPoint);
            // Variable-assigning SELECTs, PRINT and DELETE return no result sets. Tables[0] is
            // therefore the final SELECT * FROM #temp.
            DataTable data = this.Repository().FindDataSetBySql(strSqlSum).Tables[0];
            DataTable dataCopy = data.Clone(); //克隆表结构
            foreach (DataColumn col in dataCopy.Columns)
            {
                col.DataType = typeof(string);
            }
            foreach (DataRow dr in data.Rows)
            {
                DataRow drNew = dataCopy.NewRow();
                foreach (DataColumn col in dataCopy.Columns)
                {
                    drNew[col.ColumnName] = dr[col.ColumnName].ToString();
                }
                dataCopy.Rows.Add(drNew);
            }
            // Invmes rows are appended here too, so both allocation methods return the same shared
            // extra rows.
            if (Invmes.Rows.Count > 0)
            {
                dataCopy.Merge(Invmes);
            }
            return dataCopy;
        }





        /// <summary>
        /// Records a merge of the documents in keyValue (comma-separated codes) of the given Type.
        /// It inserts one ICSMOPickMerge row per source line, all under one new MergeID, with the
        /// operator's code, name and work point. It returns an empty string when the insert reports
        /// affected rows and a failure message otherwise.
        /// </summary>
        public string MergeMaterial(string keyValue, string Type)
        {
            string UserCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string UserName = OperatorProvider.Provider.GetCurrent().UserName;
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string strReturn = "";
            string strSQL = string.Empty;
            // Trailing commas are removed. ToInList also skips empty items, so "A,B," and "A,B"
            // give the same list.
            keyValue = keyValue.TrimEnd(',');
            DateTime dtNow = DateTime.Now;

            // A MergeID is 13 characters: the eight-character yyyyMMdd day prefix plus a
            // five-digit counter.
            string sMergeNo = dtNow.ToString("yyyyMMdd");
            // Finds the day's largest MergeID. IDs of any other length are ignored even if they
            // share the prefix.
            string sql = string.Format("SELECT MAX(A.MergeID) AS SourceID FROM ICSMOPickMerge A WHERE A.MergeID LIKE '{0}%' AND LEN(a.MergeID) = 13", sMergeNo);
            DataSet ds = SqlHelper.GetDataSetBySql(sql);

            string NewSourceID = "";
            long maxNumber = 0;
            DataTable dtMergeNo = ds.Tables[0];
            if (dtMergeNo != null && dtMergeNo.Rows.Count > 0)
            {
                string MaxNo = dtMergeNo.Rows[0]["SourceID"].ToString();
                // Only the last five characters are parsed, and Convert.ToInt64 throws a
                // FormatException if they are not digits. With no ID yet for the day, MAX returns
                // NULL, ToString gives an empty string and maxNumber stays 0.
                if (!String.IsNullOrWhiteSpace(MaxNo)) maxNumber = Convert.ToInt64(MaxNo.Substring(MaxNo.Length - 5));

            }
            // The counter is increased by one and left-padded to five digits. If the day's largest
            // ID ends in 00041, the new MergeID is the day prefix followed by 00042; the first
            // merge of a day ends in 00001.
            NewSourceID = sMergeNo + ((maxNumber + 1).ToString().PadLeft(5, '0'));


            // Type 1 inserts one merge row per ICSMOPick line of the listed MOCodes, storing the
            // pick line's ID as SourceID, which is the ID the Type 1 grids join on. The
            // placeholders are {0} MergeID, {1} Type, {2} user code, {3} user name, {4} work point
            // and {5} the code list.
            if (Type == "1")//生产订单
            {
                //合并后在合并表里增加一笔数据
                 strSQL += @"INSERT INTO dbo.ICSMOPickMerge
                            ( ID ,MergeID ,SourceID ,Type,MUSER, MUSERName,MTIME,WorkPoint) 
										select NEWID(),'{0}',b.ID ,'{1}','{2}','{3}',GETDATE(),'{4}'
										from ICSMO a inner join ICSMOPick b on  b.MODetailID=a.MODetailID and b.WorkPoint=a.WorkPoint
										where   a.MOCode in ({5})
";
            }
            // Types 2, 3 and 5 to 10 store the ID of the document's own line table, which is also
            // what their grids' merge joins use.
            if (Type == "2")
            {
                strSQL += @"INSERT INTO dbo.ICSMOPickMerge
                            ( ID ,MergeID ,SourceID ,Type,MUSER, MUSERName,MTIME,WorkPoint) 
										select NEWID(),'{0}',a.ID ,'{1}','{2}','{3}',GETDATE(),'{4}'
										from ICSMOApply a 
										where   a.ApplyCode in ({5})";
            }
            if (Type == "3")
            {
                strSQL += @"INSERT INTO dbo.ICSMOPickMerge
                            ( ID ,MergeID ,SourceID ,Type,MUSER, MUSERName,MTIME,WorkPoint) 
										select NEWID(),'{0}',a.ID ,'{1}','{2}','{3}',GETDATE(),'{4}'
										from  ICSMOIssue a
										where   a.IssueCode in ({5}) ";
            }
            // Type 4 stores the ICSOOPick line ID (b), not the outsourcing order's ID, matching
            // the joins in GetGridJson4 and GetSubGridJson4.
            if (Type == "4")
            {
                strSQL += @"INSERT INTO dbo.ICSMOPickMerge
                            ( ID ,MergeID ,SourceID ,Type,MUSER, MUSERName,MTIME,WorkPoint) 
										select NEWID(),'{0}',b.ID ,'{1}','{2}','{3}',GETDATE(),'{4}'
										from LANTAVIAOutsourcingOrder a inner join ICSOOPick b on  a.OODetailID=b.OODetailID and b.WorkPoint=a.WorkPoint
										where   a.OOCode in ({5})";
            }
            if (Type == "5")
            {
                strSQL += @"INSERT INTO dbo.ICSMOPickMerge
                            ( ID ,MergeID ,SourceID ,Type,MUSER, MUSERName,MTIME,WorkPoint) 
										select NEWID(),'{0}',a.ID ,'{1}','{2}','{3}',GETDATE(),'{4}'
										from  ICSOApply a
										where   a.ApplyCode in ({5})";
            }
            if (Type == "6")
            {
                strSQL += @"INSERT INTO dbo.ICSMOPickMerge
                            ( ID ,MergeID ,SourceID ,Type,MUSER, MUSERName,MTIME,WorkPoint) 
										select NEWID(),'{0}',a.ID ,'{1}','{2}','{3}',GETDATE(),'{4}'
										from  ICSOIssue a
										where   a.IssueCode in ({5})";
            }
            if (Type == "7")
            {
                strSQL += @"INSERT INTO dbo.ICSMOPickMerge
                            ( ID ,MergeID ,SourceID ,Type,MUSER, MUSERName,MTIME,WorkPoint) 
										select NEWID(),'{0}',a.ID ,'{1}','{2}','{3}',GETDATE(),'{4}'
										from  ICSSDN a
										where   a.SDNCode in ({5})";
            }
            if (Type == "8")
            {
                strSQL += @"INSERT INTO dbo.ICSMOPickMerge
                            ( ID ,MergeID ,SourceID ,Type,MUSER, MUSERName,MTIME,WorkPoint) 
										select NEWID(),'{0}',a.ID ,'{1}','{2}','{3}',GETDATE(),'{4}'
										from  LANTAVIAOtherOut a
										where   a.OutCode in ({5})";
            }
            if (Type == "9")
            {
                strSQL += @"INSERT INTO dbo.ICSMOPickMerge
                            ( ID ,MergeID ,SourceID ,Type,MUSER, MUSERName,MTIME,WorkPoint) 
										select NEWID(),'{0}',a.ID ,'{1}','{2}','{3}',GETDATE(),'{4}'
										from  LANTAVIABrrow a
										where   a.BrrowCode in ({5})";
            }
            if (Type == "10")
            {
                strSQL += @"INSERT INTO dbo.ICSMOPickMerge
                            ( ID ,MergeID ,SourceID ,Type,MUSER, MUSERName,MTIME,WorkPoint) 
										select NEWID(),'{0}',a.ID ,'{1}','{2}','{3}',GETDATE(),'{4}'
										from  LANTAVIATransfer a
										where   a.TransferNO in ({5})
";
            }
            // Type 11 inserts only other-out lines that have a LANTAVIATransfer row with the same
            // TransferDetailID and work point. The stored SourceID is the other-out line ID, so
            // these lines also show as merged in the Type 8 grids.
            if (Type == "11")
            {
                strSQL += @"			INSERT INTO dbo.ICSMOPickMerge
                            ( ID ,MergeID ,SourceID ,Type,MUSER, MUSERName,MTIME,WorkPoint) 
										select NEWID(),'{0}',a.ID ,'{1}','{2}','{3}',GETDATE(),'{4}'
										from  LANTAVIAOtherOut a
                        INNER JOIN LANTAVIATransfer tra ON a.TransferDetailID=tra.TransferDetailID AND a.WorkPoint=tra.WorkPoint
										where   a.OutCode in ({5})
";
            }

            // strSQL holds at most one INSERT, since only one Type branch can match. The quoted
            // list fills {5}.
            string keyList = ToInList(keyValue);
            strSQL = string.Format(strSQL, NewSourceID, Type, UserCode, UserName, WorkPoint, keyList);

            try
            {
                // A return value of zero, for example when no listed code has any lines, produces
                // the failure message.
                if (SqlHelper.CmdExecuteNonQueryLi(strSQL) > 0)
                {
                }
                else
                {
                    strReturn = "新增失败";
                }
            }
            catch (Exception ex)
            {
                // Any exception is rethrown as a new Exception carrying only the original message.
                throw new Exception(ex.Message);
            }
            return strReturn;
        }

        /// <summary>
        /// 追加出库检查
        /// </summary>
        /// <param name="objArr"></param>
        /// <returns></returns>
        public string CheckQty(string objArr)
        {
            // Trailing commas are dropped before the codes reach ToInList.
            objArr = objArr.TrimEnd(',');
            // Checks production-order merges only. It looks for ICSMOPickMerge rows whose SourceID
            // is an ICSMOPick line of one of the given MOCodes. The WHERE on c.MOCode means both
            // left joins must match for a row to count.
            string sql= @"select * from ICSMOPickMerge a 
								left join ICSMOPick b on a.SourceID=b.ID and a.WorkPoint=b.WorkPoint
								left join ICSMO c on b.MODetailID=c.MODetailID and b.WorkPoint=c.WorkPoint
								 where MOCode in ({0})";
            sql = string.Format(sql, ToInList(objArr));
      DataTable dt = SqlHelper.GetDataTableBySql(sql);
      // Returns "1" when any merge row exists for the listed MOs, and "0" when there is none or no
      // table comes back.
      if (dt != null && dt.Rows.Count > 0)
      {
          return "1";
      }
      else return "0";
            
        }

        /// <summary>
        /// Builds the body of a SQL IN list from comma-separated values. Each item is trimmed, one
        /// pair of surrounding single quotes is removed, empty items are skipped, and the rest is
        /// re-quoted with inner quotes doubled. For example, "'MO1', MO2,,A'B" becomes
        /// 'MO1','MO2','A''B'. A value containing a comma is always split in two.
        /// </summary>
        private static string ToInList(string list)
        {
            var items = new List<string>();
            foreach (string part in (list ?? "").Split(','))
            {
                string v = part.Trim();
                // Strips only a matching outer pair, so values may arrive quoted or not. A lone
                // quote "'" has length 1, is kept, and becomes ''''.
                if (v.Length >= 2 && v.StartsWith("'") && v.EndsWith("'"))
                {
                    v = v.Substring(1, v.Length - 2);
                }
                if (v.Length == 0)
                {
                    continue;
                }
                // Doubling each remaining quote keeps the value inside one SQL string literal.
                items.Add("'" + v.Replace("'", "''") + "'");
            }
            // With no usable items the result is '', so the IN clause stays syntactically valid
            // instead of becoming IN ().
            return items.Count == 0 ? "''" : string.Join(",", items);
        }
    }
}
