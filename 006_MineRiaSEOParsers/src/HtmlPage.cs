/*
 * Parses markup with regular expressions into a flat list of elements, one per start tag in source
 * order, and fills filtered views of links, images and forms in the same pass. Comments are
 * removed first. Each start tag then has its attributes parsed, and its inner markup is cut out up
 * to a matching closing tag or, failing that, up to a boundary taken from the auto-closing table.
 * Script and textarea bodies are jumped over, so tags written inside them do not become elements.
 * Every later lookup is a linear scan over the lists that Init fills once, and a refresh meta tag
 * can be followed to build a new page.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using MineRia.SEO.BrowserEmulators;

namespace MineRia.SEO.Parsers
{
    using System.IO;
    using System.Collections.Generic;

    /// <summary>
    ///     Represents single Html page and provides set of methods for simple access to its elements.
    /// </summary>
    /// <remarks>
    ///     Supports broken Html code as in default browsers.
    ///     We recommend look into Html and Http specs for additional info.
    /// </remarks>
    public class HtmlPage
    {
        /// <summary>
        ///     Matches start of Html tag. Name of tag and attribute(s) are stored in result.
        /// </summary>
        internal static readonly Regex TagStartExtractor =
            new Regex(@"<\s*(?<TagName>[a-z0-9]+)(?<Attributes>[^>]*)>",
                      RegexOptions.Singleline | RegexOptions.IgnoreCase);

        /// <summary>
        ///     Matches Html tag attributes.
        /// </summary>
        private static readonly Regex AttributesExtractor =
            new Regex(@"(?<Name>[a-z0-9\-_\.]+)(?:\s*=\s*(?<Separator>[""']){1}(?<Value>.*?)\k<Separator>|=(?<Value>[a-z0-9\-_\.,]+)|(?<Value>))",
                      RegexOptions.Singleline | RegexOptions.IgnoreCase);

        /// <summary>
        ///     Matches any Html tags.
        /// </summary>
        private static readonly Regex TagsRemover = new Regex(@"<[^>]*>");

        /// <summary>
        ///     Matches comments for removal.
        /// </summary>
        private static readonly Regex CommentsRemover = new Regex(@"<!--(?:.*?)-->", RegexOptions.Singleline);

        /// <summary>
        ///     Defines Html tags which must not have closing part.
        /// </summary>
        private static readonly string[] EmptyTags =
            {
                "AREA", "BASE", "BASEFONT", "BR", "COL", "FRAME", "IMG",
                "INPUT", "ISINDEX", "LINK", "META", "PARAM"
            };

        /// <summary>
        ///     Defines Html tags which must have closing part but have no inner Html code.
        /// </summary>
        private static readonly string[] NoInnerHtmlTags = {"SCRIPT", "TEXTAREA"};

        /// <summary>
        ///     Defines some associations between tags which allows reliable parsing of Html code.
        /// </summary>
        private static readonly Dictionary<string, string[]> AutoClosingTags = new Dictionary<string, string[]>();

        /// <summary>
        ///     Initialize <code>AutoClosingTags</code> static field.
        /// </summary>
        static HtmlPage()
        {
            // Each key is a tag whose closing tag may be missing, and its value lists the start
            // tags allowed inside it; FindAutoClosingOffset ends the element at the first start
            // tag not in that list. The BODY and HTML lists hold almost every tag, so unclosed
            // BODY or HTML elements run nearly to the end of the page.
            AutoClosingTags.Add(
                "BODY",
                new[]
                    {
                        "A", "ABBR", "ACRONYM", "ADDRESS", "APPLET", "AREA", "B", "BASEFONT", "BDO", "BIG", "BLOCKQUOTE",
                        "BODY", "BR", "BUTTON", "CAPTION", "CENTER", "CITE", "CODE", "COL", "COLGROUP", "DD", "DEL", "DFN",
                        "DIR", "DIV", "DL", "DT", "EM", "FIELDSET", "FONT", "FORM", "FRAME", "FRAMESET", "H1", "H2",
                        "H3", "H4", "H5", "H6", "HR", "I", "IFRAME", "IMG", "INPUT", "INS", "ISINDEX", "KBD", "LABEL",
                        "LEGEND", "LI", "LINK", "MAP", "MENU", "NOFRAMES", "NOSCRIPT", "OBJECT", "OL", "OPTGROUP", "OPTION", "P",
                        "PARAM", "PRE", "Q", "S", "SAMP", "SCRIPT", "SELECT", "SMALL", "SPAN", "STRIKE", "STRONG", "STYLE", "SUB",
                        "SUP", "TABLE", "TBODY", "TD", "TEXTAREA", "TFOOT", "TH", "THEAD", "TITLE", "TR", "TT", "U", "UL", "VAR"
                    });

            // COLGROUP admits only COL, so with no closing tag present, `<colgroup><col><tr>` ends
            // at `<tr>`.
            AutoClosingTags.Add("COLGROUP", new[] {"COL"});
            AutoClosingTags.Add(
                "DD",
                new[]
                    {
                        "P", "DL", "DIV", "NOSCRIPT", "BLOCKQUOTE", "FORM", "HR", "TABLE", "FIELDSET", "ADDRESS", "H1", "H2", "H3",
                        "H4", "H5", "H6", "UL", "OL", "PRE", "TT", "I", "B", "BIG", "SMALL", "EM", "STRONG", "DFN", "CODE", "SAMP",
                        "KBD", "VAR", "CITE", "ABBR", "ACRONYM", "A", "IMG", "OBJECT", "SCRIPT", "BR", "MAP", "Q", "SUB", "SUP", "SPAN",
                        "BDO", "INPUT", "SELECT", "TEXTAREA", "LABEL", "BUTTON"
                    });

            AutoClosingTags.Add(
                "DT",
                new[]
                    {
                        "TT", "I", "B", "BIG", "SMALL", "EM", "STRONG", "DFN", "CODE", "SAMP", "KBD", "VAR", "CITE", "ABBR", "ACRONYM",
                        "A", "IMG", "OBJECT", "SCRIPT", "BR", "MAP", "Q", "SUB", "SUP", "SPAN", "BDO", "INPUT", "SELECT", "TEXTAREA",
                        "LABEL", "BUTTON"
                    });

            AutoClosingTags.Add("HEAD", new[] {"SCRIPT", "STYLE", "META", "LINK", "OBJECT", "TITLE", "BASE"});
            AutoClosingTags.Add(
                "HTML",
                new[]
                    {
                        "A", "ABBR", "ACRONYM", "ADDRESS", "APPLET", "AREA", "B", "BASE", "BASEFONT", "BDO", "BIG",
                        "BLOCKQUOTE", "BODY", "BR", "BUTTON", "CAPTION", "CENTER", "CITE", "CODE", "COL", "COLGROUP", "DD", "DEL",
                        "DFN", "DIR", "DIV", "DL", "DT", "EM", "FIELDSET", "FONT", "FORM", "FRAME", "FRAMESET", "H1", "H2", "H3",
                        "H4", "H5", "H6", "HEAD", "HR", "I", "IFRAME", "IMG", "INPUT", "INS", "ISINDEX", "KBD", "LABEL", "LEGEND",
                        "LI", "LINK", "MAP", "MENU", "META", "NOFRAMES", "NOSCRIPT", "OBJECT", "OL", "OPTGROUP", "OPTION", "P",
                        "PARAM", "PRE", "Q", "S", "SAMP", "SCRIPT", "SELECT", "SMALL", "SPAN", "STRIKE", "STRONG", "STYLE", "SUB",
                        "SUP", "TABLE", "TBODY", "TD", "TEXTAREA", "TFOOT", "TH", "THEAD", "TITLE", "TR", "TT", "U", "UL", "VAR"
                    });

            // An empty list means any following start tag ends an unclosed OPTION: with no
            // `</option>` anywhere after it, `<option>A<option>B` gives the first option the inner
            // markup "A" and the second "B".
            AutoClosingTags.Add("OPTION", new string[0]);

            AutoClosingTags.Add(
                "P",
                new[]
                    {
                        "TT", "I", "B", "BIG", "SMALL", "EM", "STRONG", "DFN", "CODE", "SAMP", "KBD", "VAR", "CITE", "ABBR", "ACRONYM",
                        "A", "IMG", "OBJECT", "SCRIPT", "BR", "MAP", "Q", "SUB", "SUP", "SPAN", "BDO", "INPUT", "SELECT", "TEXTAREA", "LABEL",
                        "BUTTON"
                    });

            AutoClosingTags.Add(
                "TBODY",
                new[]
                    {
                        "TR", "TD", "TH", "P", "DL", "DIV", "NOSCRIPT", "BLOCKQUOTE", "FORM", "HR", "TABLE", "FIELDSET", "ADDRESS", "H1",
                        "H2", "H3", "H4", "H5", "H6", "UL", "OL", "PRE", "TT", "I", "B", "BIG", "SMALL", "EM", "STRONG", "DFN", "CODE", 
                        "SAMP", "KBD", "VAR", "CITE", "ABBR", "ACRONYM", "A", "IMG", "OBJECT", "SCRIPT", "BR", "MAP", "Q", "SUB", "SUP",
                        "SPAN", "BDO", "INPUT", "SELECT", "TEXTAREA", "LABEL", "BUTTON"
                    });

            AutoClosingTags.Add(
                "TD",
                new[]
                    {
                        "P", "DL", "DIV", "NOSCRIPT", "BLOCKQUOTE", "FORM", "HR", "TABLE", "FIELDSET", "ADDRESS", "H1", "H2", "H3", "H4",
                        "H5", "H6", "UL", "OL", "PRE", "TT", "I", "B", "BIG", "SMALL", "EM", "STRONG", "DFN", "CODE", "SAMP", "KBD", "VAR",
                        "CITE", "ABBR", "ACRONYM", "A", "IMG", "OBJECT", "SCRIPT", "BR", "MAP", "Q", "SUB", "SUP", "SPAN", "BDO", "INPUT", 
                        "SELECT", "TEXTAREA", "LABEL", "BUTTON"
                    });

            AutoClosingTags.Add(
                "TFOOT",
                new[]
                    {
                        "TR", "TD", "TH", "P", "DL", "DIV", "NOSCRIPT", "BLOCKQUOTE", "FORM", "HR", "TABLE", "FIELDSET", "ADDRESS", "H1",
                        "H2", "H3", "H4", "H5", "H6", "UL", "OL", "PRE", "TT", "I", "B", "BIG", "SMALL", "EM", "STRONG", "DFN", "CODE", 
                        "SAMP", "KBD", "VAR", "CITE", "ABBR", "ACRONYM", "A", "IMG", "OBJECT", "SCRIPT", "BR", "MAP", "Q", "SUB", "SUP",
                        "SPAN", "BDO", "INPUT", "SELECT", "TEXTAREA", "LABEL", "BUTTON"
                    });

            AutoClosingTags.Add(
                "TH",
                new[]
                    {
                        "P", "DL", "DIV", "NOSCRIPT", "BLOCKQUOTE", "FORM", "HR", "TABLE", "FIELDSET", "ADDRESS", "H1", "H2", "H3",
                        "H4", "H5", "H6", "UL", "OL", "PRE", "TT", "I", "B", "BIG", "SMALL", "EM", "STRONG", "DFN", "CODE", "SAMP",
                        "KBD", "VAR", "CITE", "ABBR", "ACRONYM", "A", "IMG", "OBJECT", "SCRIPT", "BR", "MAP", "Q", "SUB", "SUP", "SPAN",
                        "BDO", "INPUT", "SELECT", "TEXTAREA", "LABEL", "BUTTON"
                    });

            AutoClosingTags.Add(
                "THEAD",
                new[]
                    {
                        "TR", "TD", "TH", "P", "DL", "DIV", "NOSCRIPT", "BLOCKQUOTE", "FORM", "HR", "TABLE", "FIELDSET", "ADDRESS",
                        "H1", "H2", "H3", "H4", "H5", "H6", "UL", "OL", "PRE", "TT", "I", "B", "BIG", "SMALL", "EM", "STRONG", "DFN",
                        "CODE", "SAMP", "KBD", "VAR", "CITE", "ABBR", "ACRONYM", "A", "IMG", "OBJECT", "SCRIPT", "BR", "MAP", "Q", "SUB", "SUP",
                        "SPAN", "BDO", "INPUT", "SELECT", "TEXTAREA", "LABEL", "BUTTON"
                    });

            // TR admits cells and inline tags but not TR, so a new row's start tag bounds a
            // previous row that has no closing tag.
            AutoClosingTags.Add(
                "TR",
                new[]
                    {
                        "TH", "TD", "TT", "I", "B", "BIG", "SMALL", "EM", "STRONG", "DFN", "CODE", "SAMP", "KBD", "VAR", "CITE", "ABBR", "ACRONYM",
                        "A", "IMG", "OBJECT", "SCRIPT", "BR", "MAP", "Q", "SUB", "SUP", "SPAN", "BDO", "INPUT", "SELECT", "TEXTAREA", "LABEL", "BUTTON"
                    });
        }

        #region Instance Constructors

        /// <summary>
        ///     Creates new instance of Html page representation from given input stream in given encoding.
        /// </summary>
        /// <param name="InputStream">Stream to read from.</param>
        /// <param name="TextEncoding">Encoding to use.</param>
        public HtmlPage(Stream InputStream, System.Text.Encoding TextEncoding)
        {
            // Each chunk is appended as it is decoded through one decoder, which carries a
            // character split between two chunks over to the next, and the loop ends after Read
            // returns 0 at end of stream; the stream is neither rewound nor disposed here, so the
            // caller keeps ownership of it.
            string Code = "";
            byte[] Buffer = new byte[0x1000];
            System.Text.Decoder TextDecoder = TextEncoding.GetDecoder();
            char[] Chars = new char[TextEncoding.GetMaxCharCount(Buffer.Length)];
            int Readed;
            do
            {
                // Read may fill less than the buffer, so only the first Readed bytes are decoded;
                // the final zero-length read flushes what the decoder still holds.
                Readed = InputStream.Read(Buffer, 0, Buffer.Length);
                Code = Code + new string(Chars, 0, TextDecoder.GetChars(Buffer, 0, Readed, Chars, 0, Readed == 0));
            } while (Readed > 0);

            Init(Code);
        }

        /// <summary>
        ///     Creates new instance of Html page representation from data in given text reader.
        /// </summary>
        /// <param name="Reader"><code>TextReader</code> instance to read from.</param>
        public HtmlPage(TextReader Reader)
        {
            // Reads from the reader's current position to its end; the reader is not disposed
            // here.
            Init(Reader.ReadToEnd());
        }

        /// <summary>
        ///     Creates new instance of Html page representation from given string.
        /// </summary>
        /// <param name="PageCode">String of Html code for processing.</param>
        /// <exception cref="ArgumentNullException"><code>PageCode</code> is null reference.</exception>
        public HtmlPage(string PageCode)
        {
            Init(PageCode);
        }

        /// <summary>
        /// Builds a dictionary keyed by the uppercased attribute name, holding HTML-decoded values;
        /// an attribute with no value maps to an empty string. For example, `href="a&amp;amp;b"
        /// Href=x checked` gives HREF = "a&amp;b" and CHECKED = "". The second href is dropped
        /// because the first occurrence wins. Characters that fit no attribute pattern, such as a
        /// trailing `/`, produce no entry.
        /// </summary>
        internal static Dictionary<string, string> ParseAttributes(string AttributesCode)
        {
            MatchCollection Matches = AttributesExtractor.Matches(AttributesCode);
            Dictionary<string, string> Attributes = new Dictionary<string, string>(Matches.Count);
            foreach (Match ParsedTag in Matches)
            {
                if (!Attributes.ContainsKey(ParsedTag.Groups["Name"].Value.ToUpper()))
                {
                    Attributes.Add(ParsedTag.Groups["Name"].Value.ToUpper(),
                                   System.Web.HttpUtility.HtmlDecode(ParsedTag.Groups["Value"].Value));
                }
            }

            return Attributes;
        }

        #region Enhancing

        /// <summary>
        /// Returns the index of the first start tag at or after Offset that may not appear inside
        /// TagName, or the page length if there is none. TagName must be a key of AutoClosingTags,
        /// otherwise the dictionary indexer throws, so Init checks ContainsKey first. Closing tags
        /// and text never match TagStartExtractor, so they do not stop the scan. For example, in
        /// `&lt;p&gt;Hi &lt;b&gt;x&lt;/b&gt;&lt;div&gt;` scanned from just after `&lt;p&gt;`,
        /// `&lt;b&gt;` is allowed and skipped, and the index of `&lt;div&gt;` is returned.
        /// </summary>
        private static int FindAutoClosingOffset(string PageCode, string TagName, int Offset)
        {
            Match TagStart;
            int ResultOffset = -1;
            string UpTagName = TagName.ToUpper();

            do
            {
                TagStart = TagStartExtractor.Match(PageCode, Offset);
                if (TagStart.Success)
                {
                    string CandidateTagName = TagStart.Groups["TagName"].Value.ToUpper();
                    if (Array.IndexOf(AutoClosingTags[UpTagName], CandidateTagName) == -1)
                    {
                        ResultOffset = TagStart.Index;
                    }
                    else
                    {
                        Offset = TagStart.Index + TagStart.Length;
                        // Once the scan reaches the end of the text, the result is the page
                        // length, as when no further tag exists.
                        if (Offset >= PageCode.Length)
                        {
                            ResultOffset = PageCode.Length;
                        }
                    }
                }
                else
                {
                    ResultOffset = PageCode.Length;
                }
            } while (ResultOffset == -1);

            return ResultOffset;
        }

        /// <summary>
        ///     Strips all Html tags from given html page code.
        /// </summary>
        /// <param name="HtmlCode">Html code to strip.</param>
        /// <returns>Stripped Html code.</returns>
        public static string StripTags(string HtmlCode)
        {
            // Removes every `<...>` span and leaves the text and entities untouched, so "<b>Hi</b>
            // there" becomes "Hi there"; a lone `<` with no later `>` stays.
            return TagsRemover.Replace(HtmlCode, "");
        }

        #endregion

        #region Process

        private void Init(string PageCode)
        {
            List<HtmlElement> _Links = new List<HtmlElement>();
            List<HtmlElement> _Imgs = new List<HtmlElement>();
            List<HtmlElement> _All = new List<HtmlElement>();
            List<FormElement> _Forms = new List<FormElement>();

            // Comments go first so that tags inside them never become elements; every index after
            // this refers to the stripped text, so InnerHtml never contains comments.
            PageCode = CommentsRemover.Replace(PageCode, "");
            // Every start tag is matched once up front, nested ones included, so a tag inside a
            // div becomes its own element while also staying in the div's InnerHtml.
            MatchCollection Matches = TagStartExtractor.Matches(PageCode);
            string TagName;
            string AttributesCode;
            string InnerHtml;
            // Start tags before this index are skipped. It starts at -1, so none are skipped, and
            // it only moves forward, when a SCRIPT or TEXTAREA body is found.
            int MaximumEndPos = -1;
            int TagEndPos;

            foreach (Match TagStart in Matches)
            {
                if (TagStart.Index >= MaximumEndPos)
                {
                    TagName = TagStart.Groups["TagName"].Value;
                    // Trimming lets `<br />` end with "/" so the self-closing check below sees it.
                    AttributesCode = TagStart.Groups["Attributes"].Value.Trim();
                    Dictionary<string, string> Attributes = ParseAttributes(AttributesCode);

                    TagEndPos = TagStart.Index + TagStart.Length;

                    int Offset = TagEndPos;
                    int OpeningOffset = TagEndPos;
                    string UpTagName = TagName.ToUpper();

                    // A trailing slash, as in `<br/>` or `<div />`, makes the element empty
                    // whatever its name.
                    if (AttributesCode.EndsWith("/"))
                    {
                        InnerHtml = "";
                    }
                    else if (Array.IndexOf(EmptyTags, UpTagName) != -1)
                    {
                        InnerHtml = "";
                    }
                    else
                    {
                        int ClosingTagPos = -1;
                        int MaxPos;

                        // Tags in the auto-closing table get a fallback boundary; any other tag
                        // with no closing tag takes the rest of the page, so an unclosed `<span>`
                        // spans to the end.
                        if (AutoClosingTags.ContainsKey(UpTagName))
                        {
                            MaxPos = FindAutoClosingOffset(PageCode, TagName, Offset);
                        }
                        else
                        {
                            MaxPos = PageCode.Length;
                        }

                        Match TagClose;
                        Match TagOpen;

                        // Looks for the next closing tag of this name from Offset. If an opening
                        // tag of the same name, searched from OpeningOffset, comes before it, the
                        // two pair up: OpeningOffset moves past that opening tag, Offset past that
                        // closing tag, and the search repeats; otherwise that closing tag ends the
                        // element. If no closing tag follows, MaxPos is used. MaxPos therefore
                        // matters only when no closing tag of this name appears anywhere later.
                        do
                        {
                            Regex ClosingTagFinder = new Regex(
                                string.Format(@"<\s*/\s*{0}\s*>", Regex.Escape(TagName)),
                                RegexOptions.IgnoreCase);

                            // Case-insensitive, and it tolerates spaces such as `< / DIV >`.
                            TagClose = ClosingTagFinder.Match(PageCode, Offset);
                            
                            if (TagClose.Success)
                            {
                                int CandidatePos = TagClose.Index;

                                // A space or `>` must follow the name, so when searching for `b`,
                                // a `<br>` does not count as an opening tag.
                                Regex OpeningTagFinder = new Regex(
                                    string.Format(@"(?:<\s*{0}\s+[^>]*>|<\s*{0}\s*>)", Regex.Escape(TagName)),
                                    RegexOptions.IgnoreCase);

                                TagOpen = OpeningTagFinder.Match(
                                    PageCode,
                                    OpeningOffset);

                                // With no later opening tag, the page length makes the closing tag
                                // win the comparison.
                                int OpeningTagPos = TagOpen.Success ? TagOpen.Index : PageCode.Length;
                                if (OpeningTagPos < CandidatePos)
                                {
                                    OpeningOffset = TagOpen.Index + TagOpen.Length;
                                    Offset = CandidatePos + TagClose.Length;
                                }
                                else
                                {
                                    ClosingTagPos = CandidatePos;
                                }
                            }
                            else
                            {
                                ClosingTagPos = MaxPos;
                            }
                        } while (ClosingTagPos == -1);

                        // Inner markup runs from the end of the start tag to the start of the
                        // closing tag or boundary, excluding both tags; `<a href=x>Go</a>` gives
                        // "Go".
                        InnerHtml = PageCode.Substring(TagEndPos, ClosingTagPos - TagEndPos);

                        // For SCRIPT and TEXTAREA, start tags before the closing tag are then
                        // skipped, so `<script>document.write("<a>")</script>` adds no A element.
                        if (Array.IndexOf(NoInnerHtmlTags, TagName.ToUpper()) != -1)
                        {
                            MaximumEndPos = ClosingTagPos;
                        }
                    }

                    // The comparisons below check Element.TagName against uppercase literals.
                    HtmlElement Element = new HtmlElement(TagName, Attributes, InnerHtml);

                    _All.Add(Element);
                    if (Element.TagName == "FORM")
                    {
                        // The FormElement shares this same Attributes dictionary and inner markup
                        // but is a separate object from the HtmlElement added to All.
                        _Forms.Add(new FormElement(Attributes, InnerHtml));
                    }
                    if (Element.TagName == "A")
                    {
                        _Links.Add(Element);
                    }
                    if (Element.TagName == "IMG")
                    {
                        _Imgs.Add(Element);
                    }
                }
            }

            // The four collections are set only here, once per instance, after the scan ends; the
            // properties below return these same instances.
            this._All = new ReadOnlyList<HtmlElement>(_All);
            this._Forms = new ReadOnlyList<FormElement>(_Forms);
            this._Imgs = new ReadOnlyList<HtmlElement>(_Imgs);
            this._Links = new ReadOnlyList<HtmlElement>(_Links);
        }

        #endregion

        #endregion

        #region Instance Properties

        /// <summary>
        /// One entry per accepted start tag in source order; nested elements appear here on their
        /// own and also inside their ancestors' InnerHtml.
        /// </summary>
        private ReadOnlyList<HtmlElement> _All;

        /// <summary>
        ///     Returns collection of all HtmlElements in page.
        ///     All ultimate methods for reading must be done via this collection.
        /// </summary>
        public ReadOnlyList<HtmlElement> All
        {
            get { return _All; }
        }

        /// <summary>
        /// Holds every A element, whether or not it has an HREF.
        /// </summary>
        private ReadOnlyList<HtmlElement> _Links;

        /// <summary>
        ///     Returns collection of all link elements.
        /// </summary>
        public ReadOnlyList<HtmlElement> Links
        {
            get { return _Links; }
        }

        private ReadOnlyList<HtmlElement> _Imgs;

        /// <summary>
        ///     Returns collection of all img elements.
        /// </summary>
        public ReadOnlyList<HtmlElement> Imgs
        {
            get { return _Imgs; }
        }

        /// <summary>
        /// Built from the same attributes and inner markup as the FORM entries in All.
        /// </summary>
        private ReadOnlyList<FormElement> _Forms;

        /// <summary>
        ///     Returns collection of all forms.
        /// </summary>
        public ReadOnlyList<FormElement> Forms
        {
            get { return _Forms; }
        }

        #endregion

        #region UserFriendly processing methods

        /// <summary>
        ///     Returns instance of Html element which has id equal to parameter or null if not found.
        /// </summary>
        /// <param name="Id">Element id to find.</param>
        public HtmlElement GetElementById(string Id)
        {
            // Linear scan that returns the first match in source order; the key is uppercase
            // because ParseAttributes stores names that way, and == compares ordinally and
            // case-sensitively.
            foreach (HtmlElement ResultElement in _All)
            {
                if(ResultElement["ID"] == Id) 
                    return ResultElement;
            }

            return null;
        }

        /// <summary>
        ///     Returns list of Html elements which has given name attribute.
        /// </summary>
        /// <param name="Name">Name attribute of element to find.</param>
        /// <returns>Instance of <see cref="ReadOnlyList&lt;HtmlElement&gt;">ReadOnlyList&lt;HtmlElement&gt;</see></returns>
        public ReadOnlyList<HtmlElement> GetElementsByName(string Name)
        {
            List<HtmlElement> ResultList = new List<HtmlElement>();

            foreach (HtmlElement ResultElement in _All)
            {
                // Collects every match in source order; the list is empty, not null, when nothing
                // matches.
                if (ResultElement["NAME"] == Name)
                {
                    ResultList.Add(ResultElement);
                }
            }

            return new ReadOnlyList<HtmlElement>(ResultList);
        }

        /// <summary>
        ///     Returns list of Html elements by provided tag name.
        /// </summary>
        /// <param name="TagName">Tag name of elements to find.</param>
        /// <returns>Instance of <see cref="ReadOnlyList&lt;HtmlElement&gt;">ReadOnlyList&lt;HtmlElement&gt;</see></returns>
        public ReadOnlyList<HtmlElement> GetElementsByTagName(string TagName)
        {
            List<HtmlElement> ResultList = new List<HtmlElement>();

            // The input is uppercased before the exact comparison, so callers may pass "a" or "A".
            TagName = TagName.ToUpper();

            foreach (HtmlElement ResultElement in _All)
            {
                if (ResultElement.TagName == TagName)
                {
                    ResultList.Add(ResultElement);
                }
            }

            return new ReadOnlyList<HtmlElement>(ResultList);
        }

        /// <summary>
        /// Returns first form which has attribute with given name and value which is matching provided regex.
        /// </summary>
        /// <returns>Instance of <see cref="FormElement">FormElement</see></returns>
        public FormElement GetFormByAttributeValue(string AttributeName, Regex AttributeValueFilter)
        {
            // The name is uppercased to match the stored keys. The null check skips forms that
            // lack the attribute before IsMatch, which throws on null. IsMatch finds a match
            // anywhere in the value, so a filter of "login" accepts an action of "/user/login.php"
            // unless it is anchored.
            AttributeName = AttributeName.ToUpper();
            foreach (FormElement ResultedForm in this._Forms)
            {
                if (ResultedForm[AttributeName] != null && AttributeValueFilter.IsMatch(ResultedForm[AttributeName]))
                {
                    return ResultedForm;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns first form which has attribute with given name and value equal to provided.
        /// </summary>
        /// <returns>Instance of <see cref="FormElement">FormElement</see></returns>
        public FormElement GetFormByAttributeValue(string AttributeName, string AttributeValue)
        {
            AttributeName = AttributeName.ToUpper();
            foreach (FormElement ResultedForm in this._Forms)
            {
                // Passing false makes the comparison case-sensitive and culture-aware.
                if (ResultedForm[AttributeName] != null && string.Compare(ResultedForm[AttributeName], AttributeValue, false) == 0)
                {
                    return ResultedForm;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns first element which has attribute with given name and value which is matching provided regex.
        /// </summary>
        /// <returns>Instance of <see cref="HtmlElement">HtmlElement</see></returns>
        public HtmlElement GetElementByAttributeValue(string AttributeName, Regex AttributeValueFilter)
        {
            // The same rules as the form lookup, applied to every element in source order.
            AttributeName = AttributeName.ToUpper();
            foreach (HtmlElement ResultedElement in _All)
            {
                if (ResultedElement[AttributeName] != null && AttributeValueFilter.IsMatch(ResultedElement[AttributeName]))
                {
                    return ResultedElement;
                }
            }

            return null;
        }

        /// <summary>
        /// Determine if http-equiv refresh tag is present and returns new page if it is presented.
        /// </summary>
        /// <param name="webClient"><see cref="HttpClient">HttpClient</see> instance which can be used for jump.</param>
        /// <returns>
        /// Instance of <see cref="HtmlPage">HtmlPage</see> or current page if no refresh tags found.<br />
        /// Returned page is from refresh quoted link or awaited from timeout, but not earlier then url argument is fetched.
        /// </returns>
        public HtmlPage InterpretMetaTags(HttpClient webClient, bool noDelay)
        {
            // Takes the first refresh meta tag whose content fits one of the two forms below;
            // refresh tags with other content are skipped and the scan goes on.
            foreach(HtmlElement metaElement in this.GetElementsByTagName("meta")) {
                string httpEquiv = metaElement["http-equiv"];
                // "refresh" is matched case-insensitively and missing or empty values are skipped.
                if (!string.IsNullOrEmpty(httpEquiv) && string.Compare(httpEquiv, "refresh", true) == 0) {
                    string contentValue = metaElement["content"];
                    if (!string.IsNullOrEmpty(contentValue)) {
                        // Content such as "5" or "5;" means: wait, then reload the client's
                        // current location.
                        Match m = Regex.Match(contentValue, @"^\s*([0-9]+)\s*;?\s*$", RegexOptions.Singleline);
                        if (m.Success) {
                            // noDelay skips the wait; digits beyond the Int32 range make int.Parse
                            // throw OverflowException.
                            int seconds = noDelay ? 0 : int.Parse(m.Groups[1].Value);
                            // Joining the current thread with a timeout blocks it for that many
                            // milliseconds, like Sleep; a zero timeout returns at once.
                            Thread.CurrentThread.Join(seconds * 1000);
                            return new HtmlPage(webClient.JumpToUrl(webClient.Location));
                        } else {
                            // Content such as "3; url=/next.html"; the URL must have no
                            // whitespace, otherwise this tag is skipped.
                            m = Regex.Match(contentValue, @"^\s*([0-9]+)\s*;?\s*url\s*=\s*(\S+)\s*$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                            if (m.Success) {
                                int seconds = noDelay ? 0 : int.Parse(m.Groups[1].Value);
                                Thread.CurrentThread.Join(seconds * 1000);
                                string url = m.Groups[2].Value;
                                // Surrounding quotes are stripped, so "'/next.html'" becomes
                                // "/next.html", and the client resolves it before the jump.
                                url = url.Trim().Trim(new[] { '\'', '"' }).Trim();
                                return new HtmlPage(webClient.JumpToUrl(webClient.ResolveUri(url)));
                            }
                        }
                    }
                }
            }
            // Returns this same instance when no usable refresh tag exists.
            return this;
        }

        public HtmlElement GetElementByInnerText(string tagName, Regex innerTextFilter) {
            // Returns the first element of that tag, in source order, whose InnerText matches
            // anywhere, or null if none does.
            foreach (HtmlElement htmlElement in this.GetElementsByTagName(tagName)) {
                if (innerTextFilter.IsMatch(htmlElement.InnerText)) {
                    return htmlElement;
                }
            }
            return null;
        }

        /// <summary>
        /// Cuts the input to at most maxSize characters. A null input or a negative size throws.
        /// </summary>
        public static string LimitSize(string input, int maxSize)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (maxSize < 0)
            {
                throw new ArgumentOutOfRangeException("maxSize");
            }

            // For example, "abcdef" with 3 gives "abc", a size of 0 gives "", and a string already
            // short enough comes back as the same instance.
            if (input.Length <= maxSize)
            {
                return input;
            }

            return input.Substring(0, maxSize);
        }
        #endregion
    }
}
