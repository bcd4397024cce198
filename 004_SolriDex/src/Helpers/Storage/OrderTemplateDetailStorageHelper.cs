/*
 * Stores order template details as child rows, and passes each insert on to the template's lines
 * and permissions. Each table clear is passed on to both child stores.
 */
namespace SolriDex.Helpers.Storage
{
	using ApiModels;
	using SolriDex.Helpers.Storage.Base;
	using SolriDex.Models.Storage;

	public class OrderTemplateDetailStorageHelper : SubItemStorageHelperBase<StoredTemplateDetailModel, OrderTemplateDetailModel>
	{
		private readonly OrderTemplateItemDetailStorageHelper itemStore;
		private readonly OrderTemplatePermissionDetailStorageHelper permStore;

		public OrderTemplateDetailStorageHelper()
		{
			this.itemStore = new OrderTemplateItemDetailStorageHelper();
			this.permStore = new OrderTemplatePermissionDetailStorageHelper();
		}

		public override void EmptyTable()
		{
			base.EmptyTable();
			this.itemStore.EmptyTable();
			this.permStore.EmptyTable();
		}

		public override bool Insert(OrderTemplateDetailModel obj, string parentId)
		{
			// Each tuple pairs a child store's InsertAll with the collection it receives, so lines
			// and permissions are written along with the detail.
			return InsertWithChildren(obj, parentId, (itemStore.InsertAll, obj.Lines), (permStore.InsertAll, obj.Permissions));
		}
	}
}
