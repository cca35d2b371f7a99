/*
 * Carries a purchasing group as strings plus an int Flag that is 0 when unset. PURCHUGCODEOld is a
 * field of its own, so it can travel beside PURCHUGCODE.
 */
namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// Purchasing group (table ICSPURCHUG).
    /// </summary>
    public class ICSPURCHUG
    {
        public string PURCHUGCODE { get; set; }
        public string PURCHUGCODEOld { get; set; }
        public string PURCHUGNAME { get; set; }
        public string PURCHUGCONECT { get; set; }
        public string WorkPoint { get; set; }
        public int Flag { get; set; }
    }
}
