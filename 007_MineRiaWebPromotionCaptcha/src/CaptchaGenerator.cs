/*
 * Renders a verification image and makes the random text for it, taking every random value from
 * one shared cryptographic generator. GenerateCaptcha paints the background onto the result bitmap
 * and draws the centred text on a separate transparent bitmap. It can then shift that bitmap's
 * pixel columns up and down along a sine wave, and finally lays the text over the background. The
 * GetRandomString overloads all lead to one worker, which picks a length and then maps four random
 * bytes to each character taken from the charset.
 */
using System;
using System.Drawing;
using System.Security.Cryptography;
using MineRia.WebPromotion.Captcha.Properties;

namespace MineRia.WebPromotion.Captcha
{
    /// <summary>
    /// Bit flags that select distortion passes; GenerateCaptcha tests only the VerticalSinus bit.
    /// </summary>
    [Flags]
    public enum NoisinessAlgorithmes : ulong
    {
        NoNoisiness = 0x0000000000000000,
        VerticalSinus = 0x0000000000000001
    }

    /// <summary>
    /// Provides a CAPTCHA generator.
    /// </summary>
    public static class CaptchaGenerator
    {
        /// <summary>
        /// Shared by every call; each GetBytes call is wrapped in a lock on this instance, so
        /// concurrent callers take turns using it.
        /// </summary>
        private static readonly RandomNumberGenerator rGen
            = new RNGCryptoServiceProvider();

        /// <summary>
        /// Generate the captcha.
        /// </summary>
        public static Bitmap GenerateCaptcha(string captchaText, Size captchaSize, Font captchaFont, bool randomBackground, NoisinessAlgorithmes noisiness)
        {
            // The bitmap that is returned; ownership passes to the caller, while every other GDI
            // object made here is disposed before returning.
            Bitmap resultImage
                = new Bitmap(captchaSize.Width, captchaSize.Height);
            Graphics g = Graphics.FromImage(resultImage);

            if (randomBackground)
            {
                float totalAreaOfEllipse
                    = captchaSize.Width * captchaSize.Height;
                // The ellipse budget is two thirds of the pixel area, so a 200 by 50 image gives
                // 10000 / 1.5, about 6667.
                float maxAreaOfEllipse
                    = totalAreaOfEllipse / 1.5f;

                //Drawing background.
                var backgroundValues = new byte[3];
                lock (rGen)
                {
                    rGen.GetBytes(backgroundValues);
                }
                // Channels of 0 to 127 keep the background dark, and the text colour's 128 to 255
                // channels stand out against it.
                g.Clear(Color.FromArgb(
                    backgroundValues[0] % 128,
                    backgroundValues[1] % 128,
                    backgroundValues[2] % 128));

                //Draw around transparent elipses.
                var ellipseValues = new byte[14];
                // Each ellipse subtracts π·w·h from the budget, which is 314 to 1134 for sides of
                // 10 to 19. A 200 by 50 image therefore stops after roughly 6 to 22 ellipses.
                while (maxAreaOfEllipse > 0)
                {
                    lock (rGen)
                    {
                        rGen.GetBytes(ellipseValues);
                    }

                    var ellipseWidth = ellipseValues[0] % 10 + 10;
                    var ellipseHeight = ellipseValues[1] % 10 + 10;

                    // An alpha of 128 to 255 makes each ellipse half to fully opaque over the
                    // background.
                    var ellipse = Color.FromArgb(
                        ellipseValues[5] % 128 + 128,
                        ellipseValues[2] % 256,
                        ellipseValues[3] % 256,
                        ellipseValues[4] % 256);

                    var brush = new SolidBrush(ellipse);

                    // Four bytes from offset 6, or from offset 10 for Y, pick the position modulo
                    // the image size less half the ellipse, so each ellipse starts inside the
                    // image.
                    var ellipseX = (uint)(BitConverter.ToUInt32(
                        ellipseValues, 6) % (captchaSize.Width - (ellipseWidth >> 1)));

                    var ellipseY = (uint)(BitConverter.ToUInt32(
                        ellipseValues, 10) % (captchaSize.Height - (ellipseHeight >> 1)));

                    g.FillEllipse(
                        brush,
                        (int)ellipseX,
                        (int)ellipseY,
                        ellipseWidth,
                        ellipseHeight);

                    brush.Dispose();
                    totalAreaOfEllipse
                        = (float)Math.PI * ellipseHeight * ellipseWidth;
                    maxAreaOfEllipse -= totalAreaOfEllipse;
                }
            }            
            else
                g.Clear(Color.FromKnownColor(KnownColor.Transparent));

            //Calculate measurement of captcha string.
            SizeF measurement = g.MeasureString(captchaText, captchaFont);
            // The spare width is rounded and then halved to centre the text: 200 − 120 = 80 gives
            // x = 40.
            int x = captchaSize.Width - (int)Math.Round(measurement.Width);
            if (x < 0)
            {
                g.Dispose();
                resultImage.Dispose();
                throw new ArgumentException(
                    Resources.CaptchaTooLarge);
            }

            x >>= 1;

            int y = captchaSize.Height - (int)Math.Round(measurement.Height);
            if (y < 0)
            {
                g.Dispose();
                resultImage.Dispose();
                throw new ArgumentException(
                    Resources.CaptchaTooLarge);
            }

            y >>= 1;

            // These four bytes become the alpha, red, green and blue of the text colour.
            var values = new byte[4];
            lock (rGen)
            {
                rGen.GetBytes(values);
            }
            // The text goes on its own transparent bitmap, so the wave moves only the text pixels
            // and leaves the background alone.
            Bitmap captchaImage = new Bitmap(
                captchaSize.Width,
                captchaSize.Height);
            Graphics gr = Graphics.FromImage(captchaImage);
            gr.Clear(Color.FromKnownColor(KnownColor.Transparent));
            //Draw rantom color captcha.
            Color randomColor = Color.FromArgb(
                values[0] % 128 + 128,
                values[1] % 128 + 128,
                values[2] % 128 + 128,
                values[3] % 128 + 128);

            Brush captchaBrush = new SolidBrush(randomColor);
            gr.DrawString(
                captchaText,
                captchaFont,
                captchaBrush,
                x,
                y);
            captchaBrush.Dispose();

            if ((noisiness & NoisinessAlgorithmes.VerticalSinus) != 0)
            {
                values = new byte[2];
                lock (rGen)
                {
                    rGen.GetBytes(values);
                }

                // The amplitude is scaled by the vertical margin y, so the wave shifts the text by
                // at most about y pixels, with a phase between 0 and 2π.
                float amplitude = y * (values[0] / 255.0f);
                var phaseShift = (float)(Math.PI * 2 * (values[1] / 255.0f));

                for (int i = 0; i < captchaSize.Width; i++)
                {
                    // The wave repeats every 200 columns, and s is the whole-pixel vertical shift
                    // of column i.
                    var s = (int)Math.Round(amplitude * Math.Sin((Math.PI * 2 / 200) * i + phaseShift));
                    if (s >= 0)
                    {
                        // A positive s moves pixels down. Walking from bottom to top reads each
                        // source row k1 above j before that row is overwritten, and rows with no
                        // source become transparent.
                        for (var j = captchaSize.Height - 1; j > 0; j--)
                        {
                            var k1 = j - s;
                            if (k1 < 0)
                                captchaImage.SetPixel(
                                    i, j, Color.FromKnownColor(KnownColor.Transparent));
                            else
                            {
                                var c1 = captchaImage.GetPixel(i, k1);
                                captchaImage.SetPixel(i, j, c1);
                            }
                        }
                    }
                    else
                    {
                        // A negative s moves pixels up, so the walk runs from top to bottom for
                        // the same reason, this time reading row k1 below j.
                        for (var j = 0; j < captchaSize.Height - 1; j++)
                        {
                            var k1 = j - s;
                            if (k1 >= captchaSize.Height)
                                captchaImage.SetPixel(
                                    i, j, Color.FromKnownColor(KnownColor.Transparent));
                            else
                            {
                                var c1 = captchaImage.GetPixel(i, k1);
                                captchaImage.SetPixel(i, j, c1);
                            }
                        }
                    }
                }
            }

            gr.Dispose();

            // Lays the shifted text over the painted background in the result bitmap.
            g.DrawImageUnscaled(captchaImage, 0, 0);
            captchaImage.Dispose();
            g.Dispose();

            return resultImage;
        }

