/*
 * Lists the stored FAQ entries on a help page: tapping a question opens its detail page, and a
 * button opens app feedback. The constructor fills the list and wires both handlers.
 */
using ApiModels;
using System;
using SolriDex.Controls;
using SolriDex.Helpers;
using SolriDex.Helpers.Storage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppHelpPage : FirebaseContentPage
    {
        public AppHelpPage() : base("Help/FAQ")
        {
            Title = "Help/FAQ";
            BindingContext = this;

            // The XAML creates QuestionListView and FeedbackButton, so this must run before they
            // are used below.
            InitializeComponent();

            
            var FAQStorageHelper = new FAQStorageHelper();

            var q = FAQStorageHelper.GetAll();

            QuestionListView.ItemsSource = q;
            QuestionListView.ItemSelected += QuestionListView_ItemSelected;
            FeedbackButton.Clicked += FeedbackButton_Clicked;
        }

        private void FeedbackButton_Clicked(object sender, EventArgs e)
        {
            NavigationHelper.OpenAppFeedback();
        }

        private async void QuestionListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

            // Clearing the selection lets the same question be tapped again; it re-raises this
            // event with a null item, which the check below ignores.
            QuestionListView.SelectedItem = null;

            var item = e.SelectedItem as AppFAQModel;

            if (item != null)
            {
                await NavigationHelper.PushAsync(new AppHelpDetailPage(item));
            };
        }

    }
}
