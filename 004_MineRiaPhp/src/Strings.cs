/*
 * Provides PHP-style string helpers: SHA-1 digests of strings, bytes, files and streams, hex
 * encoding, joining and splitting, and base64 in both directions. Conversions between text and
 * bytes go through the encoding named by PhpIni.default_charset, so changing that property changes
 * the results, including the raw digests CryptoExpert uses as keystream. Each SHA-1 overload
 * hashes its input with a new SHA1Managed and returns either the 20 hash bytes mapped to
 * characters or 40 lowercase hex digits.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MineRia.Php
{
    public static partial class Strings
    {
        /// <summary>
        /// Hashes the string's bytes in the configured charset. With raw_output, the result has one
        /// character per hash byte; otherwise it is lowercase hex, so "AB-0C" from BitConverter
        /// becomes "ab0c".
        /// </summary>
        public static string sha1(string str, bool raw_output)
        {
            SHA1 cr = new SHA1Managed();
            cr.Initialize();
            byte[] bytes = Encoding.GetEncoding(PhpIni.default_charset).GetBytes(str);
            byte[] hash = cr.ComputeHash(bytes);
            string result;
            if (raw_output)
                result = Encoding.GetEncoding(PhpIni.default_charset).GetString(hash);
            else
                result = BitConverter.ToString(hash).Replace("-", "").ToLower();

            return result;
        }

        public static string sha1(string str)
        {
            return sha1(str, false);
        }

        /// <summary>
        /// Works like the string overload but hashes the given bytes directly, with no charset step
        /// on the input.
        /// </summary>
        public static string sha1(byte[] str, bool raw_output)
        {
            SHA1 cr = new SHA1Managed();
            cr.Initialize();
            byte[] hash = cr.ComputeHash(str);
            string result;
            if (raw_output)
                result = Encoding.GetEncoding(PhpIni.default_charset).GetString(hash);
            else
                result = BitConverter.ToString(hash).Replace("-", "").ToLower();

            return result;
        }

        public static string sha1(byte[] str)
        {
            return sha1(str, false);
        }

        public static string sha1_file(string filename, bool raw_output)
        {
            SHA1 cr = new SHA1Managed();
            cr.Initialize();
            // Opens the file read-only while letting others read it, and closes it once the whole
            // file has been hashed.
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] hash = cr.ComputeHash(fs);
            fs.Close();
            string result;
            if (raw_output)
                result = Encoding.GetEncoding(PhpIni.default_charset).GetString(hash);
            else
                result = BitConverter.ToString(hash).Replace("-", "").ToLower();

            return result;
        }

        public static string sha1_file(string filename)
        {
            return sha1_file(filename, false);
        }

        public static string sha1_file(Stream fileStream, bool raw_output)
        {
            SHA1 cr = new SHA1Managed();
            cr.Initialize();
            // Hashes from the stream's current position to its end and leaves the stream open for
            // the caller.
            byte[] hash = cr.ComputeHash(fileStream);
            string result;
            if (raw_output)
                result = Encoding.GetEncoding(PhpIni.default_charset).GetString(hash);
            else
                result = BitConverter.ToString(hash).Replace("-", "").ToLower();

            return result;
        }

        public static string sha1_file(Stream fileStream)
        {
            return sha1_file(fileStream, false);
        }

        /// <summary>
        /// Returns lowercase hex of the string's bytes in the configured charset, two digits per
        /// byte.
        /// </summary>
        public static string bin2hex(string str)
        {
            return BitConverter.ToString(Encoding.GetEncoding(PhpIni.default_charset).GetBytes(str)).Replace("-", "").ToLower();
        }

        /// <summary>
        /// Joins each piece's ToString() with glue placed only between neighbours, so an empty
        /// array gives an empty string.
        /// </summary>
        public static string implode(string glue, object[] pieces)
        {
            string cadena = "";
            bool PrimeraPasada = true;
            foreach (object o in pieces)
            {
                if (PrimeraPasada)
                    PrimeraPasada = false;
                else
                    cadena += glue;
                cadena += o.ToString();
            }
            return cadena;
        }

        public static string implode(object[] pieces)
        {
            return Strings.implode("", pieces);
        }

        public static string[] explode(string delimeter, string str)
        {
            return Strings.explode(delimeter, str, 0);
        }

        /// <summary>
        /// Splits str at every delimeter as PHP's explode does: a positive limit gives at most limit
        /// pieces, the last holding the rest; a negative limit drops that many pieces from the end;
        /// 0 means no limit.
        /// </summary>
        public static string[] explode(string delimeter, string str, int limit)
        {
            if (String.IsNullOrEmpty(delimeter))
                throw new ArgumentException("Empty delimiter", "delimeter");
            string[] pieces;
            // With a limit of 2, "a,b,c" gives {"a","b,c"}, because Split puts the rest into the
            // last piece.
            if (limit > 0)
                pieces = str.Split(new string[] { delimeter }, limit, StringSplitOptions.None);
            else
                pieces = str.Split(new string[] { delimeter }, StringSplitOptions.None);
            // Example: a limit of -1 splits "a,b,c" into three pieces and keeps two, {"a","b"}; a
            // limit of -5 gives an empty array rather than a negative size.
            if (limit < 0)
                Array.Resize(ref pieces, Math.Max(pieces.Length + limit, 0));
            return pieces;
        }

        public static string base64_encode(string data)
        {
            MemoryStream ms = new MemoryStream(Encoding.GetEncoding(PhpIni.default_charset).GetBytes(data));
            MemoryStream outStream = new MemoryStream();
            // Reading through the CryptoStream applies ToBase64Transform, and the loop collects
            // the encoded output 4096 bytes at a time until Read returns 0.
            CryptoStream csr = new CryptoStream(ms, new ToBase64Transform(), CryptoStreamMode.Read);
            byte[] outdata = new byte[4096];
            int numBytes;
            while ((numBytes = csr.Read(outdata, 0, outdata.Length)) > 0)
            {
                outStream.Write(outdata, 0, numBytes);
            }
            outStream.Write(outdata, 0, numBytes);
            byte[] lastData = outStream.ToArray();
            return Encoding.GetEncoding(PhpIni.default_charset).GetString(lastData);
        }

        public static string base64_decode(string data)
        {
            MemoryStream ms = new MemoryStream(Encoding.GetEncoding(PhpIni.default_charset).GetBytes(data));
            MemoryStream outStream = new MemoryStream();
            // FromBase64Transform turns the characters back into bytes, which are then mapped to
            // text with the configured charset.
            CryptoStream csr = new CryptoStream(ms, new FromBase64Transform(), CryptoStreamMode.Read);
            byte[] outdata = new byte[4096];
            int numBytes;
            while ((numBytes = csr.Read(outdata, 0, outdata.Length)) > 0)
            {
                outStream.Write(outdata, 0, numBytes);
            }
            outStream.Write(outdata, 0, numBytes);
            byte[] lastData = outStream.ToArray();
            return Encoding.GetEncoding(PhpIni.default_charset).GetString(lastData);
        }
    }
}   
