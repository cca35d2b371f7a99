/*
 * Carries a bid document header with every field a string. StarTime and EndTime need parsing
 * before any ordering check, and arrayBidDocBD and arrayBidDocGYS hold any list content as one
 * string each.
 */
namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// Bid document header (table LANTAVIABidDoc).
    /// </summary>
    public class LANTAVIABicDoc
    {
        public string arrayBidDocBD { get; set; }
        public string arrayBidDocGYS { get; set; }
        public string BidCode { get; set; }
        public string BidName { get; set; }
        public string BidType { get; set; }
        public string BidUser { get; set; }
        public string EndTime { get; set; }
        public string ID { get; set; }
        public string Remark { get; set; }
        public string StarTime { get; set; }
        public string WorkPoint { get; set; }
    }
}
