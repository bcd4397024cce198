/*
 * Builds the Xamarin.Forms DataTemplates used by the app's list views, one static factory per kind
 * of row. Each factory returns a DataTemplate whose lambda runs once per row and builds a fresh
 * ViewCell, binding its controls to properties of the row's binding context. Context-menu
 * MenuItems bind their CommandParameter to the whole row item. Their Clicked handlers type-check
 * that item and then open popups, call the cart API, navigate, or invoke callbacks passed in by
 * the caller. Values computed in a factory before the lambda, such as flags, colors, column
 * definitions and callbacks, are shared by every cell it creates, while connectivity checks inside
 * a lambda run again for each new cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApiModels;
using FFImageLoading.Forms;
using Rg.Plugins.Popup;
using SolriDex.Converters;
using SolriDex.Controls.Interface;
using SolriDex.Controls.MyAccount;
using SolriDex.Controls.Products;
using SolriDex.Controls.WishLists;
using SolriDex.Converters.ItemTemplates;
using SolriDex.Models;
using SolriDex.Models.Popup;
using SolriDex.Models.Products;
using SolriDex.Models.WishLists;
using SolriDex.Pages.MyAccount;
using SolriDex.Pages.Products;
using SolriDex.Views.Popup;
using SolriDex.Views.Products;
using SolriDex.Views.WishLists;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SolriDex.Helpers
{
    /// <summary>
    /// Stateless static factory class; it holds no fields, so every template depends only on its
    /// arguments and the global helpers it calls.
    /// </summary>
    public class DataTemplateHelper
    {
        /// <summary>
        /// Row template for SKU lists whose binding context is a SkuContainer. Its context actions
        /// depend on login state, the anonymous-usage setting and the isConnected flag captured
        /// when the template is built, not re-checked per cell.
        /// </summary>
        public static DataTemplate GetSkuViewTemplate (bool isLoggedIn, Xamarin.Forms.Style skuDescStyle, Xamarin.Forms.Style skuCodeStyle, bool isConnected)
        {
            return new DataTemplate(() =>
            {
                // The login flag and both styles go to the SkuView constructor. The Sku and
                // Pricing properties come from the row item through bindings.
                SkuView view = new SkuView(isLoggedIn, skuDescStyle, skuCodeStyle);
                view.SetBinding(SkuView.SkuProperty, "Sku");
                view.SetBinding(SkuView.PricingProperty, "Pricing");

                ViewCell cell = new ViewCell()
                {
                    View = view
                };

                // With isConnected false, no menu items are created at all, so the cell is
                // display-only.
                if (isConnected)
                {
                    // All three start as null so the later null checks can tell which actions this
                    // login state produced.
                    MenuItem cart = null, favorites = null, wishLists = null;

                    // Favorites and Wish Lists are built only for logged-in users; anonymous users
                    // can at most get Add To Cart.
                    if (isLoggedIn)
                    {
                        favorites = new MenuItem()
                        {
                            Text = "Favorites"
                        };
                        // Binding "." makes the MenuItem's CommandParameter the row's own binding
                        // context, which the handler below reads back as a SkuContainer.
                        favorites.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                        favorites.Clicked += async (object sender, EventArgs e) =>
                        {
                            // Both type checks guard the handler. If the sender is not a MenuItem
                            // or the parameter is not a SkuContainer, the click does nothing.
                            if (sender is MenuItem menuItem) {

                                if (menuItem.CommandParameter is SkuContainer container)
                                {
                                    // The popup only gets a new SkuDetailModel carrying the part
                                    // number, not the full Sku object.
                                    AddToFavoritesPopupView popupView = new AddToFavoritesPopupView
                                    {
                                        Sku = new SkuDetailModel {
                                             ItemCode = container.Sku.PartNo
                                        }
                                    };

                                    CustomAlertDialogs.AlertDialogBase popup = popupView.GetAlertDialog();
                                    // The view is given a reference to its own dialog before the
                                    // dialog is shown, so the view can act on the dialog it lives
                                    // in.
                                    popupView.Dialog = popup;

                                    // The analytics event is logged only after AddPopup's task
                                    // completes, and it records the part number under the key
                                    // "PartNumber".
                                    await PopupHelper.AddPopup(popup);

                                    FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Add_To_Favorites_Popup_Opened, new Dictionary<string, string> {
                                        { "PartNumber", container.Sku.PartNo }
                                    });
                                }
                            }
                        };

                        wishLists = new MenuItem()
                        {
                            Text = "Wish Lists"
                        };
                        wishLists.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                        wishLists.Clicked += (object sender, EventArgs e) =>
                        {
                            if (sender is MenuItem menuItem)
                            {
                                if (menuItem.CommandParameter is SkuContainer container)
                                {
                                    // The initial quantity follows the SKU's purchase multiple.
                                    // With UsePurchaseMultiplesValue true and PurchaseMultiplesQty
                                    // 12 the popup opens with 12, otherwise with 1.
                                    PopupHelper.InitializeAndOpenPopup(new WishListAddItemFromSkuPopupView(container.Sku.PartNo, container.Sku.UsePurchaseMultiplesValue ? container.Sku.PurchaseMultiplesQty : 1));

                                    FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Add_To_Wish_List_Popup_Opened, new Dictionary<string, string> {
                                        { "PartNumber", container.Sku.PartNo }
                                    });
                                }
                            }
                        };
                    }

                    // Add To Cart appears for logged-in users and, when the app configuration
                    // allows anonymous usage, for anonymous users too.
                    if (isLoggedIn || App.AppConfig.AllowAnonymousUsage)
                    {
                        cart = new MenuItem()
                        {
                            Text = "Add To Cart"
                        };
                        cart.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                        cart.Clicked += async (object sender, EventArgs e) =>
                        {
                            if (sender is MenuItem menuItem)
                            {
                                if (menuItem.CommandParameter is SkuContainer container)
                                {
                                    // The quantity rule matches the wish-list action:
                                    // PurchaseMultiplesQty when the SKU uses purchase multiples
                                    // (for example 6), otherwise 1. AddedFrom records the
                                    // Application location as a string.
                                    CartItem cartAdd = new CartItem
                                    {
                                        ItemCode = container.Sku.PartNo,
                                        Quantity = (container.Sku.UsePurchaseMultiplesValue ? container.Sku.PurchaseMultiplesQty : 1),
                                        AddedFrom = AddedFromLocations.Application.ToString()
                                    };

                                    // The loader is shown before the awaited API call and hidden
                                    // after it returns, so it covers the whole network round trip.
                                    PopupHelper.ShowLoader("Adding to Cart...");
                                    // A single-item list is sent, so the response handling below
                                    // only reads the first result.
                                    IEnumerable<AddToCartResponse> response = await ApiHelper.CurrentAccess.AddToCart(new List<CartItem> { cartAdd });
                                    await PopupHelper.HideLoader();

                                    // The first response and the CartItem that was sent are passed
                                    // on together, so the result popup can refer to what was
                                    // requested.
                                    PopupHelper.HandleAddToCartResponsePopup(response.First(), cartAdd);
                                }
                            }
                        };
                    }

                    // Cart is added first, so it comes before the favorites and wish-list actions
                    // in the context menu.
                    if (cart != null)
                    {
                        cell.ContextActions.Add(cart);
                    }

                    // Favorites and Wish Lists are always created together, so this check is true
                    // exactly when the user was logged in.
                    if (favorites != null && wishLists != null)
                    {
                        cell.ContextActions.Add(favorites);
                        cell.ContextActions.Add(wishLists);
                    }
                }

                return cell;
            });
        }

        /// <summary>
        /// Row template for favorite category lists. The row item supplies a Name, and when
        /// connected is true the whole item also feeds a status label through two converters.
        /// </summary>
        internal static DataTemplate GetFavoriteCategoriesItemTemplate (bool connected)
        {
            return new DataTemplate(() => {
                Label categoryLabel = new Label
                {
                    FontSize = 16,
                    VerticalOptions = LayoutOptions.Center
                };

                // The name label always appears, and is the first child of the inner stack whether
                // or not a status label follows it.
                categoryLabel.SetBinding(Label.TextProperty, "Name");

                StackLayout discontinuedLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
					Spacing = 0
                };

                // The inner stack fills the horizontal space between the two icons, so the name
                // and status text take the middle of the row.
                discontinuedLayout.Children.Add(categoryLabel);

                // The status label exists only when connected is true. The flag is captured when
                // the template is built, so cells already created do not change if connectivity
                // changes later.
                if (connected)
                {
                    Label discontinuedText = new Label
                    {
                        FontSize = 10,
                        FontAttributes = FontAttributes.Bold,
                        VerticalOptions = LayoutOptions.Center
                    };

                    // Both bindings use the whole row item ("." path) and leave color and text to
                    // the converters instead of a single property.
                    discontinuedText.SetBinding(Label.TextColorProperty, ".", BindingMode.Default, new SyncableItemLabelColorConverter());
                    discontinuedText.SetBinding(Label.TextProperty, ".", BindingMode.Default, new SyncableItemLabelTextConverter());

                    discontinuedLayout.Children.Add(discontinuedText);
                }

                // The row is a horizontal-looking arrangement driven by the FavoriteCategoryList
                // style, with a list icon, the name/status stack, and a chevron.
                StackLayout layout = new StackLayout
                {
                    Style = StyleHelper.GetStyle(Styles.FavoriteCategoryList),
                    VerticalOptions = LayoutOptions.Fill,
                    Children = {
                        new Image {
                            // The chevron is angleLeft.png rotated 180 degrees, so it points right
                            // and marks the row as leading to more detail.
                            Source = "favList.png",
                            VerticalOptions = LayoutOptions.Center,
                            HeightRequest = 20
                        },
                        discontinuedLayout,
                        new Image {
                            Source= "angleLeft.png",
                            Rotation = 180,
                            VerticalOptions = LayoutOptions.Center,
                            WidthRequest = 15
                        }
                    }
                };

                // No context actions are added here, so this template is display and tap only.
                return new ViewCell {
                    View = layout
                };
            });
        }

        /// <summary>
        /// Chat message template. userName and the colors go to every MessageView this template
        /// creates.
        /// </summary>
        public static DataTemplate GetChatTemplate (string userName)
        {
            // The four colors are resolved once when the template is built, not once per cell.
            // DarkerGray is passed twice, in two separate constructor argument positions.
            Color darkGrayColor = StyleHelper.GetDefaultColor(Colors.DarkerGray);
            Color fromBodyColor = StyleHelper.GetDefaultColor(Colors.Primary);
            Color fromTextColor = StyleHelper.GetDefaultColor(Colors.White);
            Color toBodyColor = StyleHelper.GetDefaultColor(Colors.White);

            return new DataTemplate(()=> {

                // Each bubble gets its own MessageView, and the message data comes from the row's
                // Message property.
                SolriDex.Views.Chat.MessageView bubble = new SolriDex.Views.Chat.MessageView(userName, fromBodyColor, fromTextColor, toBodyColor, darkGrayColor, darkGrayColor);
                bubble.SetBinding(SolriDex.Views.Chat.MessageView.MessageProperty, "Message");

                // The cell is disabled, so chat rows are shown but do not respond as selectable
                // cells.
                return new ViewCell()
                {
                    View = bubble,
                    IsEnabled = false
                };
            });
        }

        /// <summary>
        /// Wish list header row template for WishListHeaderContainer items. Delete and Rename
        /// appear only when their callback is supplied and the device has Internet access at the
        /// moment each cell is created.
        /// </summary>
        public static DataTemplate GetWishListHeaderTemplate (Action<WishListHeader> removeItemFunc = null, Action<long, string> renamedItemFunc = null, bool connected = false)
        {
            return new DataTemplate(()=> {
                Label listName = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15
                };

                // BindableName is bound, not Header's own name, so a rename reported through the
                // callback can show up in the row.
                listName.SetBinding(Label.TextProperty, "BindableName");

                Label listDate = new Label
                {
                    FontAttributes = FontAttributes.Italic,
                    FontSize = 10,
                    TextColor = Color.Gray,
                };

                // The path resolves to "Header.AddDate". The value goes through
                // UTCToLocalConverter and is then formatted as month/day/year, e.g. 03/07/2024 for
                // a local date of 7 March 2024.
                listDate.SetBinding(Label.TextProperty, BuildBindingPath("Header", "AddDate"), converter: new UTCToLocalConverter(), stringFormat: "{0:MM/dd/yyyy}");

                // Two star columns split the width 85:15. With 400 units available, the text takes
                // 340 and the chevron column 60.
                Grid gridLayout = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection {
                        new ColumnDefinition {
                            Width = new GridLength(85, GridUnitType.Star)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength (15, GridUnitType.Star)
                        }
                    }
                };

                // The date and the optional sync status share one horizontal line under the list
                // name.
                StackLayout headerAndSyncLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                        listDate
                    }
                };

                // connected only controls the status label. The context actions below use a
                // separate live connectivity check.
                if (connected)
                {
                    Label syncedStatusLabel = new Label {
                        FontSize = 10,
                        FontAttributes = FontAttributes.Bold,
                    };

                    syncedStatusLabel.SetBinding(Label.TextColorProperty, ".", BindingMode.Default, new SyncableItemLabelColorConverter());
                    syncedStatusLabel.SetBinding(Label.TextProperty, ".", BindingMode.Default, new SyncableItemLabelTextConverter());

                    headerAndSyncLayout.Children.Add(syncedStatusLabel);
                }

                // Added with no position, so the text stack lands in column 0, row 0.
                gridLayout.Children.Add(new StackLayout
                {
                    Children =
                    {
                        listName,
                        headerAndSyncLayout
                    },
                    Padding = new Thickness(10, 5),
                    Spacing = 0,
                });

                // angleDown.png rotated -90 degrees points right. It sits in column 1, the narrow
                // 15-star column.
                gridLayout.Children.Add(new Image
                {
                    Source = "angleDown.png",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 20,
                    Opacity = 0.5,
                    Rotation = -90,
                    Margin = new Thickness (0, 0, 10, 0)
                }, 1, 0);

                ViewCell cell = new ViewCell() {
                    View = gridLayout
                };

                // Connectivity is read inside the lambda, so each cell gets actions according to
                // network access when that cell is built. Rows created offline keep no Delete or
                // Rename entries.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    if (removeItemFunc != null)
                    {
                        MenuItem removeItem = new MenuItem
                        {
                            Text = "Delete",
                            IsDestructive = true
                        };

                        removeItem.SetBinding(MenuItem.CommandParameterProperty, new Binding ("."));
                        // The handler asks WishListHelper to delete the list and calls
                        // removeItemFunc only when that call reports success. The caller's list
                        // therefore changes only after a successful delete.
                        removeItem.Clicked += async (object sender, EventArgs e) =>
                        {
                            MenuItem menuItem = sender as MenuItem;

                            if (menuItem != null)
                            {
                                object parameter = menuItem.CommandParameter;

                                // A parameter that is not a WishListHeaderContainer is ignored, so
                                // nothing is deleted.
                                if (parameter is WishListHeaderContainer container)
                                {
                                    if (await WishListHelper.DeleteWishList(container.Header))
                                    {
                                        removeItemFunc(container.Header);
                                    }
                                }
                            }
                        };

                        cell.ContextActions.Add(removeItem);
                    }

                    if (renamedItemFunc != null)
                    {
                        MenuItem renameItem = new MenuItem
                        {
                            Text = "Rename"
                        };

                        renameItem.SetBinding(MenuItem.CommandParameterProperty, new Binding(".")); 
                        // RenameWishList returns both a success flag and the new name. The caller
                        // is told the list id and new name only on success.
                        renameItem.Clicked += async (object sender, EventArgs e) =>
                        {
                            MenuItem menuItem = sender as MenuItem;

                            if (menuItem != null)
                            {
                                object parameter = menuItem.CommandParameter;

                                if (parameter is WishListHeaderContainer container)
                                {
                                    (bool success, string newName) = await WishListHelper.RenameWishList(container.Header);
                                    // On failure renamedItemFunc is not called, so the displayed
                                    // name is left as it was.
                                    if (success) {
                                        renamedItemFunc(container.Header.Id, newName);
                                    }
                                }
                            }
                        };

                        cell.ContextActions.Add(renameItem);
                    }
                }

                return cell;
            });
        }

        /// <summary>
        /// Wish list item row template for WishListItemContainer items. headerId is captured so
        /// Delete knows which list to remove from, and the three callbacks let the caller update
        /// its own data after note, quantity or removal changes.
        /// </summary>
        public static DataTemplate GetWishListItemTemplate (long headerId, Action<WishListItemContainer> removeItemFunc, Action<long, string> noteChangeFunc, Action<long, int> qtyChangeFunc)
        {
            return new DataTemplate(()=> {
                // The checkbox's Selected binding gives the page a per-row selection state.
                Checkbox checkbox = new Checkbox(true) {
                    Margin = new Thickness(10, 0),
                    WidthRequest = 20
                };

                checkbox.SetBinding(Checkbox.IsToggledProperty, "Selected");

                Label partNumberLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };

                // The path resolves to "Item.PartNo", the part number of the container's item.
                partNumberLabel.SetBinding(Label.TextProperty, BuildBindingPath("Item", "PartNo"));

                Label noteLabel = new Label
                {
                    FontAttributes = FontAttributes.Italic,
                    FontSize = 9,
                    TextColor = Color.Gray,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };

                noteLabel.SetBinding(Label.TextProperty, "BindableNote");
                // The note label is hidden through FilledStringToBooleanConverter on the same
                // BindableNote value it displays.
                noteLabel.SetBinding(Label.IsVisibleProperty, "BindableNote", converter: new FilledStringToBooleanConverter());

                StackLayout itemNumDescLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Spacing = 0,
                    Children = {
                        partNumberLabel,
                        noteLabel
                    },
                };

                Label qtyLabel = new Label {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                // The "{0:0}" format shows the quantity with no decimals, e.g. 3 rather than 3.0
                // for a numeric value.
                qtyLabel.SetBinding(Label.TextProperty, new Binding("BindableQty", stringFormat: "{0:0}"));

                WishListPricingDisplay display = new WishListPricingDisplay { 
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10, 0)
                };

                // The pricing display receives the whole container through its Container property
                // rather than individual fields.
                display.SetBinding(WishListPricingDisplay.ContainerProperty, new Binding ("."));

                MenuItem noteItem = new MenuItem
                {
                    Text = "Note"
                };

                noteItem.SetBinding(MenuItem.CommandParameterProperty, new Binding ("."));
                // The Note action opens a text input prefilled with the current note. For custom
                // items the same field is presented as a Description.
                noteItem.Clicked += async (object sender, EventArgs e) =>
                {
                    MenuItem menuItem = sender as MenuItem;

                    if (menuItem != null)
                    {
                        object parameter = menuItem.CommandParameter;

                        if (parameter is WishListItemContainer container)
                        {
                            string title;
                            string placeholder;
                            // Custom items use the note field as their description, so only the
                            // labels change. The value stored back through noteChangeFunc is the
                            // same field either way.
                            if (container.Item.IsCustom)
                            {
                                title = "Description";
                                placeholder = "Item Description";
                            }
                            else
                            {
                                title = "Note";
                                placeholder = "Item Note";
                            }

                            TextInputPopupView view = new TextInputPopupView(title, placeholder, container.Item.Note, "Set", "Cancel", false);
                            // InitializePopup is called before Completed is subscribed, and the
                            // popup is shown last, so the handler is attached before the user can
                            // submit.
                            CustomAlertDialogs.AlertDialogBase popup = PopupHelper.InitializePopup(view);

                            view.Completed += (object completedSender, TextReturnEventArgs args) =>
                            {
                                // Only a completed submission is passed on. The note text goes to
                                // noteChangeFunc unvalidated, and then the popup is closed.
                                if (args.Completed)
                                {
                                    noteChangeFunc(container.Item.Id, args.Text);
                                    view.Close();
                                }
                            };

                            await PopupHelper.AddPopup(popup);
                        }
                    }
                };

                MenuItem qtyItem = new MenuItem
                {
                    Text = "Qty"
                };

                qtyItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                // The Qty action opens a numeric text input prefilled with the current quantity.
                qtyItem.Clicked += async (object sender, EventArgs e) =>
                {
                    MenuItem menuItem = sender as MenuItem;

                    if (menuItem != null)
                    {
                        object id = menuItem.CommandParameter;

                        if (id is WishListItemContainer container)
                        {
                            TextInputPopupView view = new TextInputPopupView("Item Quantity", "Change Item Quantity", container.Item.Qty.ToString(), "Set", "Cancel", false, Keyboard.Numeric);
                            CustomAlertDialogs.AlertDialogBase popup = PopupHelper.InitializePopup(view);

                            view.Completed += async (object completedSender, TextReturnEventArgs args) =>
                            {
                                if (args.Completed)
                                {
                                    // Input must parse as an int and be zero or more. "4" updates
                                    // the quantity to 4, while "-1" or "abc" shows an alert and
                                    // leaves the popup open, because Close runs only on success.
                                    if (int.TryParse(args.Text, out int qty) && qty >= 0)
                                    {
                                        // The quantity callback runs before the popup closes, with
                                        // the item id and the parsed value.
                                        qtyChangeFunc(container.Item.Id, qty);
                                        view.Close();
                                    }
                                    else
                                    {
                                        await PopupHelper.Alert("Value must be a number greater than or equal to 0", "", "Close");
                                    }
                                }
                            };

                            await PopupHelper.AddPopup(popup);
                        }
                    }
                };

                MenuItem viewItem = new MenuItem
                {
                    Text = "View"
                };

                viewItem.SetBinding(MenuItem.CommandParameterProperty, new Binding ("."));
                // View opens the SKU detail page only for non-custom items that carry a Sku
                // object. Everything else gets a short toast.
                viewItem.Clicked += async (object sender, EventArgs e) =>
                {
                    MenuItem menuItem = sender as MenuItem;

                    if (menuItem != null)
                    {
                        object parameter = menuItem.CommandParameter;

                        if (parameter is WishListItemContainer container)
                        {
                            if (!container.Item.IsCustom && container.Item.Sku != null)
                            {
                                // The detail page is told the item came from wish lists, so later
                                // additions from that page are attributed to that location.
                                await NavigationHelper.PushAsync(new SkuDetailPage(container.Item.Sku, true, AddedFromLocations.WishLists));
                            }
                            else
                            {
                                MessageHelper.ShortToast("Cannot view this item.");
                            }
                        }
                    }
                };

                MenuItem deleteItem = new MenuItem()
                {
                    Text = "Delete",
                    IsDestructive = true
                };

                deleteItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                // Delete removes the item from the wish list with the captured headerId and calls
                // removeItemFunc with the container only when the helper returns true.
                deleteItem.Clicked += async (object sender, EventArgs e) =>
                {
                    MenuItem menuItem = sender as MenuItem;

                    if (menuItem != null)
                    {
                        object parameter = menuItem.CommandParameter;

                        if (parameter is WishListItemContainer container)
                        {
                            if (await WishListHelper.RemoveItemFromWishList(headerId, container.Item.Id))
                            {
                                removeItemFunc(container);
                            }
                        }
                    }
                };

                // Column 0 is fixed at 40 units for the checkbox. The remaining width is split
                // 6:1:3, so 300 units gives 180 for the part/note text, 30 for the quantity and 90
                // for the price.
                Grid gridLayout = new Grid
                {
                    Padding = new Thickness(0, 5),
                    ColumnSpacing = 0,
                    ColumnDefinitions = new ColumnDefinitionCollection {
                        new ColumnDefinition {
                            Width = 40
                        },
                        new ColumnDefinition {
                            Width = new GridLength(6, GridUnitType.Star)
                        },
                        new ColumnDefinition {
                            Width = new GridLength(1, GridUnitType.Star)
                        },
                        new ColumnDefinition {
                            Width = new GridLength(3, GridUnitType.Star)
                        }
                    },
                    Children = {
                        { checkbox, 0, 0 },
                        { itemNumDescLayout, 1, 0 },
                        { qtyLabel, 2, 0 },
                        { display, 3, 0 }
                    }
                };

                ViewCell cell = new ViewCell()
                {
                    View = gridLayout
                };

                // All four actions are added together or not at all, depending on Internet access
                // when this cell is created.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    cell.ContextActions.Add(noteItem);
                    cell.ContextActions.Add(qtyItem);
                    cell.ContextActions.Add(viewItem);
                    cell.ContextActions.Add(deleteItem);
                }

                return cell;
            });
        }

        /// <summary>
        /// Template for search results that can be added to a wish list. The row item is a
        /// SimpleSku showing its part number and cart description.
        /// </summary>
        public static DataTemplate GetAddWishListItemTemplate (Action<SimpleSku> handleAdd)
        {
            return new DataTemplate(()=>{
                Label partLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15
                };

                partLabel.SetBinding(Label.TextProperty, "PartNo");

                Label descLabel = new Label
                {
                    FontAttributes = FontAttributes.Italic,
                    FontSize = 9,
                    TextColor = Color.Gray,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };

                // The description label binds CartDesc and truncates at the tail, so long
                // descriptions stay on one line.
                descLabel.SetBinding(Label.TextProperty, "CartDesc");

                StackLayout layout = new StackLayout
                {
                    Padding = new Thickness(10, 5),
                    Spacing = 0,
                    Children = {
                        partLabel,
                        descLabel
                    }
                };

                ViewCell cell = new ViewCell();

                MenuItem add = new MenuItem
                {
                    Text = "Add"
                };

                add.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                // The Add handler passes the SimpleSku row item straight to handleAdd, leaving the
                // add logic to the caller.
                add.Clicked += (object sender, EventArgs e) =>
                {
                    MenuItem menuItem = sender as MenuItem;

                    if (menuItem != null)
                    {
                        object parameter = menuItem.CommandParameter;
                        if (parameter is SimpleSku sku) {
                            handleAdd(sku);
                        }
                    }
                };

                MenuItem detail = new MenuItem
                {
                    Text = "View"
                };

                detail.SetBinding(MenuItem.CommandParameterProperty, new Binding ("."));
                // The View handler opens the SKU detail page attributed to the FavoritesUpdate
                // location.
                detail.Clicked += async (object sender, EventArgs e) =>
                {
                    MenuItem menuItem = sender as MenuItem;

                    if (menuItem != null)
                    {
                        object parameter = menuItem.CommandParameter;

                        if (parameter is SimpleSku sku)
                        {
                            await NavigationHelper.PushAsync(new SkuDetailPage(sku, true, AddedFromLocations.FavoritesUpdate));
                        }
                    }
                };

                // The layout becomes the cell's view at the end, after both menu items are set up.
                cell.View = layout;

                return cell;
            });
        }

        /// <summary>
        /// Order template list header row with the name, the description and, when connected is
        /// true, a status line. A chevron in a narrow second column spans the first two rows.
        /// </summary>
        public static DataTemplate GetOrderTemplatesHeaderTemplate (bool connected)
        {
            // One ColumnDefinitionCollection, a star column plus a 20-unit column, is built here
            // and the same instance is assigned to the grid of every cell.
            ColumnDefinitionCollection columnDefs = new ColumnDefinitionCollection
            {
                new ColumnDefinition {
                    Width = GridLength.Star
                },
                new ColumnDefinition {
                    Width = 20
                }
            };

            return new DataTemplate(()=> {
                Label nameLabel = new Label
                {
                    FontSize = 15,
                    TextColor = StyleHelper.GetDefaultColor(Colors.Black),
                };

                // The row item supplies Name and Description directly, with no nested path.
                nameLabel.SetBinding(Label.TextProperty, "Name");

				Label descLabel = new Label
				{
					LineBreakMode = LineBreakMode.TailTruncation,
					FontSize = 11,
                    TextColor = StyleHelper.GetDefaultColor(Colors.DarkerGray)
				};

				descLabel.SetBinding(Label.TextProperty, "Description");

				// RowSpacing 0 keeps the name, description and status lines tight. Rows are
				// created implicitly by the row indexes used below.
				Grid labelLayout = new Grid
				{
                    ColumnDefinitions = columnDefs,
                    Padding = new Thickness(10),
                    RowSpacing = 0
				};

				// With no position the name goes to column 0, row 0. The description is placed
				// below it in row 1.
				labelLayout.Children.Add(nameLabel);
				labelLayout.Children.Add(descLabel, 0, 1);

				if (connected)
                {
                    Label statusLabel = new Label {
                        FontSize = 10,
                        FontAttributes = FontAttributes.Bold,
                    };

                    statusLabel.SetBinding(Label.TextColorProperty, ".", BindingMode.Default, new SyncableItemLabelColorConverter());
                    statusLabel.SetBinding(Label.TextProperty, ".", BindingMode.Default, new SyncableItemLabelTextConverter());

                    // The status line takes row 2, so connected rows are one line taller than
                    // disconnected ones.
                    labelLayout.Children.Add(statusLabel, 0, 2);
                }

                Image listDetailImage = new Image
                {
                    Source = "angleDown.png",
                    Rotation = -90,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 20,
                    Opacity = 0.5
                };

                labelLayout.Children.Add(listDetailImage, 1, 0);

                // The chevron spans rows 0 and 1 in column 1, keeping it beside the name and
                // description and not beside the status line.
                Grid.SetRowSpan(listDetailImage, 2);

                return new ViewCell
                {
                    View = labelLayout
                };
			});
		}

		/// <summary>
		/// Generic four-column My Account row whose binding paths come from the caller. The
		/// caller's column definitions decide the widths of columns 0 to 3 used below.
		/// </summary>
		public static DataTemplate GetMyAccountSimpleItemTemplate (ColumnDefinitionCollection columnDefinitions, string dateColBinding, string idColBinding, string descColBinding)
		{
			return new DataTemplate(() =>
			{
				Label dateLabel = new Label
				{
					FontSize = 12,
					VerticalOptions = LayoutOptions.Center,
					Margin = new Thickness(10, 0, 0, 0)
				};

				// The date column is converted from UTC to local time and formatted as
				// month/day/year, e.g. 12/31/2023.
				dateLabel.SetBinding(Label.TextProperty, dateColBinding, BindingMode.Default, new UTCToLocalConverter(), "{0:MM/dd/yyyy}");

				Label invLabel = new Label
				{
					FontSize = 12,
					VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.MiddleTruncation
				};

				// The id and description columns truncate in the middle, so both ends of a long
				// value stay visible.
				invLabel.SetBinding(Label.TextProperty, idColBinding);

				Label amountLabel = new Label
				{
					FontSize = 12,
					VerticalOptions = LayoutOptions.Center,
					LineBreakMode = LineBreakMode.MiddleTruncation,
				};

				amountLabel.SetBinding(Label.TextProperty, descColBinding);

				Image seeMoreImage = new Image
				{
					Source = "angleDown.png",
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					WidthRequest = 20,
					Opacity = 0.5,
					Rotation = -90,
					Margin = new Thickness(0, 0, 10, 0)
				};

				// The caller's ColumnDefinitionCollection instance is assigned directly to each
				// cell's grid.
				Grid gridLayout = new Grid
				{
					ColumnDefinitions = columnDefinitions
				};

				// The children fill columns 0 to 3 of row 0 in order: date, id, description,
				// chevron.
				gridLayout.Children.Add(dateLabel);
				gridLayout.Children.Add(invLabel, 1, 0);
				gridLayout.Children.Add(amountLabel, 2, 0);
				gridLayout.Children.Add(seeMoreImage, 3, 0);

				ViewCell cell = new ViewCell
				{
					View = gridLayout
				};

				return cell;
			});
		}

		/// <summary>
		/// Invoice row with the same four-column layout as the simple item template, but with fixed
		/// bindings to InvoiceDate, InvoiceNumber and InvoiceValue.
		/// </summary>
		public static DataTemplate GetMyAccountInvoiceTemplate (ColumnDefinitionCollection columnDefinitions)
        {
            return new DataTemplate(()=> {
                Label dateLabel = new Label
                {
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness (10, 0, 0, 0)
                };

                dateLabel.SetBinding(Label.TextProperty, "InvoiceDate", BindingMode.Default, new UTCToLocalConverter(), "{0:MM/dd/yyyy}");

                Label invLabel = new Label
                {
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.MiddleTruncation
                };

                invLabel.SetBinding(Label.TextProperty, "InvoiceNumber");

                Label amountLabel = new Label
                {
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.MiddleTruncation,
                    Style = StyleHelper.GetStyle("LabelDanger"),
                };

                // "{0:C}" formats the invoice value as currency in the current culture, e.g. 125.5
                // becomes $125.50 under an en-US culture.
                amountLabel.SetBinding(Label.TextProperty, "InvoiceValue", stringFormat: "{0:C}");

                Image seeMoreImage = new Image
                {
                    Source = "angleDown.png",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 20,
                    Opacity = 0.5,
                    Rotation = -90,
                    Margin = new Thickness(0, 0, 10, 0)
                };

                Grid gridLayout = new Grid
                {
                    ColumnDefinitions = columnDefinitions
                };

                gridLayout.Children.Add(dateLabel);
                gridLayout.Children.Add(invLabel, 1, 0);
                gridLayout.Children.Add(amountLabel, 2, 0);
                gridLayout.Children.Add(seeMoreImage, 3, 0);

                ViewCell cell = new ViewCell
                {
                    View = gridLayout
                };

                return cell;
            });
        }

        /// <summary>
        /// Open backorder row template. The view model passed in goes to every BackorderDisplay
        /// this template creates, and the row item is bound separately.
        /// </summary>
        public static DataTemplate GetOpenBackOrderTemplate (OpenBackorderViewModel model)
        {
            return new DataTemplate(() => {

                BackorderDisplay display = new BackorderDisplay(model);
                // Binding "." hands the whole row item to the display's Backorder property.
                display.SetBinding(BackorderDisplay.BackorderProperty, new Binding ("."));

                ViewCell cell = new ViewCell
                {
                    View = display
                };

                MenuItem viewItem = new MenuItem
                {
                    Text = "View Order"
                };

                viewItem.SetBinding (MenuItem.CommandParameterProperty, new Binding ("."));

                // View Order navigates to the order detail page using the order number of the row,
                // when the row item is an OrdInfoLineViewModel.
                viewItem.Clicked += async (object sender, EventArgs e) => {
                    if (sender is MenuItem menu)
                    {
                        if (menu.CommandParameter is OrdInfoLineViewModel backorder)
                        {
                            await NavigationHelper.PushAsync(new OrderDetailPage(backorder.OrderNo));
                        }
                    }
                };

                // This action is added unconditionally, with no connectivity check unlike the wish
                // list templates.
                cell.ContextActions.Add(viewItem);

                return cell;
            });
        }

        /// <summary>
        /// Sales rep customer row with the customer id, name and chevron in columns 0 to 2 of the
        /// caller's column definitions.
        /// </summary>
        public static DataTemplate GetMyAccountSalesRepTemplate(ColumnDefinitionCollection columnDefinitions)
        {
            return new DataTemplate(() =>
            {
                Label numLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10, 0, 10, 0)
                };

                numLabel.SetBinding(Label.TextProperty, "CustomerID");

                Label nameLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                };

                nameLabel.SetBinding(Label.TextProperty, "Name");

                Grid gridLayout = new Grid
                {
                    ColumnDefinitions = columnDefinitions
                };

                gridLayout.Children.Add(numLabel);
                gridLayout.Children.Add(nameLabel, 1, 0);
                gridLayout.Children.Add(new Image
                {
                    Source = "angleDown.png",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 20,
                    Opacity = 0.5,
                    Rotation = -90,
                    Margin = new Thickness(0, 0, 10, 0)
                }, 2, 0);

                ViewCell cell = new ViewCell
                {
                    View = gridLayout
                };

                return cell;
            });
        }

        /// <summary>
        /// Order template detail row for containers with an Item. It shows an image, text in the
        /// middle column and a quantity stepper with price on the right.
        /// </summary>
        public static DataTemplate GetOrderTemplateDetailTemplate ()
        {
            return new DataTemplate(() => {
                Label partNumberLabel = new Label
                {
                    FontSize = 16,
                    LineBreakMode = LineBreakMode.TailTruncation
                };

                partNumberLabel.SetBinding(Label.TextProperty, BuildBindingPath("Item", "PartNo"));

                Label descLabel = new Label
                {
                    FontSize = 12,
                    TextColor = StyleHelper.GetDefaultColor(Colors.TextGray),
                    LineBreakMode = LineBreakMode.TailTruncation
                };

                // Description comes from the whole Item.Sku object through
                // SkuToDescriptionConverter rather than from a text property.
                descLabel.SetBinding(Label.TextProperty, BuildBindingPath("Item", "Sku"), converter: new SkuToDescriptionConverter());

                Label multipleLabel = new Label();
                // The multiple text binds Item.Sku.PurchaseMultiplesQty and is inserted into
                // "Purchase in multiples of: {0}". The converter output fills the placeholder.
                multipleLabel.SetBinding(Label.TextProperty, BuildBindingPath("Item", "Sku", "PurchaseMultiplesQty"), converter: new SkuToPurchaseMultipleStringConverter(), stringFormat: "Purchase in multiples of: {0}");
                // Visibility follows Item.Sku.UsePurchaseMultiplesValue through its own converter,
                // so the multiple line is hidden when multiples do not apply.
                multipleLabel.SetBinding(Label.IsVisibleProperty, BuildBindingPath("Item", "Sku", "UsePurchaseMultiplesValue"), converter: new SkuToUsePurchMultConverter());

                StackLayout namesLayout = new StackLayout
                {
                    Children = {
                        partNumberLabel,
                        descLabel,
                        multipleLabel
                    }
                };

                CachedImage image = new CachedImage
                {
                    WidthRequest = 65,
                };
                
                // The image source is derived from the whole Sku by
                // SkuToSmallImageSourceConverter, and images load through the FFImageLoading
                // CachedImage control.
                image.SetBinding(CachedImage.SourceProperty, BuildBindingPath("Item", "Sku"), converter: new SkuToSmallImageSourceConverter());

                QtyStepper stepper = new QtyStepper();
                // The stepper's step size comes from the Sku through SkuToStepQtyConverter. The
                // selected quantity lives on the container (SelectedQuantity), not on Item.
                stepper.SetBinding(QtyStepper.StepSizeProperty, BuildBindingPath("Item", "Sku"), converter: new SkuToStepQtyConverter());
                stepper.SetBinding(QtyStepper.QuantityProperty, "SelectedQuantity");
                // The stepper is visible only when Item.ShowPrice is true, tying quantity entry to
                // whether the price is shown.
                stepper.SetBinding(VisualElement.IsVisibleProperty, BuildBindingPath("Item", "ShowPrice"));

                Label priceLabel = new Label {
                    TextColor = Color.Red,
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.End
                };

                // Item.PricingString is a string that NumberStringToCurrencyConverter turns into
                // currency text.
                priceLabel.SetBinding(Label.TextProperty, BuildBindingPath("Item", "PricingString"), converter: new NumberStringToCurrencyConverter());

                Label uomLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End
                };

                uomLabel.SetBinding(Label.TextProperty, BuildBindingPath("Item", "UOM"));

                // Columns are 75 units for the image, star for text and 120 for quantity and
                // price. A single auto-height row sizes to the tallest of the three.
                Grid parent = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition
                        {
                            Width = 75
                        },
                        new ColumnDefinition
                        {
                            Width = GridLength.Star
                        },
                        new ColumnDefinition
                        {
                            Width = 120
                        },
                    },

                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        }
                    },

                    Padding = new Thickness (10),
                    Children = {
                        image,
                        {
                            // NAME/DESC LAYOUT
                            namesLayout, 1, 0
                        },
                        {
                            // QTY/PRICE LAYOUT
                            new StackLayout {
                                // The stepper sits above a right-aligned line holding the price
                                // and the unit of measure.
                                Children = {
                                    stepper,
                                    new StackLayout {
                                        Orientation = StackOrientation.Horizontal,
                                        HorizontalOptions = LayoutOptions.End,
                                        Children = {
                                            priceLabel,
                                            uomLabel
                                        }
                                    }
                                }
                            }, 2, 0
                        }
                    }
                };


                return new ViewCell
                {
                    View = parent
                };
            });
		}

        /// <summary>
        /// Template for queued items. Part number, quantity and price share the first row in three
        /// equal columns, and the description spans the full width on the second row.
        /// </summary>
        public static DataTemplate BuildQueuedItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // Three equal star columns and two equal star rows. With padding 5 on every side,
                // a 310-unit-wide cell leaves 300, or 100 per column.
                Grid layout = new Grid
                {

                    ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = GridLength.Star },
                        new ColumnDefinition{ Width = GridLength.Star },
                        new ColumnDefinition{ Width = GridLength.Star }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition{ Height = GridLength.Star },
                        new RowDefinition { Height = GridLength.Star }
                    },

                    Padding = 5
                };

                Label partLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };

                partLabel.SetBinding(Label.TextProperty, "PartNo");

                Label quantityLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.End
                };
                quantityLabel.SetBinding(Label.TextProperty, "Quantity");

                Label priceLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    Style = StyleHelper.GetLabelStyle(LabelStyles.LabelDanger),
                    HorizontalOptions = LayoutOptions.End,
                };

                // PriceDisplay goes through NumberStringToCurrencyConverter, and the label uses
                // the LabelDanger style.
                priceLabel.SetBinding(Label.TextProperty, "PriceDisplay", converter: new NumberStringToCurrencyConverter());

                Label descLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                };

                descLabel.SetBinding(Label.TextProperty, "Description");

                layout.Children.Add(partLabel, 0, 0);
                layout.Children.Add(quantityLabel, 1, 0);
                layout.Children.Add(priceLabel, 2, 0);
                layout.Children.Add(descLabel, 0, 1);

                // The column span is set after the description is added at column 0, row 1, so it
                // stretches across all three columns.
                Grid.SetColumnSpan(descLabel, 3);

                ViewCell viewCell = new ViewCell
                {
                    View = layout,
                };

                return viewCell;
            });
        }

        /// <summary>
        /// Joins property names into a dotted binding path. ("Item", "Sku",
        /// "UsePurchaseMultiplesValue") gives "Item.Sku.UsePurchaseMultiplesValue", and a single
        /// name is returned unchanged.
        /// </summary>
        public static string BuildBindingPath (params string[] names)
        {
            return string.Join(".", names);
        }
	}
}
