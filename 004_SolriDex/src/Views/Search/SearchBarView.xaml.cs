/*
 * Turns typed text, spoken text or a barcode-scan request into navigation, as a reusable search
 * bar view. The constructor picks one of two modes: either focusing the entry opens a separate
 * search page, or completing the entry runs a search. Text changes are passed on to the public
 * TextChanged handler, except while SetText replaces the text. The barcode and speech buttons each
 * check or request a permission first and, if it is denied, offer to open the device settings,
 * with an alert giving a per-platform path if opening settings throws. Every search goes through
 * DoSearch, which records and saves a recent search before it pushes the results page.
 */
using System;
using Acr.UserDialogs;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ApiModels;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Pages.Products;

namespace SolriDex.Views.Search
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchBarView : ContentView
    {

		#region Fields

		/// <summary>
		/// True while speech is being captured, so that further taps on the speech button are
		/// ignored; it is reset when listening returns or when an exception is caught.
		/// </summary>
		bool Listening;

        #endregion

        /// <summary>
        /// A settable delegate property rather than an event, so assigning to it replaces any
        /// earlier handler; the sender it receives is the entry.
        /// </summary>
        public EventHandler<TextChangedEventArgs> TextChanged { get; set; }

        public SearchBarView(bool focusOpensSearch = false)
		{
			InitializeComponent();
            // In focus mode Completed is never subscribed, so pressing return does nothing here,
            // but Search() still runs a search because it calls the handler directly.
            if(focusOpensSearch)
                SearchEntry.Focused += SearchEntry_Focused;
            else
                SearchEntry.Completed += SearchEntry_Completed;
            SearchEntry.TextChanged += SearchEntry_TextChanged;

            BarcodeButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Xamarin.Forms.Command(async () =>
                {
                    try
                    {
                        var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
                        if (status != PermissionStatus.Granted)
                        {
                            // The rationale alert is shown only when the platform asks for it; the
                            // status is then overwritten by the result of the request.
                            if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                                await PopupHelper.Alert("This functionality requires permission to use your device's camera.");
                            status = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                        }
                        if (status == PermissionStatus.Granted)
                            await NavigationHelper.PushAsync(new BarcodeScanningPage());
                        else if (status != PermissionStatus.Unknown)
                        {
                            if (await PopupHelper.Confirm("Camera access denied. Please adjust your settings to use this feature.", "", "Settings"))
                            {
                                try
                                {
                                    var service = DependencyService.Get<ISettingsService>();
                                    // If no ISettingsService is registered, the null-conditional
                                    // skips the call without throwing, so neither settings nor the
                                    // fallback alert appears.
                                    service?.OpenSettings();
                                }
                                catch (Exception ex)
                                {
                                    // On platforms other than iOS and Android this stays empty,
                                    // and the alert then ends with "proceed to" and no path after
                                    // it.
                                    string strPath = "";
                                    switch (Device.RuntimePlatform)
                                    {
                                        case Device.iOS:
                                            strPath = "\n\nYou can update camera access from: Settings -> Privacy -> Camera";
                                            break;
                                        case Device.Android:
                                            strPath = "\n\nYou can update camera access from: Settings -> Apps -> Permissions -> Camera";
                                            break;
                                    }
                                    await PopupHelper.Alert($"Failed to open settings application, please proceed to {strPath}");
                                    ex.Log("SearchBarView", "BarcodeButtonTap", "failed to open settings from popup");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the permission flow or in navigation is only logged; the
                        // user sees nothing.
                        ex.Log("SearchBarView", "BarcodeButtonTap");
                    }
                })
            });
            SpeechButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Xamarin.Forms.Command(async () =>
                {
                    if (!Listening)
                    {
                        try
                        {
                            bool authorized = await SpeechRecognitionHelper.CheckOrRequestAccess();
                            if (authorized)
                            {
                                // Set only after access is confirmed, so a denied check leaves
                                // further taps active.
                                Listening = true;
                                // lets speak...
                                string speechText = await SpeechRecognitionHelper.ListenUntilPause();
                                Listening = false;
                                // An empty result shows a hint; the "__CANCELED__" result ends the
                                // method quietly without a search.
                                if (speechText.IsNullOrEmpty())
                                {
                                    await PopupHelper.Alert("We couldn't hear anything.\n\nPlease ensure you are in a quiet environment for speech recognition.");
                                    return;
                                }
                                else if (!speechText.InvariantEquals("__CANCELED__"))
                                    DoSearch(speechText);
                            }
                            // prompt user access is denied
                            else if (await PopupHelper.Confirm("Speech Recognition access denied. Please adjust your settings to use this feature.", "", "Settings"))
                            {
                                try
                                {
                                    var service = DependencyService.Get<ISettingsService>();
                                    service?.OpenSettings();
                                }
                                catch (Exception ex)
                                {
                                    string strPath = "";
                                    switch (Device.RuntimePlatform)
                                    {
                                        case Device.iOS:
                                            strPath = "Settings -> Privacy -> Microphone AND Settings -> Privacy -> Speech Recognition";
                                            break;
                                        case Device.Android:
                                            strPath = "Settings -> Apps -> Permissions -> Microphone";
                                            break;
                                    }
                                    await PopupHelper.Alert($"Failed to open settings application, please proceed to:\n\n{strPath}");
                                    ex.Log("SearchBarView", "SpeechButtonTap", "failed to open settings from popup");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ex.Log("SearchBarView", "SpeechButtonTap");
                            // Resets the flag if ListenUntilPause throws, otherwise the speech
                            // button would stay unusable.
                            Listening = false;
                        }
                    }
                })
            });
        }

        void SearchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextChanged?.Invoke(sender, e);
        }

        async void SearchEntry_Focused(object sender, FocusEventArgs e)
        {
            await NavigationHelper.PushAsync(new SearchPage());
        }

        public void SetText(string text)
        {
            // The handler is detached so that text set from code does not reach TextChanged
            // subscribers, then attached again.
            SearchEntry.TextChanged -= SearchEntry_TextChanged;
            SearchEntry.Text = text;
            // In focus mode this also raises Focused and so pushes SearchPage.
            SearchEntry.Focus();
            SearchEntry.TextChanged += SearchEntry_TextChanged;
        }

        public void Search()
        {
            // Runs the same path as completing the entry; the handler ignores its EventArgs, so
            // null is fine.
            SearchEntry_Completed(this, null);
        }

        void SearchEntry_Completed(object sender, EventArgs e)
        {
            DoSearch(SearchEntry.Text);
        }

        async void DoSearch(string text)
        {
            // Null or empty text does nothing: no recent search is recorded and no page is opened.
            if (!text.IsNullOrEmpty())
            {
                StorageHelper.AddRecentSearch(new RecentSearch { Query = text, Executed = DateTime.Now });
                // The recent search is saved before navigation, so the results page is pushed only
                // after the save finishes.
                await StorageHelper.PersistStorage();
                // The page size comes from the app configuration, not from the view.
                await NavigationHelper.PushAsync(new SearchResultsPage(new SearchItemsParams { Keyword = text, ResultsPerPage = App.AppConfig.SearchResultsPerPage }));
            }
        }

        public void FocusOnSearch()
        {
            // In focus mode this focus also raises Focused and opens SearchPage.
            SearchEntry.Focus();
        }
	}
}
