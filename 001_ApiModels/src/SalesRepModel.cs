/*
 * Pairs a sales rep identifier with the customers listed for that rep; each customer entry holds
 * only a name and an ID.
 */
using System.Collections.Generic;

namespace ApiModels
{
    public class SalesRepModel
    {
        public IEnumerable<SalesRepCustomerInfo> SalesRepCustomerInfo { get; set; }
        public string SalesRepId { get; set; }
    }
    /// <summary>
    /// All the sales rep customer info
    /// </summary>
    public class SalesRepCustomerInfo
    {
        public string Name { get; set; }
        public string CustomerID { get; set; }
    }
}
