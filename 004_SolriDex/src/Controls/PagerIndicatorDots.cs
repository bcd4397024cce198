using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace SolriDex.Controls
{
    /// <summary>
    /// Row of dots, one per item of ItemsSource, with the dot of SelectedItem fully opaque and
    /// the others faded.
    /// </summary>
    public class PagerIndicatorDots : StackLayout
    {
        private const double UnselectedOpacity = 0.3;

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            propertyName: nameof(ItemsSource),
            returnType: typeof(IEnumerable),
            declaringType: typeof(PagerIndicatorDots),
            defaultValue: null,
            propertyChanged: (b, o, n) => (b as PagerIndicatorDots)?.CreateDots());

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            propertyName: nameof(SelectedItem),
            returnType: typeof(object),
            declaringType: typeof(PagerIndicatorDots),
            defaultValue: null,
            propertyChanged: (b, o, n) => (b as PagerIndicatorDots)?.SelectedItemChanged());

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Size and colour are read when the dots are created, so set them before ItemsSource.
        /// </summary>
        public int DotSize { get; set; } = 8;

        public Color DotColor { get; set; } = Color.Gray;

        public PagerIndicatorDots()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Center;
        }

        private void CreateDots()
        {
            Children.Clear();
            Spacing = DotSize;

            if (ItemsSource != null)
            {
                foreach (var item in ItemsSource)
                {
                    Children.Add(new BoxView
                    {
                        WidthRequest = DotSize,
                        HeightRequest = DotSize,
                        CornerRadius = DotSize / 2.0,
                        Color = DotColor,
                        VerticalOptions = LayoutOptions.Center
                    });
                }
            }

            SelectedItemChanged();
        }

        /// <summary>
        /// Redraws the dots from the current SelectedItem; with no match, all dots are faded.
        /// </summary>
        public void SelectedItemChanged()
        {
            int selectedIndex = ItemsSource?.Cast<object>().ToList().IndexOf(SelectedItem) ?? -1;

            for (int i = 0; i < Children.Count; i++)
            {
                Children[i].Opacity = i == selectedIndex ? 1 : UnselectedOpacity;
            }
        }
    }
}
