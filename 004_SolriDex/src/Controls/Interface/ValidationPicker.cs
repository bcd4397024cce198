using System;
using Xamarin.Forms;
using SolriDex.Models;
using SolriDex.Helpers.Validation;

namespace SolriDex.Controls.Interface
{
    /// <summary>
    /// This is a picker that reports validity based on the selection of its inner _Picker, not on
    /// any text.
    /// </summary>
    public class ValidationPicker : CustomPicker, IValidationInput
    {
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(
            propertyName: "Label",
            returnType: typeof(Label),
            declaringType: typeof(ValidationPicker),
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ValidationTextProperty =
            BindableProperty.Create(
            propertyName: "ValidationText",
            returnType: typeof(string),
            declaringType: typeof(ValidationPicker),
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty CustomValidationProperty =
            BindableProperty.Create(
            propertyName: "CustomValidation",
            returnType: typeof(Func<object, Boolean>),
            declaringType: typeof(ValidationPicker),
            defaultBindingMode: BindingMode.OneWay);

        public Label Label
        {
            get { return (Label)GetValue(ValidationPicker.LabelProperty); }
            set { SetValue(ValidationPicker.LabelProperty, value); }
        }

        public String ValidationText
        {
            get { return (string)GetValue(ValidationPicker.ValidationTextProperty); }
            set { SetValue(ValidationPicker.ValidationTextProperty, value); }
        }

        public Func<object, Boolean> CustomValidation
        {
            get { return (Func<object, Boolean>)GetValue(ValidationPicker.CustomValidationProperty); }
            set { SetValue(ValidationPicker.CustomValidationProperty, value); }
        }

        /// <summary>
        /// A CustomValidation function, when set, receives the selected item, which may be null
        /// when nothing is chosen. Otherwise the control is valid only when an item is selected;
        /// SelectedIndex is -1 when none is.
        /// </summary>
        public Boolean IsValid()
        {

            if (CustomValidation != null)
            {
                return CustomValidation(_Picker.SelectedItem);
            }
            else
            {
                return _Picker.SelectedIndex >= 0;
            }
        }

        /// <summary>
        /// Focus goes to the inner _Picker rather than to this wrapper, so the picker's own focus
        /// behaviour applies.
        /// </summary>
        public void FocusInput()
        {
            this._Picker.Focus();
        }
    }
}
