namespace ApiModels
{
    /// <summary>
    /// A bill-to or ship-to address as the ERP keeps it on invoices and statements.
    /// </summary>
    public class ERPSvcCustomerAddress
    {
    }
}
