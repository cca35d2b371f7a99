/*
 * Declares data access for discount band rows, where reads and deletes take LINQ expression
 * predicates and writes take one entity at a time. Unlike the other ProductManage repositories, it
 * has no IQueryable method, so filtered reads go through FindList or FindEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using AlviZo.Code;
using AlviZo.Domain.Entity.ProductManage;

namespace AlviZo.Domain.IRepository.ProductManage
{
    /// <summary>
    /// Customer discount bands (table LANTAVIADiscountRate).
    /// </summary>
    public interface IICSDiscountRateRepository
    {
        List<LANTAVIADiscountRateEntity> FindList(Expression<Func<LANTAVIADiscountRateEntity, bool>> predicate, Pagination pagination);
        LANTAVIADiscountRateEntity FindEntity(string keyValue);
        LANTAVIADiscountRateEntity FindEntity(Expression<Func<LANTAVIADiscountRateEntity, bool>> predicate);
        int Delete(Expression<Func<LANTAVIADiscountRateEntity, bool>> predicate);
        int Update(LANTAVIADiscountRateEntity entity);
        int Insert(LANTAVIADiscountRateEntity entity);
    }
}
