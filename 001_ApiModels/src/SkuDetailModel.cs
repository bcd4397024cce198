/*
 * Models the data behind an item detail page: identity, descriptive and page-metadata text,
 * inventory, pricing, purchase state, links and prebuilt HTML fragments. SkuDetailModel is the
 * root. It holds two inventory views, InventoryDisplayDetail and InventoryDisplay, and two price
 * views, PriceDisplay and PriceDetailModel. InventoryDisplayDetail is the only type here with
 * logic, a computed SelectedLocation that picks the flagged entry from its per-location list.
 * PriceBreakDisplay extends PriceBreaks with text and a PriceDisplayReturn, and PriceDisplay uses
 * the same PriceDisplayReturn for its single-price view.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ApiModels
{

    public class SkuDetailModel
    {
        public string ItemID { get; set; }
        /// <summary>
        /// The explicit false restates the bool default, so the item counts as non-assembly unless
        /// a source sets it.
        /// </summary>
        public bool IsAssembly { get; set; } = false;
        public string ItemCode { get; set; }
        public string ItemDescription { get; set; }
        public CategoryHeader CatHeader { get; set; }

        public IEnumerable<PropMgrDisplayModel> ItemProps { get; set; }

        /// <summary>
        /// InvDispV3 is the typed inventory view with per-location details, while InvDisp holds its
        /// detail as untyped objects. Both are filled separately, and nothing here keeps them
        /// consistent.
        /// </summary>
        public InventoryDisplayDetail InvDispV3 { get; set; }
        public InventoryDisplay InvDisp { get; set; }
        public PriceDisplay PriceDisp { get; set; }

        public string DefaultLoc { get; set; }
        public string ShipFromLoc { get; set; }
        public string AltPriceInfo { get; set; }

        public string BreadCrumbs { get; set; }

        public string AltParts { get; set; }

        public string CustomParts { get; set; }
        public string CustomDesc { get; set; }

        public PurchaseEnabledStatus PurchStatus { get; set; }

        public int PurchaseQty { get; set; }

        public string UOMDisplay { get; set; }

        /// <summary>
        /// These properties hold markup as plain strings, and SkuLinks separately carries typed
        /// ItemLink values.
        /// </summary>
        public string SubItemsLinkHtml { get; set; }
        public string AccItemsLinkHtml { get; set; }
        public string SkuLinksHtml { get; set; }
        public IEnumerable<ItemLink> SkuLinks { get; set; }
        public string ItemIndex { get; set; }
        public Favorite Favorites { get; set; }

        public bool ShowPurchaseHistory { get; set; }
        public string PageTitle { get; set; }
        public string PageHeadline { get; set; }
        public string MetaKeyword { get; set; }
        public string MetaDescription { get; set; }
        public string WebDescription { get; set; }
        public bool AllowMultipleUOM { get; set; }
        /// <summary>
        /// MaxInventoryToShow is an int, while the inventory view types use Int64 for their
        /// maximums, so copying between them narrows or widens the value.
        /// </summary>
        public int MaxInventoryToShow { get; set; }
        public bool IsAuthenticated { get; set; }
        /// <summary>
        /// Both free-stock figures are independent Int64 values, so nothing here enforces that the
        /// location figure fits within the total.
        /// </summary>
        public Int64 TotalFreeStock { get; set; }
        public Int64 LocationFreeStock { get; set; }

        public string SupplierLogo { get; set; }


        /// <summary>
        /// The explicit false restates the bool default, so family items stay enabled unless a
        /// source sets this.
        /// </summary>
        public bool DisableFamilyItems { get; set; } = false;

        public bool DownloadSkuDetailPdf { get; set; }
        public string FavLink { get; set; }
        public bool IsRetail { get; set; }
        public string ItemDetailLink { get; set; }
        public string MoreInfoLink { get; set; }
        public string AccessoryItemsLink { get; set; }
        public string PartNumberNoSpace { get; set; }
        public string ExportSkuHtml { get; set; }
        public string MoreInfoPanel { get; set; }
        public string ItemFamiliesPanel { get; set; }
        public string FavWishCombo { get; set; }
        public string ItemPurchaseHistoryLink { get; set; }
        public bool IsAnonymous { get; set; }
        public bool EnableSubItemDisplay { get; set; }
        public bool EnableAccessoryItemDisplay { get; set; }
        public Int64 NumericSingleCategoryId { get; set; }
        public Int64 NumericFirstCatID { get; set; }
        /// <summary>
        /// SupplierItemXRefExists is stored, not derived from the list, so whoever fills one must
        /// set the other to match.
        /// </summary>
        public List<string> SupplierItemXRef { get; set; }
        public bool SupplierItemXRefExists { get; set; }
        public bool ShowSupplierItemXRefSection { get; set; }
        public string SimpleSkuListView { get; set; }

        public string DisplayPricingInfo { get; set; }
        public bool SuppressItemVariations { get; set; }
        public string TechSheetLink { get; set; }
        public string TechDetailsView { get; set; }
        public string BarcodeView { get; set; }
        public string DetailLink { get; set; }

        public bool ShowRatingInfo { get; set; }

        public PriceDetailModel PriceDetail { get; set; }

        public VendorDetail VendorDetail { get; set; }
        public IEnumerable<ImageDetailStructure> ImageDetails { get; set; }
        //new inventory format
        public double ItemWeight { get; set; }
        /// <summary>
        /// ItemWeight, NetWeight and UseNetWeight are stored independently, and nothing here
        /// chooses between the two weights.
        /// </summary>
        public double NetWeight { get; set; }
        public bool UseNetWeight { get; set; }
        public string DefaultSalesUnit { get; set; }
        public bool UsePurchaseMultiplesValue { get; set; }
        /// <summary>
        /// The multiple quantity is kept apart from its flag, and nothing here checks that it is
        /// positive.
        /// </summary>
        public int PurchaseMultiplesQty { get; set; }
        //previous purchase qty flag
        public bool IsPreviousPurchase { get; set; }
        /// <summary>
        /// Each inner sequence is one group of display strings, so readers enumerate two levels and
        /// must handle null at either level.
        /// </summary>
        public IEnumerable<IEnumerable<string>> InventoryDisplayStringCollection { get; set; }
        public IEnumerable<DetailedInventoryDisplayModel> DetailedInventoryDisplayCollection { get; set; }

        /// <summary>
        /// The explicit false restates the bool default, so the weight facet is added only when a
        /// source sets this.
        /// </summary>
        public bool AutoAddItemWeightFacet { get; set; } = false;
    }

    /// <summary>
    /// DataView has no members.
    /// </summary>
    public class DataView { }

    public class PurchaseEnabledStatus
    {
        public bool IsDisabled { get; set; }
        public string PurchaseStatusReason { get; set; }
    }

    public class InventoryDisplayDetail
    {
        public string InventoryURL { get; set; }
        public Int64 InventoryTotalCount { get; set; }
        public Int64 UserSpecificInventoryCount { get; set; }
        public bool HideInventory { get; set; }
        public bool PurchaseEnabled { get; set; }
        public bool RestrictedSupplier { get; set; }
        public bool ShowPrice { get; set; }
        /// <summary>
        /// MaxQuantityToShow and IsMaxQuantityShown are both set by the producer, and neither is
        /// computed from the other or from the counts.
        /// </summary>
        public Int64 MaxQuantityToShow { get; set; }
        public bool IsMaxQuantityShown { get; set; }
        public IEnumerable<string> AdditionalInventoryText { get; set; }
        public string PlainInventoryText { get; set; }
        public string InventoryText { get; set; }
        public bool IsShowingLocation { get; set; }
        public string LocationName { get; set; }
        public string LocationId { get; set; }
        public Int64 LocationInventoryQuantity { get; set; }
        public IEnumerable<LocationInventoryDetail> LocationInventoryDetails { get; set; }

        public LocationInventoryDetail SelectedLocation
        {
            get
            {
                // A null list yields null instead of throwing. The same null comes back when no
                // entry is flagged.
                if (LocationInventoryDetails != null)
                {
                    // FirstOrDefault returns the first flagged entry in enumeration order. For
                    // entries A (not selected), B (selected) and C (selected), the result is B.
                    // The list is enumerated on every read, so a lazy source runs again each time.
                    return LocationInventoryDetails.FirstOrDefault(l => l.IsSelected);
                }
                return null;
            }
        }
    }

    public class LocationInventoryDetail
    {
        /// <summary>
        /// Uid is numeric and Id is a string, and both are carried as set with no link enforced
        /// between them.
        /// </summary>
        public Int64 Uid { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get; set; }
        public Int64 Quantity { get; set; }
        public InventoryStatus Status { get; set; }
        public bool IsShowingLocation { get; set; }
        public string PlainInventoryText { get; set; }
        public IEnumerable<string> AdditionalInventoryText { get; set; }
    }


    public class InventoryDisplay
    {
        public string InventoryText { get; set; }
        public string InventoryURL { get; set; }
        public Int64 InventoryTotalCount { get; set; }
        /// <summary>
        /// The detail elements are typed as object, so consumers must cast them to whatever the
        /// producer stored.
        /// </summary>
        public IEnumerable<object> InventoryDetail { get; set; }
        public bool HideInventory { get; set; }
        public bool PurchaseEnabled { get; set; }
        public bool RestrictedSupplier { get; set; }

        public bool ShowPrice { get; set; }

    }

    public class PriceDisplay
    {
        public string PartNumber { get; set; }
        public bool ShowPrice { get; set; }
        public double QtyOnePrice { get; set; }
        public PricingObject Pricing { get; set; }
        /// <summary>
        /// Pricing, PricingBreaks, PriceBreaks and PriceBreakDisplays are filled separately, and
        /// nothing here keeps these break representations in step.
        /// </summary>
        public IEnumerable<PricingBreak> PricingBreaks { get; set; }
        public bool IsOnSale { get; set; }
        public List<PriceBreaks> PriceBreaks { get; set; }
        public string PriceDecimals { get; set; }
        public IEnumerable<PriceBreakDisplay> PriceBreakDisplays { get; set; }
        public PriceDisplayReturn SinglePriceDisplay { get; set; }
    }

    /// <summary>
    /// PriceBreakDisplay inherits every PriceBreaks member and adds display text plus a formatted
    /// price detail.
    /// </summary>
    public class PriceBreakDisplay : PriceBreaks
    {
        public string BreakInfoText { get; set; }
        public PriceDisplayReturn PriceBreakDisplayDetail { get; set; }
    }

    public class PriceDisplayReturn
    {
        public string UomText { get; set; }
        public string PriceText { get; set; }
        public string HtmlText { get; set; }
        public bool ShowPrice { get; set; }
        public string HidePriceText { get; set; }

        public string LinkHref { get; set; }

    }

    /// <summary>
    /// Serves as the element type of SkuDetailModel.DetailedInventoryDisplayCollection and carries
    /// the same location and quantity fields as InventoryDisplayDetail.
    /// </summary>
    public class DetailedInventoryDisplayModel
    {
        public string PlainInventoryText { get; set; }
        public string LocationId { get; set; }
        public string LocationName { get; set; }
        public Int64 LocationInventoryQuantity { get; set; }
        public Int64 MaxQuantityToShow { get; set; }
        public bool IsShowingLocation { get; set; }
        public IEnumerable<string> AdditionalInventoryText { get; set; }
    }
}
