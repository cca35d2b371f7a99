namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// Item of a performance template (table ICSPERFTEMPLATEMITEM).
    /// </summary>
    public class ICSPERFTEMPLATEMITEM
    {
        public string MITEMCODE { get; set; }
        public string MITEMDESCRIPTION { get; set; }
        public string MITEMNAME { get; set; }
        public string MITEMSCORE { get; set; }
        public string WorkPoint { get; set; }
    }
}
