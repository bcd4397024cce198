/*
 * Stored FAQ entry holding a question, its answer and the time of its last update; it derives from
 * DBAutoIDBase.
 */
using Newtonsoft.Json;
using System;
using SolriDex.Models.Storage.Base;

namespace SolriDex.Models.Storage
{
    public class StoredFAQModel : DBAutoIDBase
    {
        public string Question { get; set; }
        public string Answer { get; set; }
        public DateTime LastUpdate { get; set; }
    }
}
