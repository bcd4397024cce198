/*
 * Ties a view to its Rg.Plugins popup page, with appearing, disappearing and cancel hooks and an
 * awaitable close.
 */
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;

namespace SolriDex.Models.Popup
{
    public interface IPopupView
    {
        PopupPage Popup { get; set; }

        void OnAppearingAction();
        void OnDisappearingAction();
        void OnCanceled();

        Task Close();
    }
}
