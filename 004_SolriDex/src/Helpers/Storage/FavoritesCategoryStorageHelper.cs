namespace SolriDex.Helpers.Storage
{
	using System;
	using System.Collections.Generic;
	using ApiModels;
	using SolriDex.Helpers.Storage.Base;
	using SolriDex.Models;
	using SolriDex.Models.Storage;

	public class FavoritesCategoryStorageHelper : StorageHelperBase<StoredFavoritesCategory, FavoriteCategories>
	{
		/// <summary>
		/// Clears the categories' links to their SKUs too, so a category synced again holds only
		/// the items it has now.
		/// </summary>
		public override void EmptyTable()
		{
			base.EmptyTable();
			new SimpleSkuFavoritesXRefHelper().EmptyTable();
		}

		/// <summary>
		/// Returns null for ids of zero or below, for a missing row and on any error, which is
		/// logged.
		/// </summary>
		internal IEnumerable<SimpleSku> GetSkus(long catId)
		{
			try
			{
				if (catId > 0)
				{
					using (var connection = Connection)
					{
						lock (Locker)
						{
							// Stored categories are keyed by the id as a string.
							return connection.Get<StoredFavoritesCategory>(catId.ToString())?.Skus;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ex.Log(nameof(FavoritesCategoryStorageHelper), nameof(GetSkus));
			}

			return null;
		}
	}
}
