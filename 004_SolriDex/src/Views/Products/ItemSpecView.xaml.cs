/*
 * Shows one specification name and value, with an optional separator, by binding the view's markup
 * to its own three properties.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolriDex.Controls.Interface;

namespace SolriDex.Views.Products
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemSpecView : ContentView
    {
        public string SpecName { get; set; }
        public string SpecValue { get; set; }
        public bool ShowSeperator { get; set; }

        public ItemSpecView(string specName, string specValue, bool showSeperator = true)
        {
            this.BindingContext = this;
            this.SpecName = specName;
            this.SpecValue = specValue;
            this.ShowSeperator = showSeperator;

            // The properties raise no change notifications, so they are set before the markup is
            // built; assigning them later will not refresh the view.
            InitializeComponent();
        }
    }
}
