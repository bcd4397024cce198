/*
 * Stores wish list headers as StoredWishListHeader rows, mapping both ways with the default MapTo
 * converters.
 */
using ApiModels;
using SolriDex.Helpers.Storage.Base;
using SolriDex.Models.Storage;

namespace SolriDex.Helpers.Storage
{
    public class WishListHeaderStorageHelper : StorageHelperBase<StoredWishListHeader, WishListHeader>
    {
        public WishListHeaderStorageHelper() : base()
        {
        }
    }
}
