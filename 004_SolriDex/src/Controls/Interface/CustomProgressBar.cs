/*
 * Extends the stock progress bar with a bindable BarColor property, whose default is the colour
 * StyleHelper returns for the "Primary" key.
 */
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Controls.Interface
{
    public class CustomProgressBar : ProgressBar
    {
        public static BindableProperty BarColorProperty = BindableProperty.Create(nameof(BarColor), typeof(Color), typeof(CustomProgressBar), StyleHelper.GetDefaultColor("Primary"));

        public Color BarColor
        {
            get => (Color)GetValue(BarColorProperty);
            set => SetValue(BarColorProperty, value);
        }
    }
}
