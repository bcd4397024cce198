/*
 * Configures one app banner: image URL, AppAction type with detail text, title and integer display
 * order.
 */
namespace ApiModels
{
	public class MobileAppBannerConfigModel
	{
		public string ImageUrl { get; set; }
		public AppAction AppActionType { get; set; }
		public string AppActionDetail { get; set; }
		public string Title { get; set; }
		public int DisplayOrder { get; set; }
	}
}
