/*
 * Reads and maintains the products attached to a presale order. Detail rows are listed through the
 * repository. GetList2 and GetListForWebService run joined SQL that prices each product from the
 * customer's discount band and the RapaPort band matching its warehouse code and weight.
 * GetSODetails reads sales-order lines from the WMS_ZHENGSHI database. DeleteForm removes detail
 * rows only after checking that none of their orders is confirmed, then writes the caller's
 * product entities back through the product repository.
 */
using AlviZo.Code;
using AlviZo.Data;
using AlviZo.Data.Extensions;
using AlviZo.Domain.Entity.ProductManage;
using AlviZo.Domain.IRepository.ProductManage;
using AlviZo.Repository.ProductManage;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Data.SqlClient;

namespace AlviZo.Application.ProductManage
{
    public class PreSellDetailApp
    {
        /// <summary>
        /// Product repository, used only by DeleteForm to save the products passed in.
        /// </summary>
        private IICSProductRepository servicePro = new MaintainRepository();
        private IICSProductPreSellDetailRepository service = new PreSellDetailRepository();

        public List<LANTAVIAProductPreSellDetailEntity> GetList(string itemId, string keyword = "")
        {
            var expression = ExtLinq.True<LANTAVIAProductPreSellDetailEntity>();

            // Both filters are optional; with neither set, every detail row is returned, ordered
            // by presale time.
            if (!string.IsNullOrEmpty(itemId))
            {
                expression = expression.And(t => t.PreSell_Id == itemId);
            }
            if (!string.IsNullOrEmpty(keyword))
            {
                expression = expression.And(t => t.Product_Id.Contains(keyword));
            }
            return service.IQueryable(expression).OrderBy(t => t.PreSellTime).ToList();
        }

        public DataTable GetList2(string itemId, string keyword)
        {
            var dt = new DataTable();
            // Both discount joins are LEFT JOINs on warehouse code and an inclusive band,
            // StartValue <= Weight <= EndValue, so a product with no matching band still appears
            // with null rate columns. For WHCode 10, Price is the product's own price and Amount
            // is Price*e.Discount, e.g. 500*0.9 = 450. For WHCode 12, Price is Weight times the
            // RapaPort rate and Amount is Weight*BasePrice*(1+e.Discount), e.g. 2*100*1.1 = 220.
            // Any other code yields 0.
            string strSql = @"SELECT DISTINCT a.F_Id,a.Product_Id,c.ProductSN,a.PreSellTime,c.Weight,c.GrossWeight,c.Measurement,c.Shape,
                           c.CertificateNo,(CASE WHEN c.WHCode ='12' THEN '评估仓' WHEN c.WHCode ='10' THEN '成品仓' ELSE '' END ) AS WHCodes,
                           (CASE WHEN c.WHCode = '10' THEN c.Price WHEN c.WHCode = '12' THEN f.Discount ELSE 0 END ) AS RapaPrice,
                           (CASE WHEN c.WHCode = '10' THEN c.Price WHEN c.WHCode = '12' THEN c.Weight*f.Discount  ELSE 0 END ) AS Price,
                           (CAST((e.Discount*100) AS VARCHAR(50))+'%') AS Discount,
                           (CASE WHEN c.WHCode = '10' THEN c.Price*e.Discount 
                           WHEN c.WHCode = '12' THEN c.Weight*c.BasePrice*(1+e.Discount) ELSE 0 END ) AS Amount,
                           c.Location,c.Other,f.Discount
                           FROM LANTAVIAProductPreSellDetail a
                           LEFT JOIN LANTAVIAProductPreSell b ON a.PreSell_Id = b.F_Id
                           LEFT JOIN LANTAVIAProduct c ON a.Product_Id = c.F_Id
                           LEFT JOIN Sys_Customer d ON b.CustomerId = d.F_Id
                           LEFT JOIN LANTAVIADiscountRate e ON d.F_CusCode = e.CusCode AND c.WHCode = e.WHType
                           AND (c.Weight >= e.StartValue AND c.Weight <= e.EndValue) AND e.CusCode <> 'RapaPort'
                           LEFT JOIN (SELECT x.Discount,x.WHType,x.StartValue,x.EndValue FROM LANTAVIADiscountRate x WHERE  x.CusCode = 'RapaPort' ) f 
                           ON f.WHType= c.WHCode AND (c.Weight >= f.StartValue AND c.Weight <= f.EndValue) 
                           WHERE b.F_Id = @itemId";
            // A null itemId is sent as an empty string rather than as a null parameter value.
            var parameters = new List<SqlParameter> { new SqlParameter("@itemId", itemId ?? string.Empty) };
            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword is bound as a parameter and wrapped in % by the SQL itself, so it
                // matches any ProductSN that contains it.
                strSql += "  AND c.ProductSN LIKE '%' + @keyword + '%' ";
                parameters.Add(new SqlParameter("@keyword", keyword));
            }
            dt = SqlHelper.GetDataTableBySql(strSql, parameters.ToArray());
            // No rows raises an exception instead of returning an empty table.
            if (dt == null || dt.Rows.Count <= 0)
                throw new Exception("No exportable data.");
            return dt;
        }

