using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AlviZo.Domain.Entity.ProductManage
{
    /// <summary>
    /// Discount of a customer for a warehouse and a weight band (table LANTAVIADiscountRate);
    /// customer code "RapaPort" holds the reference price per weight band.
    /// </summary>
    [Table("LANTAVIADiscountRate")]
    public class LANTAVIADiscountRateEntity
    {
        [Key]
        public string F_Id { get; set; }
        public string CusCode { get; set; }
        public string WHType { get; set; }
        public decimal? StartValue { get; set; }
        public decimal? EndValue { get; set; }
        public decimal? Discount { get; set; }

        public void Create()
        {
            F_Id = Guid.NewGuid().ToString();
        }

        public void Modify(string keyValue)
        {
            F_Id = keyValue;
        }
    }
}
