/*
 * Extends MyAccountBaseModel with billing address info, a Statement, a statement address string
 * and a customer code.
 */
namespace ApiModels
{
    public class MyAccountCurrentWebStatementModel : MyAccountBaseModel
    {
        public AddressInfo CustBillInfo { get; set; }
        public Statement RealTimeStatement { get; set; }
        public string StatementAddress { get; set; }
        public string CustCode { get; set; }
        
    }
}
