/*
 * Makes a borderless entry usable as an IValidationInput by exposing bindable Label,
 * ValidationText and CustomValidation values. It also checks the typed text for validity and
 * focuses itself on request.
 */
using System;
using Xamarin.Forms;
using SolriDex.Models;

namespace SolriDex.Controls.Interface
{
    public class ValidationBorderlessEntry : BorderlessEntry , IValidationInput
    {
        /// <summary>
        /// Label and ValidationText are kept as bindable values for code that works through
        /// IValidationInput; nothing in this class consults them.
        /// </summary>
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(
            propertyName: "Label",
            returnType: typeof(Label),
            declaringType: typeof(ValidationBorderlessEntry),
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ValidationTextProperty =
            BindableProperty.Create(
            propertyName: "ValidationText",
            returnType: typeof(string),
            declaringType: typeof(ValidationBorderlessEntry),
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// When left unset it stays null, and IsValid uses its default rule instead.
        /// </summary>
        public static readonly BindableProperty CustomValidationProperty =
            BindableProperty.Create(
            propertyName: "CustomValidation",
            returnType: typeof(Func<object,Boolean>),
            declaringType: typeof(ValidationBorderlessEntry),
            defaultBindingMode: BindingMode.OneWay);

        public Label Label
        {
            get { return (Label)GetValue(ValidationBorderlessEntry.LabelProperty); }
            set { SetValue(ValidationBorderlessEntry.LabelProperty, value); }
        }

        public String ValidationText
        {
            get { return (string)GetValue(ValidationBorderlessEntry.ValidationTextProperty); }
            set { SetValue(ValidationBorderlessEntry.ValidationTextProperty, value); }
        }

        public Func<object,Boolean> CustomValidation
        {
            get { return (Func<object,Boolean>)GetValue(ValidationBorderlessEntry.CustomValidationProperty); }
            set { SetValue(ValidationBorderlessEntry.CustomValidationProperty, value); }
        }

        /// <summary>
        /// When CustomValidation is present, its result is returned as is, with the current Text
        /// passed in as an object. With no delegate, any text for which IsNullOrEmpty is false
        /// counts as valid.
        /// </summary>
        public Boolean IsValid()
        {

            if (CustomValidation != null)
            {
                return CustomValidation(Text);
            }
            else
            {
                return !Text.IsNullOrEmpty();
            }
        }

        public void FocusInput()
        {
            this.Focus();
        }
    }
}
