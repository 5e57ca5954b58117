/*
 * Count fetches the first result page for a query, reads the "of about N" figure, caps it at 1000
 * and returns 0 on any failure. GetUrls walks result pages of 100 from the offset, turns each link
 * into an absolute URL against the engine's root, and drops blacklisted or repeated ones. Both
 * send blocked pages through BypassCaptcha, which loops while the title reports Forbidden, shows
 * the captcha image in a dialog, submits the typed text and follows meta refreshes.
 */
using System;

using System.Net.Sockets;

using MineRia.Dialogs;
using MineRia.SEO.BrowserEmulators;

using System.Web;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Collections.Specialized;

namespace MineRia.SEO.Parsers
{
	public class GoogleParser : SearchEngineParser
	{
		HttpClient client;
		/// <summary>
		/// When both callbacks are set, the dialog is built and shown through them; if either is
		/// null, BypassCaptcha builds and shows it on the calling thread.
		/// </summary>
		public delegate MineRia.Dialogs.Captcha CreateCaptchaDialogDelegate(Bitmap CaptchaImage);

		public delegate DialogResult ShowChildDialogDelegate(System.Windows.Forms.Form dlg);

		private ShowChildDialogDelegate _DialogCallback;

		public ShowChildDialogDelegate DialogCallback
		{
			get { return _DialogCallback; }
			set { _DialogCallback = value; }
		}

		private CreateCaptchaDialogDelegate _CreateCaptchaCallback;

		public CreateCaptchaDialogDelegate CreateCaptchaCallback
		{
			get { return _CreateCaptchaCallback; }
			set { _CreateCaptchaCallback = value; }
		}

		public GoogleParser()
			: base()
		{
			client = new HttpClient();
			client.UserAgent = "Opera/9.23 (Windows NT 5.0; U; en)";
			
		}

		public GoogleParser(params object[] blacklist)
			: base(blacklist)
		{
			client = new HttpClient();
			client.UserAgent = "Opera/9.23 (Windows NT 5.0; U; en)";
		}

		public override int Count(string query)
		{

			try
			{
				// Copied on every call, so a proxy assigned after construction still takes effect.
				client.Proxy = vProxy;

				string sWebPage = client.JumpToUrl(new Uri(
					String.Format("http://www.google.com/search?q={0}&num=100&hl=en&lr=&as_qdr=all&start=0&sa=N",
					HttpUtility.UrlEncode(query))));

				HtmlPage currentPage = new HtmlPage(sWebPage);

				// A Forbidden title marks a blocked request: the home page is visited once, the
				// search repeated, and only then is the user asked for the captcha.
				if (Regex.IsMatch(currentPage.GetElementsByTagName("title")[0].InnerText,@"(?i:[0-9]+\s+Forbidden)"))
				{

					sWebPage = client.JumpToUrl("http://www.google.com");

					sWebPage = client.JumpToUrl(new Uri(
						String.Format("http://www.google.com/search?q={0}&num=100&hl=en&lr=&as_qdr=all&start=0&sa=N",
						HttpUtility.UrlEncode(query))));

					// Returns 0 when no captcha image is found or the dialog is not confirmed with
					// OK.
					if (!BypassCaptcha(ref sWebPage)) return 0;

				}

				Match countMatchGr = Regex.Match(sWebPage,
					@"Results\s+<\s*b\s*>\s*[0-9]+\s*<\s*/\s*b\s*>\s*-\s*<\s*b\s*>\s*[0-9]+\s*<\s*/\s*b\s*>\s+of\s+about\s*<\s*b\s*>\s*([0-9,]+)\s*<\s*/\s*b\s*>", RegexOptions.Multiline | RegexOptions.IgnoreCase);

				if (!countMatchGr.Success) return 0;

				// For example "1,230,000" becomes "1230000", which the cap below turns into 1000.
				string strCount = countMatchGr.Groups[1].Value.Replace(",", "");

				return Math.Min(Convert.ToInt32(strCount,10),1000);
			}
			catch
			{
				// Any exception, such as a page with no title element, yields 0.
				return 0;
			}

		}

