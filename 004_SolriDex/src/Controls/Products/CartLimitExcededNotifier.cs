/*
 * A horizontal banner on a danger background that shows a "Purchasing Limit Exceeded!" label, with
 * a question icon at the right end. Tapping the icon runs the action supplied by the caller.
 */
using SolriDex.Helpers;
using System;
using Xamarin.Forms;

namespace SolriDex.Controls.Products
{
    public class CartLimitExcededNotifier : StackLayout
    {

        public CartLimitExcededNotifier(Action readMoreAction)
        {
            BackgroundColor = StyleHelper.GetDefaultColor("BackgroundDanger");
            Padding = new Thickness(15);
            // A top margin of -18 pulls the banner up 18 units into the space of the element above
            // it.
            Margin = new Thickness(0, -18, 0, 0);

            Orientation = StackOrientation.Horizontal;

            var titleLabel = new Label()
            {
                Text = "Purchasing Limit Exceeded!",
                TextColor = StyleHelper.GetDefaultColor("TextDanger"),
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // The icon sits in its own layout so that the tap target is this end-aligned
            // container, while the label fills the remaining width.
            var readMoreStackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.End
            };

            var readMoreImage = new Image()
            {
                Source = "questionIconDanger.png",
                HeightRequest = 25                
            };                 
            readMoreStackLayout.Children.Add(readMoreImage);

            // Each single tap on the icon area runs readMoreAction through a Command.
            readMoreStackLayout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(readMoreAction)
            });

            Children.Add(titleLabel);
            Children.Add(readMoreStackLayout);
        }
    }
}
