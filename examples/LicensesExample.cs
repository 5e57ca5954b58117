/*
 * 003: a registry trial licence with a usage counter, then the login dialog with "Run As Demo",
 * which needs a display and a user.
 */
using System;
using Microsoft.Win32;
using MineRia.Protection.Licenses;

namespace MineRia.Examples
{
    public static class LicensesExample
    {
        public static void Run()
        {
            RegistryTrialLicenseWithCounter trial = new RegistryTrialLicenseWithCounter("MineRia.Examples", "c2VjcmV0", TimeSpan.FromDays(30), 3);
            Console.WriteLine("Trial {0}, valid {1}", trial.LicenseKey, trial.IsValid);
            while (trial.DecrementCounter())
                Console.WriteLine("Uses left: {0}", trial.LicenseKey.Split('-')[2]);
            Console.WriteLine("No uses left, still valid until it expires: {0}", trial.IsValid);
            Registry.ClassesRoot.OpenSubKey("MineRia.Protection.Licenses", true).DeleteValue("MineRia.Examples");

            WebLoginWithTrial login = new WebLoginWithTrial("Email:", true);
            Console.WriteLine("Login: {0}, email \"{1}\", run as demo {2}, cancelled {3}", login.ShowDialog(), login.Email, login.RunAsDemo, login.Cancelled);
        }
    }
}
