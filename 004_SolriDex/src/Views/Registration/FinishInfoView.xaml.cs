/*
 * Builds the last registration step from two checkboxes, and the submit button raises
 * ContinueToNextStep once the step passes validation. Each checkbox is inserted into a container
 * from the XAML, and tapping that container flips the box. The step result is built from both
 * toggle states. If the terms checkbox fails the required check, a toast shows its validation
 * text.
 */
using System;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Models.Registration;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinishInfoView : ContentView, ICarouselStep<FinishInfoStepReturn>
    {
        public event SendResultEventHandler<FinishInfoStepReturn> ContinueToNextStep;
        private Controls.Interface.Checkbox TermsCheckbox { get; set; }
        private Controls.Interface.Checkbox OfferCheckbox { get; set; }

        public FinishInfoView()
        {
            InitializeComponent();

            // The offer box starts toggled on, so a user who never touches it is reported as opted
            // in.
            OfferCheckbox = new Controls.Interface.Checkbox(true)
            {
                Label = OfferLabel,
                IsToggled = true
            };

            // Index 0 puts the checkbox ahead of the container's existing children.
            OffersContainer.Children.Insert(0, OfferCheckbox);
            // The tap recognizer covers the whole container, so tapping anywhere in it, not just
            // the box, flips the state.
            OffersContainer.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() =>
                {
                    OfferCheckbox.IsToggled = !OfferCheckbox.IsToggled;
                })
            });

            TermsCheckbox = new Controls.Interface.Checkbox(true)
            {
                Label = TermsLabel,
                ValidationText = "You must accept the Terms and Conditions."
            };
            TermsAndConditionsStack.Children.Insert(0, TermsCheckbox);
            TermsAndConditionsStack.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() =>
                {
                    TermsCheckbox.IsToggled = !TermsCheckbox.IsToggled;
                })
            });

            SubmitButton.Clicked += SubmitButton_Clicked;
        }

        /// <summary>
        /// When validation fails nothing is raised and the user stays on this step.
        /// </summary>
        private void SubmitButton_Clicked(object sender, EventArgs e)
        {
            if (ValidateStep())
            {
                ContinueToNextStep?.Invoke(this, GetStepData());
            }
        }

        /// <summary>
        /// Reads both toggles at call time; for example, terms on and offers off gives AcceptTerms
        /// true and MarketingOptIn false.
        /// </summary>
        public FinishInfoStepReturn GetStepData()
        {
            return new FinishInfoStepReturn()
            {
                AcceptTerms = TermsCheckbox.IsToggled,
                MarketingOptIn = OfferCheckbox.IsToggled
            };
        }

        /// <summary>
        /// Only the terms checkbox is checked here, so the offer choice never blocks submission.
        /// </summary>
        public bool ValidateStep()
        {
            var result = ValidationHelper.CheckRequiredInput(TermsCheckbox);
            if (!result)
            {
                MessageHelper.ShortToast(TermsCheckbox.ValidationText);
            }

            return result;
        }
    }
}
