/*
 * Dialog confirming that an item was added to a given Wish List. It shows an icon, a message
 * naming the list and a footer with View List and Close. The header passed in is kept so that View
 * List can open that list's detail page. It then places the Wish Lists page beneath the detail
 * page in the navigation stack.
 */
using ApiModels;
using System;
using System.Collections.Generic;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Pages.WishLists;
using SolriDex.Views.Popup;
using Xamarin.Forms;

namespace SolriDex.Views.WishLists
{
    public class WishListItemAddedPopupView : PopupViewBase
    {
        /// <summary>
        /// The list the item went into. OnConfirm uses it to build the detail page.
        /// </summary>
        WishListHeader Header { get; set; }

        public WishListItemAddedPopupView(WishListHeader header)
        {
            Header = header;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.Center;
            BackgroundColor = StyleHelper.GetDefaultColor("White");
            Margin = new Thickness(50);

            StackLayout popupContainer = new StackLayout() { Style = StyleHelper.GetStyle("DialogContainer") };

            popupContainer.Children.Add(new Image()
            {
                Source = "checkoutIcon.png",
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 60,
                Margin = new Thickness(0, 10)
            });
            popupContainer.Children.Add(new Label()
            {
                Text = $"Item successfully added to '{header.Name}'",
                Style = StyleHelper.GetStyle("DialogTitle"),
                HorizontalTextAlignment = TextAlignment.Center
            });
            popupContainer.Children.Add(new PopupFooter(new Command(OnConfirm), new Command(OnCanceled), "View List", "Close"));

            Content = popupContainer;
        }
        /// <summary>
        /// The detail page is pushed first, so it is already on the stack when the Wish Lists page
        /// is inserted before it. Going back from the detail page then lands on the Wish Lists page
        /// instead of the screen that opened this popup.
        /// </summary>
        async void OnConfirm()
        {
            Close();
            WishListDetailPage detailPage = new WishListDetailPage(Header);
            await NavigationHelper.PushAsync(detailPage);
            NavigationHelper.InsertPageBefore(new WishListsPage(true), detailPage);
        }
    }
}
