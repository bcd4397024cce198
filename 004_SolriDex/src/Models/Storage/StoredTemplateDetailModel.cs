/*
 * SQLite rows for order template details: a detail model keyed by its ParentId that lazily loads
 * its lines and permissions from storage helpers using that key, and line rows keyed by LineUID
 * that lazily load their SimpleSku with the OrderTemplate parent type. Each lazy property caches
 * its first non-null result, and the setters change only the cache.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SQLite;
using ApiModels;
using SolriDex.Helpers.Storage;
using SolriDex.Models.Storage.Base;

namespace SolriDex.Models.Storage
{
    public class StoredTemplateDetailModel : IHasParentId, IGetPrimaryKey
    {
        /// <summary>
        /// Both primary key and parent link, so there is at most one detail model per parent.
        /// </summary>
        [PrimaryKey, Indexed]
        public string ParentId { get; set; }
        IEnumerable<OrderTemplateItemDetail> _Lines = null;
        /// <summary>
        /// Not a column; on each read while still null it queries
        /// OrderTemplateItemDetailStorageHelper by ParentId.
        /// </summary>
        [Ignore]
        public IEnumerable<OrderTemplateItemDetail> Lines
        {
            get
            {
                if (_Lines == null)
                {
                    OrderTemplateItemDetailStorageHelper _helper = new OrderTemplateItemDetailStorageHelper();
                    _Lines = _helper.GetByParentId(this.GetPrimaryKey());

                }
                return _Lines;
            }
            set
            {
                _Lines = value;
            }
        }

        IEnumerable<OrderTemplatePermissionDetailsModel> _Permissions = null;
        /// <summary>
        /// Same pattern as Lines, using OrderTemplatePermissionDetailStorageHelper.
        /// </summary>
        [Ignore]
        public IEnumerable<OrderTemplatePermissionDetailsModel> Permissions
        {
            get
            {
                if (_Permissions == null)
                {
                    OrderTemplatePermissionDetailStorageHelper _helper = new OrderTemplatePermissionDetailStorageHelper();
                    _Permissions = _helper.GetByParentId(this.GetPrimaryKey());

                }
                return _Permissions;
            }
            set
            {
                _Permissions = value;
            }
        }

        public string ReturnInfo { get; set; }
        public bool PreventQuickCheckoutMissingTerms { get; set; }
        public bool IsQuickCheckoutPermitted { get; set; }

        public string GetPrimaryKey()
        {
            return ParentId;
        }
    }

    public class StoredOrderTemplateItemDetail : DBSubItemBase, IGetPrimaryKey
    {
        public String PartDescription { get; set; }

        public Boolean AllowQtyChange { get; set; }

        public Int64 AnnualOrderCount { get; set; }

        public Int64 AnnualUsage { get; set; }

        public Int32 DefaultOrderQty { get; set; }

        public String PartNo { get; set; }

        public Int32 SortOrder { get; set; }

        public Int64 TemplateUID { get; set; }

        /// <summary>
        /// GetPrimaryKey returns this value as a string, which is the parent key used to find the
        /// line's SimpleSku.
        /// </summary>
        [PrimaryKey, Indexed]
        public Int64 LineUID { get; set; }

        public bool ShowPrice { get; set; }

        public String UOM { get; set; }

        public String PricingString { get; set; }
        SimpleSku _Sku = null;

        /// <summary>
        /// Keeps only the first stored sku for this line; with none found it stays null and the
        /// query repeats on the next read.
        /// </summary>
        [Ignore]
        public SimpleSku Sku
        {
            get
            {
                if (_Sku == null)
                {
                    SimpleSkuStorageHelper _helper = new SimpleSkuStorageHelper();
                    _Sku = _helper.GetAllForParent(this.GetPrimaryKey(), SimpleSkuStorageHelper.SkuParentType.OrderTemplate)?.FirstOrDefault();
                }
                return _Sku;
            }
            set
            {
                _Sku = value;
            }
        }

        public string GetPrimaryKey()
        {
            return this.LineUID.ToString();
        }
    }
}
