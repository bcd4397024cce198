/*
 * Shows a popup where the user edits the sort order and the facet filters of a product search, and
 * hands the result back through the SendNewParams callback. The host must set SearchParams,
 * Facets, SortConfig and ShowPreviousPurchaseOnly before calling OnAppearing, because Init reads
 * them to build the toggles, the badges for applied facets, the sort picker and the collapsible
 * facet rows. Pending edits are kept apart from SearchParams in the toggle flags, SelectedFacets
 * and RemovedFacets. Apply merges them into SearchParams and sends it, Clear All resets
 * SearchParams and sends it, and Close sends null. Facet values load lazily in batches of 50, and
 * new selections are limited to one facet attribute per apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.Products
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SearchFilterPopupView : ContentView
	{
        /// <summary>
        /// Signature of the host callback. Close passes null instead of the parameters.
        /// </summary>
        public delegate void SendResultEventHandler(object source, ApiModels.SearchItemsParams searchParams);
        /// <summary>
        /// Every invocation is null-conditional, so when no handler is set, results are simply not
        /// reported.
        /// </summary>
        public SendResultEventHandler SendNewParams { get; set; }
        /// <summary>
        /// Each facet becomes one collapsible row in FillFacetList, and that row is identified by
        /// the facet's FacetField.
        /// </summary>
        public IEnumerable<ApiModels.SearchFacet> Facets { get; set; }
        /// <summary>
        /// Copied from SearchParams in Init and shown as tappable badges that can be marked for
        /// removal.
        /// </summary>
        public IEnumerable<ApiModels.SelectedFacet> CurrentlySelectedFacets { get; set; }
        /// <summary>
        /// Selections made in this session that have not been applied yet. AddSelectedFacet keeps
        /// at most one entry here: one facet name with one or more values.
        /// </summary>
        public List<ApiModels.SelectedFacet> SelectedFacets { get; set; }
        public ApiModels.SearchSortConfig SortConfig { get; set; }
        /// <summary>
        /// Init reads this without a null check, so it must be set before OnAppearing. Apply and
        /// Clear All change this object in place before sending it.
        /// </summary>
        public ApiModels.SearchItemsParams SearchParams { get; set; }
        /// <summary>
        /// Pending toggle value. HandleApplyButton compares it with SearchParams to decide whether
        /// Apply is shown.
        /// </summary>
        public bool InStockOnly { get; set; }
        public bool PreviousPurchaseOnly { get; set; }
        /// <summary>
        /// Set by the calling page. When false, the previous-purchase row is hidden and its Toggled
        /// handler is never attached.
        /// </summary>
        public bool ShowPreviousPurchaseOnly { get; set; }

        /// <summary>
        /// Badges the user has marked for removal. Tapping a badge again unmarks it. The removals
        /// only reach SearchParams inside MergeSelectedFacets.
        /// </summary>
        private List<SelectedFacetBadge> RemovedFacets { get; set; }
        private CustomPicker<KeyValuePair<string,string>> SortPicker { get; set; }
        /// <summary>
        /// Keys are "field:Order" strings, or best_match. Values are the picker labels. Insertion
        /// order becomes the picker order.
        /// </summary>
        private Dictionary<string, string> SortOptions { get; set; }
        private Dictionary<string, string> FilterReplacements { get; set; }
        /// <summary>
        /// Static, so names cached by AddSelectedFacet carry over to later instances. Keys are
        /// compared without regard to case.
        /// </summary>
        private static Dictionary<string, string> FriendlyFacetNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Height of one facet value row, also used as the per-row step when open animations
        /// compute their target height. For example, 12 values animate open to 600.
        /// </summary>
        private double OptionHeight = 50;

        //VIEWMORE PARAMETERS
        private const int FACET_BATCH_SIZE = 50;
        /// <summary>
        /// Animate takes the milliseconds between frames and the total duration in milliseconds.
        /// Every open and close animation here uses these two values.
        /// </summary>
        private const uint OPTIONS_RATE = 16;
        private const uint OPTIONS_LENGTH = 350;

        public SearchFilterPopupView()
		{
			// Only loads the XAML. All setup waits until OnAppearing, when the host's properties
			// are available.
			InitializeComponent ();
		}

        /// <summary>
        /// Each call runs Init again, which rebuilds the pending state and the dynamic layout.
        /// </summary>
        public void OnAppearing()
        {
            Init();
        }

        private void Init()
        {
            RemovedFacets = new List<SelectedFacetBadge>();

            //WIRE UP PREVIOUS PURCHASE TOGGLE
            InStockOnly = SearchParams.ViewInStockOnly;
            // Toggle states are set before the Toggled handlers are attached below, so this
            // initial assignment does not trigger HandleApplyButton.
            InStockOnlyToggle.IsToggled = InStockOnly;
            PreviousPurchaseOnly = SearchParams.ViewPreviousPurchaseOnly;
            PreviousPurchaseOnlyToggle.IsToggled = PreviousPurchaseOnly;

            //SELECTED FACETS
            CurrentlySelectedFacets = SearchParams.SelectedFacets;

            SortOptions = new Dictionary<string, string>();
            var siteSettings = StorageHelper.GetSiteSettings(false);
            // When no site settings are returned, FilterReplacements stays null and
            // FindFilterReplacement skips it.
            FilterReplacements = siteSettings?.FacetNameReplacements;

            //SET UP SHOW PREVIOUS PURCHASE ONLY
            //WHETHER IT IS OR NOT IN THIS USEAGE OF THE SORT AND FILTERS BAR WILL BE DRIVEN BY THE CALLING PAGE
            if (ShowPreviousPurchaseOnly)
            {
                PreviousPurchaseOnlyToggle.Toggled += PreviousPurchaseOnlyToggle_Toggled;
            }
            else
            {
                PreviousPurchaseOnlyLayout.IsVisible = false;
            }

            InStockOnlyToggle.Toggled += InStockOnlyToggle_Toggled;
            ApplyButton.Clicked += ApplyButton_Clicked;

            // Closing sends null instead of SearchParams, and no pending edits are written.
            CloseButton.GestureRecognizers.Add(
                new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,
                    Command = new Command(() =>
                    {
                        SendNewParams?.Invoke(this, null);
                    })
                });

            if (CurrentlySelectedFacets != null && CurrentlySelectedFacets.Count() > 0)
            {
                foreach (var facet in CurrentlySelectedFacets)
                {
                    // The container receives the applied facet and its display name. Its badges
                    // raise ChildClicked, which goes to SelectedFacet_Clicked.
                    SelectedFacetContainer container = new SelectedFacetContainer(facet, FindFilterReplacement(facet.FacetName));
                    container.ChildClicked += SelectedFacet_Clicked;
                    CurrentlySelectedStackLayout.Children.Add(container);
                }
            }
            else
            {
                // With nothing applied, the badge strip is hidden entirely.
                CurrentlySelectedScrollView.IsVisible = false;
            }

            //SORTS
            if (SortConfig != null && SortConfig.ShowSort)
            {
                // SortOptions has to be filled before the picker is created, because Items takes a
                // snapshot list of it.
                BuildSortOptions(SortConfig);

                SortPicker = new CustomPicker<KeyValuePair<string, string>>(null, null)
                {
                    Items = SortOptions.ToList(),
                    DisplayPropertyName = "Value",
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // The initial index is set before the handler is attached, so restoring the
                // current sort does not show Apply.
                SortPicker.SelectedIndex = GetSelectedSortIndex(SearchParams);
                SortPicker.SelectedIndexChanged += SortPicker_SelectedIndexChanged;

                SortOptionsLayout.Children.Add(SortPicker);
            }
            else
            {
                SortOptionsLayout.IsVisible = false;
            }

            //FILTERS
            //ATTACH CLEAR ALL
            if (PreviousPurchaseOnly || InStockOnly || !SearchParams.SortField.IsNullOrEmpty() ||
                (CurrentlySelectedFacets != null && CurrentlySelectedFacets.Count() > 0))
            {
                ClearAll.GestureRecognizers.Add(
                    new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1,
                        Command = new Command(() =>
                        {
                            // Clear All bypasses Apply. SearchParams is reset and sent at once,
                            // and pending selections and removals are ignored.
                            CleanSearchParams();

                            SendNewParams?.Invoke(this, SearchParams);
                        })
                    });
            }
            else
            {
                ClearAll.IsVisible = false;
                // When the sort section and Clear All are both hidden, the shared container is
                // hidden too.
                if (!SortClearContainer.Children.Any(v => v.IsVisible))
                {
                    SortClearContainer.IsVisible = false;
                }
            }

            // Recreated before the rows are built, because BuildOptionStack reads it to pre-check
            // checkboxes.
            SelectedFacets = new List<ApiModels.SelectedFacet>();
            // Async void and not awaited, so Init returns before the facet rows are added to the
            // screen.
            FillFacetList();
        }

        /// <summary>
        /// Any change of sort shows Apply. HandleApplyButton does not look at the sort.
        /// </summary>
        private void SortPicker_SelectedIndexChanged(object sender, KeyValuePair<string, string> selectedVal)
        {
            ActivateApplyButton();
        }

        /// <summary>
        /// Tapping a badge switches it between marked for removal (half opacity) and restored (full
        /// opacity). The analytics event is logged only when a badge is marked. Nothing leaves
        /// SearchParams until Apply.
        /// </summary>
        private void SelectedFacet_Clicked(object sender, EventArgs e)
        {
            if (sender is SelectedFacetBadge selectedFacet)
            {
                //REMOVE SELECTED FACET FROM QUERY AND REMOVE ITEM COUNT
                if (!RemovedFacets.Contains(selectedFacet))
                {
                    FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Removed_Search_Filter_Facet);
                    RemovedFacets.Add(selectedFacet);
                    selectedFacet.Opacity = .5;
                }
                else
                {
                    RemovedFacets.Remove(selectedFacet);
                    selectedFacet.Opacity = 1;
                }

                HandleApplyButton();
            }
        }

        /// <summary>
        /// Removes the badge's value (badge.Text) from the facet whose name equals
        /// badge.ParentName, and drops the facet entry when that value was its only one. It works
        /// on a new list built from SearchParams.SelectedFacets, or from CurrentlySelectedFacets
        /// when that is null, but it changes FacetValue on the shared facet objects. For example,
        /// brand:[A,B] with badge B becomes brand:[A], while brand:[A] with badge A is removed.
        /// </summary>
        private void RemoveCurrentlySelectedFacet(SelectedFacetBadge badge)
        {
            List<ApiModels.SelectedFacet> currentlySelected = (SearchParams.SelectedFacets ?? CurrentlySelectedFacets).ToList();
            foreach (var selected in currentlySelected)
            {
                if (selected.FacetName == badge.ParentName)
                {
                    if (selected.FacetValue.Count() > 1)
                    {
                        List<string> values = selected.FacetValue.ToList();
                        values.Remove(badge.Text);
                        selected.FacetValue = values;
                    }
                    else
                    {
                        currentlySelected.Remove(selected);
                    }

                    // Only the first facet with a matching name is handled. Breaking out right
                    // after a list removal also ends the foreach over the changed list.
                    break;
                }
            }

            SearchParams.SelectedFacets = currentlySelected;
        }

        #region Features Facets

        /// <summary>
        /// Builds one header row per facet on a worker thread, then adds the whole stack on the
        /// main thread. Each row is an IdentifiedStackLayout keyed by FacetField, whose first child
        /// is the header (label, loader, plus image) and whose second child is a divider.
        /// ToggleFacetList relies on this shape. The trailing BoxView fills the leftover space
        /// below the rows.
        /// </summary>
        private async void FillFacetList()
        {
            StackLayout containerStack = new StackLayout()
            {
                Spacing = 0
            };

            Color defaultWhiteColor = StyleHelper.GetDefaultColor("White");
            Color defaultPrimaryColor = StyleHelper.GetDefaultColor("Primary");

            await Task.Run(() =>
            {
                var defaultTextColor = StyleHelper.GetDefaultColor("Black");
                var backgroundColor = StyleHelper.GetStyle("BackgroundMediumGray");

                // With null or empty Facets, an empty stack is still added, together with the
                // BoxView.
                if (Facets != null && Facets.Count() > 0)
                {
                    foreach (var facet in Facets)
                    {
                        var item = new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            Padding = new Thickness(0, 0, 10, 0)
                        };

                        Label curText = new Label()
                        {
                            Text = FindFilterReplacement(facet.FriendlyFacetName),
                            FontSize = 24,
                            TextColor = defaultTextColor,
                            Margin = new Thickness(10, 5),
                            HorizontalOptions = LayoutOptions.Start,
                            LineBreakMode = LineBreakMode.TailTruncation,
                        };
                        item.Children.Add(curText);

                        ActivityIndicator loader = new ActivityIndicator()
                        {
                            IsRunning = false,
                            Color = defaultPrimaryColor,
                            WidthRequest = 20,
                            HeightRequest = 20,
                            HorizontalOptions = LayoutOptions.Start,
                        };
                        item.Children.Add(loader);

                        item.Children.Add(
                            new Image()
                            {
                                Source = "plusIconGray.png",
                                HeightRequest = 24,
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                            });

                        item.GestureRecognizers.Add(
                            new TapGestureRecognizer
                            {
                                NumberOfTapsRequired = 1,
                                Command = new Command(() =>
                                {
                                    // The tap is marshalled to the main thread because
                                    // ToggleFacetList reads and changes the live layout.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ToggleFacetList(facet, loader);
                                    });
                                })
                            });

                        // The identity lets ToggleFacetList find this facet's row by FacetField.
                        IdentifiedStackLayout full = new IdentifiedStackLayout(facet.FacetField)
                        {
                            Spacing = 0,
                            BackgroundColor = defaultWhiteColor
                        };

                        full.Children.Add(item);
                        full.Children.Add(new HorizontalRow() { Style = backgroundColor });

                        containerStack.Children.Add(full);
                    }
                }
            });

            Device.BeginInvokeOnMainThread(() =>
            {
                // ToggleFacetList finds this stack as the last child of MainStackLayout whose
                // exact type is StackLayout, so the order of children here matters to that lookup.
                MainStackLayout.Children.Add(containerStack);
                MainStackLayout.Children.Add(
                    new BoxView()
                    {
                        BackgroundColor = defaultWhiteColor,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    });
            });
        }

        /// <summary>
        /// Looks first in the site replacements, then in the names cached by AddSelectedFacet, and
        /// otherwise returns the input unchanged. For example, "brand" with no entry in either
        /// returns "brand".
        /// </summary>
        private string FindFilterReplacement(string filterName)
        {
            var name = filterName;

            if (FilterReplacements != null && FilterReplacements.ContainsKey(filterName))
            {
                name = FilterReplacements[filterName];
            }
            else if (FriendlyFacetNames.ContainsKey(filterName))
            {
                name = FriendlyFacetNames[filterName];
            }

            return name;
        }

        /// <summary>
        /// Rebuilds the picker key as "field:order", with the order defaulting to Desc. With
        /// ShowItemCode on and ref price off, SortField item_code_slug and an empty order give
        /// "item_code_slug:Desc", which is at index 2 after best_match (0) and the Asc entry (1).
        /// An empty field or an unknown key gives 0.
        /// </summary>
        private int GetSelectedSortIndex(ApiModels.SearchItemsParams searchParams)
        {
            int index = 0;
            if (!searchParams.SortField.IsNullOrEmpty())
            {
                string sortVal = $"{searchParams.SortField}:{(!searchParams.SortOrder.IsNullOrEmpty() ? searchParams.SortOrder : "Desc")}";
                if (SortOptions.ContainsKey(sortVal))
                {
                    var sortPickerOptionsList = SortOptions.ToList();

                    index = sortPickerOptionsList.IndexOf(sortPickerOptionsList.Find(o => o.Key == sortVal));
                }
            }

            return index;
        }

        /// <summary>
        /// Fills SortOptions in a fixed order with best_match first, so index 0 always means best
        /// match. Dictionary.Add throws on a repeated key, which is why Init recreates SortOptions
        /// before each call.
        /// </summary>
        private void BuildSortOptions(ApiModels.SearchSortConfig sortConfig)
        {
            SortOptions.Add("best_match", "Best Match");
            if (sortConfig.ShowRefPrice)
            {
                var siteSettings = SolriDex.Helpers.StorageHelper.GetSiteSettings(false);
                // Both ref-price entries are added only when site settings supply a sort column.
                // Otherwise ShowRefPrice has no effect.
                if (siteSettings != null && !siteSettings.RefPriceSortColumn.IsNullOrEmpty())
                {
                    SortOptions.Add($"{siteSettings.RefPriceSortColumn}:Asc", $"{sortConfig.RefPriceLabel}: Low-High");
                    SortOptions.Add($"{siteSettings.RefPriceSortColumn}:Desc", $"{sortConfig.RefPriceLabel}: High-Low");
                }
            }

            if (sortConfig.ShowItemCode)
            {
                SortOptions.Add("item_code_slug:Asc", "Item Code: Acending");
                SortOptions.Add("item_code_slug:Desc", "Item Code: Descending");
            }

            if (sortConfig.ShowBrand)
            {
                SortOptions.Add("brand_or_supplier_name_slug:Asc", "Brand: Acending");
                SortOptions.Add("brand_or_supplier_name_slug:Desc", "Brand: Descending");
            }
        }

        /// <summary>
        /// Opens or closes one facet's value list. A closed row holds only its header and divider.
        /// An open row ends with an options stack whose identity is "values-{FacetField}", or with
        /// a View More button. Closing shrinks the last child to zero height and then removes every
        /// trailing batch and button. Opening shows the loader, builds the first batch, animates it
        /// to count * OptionHeight, adds View More once the animation finishes, and scrolls the row
        /// to the top.
        /// </summary>
        private async void ToggleFacetList(ApiModels.SearchFacet facet, ActivityIndicator loader)
        {
            string childId = $"values-{facet.FacetField}";
            string animationId = childId + "-animation";
            Easing easing = Easing.SinOut;
            StackLayout features = MainStackLayout.Children
                .Last(child => child.GetType() == typeof(StackLayout)) as StackLayout;

            foreach (Xamarin.Forms.View child in features.Children)
            {
                if (child is IdentifiedStackLayout facetLayout && facetLayout.Identity == facet.FacetField)
                {
                    // The header's last child is the plus or minus image, which is swapped to show
                    // the open state.
                    var img = (Image)(facetLayout.Children.First() as StackLayout).Children.Last();
                    Xamarin.Forms.View lastChild = facetLayout.Children.Last();

                    // The row counts as open when its last child is a View More button or this
                    // facet's options stack.
                    if (lastChild is CustomButton ||
                        lastChild is IdentifiedStackLayout childLayout && childLayout.Identity == childId)
                    {
                        await Device.InvokeOnMainThreadAsync(() =>
                        {
                            //View will already be open, close it
                            AnimationExtensions.AbortAnimation(lastChild, animationId);
                            lastChild.Animate(
                                $"{animationId}",
                                d => lastChild.HeightRequest = d,
                                lastChild.Height,
                                0,
                                OPTIONS_RATE,
                                OPTIONS_LENGTH,
                                easing,
                                (d, b) =>
                                {
                                    // Earlier View More clicks may have added several batches and
                                    // buttons, so removal repeats until the last child is of
                                    // neither type.
                                    while (lastChild is CustomButton || lastChild is IdentifiedStackLayout)
                                    {
                                        facetLayout.Children.Remove(lastChild);
                                        lastChild = facetLayout.Children.Last();
                                    }
                                });

                            img.Source = "plusIconGray.png";
                        });
                    }
                    else
                    {
                        await Device.InvokeOnMainThreadAsync(() =>
                        {
                            loader.IsVisible = true;
                            loader.IsRunning = true;
                        });

                        //Build the options and launch the animation
                        var (optionStack, moreButton, count) = await BuildOptionStack(childId, facet, animationId);

                        await Device.InvokeOnMainThreadAsync(async () =>
                        {
                            facetLayout.Children.Add(optionStack);

                            // The height grows from 0 to count * OptionHeight. A full batch of 50
                            // gives 2500.
                            optionStack.Animate(
                                animationId,
                                d => optionStack.HeightRequest = d,
                                0,
                                count * OptionHeight,
                                OPTIONS_RATE,
                                OPTIONS_LENGTH,
                                null,
                                finished: (d, b) =>
                                {
                                    // View More is added only after the animation finishes, so it
                                    // appears below the fully opened list.
                                    if (moreButton != null)
                                    {
                                        facetLayout.Children.Add(moreButton);
                                    }
                                });

                            img.Source = "minusIconGray.png";

                            loader.IsVisible = false;
                            loader.IsRunning = false;

                            await ScrollArea.ScrollToAsync(facetLayout, ScrollToPosition.Start, true);
                        });
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Builds one batch of up to FACET_BATCH_SIZE values, starting at skip, in SortableValue
        /// order. It returns a zero-height stack for the caller to animate open, a View More button
        /// or null, and the number of rows built. Each checkbox starts from SelectedFacets, and its
        /// Toggled handler updates SelectedFacets through AddSelectedFacet and RemoveSelectedFacet.
        /// </summary>
        private async Task<(IdentifiedStackLayout, CustomButton, int)> BuildOptionStack(
            string stackId, ApiModels.SearchFacet facet, string animationId, int skip = 0)
        {
            IdentifiedStackLayout options = new IdentifiedStackLayout(stackId)
            {
                HeightRequest = 0,
                Spacing = 0,
                BackgroundColor = Color.White
            };

            CustomButton viewMoreButton = null;

            var backgroundColor = StyleHelper.GetDefaultColor("LightGray");
            var defaultGreyBackgroundStyle = StyleHelper.GetStyle("BackgroundMediumGray");

            int count = 0;
            await Task.Run(() =>
            {
                // Example with 120 values: skip 0 takes values 0–49, the first View More takes
                // 50–99, and the next takes 100–119.
                foreach (var value in facet.FacetValues
                    .OrderBy(v => v.SortableValue)
                    .Skip(skip)
                    .Take(FACET_BATCH_SIZE))
                {
                    Label curText = new Label()
                    {
                        Text = $"{value.Key} ({value.Value})",
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                    };

                    Checkbox toggle = new Checkbox(true)
                    {
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 0, 10, 0),
                        IsToggled = SelectedFacets.Any(f => f.FacetName == facet.FacetField && f.FacetValue.Contains(value.Key))
                    };

                    StackLayout check = new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        HeightRequest = OptionHeight,
                        BackgroundColor = backgroundColor,
                        Padding = new Thickness(15, 0, 0, 0),
                        Children =
                        {
                            curText,
                            toggle
                        }
                    };

                    // Tapping anywhere on the row flips the checkbox, which raises the Toggled
                    // handler below.
                    check.GestureRecognizers.Add(
                        new TapGestureRecognizer
                        {
                            NumberOfTapsRequired = 1,
                            Command = new Command(() =>
                            {
                                //TOGGLE SELECTION CHECKBOX
                                toggle.IsToggled = !toggle.IsToggled;
                            })
                        });

                    toggle.Toggled += async (sender) =>
                    {
                        bool added = false;
                        if (toggle.IsToggled)
                        {
                            // True means the value was rejected because a different facet already
                            // holds pending selections.
                            added = AddSelectedFacet(facet, value);
                        }
                        else
                        {
                            RemoveSelectedFacet(facet, value);
                        }

                        //IF ANOTHER ATTRIBUTE IS ALREADY SELECTED RESET TOGGLE WITH ALERT, THEN HANDLE APPLY BUTTON
                        if (added)
                        {
                            // Looks up the display name of the facet that holds the pending
                            // selections, for the alert text.
                            var selectedFacet = Facets
                                .Where(f => f.FacetField == SelectedFacets.First()?.FacetName)
                                .Select(f => f.FriendlyFacetName)
                                .FirstOrDefault();

                            await PopupHelper.Alert($"You have selected filters for another attribute ({selectedFacet}). Apply current filters, or deselect them to apply this filter instead.", "", "Close");
                            // Unchecking raises Toggled again and runs RemoveSelectedFacet, which
                            // finds no entry for this facet and leaves SelectedFacets unchanged.
                            toggle.IsToggled = false;
                        }

                        HandleApplyButton();
                    };

                    options.Children.Add(check);
                    options.Children.Add(new HorizontalRow { Style = defaultGreyBackgroundStyle });

                    count++;
                }
            });

            // A button is made only when values remain after this batch. For example, 120 values
            // with skip 50 gives 120 > 100, so a button is made.
            if (facet.FacetValues.Count() > skip + FACET_BATCH_SIZE)
            {
                viewMoreButton = new CustomButton()
                {
                    Text = "View More",
                    CornerRadius = 0,
                    Style = StyleHelper.GetStyle(ButtonStyles.ButtonTertiary),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };

                viewMoreButton.Clicked += async (s, e) =>
                {
                    //DISABLE THE BUTTON AND LABEL
                    viewMoreButton.Text = "Loading...";
                    viewMoreButton.IsEnabled = false;

                    // The next batch starts right after this one.
                    var (ops, btn, cnt) = await BuildOptionStack(stackId, facet, animationId, skip + FACET_BATCH_SIZE);

                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        AnimationExtensions.AbortAnimation(options, animationId);
                        // The new batch goes into the same facet row as this batch. If this batch
                        // is no longer inside such a row, nothing is added.
                        if (options.Parent is IdentifiedStackLayout optionsParent)
                        {
                            optionsParent.Children.Add(ops);
                            // The clicked button is only hidden, and stays a child, so the close
                            // loop in ToggleFacetList still removes it.
                            viewMoreButton.IsVisible = false;

                            ops.Animate(
                                animationId,
                                d => ops.HeightRequest = d,
                                0,
                                cnt * OptionHeight,
                                OPTIONS_RATE,
                                OPTIONS_LENGTH,
                                null,
                                finished: (d, b) =>
                                {
                                    if (btn != null)
                                    {
                                        optionsParent.Children.Add(btn);
                                    }
                                });
                        }
                    });
                };
            }

            return (options, viewMoreButton, count);
        }

        #endregion

        #region Service Methods

        /// <summary>
        /// Apply is shown when a toggle differs from SearchParams, any new value is pending, or any
        /// badge is marked. Otherwise it is hidden.
        /// </summary>
        private void HandleApplyButton()
        {
            if (PreviousPurchaseOnly != SearchParams.ViewPreviousPurchaseOnly ||
                    InStockOnly != SearchParams.ViewInStockOnly ||
                    SelectedFacets.Count() > 0 ||
                    RemovedFacets.Count() > 0)
            {
                ActivateApplyButton();
            }
            else
            {
                DeactivateApplyButton();
            }
        }

        private void InStockOnlyToggle_Toggled(object sender, ToggledEventArgs e)
        {
            // Stores the pending value and re-evaluates whether Apply is shown.
            InStockOnly = e.Value;
            HandleApplyButton();
        }

        private void PreviousPurchaseOnlyToggle_Toggled(object sender, ToggledEventArgs e)
        {
            // Same as the in-stock handler, and attached only when ShowPreviousPurchaseOnly is
            // true.
            PreviousPurchaseOnly = e.Value;
            HandleApplyButton();
        }

        private void ActivateApplyButton()
        {
            // Visibility and enabled state always change together.
            ApplyButton.IsVisible = true;
            ApplyButton.IsEnabled = true;
        }

        private void DeactivateApplyButton()
        {
            ApplyButton.IsVisible = false;
            ApplyButton.IsEnabled = false;
        }

        private void ApplyButton_Clicked(object sender, EventArgs e)
        {
            // Writes the pending edits into SearchParams and notifies the host before logging.
            SendNewSearchParams();

            FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Apply_Search_Filter);
        }

        /// <summary>
        /// Resets the sort fields, toggles, facets and page number on the shared SearchParams
        /// object.
        /// </summary>
        private void CleanSearchParams()
        {
            SearchParams.SortType = "";
            SearchParams.SortOrder = "";
            SearchParams.SortField = "";
            SearchParams.ViewPreviousPurchaseOnly = false;
            SearchParams.ViewInStockOnly = false;
            SearchParams.SelectedFacets = new List<ApiModels.SelectedFacet>();
            SearchParams.PageNumber = 1;
        }

        private void SendNewSearchParams()
        {
            // Removals and merges run before the sort is set. The page goes back to 1 because the
            // filters or sort may have changed.
            SearchParams.ViewPreviousPurchaseOnly = PreviousPurchaseOnly;
            SearchParams.ViewInStockOnly = InStockOnly;

            SearchParams.SelectedFacets = MergeSelectedFacets();

            SetSearchParamsSortInfo();
            SearchParams.PageNumber = 1;

            SendNewParams?.Invoke(this, SearchParams);
        }

        /// <summary>
        /// First applies the marked badge removals to SearchParams.SelectedFacets, then merges in
        /// the single pending facet. A facet with the same name gets the new values appended, and a
        /// different facet is added as a new entry. For example, applied color:[red] with pending
        /// color:[blue] gives color:[red, blue], while pending size:[M] gives color:[red] and
        /// size:[M].
        /// </summary>
        private IEnumerable<ApiModels.SelectedFacet> MergeSelectedFacets()
        {
            foreach (var facet in RemovedFacets)
            {
                // Removals must come first, so they apply to the applied list before new values
                // are merged in.
                RemoveCurrentlySelectedFacet(facet);
            }

            IEnumerable<ApiModels.SelectedFacet> facets = new List<ApiModels.SelectedFacet>();

            //MERGE SELECTED FACETS WITH CURRENTLY SELECTED FACETS IN SEARCH PARAMS
            if (SelectedFacets != null && SelectedFacets.Count() > 0)
            {
                if (SearchParams.SelectedFacets != null && SearchParams.SelectedFacets.Count() > 0)
                {
                    List<ApiModels.SelectedFacet> mergedFacets = SearchParams.SelectedFacets.ToList();
                    bool merged = false;

                    for (var i = 0; i < mergedFacets.Count(); i++)
                    {
                        var curFacet = mergedFacets[i];
                        if (curFacet.FacetName == SelectedFacets.First().FacetName)
                        {
                            List<string> selected = curFacet.FacetValue.ToList();
                            selected.AddRange(SelectedFacets.First().FacetValue);
                            curFacet.FacetValue = selected;
                            merged = true;
                        }
                    }

                    if (!merged)
                    {
                        mergedFacets.Add(SelectedFacets.First());
                    }

                    facets = mergedFacets;
                }
                else
                {
                    facets = SelectedFacets;
                }
            }
            else
            {
                // With nothing new pending, the result is whatever remains after removals. It is
                // null if SearchParams had no facets.
                facets = SearchParams.SelectedFacets;
            }

            return facets;
        }

        /// <summary>
        /// Clears the sort fields, then, when sorting is shown, splits the chosen key at ':' into
        /// field and order and sets SortType to "Val". For example,
        /// "brand_or_supplier_name_slug:Asc" gives field brand_or_supplier_name_slug and order Asc.
        /// best_match leaves all three fields empty.
        /// </summary>
        private void SetSearchParamsSortInfo()
        {
            SearchParams.SortType = "";
            SearchParams.SortOrder = "";
            SearchParams.SortField = "";

            //SORTS
            if (SortConfig != null && SortConfig.ShowSort)
            {
                if (!SortPicker.SelectedItem.Key.IsNullOrEmpty())
                {
                    if (!SortPicker.SelectedItem.Value.IsNullOrEmpty())
                    {
                        string sortVal = SortPicker.SelectedItem.Key;
                        if (!sortVal.IsNullOrEmpty() && !sortVal.Equals("best_match"))
                        {
                            var sortVals = sortVal.Split(':');
                            SearchParams.SortField = sortVals[0];
                            SearchParams.SortOrder = sortVals[1];
                            SearchParams.SortType = "Val";
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Removes the value from the pending entry for this facet, and drops the entry once it has
        /// no values left. When no entry matches, nothing changes.
        /// </summary>
        private void RemoveSelectedFacet(ApiModels.SearchFacet facet, ApiModels.SortableFacets selected)
        {
            foreach (var curFacet in SelectedFacets)
            {
                if (curFacet.FacetName == facet.FacetField)
                {
                    List<string> facetVals = curFacet.FacetValue.ToList();
                    facetVals.Remove(selected.Key);

                    if (facetVals.Count() == 0)
                    {
                        SelectedFacets.Remove(curFacet);
                        // Breaking right after changing SelectedFacets keeps the foreach from
                        // continuing over a modified list.
                        break;
                    }
                    else
                    {
                        curFacet.FacetValue = facetVals;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Appends to this facet's pending entry if one exists. If SelectedFacets is empty, it
        /// creates the entry and caches the facet's friendly name for FindFilterReplacement. If
        /// another facet is already pending, nothing is added and true is returned, so
        /// SelectedFacets never holds two facet names.
        /// </summary>
        private bool AddSelectedFacet(ApiModels.SearchFacet facet, ApiModels.SortableFacets selected)
        {
            //APPEND TO SELECTED FACET FOR API CALL
            bool tryAgain = false;
            bool foundStack = false;

            foreach (var curFacet in SelectedFacets)
            {
                if (curFacet.FacetName == facet.FacetField)
                {
                    List<string> facetVals = curFacet.FacetValue.ToList();
                    facetVals.Add(selected.Key);

                    curFacet.FacetValue = facetVals;
                    foundStack = true;
                    break;
                }
            }

            if (!foundStack && SelectedFacets.Count() == 0)
            {
                // The check keeps Dictionary.Add from throwing when a later session, or another
                // instance, selects the same field again.
                if (!FriendlyFacetNames.ContainsKey(facet.FacetField))
                {
                    FriendlyFacetNames.Add(facet.FacetField, facet.FriendlyFacetName);
                }

                SelectedFacets.Add(new ApiModels.SelectedFacet
                {
                    FacetValue = new List<string>() { selected.Key },
                    FacetName = facet.FacetField
                });
            }
            else if (!foundStack && SelectedFacets.Count() > 0)
            {
                tryAgain = true;
            }

            return tryAgain;
        }

        #endregion
    }
}
