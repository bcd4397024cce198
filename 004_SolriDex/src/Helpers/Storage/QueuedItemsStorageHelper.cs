/*
 * Stores the items of a queued action as child rows, mapping each incoming object to a stored item
 * before the shared sub-item insert.
 */
namespace SolriDex.Helpers.Storage
{
	using System.Collections.Generic;
	using SQLite;
	using SolriDex.Helpers.Storage.Base;
	using SolriDex.Models;
	using SolriDex.Models.Storage;

	public class QueuedItemsStorageHelper : SubItemStorageHelperBase<StoredQueueableItem, QueueableItem>
	{
		public void InsertAll(SQLiteConnection connection, IEnumerable<object> objs, string parentId)
		{
			base.InsertAll(connection, objs.MapTo<IEnumerable<StoredQueueableItem>>(), parentId);
		}
	}
}
