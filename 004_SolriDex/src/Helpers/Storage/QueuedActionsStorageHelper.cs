/*
 * Persists queued actions together with their queued items, inserting and deleting the items as
 * children of each action.
 */
namespace SolriDex.Helpers.Storage
{
	using SolriDex.Helpers.Storage.Base;
	using SolriDex.Models.Storage;

	public class QueuedActionsStorageHelper : StorageHelperBase<StoredQueueableAction, QueueableAction>
	{
		private readonly QueuedItemsStorageHelper queuedItemsStore;

		public QueuedActionsStorageHelper()
		{
			this.queuedItemsStore = new QueuedItemsStorageHelper();
		}

		public override bool Insert(QueueableAction obj)
		{
			return InsertWithChildren(obj, queuedItemsStore.InsertAll, obj.Items);
		}

		public override bool Delete(string id)
		{
			// Passes the item store's delete-by-parent so the action's items are removed along
			// with it.
			return DeleteWithChildren(id, queuedItemsStore.DeleteByParentId);
		}
	}
}
