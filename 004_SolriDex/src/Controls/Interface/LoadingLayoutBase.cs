/*
 * Provides the shared base for loading placeholders: a horizontal row with a spinner next to a
 * text label, centred in the view. The spinner's colour and size and the label's text, colour and
 * font size are bindable properties with defaults ("Loading...", black, 30). Init builds the row
 * and binds each child to those properties on this view. Subclasses must call Init themselves:
 * until it runs, Stack and Content are still null. An override can call the base method and then
 * add more views to Stack.
 */
using Xamarin.Forms;

namespace SolriDex.Controls.Interface
{
    public abstract class LoadingLayoutBase : ContentView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(LoadingLayoutBase), "Loading...");

        public static readonly BindableProperty SpinnerColorProperty =
            BindableProperty.Create("SpinnerColor", typeof(Color), typeof(LoadingLayoutBase), Color.Black);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create("TextColor", typeof(Color), typeof(LoadingLayoutBase), Color.Black);

        public static readonly BindableProperty TextSizeProperty =
            BindableProperty.Create("TextSize", typeof(double), typeof(LoadingLayoutBase), 30.0);

        public static readonly BindableProperty SpinnerSizeProperty =
            BindableProperty.Create("SpinnerSize", typeof(double), typeof(LoadingLayoutBase), 30.0);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color SpinnerColor { get => (Color)GetValue(SpinnerColorProperty); set => SetValue(SpinnerColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double TextSize { get => (double)GetValue(TextSizeProperty); set => SetValue(TextSizeProperty, value); }
        public double SpinnerSize { get => (double)GetValue(SpinnerSizeProperty); set => SetValue(SpinnerSizeProperty, value); }



        /// <summary>
        /// Subclasses can use this to change the row that Init builds. It stays null until Init
        /// runs.
        /// </summary>
        protected StackLayout Stack { get; set; }

        protected virtual void Init()
        {
            Stack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            // All bindings below resolve against this view, so setting one of the properties above
            // restyles the matching child.
            BindingContext = this;

            var ind = new ActivityIndicator()
            {
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            ind.SetBinding(ActivityIndicator.ColorProperty, "SpinnerColor");
            // Width and height both bind to SpinnerSize, so the spinner is always requested as a
            // square, 30 by 30 by default.
            ind.SetBinding(VisualElement.WidthRequestProperty, "SpinnerSize");
            ind.SetBinding(VisualElement.HeightRequestProperty, "SpinnerSize");


            Stack.Children.Add(ind);

            var label = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            label.SetBinding(Label.TextProperty, "Text");
            label.SetBinding(Label.TextColorProperty, "TextColor");
            label.SetBinding(Label.FontSizeProperty, "TextSize");

            Stack.Children.Add(label);

            // The row becomes the view's only content, replacing anything set before Init ran.
            Content = Stack;
        }
    }
}
