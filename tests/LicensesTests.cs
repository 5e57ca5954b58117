/*
 * Checks the registry trial licences and the login dialogs of the licensing library. Each trial
 * test gets a fresh AppID through WithAppID, which deletes that value under HKEY_CLASSES_ROOT
 * afterwards, and Stored reads the key string a licence wrote there. The trial tests pin down the
 * stored key's format, what expiry does to it, the usage counter and a tampered counter; writing
 * under HKEY_CLASSES_ROOT usually needs administrator rights. The dialog tests reuse the helpers
 * of DialogsTests to act on modal windows.
 */
using System;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using Microsoft.Win32;
using MineRia.Protection.Licenses;
using Xunit;

namespace MineRia.Tests
{
    public class LicensesTests
    {
        /// <summary>
        /// Must be valid Base64, as the refusal test further down shows.
        /// </summary>
        const string Secret = "c2VjcmV0";

        /// <summary>
        /// Expected messages are read from the library's resources by key.
        /// </summary>
        static readonly ResourceManager Texts = new ResourceManager("MineRia.Protection.Licenses.Properties.Resources", typeof(LicenseBase).Assembly);

        /// <summary>
        /// Runs the test with an AppID of its own and deletes its registry value afterwards.
        /// </summary>
        static void WithAppID(Action<string> test)
        {
            // A new GUID per call keeps tests from sharing or inheriting a stored key.
            string appID = "Test." + Guid.NewGuid().ToString("N");
            try
            {
                test(appID);
            }
            finally
            {
                // The key may be absent if a test failed before writing; DeleteValue with false
                // does not throw when the value is missing.
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("MineRia.Protection.Licenses", true))
                    if (key != null) key.DeleteValue(appID, false);
            }
        }

