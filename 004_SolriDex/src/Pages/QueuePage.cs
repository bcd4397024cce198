/*
 * Shows the current user's offline queue of actions in a list and lets them clear it, process all
 * of it, or process or delete single entries. The constructor loads the queue once into an
 * observable collection bound to the list. Later changes go through RefreshActionsUI, which
 * reconciles that same collection against a fresh read of the queue by StorageId. Processing is
 * offered only while internet access is reported, and the username is read lazily from secure
 * storage and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SolriDex.Controls;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Essentials;

namespace SolriDex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QueuePage : ContentPage
    {
        /// <summary>
        /// Every handler changes this one instance in place, so a bound list updates without being
        /// rebound.
        /// </summary>
        protected System.Collections.ObjectModel.ObservableCollection<QueueableAction> actions;
        public bool IsConnected;

        private string _Username { get; set; }

        /// <summary>
        /// Reads the stored username on first use and caches it. A null or empty result is read
        /// again on the next access.
        /// </summary>
        private string Username
        {
            get
            {
                if (_Username.IsNullOrEmpty())
                {
                    _Username = SecureStorageHelper.GetUsername();
                }

                return _Username;
            }
        }

        public QueuePage()
        {
            Icon = "menu_queue.png";
            Title = "Queued Actions";

            // On iOS the Clear item gets an empty icon string and shows its text instead. After
            // confirmation, emptying the stored queue and then reconciling removes every entry
            // from the list.
            ToolbarHelper.Initialize(this, false, false, null, new ToolbarItem("Clear", Device.RuntimePlatform == Device.iOS ? string.Empty : "ic_delete_white_24dp", async () =>
            {
                if (await PopupHelper.Confirm("Are you sure you want to clear your queued actions?\n\nThis cannot be undone.", "Clear Queued Items", "Yes", "No"))
                {
                    OfflineQueueHelper.EmptyQueue(Username);
                    RefreshActionsUI();
                }
            }));

            InitializeComponent();

            actions = new System.Collections.ObjectModel.ObservableCollection<QueueableAction>(
                OfflineQueueHelper.QueuedActions(Username)
            );

            // With an empty queue at load, the list stays hidden and unbound, and the refresh
            // command, selection handler and process button are never wired.
            if (actions.Count() == 0)
            {
                MainListView.IsVisible = false;
                NoQueueItemsFound.IsVisible = true;
                ProcessQueueButton.IsVisible = false;
            }
            else
            {
                MainListView.ItemsSource = actions;
                MainListView.ItemSelected += MainListView_ItemSelected;

                MainListView.IsPullToRefreshEnabled = true;
                // The reconcile runs synchronously, so the spinner is stopped only after the list
                // is up to date.
                MainListView.RefreshCommand = new Command(() =>
                {
                    RefreshActionsUI();
                    MainListView.IsRefreshing = false;
                });

                // Connectivity is checked once here; the button keeps this state for the life of
                // the page.
                if (Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                {
                    ProcessQueueButton.Clicked += ProcessQueueButton_Clicked;
                }
                else
                {
                    ProcessQueueButton.IsVisible = false;
                }
            }

            // Let users know queuing is new
            BetaStack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,

                Command = new Command(
                    execute: async () =>
                    {
                        await NavigationHelper.PushAsync(new ContactUsPage());
                    }
                )
            });
        }

        // Removed any actions from the UI that are NOT in the offline queue
        private void RefreshActionsUI()
        {
            var updatedActions = OfflineQueueHelper.QueuedActions(Username);

            int actionIndex = 0;
            // Example: UI ids [1,2,3] and queue [2]. At index 0, 1 is removed, giving [2,3]. Index
            // 0 then keeps 2. At index 1, 3 is removed, leaving [2].
            while (actionIndex < actions.Count())
            {
                // The StorageId lookup runs per remaining UI item against the fresh queue; a UI
                // item whose StorageId is gone is removed and the index is held so the shifted next
                // item is checked too.
                if (!updatedActions.Any(a => a.StorageId == actions.ElementAt(actionIndex).StorageId))
                {
                    actions.RemoveAt(actionIndex);
                    continue;
                }

                actionIndex++;
            }

            // Add actions in the queue that aren't in the UI
            foreach (QueueableAction action in updatedActions)
            {
                // New entries are appended, so the list keeps its existing order rather than the
                // queue's order.
                if (!actions.Any(a => a.StorageId == action.StorageId))
                {
                    actions.Add(action);
                }
            }
        }

        // Processes the offline queue
        private async void ProcessQueueButton_Clicked(object sender, EventArgs e)
        {
            // A null or empty skipped list is treated as the whole queue having been handled.
            var skipped = await OfflineQueueHelper.ProcessQueue(Username);

            Device.BeginInvokeOnMainThread(() =>
            {
                if (skipped == null || skipped.Count() == 0)
                {
                    // Clearing first means the reconcile below re-adds whatever the stored queue
                    // still holds.
                    actions.Clear();
                }

                RefreshActionsUI();
            });
        }

        // Processes or deletes an individual entry from the queue
        private async void MainListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again. It also raises this event
            // with a null item, which the type check below ignores.
            MainListView.SelectedItem = null;

            if (e.SelectedItem is QueueableAction action)
            {
                List<string> options = new List<string>();

                if (Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                {
                    options.Add("Process Action");
                }

                string action2;

                // iOS shows Delete as the destructive button. Other platforms list it as a plain
                // option with an empty destructive label. Either way the chosen text is "Delete".
                if (Device.RuntimePlatform == Device.iOS)
                {
                    action2 = await DisplayActionSheet("What do you want to do?", "Cancel", "Delete", options.ToArray());
                }
                else
                {
                    options.Add("Delete");
                    action2 = await DisplayActionSheet("What do you want to do?", "Cancel", "", options.ToArray());
                }

                switch (action2)
                {
                    case "Delete":
                        if (await PopupHelper.Confirm("Are you sure you want to delete this queued action?\n\nThis cannot be undone.", "Delete Action", "Yes", "No"))
                        {
                            OfflineQueueHelper.Remove(action.User, action.StorageId);
                            actions.Remove(action);
                        }
                        break;

                    case "Process Action":
                        // This call is not awaited, so the handler returns before processing
                        // finishes.
                        ProcessAction(action);
                        break;

                    default:
                        {
                            break;
                        }
                }
            }
        }

        private async void ProcessAction(QueueableAction action)
        {
            // The action leaves storage and the list only when processing reports success;
            // otherwise it stays queued.
            if (await OfflineQueueHelper.ProcessAction(action, false, null))
            {
                OfflineQueueHelper.Remove(action.User, action.StorageId);
                actions.Remove(action);
            }
        }
    }
}
