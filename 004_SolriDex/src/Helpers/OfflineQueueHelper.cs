/*
 * Keeps a per-user queue of offline actions (quick checkouts and add-to-cart requests) both in
 * memory and in a storage helper, and replays them later through confirmation popups. The
 * in-memory dictionary is loaded from storage on first use, and every later add or removal goes to
 * both, with the in-memory change undone when the storage call fails. Removal always takes the
 * newest entry unless an id is given. Processing dequeues each action before showing its popup,
 * then re-enqueues the ones that were not completed. QueueChanged is raised after successful
 * changes so listeners can refresh.
 */
using Acr.UserDialogs;
using ApiModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolriDex.Helpers.Storage;
using SolriDex.Models;
using SolriDex.Models.Popup;
using SolriDex.Views.MyAccount;
using SolriDex.Views.Popup;
using SolriDex.Views.Products;

namespace SolriDex.Helpers
{
    public class OfflineQueueHelper
    {

        private static QueuedActionsStorageHelper _queuedActionsStore = null;

        /// <summary>
        /// Shared across calls; ProcessQueue resets it to true, and the CancelAll callback passed
        /// to ProcessAction sets it to false to stop the loop after the current action.
        /// </summary>
        static bool ContinueProcessing = true;

        public static event EventHandler QueueChanged;


        private static Dictionary<string, List<QueueableAction>> _QueuedActions { get; set; }
        /// <summary>
        /// Lazily loads storage on first access, grouping actions by User; stored actions failing
        /// the IsNullOrEmpty check on User or Name are deleted from storage instead of being
        /// loaded.
        /// </summary>
        private static Dictionary<string, List<QueueableAction>> QueuedActionsDict
        {
            get
            {
                if (_QueuedActions == null)
                {
                    _QueuedActions = new Dictionary<string, List<QueueableAction>>();
                    var actions = queuedActionsStore.GetAll();
                    if (actions != null)
                    {
                        foreach (QueueableAction action in actions)
                        {
                            if (action.User.IsNullOrEmpty() || action.Name.IsNullOrEmpty())
                            {
                                queuedActionsStore.Delete(action.StorageId);
                                continue;
                            }
                            if (!_QueuedActions.ContainsKey(action.User)) { _QueuedActions.Add(action.User, new List<QueueableAction>()); }
                            _QueuedActions[action.User].Add(action);
                        }
                    }
                }
                return _QueuedActions;
            }
        }

        /// <summary>
        /// Repeatedly removes the newest action, from both memory and storage, until GetQueueSize
        /// reports zero.
        /// </summary>
        internal static void EmptyQueue(string username)
        {
            while (GetQueueSize(username) > 0)
            {
                Dequeue(username);
            }
        }

        /// <summary>
        /// Returns the live list held in the dictionary, or a new empty list for an unknown user.
        /// </summary>
        internal static IEnumerable<QueueableAction> QueuedActions(string username)
        {
            if (QueuedActionsDict.ContainsKey(username)) { return QueuedActionsDict[username]; }
            return new List<QueueableAction>();
        }

        private static QueuedActionsStorageHelper queuedActionsStore
        {
            get
            {
                if (_queuedActionsStore == null)
                {
                    _queuedActionsStore = new QueuedActionsStorageHelper();
                }
                return _queuedActionsStore;
            }
        }


        #region Enqueue

        /// <summary>
        /// Adds to memory first, then inserts into storage. On a failed insert, Pop is called on
        /// the user's list and false is returned without raising QueueChanged.
        /// </summary>
        public static bool Enqueue(QueueableAction queueable)
        {
            if (!QueuedActionsDict.ContainsKey(queueable.User)) { QueuedActionsDict.Add(queueable.User, new List<QueueableAction>()); }
            QueuedActionsDict[queueable.User].Add(queueable);
            var result = queuedActionsStore.Insert(queueable);
            
            if (!result)
            {
                QueuedActionsDict[queueable.User].Pop();
                return result;
            }
            QueueChanged?.Invoke(null, new EventArgs());

            return result;
        }

        #endregion


        #region Dequeue

