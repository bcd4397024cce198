namespace SolriDex.Controls.Interface
{
    // For Toasts (native notifications)
    public interface IMessage
    {
        /// <summary>
        /// Shows the message as a longer toast; ShortAlert shows a brief one.
        /// </summary>
        void LongAlert(string message);

        void ShortAlert(string message);
    }
}
