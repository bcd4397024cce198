/*
 * A named list of main menu items, suited to grouped menus; the parameterless constructor leaves
 * Name null.
 */
using System.Collections.Generic;

namespace SolriDex.Models
{
    public class MenuGroup : List<MainMenuItem>
    {
        public MenuGroup() { }

        public MenuGroup(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
