/*
 * Carries a chat user's identity and session details: anonymity flag, names, email, customer
 * codes, client IP address and cart number.
 */
namespace ApiModels
{
    public class WAChatUserInfo
    {
        public bool IsAnonymous { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Username { get; set; }
        public string CustCode { get; set; }
        public string DefaultCustCode { get; set; }
        public string IPAddress { get; set; }
        public long CartNumber { get; set; }
    }
}
