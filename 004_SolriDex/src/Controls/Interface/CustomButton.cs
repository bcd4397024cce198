using Xamarin.Forms;

namespace SolriDex.Controls.Interface
{
    /// <summary>
    /// Button whose corners follow CustomCornerRadius. None squares all corners here; Left and
    /// Right, which round one side only, are left to the platform renderers.
    /// </summary>
    public class CustomButton : Button
    {
        /// <summary>
        /// Leaving None clears the local CornerRadius, so the style's radius applies again.
        /// </summary>
        public static readonly BindableProperty CustomCornerRadiusProperty = BindableProperty.Create(
            propertyName: nameof(CustomCornerRadius),
            returnType: typeof(RadiusType),
            declaringType: typeof(CustomButton),
            defaultValue: RadiusType.Normal,
            propertyChanged: (b, o, n) =>
            {
                if (b is CustomButton button)
                {
                    if ((RadiusType)n == RadiusType.None)
                    {
                        button.CornerRadius = 0;
                    }
                    else if ((RadiusType)o == RadiusType.None)
                    {
                        button.ClearValue(CornerRadiusProperty);
                    }
                }
            });

        public RadiusType CustomCornerRadius
        {
            get { return (RadiusType)GetValue(CustomCornerRadiusProperty); }
            set { SetValue(CustomCornerRadiusProperty, value); }
        }
    }
}
