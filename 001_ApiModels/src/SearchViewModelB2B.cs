/*
 * Request, result and pricing shapes for item and page search. SearchItemsParams carries the query
 * in, with defaults set by its constructor. SearchReturnModel carries results back, bundling an
 * ItemListModel of SimpleSku rows, page hits, facets and redirect data. Two of the price break
 * types derive the end of the range from its start and size, while PriceBreakDetail stores the end
 * directly.
 */
using System;
using System.Collections.Generic;

namespace ApiModels
{
    /// <summary>
    /// One item row with usage counts and ordering defaults; OrderTemplateItemDetail extends it.
    /// </summary>
    public class ItemSearchResultModel
    {
        public string PartDescription { get; set; }
        public bool AllowQtyChange { get; set; }
        public long AnnualOrderCount { get; set; }
        public long AnnualUsage { get; set; }
        public int DefaultOrderQty { get; set; }
        public string PartNo { get; set; }
        public int SortOrder { get; set; }
        public long TemplateUID { get; set; }
        public long LineUID { get; set; }
        public bool ShowPrice { get; set; }
        public string UOM { get; set; }
    }

    public class PageSearchInfo
    {
        public long PageID { get; set; }
        public string PageName { get; set; }
        public string PageURL { get; set; }
        public string PageTitle { get; set; }
        public string PageSummary { get; set; }
        public string PageKeywords { get; set; }
        public string PageText { get; set; }
        public DateTime LastUpdate { get; set; }
        public string PageDescription { get; set; }
        public Double Score { get; set; }
        public Boolean RequiresLogin { get; set; }
        public string Combo { get; set; }
    }

    /// <summary>
    /// Quantity range with a double price. The range runs from StartBreak through EndBreak
    /// inclusive.
    /// </summary>
    public class PriceBreaks
    {
        public double Price { get; set; }
        public long StartBreak { get; set; }
        public long BreakSize { get; set; }
        /// <summary>
        /// Inclusive last quantity of the break. StartBreak 10 with BreakSize 5 gives 10 + (5 - 1)
        /// = 14, so the break covers 10 to 14. A BreakSize of 0 gives StartBreak - 1, which is an
        /// empty range.
        /// </summary>
        public long EndBreak { get { return StartBreak + (BreakSize - 1); } }
    }

    /// <summary>
    /// Same range rule as PriceBreaks, but the price is carried as a PricingObject instead of a
    /// double.
    /// </summary>
    public class PricingBreak
    {
        public PricingObject Pricing { get; set; }
        public long StartBreak { get; set; }
        public long BreakSize { get; set; }
        /// <summary>
        /// Computed as in PriceBreaks: StartBreak 1 with BreakSize 100 ends at 1 + 99 = 100.
        /// </summary>
        public long EndBreak { get{ return StartBreak + (BreakSize - 1); } }
    }

    /// <summary>
    /// Unlike the two types above, EndBreak here is a stored value that a caller must set. Left
    /// unset it is 0, whatever StartBreak and BreakSize hold.
    /// </summary>
    public class PriceBreakDetail
    {
        public decimal Price { get; set; }
        public PricingObject Pricing { get; set; }
        public long StartBreak { get; set; }
        public long BreakSize { get; set; }
        public long EndBreak { get; set; }
    }

    public class SearchItemsParams
    {
        /// <summary>
        /// Strings set here start empty rather than null, CategoryId starts at -1 and PageNumber at
        /// 1. ResultsPerPage, FacetQuery, FacetVersion, VendorName, SelectedFacets and the three
        /// trailing bools are not set here, so they keep 0, null or false.
        /// </summary>
        public SearchItemsParams()
        {
            Type = "";
            Keyword = "";
            CategoryId = -1;
            PageNumber = 1;
            UsePartial = false;
            ViewType = "";
            FilterPreview = false;
            ContentPreview = false;
            HideCategoryImages = false;
            BrandList = "";
            SortType = "";
            SortField = "";
            SortOrder = "";
        }
        public string Type { get; set; }
        public string Keyword { get; set; }
        public long CategoryId { get; set; }
        public long PageNumber { get; set; }
        /// <summary>
        /// The constructor does not set this, so a new instance holds 0 until a caller assigns a
        /// value.
        /// </summary>
        public long ResultsPerPage { get; set; }
        public Boolean UsePartial { get; set; }
        public string ViewType { get; set; }
        public Boolean FilterPreview { get; set; }
        public Boolean ContentPreview { get; set; }
        public Boolean HideCategoryImages { get; set; }
        public String BrandList { get; set; }
        public string SortType { get; set; }
        public string SortField { get; set; }
        public string SortOrder { get; set; }
        public string FacetQuery { get; set; }
        public string FacetVersion { get; set; }
        public string VendorName { get; set; }
        public bool CategoryOnlySearch { get; set; }

        public bool ViewInStockOnly { get; set; }
        public bool  ViewPreviousPurchaseOnly { get; set; }
        /// <summary>
        /// Each selected facet pairs a field name with its chosen values. The property is null
        /// unless assigned.
        /// </summary>
        public IEnumerable<SelectedFacet> SelectedFacets { get; set; }
    }

    public class SelectedFacet
    {
        public string FacetName { get; set; }
        /// <summary>
        /// Several values may be selected under one facet name.
        /// </summary>
        public IEnumerable<string> FacetValue { get; set; }
    }

