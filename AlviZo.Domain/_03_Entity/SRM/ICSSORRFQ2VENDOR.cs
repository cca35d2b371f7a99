/*
 * Carries one vendor's terms on a quotation request. TAXRATE, ISCLOSED and ISSHOWPRICE are
 * strings, so the scale of the rate and the text used for flags are set only by the code that
 * fills them.
 */
namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// Vendor invited to a request for quotation (table ICSSORRFQ2VENDOR).
    /// </summary>
    public class ICSSORRFQ2VENDOR
    {
        public string ADDITION1 { get; set; }
        public string CURRENCY { get; set; }
        public string ID { get; set; }
        public string ISCLOSED { get; set; }
        public string ISSHOWPRICE { get; set; }
        public string LOCATIONCODE { get; set; }
        public string PAYMENTCONDITION { get; set; }
        public string PRINCINGVENDORCODE { get; set; }
        public string TAXRATE { get; set; }
        public string VENDORCODE { get; set; }
        public string VENDORTYPE { get; set; }
        public string WorkPoint { get; set; }
    }
}
