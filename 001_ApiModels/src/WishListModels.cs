/*
 * Wish list shapes: a header with its items, a quote variant that adds a note, export details,
 * requests for a new item or a new list, and a cross-reference row that links an item to a header
 * by ID.
 */
using System;
using System.Collections.Generic;

namespace ApiModels
{
    public class WishListModel
    {
        public WishListHeader Header { get; set; }
        public IEnumerable<WishListItem> Items { get; set; }
    }
    /// <summary>
    /// Inherits Header and Items and adds only the quote note.
    /// </summary>
    public class WishListQuoteModel : WishListModel
    {
        public string QuoteNote { get; set; }
    }
    public class WishListExportModel
    {
        public string Email { get; set; }
        public string CustCode { get; set; }
        public string ContactId { get; set; }
        public string SalesLoc { get; set; }
        public string DefaultLoc { get; set; }
        public string Taker { get; set; }
        public string Name { get; set; }
        public AddressInfo ShipAddress { get; set; }
    }
    /// <summary>
    /// Link row joining an item ID to a header ID, with its own Id.
    /// </summary>
    public class WishListXRef
    {
        public long Id { get; set; }
        public long ItemId { get; set; }
        public long HeaderId { get; set; }
    }

    public class WishListItem
    {
        public long Id { get; set; }
        public String PartNo { get; set; }
        public String Note { get; set; }
        public int Qty { get; set; }
        public SimpleSku Sku { get; set; }
        public string Description { get; set; }
        public Boolean IsCustom { get; set; }
    }

    /// <summary>
    /// Request to add one item to the list identified by HeaderId.
    /// </summary>
    public class NewWishListItemModel
    {
        public String PartNo { get; set; }
        public int Qty { get; set; }
        public String Note { get; set; }
        public long HeaderId { get; set; }
        public Boolean IsCustom { get; set; }
    }

    public class NewWishListWithItemsModel
    {
        public IEnumerable<NewWishListItemModel> Items { get; set; }
        public string WishListName { get; set; }
    }

    public class WishListHeader
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string UserName { get; set; }
        public string SubmittedBy { get; set; }
        /// <summary>
        /// SubmittedOn and ImportUpdateTime are nullable, so they can be null when unset. AddDate
        /// and LastUpdateDate are plain DateTime values and read as DateTime.MinValue when unset.
        /// </summary>
        public DateTime? SubmittedOn { get; set; }
        public DateTime AddDate { get; set; }
        public string Status { get; set; }
        public string ERPNumber { get; set; }
        public string ImportInfo { get; set; }
        public DateTime? ImportUpdateTime { get; set; }
        public DateTime LastUpdateDate { get; set; }
    }
}
