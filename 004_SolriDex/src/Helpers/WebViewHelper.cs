/*
 * Wraps HTML body content and CSS in a full page with a device-width viewport.
 */
namespace SolriDex.Helpers
{
	public class WebViewHelper
	{
		public static string GetWebiewContent(string content, string styling)
		{
			return $"<html><head><style type='text/css'>{styling}</style><meta name='viewport' content='width=device-width, initial-scale=1.0'></head><body>{content}</body></html>";
		}
	}
}
