/*
 * Checks the ImageManipulation helpers on System.Drawing bitmaps: saving as JPEG and PNG to a file
 * or stream, cropping to a rectangle, resizing to fit a box, and scaling alpha. Most tests draw on
 * a seeded noise bitmap, so the pixels are the same on each run. Noise also compresses poorly, so
 * the JPEG quality setting visibly changes the file size.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using FennoRel;
using Xunit;

namespace Backend.Tests.FennoRel
{
    public class ImageManipulationTests
    {
        private static Bitmap NoiseBitmap(int width, int height)
        {
            // The fixed seed makes the pixel pattern repeat from run to run.
            var random = new Random(7);
            var bitmap = new Bitmap(width, height);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // The three-argument FromArgb sets full alpha, so every pixel is opaque.
                    bitmap.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
                }
            }
            return bitmap;
        }

        [Fact]
        public void SaveJpeg_WritesJpegWhoseSizeFollowsQuality()
        {
            using (var folder = new TempFolder())
            using (Bitmap bitmap = NoiseBitmap(64, 48))
            {
                ImageManipulation.SaveJpeg(folder.Combine("low.jpg"), bitmap, 10L);
                ImageManipulation.SaveJpeg(folder.Combine("high.jpg"), bitmap, 95L);

                using (var saved = Image.FromFile(folder.Combine("high.jpg")))
                {
                    Assert.Equal(ImageFormat.Jpeg, saved.RawFormat);
                    Assert.Equal(new Size(64, 48), saved.Size);
                }
                // For the same noise image, quality 10 must give a smaller file than quality 95.
                Assert.True(new FileInfo(folder.Combine("low.jpg")).Length < new FileInfo(folder.Combine("high.jpg")).Length);
            }
        }

        [Fact]
        public void SavePng_WritesLosslessPngToFileAndStream()
        {
            using (var folder = new TempFolder())
            using (Bitmap bitmap = NoiseBitmap(16, 8))
            using (var stream = new MemoryStream())
            {
                // A quality of 50 is passed here, yet the exact pixel checks below show that the
                // PNG output stays lossless.
                ImageManipulation.SavePng(folder.Combine("image.png"), bitmap, 50L);
                ImageManipulation.SavePng(stream, bitmap, 50L);
                // The stream is rewound so the Bitmap constructor reads the PNG from its first
                // byte.
                stream.Position = 0;

                using (var fromFile = new Bitmap(folder.Combine("image.png")))
                using (var fromStream = new Bitmap(stream))
                {
                    Assert.Equal(ImageFormat.Png, fromFile.RawFormat);
                    Assert.Equal(ImageFormat.Png, fromStream.RawFormat);
                    // Pixels are compared exactly, which only holds if saving lost nothing.
                    Assert.Equal(bitmap.GetPixel(5, 3).ToArgb(), fromFile.GetPixel(5, 3).ToArgb());
                    Assert.Equal(bitmap.GetPixel(15, 7).ToArgb(), fromStream.GetPixel(15, 7).ToArgb());
                }
            }
        }

        [Fact]
        public void CropImage_ReturnsTheAreaOfTheRectangle()
        {
            using (var bitmap = new Bitmap(40, 30))
            {
                bitmap.SetPixel(10, 5, Color.Red);

                // The rectangle starts at (10,5), so the red pixel set there must land at (0,0) of
                // the 20x15 result.
                using (var cropped = (Bitmap)ImageManipulation.cropImage(bitmap, new Rectangle(10, 5, 20, 15)))
                {
                    Assert.Equal(new Size(20, 15), cropped.Size);
                    Assert.Equal(Color.Red.ToArgb(), cropped.GetPixel(0, 0).ToArgb());
                }
            }
        }

        /// <summary>
        /// 800x600 into a 400x400 box scales by min(0.5, 0.67) to 400x300. 300x900 into 200x200
        /// scales by 200/900 to 66.67 wide, which the expected 66 shows is truncated. 10x10 into
        /// 30x20 scales by 2 to 20x20, so small images are enlarged.
        /// </summary>
        [Theory]
        [InlineData(800, 600, 400, 400, 400, 300)]
        [InlineData(300, 900, 200, 200, 66, 200)]
        [InlineData(10, 10, 30, 20, 20, 20)]
        public void ResizeImage_KeepsAspectRatioAndFitsTheBox(int width, int height, int boxWidth, int boxHeight, int expectedWidth, int expectedHeight)
        {
            using (var bitmap = new Bitmap(width, height))
            using (Image resized = ImageManipulation.ResizeImage(bitmap, new Size(boxWidth, boxHeight)))
            {
                Assert.Equal(new Size(expectedWidth, expectedHeight), resized.Size);
            }
        }

        [Fact]
        public void SetImgOpacity_ScalesAlphaAndKeepsColour()
        {
            using (var bitmap = new Bitmap(4, 4))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.FromArgb(255, 200, 0, 0));
                }

                using (var result = (Bitmap)ImageManipulation.SetImgOpacity(bitmap, 0.5f))
                {
                    Color pixel = result.GetPixel(2, 2);
                    // Opacity 0.5 on alpha 255 gives about 127.5, and the range allows either
                    // rounding. Red stays near 200 and green stays 0, so the colour channels keep
                    // their values.
                    Assert.InRange(pixel.A, 126, 129);
                    Assert.InRange(pixel.R, 198, 202);
                    Assert.Equal(0, pixel.G);
                }
            }
        }
    }
}
