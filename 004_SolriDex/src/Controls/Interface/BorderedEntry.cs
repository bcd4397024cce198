namespace SolriDex.Controls.Interface
{
    /// <summary>
    /// Entry drawn with a border; the border itself comes from the platform renderers.
    /// </summary>
    public class BorderedEntry : CustomEntry
    {
    }
}
