/*
 * Declares access to order line rows. It has no Update and no paged FindList, so through this
 * contract a line is changed by deleting and reinserting it, and lines are listed by filtering the
 * IQueryable result.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using AlviZo.Domain.Entity.ProductManage;

namespace AlviZo.Domain.IRepository.ProductManage
{
    /// <summary>
    /// Order lines (table LANTAVIAProductPreSellDetail).
    /// </summary>
    public interface IICSProductPreSellDetailRepository
    {
        IQueryable<LANTAVIAProductPreSellDetailEntity> IQueryable(Expression<Func<LANTAVIAProductPreSellDetailEntity, bool>> predicate);
        LANTAVIAProductPreSellDetailEntity FindEntity(string keyValue);
        int Delete(Expression<Func<LANTAVIAProductPreSellDetailEntity, bool>> predicate);
        int Insert(LANTAVIAProductPreSellDetailEntity entity);
    }
}