        public DataTable GetListForWebService(string idList)
        {
            var dt = new DataTable();
            string strSql = @"SELECT DISTINCT b.PreSellNo,d.F_CusCode,c.ProductSN,g.F_Account AS UserCode,
                           (CASE WHEN c.WHCode = '10' THEN c.Price WHEN c.WHCode = '12' THEN f.Discount ELSE 0 END ) AS RapaPrice,
                           (CASE WHEN c.WHCode = '10' THEN c.Price WHEN c.WHCode = '12' THEN c.Weight*f.Discount  ELSE 0 END ) AS Price,
                           (CAST((e.Discount*100) AS VARCHAR(50))+'%') AS Discount,
                           (CASE WHEN c.WHCode = '10' THEN c.Price*e.Discount 
                           WHEN c.WHCode = '12' THEN c.Weight*c.BasePrice*(1+e.Discount) ELSE 0 END ) AS Amount
                           FROM LANTAVIAProductPreSellDetail a
                           LEFT JOIN LANTAVIAProductPreSell b ON a.PreSell_Id = b.F_Id
                           LEFT JOIN LANTAVIAProduct c ON a.Product_Id = c.F_Id
                           LEFT JOIN Sys_Customer d ON b.CustomerId = d.F_Id
                           LEFT JOIN LANTAVIADiscountRate e ON d.F_CusCode = e.CusCode AND c.WHCode = e.WHType
                           AND (c.Weight >= e.StartValue AND c.Weight <= e.EndValue) AND e.CusCode <> 'RapaPort'
                           LEFT JOIN (SELECT x.Discount,x.WHType,x.StartValue,x.EndValue FROM LANTAVIADiscountRate x WHERE  x.CusCode = 'RapaPort' ) f 
                           ON f.WHType= c.WHCode AND (c.Weight >= f.StartValue AND c.Weight <= f.EndValue) 
                           LEFT JOIN Sys_User g ON g.F_Id = b.F_CreatorUserId
                           WHERE b.F_Id IN ({0})";
            // Each comma-separated id gets its own parameter. For example, "'A', 'B'" is trimmed
            // of spaces and single quotes to A and B, bound as @id0 and @id1, and the IN list
            // becomes @id0,@id1. A null or empty list yields a single @id0 with an empty value.
            string[] ids = (idList ?? string.Empty).Split(',');
            var names = new List<string>();
            var parameters = new List<SqlParameter>();
            for (int i = 0; i < ids.Length; i++)
            {
                string id = ids[i].Trim().Trim('\'').Trim();
                string name = "@id" + i;
                names.Add(name);
                parameters.Add(new SqlParameter(name, id));
            }
            strSql = string.Format(strSql, string.Join(",", names));
            dt = SqlHelper.GetDataTableBySql(strSql, parameters.ToArray());
            // Unlike GetList2, an empty result is returned as it is.
            return dt;
        }

