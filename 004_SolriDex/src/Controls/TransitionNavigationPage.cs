using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SolriDex.Controls
{
    /// <summary>
    /// Navigation page that tells its IPageNavigation pages when they are navigated to or from. A
    /// page gets New the first time it is shown, whether pushed or revealed by a pop after being
    /// inserted below, and Back when a pop shows it again; the root gets Tabbed when its tab is
    /// selected again. Each page is told about the other page of the navigation.
    /// </summary>
    public class TransitionNavigationPage : NavigationPage
    {
        /// <summary>
        /// The animation the platform renderer plays between pages.
        /// </summary>
        public static readonly BindableProperty TransitionTypeProperty =
            BindableProperty.Create(nameof(TransitionType), typeof(TransitionType), typeof(TransitionNavigationPage), TransitionType.SlideFromRight);

        public TransitionType TransitionType
        {
            get => (TransitionType)GetValue(TransitionTypeProperty);
            set => SetValue(TransitionTypeProperty, value);
        }

        /// <summary>
        /// Pages on the stack that have been navigated to; popped pages are removed again.
        /// </summary>
        private HashSet<Page> ShownPages { get; } = new HashSet<Page>();

        public TransitionNavigationPage(Page root) : base(root)
        {
            Pushed += (sender, e) => Navigated(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2], e.Page, NavigationMode.New);

            Popped += (sender, e) =>
            {
                ShownPages.Remove(e.Page);
                Navigated(e.Page, CurrentPage, NavigationMode.Back);
            };

            // Only the top page was showing, so it is the one navigated from.
            PoppedToRoot += (sender, e) =>
            {
                var popped = ((PoppedToRootEventArgs)e).PoppedPages.ToList();
                ShownPages.ExceptWith(popped);
                Navigated(popped.Last(), RootPage, NavigationMode.Back);
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!ShownPages.Contains(CurrentPage))
                Navigated(CurrentPage, CurrentPage, NavigationMode.New);
            else if (Parent is TabbedPage)
                Navigated(RootPage, RootPage, NavigationMode.Tabbed);
        }

        /// <summary>
        /// A page shown for the first time gets New even when the navigation was a Back.
        /// </summary>
        private void Navigated(Page from, Page to, NavigationMode mode)
        {
            if (from != to)
                (from as IPageNavigation)?.OnNavigatedFrom(new NavigationEventArgs(to, mode));

            var toMode = ShownPages.Add(to) && mode == NavigationMode.Back ? NavigationMode.New : mode;
            (to as IPageNavigation)?.OnNavigatedTo(new NavigationEventArgs(from, toMode));
        }
    }
}
