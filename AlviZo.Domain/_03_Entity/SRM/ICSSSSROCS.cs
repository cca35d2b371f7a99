/*
 * Carries one vendor item price, with its quantity price lines in list.
 */
using System;
using System.Collections.Generic;

namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// Vendor item price posted to the ERP price interface (XBJInv_PriceByYL); no table.
    /// </summary>
    public class ICSSSSROCS
    {
        public int bTaxCost { get; set; }
        public string cComUnitCode { get; set; }
        public string cExch_Name { get; set; }
        public string cInvCode { get; set; }
        public string cVenCode { get; set; }
        /// <summary>
        /// dDisableDate and dEnableDate are non-nullable, so an unset date is DateTime.MinValue
        /// rather than absent.
        /// </summary>
        public DateTime dDisableDate { get; set; }
        public DateTime dEnableDate { get; set; }
        public string ID { get; set; }
        public int iSupplyType { get; set; }
        /// <summary>
        /// Starts empty, so lines can be added without a null check unless a caller assigns null.
        /// </summary>
        public List<CreateVendorInventoryPriceDetailEntity> list { get; set; } = new List<CreateVendorInventoryPriceDetailEntity>();
        public string WorkPoint { get; set; }
    }
}
