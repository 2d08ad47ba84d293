/*
 * Bundles a URL path kind, a login and a return URL into one settable object.
 */
namespace Garlatix.BRARETECManagerPlus
{
	public class CustomUrlInfo
	{
		public UrlPath UrlPathType { get; set; }

		public LoginData Login { get; set; }

		public string ReturnUrl { get; set; }
	}
}
