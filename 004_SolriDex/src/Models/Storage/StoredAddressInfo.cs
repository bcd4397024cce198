/*
 * Address record for local storage, holding address, tax and shipping fields together with a
 * customer code and a preformatted full-address string. Its key is the ID string, so records are
 * found and matched by ID.
 */
using Newtonsoft.Json;
using SolriDex.Models.Storage.Base;

namespace SolriDex.Models.Storage
{
	public class StoredAddressInfo : DBSubItemBase, IGetPrimaryKey
	{
        #region AddressProperties
        
        public string FullAddr { get; set; }
        public string CustCode { get; set; }
        public string Name { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone { get; set; }
        public string County { get; set; }
        public string Country { get; set; }
        public string ShipRoute { get; set; }
        public string TaxCode { get; set; }
        public string OTaxCode { get; set; }
        public string ClsTaxCode { get; set; }
        public string ShipToID { get; set; }
        public string ID { get; set; }
        public bool IsResidential { get; set; }

        #endregion

        /// <summary>
        /// Returns ID as the key; a null ID gives a null key.
        /// </summary>
        public string GetPrimaryKey()
        {
            return ID;
        }
    }
}
