/*
 * Writes a batch of wish list items for one parent inside the caller's connection, then records
 * each item's sku through a SimpleSkuStorageHelper. Errors are logged and rethrown so an enclosing
 * transaction fails as a whole.
 */
using ApiModels;
using SQLite;
using System;
using System.Collections;
using System.Collections.Generic;
using SolriDex.Helpers.Storage.Base;
using SolriDex.Models;
using SolriDex.Models.Storage;
using System.Linq;

namespace SolriDex.Helpers.Storage
{
    public class WishListItemStorageHelper : SubItemStorageHelperBase<StoredWishListItem, WishListItem>
    {
        private readonly SimpleSkuStorageHelper skuStore;
        public WishListItemStorageHelper() : base()
        {
            skuStore = new SimpleSkuStorageHelper();
        }

        public void InsertAll(SQLiteConnection connection, object obj, string parentId)
        {
            try
            {
                // Anything that is not a non-empty sequence of WishListItem is ignored without
                // error.
                if (obj is IEnumerable<WishListItem> items && items.Count() > 0)
                {
                    // Items that map to null are dropped before insertion.
                    var objs = items.MapTo<IEnumerable<StoredWishListItem>>().Where(i => i != null).ToList();
                    if (objs.Count() > 0)
                    {
                        // Each row gets the parent id before the insert, so it links to its wish
                        // list.
                        objs.ForEach(i => i.ParentId = parentId);

                        // error case here where result doesn't match the count that's inserted
                        if (connection.InsertAll((IEnumerable<StoredWishListItem>)objs) == objs.Count())
                        {
                            // Skus are recorded only after the insert count matched, keyed by each
                            // item's Id as a string.
                            foreach (var i in objs)
                            {
                                if (i.Sku != null)
                                    skuStore.UpsertForWishListItem(connection, i.Sku, i.Id.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                e.Log(nameof(WishListItemStorageHelper), nameof(InsertAll));
                // Rethrowing lets an enclosing transaction roll back the parent as well.
                throw e;
            }
        }
    }
}
