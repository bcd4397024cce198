/*
 * Shows one shopping-cart line (image, price per purchase unit, part number, availability and a
 * note badge) and passes user actions back to whoever owns the row. The owner supplies a
 * ShopCartLineModel through the bindable ShopCartLine property, and each new value rebuilds the
 * image, price text and detail-page tap handler. Quantity changes and note edits are reported
 * through UpdatedLine, and removals through DeleteLine with the line ID. CouponApplied lets the
 * owner mark whether a coupon covers this line's part number.
 */
using System;
using System.Linq;
using ApiModels;
using Rg.Plugins.Popup.Pages;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Pages.Products;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.Checkout {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CartItemView : ContentView {

        /// <summary>
        /// The change callback runs only when the new value is a ShopCartLineModel, so setting null
        /// leaves the previous line's image, price and handlers on screen.
        /// </summary>
        public static readonly BindableProperty ShopCartLineProperty = BindableProperty.Create(
            nameof(ShopCartLine),
            typeof(ShopCartLineModel),
            typeof(CartItemView),
            null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => {
                if (b is CartItemView cartItem && n is ShopCartLineModel newShopCartLine) {
                    cartItem.ItemImage.Source = SiteHelper.GetImageFromUrl(newShopCartLine.Image);

                    //Set the formatted text
                    cartItem.PricingLabel.FormattedText = new FormattedString {
                        Spans = {
                            new Span {Text = newShopCartLine.Price.ToString("C"),
                                    FontSize = 18,
                                    ForegroundColor = Color.Red },
                            new Span {
                                Text = " / " + newShopCartLine.PurchaseUOM,
                                FontSize = 12,
                                FontAttributes = FontAttributes.Italic
                            }
                        }
                    };

                    //Tap listeners
                    cartItem.SkuDetailClickArea.GestureRecognizers.Clear();
                    // The recognizers were cleared just above so that reassigning the line leaves
                    // a single handler, and one tap pushes only one detail page.
                    cartItem.SkuDetailClickArea.GestureRecognizers.Add(new TapGestureRecognizer {
                        NumberOfTapsRequired = 1,
                        Command = new Command(async () => {
                            // Built from the line captured when the property changed, not from
                            // whatever ShopCartLine holds at tap time.
                            var simpleSku = new SimpleSku {
                                CartDesc = newShopCartLine.CartDescription,
                                PartDesc = newShopCartLine.PartDesc,
                                PartNo = newShopCartLine.PartNo
                            };
                            await NavigationHelper.PushAsync(new SkuDetailPage(simpleSku, true, AddedFromLocations.Cart));
                        })
                    });

                    //Hide stuff if line is invalid
                    cartItem.NoteBadge.IsVisible = !newShopCartLine.IsInvalid;

                    // Setting the part number last means every earlier step for this line has
                    // already run when the label changes.
                    cartItem.PartNumberLabel.Text = $"Part # {newShopCartLine.PartNo}";
                }
            }
        );

        /// <summary>
        /// Stays false until CouponApplied runs. XAML can bind to it for coupon styling.
        /// </summary>
        public static readonly BindableProperty CouponIsAppliedProperty = BindableProperty.Create(
            nameof(CouponIsApplied),
            typeof(bool),
            typeof(CartItemView),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay
        );

        /// <summary>
        /// Both handlers are optional. The calls below use null-conditional invocation, so an
        /// unassigned handler just drops the event.
        /// </summary>
        public SendLineChangedEventHandler UpdatedLine { get; set; }
        public SendDeleteLineEventHandler DeleteLine { get; set; }

        public ShopCartLineModel ShopCartLine {
            get => (ShopCartLineModel) GetValue(ShopCartLineProperty);
            set => SetValue(ShopCartLineProperty, value);
        }

        public bool CouponIsApplied {
            get => (bool)GetValue(CouponIsAppliedProperty);
            set => SetValue(CouponIsAppliedProperty, value);
        }

        public bool EnableNotes { get; set; }
        /// <summary>
        /// Created in code rather than XAML. The ShopCartLine change callback toggles its
        /// visibility, hiding it when the line is invalid.
        /// </summary>
        Badge NoteBadge { get; set; }

        public CartItemView() {
            // The view is its own binding context, so the code-built binding path
            // ShopCartLine.IsInvalid below resolves against this view's ShopCartLine property.
            BindingContext = this;

            InitializeComponent();

            /* Assign methods to handle the child views*/
            LineQuantityStepper.SendNewQuanity += (object viewSender, long newQty) => SendLineUpdate();
            LineQuantityStepper.DeleteTriggered += RemoveButton_Clicked;

            // The site setting is read once, when the view is built. With inventory hidden, both
            // labels stay hidden and no availability tap is wired.
            if (StorageHelper.GetSiteSettings().HideInventoryInApp) {
                NotAvailableLabel.IsVisible = false;
                AvailabilityLabel.IsVisible = false;
            } 
            else {
                // Both labels bind to the same IsInvalid path, one directly and one through
                // NegateBoolConverter. Exactly one of them is visible for any line.
                var isInvalidBindingPath = DataTemplateHelper.BuildBindingPath(nameof(ShopCartLine), nameof(ShopCartLine.IsInvalid));
                NotAvailableLabel.SetBinding(IsVisibleProperty, isInvalidBindingPath);
                AvailabilityLabel.SetBinding(IsVisibleProperty, isInvalidBindingPath, converter: new Converters.NegateBoolConverter());

                AvailabilityLabel.GestureRecognizers.Add(new TapGestureRecognizer {
                    NumberOfTapsRequired = 1,
                    Command = new Command(async () => {
                        // Reads ShopCartLine when the label is tapped, so the inventory page
                        // always shows the line currently assigned.
                        await NavigationHelper.PushAsync(new InventoryDetailPage(ShopCartLine.PartNo));
                    })
                });
            }

            //Setup the NoteBadge
            NoteBadge = new Badge("noteIcon.png", Badge.ImagePosition.Left) {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                OutlineColor = Color.DarkGray,
                Text = "Note",
                HasShadow = Device.RuntimePlatform != Device.iOS,
                TextSize = 12,
                TextColor = StyleHelper.GetDefaultColor("TextGray"),
                BackgroundColor = StyleHelper.GetDefaultColor("MediumGray"),
                Padding = new Thickness(10, 5),
                CornerRadius = 12
            };
            NoteBadge.GestureRecognizers.Add(new TapGestureRecognizer {
                NumberOfTapsRequired = 1,
                Command = new Command(AddNoteButton_Clicked)
            });
            // Placed in column 0, row 1 of the XAML grid.
            MainGrid.Children.Add(NoteBadge, 0, 1);
        }

        /// <summary>
        /// Sets the flag to true only if the line is valid, the coupon is non-null and usable, and
        /// the line's PartNo appears in the free-shipping, applicable or free item lists. For
        /// example, a usable coupon whose ApplicableItems contains the line's part number marks the
        /// row. A null coupon resets the flag to false.
        /// </summary>
        public void CouponApplied(CouponReturn coupon) {
            bool itemIsIncluded = false;

            if (!ShopCartLine.IsInvalid && coupon != null && coupon.Usable) {

                //Coupon applies to free shipping
                if (coupon.FreeShipItems.Any(f => f.PartNo == ShopCartLine.PartNo)) {
                    itemIsIncluded = true;
                }

                //The item is a part of the coupon discount
                if (coupon.ApplicableItems.Any(a => a.PartNo == ShopCartLine.PartNo)) {
                    itemIsIncluded = true;
                }

                //Same check above, but for free items attached
                if (coupon.FreeItems.Any(f => f.PartNo == ShopCartLine.PartNo)) {
                    itemIsIncluded = true;
                }
            }

            CouponIsApplied = itemIsIncluded;
        }

        /// <summary>
        /// Opens the note popup pre-filled with the current note. It waits for the popup's
        /// UpdatedLineNote event to complete the dialog's task, then removes the popup before
        /// applying the result.
        /// </summary>
        async void AddNoteButton_Clicked() {

            var noteView = new CartLineNotePopupView(ShopCartLine.Note);
            var dialog = noteView.GetInputAlertDialog<string>();
            noteView.UpdatedLineNote += (object vSender, string newNote) => {
                dialog.PageClosedTaskCompletionSource.SetResult(newNote);
            };

            await PopupHelper.AddPopup(dialog);
            var note = await dialog.PageClosedTask;
            await PopupHelper.RemovePopup(dialog);

            // A null result, or a note that hasn't changed, updates nothing and raises no
            // UpdatedLine.
            if (note != null && ShopCartLine.Note != note){
                ShopCartLine.Note = note;
                SendLineUpdate();
            }
        }

        void SendLineUpdate(){
            // Used for both stepper quantity changes and note edits. The owner receives the whole
            // line model rather than just the changed field.
            UpdatedLine?.Invoke(this, ShopCartLine);
        }

        void RemoveButton_Clicked(object sender, EventArgs e) {
            // Only the line's ID is sent; removing the line is left to the owner.
            DeleteLine?.Invoke(this, ShopCartLine.ID);
        }

        /// <summary>
        /// The source argument is this view. The second argument is the line model or its ID.
        /// </summary>
        public delegate void SendLineChangedEventHandler(object source, ShopCartLineModel line);
        public delegate void SendDeleteLineEventHandler(object source, long id);
    }
}
