/*
 * Adds view data to a field config: the control type as the nested enum and as a string, a string
 * map of types, a current value of any type, checked state and allowed values as a sequence.
 */
using System.Collections.Generic;

namespace ApiModels
{
    public class UserMiscFieldConfigViewModel : UserMiscFieldConfig
    {
        public FieldControlType ControlTypeEnum { get; set; }
        public object Value { get; set; }
        public bool IsChecked { get; set; }
        public string ControlTypeString { get; set; }
        public Dictionary<string, string> ControlTypeEnumList { get; set; }
        public IEnumerable<string> AllowedValuesArray { get; set; }
    }
}