        public static void Remove(QueueableAction action)
        {
            Dequeue(action.User, action.StorageId);
            QueueChanged?.Invoke(null, new EventArgs());
        }
        public static void Remove(string username, string actionId)
        {
            if (QueuedActionsDict.ContainsKey(username))
            {
                Dequeue(username, actionId);
                QueueChanged?.Invoke(null, new EventArgs());
            }
        }

        /// <summary>
        /// When no action has the id, FirstOrDefault yields null, IndexOf gives -1 and null is
        /// returned without touching storage.
        /// </summary>
        private static QueueableAction Dequeue(string username, string actionId)
        {
            int index = QueuedActionsDict[username].IndexOf(QueuedActionsDict[username].FirstOrDefault(a => a.StorageId == actionId));
            if (index < 0) { return null; }
            return Dequeue(username, index);
        }

        /// <summary>
        /// Picks the last index, so actions come off newest first; with three queued, index 2 is
        /// taken.
        /// </summary>
        private static QueueableAction Dequeue(string username)
        {
            return Dequeue(username, GetQueueSize(username) - 1);
        }

        /// <summary>
        /// If the storage delete fails, the action is appended back to the end of the list, not its
        /// old position, and null is returned; ProcessQueue stops on that null.
        /// </summary>
        private static QueueableAction Dequeue(string username, int index)
        {
            QueueableAction action = null;
            if (QueuedActionsDict.ContainsKey(username))
            {
                action = QueuedActionsDict[username].Pop(index);
                if (!queuedActionsStore.Delete(action.StorageId))
                {
                    QueuedActionsDict[username].Add(action);
                    return null;
                }
            }
            return action;
        }

        public static int GetQueueSize(string username)
        {
            if (!username.IsNullOrEmpty() && QueuedActionsDict.ContainsKey(username))
            {
                return QueuedActionsDict[username].Count();
            }
            return 0;
        }

        #endregion


        #region Processing

        /// <summary>
        /// Each action is removed from memory and storage before its popup is shown. Actions whose
        /// popup did not succeed are collected and re-enqueued after the loop, so they get new
        /// places at the end of the queue.
        /// </summary>
        internal static async Task<IEnumerable<QueueableAction>> ProcessQueue(string username)
        {
            List<QueueableAction> skipActions = new List<QueueableAction>();
            ContinueProcessing = true;
            // The loop ends when the queue is empty or the user chose CancelAll in a popup.
            while (ContinueProcessing && GetQueueSize(username) > 0)
            {
                var action = Dequeue(username);
                if (action == null) { break; }
                bool result = await ProcessAction(action, true, () => { ContinueProcessing = false; });
                if (!result) { skipActions.Add(action); }
            }
            if (skipActions.Count() > 0)
            {
                skipActions.ForEach(a => Enqueue(a));
                // After a cancel, the return value becomes the user's whole remaining list:
                // unprocessed actions plus the re-enqueued skipped ones.
                if (!ContinueProcessing) { skipActions = QueuedActionsDict[username]; }
                MessageHelper.ShortToast($"Queue processed. {skipActions.Count()} actions skipped.");
                return skipActions;
            }
            MessageHelper.ShortToast("Queue processed");
            // Null, not an empty list, signals that nothing was skipped.
            return null;
        }

