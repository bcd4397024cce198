/*
 * A Label subclass that adds nothing; its constructor body is empty.
 */
using Xamarin.Forms;
using Xamarin.Essentials;

namespace SolriDex.Controls.Interface
{
    public class NoScrollbarLabel: Label
    {
        public NoScrollbarLabel()
        {
        }
    }
}
