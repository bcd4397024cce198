/*
 * A loader that shows a spinner and a message, with a progress bar below them that animates
 * whenever Percent changes. Percent is a two-way bindable property, and its change callback drives
 * the ProgressBar through ProgressTo. Init builds the same spinner-and-label group as the other
 * loaders, then appends the bar.
 */
using SolriDex.Controls.Interface;
using Xamarin.Forms;

namespace SolriDex.Views.Popup
{
    public class ProgressLoaderView : LoadingLayout
    {
        /// <summary>
        /// ProgressBar progress runs from 0 to 1, so Percent is a fraction: setting 0.5 animates
        /// the bar to half full, not to 50 percent.
        /// </summary>
        public static readonly BindableProperty PercentProperty =
            BindableProperty.Create(propertyName: "Percent",
                returnType: typeof(double),
                declaringType: typeof(ProgressLoaderView),
                defaultValue: 0.0,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: async (b, o, n) =>
                {
                    // The callback acts only when the bindable is a ProgressLoaderView and the new
                    // value is a double.
                    if ((b as ProgressLoaderView) is ProgressLoaderView loader
                        && n is double percent)
                    {
                        // Each change animates over 150 ms with SinOut easing; the setter returns
                        // before the animation finishes.
                        await loader.Progress.ProgressTo(percent, 150, Easing.SinOut);

                    }
                });

        public double Percent
        {
            get => (double)GetValue(PercentProperty);
            set => SetValue(PercentProperty, value);
        }

        /// <summary>
        /// Assigned in Init and targeted by the Percent change callback.
        /// </summary>
        private ProgressBar Progress { get; set; }

        /// <summary>
        /// spinnerSize is passed to the base constructor twice, so it sets both the text size and
        /// the spinner size.
        /// </summary>
        public ProgressLoaderView(string initialMessage, double spinnerSize, Color spinnerColor, Color textColor) :
            base(initialMessage, spinnerSize, spinnerSize, spinnerColor, textColor)
        {
            SpinnerSize = spinnerSize;
        }

        protected override void Init()
        {
            Stack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Bindings below resolve against this view's own properties.
            BindingContext = this;

            ActivityIndicator spinner = new ActivityIndicator
            {
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            spinner.SetBinding(ActivityIndicator.ColorProperty, "SpinnerColor");
            spinner.SetBinding(ActivityIndicator.WidthRequestProperty, "SpinnerSizeProperty");
            spinner.SetBinding(ActivityIndicator.HeightRequestProperty, "SpinnerSizeProperty");

            Stack.Children.Add(spinner);

            var textMessageLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            textMessageLabel.SetBinding(Label.TextProperty, "Text");
            textMessageLabel.SetBinding(Label.TextColorProperty, "TextColor");
            textMessageLabel.SetBinding(Label.FontSizeProperty, "TextSize");

            Stack.Children.Add(textMessageLabel);

            // The bar stretches across the card, with side margins matching the action button in
            // ActionableLoaderView.
            Progress = new ProgressBar
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(20, 5)
            };

            // The outer stack places the spinner and message group above the progress bar.
            Content = new StackLayout
            {
                Children =
                {
                    Stack,
                    Progress
                }
            };
        }
    }
}
