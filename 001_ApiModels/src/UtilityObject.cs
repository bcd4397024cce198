/*
 * Holds a string name-value pair that is built empty or from both values and prints as "Name: x,
 * Value: y".
 */
namespace ApiModels
{
    public class UtilityObject
    {
        public UtilityObject()
        {

        }

        public UtilityObject(string name, string value)
        {
            Name = name;
            Value = value;
        }


        public string Name { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            // string.Format prints a null argument as empty text, so an unset pair prints "Name: ,
            // Value: ".
            return string.Format("Name: {0}, Value: {1}", Name, Value);
        }
    }
}
