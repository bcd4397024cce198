/*
 * Request carrying a single approver name and free-text comments.
 */
namespace ApiModels
{
    public class ApprovalRequest
    {
        public string Approver { get; set; }
        public string Comments { get; set; }
    }
}
