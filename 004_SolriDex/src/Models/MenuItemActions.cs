/*
 * Enumerates menu actions with explicit values 0 through 17, so each number stays fixed even if
 * members are reordered in the source.
 */
namespace SolriDex.Models
{
    public enum MenuItemActions
    {
        Home = 0,
        Search = 1,
        Cart = 2,
        Categories = 3,
        MyAccount = 4,
        BranchLocator = 5,
        Contact = 6,
        AppFeedback = 7,
        Settings = 8,
        Login = 9,
        Logout = 10,
        Chat = 11,
        Queue = 12,
        OrderTemplates = 13,
        WishLists = 14,
        Favorites = 15,
        AppHelp = 16,
        HelpFindPart = 17
    }
}
