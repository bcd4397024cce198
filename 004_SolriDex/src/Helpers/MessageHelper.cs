/*
 * Shows short or long toast messages. On Android it uses the registered IMessage service;
 * elsewhere it uses Acr.UserDialogs with a chosen position and background colour. Both public
 * methods resolve a default colour first, so the private Toast always receives a concrete value.
 */
using Acr.UserDialogs;
using System.Drawing;
using SolriDex.Controls.Interface;
using Xamarin.Forms;
using Color = System.Drawing.Color;

namespace SolriDex.Helpers
{
    public static class MessageHelper
    {
        public static void ShortToast(string text, ToastPosition position = ToastPosition.Bottom, Color? iosColor = null)
        {
            // GetIosColor never returns null, so reading Value on the next line cannot throw.
            iosColor = GetIosColor(iosColor);
            Toast(text, ToastLengths.Short, position, iosColor.Value);
        }

        public static void LongToast(string text, ToastPosition position = ToastPosition.Bottom, Color? iosColor = null)
        {
            iosColor = GetIosColor(iosColor);
            Toast(text, ToastLengths.Long, position, iosColor.Value);
        }

        private static void Toast(string text, ToastLengths duration, ToastPosition iosTostPosition, Color iosColor)
        {
            // On Android the position and colour arguments are ignored; only the duration chooses
            // between ShortAlert and LongAlert.
            if (Device.RuntimePlatform == Device.Android)
            {
                switch (duration)
                {
                    case ToastLengths.Short:
                        DependencyService.Get<IMessage>()?.ShortAlert(text);
                        break;
                    case ToastLengths.Long:
                        DependencyService.Get<IMessage>()?.LongAlert(text);
                        break;
                }
            }
            else
            {
                var config = new ToastConfig(text);
                // Durations are in milliseconds: 3000 for Short and 6000 for Long.
                config.SetDuration(duration == ToastLengths.Short ? 3000 : 6000);
                config.SetBackgroundColor(iosColor);
                config.SetPosition(iosTostPosition);

                UserDialogs.Instance.Toast(config);
            }
        }

        private static Color GetIosColor(Color? color)
        {
            // The default background is black with alpha 180 of 255, roughly 70 percent opaque.
            if (color == null)
                color = Color.FromArgb(180, 0, 0, 0);

            return color.Value;
        }

        private enum ToastLengths
        {
            Short = 0,
            Long = 1
        }
    }
}
