using ApiModels;
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Views.Checkout
{
    /// <summary>
    /// Read-only block showing one checkout address as name, street lines and "City State, Zip".
    /// Callers add their own tap handling and read the shown address back through Address.
    /// </summary>
    public class AddressInfoDisplay : ContentView
    {
        #region Properties

        public CheckoutAddressInfo Address { get; }

        #endregion

        #region Constructors

        public AddressInfoDisplay(CheckoutAddressInfo address)
        {
            Address = address;

            Style = StyleHelper.GetStyle(Styles.CheckoutAddress);

            Content = new Label
            {
                Text = address.FormatAddressMultiline(),
                FontSize = 12
            };
        }

        #endregion
    }
}
