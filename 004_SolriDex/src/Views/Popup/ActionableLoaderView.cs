/*
 * Builds a white loader card that shows a running spinner above a message label, with a full-width
 * primary button below them that runs a caller-supplied action. The constructor sets the inherited
 * loader properties for text, colors and size, builds the button from an ActionParam, and only
 * then calls Init. Init assembles the visual tree and places that button in it. The spinner and
 * label take their values through bindings against the view itself rather than through direct
 * assignment.
 */
using System;
using System.Collections.Generic;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Views.Popup
{
    public class ActionableLoaderView : LoadingLayoutBase
    {
        public ActionableLoaderView(string initialMessage, double size, Color spinnerColor, Color textColor, ActionParam actionParam)
        {
            Text = initialMessage;
            HorizontalOptions = LayoutOptions.CenterAndExpand;
            VerticalOptions = LayoutOptions.Center;
            BackgroundColor = Color.White;
            Margin = new Thickness(5);
            // One size value drives both the message font size and the spinner size.
            TextSize = size;
            SpinnerSize = size;
            Padding = new Thickness(20);

            // A default Color argument means "not supplied", so the base class's spinner color is
            // kept.
            if (spinnerColor != default(Color))
            {
                SpinnerColor = spinnerColor;
            }


            // The text color follows the same rule: a default Color leaves the inherited value
            // untouched.
            if (textColor != default(Color))
            {
                TextColor = textColor;
            }

            // The caller's Action is wrapped in a Command, so a tap on the button calls it with no
            // parameter.
            ActionButton = new CustomButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(20, 5),
                Text = actionParam.Title,
                Command = new Command(actionParam.Action),
                Style = StyleHelper.GetButtonStyle(ButtonStyles.ButtonPrimary)
            };

            // Init must run after ActionButton is assigned, because Init places ActionButton into
            // the content; called earlier, it would find the button still unset.
            Init();
        }

        /// <summary>
        /// Created in the constructor and consumed by Init; it is not exposed to callers.
        /// </summary>
        private CustomButton ActionButton { get; set; }

        protected override void Init()
        {
            Stack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Every binding path below resolves against this view's own properties, because the
            // view is its own binding context.
            BindingContext = this;

            ActivityIndicator spinner = new ActivityIndicator
            {
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            spinner.SetBinding(ActivityIndicator.ColorProperty, "SpinnerColor");
            spinner.SetBinding(ActivityIndicator.WidthRequestProperty, "SpinnerSizeProperty");
            spinner.SetBinding(ActivityIndicator.HeightRequestProperty, "SpinnerSizeProperty");

            Stack.Children.Add(spinner);

            var textMessageLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            textMessageLabel.SetBinding(Label.TextProperty, "Text");
            textMessageLabel.SetBinding(Label.TextColorProperty, "TextColor");
            textMessageLabel.SetBinding(Label.FontSizeProperty, "TextSize");

            Stack.Children.Add(textMessageLabel);

            // The outer stack places the spinner and message group above the action button.
            Content = new StackLayout
            {
                Children =
                {
                    Stack,
                    ActionButton
                }
            };
        }
    }


    /// <summary>
    /// Pairs the button caption with the callback that the loader's button runs.
    /// </summary>
    public class ActionParam
    {
        public ActionParam(string title, Action action)
        {
            this.Action = action;
            Title = title;
        }

        public Action Action { get; set; }

        public string Title { get; set; }
    }
}
