/*
 * Saves a blank PNG, compresses it with Image maxSize set to 400 and decodes the returned base64
 * JPEG to check its size: 800 by 600 shrinks to 400 by 300, keeping its shape, and 120 by 90 stays
 * as it is.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using FennoTro;
using SyriRel;
using Xunit;

namespace Tests
{
    public class FennoTroTests
    {
        static Image compressed(int width, int height)
        {
            string filename = Path.GetTempFileName() + ".png";
            using (Bitmap image = new Bitmap(width, height)) image.Save(filename, ImageFormat.Png);
            Config.set("Image", "maxSize", 400);

            byte[] jpeg = Convert.FromBase64String(ImageCompressor.compressImageToString(filename));

            // Every JPEG starts with the bytes FF D8.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { jpeg[0], jpeg[1] });
            return Image.FromStream(new MemoryStream(jpeg));
        }

        [Fact]
        public void ImageCompressorScalesALargerImageToFitAsJpeg()
        {
            Image image = compressed(800, 600);

            Assert.Equal(new Size(400, 300), image.Size);
        }

        [Fact]
        public void ImageCompressorKeepsTheSizeOfASmallerImage()
        {
            Image image = compressed(120, 90);

            Assert.Equal(new Size(120, 90), image.Size);
        }
    }
}
