/*
 * Declares data access by SQL text that returns DataTable or DataSet results. The paged variants
 * take the grid's Pagination by ref so the implementation can fill in the row count. TEntity is
 * constrained but appears in no member.
 */
using System.Data;
using System.Data.Common;
using System.Text;
using AlviZo.Code;

namespace AlviZo.Repository
{
    public interface IRepository<TEntity> where TEntity : class, new()
    {
        DataTable FindTablePageBySql(string strSql, DbParameter[] parameters, ref Pagination jqgridparam);
        DataTable FindTablePageBySql(string strSql, ref Pagination jqgridparam);
        DataTable FindTableBySql(string strSql);
        DataTable FindTableBySql(string strSql, DbParameter[] parameters);
        DataSet FindDataSetBySql(string strSql);
        DataSet FindDataSetBySql(string strSql, DbParameter[] parameters);
        int ExecuteBySql(StringBuilder strSql);
        DataTable FindTableByProc(string procName, DbParameter[] parameters);
    }
}
