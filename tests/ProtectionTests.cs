/*
 * Tests for the licence code: building licences, signing a collection into XML with a DSA key,
 * loading it back and checking the time window and computer id. Issue gives a licence that is
 * valid now, SaveTwo signs a pair of them with the shared key, and Load reads the result back from
 * a temporary file. Saving and loading must use the same key, or the load finds no licences.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using BriteDex.Protection;
using Xunit;

namespace MineRia.Tests
{
    public class ProtectionTests
    {
        /// <summary>
        /// One key signs in SaveTwo and checks in Load; a new key stands for the wrong signer.
        /// </summary>
        static readonly DSA Key = new DSACryptoServiceProvider();

        /// <summary>
        /// Granted yesterday and ending in 30 days, so the licence is within its term right now;
        /// "Any" is the computer id.
        /// </summary>
        static License Issue(string type, string owner)
        {
            License license = new License();
            license.LicensedType = type;
            license.Owner = owner;
            license.Manufacturer = "Maker";
            license.CID = "Any";
            license.Grant = DateTime.UtcNow.AddDays(-1);
            license.Termless = false;
            license.Expiration = DateTime.UtcNow.AddDays(30);
            license["Seats"] = "5";
            return license;
        }

        static string SaveTwo()
        {
            LicenseCollection collection = new LicenseCollection();
            collection["Lib.A"] = Issue("Lib.A", "Alice");
            License termless = Issue("Lib.B", "Bob");
            termless.Termless = true;
            collection["Lib.B"] = termless;
            return collection.Save(Key);
        }

        /// <summary>
        /// The text goes through a temporary file so the collection can read it with an
        /// XmlTextReader on a path; the file is deleted even if loading throws.
        /// </summary>
        static LicenseCollection Load(string saved, DSA key)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, saved);
            try
            {
                using (XmlTextReader reader = new XmlTextReader(path))
                    return new LicenseCollection(reader, key, true);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SaveSignsTheLicencesIntoXml()
        {
            XmlDocument document = new XmlDocument();
            // Strips a leading byte-order mark, if Save writes one, so the string parses as XML.
            document.LoadXml(SaveTwo().TrimStart('\uFEFF'));
            Assert.Equal("Licenses", document.DocumentElement.Name);
            // The signature is written as upper-case hex byte pairs joined by dashes.
            Assert.Matches("^[0-9A-F]{2}(-[0-9A-F]{2})+$", document.DocumentElement.GetAttribute("Signature"));
            XmlElement alice = (XmlElement)document.SelectSingleNode("/Licenses/License[@Name='Lib.A']");
            Assert.Equal("Alice", alice.GetAttribute("Owner"));
            Assert.Equal("Maker", alice.GetAttribute("Manufacturer"));
            Assert.Equal("5", ((XmlElement)alice.SelectSingleNode("Limitation[@Name='seats']")).GetAttribute("Value"));
            // A termless licence writes "None" in place of an expiry date.
            Assert.Equal("None", document.SelectSingleNode("/Licenses/License[@Name='Lib.B']/@Expiration").Value);
        }

        [Fact]
        public void LoadGivesBackTheSignedLicencesReadOnly()
        {
            LicenseCollection loaded = Load(SaveTwo(), Key);
            // A loaded collection is read-only.
            Assert.True(loaded.ReadOnly);
            Assert.Equal(new[] { "Lib.A", "Lib.B" }, loaded.Types.Cast<string>().OrderBy(t => t).ToArray());
            License alice = loaded["Lib.A"];
            Assert.Equal("Alice", alice.Owner);
            Assert.Equal("5", alice["Seats"]);
            Assert.False(alice.Termless);
            Assert.True(loaded["Lib.B"].Termless);
            alice.Owner = "Mallory";
            loaded["Lib.A"] = null;
            // Changing the owner and assigning null both leave the collection's licence as it was.
            Assert.Equal("Alice", loaded["Lib.A"].Owner);

            // One limitation has an explicit end tag and one is self-closing; both must be read.
            const string closed = "<License Name=\"X\" Manufacturer=\"M\" Owner=\"O\" CID=\"Any\" LID=\"1\" Grant=\"01/01/2020 00:00:00\" Expiration=\"None\">" +
                "<Limitation Name=\"a\" Value=\"1\"></Limitation><Limitation Name=\"b\" Value=\"2\"/></License>";
            License written = new License(XmlReader.Create(new StringReader(closed)), true);
            Assert.Equal("1", written["a"]);
            Assert.Equal("2", written["b"]);
        }

        [Fact]
        public void LoadRejectsATamperedFileOrAnotherKey()
        {
            string saved = SaveTwo();
            // Changing a signed value breaks the signature, and the load ends with no licences and
            // no exception.
            Assert.Empty(Load(saved.Replace("Alice", "Mallory"), Key).Types);
            Assert.Empty(Load(saved, new DSACryptoServiceProvider()).Types);
        }

        [Fact]
        public void ValidateChecksTheTermAndTheComputer()
        {
            License license = Issue("Lib.A", "Alice");
            Assert.True(license.Validate());

            // A grant date in the future fails, as does a past expiry; Termless makes the expiry
            // not count.
            license.Grant = DateTime.UtcNow.AddDays(1);
            Assert.False(license.Validate());

            license = Issue("Lib.A", "Alice");
            license.Expiration = DateTime.UtcNow.AddDays(-1);
            Assert.False(license.Validate());
            license.Termless = true;
            Assert.True(license.Validate());

            // A specific 40-hex-digit computer id is not expected to match the test machine, so
            // the licence fails where "Any" passed.
            license.CID = "0123456789abcdef0123456789abcdef01234567";
            Assert.False(license.Validate());
        }
    }
}
