using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AlviZo.Domain.Entity.ProductManage
{
    /// <summary>
    /// Product (diamond) in stock (table LANTAVIAProduct). Numbers and flags are nullable so that a
    /// partial update leaves the columns it does not carry unchanged.
    /// </summary>
    [Table("LANTAVIAProduct")]
    public class LANTAVIAProductEntity
    {
        [Key]
        public string F_Id { get; set; }
        public string ProductSN { get; set; }
        public string Measurement { get; set; }
        /// <summary>Rough or Polished</summary>
        public string Other { get; set; }
        public string Location { get; set; }
        public decimal? Price { get; set; }
        public decimal? BasePrice { get; set; }
        public decimal? InvQty { get; set; }
        /// <summary>finished weight</summary>
        public decimal? Weight { get; set; }
        /// <summary>rough weight</summary>
        public decimal? GrossWeight { get; set; }
        public string Shape { get; set; }
        public string CertificateNo { get; set; }
        public string Color { get; set; }
        public string Clarity { get; set; }
        public string Polish { get; set; }
        public string Symmetry { get; set; }
        public string Cut { get; set; }
        /// <summary>warehouse: 10 finished goods, 12 appraisal</summary>
        [Column("WHCode")]
        public string WhCode { get; set; }
        public bool? IsLock { get; set; }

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
