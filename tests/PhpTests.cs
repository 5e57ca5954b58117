/*
 * Tests for the PHP-style helpers: explode with its limits, a length-preserving cipher keyed by a
 * key and an IV, SHA-1 of strings, bytes, files and streams, and conversions that turn text into
 * bytes with a single-byte Latin-1 charset.
 */
using System;
using System.IO;
using System.Text;
using MineRia.Php;
using Xunit;

namespace MineRia.Tests
{
    public class PhpTests
    {
        [Fact]
        public void ExplodeHonoursTheThreeKindsOfLimit()
        {
            Assert.Equal(new[] { "a", "b", "c", "d" }, Strings.explode(",", "a,b,c,d"));
            Assert.Equal(new[] { "a", "b,c,d" }, Strings.explode(",", "a,b,c,d", 2));
            // A positive limit caps the count and leaves the rest joined in the last piece, while
            // a negative limit drops that many pieces from the end; -5 on two pieces leaves
            // nothing.
            Assert.Equal(new[] { "a", "b" }, Strings.explode(",", "a,b,c,d", -2));
            Assert.Empty(Strings.explode(",", "a,b", -5));
        }

        [Fact]
        public void MdcSha1RoundTripsTextOfAnyLength()
        {
            // Texts of 0, 5, 20 and over 40 characters, one of them with an accented letter, must
            // each come back from decryption and keep their length once encrypted.
            foreach (string text in new[] { "", "short", "exactly twenty chars", "a text of more than forty characters, caf\u00e9 included" })
            {
                string cipher = CryptoExpert.MdcSha1Encrypt("key", "iv", text);
                Assert.Equal(text.Length, cipher.Length);
                Assert.Equal(text, CryptoExpert.MdcSha1Decrypt("key", "iv", cipher));
            }
            Assert.NotEqual("exactly twenty chars", CryptoExpert.MdcSha1Encrypt("key", "iv", "exactly twenty chars"));
            // Decrypting with a different key must not give back the original text.
            Assert.NotEqual("short", CryptoExpert.MdcSha1Decrypt("other", "iv", CryptoExpert.MdcSha1Encrypt("key", "iv", "short")));
        }

        [Fact]
        public void MdcSha1RefusesNullArguments()
        {
            Assert.Throws<ArgumentNullException>(() => CryptoExpert.MdcSha1Encrypt(null, "iv", "t"));
            Assert.Throws<ArgumentNullException>(() => CryptoExpert.MdcSha1Encrypt("k", null, "t"));
            Assert.Throws<ArgumentNullException>(() => CryptoExpert.MdcSha1Encrypt("k", "iv", null));
            Assert.Throws<ArgumentNullException>(() => CryptoExpert.MdcSha1Decrypt(null, "iv", "t"));
            Assert.Throws<ArgumentNullException>(() => CryptoExpert.MdcSha1Decrypt("k", null, "t"));
            Assert.Throws<ArgumentNullException>(() => CryptoExpert.MdcSha1Decrypt("k", "iv", null));
        }

        [Fact]
        public void Sha1HashesStringsBytesFilesAndStreams()
        {
            // Hex SHA-1 of the three ASCII bytes "abc"; every input route must give this same
            // digest.
            const string abc = "a9993e364706816aba3e25717850c26c9cd0d89d";
            byte[] bytes = Encoding.ASCII.GetBytes("abc");
            Assert.Equal(abc, Strings.sha1("abc"));
            Assert.Equal(abc, Strings.sha1(bytes));
            Assert.Equal(abc, Strings.sha1_file(new MemoryStream(bytes)));
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, bytes);
            try
            {
                Assert.Equal(abc, Strings.sha1_file(path));
                // With the raw flag the digest comes back as binary, and bin2hex turns it into the
                // same hex.
                Assert.Equal(abc, Strings.bin2hex(Strings.sha1_file(path, true)));
            }
            finally
            {
                File.Delete(path);
            }
            string raw = Strings.sha1("abc", true);
            // A raw digest is a 20-character string, one character per digest byte.
            Assert.Equal(20, raw.Length);
            Assert.Equal(raw, Strings.sha1(bytes, true));
            Assert.Equal(raw, Strings.sha1_file(new MemoryStream(bytes), true));
            Assert.Equal("d2f52bc4406898fc722c0b4e314f9b46fc85cde4", Strings.sha1("caf\u00e9"));
        }

        [Fact]
        public void StringFunctionsUseTheDefaultCharset()
        {
            Assert.Equal("616263e9", Strings.bin2hex("abc\u00e9"));
            Assert.Equal("1, x, 2.5", Strings.implode(", ", new object[] { 1, "x", 2.5 }));
            Assert.Equal("ab", Strings.implode(new object[] { "a", "b" }));
            // The one byte E9 encodes to "6Q==".
            Assert.Equal("6Q==", Strings.base64_encode("\u00e9"));
            string longText = new string('z', 5000) + "\u00e9";
            Assert.Equal(longText, Strings.base64_decode(Strings.base64_encode(longText)));
            // Encoding matches .NET's Base64 of the ISO-8859-1 bytes, even for a 5001-character
            // text.
            Assert.Equal(Convert.ToBase64String(Encoding.GetEncoding("iso-8859-1").GetBytes(longText)), Strings.base64_encode(longText));
        }
    }
}
