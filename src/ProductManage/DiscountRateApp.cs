/*
 * Lists, reads, saves and deletes discount-rate rows through one repository held by each instance.
 * GetList and GetList2 use the same keyword filter on customer code but split the rows in two:
 * GetList returns every customer code except RapaPort, and GetList2 returns only RapaPort.
 * GetListForCustomer queries SQL directly for customers that have no rate row under their own
 * code. The SubmitForm overloads insert when no key is given and update when one is.
 */
using AlviZo.Code;
using AlviZo.Data;
using AlviZo.Domain.Entity.ProductManage;
using AlviZo.Domain.IRepository.ProductManage;
using AlviZo.Repository.ProductManage;
using AlviZo.Data.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Data.SqlClient;

namespace AlviZo.Application.ProductManage
{
    public class DiscountRateApp
    {
        private IICSDiscountRateRepository service = new DiscountRateRepository();

        public List<LANTAVIADiscountRateEntity> GetList(Pagination pagination, string queryJson)
        {
            // Starting from an always-true predicate lets each filter below be ANDed on without a
            // special first case.
            var expression = ExtLinq.True<LANTAVIADiscountRateEntity>();
            var queryParam = queryJson.ToJObject();

            //关键字查询（客户编码）
            if (!queryParam["keyword"].IsEmpty())
            {
                string keyword = queryParam["keyword"].ToString();
                expression = expression.And(t => t.CusCode.Contains(keyword));
            }
 
            // RapaPort rows are left out here and served by GetList2 instead, so the two lists
            // never overlap.
            expression = expression.And(t => t.CusCode != "RapaPort");

            // Ordering by customer, then warehouse type, then range start lists each customer's
            // rate bands in ascending order.
            return service.FindList(expression, pagination)
                .OrderBy(t => t.CusCode)
                .ThenBy(t=>t.WHType)
                .ThenBy(t=>t.StartValue)
                .ToList();
        }

        public DataTable GetListForCustomer()
        {
            var dt = new DataTable();
            // The subquery ignores RapaPort rows, so a customer appears here when no rate row
            // carries its own code.
            string strSql = @"SELECT F_CusCode,F_CusName FROM Sys_Customer WHERE F_CusCode 
                           NOT IN (SELECT DISTINCT CusCode FROM LANTAVIADiscountRate WHERE CusCode <> 'RapaPort')";

            dt = SqlHelper.GetDataTableBySql(strSql);
            // An empty result throws instead of returning an empty table, so callers must handle
            // the exception.
            if (dt == null || dt.Rows.Count <= 0)
                throw new Exception("No exportable data.");
            return dt;
        }

        public List<LANTAVIADiscountRateEntity> GetList2(Pagination pagination, string queryJson)
        {
            var expression = ExtLinq.True<LANTAVIADiscountRateEntity>();
            var queryParam = queryJson.ToJObject();

            //关键字查询（客户编码）
            if (!queryParam["keyword"].IsEmpty())
            {
                string keyword = queryParam["keyword"].ToString();
                expression = expression.And(t => t.CusCode.Contains(keyword));
            }

            expression = expression.And(t => t.CusCode == "RapaPort");

            return service.FindList(expression, pagination)
                .OrderBy(t => t.CusCode)
                .ThenBy(t => t.WHType)
                .ThenBy(t => t.StartValue)
                .ToList();
        }

        public LANTAVIADiscountRateEntity GetForm(string keyValue)
        {
            return service.FindEntity(keyValue);
        }

        public void DeleteForm(string keyValue)
        {
            // keyValue must match an existing row. That row's customer code is then used to delete
            // every rate row of that customer, not only the selected one.
            var entity = service.FindEntity(t => t.F_Id == keyValue);
            service.Delete(t => t.CusCode == entity.CusCode);
        }

        public void SubmitForm(LANTAVIADiscountRateEntity productEntity, string keyValue)
        {
            // A non-empty key means an existing row is being edited. A null or empty key creates
            // and inserts a new row.
            if (!string.IsNullOrEmpty(keyValue))
            {
                productEntity.Modify(keyValue);
                service.Update(productEntity);
            }
            else
            {
                productEntity.Create();
                service.Insert(productEntity);
            }
        }

        /// <summary>
        /// When keyValue is set, every item is modified with its own key, or with keyValue when it has none.
        /// </summary>
        public void SubmitForm(List<LANTAVIADiscountRateEntity> discountrateListEntity, string keyValue)
        {
            foreach (var item in discountrateListEntity)
            {
                // keyValue chooses insert or update for the whole list, not per item, so any new
                // items in an edit batch also go through Update.
                if (!string.IsNullOrEmpty(keyValue))
                {
                    item.Modify(string.IsNullOrEmpty(item.F_Id) ? keyValue : item.F_Id); 
                    service.Update(item);
                }
                else
                {
                    item.Create();
                    service.Insert(item);
                }
            }
        }

    }
}
