/*
 * Builds a product detail panel for one SKU. The constructor first binds the view to itself and
 * sets the starting quantity and step from the purchase-multiple setting. It then fills containers
 * declared in XAML in a fixed order: image carousel, HTML description, inventory summary, cart and
 * favorites buttons, documents, specs, the previous-purchase badge, the accessories link and the
 * chat button. The cart and favorites buttons bind to this view's Sku and ItemQuantity, so a
 * quantity change reaches both. The carousel is built before InitializeComponent but attached
 * after it, because the XAML-named container it goes into is only available once the XAML has
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PanCardView;
using SolriDex.Models;
using Xamarin.Forms;

namespace SolriDex.Views.Products
{

	[global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class SkuDetailView : global::Xamarin.Forms.ContentView
	{
		/// <summary>
		/// Matches any single tag whose text contains "br" in any case, such as "&lt;br/&gt;" or
		/// "&lt;BR &gt;", so inventory line breaks can be turned into separators.
		/// </summary>
		Regex LineBreakFinder = new Regex(@"<[^>]*br[^>]*>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// Two-way by default, so a control bound to ItemQuantity, such as the cart and favorites
		/// buttons, can write a changed quantity back here.
		/// </summary>
		public static readonly BindableProperty QuantityProperty = BindableProperty.Create("ItemQuantity", typeof(long), typeof(SkuDetailView), default(long), defaultBindingMode: BindingMode.TwoWay);

		/// <summary>
		/// Quantity the user wants to purchase
		/// </summary>
		/// <value>The item quantity.</value>
		public long ItemQuantity
		{
			get => (long)GetValue(QuantityProperty);
			set => SetValue(QuantityProperty, value);
		}

		/// <summary>
		/// Stays null when the SKU has no web description, because the constructor then hides the
		/// description container instead of setting this.
		/// </summary>
		public static readonly BindableProperty DescriptionHtmlProperty = BindableProperty.Create("DescriptionHtml", typeof(HtmlWebViewSource), typeof(SkuDetailView), defaultValue: null, defaultBindingMode: BindingMode.OneWay);

		public HtmlWebViewSource DescriptionHtml
		{
			get => (HtmlWebViewSource)GetValue(DescriptionHtmlProperty);
			set => SetValue(DescriptionHtmlProperty, value);
		}

		/// <summary>
		/// False by default; the constructor sets it true only when accessory display is enabled
		/// and the accessory link HTML is non-empty.
		/// </summary>
		public static readonly BindableProperty ShowAccessoryAreaProperty = BindableProperty.Create("ShowAccessoryArea", typeof(bool), typeof(SkuDetailView), defaultValue: false, defaultBindingMode: BindingMode.OneWay);

		public bool ShowAccessoryArea
		{
			get => (bool)GetValue(ShowAccessoryAreaProperty);
			set => SetValue(ShowAccessoryAreaProperty, value);
		}

		/// <summary>
		/// StepSize and CarouselImages raise no change notification, so they are assigned before
		/// InitializeComponent so that XAML bindings read their final values.
		/// </summary>
		public int StepSize { get; set; }
		public List<Models.SliderImage> CarouselImages { get; set; }
		public int CarouselPosition { get; set; }

		public ApiModels.SkuDetailModel Sku { get; set; } 

		public SkuDetailView(ApiModels.SkuDetailModel sku, ApiModels.AddedFromLocations addedFrom)
		{
			// Set first so that every binding path used below, such as "Sku", "ItemQuantity" and
			// "CarouselImages", resolves against this view.
			BindingContext = this;
			// When the SKU uses purchase multiples of 6, quantity starts at 6 and the line below
			// makes it step by 6; otherwise both are 1.
			ItemQuantity = sku.UsePurchaseMultiplesValue ? sku.PurchaseMultiplesQty : 1;
			StepSize = sku.UsePurchaseMultiplesValue ? sku.PurchaseMultiplesQty : 1;
			Sku = sku;
			// Returns null when the SKU has no usable images, which hides the carousel container
			// further down.
			var carouselView = InitImageCarousel();

			InitializeComponent();

			// The custom description is appended after a "<br/>" only when it is non-empty, and
			// the combined HTML is wrapped with an Arial font style.
			if(!string.IsNullOrWhiteSpace(sku.WebDescription))
			{
				var bodyStyle = "html {font-family:Arial,san-serif;}";

				DescriptionHtml = new HtmlWebViewSource
				{
					Html = Helpers.WebViewHelper.GetWebiewContent(sku.WebDescription + sku.CustomDesc.IfNotNullOrEmpty(() => "<br/>" + sku.CustomDesc), bodyStyle)
				};
			}
			else
			{
				MainDescriptionContainer.IsVisible = false;
			}

			// Routes links tapped inside the description through HandleDescriptionLinkClick.
			DescriptionView.LinkClickOverride = HandleDescriptionLinkClick;

			// A hide flag on either inventory model hides the whole inventory area.
			if ((sku.InvDispV3?.HideInventory == true) || (sku.InvDisp?.HideInventory == true))
			{
				InventoryInfoStack.IsVisible = false;
			}
			else
			{
				HandleInventoryData();
			}

			//Hides / shows image carousel as applicable
			if(carouselView != null)
			{
				CarouselViewContainer.Children.Add(carouselView);
			}
			else
			{
				CarouselViewContainer.IsVisible = false;
			}

			HandleAddToCartFavoritesButtons(addedFrom);

			HandleSkuDocs();

			HandleItemProps();
			HandlePreviousPurchaseBadge();

			// Both checks fall back to false, so a missing flag or missing link HTML leaves the
			// accessory area hidden; the tap opens the accessories page for this item.
			if (sku?.EnableAccessoryItemDisplay ?? false)
			{
				if (!sku?.AccItemsLinkHtml?.IsNullOrEmpty() ?? false)
				{
					ShowAccessoryArea = true;
					ViewAccessoryClickArea.GestureRecognizers.Add(new TapGestureRecognizer()
					{
						NumberOfTapsRequired = 1,
						Command = new Command(async () =>
						{
							await Helpers.NavigationHelper.PushAsync(new Pages.Products.AccessoriesPage(Sku.ItemID));
						})
					});
				}
			}

			// Added last, so the chat button sits below every other section.
			if (App.ChatService != null)
			{
				MainStackLayout.Children.Add(Helpers.NavigationHelper.BuildOpenChatButton("Can't find what you need?"));
			}
		}

		/// <summary>
		/// Logged-in users get favorites in column 0 and the cart in column 1; anonymous users get
		/// only the cart, in column 0. The cart button is disabled when the SKU's purchase status
		/// is disabled.
		/// </summary>
		private void HandleAddToCartFavoritesButtons(ApiModels.AddedFromLocations addedFrom)
		{
			var addToCartButton = new Controls.Products.AddToCartButton()
			{
				Style = Helpers.StyleHelper.GetStyle("ButtonTertiary"),
				CustomCornerRadius = Controls.Interface.RadiusType.None,
				CornerRadius = 0,
				Padding = 0,
				Text = "Add to Cart",
				AddedFrom = addedFrom,
				IsEnabled = !Sku.PurchStatus.IsDisabled
			};

			//Check if logged in and show add to favorites button if they are.
			var isLoggedIn = Helpers.StorageHelper.GetIsLoggedIn();

			addToCartButton.SetBinding(Controls.Products.AddToCartButton.SkuProperty, "Sku");
			addToCartButton.SetBinding(Controls.Products.AddToCartButton.QuantityProperty, "ItemQuantity");
			AddToGrid.Children.Add(addToCartButton, isLoggedIn ? 1 : 0, 0);

			if (isLoggedIn)
			{
				//Add to favorites/wishlist
				var addFavoritesButton = new Controls.Products.AddToFavoritesWishListButton()
				{
					Style = Helpers.StyleHelper.GetStyle("ButtonPrimary"),
					CustomCornerRadius = Controls.Interface.RadiusType.None,
					CornerRadius = 0,
					Padding = 0,
				};

				addFavoritesButton.SetBinding(Controls.Products.AddToFavoritesWishListButton.SkuProperty, "Sku");
				addFavoritesButton.SetBinding(Controls.Products.AddToFavoritesWishListButton.QuantityProperty, "ItemQuantity");
				AddToGrid.Children.Add(addFavoritesButton, 0, 0);
			}
		}

		/// <summary>
		/// Only the first image is checked for a large or medium URL. Each image displays the large
		/// or medium URL depending on app config, and also keeps a large URL with useNoImage set
		/// for the expanded view opened through Image_Clicked.
		/// </summary>
		private PanCardView.CarouselView InitImageCarousel()
		{
			PanCardView.CarouselView carouselView = null;

			if (Sku.ImageDetails != null && Sku.ImageDetails.Count() > 0)
			{
				if (!Sku.ImageDetails.First().LargeImageURL.IsNullOrEmpty() || !Sku.ImageDetails.First().MediumImageURL.IsNullOrEmpty())
				{
					CarouselImages = Sku.ImageDetails.Select(i => new Models.SliderImage
					{
						DisplayImageURL = App.AppConfig.UseLargeImageOnSkuDetail ? Helpers.SiteHelper.GetLargeImageUrl(i) : Helpers.SiteHelper.GetMediumImageUrl(i),
						LargeImageURL = Helpers.SiteHelper.GetLargeImageUrl(i, useNoImage: true)
					}).ToList();

					carouselView = new PanCardView.CarouselView()
					{
						Padding = 10,
						ItemTemplate = new DataTemplate(() =>
						{
							var image = new Controls.Interface.ClickableCachedImage()
							{
								VerticalOptions = LayoutOptions.CenterAndExpand,
								HorizontalOptions = LayoutOptions.CenterAndExpand,
								ErrorPlaceholder = "not_found.gif"
							};

							image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "DisplayImageURL");
							image.SetBinding(Controls.Interface.ClickableCachedImage.LargeImageSourceURLProperty, "LargeImageURL");

							image.Clicked += Image_Clicked;
							return new ContentView()
							{
								Content = image,
								HorizontalOptions = LayoutOptions.CenterAndExpand,
								VerticalOptions = LayoutOptions.CenterAndExpand
							};
						}),
						UserInteractionDelay = 0,
						IsAutoInteractionRunning = false,
						IsCyclical = false,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						HorizontalOptions = LayoutOptions.CenterAndExpand
					};

					//Hide indicators if no other images.
					if (CarouselImages.Count() > 1)
					{
						//Add indicators.
						var frameStyle = new Style(typeof(Frame))
						{
							Setters =
						{
							new Setter{ Property = Frame.BackgroundColorProperty, Value = Helpers.StyleHelper.GetDefaultColor("LightGray") },
							new Setter{ Property = Frame.OutlineColorProperty, Value = Helpers.StyleHelper.GetDefaultColor("DarkGray") }
						}
						};
						// The selected indicator inherits the light-gray frame style and overrides
						// only its background with dark gray.
						carouselView.Children.Add(new PanCardView.Controls.IndicatorsControl()
						{
							SelectedIndicatorStyle = new Style(typeof(Frame))
							{
								BasedOn = frameStyle,
								Setters =
							{
								new Setter{ Property = Frame.BackgroundColorProperty, Value = Helpers.StyleHelper.GetDefaultColor("DarkGray") }
							}
							},
							UnselectedIndicatorStyle = frameStyle
						});
					}
					else
					{
						// With a single image, swiping is turned off and no indicators are shown.
						carouselView.IsUserInteractionEnabled = false;
					}

					// These bindings resolve through the BindingContext inherited once the
					// carousel is added to this view.
					carouselView.SetBinding(CardsView.ItemsSourceProperty, nameof(CarouselImages));
					carouselView.SetBinding(PanCardView.CardsView.SelectedIndexProperty, nameof(CarouselPosition));
				}
			}

			return carouselView;
		}

		/// <summary>
		/// Adds a semi-transparent badge to the description area only for items the user has bought
		/// before.
		/// </summary>
		private void HandlePreviousPurchaseBadge()
		{
			if (Sku.IsPreviousPurchase)
			{
				var purchasedBadge = new Controls.Interface.Badge(null, Controls.Interface.Badge.ImagePosition.Left)
				{
					BackgroundColor = Helpers.StyleHelper.GetDefaultColor("TextSuccess"),
					Text = "Prev. Purchase",
					Opacity = 0.5,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Start,
					Margin = new Thickness(0, 5, 0, 0),
					HasShadow = false
				};

				if (Device.RuntimePlatform == Device.iOS)
				{
					//Min width for iOS to make sure nothign is cut off on larger font sizes.
					purchasedBadge.WidthRequest = 80;
				}

				DescriptionContainer.Children.Add(purchasedBadge);
			}
		}

		/// <summary>
		/// Adds an "Item Weight" spec only when the weight is positive and no property already
		/// carries that name. For example, weight 2.5 with unit "EA" gives "2.5 lbs per EA". The
		/// list is copied and the copy replaces Sku.ItemProps.
		/// </summary>
		private void HandleItemProps()
		{
			var itemWeightName = "Item Weight";

			//Check if the list has an item weight and add it if needed.
			if (Sku.ItemWeight > 0 && !Sku.ItemProps.Any(p => p.PropertyName.InvariantEquals(itemWeightName)))
			{
				var existingProps = Sku.ItemProps.ToList();
				existingProps.Add(new ApiModels.PropMgrDisplayModel
				{
					FriendlyPropertyName = itemWeightName,
					PropertyValue = $"{Sku.ItemWeight.ToString()} lbs per {Sku.DefaultSalesUnit}"
				});

				Sku.ItemProps = existingProps;
			}

			// Properties flagged HideFromSpecs are left out, and the specs section and its rule
			// stay hidden unless at least one remains.
			var propsToShow = Sku.ItemProps.Where(p => !p.HideFromSpecs);

			if (propsToShow.Count() > 0)
			{
				ItemSpecs.IsVisible = true;
				ItemSpecsHR.IsVisible = true;
				foreach (var prop in propsToShow)
				{
					ItemSpecs.Children.Add(new ItemSpecView(prop.FriendlyPropertyName, prop.PropertyValue, true));
				}
			}
		}

		/// <summary>
		/// Shows the documents section only when at least one link is valid, and adds a view for
		/// each valid link only.
		/// </summary>
		private void HandleSkuDocs()
		{
			if (Sku.SkuLinks != null && Sku.SkuLinks.Count() > 0)
			{
				if (Sku.SkuLinks.Any(l => l.IsValidLink()))
				{
					SkuDocs.IsVisible = true;
					SkuDocsHR.IsVisible = true;
					foreach (var link in Sku.SkuLinks)
					{
						if (link.IsValidLink())
						{
							SkuDocs.Children.Add(new SkuLinkView(link));
						}
					}
				}
			}
		}

		private void HandleDescriptionLinkClick(string url)
		{
			Helpers.LinkHelper.HandleDescriptionLinkClick(url);
		}

		/// <summary>
		/// Inventory is shown only when the site setting allows it and either model has
		/// HideInventory explicitly false; a null model counts as not shown. Anonymous users see
		/// only the plain text, and only when ShowInventoryToAnonymous is "TEXTONLY" in any case.
		/// Logged-in users see detailed lines when there are any, and the plain text otherwise. Any
		/// path that does not show inventory ends by hiding the rule and the stack.
		/// </summary>
		public void HandleInventoryData()
		{
			var siteSettings = Helpers.StorageHelper.GetSiteSettings(false);

			if (siteSettings.HideInventoryInApp == false)
			{
				if (Sku.InvDispV3?.HideInventory == false || Sku.InvDisp?.HideInventory == false)
				{
					var hasDetailedInventoryData = Sku.DetailedInventoryDisplayCollection != null && Sku.DetailedInventoryDisplayCollection.Count() > 0;
					InventoryInfoStack.IsVisible = true;

					if (!Helpers.StorageHelper.GetIsLoggedIn())
					{
						if (siteSettings.ShowInventoryToAnonymous.ToUpper() == "TEXTONLY")
						{
							defaultTextFunc();
						}
						else
						{
							InventoryInfoStack.IsVisible = false;
						}
					}
					else
					{
						if (hasDetailedInventoryData)
						{
							InventoryInfoStack.Padding = new Thickness(15, 20, 15, 0);
							var linesStack = new StackLayout()
							{
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Spacing = 0
							};

							var blackTextColor = Helpers.StyleHelper.GetDefaultColor("Black");

							// At most five lines are listed, each followed by a separator row; the
							// tap target below opens the full inventory page.
							foreach (var line in Sku.DetailedInventoryDisplayCollection.Take(5))
							{
								// The location name, or "N/A", is prefixed only when the line does
								// not already show its location; for example "Main" with
								// "12<br>Ships today" gives "Main - " followed by the scrubbed "12
								// - Ships today".
								linesStack.Children.Add(new Label()
								{
									Text = $"{(line.IsShowingLocation ? "" : (line.LocationName.IfNullOrEmpty("N/A") + " - "))}{ScrubAndFormatInventory(line.PlainInventoryText)}",
									TextColor = blackTextColor,
									Margin = 5
								});
								linesStack.Children.Add(new Controls.Interface.HorizontalRow());
							}

							var textString = "View All";

							// Assembly items get a different prompt but open the same inventory
							// page.
							if(Sku.IsAssembly)
							{
								textString = "Click for Availability";
							}

							var viewAllStack = new StackLayout
							{
								Children =
								{
									new Label { Text = textString, Style = Helpers.StyleHelper.GetStyle("LabelPrimary"), HorizontalOptions = LayoutOptions.Center, Margin = 10 }
								}
							};
							viewAllStack.GestureRecognizers.Add(new TapGestureRecognizer()
							{
								NumberOfTapsRequired = 1,
								Command = new Command(async () =>
								{
									await Helpers.NavigationHelper.PushAsync(new Pages.Products.InventoryDetailPage(Sku.ItemCode, (string)null));
								})
							});

							linesStack.Children.Add(viewAllStack);
							InventoryInfoStack.Children.Add(linesStack);
						}
						else
						{
							defaultTextFunc();
						}
					}
					// The return skips the hiding steps below, which are meant only for the paths
					// that show no inventory.
					InventoryLoader.IsVisible = false;
					return;
				}
			}

			InventoryInfoHR.IsVisible = false;
			InventoryInfoStack.IsVisible = false;

			// Prefers the InvDispV3 text and falls back to InvDisp when InvDispV3 is null.
			void defaultTextFunc()
			{
				InventoryInfoStack.Children.Add(new Label { Text = ScrubAndFormatInventory(Sku.InvDispV3 != null ? Sku.InvDispV3.InventoryText : Sku.InvDisp.InventoryText) });
			}
		}

		/// <summary>
		/// Line-break tags become " - " first, so that separate lines stay apart once ScrubHtml
		/// processes the rest of the markup.
		/// </summary>
		private string ScrubAndFormatInventory(string invString)
		{
			return LineBreakFinder.Replace(invString, " - ").ScrubHtml();
		}

		/// <summary>
		/// Combines the quantity text from InventoryDetailPage with the branch name, or "N/A" when
		/// the branch name is empty.
		/// </summary>
		private string GetInventoryQtyDisplay(ApiModels.InventoryDetailLineModel line, ApiModels.Settings settings)
		{
			return $"{Pages.Products.InventoryDetailPage.GetInventoryQtyDisplay(line, settings)} at {line.LocDetail.BranchName.IfNullOrEmpty("N/A")}";
		}

		/// <summary>
		/// Pushes the expanded image page only when the tapped image reports a non-empty source.
		/// </summary>
		public async void Image_Clicked(object sender, Models.SelectedImageEventArgs e)
		{
			if(!e.Source.IsNullOrEmpty())
			{
				await Helpers.NavigationHelper.PushAsync(new Pages.Products.ExpandedImagePage(e.Source));
			}
		}
	}
}