        /// <summary>
        /// Generate the random string.
        /// </summary>
        public static string GetRandomString(
            int minLength, int maxLength, string charset)
        {
            //Checking for parameters.
            if (minLength <= 0)
                throw new ArgumentOutOfRangeException("minLength");
            if (maxLength <= 0)
                throw new ArgumentOutOfRangeException("maxLength");
            if (charset == null)
                throw new ArgumentNullException("charset");
            if (charset == "")
                throw new ArgumentOutOfRangeException("charset");

            //Building the random string.
            int resultLength;
            // Reversed bounds are swapped rather than rejected.
            if (minLength > maxLength)
            {
                int temp = minLength;
                minLength = maxLength;
                maxLength = temp;
            }

            if (minLength == maxLength)
                resultLength = minLength;
            else
            {
                int difference = maxLength - minLength;
                var bytes = new byte[4];
                lock (rGen)
                {
                    rGen.GetBytes(bytes);
                }

                // The length comes from four random bytes, reduced modulo the difference plus one
                // and added to minLength, so both bounds can be drawn.
                resultLength = (int)(BitConverter.ToUInt32(bytes, 0) % (difference + 1))
                    + minLength;
            }

            // Four random bytes are drawn per character, since shifting left by 2 multiplies by 4.
            byte[] randomData = new byte[resultLength << 2];
            lock (rGen)
            {
                rGen.GetBytes(randomData);
            }

            System.Text.StringBuilder resultBuilder
                = new System.Text.StringBuilder();
            int charactersCount = charset.Length;

            for (int i = 0; i < resultLength; i++)
            {
                // Character i reads the 4-byte slice at offset i*4 as an unsigned number and
                // reduces it modulo the charset length. With the 62-character default set this
                // gives an index from 0 to 61.
                int characterIndex = (int)(BitConverter.ToUInt32(
                    randomData, i << 2) % charactersCount);
                resultBuilder.Append(charset[characterIndex]);
            }

            return resultBuilder.ToString();
        }

        /// <summary>
        /// Generate the random string.
        /// </summary>
        public static string GetRandomString(int minLength, int maxLength)
        {
            // The default set is the ten digits plus lower- and upper-case Latin letters, 62
            // characters in all.
            return GetRandomString(minLength, maxLength, "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ");
        }

        /// <summary>
        /// Generate the random string.
        /// </summary>
        public static string GetRandomString(int length)
        {
            // Equal bounds make the worker skip the random length draw.
            return GetRandomString(length, length);
        }
    }
}
