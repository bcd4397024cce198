namespace ApiModels
{
    /// <summary>
    /// View-model twin of ERPSvcCustomerAddress on an order's invoice header.
    /// </summary>
    public class OrderInfoERPSvcCustomerAddressViewModel
    {
    }
}
