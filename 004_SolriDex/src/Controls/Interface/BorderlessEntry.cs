namespace SolriDex.Controls.Interface
{
    /// <summary>
    /// Entry drawn without the native border or underline, for use inside the app's own boxes. The
    /// platform renderers remove the border and read the scroll flags.
    /// </summary>
    public class BorderlessEntry : CustomEntry
    {
        /// <summary>
        /// False keeps the text from scrolling vertically inside the entry.
        /// </summary>
        public bool EnableVerticalScroll { get; set; } = true;

        /// <summary>
        /// False keeps the text from scrolling horizontally inside the entry.
        /// </summary>
        public bool EnableHorizontalScroll { get; set; } = true;
    }
}
