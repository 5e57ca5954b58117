/*
 * Runs the example of the part named on the command line, for instance "Examples.exe php".
 */
using System;
using System.Collections.Generic;

namespace MineRia.Examples
{
    public static class Program
    {
        /// <summary>
        /// Keys are the words accepted on the command line; the default string comparer is
        /// case-sensitive, so "PHP" is refused. Each value is the static Run of one example.
        /// </summary>
        static readonly Dictionary<string, Action> Parts = new Dictionary<string, Action>
        {
            { "protection", ProtectionExample.Run },
            { "dialogs", DialogsExample.Run },
            { "licenses", LicensesExample.Run },
            { "php", PhpExample.Run },
            { "filehandlers", FileHandlersExample.Run },
            { "parsers", ParsersExample.Run },
            { "captcha", CaptchaExample.Run },
            { "browser", BrowserEmulatorsExample.Run },
        };

        /// <summary>
        /// Windows Forms modal dialogs need a single-threaded apartment, which the dialogs and
        /// licences examples use.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Exactly one argument naming a known part is required; anything else prints the usage
            // with all keys joined by "|".
            if (args.Length != 1 || !Parts.ContainsKey(args[0]))
            {
                Console.Error.WriteLine("Usage: Examples.exe " + string.Join("|", Parts.Keys));
                // Exit code 2 marks bad usage and 0 a completed run; an exception thrown by a part
                // ends the process before return 0.
                return 2;
            }
            Parts[args[0]]();
            return 0;
        }
    }
}
