/*
 * Holds one parsed element: the upper-cased tag name, an attribute dictionary, the raw inner HTML,
 * and a text form of it with tags stripped and then entities decoded. Attribute lookups upper-case
 * the requested name, so they match only keys stored in upper case. InnerHtmlFragment reparses the
 * inner HTML as a page. ToFormElement hands the same attribute dictionary and inner HTML to
 * FormElement, which collects the form fields.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace MineRia.SEO.Parsers
{
	public class HtmlElement
	{
		private Dictionary<string, string> _Attributes;
		private string _InnerText;
		private string _InnerHtml;
		private string _TagName;

		/// <summary>
		/// Returns attribute value
		/// </summary>
		/// <param name="Name"></param>
		/// <returns></returns>
		public string this[string Name]
		{
			get
			{
				Name = Name.ToUpper();
				if (_Attributes.ContainsKey(Name)) return _Attributes[Name];
				else return null;
			}
		}

		/// <summary>
		/// Returns true if element has an attribute
		/// </summary>
		/// <param name="Name"></param>
		/// <returns></returns>
		public bool HasAttribute(string Name)
		{
			return _Attributes.ContainsKey(Name.ToUpper());
		}

		/// <summary>
		/// Returns attributes count
		/// </summary>
		public int AttributesCount { get { return _Attributes.Count; } }

		/// <summary>
		/// Returns atribute name by number in collection
		/// </summary>
		/// <param name="Number"></param>
		/// <returns></returns>
		public string this[int Number]
		{
			get
			{
				// Positions count from 1 in the dictionary's enumeration order: with three
				// attributes, 1 to 3 return keys, while 0, negatives and 4 return null.
				if (Number < 0 || Number > _Attributes.Count) return null;
				int i = 0;
				string Key = null;
				foreach (string Item in _Attributes.Keys)
				{
					i++;
					if (i == Number)
					{
						Key = Item;
						break;
					}
				}
				return Key;
			}
		}

		/// <summary>
		/// Returns tag name
		/// </summary>
		public string TagName { get { return _TagName; } }
		/// <summary>
		/// Gets the inner text.
		/// </summary>
		/// <value>The inner text.</value>
		public string InnerText { get { return _InnerText; } }
		/// <summary>
		/// Gets the inner HTML.
		/// </summary>
		/// <value>The inner HTML.</value>
		public string InnerHtml { get { return _InnerHtml; } }

		/// <summary>
		/// Creates a new HTML element.
		/// </summary>
		/// <param name="tagName">Element's tag name.</param>
		/// <param name="attributes">Element's attributes.</param>
		/// <param name="innerHtml">Element's inner HTML.</param>
		public HtmlElement(string tagName, Dictionary<string, string> attributes, string innerHtml)
		{
			if (tagName == null)
			{
				throw new ArgumentNullException("tagName");
			}
			if (attributes == null)
			{
				throw new ArgumentNullException("attributes");
			}
			if (innerHtml == null)
			{
				throw new ArgumentNullException("innerHtml");
			}

			this._Attributes = attributes;
			// Tags are stripped before decoding so that escaped text such as &lt;b&gt; stays as
			// literal text instead of being removed as a tag.
			this._InnerText = HttpUtility.HtmlDecode(HtmlPage.StripTags(innerHtml));
			this._InnerHtml = innerHtml;
			this._TagName = tagName.ToUpper();
		}

		/// <summary>
		/// A new HtmlPage is built from the inner HTML on every access, so callers that reuse it
		/// should keep the result.
		/// </summary>
		public HtmlPage InnerHtmlFragment { get { return new HtmlPage(InnerHtml); } }

		public FormElement ToFormElement()
		{
			if (String.Compare(TagName, "form", true) != 0)
			{
				throw new InvalidCastException(string.Format(Properties.Resources.ElementToFormConvertError, TagName));
			}
			// The form receives the same attribute dictionary instance, not a copy.
			return new FormElement(_Attributes, _InnerHtml);
		}
	}
}