		public override StringCollection GetUrls(string query, int offset, int count)
		{
			client.Proxy = vProxy;
			string WebPage, searchUrl, url;

			StringCollection LinkList, UrlList;

			Uri UriRef = new Uri("http://www.google.com/");

			UrlList = new StringCollection();

			// For example offset 0 and count 250 request start=0, 100 and 200.
			for (int i = offset; i < offset + count; i += 100)
			{
				searchUrl = String.Format("http://www.google.com/search?q={0}&num=100&hl=en&lr=&as_qdr=all&start={1}&sa=N",
					HttpUtility.UrlEncode(query), i);

				WebPage = client.JumpToUrl(new Uri(searchUrl));

				// A captcha that cannot be solved ends paging, and the URLs gathered so far are
				// returned.
				if (!BypassCaptcha(ref WebPage)) break;

				LinkList = SearchEngineParser.GetLinks(WebPage);

				Uri UriCombined;

				foreach (string webLink in LinkList)
				{


					// Absolute links parse directly; relative ones are resolved against UriRef,
					// and links that fail both are skipped.
					try
					{
						UriCombined = new Uri(webLink);
					}
					catch
					{
						try
						{
							UriCombined = new Uri(UriRef,webLink);
						}
						catch
						{
							continue;
						}
					}

					url = UriCombined.ToString();
					bool AddFlag = true;


					foreach (Regex cr in this.BlackList)
					{
						if (cr.IsMatch(url))
						{
							AddFlag = false;
							break;
						}
					}

					// Contains also removes duplicates found on earlier pages.
					if (AddFlag && !UrlList.Contains(url)) UrlList.Add(url);

				}
			}

			return UrlList;
		}

		private bool BypassCaptcha(ref string webPage)
		{
			HtmlPage hp;
			MineRia.Dialogs.Captcha dlg;
			DialogResult dr;

			hp = new HtmlPage(webPage);

			// Loops because a wrong answer can bring back another Forbidden page.
			while (Regex.IsMatch(hp.GetElementsByTagName("title")[0].InnerText,@"(?i:[0-9]+\s+Forbidden)"))
			{

					HtmlElement captcha = hp.GetElementByAttributeValue("src", new Regex(@"(?i:^/sorry/image)"));
					
					if (captcha == null) return false;

					// The image's stream and bitmap, and a dialog shown here, are released once the
					// dialog has been answered.
					System.IO.Stream captchaStream = client.ConnectToResource(client.ResolveUri(captcha["src"]));
					Bitmap captchaImage = new Bitmap(captchaStream, true);

					if ((_DialogCallback != null) && (_CreateCaptchaCallback != null))
					{
						// If the dialog callback is there (cross-threading mode), the creation of the captcha bitmap also has to be cross-threaded.

						dlg = _CreateCaptchaCallback(captchaImage); 

						dr = _DialogCallback(dlg);
					}
					else
					{

						dlg = new MineRia.Dialogs.Captcha(captchaImage);

						dr = dlg.ShowDialog();
						dlg.Dispose();
					}

					captchaImage.Dispose();
					captchaStream.Close();

					if (dr == DialogResult.OK)
					{
						// Fills the input named captcha in the form whose action matches Captcha
						// and submits its fields as a GET query.
						FormElement captchaForm = hp.GetFormByAttributeValue("action", "Captcha");

						captchaForm.Inputs["captcha"] = dlg.CaptchaText;

						webPage = client.JumpToUrl(client.ResolveUri(captchaForm["action"]) + "?" + captchaForm.Query);

						hp = new HtmlPage(webPage);

						// The page after any meta refresh replaces webPage, so the loop re-checks
						// it and the caller parses it.
						hp = hp.InterpretMetaTags(client, false);

						webPage = hp.GetElementsByTagName("html")[0].InnerHtml;
					}
					else
						return false;
				}

			return true;

		}
	}
}
