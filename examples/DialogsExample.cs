/*
 * 002: opens the captcha dialog on an image and prints the typed text, then the other dialogs.
 * They need a display and a user.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MineRia.Dialogs;

namespace MineRia.Examples
{
    public static class DialogsExample
    {
        public static void Run()
        {
            Bitmap image = new Bitmap(200, 60);
            using (Graphics g = Graphics.FromImage(image))
                g.DrawString("x7Kp", new Font(FontFamily.GenericSansSerif, 24), Brushes.DarkBlue, 50, 10);
            Captcha captcha = new Captcha(image);
            Console.WriteLine("Captcha: {0} \"{1}\"", captcha.ShowDialog(), captcha.CaptchaText);

            Indicator indicator = new Indicator { CloseOnCancel = true, Progress = 40 };
            Console.WriteLine("Indicator: {0}, cancelled {1}", indicator.ShowDialog(), indicator.Cancelled);

            Form owner = new Form { Text = "Owner" };
            owner.Show();
            Console.WriteLine("Log: {0}", new LogDialog("First line\nSecond line", false).ShowDialog(new Win32WindowHandle(owner.Handle)));
            owner.Close();
        }
    }
}
