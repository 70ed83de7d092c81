/*
 * Static GDI+ helpers that write a Bitmap through an encoder looked up by MIME type. They also
 * return new images that are cropped, scaled to fit a box or redrawn with lower opacity. Each
 * returned image is a new object that the caller must dispose; the input is only read.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace FennoRel
{
    public static class ImageManipulation
    {
        /// <summary>
        /// Saves a image as Jpeg
        /// </summary>
        /// <param name="path"></param>
        /// <param name="img"></param>
        /// <param name="quality"></param>
        public static void SaveJpeg(string path, Bitmap img, long quality)
        {
            using (var encoderParameter = new EncoderParameter(Encoder.Quality, quality))
            {
                var imageCodecInfo = GetEncoderInfo("image/jpeg");

                if (imageCodecInfo == null)
                    return;

                using (var encoderParameters = new EncoderParameters(1))
                {
                    encoderParameters.Param[0] = encoderParameter;
                    img.Save(path, imageCodecInfo, encoderParameters);
                }
            }
        }

        /// <summary>
        /// Saves a image as PNG
        /// </summary>
        /// <param name="path"></param>
        /// <param name="img"></param>
        /// <param name="quality"></param>
        public static void SavePng(string path, Bitmap img, long quality)
        {
            using (var encoderParameter = new EncoderParameter(Encoder.Quality, quality))
            {
                var imageCodecInfo = GetEncoderInfo("image/png");

                if (imageCodecInfo == null)
                    return;

                using (var encoderParameters = new EncoderParameters(1))
                {
                    encoderParameters.Param[0] = encoderParameter;
                    img.Save(path, imageCodecInfo, encoderParameters);
                }
            }
        }

        /// <summary>
        /// Saves a image as PNG
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="img"></param>
        /// <param name="quality"></param>
        public static void SavePng(Stream stream, Bitmap img, long quality)
        {
            using (var encoderParameter = new EncoderParameter(Encoder.Quality, quality))
            {
                var imageCodecInfo = GetEncoderInfo("image/png");

                if (imageCodecInfo == null)
                    return;

                using (var encoderParameters = new EncoderParameters(1))
                {
                    encoderParameters.Param[0] = encoderParameter;
                    img.Save(stream, imageCodecInfo, encoderParameters);
                }
            }
        }


        /// <summary>
        /// Gets imageCodec by a mime type, returns null if mime type is not found
        /// </summary>
        /// <param name="mimeType">Examples: image/png, image/jpeg</param>
        /// <returns></returns>
        public static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();

            for (int i = 0; i < encoders.Length; i++)
            {
                if (encoders[i].MimeType == mimeType)
                    return encoders[i];
            }

            return null;
        }

        /// <summary>
        /// Crops an image by a rectangle cropArea
        /// </summary>
        /// <param name="img"></param>
        /// <param name="cropArea"></param>
        /// <returns></returns>
        public static Image cropImage(Image img, Rectangle cropArea)
        {
            using (Bitmap bmpImage = new Bitmap(img))
            {
                Bitmap bmpCrop = bmpImage.Clone(cropArea, bmpImage.PixelFormat);
                return bmpCrop;
            }
        }

        /// <summary>
        /// Scales by the smaller of the width and height ratios, so the result keeps its aspect
        /// ratio and fits inside size. For example, 800x600 into 400x400 gives ratios 0.5 and
        /// 0.667, so the scale is 0.5 and the result is 400x300. Sizes are truncated, not rounded,
        /// and an image grows when size is larger.
        /// </summary>
        public static Image ResizeImage(Image imgToResize, Size size)
        {
            int sourceWidth = imgToResize.Width;
            int sourceHeight = imgToResize.Height;

            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;

            nPercentW = ((float)size.Width / (float)sourceWidth);
            nPercentH = ((float)size.Height / (float)sourceHeight);
            if (nPercentH < nPercentW)
                nPercent = nPercentH;
            else
                nPercent = nPercentW;

            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);

            using (Bitmap bmPhoto = new Bitmap(destWidth, destHeight))
            {
                Graphics grPhoto = Graphics.FromImage(bmPhoto);
                grPhoto.InterpolationMode = InterpolationMode.HighQualityBicubic;
                grPhoto.DrawImage(imgToResize,
                        0,
                        0,
                        destWidth,
                        destHeight);
                grPhoto.Dispose();

                // A clone is returned because bmPhoto is disposed when the using block ends.
                return (Image)bmPhoto.Clone();
            }
        }

        /// <summary>
        /// Returns a copy of the image drawn with the given opacity
        /// </summary>
        /// <param name="imgPic"></param>
        /// <param name="imgOpac"></param>
        /// <returns></returns>
        public static Image SetImgOpacity(Image imgPic, float imgOpac)
        {
            Bitmap bmpPic = new Bitmap(imgPic.Width, imgPic.Height);
            Graphics gfxPic = Graphics.FromImage(bmpPic);

            ColorMatrix cmxPic = new ColorMatrix();
            cmxPic.Matrix33 = imgOpac;

            using (ImageAttributes iaPic = new ImageAttributes())
            {
                iaPic.SetColorMatrix(cmxPic, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                gfxPic.DrawImage(imgPic, new Rectangle(0, 0, bmpPic.Width, bmpPic.Height), 0, 0, imgPic.Width, imgPic.Height, GraphicsUnit.Pixel, iaPic);

                gfxPic.Dispose();

                return bmpPic;
            }
        }
    }
}
