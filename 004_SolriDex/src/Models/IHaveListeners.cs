/*
 * Pairs the calls that attach and detach an object's listeners.
 */
namespace SolriDex.Models
{
    public interface IHaveListeners
    {
        void AddListeners();
        void RemoveListeners();
    }
}
