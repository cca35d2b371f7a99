/*
 * Carries one vendor bid line. Only CastPrice, IsCast, IsDid and MTIME are typed; rates, fees and
 * quantities such as ExchangeRate, VAT, Tariff and MOQ are strings that need parsing before any
 * arithmetic.
 */
using System;

namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// Vendor bid line (table LANTAVIABidInfoDetail).
    /// </summary>
    public class LANTAVIABidInfoDetail
    {
        public string arrayShellFabricDetail { get; set; }
        public string BDID { get; set; }
        public string BidCode { get; set; }
        /// <summary>
        /// CastPrice is a decimal but WSCastPrice is a string, so comparing the two means parsing
        /// WSCastPrice first.
        /// </summary>
        public decimal CastPrice { get; set; }
        public string Currency { get; set; }
        public string DailyMetalPrices { get; set; }
        public string ENTTRIBUTE1 { get; set; }
        public string ExchangeRate { get; set; }
        public string Futures { get; set; }
        public string ID { get; set; }
        public string InfoID { get; set; }
        /// <summary>
        /// IsCast and IsDid are non-nullable bools, so a line built without them reads as false for
        /// both.
        /// </summary>
        public bool IsCast { get; set; }
        public bool IsDid { get; set; }
        public string MinPackQuantity { get; set; }
        public string MOQ { get; set; }
        /// <summary>
        /// Non-nullable, so an unset time holds DateTime.MinValue.
        /// </summary>
        public DateTime MTIME { get; set; }
        public string MUSER { get; set; }
        public string MUSERName { get; set; }
        public string Origin { get; set; }
        public string ProcessingFee { get; set; }
        public string Purchaser { get; set; }
        public string Remarks { get; set; }
        public string Tariff { get; set; }
        public string TaxAmount { get; set; }
        public string TradeMethod { get; set; }
        public string TransportFee { get; set; }
        public string VAT { get; set; }
        public string VenFullName { get; set; }
        public string VenRemark { get; set; }
        public string WorkPoint { get; set; }
        public string WSCastPrice { get; set; }
        public string ZBVendorCode { get; set; }
    }
}
