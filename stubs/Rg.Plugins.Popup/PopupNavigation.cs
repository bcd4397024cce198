// Stand-in for the Rg.Plugins.Popup library (not served by NuGet here): PopupNavigation.Instance,
// an overlay stack kept apart from Xamarin.Forms' modal stack, so any page in it can be removed.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static IPopupNavigation _instance;

        public static IPopupNavigation Instance => _instance ?? (_instance = new PopupStackNavigation());

        public static void SetInstance(IPopupNavigation instance)
        {
            _instance = instance;
        }
    }

    internal class PopupStackNavigation : IPopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();

        public PopupStackNavigation()
        {
            PopupStack = new ReadOnlyCollection<PopupPage>(_stack);
        }

        public IReadOnlyList<PopupPage> PopupStack { get; }

        public event Action<PopupPage> Pushed;

        public event Action<PopupPage> Popped;

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page))
                throw new InvalidOperationException("The popup page is already on the popup stack.");

            _stack.Add(page);
            if (Application.Current != null)
                page.Parent = Application.Current;

            page.RaiseAppearingAnimationBegin();
            ((IPageController)page).SendAppearing();
            if (animate && page.Animation != null)
                await page.Animation.Appearing(page.Content, page);
            page.RaiseAppearingAnimationEnd();

            Pushed?.Invoke(page);
        }

        public Task PopAsync(bool animate = true)
        {
            if (_stack.Count == 0)
                throw new InvalidOperationException("The popup stack is empty.");
            return RemovePageAsync(_stack[_stack.Count - 1], animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            if (_stack.Count == 0)
                throw new InvalidOperationException("The popup stack is empty.");
            foreach (var page in _stack.ToArray())
                await RemovePageAsync(page, animate);
        }

        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (!_stack.Contains(page))
                throw new InvalidOperationException("The popup page has not been pushed or was already removed.");

            // As in the library, the platform removes the page later on the UI thread, so the
            // caller never resumes before the code that asked for the removal has run on.
            await Task.Yield();
            page.RaiseDisappearingAnimationBegin();
            if (animate && page.Animation != null)
                await page.Animation.Disappearing(page.Content, page);

            // Another caller may have removed it while the animation ran.
            if (!_stack.Remove(page))
                return;

            ((IPageController)page).SendDisappearing();
            page.RaiseDisappearingAnimationEnd();
            if (page.Parent == Application.Current)
                page.Parent = null;

            Popped?.Invoke(page);
        }
    }
}
