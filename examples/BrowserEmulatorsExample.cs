/*
 * 008: MIME types, one multipart form section written to the console, and the licence check of
 * HttpClient.
 */
using System;
using System.IO;
using MineRia.SEO.BrowserEmulators;

namespace MineRia.Examples
{
    /// <summary>
    /// Each step prints its result to the console and needs no user.
    /// </summary>
    public static class BrowserEmulatorsExample
    {
        public static void Run()
        {
            // Extensions are given without a dot; "xyz" has no known type and, per the tests, maps
            // to application/octet-stream.
            foreach (string extension in new[] { "png", "pdf", "xyz" })
                Console.WriteLine("{0}: {1}", extension, HttpClient.FileExtToMimeType(extension));

            MultipartFormSection section = new MultipartFormSection("comment");
            section.Value = "Hello";
            // Length counts the header bytes plus the UTF-8 bytes of "Hello", the same bytes
            // SendAll writes below.
            Console.WriteLine("Section of {0} bytes:", section.Length);
            using (Stream output = Console.OpenStandardOutput())
                section.SendAll(output);
            Console.WriteLine();

            try
            {
                // The constructor checks for a licence and throws when none is found; the catch
                // prints that message.
                new HttpClient();
            }
            catch (Exception error)
            {
                Console.WriteLine("new HttpClient(): {0}", error.Message);
            }
        }
    }
}
