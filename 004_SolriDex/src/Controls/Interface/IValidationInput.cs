/*
 * Describes an input tied to a label, with validation text and an optional custom predicate, that
 * can check itself and take focus; RadiusType lists radius options.
 */
using System;
using Xamarin.Forms;

namespace SolriDex.Controls.Interface
{
    public interface IValidationInput
    {
        Label Label { get; set; }
        string ValidationText { get; set; }
        Func<object, bool> CustomValidation { get; set; }

        bool IsValid();
        void FocusInput();
    }

    public enum RadiusType
    {
        Normal,
        None,
        Right,
        Left
    }
}
