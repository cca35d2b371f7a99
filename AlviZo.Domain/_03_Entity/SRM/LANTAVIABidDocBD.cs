/*
 * Carries one item line of a bid document with every field a string, so Quantity and RowNo need
 * parsing before arithmetic or numeric sorting. As text, row "10" sorts before row "2".
 */
namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// Item line of a bid document (table LANTAVIABidDocBD).
    /// </summary>
    public class LANTAVIABidDocBD
    {
        public string cCode { get; set; }
        public string DeliveryTime { get; set; }
        public string ID { get; set; }
        public string InvCode { get; set; }
        public string INVNAME { get; set; }
        public string InvStd { get; set; }
        public string INVUOM { get; set; }
        public string ItemType { get; set; }
        public string ManuFacturer { get; set; }
        public string ManuFacturerInvCode { get; set; }
        public string Quantity { get; set; }
        public string Remark { get; set; }
        public string RowNo { get; set; }
        public string Source { get; set; }
    }
}
