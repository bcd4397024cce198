using Xamarin.Forms;

namespace SolriDex.Controls.Interface
{
    /// <summary>
    /// Picker without the native border or underline, so CustomPicker can draw its own outline
    /// around it. The platform renderers remove the border.
    /// </summary>
    public class BorderlessPicker : Picker
    {
    }
}
