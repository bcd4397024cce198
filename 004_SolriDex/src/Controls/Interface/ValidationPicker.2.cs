using System;
using Xamarin.Forms;

namespace SolriDex.Controls.Interface
{
    /// <summary>
    /// Picker that reports its own validity. CustomValidation decides when it is set; otherwise the
    /// picker is valid once any item is selected.
    /// </summary>
    public class ValidationPicker<T> : CustomPicker<T>, IValidationInput
    {
        #region IValidationInput Properties

        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label),
            typeof(Label), typeof(ValidationPicker<T>),
            null, BindingMode.TwoWay);

        public Label Label { get => (Label)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public static readonly BindableProperty ValidationTextProperty = BindableProperty.Create(nameof(ValidationText),
            typeof(string), typeof(ValidationPicker<T>), null, BindingMode.TwoWay);

        public string ValidationText { get => (string)GetValue(ValidationTextProperty); set => SetValue(ValidationTextProperty, value); }
        public static readonly BindableProperty CustomValidationProperty = BindableProperty.Create(nameof(CustomValidation),
            typeof(Func<object, bool>), typeof(ValidationPicker<T>), null, BindingMode.TwoWay);

        public Func<object, bool> CustomValidation { get => (Func<object, bool>)GetValue(CustomValidationProperty); set => SetValue(CustomValidationProperty, value); }
        #endregion

        public ValidationPicker(Func<T, string> fullObjectDisplayTextModifier = null, Func<T, string> labelFullObjectDisplayTextModifier = null) : base(fullObjectDisplayTextModifier, labelFullObjectDisplayTextModifier)
        {
        }

        public bool IsValid()
        {
            if (CustomValidation != null)
            {
                // The custom check gets the selected item as object. This is null when nothing is
                // picked, so the delegate must accept null.
                return CustomValidation(_Picker.SelectedItem);
            }

            // SelectedIndex is -1 when nothing is selected.
            return _Picker.SelectedIndex >= 0;
        }

        public void FocusInput()
        {
            _Picker.Focus();
        }
    }
}