    public class SearchFacet
    {
        public string FriendlyFacetName { get; set; }
        public int SortOrder { get; set; }
        /// <summary>
        /// Nullable, so it has three states (true, false or null), unlike the plain bool
        /// IsCollapsedInList.
        /// </summary>
        public bool? IsCollapsedOverride { get; set; }
        public bool IsCollapsedInList { get; set; }
        public string FacetField { get; set; }
        public List<SortableFacets> FacetValues { get; set; }
    }

    public class SortableFacets
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string SortableValue { get; set; }
    }

    /// <summary>
    /// Result envelope for a search. Item results, page results, facets, the echoed request
    /// parameters and redirect fields sit together, and SearchReturnType tags the kind of result.
    /// </summary>
    public class SearchReturnModel
    {
        public ItemListModel SearchResults { get; set; }
        public IEnumerable<PageSearchInfo> PageSearchResults { get; set; }
        public SearchReturnTypes SearchReturnType { get; set; }
        public String RedirectRoute { get; set; }
        public String RedirectUrl { get; set; }
        public String PageTitle { get; set; }
        public String Title { get; set; }
        public String ViewName { get; set; }
        public SearchItemsParams SearchParams { get; set; }
        public IEnumerable<SearchFacet> Facets { get; set; }
        public IEnumerable<string> ItemsOnly { get; set; }
    }

    /// <summary>
    /// Everything a result list page carries: SKU rows, paging, category and vendor headers, page
    /// meta text, row view display switches, filters and sort options.
    /// </summary>
    public class ItemListModel
    {
        public List<SimpleSku> SkuDetails { get; set; }
        public String EncodedCurrentURL { get; set; }
        public String Category { get; set; }
        public long PageNo { get; set; }
        public string Keyword { get; set; }
        public long TotalPages { get; set; }
        public string CategoryName { get; set; }
        public List<UtilityObject> PagingData { get; set; }
        /// <summary>
        /// A System.Data.DataView rather than a plain list, which ties this model to System.Data.
        /// </summary>
        public System.Data.DataView FavoritesCategories { get; set; }
        public string FavSortOrder { get; set; }
        public string FavSelectedCategory { get; set; }
        public bool ShowMasterCatInfo { get; set; }
        public bool ShowVendorHeader { get; set; }
        public string Vendor { get; set; }
        public bool ShowCategories { get; set; }
        public string CatBreadCrumbs { get; set; }
        public string PageHeaderContent { get; set; }
        public List<PageSearchInfo> SiteSearch { get; set; }
        public bool IsUserAnonymous { get; set; }
        public string Title { get; set; }
        public string Headline { get; set; }
        public string MetaKeywords { get; set; }
        public string MetaDescription { get; set; }
        public string CanonicalLink { get; set; }
        public long FamilyPages { get; set; }
        public string AllItemSearchLink { get; set; }
        public bool ShowAllItemSearchLink { get; set; }
        public bool ShowSavedSearch { get; set; }
        public string VendorName { get; set; }
        public string PageSections { get; set; }
        public string Filters { get; set; }
        public string FiltersHeadline { get; set; }
        public string FiltersDescription { get; set; }
        public string RowViewType { get; set; }
        public bool RowViewShowImage { get; set; }
        public bool RowViewShowDescription { get; set; }
        public bool RowViewShowPrice { get; set; }
        public bool RowViewShowInventory { get; set; }
        public bool RowViewShowQuantity { get; set; }
        public bool RowViewShowAddToCart { get; set; }
        public bool RowViewShowItemCode{ get; set; }
        public bool HideCategoryImages { get; set; }
        public bool SortPageSections { get; set; }
        public string PageTemplate { get; set; }
        /// <summary>
        /// PageSections is a single string, while PageSectionArray holds the sections as an array.
        /// Nothing in this class keeps the two in step.
        /// </summary>
        public string[] PageSectionArray { get; set; }
        public IEnumerable<KeyValuePair<string,string>> FilterArray { get; set; }
        public bool ShowItems { get; set; }
        public bool HasFacets { get; set; }
        public string BrandList { get; set; }
        public SearchSortConfig SortByConfig { get; set; }
        public long SearchResultCount { get; set; }
    }

    public class SearchSortConfig
    {
        public bool ShowSort { get; set; }
        public bool ShowRefPrice { get; set; }
        public string RefPriceLabel { get; set; }
        public bool ShowBrand { get; set; }
        public bool ShowItemCode { get; set; }
    }

    /// <summary>
    /// Lightweight item record used in result lists, wish list items and template item details. It
    /// holds several description variants and purchase-multiple settings.
    /// </summary>
    public class SimpleSku
    {
        public string ItemID { get; set; }
        public string PartNo { get; set; }
        public string PartDesc { get; set; }
        public string CartDesc { get; set; }
        public string AppDesc { get; set; }
        public string CustomDesc { get; set; }
        public String RawPartDesc {get;set;}
        public int ItemIndex { get; set; }
        public IEnumerable<ImageDetailStructure> ImageDetails { get; set; }
        public bool IsPreviousPurchase { get; set; }
        public bool InStock { get; set; }
        /// <summary>
        /// PurchaseMultiplesQty is stored separately from this flag, so the quantity is carried
        /// even when UsePurchaseMultiplesValue is false.
        /// </summary>
        public bool UsePurchaseMultiplesValue { get; set; }
        public int PurchaseMultiplesQty { get; set; }
    }
}
