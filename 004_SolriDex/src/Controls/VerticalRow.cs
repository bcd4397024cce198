/*
 * Provides a Grid whose style, width and vertical layout options come from its own bindable
 * properties, which default to the medium-gray background style, a width of 1.0 and FillAndExpand.
 * These properties hide Grid's members of the same names. The constructor, and every later change
 * to one of the three, copy their current values onto the base Grid so that layout and rendering
 * follow them.
 */
using System.Runtime.CompilerServices;
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Controls.Interface
{
    public class VerticalRow : Grid
    {
        /// <summary>
        /// The default style is looked up once through StyleHelper, by the BackgroundMediumGray
        /// name, when the static fields initialize rather than per instance.
        /// </summary>
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style),
            typeof(Style), typeof(VerticalRow), StyleHelper.GetStyle(nameof(BackgroundStyles.BackgroundMediumGray)), BindingMode.TwoWay);

        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest),
            typeof(double), typeof(VerticalRow), 1.0, BindingMode.TwoWay);

        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions),
            typeof(LayoutOptions), typeof(VerticalRow), LayoutOptions.FillAndExpand, BindingMode.TwoWay);

        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        /// <summary>
        /// The hiding properties and Grid's own properties report changes under the same names, so
        /// a name match cannot tell them apart; either kind of change triggers the copy before the
        /// base handler runs.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(Style) || propertyName == nameof(WidthRequest) || propertyName == nameof(VerticalOptions))
            {
                UpdateBaseStyles();
            }

            base.OnPropertyChanged(propertyName);
        }
        public VerticalRow() :
            base()
        {
            // Without this call the base Grid would keep its own defaults until one of the three
            // properties is set.
            UpdateBaseStyles();
        }

        /// <summary>
        /// The base prefix sends each value to Grid's own property; without it these assignments
        /// would only reset the hiding properties declared here.
        /// </summary>
        private void UpdateBaseStyles()
        {
            base.Style = Style;
            base.WidthRequest = WidthRequest;
            base.VerticalOptions = VerticalOptions;
        }
    }
}
