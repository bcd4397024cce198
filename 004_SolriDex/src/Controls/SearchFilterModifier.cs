/*
 * Shows a tappable label-and-arrow control that opens a search filter popup. The popup is seeded
 * with the current search parameters, the facet options and the sort configuration. A tap builds
 * the popup view, wraps it in an input dialog and adds it through PopupHelper. The view's
 * SendNewParams event then completes the dialog's result, forwards non-null parameters through
 * GotParams, removes the popup and clears IsOpen. IsOpen is the only state the tap and that
 * handler share, and it keeps a second popup from opening while one is showing.
 */
using CustomAlertDialogs;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ApiModels;
using Rg.Plugins.Popup.Pages;
using SolriDex.Views.Products;
using SolriDex.Helpers;
using SolriDex.Models;

namespace SolriDex.Controls
{
    public class SearchFilterModifier : StackLayout
    {
        /// <summary>
        /// Receives the parameters chosen in the popup, with this control passed as source.
        /// </summary>
        public SendParamsEventHandler GotParams { get; set; }
        public delegate void SendParamsEventHandler(object source, SearchItemsParams searchParams);

        public IEnumerable<SearchFacet> Options
        {
            get => (IEnumerable<SearchFacet>)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        /// <summary>
        /// Changing Name pushes the new text straight into the label, because the label is built
        /// before any Name value can be assigned.
        /// </summary>
        public static readonly BindableProperty NameProperty = BindableProperty.Create(
            nameof(Name),
            typeof(string),
            typeof(SearchFilterModifier),
            propertyChanged: (b, o, n) => {
                if (b is SearchFilterModifier searchFilterModifier)
                {
                    searchFilterModifier.Lbl.Text = n as string;
                }
            });


        public string Name
        {
            get => (string)GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        public static readonly BindableProperty OptionsProperty = BindableProperty.Create(
            nameof(Options),
            typeof(IEnumerable<SearchFacet>),
            typeof(SearchFilterModifier));


        private SearchItemsParams Params { get; set; }
        private Label Lbl { get; set; }
        private Image Img { get; set; }

        private bool InStockOnly { get; set; }
        private bool PreviusPurchaseOnly { get; set; }
        private bool IsOpen { get; set; }


        public SearchFilterModifier(SearchItemsParams sParams, SearchSortConfig sortConfig)
        {
            // Name has no default value, so the label starts empty until Name is set and the
            // property-changed callback fills it.
            Lbl = new Label { Text = Name, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            Img = new Image { Source = "angleDown.png", WidthRequest = 15, HorizontalOptions = LayoutOptions.Center };

            Children.Add(Lbl);
            Children.Add(Img);

            Padding = new Thickness(10, 0);
            Orientation = StackOrientation.Horizontal;

            Params = sParams;

            GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(async () =>
                {
                    if (!IsOpen)
                    {
                        // Set before the first await, so taps that arrive while the login check
                        // runs are ignored.
                        IsOpen = true;
                        SearchFilterPopupView searchModView = new SearchFilterPopupView
                        {
                            Facets = Options,
                            SearchParams = Params,
                            SortConfig = sortConfig,
                            ShowPreviousPurchaseOnly = await AccountHelper.IsLoggedIn()
                        };

                        CustomAlertDialogs.InputDialogBase<SearchItemsParams> searchModDialog = searchModView.GetInputAlertDialog<SearchItemsParams>();

                        searchModDialog.Appearing += (sender, e) => searchModView.OnAppearing();

                        searchModView.SendNewParams += async (object viewSender, SearchItemsParams searchParams) =>
                        {
                            // TaskCompletionSource.SetResult throws if a result was already set,
                            // so each dialog expects SendNewParams only once; a null result still
                            // completes the dialog.
                            searchModDialog.PageClosedTaskCompletionSource.SetResult(searchParams);
                            if (searchParams is object) GotParams?.Invoke(this, searchParams);
                            await PopupHelper.RemovePopup(searchModDialog);

                            // Cleared only after the popup is removed, so from this point the
                            // control can open a new popup.
                            IsOpen = false;
                        };

                        await PopupHelper.AddPopup(searchModDialog);
                        FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Search_Filter_Popup_Opened);
                    }

                })
            });
        }
    }
}
