/*
 * Checks captcha drawing and the random strings it is fed. Opaque counts pixels with nonzero alpha
 * over a band of columns, which shows where text was drawn and whether a background fills the
 * image. The other tests cover refusal of text that does not fit, comparing against the resource
 * message, and the length, charset and argument checks of GetRandomString.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Resources;
using MineRia.WebPromotion.Captcha;
using Xunit;

namespace MineRia.Tests
{
    public class CaptchaTests
    {
        /// <summary>
        /// One font is shared by all tests, so the size checks below all refer to the same text
        /// metrics.
        /// </summary>
        static readonly Font TextFont = new Font(FontFamily.GenericSansSerif, 20);

        /// <summary>
        /// Scans columns from left up to but not including right, over the full height; 0 to 200 on
        /// a 200 by 60 image covers all 12000 pixels.
        /// </summary>
        static int Opaque(Bitmap image, int left, int right)
        {
            int count = 0;
            for (int x = left; x < right; x++)
                for (int y = 0; y < image.Height; y++)
                    if (image.GetPixel(x, y).A != 0) count++;
            return count;
        }

        [Fact]
        public void CaptchaDrawsTheTextWithOrWithoutBackgroundAndWave()
        {
            Bitmap plain = CaptchaGenerator.GenerateCaptcha("AB12", new Size(200, 60), TextFont, false, NoisinessAlgorithmes.NoNoisiness);
            Assert.Equal(new Size(200, 60), plain.Size);
            // With no background and no wave nothing is drawn in the first 40 columns, while over
            // 50 pixels are drawn in columns 40 to 159, so the text sits away from the left edge.
            Assert.Equal(0, Opaque(plain, 0, 40));
            Assert.True(Opaque(plain, 40, 160) > 50);

            Bitmap waved = CaptchaGenerator.GenerateCaptcha("AB12", new Size(200, 60), TextFont, false, NoisinessAlgorithmes.VerticalSinus);
            // The wave may move pixels out of the middle band, so this case counts the full width.
            Assert.True(Opaque(waved, 0, 200) > 50);

            Bitmap background = CaptchaGenerator.GenerateCaptcha("AB12", new Size(200, 60), TextFont, true, NoisinessAlgorithmes.VerticalSinus);
            // With the background every one of the 200 × 60 = 12000 pixels is opaque.
            Assert.Equal(200 * 60, Opaque(background, 0, 200));
        }

        [Fact]
        public void TextTooLargeForTheSizeIsRefused()
        {
            string tooLarge = new ResourceManager("MineRia.WebPromotion.Captcha.Properties.Resources", typeof(CaptchaGenerator).Assembly).GetString("CaptchaTooLarge");
            // Thirteen characters at 20 points cannot fit 40 pixels of width, and one letter
            // cannot fit 10 pixels of height; the background flag does not change the check.
            Assert.Equal(tooLarge, Assert.Throws<ArgumentException>(() => CaptchaGenerator.GenerateCaptcha("much too long", new Size(40, 60), TextFont, false, NoisinessAlgorithmes.NoNoisiness)).Message);
            Assert.Equal(tooLarge, Assert.Throws<ArgumentException>(() => CaptchaGenerator.GenerateCaptcha("A", new Size(200, 10), TextFont, true, NoisinessAlgorithmes.NoNoisiness)).Message);
        }

        [Fact]
        public void RandomStringsKeepToTheirLengthAndCharset()
        {
            for (int i = 0; i < 50; i++)
            {
                // The bounds are given as 8 then 3, yet every result falls between 3 and 8, so
                // they are accepted in either order.
                string text = CaptchaGenerator.GetRandomString(8, 3, "xyz");
                Assert.InRange(text.Length, 3, 8);
                Assert.True(text.All(c => "xyz".IndexOf(c) >= 0));
                // Without a charset, results consist only of letters or digits.
                Assert.True(CaptchaGenerator.GetRandomString(2, 5).All(char.IsLetterOrDigit));
            }
            // The one-argument form gives exactly that many characters.
            Assert.Equal(6, CaptchaGenerator.GetRandomString(6).Length);
            // Equal bounds and a one-character charset fix the result completely.
            Assert.Equal("qqqq", CaptchaGenerator.GetRandomString(4, 4, "q"));
        }

        [Fact]
        public void RandomStringRefusesBadArguments()
        {
            // A minimum of zero, a negative bound, a null charset and an empty charset are each
            // refused; only null gives ArgumentNullException, the rest
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => CaptchaGenerator.GetRandomString(0, 5, "ab"));
            Assert.Throws<ArgumentOutOfRangeException>(() => CaptchaGenerator.GetRandomString(2, -1, "ab"));
            Assert.Throws<ArgumentNullException>(() => CaptchaGenerator.GetRandomString(2, 5, null));
            Assert.Throws<ArgumentOutOfRangeException>(() => CaptchaGenerator.GetRandomString(2, 5, ""));
            // The one-argument form refuses a length of zero as well.
            Assert.Throws<ArgumentOutOfRangeException>(() => CaptchaGenerator.GetRandomString(0));
        }
    }
}
