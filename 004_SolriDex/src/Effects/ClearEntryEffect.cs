using Xamarin.Forms;

namespace SolriDex.Effects
{
    /// <summary>
    /// Adds the platform's clear button to an entry. It resolves to the platform effect exported
    /// as "ClearEntryEffect" under the resolution group "SolriDex"; where none is exported it does
    /// nothing.
    /// </summary>
    public class ClearEntryEffect : RoutingEffect
    {
        public ClearEntryEffect() : base("SolriDex.ClearEntryEffect")
        {
        }
    }
}
