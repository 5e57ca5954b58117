/*
 * 006: parses a small page with a form and prints its links and the form's query.
 */
using System;
using MineRia.SEO.Parsers;

namespace MineRia.Examples
{
    public static class ParsersExample
    {
        public static void Run()
        {
            // The page holds one relative and one absolute link and a form with a text input, a
            // checked checkbox and a select whose second option is marked selected.
            string html =
                "<html><head><title>Search</title></head><body><a href=\"/help\">Help</a> <a href=\"http://example.com/\">Home</a>" +
                "<form action=\"/find\"><input name=\"q\" value=\"red shoes\"><input type=\"checkbox\" name=\"new\" checked>" +
                "<select name=\"size\"><option value=\"40\">40<option value=\"41\" selected>41</select></form></body></html>";
            HtmlPage page = new HtmlPage(html);
            // Takes the first title element found in the parsed page.
            Console.WriteLine("Title: {0}", page.GetElementsByTagName("title")[0].InnerText);
            // GetLinks is static and works on the raw HTML string, not on the parsed page.
            foreach (string link in SearchEngineParser.GetLinks(html))
                Console.WriteLine("Link: {0}", link);
            FormElement form = page.Forms[0];
            // The action attribute is printed as written, "/find", and the query is appended after
            // "?" so the line reads like the URL a GET submission would request.
            Console.WriteLine("Form {0}?{1}", form["action"], form.Query);
        }
    }
}
