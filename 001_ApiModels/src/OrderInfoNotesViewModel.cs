/*
 * A single note's text tied to an order number and a line number.
 */
namespace ApiModels
{
    public class OrderInfoNotesViewModel
    {
        public long OrderNumber { get; set; }
        public string Note { get; set; }
        public long LineNumber { get; set; }
    }
}
