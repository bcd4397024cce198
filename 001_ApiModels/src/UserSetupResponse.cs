/*
 * Result of a user setup: name plus approved, contact-found and retail flags.
 */
namespace ApiModels
{
    public class UserSetupResponse
    {
        public string Name { get; set; }
        public bool IsApproved { get; set; }
        public bool IsContactFound { get; set; }
        public bool IsRetail { get; set; }
    }
}
