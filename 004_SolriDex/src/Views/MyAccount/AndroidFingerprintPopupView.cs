/*
 * Builds a full-screen fingerprint prompt entirely in code. A close icon sits at the top, with a
 * centred fingerprint circle and two labels below it, and an optional "Use Password" button. The
 * view does no scanning itself; it only reports how the user dismissed it, through Cancelled.
 * Cancelled receives false from the close icon and true from the password button. The host must
 * assign Cancelled before the user interacts, because both paths use a null-conditional invoke and
 * do nothing while it is null.
 */
using CustomAlertDialogs;
using System;
using Xamarin.Forms;
using SolriDex.Helpers;
using SolriDex.Controls.Interface;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;

namespace SolriDex.Views.MyAccount
{
    public class AndroidFingerprintPopupView : ContentView
    {
        /// <summary>
        /// The flag tells the handler whether the user asked for password entry instead of the
        /// fingerprint.
        /// </summary>
        public delegate void SendResultEventHandler(bool usePassword);
        /// <summary>
        /// A settable delegate property rather than an event, so assigning it replaces any earlier
        /// handler instead of adding to it.
        /// </summary>
        public SendResultEventHandler Cancelled { get; set; }

        public AndroidFingerprintPopupView(bool allowAndroidPasswordEntry)
        {
            HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
            VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;

            BackgroundColor = StyleHelper.GetDefaultColor("PrimaryDarker");            

            #region XButton

            var closeButton = new ContentView()
            {
                Padding = 10,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Start,
                Content = new Image()
                {
                    Source = "closeIcon2.png",
                    WidthRequest = 30,
                    Opacity = 0.5,
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.Start
                }
            };
            // The tap is attached to the padded ContentView rather than the Image, so the 10-unit
            // padding enlarges the touch area around the 30-wide icon.
            var tapCloseButtonGestureRecognizer = new TapGestureRecognizer();
            tapCloseButtonGestureRecognizer.NumberOfTapsRequired = 1;
            tapCloseButtonGestureRecognizer.Command = new Command(() =>
            {
                // False means a plain dismissal with no request for the password fallback.
                Cancelled?.Invoke(false);
            });
            closeButton.GestureRecognizers.Add(tapCloseButtonGestureRecognizer);

            #endregion

            #region Circle Indicator

            var indicatorFrame = new Frame
            {
                WidthRequest = 150,
                HeightRequest = 150,
                CornerRadius = 95,
                BackgroundColor = StyleHelper.GetDefaultColor("PrimaryDark"),
                Margin = new Thickness(30,0),
                HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,                
                Content = new Image()
                {
                    Source = "fingerprintWhite.png",
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.Center
                }
            };

            #endregion

            #region Texts

            var texts = new StackLayout()
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                Padding = 20,
                Children =
                {
                    new Label()
                    {
                        Text = "Scan Fingerprint",
                        FontSize = 18,
                        TextColor = Xamarin.Forms.Color.White,
                        HorizontalTextAlignment = TextAlignment.Center
                    },
                    new Label()
                    {
                        Text = "Use your fingerprint to verify your identity in order to complete your checkout",
                        TextColor = Xamarin.Forms.Color.White,
                        HorizontalTextAlignment = TextAlignment.Center,
                        Opacity = .7
                    }
                }
            };

            #endregion

            // Groups the circle and the labels so that CenterAndExpand centres them in the space
            // left below the close icon; the optional password button is appended here so it
            // appears under the labels.
            var circleIndicatorCont = new StackLayout()
            {
                Children = { indicatorFrame, texts },
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // Despite its name, this is the root layout: the close icon at the top, followed by
            // the centred content.
            var footerButtons = new StackLayout()
            {
                Children = { closeButton, circleIndicatorCont },
                VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand
            };

            #region Buttons

            // Without this flag no button is added, and the close icon is the only way to leave
            // the prompt.
            if (allowAndroidPasswordEntry)
            {
                var okButton = new CustomButton
                {
                    Text = "Use Password",
                    Style = StyleHelper.GetStyle("ButtonPrimary"),
                    Margin = 20
                };
                okButton.Clicked += (object sender, EventArgs args) =>
                {
                    // True asks the host to switch to password entry.
                    Cancelled?.Invoke(true);
                };
                circleIndicatorCont.Children.Add(okButton);
            }

            #endregion

            Content = footerButtons;
        }
    }
}
