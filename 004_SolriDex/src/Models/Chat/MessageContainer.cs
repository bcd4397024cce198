/*
 * Wraps one MessagePayload in a Xamarin.Forms BindableObject; Message is a plain property, so
 * changing it raises no change notification.
 */
using WAChat.Models;
using Xamarin.Forms;

namespace SolriDex.Models.Chat
{
    public class MessageContainer : BindableObject
    {
        public MessagePayload Message { get; set; }

        public MessageContainer() : base() { }

        public MessageContainer(MessagePayload message)
        {
            this.Message = message;
        }
    }
}
