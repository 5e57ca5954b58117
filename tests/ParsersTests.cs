/*
 * Tests for the HTML parser: it finds elements in a sample page, reads form fields as a browser
 * would, strips tags, shortens text, gets links and picks random list items. Most tests build an
 * HtmlPage from a constant markup string and check what its lists, lookups and form data return.
 * Expected error messages come from the parser assembly's own resources, so the tests pass
 * whatever text those resources hold.
 */
using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using MineRia.SEO.BrowserEmulators;
using MineRia.SEO.Parsers;
using Xunit;

namespace MineRia.Tests
{
    public class ParsersTests
    {
        /// <summary>
        /// Reads the resource set from the assembly that holds HtmlPage, so the expected messages
        /// are the library's own strings.
        /// </summary>
        static readonly ResourceManager Texts = new ResourceManager("MineRia.SEO.Parsers.Properties.Resources", typeof(HtmlPage).Assembly);

        /// <summary>
        /// The link inside the comment and the one written by the script are traps: a correct parse
        /// lists neither of them, while the anchor with a name and no href still counts as a link.
        /// </summary>
        const string Page =
            "<html><head><title>Shop &amp; more</title></head><body>" +
            "<!-- <a href='/hidden'>hidden</a> -->" +
            "<div id=\"main\"><a href=\"/one\" class=\"nav\">One</a> <a name=\"anchor\">no href</a>" +
            "<img src=\"/logo.png\" alt=\"Logo\"><p>Some <b>bold</b> text</p></div>" +
            "<script>document.write('<a href=\"/script\">');</script>" +
            "<a href=\"http://example.com/two\">Two</a>" +
            "<form action=\"/search\" method=\"get\"><input type=\"text\" name=\"q\" value=\"a b\">" +
            "<input type=\"hidden\" name=\"n\" value=\"1\"></form></body></html>";

        [Fact]
        public void PageListsItsElementsFromStringStreamOrReader()
        {
            // The same markup goes in as a string, a UTF-8 stream and a reader, and every later
            // assertion must hold for all three.
            HtmlPage[] pages =
            {
                new HtmlPage(Page),
                new HtmlPage(new MemoryStream(Encoding.UTF8.GetBytes(Page)), Encoding.UTF8),
                new HtmlPage(new StringReader(Page)),
            };
            foreach (HtmlPage page in pages)
            {
                // Links holds each A element, so the href-less anchor shows up as a null in second
                // place.
                Assert.Equal(new[] { "/one", null, "http://example.com/two" }, page.Links.Cast<HtmlElement>().Select(a => a["href"]).ToArray());
                Assert.Equal("/logo.png", page.Imgs[0]["src"]);
                Assert.Equal("/search", page.Forms[0]["action"]);
                Assert.Equal(1, page.Forms.Count);
                // Tag names come back in upper case, and the first element in All is the root html
                // tag.
                Assert.Equal("HTML", page.All[0].TagName);
                Assert.DoesNotContain(page.All.Cast<HtmlElement>(), e => e["href"] == "/hidden" || e["href"] == "/script");
            }
            // 3000 two-byte UTF-8 characters make 6000 bytes, enough that a chunked read could cut
            // a character in half; InnerHtml must still come back whole.
            string letters = new string('\u044f', 3000);
            // The doubled space and the unquoted id value are meant to parse as well.
            HtmlPage split = new HtmlPage(new MemoryStream(Encoding.UTF8.GetBytes("<html><body><p  id=x>" + letters + "</p></body></html>")), Encoding.UTF8);
            Assert.Equal(letters, split.GetElementById("x").InnerHtml);
        }