        /// <summary>
        /// Types without a matching popup return false with no UI, which ProcessQueue counts as
        /// skipped.
        /// </summary>
        public static async Task<bool> ProcessAction(QueueableAction action, bool processingAll, Action cancelAllFunc = null)
        {
            IResolutionPopupView<bool> popup = null;
            switch (action.Type)
            {
                case QueueTypes.QuickCheckout:
                    popup = new QueuedOrderTemplateQuickCheckoutSummaryPopupView(action, processingAll);
                    break;
                case QueueTypes.AddToCart: 
                    popup = new QueuedAddToCartSummaryPopupView(action, processingAll);
                    break;
            }
            if (popup != null)
            {
                if(cancelAllFunc != null && popup is QueuedActionProcessPopupViewBase)
                {
                    (popup as QueuedActionProcessPopupViewBase).CancelAll += (sender, e) => { cancelAllFunc(); };
                }
                // Opening is not awaited; the result comes from the popup's Resolution task, and
                // the popup is removed only after it resolves.
                _ = PopupHelper.InitializeAndOpenLockedPopup(popup);
                var result = await popup.Resolution;
                await PopupHelper.RemovePopup(popup as IPopupView);
                if (result)
                {
                    // Only a successful resolution refreshes the cart badge and raises
                    // QueueChanged.
                    NavigationHelper.UpdateCartItemCount();
                    QueueChanged?.Invoke(null, new EventArgs());
                }
                return result;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Prompts for a label prefilled with the short type code, for example "ATC: " followed by
        /// inputPrefil for AddToCart. A null or empty answer, such as a cancel, queues nothing and
        /// shows no message.
        /// </summary>
        public static async Task Enqueue(QueueTypes type, AddedFromLocations addedFrom, string inputPrefil, Func<IEnumerable<QueueableItem>> itemsFunc, string successMessage, string failMessage, string exceptionMessage = null, long id = 0)
        {
            try
            {
                string name = await PopupHelper.GetTextInput("Name or label for action", "Adding To Your Offline Queue", GetShortType(type) + ": " + inputPrefil, "Add", "Cancel", true);
                if (!name.IsNullOrEmpty())
                {
                    // itemsFunc is called only once a name is given, and inside the try, so
                    // exceptions it throws lead to the alert below.
                    if (Enqueue(new QueueableAction(SecureStorageHelper.GetUsername(),
                                                    type,
                                                    name, addedFrom)
                                                    {
                                                        ID= id,
                                                        Items = itemsFunc()
                                                    }))
                    {
                        MessageHelper.ShortToast(successMessage);
                        return;
                    }
                    await PopupHelper.Alert(failMessage + "\n\nPlease try again, or contact us for assistance.");
                }
            }
            catch (Exception e)
            {
                e.Log("OfflineQueueHelper", "Enqueue");
                // Falls back to failMessage when no exceptionMessage was supplied.
                await PopupHelper.Alert($"{exceptionMessage.IfNullOrEmpty(failMessage)}\n\nPlease try again, or contact us for assistance.");
            }
        }
        private static string GetShortType(Helpers.QueueTypes type)
        {
            switch (type)
            {
                case Helpers.QueueTypes.QuickCheckout:
                    return "QC";
                case Helpers.QueueTypes.AddToCart:
                    return "ATC";
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// async void, so callers cannot await the prompt; confirm runs only when the user answers
        /// Yes.
        /// </summary>
        public static async void HandleOutOfSyncItems(Action confirm)
        {
            bool sync = await PopupHelper.Confirm("Some of your data is out of sync.\n\nWould you like to sync?", "Out of Sync", "Yes", "No");
            if (sync)
            {
                confirm();
            }
        }
    }
    /// <summary>
    /// One queued request, stored and grouped by User; Items holds the lines replayed by the
    /// summary popups.
    /// </summary>
    public class QueueableAction
    {
        public QueueableAction() { }
        public QueueableAction(string username, QueueTypes type, string name, AddedFromLocations addedFrom)
        {
            User = username;
            Type = type;
            Name = name;
            AddedFrom = addedFrom;
        }

        private string _StorageId { get; set; }
        /// <summary>
        /// The first read assigns a new GUID when none is set, so an action gets a stable id even
        /// if it was never given one; Dequeue and Remove match on this value.
        /// </summary>
        public string StorageId
        {
            get
            {
                if (_StorageId.IsNullOrEmpty()) { _StorageId = Guid.NewGuid().ToString(); }
                return _StorageId;
            }
            set
            {
                _StorageId = value;
            }
        }
        public string TypeFriendlyString { get { return Type.ToString(); } }
        public QueueTypes Type { get; set; }
        public long ID { get; set; }
        public IEnumerable<QueueableItem> Items { get; set; }
        public string User { get; set; }
        public string Name { get; set; }
        public AddedFromLocations AddedFrom { get; set; }
        /// <summary>
        /// Counts by enumerating Items on each read.
        /// </summary>
        public string ItemCountString { get { return Items.Count().ToString(); } }
    }
    public class QueueableItem
    {

        public string PartNo { get; set; }
        public int Quantity { get; set; }
        public string UOM { get; set; }
        public string Description { get; set; }
        public string PriceDisplay { get; set; }
    }
}
