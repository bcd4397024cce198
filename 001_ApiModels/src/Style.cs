/*
 * Keys a set of string attribute pairs and marks whether it is a global color style.
 */
using System.Collections.Generic;

namespace ApiModels
{
	public class Style
	{
		public string Key { get; set; }
		public bool IsGlobalColorStyle { get; set; }
		public IEnumerable<KeyValuePair<string,string>> Attributes { get; set; }
	}
}
