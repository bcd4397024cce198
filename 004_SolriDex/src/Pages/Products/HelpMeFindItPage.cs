/*
 * Collects a help request to find a part, with contact details, optional part text and an optional
 * photo, and sends it to the API. The constructor wires the buttons, sets the email rule and the
 * list of required inputs, and fills in the part text. It then starts Init, which fills the
 * contact fields from a logged-in user who is not anonymous. The photo buttons pass a picked or
 * taken file to SetImageSource, whose stream factory stores the file name and the bytes, shrunk to
 * 1 MB or less, in shared fields. Submit checks the required inputs, sends those fields with the
 * entry texts, and leaves the page on a non-null response.
 */
using ApiModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using SolriDex.Controls;
using SolriDex.Helpers;
using SolriDex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages.Products
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpMeFindItPage : FirebaseContentPage
    {
        /// <summary>
        /// Both stay null until the image loads a picture through SetImageSource, so a request
        /// without a photo is sent with null image data and name.
        /// </summary>
        string Filename;
        byte[] Filedata;
        
        /// <summary>
        /// Only these three entries are checked before sending, so phone and part text may be left
        /// empty.
        /// </summary>
        readonly IEnumerable<Controls.Interface.IValidationInput> ValidationInputs;

        public HelpMeFindItPage(string partInfo = "") : base("HelpMeFindItPage", partInfo) 
        {            
            Title = "Help Me Find It";

            InitializeComponent();
            TakePictureButton.Clicked += TakePictureButton_Clicked;
            SelectPictureButton.Clicked += SelectPictureButton_Clicked;

            EmailEntry.CustomValidation = ValidationHelper.ValidateEmail;
            ValidationInputs = new List<Controls.Interface.IValidationInput>
            {
                FirstNameEntry,
                LastNameEntry,
                EmailEntry,
            };

            SubmitButton.Clicked += SubmitButton_Clicked;

            // This is set before Init runs, so the passed part text shows no matter what user data
            // arrives later.
            PartInfoEntry.Text = partInfo;

            // Init is async void and is not awaited, so the constructor returns before the user is
            // fetched and the entries are filled in afterwards.
            Init();
        }

        private void SubmitButton_Clicked(object sender, EventArgs e)
        {
            Submit();
        }

        private async void Init()
        {
            SimpleUser user = null;
            if(StorageHelper.GetIsLoggedIn())
            {
                user = await AccountHelper.GetUser();
            }

            // A missing or anonymous user leaves the fields empty and puts focus on the first
            // name. A known user has the contact details filled, so focus moves to the part text.
            if(user != null && !user.IsAnonymous)
            {
                FirstNameEntry.Text = user.FirstName;
                LastNameEntry.Text = user.LastName;
                EmailEntry.Text = user.Email;
                PhoneEntry.Text = user.PhoneNumber;

                PartInfoEntry.Focus();
            }
            else
            {
                FirstNameEntry.Focus();
            }            
        }

        private async void SelectPictureButton_Clicked(object sender, EventArgs e)
        {
            if(!CrossMedia.Current.IsPickPhotoSupported)
            {
                await PopupHelper.Alert("Permission not granted to photos!", "Photos Not Supported", "OK");
                return;
            }

            var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
            {
                PhotoSize = PhotoSize.Full,               
            });

            if (file == null)
                return;

            SetImageSource(file);
        }

        private async void TakePictureButton_Clicked(object sender, EventArgs e)
        {
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await PopupHelper.Alert("No camera avaialble!", "No Camera", "OK");
                return;
            }

            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                PhotoSize = PhotoSize.Full,
                Directory = "Products",
                Name = $"FindItProduct-{DateTime.Now.ToString("u")}.jpg" 
            });

            if (file == null)
                return;

            SetImageSource(file);
        }

        private void SetImageSource(MediaFile file)
        {
            // The factory runs when the image asks for the stream, so Filename and Filedata are
            // set at that point and not when the file is chosen.
            SelectedImage.Source = ImageSource.FromStream(() =>
            {
                var stream = file.GetStream();
                Filename = Path.GetFileName(file.Path);

                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    var data = ms.ToArray();
                    const int MAX = 1048576; // 1MB 
                    // This repeats until the bytes are at most 1048576. For example, a
                    // 3145728-byte photo gets a ratio of about 0.333 on the first pass. Any pass
                    // that is still over the limit runs again with a new ratio, so it stops only
                    // once ResizeImage brings the data under the limit. Bytes that are no image
                    // come back null, which ends the loop and leaves no image data to send.
                    while (data?.Length > MAX)
                    {
                        // For a 2097152-byte array the ratio is 0.5. Each pass takes its ratio
                        // from the current size, so it scales from the latest result.
                        float ratio = (float)MAX / (float)data.Length;
                        data = DependencyService.Get<IMediaService>().ResizeImage(data, ratio);
                    }

                    Filedata = data;                    

                    // The copy left the stream at its end, and rewinding it lets the image read it
                    // from the start.
                    stream.Position = 0;
                    return stream;
                }
            });
        }

        private async void Submit()
        {
            // invalidInput is an input that failed the check, and its ValidationText is shown as a
            // toast below.
            var (fieldsAreValid, invalidInput) = ValidationHelper.CheckRequiredInputs(ValidationInputs);

            if (fieldsAreValid)
            {
                PopupHelper.ShowLoader("Loading...");
                var response = await ApiHelper.CurrentAccess.SubmitHelpFindPart(new FindItHelpModel
                {
                    EmailAddress = EmailEntry.Text,
                    FirstName = FirstNameEntry.Text,
                    LastName = LastNameEntry.Text,
                    PhoneNumber = PhoneEntry.Text,
                    ImageData = Filedata,
                    ImageName = Filename,
                    PartInfo = PartInfoEntry.Text
                });

                // The loader is hidden before either alert so it does not cover the result.
                await PopupHelper.HideLoader();
                // A null response counts as failure and keeps the page open with the entered data,
                // so the user can retry.
                if (response != null)
                {
                    await PopupHelper.Alert("Successfully submitted your help request.\n\nSomeone from our team will contact you shortly.", "Success!", "Close");
                    await NavigationHelper.PopAsync();
                }
                else
                {
                    await PopupHelper.Alert("Something has gone wrong submitting your request.\n\nPlease try again, or contact us for assistance.", "", "Close");
                }
            }
            else
            {
                MessageHelper.ShortToast(invalidInput.ValidationText);
            }
        }
    }
}
