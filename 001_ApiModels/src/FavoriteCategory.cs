/*
 * Describes one favorites category with owner, company flag, company id and last update; the empty
 * constructor leaves every property at its default.
 */
using System;
namespace ApiModels
{
    public class FavoriteCategory
    {
        public long CatId { get; set; }
        public string CatName { get; set; }
        public string UserId { get; set; }
        public Boolean CompanyCat { get; set; }
        public string CompId { get; set; }
        public DateTime LastUpdateDate { get; set; }
        public FavoriteCategory()
        {
        }
    }
}
