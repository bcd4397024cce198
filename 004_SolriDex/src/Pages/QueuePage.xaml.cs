using SolriDex.Controls.Interface;
using Xamarin.Forms;

namespace SolriDex.Pages
{
	public partial class QueuePage : ContentPage
	{
	}
}
