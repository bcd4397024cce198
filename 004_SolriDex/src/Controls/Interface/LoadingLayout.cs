/*
 * Builds a centered loading indicator from optional text, sizes and colors, assigning each given
 * value before calling the base class's Init so that setup sees them.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Controls.Interface
{
    public class LoadingLayout : LoadingLayoutBase
    {
        public LoadingLayout()
        {
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            Init();
        }
        public LoadingLayout(string text)
        {
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            Text = text;
            Init();
        }
        /// <summary>
        /// Uses one size for both text and spinner, e.g. size 20 gives TextSize 20 and SpinnerSize
        /// 20.
        /// </summary>
        public LoadingLayout(string text, double size = 30, Color spinnerColor = default, Color textColor = default)
            : this(text, size, size, spinnerColor, textColor)
        {
        }

        public LoadingLayout(string text, double textSize = 30, double spinnerSize = 30, Color spinnerColor = default, Color textColor = default)
        {
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            Text = text;
            TextSize = textSize;
            SpinnerSize = spinnerSize;
            // default(Color) stands for an omitted color, so the base class's color is kept rather
            // than overwritten.
            if (spinnerColor != default(Color))
            {
                SpinnerColor = spinnerColor;
            }
            if (textColor != default(Color))
            {
                TextColor = textColor;
            }
            Init();
        }
    }
}
