/*
 * Stores each simple SKU record once and links it to wish lists, favorite categories or order
 * templates through three cross-reference helpers. An upsert inserts or updates the SKU row, then
 * records a link from the given parent id to the SKU's key in the chosen cross-reference. Reads go
 * the other way: the parent id and type pick a cross-reference, and its keys are looked up as
 * SKUs. Clearing the SKU table clears all three link tables too.
 */
namespace SolriDex.Helpers.Storage
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using ApiModels;
	using SQLite;
	using SolriDex.Helpers.Storage.Base;
	using SolriDex.Models;
	using SolriDex.Models.Storage;
	using SolriDex.Models.Storage.Base;

	public class SimpleSkuStorageHelper : StorageHelperBase<StoredSimpleSku, SimpleSku>
	{
		private readonly SimpleSkuWishListXRefHelper wlXref;
		private readonly SimpleSkuFavoritesXRefHelper favXref;
		private readonly SimpleSkuOrderTemplatesXRefHelper otXref;

		public SimpleSkuStorageHelper()
		{
			this.wlXref = new SimpleSkuWishListXRefHelper();
			this.favXref = new SimpleSkuFavoritesXRefHelper();
			this.otXref = new SimpleSkuOrderTemplatesXRefHelper();
		}

		public override void EmptyTable()
		{
			base.EmptyTable();

			this.wlXref.EmptyTable();
			this.favXref.EmptyTable();
			this.otXref.EmptyTable();
		}

		/// <summary>
		/// Objects that are not a SimpleSku, null included, are skipped without error. It throws
		/// when either the SKU write or the link write reports no affected rows, so the failure
		/// reaches the caller.
		/// </summary>
		public void UpsertForItem<T>(SQLiteConnection connection, object obj, string parentId, SimpleSkuXrefStorageHelperBase<T> xrefHelper)
			where T : SimpleSkuXref, IGetPrimaryKey, new()
		{
			if (obj is SimpleSku ssku)
			{
				var ent = ssku.MapTo<StoredSimpleSku>();

				StoredSimpleSku existing = null;

				try
				{
					// sqlite-net's Get throws when no row has the key; the empty catch turns that
					// into a null, which selects the insert path.
					existing = connection.Get<StoredSimpleSku>(ent.GetPrimaryKey());
				}
				catch
				{
				}

				var rows = 0;

				if (existing == null)
				{
					rows = connection.Insert(ent);
				}
				else
				{
					rows = connection.Update(ent);
				}

				// Because || short-circuits, the link is written only after a SKU write that
				// affected at least one row.
				if (rows <= 0 || xrefHelper.Upsert(connection, parentId, ent.GetPrimaryKey()) <= 0)
				{
					throw new Exception();
				}
			}
		}

		public void UpsertForItems<T>(SQLiteConnection connection, IEnumerable<object> objs, string parentId, SimpleSkuXrefStorageHelperBase<T> xrefHelper)
			where T : SimpleSkuXref, IGetPrimaryKey, new()
		{
			foreach (var obj in objs)
			{
				this.UpsertForItem(connection, obj, parentId, xrefHelper);
			}
		}

		public void UpsertForOrderTemplateItem(SQLiteConnection connection, object obj, string parentId)
		{
			this.UpsertForItem(connection, obj, parentId, this.otXref);
		}

		public void UpsertForOrderTemplateItems(SQLiteConnection connection, IEnumerable<object> objs, string parentId)
		{
			this.UpsertForItems(connection, objs, parentId, this.otXref);
		}

		public void UpsertForWishListItem(SQLiteConnection connection, object obj, string parentId)
		{
			this.UpsertForItem(connection, obj, parentId, this.wlXref);
		}

		public void UpsertForFavoriteItem(SQLiteConnection connection, object obj, string parentId)
		{
			this.UpsertForItem(connection, obj, parentId, this.favXref);
		}

		internal bool UpsertForFavoriteItems(IEnumerable<SimpleSku> detailInfo, string catId)
		{
			try
			{
				using (var connection = Connection)
				{
					lock (Locker)
					{
						// The SKU rows and their category links are written in one transaction
						// while the lock is held.
						connection.RunInTransaction(() =>
						{
							UpsertAll(connection, detailInfo);
							// Each link pairs the category id with the SKU's part number.
							favXref.UpsertAll(connection, detailInfo.Select(s => new SimpleSkuFavoriteXref(catId, s.PartNo)));
						});

						return true;
					}
				}
			}
			catch (Exception ex)
			{
				ex.Log(nameof(SimpleSkuStorageHelper), nameof(GetAllForParent));
				return false;
			}
		}

		public IEnumerable<SimpleSku> GetAllForParent(string parentId, SkuParentType type)
		{
			IEnumerable<string> keys = null;

			switch (type)
			{
				case SkuParentType.WishList:
					keys = wlXref.GetAllForParent(parentId);
					break;

				case SkuParentType.Favorite:
					keys = favXref.GetAllForParent(parentId);
					break;

				case SkuParentType.OrderTemplate:
					keys = otXref.GetAllForParent(parentId);
					break;
			}

			// Returns null when the type matches no case, when the parent has no links, or when
			// reading fails. Otherwise each linked key is fetched as a stored SKU and mapped back.
			if (keys != null && keys.Count() > 0)
			{
				try
				{
					using (var connection = Connection)
					{
						lock (Locker)
						{
							return keys.Select(p => connection.Get<StoredSimpleSku>(p)).MapTo<IEnumerable<SimpleSku>>();
						}
					}
				}
				catch (Exception ex)
				{
					ex.Log(nameof(SimpleSkuStorageHelper), nameof(GetAllForParent));
				}

				return null;
			}

			return null;
		}

		public enum SkuParentType
		{
			WishList,
			Favorite,
			OrderTemplate,
		}
	}
}
