/*
 * 001: issues two licences, signs them with a new DSA key, saves them to a file, then loads and
 * verifies them.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using BriteDex.Protection;

namespace MineRia.Examples
{
    public static class ProtectionExample
    {
        public static void Run()
        {
            // Creating the provider generates a new key pair; the same key object is passed to
            // Save and to the loading constructor, so the file is read back with the key that
            // wrote it.
            DSA key = new DSACryptoServiceProvider();
            LicenseCollection issued = new LicenseCollection();
            foreach (string owner in new[] { "Alice", "Bob" })
            {
                License license = new License();
                license.LicensedType = "Example.Library." + owner;
                license.Owner = owner;
                license.Manufacturer = "Example Maker";
                // Only the first owner's licence is termless; the expiration 30 days ahead in UTC
                // is set on both anyway.
                license.Termless = owner == "Alice";
                license.Expiration = DateTime.UtcNow.AddDays(30);
                // The indexer stores a custom string value, read back below as
                // loaded[type]["Seats"].
                license["Seats"] = "5";
                // Licences are stored under their LicensedType, which differs per owner here, so
                // both are kept and listed by Types after loading.
                issued[license.LicensedType] = license;
            }
            string path = Path.Combine(Path.GetTempPath(), "example.lic");
            // Save returns the signed collection as text, written whole to a temporary file.
            File.WriteAllText(path, issued.Save(key));

            // The reader is disposed before File.Delete, which releases the file handle so the
            // delete can succeed.
            using (XmlTextReader reader = new XmlTextReader(path))
            {
                LicenseCollection loaded = new LicenseCollection(reader, key, true);
                foreach (string type in loaded.Types)
                    Console.WriteLine("{0}: owner {1}, seats {2}, valid {3}", type, loaded[type].Owner, loaded[type]["Seats"], loaded[type].Validate());
            }
            File.Delete(path);
        }
    }
}
