/*
 * SQLite rows for wish lists: a header keyed by numeric Id, item rows keyed by Id that lazily load
 * their SimpleSku unless marked custom, and a model keyed by ParentId that lazily loads its header
 * and items through storage helpers. The lazy properties are marked Ignore, cache the first
 * non-null result and repeat the lookup while it is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApiModels;
using SQLite;
using SolriDex.Helpers.Storage;
using SolriDex.Models.Storage.Base;

namespace SolriDex.Models.Storage
{
    /// <summary>
    /// Has no members.
    /// </summary>
    public class StoredWishList
    {
    }

    public class StoredWishListHeader : IGetPrimaryKey
    {
        [PrimaryKey, Indexed]
        public Int64 Id { get; set; }

        public String Name { get; set; }

        public String UserName { get; set; }

        public String SubmittedBy { get; set; }

        public DateTime? SubmittedOn { get; set; }

        public DateTime AddDate { get; set; }

        public String Status { get; set; }

        public String ERPNumber { get; set; }

        public String ImportInfo { get; set; }

        public DateTime? ImportUpdateTime { get; set; }

        public DateTime LastUpdateDate { get; set; }

        public string GetPrimaryKey()
        {
            return Id.ToString();
        }
    }

    public class StoredWishListItem : DBSubItemBase, IGetPrimaryKey
    {
        [PrimaryKey, Indexed]
        public Int64 Id { get; set; }

        public String PartNo { get; set; }

        public String Note { get; set; }

        public Int32 Qty { get; set; }
        SimpleSku _Sku = null;

        /// <summary>
        /// When IsCustom is true no lookup is made and the getter returns only what was assigned,
        /// so a custom item without an assigned Sku gives null.
        /// </summary>
        [Ignore]
        public SimpleSku Sku
        {
            get
            {
                if (!IsCustom && _Sku == null)
                {
                    SimpleSkuStorageHelper _helper = new SimpleSkuStorageHelper();
                    _Sku = _helper.GetAllForParent(this.GetPrimaryKey(), SimpleSkuStorageHelper.SkuParentType.WishList)?.FirstOrDefault();
                }
                return _Sku;
            }
            set
            {
                _Sku = value;
            }
        }

        public String Description { get; set; }

        public Boolean IsCustom { get; set; }

        public string GetPrimaryKey()
        {
            return Id.ToString();
        }
    }

    public class StoredWishListModel : IHasParentId, IGetPrimaryKey
    {
        [PrimaryKey, Indexed]
        public string ParentId { get; set; }
        WishListHeader _Header = null;
        /// <summary>
        /// Loaded by passing ParentId as the key to WishListHeaderStorageHelper.Get.
        /// </summary>
        [Ignore]
        public WishListHeader Header
        {
            get
            {
                if (_Header == null)
                {


                    WishListHeaderStorageHelper _helper = new WishListHeaderStorageHelper();
                    _Header = _helper.Get(ParentId);

                }
                return _Header;
            }
            set
            {
                _Header = value;
            }
        }
        IEnumerable<WishListItem> _Items = null;
        /// <summary>
        /// Loaded with the same ParentId through WishListItemStorageHelper.GetByParentId.
        /// </summary>
        [Ignore]
        public IEnumerable<WishListItem> Items
        {
            get
            {
                if (_Items == null)
                {
                    WishListItemStorageHelper _helper = new WishListItemStorageHelper();
                    _Items = _helper.GetByParentId(ParentId);

                }
                return _Items;
            }
            set
            {
                _Items = value;
            }
        }

        /// <summary>
        /// ParentId is already a string, so ToString returns the same value; a null ParentId throws
        /// NullReferenceException here.
        /// </summary>
        public string GetPrimaryKey()
        {
            return this.ParentId.ToString();
        }
    }
}
