/*
 * Shows a popup that fetches the approver list, draws one row with a checkbox per approver, and
 * reports the user's choice through DecisionMade. The constructor builds the layout and then
 * starts Init without awaiting it, so the rows appear only once the fetch completes.
 * ApproverToggles links each checkbox to its approver's CartApprover key, and HandleOk reads it
 * back against AllApprovers to build the request. Submit, Cancel and a failed fetch all end by
 * raising DecisionMade.
 */
using System;
using ApiModels;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using Label = Xamarin.Forms.Label;
using Layout = Xamarin.Forms.Layout;

namespace SolriDex.Views.Checkout
{
	public class ApproversPopupView : ContentView
	{
		public EventHandler<ApprovalSelectionEventArgs> DecisionMade { get; set; }

		private StackLayout MainStackLayout { get; set; }
		private StackLayout ApproverStack { get; set; }
		private LoadingLayout Loader { get; set; }

		private IEnumerable<ApprovalApproverDetailModel> AllApprovers { get; set; }
		private IEnumerable<ApprovalApproverDetailModel> SelectedApprovers { get; set; }

		/// <summary>
		/// Init fills this with one entry per approver. Dictionary.Add throws if two approvers
		/// share a CartApprover key.
		/// </summary>
		private Dictionary<string, Checkbox> ApproverToggles { get; set; }

		private BorderedEntry CommentsEntry { get; set; }

		public ApproversPopupView()
		{
			Loader = new LoadingLayout() { Margin = new Thickness(20), HorizontalOptions = LayoutOptions.Center };

			ApproverStack = new StackLayout() { Spacing = 0 };

			CommentsEntry = new BorderedEntry() { Placeholder = "Comments...", Margin = new Thickness(10) };

			MainStackLayout = new StackLayout()
			{
				Children =
				{
					PopupHelper.GetPopupHeader(
						"Select Approver",
						new Command(HandleOk),
						new Command(HandleCancel),
						"Submit",
						"Cancel"),
					Loader,
					new CustomScrollView()
					{
						Content = ApproverStack,
						VerticalOptions = LayoutOptions.FillAndExpand
					},
					CommentsEntry
				},
				BackgroundColor = StyleHelper.GetDefaultColor("LightGray"),
				Spacing = 0
			};
			
			Content = MainStackLayout;

			// Must exist before Init's loop adds to it. If Submit is tapped before loading ends,
			// it is still empty and the alert shows.
			ApproverToggles = new Dictionary<string, Checkbox>();

			Init();
		}

		private async void HandleOk()
		{
			// This is a lazy query, so it is re-evaluated by each Contains call below.
			var checkedApprovers = ApproverToggles.Where(at => at.Value.IsToggled).Select(at => at.Key);
			// Keeps only approvers whose key is checked. For example, keys A, B and C with only B
			// ticked yields just B. The result is null if AllApprovers has not loaded yet, which
			// leads to the alert.
			SelectedApprovers = AllApprovers?.Where(a => checkedApprovers.Contains(a.CartApprover));

			// Count() runs the lazy filter again, and the Select below runs it a third time.
			if (SelectedApprovers != null && SelectedApprovers.Count() > 0)
			{
				DecisionMade?.Invoke(
					this,
					new ApprovalSelectionEventArgs()
					{
						Request = new ApprovalRequestV2()
						{
							Approvers = SelectedApprovers.Select(a => a.CartApprover),
							Comments = CommentsEntry.Text
						},
						Submit = true
					});
			}
			else
			{
				await PopupHelper.Alert("You must select at least one approver to continue.");
			}
		}

		private void HandleCancel()
		{
			DecisionMade?.Invoke(this, new ApprovalSelectionEventArgs() { Request = null, Submit = false });
		}

		private async void Init()
		{
			AllApprovers = await ApiHelper.CurrentAccess.GetApprovers();
			if (AllApprovers != null)
			{
				Loader.IsVisible = false;

				var lineStyle = StyleHelper.GetStyle("BackgroundMediumGray");
				var overLimitStyle = StyleHelper.GetStyle("LabelDanger");

				foreach (var approver in AllApprovers)
				{
					var approverLayout = new StackLayout()
					{
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HeightRequest = 40,
						Padding = new Thickness(15, 0, 0, 0)
					};

					var nameLabel = new Label()
					{
						Text = approver.Profile.FullName,
						HorizontalOptions = LayoutOptions.Start,
						VerticalOptions = LayoutOptions.CenterAndExpand
					};
					approverLayout.Children.Add(nameLabel);

					// An over-limit approver gets a warning label and a disabled checkbox, so they
					// can never be selected.
					if (approver.Limit.IsOverLimit)
					{
						var overLimit = new Label()
						{
							Text = $"Exceeds Purchase Limit",
							Style = overLimitStyle,
							HorizontalOptions = LayoutOptions.Start,
							VerticalOptions = LayoutOptions.CenterAndExpand
						};
						approverLayout.Children.Add(overLimit);
					}

					var toggle = new Checkbox(true)
					{
						HorizontalOptions = LayoutOptions.EndAndExpand,
						VerticalOptions = LayoutOptions.Center,
						Margin = new Thickness(0, 0, 10, 0),
						IsEnabled = !approver.Limit.IsOverLimit
					};
					// A tap anywhere on the row flips the checkbox, but only while it is enabled,
					// so over-limit rows stay unselectable.
					approverLayout.GestureRecognizers.Add(
						new TapGestureRecognizer()
						{
							NumberOfTapsRequired = 1,
							Command = new Command(() =>
							{
								if (toggle.IsEnabled)
								{
									toggle.IsToggled = !toggle.IsToggled;
								}
							})
						});
					// Keyed by CartApprover, the same value HandleOk matches against AllApprovers.
					ApproverToggles.Add(approver.CartApprover, toggle);
					approverLayout.Children.Add(toggle);

					ApproverStack.Children.Add(approverLayout);
					ApproverStack.Children.Add(new HorizontalRow() { Style = lineStyle });
				}
			}
			else
			{
				await PopupHelper.Alert("Failed to retrieve Approver data.\n\nPlease try again, or contact us for assistance.");
				// After the alert is dismissed, this reports the same result as Cancel: Submit is
				// false and Request is null.
				DecisionMade?.Invoke(this, new ApprovalSelectionEventArgs() { Request = null, Submit = false });
			}
		}
	}

	/// <summary>
	/// When Submit is true, Request holds the chosen approver keys and the comment text. When
	/// Submit is false, Request is null.
	/// </summary>
	public class ApprovalSelectionEventArgs : EventArgs
	{
		public ApprovalRequestV2 Request { get; set; }
		public bool Submit { get; set; }
	}
}
