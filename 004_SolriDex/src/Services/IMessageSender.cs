namespace SolriDex.Services
{
    /// <summary>
    /// Sender type of the speech to text messages. MessagingCenter matches subscribers on the
    /// sender's generic type, so senders must name this interface explicitly.
    /// </summary>
    public interface IMessageSender
    {
    }
}
