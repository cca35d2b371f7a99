/*
 * Supplies the lookup data for the apply-to-take-effect screen: drop-down lists of plants,
 * material types, materials and vendors, plus lookups of one material's type, name and unit and of
 * one vendor's short name. Each list query unions a leading row of empty strings before the
 * distinct values, so the first option is blank. Every query runs directly through SqlHelper. Only
 * the vendor list is narrowed by the current operator's role and location.
 */
using AlviZo.Repository;
using System;
using System.Data;
using AlviZo.Data;
using AlviZo.Data.Extensions;
using AlviZo.Code;
using AlviZo.Domain._03_Entity.SRM;
using System.Data.SqlClient;

using BrilaTro.SendMail;
using System.Net.Mail;
using System.Data.Common;

namespace AlviZo.Application.SRM
{
    public class TakeEffApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// 申请生效获取工厂
        /// </summary>
        /// <returns></returns>
        public DataTable GetWorkPint()
        {
            string workpont = OperatorProvider.Provider.GetCurrent().Location;
            // The union puts a row of two empty columns first as the blank choice. The WHERE drops
            // codes equal to '' (and null codes), so that union row is the only blank.
            var ssql = @"
select '' as PURCHUGCODE,'' as  PURCHUGNAME
union all
SELECT DISTINCT PURCHUGCODE,PURCHUGNAME FROM ICSPURCHUG WHERE PURCHUGCODE<>'' ";

            string code = OperatorProvider.Provider.GetCurrent().RoleEnCode;

            DataTable dt = SqlHelper.GetDataTableBySql(ssql);
            return dt;

        }

        /// <summary>
        /// 申请生效获取物料类型
        /// </summary>
        /// <returns></returns>
        public DataTable GetMaterials()
        {
            string workpont = OperatorProvider.Provider.GetCurrent().Location;
            // Same blank-first pattern as the plant list, applied to the distinct material types.
            var ssql = @"select '' as Invtype
union all
SELECT DISTINCT Invtype FROM [ICSINVENTORY] WHERE Invtype<>''";

            string code = OperatorProvider.Provider.GetCurrent().RoleEnCode;

            DataTable dt = SqlHelper.GetDataTableBySql(ssql);
            return dt;
        }
        /// <summary>
        /// 根据物料获取物料名称
        /// </summary>
        /// <returns></returns>
        public DataTable GetInvCode()
        {
            string workpont = OperatorProvider.Provider.GetCurrent().Location;
            var ssql = @"
select '' as INVCODE,'' as  INVName
union all
SELECT DISTINCT INVCODE,INVName FROM ICSINVENTORY WHERE INVCODE<>'' ";

            string code = OperatorProvider.Provider.GetCurrent().RoleEnCode;

            DataTable dt = SqlHelper.GetDataTableBySql(ssql);
            return dt;

        }

        /// <summary>
        /// 获取供应商
        /// </summary>
        /// <returns></returns>
        public DataTable GetVendor()
        {
            string workpont = OperatorProvider.Provider.GetCurrent().Location;
            string code = OperatorProvider.Provider.GetCurrent().RoleEnCode;
            var ssql = @"
select '' as F_VenCode,'' as cVenName 
union all
SELECT DISTINCT a.F_VenCode,isnull(b.cVenName,'') as cVenName FROM dbo.Sys_SRM_User a 
                            LEFT JOIN dbo.LANTAVIAVendor b ON a.F_VenCode=b.cVenCode and a.F_Location=b.WorkPoint
                            WHERE a.F_VenCode IS NOT NULL AND a.F_VenCode <>''";
            // For any role other than "admin", vendors are kept only when their WorkPoint is an
            // item of the operator's comma list. Both sides are wrapped in commas so only whole
            // items match: location "P1,P2" becomes ",P1,P2,", which matches ",P2," but not ",P,".
            // The clause attaches only to the second SELECT, so the blank row stays. A user with
            // no joined vendor row has a null WorkPoint and is dropped.
            if (code != "admin")
            {
                ssql += " and ',' + @WorkPoint + ',' LIKE '%,' + b.WorkPoint + ',%'";
            }

            // Quotes are removed from the location and trailing commas trimmed before binding; a
            // null location binds as "". For admin the parameter is passed but unused.
            DataTable dt = SqlHelper.GetDataTableBySql(ssql, new SqlParameter("@WorkPoint", (workpont ?? "").Replace("'", "").TrimEnd(',')));
            return dt;
        }

        /// <summary>
        /// 物料获取名称和类型
        /// </summary>
        /// <returns></returns>
        public DataTable GetInvNameType(string InvCode)
        {
            // DISTINCT still returns several rows when one code has differing type, name or unit
            // combinations. A null code binds as "" and matches nothing non-empty.
            var ssql = @"SELECT DISTINCT INVTYpe,INVName,INVUom FROM ICSINVENTORY WHERE INVCODE=@InvCode";
            DataTable dt = SqlHelper.GetDataTableBySql(ssql, new SqlParameter("@InvCode", InvCode ?? ""));
            return dt;
        }

        /// <summary>
        /// 根据供应商代码获取供应商简称
        /// </summary>
        /// <returns></returns>
        public string GetVenName(string VenCode)
        {
            var ssql = @" SELECT DISTINCT a.F_VenCode,isnull(b.cVenName,'') as cVenName FROM dbo.Sys_SRM_User a 
                            LEFT JOIN dbo.LANTAVIAVendor b ON a.F_VenCode=b.cVenCode and a.F_Location=b.WorkPoint
                            WHERE a.F_VenCode IS NOT NULL AND a.F_VenCode <>'' and F_VenCode=@VenCode";
            DataTable dt = SqlHelper.GetDataTableBySql(ssql, new SqlParameter("@VenCode", VenCode ?? ""));
            // Every matching name is appended with a trailing comma, so one match "ABC" gives
            // "ABC," and no match gives "". A user without a vendor row adds an empty name, giving
            // just ",".
            string venNames = string.Empty;
            foreach (DataRow dr in dt.Rows)
            {
                venNames += dr["cVenName"].ToString() + ",";

            }
            return venNames;
        }
    }
}
