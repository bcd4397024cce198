using System;
using System.Collections.Generic;
using System.Linq;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Pages
{
    /// <summary>
    /// Base of the step by step flows: a row of step names, a progress bar, and below them a loader
    /// until the subclass fills ViewList and starts the carousel of one view per step. Step is the
    /// step shown and MaxStep the furthest step reached.
    /// </summary>
    public abstract class CarouselBasePage : FirebaseContentPage
    {
        #region Properties
        protected int Step { get; set; }
        protected int MaxStep { get; private set; }
        protected bool Finished { get; set; }
        protected ProgressBar Progress { get; set; }
        protected List<View> ViewList { get; set; }
        protected CarouselLayout StepCarousel { get; set; }
        protected StackLayout MainContentLayout { get; set; }
        protected LoadingLayout Loader { get; set; }
        private List<Label> StepLabels { get; set; }
        #endregion

        public CarouselBasePage(string title, string className, IEnumerable<string> stepNames, string loaderText) : base(title, className)
        {
            Title = title;

            StepLabels = stepNames.Select(name => new Label
            {
                Text = name,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            }).ToList();

            var stepHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5, 10)
            };
            StepLabels.ForEach(label => stepHeader.Children.Add(label));

            Progress = new CustomProgressBar
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            Loader = new LoadingLayout(loaderText);

            MainContentLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    Loader
                }
            };

            Content = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    stepHeader,
                    Progress,
                    MainContentLayout
                }
            };

            UpdateStep(0);
        }

        #region Steps
        /// <summary>
        /// Goes back to any earlier step, or forward up to the furthest step reached.
        /// </summary>
        protected virtual void SetStep(int step)
        {
            if (step >= 0 && step <= MaxStep)
            {
                UpdateStep(step);
            }
        }

        /// <summary>
        /// Called once the shown step has handed on its data, so it moves on without the checks of
        /// SetStep.
        /// </summary>
        protected void NextStep()
        {
            UpdateStep(Step + 1);
        }

        /// <summary>
        /// Shows the step without any checks and records it as reached.
        /// </summary>
        protected void UpdateStep(int step)
        {
            Step = step;
            MaxStep = Math.Max(MaxStep, step);

            for (var i = 0; i < StepLabels.Count; i++)
            {
                StepLabels[i].FontAttributes = i == step ? FontAttributes.Bold : FontAttributes.None;
                StepLabels[i].TextColor = StyleHelper.GetDefaultColor(i == step ? Colors.Primary : Colors.TextGray);
            }

            Progress.Progress = (step + 1) / (double)StepLabels.Count;
            StepCarousel?.SetSelectedIndex(step);
        }

        /// <summary>
        /// Makes the name of a step, counted from 1, ask for that step through SetStep when
        /// tapped.
        /// </summary>
        protected void AddStepClick(int stepNumber)
        {
            StepLabels[stepNumber - 1].GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() => SetStep(stepNumber - 1))
            });
        }
        #endregion

        #region Carousel
        /// <summary>
        /// Shows ViewList in a carousel under the loader. A swipe asks for its step through SetStep,
        /// like a tap on the step name, and a move that SetStep refuses is undone.
        /// </summary>
        protected void InitCarousel(bool animate)
        {
            StepCarousel = new CarouselLayout(animate)
            {
                ItemsSource = ViewList,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            StepCarousel.SelectedIndexChanged += (carousel, eventArgs) =>
            {
                SetStep(eventArgs.NewIndex);
                StepCarousel.SetSelectedIndex(Step);
            };

            MainContentLayout.Children.Add(StepCarousel);
        }
        #endregion
    }
}
