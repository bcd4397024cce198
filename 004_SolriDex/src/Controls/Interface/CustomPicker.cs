using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using SolriDex.Models;
using SolriDex.Helpers;
using SolriDex.Pages;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace SolriDex.Controls.Interface
{
    /// <summary>
    /// Grid that stacks an outline box, an inset interior box, a borderless picker and a
    /// placeholder label in the first cell, with the dropdown icon in an auto-width second column.
    /// </summary>
    public class CustomPicker : Grid
    {
        #region Properties

        /// <summary>
        /// Default rounding is 5 on iOS and 0 elsewhere. A change is applied to both boxes so the
        /// outline and the interior keep the same corners.
        /// </summary>
        public readonly BindableProperty CornerRadiusProperty = BindableProperty.Create("CornerRadius", typeof(double), typeof(CustomPicker), (Device.RuntimePlatform == "iOS" ? 5.0 : 0.0),
            propertyChanged: (b, o, n) =>
            {
                if (b is CustomPicker sender && n is double value) { sender.OutlineBox.CornerRadius = value; sender.InteriorBox.CornerRadius = value; }
            });

        public readonly BindableProperty OutlineColorProperty = BindableProperty.Create(nameof(OutlineColor), typeof(Color), typeof(CustomPicker), StyleHelper.GetDefaultColor("MediumGray"));

        public Color OutlineColor
        {
            get => (Color)GetValue(OutlineColorProperty);
            set => SetValue(OutlineColorProperty, value);
        }

        public readonly BindableProperty InternalColorProperty = BindableProperty.Create(nameof(InternalColor), typeof(Color), typeof(CustomPicker), StyleHelper.GetDefaultColor("White"));

        public Color InternalColor
        {
            get => (Color)GetValue(InternalColorProperty);
            set => SetValue(InternalColorProperty, value);
        }

        public readonly BindableProperty BorderThicknessProperty = BindableProperty.Create(nameof(BorderThickness), typeof(double), typeof(CustomPicker), 1.0);

        public double BorderThickness
        {
            get => (double)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        public readonly BindableProperty ImageIconSourceProperty = BindableProperty.Create(nameof(ImageIconSource), typeof(string), typeof(CustomPicker), "angleDown.png");

        public string ImageIconSource
        {
            get => (string)GetValue(ImageIconSourceProperty);
            set => SetValue(ImageIconSourceProperty, value);
        }

        public readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(CustomPicker), "Select",
            propertyChanged: (b, o, n) => { });

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        /// <summary>
        /// Disabling also drops the whole control to half opacity, so the label, icon and border
        /// look greyed along with the picker.
        /// </summary>
        public readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(CustomPicker), true,
            propertyChanged: (b, o, n) =>
            {
                if (b is CustomPicker sender)
                {
                    bool value = (bool)n;
                    sender._Picker.IsEnabled = value;
                    sender.Opacity = (value ? 1 : 0.5);
                }
            });

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }
      

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        protected Picker _Picker { get; set; }
      
        protected Label _Label { get; set; }

        /// <summary>
        /// Passes straight through to the inner picker, where -1 means nothing is selected.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return _Picker.SelectedIndex;
            }
            set
            {
                _Picker.SelectedIndex = value;
            }
        }

        private RoundableBoxView OutlineBox { get; set; }

        private RoundableBoxView InteriorBox { get; set; }

        #endregion

        #region Constructor
        public CustomPicker()
        {
            //Initialize all of the different controls.
            _Picker = new BorderlessPicker()
            {
                BindingContext = this,
                Margin = new Thickness(10, 0, 20, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // On iOS the selection is committed only when the wheel is dismissed, so index changes
            // fire once per choice rather than while scrolling.
            iOSSpecific.Picker.SetUpdateMode(_Picker.On<iOS>(), iOSSpecific.UpdateMode.WhenFinished);
            // The picker's binding context is this control, so its height follows this control's
            // HeightRequest.
            _Picker.SetBinding(HeightRequestProperty, "HeightRequest");
            // Binding to itself lets the child bindings below resolve this control's own
            // properties by name.
            this.BindingContext = this;

            this.ColumnDefinitions = new ColumnDefinitionCollection() {
                new ColumnDefinition() { Width = GridLength.Star },
                new ColumnDefinition() { Width = GridLength.Auto }
            };

            this.RowDefinitions = new RowDefinitionCollection() {
                new RowDefinition() { Height = GridLength.Star },
            };

            // Platform default height: 40 on iOS, 47 elsewhere.
            this.HeightRequest = Device.RuntimePlatform == "iOS" ? 40 : 47;

            // The radius is copied here because a bindable property's change callback does not run
            // for its default value.
            OutlineBox = new RoundableBoxView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = this.CornerRadius
            };
            // Children added later draw on top, so the order of adds sets the layering: outline,
            // interior, picker, label.
            this.Children.Add(OutlineBox, 0, 0);
            OutlineBox.SetBinding(RoundableBoxView.BackgroundColorProperty, "OutlineColor");

            InteriorBox = new RoundableBoxView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = this.CornerRadius
            };
            this.Children.Add(InteriorBox, 0, 0);
            InteriorBox.SetBinding(RoundableBoxView.BackgroundColorProperty, "InternalColor");
            // The interior is inset by BorderThickness, so the outline box shows only as a ring of
            // that width. With a thickness of 1, a 1-unit border remains.
            InteriorBox.SetBinding(RoundableBoxView.MarginProperty, "BorderThickness");

            // Both boxes span the icon column as well, so the border wraps the icon.
            SetColumnSpan(OutlineBox, 2);
            SetColumnSpan(InteriorBox, 2);
            
            //Add the Picker.
            this.Children.Add(_Picker, 0, 0);
            // The picker spans both columns, so a tap on the icon area also opens it.
            Grid.SetColumnSpan(_Picker, 2);

            //Add the Label.
            _Label = new Label() { VerticalOptions = LayoutOptions.Center, Margin = new Thickness(5, 0), LineBreakMode = LineBreakMode.TailTruncation, InputTransparent = true };
            // The placeholder is read once, here. The label is input-transparent, so taps reach
            // the picker beneath it.
            _Label.Text = this.Placeholder;
            this.Children.Add(_Label, 0, 0);

            //Add the ImageIcon.
            var imageIcon = new Image() { VerticalOptions = LayoutOptions.Center, HeightRequest = 15, WidthRequest = 15, Margin = new Thickness(5, 0), InputTransparent = true };
            // The icon is input-transparent, so taps pass through to the picker.
            this.Children.Add(imageIcon, 1, 0);
            imageIcon.SetBinding(Image.SourceProperty, "ImageIconSource");
        }
        #endregion
    }
}
