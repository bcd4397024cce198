/*
 * Persists FAQ models using only the shared base storage behaviour.
 */
namespace SolriDex.Helpers.Storage
{
	using ApiModels;
	using SolriDex.Helpers.Storage.Base;
	using SolriDex.Models.Storage;

	public class FAQStorageHelper : StorageHelperBase<StoredFAQModel, AppFAQModel>
	{
	}
}
