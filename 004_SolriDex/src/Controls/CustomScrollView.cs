using Xamarin.Forms;

namespace SolriDex.Controls
{
    /// <summary>
    /// The app's scroll view; pages use it wherever their content may outgrow the screen.
    /// </summary>
    public class CustomScrollView : ScrollView
    {
    }
}
