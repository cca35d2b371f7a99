/*
 * Holds a performance check result. Every field, BeginDate, EndDate and SCORE included, is a
 * string, so comparing dates or doing arithmetic on the score needs parsing first.
 */
namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// Vendor performance check result (table ICSPERFCHECKRESULT).
    /// </summary>
    public class ICSPERFCHECKRESULT
    {
        public string BeginDate { get; set; }
        public string EndDate { get; set; }
        public string ID { get; set; }
        public string MITEMCODE { get; set; }
        public string MITEMNAME { get; set; }
        public string SCORE { get; set; }
        public string WorkPoint { get; set; }
    }
}
