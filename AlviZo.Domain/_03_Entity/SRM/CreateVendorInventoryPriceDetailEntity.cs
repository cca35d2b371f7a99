namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// Quantity price line of an ICSSSSROCS price; no table.
    /// </summary>
    public class CreateVendorInventoryPriceDetailEntity
    {
        public string ID { get; set; }
        public float iLowerLimit { get; set; }
        public float iTaxRate { get; set; }
        public float iTaxUnitPrice { get; set; }
        public float iUnitPrice { get; set; }
        public float iUpperLimit { get; set; }
        public string WorkPoint { get; set; }
    }
}
