/*
 * Basic user profile: names, email, phone, company, customer codes, cart number, spending limit
 * and anonymous and retail flags.
 */
namespace ApiModels
{
    public class SimpleUser
    {
        public string UserName { get; set; }
        public bool IsAnonymous { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public long CartNumber { get; set; }
        public string Email { get; set; }
        public string CustomerCode { get; set; }
        public string DefaultCustomerCode { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>
        /// SpendingLimitAmount is a long here, while SpendingLimitModel.LimitDollars is a decimal.
        /// </summary>
        public long SpendingLimitAmount { get; set; }
        public string CompanyName { get; set; }
        public bool IsRetail { get; set; }

    }
}