        [Fact]
        public void PageFindsElementsByIdNameTagAttributeAndText()
        {
            HtmlPage page = new HtmlPage(Page);
            Assert.Equal("DIV", page.GetElementById("main").TagName);
            Assert.Null(page.GetElementById("none"));
            Assert.Equal("A", page.GetElementsByName("anchor")[0].TagName);
            Assert.Equal(0, page.GetElementsByName("none").Count);
            // InnerText decodes the entity, so the markup "Shop &amp; more" reads as "Shop &
            // more".
            Assert.Equal("Shop & more", page.GetElementsByTagName("title")[0].InnerText);
            // Three links counted: /one, the name-only anchor and the absolute one; the comment
            // and script links are left out.
            Assert.Equal(3, page.GetElementsByTagName("a").Count);
            Assert.Equal("One", page.GetElementByAttributeValue("class", new Regex("^na")).InnerText);
            // The regex form of the lookup follows the regex's own options, so "GET" with
            // IgnoreCase matches method="get".
            Assert.Equal("/search", page.GetFormByAttributeValue("method", new Regex("GET", RegexOptions.IgnoreCase))["action"]);
            Assert.Equal("get", page.GetFormByAttributeValue("action", "/search")["method"]);
            // The string form compares exactly, so a different letter case finds no form and
            // returns null.
            Assert.Null(page.GetFormByAttributeValue("action", "/SEARCH"));
            Assert.Equal("http://example.com/two", page.GetElementByInnerText("a", new Regex("^Tw"))["href"]);
            // InnerText drops the inner b tags and keeps their text.
            Assert.Equal("Some bold text", page.GetElementByInnerText("p", new Regex("bold")).InnerText);

            // Nested elements with the same tag name must close on the matching end tag and not on
            // the first one found, at any depth and between siblings.
            Assert.Equal("<div id=i>b</div>c", new HtmlPage("<div id=o><div id=i>b</div>c</div>").GetElementById("o").InnerHtml);
            HtmlPage levels = new HtmlPage("<div id=a><div id=b><div id=c>x</div>y</div>z</div>");
            Assert.Equal("<div id=b><div id=c>x</div>y</div>z", levels.GetElementById("a").InnerHtml);
            Assert.Equal("<div id=c>x</div>y", levels.GetElementById("b").InnerHtml);
            HtmlPage siblings = new HtmlPage("<div id=a><div id=b>x</div><div id=c>y</div>z</div>");
            Assert.Equal("<div id=b>x</div><div id=c>y</div>z", siblings.GetElementById("a").InnerHtml);
            Assert.Equal("x", siblings.GetElementById("b").InnerHtml);
            Assert.Equal("y", siblings.GetElementById("c").InnerHtml);
        }

        [Fact]
        public void StripTagsAndLimitSize()
        {
            // Only real tags are removed; the entity stays encoded and a "<" followed by a space
            // counts as text.
            Assert.Equal("Hi there &amp; a < b", HtmlPage.StripTags("<b>Hi</b> there &amp; a < b"));
            // LimitSize keeps at most the given number of characters and returns a shorter string
            // unchanged.
            Assert.Equal("abc", HtmlPage.LimitSize("abcdef", 3));
            Assert.Equal("ab", HtmlPage.LimitSize("ab", 3));
            Assert.Throws<ArgumentNullException>(() => HtmlPage.LimitSize(null, 3));
            Assert.Throws<ArgumentOutOfRangeException>(() => HtmlPage.LimitSize("ab", -1));
        }

        /// <summary>
        /// The form mixes every input kind whose submitted value differs from its plain value
        /// attribute, and it repeats the name "user" at the end.
        /// </summary>
        const string Form =
            "<form action=\"/post\" enctype=\"multipart/form-data\">" +
            "<input name=\"user\" value=\"J&amp;D\"><input type=\"password\" name=\"pw\">" +
            "<input type=\"checkbox\" name=\"on\" checked><input type=\"checkbox\" name=\"off\" value=\"1\">" +
            "<input type=\"radio\" name=\"r\" value=\"a\"><input type=\"radio\" name=\"r\" value=\"b\" checked>" +
            "<input type=\"image\" name=\"go\" src=\"/go.png\"><input type=\"file\" name=\"doc\" value=\"ignored\">" +
            "<textarea name=\"note\">1 &lt; 2\nok</textarea>" +
            "<select name=\"first\"><option value=\"x\">X<option value=\"y\">Y</select>" +
            "<select name=\"chosen\"><option value=\"x\">X<option value=\"y\" selected>Y</select>" +
            "<input name=\"user\" value=\"second\"></form>";

