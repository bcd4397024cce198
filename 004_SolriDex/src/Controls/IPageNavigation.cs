/*
 * Hooks a page implements to react when it is navigated to or away from.
 */
namespace SolriDex.Controls
{
    public interface IPageNavigation
    {
        void OnNavigatedTo(NavigationEventArgs args);

        void OnNavigatedFrom(NavigationEventArgs args);
    }
}
