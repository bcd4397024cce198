/*
 * Wraps Rg.Plugins.Popup navigation and Xamarin.Forms alerts behind static calls, so pages can
 * show alerts, push and remove popups, and run three kinds of loaders. Each loader kind keeps its
 * own open flag and popup reference in static state, so a Show must be followed by the matching
 * Hide before that kind can show again. InitializePopup turns popup views into dialogs, stores the
 * dialog back on the view and forwards its appearing and disappearing events;
 * RemovePopup(IPopupView) relies on that stored dialog. The class also builds platform-specific
 * header bars, the add-to-cart result popup and an awaitable text prompt.
 */
using Acr.UserDialogs;
using ApiModels;
using ApiModels2.Helpers;
using CustomAlertDialogs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SolriDex.Controls.Interface;
using SolriDex.Models;
using SolriDex.Models.Popup;
using SolriDex.Views.Popup;
using SolriDex.Views.Products;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SolriDex.Helpers
{
    public static class PopupHelper
    {
        #region Properties
        /// <summary>
        /// Open flags for the three loader kinds. Each is set before its popup is pushed and
        /// cleared only by the matching Hide method, which stops a second loader of the same kind
        /// from stacking.
        /// </summary>
        private static bool IsLoaderOpen { get; set; } = false;
        private static bool IsProgressLoaderOpen { get; set; } = false;
        private static bool IsActionableLoaderOpen { get; set; } = false;
        /// <summary>
        /// References to the pushed loader dialogs, kept so the Hide methods remove exactly that
        /// page rather than whatever popup is on top.
        /// </summary>
        private static LockedDialogBase LoaderPopup { get; set; } = null;
        private static LockedDialogBase ProgressLoaderPopup { get; set; } = null;
        private static LockedDialogBase ActionableLoaderPopup { get; set; } = null;
        #endregion
        #region Generic
        /// <summary>
        /// Shows a platform alert on the current page. Any failure, such as there being no current
        /// page, is swallowed, so the task completes without showing anything.
        /// </summary>
        public static async Task Alert(string text, string title = "", string closeBtnText = "Close")
        {
            try
            {
                var alertTask = NavigationHelper.GetCurrentPage().DisplayAlert(title, text, closeBtnText);
                await alertTask;
            }
            catch { }
        }
        /// <summary>
        /// Returns true only when the user taps the confirm button. Cancel and any exception both
        /// give false, so callers cannot tell a failure from a refusal.
        /// </summary>
        public static async Task<bool> Confirm(string text, string title = "", string confirmText = "Yes", string cancelText = "No")
        {
            var response = false;
            try
            {
                response = await NavigationHelper.GetCurrentPage().DisplayAlert(title, text, confirmText, cancelText);
            }
            catch { }
            return response;
        }
        #endregion
        #region Popups
        /// <summary>
        /// Pushes onto the Rg popup stack. Exceptions are logged rather than rethrown, so awaiting
        /// callers carry on.
        /// </summary>
        public static async Task AddPopup(PopupPage popup, bool animate = true)
        {
            try
            {
                await PopupNavigation.Instance.PushAsync(popup, animate);
            }
            catch (Exception e)
            {
                e.Log(nameof(PopupHelper), nameof(AddPopup));
            }
        }
        /// <summary>
        /// Pops the top popup only when the stack is non-empty, so a call with nothing open does
        /// nothing; failures are ignored.
        /// </summary>
        public static async Task RemoveLastPopup(bool animate = true)
        {
            if (ArePopupsOpen())
            {
                try
                {
                    await PopupNavigation.Instance.PopAsync(animate);
                }
                catch (Exception) { }
            }
        }
        public static async Task RemoveAllPopups(bool animate = true)
        {
            if (ArePopupsOpen())
            {

                // Iterates over a snapshot, since each removal changes PopupStack while the loop
                // is still running.
                foreach (var popup in PopupNavigation.Instance.PopupStack.ToList())
                {
                    try
                    {
                        // Each removal goes through RemovePopup, which checks again that the stack
                        // is non-empty, and is awaited before the next one starts.
                        await RemovePopup(popup, animate);
                    }
                    catch (Exception) { }
                }
            }
        }
        /// <summary>
        /// Removes a specific page anywhere in the stack, not only the top one. A null page or an
        /// empty stack does nothing.
        /// </summary>
        public static async Task RemovePopup(PopupPage popup, bool animate = true)
        {
            if (ArePopupsOpen() && popup != null)
            {
                try
                {
                    await PopupNavigation.Instance.RemovePageAsync(popup, animate);
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Uses the dialog stored on the view by InitializePopup or InitializeLockedPopup. For a
        /// view that never got a Popup, the other overload sees null and does nothing.
        /// </summary>
        public static async Task RemovePopup(IPopupView popupView, bool animate = true)
        {
            await RemovePopup(popupView.Popup, animate);
        }
        public static bool ArePopupsOpen()
        {
            return PopupNavigation.Instance.PopupStack.Count > 0;
        }
        #endregion
        #region Loader
        /// <summary>
        /// Declared async void, so callers cannot await the push. The flag is set before the push,
        /// so a repeated call while the push is still running does nothing. Exceptions are
        /// swallowed, and the flag stays set until HideLoader clears it.
        /// </summary>
        public static async void ShowLoader(string loadingText = "Loading...")
        {
            try
            {
                if (!IsLoaderOpen)
                {
                    IsLoaderOpen = true;
                    var loader = new LoadingLayout(loadingText, 30, Color.White, Color.White);
                    var contentView = new ContentView { Content = loader };
                    LoaderPopup = contentView.GetLockedDialog();
                    await AddPopup(LoaderPopup);
                }
            }
            catch (Exception e) { }
        }
        /// <summary>
        /// Reports the flag, not whether the actionable dialog is actually still on the popup
        /// stack.
        /// </summary>
        internal static bool IsActionablePopupOpen()
        {
            return IsActionableLoaderOpen;
        }

        /// <summary>
        /// Returns the created ProgressLoaderView so the caller holds the shown view. It returns
        /// null when a progress loader is already open or creation fails.
        /// </summary>
        public static async Task<ProgressLoaderView> ShowProgressLoader(string loadingText)
        {
            try
            {
                if (!IsProgressLoaderOpen)
                {
                    IsProgressLoaderOpen = true;
                    var loader = new ProgressLoaderView(loadingText, 50, Color.White, Color.White);
                    var contentView = new ContentView { Content = loader };
                    ProgressLoaderPopup = contentView.GetLockedDialog();
                    await AddPopup(ProgressLoaderPopup);
                    return loader;
                }
            }
            catch (Exception e) { }
            return null;
        }

        /// <summary>
        /// Same pattern as ShowLoader, but awaitable, with smaller black text and actionParam
        /// handed to the view. Errors are logged instead of ignored.
        /// </summary>
        public static async Task ShowActionableLoader(string loadingText, ActionParam actionParam)
        {
            try
            {
                if (!IsActionableLoaderOpen)
                {
                    IsActionableLoaderOpen = true;
                    var loader = new ActionableLoaderView(loadingText, 16, Color.Black, Color.Black, actionParam);
                    var contentView = new ContentView { Content = loader };
                    ActionableLoaderPopup = contentView.GetLockedDialog();
                    await AddPopup(ActionableLoaderPopup);
                }
            }
            catch (Exception e) { e.Log(nameof(PopupHelper), nameof(ShowActionableLoader)); }
        }

        /// <summary>
        /// Removes the exact page stored by ShowLoader, then clears the reference. The flag is
        /// cleared even when no page was stored, which resets a flag left set when creating the
        /// dialog failed. If removal throws, both the flag and the reference keep their values, so
        /// a later call tries again.
        /// </summary>
        public static async Task HideLoader()
        {
            try
            {
                if (IsLoaderOpen && LoaderPopup != null)
                {
                    await PopupNavigation.Instance.RemovePageAsync(LoaderPopup);
                    LoaderPopup = null;
                }
                IsLoaderOpen = false;
            }
            catch (Exception e) { }
        }
        /// <summary>
        /// Same pattern as HideLoader: the reference and flag are cleared only after a successful
        /// removal, except that the flag alone is reset when nothing was stored.
        /// </summary>
        public static async Task HideProgressLoader()
        {
            try
            {
                if (IsProgressLoaderOpen && ProgressLoaderPopup != null)
                {
                    await PopupNavigation.Instance.RemovePageAsync(ProgressLoaderPopup);
                    ProgressLoaderPopup = null;
                }
                IsProgressLoaderOpen = false;
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Clears the state read by IsActionablePopupOpen; the flag stays true if removal throws.
        /// </summary>
        public static async Task HideActionableLoader()
        {
            try
            {
                if (IsActionableLoaderOpen && ActionableLoaderPopup != null)
                {
                    await PopupNavigation.Instance.RemovePageAsync(ActionableLoaderPopup);
                    ActionableLoaderPopup = null;
                }
                IsActionableLoaderOpen = false;
            }
            catch (Exception e) { }
        }
        #endregion
        /// <summary>
        /// Title-only header. It passes no commands and empty texts, so the main overload takes its
        /// no-cancel branch and, on iOS, adds an empty spacer.
        /// </summary>
        public static View GetPopupHeader(string title, string headerColor = null, bool showCancelTextOnAndroid = false)
        {
            return GetPopupHeader(title, null, null, string.Empty, string.Empty, headerColor, showCancelTextOnAndroid);
        }
        /// <summary>
        /// Header with a cancel control on the left and no save control.
        /// </summary>
        public static View GetPopupHeader(string title, Command cancelCommand, string cancelText = "Cancel", string headerColor = null, bool showCancelTextOnAndroid = false)
        {
            return GetPopupHeader(title, null, cancelCommand, string.Empty, cancelText, headerColor, showCancelTextOnAndroid);
        }
        /// <summary>
        /// Builds a horizontal bar laid out as [cancel] title [save]. Cancel appears only with both
        /// a command and non-empty text; save appears only with a command. On iOS without save, a
        /// blank label sized from cancelText fills the right side.
        /// </summary>
        public static View GetPopupHeader(string title, Command saveCommand, Command cancelCommand, string saveText = "Save", string cancelText = "Cancel", string headerColor = null, bool showCancelTextOnAndroid = false)
        {
            View header;
            ContentView saveClose = null;
            if (cancelCommand != null && !cancelText.IsNullOrEmpty())
            {
                saveClose = new ContentView
                {
                    Padding = new Thickness(15),
                    HorizontalOptions = LayoutOptions.Start,
                    Content = GetCloseContent(cancelText, showCancelTextOnAndroid),
                };
                saveClose.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,
                    Command = cancelCommand
                });
                // With a cancel control, showCancelTextOnAndroid also decides whether the Android
                // title is centered or start-aligned next to it.
                header = GetTitleContent(title, showCancelTextOnAndroid);
            }
            else
            {
                // Without a cancel control the title is always centered, and a margin stands in
                // for the padding a neighbour would give.
                header = GetTitleContent(title, true);
                header.Margin = 10;
            }

            // Default colour names resolved through StyleHelper: Primary on every platform but
            // iOS, Gray on iOS.
            if (headerColor.IsNullOrEmpty())
            {
                if (Device.RuntimePlatform != Device.iOS)
                {
                    headerColor = "Primary";
                }
                else
                {
                    headerColor = "Gray";
                }

            }

            var dialogHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = StyleHelper.GetDefaultColor(headerColor),
                Children = {
                    header
                }
            };
            if (saveClose != null)
            {
                // Inserted at index 0 so the cancel control sits to the left of the title.
                dialogHeader.Children.Insert(0, saveClose);
            }
            if (saveCommand != null)
            {
                var save = new ContentView
                {
                    Padding = new Thickness(15),
                    HorizontalOptions = LayoutOptions.End,
                    Content = GetSaveContent(saveText),
                };
                save.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,
                    Command = saveCommand
                });
                dialogHeader.Children.Add(save);
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                // Replaces each character of cancelText with two spaces. For example, "Cancel" (6
                // characters) becomes 12 spaces, giving a blank label in the cancel label's style
                // on the right that balances the left one so the title stays centered. An empty
                // cancelText gives an empty spacer.
                var dummy = Regex.Replace(cancelText, ".", "  ");
                var c = GetCloseContent(dummy);
                dialogHeader.Children.Add(c);
            }
            return dialogHeader;
        }
        /// <summary>
        /// On iOS the cancel control is primary-coloured text. Elsewhere it is white text only when
        /// showCancelTextOnAndroid is set; otherwise it is a close icon image and the text is
        /// unused.
        /// </summary>
        private static View GetCloseContent(string cancelText, bool showCancelTextOnAndroid = false)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                return new Label
                {
                    Text = cancelText,
                    TextColor = StyleHelper.GetDefaultColor(Colors.Primary),
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.NoWrap
                };
            }
            else
            {
                if (showCancelTextOnAndroid)
                {
                    return new Label
                    {
                        Text = cancelText,
                        TextColor = StyleHelper.GetDefaultColor(Colors.White),
                        VerticalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.NoWrap
                    };
                }
                return new Image
                {
                    Source = "closeIcon2.png",
                    HeightRequest = 30,
                    Margin = new Thickness(0, 0, 20, 0)
                };
            }
        }
        /// <summary>
        /// Android shows the save text upper-cased in white; iOS shows it as given in the primary
        /// colour.
        /// </summary>
        private static View GetSaveContent(string saveText)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                return new Label
                {
                    Text = saveText,
                    TextColor = StyleHelper.GetDefaultColor(Colors.Primary),
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.NoWrap
                };
            }
            else
            {
                return new Label
                {
                    Text = saveText.ToUpper(),
                    TextColor = StyleHelper.GetDefaultColor(Colors.White),
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.NoWrap
                };
            }
        }
        /// <summary>
        /// Tail-truncated title label. iOS uses black and always centers it; other platforms use
        /// white and center it only when the flag is true, otherwise aligning it to the start.
        /// </summary>
        private static View GetTitleContent(string title, bool showCancelTextOnAndroid = false)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                return new Label
                {
                    Text = title,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = StyleHelper.GetDefaultColor("Black"),
                    FontSize = 20,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
            }
            else
            {
                return new Label
                {
                    Text = title,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = StyleHelper.GetDefaultColor("White"),
                    FontSize = 20,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = showCancelTextOnAndroid == true ? LayoutOptions.CenterAndExpand : LayoutOptions.StartAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
            }
        }
        /// <summary>
        /// Creates an input dialog returning T from the view, stores it on view.Popup for later
        /// removal, and forwards the dialog's Appearing and Disappearing events to the view's
        /// callbacks. Any exception gives null instead.
        /// </summary>
        public static InputDialogBase<T> InitializePopup<T>(IPopupView view)
        {
            try
            {
                var popup = view.GetInputAlertDialog<T>();
                view.Popup = popup;
                popup.Appearing += (sender, e) => view.OnAppearingAction();
                popup.Disappearing += (sender, e) => view.OnDisappearingAction();
                return popup;
            }
            catch (Exception e)
            {
            }
            return null;
        }
        /// <summary>
        /// Same wiring for a plain alert dialog.
        /// </summary>
        public static AlertDialogBase InitializePopup(IPopupView view)
        {
            try
            {
                var popup = view.GetAlertDialog();
                view.Popup = popup;
                popup.Appearing += (sender, e) => view.OnAppearingAction();
                popup.Disappearing += (sender, e) => view.OnDisappearingAction();
                return popup;
            }
            catch (Exception e)
            {
            }
            return null;
        }
        /// <summary>
        /// Same wiring using the view's locked alert dialog.
        /// </summary>
        public static AlertDialogBase InitializeLockedPopup(IPopupView view)
        {
            try
            {
                var popup = view.GetLockedAlertDialog();
                view.Popup = popup;
                popup.Appearing += (sender, e) => view.OnAppearingAction();
                popup.Disappearing += (sender, e) => view.OnDisappearingAction();
                return popup;
            }
            catch (Exception e)
            {
            }
            return null;
        }

        /// <summary>
        /// The push is started without await, so the tuple returns before the popup has appeared;
        /// the caller gets the view back together with its dialog. Returns (default, null) on
        /// failure.
        /// </summary>
        public static (P, InputDialogBase<T>) InitializeAndOpenPopup<P, T>(P view, bool animate = true) where P : IPopupView
        {
            try
            {
                var popup = InitializePopup<T>(view);
                AddPopup(popup, animate);
                return (view, popup);
            }
            catch (Exception e)
            {
            }
            return (default(P), null);
        }
        public static (P popup, AlertDialogBase dialog) InitializeAndOpenPopup<P>(P view, bool animate = true, bool closeOnBackgroundClick = true) where P : IPopupView
        {
            try
            {
                var popup = InitializePopup(view);
                // Throws when InitializePopup returned null, which the catch turns into (default,
                // null).
                popup.CloseWhenBackgroundIsClicked = closeOnBackgroundClick;
                AddPopup(popup, animate);
                return (view, popup);
            }
            catch (Exception e)
            {
            }
            return (default(P), null);
        }
        /// <summary>
        /// Locked variant; as with the other openers, the push is not awaited.
        /// </summary>
        public static (P, AlertDialogBase) InitializeAndOpenLockedPopup<P>(P view, bool animate = true) where P : IPopupView
        {
            try
            {
                var popup = InitializeLockedPopup(view);
                AddPopup(popup, animate);
                return (view, popup);
            }
            catch (Exception e)
            {
            }
            return (default(P), null);
        }

        /// <summary>
        /// Declared async void, so the caller continues while the popup is pushed. A failed add
        /// always shows the failure popup; a successful one shows either a toast or a popup,
        /// depending on site settings.
        /// </summary>
        public static async void HandleAddToCartResponsePopup(AddToCartResponse response, CartItem cartAdd)
        {
            if (response.IsAddSuccessful)
            {
                // The cart count update and the analytics event run on both the toast and the
                // popup path.
                NavigationHelper.UpdateCartItemCount();

                FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Add_To_Cart,
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                    { "Payload", cartAdd.Stringify() },
                    { "CartNumber", response.CartId.ToString() },
                    });

                // Missing settings count as not disabled, so the popup is shown.
                if (StorageHelper.GetSiteSettings(false)?.DisableAddToCartPopUp ?? false)
                {
                    MessageHelper.ShortToast("Successfully added to cart");
                }
                else
                {
                    var addedToCartView = new AddedToCartView(response);
                    var alertDialog = addedToCartView.GetAlertDialog();
                    // Gives the view a reference to its own dialog before that dialog is pushed.
                    addedToCartView.ThisDialog = alertDialog;

                    await AddPopup(alertDialog);
                }
            }
            else
            {
                var addToCartFailView = new AddToCartFailView(response);
                var alertDialog = addToCartFailView.GetAlertDialog();
                addToCartFailView.ThisDialog = alertDialog;
                await AddPopup(alertDialog);
            }
        }

        public static async Task<string> GetTextInput(string placeholder, string title, string existingText, string completeText, string cancelText, bool required, Keyboard keyboard = null, string extraText = null)
        {
            // Builds the input popup and pushes it before the Completed handler below is attached.
            var inputView = new TextInputPopupView(placeholder, title, existingText, completeText, cancelText, required, keyboard, extraText);
            var popup = PopupHelper.InitializePopup<string>(inputView);
            await PopupHelper.AddPopup(popup);
            // The handler is attached after the popup is pushed. It removes the popup before
            // setting the result, so an awaiting caller resumes with the popup already gone; a
            // cancel closes the popup itself and gives null.
            inputView.Completed += async (object sender, TextReturnEventArgs resultArgs) =>
            {
                if (resultArgs.Completed)
                {
                    await PopupHelper.RemovePopup(popup);
                }
                popup.PageClosedTaskCompletionSource.TrySetResult(resultArgs.Text);
            };
            // Completes when PageClosedTaskCompletionSource gets a result. TrySetResult makes any
            // later completion after the first one a no-op rather than a throw.
            return await popup.PageClosedTask;
        }
    }
}
