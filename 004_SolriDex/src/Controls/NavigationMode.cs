namespace SolriDex.Controls
{
    /// <summary>
    /// Kind of navigation: back, a new page, or a tab switch.
    /// </summary>
    public enum NavigationMode
    {
        Back,
        New,
        Tabbed
    }
}
