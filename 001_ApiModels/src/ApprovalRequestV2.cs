/*
 * Like ApprovalRequest, but holds any number of approvers instead of one.
 */
using System.Collections.Generic;

namespace ApiModels
{
    public class ApprovalRequestV2
    {
        public IEnumerable<string> Approvers { get; set; }
        public string Comments { get; set; }
    }
}
