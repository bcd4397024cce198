/*
 * Defines value-only shapes for an item's inventory view and its price display.
 * InventoryDetailModel gathers per-location stock lines and open purchase-order lines, and each
 * line carries its own PickupLocations detail. PriceDetailModel holds price texts, break lists and
 * min and max values for one item. None of the classes holds logic, so every field is set by
 * whoever builds or deserializes them.
 */
using System;
using System.Collections.Generic;

namespace ApiModels
{

    public class InventoryDetailModel
    {
        public string PartNumber { get; set; }
        public string ItemID { get; set; }
        public bool InCart { get; set; }
        /// <summary>
        /// These initializers restate the bool default, so a source that omits the field leaves the
        /// feature off.
        /// </summary>
        public bool EnableLocationSelection { get; set; } = false;
        public bool DisableDueInColumn { get; set; } = false;
        /// <summary>
        /// Neither list is created here, so both stay null until assigned, and readers must check
        /// for null before enumerating them.
        /// </summary>
        public List<InventoryDetailLineModel> InvLines { get; set; }
        public List<InventoryPOLinesDetailModel> POLine { get; set; }

        /// <summary>
        /// LastUpdate is kept as a string, so its format is whatever the producer writes and no
        /// date parsing happens here.
        /// </summary>
        public string LastUpdate { get; set; }
        public string BaseUOM { get; set; }
        public string SalesUOM { get; set; }

        public bool IsAssembly { get; set; } = false;

        public InventoryDetailModel() { }
    }

    public class InventoryPOLinesDetailModel
    {
        public DateTime PO_Line_Due_Date { get; set; }
        public DateTime PO_Line_Last_Modified { get; set; }
        public String PO_Line_Location_ID { get; set; }
        public String PO_Line_PO_Number { get; set; }
        /// <summary>
        /// The open quantity is a 64-bit whole number, matching the Int64 counts on the stock
        /// lines.
        /// </summary>
        public Int64 PO_Line_Qty_Open { get; set; }
        public DateTime PO_Line_Required_Date { get; set; }
        public DateTime PO_Line_Supplier_Ship_Date { get; set; }

        /// <summary>
        /// Each purchase-order line carries its own location detail rather than referring to a
        /// shared one.
        /// </summary>
        public PickupLocations LocDetail { get; set; }

        public InventoryPOLinesDetailModel() { }
    }

    public class InventoryDetailLineModel
    {
        public Int64 Avail { get; set; }
        public Int64 Committed { get; set; }
        public Int64 DueIn { get; set; }
        public string Location { get; set; }
        public Int64 OnBo { get; set; }

        /// <summary>
        /// Location holds the location as a string, while LocDetail carries the structured detail
        /// for the same line.
        /// </summary>
        public PickupLocations LocDetail { get; set; }
        public string Uom { get; set; }
        public bool IsAtMaxDisplay { get; set; }

        public InventoryDetailLineModel() { }
    }

    public class PriceDetailModel
    {
        public string CallForPriceWhenAnonymousText { get; set; }
        public string CallForPriceWhenInvAvailText { get; set; }
        public string CallForPriceWhenInvNotAvailText { get; set; }
        public string CallForPriceWhenHiddenByClassText { get; set; }
        public string CallForPriceWhenOnlyShowInCartText { get; set; }
        public string CallForPriceWhenOnlyShowInCartURLText { get; set; }
        /// <summary>
        /// Both maps are keyed by string, so lookups use the default ordinal comparer unless the
        /// builder supplies another dictionary.
        /// </summary>
        public Dictionary<string, string> PricingItemClassForHiddenPrices { get; set; }
        public Dictionary<string, string> PricingItemClassForQuote { get; set; }
        public bool ShowPrice { get; set; }
        public PriceDisplayOptions PriceDisplayType { get; set; }
        public double QtyOnePrice { get; set; }
        public bool IsOnSale { get; set; }
        public string OneLineDisplay { get; set; }
        public string ViewPriceUrl { get; set; }
        public string ViewPriceUrlText { get; set; }
        /// <summary>
        /// The price breaks are a concrete List, so callers can add to or reorder them in place.
        /// </summary>
        public List<PriceBreaks> PriceBreaks { get; set; }
        /// <summary>
        /// PriceDecimals is stored as text, not as a number, so any conversion happens where it is
        /// read.
        /// </summary>
        public string PriceDecimals { get; set; }

        /// <summary>
        /// MaxPrice and MinPrice are set independently, so nothing here guarantees MinPrice is at
        /// most MaxPrice.
        /// </summary>
        public double MaxPrice { get; set; }
        public double MinPrice { get; set; }
        public string QtyOnePriceDisplay { get; set; }

    }

}
