/*
 * Shows a popup for one queued action and resolves it with true or false through the inherited
 * CompletionSource. The base class lays out a header, a content area that starts as a loading
 * indicator, and a footer. The footer's Process Action button calls the abstract OnConfirm and its
 * Skip button resolves false. When skipping all is allowed, the header's Cancel asks for
 * confirmation, raises CancelAll and then resolves false. The add-to-cart subclass fills the
 * content area with the queued items when it appears. On confirm it sends them to the cart and
 * resolves true only if at least one was added.
 */
using ApiModels;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Views.Popup;
using Xamarin.Forms;

namespace SolriDex.Views.MyAccount
{
    public abstract class QueuedActionProcessPopupViewBase : ResolutionPopupViewBase<bool>
    {
        /// <summary>
        /// Raised only after the user confirms skipping the remaining queued actions, and before
        /// the popup resolves as false.
        /// </summary>
        public event EventHandler CancelAll;

        /// <summary>
        /// Holds a loading indicator until a subclass assigns its own Content.
        /// </summary>
        protected readonly ContentView MainContent;

        public QueuedActionProcessPopupViewBase(QueueableAction action, bool allowSkipAll)
        {
            #region Page Settings
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = StyleHelper.GetDefaultColor("White");
            Margin = new Thickness(0);
            MainContent = new ContentView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = new LoadingLayout("Loading...")
            };
            #endregion

            #region Page Contents
            // With allowSkipAll the header gets a Cancel command wired to OnCancelAll; otherwise
            // it gets no command.
            Content = new StackLayout()
            {
                Style = StyleHelper.GetStyle("DialogContainer"),
                Children =
                {
                    allowSkipAll ?
                        PopupHelper.GetPopupHeader(action.Name, new Command(OnCancelAll), "Cancel", null, false) :
                        PopupHelper.GetPopupHeader(action.Name, null, true),
                    MainContent,
                    new PopupFooter(
                        new Command(OnConfirm),
                        new Command(OnCanceled),
                        "Process Action",
                        "Skip")
                }
            };
            #endregion
        }

        #region Event Handlers/Private Helpers
        private async void OnCancelAll()
        {
            if (await PopupHelper.Confirm("Are you sure you want to skip remaining Queued Actions?", "Cancel Queue", "Yes", "No"))
            {
                // Listeners learn of the skip-all request before the popup itself resolves as
                // false.
                CancelAll?.Invoke(this, EventArgs.Empty);
                OnCanceled();
            }
        }

        protected abstract void OnConfirm();
        #endregion

        #region Overrides
        /// <summary>
        /// Used both by Skip and by a confirmed cancel-all, so either way the popup's result is
        /// false.
        /// </summary>
        public override void OnCanceled()
        {
            CompletionSource.SetResult(false);
        }
        #endregion
    }

    public class QueuedAddToCartSummaryPopupView : QueuedActionProcessPopupViewBase
    {
        IEnumerable<QueueableItem> Items { get; set; }
        AddedFromLocations AddedFrom { get; set; }

        public QueuedAddToCartSummaryPopupView(QueueableAction action, bool allowSkipAll)
            : base(action, allowSkipAll)
        {
            Items = action.Items;
            AddedFrom = action.AddedFrom;
        }

        #region Overrides
        /// <summary>
        /// Builds the item list when the popup appears and swaps it in for the loading placeholder.
        /// </summary>
        public override void OnAppearingAction()
        {
            base.OnAppearingAction();
            var list = new ListView
            {
                ItemsSource = Items,
                RowHeight = 50,
                ItemTemplate = DataTemplateHelper.BuildQueuedItemTemplate()
            };
            list.ItemSelected += (sender, e) =>
            {
                // Clearing the selection keeps the list display-only, so a tapped row does not
                // stay highlighted.
                list.SelectedItem = null;
            };
            MainContent.Content = list;
        }

        protected async override void OnConfirm()
        {
            PopupHelper.ShowLoader("Adding to cart");
            // No suggested additional items are asked for, since none are shown here. A null
            // result means the request was never made.
            var addResults = await ApiHelper.CurrentAccess.AddToCart(Items.Select(i => new CartItem()
            {
                AddedFrom = AddedFrom.ToString(),
                ItemCode = i.PartNo,
                Quantity = i.Quantity,
                UoM = i.UOM
            }), getAdditionalItems: false);
            await PopupHelper.HideLoader();

            // If the add request was made, tell the user how it went
            if (addResults != null)
            {
                // For example, three results with two successes show an alert naming the one
                // failed item code and resolve true. Zero successes show a different alert and
                // resolve false.
                var successCount = addResults.Count(r => r.IsAddSuccessful);
                if (successCount > 0)
                {
                    // If not all the items were added
                    if (successCount < addResults.Count())
                    {
                        // Inform them which items were not added
                        var failures = string.Join(", ", addResults.Where(r => !r.IsAddSuccessful).Select(r => r.RequestedItem.ItemCode));
                        await PopupHelper.Alert($"The following items were not added to your cart: {failures}", "", "Close");
                    }

                    CompletionSource.SetResult(true);
                    return;
                }

                // None of the items were added
                await PopupHelper.Alert("None of the requested items were added to your cart.\n\nPlease try again or contact us for assistance.", "", "Close");
                CompletionSource.SetResult(false);
                return;
            }

            // Something happened and the request wasn't made
            await PopupHelper.Alert("There was an issue adding the requested items to your cart.\n\nPlease try again or contact us for assistance.", "", "Close");
            CompletionSource.SetResult(false);
        }
        #endregion
    }
}
