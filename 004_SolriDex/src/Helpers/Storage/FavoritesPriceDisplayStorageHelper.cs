/*
 * Price display storage for favorites, with all behaviour from the shared base.
 */
namespace SolriDex.Helpers.Storage
{
	using SolriDex.Helpers.Storage.Base;

	public class FavoritesPriceDisplayStorageHelper : PriceDisplayStorageHelperBase
	{
	}
}
