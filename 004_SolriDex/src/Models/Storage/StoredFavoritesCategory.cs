/*
 * Favorites category row in SQLite, keyed by CatId. Its SKUs are loaded lazily from SKU storage on
 * first read and then cached.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using SolriDex.Helpers.Storage;
using SolriDex.Models.Storage.Base;

namespace SolriDex.Models.Storage
{
    public class StoredFavoritesCategory : IGetPrimaryKey
    {
        /// <summary>
        /// Primary key; GetPrimaryKey turns it into a string for lookups.
        /// </summary>
        [PrimaryKey, Indexed]
        public long CatId { get; set; }
        public string CatName { get; set; }

        public string UserID { get; set; }
        public bool CompanyCat { get; set; }
        public int ItemCount { get; set; }

        public DateTime LastUpdateDate { get; set; }
        private IEnumerable<ApiModels.SimpleSku> _Skus { get; set; }

        /// <summary>
        /// Ignored by SQLite, so SKUs are not stored in this row. The getter loads them through
        /// SimpleSkuStorageHelper as favorites under this category's key and caches the result;
        /// setting null makes the next read load them again.
        /// </summary>
        [Ignore]
        public IEnumerable<ApiModels.SimpleSku> Skus {
            get
            {
                if (_Skus == null)
                {
                    var skuHelper = new SimpleSkuStorageHelper();
                    _Skus = skuHelper.GetAllForParent(GetPrimaryKey(), SimpleSkuStorageHelper.SkuParentType.Favorite);
                }
                return _Skus;
            }
            set
            {
                _Skus = value;
            }
        }
        

        public string GetPrimaryKey()
        {
            return CatId.ToString();
        }
    }
}
