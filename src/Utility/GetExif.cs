/*
 * Reads selected Exif and GPS tags from an already loaded Bitmap into public fields when
 * constructed. Each tag is looked up by id in the bitmap's property id list, and its raw bytes are
 * converted to a string, a 16-bit integer, a rational or a degree value. Fields whose tag is
 * absent keep their defaults: Double.MinValue for numbers, DateTime.MinValue for times, empty
 * strings, and 1 for Orientation. CalculateLRGB uses Orientation, Exposure, F_Number and Iso, and
 * JpegHeader sets BitmapWidth and BitmapHeight after construction.
 */
namespace Utility
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.Text;

    /// Exif Propertyを取得するクラス
    internal class GetExif
    {
        public int XReso = 0;
        public int YReso = 0;
        private int ResoUnit = 0;
        public int ExposureProgram = 0;
        public string Maker = "";
        public string Model = "";
        /// <summary>
        /// Defaults to 1, which CalculateLRGB and JpegHeader treat as the unrotated layout when no
        /// orientation tag exists.
        /// </summary>
        public int Orientation = 1;
        public string Software = "";
        public DateTime DT_Capture = DateTime.MinValue;
        /// <summary>
        /// Double.MinValue marks a missing tag; passing it through the logarithms in CalculateLRGB
        /// yields NaN rather than an exception.
        /// </summary>
        public double Exposure = Double.MinValue;
        public double F_Number = Double.MinValue;
        public double Iso = Double.MinValue;

        public DateTime DT_Original = DateTime.MinValue;
        public DateTime DT_Digitized = DateTime.MinValue;
        /// <summary>
        /// Filled from the two-byte value of tag 40962; Height comes from tag 40963.
        /// </summary>
        public double Width = Double.MinValue;
        public double Height = Double.MinValue;
        public double BitmapWidth = Double.MinValue; // Jpeg画像サイズ Exif Orientationで画像を回転させたサイズ
        public double BitmapHeight = Double.MinValue;
        public string GPSLatitudeRef = "";
        public double GPSLatitude = Double.MinValue;
        public string GPSLongitudeRef = "";
        public double GPSLongitude = Double.MinValue;

        /// <summary>
        /// Returns with every field at its default if the bitmap is null, if reading its property
        /// ids throws, or if the id list is null.
        /// </summary>
        public GetExif(Bitmap bmp)
        {
            if (bmp == null)
            {
                return;
            }

            int[] propertyArray = null;
            try
            {
                propertyArray = bmp.PropertyIdList;
            }
            catch
            {
                return;
            }

            if (propertyArray == null)
            {
                return;
            }

            PropertyItem property;
            double numerator, denominator;

            #region Exif2.21 Tag

            // The position of an id in PropertyIdList is used to index PropertyItems, so the
            // lookup depends on both lists being in the same order. Every lookup below follows
            // this pattern.
            int index = Array.IndexOf(propertyArray, 271);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                // Bytes are decoded as UTF-8 and trailing or leading NUL characters are trimmed.
                Maker = Encoding.UTF8.GetString(property.Value).Trim('\0');
            }

            index = Array.IndexOf(propertyArray, 272);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                Model = Encoding.UTF8.GetString(property.Value).Trim('\0');
            }

            index = Array.IndexOf(propertyArray, 274);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                // Reads the first two bytes as an unsigned 16-bit value.
                Orientation = BitConverter.ToUInt16(property.Value, 0);
            }

            index = Array.IndexOf(propertyArray, 282);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                // Only the first two bytes are read, so the resolution fields hold an integer, not
                // a fraction.
                XReso = BitConverter.ToUInt16(property.Value, 0);
            }

            index = Array.IndexOf(propertyArray, 283);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                YReso = BitConverter.ToUInt16(property.Value, 0);
            }

            index = Array.IndexOf(propertyArray, 296);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                // Stored but private and not read anywhere in this class.
                ResoUnit = BitConverter.ToUInt16(property.Value, 0);
            }

            index = Array.IndexOf(propertyArray, 305);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                Software = Encoding.UTF8.GetString(property.Value).Trim('\0');
            }

            index = Array.IndexOf(propertyArray, 306);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                // Exif timestamps use colons in the date, such as "2010:05:01 12:00:00"; the
                // colons are turned into slashes so DateTime.TryParse accepts the string. A zeroed
                // or malformed value leaves the field at MinValue.
                var split_value = Encoding.UTF8.GetString(property.Value).Trim('\0').Split(' ');
                if (split_value.Length >= 2)
                {
                    System.DateTime.TryParse(split_value[0].Replace(":", "/") + " " + split_value[1], CultureInfo.InvariantCulture, DateTimeStyles.None, out DT_Capture);
                }
            }

            index = Array.IndexOf(propertyArray, 33434);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                // The first eight bytes are read as two little-endian 32-bit unsigned integers,
                // numerator then denominator. Example: bytes 01 00 00 00 FA 00 00 00 give 1/250 =
                // 0.004.
                numerator = (
                    property.Value[0] +
                    (property.Value[1]*256ul) +
                    (property.Value[2]*65536ul) +
                    (property.Value[3]*16777216ul));
                denominator = (
                    property.Value[4] +
                    (property.Value[5]*256ul) +
                    (property.Value[6]*65536ul) +
                    (property.Value[7]*16777216ul));
                // Both operands are double, so a zero denominator gives infinity or NaN rather
                // than an exception.
                Exposure = numerator/denominator;
            }

            index = Array.IndexOf(propertyArray, 33437);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                numerator = (
                    property.Value[0] +
                    (property.Value[1]*256ul) +
                    (property.Value[2]*65536ul) +
                    (property.Value[3]*16777216ul));
                denominator = (
                    property.Value[4] +
                    (property.Value[5]*256ul) +
                    (property.Value[6]*65536ul) +
                    (property.Value[7]*16777216ul));
                // Same two-integer fraction as the exposure above; bytes 28 00 00 00 0A 00 00 00
                // give 40/10 = 4.0.
                F_Number = numerator/denominator;
            }

            index = Array.IndexOf(propertyArray, 34850);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                ExposureProgram = BitConverter.ToUInt16(property.Value, 0);
            }

            index = Array.IndexOf(propertyArray, 34855);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                // Stored as a double but read from the first two bytes as an unsigned 16-bit
                // integer.
                Iso = BitConverter.ToUInt16(property.Value, 0);
            }

            index = Array.IndexOf(propertyArray, 36864);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                var ver = Encoding.UTF8.GetString(property.Value).Trim('\0');
            }

            index = Array.IndexOf(propertyArray, 36867);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                var split_value = Encoding.UTF8.GetString(property.Value).Trim('\0').Split(' ');
                if (split_value.Length >= 2)
                {
                    // Same colon-to-slash date conversion as the capture time above, written to
                    // DT_Original; DT_Digitized below follows the same path.
                    System.DateTime.TryParse(split_value[0].Replace(":", "/") + " " + split_value[1], CultureInfo.InvariantCulture, DateTimeStyles.None, out DT_Original);
                }
            }

            index = Array.IndexOf(propertyArray, 36868);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                var split_value = Encoding.UTF8.GetString(property.Value).Trim('\0').Split(' ');
                if (split_value.Length >= 2)
                {
                    System.DateTime.TryParse(split_value[0].Replace(":", "/") + " " + split_value[1], CultureInfo.InvariantCulture, DateTimeStyles.None, out DT_Digitized);
                }
            }

            index = Array.IndexOf(propertyArray, 37121);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                var maker_note = Encoding.UTF8.GetString(property.Value).Trim('\0');
            }

            index = Array.IndexOf(propertyArray, 37377);
            index = Array.IndexOf(propertyArray, 37378);
            index = Array.IndexOf(propertyArray, 37379);
            index = Array.IndexOf(propertyArray, 37380);
            index = Array.IndexOf(propertyArray, 37383);
            index = Array.IndexOf(propertyArray, 37385);
            index = Array.IndexOf(propertyArray, 37386);
            index = Array.IndexOf(propertyArray, 37396);
            index = Array.IndexOf(propertyArray, 37500);
            index = Array.IndexOf(propertyArray, 37521);
            index = Array.IndexOf(propertyArray, 37522);

            index = Array.IndexOf(propertyArray, 40960);
            index = Array.IndexOf(propertyArray, 40961);
            index = Array.IndexOf(propertyArray, 40962);
            // Only the lookup of 40962 reaches this test, since each earlier lookup is overwritten
            // before any test.
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                Width = BitConverter.ToUInt16(property.Value, 0);
            }

            index = Array.IndexOf(propertyArray, 40963);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                // Same two-byte read as Width; BitmapWidth and BitmapHeight stay at their defaults
                // here.
                Height = BitConverter.ToUInt16(property.Value, 0);
            }

            index = Array.IndexOf(propertyArray, 41495);
            index = Array.IndexOf(propertyArray, 41729);
            index = Array.IndexOf(propertyArray, 41986);
            index = Array.IndexOf(propertyArray, 41987);
            index = Array.IndexOf(propertyArray, 41989);
            index = Array.IndexOf(propertyArray, 41990);
            index = Array.IndexOf(propertyArray, 42034);
            index = Array.IndexOf(propertyArray, 42035);
            index = Array.IndexOf(propertyArray, 42036);
            index = Array.IndexOf(propertyArray, 20625);
            index = Array.IndexOf(propertyArray, 20624);
            #endregion

            #region Gps Tag

            // The hemisphere letter is stored as a string, and GPSLatitude below stays a
            // non-negative magnitude built from unsigned parts.
            index = Array.IndexOf(propertyArray, 1);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                GPSLatitudeRef = Encoding.UTF8.GetString(property.Value).Trim('\0');
            }

            index = Array.IndexOf(propertyArray, 2);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                // Needs three 8-byte fractions (degrees, minutes, seconds), 24 bytes in all; a
                // shorter value leaves GPSLatitude at Double.MinValue.
                if (property.Value.Length >= 24)
                {
                    // Each part is numerator/denominator from little-endian 32-bit pairs, done in
                    // double arithmetic, so a zero denominator gives infinity or NaN.
                    double deg =
                        (property.Value[0] + (property.Value[1]*256.0) + (property.Value[2]*256.0*256.0) +
                         (property.Value[3]*256.0*256.0*256.0))/
                        (property.Value[4] + (property.Value[5]*256.0) + (property.Value[6]*256.0*256.0) +
                         (property.Value[7]*256.0*256.0*256));
                    double min =
                        (property.Value[8] + (property.Value[9]*256.0) + (property.Value[10]*256.0*256.0) +
                         (property.Value[11]*256.0*256.0*256.0))/
                        (property.Value[12] + (property.Value[13]*256.0) + (property.Value[14]*256.0*256.0) +
                         (property.Value[15]*256.0*256.0*256.0));
                    double sec =
                        (property.Value[16] + (property.Value[17]*256.0) + (property.Value[18]*256.0*256.0) +
                         (property.Value[19]*256.0*256.0*256.0))/
                        (property.Value[20] + (property.Value[21]*256.0) + (property.Value[22]*256.0*256.0) +
                         (property.Value[23]*256.0*256.0*256.0));
                    // Example: 35/1, 30/1, 36/1 gives 35 + 30/60 + 36/3600 = 35.51 degrees.
                    GPSLatitude = deg + (min/60.0) + (sec/3600.0);
                }
            }

            index = Array.IndexOf(propertyArray, 3);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                // Same pattern as latitude: hemisphere letter kept apart from the unsigned value.
                GPSLongitudeRef = Encoding.UTF8.GetString(property.Value).Trim('\0');
            }

            index = Array.IndexOf(propertyArray, 4);
            if (index >= 0)
            {
                property = bmp.PropertyItems[index];
                if (property.Value.Length >= 24)
                {
                    double deg =
                        (property.Value[0] + (property.Value[1]*256.0) + (property.Value[2]*256.0*256.0) +
                         (property.Value[3]*256.0*256.0*256.0))/
                        (property.Value[4] + (property.Value[5]*256.0) + (property.Value[6]*256.0*256.0) +
                         (property.Value[7]*256.0*256.0*256));
                    double min =
                        (property.Value[8] + (property.Value[9]*256.0) + (property.Value[10]*256.0*256.0) +
                         (property.Value[11]*256.0*256.0*256.0))/
                        (property.Value[12] + (property.Value[13]*256.0) + (property.Value[14]*256.0*256.0) +
                         (property.Value[15]*256.0*256.0*256.0));
                    double sec =
                        (property.Value[16] + (property.Value[17]*256.0) + (property.Value[18]*256.0*256.0) +
                         (property.Value[19]*256.0*256.0*256.0))/
                        (property.Value[20] + (property.Value[21]*256.0) + (property.Value[22]*256.0*256.0) +
                         (property.Value[23]*256.0*256.0*256.0));
                    // Same degrees, minutes and seconds sum as latitude, stored in GPSLongitude.
                    GPSLongitude = deg + (min/60.0) + (sec/3600.0);
                }
            }
            #endregion
        }

        ~GetExif()
        {
        }
    }
}
