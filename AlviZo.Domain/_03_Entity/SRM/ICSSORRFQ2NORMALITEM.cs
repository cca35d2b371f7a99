/*
 * Carries one item line of a quotation request, all as strings. It matches
 * ICSSORRFQRequestFrom2NORMALITEM except that it adds RFQCODE, EATTRIBUTE18 and Vendorsing and
 * lacks Purchasing. Copying one type into the other therefore drops those fields or leaves them
 * unset.
 */
namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// Item line of a request for quotation (table ICSSORRFQ2NORMALITEM).
    /// </summary>
    public class ICSSORRFQ2NORMALITEM
    {
        public string COSTANALYSISTEMPLATE { get; set; }
        public string CURRENCY { get; set; }
        public string CustomerSpecified { get; set; }
        public string EATTRIBUTE18 { get; set; }
        public string HASCOSTDETAILS { get; set; }
        public string ID { get; set; }
        public string InvDesc { get; set; }
        public string InvStd { get; set; }
        /// <summary>
        /// ISINCLUDETAX and HASCOSTDETAILS are strings, not bools, so the text that means yes or no
        /// is a convention between the code that writes them and the code that reads them.
        /// </summary>
        public string ISINCLUDETAX { get; set; }
        public string ITEMCLASSID { get; set; }
        public string ITEMCODE { get; set; }
        public string ITEMNAME { get; set; }
        public string ITEMTYPE { get; set; }
        public string ManuFacturer { get; set; }
        public string ManuFacturerInvCode { get; set; }
        public string MaterialGrade { get; set; }
        public string MEMO { get; set; }
        public string PRINCINGITEMCODE { get; set; }
        public string ProjectInfo { get; set; }
        /// <summary>
        /// REFERPRICE and REQUESTQUANTITY are text, so any arithmetic needs parsing, and a
        /// malformed value fails only at that point.
        /// </summary>
        public string REFERPRICE { get; set; }
        public string REQUESTQUANTITY { get; set; }
        public string Requirements { get; set; }
        public string RFQCODE { get; set; }
        public string RFQITEMREFERCODE { get; set; }
        public string Source { get; set; }
        public string TechnicalDirector { get; set; }
        public string UNIT { get; set; }
        public string Vendorsing { get; set; }
        public string WorkPoint { get; set; }
        public string YearQty { get; set; }
    }
}
