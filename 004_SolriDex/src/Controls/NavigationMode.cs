namespace SolriDex.Controls
{
    /// <summary>
    /// Kind of navigation: back, a new page, a tab switch, or forward.
    /// </summary>
    public enum NavigationMode
    {
        Back,
        New,
        Tabbed,
        Forward
    }
}
