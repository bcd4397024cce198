/*
 * Gives two picker controls the IValidationInput members: a plain version and a generic version
 * over an item type T. Both keep bindable Label, ValidationText and CustomValidation values. Both
 * judge validity from the inner _Picker's selection and send focus to that inner _Picker rather
 * than to the wrapper. The generic version declares its properties with two-way default binding
 * and passes its two optional display-text delegates through to the generic base constructor.
 */
using System;
using Xamarin.Forms;
using SolriDex.Models;

namespace SolriDex.Controls.Interface
{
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
        /// CustomValidation, when set, is handed the selected item and decides alone. Otherwise any
        /// SelectedIndex of 0 or above counts as a selection, so a negative index such as -1 is
        /// invalid.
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

        public void FocusInput()
        {
            this._Picker.Focus();
        }
    }

    public class ValidationPicker<T> : CustomPicker<T>, IValidationInput
    {
        #region IValidationInput Properties

        /// <summary>
        /// Unlike the non-generic picker, these properties default to two-way binding, so a bound
        /// source can receive values set on the control.
        /// </summary>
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

        /// <summary>
        /// Both display-text delegates are optional and go to the CustomPicker&lt;T&gt; base
        /// unchanged; a null one is passed on as null.
        /// </summary>
        public ValidationPicker(Func<T, string> fullObjectDisplayTextModifier = null, Func<T, string> labelFullObjectDisplayTextModifier = null) : base(fullObjectDisplayTextModifier, labelFullObjectDisplayTextModifier)
        {
        }

        /// <summary>
        /// Same rule as the non-generic picker: the delegate sees _Picker.SelectedItem, and without
        /// a delegate only a non-negative SelectedIndex passes.
        /// </summary>
        public bool IsValid()
        {
            if (CustomValidation != null)
            {
                return CustomValidation(_Picker.SelectedItem);
            }

            return _Picker.SelectedIndex >= 0;
        }

        public void FocusInput()
        {
            _Picker.Focus();
        }
    }
}
