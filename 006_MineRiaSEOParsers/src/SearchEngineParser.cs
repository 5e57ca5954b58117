/*
 * Holds the state shared by search-engine parsers: a blacklist of Regex patterns and a web proxy,
 * both set up at construction and replaceable through properties. Subclasses supply Count and
 * GetUrls, and the static GetLinks collects the href of every link on a page, skipping links that
 * have none.
 */
using System.Collections.Specialized;
using System.Collections;
using System.Text.RegularExpressions;
using System.Net;

namespace MineRia.SEO.Parsers
{
	public abstract class SearchEngineParser : IParser
		{
			protected ArrayList vBlackList;

			protected System.Net.IWebProxy vProxy;

			public SearchEngineParser()
			{
				vBlackList = new ArrayList();

				vProxy = new WebProxy();
			}

			public static StringCollection GetLinks(string webPage)
			{
				HtmlPage hp = new HtmlPage(webPage);

				StringCollection LinkList = new StringCollection();

				foreach (HtmlElement el in hp.Links)
				{
					string temp = el["href"];

					if (temp != null)
					{
						LinkList.Add(temp);
					}
				}

				return LinkList;
			}

			/// <summary>
			/// Only Regex and string items are kept, with strings compiled into Regex; items of any
			/// other type are dropped without notice.
			/// </summary>
			public SearchEngineParser(params object[] blacklist)
			{
				vBlackList = new ArrayList();

				foreach (object o in blacklist)
				{
					if (o.GetType() == typeof(System.Text.RegularExpressions.Regex))
					{
						vBlackList.Add(o);
					}
					else if(o.GetType() == typeof(string))
					{
						vBlackList.Add(new Regex((string)o));
					}
				}

				vProxy = new WebProxy();
			}

			/// <summary>
			/// GetUrls casts every item to Regex, so a list assigned here must hold only Regex
			/// objects.
			/// </summary>
			public ArrayList BlackList
			{
				get
				{
					return vBlackList;
				}
				set
				{
					vBlackList = value;
				}
			}

			public System.Net.IWebProxy Proxy
			{
				get
				{
					return vProxy;
				}
				set
				{
					vProxy = value;
				}
			}

			public abstract StringCollection GetUrls(string query, int offset, int count);

			public abstract int Count(string query);
		}
	}
