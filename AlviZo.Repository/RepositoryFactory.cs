namespace AlviZo.Repository
{
    /// <summary>
    /// Base of the service classes: hands them the data access of the application database.
    /// </summary>
    public class RepositoryFactory<TEntity> where TEntity : class, new()
    {
        public IRepository<TEntity> Repository()
        {
            return new RepositoryBase<TEntity>();
        }

        public IRepository<TEntity> BaseRepository()
        {
            return new RepositoryBase<TEntity>();
        }
    }
}
