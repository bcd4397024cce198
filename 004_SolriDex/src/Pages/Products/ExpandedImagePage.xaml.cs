/*
 * Shows one image, given as a source string, in a zoomable view that fills the page width on a
 * white background.
 */
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Pages.Products
{
    public class ExpandedImagePage : FirebaseContentPage
    {
        public ExpandedImagePage(string imageSource)
        {
            Title = "Image Detail";

            Content = new ZoomImage
            {
                Source = imageSource,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = StyleHelper.GetDefaultColor("White"),
            };
        }
    }
}
