/*
 * Carries app-wide settings: company contact details, pricing and inventory display options, the
 * current app version, the theme and feature flags.
 */
using System.Collections.Generic;

namespace ApiModels
{
	public class Settings
	{
		public string CompanyName { get; set; }
		public string CompanyPhone { get; set; }
		public string RefPriceSortColumn { get; set; }
		public int PriceDecimals { get; set; }
		public int MaxInventoryQtyToShow { get; set; }
		/// <summary>
		/// A string, unlike the bool flags further down.
		/// </summary>
		public string ShowInventoryToAnonymous { get; set; }
		public string InventoryNoStockText { get; set; }
		public string InventoryInStockText { get; set; }
		public string CurrentAppVersion { get; set; }
		/// <summary>
		/// Maps facet names to replacement text; null unless assigned.
		/// </summary>
		public Dictionary<string, string> FacetNameReplacements { get; set; }
		public string CompanyEmail { get; set; }
		public string MobileContactPhone { get; set; }
		public string MobileContactEmail { get; set; }
		public bool UseWAChatOnMobile { get; set; }
		public bool DisableAddToCartPopUp { get; set; }
		public string Theme { get; set; }
		public bool EnableSalesRepAccounts { get; set; }
		public bool HideInventoryInApp { get; set; }
		public bool EnableSearchContentOnlyForAnonymous { get; set; }
	}
}
