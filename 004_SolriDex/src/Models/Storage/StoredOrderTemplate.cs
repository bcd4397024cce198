/*
 * SQLite row types for order templates and pricing caches: a template header keyed by numeric UID,
 * permission rows, a per-part JSON price cache, price display rows with generated GUID keys, and
 * pricing rows keyed by their parent. GetPrimaryKey turns each key into a string, and
 * StoredOrderTemplate passes that string as the parent id when it loads its ship-to address from
 * AddressInfoStorageHelper.
 */
using System;
using System.Linq;
using ApiModels;
using SQLite;
using SolriDex.Helpers.Storage;
using SolriDex.Models.Storage.Base;

namespace SolriDex.Models.Storage
{
    public class StoredOrderTemplate : IGetPrimaryKey
    {
        [PrimaryKey, Indexed]
        public long UID { get; set; }

        public String Name { get; set; }
        public String Description { get; set; }

        public System.DateTime DateModified { get; set; }

        public String Owner { get; set; }

        public String CustomerID { get; set; }

        public bool OrderAsPartNumberEnabled { get; set; }

        public String OrderAsPartNumber { get; set; }


        public bool AllowMultipleUom { get; set; }

        public String DefaultShipMethodId { get; set; }
        public String DefaultShipToId { get; set; }
        public String DefaultPaymentMethodId { get; set; }
        public String DefaultCustomerAddress { get; set; }

        public bool AllowQuickCheckout { get; set; }
        AddressInfo _SelectedShipToAddress = null;
        /// <summary>
        /// Marked Ignore so SQLite stores no column for it; the first read loads the first address
        /// whose parent is this template's UID string and caches it. If none is found it stays null
        /// and the lookup runs again on the next read, and the setter only replaces the cache
        /// without saving.
        /// </summary>
        [Ignore]
        public AddressInfo SelectedShipToAddress
        {
            get
            {
                if (_SelectedShipToAddress == null)
                {
                    AddressInfoStorageHelper _helper = new AddressInfoStorageHelper();
                    _SelectedShipToAddress = _helper.GetByParentId(this.GetPrimaryKey())?.FirstOrDefault();

                }
                return _SelectedShipToAddress;
            }
            set
            {
                _SelectedShipToAddress = value;
            }
        }

        public string GetPrimaryKey()
        {
            return this.UID.ToString();
        }
    }

    /// <summary>
    /// Carries both ParentId from DBSubItemBase and its own UID key; GetPrimaryKey returns the UID
    /// as a string.
    /// </summary>
    public class StoredOrderTemplatePermissionDetail : DBSubItemBase, IGetPrimaryKey
    {
        public bool IsOwner { get; set; }

        public bool AllowView { get; set; }

        public bool AllowEdit { get; set; }

        public bool AllowDelete { get; set; }

        public String FriendlyName { get; set; }

        public UserPermissions Permissions { get; set; }

        public String PermissionsFor { get; set; }

        public Int64 TemplateID { get; set; }

        [PrimaryKey, Indexed]
        public long UID { get; set; }

        public string GetPrimaryKey()
        {
            return this.UID.ToString();
        }
    }

    /// <summary>
    /// Keyed by PartNumber, so the table holds at most one cached price display per part.
    /// </summary>
    public class StoredPriceDisplayV2 : IGetPrimaryKey
    {
        [PrimaryKey, Indexed]
        public string PartNumber { get; set; }
        public string PriceDisplayJSON { get; set; }

        public string GetPrimaryKey()
        {
            return PartNumber;
        }
    }

    /// <summary>
    /// Gets a GUID StoredId on first read and an indexed ParentId from DBAutoIDSubItemBase.
    /// </summary>
    public class StoredPriceDisplayReturn : DBAutoIDSubItemBase
    {
        public String UomText { get; set; }

        public String PriceText { get; set; }

        public String HtmlText { get; set; }

        public bool ShowPrice { get; set; }

        public string HidePriceText { get; set; }

        public String LinkHref { get; set; }
    }

    public class StoredPricingObject : IHasParentId, IGetPrimaryKey
    {
        public String PriceString { get; set; }

        public String CurrencySymbol { get; set; }

        public Int32 PricingDecimals { get; set; }
        public decimal RawPrice { get; set; }
        public String CultureInfoString { get; set; }

        /// <summary>
        /// ParentId is also the primary key, so each parent has at most one stored pricing row.
        /// </summary>
        [PrimaryKey, Indexed]
        public string ParentId { get; set; }

        public string GetPrimaryKey()
        {
            return ParentId;
        }
    }
}
