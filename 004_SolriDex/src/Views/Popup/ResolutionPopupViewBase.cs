/*
 * Base for popups that hand back a value: Resolution is a task that a subclass completes through
 * CompletionSource.
 */
using System.Threading.Tasks;
using SolriDex.Models.Popup;
using Xamarin.Forms;

namespace SolriDex.Views.Popup
{
    public abstract class ResolutionPopupViewBase<T> : PopupViewBase, IResolutionPopupView<T>
    {
        public Task<T> Resolution { get; set; }

        protected TaskCompletionSource<T> CompletionSource { get; set; }

        /// <summary>
        /// Each instance gets one completion source, so its Resolution task can complete only once.
        /// </summary>
        public ResolutionPopupViewBase()
        {
            CompletionSource = new TaskCompletionSource<T>();
            this.Resolution = CompletionSource.Task;
        }
    }
}
