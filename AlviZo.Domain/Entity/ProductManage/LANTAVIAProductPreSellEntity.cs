/*
 * Holds an order header. It has no Create method, so code that builds a new header has to assign
 * F_Id itself, or the key stays null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AlviZo.Domain.Entity.ProductManage
{
    /// <summary>
    /// Order header (table LANTAVIAProductPreSell).
    /// </summary>
    [Table("LANTAVIAProductPreSell")]
    public class LANTAVIAProductPreSellEntity
    {
        [Key]
        public string F_Id { get; set; }
        public string PreSellNo { get; set; }
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        /// <summary>
        /// Null is a third state beside true and false.
        /// </summary>
        public bool? IsConfirm { get; set; }
        public string F_Location { get; set; }
        public string F_CreatorUserId { get; set; }
    }
}
