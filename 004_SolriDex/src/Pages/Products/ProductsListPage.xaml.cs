/*
 * Wraps a favorite category with two sync flags so it can be handled as an ISyncable item.
 */
using ApiModels;
using Rg.Plugins.Popup.Extensions;
using SolriDex.Models;
using SolriDex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SolriDex.Pages.Products
{
    public class FavoriteCategoryProxy : ISyncable
    {
        public FavoriteCategories Category { set; get; }
        public long CatId { set; get; }
        public string Name { set; get; }
        /// <summary>
        /// CatId and Name are copied from cat once, so later edits to Category do not update them;
        /// a null cat throws when reading CatId.
        /// </summary>
        public FavoriteCategoryProxy(FavoriteCategories cat,bool isSynced,bool isOutOfSync)
        {
            this.Category = cat;
            this.CatId = cat.CatId;
            this.Name = cat.CatName;
            this.IsSynced = isSynced;
            this.IsOutOfSync = isOutOfSync;
        }
        public bool IsSynced { set; get; }
        public bool IsOutOfSync { set; get; }
    }



}
