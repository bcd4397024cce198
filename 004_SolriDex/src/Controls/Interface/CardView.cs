using Xamarin.Forms;

namespace SolriDex.Controls.Interface
{
    /// <summary>
    /// Frame used as a card around a block of content; its look comes from the Card styles.
    /// </summary>
    public class CardView : Frame
    {
    }
}
