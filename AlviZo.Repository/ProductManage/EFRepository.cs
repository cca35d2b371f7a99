using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using AlviZo.Code;
using AlviZo.Data.Extensions;

namespace AlviZo.Repository.ProductManage
{
    /// <summary>
    /// Reads and writes one entity table through Entity Framework. Each call works on its own context
    /// and connection, opened first so that a connection failure surfaces as SqlClient's SqlException.
    /// </summary>
    public class EFRepository<TEntity> where TEntity : class
    {
        private static ProductManageDbContext Open()
        {
            SqlConnection conn = new SqlConnection(SqlHelper.ConnectionString);
            conn.Open();
            return new ProductManageDbContext(conn);
        }

        /// <summary>one page of the matching rows, sorted by the grid's column; sets the grid's row count</summary>
        public List<TEntity> FindList(Expression<Func<TEntity, bool>> predicate, Pagination pagination)
        {
            using (ProductManageDbContext db = Open())
            {
                IQueryable<TEntity> query = db.Set<TEntity>().Where(predicate);
                pagination.records = query.Count();
                query = OrderBy(query, string.IsNullOrWhiteSpace(pagination.sidx) ? "F_Id" : pagination.sidx,
                    "desc".Equals(pagination.sord, StringComparison.OrdinalIgnoreCase));
                if (pagination.rows > 0)
                {
                    int page = pagination.page > 0 ? pagination.page : 1;
                    query = query.Skip((page - 1) * pagination.rows).Take(pagination.rows);
                }
                return query.ToList();
            }
        }

        /// <summary>the matching rows; they are read here, so the connection is closed again before the caller sorts them</summary>
        public IQueryable<TEntity> IQueryable(Expression<Func<TEntity, bool>> predicate)
        {
            using (ProductManageDbContext db = Open())
            {
                return db.Set<TEntity>().Where(predicate).ToList().AsQueryable();
            }
        }

        /// <summary>the row with key F_Id = keyValue, or null</summary>
        public TEntity FindEntity(string keyValue)
        {
            using (ProductManageDbContext db = Open())
            {
                return db.Set<TEntity>().Find(keyValue);
            }
        }

        /// <summary>the first matching row, or null</summary>
        public TEntity FindEntity(Expression<Func<TEntity, bool>> predicate)
        {
            using (ProductManageDbContext db = Open())
            {
                return db.Set<TEntity>().FirstOrDefault(predicate);
            }
        }

        public int Delete(Expression<Func<TEntity, bool>> predicate)
        {
            using (ProductManageDbContext db = Open())
            {
                DbSet<TEntity> set = db.Set<TEntity>();
                set.RemoveRange(set.Where(predicate));
                return db.SaveChanges();
            }
        }

        /// <summary>writes the properties the entity carries (not null) to the row of its key</summary>
        public int Update(TEntity entity)
        {
            using (ProductManageDbContext db = Open())
            {
                db.Set<TEntity>().Attach(entity);
                var entry = db.Entry(entity);
                foreach (string name in entry.CurrentValues.PropertyNames)
                {
                    if (name != "F_Id" && entry.Property(name).CurrentValue != null)
                    {
                        entry.Property(name).IsModified = true;
                    }
                }
                return db.SaveChanges();
            }
        }

        public int Insert(TEntity entity)
        {
            using (ProductManageDbContext db = Open())
            {
                db.Set<TEntity>().Add(entity);
                return db.SaveChanges();
            }
        }

        /// <summary>query sorted by the property named propertyName</summary>
        private static IQueryable<TEntity> OrderBy(IQueryable<TEntity> query, string propertyName, bool descending)
        {
            ParameterExpression t = Expression.Parameter(typeof(TEntity), "t");
            MemberExpression property = Expression.Property(t, propertyName);
            MethodCallExpression call = Expression.Call(typeof(Queryable), descending ? "OrderByDescending" : "OrderBy",
                new[] { typeof(TEntity), property.Type }, query.Expression, Expression.Quote(Expression.Lambda(property, t)));
            return query.Provider.CreateQuery<TEntity>(call);
        }
    }
}
