/*
 * Kinds of URL path; Unknown is 0, so it is the default value.
 */
namespace Garlatix.BRARETECManagerPlus
{
	public enum UrlPath
	{
		Unknown,
		Register,
		Open,
	}
}
