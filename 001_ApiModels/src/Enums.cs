/*
 * Shared enumerations plus one credentials interface. Most enums use implicit numbering from zero
 * in declaration order, so each default value is the first member, and inserting or reordering
 * members shifts every later integer; PaymentTypes, ShipTypes and UserPermissions pin some or all
 * values explicitly.
 */
namespace ApiModels
{
    /// <summary>
    /// Numbered from SearchResults = 0 to WishLists = 24, so Unknown is 22 and an unset value reads
    /// as SearchResults, not Unknown.
    /// </summary>
    public enum AddedFromLocations
    {
        SearchResults,
        OrderTemplate,
        FrequentItems,
        ProductDetail,
        App_Recently_Viewed,
        App_Add_To_Cart_Dialog,
        Orders,
        Favourite,
        WishList,
        App_Order_Template_QuickCheckout,
        App_Offline_Order_Templates,
        App_Offline_Wish_List,
        App_Offline_Favorites,
        Accessories_Page,
        Application,
        Cart,
        FavoriteModal,
        FavoritesUpdate,
        InvoiceDetail,
        SearchUri,
        SkuDetailBestFitPopup,
        SuggestedItems,
        Unknown,
        WishListDetail,
        WishLists
    }

    /// <summary>
    /// None comes first, so an unset AppAction is 0 and reads as None.
    /// </summary>
    public enum AppAction
    {
        None,
        External,
        Category,
        Search,
        PhraseSearch,
        PartNumberSearch
    }
    public enum CartPartTypes
    {
        StandardERPPart,
        CustomPart,
        AssemblyPart,
        OrderTemplateSet
    }

    /// <summary>
    /// Successful is 0, so a default or never-assigned value of this type reads as Successful.
    /// </summary>
    public enum CreateAccountResponseType
    {
        Successful,
        EmailAddressTaken,
        ErrorEmailingPassword
    }

    /// <summary>
    /// Same shape as IUserCredentials but in another namespace; its name matches
    /// System.Net.ICredentials, so a file importing both namespaces must qualify it.
    /// </summary>
    public interface ICredentials {
    	string Username { get; set; }
    	string Password { get; set; }
    }

    /// <summary>
    /// Default is 0 and None is 1, so None is not the zero value.
    /// </summary>
    public enum InventoryStatus
    {
        Default,
        None
    }

