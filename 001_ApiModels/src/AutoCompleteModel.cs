/*
 * Holds an autocomplete query together with two string sequences for it, named suggestions and
 * data.
 */
using System.Collections.Generic;

namespace ApiModels
{
    public class AutoCompleteModel
    {
        public string Query { get; set; }
        public IEnumerable<string> Suggestions { get; set; }
        public IEnumerable<string> Data { get; set; }
    }
}
