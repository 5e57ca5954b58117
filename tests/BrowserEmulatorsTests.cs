/*
 * Checks the browser emulator library: that constructors gated by a licence fail with the
 * library's own absent-licence text, how bare file extensions map to MIME types, and the exact
 * bytes a multipart form section writes. Send runs a section into a memory stream and also
 * compares that byte count with the section's Length, so each section test checks both at once.
 * Test parallelization is disabled for the whole assembly, so every test class here runs one at a
 * time, including the dialog and registry tests.
 */
using System;
using System.IO;
using System.Resources;
using System.Text;
using MineRia.Protection.Licenses;
using MineRia.SEO.BrowserEmulators;
using MineRia.SEO.Parsers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MineRia.Tests
{
    public class BrowserEmulatorsTests
    {
        /// <summary>
        /// The expected message is read by its key from the HttpClient resource set, so the tests
        /// follow the resource text instead of hard-coding it.
        /// </summary>
        static readonly string LicenseAbsent = new ResourceManager("MineRia.SEO.BrowserEmulators.HttpClient", typeof(HttpClient).Assembly).GetString("License absent");

        [Fact]
        public void EveryLicenceGatedJobReportsTheAbsentLicence()
        {
            // Fails early if the resource key yields nothing, before the message comparisons below
            // rely on it.
            Assert.False(string.IsNullOrEmpty(LicenseAbsent));
            Assert.Equal(LicenseAbsent, Assert.Throws<Exception>(() => new HttpClient()).Message);
            // The parser and the web licence hit the same check and throw the same text.
            Assert.Equal(LicenseAbsent, Assert.Throws<Exception>(() => new GoogleParser()).Message);
            Assert.Equal(LicenseAbsent, Assert.Throws<Exception>(() => new WebLicense("a@b.c", "pw", "http://localhost/", "c2VjcmV0")).Message);
        }

        [Fact]
        public void FileExtToMimeTypeKnowsBareExtensionsOnly()
        {
            Assert.Equal("image/jpeg", HttpClient.FileExtToMimeType("jpg"));
            // A leading dot is not stripped, so ".jpg" falls through to the default type;
            // MultipartFormSection trims the dot itself before calling.
            Assert.Equal("application/octet-stream", HttpClient.FileExtToMimeType(".jpg"));
            Assert.Equal("application/octet-stream", HttpClient.FileExtToMimeType("unknown"));
        }

        static byte[] Send(MultipartFormSection section)
        {
            MemoryStream stream = new MemoryStream();
            section.SendAll(stream);
            // A new MemoryStream starts empty at position 0, so its Length is exactly the number
            // of bytes SendAll wrote.
            Assert.Equal(stream.Length, section.Length);
            return stream.ToArray();
        }

        [Fact]
        public void TextSectionIsHeaderEmptyLineAndValue()
        {
            MultipartFormSection section = new MultipartFormSection("q");
            // "é" is two bytes in UTF-8, so the value is 5 bytes for 4 characters, and the Length
            // check in Send fails if characters are counted instead of bytes.
            section.Value = "caf\u00e9";
            Assert.Equal("Content-Disposition: form-data; name=\"q\"\r\n\r\ncaf\u00e9", Encoding.UTF8.GetString(Send(section)));
        }

        [Fact]
        public void FileSectionNamesTheFileAndItsType()
        {
            // A GUID name gives a fresh file per run, and the ".png" extension is what should
            // produce image/png in the header.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            // 0x89 and 255 are not valid UTF-8 on their own, so the expected bytes only match if
            // the file is copied raw, not read as text.
            File.WriteAllBytes(path, new byte[] { 0x89, 0x50, 0, 255 });
            try
            {
                MultipartFormSection section = new MultipartFormSection("photo");
                section.SectionType = MultipartFormSectionType.File;
                section.FilePath = path;
                string header = "Content-Disposition: form-data; name=\"photo\"; filename=\"" + Path.GetFileName(path) + "\"\r\nContent-Type: image/png\r\n\r\n";
                byte[] expected = new byte[header.Length + 4];
                // ASCII is enough because the header, built from a GUID file name, holds only
                // ASCII characters, so header.Length is also its byte count.
                Encoding.ASCII.GetBytes(header).CopyTo(expected, 0);
                new byte[] { 0x89, 0x50, 0, 255 }.CopyTo(expected, header.Length);
                Assert.Equal(expected, Send(section));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void UserAgentAndUriTextsAreEmbeddedBesideTheLicenceCheck()
        {
            // Checks only that this resource set is embedded in the assembly; its contents are not
            // read.
            Assert.Contains("MineRia.SEO.BrowserEmulators.Properties.Resources.resources", typeof(HttpClient).Assembly.GetManifestResourceNames());
        }
    }
}
