/*
 * Settings for one configurable user field: control type, enabled and required flags, label,
 * allowed values, validation message and last update details.
 */
using System;
namespace ApiModels
{
    public class UserMiscFieldConfig
    {
        public long Uid { get; set; }
        public string FieldName { get; set; }
        public int ControlType { get; set; }
        public bool Enabled { get; set; }
        public bool Required { get; set; }
        public string Label { get; set; }
        public string AllowedValues { get; set; }
        public DateTime UpdatedOn { get; set; }
        public string UpdatedBy { get; set; }
        public string ValidationMessage { get; set; }

        /// <summary>
        /// ControlType is stored as an int; by declaration order CheckBox maps to 0 and None to 5.
        /// </summary>
        public enum FieldControlType
        {
            CheckBox, TextBox, SelectList, Radios, MultiSelectList, None
        }
    }
}
