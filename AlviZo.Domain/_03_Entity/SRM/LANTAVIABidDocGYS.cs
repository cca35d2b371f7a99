namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// Vendor invited to a bid document (table LANTAVIABidDocGYS).
    /// </summary>
    public class LANTAVIABidDocGYS
    {
        public string ID { get; set; }
        public string ResultConfirmed { get; set; }
        public string RowNo { get; set; }
        public string SupplierCode { get; set; }
    }
}
