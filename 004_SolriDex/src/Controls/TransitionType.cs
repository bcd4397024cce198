/*
 * Enumerates transition animations with explicit values 0 to 6, fixing each number.
 */
using Xamarin.Forms;

namespace SolriDex.Controls
{
    public enum TransitionType
    {
        Fade = 0,
        Flip = 1,
        Scale = 2,
        SlideFromLeft = 3,
        SlideFromRight = 4,
        SlideFromTop = 5,
        SlideFromBottom = 6
    }
}
