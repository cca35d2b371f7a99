/*
 * Inherits all EFRepository access for LANTAVIAProductPreSellDetailEntity, declaring nothing of
 * its own.
 */
using AlviZo.Domain.Entity.ProductManage;
using AlviZo.Domain.IRepository.ProductManage;

namespace AlviZo.Repository.ProductManage
{
    public class PreSellDetailRepository : EFRepository<LANTAVIAProductPreSellDetailEntity>, IICSProductPreSellDetailRepository
    {
    }
}
