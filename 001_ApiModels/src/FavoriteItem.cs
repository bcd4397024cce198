/*
 * Holds one favorite part with brand, note and sharing flag, linked to any number of
 * FavoriteCategory objects; AddDate is kept as a string.
 */
using System;
using System.Collections.Generic;

namespace ApiModels
{
    public class FavoriteItem
    {
        public long Id { get; set; }
        public string UserId { get; set; }
        public string PartNumber { get; set; }
        public string Brand { get; set; }
        public string Note { get; set; }
        public string AddDate { get; set; }
        public Boolean ShareNote { get; set; }
        public IEnumerable<FavoriteCategory> ParentFavoriteCategory { get; set; }

        public FavoriteItem(){}
    }
}
