using Xamarin.Forms;

namespace SolriDex.Controls
{
    /// <summary>
    /// StackLayout tagged with an identity, so code can find it again among its siblings.
    /// </summary>
    public class IdentifiedStackLayout : StackLayout
    {
        public string Identity { get; }

        public IdentifiedStackLayout(string identity)
        {
            Identity = identity;
        }
    }
}
