namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// Vendor (table LANTAVIAVendor).
    /// </summary>
    public class LANTAVIAVendor
    {
        public string VenCode { get; set; }
    }
}
