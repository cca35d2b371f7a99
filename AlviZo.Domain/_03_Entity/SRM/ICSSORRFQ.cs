/*
 * Carries a quotation request header. Every field except isUpdate is a string, so dates such as
 * BEGINDATE and status values such as STATUS and RFQstatus arrive as unchecked text.
 */
namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// Request for quotation header (table ICSSORRFQ).
    /// </summary>
    public class ICSSORRFQ
    {
        public string ADDITION2 { get; set; }
        /// <summary>
        /// These are named as arrays but typed as strings, so any list content must be encoded in
        /// the text.
        /// </summary>
        public string arrayBidDocBD { get; set; }
        public string arrayBidDocGYS { get; set; }
        public string BEGINDATE { get; set; }
        public string COSTANALYSISTEMPLATE { get; set; }
        public string COSTTYPE { get; set; }
        public string FileName { get; set; }
        public string HASCOSTDETAILS { get; set; }
        public string ISUNIFYANALYSISTEMPLATE { get; set; }
        /// <summary>
        /// Non-nullable, so an object built without setting it reads as false.
        /// </summary>
        public bool isUpdate { get; set; }
        public string MEMO { get; set; }
        public string POCT { get; set; }
        public string PURCHUGCODE { get; set; }
        public string PURTeam { get; set; }
        public string RFQCODE { get; set; }
        public string RFQNAME { get; set; }
        public string RFQstatus { get; set; }
        public string STATUS { get; set; }
        public string WorkPoint { get; set; }
    }
}