    public enum ItemListTypes
    {
        Approved,
        Denied,
        Marketing
    }
    /// <summary>
    /// Values are explicit and contiguous from 0 to 11; None is 11, so a default PaymentTypes is
    /// PayPal rather than None.
    /// </summary>
    public enum PaymentTypes
    {
        PayPal = 0,
        CreditCard = 1,
        CreditCardOnFile = 2,
        OnAccount = 3,
        CashOnDelivery = 4,
        Manual = 5,
        Custom = 6,
        CreditCardRetailOnly = 7,
        CreditCardAlways = 8,
        Custom2 = 9,
        Custom3 = 10,
        None = 11
    }
    /// <summary>
    /// ShowPrice is 4 and the zero value is HidePriceFromAnonymous; appending keeps existing
    /// numbers, inserting shifts them.
    /// </summary>
    public enum PriceDisplayOptions
    {
        HidePriceFromAnonymous,
        HidePriceOnSearchResults,
        HidePriceDueToClass,
        HidePriceUntilCart,
        ShowPrice,
        HidePriceWhenNotInStock,
        HidePriceUnpricedItem,
        HidePriceDueToInvRestriction
    }
    public enum QRCodeObjectType
    {
        OrderTemplate,
        Item
    }
    public enum SearchReturnTypes
    {
        ReturnView,
        RedirectToRoute,
        RedirectToUrl,
        Results
    }
    public enum SearchSources
    {
        None,
        Mobile,
        Site,
        Other,
        Internal,
        Test,
        Unknown
    }
    /// <summary>
    /// Explicit values run contiguously from 1 to 88 with None at 9999; no member is 0, so
    /// default(ShipTypes) names no member and Enum.IsDefined returns false for it.
    /// </summary>
    public enum ShipTypes
	{
		UPSGround = 1,
		UPSNextDay = 2,
		UPSNextDayAM = 3,
		UPSNextDaySaver = 4,
		UPS2ndDay = 5,
		UPS2ndDayAM = 6,
		UPS3rdDay = 7,
		FedExGround = 8,
		FedExNextDay = 9,
		FedEx2ndDay = 10,
		FedEx3rdDay = 11,
		WillCall = 12,
		Delivery = 13,
		CommonCarrier = 14,
		USPS = 15,
		Custom = 16,
		CustomExpedited = 17,
		UPSGroundCollect = 18,
		UPSRed = 19,
		UPSRedCollect = 20,
		UPSBlue = 21,
		UPSBlueCollect = 22,
		UPSOrange = 23,
		UPSOrangeCollect = 24,
		UPSRedSaturday = 25,
		UPSRedSaturdayCollect = 26,
		FedexGroundCollect = 27,
		FedexPriorityOvernight1030 = 28,
		FedexPriorityOvernight1030Collect = 29,
		CustomerPickup = 30,
		UPSRedSaver = 31,
		Courier = 32,
		BestWay = 33,
		SimpleCustomerPickup = 34,
		FreeBestWay = 35,
		FreeUPS = 36,
		FreeFedEx = 37,
		FreeUSPS = 38,
		FreeLTL = 39,
		FreeCustom = 40,
		FreeDelivery = 41,
		Other1 = 42,
		Other2 = 43,
		Other3 = 44,
		Other4 = 45,
		Other5 = 46,
		Other6 = 47,
		Other7 = 48,
		Other8 = 49,
		Other9 = 50,
		Other10 = 51,
		Vitran = 52,
		PriceTruckLine = 53,
		LandAirExpress = 54,
		BeaverExpress = 55,
		USPSPriorityMail = 56,
		USPSExpress = 57,
		USPSFirstClass = 58,
		USPSParcel = 59,
		USPSMediaMail = 60,
		USPSSecondClass = 61,
		USPSYouveGotToBeKiddingMe = 62,
		UPSWorldwideExpress = 63,
		UPSWorldwideExpedited = 64,
		UPSStandard = 65,
		UPSWorldwideExpressPlus = 66,
		UPSExpressSaver = 67,
		UPSSurePost = 68,
		FedEx2ndDayAM = 69,
		FedExOvernight = 70,
		FedExFirstOvernight = 71,
		FedExExpressSaver = 72,
		FedExInternationalGround = 73,
		FedExInternationalEconomy = 74,
		FedExInternationalPriority = 75,
		Other = 76,
		Collect = 77,
		LTLCollect = 78,
		LTLCollect2 = 79,
		OtherCollect = 80,
		BestWayStd = 81,
		BestWayLTL = 82,
		UPSNoRushInternationalCollect = 83,
		FedExNoRushInternationalCollect = 84,
		UPSRushInternationalCollect = 85,
        FedExRushInternationalCollect = 86,
        UPSFreight = 87,
		CouponFreeBestWay = 88,
		None = 9999
	}
    /// <summary>
    /// Numbered from AnchorX = 0 through Width 23, Rotation 24 and VerticalOptions 25; members
    /// appended at the end keep these values.
    /// </summary>
    public enum TargetProperty
    {
        AnchorX,
        AnchorY,
        BackgroundColor,
        BorderColor,
        BorderRadius,
        BorderWidth,
        FontFamily,
        FontSize,
        HeightRequest,
        HorizontalOptions,
        Margin,
        MinimumHeightRequest,
        MinimumWidthRequest,
        WidthRequest,
        Opacity,
        IsVisible,
        Scale,
        RotationX,
        RotationY,
        Text,
        TextColor,
        TranslationX,
        TranslationY,
        Width,
        Rotation,
        VerticalOptions
    }
    
    /// <summary>
    /// All is pinned to 0 and the rest follow as Read 1, ReadWrite 2, None 3, so an unset value
    /// means All, not None.
    /// </summary>
    public enum UserPermissions
    {
        All = 0,
        Read,
        ReadWrite,
        None
    }
    /// <summary>
    /// OPEN is 0 and ABORTED 3; an unset status reads as OPEN.
    /// </summary>
    public enum WishListHeaderStatus
    {
        OPEN,
        PENDING,
        PROCESSED,
        ABORTED
    }
}
