/*
 * Describes one branch for a locator: identifiers, address parts, decimal coordinates, contact and
 * hours text, and three flags that pick the lists it appears in.
 */
namespace ApiModels
{
	public class BranchLocatorModel
	{
		public long MapID { get; set; }
		public string BranchAddress { get; set; }
		public decimal Latitude { get; set; }
		public decimal Longitude { get; set; }
		public string BranchName { get; set; }
		public string BranchCity { get; set; }
		public string BranchState { get; set; }
		public string BranchZip { get; set; }
		public string BranchPhone { get; set; }
		public string TollFree { get; set; }
		public string BranchHours { get; set; }
		public string BranchInfo { get; set; }
		public long BranchID { get; set; }
		/// <summary>
		/// Decimal, so it stays 0 when no distance has been set.
		/// </summary>
		public decimal DistanceFromAddress { get; set; }
		public bool ShowOnBranchLocator { get; set; }
		public bool ShowOnCartPickupLocations { get; set; }
		public bool ShowOnMobile { get; set; }
		/// <summary>
		/// Structured hours kept beside the free-text BranchHours string; null unless assigned.
		/// </summary>
		public BranchHoursConfig HoursConfig { get; set; }
	}
}
