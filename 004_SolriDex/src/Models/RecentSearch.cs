/*
 * One recent search: the query text and when it ran.
 */
using System;

namespace SolriDex.Models
{
    public class RecentSearch
    {
        public string Query { get; set; }
        public DateTime Executed { get; set; }
    }
}
