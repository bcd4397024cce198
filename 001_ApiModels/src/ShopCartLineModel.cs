/*
 * Shapes of one cart line. ShopCartLineModel carries ids, quantities, prices, locations, notes,
 * display data and units, and SubItems holds child lines of the same type so lines can form a
 * tree; ParentID is a separate long that nothing here links to SubItems. ShopCartLineQtyAssignment
 * reuses CartLineAllocationQty unchanged as the element type of QtyAssignments.
 */
using System;
using System.Collections.Generic;

namespace ApiModels
{
    public class ShopCartLineQtyAssignment : CartLineAllocationQty
    {
    }

    public class ShopCartLineModel
    {
        public long ID { get; set; }
        public long CartNo { get; set; }
        /// <summary>
        /// LineTotal and Price are stored side by side; nothing here derives one from the other or
        /// from OrderQty.
        /// </summary>
        public decimal LineTotal { get; set; }
        public long Free { get; set; }
        public string CustCode { get; set; }
        public long CurrentAvail { get; set; }
        /// <summary>
        /// OrderQty, AvailQty, OrigOrdQty, BOQty and Free are independent longs with no rule tying
        /// them together in this class.
        /// </summary>
        public long OrderQty { get; set; }
        public long AvailQty { get; set; }
        public decimal Price { get; set; }
        public PricingObject Pricing { get; set; }
        public string Note { get; set; }
        public string SourceLoc { get; set; }
        public string ShipLoc { get; set; }
        public long OrigOrdQty { get; set; }
        public long BOQty { get; set; }
        public bool SaleItem { get; set; }
        public string Misc1 { get; set; }
        public string Misc2 { get; set; }
        public string Misc3 { get; set; }
        public string PurchaseUOM { get; set; }
        public bool DisableDeleteItem { get; set; }
        public bool DisableEditQty { get; set; }
        public bool HideChildItems { get; set; }
        public long ParentID { get; set; }
        public CartPartTypes PartType { get; set; }
        public IEnumerable<ShopCartLineModel> SubItems { get; set; }
        public string SystemNote { get; set; }
        public string PartDesc { get; set; }
        public string PartNo { get; set; }
        public long FreeStock { get; set; }
        public string StockAvailText { get; set; }
        public string InventoryLink { get; set; }
        public string ShipsFromLocation { get; set; }
        public bool ShowShipsFrom { get; set; }
        public string Image { get; set; }
        public bool MixedDiscountAvail { get; set; }
        public string CartDescription { get; set; }
        public IEnumerable<ShopCartLineQtyAssignment> QtyAssignments { get; set; }
        /// <summary>
        /// UOMDisplay items extend UOMDetails with display text and a default-unit flag, while
        /// UOMInfoDetails holds plain UOMDetails.
        /// </summary>
        public IEnumerable<UOMDisplay> UOMDisplay { get; set; }
        public string UOMDisplayText { get; set; }
        public IEnumerable<UOMDetails> UOMInfoDetails { get; set; }
        /// <summary>
        /// RequestedShipDate is nullable, so a line can carry no date, unlike the non-nullable ship
        /// dates on ShopCart.
        /// </summary>
        public DateTime? RequestedShipDate { get; set; }
        public bool ReqestedShipDateUsed { get; set; }
        public decimal ItemWeight { get; set; }
        public bool IsAssembly { get; set; }
        public bool IsInvalid { get; set; }
    }
}
