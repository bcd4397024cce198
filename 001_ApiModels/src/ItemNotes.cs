/*
 * Holds a topic, note text and the part number it belongs to.
 */
namespace ApiModels
{
    public class ItemNotes
    {
        public string Topic { get; set; }
        public string Note { get; set; }
        public string PartNo { get; set; }
	}
}
