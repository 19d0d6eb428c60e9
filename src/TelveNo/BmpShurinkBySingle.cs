/*
 * Resizes 2-D float arrays indexed [row, column] to a new width and height by nearest-neighbour,
 * bilinear, cubic convolution or Lanczos resampling. Each single-array method reads one source
 * array and returns a new one. The three-array overloads resize three channels together through
 * ref parameters, can convert XYZ samples with a matrix to RGB before weighting and back
 * afterwards, and report the largest middle-channel output in maxLumi. The Gradually overloads
 * reach the target size in n geometric steps by calling one resampler repeatedly. The three-array
 * Gradually also primes the static progress counters that the three-array Bicubic advances once
 * per output row.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace TelveNo
{
    /// <summary>
    /// Every method and field is static. The two progress fields are shared by all calls, and only
    /// the three-array Gradually resets them, so calling the three-array Bicubic with a worker on
    /// its own continues from whatever values an earlier run left behind.
    /// </summary>
    public class BmpShurinkBySingle
    {

        /// <summary>
        /// Progress percentage added per output row. Gradually sets it so that all rows of all
        /// passes add up to 90 points, from the start at 10 to 100.
        /// </summary>
        static double ProgressDif = 1.0;
        /// <summary>
        /// Running progress percentage. The three-array Gradually resets it to 10, and the
        /// three-array Bicubic adds ProgressDif after each output row it finishes; no other method
        /// here changes it.
        /// </summary>
        static double ProgressCnt = 0.0;

        /// <summary>
        /// Double型の二次元配列から、Float型の二次元配列を作成する
        /// </summary>
        /// <param name="dblarry"></param>
        /// <returns></returns>
        public static float[,] Double2SingleArray(double[,] dblarry)
        {
            // Keeps the [row, column] shape. Each element is narrowed to float, so precision drops
            // to about seven significant digits, and magnitudes beyond the float range become
            // infinity.
            float[,] result = new float[dblarry.GetLength(0), dblarry.GetLength(1)];
            for (int i = 0; i < result.GetLength(0); i++)
            {
                for (int j = 0; j < result.GetLength(1); j++)
                {
                    result[i, j] = (float)dblarry[i, j];
                }
            }
            return result;
        }

        /// <summary>
        /// 最近傍補間法による輝度データの座標変換をおこないます。
        /// </summary>
        /// <param name="dat">変換対象の輝度データ</param>
        /// <param name="image2Width">変換後画像幅</param>
        /// <param name="image2Height">変換後画像高さ</param>
        /// <returns>補間後輝度データ</returns>
        public static float[,] NearestNeighbor(float[,] dat, int image2Width, int image2Height)
        {
            // Dimension 0 is the row count (height) and dimension 1 the column count (width), the
            // layout that every method here assumes.
            int image1Height = dat.GetLength(0);
            int image1Width = dat.GetLength(1);

            // Factors are output size over input size, so output index i maps back to source
            // coordinate i / factor. For 3 columns shrunk to 2 the factor is 2/3, and output
            // column 1 maps to source 1.5.
            double zoomFactorX = image2Width / (double)image1Width;
            double zoomFactorY = image2Height / (double)image1Height;


            float[,] out2Dat = new float[image2Height, image2Width];

            for (int j = 0; j < image2Height; j++)
            {
                for (int i = 0; i < image2Width; i++)
                {
                    // Math.Round uses banker's rounding, so .5 goes to the even index. Near the
                    // right or bottom edge the rounded index can reach the source width or height,
                    // so it is held at the last column or row.
                    int xx = Math.Min((int)Math.Round(i / zoomFactorX), image1Width - 1);
                    int yy = Math.Min((int)Math.Round(j / zoomFactorY), image1Height - 1);

                    // Worked cases: 3 columns shrunk to 2 maps output column 1 to 1.5, which
                    // rounds to 2. Enlarging 2 columns to 4 maps output column 3 to 1.5, which
                    // rounds to 2 and is then held at column 1.
                    out2Dat[j, i] = dat[yy, xx];
                }
            }

            return out2Dat;
        }

        /// <summary>
        /// 線形補間法による輝度データの座標変換をおこないます。
        /// </summary>
        /// <param name="dat">変換対象の輝度データ</param>
        /// <param name="image2Width">変換後画像幅</param>
        /// <param name="image2Height">変換後画像高さ</param>
        /// <returns>補間後輝度データ</returns>
        public static float[,] Bilinear(float[,] dat, int image2Width, int image2Height)
        {
            // 1つめの画像のサイズを取得する
            int image1Height = dat.GetLength(0);
            int image1Width = dat.GetLength(1);

            // Output index i corresponds to source position i / zoomFactorX, which is always below
            // the source width because i stays below the output width.
            double zoomFactorX = image2Width / (double)image1Width;
            double zoomFactorY = image2Height / (double)image1Height;


            float[,] out2Dat = new float[image2Height, image2Width];

            for (int j = 0; j < image2Height; j++)
            {
                for (int i = 0; i < image2Width; i++)
                {
                    // Truncation picks the top-left neighbour of the source position. The
                    // fractional parts computed below become the blend weights toward the
                    // right-hand and lower neighbours.
                    int xx = (int)(i / zoomFactorX);
                    int yy = (int)(j / zoomFactorY);

                    int msx = xx;
                    int msy = yy;

                    // Blending needs the column to the right and the row below. Positions in the
                    // last source column or last source row therefore go to the else branch, which
                    // copies the top-left sample without blending.
                    if (xx < (image1Width - 1) && (yy < image1Height - 1))
                    {
                        double x = (i / zoomFactorX) - xx;
                        double y = (j / zoomFactorY) - yy;


                        // Corner order is top-left, right, below, below-right, matching the weight
                        // order in the formula that follows.
                        double[] s00 = new double[] { 
                        dat[yy,xx], 
                        dat[yy,xx+1], 
                        dat[yy+1,xx], 
                        dat[yy+1,xx+1],
                    };

                        // The weights (1-x)(1-y), x(1-y), (1-x)y and xy always sum to 1. Enlarging
                        // 4 columns to 8 maps output column 3 to 1.5, so xx = 1 and x = 0.5, and
                        // columns 1 and 2 each get half the weight.
                        out2Dat[j, i] = (float)((1 - x) * (1 - y) * s00[0] + x * (1 - y) * s00[1]
                                + (1 - x) * y * s00[2] + x * y * s00[3]);
                    }
                    else
                    {
                        out2Dat[j, i] = dat[msy, msx];
                    }

                }
            }
            return out2Dat;
        }

        /// <summary>
        /// 三次畳み込みによる輝度データの座標変換をおこないます
        /// </summary>
        /// <param name="dat">変換対象の輝度データ</param>
        /// <param name="image2Width">変換後画像幅</param>
        /// <param name="image2Height">変換後画像高さ</param>
        /// <param name="A">係数（標準は－0.5）</param>
        /// <returns>補間後輝度データ</returns>
        public static float[,] Bicubic(float[,] dat, int image2Width, int image2Height, double A = -0.5)
        {

            double a = A;
            // Coefficients of the cubic convolution kernel with parameter a. For distance d up to
            // 1 the weight is 1 - (a+3)d² + (a+2)d³, and for 1 < d ≤ 2 it is -4a + 8a·d - 5a·d² +
            // a·d³. Both pieces give 1 at d = 0 and 0 at d = 1 and d = 2.
            double[] u = new double[] { a + 3, a + 2, -a * 4, a * 8, a * 5 };

            // 1つめの画像のサイズを取得する
            int image1Height = dat.GetLength(0);
            int image1Width = dat.GetLength(1);

            double zoomFactorX = image2Width / (double)image1Width;
            double zoomFactorY = image2Height / (double)image1Height;


            float[,] out2Dat = new float[image2Height, image2Width];
            // Per-pixel accumulator for the weighted sum; it is reset to zero before each interior
            // pixel is convolved.
            double s = 0.0;

            for (int j = 0; j < image2Height; j++)
            {
                for (int i = 0; i < image2Width; i++)
                {
                    double xx = i / zoomFactorX;
                    double yy = j / zoomFactorY;


                    int ix = (int)xx;
                    int iy = (int)yy;

                    // The 4×4 window spans columns ix-1 to ix+2 and rows iy-1 to iy+2. Only
                    // positions whose truncated column is at least 1 and below width-2 (and
                    // likewise for rows) are convolved. The first column and row and the last two
                    // columns and rows copy the truncated source sample instead.
                    if (ix >= 1 && ix < image1Width - 2 && iy >= 1 && iy < image1Height - 2)
                    {
                        s = 0.0;

                        double dx, dy;

                        // m steps across columns and n down rows. Each tap's weight is the
                        // horizontal kernel value at its column distance times the vertical kernel
                        // value at its row distance from the exact source position.
                        for (int m = -1; m <= 2; m++)
                        {
                            for (int n = -1; n <= 2; n++)
                            {
                                int mx = ix + m;
                                int my = iy + n;
                                dx = Math.Abs(mx - xx);
                                dy = Math.Abs(my - yy);

                                double fx = 0.0, fy = 0.0;
                                if (dx <= 1)
                                {
                                    // With a = -0.5 and a fractional position of 0.25, the four
                                    // column distances 1.25, 0.25, 0.75 and 1.75 give weights of
                                    // about -0.0703, 0.8672, 0.2266 and -0.0234. These sum to 1,
                                    // and the negative outer lobes are why results can dip below
                                    // zero.
                                    fx = 1 - u[0] * (dx * dx) + u[1] * (dx * dx * dx);
                                }
                                else if (dx <= 2)
                                {
                                    fx = u[2] + u[3] * dx - u[4] * (dx * dx) + a * (dx * dx * dx);
                                }
                                else
                                {
                                    continue;
                                }

                                if (dy <= 1)
                                {
                                    fy = 1 - u[0] * (dy * dy) + u[1] * (dy * dy * dy);
                                    // fx now holds the full 2-D weight for this tap: the
                                    // horizontal weight times the vertical weight.
                                    fx *= fy;
                                }
                                else if (dy <= 2)
                                {
                                    fy = u[2] + u[3] * dy - u[4] * (dy * dy) + a * (dy * dy * dy);
                                    fx *= fy;
                                }
                                else
                                {
                                    continue;
                                }
                                // The running sum is written to the output after every tap, so
                                // once the last tap has been added the element holds the complete
                                // weighted sum.
                                s += dat[my, mx] * fx;
                                out2Dat[j, i] = (float)s;
                            }
                        }

                        // 三次畳み込み法では算出値がマイナスになることもあるので、0にする。
                        // XYZ値では負の値が入ると、ガンマ補正落下時に画像が破綻するので
                        out2Dat[j, i] = out2Dat[j, i] < 0 ? 0 : out2Dat[j, i];
                    }
                    else
                    {
                        // Border positions copy the truncated source sample unchanged; these
                        // pixels never go through the negative clamp.
                        out2Dat[j, i] = dat[(int)yy, (int)xx];
                    }
                }
            }

            return out2Dat;
        }


        /// <summary>
        /// ランチョス法による輝度データの座標変換をおこないます
        /// </summary>
        /// <param name="dat">変換対象の輝度データ</param>
        /// <param name="image2Width">変換後画像幅</param>
        /// <param name="image2Height">変換後画像高さ</param>
        /// <param name="N">畳み込みするピクセル数(3or4 default:3)</param>
        /// <returns>補間後輝度データ</returns>
        public static float[,] Lanczos(float[,] dat, int image2Width, int image2Height, int N = 3)
        {

            // 1つめの画像のサイズを取得する
            int image1Height = dat.GetLength(0);
            int image1Width = dat.GetLength(1);

            double zoomFactorX = image2Width / (double)image1Width;
            double zoomFactorY = image2Height / (double)image1Height;

            // n2 is the kernel radius N, and n1 = N - 1. Taps therefore run from ix-(N-1) to ix+N,
            // which is 2N per axis; with the default N = 3 that is six columns by six rows.
            int n2 = N;
            int n1 = (n2 - 1);

            float[,] out2Dat = new float[image2Height, image2Width];
            double s = 0.0;

            for (int j = 0; j < image2Height; j++)
            {
                for (int i = 0; i < image2Width; i++)
                {
                    double xx = i / zoomFactorX;
                    double yy = j / zoomFactorY;


                    int ix = (int)xx;
                    int iy = (int)yy;

                    // With N = 3 the truncated column must lie between 2 and width-4, so that the
                    // taps ix-2 to ix+3 stay inside the array. The same holds for rows. Positions
                    // outside that band copy the truncated source sample.
                    if (ix >= n1 && ix < image1Width - n2 && iy >= n1 && iy < image1Height - n2)
                    {
                        s = 0.0;

                        double he = 0.0;

                        for (int cy = -n1; cy <= n2; cy++)
                        {
                            for (int cx = -n1; cx <= n2; cx++)
                            {
                                int mx = ix + cx;
                                int my = iy + cy;
                                double dx = Math.Abs(mx - xx);
                                double dy = Math.Abs(my - yy);

                                double topDx = 0;
                                // At zero distance the sinc ratio would be 0/0, so the weight is
                                // set directly to its limit, 1.
                                if (dx == 0)
                                {
                                    topDx = 1;
                                }
                                else if (dx < n2)
                                {
                                    // ここで求める
                                    // topDx = sin(pi * (dx)) * sin(pi * (dx / 3)) / ((pi * (dx)) * (pi * (dx / 3)))

                                    double tmpx = Math.PI * dx;
                                    // The weight is sinc(d)·sinc(d/N), written out as
                                    // sin(πd)·sin(πd/N) / (πd · πd/N). For N = 3 and d = 0.5 this
                                    // is 1·0.5 / (1.5708·0.5236), about 0.608. A tap at distance
                                    // N, which occurs when the position has no fraction, is
                                    // skipped; its weight would be zero there.
                                    topDx = Math.Sin(tmpx) * Math.Sin(tmpx / n2) / (tmpx * (tmpx / n2));
                                }
                                else
                                {
                                    continue;
                                }

                                // A zero vertical distance leaves the horizontal weight as it is,
                                // because the vertical factor equals 1 there.
                                if (dy != 0)
                                {
                                    if (dy < n2)
                                    {
                                        // ここで求める
                                        // topDy = sin(pi * (dy)) * sin(pi * (dy / 3)) / ((pi * (dy)) * (pi * (dy / 3)))
                                        double tmpy = Math.PI * dy;
                                        topDx *= Math.Sin(tmpy) * Math.Sin(tmpy / n2) / (tmpy * (tmpy / n2));
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }

                                s += dat[my, mx] * topDx;
                                // he collects the sum of all applied weights, which becomes the
                                // divisor for the normalisation below.
                                he += topDx;
                                out2Dat[j, i] = (float)s;
                            }
                        }

                        // ヘッドルームによる補正
                        if (he != 0)
                        {
                            // Dividing by the weight sum makes the applied weights add up to 1, so
                            // a flat region keeps its value. The guard skips the division when the
                            // weights cancel to exactly zero.
                            s /= he;
                            out2Dat[j, i] = (float)s;
                        }
                    }
                    else
                    {
                        out2Dat[j, i] = dat[(int)yy, (int)xx];
                    }
                }
            }

            return out2Dat;
        }






        #region "X'Y'Z' color プロパティ" "

        /// <summary>
        /// Maps an X, Y, Z sample to R, G, B. Each row holds the coefficients for one output
        /// channel, applied as that row times (X, Y, Z).
        /// </summary>
        static double[,] XYZ2RGBm = new double[,] 
        {
                { 3.240966377, -1.537378852, -0.498611723 },
                { -0.969242036, 1.875965268, 0.041555768 },
                { 0.055629567, -0.203976941, 1.056971699 },
        };

        /// <summary>
        /// Maps R, G, B back to X, Y, Z in the same row-per-channel form. The middle row, 0.2126 /
        /// 0.7152 / 0.0722, produces the Y channel, which the three-array methods track as maxLumi.
        /// </summary>
        static double[,] RGB2XYZm = new double[,] 
        {
                { 0.4124, 0.3576, 0.1805 },
                { 0.2126, 0.7152, 0.0722 },
                { 0.0193, 0.1192, 0.9505 },
        };


        #endregion


        /// <summary>
        /// 補間方法
        /// </summary>
        public enum Method
        {
            /// <summary>
            /// Chooses which resampler the Gradually overloads call for every step.
            /// </summary>
            Lanczos, BiCubic, Bilinear,
            NearestNeighbor
        }

        // 色空間選択
        public enum enmColorSpaceType
        {
            XYZ, LRGB,
        }

        /// <summary>
        /// 粒状性による画素の座標変換
        /// </summary>
        /// <param name="dat">輝度データ</param>
        /// <param name="width2">変更後の幅</param>
        /// <param name="height2">変更後の高さ</param>
        /// <param name="n">補正回数</param>
        /// <param name="method">補正方法</param>
        /// <param name="enmColorSpType">補正対象色空間</param>
        /// <returns>変更後の配列</returns>
        public static float[,] Gradually(float[,] dat, int width2, int height2,
            Method method, enmColorSpaceType enmColorSpType = enmColorSpaceType.LRGB, int n = 3)
        {
            int width1 = dat.GetLength(1);
            int height1 = dat.GetLength(0);


            // Equal sizes return a copy, so the caller always receives an array it can change
            // without affecting the input.
            if (width1 == width2 && height1 == height2) { return (float[,])dat.Clone(); }

            float[,] val = (float[,])dat.Clone();
            // The per-step factor is the n-th root of the overall ratio, computed as
            // exp(log(ratio) / n). Shrinking 1000 to 125 in 3 steps gives exp(log(0.125) / 3) =
            // 0.5.
            double gWidthFactor = Math.Exp(Math.Log(width2 / (double)width1) / n);
            double gHeightFactor = Math.Exp(Math.Log(height2 / (double)height1) / n);


            int imgWidth = val.GetLength(1);
            int imgHeight = val.GetLength(0);

            // Each case runs n - 1 intermediate passes that scale the previous result by the step
            // factor, rounding half up. A final pass then goes straight to width2 × height2, so
            // rounding drift never changes the final size; with n = 1 only that final pass runs.
            switch (method)
            {
                case Method.Lanczos:

                    for (int i = 0; i < n - 1; i++)
                    {
                        imgWidth = (int)(val.GetLength(1) * gWidthFactor + 0.5);
                        imgHeight = (int)(val.GetLength(0) * gHeightFactor + 0.5);
                        // Intermediate sizes come from the current array, so 1000 becomes 500 and
                        // then 250 before the final pass to 125. Lanczos and Bicubic run here with
                        // their defaults, N = 3 and A = -0.5.
                        val = Lanczos(val, imgWidth, imgHeight);
                    }

                    val = Lanczos(val, width2, height2);
                    break;
                case Method.BiCubic:

                    for (int i = 0; i < n - 1; i++)
                    {
                        imgWidth = (int)(val.GetLength(1) * gWidthFactor + 0.5);
                        imgHeight = (int)(val.GetLength(0) * gHeightFactor + 0.5);
                        val = Bicubic(val, imgWidth, imgHeight);
                    }

                    val = Bicubic(val, width2, height2);
                    break;
                case Method.Bilinear:

                    for (int i = 0; i < n - 1; i++)
                    {
                        imgWidth = (int)(val.GetLength(1) * gWidthFactor + 0.5);
                        imgHeight = (int)(val.GetLength(0) * gHeightFactor + 0.5);
                        val = Bilinear(val, imgWidth, imgHeight);
                    }

                    val = Bilinear(val, width2, height2);
                    break;
                case Method.NearestNeighbor:

                    for (int i = 0; i < n - 1; i++)
                    {
                        imgWidth = (int)(val.GetLength(1) * gWidthFactor + 0.5);
                        imgHeight = (int)(val.GetLength(0) * gHeightFactor + 0.5);
                        val = NearestNeighbor(val, imgWidth, imgHeight);
                    }

                    val = NearestNeighbor(val, width2, height2);
                    break;
            }
            return val;
        }

        /// <summary>
        /// 粒状性による画素の座標変換
        /// </summary>
        /// <param name="val0">XYZ色空間で行う時は、X成分(Red成分)</param>
        /// <param name="val1">XYZ色空間で行う時は、Y成分(Green成分)</param>
        /// <param name="val2">XYZ色空間で行う時は、Z成分(Blue成分)</param>
        /// <param name="maxLumi">Y成分で一番明るい時の明るさ</param>
        /// <param name="width2">変更後の幅</param>
        /// <param name="height2">変更後の高さ</param>
        /// <param name="method">補正手法</param>
        /// <param name="IsXYZ2RGB">XYZ色空間をRGB色空間に変換して補正するかどうか</param>
        /// <param name="n">補正回数</param>
        /// <param name="worker">進捗表示</param>
        public static void Gradually(
                   ref float[,] val0,
            ref float[,] val1,
            ref float[,] val2,
            ref double maxLumi,
            int width2, int height2,
            Method method,
            bool IsXYZ2RGB,
            int n = 3,
            BackgroundWorker worker = null)
        {

            int width0 = val0.GetLength(1);
            int height0 = val0.GetLength(0);

            // Equal sizes return at once, leaving the three arrays, maxLumi and both progress
            // fields exactly as they were.
            if (width0 == width2 && height0 == height2) { return; }

            double gWidthFactor = Math.Exp(Math.Log(width2 / (double)width0) / n);
            double gHeightFactor = Math.Exp(Math.Log(height2 / (double)height0) / n);


            int imgWidth = val0.GetLength(1);
            int imgHeight = val0.GetLength(0);


            // allHeight sums the output height of every pass, using the same start, rounding and
            // order as the switch below. For 1000 rows shrunk to 125 in 3 steps that is 500 + 250
            // + 125 = 875 rows, giving a step of 90 / 875, about 0.103.
            double allHeight = 0;
            int progHeight = imgHeight;
            for (int i = 0; i < n - 1; i++)
            {
                progHeight = (int)(progHeight * gHeightFactor + 0.5);
                allHeight += progHeight;
            }
            allHeight += height2;

            ProgressDif = 90.0 / allHeight;
            ProgressCnt = 10.0;

            // maxlum only receives the maxima of intermediate passes. The caller's maxLumi is set
            // to zero and then filled by the final pass alone, so it describes the final image.
            double maxlum = 0.0;

            switch (method)
            {
                case Method.Lanczos:

                    for (int i = 0; i < n - 1; i++)
                    {
                        // The ref resamplers replace val0 to val2 with the resized arrays, so each
                        // pass reads the previous pass's output. imgWidth and imgHeight follow the
                        // same size sequence that was used for the progress total.
                        imgWidth = (int)(imgWidth * gWidthFactor + 0.5);
                        imgHeight = (int)(imgHeight * gHeightFactor + 0.5);
                        Lanczos(ref val0, ref val1, ref val2, ref maxlum, imgWidth, imgHeight, IsXYZ2RGB);
                    }

                    maxLumi = 0.0;
                    Lanczos(ref val0, ref val1, ref val2, ref maxLumi, width2, height2, IsXYZ2RGB);
                    break;
                case Method.BiCubic:

                    for (int i = 0; i < n - 1; i++)
                    {
                        imgWidth = (int)(imgWidth * gWidthFactor + 0.5);
                        imgHeight = (int)(imgHeight * gHeightFactor + 0.5);
                        // Only the BiCubic case passes the worker along, so progress is reported
                        // only when this method is chosen.
                        Bicubic(ref val0, ref val1, ref val2, ref maxlum, imgWidth, imgHeight, IsXYZ2RGB, -0.5, worker);
                    }
                    maxLumi = 0.0;
                    Bicubic(ref val0, ref val1, ref val2, ref maxLumi, width2, height2, IsXYZ2RGB, -0.5, worker);
                    break;
                case Method.Bilinear:
                    for (int i = 0; i < n - 1; i++)
                    {
                        imgWidth = (int)(imgWidth * gWidthFactor + 0.5);
                        imgHeight = (int)(imgHeight * gHeightFactor + 0.5);
                        Bilinear(ref val0, ref val1, ref val2, ref maxlum, imgWidth, imgHeight, IsXYZ2RGB);
                    }
                    maxLumi = 0.0;
                    Bilinear(ref val0, ref val1, ref val2, ref maxLumi, width2, height2, IsXYZ2RGB);
                    break;
                case Method.NearestNeighbor:

                    for (int i = 0; i < n - 1; i++)
                    {
                        imgWidth = (int)(imgWidth * gWidthFactor + 0.5);
                        imgHeight = (int)(imgHeight * gHeightFactor + 0.5);
                        NearestNeighbor(ref val0, ref val1, ref val2, ref maxlum, imgWidth, imgHeight);
                    }
                    maxLumi = 0.0;
                    // NearestNeighbor does not reset maxLumi itself, so the zero assigned just
                    // above is what limits its result to the final image.
                    NearestNeighbor(ref val0, ref val1, ref val2, ref maxLumi, width2, height2);
                    break;
            }
        }

        /// <summary>
        /// 最近傍補間法による座標変換をおこないます。
        /// </summary>
        /// <param name="val0">XYZ色空間で行う時は、X成分(Red成分)</param>
        /// <param name="val1">XYZ色空間で行う時は、Y成分(Green成分)</param>
        /// <param name="val2">XYZ色空間で行う時は、Z成分(Blue成分)</param>
        /// <param name="maxLumi">Y成分で一番明るい時の明るさ</param>
        /// <param name="image2Width">変換後画像幅</param>
        /// <param name="image2Height">変換後画像高さ</param>
        public static void NearestNeighbor(
       ref float[,] val0,
       ref float[,] val1,
       ref float[,] val2,
       ref double maxLumi,
       int image2Width, int image2Height)
        {
            // 1つめの画像のサイズを取得する
            int image1Height = val0.GetLength(0);
            int image1Width = val0.GetLength(1);

            double zoomFactorX = image2Width / (double)image1Width;
            double zoomFactorY = image2Height / (double)image1Height;


            // Source coordinates are chosen from val0's size and then applied to all three
            // channels, so val1 and val2 must have val0's shape.
            float[,] out0Dat = new float[image2Height, image2Width];
            float[,] out1Dat = new float[image2Height, image2Width];
            float[,] out2Dat = new float[image2Height, image2Width];



            for (int j = 0; j < image2Height; j++)
            {
                for (int i = 0; i < image2Width; i++)
                {
                    int xx = Math.Min((int)Math.Round(i / zoomFactorX), image1Width - 1);
                    int yy = Math.Min((int)Math.Round(j / zoomFactorY), image1Height - 1);

                    out0Dat[j, i] = val0[yy, xx];
                    out1Dat[j, i] = val1[yy, xx];
                    out2Dat[j, i] = val2[yy, xx];

                    // maxLumi is not reset here, so it keeps growing from whatever value the
                    // caller passed in.
                    maxLumi = Math.Max(maxLumi, out1Dat[j, i]);
                }
            }

            // The caller's three variables are pointed at copies of the new arrays. The arrays
            // they referred to before are not modified.
            val0 = (float[,])out0Dat.Clone();
            val1 = (float[,])out1Dat.Clone();
            val2 = (float[,])out2Dat.Clone();

        }


        /// <summary>
        /// 線形補間法による座標変換をおこないます。
        /// </summary>
        /// <param name="val0">XYZ色空間で行う時は、X成分(Red成分)</param>
        /// <param name="val1">XYZ色空間で行う時は、Y成分(Green成分)</param>
        /// <param name="val2">XYZ色空間で行う時は、Z成分(Blue成分)</param>
        /// <param name="maxLumi">Y成分で一番明るい時の明るさ</param>
        /// <param name="image2Width">変換後画像幅</param>
        /// <param name="image2Height">変換後画像高さ</param>
        /// <param name="IsXYZ2RGB">XYZ色空間をRGB色空間に変換して補正するかどうか</param>
        public static void Bilinear(
          ref float[,] val0,
          ref float[,] val1,
          ref float[,] val2,
          ref double maxLumi,
          int image2Width, int image2Height, bool IsXYZ2RGB)
        {
            // 1つめの画像のサイズを取得する
            int image1Height = val0.GetLength(0);
            int image1Width = val0.GetLength(1);

            double zoomFactorX = image2Width / (double)image1Width;
            double zoomFactorY = image2Height / (double)image1Height;


            float[,] out0Dat = new float[image2Height, image2Width];
            float[,] out1Dat = new float[image2Height, image2Width];
            float[,] out2Dat = new float[image2Height, image2Width];


            double[] outv = new double[3];
            // Reset so that maxLumi holds the largest middle-channel output of this pass only.
            maxLumi = 0;
            for (int j = 0; j < image2Height; j++)
            {
                for (int i = 0; i < image2Width; i++)
                {
                    int xx = (int)(i / zoomFactorX);
                    int yy = (int)(j / zoomFactorY);

                    int msx = xx;
                    int msy = yy;

                    // Only positions that have a right-hand column and a lower row are blended.
                    // The last source column and last source row copy the top-left sample of each
                    // channel in the else branch.
                    if (xx < (image1Width - 1) && (yy < image1Height - 1))
                    {
                        double x = (i / zoomFactorX) - xx;
                        double y = (j / zoomFactorY) - yy;
                        double[,] s = new double[3, 4];

                        // In XYZ mode the four corners are converted to RGB with XYZ2RGBm, each
                        // RGB channel is blended with the same weights, and the blended triple is
                        // mapped back with RGB2XYZm.
                        if (IsXYZ2RGB)
                        {
                            // s[c, k] holds channel c at corner k. Corners are ordered top-left,
                            // right, below, below-right, matching the weight order used in outv.
                            s[0, 0] = val0[yy, xx] * XYZ2RGBm[0, 0] + val1[yy, xx] * XYZ2RGBm[0, 1] + val2[yy, xx] * XYZ2RGBm[0, 2];
                            s[0, 1] = val0[yy, xx + 1] * XYZ2RGBm[0, 0] + val1[yy, xx + 1] * XYZ2RGBm[0, 1] + val2[yy, xx + 1] * XYZ2RGBm[0, 2];
                            s[0, 2] = val0[yy + 1, xx] * XYZ2RGBm[0, 0] + val1[yy + 1, xx] * XYZ2RGBm[0, 1] + val2[yy + 1, xx] * XYZ2RGBm[0, 2];
                            s[0, 3] = val0[yy + 1, xx + 1] * XYZ2RGBm[0, 0] + val1[yy + 1, xx + 1] * XYZ2RGBm[0, 1] + val2[yy + 1, xx + 1] * XYZ2RGBm[0, 2];

                            s[1, 0] = val0[yy, xx] * XYZ2RGBm[1, 0] + val1[yy, xx] * XYZ2RGBm[1, 1] + val2[yy, xx] * XYZ2RGBm[1, 2];
                            s[1, 1] = val0[yy, xx + 1] * XYZ2RGBm[1, 0] + val1[yy, xx + 1] * XYZ2RGBm[1, 1] + val2[yy, xx + 1] * XYZ2RGBm[1, 2];
                            s[1, 2] = val0[yy + 1, xx] * XYZ2RGBm[1, 0] + val1[yy + 1, xx] * XYZ2RGBm[1, 1] + val2[yy + 1, xx] * XYZ2RGBm[1, 2];
                            s[1, 3] = val0[yy + 1, xx + 1] * XYZ2RGBm[1, 0] + val1[yy + 1, xx + 1] * XYZ2RGBm[1, 1] + val2[yy + 1, xx + 1] * XYZ2RGBm[1, 2];

                            s[2, 0] = val0[yy, xx] * XYZ2RGBm[2, 0] + val1[yy, xx] * XYZ2RGBm[2, 1] + val2[yy, xx] * XYZ2RGBm[2, 2];
                            s[2, 1] = val0[yy, xx + 1] * XYZ2RGBm[2, 0] + val1[yy, xx + 1] * XYZ2RGBm[2, 1] + val2[yy, xx + 1] * XYZ2RGBm[2, 2];
                            s[2, 2] = val0[yy + 1, xx] * XYZ2RGBm[2, 0] + val1[yy + 1, xx] * XYZ2RGBm[2, 1] + val2[yy + 1, xx] * XYZ2RGBm[2, 2];
                            s[2, 3] = val0[yy + 1, xx + 1] * XYZ2RGBm[2, 0] + val1[yy + 1, xx + 1] * XYZ2RGBm[2, 1] + val2[yy + 1, xx + 1] * XYZ2RGBm[2, 2];

                            outv[0] = (1 - x) * (1 - y) * s[0, 0] + x * (1 - y) * s[0, 1] + (1 - x) * y * s[0, 2] + x * y * s[0, 3];
                            outv[1] = (1 - x) * (1 - y) * s[1, 0] + x * (1 - y) * s[1, 1] + (1 - x) * y * s[1, 2] + x * y * s[1, 3];
                            outv[2] = (1 - x) * (1 - y) * s[2, 0] + x * (1 - y) * s[2, 1] + (1 - x) * y * s[2, 2] + x * y * s[2, 3];


                            out0Dat[j, i] = (float)(outv[0] * RGB2XYZm[0, 0] + outv[1] * RGB2XYZm[0, 1] + outv[2] * RGB2XYZm[0, 2]);
                            out1Dat[j, i] = (float)(outv[0] * RGB2XYZm[1, 0] + outv[1] * RGB2XYZm[1, 1] + outv[2] * RGB2XYZm[1, 2]);
                            out2Dat[j, i] = (float)(outv[0] * RGB2XYZm[2, 0] + outv[1] * RGB2XYZm[2, 1] + outv[2] * RGB2XYZm[2, 2]);
                        }
                        else
                        {
                            s[0, 0] = val0[yy, xx];
                            s[0, 1] = val0[yy, xx + 1];
                            s[0, 2] = val0[yy + 1, xx];
                            s[0, 3] = val0[yy + 1, xx + 1];

                            s[1, 0] = val1[yy, xx];
                            s[1, 1] = val1[yy, xx + 1];
                            s[1, 2] = val1[yy + 1, xx];
                            s[1, 3] = val1[yy + 1, xx + 1];

                            s[2, 0] = val2[yy, xx];
                            s[2, 1] = val2[yy, xx + 1];
                            s[2, 2] = val2[yy + 1, xx];
                            s[2, 3] = val2[yy + 1, xx + 1];

                            // Without conversion each input channel is blended on its own with the
                            // shared weights x and y.
                            out0Dat[j, i] = (float)((1 - x) * (1 - y) * s[0, 0] + x * (1 - y) * s[0, 1] + (1 - x) * y * s[0, 2] + x * y * s[0, 3]);
                            out1Dat[j, i] = (float)((1 - x) * (1 - y) * s[1, 0] + x * (1 - y) * s[1, 1] + (1 - x) * y * s[1, 2] + x * y * s[1, 3]);
                            out2Dat[j, i] = (float)((1 - x) * (1 - y) * s[2, 0] + x * (1 - y) * s[2, 1] + (1 - x) * y * s[2, 2] + x * y * s[2, 3]);
                        }
                    }
                    else
                    {
                        // Edge positions take the three channels from the same top-left source
                        // sample, without blending.
                        out0Dat[j, i] = val0[msy, msx];
                        out1Dat[j, i] = val1[msy, msx];
                        out2Dat[j, i] = val2[msy, msx];

                    }

                    maxLumi = Math.Max(maxLumi, out1Dat[j, i]);
                }
            }

            val0 = (float[,])out0Dat.Clone();
            val1 = (float[,])out1Dat.Clone();
            val2 = (float[,])out2Dat.Clone();

        }

        /// <summary>
        /// 三次畳み込みによる座標変換をおこないます
        /// </summary>
        /// <param name="val0">XYZ色空間で行う時は、X成分(Red成分)</param>
        /// <param name="val1">XYZ色空間で行う時は、Y成分(Green成分)</param>
        /// <param name="val2">XYZ色空間で行う時は、Z成分(Blue成分)</param>
        /// <param name="maxLumi">Y成分で一番明るい時の明るさ</param>
        /// <param name="image2Width">変換後画像幅</param>
        /// <param name="image2Height">変換後画像高さ</param>
        /// <param name="IsXYZ2RGB">XYZ色空間をRGB色空間に変換して補正するかどうか</param>
        /// <param name="A">係数（標準は－0.5）</param>
        /// <param name="worker">進捗表示</param>
        public static void Bicubic(
        ref float[,] val0,
        ref float[,] val1,
        ref float[,] val2,
        ref double maxLumi,
        int image2Width, int image2Height, bool IsXYZ2RGB,
        double A = -0.5, BackgroundWorker worker = null)
        {

            double a = A;
            // The same kernel coefficients as the single-array Bicubic, derived from A.
            double[] u = new double[] { a + 3, a + 2, -a * 4, a * 8, a * 5 };

            // 1つめの画像のサイズを取得する
            int image1Height = val0.GetLength(0);
            int image1Width = val0.GetLength(1);

            double zoomFactorX = image2Width / (double)image1Width;
            double zoomFactorY = image2Height / (double)image1Height;


            float[,] out0Dat = new float[image2Height, image2Width];
            float[,] out1Dat = new float[image2Height, image2Width];
            float[,] out2Dat = new float[image2Height, image2Width];


            double[] outv = new double[3];
            double[] outv2 = new double[3];
            // Reset so that maxLumi reflects only this pass's middle-channel output.
            maxLumi = 0;
            for (int j = 0; j < image2Height; j++)
            {
                for (int i = 0; i < image2Width; i++)
                {
                    double xx = i / zoomFactorX;
                    double yy = j / zoomFactorY;


                    int ix = (int)xx;
                    int iy = (int)yy;

                    // Same 4×4 window bounds as the single-array Bicubic: convolution only where
                    // ix-1 to ix+2 and iy-1 to iy+2 all fit inside the source.
                    if (ix >= 1 && ix < image1Width - 2 && iy >= 1 && iy < image1Height - 2)
                    {

                        outv[0] = 0.0;
                        outv[1] = 0.0;
                        outv[2] = 0.0;

                        double dx, dy;

                        for (int m = -1; m <= 2; m++)
                        {
                            for (int n = -1; n <= 2; n++)
                            {
                                int mx = ix + m;
                                int my = iy + n;
                                dx = Math.Abs(mx - xx);
                                dy = Math.Abs(my - yy);

                                // uvw is the 2-D weight of this tap: the horizontal kernel value
                                // times the vertical one. It is shared by all three channels.
                                double uvw = 0.0;
                                if (dx <= 1)
                                {
                                    uvw = 1 - u[0] * (dx * dx) + u[1] * (dx * dx * dx);
                                }
                                else if (dx <= 2)
                                {
                                    uvw = u[2] + u[3] * dx - u[4] * (dx * dx) + a * (dx * dx * dx);
                                }
                                else
                                {
                                    continue;
                                }

                                if (dy <= 1)
                                {
                                    uvw *= 1 - u[0] * (dy * dy) + u[1] * (dy * dy * dy);
                                }
                                else if (dy <= 2)
                                {
                                    uvw *= u[2] + u[3] * dy - u[4] * (dy * dy) + a * (dy * dy * dy);
                                }
                                else
                                {
                                    continue;
                                }

                                // In XYZ mode each tap is converted to RGB before weighting. The
                                // sums and the negative clamp below therefore act on R, G and B,
                                // and only the clamped sums are mapped back to XYZ.
                                if (IsXYZ2RGB)
                                {
                                    outv2[0] = val0[my, mx] * XYZ2RGBm[0, 0] + val1[my, mx] * XYZ2RGBm[0, 1] + val2[my, mx] * XYZ2RGBm[0, 2];
                                    outv2[1] = val0[my, mx] * XYZ2RGBm[1, 0] + val1[my, mx] * XYZ2RGBm[1, 1] + val2[my, mx] * XYZ2RGBm[1, 2];
                                    outv2[2] = val0[my, mx] * XYZ2RGBm[2, 0] + val1[my, mx] * XYZ2RGBm[2, 1] + val2[my, mx] * XYZ2RGBm[2, 2];
                                    outv[0] += outv2[0] * uvw;
                                    outv[1] += outv2[1] * uvw;
                                    outv[2] += outv2[2] * uvw;
                                }
                                else
                                {
                                    outv[0] += val0[my, mx] * uvw;
                                    outv[1] += val1[my, mx] * uvw;
                                    outv[2] += val2[my, mx] * uvw;
                                }
                            }
                        }
                        // 三次畳み込み法では算出値がマイナスになることもあるので、0にする。
                        // XYZ値では負の値が入ると、ガンマ補正落下時に画像が破綻するので
                        outv[0] = outv[0] < 0 ? 0 : outv[0];
                        outv[1] = outv[1] < 0 ? 0 : outv[1];
                        outv[2] = outv[2] < 0 ? 0 : outv[2];

                        if (IsXYZ2RGB)
                        {
                            out0Dat[j, i] = (float)(outv[0] * RGB2XYZm[0, 0] + outv[1] * RGB2XYZm[0, 1] + outv[2] * RGB2XYZm[0, 2]);
                            out1Dat[j, i] = (float)(outv[0] * RGB2XYZm[1, 0] + outv[1] * RGB2XYZm[1, 1] + outv[2] * RGB2XYZm[1, 2]);
                            out2Dat[j, i] = (float)(outv[0] * RGB2XYZm[2, 0] + outv[1] * RGB2XYZm[2, 1] + outv[2] * RGB2XYZm[2, 2]);
                        }
                        else
                        {
                            // Without conversion the clamped sums are stored directly, one per
                            // channel.
                            out0Dat[j, i] = (float)outv[0];
                            out1Dat[j, i] = (float)outv[1];
                            out2Dat[j, i] = (float)outv[2];
                        }
                    }
                    else
                    {
                        // Border positions copy the truncated source sample of each channel
                        // unchanged.
                        out0Dat[j, i] = val0[(int)yy, (int)xx];
                        out1Dat[j, i] = val1[(int)yy, (int)xx];
                        out2Dat[j, i] = val2[(int)yy, (int)xx];
                    }
                    // Tracks the largest middle-channel value written by this pass, whichever
                    // branch produced it.
                    maxLumi = Math.Max(maxLumi, out1Dat[j, i]);
                }
                // After each finished output row the shared count grows by ProgressDif. A report
                // is sent whenever its truncated value is a multiple of 10: starting from 10 with
                // a step of about 0.103, roughly 98 rows take it to 20. Because the step is below
                // 1 when there are more than 90 rows in total, the same tens value is reported on
                // several consecutive rows. ReportProgress throws unless the worker has
                // WorkerReportsProgress set.
                if (worker != null)
                {
                    ProgressCnt = ProgressCnt + ProgressDif;
                    if ((int)(ProgressCnt) % 10 == 0)
                    {
                        worker.ReportProgress((int)(ProgressCnt), "");
                    }
                }
            }

            // The resized arrays replace the caller's variables through ref. The arrays they
            // referred to before are left unchanged.
            val0 = (float[,])out0Dat.Clone();
            val1 = (float[,])out1Dat.Clone();
            val2 = (float[,])out2Dat.Clone();

        }


        /// <summary>
        /// Three-channel Lanczos resize. It uses the same window, weights and weight-sum
        /// normalisation as the single-array Lanczos, applied to all three channels at each tap.
        /// Taps are optionally converted to RGB first, and the normalised result is mapped back to
        /// XYZ. The arrays are replaced through ref, and maxLumi ends as the largest middle-channel
        /// output.
        /// </summary>
        public static void Lanczos(ref float[,] val0,
            ref float[,] val1, ref float[,] val2, ref double maxLumi,
            int image2Width, int image2Height, bool IsXYZ2RGB, int N = 3)
        {
            // 1つめの画像のサイズを取得する
            int image1Height = val0.GetLength(0);
            int image1Width = val0.GetLength(1);

            double zoomFactorX = image2Width / (double)image1Width;
            double zoomFactorY = image2Height / (double)image1Height;

            int n2 = N;
            int n1 = (n2 - 1);


            float[,] out0Dat = new float[image2Height, image2Width];
            float[,] out1Dat = new float[image2Height, image2Width];
            float[,] out2Dat = new float[image2Height, image2Width];
            double[] outv = new double[3];
            double[] outv2 = new double[3];


            // Reset so that maxLumi covers this pass only.
            maxLumi = 0;
            for (int j = 0; j < image2Height; j++)
            {
                for (int i = 0; i < image2Width; i++)
                {
                    double xx = i / zoomFactorX;
                    double yy = j / zoomFactorY;


                    int ix = (int)xx;
                    int iy = (int)yy;

                    // With the default N = 3, only truncated positions from 2 to size-4 on both
                    // axes are filtered, which keeps taps ix-2 to ix+3 inside the source.
                    if (ix >= n1 && ix < image1Width - n2 && iy >= n1 && iy < image1Height - n2)
                    {

                        outv[0] = 0.0;
                        outv[1] = 0.0;
                        outv[2] = 0.0;

                        // The weights do not depend on the channel, so one sum, hx, normalises all
                        // three channels.
                        double hx = 0.0;

                        for (int cy = -n1; cy <= n2; cy++)
                        {
                            for (int cx = -n1; cx <= n2; cx++)
                            {
                                int mx = ix + cx;
                                int my = iy + cy;
                                double dx = Math.Abs(mx - xx);
                                double dy = Math.Abs(my - yy);

                                double topDx = 0;
                                // Zero distance takes the limit value 1 directly, avoiding the 0/0
                                // of the sinc ratio.
                                if (dx == 0)
                                {
                                    topDx = 1;
                                }
                                else if (dx < n2)
                                {
                                    // ここで求める
                                    // topDx = sin(pi * (dx)) * sin(pi * (dx / 3)) / ((pi * (dx)) * (pi * (dx / 3)))

                                    double tmpx = Math.PI * dx;
                                    topDx = Math.Sin(tmpx) * Math.Sin(tmpx / n2) / (tmpx * (tmpx / n2));
                                }
                                else
                                {
                                    continue;
                                }

                                // A zero vertical distance keeps the horizontal weight, since the
                                // vertical factor is 1 there.
                                if (dy != 0)
                                {
                                    if (dy < n2)
                                    {
                                        // ここで求める
                                        // topDy = sin(pi * (dy)) * sin(pi * (dy / 3)) / ((pi * (dy)) * (pi * (dy / 3)))
                                        double tmpy = Math.PI * dy;
                                        topDx *= Math.Sin(tmpy) * Math.Sin(tmpy / n2) / (tmpy * (tmpy / n2));
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }

                                // In XYZ mode each tap is converted to RGB with XYZ2RGBm before
                                // being weighted into the three RGB sums.
                                if (IsXYZ2RGB)
                                {
                                    outv2[0] = XYZ2RGBm[0, 0] * val0[my, mx] + XYZ2RGBm[0, 1] * val1[my, mx] + XYZ2RGBm[0, 2] * val2[my, mx];
                                    outv2[1] = XYZ2RGBm[1, 0] * val0[my, mx] + XYZ2RGBm[1, 1] * val1[my, mx] + XYZ2RGBm[1, 2] * val2[my, mx];
                                    outv2[2] = XYZ2RGBm[2, 0] * val0[my, mx] + XYZ2RGBm[2, 1] * val1[my, mx] + XYZ2RGBm[2, 2] * val2[my, mx];
                                    outv[0] += outv2[0] * topDx;
                                    outv[1] += outv2[1] * topDx;
                                    outv[2] += outv2[2] * topDx;
                                }
                                else
                                {
                                    outv[0] += val0[my, mx] * topDx;
                                    outv[1] += val1[my, mx] * topDx;
                                    outv[2] += val2[my, mx] * topDx;
                                }

                                hx += topDx;
                            }
                        }
                        // ヘッドルームによる補正
                        if (hx != 0)
                        {
                            // All three sums are divided by the same weight total, so their
                            // relative balance is kept while the overall level is normalised.
                            outv[0] /= hx;
                            outv[1] /= hx;
                            outv[2] /= hx;
                        }

                        // The normalised sums are mapped back to XYZ with RGB2XYZm only when they
                        // were built in RGB; otherwise they are stored as they are.
                        if (IsXYZ2RGB)
                        {
                            out0Dat[j, i] = (float)(outv[0] * RGB2XYZm[0, 0] + outv[1] * RGB2XYZm[0, 1] + outv[2] * RGB2XYZm[0, 2]);
                            out1Dat[j, i] = (float)(outv[0] * RGB2XYZm[1, 0] + outv[1] * RGB2XYZm[1, 1] + outv[2] * RGB2XYZm[1, 2]);
                            out2Dat[j, i] = (float)(outv[0] * RGB2XYZm[2, 0] + outv[1] * RGB2XYZm[2, 1] + outv[2] * RGB2XYZm[2, 2]);
                        }
                        else
                        {
                            out0Dat[j, i] = (float)outv[0];
                            out1Dat[j, i] = (float)outv[1];
                            out2Dat[j, i] = (float)outv[2];
                        }

                    }
                    else
                    {
                        // Outside the filter window's safe band, each channel copies the truncated
                        // source sample.
                        out0Dat[j, i] = val0[(int)yy, (int)xx];
                        out1Dat[j, i] = val1[(int)yy, (int)xx];
                        out2Dat[j, i] = val2[(int)yy, (int)xx];
                    }

                    // Taken after either branch, so border copies count toward maxLumi as well.
                    maxLumi = Math.Max(maxLumi, out1Dat[j, i]);

                }

            }
            // The caller's variables now refer to copies of the resized arrays, ready for the next
            // Gradually pass to read.
            val0 = (float[,])out0Dat.Clone();
            val1 = (float[,])out1Dat.Clone();
            val2 = (float[,])out2Dat.Clone();

        }

    }
}
