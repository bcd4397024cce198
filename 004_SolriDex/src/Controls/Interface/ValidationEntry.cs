/*
 * Wraps a custom entry with the IValidationInput members: bindable Label, ValidationText and
 * CustomValidation properties, a text validity check and focusing.
 */
using System;
using Xamarin.Forms;
using SolriDex.Models;

namespace SolriDex.Controls.Interface
{
    public class ValidationEntry : CustomEntry , IValidationInput
    {
        /// <summary>
        /// All three bindable properties bind one way with a null default; only CustomValidation
        /// affects IsValid.
        /// </summary>
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(
            propertyName: "Label",
            returnType: typeof(Label),
            declaringType: typeof(ValidationEntry),
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ValidationTextProperty =
            BindableProperty.Create(
            propertyName: "ValidationText",
            returnType: typeof(string),
            declaringType: typeof(ValidationEntry),
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty CustomValidationProperty =
            BindableProperty.Create(
            propertyName: "CustomValidation",
            returnType: typeof(Func<object,Boolean>),
            declaringType: typeof(ValidationEntry),
            defaultBindingMode: BindingMode.OneWay);

        public Label Label
        {
            get { return (Label)GetValue(ValidationEntry.LabelProperty); }
            set { SetValue(ValidationEntry.LabelProperty, value); }
        }

        public String ValidationText
        {
            get { return (string)GetValue(ValidationEntry.ValidationTextProperty); }
            set { SetValue(ValidationEntry.ValidationTextProperty, value); }
        }

        public Func<object,Boolean> CustomValidation
        {
            get { return (Func<object,Boolean>)GetValue(ValidationEntry.CustomValidationProperty); }
            set { SetValue(ValidationEntry.CustomValidationProperty, value); }
        }

        /// <summary>
        /// A supplied CustomValidation gets Text boxed as object, and its answer is final. Without
        /// one, the fallback requires IsNullOrEmpty on Text to be false.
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

        /// <summary>
        /// Calls Focus on the entry itself rather than on any inner view.
        /// </summary>
        public void FocusInput()
        {
            this.Focus();
        }
    }
}
