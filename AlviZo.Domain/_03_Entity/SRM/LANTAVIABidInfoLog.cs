/*
 * Holds one row's values as plain auto-properties with no logic or validation: string codes and
 * names, decimal amounts and quantities, one bool flag and one int.
 */
namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// History of a vendor bid line (table LANTAVIABidInfoLog).
    /// </summary>
    public class LANTAVIABidInfoLog
    {
        /// <summary>
        /// BDID, ID and InfoID are plain strings; nothing in this class links them to each other or
        /// checks their form.
        /// </summary>
        public string BDID { get; set; }
        public string BidCode { get; set; }
        public decimal CastPrice { get; set; }
        public string Currency { get; set; }
        public decimal DailyMetalPrices { get; set; }
        public decimal ExchangeRate { get; set; }
        public string Futures { get; set; }
        public string ID { get; set; }
        public string InfoID { get; set; }
        public bool IsCast { get; set; }
        public decimal MinPackQuantity { get; set; }
        public decimal MOQ { get; set; }
        public string Origin { get; set; }
        public decimal ProcessingFee { get; set; }
        public string Purchaser { get; set; }
        public decimal Tariff { get; set; }
        public int TaxAmount { get; set; }
        public string TradeMethod { get; set; }
        public decimal TransportFee { get; set; }
        public decimal VAT { get; set; }
        public string VenFullName { get; set; }
        public decimal WSCastPrice { get; set; }
    }
}
