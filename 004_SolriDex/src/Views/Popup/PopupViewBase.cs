/*
 * Base for content hosted in a popup page, giving subclasses shared closing logic and overridable
 * appearing, disappearing and cancel hooks.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using SolriDex.Helpers;
using SolriDex.Models.Popup;
using Xamarin.Forms;

namespace SolriDex.Views.Popup
{
    public abstract class PopupViewBase : ContentView, IPopupView
    {
        /// <summary>
        /// If a Popup was assigned, that specific page is removed; otherwise PopupHelper removes
        /// the last popup instead.
        /// </summary>
        public virtual async Task Close()
        {
            if (Popup != null)
            {
                await PopupHelper.RemovePopup(Popup);
            }
            else
            {
                await PopupHelper.RemoveLastPopup();
            }
        }

        public virtual void OnDisappearingAction() { }

        public virtual void OnAppearingAction() { }

        /// <summary>
        /// Cancelling simply closes by default, and subclasses override it to report the outcome.
        /// </summary>
        public virtual void OnCanceled() { Close(); }

        /// <summary>
        /// The popup associated with this popup view.
        /// </summary>
        public PopupPage Popup { get; set; }
    }
}
