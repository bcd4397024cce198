/*
 * Builds a full-screen popup that pages through feature views in a carousel, with a dot indicator,
 * Prev and Next labels and a close icon laid over it in a RelativeLayout. The constructor fills
 * Pages and sets itself as BindingContext, so the carousel and dots bind to Pages and CurrentPage
 * by name. Prev and Next taps move the carousel's index through SetSelectedIndex. The carousel's
 * SelectedIndexChanged event then refreshes the dots, relabels Next and fades Prev. The popup
 * calls Close from the close icon, from Next on the last page, and from the first page's
 * NavigatedOut event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Animations;
using SolriDex.Controls;
using SolriDex.Helpers;
using SolriDex.Views.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.NewFeatures
{
    public class NewFeaturesPopupView : PopupViewBase
    {
        RelativeLayout RelLayout { get; set; }

        /// <summary>
        /// One-way list of page views. The carousel and dot bindings reach it through the path
        /// nameof(Pages), so the name string here must stay "Pages".
        /// </summary>
        public static readonly BindableProperty PagesProperty =
            BindableProperty.Create(
                "Pages",
                typeof(List<View>),
                typeof(NewFeaturesPopupView),
                null,
                BindingMode.OneWay
            );
        public List<View> Pages
        {
            get { return (List<View>)GetValue(PagesProperty); }
            set { SetValue(PagesProperty, value); }
        }

        /// <summary>
        /// Starts as the first page. The carousel's SelectedItem binds to it, and the dots read it
        /// one-way.
        /// </summary>
        public static readonly BindableProperty CurrentPageProperty =
            BindableProperty.Create(
                "CurrentPage",
                typeof(View),
                typeof(NewFeaturesPopupView),
                null,
                BindingMode.OneWay
            );
        public View CurrentPage
        {
            get { return (View)GetValue(CurrentPageProperty); }
            set { SetValue(CurrentPageProperty, value); }
        }

        public static string ForVersion { get; } = "2020.1.5";

        /// <summary>
        /// screenWidth goes only to the first speech view, which sizes itself from it.
        /// </summary>
        public NewFeaturesPopupView(double screenWidth)
        {

            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            BackgroundColor = StyleHelper.GetDefaultColor("White");

            var getSpeechesView1 = new NewFeatureSpeechView1(screenWidth);
            getSpeechesView1.NavigatedOut += (sen, arg) =>
            {
                Close();
            };

            // Each page is wrapped in a ContentView so the item template can bind to its Content.
            // With this single entry, Pages.Count() is 1: the dot row is never added, Next reads
            // Done, and a Next tap closes at once.
            Pages = new List<View>()
            {
                new ContentView { Content = getSpeechesView1 }
            };
            CurrentPage = Pages.First();
            // Needed so the binding paths below resolve against this popup's own Pages and
            // CurrentPage.
            BindingContext = this;

            RelLayout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var carousel = new CarouselLayout(false)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(() =>
                {
                    var contentView = new ContentView();

                    // The item's binding context is the wrapper from Pages, so the "Content" path
                    // pulls the wrapped view into this fresh ContentView.
                    contentView.SetBinding(ContentView.ContentProperty, "Content");

                    return contentView;
                })
            };
            carousel.SetBinding(CarouselLayout.ItemsSourceProperty, new Binding(nameof(Pages)));
            carousel.SetBinding(CarouselLayout.SelectedItemProperty, new Binding(nameof(CurrentPage)));

            var pagerIndicator = new PagerIndicatorDots
            {
                DotSize = 8,
                DotColor = StyleHelper.GetDefaultColor("Primary")
            };
            pagerIndicator.SetBinding(PagerIndicatorDots.ItemsSourceProperty, new Binding(nameof(Pages)));
            // One-way, so the dots show the selection but never push a page back into CurrentPage.
            pagerIndicator.SetBinding(PagerIndicatorDots.SelectedItemProperty, new Binding(nameof(CurrentPage), BindingMode.OneWay));


            var indicatorStack = new StackLayout
            {
                Children =
                {
                    pagerIndicator
                }
            };
            // The carousel fills the parent and is added first. The rows added after it are laid
            // over it.
            RelLayout.Children.Add(carousel,
                Constraint.RelativeToParent(parent => parent.X),
                Constraint.RelativeToParent(parent => parent.Y),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));
            // A single page needs no dots. When shown, the dot row sits 30 units above the
            // carousel's bottom, and its null height lets it size itself.
            if (Pages.Count() > 1)
            {
                RelLayout.Children.Add(indicatorStack,
                    Constraint.Constant(0),
                    Constraint.RelativeToView(carousel, (parent, sibling) =>
                    {
                        return sibling.Height - 30;
                    }),
                    Constraint.RelativeToParent(parent => parent.Width),
                    null);
            }

            // Create a label that says "Next"
            var nextText = Device.RuntimePlatform == Device.iOS ? (Pages.Count() == 1 ? "Done" : "Next") : (Pages.Count() == 1 ? "DONE" : "NEXT");
            var nextLabel = new Label
            {
                Text = nextText,
                TextColor = Color.SlateGray,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 0, 20, 0),
                HorizontalOptions = LayoutOptions.End
            };
            nextLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() =>
                {
                    // With 3 pages the index goes 0 to 1 to 2. At 2 the test 2 < 2 fails, so that
                    // tap closes the popup instead.
                    if (carousel.SelectedIndex < Pages.Count() -1)
                    {
                        SetSelectedIndex(carousel, carousel.SelectedIndex + 1);
                    }
                    else
                    {
                        Close();
                    }
                })
            });

            // Create a label that says "Previous"
            var prevLabel = new Label
            {
                Text = Device.RuntimePlatform == Device.iOS ? "Prev" : "PREV",
                TextColor = Color.SlateGray,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(20, 0, 0, 0),
                Opacity = 0,
                HorizontalOptions = LayoutOptions.Start
            };
            prevLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() =>
                {
                    // Prev is only faded to opacity 0, not removed, so it can still be tapped on
                    // the first page; this guard makes that tap do nothing.
                    if (carousel.SelectedIndex > 0)
                    {
                        SetSelectedIndex(carousel, carousel.SelectedIndex - 1);
                    }
                })
            });

            // Add them to the end of the stack
            RelLayout.Children.Add(
                new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        prevLabel,
                        new ContentView{ HorizontalOptions=  LayoutOptions.FillAndExpand },
                        nextLabel
                    }
                },
                Constraint.Constant(0),
                Constraint.RelativeToView(carousel, (parent, sibling) =>
                {
                    // The Prev/Next row sits 40 units above the carousel's bottom, 10 above the
                    // dot row, and spans the full width. Its height is left to the layout.
                    return sibling.Height - 40;
                }),
                Constraint.RelativeToParent(parent => parent.Width));

            // The image is right-aligned inside a full-width ContentView, 20 units from the top.
            var closeImage = new Image()
            {
                Source = "closeIcon2Gray.png",
                WidthRequest = 25,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 20, 0)
            };
            closeImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() =>
                {
                    Close();
                })
            });

            RelLayout.Children.Add(
                new ContentView { Content = closeImage },
                Constraint.Constant(0),
                Constraint.Constant(20),
                Constraint.RelativeToParent(parent => parent.Width),
                null);

            // The UI work is queued on the main thread. The dots are refreshed by hand here. Index
            // 0 hides Prev, and middle pages show it. The last page only changes the Next text, so
            // Prev keeps whatever opacity it last had: moving 1 to 2 of 3 leaves it visible, while
            // 0 to 1 of 2 leaves it hidden.
            carousel.SelectedIndexChanged += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    pagerIndicator.SelectedItemChanged();
                    if (e.NewIndex == 0)
                    {
                        // Restores Done or Next, according to the page count, after the label may
                        // have been switched to Done on the last page.
                        nextLabel.Text = nextText;
                        await prevLabel.FadeTo(0, 250);
                    }
                    else if (e.NewIndex == Pages.Count() - 1)
                    {
                        nextLabel.Text = Device.RuntimePlatform == Device.iOS ? "Done" : "DONE";
                    }
                    else
                    {
                        nextLabel.Text = nextText;
                        await prevLabel.FadeTo(1, 250);
                    }
                });
            };
            // The popup's content is set only once the whole overlay has been assembled.
            Content = RelLayout;
        }

        /// <summary>
        /// The Prev and Next handlers change pages through this helper, which passes the index to
        /// the carousel. The carousel's SelectedIndexChanged handler does the follow-up work.
        /// </summary>
        private void SetSelectedIndex(CarouselLayout carousel, int index)
        {
            carousel.SetSelectedIndex(index);
        }

    }
}
