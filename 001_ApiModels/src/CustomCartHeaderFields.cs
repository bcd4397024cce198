/*
 * Adds nothing to CartCheckoutFieldDetails; it only gives custom cart header fields their own
 * type.
 */
namespace ApiModels
{
    public class CustomCartHeaderFields : CartCheckoutFieldDetails
    {
    }
}
