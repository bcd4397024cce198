/*
 * Stock view for one part number across locations, with update and due-in display switches and the
 * server time.
 */
using System;
using System.Collections.Generic;

namespace ApiModels
{
    public class InventoryDisplayCheckoutModel
    {
        public string PartNo { get; set; }
        public bool ShowUpdate { get; set; }
        public bool DisableDueIn { get; set; }
        public DateTime ServerTime { get; set; }
        public List<InventoryDisplayCheckoutDetail> Items { get; set; }
    }
}
