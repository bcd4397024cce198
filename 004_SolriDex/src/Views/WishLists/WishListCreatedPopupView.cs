/*
 * Small dialog confirming that a named Wish List was created. Its footer offers either to close
 * the dialog or to close it and open the Wish Lists page.
 */
using System;
using System.Collections.Generic;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Pages.WishLists;
using SolriDex.Views.Popup;
using Xamarin.Forms;

namespace SolriDex.Views.WishLists
{
    public class WishListCreatedPopupView : PopupViewBase
    {
        public WishListCreatedPopupView(string listName)
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.Center;
            BackgroundColor = StyleHelper.GetDefaultColor("White");
            Margin = new Thickness(50);

            StackLayout popupContainer = new StackLayout() { Style = StyleHelper.GetStyle("DialogContainer") };

            popupContainer.Children.Add(new Label()
            {
                Text = $"Wish List '{listName}' added",
                Style = StyleHelper.GetStyle("DialogTitle")
            });
            popupContainer.Children.Add(new PopupFooter(new Command(OnConfirm), new Command(OnCanceled), "View Lists", "Close"));

            Content = popupContainer;
        }

        /// <summary>
        /// The popup is closed before the new page is pushed, so it does not stay over the lists
        /// page.
        /// </summary>
        async void OnConfirm()
        {
            Close();
            await NavigationHelper.PushAsync(new WishListsPage(true));
        }
    }
}
