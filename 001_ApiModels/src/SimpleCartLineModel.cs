/*
 * Brief cart line view: part number, several description fields and the line id.
 */
namespace ApiModels
{
    public class SimpleCartLineModel
    {
        public string PartNo { get; set; }
        public string PartDesc { get; set; }
        public string ExtDesc { get; set; }
        public string Web_Desc { get; set; }
        public long ID { get; set; }
    }
}
