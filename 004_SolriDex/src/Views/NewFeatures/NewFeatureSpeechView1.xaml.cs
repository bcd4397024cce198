/*
 * A content view sized to a given screen width that colours its title with the primary colour and
 * raises NavigatedOut when the get-started element is tapped once.
 */
using System;
using SolriDex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.NewFeatures
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewFeatureSpeechView1 : ContentView
    {
        public EventHandler NavigatedOut { get; set; }
        public NewFeatureSpeechView1(double screenWidth)
        {
            WidthRequest = screenWidth;
            InitializeComponent();
            // SpeechTitle exists only after InitializeComponent builds the XAML.
            SpeechTitle.ForegroundColor = StyleHelper.GetDefaultColor("Primary");
            GetStartedButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(async () =>
                {
                    // Passes null as event arguments.
                    NavigatedOut?.Invoke(this, null);
                })

            });
        }
    }
}
