/*
 * Stores order template headers with their selected ship-to address as a child row, and clears the
 * address table along with its own.
 */
namespace SolriDex.Helpers.Storage
{
	using ApiModels;
	using SolriDex.Helpers.Storage.Base;
	using SolriDex.Models.Storage;

	public class OrderTemplateStorageHelper : StorageHelperBase<StoredOrderTemplate, OrderTemplateHeader>
	{
		private readonly AddressInfoStorageHelper addressStore;

		public OrderTemplateStorageHelper()
		{
			this.addressStore = new AddressInfoStorageHelper();
		}

		public override void EmptyTable()
		{
			base.EmptyTable();
			this.addressStore.EmptyTable();
		}

		public override bool Insert(OrderTemplateHeader obj)
		{
			// The single address is wrapped in an array because the child insert takes a
			// collection.
			return InsertWithChildren(
				obj,
				addressStore.InsertAll,
				new AddressInfo[]
				{
					obj.SelectedShipToAddress,
				});
		}
	}
}
