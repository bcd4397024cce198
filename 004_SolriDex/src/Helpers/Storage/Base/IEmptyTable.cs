/*
 * A storage contract with a single call that empties the table.
 */
namespace SolriDex.Helpers.Storage.Base
{
    public interface IEmptyTable
    {
        void EmptyTable();
    }
}
