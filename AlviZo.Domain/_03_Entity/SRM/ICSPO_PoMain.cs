/*
 * Carries selected purchase order line columns as strings only. ArriveDate, DeliveryDate and IsNew
 * are text, so their format and accepted values come from the code that fills them.
 */
namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// Purchase order line (table ICSPO_PoMain).
    /// </summary>
    public class ICSPO_PoMain
    {
        public string ID { get; set; }
        public string POCode { get; set; }
        public string PORow { get; set; }
        public string WorkPoint { get; set; }
        public string ArriveDate { get; set; }
        public string DeliveryDate { get; set; }
        public string IsNew { get; set; }
        public string EATTRIBUTE6 { get; set; }
        public string EATTRIBUTE9 { get; set; }
        public string EATTRIBUTE29 { get; set; }
        public string EATTRIBUTE30 { get; set; }
    }
}
