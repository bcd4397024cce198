/*
 * Holds company name, site address and phone for the account models that inherit from it.
 */
namespace ApiModels
{
    public class MyAccountBaseModel
    {
        public string CompanyName { get; set; }
        public string SiteAddress { get; set; }
        public string CompanyPhone { get; set; }
    }
}
