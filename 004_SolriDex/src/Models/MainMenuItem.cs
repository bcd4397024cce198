/*
 * One main menu entry: its title, its icon and the action it triggers.
 */
namespace SolriDex.Models
{
    public class MainMenuItem
    {
        public string Title { get; set; }
        public MenuItemActions Action { get; set; }
        public string Icon { get; set; }
    }
}
