/*
 * Declares access to order header rows, offering both a paged list read and a composable query
 * alongside key lookup and single-entity writes.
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
    /// Order headers (table LANTAVIAProductPreSell).
    /// </summary>
    public interface IICSProductPreSellRepository
    {
        List<LANTAVIAProductPreSellEntity> FindList(Expression<Func<LANTAVIAProductPreSellEntity, bool>> predicate, Pagination pagination);
        /// <summary>
        /// Callers can add further operators such as Where or OrderBy to the returned query before
        /// it is enumerated.
        /// </summary>
        IQueryable<LANTAVIAProductPreSellEntity> IQueryable(Expression<Func<LANTAVIAProductPreSellEntity, bool>> predicate);
        LANTAVIAProductPreSellEntity FindEntity(string keyValue);
        /// <summary>
        /// One predicate can match many headers, so a loose filter removes all of them in a single
        /// call.
        /// </summary>
        int Delete(Expression<Func<LANTAVIAProductPreSellEntity, bool>> predicate);
        int Update(LANTAVIAProductPreSellEntity entity);
        int Insert(LANTAVIAProductPreSellEntity entity);
    }
}
