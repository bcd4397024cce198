/*
 * Exposes a settable task whose result, of type T, callers can await.
 */
using System.Threading.Tasks;

namespace SolriDex.Models
{
    public interface IHasResolution<T>
    {
        Task<T> Resolution { get; set; }
    }
}
