/*
 * Builds three floating-point per-pixel arrays (red, green, blue) from a set of same-sized JPEG
 * exposures of one scene. Each frame's exposure time, f-number and ISO from its Exif data give a
 * scale factor, and each pixel's channel values are linearized with a gamma power and weighted
 * toward mid-tones before being averaged across frames. JpegCompositionParameter carries gamma, a
 * noise floor and per-channel divisors into CalculateLRGB. JpegHeader and GetExif supply the
 * oriented image size and the exposure tags. Calculate must succeed before LRGB, Width and Height
 * hold a result, and it writes the settings it used back into CompParam.
 */
namespace Utility
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Holds the settings Calculate reads: gamma, the noise floor below which a byte is treated as
    /// zero, and a divisor for each of red, green and blue.
    /// </summary>
    public class JpegCompositionParameter : ICloneable
    {
        public string Name = string.Empty;

        /// <summary>
        /// センサ－ ガンマ特性
        /// </summary>
        public double Gamma = 2.2;

        /// <summary>
        /// Pixel単位で加工しないノイズ下限値
        /// </summary>
        public Byte NoiseReduction = 16;

        /// <summary>
        /// RGB各々の逆量子化ウェイト
        /// </summary>
        public double[] RGB_ReciprocalWeights = {1.0, 1.0, 1.0};

        public JpegCompositionParameter()
        {
        }

        /// <summary>
        /// The three weight arguments go through the properties into RGB_ReciprocalWeights, which
        /// each instance's field initializer creates as its own three-element array.
        /// </summary>
        public JpegCompositionParameter(
            string name,
            double gamma,
            double redWeight,
            double greenWeight,
            double blueWeight,
            Byte nr)
        {
            Name = name;
            Gamma = gamma;
            // The properties read and write RGB_ReciprocalWeights[0..2], so the array and the
            // properties always show the same values until the array field is replaced.
            RedReciprocalWeight = redWeight;
            GreenReciprocalWeight = greenWeight;
            BlueReciprocalWeight = blueWeight;
            NoiseReduction = nr;
        }

        /// <summary>
        /// 赤逆量子化ウェイト
        /// </summary>
        public double RedReciprocalWeight
        {
            // Reads whatever array RGB_ReciprocalWeights refers to at the time of the call, so
            // replacing that array with one shorter than three elements makes these accessors
            // throw.
            get { return (RGB_ReciprocalWeights[0]); }
            set { RGB_ReciprocalWeights[0] = value; return; }
        }
        /// <summary>
        /// 緑逆量子化ウェイト
        /// </summary>
        public double GreenReciprocalWeight
        {
            get { return (RGB_ReciprocalWeights[1]); }
            set { RGB_ReciprocalWeights[1] = value; return; }
        }
        /// <summary>
        /// 青逆量子化ウェイト
        /// </summary>
        public double BlueReciprocalWeight
        {
            get { return (RGB_ReciprocalWeights[2]); }
            set { RGB_ReciprocalWeights[2] = value; return; }
        }

        public object Clone()
        {
            // Going through the constructor gives the copy its own weights array, so changing the
            // clone's weights does not touch this instance.
            return new JpegCompositionParameter(
                Name,
                Gamma,
                RedReciprocalWeight,
                GreenReciprocalWeight,
                BlueReciprocalWeight,
                NoiseReduction);
        }
    }

    /// <summary>
    /// JPG画像からLRGB画像を作る
    /// </summary>
    public class CalculateLRGB
    {
        /// <summary>
        /// LRGB PixelSize Width
        /// </summary>
        public int Width;
        /// <summary>
        /// LRGB PixelSize Height
        /// </summary>
        public int Height;

        /// <summary>
        /// One [height, width] array per channel, indexed 0 red, 1 green, 2 blue; Calculate
        /// allocates them, and they are null until it gets that far.
        /// </summary>
        public double[][,] LRGB = new double[3][,];
        /// <summary>
        /// Used in place of the noise floor when Calculate gets exactly one file, so a single frame
        /// has no byte values zeroed.
        /// </summary>
        private readonly byte OnlyOne_NoiseReduction = 0;

        /// <summary>
        /// A fresh default instance unless a constructor replaces it; Calculate overwrites its
        /// weights, noise floor and gamma after a successful run.
        /// </summary>
        public JpegCompositionParameter CompParam = new JpegCompositionParameter();

        public CalculateLRGB() { }

        public CalculateLRGB(JpegCompositionParameter compParam)
        {
            // Copies the values field by field, so later edits to the caller's object have no
            // effect here.
            CompParam = new JpegCompositionParameter(
                compParam.Name,
                compParam.Gamma,
                compParam.RedReciprocalWeight,
                compParam.GreenReciprocalWeight,
                compParam.BlueReciprocalWeight,
                compParam.NoiseReduction
                );
        }

        public CalculateLRGB(double gamma, double[] rgbWeights, Byte nr)
        {
            // rgbWeights must have at least three elements; indexes 0, 1 and 2 are read without a
            // length check.
            CompParam = new JpegCompositionParameter(
                "",
                gamma,
                rgbWeights[0],
                rgbWeights[1],
                rgbWeights[2],
                nr
                );
        }

        /// <summary>
        /// 交差項を無視して、LRGBを求めた。
        /// 勿論最強のRGB画像にはならず、多少の誤差はあるが、
        /// 著しい画質の劣化にはならなかった。デジカメの解像度にもよるのかもしれないが。。
        /// </summary>
        /// <param name="jpegFilenames">JPEG画像のファイル名の配列</param>
        /// <returns>処理結果</returns>
        public enmLrgbErrorMessage Calculate(string[] jpegFilenames)
        {
            // Copies the array into a list and reuses the list overload, which passes
            // CompParam.RGB_ReciprocalWeights itself as the weights.
            var v = new List<string>();
            for (var i = 0; i < jpegFilenames.Length; i++)
            {
                v.Add(jpegFilenames[i]);
            }

            return Calculate(
                CompParam.Gamma,
                v,
                CompParam.RGB_ReciprocalWeights,
                CompParam.NoiseReduction);
        }

        /// <summary>
        /// 交差項を無視して、LRGBを求めた。
        /// 勿論最強のRGB画像にはならず、多少の誤差はあるが、
        /// 著しい画質の劣化にはならなかった。デジカメの解像度にもよるのかもしれないが。。
        /// </summary>
        /// <param name="jpegFilenames">JPEG画像のファイル名の配列</param>
        /// <returns>処理結果</returns>
        public enmLrgbErrorMessage Calculate(List<string> jpegFilenames)
        {
            return Calculate(
                CompParam.Gamma,
                jpegFilenames,
                CompParam.RGB_ReciprocalWeights,
                CompParam.NoiseReduction);
        }

        /// <summary>
        /// Fails early on no files, an unreadable header, a size of 1 pixel or less on either axis,
        /// or frames of differing oriented size. It then decodes every frame into memory and
        /// computes one weighted linear value per channel and pixel into LRGB. Returns NonExifData
        /// on the first pixel whose result is NaN.
        /// </summary>
        public enmLrgbErrorMessage Calculate(double gamma, List<string> filenames, double[] rgbWeights, Byte nr)
        {
            if (filenames == null || filenames.Count==0)
            {
                return enmLrgbErrorMessage.NonJpegFiles;
            }

            if (filenames.Count == 1)
            {
                // With one file, nr becomes 0, and that 0 is what gets stored back into
                // CompParam.NoiseReduction at the end.
                nr = OnlyOne_NoiseReduction;
            }

            var width = 0;
            var height = 0;

            // OrientationによってWidth HeightがあべこべのためJpeg画像のサイズを取得しているだけ
            // まずどのJPEGも同じサイズかどうかを調べる
            var jh = new JpegHeader();
            // width and height come from JpegHeader, which swaps them for orientations above 4, so
            // they describe the image as displayed rather than as stored.
            if (!jh.ReadHeader(filenames[0], out width, out height))
            {
                return enmLrgbErrorMessage.NotReadPicelSize;
            }
            if (width <= 1 || height <= 1)
            {
                return enmLrgbErrorMessage.TooSmall;
            }

            int w, h;
            // Every later file must report exactly the first file's oriented size; the first
            // mismatch ends the call with SizeIsDifferent.
            for (var fileidx = 1; fileidx < filenames.Count; fileidx++)
            {
                if (!jh.ReadHeader(filenames[fileidx], out w, out h))
                {
                    return enmLrgbErrorMessage.NotReadPicelSize;
                }

                if (width != w || height != h)
                {
                    return enmLrgbErrorMessage.SizeIsDifferent;
                }
            }

            // Per-frame exposure terms, one slot per file, all filled in the decoding loop below.
            var n = filenames.Count;
            var exp = new double[n];
            var fNo = new double[n];
            var iso = new double[n];
            var v = new double[n];
            var av = new double[n];
            var tv = new double[n];
            var SV = new double[n];
            var p = new double[n];
            var pd = new double[n];
            var Heikin_P = new double[n];

            // Starts at Double.MinValue and ends as the largest pd of all frames; the pixel loop
            // uses it for channels where every frame was fully saturated.
            var Brightness_Max = Double.MinValue;

            var jpegBytes = new Byte[n][];
            Bitmap jpegImage = null;
            
            // Ends as the orientation of the last file decoded, and that single value sets the
            // pixel mapping for all frames.
            var rot = 1;

            for (var fileCount = 0; fileCount < filenames.Count; fileCount++)
            {
                // Decodes the whole JPEG a second time; the header pass above already decoded each
                // file once.
                jpegImage = new Bitmap(filenames[fileCount]);
                var ge = new GetExif(jpegImage);
                rot = ge.Orientation;
                exp[fileCount] = ge.Exposure;
                fNo[fileCount] = ge.F_Number;
                iso[fileCount] = ge.Iso; // EOD 10D = 3.125
                // Worked example: exposure 1/100 s, f/4, ISO 100 gives v = log2(100) ≈ 6.64, av =
                // 4, tv = log2(100) - log2(3.125) = 5, so SV ≈ 5.64 and 2^SV = 50. Halving the
                // exposure time adds 1 to v and doubles p.
                v[fileCount] = Math.Log(1 / exp[fileCount], 2);
                av[fileCount] = 2 * Math.Log(fNo[fileCount], 2);
                tv[fileCount] = Math.Log(iso[fileCount], 2) - Math.Log(3.125, 2);
                SV[fileCount] = v[fileCount] + av[fileCount] - tv[fileCount];
                p[fileCount] = Math.Pow(2, SV[fileCount]) * 0.32 * 12.7; // EOD10D(Iso3201/2)
                // Depends only on gamma, so every frame gets the same divisor; it scales pd
                // without changing the ratios between frames.
                Heikin_P[fileCount] = Math.Pow(118.0 / 255, gamma);
                // pd is the factor each frame's linearized pixel values are multiplied by, so a
                // shorter exposure or smaller aperture scales that frame's pixels up.
                pd[fileCount] = p[fileCount] / Heikin_P[fileCount];
                if (Brightness_Max < pd[fileCount])
                {
                    Brightness_Max = pd[fileCount];
                }

                // Locking as 32bpp ARGB makes every pixel 4 bytes whatever the JPEG's own format,
                // which the fixed index arithmetic below relies on.
                var jpegData =
                    jpegImage.LockBits(new Rectangle(0, 0, jpegImage.Width, jpegImage.Height),
                                       ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                // Bytes are laid out in stored (unrotated) order with a 4-byte pixel pitch; at 32
                // bits per pixel a row is exactly Width * 4 bytes, so one contiguous copy fills
                // the array.
                jpegBytes[fileCount] = new byte[jpegImage.Width * jpegImage.Height * 4];
                Marshal.Copy(jpegData.Scan0, jpegBytes[fileCount], 0, jpegBytes[fileCount].Length);
                jpegImage.UnlockBits(jpegData);
                jpegImage.Dispose();
                jpegImage = null;
            }

            var byteIndex = 0;
            // Arrays use the oriented size, so for orientations 5 to 8 they are the transpose
            // shape of the stored pixel data.
            LRGB[0] = new double[height, width];
            LRGB[1] = new double[height, width];
            LRGB[2] = new double[height, width];

            // Walks the displayed image row by row. For each output (i, j), byteIndex selects the
            // stored pixel that lands there under rot. For 5 to 8 the stored row pitch is the
            // displayed height. Example: width 4, height 3, rot 6, output (0, 0) reads 4 * (0 + 3
            // * 3) = 36, stored pixel 9, which is row 3, column 0 of the stored 3-wide, 4-high
            // image.
            for (var j = 0; j < height; j++)
            {
                for (var i = 0; i < width; i++)
                {
                    //##############################################
                    //元の取得の向きと表示位置を対応させる部分
                    //exifから画像の回転数を取得しそれに応じたJPEGの値を取得する。
                    if (rot == 1)
                    {
                        byteIndex = 4 * (i + (j) * width);
                    }
                    else if (rot == 2)
                    {
                        byteIndex = 4 * (width - 1 - i + (j) * width);
                    }
                    else if (rot == 3)
                    {
                        byteIndex = 4 * (width - 1 - i + (height - 1 - j) * width);
                    }
                    else if (rot == 4)
                    {
                        byteIndex = 4 * (i + (height - 1 - j) * width);
                    }
                    else if (rot == 5)
                    {
                        //反時計回り90°回転
                        byteIndex = 4 * (j + (i) * height);
                    }
                    else if (rot == 6)
                    {
                        byteIndex = 4 * (j + (width - 1 - i) * height);
                    }
                    else if (rot == 7)
                    {
                        //反時計回り270°=時計回り90°回転
                        byteIndex = 4 * ((height - 1 - j) + (width - 1 - i) * height);
                    }
                    else if (rot == 8)
                    {
                        byteIndex = 4 * ((height - 1 - j) + (i) * height);
                    }
                    else
                    {
                        // Any orientation value outside 1 to 8 is read as if unrotated.
                        byteIndex = 4 * (i + (j) * width);
                    }

                    // 赤の補正
                    double Brightness_Value_0 = 0; // 明度<=0.5
                    double Brightness_Value_1 = 0; // 明度>0.5
                    double Brightness_Value = 0;
                    double Heikin_B_0 = 0; // 明度<=0.5の重みの合計
                    double Heikin_B_1 = 0; // 明度>0.5の重みの合計

                    // 緑の補正
                    double g_Brightness_Value_0 = 0;
                    double g_Brightness_Value_1 = 0;
                    double g_Brightness_Value = 0;
                    double g_Heikin_B_0 = 0;
                    double g_Heikin_B_1 = 0;

                    // 青の補正
                    double b_Brightness_Value_0 = 0;
                    double b_Brightness_Value_1 = 0;
                    double b_Brightness_Value = 0;
                    double b_Heikin_B_0 = 0;
                    double b_Heikin_B_1 = 0;

                    var r_Flag = false;
                    var g_Flag = false;
                    var b_Flag = false;

                    for (var i2 = 0; i2 < filenames.Count; i2++)
                    {
                        // The locked 32bpp ARGB buffer stores each pixel as blue, green, red,
                        // alpha, hence offsets +2, +1 and +0.
                        double tempre = jpegBytes[i2][byteIndex + 2];
                        double tempgr = jpegBytes[i2][byteIndex + 1];

                        var tempbl = (double)jpegBytes[i2][byteIndex];

                        var re = tempre / 255;
                        var gr = tempgr / 255;
                        var bl = tempbl / 255;

                        // Linear value = pd * (byte/255)^gamma; a byte below nr gives 0 here, but
                        // its weight is still added to the sums below.
                        var Brightness_Pixel_re = tempre < nr ? 0 : pd[i2] * Math.Pow(re, gamma);
                        var Brightness_Pixel_gr = tempgr < nr ? 0 : pd[i2] * Math.Pow(gr, gamma);
                        var Brightness_Pixel_bl = tempbl < nr ? 0 : pd[i2] * Math.Pow(bl, gamma);

                        //#######################################################
                        //場合分け暗い場合と明るい場合
                        if (re <= 0.5)
                        {
                            // Weights are triangular: a normalized value c up to 0.5 weighs c and
                            // a brighter one weighs 1 - c. Mid-tones count most and both black and
                            // clipped white count zero. The flag records that at least one frame
                            // was at or below 0.5 for this channel.
                            r_Flag = true;
                            Brightness_Value_0 = Brightness_Value_0 + (re) * Brightness_Pixel_re; //明度と明度係数の積
                            Heikin_B_0 = Heikin_B_0 + (re);
                        }
                        else
                        {
                            // 1.0 (byte 255) gets weight 0, so a clipped frame adds nothing to the
                            // bright-side sum.
                            var r = 1 - (re); //反転する
                            Brightness_Value_1 = Brightness_Value_1 + (r) * Brightness_Pixel_re; //明度と明度係数の積
                            Heikin_B_1 = Heikin_B_1 + (r);
                        }

                        if (gr <= 0.5)
                        {
                            g_Flag = true;
                            g_Brightness_Value_0 = g_Brightness_Value_0 + (gr) * Brightness_Pixel_gr; //明度と明度係数の積
                            g_Heikin_B_0 = g_Heikin_B_0 + (gr);
                        }
                        else
                        {
                            var r = 1 - (gr); //反転する
                            g_Brightness_Value_1 = g_Brightness_Value_1 + (r) * Brightness_Pixel_gr; //明度と明度係数の積
                            g_Heikin_B_1 = g_Heikin_B_1 + (r);
                        }

                        if (bl <= 0.5)
                        {
                            b_Flag = true;
                            b_Brightness_Value_0 = b_Brightness_Value_0 + (bl) * Brightness_Pixel_bl; //明度と明度係数の積
                            b_Heikin_B_0 = b_Heikin_B_0 + (bl);
                        }
                        else
                        {
                            var r = 1 - (bl); //反転する
                            b_Brightness_Value_1 = b_Brightness_Value_1 + (r) * Brightness_Pixel_bl; //明度と明度係数の積
                            b_Heikin_B_1 = b_Heikin_B_1 + (r);
                        }
                    }

                    // Both sums zero: 0 if some frame was dark, which covers all-black or
                    // noise-floored pixels, otherwise Brightness_Max, which covers every frame
                    // saturated at 255.
                    if (Brightness_Value_1 == 0 && Brightness_Value_0 == 0)
                    {
                        Brightness_Value = r_Flag ? 0 : Brightness_Max;
                    }
                    else if (Brightness_Value_1 == 0)
                    {
                        // Only dark-side data: the dark weighted mean, or Brightness_Max when the
                        // flag is false, meaning every frame was bright but all bright terms were
                        // zero.
                        Brightness_Value = r_Flag ? Brightness_Value_0 / Heikin_B_0 : Brightness_Max;
                    }
                    else if (Brightness_Value_0 == 0)
                    {
                        Brightness_Value = Brightness_Value_1 / Heikin_B_1;
                    }
                    else
                    {
                        // Weighted mean over all frames. Example with gamma 1: pd 4 and byte 51 (c
                        // 0.2, linear 0.8, weight 0.2), plus pd 1 and byte 204 (c 0.8, linear 0.8,
                        // weight 0.2), gives (0.16 + 0.16) / 0.4 = 0.8. Consistent frames keep
                        // their shared value.
                        Brightness_Value = (Brightness_Value_0 + Brightness_Value_1) / (Heikin_B_0 + Heikin_B_1);
                    }

                    if (g_Brightness_Value_1 == 0 && g_Brightness_Value_0 == 0)
                    {
                        g_Brightness_Value = g_Flag ? 0 : Brightness_Max;
                    }
                    else if (g_Brightness_Value_1 == 0)
                    {
                        g_Brightness_Value = g_Flag ? g_Brightness_Value_0 / g_Heikin_B_0 : Brightness_Max;
                    }
                    else if (g_Brightness_Value_0 == 0)
                    {
                        g_Brightness_Value = g_Brightness_Value_1 / g_Heikin_B_1;
                    }
                    else
                    {
                        g_Brightness_Value = (g_Brightness_Value_0 + g_Brightness_Value_1) /
                                             (g_Heikin_B_0 + g_Heikin_B_1);
                    }

                    if (b_Brightness_Value_1 == 0 && b_Brightness_Value_0 == 0)
                    {
                        b_Brightness_Value = b_Flag ? 0 : Brightness_Max;
                    }
                    else if (b_Brightness_Value_1 == 0)
                    {
                        b_Brightness_Value = b_Flag ? b_Brightness_Value_0 / b_Heikin_B_0 : Brightness_Max;
                    }
                    else if (b_Brightness_Value_0 == 0)
                    {
                        b_Brightness_Value = b_Brightness_Value_1 / b_Heikin_B_1;
                    }
                    else
                    {
                        b_Brightness_Value = (b_Brightness_Value_0 + b_Brightness_Value_1) /
                                             (b_Heikin_B_0 + b_Heikin_B_1);
                    }

                    // Each channel is divided by its weight, so a weight of 2 halves that channel;
                    // a weight of 0 gives infinity, or NaN when the value is also 0.
                    LRGB[0][j, i] = Brightness_Value / rgbWeights[0];
                    LRGB[1][j, i] = g_Brightness_Value / rgbWeights[1];
                    LRGB[2][j, i] = b_Brightness_Value / rgbWeights[2];

                    // Exif fields left at Double.MinValue make the logarithms above NaN, and that
                    // shows up here. Returning leaves LRGB partly written and Width, Height and
                    // CompParam unchanged.
                    if (Double.IsNaN(LRGB[0][j, i]) || Double.IsNaN(LRGB[1][j, i]) || Double.IsNaN(LRGB[2][j, i]))
                    {
                        return enmLrgbErrorMessage.NonExifData;
                    }
                }
            }

            // Set only after every pixel is written, so these match LRGB only after a Success
            // return.
            Width = width;
            Height = height;

            // Stores the settings used, including the nr forced to 0 for one file; when rgbWeights
            // is already this array the copies change nothing.
            CompParam.RGB_ReciprocalWeights[0] = rgbWeights[0];
            CompParam.RGB_ReciprocalWeights[1] = rgbWeights[1];
            CompParam.RGB_ReciprocalWeights[2] = rgbWeights[2];
            CompParam.NoiseReduction = nr;
            CompParam.Gamma = gamma;

            return enmLrgbErrorMessage.Success;
        }

        /// <summary>
        /// Converts the array to a list and runs the same size checks as Calculate without decoding
        /// pixel data.
        /// </summary>
        public enmLrgbErrorMessage getSize(string[] jpegFilenames, out int width, out int height)
        {
            var v = new List<string>();
            for (var i = 0; i < jpegFilenames.Length; i++)
            {
                v.Add(jpegFilenames[i]);
            }

            return getSize(v, out width, out height);
        }

        /// <summary>
        /// Checks run in the same order and give the same codes as the start of Calculate. On
        /// failure the out values may already hold the first file's size or a later file's zeros,
        /// and Width and Height are left unchanged.
        /// </summary>
        public enmLrgbErrorMessage getSize(List<string> filenames, out int width, out int height)
        {
            width = 0;
            height = 0;

            if (filenames == null || filenames.Count == 0)
            {
                return enmLrgbErrorMessage.NonJpegFiles;
            }

            // OrientationによってWidth HeightがあべこべのためJpeg画像のサイズを取得しているだけ
            // まずどのJPEGも同じサイズかどうかを調べる
            var jh = new JpegHeader();
            if (!jh.ReadHeader(filenames[0], out width, out height))
            {
                return enmLrgbErrorMessage.NotReadPicelSize;
            }
            if (width <= 1 || height <= 1)
            {
                return enmLrgbErrorMessage.TooSmall;
            }

            int w, h;
            for (var fileidx = 1; fileidx < filenames.Count; fileidx++)
            {
                if (!jh.ReadHeader(filenames[fileidx], out w, out h))
                {
                    return enmLrgbErrorMessage.NotReadPicelSize;
                }

                if (width != w || height != h)
                {
                    return enmLrgbErrorMessage.SizeIsDifferent;
                }
            }

            // Only a full pass over all files updates the public size fields.
            Width = width;
            Height = height;

            return enmLrgbErrorMessage.Success;
        }
    }
}
