/*
 * Contract for a search-engine parser: result counts, pages of URLs per query, a blacklist and a
 * proxy.
 */
namespace MineRia.SEO.Parsers
{
	public interface IParser
	{
		int Count(string query);
		System.Collections.ArrayList BlackList
		{
			get;
			set;
		}

		System.Collections.Specialized.StringCollection GetUrls(string query, int offset, int count);
		System.Net.IWebProxy Proxy
		{
			get;
			set;
		}
	}
}
