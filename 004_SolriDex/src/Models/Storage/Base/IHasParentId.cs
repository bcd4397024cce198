/*
 * Gives a stored model a settable string id for its parent.
 */
namespace SolriDex.Models.Storage.Base
{
    public interface IHasParentId
    {
        string ParentId { get; set; }
    }
}
