/*
 * Holds one order line. Create is the only member here that assigns F_Id, giving it a new GUID
 * string, so a line built without calling it keeps a null key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AlviZo.Domain.Entity.ProductManage
{
    /// <summary>
    /// Order line: one product of an order (table LANTAVIAProductPreSellDetail).
    /// </summary>
    [Table("LANTAVIAProductPreSellDetail")]
    public class LANTAVIAProductPreSellDetailEntity
    {
        [Key]
        public string F_Id { get; set; }
        public string PreSell_Id { get; set; }
        public string Product_Id { get; set; }
        public string Product_SN { get; set; }
        /// <summary>
        /// Nullable, so a line can exist without a time.
        /// </summary>
        public DateTime? PreSellTime { get; set; }

        public void Create()
        {
            F_Id = Guid.NewGuid().ToString();
        }
    }
}
