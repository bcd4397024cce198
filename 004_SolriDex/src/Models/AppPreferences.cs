/*
 * User preferences; here only whether checkout asks for a password.
 */
namespace SolriDex.Models
{
    public class AppPreferences
    {
        public bool RequirePasswordOnCheckout { get; set; }
    }
}
