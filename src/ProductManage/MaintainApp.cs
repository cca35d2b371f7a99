/*
 * Reads, filters, exports and saves product rows through one repository instance. The two paged
 * queries turn a JSON string of numbered choices into a predicate: they start from ExtLinq.True,
 * join one condition per recognized choice with And, add a warehouse condition for one role, and
 * then hand the result to FindList with the pagination object. The two DataTable methods skip the
 * repository and run raw SQL through GetDataTableBySql, throwing when nothing comes back. The form
 * methods load, delete, insert or update single entities by their F_Id key, and PrsSell writes
 * back a batch of entities.
 */
using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain.Entity.ProductManage;
using AlviZo.Domain.IRepository.ProductManage;
using AlviZo.Repository.ProductManage;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace AlviZo.Application.ProductManage
{
    public class MaintainApp
    {
        /// <summary>
        /// Each MaintainApp builds its own MaintainRepository here, and every method in the class
        /// goes through this one field.
        /// </summary>
        private IICSProductRepository service = new MaintainRepository();

        /// <summary>
        /// Paged product list for the JSON query. Keys that are missing or empty add no condition,
        /// so an empty query returns every row the role rule allows, sorted by Weight.
        /// </summary>
        public List<LANTAVIAProductEntity> GetList(Pagination pagination, string queryJson)
        {
            var expression = ExtLinq.True<LANTAVIAProductEntity>();
            var queryParam = queryJson.ToJObject();
            // The keyword is a substring match on ProductSN: for example, "AB1" matches "XAB12".
            if (!queryParam["keyword"].IsEmpty())
            {
                string keyword = queryParam["keyword"].ToString();
                expression = expression.And(t => t.ProductSN.Contains(keyword));
            }
            if (!queryParam["warehouse"].IsEmpty())
            {
                string warehouse = queryParam["warehouse"].ToString();
                // "0" and any value not listed add no condition, so an unknown warehouse code
                // returns all warehouses and does not raise an error.
                switch (warehouse)
                {
                    case "0":
                        break;

                    case "10":
                        expression = expression.And(t => t.WhCode == "10");
                        break;

                    case "12":
                        expression = expression.And(t => t.WhCode == "12");
                        break;

                    case "18":
                        expression = expression.And(t => t.WhCode == "18");
                        break;
                }
            }
            // This check runs after the warehouse choice and is joined with And. A user with this
            // role who picks warehouse "12" gets both WhCode == "12" and WhCode == "10", and so
            // gets no rows.
            if (OperatorProvider.Provider.GetCurrent().RoleFullName == "客户")
            {
                expression = expression.And(t => t.WhCode == "10");
            }
            // The OrderBy on Weight is applied to whatever FindList returns for this page, after
            // the filter and pagination have been passed in.
            return service.FindList(expression, pagination).OrderBy(t => t.Weight).ToList();
        }

        /// <summary>
        /// Unpaged list sorted by ProductSN. It filters only when both keywords are non-empty. With
        /// keyword "A" and keyword2 "" it adds no condition and returns every product.
        /// </summary>
        public List<LANTAVIAProductEntity> GetList(string keyword = "", string keyword2 = "")
        {
            var expression = ExtLinq.True<LANTAVIAProductEntity>();
            if (!string.IsNullOrEmpty(keyword) && !string.IsNullOrEmpty(keyword2))
            {
                // Both conditions are joined with And, so a ProductSN must contain both
                // substrings. For example, "AB-12" matches "AB" and "12".
                expression = expression.And(t => t.ProductSN.Contains(keyword));
                expression = expression.And(t => t.ProductSN.Contains(keyword2));
            }
            return service.IQueryable(expression).OrderBy(t => t.ProductSN).ToList();
        }
        /// <summary>
        /// Export rows for a comma-separated list of F_Id values. Each id is bound as its own
        /// SqlParameter, so the text is never spliced into the SQL, and the column aliases set the
        /// names that callers of this DataTable will see.
        /// </summary>
        public DataTable GetList2(string invIDs)
        {
            DataTable dt = new DataTable();
            string sql = @"SELECT F_Id,ProductSN,Measurement,Other AS Sort,Location,Price,
                           CAST(InvQty AS INT) AS Qty,Weight AS FinishedWeight,GrossWeight AS RoughWeight,
                           Shape,CertificateNo,Color,Clarity,Polish
                           FROM LANTAVIAProduct WHERE F_Id IN ({0})";
            // A null input is treated as empty, and empty pieces between commas are dropped. For
            // example, "a,,b," gives two ids.
            string[] ids = (invIDs ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<SqlParameter> parameters = new List<SqlParameter>();
            List<string> names = new List<string>();
            foreach (string id in ids)
            {
                // Parameter names follow the list size: the first id gets @id0, the second @id1,
                // and so on, which keeps every name in this query unique.
                string name = "@id" + parameters.Count;
                names.Add(name);
                // Each id has surrounding whitespace and single quotes removed. For example, "
                // 'x1' " becomes x1, which lets callers send quoted ids as well.
                parameters.Add(new SqlParameter(name, id.Trim().Trim('\'').Trim()));
            }
            // With ids a and b the clause becomes IN (@id0,@id1). With no ids it becomes IN
            // (NULL), which matches no row, so the exception below is thrown.
            sql = string.Format(sql, names.Count > 0 ? string.Join(",", names) : "NULL");
            dt = sql.GetDataTableBySql(parameters.ToArray());
            // Both a null table and a table with no rows lead to the same exception, so callers
            // never receive an empty export.
            if (dt == null || !(dt.Rows.Count > 0))
                throw new Exception("No exportable data.");

            return dt;
        }
        /// <summary>
        /// Exports every product with no filter and no parameters. It also adds a WhCode column
        /// that maps the codes '12' and '10' to fixed labels; any other code, including NULL,
        /// becomes an empty string.
        /// </summary>
        public DataTable GetList2All()
        {
            DataTable dt = new DataTable();
            string sql = @"SELECT F_Id,ProductSN,Measurement,Other AS Sort,Location,Price,
                            CAST(InvQty AS INT) AS Qty,Weight AS FinishedWeight,GrossWeight AS RoughWeight,
                            Shape,CertificateNo,Color,Clarity,Polish,(case when WHCode ='12' then '评估仓' when WHCode ='10' then '成品仓' else '' end ) as WHCode
                            FROM LANTAVIAProduct";
            dt = sql.GetDataTableBySql();
            // As in GetList2, an empty result throws instead of returning an empty table.
            if (dt == null || !(dt.Rows.Count > 0))
                throw new Exception("No exportable data.");

            return dt;
        }
        /// <summary>
        /// Paged search with one JSON key per attribute. Each key holds a numbered choice. "0", an
        /// empty key or an unlisted value adds no condition for that attribute, and every condition
        /// that is added is joined with And.
        /// </summary>
        public List<LANTAVIAProductEntity> GetListPS(Pagination pagination, string queryJson)
        {
            var expression = ExtLinq.True<LANTAVIAProductEntity>();
            var queryParam = queryJson.ToJObject();
            if (!queryParam["weight"].IsEmpty())
            {
                string weight = queryParam["weight"].ToString();

                // The lambdas below capture these two locals rather than copying their values.
                // They are assigned before the lambda is built and never changed afterwards;
                // assigning them later would change the range the query uses.
                decimal start = 0;
                decimal end = 0;
                switch (weight)
                {
                    case "0":
                        break;

                    // Choice "1" applies only the upper bound, so it matches weights up to and
                    // including 0.5, with no lower limit.
                    case "1":
                        start = decimal.Parse("0.5");
                        end = decimal.Parse("0.5");
                        expression = expression.And(t => t.Weight <= end);
                        break;

                    // The ranges are inclusive at both ends, with gaps between them. For example,
                    // 0.695 falls between choice "2" (0.5 to 0.69) and choice "3" (0.7 to 0.89),
                    // so neither choice returns it.
                    case "2":
                        start = decimal.Parse("0.5");
                        end = decimal.Parse("0.69");
                        expression = expression.And(t => t.Weight >= start && t.Weight <= end);
                        break;

                    case "3":
                        start = decimal.Parse("0.7");
                        end = decimal.Parse("0.89");
                        expression = expression.And(t => t.Weight >= start && t.Weight <= end);
                        break;

                    case "4":
                        start = decimal.Parse("0.9");
                        end = decimal.Parse("0.99");
                        expression = expression.And(t => t.Weight >= start && t.Weight <= end);
                        break;

                    case "5":
                        start = decimal.Parse("1.0");
                        end = decimal.Parse("1.49");
                        expression = expression.And(t => t.Weight >= start && t.Weight <= end);
                        break;

                    case "6":
                        start = decimal.Parse("1.5");
                        end = decimal.Parse("1.99");
                        expression = expression.And(t => t.Weight >= start && t.Weight <= end);
                        break;

                    case "7":
                        start = decimal.Parse("2.0");
                        end = decimal.Parse("2.99");
                        expression = expression.And(t => t.Weight >= start && t.Weight <= end);
                        break;

                    case "8":
                        start = decimal.Parse("3.0");
                        end = decimal.Parse("3.99");
                        expression = expression.And(t => t.Weight >= start && t.Weight <= end);
                        break;

                    case "9":
                        start = decimal.Parse("4.0");
                        end = decimal.Parse("4.99");
                        expression = expression.And(t => t.Weight >= start && t.Weight <= end);
                        break;

                    // The highest range is 5.0 to 5.99. Weights above 5.99 can only be returned
                    // when no weight choice is given.
                    case "10":
                        start = decimal.Parse("5.0");
                        end = decimal.Parse("5.99");
                        expression = expression.And(t => t.Weight >= start && t.Weight <= end);
                        break;
                }
            }

            if (!queryParam["shape"].IsEmpty())
            {
                string shape = queryParam["shape"].ToString();
                // An exact string comparison. A Shape value with different casing or extra spaces,
                // for example "round", will not match choice "1".
                switch (shape)
                {
                    case "0":
                        break;

                    case "1":
                        expression = expression.And(t => t.Shape == "Round");
                        break;

                    case "2":
                        expression = expression.And(t => t.Shape == "Pear");
                        break;

                    case "3":
                        expression = expression.And(t => t.Shape == "Oval");
                        break;

                    case "4":
                        expression = expression.And(t => t.Shape == "Heart");
                        break;

                    case "5":
                        expression = expression.And(t => t.Shape == "Emerald");
                        break;

                    case "6":
                        expression = expression.And(t => t.Shape == "Radiant");
                        break;

                    case "7":
                        expression = expression.And(t => t.Shape == "Asscher");
                        break;

                    case "8":
                        expression = expression.And(t => t.Shape == "Princess");
                        break;

                    case "9":
                        expression = expression.And(t => t.Shape == "Cushion");
                        break;
                }
            }

            if (!queryParam["color"].IsEmpty())
            {
                string color = queryParam["color"].ToString();
                // Color uses Contains and not equality. A Color value holding more than one of
                // these letters, for example "D-E", matches both choice "1" and choice "2".
                switch (color)
                {
                    case "0":
                        break;

                    case "1":
                        expression = expression.And(t => t.Color.Contains("D"));
                        break;

                    case "2":
                        expression = expression.And(t => t.Color.Contains("E"));
                        break;

                    case "3":
                        expression = expression.And(t => t.Color.Contains("F"));
                        break;

                    case "4":
                        expression = expression.And(t => t.Color.Contains("G"));
                        break;

                    case "5":
                        expression = expression.And(t => t.Color.Contains("H"));
                        break;

                    case "6":
                        expression = expression.And(t => t.Color.Contains("I"));
                        break;

                    case "7":
                        expression = expression.And(t => t.Color.Contains("J"));
                        break;

                    case "8":
                        expression = expression.And(t => t.Color.Contains("K"));
                        break;

                    case "9":
                        expression = expression.And(t => t.Color.Contains("L"));
                        break;
                    case "10":
                        expression = expression.And(t => t.Color.Contains("M"));
                        break;
                    case "11":
                        expression = expression.And(t => t.Color.Contains("N"));
                        break;
                }
            }

            if (!queryParam["clarity"].IsEmpty())
            {
                string clarity = queryParam["clarity"].ToString();
                // Clarity, polish, symmerty and cut are exact matches on fixed codes. Choice "6"
                // in the next three blocks matches the literal text "N/A".
                switch (clarity)
                {
                    case "0":
                        break;

                    case "1":
                        expression = expression.And(t => t.Clarity == "IF");
                        break;

                    case "2":
                        expression = expression.And(t => t.Clarity == "VVS1");
                        break;

                    case "3":
                        expression = expression.And(t => t.Clarity == "VVS2");
                        break;

                    case "4":
                        expression = expression.And(t => t.Clarity == "VS1");
                        break;

                    case "5":
                        expression = expression.And(t => t.Clarity == "VS2");
                        break;

                    case "6":
                        expression = expression.And(t => t.Clarity == "SI1");
                        break;

                    case "7":
                        expression = expression.And(t => t.Clarity == "SI2");
                        break;

                    case "8":
                        expression = expression.And(t => t.Clarity == "SI3");
                        break;

                    case "9":
                        expression = expression.And(t => t.Clarity == "I1");
                        break;

                    case "10":
                        expression = expression.And(t => t.Clarity == "I2");
                        break;

                    case "11":
                        expression = expression.And(t => t.Clarity == "I3");
                        break;
                }
            }

            if (!queryParam["polish"].IsEmpty())
            {
                string polish = queryParam["polish"].ToString();
                switch (polish)
                {
                    case "0":
                        break;

                    case "1":
                        expression = expression.And(t => t.Polish == "EX");
                        break;

                    case "2":
                        expression = expression.And(t => t.Polish == "VG");
                        break;

                    case "3":
                        expression = expression.And(t => t.Polish == "G");
                        break;

                    case "4":
                        expression = expression.And(t => t.Polish == "F");
                        break;

                    case "5":
                        expression = expression.And(t => t.Polish == "P");
                        break;

                    case "6":
                        expression = expression.And(t => t.Polish == "N/A");
                        break;
                }
            }

            // The JSON key is read as "symmerty", while the entity property is Symmetry. A client
            // that sends the key spelled any other way gets no symmetry filter.
            if (!queryParam["symmerty"].IsEmpty())
            {
                string symmerty = queryParam["symmerty"].ToString();
                switch (symmerty)
                {
                    case "0":
                        break;

                    case "1":
                        expression = expression.And(t => t.Symmetry == "EX");
                        break;

                    case "2":
                        expression = expression.And(t => t.Symmetry == "VG");
                        break;

                    case "3":
                        expression = expression.And(t => t.Symmetry == "G");
                        break;

                    case "4":
                        expression = expression.And(t => t.Symmetry == "F");
                        break;

                    case "5":
                        expression = expression.And(t => t.Symmetry == "P");
                        break;

                    case "6":
                        expression = expression.And(t => t.Symmetry == "N/A");
                        break;
                }
            }

            if (!queryParam["cut"].IsEmpty())
            {
                string cut = queryParam["cut"].ToString();
                switch (cut)
                {
                    case "0":
                        break;

                    case "1":
                        expression = expression.And(t => t.Cut == "EX");
                        break;

                    case "2":
                        expression = expression.And(t => t.Cut == "VG");
                        break;

                    case "3":
                        expression = expression.And(t => t.Cut == "G");
                        break;

                    case "4":
                        expression = expression.And(t => t.Cut == "F");
                        break;

                    case "5":
                        expression = expression.And(t => t.Cut == "P");
                        break;

                    case "6":
                        expression = expression.And(t => t.Cut == "N/A");
                        break;
                }
            }

            if (!queryParam["location"].IsEmpty())
            {
                string location = queryParam["location"].ToString();
                // Location compares the whole stored text, so a location must equal one of these
                // three strings exactly to match.
                switch (location)
                {
                    case "0":
                        break;

                    case "1":
                        expression = expression.And(t => t.Location == "ShangHai Warehouse");
                        break;

                    case "2":
                        expression = expression.And(t => t.Location == "HongKong Warehouse");
                        break;

                    case "3":
                        expression = expression.And(t => t.Location == "U.S.A Warehouse");
                        break;
                }
            }

            // The "sort" key filters on the Other column; it does not change the order of the
            // results, which are still ordered by Weight.
            if (!queryParam["sort"].IsEmpty())
            {
                string sort = queryParam["sort"].ToString();
                switch (sort)
                {
                    case "0":
                        break;

                    case "1":
                        expression = expression.And(t => t.Other == "Rough");
                        break;

                    case "2":
                        expression = expression.And(t => t.Other == "Polished");
                        break;
                }
            }

            // The same role-based warehouse restriction as in the first GetList.
            if (OperatorProvider.Provider.GetCurrent().RoleFullName == "客户")
            {
                expression = expression.And(t => t.WhCode == "10");
            }
            // This condition is added whatever the query says, so locked products never appear in
            // this search.
            expression = expression.And(t => t.IsLock == false);
            return service.FindList(expression, pagination).OrderBy(t => t.Weight).ToList();
        }

        public LANTAVIAProductEntity GetForm(string keyValue)
        {
            // Looks up a single entity by its key value through the repository.
            return service.FindEntity(keyValue);
        }

        public void DeleteForm(string keyValue)
        {
            // Deletes by predicate, so every row whose F_Id equals keyValue is removed. A key that
            // matches no row removes nothing.
            service.Delete(t => t.F_Id == keyValue);
        }

        public void SubmitForm(LANTAVIAProductEntity productEntity, string keyValue)
        {
            // A non-empty keyValue means the entity already exists: Modify is given the key before
            // the update. A null or empty keyValue goes to Create and then Insert instead.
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
        /// Calls Update once for each entity, in list order. An empty list writes nothing, and a
        /// null list throws when the foreach starts. Every call goes through the same repository
        /// field.
        /// </summary>
        public void PrsSell(List<LANTAVIAProductEntity> ProductEntityList)
        {
            foreach (LANTAVIAProductEntity entity in ProductEntityList)
            {
                service.Update(entity);
            }
        }
    }
}
