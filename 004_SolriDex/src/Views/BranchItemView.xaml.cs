/*
 * Shows one branch as a tappable summary: the constructor fills labels from the branch model and
 * adds a single-tap gesture that opens a detail page for the same branch.
 */
#region

using System;
using ApiModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolriDex.Helpers;
using SolriDex.Pages;

#endregion

namespace SolriDex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BranchItemView : ContentView
	{
		public BranchItemView (BranchLocatorModel branch)
		{
			// Must run before the label assignments, because it creates the named labels.
			InitializeComponent ();

            BranchNameLabel.Text = branch.BranchName;
            Address1Label.Text = branch.BranchAddress;
            CityStateZipLabel.Text = branch.BranchCity + ", " + branch.BranchState + " " + branch.BranchZip;
            // A positive distance gets one decimal, so 3.46 becomes "3.5 mi". Zero or a negative
            // value leaves the label empty.
            DistanceLabel.Text = branch.DistanceFromAddress > 0 ? $"{branch.DistanceFromAddress:N1} mi" : "";

            this.GestureRecognizers.Add(new TapGestureRecognizer {
                NumberOfTapsRequired = 1,
                Command = new Command(async () => await NavigationHelper.PushAsync(new BranchLocationDetailPage(branch)))
            });
		}
	}
}
