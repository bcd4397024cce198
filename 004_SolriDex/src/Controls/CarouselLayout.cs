using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SolriDex.Controls
{
    /// <summary>
    /// Shows one item of ItemsSource at a time: the selected one, built through ItemTemplate with
    /// the item as its BindingContext, or the item itself when it is a View and there is no
    /// template. A swipe moves to the next or previous item while IsSwipeEnabled is true.
    /// </summary>
    public class CarouselLayout : ContentView
    {
        public event EventHandler<SelectedIndexChangedEventArgs> SelectedIndexChanged;

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            propertyName: nameof(ItemsSource),
            returnType: typeof(IEnumerable),
            declaringType: typeof(CarouselLayout),
            defaultValue: null,
            propertyChanged: (b, o, n) => (b as CarouselLayout)?.CreateItemViews());

        /// <summary>
        /// Two-way, so a bound SelectedItem follows swipes and SetSelectedIndex.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            propertyName: nameof(SelectedItem),
            returnType: typeof(object),
            declaringType: typeof(CarouselLayout),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (b, o, n) =>
            {
                if (b is CarouselLayout carousel)
                {
                    int index = carousel.Items.IndexOf(n);
                    if (index >= 0)
                    {
                        carousel.SelectedIndex = index;
                    }
                }
            });

        /// <summary>
        /// Starts at 0, so the first item shown when ItemsSource is set raises no
        /// SelectedIndexChanged.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            propertyName: nameof(SelectedIndex),
            returnType: typeof(int),
            declaringType: typeof(CarouselLayout),
            defaultValue: 0,
            propertyChanged: (b, o, n) =>
            {
                if (b is CarouselLayout carousel)
                {
                    carousel.ShowSelected((int)n > (int)o);
                    carousel.SelectedIndexChanged?.Invoke(carousel, new SelectedIndexChangedEventArgs((int)n));
                }
            });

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

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// Set it before ItemsSource; the item views are built when ItemsSource is set.
        /// </summary>
        public DataTemplate ItemTemplate { get; set; }

        public bool IsSwipeEnabled { get; set; } = true;

        private bool Animate { get; }
        private List<object> Items { get; set; } = new List<object>();
        private List<View> ItemViews { get; set; } = new List<View>();

        /// <summary>
        /// With animate, a newly selected item slides in from the side it comes from.
        /// </summary>
        public CarouselLayout(bool animate)
        {
            Animate = animate;

            var swipeLeft = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
            swipeLeft.Swiped += (s, e) => Swipe(1);
            GestureRecognizers.Add(swipeLeft);

            var swipeRight = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipeRight.Swiped += (s, e) => Swipe(-1);
            GestureRecognizers.Add(swipeRight);
        }

        /// <summary>
        /// An index outside the items is ignored.
        /// </summary>
        public void SetSelectedIndex(int index)
        {
            if (index >= 0 && index < Items.Count)
            {
                SelectedIndex = index;
            }
        }

        private void Swipe(int step)
        {
            if (IsSwipeEnabled)
            {
                SetSelectedIndex(SelectedIndex + step);
            }
        }

        /// <summary>
        /// Each item's view is built once here and kept, so a step keeps its state while another
        /// is shown. The selection moves to SelectedItem when it is among the new items, otherwise
        /// it stays at SelectedIndex or goes back to the first item.
        /// </summary>
        private void CreateItemViews()
        {
            Items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            ItemViews = Items.Select(item =>
            {
                if (ItemTemplate == null)
                {
                    return item as View;
                }

                var view = ItemTemplate.CreateContent() as View;
                if (view != null)
                {
                    view.BindingContext = item;
                }
                return view;
            }).ToList();

            int index = Items.IndexOf(SelectedItem);
            if (index < 0)
            {
                index = SelectedIndex >= 0 && SelectedIndex < Items.Count ? SelectedIndex : 0;
            }

            if (index == SelectedIndex)
            {
                ShowSelected(false);
            }
            else
            {
                SelectedIndex = index;
            }
        }

        private void ShowSelected(bool forward)
        {
            if (SelectedIndex < 0 || SelectedIndex >= ItemViews.Count)
            {
                Content = null;
                return;
            }

            var view = ItemViews[SelectedIndex];
            SelectedItem = Items[SelectedIndex];
            Content = view;

            if (Animate && view != null && Width > 0)
            {
                view.TranslationX = forward ? Width : -Width;
                view.TranslateTo(0, 0, 250, Easing.CubicOut);
            }
        }
    }
}
