/*
 * Stores wish list models together with their items. Insert hands the model's Items to the item
 * helper's InsertAll as the child writer, and EmptyTable clears the item table after the model
 * table.
 */
using SolriDex.Helpers.Storage.Base;
using SolriDex.Models;
using SolriDex.Models.Storage;
using SQLite;

namespace SolriDex.Helpers.Storage
{
    public class WishListModelStorageHelper : SubItemStorageHelperBase<StoredWishListModel, ApiModels.WishListModel>
    {
        private readonly WishListItemStorageHelper itemStore;
        public WishListModelStorageHelper() : base() 
        {
            itemStore = new WishListItemStorageHelper();
        }

        public override bool Insert(ApiModels.WishListModel obj, string parentId)
        {
            return InsertWithChildren(obj, parentId, itemStore.InsertAll, obj.Items);
        }

        public override void EmptyTable()
        {
            base.EmptyTable();
            // Items are cleared as well, so none remain for models that no longer exist.
            itemStore.EmptyTable();
        }
    }
}
