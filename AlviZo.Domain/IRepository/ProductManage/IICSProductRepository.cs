/*
 * Declares access to product rows, with the same set of operations as the order header repository
 * but typed to LANTAVIAProductEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using AlviZo.Code;
using AlviZo.Domain.Entity.ProductManage;

namespace AlviZo.Domain.IRepository.ProductManage
{
    /// <summary>
    /// Products (table LANTAVIAProduct).
    /// </summary>
    public interface IICSProductRepository
    {
        List<LANTAVIAProductEntity> FindList(Expression<Func<LANTAVIAProductEntity, bool>> predicate, Pagination pagination);
        IQueryable<LANTAVIAProductEntity> IQueryable(Expression<Func<LANTAVIAProductEntity, bool>> predicate);
        LANTAVIAProductEntity FindEntity(string keyValue);
        /// <summary>
        /// A broad predicate such as p =&gt; p.WhCode == "10" matches every product in that
        /// warehouse, so one call removes them all.
        /// </summary>
        int Delete(Expression<Func<LANTAVIAProductEntity, bool>> predicate);
        int Update(LANTAVIAProductEntity entity);
        int Insert(LANTAVIAProductEntity entity);
    }
}
