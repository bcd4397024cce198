using Xamarin.Forms;

namespace SolriDex.Controls.Interface
{
    /// <summary>
    /// Multi-line editor drawn with a border; the border itself comes from the platform renderers.
    /// </summary>
    public class BorderedEditor : Editor
    {
    }
}