        public LANTAVIAProductPreSellDetailEntity GetForm(string keyValue)
        {
            return service.FindEntity(keyValue);
        }

        public void DeleteForm(string[] keyValues, List<LANTAVIAProductEntity> entityList)
        {
            foreach (var keyValue in keyValues)
            {
                #region
                // Confirmation is read from the parent presale order, joined through PreSell_Id.
                string sql = @"SELECT b.IsConfirm FROM LANTAVIAProductPreSellDetail a
                                LEFT JOIN LANTAVIAProductPreSell b ON a.PreSell_Id = b.F_Id
                                WHERE a.F_Id=@keyValue";
                DataTable dtCheck = SqlHelper.GetDataTableBySql(sql, new SqlParameter("@keyValue", keyValue ?? string.Empty));
                if (dtCheck != null && dtCheck.Rows.Count > 0)
                {
                    // A missing row or a null IsConfirm counts as unconfirmed. Otherwise the text
                    // must parse as True or False, which is how a bit column prints.
                    if (!string.IsNullOrEmpty(dtCheck.Rows[0][0].ToString()))
                    {
                        bool isConfirm = bool.Parse(dtCheck.Rows[0][0].ToString());
                        if (isConfirm)
                        {
                            // Every line is checked before any is deleted, so nothing has been
                            // deleted or restored when this throws.
                            throw new Exception("Confirmed order cannot be cancelled.");
                        }
                    }
                }
                #endregion
            }
            foreach (var keyValue in keyValues)
            {
                // Deletions run one key at a time, and only after the whole check loop has passed.
                service.Delete(t => t.F_Id == keyValue);
            }
            foreach (var item in entityList)
            {
                // Each product is modified with its own id and saved, so the caller supplies the
                // product state to write once its detail rows are removed.
                item.Modify(item.F_Id);
                servicePro.Update(item);
            }
        }

        public DataTable GetSODetails(string keyword)
        {
            var dt = new DataTable();
            // The keyword is compared for equality with cSOCode, not matched partially. The two
            // 100.00 columns are constants. Lines join products by ProductSN and inventory by
            // inventory code.
            string strSql = @"SELECT a.AutoID,a.cInvCode,b.Measurement,a.cInvCName,b.Weight,b.GrossWeight,
                           (CASE a.bgift WHEN '0' THEN '否' ELSE '是' END) AS 赠品,b.Price,a.iMoney,a.iTax,a.iSum,a.iDisCount,
                           100.00 AS 扣率,a.iNatSum,c.cInvDefine1 AS Color,c.cInvDefine3 AS Clarity,100.00 AS 扣率2,
                           c.cInvDefine2 AS Shape,a.cMemo,c.cInvDefine4 AS Cut,c.cInvDefine5 AS Polish,c.cInvDefine6 AS Symmetry,
                           c.cInvDefine10 AS Discount,c.cInvDefine11 AS Rapport,a.cFree1 AS zColor,a.cFree2 AS zShape,
                           a.cFree3 AS zClarity,a.cFree4 AS zDiscount,a.cFree5 AS zPolish,a.cFree6 AS zRapport,
                           a.cFree7 AS zRoughWeight,a.cFree8 AS zFinishedWeight,a.cFree9 AS zPrice,a.cFree10 AS zSize
                           FROM WMS_ZHENGSHI.dbo.SO_SODetails a
                           LEFT JOIN WMS_ZHENGSHI.dbo.LANTAVIAProduct b ON a.cInvCode = b.ProductSN
                           LEFT JOIN WMS_ZHENGSHI.dbo.Inventory c ON c.cInvCode = a.cInvCode
                           WHERE a.cSOCode = @keyword";
            dt = SqlHelper.GetDataTableBySql(strSql, new SqlParameter("@keyword", keyword ?? string.Empty));
            // An empty result is returned without an exception.
            return dt;
        }

    }
}
