/*
 * Input for submitting a quote with a purchase order number and instructions.
 */
namespace ApiModels
{
	public class QuoteSubmissionModel
	{
		public string QuoteNumber { get; set; }
		public string PONumber { get; set; }
		public string Instructions { get; set; }
	}
}
