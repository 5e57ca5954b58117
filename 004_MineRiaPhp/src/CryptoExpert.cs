/*
 * Encrypts and decrypts text in 20-character blocks by XORing each block with the raw SHA-1 of the
 * current iv followed by the key. After each block, the ciphertext block is put in front of the iv
 * and the result is cut to 20 characters, so every keystream block depends on the ciphertext
 * before it. Text and bytes are converted with PhpIni.default_charset.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace MineRia.Php
{
    public static class CryptoExpert
    {
        public static string MdcSha1Encrypt(string key, string iv, string plaintext)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            if (iv == null)
                throw new ArgumentNullException("iv");
            if (plaintext == null)
                throw new ArgumentNullException("plaintext");
            int lenterm = plaintext.Length;
            string ciphertext="";

            // Example: 45 characters give blocks of 20, 20 and 5, and the last block uses only the
            // first 5 keystream bytes.
            for (int i = 0; i < lenterm; i += 20)
            {
                string tmpterm;
                if (lenterm >= i + 20)
                    tmpterm = plaintext.Substring(i, 20);
                else
                    tmpterm = plaintext.Substring(i);
                // Raw output maps the 20 hash bytes one character per byte, so with the default
                // iso-8859-1 charset bytesCiphKey has 20 entries.
                string CiphKey = Strings.sha1(iv + key, true);
                byte[] bytesCiphKey = Encoding.GetEncoding(PhpIni.default_charset).GetBytes(CiphKey);
                byte[] bytesTmpTerm = Encoding.GetEncoding(PhpIni.default_charset).GetBytes(tmpterm);
                byte[] bytesTmpC = new byte[bytesTmpTerm.Length];
                int j;
                for (j = 0; j < bytesTmpTerm.Length; j++)
                {
                    bytesTmpC[j] = (byte)((bytesTmpTerm[j]) ^ (bytesCiphKey[j]));
                }


                string tmpC = Encoding.GetEncoding(PhpIni.default_charset).GetString(bytesTmpC);
                // Feeding back ciphertext rather than plaintext lets decryption rebuild the same
                // iv from what it receives; after a full block, the cut leaves exactly that block
                // as the next iv.
                iv = tmpC + iv;

                if (iv.Length > 20)
                {
                    iv = iv.Substring(0, 20);
                }
                ciphertext += tmpC;
            }
            return ciphertext;
        }

        public static string MdcSha1Decrypt(string key, string iv, string chiphertext)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            if (iv == null)
                throw new ArgumentNullException("iv");
            if (chiphertext == null)
                throw new ArgumentNullException("plaintext");
            int lenterm = chiphertext.Length;
            string plaintext = "";

            for (int i = 0; i < lenterm; i += 20)
            {
                string tmpterm;
                if (lenterm >= i + 20)
                    tmpterm = chiphertext.Substring(i, 20);
                else
                    tmpterm = chiphertext.Substring(i);
                string CiphKey = Strings.sha1(iv + key, true);
                byte[] bytesCiphKey = Encoding.GetEncoding(PhpIni.default_charset).GetBytes(CiphKey);
                byte[] bytesTmpTerm = Encoding.GetEncoding(PhpIni.default_charset).GetBytes(tmpterm);
                byte[] bytesTmpC = new byte[bytesTmpTerm.Length];
                int j;
                for (j = 0; j < bytesTmpTerm.Length; j++)
                {
                    bytesTmpC[j] = (byte)((bytesTmpTerm[j]) ^ (bytesCiphKey[j]));
                }


                string tmpC = Encoding.GetEncoding(PhpIni.default_charset).GetString(bytesTmpC);
                // Feeds back the incoming ciphertext block, the same value MdcSha1Encrypt fed
                // back, so both sides derive the same keystream.
                iv = tmpterm + iv;

                if (iv.Length > 20)
                {
                    iv = iv.Substring(0, 20);
                }
                plaintext += tmpC;
            }
            return plaintext;
        }
    } 
} 
