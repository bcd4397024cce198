// Stand-in for the Rg.Plugins.Popup library (not served by NuGet here): an optional animation run
// when a PopupPage is pushed or removed with animate = true.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    public interface IPopupAnimation
    {
        Task Appearing(View content, PopupPage page);

        Task Disappearing(View content, PopupPage page);
    }
}