        [Fact]
        public void FormInputsAreWhatABrowserSends()
        {
            FormElement form = new HtmlPage(Form).Forms[0];
            // Keys follow document order; the repeated "user" keeps its first place and value, the
            // unchecked box "off" is left out, the radio group gives one key, and the image input
            // gives an x and a y coordinate.
            Assert.Equal(new[] { "user", "pw", "on", "r", "go.x", "go.y", "doc", "note", "first", "chosen" }, form.Inputs.Keys.ToArray());
            Assert.Equal("J&D", form.Inputs["user"]);
            Assert.Equal("on", form.Inputs["on"]);
            Assert.Equal("b", form.Inputs["r"]);
            // The image click coordinate is a number, expected between 0 and 32.
            Assert.InRange(int.Parse(form.Inputs["go.x"]), 0, 32);
            // A file input's value attribute is ignored, so its value starts empty.
            Assert.Equal("", form.Inputs["doc"]);
            Assert.Equal("1 < 2\nok", form.Inputs["note"]);
            // A select with no selected option sends its first option; "chosen" sends the one
            // marked selected.
            Assert.Equal("x", form.Inputs["first"]);
            Assert.Equal("y", form.Inputs["chosen"]);
            // Query URL-encodes in key order: "&" becomes %26, a space "+", "<" %3c and a newline
            // %0a, all in lower-case hex.
            Assert.Equal("user=J%26D&pw=&on=on&r=b&go.x=" + form.Inputs["go.x"] + "&go.y=" + form.Inputs["go.y"] + "&doc=&note=1+%3c+2%0aok&first=x&chosen=y", form.Query);
        }

        [Fact]
        public void MultipartQueryMakesAFileSectionForAFileInput()
        {
            FormElement form = new HtmlPage(Form).Forms[0];
            // Putting a path in the file input is what makes MultipartQuery build a file section
            // from it.
            form.Inputs["doc"] = "/tmp/report.pdf";
            var sections = form.MultipartQuery;
            // The sections number two fewer than the inputs.
            Assert.Equal(form.Inputs.Count - 2, sections.Count);
            MultipartFormSection doc = sections.Single(s => s.SectionType == MultipartFormSectionType.File);
            Assert.Equal("/tmp/report.pdf", doc.FilePath);
            MemoryStream user = new MemoryStream();
            // A plain section writes its Content-Disposition header, a blank CRLF line and the
            // decoded value, with no boundary of its own.
            sections[0].SendAll(user);
            Assert.Equal("Content-Disposition: form-data; name=\"user\"\r\n\r\nJ&D", Encoding.UTF8.GetString(user.ToArray()));
        }

        [Fact]
        public void OnlyAFormConvertsToAFormElement()
        {
            HtmlPage page = new HtmlPage(Page);
            // An element found by tag name converts when it is a form, and its inputs include the
            // hidden field.
            Assert.Equal("1", page.GetElementsByTagName("form")[0].ToFormElement().Inputs["n"]);
            InvalidCastException error = Assert.Throws<InvalidCastException>(() => page.GetElementById("main").ToFormElement());
            // The message is the resource text with the offending tag name filled in.
            Assert.Equal(string.Format(Texts.GetString("ElementToFormConvertError"), "DIV"), error.Message);
        }

        [Fact]
        public void GetLinksListsTheHrefsOfAPage()
        {
            // GetLinks returns only href values, so the href-less anchor and the hidden and script
            // links are missing.
            Assert.Equal(new[] { "/one", "http://example.com/two" }, SearchEngineParser.GetLinks(Page).Cast<string>().ToArray());
        }

        [Fact]
        public void ReadOnlyListPicksAtRandomAmongTheAllowedIndices()
        {
            ReadOnlyList<string> list = new ReadOnlyList<string>(new System.Collections.Generic.List<string> { "a", "b", "c", "d" });
            Assert.Equal("c", list[2]);
            Assert.Contains(list.RandomElement, new[] { "a", "b", "c", "d" });
            // The extra arguments are indices to avoid: with 2 and 0 banned only "b" or "d" can
            // come back, and 9, past the end, has no effect; repeating the call checks that a
            // banned item is never picked.
            for (int i = 0; i < 20; i++)
                Assert.Contains(list.GetRandomElement(2, 0, 9), new[] { "b", "d" });
            Assert.Equal("d", list.GetRandomElement(0, 1, 2));
            // When every index is banned there is nothing to pick, so the call throws with the
            // library's resource message.
            ArgumentException error = Assert.Throws<ArgumentException>(() => list.GetRandomElement(3, 2, 1, 0));
            Assert.Equal(Texts.GetString("AllIndicesProhibited"), error.Message);
        }

        [Fact]
        public void PageWithoutRefreshComesBackAsItIs()
        {
            // The refresh tag's content "soon" holds no delay or address, so interpreting the meta
            // tags is expected to give back the very same page object.
            HtmlPage page = new HtmlPage("<html><head><meta http-equiv=\"content-type\" content=\"text/html\"><meta http-equiv=\"refresh\" content=\"soon\"></head></html>");
            Assert.Same(page, page.InterpretMetaTags(null, false));
        }
    }
}
