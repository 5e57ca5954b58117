/*
 * 004: encrypts and decrypts a text, hashes it and splits it.
 */
using System;
using MineRia.Php;

namespace MineRia.Examples
{
    public static class PhpExample
    {
        public static void Run()
        {
            string text = "apples,pears,plums,cherries";
            // The same key and IV strings are passed to encrypt and decrypt; the cipher comes back
            // as a string, so bin2hex turns it into printable hex.
            string cipher = CryptoExpert.MdcSha1Encrypt("key", "iv", text);
            Console.WriteLine("Encrypted: {0}", Strings.bin2hex(cipher));
            Console.WriteLine("Decrypted: {0}", CryptoExpert.MdcSha1Decrypt("key", "iv", cipher));
            Console.WriteLine("sha1: {0}", Strings.sha1(text));
            Console.WriteLine("explode: {0}", string.Join(" | ", Strings.explode(",", text)));
            // The same text is split without a limit, with 2 and with -1, so the effect of the
            // limit shows side by side in the printed pieces.
            Console.WriteLine("explode, limit 2: {0}", string.Join(" | ", Strings.explode(",", text, 2)));
            Console.WriteLine("explode, limit -1: {0}", string.Join(" | ", Strings.explode(",", text, -1)));
        }
    }
}
