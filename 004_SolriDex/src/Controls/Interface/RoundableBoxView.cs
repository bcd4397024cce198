/*
 * Adds a bindable CornerRadius to a Xamarin.Forms BoxView, defaulting to 0.0 with one-way binding;
 * the class itself only stores the value.
 */
using Xamarin.Forms;

namespace SolriDex.Controls.Interface
{
    public class RoundableBoxView : BoxView
    {
        /// <summary>
        /// The default is written as 0.0 because it must match the double return type.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(
            propertyName: "CornerRadius",
            returnType: typeof(double),
            declaringType: typeof(RoundableBoxView),
            defaultValue: 0.0,
            defaultBindingMode: BindingMode.OneWay);

        public double CornerRadius
        {
            get => (double)this.GetValue(RoundableBoxView.CornerRadiusProperty);
            set => SetValue(RoundableBoxView.CornerRadiusProperty, value);
        }
    }
}
