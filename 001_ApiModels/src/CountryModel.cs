/*
 * One country with its code, alternate codes, regions, and the labels shown for the region and
 * postal fields.
 */
using System.Collections.Generic;

namespace ApiModels
{
    public class CountryModel
    {
        /// <summary>
        /// Defaults give empty region and alternate-code lists and generic labels, so callers get
        /// non-null lists and usable labels unless they set their own.
        /// </summary>
        public CountryModel()
        {
            Regions = new List<StateProvinceModel>();
            RegionLabel = "State/Province";
            PostalLabel = "Postal Code";
            AlternateCodes = new List<string>();
        }
        public string Name { get; set; }
        public string Code { get; set; }
        public List<StateProvinceModel> Regions { get; set; }
        public string RegionLabel { get; set; }
        public string PostalLabel { get; set; }
        public IEnumerable<string> AlternateCodes { get; set; }
    }
}
