using System;

namespace ApiModels
{
    /// <summary>
    /// Branch that can be used for pickup, with its tax and map settings.
    /// </summary>
    public class PickupLocations
    {
        public long Uid { get; set; }
        public string BranchID { get; set; }
        public string ListName { get; set; }
        public string BranchName { get; set; }
        public string Address1 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone { get; set; }
        public string TollFree { get; set; }
        public bool ChargeTaxOnFreight { get; set; }
        public decimal TaxRate { get; set; }
        public string TaxGroupID { get; set; }
        /// <summary>
        /// Latitude for google maps services
        /// </summary>
        public float Latitude { get; set; }
        /// <summary>
        /// Longitude for google maps services
        /// </summary>
        public float Longitude { get; set; }
        /// <summary>
        /// Show location on map of branches or not
        /// </summary>
        public bool DisplayOnMap { get; set; }
        /// <summary>
        /// Show location on order carrier options and not as space available
        /// </summary>
        public bool DisplyOnPickup { get; set; }
        /// <summary>
        /// When applicalbe contains a distance from the user to this location.
        /// </summary>
        public decimal DistanceFromAddress { get; set; }
        /// <summary>
        /// Displayable summary of the stores hours of operation
        /// </summary>
        public string Hours { get; set; }
        /// <summary>
        /// String containing extra info about the location.
        /// </summary>
        public string Info { get; set; }
        /// <summary>
        /// Structured hours; Hours holds the text shown to users.
        /// </summary>
        public BranchHoursConfig HoursConfig { get; set; }
    }

    /// <summary>
    /// Times are stored as text; their format is not checked here.
    /// </summary>
    public class BranchHoursOpenClose
    {
        public string OpenTime { get; set; }
        public string CloseTime { get; set; }
    }

    /// <summary>
    /// Hours for one day; Enabled marks the day as in use.
    /// </summary>
    public class BranchHoursDayConfig : BranchHoursOpenClose
    {
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// Default open and close times plus a setting for each weekday.
    /// </summary>
    public class BranchHoursConfig : BranchHoursOpenClose
    {
        public BranchHoursDayConfig Mon { get; set; }
        public BranchHoursDayConfig Tue { get; set; }
        public BranchHoursDayConfig Wed { get; set; }
        public BranchHoursDayConfig Thu { get; set; }
        public BranchHoursDayConfig Fri { get; set; }
        public BranchHoursDayConfig Sat { get; set; }
        public BranchHoursDayConfig Sun { get; set; }
    }
}
