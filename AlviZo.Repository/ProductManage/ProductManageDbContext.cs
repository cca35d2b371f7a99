using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Data.SqlClient;
using AlviZo.Data.Extensions;
using AlviZo.Domain.Entity.ProductManage;

namespace AlviZo.Repository.ProductManage
{
    /// <summary>
    /// Entity Framework context of the product tables on the application database ("connstr").
    /// It maps existing tables only: it never creates or migrates the database.
    /// </summary>
    [DbConfigurationType(typeof(ProductManageDbConfiguration))]
    public class ProductManageDbContext : DbContext
    {
        static ProductManageDbContext()
        {
            Database.SetInitializer<ProductManageDbContext>(null);
        }

        /// <summary>the context owns the connection and closes it when disposed</summary>
        public ProductManageDbContext(SqlConnection connection)
            : base(connection, true)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<LANTAVIAProductEntity>();
            modelBuilder.Entity<LANTAVIAProductPreSellEntity>();
            modelBuilder.Entity<LANTAVIAProductPreSellDetailEntity>();
            modelBuilder.Entity<LANTAVIADiscountRateEntity>();
            // EF sends decimals as decimal(18,2) by default, which would round carat weights such as 0.695.
            modelBuilder.Properties<decimal>().Configure(p => p.HasPrecision(18, 6));
        }
    }

    /// <summary>
    /// Registers the SQL Server provider in code, as there is no entityFramework section in Web.config.
    /// </summary>
    public class ProductManageDbConfiguration : DbConfiguration
    {
        public ProductManageDbConfiguration()
        {
            SetProviderServices(SqlProviderServices.ProviderInvariantName, SqlProviderServices.Instance);
        }
    }
}
