/*
 * Details of one approver: id, username, the cart approver value, a user profile and that
 * approver's spending limit.
 */
namespace ApiModels
{
    public class ApprovalApproverDetailModel
    {
        public long Uid { get; set; }
        public string Username { get; set; }
        public string CartApprover { get; set; }
        public SimpleUser Profile { get; set; }
        public SpendingLimitModel Limit { get; set; }
    }
}
