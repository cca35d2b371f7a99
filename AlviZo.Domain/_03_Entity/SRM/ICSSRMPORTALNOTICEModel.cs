/*
 * Carries a portal notice with every field a string, so Status, VendorStatus, NoValidDate and
 * IsOutPottal accept any text, and their allowed values are set by the code that fills them.
 */
namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// Portal notice (table ICSSRMPORTALNOTICE).
    /// </summary>
    public class ICSSRMPORTALNOTICEModel
    {
        public string CompanyCode { get; set; }
        public string IsOutPottal { get; set; }
        public string NoticeContent { get; set; }
        public string NoticeTitle { get; set; }
        public string NoticeType { get; set; }
        public string NoValidDate { get; set; }
        public string Status { get; set; }
        public string VendorStatus { get; set; }
        public string VISIBility { get; set; }
    }
}
