// Stand-in for the ZXing.Net.Mobile.Forms library (not served by NuGet here): the overlay drawn on
// the scanner: a hint text at the bottom and a flash button (AutomationId "zxingFlashButton")
// shown when ShowFlashButton is set; tapping the button raises FlashButtonClicked.
using System;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// Lays out a three-row grid with a flash button, hidden until ShowFlashButton is set, at the
    /// top end of the first row and a centred caption on a half-transparent black band in the last
    /// row; clicking the button raises FlashButtonClicked with the button as sender.
    /// </summary>
    public class ZXingDefaultOverlay : Grid
    {
        public delegate void FlashButtonClickedDelegate(Button sender, EventArgs e);

        public static readonly BindableProperty BottomTextProperty = BindableProperty.Create(
            nameof(BottomText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty,
            propertyChanged: (b, o, n) => ((ZXingDefaultOverlay)b)._bottom.Text = (string)n);

        public static readonly BindableProperty ShowFlashButtonProperty = BindableProperty.Create(
            nameof(ShowFlashButton), typeof(bool), typeof(ZXingDefaultOverlay), false,
            propertyChanged: (b, o, n) => ((ZXingDefaultOverlay)b)._flash.IsVisible = (bool)n);

        readonly Button _flash;
        readonly Label _bottom;

        public event FlashButtonClickedDelegate FlashButtonClicked;

        public ZXingDefaultOverlay()
        {
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            _flash = new Button
            {
                Text = "Flash",
                IsVisible = false,
                AutomationId = "zxingFlashButton",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
            };
            _flash.Clicked += (s, e) => FlashButtonClicked?.Invoke(_flash, e);
            Children.Add(_flash, 0, 0);

            _bottom = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
                Padding = new Thickness(10),
            };
            Children.Add(_bottom, 0, 2);
        }

        public string BottomText
        {
            get => (string)GetValue(BottomTextProperty);
            set => SetValue(BottomTextProperty, value);
        }

        public bool ShowFlashButton
        {
            get => (bool)GetValue(ShowFlashButtonProperty);
            set => SetValue(ShowFlashButtonProperty, value);
        }
    }
}
