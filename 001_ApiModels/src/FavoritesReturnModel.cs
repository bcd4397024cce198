/*
 * Groups three sequences returned together: favorites, their SimpleSku details and
 * FavoriteCategories summaries.
 */
using System.Collections.Generic;

namespace ApiModels
{
    public class FavoritesReturnModel
    {
        public IEnumerable<Favorite> Favorites { get; set; }
        public IEnumerable<SimpleSku> SkuDetails { get; set; }
        public IEnumerable<FavoriteCategories> FavoritesCategories { get; set; }
    }
}