        static string Stored(string appID)
        {
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("MineRia.Protection.Licenses"))
                return (string)key.GetValue(appID);
        }

        [Fact]
        public void TrialKeyIsWrittenOnFirstUseAndValidWithinItsTerm()
        {
            WithAppID(appID =>
            {
                RegistryTrialLicense trial = new RegistryTrialLicense(appID, Secret, TimeSpan.FromDays(30));
                Assert.True(trial.IsTrial);
                // The key is two decimal numbers and 40 uppercase hex digits, 20 bytes, joined by
                // '-'.
                Assert.Matches("^[0-9]+-[0-9]+-[0-9A-F]{40}$", trial.LicenseKey);
                Assert.Equal(trial.LicenseKey, Stored(appID));
                Assert.True(trial.IsValid);
                // A second object for the same AppID, even with a one-day term, reads as valid.
                Assert.True(new RegistryTrialLicense(appID, Secret, TimeSpan.FromDays(1)).IsValid);
            });
        }

        [Fact]
        public void ExpiredTrialIsInvalidAndSpoilsItsKey()
        {
            WithAppID(appID =>
            {
                // A negative term makes the trial expired as soon as it is created.
                RegistryTrialLicense trial = new RegistryTrialLicense(appID, Secret, TimeSpan.FromSeconds(-1));
                string key = Stored(appID);
                Assert.False(trial.IsValid);
                // Reading IsValid on the expired trial rewrites the stored key, and a later
                // licence with a 30-day term on the same AppID stays invalid, so a longer term
                // does not revive it.
                Assert.NotEqual(key, Stored(appID));
                Assert.False(new RegistryTrialLicense(appID, Secret, TimeSpan.FromDays(30)).IsValid);
            });
        }

        [Fact]
        public void SecretThatIsNotBase64IsRefused()
        {
            // "%%%%" is not Base64, so the constructor throws a plain Exception carrying the
            // TrialLicenseError text.
            Exception error = Assert.Throws<Exception>(() => new RegistryTrialLicense("Test.Bad", "%%%%", TimeSpan.FromDays(1)));
            Assert.Equal(Texts.GetString("TrialLicenseError"), error.Message);
        }

        [Fact]
        public void CounterCountsDownToZeroThenRefuses()
        {
            WithAppID(appID =>
            {
                RegistryTrialLicenseWithCounter trial = new RegistryTrialLicenseWithCounter(appID, Secret, TimeSpan.FromDays(30), 2);
                Assert.True(trial.IsValid);
                Assert.True(trial.DecrementCounter());
                // One decrement from 2 leaves 1 as the middle part of the stored key.
                Assert.Contains("-1-", Stored(appID));
                Assert.True(trial.DecrementCounter());
                // Two uses are allowed; the third call returns false once the counter is 0.
                Assert.False(trial.DecrementCounter());

                RegistryTrialLicenseWithCounter again = new RegistryTrialLicenseWithCounter(appID, Secret, TimeSpan.FromDays(30), 2);
                // A new object with the same count of 2 reads the stored 0 instead of restarting;
                // the licence is still valid, only decrements are refused.
                Assert.True(again.IsValid);
                Assert.False(again.DecrementCounter());
            });
        }

        [Fact]
        public void TamperedCounterKeyIsNotValid()
        {
            WithAppID(appID =>
            {
                string key = new RegistryTrialLicenseWithCounter(appID, Secret, TimeSpan.FromDays(30), 2).LicenseKey;
                string[] parts = key.Split('-');
                // The third part is the counter; raising it to 99 while the hex part is left as it
                // was makes the key invalid.
                parts[2] = "99";
                using (RegistryKey stored = Registry.ClassesRoot.OpenSubKey("MineRia.Protection.Licenses", true))
                    stored.SetValue(appID, string.Join("-", parts));
                Assert.False(new RegistryTrialLicenseWithCounter(appID, Secret, TimeSpan.FromDays(30), 2).IsValid);
            });
        }

        [Fact]
        public void LoginDialogShowsGivenValuesAndReadsTypedOnes()
        {
            LoginDialog dialog = new LoginDialog();
            // Values set before showing must appear in the boxes, captured through shown below.
            dialog.Email = "given@example.com";
            dialog.Password = "given";
            string shown = null;
            Assert.Equal(DialogResult.OK, DialogsTests.ShowAndAct(dialog, () =>
            {
                shown = DialogsTests.Find<TextBox>(dialog, "tbEmail").Text + "|" + DialogsTests.Find<TextBox>(dialog, "tbPassword").Text;
                DialogsTests.Find<TextBox>(dialog, "tbEmail").Text = "typed@example.com";
                DialogsTests.Find<TextBox>(dialog, "tbPassword").Text = "secret";
                DialogsTests.Find<Button>(dialog, "bOk").PerformClick();
            }));
            Assert.Equal("given@example.com|given", shown);
            Assert.Equal("typed@example.com", dialog.Email);
            Assert.Equal("secret", dialog.Password);
            Assert.False(dialog.Cancelled);

            // The first argument becomes the label text; false hides the password box and its
            // label.
            dialog = new LoginDialog("Account:", false);
            Assert.Equal("Account:", DialogsTests.Find<Label>(dialog, "label2").Text);
            Assert.Equal(DialogResult.Cancel, DialogsTests.ShowAndAct(dialog, () =>
            {
                shown = DialogsTests.Find<TextBox>(dialog, "tbPassword").Visible + "|" + DialogsTests.Find<Label>(dialog, "label3").Visible;
                DialogsTests.Find<Button>(dialog, "bCancel").PerformClick();
            }));
            Assert.Equal("False|False", shown);
            // Cancel sets Cancelled as well as returning Cancel.
            Assert.True(dialog.Cancelled);
        }

        [Fact]
        public void RunAsDemoClosesWithRetry()
        {
            WebLoginWithTrial dialog = new WebLoginWithTrial("Email:", true);
            // Run As Demo closes with Retry rather than OK, sets RunAsDemo and leaves Cancelled
            // false.
            Assert.Equal(DialogResult.Retry, DialogsTests.ShowAndAct(dialog, () => DialogsTests.Find<Button>(dialog, "bRunDemo").PerformClick()));
            Assert.True(dialog.RunAsDemo);
            Assert.False(dialog.Cancelled);

            // The parameterless dialog closes with OK and RunAsDemo stays false.
            dialog = new WebLoginWithTrial();
            Assert.Equal(DialogResult.OK, DialogsTests.ShowAndAct(dialog, () => DialogsTests.Find<Button>(dialog, "bOk").PerformClick()));
            Assert.False(dialog.RunAsDemo);
        }

        [Fact]
        public void WebPromptMovesEveryControlDownByItsExtraHeight()
        {
            string page = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");
            File.WriteAllText(page, "<html><body>Sign in, please.</body></html>");
            try
            {
                int plainHeight = new LoginDialog().Height;
                // With a prompt height of 72 every control moves down by 40 and the dialog grows
                // by 40: OK from 88 to 128, the email box from 32 to 72.
                WebLoginDialogEx dialog = new WebLoginDialogEx(new Uri(page).AbsoluteUri, 72);
                Assert.Equal(88 + 40, DialogsTests.Find<Button>(dialog, "bOk").Top);
                Assert.Equal(32 + 40, DialogsTests.Find<TextBox>(dialog, "tbEmail").Top);
                Assert.Equal(plainHeight + 40, dialog.Height);
                Assert.Equal(72, DialogsTests.Find<WebBrowser>(dialog, "wbPromt").Height);
                // The browser shows the prompt page, so the text label stays hidden.
                Assert.False(DialogsTests.Find<Label>(dialog, "lPromt").Visible);
                Assert.Equal(DialogResult.OK, DialogsTests.ShowAndAct(dialog, () => DialogsTests.Find<Button>(dialog, "bOk").PerformClick()));
            }
            finally
            {
                File.Delete(page);
            }
        }
    }
}
