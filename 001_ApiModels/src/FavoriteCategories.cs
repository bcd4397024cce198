/*
 * Summarises one favorites category with its id, name, owner, company flag, item count and last
 * update time.
 */
using System;
namespace ApiModels
{
	public class FavoriteCategories
    {
        public long CatId { get; set; }
        public string CatName { get; set; }
        public string UserID { get; set; }
        public bool CompanyCat { get; set; }
        public int ItemCount { get; set; }
        public DateTime LastUpdateDate { get; set; }
	}
}
