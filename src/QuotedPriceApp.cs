/*
 * Serves the vendor quotation side of a request-for-quotation (RFQ) workflow. Read methods build
 * SQL text, add optional filters and scope rows to the current operator from OperatorProvider by
 * role, work-point list, vendor name or vendor code. Paged grids go through
 * base.Repository().FindTablePageBySql, and the other reads go through SqlHelper. GetQuotationNo
 * asks a stored procedure for a serial number. SaveQuotation and SaveQuotationByYL turn a JSON
 * array of quotation headers and their detail lines into one SQL batch of upserts and history
 * inserts, run in a single call. The remaining methods read attachment names or feed an Excel
 * export and import.
 */
namespace AlviZo.Application
{
    using AlviZo.Code;
    using AlviZo.Data;
    using AlviZo.Data.Extensions;
    using AlviZo.Domain._03_Entity.SRM;
    using AlviZo.Repository;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Has no fields of its own. Every method reads the current operator again on each call, so
    /// results depend on who is logged in at call time.
    /// </summary>
    public class QuotedPriceApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// Returns one page of RFQs with each vendor's quotation state for the list grid. The base
        /// query is built first, then optional filters taken from queryJson are appended, then
        /// operator scoping. Every filter key read below must be present in the JSON: the
        /// Newtonsoft JObject indexer returns null for a missing key, and the ToString call on it
        /// then throws NullReferenceException.
        /// </summary>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {
            DataTable table = new DataTable();
            JObject jObject = queryJson.ToJObject();
            List<DbParameter> list = new List<DbParameter>();
            // DISTINCT is needed because the item and quotation-detail joins repeat each
            // RFQ/vendor pair once per item and detail row. QUOSTATUS is derived this way: no
            // quotation code gives 'WBJ'; a code with an empty detail status gives 'YBJ';
            // otherwise the detail's own status is used. For example, QUOTATIONCODE 'BJD…' with a
            // null h.QUOSTATUS yields 'YBJ'. When there is no quotation, the QUOTATIONCODE column
            // shows a fixed placeholder text instead of an empty value.
            StringBuilder builder22 = new StringBuilder("	select distinct a.RFQCODE,a.RFQNAME,a.PURCHUGCODE,a.[STATUS] ,a.CREATEUSER,a.CREATEDATE,c.PURCHUGNAME,f.VenName cVenName,\r\n                                case when  isnull(g.QUOTATIONCODE,'')='' then '暂未报价' else g.QUOTATIONCODE end QUOTATIONCODE,g.LOGTIME,a.WorkPoint,case when  isnull(g.QUOTATIONCODE,'')='' then 'WBJ' WHEN isnull(g.QUOTATIONCODE,'')<>'' AND isnull(h.QUOSTATUS,'')='' THEN 'YBJ'  else h.QUOSTATUS end QUOSTATUS\r\n                            from dbo.ICSSORRFQ a \r\n                            left join ICSSORRFQ2NORMALITEM b on a.RFQCODE=b.RFQCODE and a.WorkPoint=b.WorkPoint\r\n\t\t\t\t\t\t\tleft join dbo.ICSPURCHUG c on a.PURCHUGCODE=c.PURCHUGCODE \r\n\t\t\t\t\t\t\tleft join ICSSORRFQ2VENDOR d on a.RFQCODE=d.RFQCODE and a.workpoint=d.WorkPoint\r\n                            LEFT JOIN dbo.LANTAVIAVendor f ON d.VENDORCODE=f.VenCode and a.workpoint=f.WorkPoint\r\n\t\t\t\t\t\t\tleft join dbo.ICSSORRFQ2NORMALITEM e on a.RFQCODE=e.RFQCODE and b.ITEMCODE=e.ITEMCODE and a.workpoint=e.WorkPoint\r\n\t\t\t\t\t\t\tleft join ICSSORQUOTATION g on a.RFQCODE=g.RFQCODE and a.workpoint=g.WorkPoint and f.VenCode=g.VENDORCODE\r\n                            left join ICSSORQUODETAILNORMAL h on g.QUOTATIONCODE=h.QUOTATIONCODE and g.WorkPoint=h.WorkPoint\r\n\t\t\t\t\t\t\t--where a.STATUS='Publish'\r\n                             where (ISNULL(a.STATUS,'')<>'New'OR ISNULL(a.STATUS,'')<>'Close')\r\n                           ");
            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                // Text filters are contains-matches: the value is wrapped in % on both sides, so
                // "001" becomes "%001%" and matches any code holding that run. Each value is
                // passed as a named parameter rather than placed in the SQL text.
                if (!string.IsNullOrWhiteSpace(jObject["QUOTATIONCODE"].ToString()))
                {
                    builder22.Append(" and g.QUOTATIONCODE like @QUOTATIONCODE ");
                    list.Add(new SqlParameter("@QUOTATIONCODE", "%" + jObject["QUOTATIONCODE"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(jObject["RFQCODE"].ToString()))
                {
                    builder22.Append(" and a.RFQCODE like @RFQCODE ");
                    list.Add(new SqlParameter("@RFQCODE", "%" + jObject["RFQCODE"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(jObject["RFQName"].ToString()))
                {
                    builder22.Append(" and a.RFQNAME like @RFQNAME ");
                    list.Add(new SqlParameter("@RFQNAME", "%" + jObject["RFQName"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(jObject["ItemCode"].ToString()))
                {
                    builder22.Append(" and e.ITEMCODE like @ITEMCODE ");
                    list.Add(new SqlParameter("@ITEMCODE", "%" + jObject["ItemCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(jObject["ItemName"].ToString()))
                {
                    builder22.Append(" and e.ITEMNAME like @ITEMNAME ");
                    list.Add(new SqlParameter("@ITEMNAME", "%" + jObject["ItemName"].ToString() + "%"));
                }
                // Both date bounds are inclusive and passed as strings, so SQL Server converts
                // them to the CREATEDATE type. A date-only EndDate therefore means midnight, and
                // rows created later that same day are excluded.
                if (!string.IsNullOrWhiteSpace(jObject["BeginDate"].ToString()))
                {
                    builder22.Append(" and a.CREATEDATE >=@BeginDate ");
                    list.Add(new SqlParameter("@BeginDate", jObject["BeginDate"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jObject["EndDate"].ToString()))
                {
                    builder22.Append(" and a.CREATEDATE <=@EndDate");
                    list.Add(new SqlParameter("@EndDate", jObject["EndDate"].ToString()));
                }
                // The three status keys are ANDed as separate equality tests. Setting one of them
                // narrows to that status. Setting two with different values leaves no row able to
                // match both.
                if (!string.IsNullOrWhiteSpace(jObject["StatusNew"].ToString()))
                {
                    builder22.Append(" and a.[STATUS] = @StatusNew ");
                    list.Add(new SqlParameter("@StatusNew", jObject["StatusNew"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jObject["StatusPublish"].ToString()))
                {
                    builder22.Append(" and a.[STATUS] = @StatusPublish ");
                    list.Add(new SqlParameter("@StatusPublish", jObject["StatusPublish"].ToString()));
                }
                if (!string.IsNullOrWhiteSpace(jObject["StatusClose"].ToString()))
                {
                    builder22.Append(" and a.[STATUS] = @StatusClose ");
                    list.Add(new SqlParameter("@StatusClose", jObject["StatusClose"].ToString()));
                }
                // ReleaseState "0" keeps only RFQ/vendor rows with no quotation yet, and "2" keeps
                // only rows that have one. Any other non-blank value adds no condition at all.
                if (!string.IsNullOrWhiteSpace(jObject["ReleaseState"].ToString()))
                {
                    if (jObject["ReleaseState"].ToString() == "0")
                    {

                        builder22.Append(" and isnull(g.QUOTATIONCODE, '') = ''");
                    }
                    else
                    {
                        if (jObject["ReleaseState"].ToString() == "2")
                        {
                            builder22.Append(" and isnull(g.QUOTATIONCODE, '') <> ''");
                        }
                    }
                }
            }
            // Operators whose role is not "admin" are limited to the work points in their
            // Location. Location is placed into the SQL text as the IN list after trailing commas
            // are trimmed, so it must already hold a comma-separated list in a form SQL accepts.
            // For example, "A01,A02," becomes "A01,A02".
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                builder22.Append(" and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(new char[] { ',' }) + ")");
            }
            // Vendor roles see only rows whose vendor's name equals the operator's UserName, so
            // this scoping works by vendor name, not by vendor code.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor") || (OperatorProvider.Provider.GetCurrent().RoleEnCode == "TempVendor"))
            {
                builder22.Append(" and f.VenCode in (SELECT VenCode FROM LANTAVIAVendor where VenName =@UserName)");
                list.Add(new SqlParameter("@UserName", OperatorProvider.Provider.GetCurrent().UserName ?? string.Empty));
            }
            // jqgridparam is passed on by ref, so whatever the repository writes back into it
            // reaches the caller. The table declared at the top of the method is not what is
            // returned.
            return base.Repository().FindTablePageBySql(builder22.ToString(), list.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Returns a blank quotation form for one RFQ: one row per RFQ item, with empty price and
        /// memo fields and QUOSTATUS 'New'. Each row's ID is a fresh newid() on every call, so
        /// reloading the grid gives different IDs. SaveQuotation uses the ID it receives to decide
        /// between inserting and updating a detail row.
        /// </summary>
        public DataTable SelectOffer(string RFQCODE, ref Pagination jqgridparam, string WorkPoint)
        {

            DataTable table = new DataTable();
            List<DbParameter> list = new List<DbParameter>();
            // Looks up the vendor code from the user account at this work point. It is empty for
            // the user named admin and when no account matches. For a vendor-role operator, the
            // filter below then compares against that empty code.
            string venCode = GetVendorCode(WorkPoint);
            // The item type is turned into one of two labels depending on whether ITEMTYPE is
            // 'Real'. HASCOSTDETAILS null or 0 maps to one label, and any other value maps to the
            // other. The empty quote columns give the client a slot for each value that
            // SaveQuotation later reads back from the detail JSON.
            StringBuilder builder23 = new StringBuilder(" select newid() as ID, b.ID as EnquiryID, b.ITEMCODE, b.ITEMNAME as INVNAME,case when b.ITEMTYPE='Real' then '正式物料' else '临时物料' end as ITEMTYPE ,\r\n                            b.RFQITEMREFERCODE ,b.RFQITEMREFERCODE as RFQITEMREFERCODEName, d.InvUnit as UNIT,b.REFERPRICE ,'' as QUOPRICE ,'New' as QUOSTATUS,'' as COSTDETAILSREFERCODE,b.REQUESTQUANTITY,'' as VENDORREJECTREASON, '' as QUOBUYERPRICE,'' as VENDORMEMO,'' as LoadQUOPRICE,b.MEMO as PurchaseMEMO,\r\n\t\t\t\t\t\tcase when 	isnull(b.HASCOSTDETAILS,0)=0 then '否' else '是' end HASCOSTDETAILS,d.InvStd,'' as ADDITION1\r\n                            from ICSSORRFQ a \r\n                            left join  ICSSORRFQ2NORMALITEM b on a.RFQCODE=b.RFQCODE and a.workpoint=b.WorkPoint\r\n                            left join ICSSORRFQ2VENDOR  c on a.RFQCODE=c.RFQCODE and a.workpoint=b.WorkPoint\r\n                            left join ICSINVENTORY d on b.ITEMCODE=d.INVCODE and b.WorkPoint=d.WorkPoint\r\n                            LEFT JOIN dbo.LANTAVIAVendor e ON c.VENDORCODE=e.VenCode and a.workpoint=e.WorkPoint\r\n                            where a.RFQCODE=@RFQCODE");
            // Only roles whose code contains "Vendor" are narrowed to their own vendor line.
            // Buyers and admins see the items once per vendor row joined from ICSSORRFQ2VENDOR.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                builder23.Append(" and c.VENDORCODE=@VENDORCODE");
                list.Add(new SqlParameter("@VENDORCODE", venCode));
            }
            list.Add(new SqlParameter("@RFQCODE", RFQCODE ?? string.Empty));
            return base.Repository().FindTablePageBySql(builder23.ToString(), list.ToArray(), ref jqgridparam);
        }
        #region 报价界面
        /// <summary>
        /// Same blank form as SelectOffer, plus four empty cost-breakdown columns: Material,
        /// PROCESS, SurfaceTreatment and Other. These are the extra detail fields that
        /// SaveQuotationByYL reads and stores.
        /// </summary>
        public DataTable SelectOfferByYL(string RFQCODE, ref Pagination jqgridparam, string WorkPoint)
        {

            DataTable table = new DataTable();
            List<DbParameter> list = new List<DbParameter>();
          
            string venCode = GetVendorCode(WorkPoint);
            StringBuilder builder23 = new StringBuilder(" select newid() as ID, b.ID as EnquiryID, b.ITEMCODE, b.ITEMNAME as INVNAME,case when b.ITEMTYPE='Real' then '正式物料' else '临时物料' end as ITEMTYPE ,\r\n                            b.RFQITEMREFERCODE ,b.RFQITEMREFERCODE as RFQITEMREFERCODEName, d.InvUnit as UNIT,b.REFERPRICE ,'' as QUOPRICE , '' AS  Material,'' AS  PROCESS,'' AS  SurfaceTreatment,'' AS  Other,'New' as QUOSTATUS,'' as COSTDETAILSREFERCODE,b.REQUESTQUANTITY,'' as VENDORREJECTREASON, '' as QUOBUYERPRICE,'' as VENDORMEMO,'' as LoadQUOPRICE,b.MEMO as PurchaseMEMO,\r\n\t\t\t\t\t\tcase when 	isnull(b.HASCOSTDETAILS,0)=0 then '否' else '是' end HASCOSTDETAILS,d.InvStd,'' as ADDITION1\r\n                            from ICSSORRFQ a \r\n                            left join  ICSSORRFQ2NORMALITEM b on a.RFQCODE=b.RFQCODE and a.workpoint=b.WorkPoint\r\n                            left join ICSSORRFQ2VENDOR  c on a.RFQCODE=c.RFQCODE and a.workpoint=b.WorkPoint\r\n                            left join ICSINVENTORY d on b.ITEMCODE=d.INVCODE and b.WorkPoint=d.WorkPoint\r\n                            LEFT JOIN dbo.LANTAVIAVendor e ON c.VENDORCODE=e.VenCode and a.workpoint=e.WorkPoint\r\n                            where a.RFQCODE=@RFQCODE");
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                builder23.Append(" and c.VENDORCODE=@VENDORCODE");
                list.Add(new SqlParameter("@VENDORCODE", venCode));
            }
            list.Add(new SqlParameter("@RFQCODE", RFQCODE ?? string.Empty));
            return base.Repository().FindTablePageBySql(builder23.ToString(), list.ToArray(), ref jqgridparam);
        }
        #endregion
        /// <summary>
        /// Reloads the lines of an existing quotation for editing. Here ID is the stored detail
        /// row's own ID, so sending it back through SaveQuotation takes the UPDATE branch instead
        /// of inserting. LoadQUOPRICE repeats QUOPRICE, which lets the client keep the loaded price
        /// beside the edited one.
        /// </summary>
        public DataTable SecondSelectOffer(string RFQCODE, string QUOTATIONCODE, ref Pagination jqgridparam)
        {
            DataTable table = new DataTable();
            List<DbParameter> list = new List<DbParameter>();

            StringBuilder builder24 = new StringBuilder("select \r\n                            b.ID as ID,\r\n                            c.ID as EnquiryID, \r\n                            b.ITEMCODE, b.ITEMNAME as INVNAME,\r\n                            c.RFQITEMREFERCODE ,c.RFQITEMREFERCODE  as RFQITEMREFERCODEName, d.InvUnit as UNIT,b.REFERPRICE ,b.QUOPRICE, b.QUOPRICE as LoadQUOPRICE , b.COSTDETAILSREFERCODE,b.REQUESTQUANTITY, b.QUOBUYERPRICE ,b.COSTDETAILSREFERCODE as COSTDETAILSREFERCODEName,b.VENDORMEMO,c.MEMO as PurchaseMEMO\r\n                             ,b.QUOSTATUS,case when 	isnull(c.HASCOSTDETAILS,0)=0 then '否' else '是' end HASCOSTDETAILS\r\n                            ,b.ADDITION1\r\n                            from ICSSORQUOTATION a\r\n                            left join ICSSORQUODETAILNORMAL b on a.QUOTATIONCODE=b.QUOTATIONCODE and a.WorkPoint=b.WorkPoint\r\n                            left join ICSSORRFQ2NORMALITEM c on b.RFQCODE=c.RFQCODE and b.ITEMCODE=c.ITEMCODE and a.WorkPoint=c.WorkPoint\r\n                            left join ICSINVENTORY d on b.ITEMCODE=d.INVCODE and b.WorkPoint=d.WorkPoint\r\n                            LEFT JOIN dbo.LANTAVIAVendor e ON a.VENDORCODE=e.VenCode and a.workpoint=e.WorkPoint\r\n                            where a.RFQCODE=@RFQCODE and a.QUOTATIONCODE=@QUOTATIONCODE");
            // Unlike SelectOffer, the vendor filter here takes VenCode straight from the current
            // operator instead of looking it up through GetVendorCode.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                builder24.Append(" and a.VENDORCODE=@VENDORCODE");
                list.Add(new SqlParameter("@VENDORCODE", OperatorProvider.Provider.GetCurrent().VenCode ?? string.Empty));
            }
            list.Add(new SqlParameter("@RFQCODE", RFQCODE ?? string.Empty));
            list.Add(new SqlParameter("@QUOTATIONCODE", QUOTATIONCODE ?? string.Empty));

            return base.Repository().FindTablePageBySql(builder24.ToString(), list.ToArray(), ref jqgridparam);
        }
        #region 报价
        /// <summary>
        /// Variant of SecondSelectOffer that also returns the stored Material, PROCESS,
        /// SurfaceTreatment and Other values written by SaveQuotationByYL.
        /// </summary>
        public DataTable SecondSelectOfferByYL(string RFQCODE, string QUOTATIONCODE, ref Pagination jqgridparam)
        {
            DataTable table = new DataTable();
            List<DbParameter> list = new List<DbParameter>();
         

            StringBuilder builder24 = new StringBuilder("select \r\n                            b.ID as ID,\r\n                            c.ID as EnquiryID, \r\n                            b.ITEMCODE, b.ITEMNAME as INVNAME,\r\n                            c.RFQITEMREFERCODE ,c.RFQITEMREFERCODE  as RFQITEMREFERCODEName, d.InvUnit as UNIT,b.REFERPRICE ,b.QUOPRICE, b.QUOPRICE as LoadQUOPRICE , b.COSTDETAILSREFERCODE,b.REQUESTQUANTITY, b.QUOBUYERPRICE ,b.COSTDETAILSREFERCODE as COSTDETAILSREFERCODEName,b.VENDORMEMO,c.MEMO as PurchaseMEMO\r\n                             ,b.QUOSTATUS,case when 	isnull(c.HASCOSTDETAILS,0)=0 then '否' else '是' end HASCOSTDETAILS\r\n                            ,b.ADDITION1,b.Material AS  Material,b.PROCESS AS  PROCESS,b.SurfaceTreatment AS  SurfaceTreatment, b.Other AS  Other\r\n                            from ICSSORQUOTATION a\r\n                            left join ICSSORQUODETAILNORMAL b on a.QUOTATIONCODE=b.QUOTATIONCODE and a.WorkPoint=b.WorkPoint\r\n                            left join ICSSORRFQ2NORMALITEM c on b.RFQCODE=c.RFQCODE and b.ITEMCODE=c.ITEMCODE and a.WorkPoint=c.WorkPoint\r\n                            left join ICSINVENTORY d on b.ITEMCODE=d.INVCODE and b.WorkPoint=d.WorkPoint\r\n                            LEFT JOIN dbo.LANTAVIAVendor e ON a.VENDORCODE=e.VenCode and a.workpoint=e.WorkPoint\r\n                            where a.RFQCODE=@RFQCODE and a.QUOTATIONCODE=@QUOTATIONCODE");
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                builder24.Append(" and a.VENDORCODE=@VENDORCODE");
                list.Add(new SqlParameter("@VENDORCODE", OperatorProvider.Provider.GetCurrent().VenCode ?? string.Empty));
            }
            list.Add(new SqlParameter("@RFQCODE", RFQCODE ?? string.Empty));
            list.Add(new SqlParameter("@QUOTATIONCODE", QUOTATIONCODE ?? string.Empty));

            return base.Repository().FindTablePageBySql(builder24.ToString(), list.ToArray(), ref jqgridparam);
        }
        #endregion
        /// <summary>
        /// Returns the header data for a quotation form: RFQ name, purchasing group name and
        /// contact, vendor terms, currency and attachment name. The joins here do not compare
        /// WorkPoint, so rows for the same RFQ code at other work points can join in. DISTINCT
        /// collapses the repeats caused by the item and quotation joins.
        /// </summary>
        public DataTable GetTxtInfo(string RFQCODE)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            string sql= @"SELECT DISTINCT a.RFQCODE,a.RFQNAME,a.PURCHUGCODE,b.ITEMTYPE ,
                            g.F_FullName AS PURCHUGNAME,h.F_ItemName AS PURCHUGCONECT,d.VENDORCODE,e.VenName cVenName,d.VENDORTYPE ,b.CURRENCY,d.TAXRATE,d.PAYMENTCONDITION,a.MEMO  ,b.COMPANYCODE  
                            ,a.HASCOSTDETAILS,a.FileName
                            FROM dbo.ICSSORRFQ a 
                            LEFT JOIN ICSSORRFQ2NORMALITEM b ON a.RFQCODE=b.RFQCODE
                            --left join dbo.ICSPURCHUG c on a.PURCHUGCODE=c.PURCHUGCODE 
                            LEFT JOIN dbo.ICSSORRFQ2VENDOR d ON a.RFQCODE=d.RFQCODE
                            LEFT JOIN LANTAVIAVendor e ON d.VENDORCODE=e.VenCode 
                            LEFT JOIN ICSSORQUOTATION f ON a.RFQCODE=f.RFQCODE
							LEFT JOIN dbo.Sys_SRM_Items g ON a.purchugcode=g.F_EnCode
							LEFT JOIN dbo.Sys_SRM_ItemsDetail h ON g.F_Id=h.F_ItemId AND a.PURTeam=h.F_ItemCode
                            WHERE  a.RFQCODE=@RFQCODE";
            parameters.Add(new SqlParameter("@RFQCODE", RFQCODE ?? string.Empty));
                            // For vendor roles, rows are narrowed to vendors whose name equals the
                            // operator's UserName, in the same way as GetGridJson.
                            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
                            {
                                sql +=" and e.VenCode in (SELECT VenCode FROM LANTAVIAVendor where VenName =@UserName)";
                                parameters.Add(new SqlParameter("@UserName", OperatorProvider.Provider.GetCurrent().UserName ?? string.Empty));
                            }
            DataTable table = SqlHelper.GetDataTableBySql(sql, parameters.ToArray());
            return table;
        }
        /// <summary>
        /// Builds a quotation number from the RFQ code. RFQCODE must be at least six characters
        /// long: a shorter string makes Substring throw ArgumentOutOfRangeException, and null
        /// throws NullReferenceException.
        /// </summary>
        public string GetQuotationNo(string RFQCODE, string WorkPoint)
        {
            // Keeps only the last six characters. For example, "XJ000123456" becomes "123456", and
            // that becomes the prefix handed to the serial procedure.
            RFQCODE = RFQCODE.Substring(RFQCODE.Length - 6);
            string pre = RFQCODE;
            // The stored procedure is given the table and column, so it can look at existing
            // QUOTATIONCODE values, along with the prefix and a number length of 3. The fixed
            // "BJD" is added in front of whatever string the procedure returns.
            string str3 = "BJD" + this.GetCode(WorkPoint, "ICSSORQUOTATION", "QUOTATIONCODE", pre, 3);
            return str3;
        }
        /// <summary>
        /// Records a vendor attachment file name on a quotation. The UPDATE matches on
        /// QUOTATIONCODE alone, so every quotation row with that code is changed whatever its
        /// WorkPoint. The return value is passed through from SqlHelper.CmdExecuteNonQueryLi
        /// unchanged.
        /// </summary>
        public int UpLoadFile(string FileName, string QuotationNo)
        {
            DataTable table = new DataTable();
            string location = OperatorProvider.Provider.GetCurrent().Location;
            string str2 = "";
            str2 = str2 + "update ICSSORQUOTATION set GYSFile=@GYSFile\r\n                                   where QUOTATIONCODE=@QUOTATIONCODE";
            str2 = str2 + "\r\n";
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@GYSFile", FileName ?? string.Empty),
                new SqlParameter("@QUOTATIONCODE", QuotationNo ?? string.Empty)
            };
            return SqlHelper.CmdExecuteNonQueryLi(str2, parameters);
        }
        /// <summary>
        /// Runs the serial-code stored procedure and returns the first cell of its first result
        /// row. If the procedure returns no rows, Rows[0] throws IndexOutOfRangeException.
        /// </summary>
        private string GetCode(string workPointCode, string tbName, string colName, string Pre, int numLen)
        {
            string mySql = "EXEC Addins_GetSerialCode @WorkPointCode,@TbName,@ColName,@Pre,@NumLen";
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@WorkPointCode", workPointCode ?? string.Empty),
                new SqlParameter("@TbName", tbName ?? string.Empty),
                new SqlParameter("@ColName", colName ?? string.Empty),
                new SqlParameter("@Pre", Pre ?? string.Empty),
                new SqlParameter("@NumLen", numLen)
            };
            DataTable dt = SqlHelper.GetDataTableBySql(mySql, parameters);
            return dt.Rows[0][0].ToString();
        }
        /// <summary>
        /// Returns the vendors invited to an RFQ for a drop-down list. The first SELECT adds one
        /// blank row, so the list always starts with an empty choice.
        /// </summary>
        public DataTable GetVendor(string RFQCODE)
        {
            string location = OperatorProvider.Provider.GetCurrent().Location;
            string queryString = "";
            queryString = @"select '' as VENDORCODE,'' as  cVenName
                                union all
                                select VENDORCODE,b.cVenName from dbo.ICSSORRFQ2VENDOR a
                                left join dbo.LANTAVIAVendor b on a.VENDORCODE=b.cVenCode
                                 WHERE VENDORCODE<>'' and  RFQCODE=@RFQCODE";
            string str3 = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            if (str3 != "admin")
            {
                // This condition is appended after the UNION ALL, so it joins only the second
                // SELECT's WHERE and the blank row always stays. Because it tests b.WorkPoint on a
                // left-joined table, invited vendors with no matching vendor record are dropped
                // for non-admin operators.
                queryString = queryString + " and b.WorkPoint in (" + location.TrimEnd(new char[] { ',' }) + ")";
            }

            DataTable table = SqlHelper.GetDataTableBySql(queryString, new SqlParameter[] { new SqlParameter("@RFQCODE", RFQCODE ?? string.Empty) });
            return table;
        }
        /// <summary>
        /// Returns the code, name and VENDORTYPE of one vendor's invitation on one RFQ. The vendor
        /// record is left-joined, so the row can come back with a null name.
        /// </summary>
        public DataTable GetcVenName(string VenCode, string RFQCODE)
        {
            string location = OperatorProvider.Provider.GetCurrent().Location;
            string queryString = "";
            queryString = @" select VENDORCODE,b.cVenName,a.VENDORTYPE from ICSSORRFQ2VENDOR a
                                 left join dbo.LANTAVIAVendor b on a.VENDORCODE=b.cVenCode
                                 where  a.VENDORCODE=@VENDORCODE and  RFQCODE=@RFQCODE";

            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@VENDORCODE", VenCode ?? string.Empty),
                new SqlParameter("@RFQCODE", RFQCODE ?? string.Empty)
            };
            DataTable table = SqlHelper.GetDataTableBySql(queryString, parameters);
            return table;
        }   
        #region 重新定义供应商保存方法
        /// <summary>
        /// Saves one or more quotations from the client. keyValue is a JSON array of header
        /// objects, and each header carries a Details array of lines. Every header and line adds
        /// SQL text to a single batch, with all values bound as parameters, and the whole batch is
        /// run in one call. An empty return string means success. Otherwise the return holds a
        /// fixed failure message or an exception message.
        /// </summary>
        public string SaveQuotation(string keyValue)
        {
            string str = "";
            string sql = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();
            // The cast requires the top-level JSON to be an array. Any other JSON shape fails with
            // InvalidCastException before any SQL runs.
            JArray array = (JArray)JsonConvert.DeserializeObject(keyValue); 
            string userId = OperatorProvider.Provider.GetCurrent().UserCode;
            string usrname = OperatorProvider.Provider.GetCurrent().UserName;
            // Each array element must be a JSON object. Every header key read below, such as MEMO,
            // COMPANYCODE, QuotationNo, RFQCODE, VENDORCODE, Description, WorkPoint, GYSFile and
            // Details, must be present, or the ToString call on the null value throws.
            foreach (JObject jObject in (IEnumerable)array)
            {
                // The header is an upsert keyed on QUOTATIONCODE plus WorkPoint. A new row takes
                // the header MEMO as BUYERMEMO and Description as VENDORMEMO. An existing row only
                // has its vendor memo, log fields and GYSFile refreshed, and its creator and RFQ
                // fields are left as they were.
                sql = sql + "  \r\n                           IF NOT EXISTS(SELECT * FROM dbo.ICSSORQUOTATION WHERE QUOTATIONCODE={4} and WorkPoint = {8})\r\n                            BEGIN\r\n                                INSERT INTO dbo.ICSSORQUOTATION \r\n                                (\r\n                                 ID,  BUYERMEMO,COMPANYCODE,CREATEDATE,CREATETIME,CREATEUSER,LOGDATE,LOGTIME, LOGUSER, PROCESSDATE, QUOTATIONCODE,\r\n\t\t\t\t\t\t\t\t  QUOTEDATE,RFQCODE, VENDORCODE,VENDORMEMO,WorkPoint,GYSFile\r\n                                )\r\n                                VALUES \r\n                                (newid(),{0},{1},getdate(),getdate(),{2},getdate(),getdate(),{3},getdate(),{4},getdate(),{5},{6},{7},{8},{9})\r\n                            END\r\n                                ELSE\r\n                            BEGIN\r\n                                UPDATE dbo.ICSSORQUOTATION\r\n                                SET VENDORMEMO={7},LOGDATE=getdate(),LOGTIME=getdate(),LOGUSER={3}, WorkPoint={8},GYSFile={9}\r\n                                WHERE QUOTATIONCODE={4} and WorkPoint = {8}\r\n                            END   ";
                // string.Format runs over the whole accumulated batch each time, which works only
                // because earlier text has already been formatted and holds @P names, not braces.
                // Each placeholder becomes a new parameter name in call order. For example, the
                // first header takes @P0 to @P9, with userId bound twice as @P2 and @P3.
                sql = string.Format(sql, AddParameter(parameters, jObject["MEMO"].ToString()), AddParameter(parameters, jObject["COMPANYCODE"].ToString()), AddParameter(parameters, userId), AddParameter(parameters, userId), AddParameter(parameters, jObject["QuotationNo"].ToString()), AddParameter(parameters, jObject["RFQCODE"].ToString()), AddParameter(parameters, jObject["VENDORCODE"].ToString()), AddParameter(parameters, jObject["Description"].ToString()), AddParameter(parameters, jObject["WorkPoint"].ToString()), AddParameter(parameters, jObject["GYSFile"].ToString()));
                // Details is read as text and parsed again. This works whether the client sends a
                // nested JSON array or a string holding JSON, but the result must be an array.
                JArray jSon2 = (JArray)JsonConvert.DeserializeObject(jObject["Details"].ToString());
                foreach (JObject obj3 in jSon2)
                {
                    // Detail lines are upserted by ID alone. An ID from SelectOffer's newid()
                    // inserts a new row, and an ID from SecondSelectOffer updates the existing
                    // line's price, memo, cost-detail reference and ADDITION1. Placeholder {16} is
                    // not used here.
                    sql = sql + "   IF NOT EXISTS(SELECT * FROM dbo.ICSSORQUODETAILNORMAL WHERE  ID={0})\r\n                              BEGIN\r\n                                    INSERT INTO dbo.ICSSORQUODETAILNORMAL \r\n                                  (\r\n                                     ID, BUYERMEMO, COMPANYCODE, COSTDETAILSREFERCODE, CREATEDATE,           CREATETIME,CREATEUSER,ITEMCODE,ITEMNAME,                                                      LOGDATE,LOGTIME,LOGUSER,QUOBUYERPRICE,QUOPRICE,QUOTATIONCODE,\r\n                                 QUOTEDATE,REQUESTQUANTITY,RFQCODE,UNIT,VENDORMEMO, WorkPoint,ADDITION1\r\n                                  )\r\n                                  VALUES \r\n                                  ({0},{1},{2},{3},getdate(),\r\n                                    getdate(),{4},{5},{6}\r\n                                    ,getdate(),getdate(),{7},{8},{9},{10},\r\n                                    getdate(),{11},{12},{13},{14},{15},{17})\r\n                              END\r\n                                ELSE\r\n                             BEGIN\r\n                                UPDATE dbo.ICSSORQUODETAILNORMAL\r\n                                SET QUOPRICE={9},LOGDATE=getdate(),LOGTIME=getdate(),LOGUSER={7},QUOTEDATE=getdate(),WorkPoint={15},COSTDETAILSREFERCODE={3},VENDORMEMO={14},ADDITION1={17}\r\n                                WHERE ID={0}\r\n                             END ";
                    // A history row is added on every save, for both inserts and updates. Saving
                    // the same quotation three times therefore leaves three price rows per line,
                    // each linked to the detail ID and the EnquiryID.
                    sql = sql + "   INSERT INTO dbo.LANTAVIAQuoteHistory \r\n                                (\r\n                                    ID, QuotationID, EnquiryID, Price, CreateUser, CreateTime,WorkPoint\r\n                                )\r\n                                VALUES \r\n                                (newid(),{0},{16},{9},{4},getdate(),{15})";
                    // The 18 values map by position to {0} through {17}, so this array's order
                    // must match the placeholders in the two templates above. A blank QUOPRICE is
                    // stored as 0m. Any other text goes through Convert.ToDecimal using the
                    // current culture, and a non-number throws FormatException, which is raised
                    // before the try block and so is not caught by it.
                    sql = string.Format(sql, new object[] { AddParameter(parameters, obj3["ID"].ToString()), AddParameter(parameters, jObject["MEMO"].ToString()), AddParameter(parameters, jObject["COMPANYCODE"].ToString()), AddParameter(parameters, obj3["COSTDETAILSREFERCODE"].ToString()), AddParameter(parameters, userId), AddParameter(parameters, obj3["ITEMCODE"].ToString()), AddParameter(parameters, obj3["INVNAME"].ToString()), AddParameter(parameters, userId), AddParameter(parameters, obj3["QUOBUYERPRICE"].ToString()), AddParameter(parameters, (obj3["QUOPRICE"].ToString() == "") ? 0m : Convert.ToDecimal(obj3["QUOPRICE"].ToString())), AddParameter(parameters, jObject["QuotationNo"].ToString()), AddParameter(parameters, obj3["REQUESTQUANTITY"].ToString()), AddParameter(parameters, jObject["RFQCODE"].ToString()), AddParameter(parameters, obj3["UNIT"].ToString()), AddParameter(parameters, obj3["VENDORMEMO"].ToString()), AddParameter(parameters, jObject["WorkPoint"].ToString()), AddParameter(parameters, obj3["EnquiryID"].ToString()), AddParameter(parameters, obj3["ADDITION1"].ToString()) });
                }
            }
            try
            {
                // A positive result leaves str empty, and the caller treats that as success. A
                // result of zero or less gives the fixed failure message. Exceptions from the
                // database call are caught and their message is returned instead of being thrown.
                if (SqlHelper.CmdExecuteNonQueryLi(sql, parameters.ToArray()) > 0)
                {
                }
                else
                {
                    str = "发布报价失败!";
                }
            }
            catch (Exception exception)
            {
                str = exception.Message;
            }
           
            return str;
        }
        #endregion
        /// <summary>
        /// Same batch-building flow as SaveQuotation. Each detail line also stores the four
        /// cost-breakdown fields Material, PROCESS, SurfaceTreatment and Other, bound as
        /// placeholders {18} to {21}. All four keys must be present in every detail object.
        /// </summary>
        public string SaveQuotationByYL(string keyValue)
        {
            string str = "";
            string sql = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();
            JArray array = (JArray)JsonConvert.DeserializeObject(keyValue);
            string userId = OperatorProvider.Provider.GetCurrent().UserCode;
            string usrname = OperatorProvider.Provider.GetCurrent().UserName;
            foreach (JObject jObject in (IEnumerable)array)
            {
                sql = sql + "  \r\n                           IF NOT EXISTS(SELECT * FROM dbo.ICSSORQUOTATION WHERE QUOTATIONCODE={4} and WorkPoint = {8})\r\n                            BEGIN\r\n                                INSERT INTO dbo.ICSSORQUOTATION \r\n                                (\r\n                                 ID,  BUYERMEMO,COMPANYCODE,CREATEDATE,CREATETIME,CREATEUSER,LOGDATE,LOGTIME, LOGUSER, PROCESSDATE, QUOTATIONCODE,\r\n\t\t\t\t\t\t\t\t  QUOTEDATE,RFQCODE, VENDORCODE,VENDORMEMO,WorkPoint,GYSFile\r\n                                )\r\n                                VALUES \r\n                                (newid(),{0},{1},getdate(),getdate(),{2},getdate(),getdate(),{3},getdate(),{4},getdate(),{5},{6},{7},{8},{9})\r\n                            END\r\n                                ELSE\r\n                            BEGIN\r\n                                UPDATE dbo.ICSSORQUOTATION\r\n                                SET VENDORMEMO={7},LOGDATE=getdate(),LOGTIME=getdate(),LOGUSER={3}, WorkPoint={8},GYSFile={9}\r\n                                WHERE QUOTATIONCODE={4} and WorkPoint = {8}\r\n                            END   ";
                sql = string.Format(sql, AddParameter(parameters, jObject["MEMO"].ToString()), AddParameter(parameters, jObject["COMPANYCODE"].ToString()), AddParameter(parameters, userId), AddParameter(parameters, userId), AddParameter(parameters, jObject["QuotationNo"].ToString()), AddParameter(parameters, jObject["RFQCODE"].ToString()), AddParameter(parameters, jObject["VENDORCODE"].ToString()), AddParameter(parameters, jObject["Description"].ToString()), AddParameter(parameters, jObject["WorkPoint"].ToString()), AddParameter(parameters, jObject["GYSFile"].ToString()));
                JArray jSon2 = (JArray)JsonConvert.DeserializeObject(jObject["Details"].ToString());
                foreach (JObject obj3 in jSon2)
                {
                    // A blank breakdown value is stored as the string "0" instead of an empty
                    // value, so an untouched field saves as zero. A non-blank value is passed
                    // through as text and is not converted here.
                    string material = obj3["Material"].ToString() == "" ? "0" : obj3["Material"].ToString();
                    string process = obj3["PROCESS"].ToString() == "" ? "0" : obj3["PROCESS"].ToString();
                    string surfaceTreatment = obj3["SurfaceTreatment"].ToString() == "" ? "0" : obj3["SurfaceTreatment"].ToString();
                    string other = obj3["Other"].ToString() == "" ? "0" : obj3["Other"].ToString();
                    // Both the INSERT and the UPDATE branches write the four breakdown columns, so
                    // editing an existing line through this method overwrites them. Saving the
                    // same line through SaveQuotation leaves them unchanged.
                    sql = sql + "   IF NOT EXISTS(SELECT * FROM dbo.ICSSORQUODETAILNORMAL WHERE  ID={0})\r\n                              BEGIN\r\n                                    INSERT INTO dbo.ICSSORQUODETAILNORMAL \r\n                                  (\r\n                                     ID, BUYERMEMO, COMPANYCODE, COSTDETAILSREFERCODE, CREATEDATE,           CREATETIME,CREATEUSER,ITEMCODE,ITEMNAME,                                                      LOGDATE,LOGTIME,LOGUSER,QUOBUYERPRICE,QUOPRICE,QUOTATIONCODE,\r\n                                 QUOTEDATE,REQUESTQUANTITY,RFQCODE,UNIT,VENDORMEMO, WorkPoint,ADDITION1,Material,PROCESS,SurfaceTreatment,Other\r\n                                  )\r\n                                  VALUES \r\n                                  ({0},{1},{2},{3},getdate(),\r\n                                    getdate(),{4},{5},{6}\r\n                                    ,getdate(),getdate(),{7},{8},{9},{10},\r\n                                    getdate(),{11},{12},{13},{14},{15},{17},{18},{19},{20},{21})\r\n                              END\r\n                                ELSE\r\n                             BEGIN\r\n                                UPDATE dbo.ICSSORQUODETAILNORMAL\r\n                                SET QUOPRICE={9},LOGDATE=getdate(),LOGTIME=getdate(),LOGUSER={7},QUOTEDATE=getdate(),WorkPoint={15},COSTDETAILSREFERCODE={3},VENDORMEMO={14},ADDITION1={17},Material={18},PROCESS={19},SurfaceTreatment={20},Other={21}\r\n                                WHERE ID={0}\r\n                             END ";
                    sql = sql + "   INSERT INTO dbo.LANTAVIAQuoteHistory \r\n                                (\r\n                                    ID, QuotationID, EnquiryID, Price, CreateUser, CreateTime,WorkPoint\r\n                                )\r\n                                VALUES \r\n                                (newid(),{0},{16},{9},{4},getdate(),{15})";
                    // The array has 22 entries for {0} to {21}. The last four must stay in the
                    // order Material, PROCESS, SurfaceTreatment, Other to match the column lists
                    // above.
                    sql = string.Format(sql, new object[] { AddParameter(parameters, obj3["ID"].ToString()), AddParameter(parameters, jObject["MEMO"].ToString()), AddParameter(parameters, jObject["COMPANYCODE"].ToString()), AddParameter(parameters, obj3["COSTDETAILSREFERCODE"].ToString()), AddParameter(parameters, userId), AddParameter(parameters, obj3["ITEMCODE"].ToString()), AddParameter(parameters, obj3["INVNAME"].ToString()), AddParameter(parameters, userId), AddParameter(parameters, obj3["QUOBUYERPRICE"].ToString()), AddParameter(parameters, (obj3["QUOPRICE"].ToString() == "") ? 0m : Convert.ToDecimal(obj3["QUOPRICE"].ToString())), AddParameter(parameters, jObject["QuotationNo"].ToString()), AddParameter(parameters, obj3["REQUESTQUANTITY"].ToString()), AddParameter(parameters, jObject["RFQCODE"].ToString()), AddParameter(parameters, obj3["UNIT"].ToString()), AddParameter(parameters, obj3["VENDORMEMO"].ToString()), AddParameter(parameters, jObject["WorkPoint"].ToString()), AddParameter(parameters, obj3["EnquiryID"].ToString()), AddParameter(parameters, obj3["ADDITION1"].ToString()), AddParameter(parameters, material), AddParameter(parameters, process), AddParameter(parameters, surfaceTreatment), AddParameter(parameters, other) });
                }
            }
            try
            {
                if (SqlHelper.CmdExecuteNonQueryLi(sql, parameters.ToArray()) > 0)
                {
                }
                else
                {
                    str = "发布报价失败!";
                }
            }
            catch (Exception exception)
            {
                str = exception.Message;
            }

            return str;
        }
        /// <summary>
        /// Adds a value to the batch's parameter list and returns the name to put into the SQL. The
        /// name comes from the current list count, so names stay unique for as long as the same
        /// list is used for one whole batch.
        /// </summary>
        private static string AddParameter(List<SqlParameter> parameters, object value)
        {
            // For example, with 27 parameters already in the list the new name is "@P27", and the
            // list then holds 28 entries.
            string name = "@P" + parameters.Count;
            // A null value is stored as an empty string, not as DBNull.
            parameters.Add(new SqlParameter(name, value ?? string.Empty));
            return name;
        }
        /// <summary>
        /// Returns the header data for an existing quotation, with the vendor's terms and memo. The
        /// WHERE on g.QUOTATIONCODE keeps only RFQ rows that actually have that quotation. Joining
        /// vendor terms on g.VENDORCODE picks the invitation of the vendor who made this quotation.
        /// </summary>
        public DataTable SecondGetTxtInfo(string RFQCODE, string QUOTATIONCODE)
        {
            DataTable table = new DataTable();
            List<DbParameter> list = new List<DbParameter>();
            List<SqlParameter> parameters = new List<SqlParameter>();
            string sql = @"	select distinct a.RFQCODE,a.RFQNAME,a.PURCHUGCODE,b.ITEMTYPE  ,
                            c.PURCHUGNAME ,c.PURCHUGCONECT ,d.VENDORCODE,e.VenName cVenName,d.VENDORTYPE ,b.CURRENCY,d.TAXRATE,d.PAYMENTCONDITION,a.MEMO  ,b.COMPANYCODE  ,
							g.VENDORMEMO,g.QUOTATIONCODE,g.QUOTEDATE,a.HASCOSTDETAILS
                            from dbo.ICSSORRFQ a 
                            left join ICSSORRFQ2NORMALITEM b on a.RFQCODE=b.RFQCODE and a.workpoint=b.WorkPoint
							left join ICSSORQUOTATION g on a.RFQCODE=g.RFQCODE and a.workpoint=g.WorkPoint
                            left join dbo.ICSPURCHUG c on a.PURCHUGCODE=c.PURCHUGCODE and a.workpoint=c.WorkPoint
                            left join dbo.ICSSORRFQ2VENDOR d on a.RFQCODE=d.RFQCODE and a.workpoint=d.WorkPoint and g.VENDORCODE=d.VENDORCODE
                            left join LANTAVIAVendor e on d.VENDORCODE=e.VenCode  and a.workpoint=e.WorkPoint
                            left join ICSSORQUOTATION f on a.RFQCODE=f.RFQCODE and a.workpoint=f.WorkPoint
                            where a.RFQCODE=@RFQCODE and g.QUOTATIONCODE=@QUOTATIONCODE  ";
            // For vendor roles, rows are narrowed by vendor name against UserName, in the same way
            // as GetTxtInfo.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                sql += " and e.VenCode in (SELECT VenCode FROM LANTAVIAVendor where VenName =@UserName)";
                parameters.Add(new SqlParameter("@UserName", OperatorProvider.Provider.GetCurrent().UserName ?? string.Empty));
            }
            parameters.Add(new SqlParameter("@RFQCODE", RFQCODE ?? string.Empty));
            parameters.Add(new SqlParameter("@QUOTATIONCODE", QUOTATIONCODE ?? string.Empty));
            return SqlHelper.GetDataTableBySql(sql, parameters.ToArray());
        }
      /// <summary>
      /// Returns the attachment name the current vendor stored on a quotation, filtered by the
      /// operator's own VenCode. An operator without a VenCode is compared against an empty string.
      /// </summary>
      public  DataTable GetVenDorFileTB(string QUOTATIONCODE)
        {
            string VenDorCode = OperatorProvider.Provider.GetCurrent().VenCode;
            DataTable dt=new DataTable();
            string sql = @"SELECT GYSFile FROM ICSSORQUOTATION WHERE QUOTATIONCODE=@QUOTATIONCODE and VENDORCODE=@VENDORCODE";
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@QUOTATIONCODE", QUOTATIONCODE ?? string.Empty),
                new SqlParameter("@VENDORCODE", VenDorCode ?? string.Empty)
            };
            dt = SqlHelper.GetDataTableBySql(sql, parameters);
            return dt;
        }
        /// <summary>
        /// Returns the RFQ's own Filename by joining the quotation to its RFQ. The lookup is keyed
        /// by quotation code and the current operator's VenCode, so a vendor only reaches RFQ files
        /// through its own quotations.
        /// </summary>
        public DataTable GetSORRVenDorFile(string QUOTATIONCODE)
        {
            string VenDorCode = OperatorProvider.Provider.GetCurrent().VenCode;
            DataTable dt = new DataTable();
            string sql = @"SELECT Filename FROM ICSSORQUOTATION  a
                           LEFT JOIN  ICSSORRFQ b ON a.RFQCODE=b.RFQCODE WHERE
                           QUOTATIONCODE=@QUOTATIONCODE and VENDORCODE=@VENDORCODE";
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@QUOTATIONCODE", QUOTATIONCODE ?? string.Empty),
                new SqlParameter("@VENDORCODE", VenDorCode ?? string.Empty)
            };
            dt = SqlHelper.GetDataTableBySql(sql, parameters);
            return dt;
        }
       /// <summary>
       /// 根据询价单编号获取 供应商附件
       /// </summary>
       /// <param name="rfqno">询价单编号</param>
       /// <returns></returns>
        public DataTable GetVenDorFileSSOR(string rfqno)
        {
            DataTable dt = new DataTable();
            // Returns one row per quotation on the RFQ, with the vendor code, the stored file and
            // the login account. An RFQ with no quotations still returns one row holding nulls. A
            // vendor with several user accounts appears once per account.
            string sql = @"
							SELECT b.GYSFile,b.VENDORCODE,b.QUOTATIONCODE,c.F_Account FROM LantaViaSORRFQ a
                           LEFT JOIN ICSSORQUOTATION b ON a.RFQCODE=b.RFQCODE AND a.workpoint=b.WorkPoint
						   left join Sys_SRM_User c on b.VENDORCODE=c.F_VenCode
                           WHERE a.RFQCODE=@RFQCODE";
            dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@RFQCODE", rfqno ?? string.Empty) });
            return dt;
        }
        #region 添加方法
        /// <summary>
        /// Finds the vendor code linked to the current user's account at one work point. Only the
        /// user whose UserName is "admin" is skipped. The first matching row wins, and an empty
        /// string comes back when nothing matches or the vendor record is missing.
        /// </summary>
        public string GetVendorCode(string WorkPoint)
        {
            string sql = string.Empty;
            string resultCode=string.Empty;
            string user = OperatorProvider.Provider.GetCurrent().UserName;
            string userid = OperatorProvider.Provider.GetCurrent().UserCode;
            if (user != "admin")
            {
                // The account is matched by UserCode, not UserName. The location must equal the
                // given WorkPoint exactly.
                sql = @"select b.VenCode cVenCode from Sys_SRM_User a
                        left join LANTAVIAVendor b on a.F_VenCode=b.VenCode
                        where F_Account=@F_Account and a.F_Location=@F_Location";
                SqlParameter[] parameters = new SqlParameter[]
                {
                    new SqlParameter("@F_Account", userid ?? string.Empty),
                    new SqlParameter("@F_Location", WorkPoint ?? string.Empty)
                };
                DataTable dt = SqlHelper.GetDataTableBySql(sql, parameters);
                if (dt.Rows.Count > 0)
                {
                    resultCode = dt.Rows[0]["cVenCode"].ToString();
                }
            }
            return resultCode;
        }
        /// <summary>
        /// Returns item rows for an Excel quotation template, using fixed display headers. The two
        /// empty columns, price and delivery time, are left for the vendor to fill in. The four
        /// cost-breakdown columns carry any values already quoted.
        /// </summary>
        public DataTable GetPOListExport(string RFQCODE, string WorkPoint)
        {
            string venCode = GetVendorCode(WorkPoint);
            List<DbParameter> list = new List<DbParameter>();
            List<SqlParameter> parameters = new List<SqlParameter>();
            string sql= @"select  b.ID as ID,
                            b.ITEMCODE as 物料编码,
                            b.ITEMNAME as 物料名称,
                            d.InvStd as 规格型号,
                            b.UNIT AS 单位,
                            b.REQUESTQUANTITY AS 预计需求数量,
                            '' as 报价,
                            ''AS 货期,
                            Material as 材料,
                            PROCESS as 加工,
                            SurfaceTreatment as 表面处理,
                            Other as 其他
                            from ICSSORRFQ a 
                            LEFT JOIN  ICSSORRFQ2NORMALITEM b on a.RFQCODE=b.RFQCODE and a.workpoint=b.WorkPoint
                            LEFT JOIN ICSSORRFQ2VENDOR  c on a.RFQCODE=c.RFQCODE and a.workpoint=b.WorkPoint
                            LEFT JOIN ICSINVENTORY d on b.ITEMCODE=d.INVCODE and b.WorkPoint=d.WorkPoint
                            LEFT JOIN dbo.LANTAVIAVendor e ON c.VENDORCODE=e.VenCode and a.workpoint=e.WorkPoint
                            LEFT JOIN ICSSORQUOTATION g on a.RFQCODE=g.RFQCODE and a.workpoint=g.WorkPoint and e.VenCode=g.VENDORCODE
                            LEFT JOIN ICSSORQUODETAILNORMAL h on g.QUOTATIONCODE=h.QUOTATIONCODE and g.WorkPoint=h.WorkPoint and b.ITEMCODE=h.ITEMCODE
                            where a.RFQCODE=@RFQCODE";
            // Vendor roles get only the rows for their own code from GetVendorCode. For other
            // roles, items repeat once per invited vendor.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode.Contains("Vendor"))
            {
                sql +=" and c.VENDORCODE=@VENDORCODE";
                parameters.Add(new SqlParameter("@VENDORCODE", venCode));
            }
            parameters.Add(new SqlParameter("@RFQCODE", RFQCODE ?? string.Empty));
            DataTable dt= SqlHelper.GetDataTableBySql(sql, parameters.ToArray());
           
            return dt;
        }
        /// <summary>
        /// Reads a filled template back into a DataTable. savePath must point to a file already
        /// saved on the server, and parsing is left entirely to FileToExcel.ExcelToTable.
        /// </summary>
        public DataTable GetLANTAVIAImport(string savePath)
        {
            return FileToExcel.ExcelToTable(savePath);
        }
        #endregion
    }
}
