/*
 * Stores order template permission entries as child rows, mapping the incoming object to stored
 * permission entities before the shared sub-item insert.
 */
namespace SolriDex.Helpers.Storage
{
	using System.Collections.Generic;
	using ApiModels;
	using SQLite;
	using SolriDex.Helpers.Storage.Base;
	using SolriDex.Models;
	using SolriDex.Models.Storage;

	public class OrderTemplatePermissionDetailStorageHelper : SubItemStorageHelperBase<StoredOrderTemplatePermissionDetail, OrderTemplatePermissionDetailsModel>
	{
		public void InsertAll(SQLiteConnection connection, object objs, string parentId)
		{
			base.InsertAll(connection, objs.MapTo<IEnumerable<StoredOrderTemplatePermissionDetail>>(), parentId);
		}
	}
}
