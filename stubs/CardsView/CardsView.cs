// Stand-in for the CardsView library (PanCardView; not served by NuGet here): an AbsoluteLayout
// that holds ItemsSource and SelectedIndex and shows one card, CurrentView, built from
// ItemTemplate with the selected item as its BindingContext. The host (phone) swipes with
// MoveNext / MovePrevious.
using System.Collections;
using System.Collections.Specialized;
using PanCardView.Helpers;
using Xamarin.Forms;

namespace PanCardView
{
    public class CardsView : AbsoluteLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IList), typeof(CardsView), null,
            propertyChanged: (b, o, n) => ((CardsView)b).OnItemsSourceChanged(o as IList, n as IList));

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(CardsView), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CardsView)b).UpdateCurrentView());

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(CardsView), null,
            propertyChanged: (b, o, n) => ((CardsView)b).UpdateCurrentView(true));

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int UserInteractionDelay { get; set; }

        public bool IsAutoInteractionRunning { get; set; }

        public bool IsCyclical { get; set; }

        public bool IsUserInteractionEnabled { get; set; } = true;

        public int ItemsCount => ItemsSource?.Count ?? 0;

        public object SelectedItem => CardIndexHelper.IsValid(SelectedIndex, ItemsCount) ? ItemsSource[SelectedIndex] : null;

        public View CurrentView { get; private set; }

        object _currentItem;

        // Host hook: a swipe to the next card. Returns false when swiping is disabled or at the end.
        public bool MoveNext() => MoveBy(1);

        // Host hook: a swipe to the previous card.
        public bool MovePrevious() => MoveBy(-1);

        /// <summary>
        /// A move sets SelectedIndex at once and only rebuilds the single CurrentView; the stub has
        /// no pan animation and builds no neighbouring card, while the library's CardsView shows
        /// the next card behind the one being dragged.
        /// </summary>
        bool MoveBy(int step)
        {
            if (!IsUserInteractionEnabled)
                return false;
            var next = CardIndexHelper.Step(SelectedIndex, step, ItemsCount, IsCyclical);
            if (next < 0 || next == SelectedIndex)
                return false;
            SelectedIndex = next;
            return true;
        }

        void OnItemsSourceChanged(IList oldItems, IList newItems)
        {
            if (oldItems is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnCollectionChanged;
            if (newItems is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnCollectionChanged;
            OnItemsChanged();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => OnItemsChanged();

        void OnItemsChanged()
        {
            OnPropertyChanged(nameof(ItemsCount));
            var count = ItemsCount;
            if (count > 0 && !CardIndexHelper.IsValid(SelectedIndex, count))
                SelectedIndex = CardIndexHelper.Clamp(SelectedIndex, count);
            else
                UpdateCurrentView();
        }

        void UpdateCurrentView(bool templateChanged = false)
        {
            var item = SelectedItem;
            if (!templateChanged && CurrentView != null && Equals(item, _currentItem))
                return;

            if (CurrentView != null)
                Children.Remove(CurrentView);
            CurrentView = null;
            _currentItem = item;

            var template = ItemTemplate;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, this);
            if (item != null && template != null)
            {
                var view = template.CreateContent() as View;
                if (view != null)
                {
                    view.BindingContext = item;
                    SetLayoutBounds(view, new Rectangle(0, 0, 1, 1));
                    SetLayoutFlags(view, AbsoluteLayoutFlags.All);
                    Children.Insert(0, view);
                    CurrentView = view;
                }
            }
            OnPropertyChanged(nameof(SelectedItem));
            OnPropertyChanged(nameof(CurrentView));
        }
    }

    public class CarouselView : CardsView
    {
    }
}
