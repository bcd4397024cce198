/*
 * Stores shipping addresses as child rows of a parent record, mapping incoming objects to stored
 * address entities before the shared sub-item insert.
 */
namespace SolriDex.Helpers.Storage
{
	using System.Collections.Generic;
	using ApiModels;
	using SQLite;
	using SolriDex.Helpers.Storage.Base;
	using SolriDex.Models;
	using SolriDex.Models.Storage;

	public class AddressInfoStorageHelper : SubItemStorageHelperBase<StoredAddressInfo, AddressInfo>
	{
		public void InsertAll(SQLiteConnection connection, IEnumerable<object> objs, string parentId)
		{
			base.InsertAll(connection, objs.MapTo<IEnumerable<StoredAddressInfo>>(), parentId);
		}
	}
}
