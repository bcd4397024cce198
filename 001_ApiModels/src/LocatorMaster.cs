/*
 * Groups a friendly URL, marketing text and LocatorDetail entries under one uid, with show-all and
 * sales rep flags.
 */
using System.Collections.Generic;

namespace ApiModels
{
    public class LocatorMaster
    {
        public long Uid { get; set; }
        public string FriendlyUrl { get; set; }
        public string MarketingText { get; set; }
        public IEnumerable<LocatorDetail> Details { get; set; }
        public bool ShowAll { get; set; }
        public bool IsSalesRep { get; set; }
    }
}
