/*
 * Kind of connected client, held in ClientInfo.Type; None is the default value, 0.
 */
namespace WAChat.Models
{
    public enum ClientType
    {
        None,
        User,
        Operator
    }
}
