/*
 * Holds one question and answer pair with the DateTime of its last update.
 */
using System;

namespace ApiModels
{
    public class AppFAQModel
    {
        public string Question { get; set; }
        public string Answer { get; set; }
        public DateTime LastUpdate { get; set; }
    }
}
