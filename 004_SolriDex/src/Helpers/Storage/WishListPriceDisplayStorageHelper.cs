/*
 * Gives wish lists their own price display cache, inheriting JSON storage and batch upserts
 * unchanged.
 */
using ApiModels;
using SolriDex.Helpers.Storage.Base;

namespace SolriDex.Helpers.Storage
{
    public class WishListPriceDisplayStorageHelper : PriceDisplayStorageHelperBase
    {
        public WishListPriceDisplayStorageHelper() : base() { }
    }
}
