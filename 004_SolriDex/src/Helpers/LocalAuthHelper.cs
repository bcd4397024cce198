using CustomAlertDialogs;
using Rg.Plugins.Popup.Pages;
using System;
using SolriDex.Models;
using SolriDex.Views.MyAccount;
using Xamarin.Forms;

namespace SolriDex.Helpers
{
    public static class LocalAuthHelper
    {
        public enum LocalAuthType
        {
            None = 0, // local auth isn't available
            Passcode = 1, // android only (touchid on ios covers passcode for device)
            TouchId = 2, // ios or android
            FaceId = 3, //ios only (IPhone X and Os > 11.3)
        }

        /// <summary>
        /// Labels shown to the user; TouchId shows "Touch ID" on iOS and "Fingerprint
        /// Authentication" on other platforms.
        /// </summary>
        private static class Strings
        {
            public const string Passcode = "Device Password";
            public const string TouchID = "Touch ID";
            public const string Fingerprint = "Fingerprint Authentication";
            public const string FaceID = "Face ID";

            public const string UnlockWithPasscode = "Unlock your device password with";
            public const string UnlockWithTouchID = "Unlock your Touch ID with";
            public const string UnlockWithFaceID = "Unlock your Face ID with";
        }

        private static class SvgLibrary
        {
            /// <summary>
            /// Identifiers passed to the icon display; they are keys, not numeric values.
            /// </summary>
            public const string LockIcon = "10";
            public const string TouchIdIcon = "12";
            public const string FaceIdIcon = "13";
        }

        /// <summary>
        /// gets the text to display in window to explain what the user is authenticating against
        /// </summary>
        /// <returns></returns>
        public static string GetLocalAuthLabelText()
        {
            // Returns an empty string when local auth is unavailable or no ILocalAuth
            // implementation is registered.
            switch (GetLocalAuthType())
            {
                case LocalAuthType.Passcode:
                    return Strings.Passcode;
                case LocalAuthType.TouchId:
                    return Device.RuntimePlatform == Device.iOS ? Strings.TouchID : Strings.Fingerprint;
                case LocalAuthType.FaceId:
                    return Strings.FaceID;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// gets the icon to display with the local auth authentication method
        /// </summary>
        /// <returns></returns>
        public static string GetLocalAuthIcon()
        {
            switch (GetLocalAuthType())
            {
                case LocalAuthType.Passcode:
                    return SvgLibrary.LockIcon;
                case LocalAuthType.TouchId:
                    return SvgLibrary.TouchIdIcon;
                case LocalAuthType.FaceId:
                    return SvgLibrary.FaceIdIcon;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets the text content to display with the unlock button
        /// </summary>
        /// <returns></returns>
        public static string GetLocalAuthUnlockText()
        {
            switch (GetLocalAuthType())
            {
                case LocalAuthType.Passcode:
                    return Strings.UnlockWithPasscode;
                case LocalAuthType.TouchId:
                    return Strings.UnlockWithTouchID;
                case LocalAuthType.FaceId:
                    return Strings.UnlockWithFaceID;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Cancels the currently running Authentication
        /// </summary>
        public static void Cancel()
        {
            DependencyService.Get<ILocalAuth>()?.Cancel();
        }

        /// <summary>
        /// Prompts the user for authentication
        /// on android, the view records whether the user has clicked 'Account Password' on the popup, we ignore this as we'll open the popup ourselves
        /// on iOS, it will open the popup with email - this might not be desired behavior
        /// 
        /// a use case for local auth where device asks for the password instead might be biometrics for starting up the app when the device was shutdown and opened back up again
        /// </summary>
        /// <param name="onSuccess">Action to run when one of the following three conditions are met: 1) the user is successfully authenticated 2) the user successfully enters their email/password as a substitute for the local auth 3) the user closes the saved email/password modal and a successful login has occurred</param>
        /// <param name="onFailure">Action to run when user cancels all prompts or fails a log in attempt</param>
        /// <param name="always">Action that occurs reguardless if user was successful or not</param>
        /// <param name="allowAndroidPasswordEntry">Used if we want the override to use the local auth transaction to allow the user to enter password instead. --- Note* if false, then the external popup won't close w/o successful login</param>
        public static async void Authenticate(Action onSuccess, Action onFailure, Action always, bool allowAndroidPasswordEntry = true)
        {
            // there is an android issue where we can't cancel out of the fingerprint request that is being processed internally and when GOING BACK to the app, the app freezes while it processes the local auth
            // so instead of passing to the DS directly, we need to open up our own popup, and let it do the waiting
            // on ios, it seems to silently stutter
            if (Device.RuntimePlatform != Device.iOS)
            {
                // The popup keeps the fingerprint request cancellable, so leaving the app does not
                // hang while the request is still running.
                var popupView = new AndroidFingerprintPopupView(allowAndroidPasswordEntry);
                var dialog = popupView.GetAlertDialog();

                // add an android specific override to the onDisappear (@see views/AndroidFingerprintPopupView)
                popupView.Cancelled += async usePassword =>
                {
                    // cancel the fingerprint since the dialog is leaving
                    Cancel();

                    // The popup is removed before the login dialog opens, so the two dialogs never
                    // stack.
                    await PopupHelper.RemovePopup(dialog);

                    // if user chose to use passcode, then open up account modal
                    // ties in with Android fingerprint being silent if it fails instead (@see ExternalFingerprintRequest.cs - it won't call the fail action even though it calls that action right after if (!isAvailable))
                    if (usePassword)
                    {
                        // The password path reports its own success or failure and always; the
                        // fingerprint callback below is not used for this outcome.
                        if(await AccountHelper.OpenLoginDialogBool())
                            onSuccess?.Invoke();
                        else
                            onFailure?.Invoke();

                        always?.Invoke();
                    }

                };

                // The popup must be showing before the platform request starts, so the user can
                // cancel it.
                await PopupHelper.AddPopup(dialog);

                DependencyService.Get<ILocalAuth>()?.Authenticate(onSuccess, onFailure, async () =>
                {
                    // always runs before the popup is removed, so callers see completion even if
                    // the removal fails.
                    always?.Invoke();

                    await PopupHelper.RemovePopup(dialog);
                });

                // we need to let the popup remain open until it is closed by the user so we can call cancel on the local auth
                // this needs to be the last line of the code that this runs, or it will block executing the rest of the code in the parent method
                await dialog.PageClosedTask;

                // Ensures the platform request is stopped whenever the popup closes, however it
                // closed.
                Cancel();
            }
            else
            {
                // iOS uses the system prompt directly, with no custom popup.
                DependencyService.Get<ILocalAuth>()?.Authenticate(onSuccess, onFailure, always);
            }
        }

        /// <summary>
        /// Gets the enum value representing the device's LocalAuth type
        /// </summary>
        /// <returns></returns>
        private static LocalAuthType GetLocalAuthType()
        {
            // Falls back to None when no platform implementation is registered.
            return DependencyService.Get<ILocalAuth>()?.GetLocalAuthType() ?? LocalAuthType.None;
        }

        /// <summary>
        /// Checks whether this device is in a state to use this functionality
        /// </summary>
        /// <returns></returns>
        public static bool IsLocalAuthAvailable()
        {
            var t = GetLocalAuthType();
            // Passcode counts as unavailable, so only fingerprint or face unlock enable this
            // feature.
            return t != LocalAuthType.None && t != LocalAuthType.Passcode;
        }
    }
}
