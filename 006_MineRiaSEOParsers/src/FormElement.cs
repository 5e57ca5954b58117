/*
 * Collects the name/value pairs a browser would send for a form and serializes them. The
 * constructor walks every start tag in the form's inner HTML once and fills Inputs with INPUT,
 * TEXTAREA and SELECT values. The first field with a given name wins, and later duplicates are
 * dropped. Callers may edit Inputs before reading Query, which gives a URL-encoded string, or
 * MultipartQuery, which builds sections and marks file inputs so their value is read as a file
 * path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using MineRia.SEO.BrowserEmulators;

namespace MineRia.SEO.Parsers
{
	public class FormElement: HtmlElement
	{
		/// <summary>
		/// Keyed by field name and holding only named, submittable fields; image inputs are stored
		/// as name.x and name.y.
		/// </summary>
		private Dictionary<string, string> _Inputs;

		public Dictionary<string,string> Inputs
		{
			get
			{
				return _Inputs;
			}
		}

		static readonly Regex EndTextareaExtractor = new Regex(@"<\s*/\s*textarea\s*>", RegexOptions.IgnoreCase);
		static readonly Regex EndSelectExtractor = new Regex(@"<\s*/\s*select\s*>", RegexOptions.IgnoreCase);

		/// <summary>
		/// Per-instance generator for the click coordinates of image inputs.
		/// </summary>
		private readonly Random Gen = new Random();

		public FormElement(Dictionary<string, string> Attributes, string innerHtml)
			:base("FORM", Attributes, innerHtml)
		{
			_Inputs = new Dictionary<string,string>();
			string Attributes_str;
			Dictionary<string, string> Attributes_dct;
			MatchCollection matches = HtmlPage.TagStartExtractor.Matches(innerHtml);
			foreach (Match match in matches)
			{
				string TagName = match.Groups["TagName"].Value.ToUpper();
				if (TagName == "INPUT")
				{
					Attributes_str = match.Groups["Attributes"].Value.Trim();
					Attributes_dct = HtmlPage.ParseAttributes(Attributes_str);
					string value;
					// File inputs start empty even if they carry a VALUE, so a path must be put
					// into Inputs before using MultipartQuery. Radio buttons and checkboxes
					// without a VALUE default to "on".
					if (Attributes_dct.ContainsKey("TYPE") && String.Compare(Attributes_dct["TYPE"], "file", true) == 0) value = "";
					else if (Attributes_dct.ContainsKey("VALUE")) value = Attributes_dct["VALUE"];
					else if (Attributes_dct.ContainsKey("TYPE"))
					{
						string Type = Attributes_dct["TYPE"].ToUpper();
						if (Type == "RADIO" || Type == "CHECKBOX") value = "on";
						else value = "";
					}
					else value = "";
					string name;
					if (Attributes_dct.ContainsKey("NAME"))
						name = Attributes_dct["NAME"];
					else
						name = "";

					if (Attributes_dct.ContainsKey("TYPE"))
					{
						// Unchecked radio buttons and checkboxes are not submitted, so clearing
						// the name keeps them out of Inputs.
						if (String.Compare(Attributes_dct["TYPE"], "radio", true) == 0 || String.Compare(Attributes_dct["TYPE"], "checkbox", true) == 0)
							if (!Attributes_dct.ContainsKey("CHECKED")) name = "";
						// Image inputs add random click coordinates from 0 to 32, such as go.x=14
						// and go.y=5, instead of an entry under their own name.
						if (name != "" && String.Compare(Attributes_dct["TYPE"], "image", true) == 0)
						{
							if (!_Inputs.ContainsKey(name + ".x"))
								_Inputs.Add(name + ".x", Gen.Next(33).ToString());
							if (!_Inputs.ContainsKey(name + ".y"))
								_Inputs.Add(name + ".y", Gen.Next(33).ToString());
							name = "";
						}
					}

					if (name != "" && !_Inputs.ContainsKey(name)) _Inputs.Add(name, value);
				}
				else if (TagName == "TEXTAREA")
				{
					// The value is the raw text up to the next closing textarea tag, or to the end
					// of the form HTML if none follows, and is then HTML-decoded.
					Match EndTextareaMatch = EndTextareaExtractor.Match(innerHtml, match.Index + match.Length);
					int End_index;
					if (EndTextareaMatch.Success)
						End_index = EndTextareaMatch.Index;
					else
						End_index = innerHtml.Length;
					string value = HttpUtility.HtmlDecode(innerHtml.Substring(match.Index + match.Length, End_index - match.Index - match.Length));
					Attributes_str = match.Groups["Attributes"].Value.Trim();
					Attributes_dct = HtmlPage.ParseAttributes(Attributes_str);
					string name;
					if (Attributes_dct.ContainsKey("NAME"))
						name = Attributes_dct["NAME"];
					else
						name = "";
					if (name != "" && !_Inputs.ContainsKey(name)) _Inputs.Add(name, value);
				}
				else if (TagName == "SELECT")
				{
					Match EndSelectMatch = EndSelectExtractor.Match(innerHtml, match.Index + match.Length);
					int End_index;
					if (EndSelectMatch.Success)
						End_index = EndSelectMatch.Index;
					else
						End_index = innerHtml.Length;
					string options_html = innerHtml.Substring(match.Index + match.Length, End_index - match.Index - match.Length);
					Attributes_str = match.Groups["Attributes"].Value.Trim();
					Attributes_dct = HtmlPage.ParseAttributes(Attributes_str);
					string name;
					if (Attributes_dct.ContainsKey("NAME"))
						name = Attributes_dct["NAME"];
					else
						name = "";

					MatchCollection Options = HtmlPage.TagStartExtractor.Matches(options_html);

					bool IsFirstElement = true;
					string value = "";
					foreach (Match Option in Options)
					{
						TagName = Option.Groups["TagName"].Value.ToUpper();
						if (TagName == "OPTION")
						{
							Attributes_str = Option.Groups["Attributes"].Value.Trim();
							Attributes_dct = HtmlPage.ParseAttributes(Attributes_str);
							string option_value = Attributes_dct.ContainsKey("VALUE") ? Attributes_dct["VALUE"] : "";

							// The last option marked SELECTED wins. With none marked, the first
							// option's value is kept, and an option without a VALUE yields an
							// empty string.
							if (Attributes_dct.ContainsKey("SELECTED"))
							{
								value = option_value;
							}
							else if (IsFirstElement)
							{
								value = option_value;
							}

							IsFirstElement = false;
						}
					}
					if (name != "" && !_Inputs.ContainsKey(name)) _Inputs.Add(name, value);
				}
			}
		}

		public string Query
		{
			get
			{
				string Result = "";
				bool First = true;
				foreach (KeyValuePair<string, string> Pair in _Inputs)
				{
					if (First)
						First = false;
					else
						Result += "&";
					// UrlEncode turns spaces into plus signs, so {q: "a b", n: "1"} becomes
					// q=a+b&n=1; a form with no inputs gives an empty string.
					Result += string.Format("{0}={1}", HttpUtility.UrlEncode(Pair.Key), HttpUtility.UrlEncode(Pair.Value));
				}
				return Result;
			}
		}

		public List<MultipartFormSection> MultipartQuery
		{
			get
			{
				List<MultipartFormSection> Sections = new List<MultipartFormSection>();
				HtmlPage InputBlock = this.InnerHtmlFragment;
				foreach (KeyValuePair<string, string> Input in this.Inputs)
				{
					string key = Input.Key;
					string value = Input.Value;
					// Fields are matched to elements by name in a freshly reparsed copy of the
					// form, and entries with no element of that name are left out of the sections.
					ReadOnlyList<HtmlElement> refElement = InputBlock.GetElementsByName(key);
					if (refElement.Count != 0)
					{
						HtmlElement Element = refElement[0];
						MultipartFormSection Section = new MultipartFormSection(key);
						// Only the first element with the name decides the section type; for a
						// file input the stored value becomes FilePath rather than Value.
						if (Element.HasAttribute("type") && String.Compare(Element["type"], "file", true) == 0)
						{
							Section.SectionType = MultipartFormSectionType.File;
							Section.FilePath = value;
						}
						else
						{
							Section.Value = value;
						}
						Sections.Add(Section);
					}
				}
				return Sections;
			}
		}
	}
}
