/*
 * Adds IValidationInput support to a bordered entry: bindable Label, ValidationText and
 * CustomValidation values, a validity check on the entered text and a way to focus the field.
 */
using System;
using Xamarin.Forms;
using SolriDex.Models;
namespace SolriDex.Controls.Interface
{
    public class ValidationBorderedEntry : BorderedEntry, IValidationInput
    {
        /// <summary>
        /// The Label and ValidationText values are only held for callers of IValidationInput;
        /// IsValid reads neither.
        /// </summary>
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(
            propertyName: "Label",
            returnType: typeof(Label),
            declaringType: typeof(ValidationBorderedEntry),
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ValidationTextProperty =
            BindableProperty.Create(
            propertyName: "ValidationText",
            returnType: typeof(string),
            declaringType: typeof(ValidationBorderedEntry),
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Defaults to null, which makes IsValid fall back to the built-in non-empty check.
        /// </summary>
        public static readonly BindableProperty CustomValidationProperty =
            BindableProperty.Create(
            propertyName: "CustomValidation",
            returnType: typeof(Func<object, Boolean>),
            declaringType: typeof(ValidationBorderedEntry),
            defaultBindingMode: BindingMode.OneWay);

        public Label Label
        {
            get { return (Label)GetValue(ValidationBorderedEntry.LabelProperty); }
            set { SetValue(ValidationBorderedEntry.LabelProperty, value); }
        }

        public String ValidationText
        {
            get { return (string)GetValue(ValidationBorderedEntry.ValidationTextProperty); }
            set { SetValue(ValidationBorderedEntry.ValidationTextProperty, value); }
        }

        public Func<object, Boolean> CustomValidation
        {
            get { return (Func<object, Boolean>)GetValue(ValidationBorderedEntry.CustomValidationProperty); }
            set { SetValue(ValidationBorderedEntry.CustomValidationProperty, value); }
        }

        /// <summary>
        /// A set CustomValidation decides alone and receives Text as an object, so the delegate
        /// must cast it back to string. Otherwise the entry is valid exactly when the IsNullOrEmpty
        /// extension reports false for Text.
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
