/*
 * Gives the displayed size of an image file by decoding it with Bitmap and reading its Exif
 * orientation through GetExif. Orientations above 4 swap width and height.
 */
namespace Utility
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;

    public class JpegHeader
    {
        public int Width;
        public int Height;

        public JpegHeader()
        {
        }

        ~JpegHeader()
        {
        }

        internal bool ReadHeader(string filename)
        {
            return ReadHeader(filename, out Width, out Height);
        }

        /// <summary>
        /// Returns false only if the Bitmap cannot be created, with both outputs set to 0;
        /// otherwise returns true with the oriented size.
        /// </summary>
        internal bool ReadHeader(string filename, out int width, out int height)
        {
            width = 0;
            height = 0;

            Bitmap jpegImage = null;

            try
            {
                jpegImage = new Bitmap(filename);
            }
            catch (Exception)
            {
                return false;
            }

            var ge = new GetExif(jpegImage);
            // Values 5 to 8 and above swap the axes, so a 4000x3000 stored image with orientation
            // 6 reports 3000 wide and 4000 high.
            if (ge.Orientation <= 4)
            {
                ge.BitmapWidth = jpegImage.Width;
                ge.BitmapHeight = jpegImage.Height;
            }
            else
            {
                ge.BitmapWidth = jpegImage.Height;
                ge.BitmapHeight = jpegImage.Width;
            }

            jpegImage.Dispose();
            jpegImage = null;

            width = (int) ge.BitmapWidth;
            height = (int) ge.BitmapHeight;

            Width = width;
            Height = height;

            return true;
        }
    }
}
