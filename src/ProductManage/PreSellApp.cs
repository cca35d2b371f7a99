/*
 * Manages pre-sale orders: order headers go through service, order detail rows through serviceD,
 * and product records through servicePro. Duplicate checks and lookups run as parameterized SQL
 * through SqlHelper. The list queries start from a predicate that matches every row and narrow it
 * by keyword. Unless the operator's user name equals the fixed literal, they also limit results to
 * orders the operator created at their own Location. SubmitForm checks product type consistency
 * before inserting the header, then the details, then updating products. UpdateFormC updates the
 * order headers first and then the products.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Linq.Expressions;
using AlviZo.Code;
using AlviZo.Repository.ProductManage;
using AlviZo.Domain.Entity.ProductManage;
using AlviZo.Domain.IRepository.ProductManage;
using AlviZo.Data.Extensions;
using System.Data.SqlClient;
using AlviZo.Data;

namespace AlviZo.Application.ProductManage
{
    /// <summary>
    /// 订单主表
    /// </summary>
    public class PreSellApp
    {
        /// <summary>
        /// All three repositories are created along with each PreSellApp instance, and every method
        /// in the class uses these same instances.
        /// </summary>
        private IICSProductRepository servicePro = new MaintainRepository();
        private IICSProductPreSellRepository service = new PreSellRepository();
        private IICSProductPreSellDetailRepository serviceD = new PreSellDetailRepository();

        public List<LANTAVIAProductPreSellEntity> GetList(string keyword = "")
        {
            var userName = OperatorProvider.Provider.GetCurrent().UserName;
            var userID = OperatorProvider.Provider.GetCurrent().UserId;
            var company = OperatorProvider.Provider.GetCurrent().Location;
            // ExtLinq.True starts with a predicate that accepts every row. With an empty keyword
            // and the literal user name, every order is returned.
            var expression = ExtLinq.True<LANTAVIAProductPreSellEntity>();
            if (!string.IsNullOrEmpty(keyword))
            {
                expression = expression.And(t => t.PreSellNo.Contains(keyword));
            }

            // Any other operator sees only orders whose F_CreatorUserId and F_Location both match
            // their own. The two conditions are ANDed onto the keyword filter.
            if (userName != "超级管理员")
            {
                expression = expression.And(t => t.F_CreatorUserId == userID);
                expression = expression.And(t => t.F_Location == company);
            }
            // The sort is an ascending string comparison on PreSellNo, so "A10" comes before "A9".
            return service.IQueryable(expression).OrderBy(t=>t.PreSellNo).ToList();

        }

        /// <summary>
        /// This is the paged variant: keyword2 adds a CustomerName substring filter, and FindList
        /// applies the pagination to the built predicate.
        /// </summary>
        public List<LANTAVIAProductPreSellEntity> GetListZS(Pagination pagination, string keyword, string keyword2)
        {
            var userName = OperatorProvider.Provider.GetCurrent().UserName;
            var userID = OperatorProvider.Provider.GetCurrent().UserId;
            var company = OperatorProvider.Provider.GetCurrent().Location;
            var expression = ExtLinq.True<LANTAVIAProductPreSellEntity>();
            if (!string.IsNullOrEmpty(keyword))
            {
                expression = expression.And(t => t.PreSellNo.Contains(keyword));
            }
            if (!string.IsNullOrEmpty(keyword2))
            {
                expression = expression.And(t => t.CustomerName.Contains(keyword2));
            }

            if (userName != "超级管理员")
            {
                expression = expression.And(t => t.F_CreatorUserId == userID);
                expression = expression.And(t => t.F_Location == company);
            }
            return service.FindList(expression, pagination);

        }

        /// <summary>
        /// 获取表单数据
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public LANTAVIAProductPreSellEntity GetForm(string keyValue)
        {
            return service.FindEntity(keyValue);
        }

        /// <summary>
        /// 删除表单
        /// </summary>
        /// <param name="keyValue"></param>
        public void DeleteForm(string keyValue)
        {
            //删除订单头，订单详细没有编号无法删除
            service.Delete(t => t.F_Id == keyValue);
        }

        /// <summary>
        /// 提交表单
        /// </summary>
        /// <param name="productList">货品列表</param>
        /// <param name="ppsEntity">订单头信息</param>
        /// <param name="ppsdList">订单详细列表</param>
        public void SubmitForm(List<LANTAVIAProductEntity> productList, LANTAVIAProductPreSellEntity ppsEntity, List<LANTAVIAProductPreSellDetailEntity> ppsdList)
        {
            #region 前台传进来的数据校验
            // An empty detail list is rejected here, which also guarantees that ppsdList[0]
            // further down exists.
            if (ppsdList.Count <= 0)
            {
                throw new Exception("Please select the product you want to buy");
            }
            //如果选择了多个货品，判断是否都是同种类型（成品or毛坯）
            if (productList.Count >= 2)
            {
                // Every other product's Other value is compared with the first one. For example,
                // [Rough, Rough, Polished] throws when it reaches index 2.
                LANTAVIAProductEntity one = productList[0];
                for (int i = 0; i < productList.Count; i++)
                {
                    if (i != 0)
                    {
                        if (one.Other != productList[i].Other)//只能一个类型
                        {
                            throw new Exception("Orders can only choose one type of diamond(Rough/Polished).");
                        }
                    }
                }
            }

            // This reads the Other value of the product on the earliest detail (by PreSellTime)
            // already attached to the order named by the first submitted detail's PreSell_Id. If
            // the order has no details yet, no row comes back and the check is skipped.
            string sql = @"SELECT TOP 1 c.ProductSN,c.Other FROM LANTAVIAProductPreSellDetail a
                        LEFT JOIN LANTAVIAProductPreSell b ON a.PreSell_Id = b.F_Id
                        LEFT JOIN LANTAVIAProduct c ON c.F_Id = a.Product_Id
                        WHERE b.F_Id = @PreSell_Id
                        ORDER BY a.PreSellTime";
            DataTable dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@PreSell_Id", ppsdList[0].PreSell_Id ?? "") });
            if (dt != null && dt.Rows.Count > 0)
            {
                string other = dt.Rows[0]["Other"].ToString();
                // If the existing product's Other value is empty, no constraint applies, so any
                // product type may be added.
                if (!string.IsNullOrEmpty(other))
                {
                    foreach (LANTAVIAProductEntity item in productList)
                    {
                        if (other != item.Other)
                        {
                            throw new Exception("Orders can only choose one type of diamond(Rough/Polished).");
                        }
                    }
                }
            }
            #endregion

            // A non-null ppsEntity means a new order header must be inserted before its details. A
            // null value means the details are being added to an existing order.
            if(ppsEntity != null)
            {
                //新订单判断订单编号是否有重复
                if (ppsEntity.PreSellNo.Length <= 0)
                {
                    throw new Exception("New order number can not be empty");
                }
                // The duplicate check is an exact match on PreSellNo. It runs before Insert, so an
                // existing number stops the method before anything is written.
                string sql1 = @"SELECT PreSellNo FROM LANTAVIAProductPreSell WHERE PreSellNo = @PreSellNo";
                DataTable dt1 = SqlHelper.GetDataTableBySql(sql1, new SqlParameter[] { new SqlParameter("@PreSellNo", ppsEntity.PreSellNo) });
                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    throw new Exception("Order number already exists");
                }
                service.Insert(ppsEntity);
            }

            //订单详细
            foreach (LANTAVIAProductPreSellDetailEntity item in ppsdList)
            {
                // Each detail's PreSell_Id plus Product_Id pair must be new. A duplicate throws
                // partway through the loop, after the header and any earlier details have already
                // been passed to Insert.
                string sql1 = @"SELECT * FROM LANTAVIAProductPreSellDetail 
                                  WHERE PreSell_Id = @PreSell_Id AND Product_Id = @Product_Id";
                DataTable dt1 = SqlHelper.GetDataTableBySql(sql1, new SqlParameter[]
                {
                    new SqlParameter("@PreSell_Id", item.PreSell_Id ?? ""),
                    new SqlParameter("@Product_Id", item.Product_Id ?? "")
                });
                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    throw new Exception("Data already exists");
                }

                item.Create();
                serviceD.Insert(item);
            }

            // Products are updated only after all details have been inserted. Modify(item.F_Id) is
            // called on each product before its Update.
            foreach (LANTAVIAProductEntity item in productList)
            {
                item.Modify(item.F_Id);
                servicePro.Update(item);
            }
        }

        /// <summary>
        /// 订单修改
        /// </summary>
        /// <param name="ppsEntity">订单头信息</param>
        public void UpdateForm(LANTAVIAProductPreSellEntity ppsEntity)
        {
            service.Update(ppsEntity);
        }

        public void UpdateForm(List<LANTAVIAProductPreSellEntity> ppsList, List<LANTAVIAProductEntity> productList, string preSellId)
        {
        }

        /// <summary>
        /// 订单确认 or 销售
        /// </summary>
        /// <param name="ppsList">订单</param>
        /// <param name="productList">货品列表，订单确认执行：改状态，订单销售执行：改状态+修改库存数量</param>
        public void UpdateFormC(List<LANTAVIAProductPreSellEntity> ppsList, List<LANTAVIAProductEntity> productList)
        {
            // Both lists must be non-empty. Headers are updated first and products afterwards, and
            // each entity gets its own Update call.
            if (ppsList.Count <= 0)
            {
                throw new Exception("No order, please choose the order first.");
            }

            if (productList.Count <= 0)
            {
                throw new Exception("There is no product information in the order and it cannot be confirmed.");
            }

            //循环订单信息
            foreach (LANTAVIAProductPreSellEntity item in ppsList)
            {
                //修改订单状态
                service.Update(item);
            }

            //修改库存信息
            foreach (LANTAVIAProductEntity item in productList)
            {
                item.Modify(item.F_Id);
                servicePro.Update(item);
            }
        }

        /// <summary>
        /// 抵账订单有效天数
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        public string GetExpiredDays(string typeName)
        {
            // If no dictionary item matches typeName, the method returns "0".
            string result = "0";
            // The first row's F_ItemCode is returned. Because the query has no ORDER BY, which row
            // comes first is up to the database when the dictionary has several items.
            string sql = @"SELECT a.F_ItemCode FROM Sys_ItemsDetail a 
                            LEFT JOIN Sys_Items b ON a.F_ItemId = b.F_Id
                            WHERE b.F_EnCode = @typeName";
            DataTable dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@typeName", typeName ?? "") });
            if (dt != null && dt.Rows.Count > 0)
            {
                result = dt.Rows[0]["F_ItemCode"].ToString();
            }
            return result;
        }

        /// <summary>
        /// 根据配货明细ID查询订单编号
        /// </summary>
        /// <param name="presellDetialID"></param>
        /// <returns></returns>
        public string GetPreSellNo(string presellDetialID)
        {
            // If the detail ID matches no row, the method returns an empty string.
            string result = string.Empty;
            string sql = @"SELECT a.PreSellNo
                            FROM LANTAVIAProductPreSell a
                            LEFT JOIN LANTAVIAProductPreSellDetail b ON a.F_Id = b.PreSell_Id
                            WHERE b.F_Id=@presellDetialID";
            DataTable dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@presellDetialID", presellDetialID ?? "") });
            if (dt != null && dt.Rows.Count > 0)
            {
                result = dt.Rows[0]["PreSellNo"].ToString();
            }
            return result;
        }

        public List<string> GetProductID(string preSellId)
        {
            // This stays null when the query returns no rows, so callers get null rather than an
            // empty list.
            List<string> productidList = null;
            // The LEFT JOINs return a row even when nothing joins. For example, an existing order
            // with no details yields one row with a DBNull F_Id, which ToString turns into "", so
            // the list holds a single empty string.
            string sql = @"SELECT c.F_Id FROM LANTAVIAProductPreSell a
                           LEFT JOIN LANTAVIAProductPreSellDetail b ON a.F_Id = b.PreSell_Id
                           LEFT JOIN LANTAVIAProduct c ON b.Product_SN = c.ProductSN
                           WHERE a.F_Id = @preSellId";
            DataTable dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@preSellId", preSellId ?? "") });
            if (dt != null && dt.Rows.Count > 0)
            {
                productidList = new List<string>();
                foreach (DataRow item in dt.Rows)
                {
                    string id = item["F_Id"].ToString();
                    productidList.Add(id);
                }
            }
            return productidList;
        }

        /// <summary>
        /// 按前缀查询订单编号
        /// </summary>
        /// <returns></returns>
        public string GetOrderNo(string orderNoHead)
        {
            // The SQL appends '%' to the parameter, so the prefix "SO2" matches "SO2001" and
            // "SO2999". Any % or _ inside the prefix also acts as a LIKE wildcard.
            string sql = "SELECT * FROM LANTAVIAProductPreSell WHERE PreSellNo LIKE @orderNoHead + '%'";
            DataTable dt = SqlHelper.GetDataTableBySql(sql, new SqlParameter[] { new SqlParameter("@orderNoHead", orderNoHead ?? "") });
            // Without an ORDER BY, the number returned is whichever matching row comes first. The
            // method returns "" when nothing matches.
            if (dt != null && dt.Rows.Count > 0)
                return dt.Rows[0]["PreSellNo"].ToString();
            else
                return "";
        }

        public DataTable GetSOMain(string keyword)
        {
            var userName = OperatorProvider.Provider.GetCurrent().UserName;
            var company = OperatorProvider.Provider.GetCurrent().Location;
            // Access is granted to the literal user name, or to any operator whose Location
            // upper-cases to "SH", so "sh" also qualifies. Everyone else gets null rather than an
            // empty table.
            bool flag = (userName == "超级管理员" || (userName != "超级管理员" && company.ToUpper() == "SH")) ? true : false;
            if (flag)
            {
                DataTable dt = new DataTable();

                // This reads from a table in the WMS_ZHENGSHI database. WHERE 1=1 lets the
                // optional filter be appended with a plain AND.
                string sql = @"SELECT cSOCode,dDate,cBusType,cSTName,cCusName,cDepName,iTaxRate,cexch_name,iExchRate,cMemo 
                           FROM WMS_ZHENGSHI.dbo.SO_SOMain WHERE 1=1";
                List<SqlParameter> parameters = new List<SqlParameter>();
                if (!string.IsNullOrEmpty(keyword))
                {
                    // The keyword is an exact match on cSOCode, not a substring search. An empty
                    // keyword returns every row of the table.
                    sql += " AND cSOCode = @keyword";
                    parameters.Add(new SqlParameter("@keyword", keyword));
                }
                dt = SqlHelper.GetDataTableBySql(sql, parameters.ToArray());
                return dt;
            }
            else
                return null;
        }
    }
}
