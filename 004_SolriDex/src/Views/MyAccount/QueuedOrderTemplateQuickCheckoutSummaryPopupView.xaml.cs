/*
 * Fetches a quick-checkout summary for a queued order-template action, shows it in a popup, and
 * submits the cart when the user confirms. The constructor shows a loading layout and starts
 * GetCheckout without awaiting it. GetCheckout calls the API, checks the summary through
 * MyAccountHelper.CanProcessQuickCheckout, and replaces the loader with the PO entry, totals,
 * shipping and payment cards. OnConfirm runs from the base popup's confirm action or from the PO
 * entry's Completed event. It reads the HasSummary, PORequired, CartNumber and POEntry state that
 * GetCheckout set, submits the order, and resolves the base CompletionSource with true on success
 * or false on failure.
 */
using ApiModels;
using CustomAlertDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.MyAccount
{
    /// <summary>
    /// Popup used to process one queued order-template quick-checkout action, built in code on top
    /// of QueuedActionProcessPopupViewBase.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class QueuedOrderTemplateQuickCheckoutSummaryPopupView : QueuedActionProcessPopupViewBase
    {
        /// <summary>
        /// Root of MainContent: it holds the loading layout first, and GetCheckout later clears it
        /// and adds the summary scroll view.
        /// </summary>
        readonly StackLayout MainStack;
        /// <summary>
        /// Created only in GetCheckout's success branch; OnConfirm reads its Text and validates it
        /// when a PO number is required.
        /// </summary>
        ValidationBorderedEntry POEntry { get; set; }
        /// <summary>
        /// Gates OnConfirm; it stays false until the summary API call has returned, whatever that
        /// call returned.
        /// </summary>
        bool HasSummary = false;
        /// <summary>
        /// Copied from the summary so OnConfirm knows whether to enforce a non-empty PO entry.
        /// </summary>
        bool PORequired = false;
        /// <summary>
        /// Cart identifier from the summary; OnConfirm submits it and shows it in the success
        /// alert.
        /// </summary>
        long CartNumber = 0;

        /// <summary>
        /// allowSkipAll is passed straight to the base popup; the action supplies the template ID
        /// and the items to check out.
        /// </summary>
        public QueuedOrderTemplateQuickCheckoutSummaryPopupView(QueueableAction action, bool allowSkipAll) : base(action, allowSkipAll)
        {
            // Shows a loader until GetCheckout replaces it, so the popup has visible content at
            // once.
            MainStack = new StackLayout
            {
                Children = {
                    new LoadingLayout("Getting Quick Checkout")    
                },
                Style = StyleHelper.GetStyle(Styles.DialogBody)
            };

            // MainContent comes from the base popup; setting it here places this view inside the
            // base frame.
            MainContent.Content = MainStack;

            // GetCheckout is async void, so the constructor returns while the fetch runs, and the
            // popup shows the loader in the meantime.
            GetCheckout(action.ID, action.Items);
        }

        /// <summary>
        /// Results are reported through the base CompletionSource, because the method returns
        /// nothing to await.
        /// </summary>
        async void GetCheckout(long headerId, IEnumerable<QueueableItem> actionItems)
        {
            // Projects each queued item into a template line detail, using the action ID as
            // TemplateUID and the queued quantity as DefaultOrderQty. Select is lazy, so the
            // projection runs when the API helper enumerates it.
            var items = actionItems.Select(i => new OrderTemplateItemDetail { TemplateUID = headerId, PartNo = i.PartNo, DefaultOrderQty = i.Quantity, UOM = i.UOM });
            var summary = await ApiHelper.CurrentAccess.GetOrderTemplateQuickCheckoutSummary(headerId, items);

            // Set right after the call returns, before any result checks, so OnConfirm stops
            // showing the "please wait" toast from this point on.
            HasSummary = true;

            // A null summary skips everything to the generic failure alert at the end of the
            // method.
            if (summary != null)
            {
                FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Order_Template_Quick_Checkout_Summary_Created, summary);

                // The callback passed here cancels the cart, shows the scrubbed message in an
                // alert, and resolves the popup with false. When the check returns false, the
                // method returns early and leaves the outcome to that callback.
                if (MyAccountHelper.CanProcessQuickCheckout(summary, async (message) =>
                {
                    MyAccountHelper.CancelQuickCheckout(summary.CartNumber);
                    await PopupHelper.Alert(message.ScrubHtml(), "", "Close");
                    CompletionSource.SetResult(false);
                }))
                {
                    // Stored in fields because OnConfirm runs later, outside this method.
                    PORequired = summary.PORequired;
                    CartNumber = summary.CartNumber;
                    // Styles are looked up once and reused by the three cards below.
                    var cardStyle = StyleHelper.GetStyle(Styles.Card);
                    var titleStyle = StyleHelper.GetStyle(Styles.CardTitle);
                    var bodyStyle = StyleHelper.GetStyle(Styles.CardBody);

                    //po section
                    var POLabel = new Label()
                    {
                        Text = "PO Number",
                        Style = titleStyle
                    };

                    // The entry holds a reference to POLabel, and the same label is also placed in
                    // the PO card header.
                    POEntry = new ValidationBorderedEntry()
                    {
                        Label = POLabel,
                        Placeholder = "Enter a PO #",
                        Margin = 10
                    };

                    // Pressing return in the PO field runs the same submit path as the confirm
                    // action.
                    POEntry.Completed += POEntry_Completed;

                    // Two columns: labels take their natural width (Auto) and values fill the rest
                    // (Star), so right-aligned amounts line up at the edge.
                    var cartInfoGrid = new Grid
                    {
                        RowSpacing = 0,
                        Padding = 10,
                        ColumnDefinitions = {
                            new ColumnDefinition{Width = GridLength.Auto },
                            new ColumnDefinition{Width = GridLength.Star }
                        }
                    };

                    // Rows 0 to 3 pair a bold label with its amount. The :C format uses the
                    // current culture, so 12.5 shows as "$12.50" under en-US.
                    cartInfoGrid.Children.Add(new Label() { Text = "Sub Total", FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.NoWrap }, 0, 0);
                    cartInfoGrid.Children.Add(new Label() { Text = $"{summary.SubTotal:C}", HorizontalTextAlignment = TextAlignment.End }, 1, 0);
                    cartInfoGrid.Children.Add(new Label() { Text = "Est. Shipping", FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.NoWrap }, 0, 1);
                    cartInfoGrid.Children.Add(new Label() { Text = $"{summary.ShippingEstimate:C}", HorizontalTextAlignment = TextAlignment.End }, 1, 1);
                    cartInfoGrid.Children.Add(new Label() { Text = "Est. Tax", FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.NoWrap }, 0, 2);
                    cartInfoGrid.Children.Add(new Label() { Text = $"{summary.Tax:C}", HorizontalTextAlignment = TextAlignment.End }, 1, 2);
                    cartInfoGrid.Children.Add(new Label() { Text = "Est. Total", FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.NoWrap }, 0, 3);
                    cartInfoGrid.Children.Add(new Label() { Text = $"{summary.Total:C}", HorizontalTextAlignment = TextAlignment.End }, 1, 3);

                    // Removes the loading layout before the summary content is added.
                    MainStack.Children.Clear();

                    MainStack.Children.Add(new CustomScrollView()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Content = new StackLayout()
                        {
                            Spacing = 0,
                            Children = {
                                new CustomButton()
                                {
                                    // View Items opens a separate popup that lists the queued
                                    // items from the action, not lines from the summary.
                                    Style = StyleHelper.GetButtonStyle(ButtonStyles.ButtonTertiary),
                                    Text = "View Items",
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Command = new Command(async()=> {
                                        // Fixed 50-unit rows built from the shared queued-item
                                        // template.
                                        var listView = new ListView
                                        {
                                            ItemTemplate = DataTemplateHelper.BuildQueuedItemTemplate(),
                                            RowHeight = 50,
                                            ItemsSource = actionItems
                                        };
                                        // Clearing the selection stops a tapped row from staying
                                        // highlighted and lets the same row be tapped again.
                                        listView.ItemSelected += (sender, e) => {
                                            listView.SelectedItem = null;
                                        };
                                        AlertDialogBase dialog = null;
                                        var dialogView = new ContentView
                                        {
                                            VerticalOptions = LayoutOptions.FillAndExpand,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            BackgroundColor = Color.White,
                                            Content = new StackLayout
                                            {
                                                Children = {
                                                    PopupHelper.GetPopupHeader("Items", new Command(async () => await (dialog != null ? PopupHelper.RemovePopup(dialog) : PopupHelper.RemoveLastPopup()))),
                                                    listView
                                                }
                                            }
                                        };

                                        // Assigned after the header command is built, so closing
                                        // targets this exact dialog, even if other popups were
                                        // pushed after it.
                                        dialog = dialogView.GetAlertDialog();

                                        // Awaits only the push of the items popup, not its
                                        // dismissal.
                                        await PopupHelper.AddPopup(dialog);

                                    })
                                },
                                new CardView()
                                {
                                    Style = cardStyle,
                                    Margin = 5,
                                    Content = new StackLayout()
                                    {
                                        Style = bodyStyle,
                                        Children = {
                                            new StackLayout()
                                            {
                                                // Puts the "(Required)" hint next to the PO label;
                                                // the hint is visible only when the summary marks a
                                                // PO as required.
                                                Orientation = StackOrientation.Horizontal,
                                                Spacing = 0,
                                                Children = {
                                                    POLabel,
                                                    new Label()
                                                    {
                                                        Text = "(Required)",
                                                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                                        IsVisible = summary.PORequired,
                                                        Margin = new Thickness(0,13)
                                                    }
                                                }
                                            },
                                            POEntry,
                                        }
                                    }
                                },
                                new CardView()
                                {
                                    Style = cardStyle,
                                    Margin = 5,
                                    Content = new StackLayout()
                                    {
                                        Style = bodyStyle,
                                        Children = {
                                            new Label() { Text = "Order Summary", Style = titleStyle },
                                            cartInfoGrid
                                        }
                                    }
                                },
                                new CardView()
                                {
                                    Style = cardStyle,
                                    Content = new StackLayout()
                                    {
                                        Style = bodyStyle,
                                        Children = {
                                            new Label() { Text = "Shipping Information", Style = titleStyle },
                                            new StackLayout()
                                            {
                                                Spacing = 0,
                                                Padding = 5,
                                                Children={
                                                    new Label{
                                                        // Hides the ShipTo ID line when ShipTo or its ID is
                                                        // null or empty; the span below falls back to an
                                                        // empty string for the same case.
                                                        IsVisible = !(summary.ShipTo?.ID).IsNullOrEmpty(),
                                                        FormattedText = new FormattedString
                                                        {
                                                            Spans = {
                                                                new Span(){Text="ShipTo ID: ",FontAttributes=FontAttributes.Bold},
                                                                new Span(){Text=summary.ShipTo?.ID??string.Empty}
                                                            }
                                                        }
                                                    },
                                                    new Label
                                                    {
                                                        Text = summary.ShipTo.FormatAddressMultiline("")
                                                    },
                                                    new HorizontalRow() { Margin = new Thickness(0,10) },
                                                    new Label
                                                    {
                                                        LineBreakMode = LineBreakMode.WordWrap,
                                                        FormattedText = new FormattedString
                                                        {
                                                            Spans = {
                                                                new Span(){Text="Shipping Method: ",FontAttributes=FontAttributes.Bold},
                                                                new Span(){Text=summary.ShipMethod.DisplayText}
                                                            }
                                                        }
                                                    },
                                                    new Label
                                                    {
                                                        LineBreakMode = LineBreakMode.WordWrap,
                                                        FormattedText = new FormattedString
                                                        {
                                                            Spans = {
                                                                new Span(){Text="Payment Method: ",FontAttributes=FontAttributes.Bold},
                                                                new Span(){Text=summary.PaymentMethod.DisplayText}
                                                            }
                                                        }
                                                    }
                                                }
                                            },
                                        }
                                    }
                                }
                            }
                        }
                    });

                    // Successful render: the popup now waits for OnConfirm to finish it.
                    return;
                }

                // Reached when CanProcessQuickCheckout rejects the summary; the popup stays as it
                // was.
                return;
            }

            // Only reached when the API returned no summary, and it resolves the popup as failed.
            await PopupHelper.Alert($"There was an issue getting the checkout data for template id: {headerId}", "", "Close");
            CompletionSource.SetResult(false);
        }

        /// <summary>
        /// Routes the keyboard's Completed event to the same confirm logic as the base action.
        /// </summary>
        void POEntry_Completed(object sender, EventArgs e)
        {
            OnConfirm();
        }

        /// <summary>
        /// Validates the PO entry, submits the stored cart, and resolves CompletionSource from the
        /// outcome.
        /// </summary>
        protected override async void OnConfirm()
        {
            if (HasSummary)
            {
                // Skips validation when no PO is required; otherwise a failed required-input check
                // shows a toast and leaves the popup open so the user can retry.
                if (PORequired && !ValidationHelper.CheckRequiredInput(POEntry))
                {
                    MessageHelper.ShortToast("PO Number is required");
                    return;
                }
                // The loader covers the submit call and is hidden before any alert appears.
                PopupHelper.ShowLoader("Submitting...");

                var submissionResponse = await ApiHelper.CurrentAccess.SubmitOrderTemplateQuickCheckout(CartNumber, POEntry.Text);

                await PopupHelper.HideLoader();

                // Stays true when the response is null or IsSuccess is false, so both cases lead
                // to the same failure alert.
                bool doAlert = true;

                if (submissionResponse != null)
                {
                    if (submissionResponse.IsSuccess)
                    {
                        FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Order_Template_Quick_Checkout_Submitted, submissionResponse);

                        // Confirms submission using the cart number stored from the summary.
                        await PopupHelper.Alert($"Cart number: {CartNumber} has been submitted", "Checkout Complete", "Close");
                        // SetResult throws if the task is already completed, while the failure
                        // path below uses TrySetResult, which does not.
                        CompletionSource.SetResult(true);
                        doAlert = false;
                    }
                }
                if (doAlert)
                {
                    await PopupHelper.Alert("Queued Quick Checkout has failed.\n\nPlease try again, or contact us for assistance.", "", "Close");
                    // TrySetResult lets a repeated failed attempt finish without throwing if a
                    // result was already set.
                    CompletionSource.TrySetResult(false);
                }

            }
            else
            {
                // Shown when confirm is pressed before the summary request has returned.
                MessageHelper.ShortToast("Please wait until the data is loaded.");
            }
        }
    }


}
