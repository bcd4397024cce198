namespace SolriDex.Models
{
    /// <summary>
    /// Shared code reaches the platform clipboard through this interface.
    /// </summary>
    public interface IClipboard
    {
        /// <summary>
        /// Copy a text to system clip board
        /// </summary>
        /// <param name="text">Text to copy</param>
        void CopyToClipboard(string text);
    }
}
