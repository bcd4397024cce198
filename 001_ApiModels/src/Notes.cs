/*
 * Attaches note text to an order number and a line number, both long.
 */
namespace ApiModels
{
    public class Notes
    {
        public long OrderNumber { get; set; }
        public string Note { get; set; }
        public long LineNumber { get; set; }
    }
}
