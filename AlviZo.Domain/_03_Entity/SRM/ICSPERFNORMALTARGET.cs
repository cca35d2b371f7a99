/*
 * Holds one performance target. All fields are strings, so EffDate, DisDate, NORMALTARGETValue and
 * TARGETSCORE get no type check here and any text passes through.
 */
namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// Performance normal target (table ICSPERFNORMALTARGET).
    /// </summary>
    public class ICSPERFNORMALTARGET
    {
        public string DisDate { get; set; }
        public string EffDate { get; set; }
        public string NORMALTARGETCATEGORY { get; set; }
        public string NORMALTARGETValue { get; set; }
        public string REMARK { get; set; }
        public string TARGETSCORE { get; set; }
        public string WorkPoint { get; set; }
    }
}
