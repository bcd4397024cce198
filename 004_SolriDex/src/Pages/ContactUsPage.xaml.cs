/*
 * Builds the contact screen. The constructor sets up the toolbar and title, then starts Init
 * without awaiting it. Init loads site settings from storage, or from the API if storage has none,
 * and caches them. It then wires a badge tap to the find-it page and fills the phone and email
 * rows with tap actions, hiding a row when neither its mobile nor its company value is set.
 * Finally it adds a chat button when a chat service exists and internet access is reported.
 */
using System;
using ApiModels;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Pages.Products;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
namespace SolriDex.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ContactUsPage : Controls.FirebaseContentPage
	{
		public ContactUsPage()
		{
			ToolbarHelper.Initialize(this, Device.RuntimePlatform != Device.iOS);
			Title = "Contact Us";
			InitializeComponent();
			// Init is async void, so the constructor returns before the settings load.
			Init();
		}
		private async void Init()
		{
			var siteSettings = StorageHelper.GetSiteSettings(false);

			if (siteSettings == null)
			{
				// The exception is created only to be logged and is never thrown, so loading goes
				// on from the API.
				new Exception("Settings was null").Log("ContactUsPage", "ContactUsPage");
				siteSettings = await ApiHelper.CurrentAccess.GetSiteSettings();
				if (siteSettings != null)
				{
					StorageHelper.SetSiteSettings(siteSettings);
				}
			}

			FindItBadge.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				NumberOfTapsRequired = 1,

				Command = new Command(async () =>
				{
					await NavigationHelper.PushAsync(new HelpMeFindItPage(""));
				})
			});


			if (siteSettings != null)
			{

				if (siteSettings.MobileContactPhone.IsNullOrEmpty() == false || siteSettings.CompanyPhone.IsNullOrEmpty() == false)
				{
					var phone = siteSettings.MobileContactPhone.IfNullOrEmpty(siteSettings.CompanyPhone);

					var PhoneClick = new TapGestureRecognizer()
					{
						NumberOfTapsRequired = 1,

						Command = new Command(() =>
						{
							try
							{
								Device.OpenUri(LinkHelper.BuildPhoneUri(phone));
							}
							catch (Exception ex)
							{
								ex.Log("ContactUsPage", "PhoneClick");
							}
						})
					};
					PhoneLabel.Text = phone;
					// The same recognizer is attached to both the badge and the label, so tapping
					// either one opens the phone link.
					PhoneBadge.GestureRecognizers.Add(PhoneClick);
					PhoneLabel.GestureRecognizers.Add(PhoneClick);
				}
				else
					PhoneStack.IsVisible = false;

				if (siteSettings.MobileContactEmail.IsNullOrEmpty() == false || siteSettings.CompanyEmail.IsNullOrEmpty() == false)
				{
					var email = siteSettings.MobileContactEmail.IfNullOrEmpty(siteSettings.CompanyEmail);

					var EmailClick = new TapGestureRecognizer()
					{
						NumberOfTapsRequired = 1,

						Command = new Command(() =>
						{
							try
							{
								Device.OpenUri(new Uri($"mailto:{email}"));
							}
							catch (Exception ex)
							{
								ex.Log("ContactUsPage", "EmailClick");
							}
						})
					};
					EmailLabel.Text = email;
					EmailBadge.GestureRecognizers.Add(EmailClick);
					EmailLabel.GestureRecognizers.Add(EmailClick);
				}
				else
					EmailStack.IsVisible = false;
			}
			else
			{
				// When neither storage nor the API gives settings, a page failure is reported
				// instead of contact rows, but the chat check below still runs.
				await NavigationHelper.HandlePageFailure("Something has gone wrong.", true);
			}

			if(App.ChatService != null && Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				MainStackLayout.Children.Add(NavigationHelper.BuildOpenChatButton());
			}
		}
	}
}
