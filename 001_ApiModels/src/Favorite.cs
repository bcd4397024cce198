/*
 * Flattens a favorite and its category into one row, with part number, brand and note beside
 * category id, name, company flag, company id and category user.
 */
namespace ApiModels
{
    public class Favorite
    {
        public long FavID { get; set; }
        public string UserId { get; set; }
        public string PartNo { get; set; }
        public string Brand { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// AddDate is a string, not a DateTime, so any date parsing happens outside this type.
        /// </summary>
        public string AddDate { get; set; }
        public bool ShareNote { get; set; }
        public long CatID { get; set; }
        public string CatName { get; set; }
        public bool CompanyCat { get; set; }
        public string CompID { get; set; }
        public string CatUser { get; set; }
        public string Desc1 { get; set; }
    }
}
