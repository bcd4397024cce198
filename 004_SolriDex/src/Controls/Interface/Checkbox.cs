using System;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Forms;

namespace SolriDex.Controls.Interface
{
    /// <summary>
    /// Square tick box. It is valid when ticked, so a required box such as accepting the terms
    /// fails validation until the user ticks it.
    /// </summary>
    public class Checkbox : ContentView, IValidationInput
    {
        public event SendEventHandler Toggled;

        public static readonly BindableProperty LabelProperty = BindableProperty.Create(
        propertyName: nameof(Label),
        returnType: typeof(Label),
        declaringType: typeof(Checkbox),
        defaultValue: null,
        defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ValidationTextProperty = BindableProperty.Create(
        propertyName: nameof(ValidationText),
        returnType: typeof(string),
        declaringType: typeof(Checkbox),
        defaultValue: null,
        defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty CustomValidationProperty = BindableProperty.Create(
        propertyName: nameof(CustomValidation),
        returnType: typeof(Func<object, bool>),
        declaringType: typeof(Checkbox),
        defaultValue: null,
        defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Every change, from a tap, from code or through a binding, redraws the box and raises
        /// Toggled.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(
        propertyName: nameof(IsToggled),
        returnType: typeof(bool),
        declaringType: typeof(Checkbox),
        defaultValue: false,
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (b, o, n) =>
        {
            if (b is Checkbox checkbox)
            {
                checkbox.UpdateBox();
                checkbox.Toggled?.Invoke(checkbox);
            }
        });

        public Label Label
        {
            get { return (Label)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public string ValidationText
        {
            get { return (string)GetValue(ValidationTextProperty); }
            set { SetValue(ValidationTextProperty, value); }
        }

        public Func<object, bool> CustomValidation
        {
            get { return (Func<object, bool>)GetValue(CustomValidationProperty); }
            set { SetValue(CustomValidationProperty, value); }
        }

        public bool IsToggled
        {
            get { return (bool)GetValue(IsToggledProperty); }
            set { SetValue(IsToggledProperty, value); }
        }

        private Frame Box { get; set; }
        private Label TickLabel { get; set; }

        /// <summary>
        /// A tap on the box toggles it.
        /// </summary>
        public Checkbox() : this(false)
        {
        }

        /// <summary>
        /// With parentHandlesTap the box ignores touches and lets them through to its row, which
        /// then toggles it, so a tap anywhere on the row toggles it once. Otherwise a tap on the
        /// box itself toggles it.
        /// </summary>
        public Checkbox(bool parentHandlesTap)
        {
            TickLabel = new Label
            {
                Text = "\u2713",
                FontSize = 14,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            Box = new Frame
            {
                WidthRequest = 20,
                HeightRequest = 20,
                Padding = 0,
                CornerRadius = 3,
                HasShadow = false,
                BorderColor = StyleHelper.GetDefaultColor(Colors.Primary),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Content = TickLabel
            };

            if (parentHandlesTap)
            {
                InputTransparent = true;
            }
            else
            {
                GestureRecognizers.Add(new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,
                    Command = new Command(() => IsToggled = !IsToggled)
                });
            }

            UpdateBox();
            Content = Box;
        }

        private void UpdateBox()
        {
            Box.BackgroundColor = IsToggled ? StyleHelper.GetDefaultColor(Colors.Primary) : Color.White;
            TickLabel.IsVisible = IsToggled;
        }

        /// <summary>
        /// A CustomValidation function, when set, receives IsToggled and decides alone; otherwise
        /// the box must be ticked.
        /// </summary>
        public bool IsValid()
        {
            if (CustomValidation != null)
            {
                return CustomValidation(IsToggled);
            }
            return IsToggled;
        }

        public void FocusInput()
        {
            Focus();
        }
    }
}
