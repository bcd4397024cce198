/*
 * Saves order template line items, then upserts each line's SKU and links it to that line through
 * the order-template cross-reference.
 */
namespace SolriDex.Helpers.Storage
{
	using ApiModels;
	using SQLite;
	using SolriDex.Helpers.Storage.Base;
	using SolriDex.Models;
	using SolriDex.Models.Storage;

	public class OrderTemplateItemDetailStorageHelper : SubItemStorageHelperBase<StoredOrderTemplateItemDetail, OrderTemplateItemDetail>
	{
		private readonly SimpleSkuStorageHelper skuStore;

		public OrderTemplateItemDetailStorageHelper()
		{
			this.skuStore = new SimpleSkuStorageHelper();
		}

		public void InsertAll(SQLiteConnection connection, object objs, string parentId)
		{
			var entities = objs.MapTo<System.Collections.Generic.IEnumerable<StoredOrderTemplateItemDetail>>();

			base.InsertAll(connection, entities, parentId);

			// Runs after the base insert, so each entity's primary key becomes the parent id of
			// its SKU link.
			foreach (var item in entities)
			{
				skuStore.UpsertForOrderTemplateItem(connection, item.Sku, item.GetPrimaryKey());
			}
		}
	}
}
