/*
 * Represents one cart line with part data, long quantities, double prices and weights, and flags
 * that limit deleting or editing. Lines can nest through SubItems, a list of CartLine, and
 * ParentID has the same long type as ID.
 */
using System;
using System.Collections.Generic;

namespace ApiModels
{
    public class CartLine
    {
        public string ItemID { get; set; }
        public string PartNo { get; set; }
        public string PartDesc { get; set; }
        public string ItemUOM { get; set; }
        public double PriceInCart { get; set; }
		/// <summary>
		/// Each ItemNotes entry carries its own PartNo as well as topic and note text.
		/// </summary>
		public List<ItemNotes> ItemNotes { get; set; }
        public long ID { get; set; }
        public long CartNo { get; set; }
        public double LineTotal { get; set; }
        public long Free { get; set; }
        public string CustCode { get; set; }
        public long CurrentAvail { get; set; }
        public double BaseUnitWeight { get; set; }
        public long BaseUnitOrderQty { get; set; }
        public long OrderQty { get; set; }
        public long AvailQty { get; set; }
        public double Price { get; set; }
        /// <summary>
        /// PricingObject form kept next to the plain double Price and PriceInCart values.
        /// </summary>
        public PricingObject Pricing { get; set; }
        public string Note { get; set; }
        public long SourceLoc { get; set; }
        public long ShipLoc { get; set; }
        public long OrigOrdQty { get; set; }
        public long BOQty { get; set; }
        public bool SaleItem { get; set; }
        public DateTime Addtime { get; set; }
        /// <summary>
        /// Non-nullable DateTime, so an unset value is DateTime.MinValue rather than null.
        /// </summary>
        public DateTime NonNullableRequestedShipDate { get; set; }
        public string LineStatus { get; set; }
        public string AddedFrom { get; set; }
        public string Misc1 { get; set; }
        public string Misc2 { get; set; }
        public string Misc3 { get; set; }
        public string PurchaseUOM { get; set; }
        public bool DisableDeleteItem { get; set; }
        public bool DisableEditQty { get; set; }
        public bool HideChildItems { get; set; }
        public long ParentID { get; set; }
        public CartPartTypes PartType { get; set; }
        /// <summary>
        /// Null until assigned, so a line without children may hold null instead of an empty list.
        /// </summary>
        public List<CartLine> SubItems { get; set; }
        public string SystemNote { get; set; }
        public string Description { get; set; }
        public bool IsInvalid { get; set; }
    }
}
