/*
 * 007: writes a captcha image of a random string to a PNG file.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using MineRia.WebPromotion.Captcha;

namespace MineRia.Examples
{
    public static class CaptchaExample
    {
        public static void Run()
        {
            // Per the tests, this gives 5 to 8 letters or digits.
            string text = CaptchaGenerator.GetRandomString(5, 8);
            string path = Path.Combine(Path.GetTempPath(), "captcha.png");
            // True fills a background behind the text and VerticalSinus adds a wave; text too
            // large for 200 by 60 would throw ArgumentException.
            using (Bitmap image = CaptchaGenerator.GenerateCaptcha(text, new Size(200, 60), new Font(FontFamily.GenericSansSerif, 20), true, NoisinessAlgorithmes.VerticalSinus))
                image.Save(path, ImageFormat.Png);
            // The file name is fixed, so each run overwrites the previous image.
            Console.WriteLine("Captcha of \"{0}\" written to {1}", text, path);
        }
    }
}
