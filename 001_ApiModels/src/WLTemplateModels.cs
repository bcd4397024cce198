/*
 * Order template shapes: the header with its lines and checkout defaults, permission records and
 * their display form, detail-screen models, and the quick-checkout summary with payment methods.
 * OrderTemplateHeader holds its OrderTemplateLine items. OrderTemplateHeaderModel pairs a header
 * with one permission record and a separate EffectivePermissions set. Item detail rows extend
 * ItemSearchResultModel and attach a SimpleSku.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ApiModels
{
    /// <summary>
    /// Four independent flags. Nothing here derives one from another, so a combination such as
    /// AllowEdit true with AllowView false can be represented.
    /// </summary>
    public class EffectivePermissions
    {
        public bool AllowEdit { get; set; }

        public bool AllowView { get; set; }

        public bool AllowPermissions { get; set; }

        public bool AllowDelete { get; set; }
    }
    /// <summary>
    /// Minimal add-to-cart request for one template item: part number, quantity and unit of
    /// measure.
    /// </summary>
    public class OrderTemplateAddCartItem
    {
        public string PartNo { get; set; }

        public int OrderQuantity { get; set; }

        public string UOM { get; set; }
    }
    /// <summary>
    /// Used for loading the template details screen
    /// </summary>
    public class OrderTemplateDetailModel
    {
        public IEnumerable<OrderTemplateItemDetail> Lines { get; set; }
        public IEnumerable<OrderTemplatePermissionDetailsModel> Permissions { get; set; }
        public string ReturnInfo { get; set; }
        /// <summary>
        /// Two separate quick checkout flags are stored side by side, and this class does not
        /// combine them.
        /// </summary>
        public bool PreventQuickCheckoutMissingTerms { get; set; }

        public bool IsQuickCheckoutPermitted { get; set; }
    }
    /// <summary>
    /// This is the main template object and contains the header and lines.
    /// </summary>
    public class OrderTemplateHeader
    {
        // UID
        public long UID { get; set; }

        
        // NAME
        public string Name { get; set; }

        
        // DESCRIPTION
        public string Description { get; set; }

       
        // DateModified
        public DateTime DateModified { get; set; }

        // Owner
        public string Owner { get; set; }

        
        // CustomerID
        public string CustomerID { get; set; }

       
        // OrderAsPartNumberEnabled 
        public bool OrderAsPartNumberEnabled { get; set; }

       
        // OrderAsPartNumber 
        public string OrderAsPartNumber { get; set; }

        /// <summary>
        /// Lines of this template. Each line has its own TemplateUID field, which this type does
        /// not check against UID.
        /// </summary>
        public IEnumerable<OrderTemplateLine> TemplateItems { get; set; }

        public bool AllowMultipleUom { get; set; }
        /// <summary>
        /// Default checkout choices are held as string IDs, while SelectedShipToAddress holds a
        /// full address object. The two are set independently.
        /// </summary>
        public string DefaultShipMethodId { get; set; }
        public string DefaultShipToId { get; set; }
        public string DefaultPaymentMethodId { get; set; }
        public string DefaultCustomerAddress { get; set; }

        public bool AllowQuickCheckout { get; set; }

        public AddressInfo SelectedShipToAddress { get; set; }
    }

    /// <summary>
    /// Used when retrieiving the template details screen
    /// </summary>
    public class OrderTemplateHeaderModel
    {
        /// <summary>
        /// ActivePermission is one permission record and Permissions is a separate flag set. This
        /// class stores both and does not reconcile them.
        /// </summary>
        public OrderTemplatePermissionDetailsModel ActivePermission { get; set; }

        public OrderTemplateHeader Template { get; set; }

        public EffectivePermissions Permissions { get; set; }
    }

    /// <summary>
    /// Derives from ItemSearchResultModel and adds a Price
    /// </summary>
    public class OrderTemplateItemDetail : ItemSearchResultModel
    {
        /// <summary>
        /// Adds a formatted pricing string and a SimpleSku on top of the inherited search result
        /// fields.
        /// </summary>
        public string PricingString { get; set; }
        public SimpleSku Sku { get; set; }
    }

    /// <summary>
    /// Line items on the template header
    /// </summary>
    public class OrderTemplateLine
    {
        // UID 
        public long UID { get; set; }

        // TemplateUID
        public long TemplateUID { get; set; }

        // PARTNO
        public string PartNo { get; set; }


        // DEFAULT_ORDER_QTY
        public int DefaultOrderQty { get; set; }

        // ALLOW_QTY_CHANGE 
        public bool AllowQtyChange { get; set; }

        // SortOrder 
        public int SortOrder { get; set; }

        // AnnualUsage 
        public long AnnualUsage { get; set; }

        // MonthlyUsage 
        public long MonthlyUsage { get; set; }

        // AnnualOrderCount 
        public long AnnualOrderCount { get; set; }

        // MonthlyOrderCount 
        public long MonthlyOrderCount { get; set; }

        /// <summary>
        /// UOM is a plain string; the header's AllowMultipleUom flag is not enforced by this type.
        /// </summary>
        public string UOM { get; set; }
    }
    /// <summary>
    /// Represents a model to the permissions for and order template
    /// </summary>
    public class OrderTemplatePermissionDetailsModel
    {
        /// <summary>
        /// Display form of a permission record. It repeats the UID, TemplateID, PermissionsFor and
        /// Permissions fields of OrderTemplatePermissions and adds ownership and access flags and a
        /// friendly name.
        /// </summary>
        public bool IsOwner { get; set; }
        public bool AllowView { get; set; }
        public bool AllowEdit { get; set; }

        public bool AllowDelete { get; set; }

        public string FriendlyName { get; set; }

        public UserPermissions Permissions { get; set; }

        public string PermissionsFor { get; set; }

        public long TemplateID { get; set; }

        public long UID { get; set; }
    }
    /// <summary>
    /// Represents the  permission database record for and order template
    /// </summary>
    public class OrderTemplatePermissions
    {
        /// <summary>
        /// UID, TemplateID and PermissionsFor identify one permission grant, and Permissions holds
        /// the granted UserPermissions value.
        /// </summary>
        public long UID { get; set; }

        public long TemplateID { get; set; }

        public string PermissionsFor { get; set; }

        public UserPermissions Permissions { get; set; }
    }

    /// <summary>
    /// Figures and validation results shown before a quick checkout. SubTotal, ShippingEstimate,
    /// Tax and Total are stored values, and no sum is computed here.
    /// </summary>
    public class OrderTemplateQuickCheckoutSummary
    {
        public AddressInfo ShipTo { get; set; }
        public ShipMethod ShipMethod { get; set; }
        public PaymentMethod PaymentMethod { get; set; }
        public double SubTotal { get; set; }
        public double ShippingEstimate { get; set; }
        public double Tax { get; set; }
        public double Total { get; set; }
        public long CartNumber { get; set; }
        public bool PORequired { get; set; }
        /// <summary>
        /// Three separate ResponseInfo results, one per check, so each can report on its own.
        /// </summary>
        public ResponseInfo MinimumOrderValueResponse { get; set; }
        public ResponseInfo SpendingLimitResponse { get; set; }
        public ResponseInfo ShippingMethodValidResponse { get; set; }
    }
    /// <summary>
    /// One payment option with display text, a PaymentTypes value, a rules string and a sort order.
    /// Card type IDs are held per card brand as separate strings.
    /// </summary>
    public class PaymentMethod
    {
        public long Uid { get; set; }
        public string DisplayText { get; set; }
        public PaymentTypes PmtType { get; set; }
        public string PmtRules { get; set; }
        public int SortOrder { get; set; }
        public string CCPmtTypeId { get; set; }
        public string TermCode { get; set; }
        public string CCPmtTypeIdVisa { get; set; }
        public string CCPmtTypeIdMC { get; set; }
        public string CCPmtTypeIdDisc { get; set; }
        public string CCPmtTypeIdAmex { get; set; }
       
    }
}
