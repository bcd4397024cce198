// Stand-in for the CardsView library (PanCardView; not served by NuGet here): a row of dots placed
// at the bottom of its parent CardsView, one Frame per item, styled by whether it is selected.
using System.ComponentModel;
using Xamarin.Forms;

namespace PanCardView.Controls
{
    public class IndicatorsControl : StackLayout
    {
        CardsView _cards;

        public IndicatorsControl()
        {
            Orientation = StackOrientation.Horizontal;
            Spacing = 5;
            Margin = new Thickness(0, 0, 0, 10);
            InputTransparent = true;
            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0.5, 1, -1, -1));
            AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.PositionProportional);
        }

        public Style SelectedIndicatorStyle { get; set; }

        public Style UnselectedIndicatorStyle { get; set; }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (_cards != null)
                _cards.PropertyChanged -= OnCardsPropertyChanged;
            _cards = Parent as CardsView;
            if (_cards != null)
                _cards.PropertyChanged += OnCardsPropertyChanged;
            Rebuild();
        }

        void OnCardsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CardsView.SelectedIndex) || e.PropertyName == nameof(CardsView.ItemsCount))
                Rebuild();
        }

        void Rebuild()
        {
            Children.Clear();
            if (_cards == null)
                return;
            for (var i = 0; i < _cards.ItemsCount; i++)
            {
                var selected = i == _cards.SelectedIndex;
                Children.Add(new Frame
                {
                    WidthRequest = 10,
                    HeightRequest = 10,
                    CornerRadius = 5,
                    Padding = 0,
                    HasShadow = false,
                    Style = selected ? SelectedIndicatorStyle : UnselectedIndicatorStyle,
                    AutomationId = selected ? "indicator-selected" : "indicator",
                });
            }
        }
    }
}
