/*
 * Pairs a display label with its code string when choosing among codes.
 */
namespace ApiModels
{
    public class CustCodeOption
    {
        public string Display { get; set; }
        public string Code { get; set; }
    }
}
