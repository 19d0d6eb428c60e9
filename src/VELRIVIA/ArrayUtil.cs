/*
 * Works on images held as double[,] arrays indexed [row, column]. There are scalar operations done
 * in place or into a new array, sum and mean, resizing by a weighted window around each output
 * pixel's source position, and a same-size 2D filter with a choice of edge handling. The resize
 * path calls bicubic_interpolation or bilinear_interpolation once per output pixel. Each of those
 * sums kernel weights from cubicfunc or linearfunc over a window and normalizes by the weight
 * total.
 */
namespace VELRIVIA
{
    using System;

    public class ArrayUtil
    {
        /// <summary>
        /// Edge handling for imfilter: mirror at the edge, repeat the edge value, or treat outside
        /// samples as zero.
        /// </summary>
        public enum FilterBoundary
        {
            Symmetric,
            Replicate,
            ZeroPadding
        }

        /// <summary>
        /// Kernel chosen by Resize; any value other than Bicubic takes the bilinear path.
        /// </summary>
        public enum Interpolation
        {
            Bicubic,
            Bilinear
        }

        /// <summary>
        /// Changes src1 in place and returns nothing; Multiply does the same with a product.
        /// </summary>
        public void Add(double[,] src1, double scaler)
        {
            for (int i = 0; i < src1.GetLength(0); i++)
            {
                for (int j = 0; j < src1.GetLength(1); j++)
                {
                    src1[i, j] += scaler;
                }
            }
        }

        public void Multiply(double[,] src, double scalar)
        {
            for (int i = 0; i < src.GetLength(0); i++)
            {
                for (int j = 0; j < src.GetLength(1); j++)
                {
                    src[i, j] *= scalar;
                }
            }
        }

        /// <summary>
        /// Scales each 2D array in the jagged array in place, in order; a null entry throws when
        /// its turn comes.
        /// </summary>
        public void Multiply(double[][,] src, double scalar)
        {
            for (var n = 0; n < src.Length; n++)
            {
                Multiply(src[n], scalar);
            }
        }

        /// <summary>
        /// Unlike Multiply, leaves src untouched and returns a new array of the same shape.
        /// </summary>
        public double[,] Times(double[,] src, double scalar)
        {
            double[,] answer = new double[src.GetLength(0), src.GetLength(1)];
            for (int i = 0; i < src.GetLength(0); i++)
            {
                for (int j = 0; j < src.GetLength(1); j++)
                {
                    answer[i, j] = src[i, j] * scalar;
                }
            }

            return answer;
        }

        public double Sum(double[,] src)
        {
            double answer = 0;
            for (int i = 0; i < src.GetLength(0); i++)
            {
                for (int j = 0; j < src.GetLength(1); j++)
                {
                    answer += src[i, j];
                }
            }

            return answer;
        }

        public double Mean(double[,] src)
        {
            // Length counts every element of a 2D array, so a 0 x n array gives 0/0 = NaN.
            return Sum(src) / src.Length;
        }

        public void Pow(double[,] src, double b)
        {
            for (int i = 0; i < src.GetLength(0); i++)
            {
                for (int j = 0; j < src.GetLength(1); j++)
                {
                    // Done in place; Math.Pow gives NaN for a negative base with a non-integer
                    // exponent.
                    src[i, j] = Math.Pow(src[i, j], b);
                }
            }
        }

        /// <summary>
        /// OpenCVのresizeを使わないで、拡大/縮小を行う
        /// </summary>
        /// <param name="data">データ</param>
        /// <param name="factor">比率</param>
        /// <param name="interpolation">補間方法 Bicubic / Bilinear</param>
        /// <returns>拡大縮小後</returns>
        public double[,] Resize(double[,] data, double factor, Interpolation interpolation)
        {
            // Sizes are truncated, so a 5 x 5 array resized by 0.5 becomes 2 x 2 and a factor
            // below 0.2 yields a zero dimension.
            int new_height = (int)(data.GetLength(0) * factor);
            int new_width = (int)(data.GetLength(1) * factor);
            return Resize(data, new_width, new_height, interpolation);
        }

        /// <summary>
        /// OpenCVのresizeを使わないで、拡大/縮小を行う
        /// </summary>
        /// <param name="data">データ</param>
        /// <param name="width">Wサイズ</param>
        /// <param name="height">Hサイズ</param>
        /// <param name="interpolation">補間方法 Bicubic / Bilinear</param>
        /// <returns>拡大縮小後</returns>
        public double[,] Resize(double[,] data, int width, int height, Interpolation interpolation)
        {
            double[,] dest = new double[height, width];
            // Scale is source size per output pixel: above 1 shrinks, below 1 enlarges; a zero
            // output width or height gives an empty result.
            double xscale = data.GetLength(1) / (double)width;
            double yscale = data.GetLength(0) / (double)height;
            if (interpolation == Interpolation.Bicubic)
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        double pixel = bicubic_interpolation(data, xscale, yscale, x, y);
                        // The cubic kernel has negative lobes that can push results below zero
                        // near sharp edges, so bicubic output is clamped at 0; bilinear weights
                        // are never negative and are not clamped.
                        dest[y, x] = pixel < 0 ? 0 : pixel;
                    }
                }
            }
            else
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        double pixel = bilinear_interpolation(data, xscale, yscale, x, y);
                        dest[y, x] = pixel;
                    }
                }
            }

            return dest;
        }

        /// <summary>
        /// Weights every source pixel in a window around the output pixel's source position with
        /// the cubic kernel in x and y, then divides by the total weight so that a constant input
        /// stays constant.
        /// </summary>
        private double bicubic_interpolation(double[,] data, double xscale, double yscale, int x, int y)
        {
            double px, py, xs, ys;
            double ry, rx, r, sum, temp;
            int xp, yp;
            int ylower, yupper, xlower, xupper;

            xs = xscale;
            // Enlarging keeps the kernel at one source pixel per unit; when shrinking, xs equals
            // xscale, which spreads the kernel over more source pixels so each output averages its
            // whole footprint.
            if (xs < 1)
            {
                xs = 1; // 縮小の場合は補完せず平均化のみ
            }
            // upper and lower data bounds for interpolation in the x direction
            xupper = (int)(2 * xs) * 2 + 1;
            // Maps the output pixel's center to source coordinates; for x = 3 and xscale 0.5 that
            // is 1.75.
            px = (x + 0.5) * xscale;
            // The window is centered on px with half-width xupper/2 (integer division), then
            // clamped to the array's column range; the y window below is built the same way.
            xlower = (int)(px - xupper / 2 + 0.5);
            xupper = (int)(px + xupper / 2 + 0.5);

            if (xlower < 0)
            {
                xlower = 0;
            }

            if (xupper > data.GetLength(1))
            {
                xupper = data.GetLength(1);
            }

            ys = yscale;
            if (ys < 1)
            {
                ys = 1; // 縮小の場合は平均化のみ
            }

            yupper = (int)(2 * ys) * 2 + 1;
            py = (y + 0.5) * yscale;
            ylower = (int)(py - yupper / 2 + 0.5);
            yupper = (int)(py + yupper / 2 + 0.5);

            if (ylower < 0)
            {
                ylower = 0;
            }

            if (yupper > data.GetLength(0))
            {
                yupper = data.GetLength(0);
            }

            sum = temp = 0.0;

            for (yp = ylower; yp < yupper; yp++)
            {
                // Distance from the source pixel center (yp + 0.5) to py, measured in kernel units
                // so the cubic reaches zero at 2 units.
                ry = cubicfunc((yp - py + 0.5) / ys);
                for (xp = xlower; xp < xupper; xp++)
                {
                    // find the distance from the point to interpolate to the
                    // current position
                    rx = cubicfunc((xp - px + 0.5) / xs);
                    r = rx * ry;
                    sum += r;
                    temp += r * data[yp, xp];
                }
            }

            // If no weight is positive, the raw sum is returned unnormalized.
            if (sum > 0)
            {
                temp /= sum;
            }
            return temp;
        }

        /// <summary>
        /// バイキュービック補完の重み 
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        private double cubicfunc(double t)
        {
            // Cubic convolution kernel with a = -0.5: 1 at t = 0, 0 at whole-number t, negative
            // between 1 and 2, and 0 from 2 on.
            double a = -0.5;
            if (t < 0)
            {
                t = -t;
            }

            if (t < 1)
            {
                return ((a + 2) * t - (a + 3)) * t * t + 1;
            }
            else if (t < 2)
            {
                return ((((t - 5) * t) + 8) * t - 4) * a;
            }
            else
            {
                return 0.0;
            }
        }

        /// <summary>
        /// バイリニア法を使う
        /// </summary>
        /// <param name="data"></param>
        /// <param name="xscale"></param>
        /// <param name="yscale"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private double bilinear_interpolation(double[,] data, double xscale, double yscale, int x, int y)
        {
            double px, py, xs, ys;
            double ry, rx, r, sum, temp;
            int xp, yp;
            int ylower, yupper, xlower, xupper;

            xs = xscale;
            if (xs < 1)
            {
                xs = 1; // 縮小の場合
            }

            // Example enlarging 4 to 8 columns: xscale 0.5, xs 1, window span 3. For x = 3, px =
            // 1.75 and columns 1 to 2 are used, with t = -0.25 and 0.75, giving weights 0.75 and
            // 0.25.
            xupper = (int)xs * 2 + 1;
            px = (x + 0.5) * xscale;
            xlower = (int)(px - xupper / 2 + 0.5);
            xupper = (int)(px + xupper / 2 + 0.5);
            if (xlower < 0)
            {
                xlower = 0;
            }

            if (xupper > data.GetLength(1))
            {
                xupper = data.GetLength(1);
            }

            ys = yscale;
            if (ys < 1)
            {
                ys = 1; // 縮小の場合
            }

            yupper = (int)ys * 2 + 1;
            py = (y + 0.5) * yscale;
            ylower = (int)(py - yupper / 2 + 0.5);
            yupper = (int)(py + yupper / 2 + 0.5);
            if (ylower < 0)
            {
                ylower = 0;
            }

            if (yupper > data.GetLength(0))
            {
                yupper = data.GetLength(0);
            }

            sum = temp = 0.0;

            for (yp = ylower; yp < yupper; yp++)
            {
                ry = linearfunc((yp - py + 0.5) / ys);
                for (xp = xlower; xp < xupper; xp++)
                {
                    rx = linearfunc((xp - px + 0.5) / xs);
                    r = rx * ry;
                    sum += r;
                    temp += r * data[yp, xp];
                }
            }

            // Normalizing by the weight sum keeps edges, where the window is clamped and loses
            // part of the kernel, on the same scale as the interior.
            if (sum > 0)
            {
                temp /= sum;
            }

            return temp;
        }

        /// <summary>
        /// バイリニア法の係数
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        private double linearfunc(double t)
        {
            if (t < 0)
            {
                t = -t;
            }

            if (t < 1)
            {
                // Tent weight: 1 at the center falling to 0 at one kernel unit, so only neighbours
                // closer than xs source pixels count.
                return 1 - t;
            }

            return 0.0;
        }

        /// <summary>
        /// フィルタリング
        /// </summary>
        /// <param name="data">データ</param>
        /// <param name="filter">フィルタ</param>
        /// <param name="boundary">境界の処理方法</param>
        /// <returns>画像</returns>
        public double[,] imfilter(double[,] data, double[,] filter, FilterBoundary boundary)
        {
            // Output is the same size as data. Each output value is the sum of filter[fltY, fltX]
            // times the data sample at that offset from the center, a correlation without flipping
            // the filter.
            var result = new double[data.GetLength(0), data.GetLength(1)]; //result画像

            //result画像内の点
            int resY = data.GetLength(0);
            int resX = data.GetLength(1);

            //フィルタのサイズ
            int fltH = filter.GetLength(0);
            int fltW = filter.GetLength(1);

            //フィルタの中心座標
            int fltCntY = filter.GetLength(0) / 2;
            // For even sizes the center rounds down, so a 4-wide filter covers offsets -2 to +1.
            int fltCntX = filter.GetLength(1) / 2;

            if (boundary == FilterBoundary.Symmetric)
            {
                double temp;
                for (int tarY = 0; tarY < resY; tarY++)
                {
                    for (int tarX = 0; tarX < resX; tarX++)
                    {
                        temp = 0.0;
                        for (int fltY = 0; fltY < fltH; fltY++)
                        {
                            int temY = tarY + fltY - fltCntY;
                            if (temY < 0)
                            {
                                // Mirrors around the edge including the edge pixel itself: -1
                                // becomes 0 and -2 becomes 1.
                                temY = (-temY) - 1;
                            }

                            // An odd count of whole image lengths means a reflected copy. Example
                            // with resY 5: index 5 becomes 5 - (0 + 1) = 4 and 6 becomes 3, while
                            // 10 wraps to 0 in a forward copy.
                            if ((temY / resY) % 2 == 1)
                            {
                                temY = resY - ((temY % resY) + 1);
                            }
                            else
                            {
                                temY %= resY;
                            }

                            for (int fltX = 0; fltX < fltW; fltX++)
                            {
                                int temX = tarX + fltX - fltCntX;
                                if (temX < 0)
                                {
                                    temX = (-temX) - 1;
                                }

                                if ((temX / resX) % 2 == 1)
                                {
                                    temX = resX - ((temX % resX) + 1);
                                }
                                else
                                {
                                    temX %= resX;
                                }

                                temp += (data[temY, temX] * filter[fltY, fltX]);
                            }
                        }

                        result[tarY, tarX] = temp;
                    }
                }
            }
            else if (boundary == FilterBoundary.Replicate)
            {
                for (int tarY = 0; tarY < resY; tarY++)
                {
                    for (int tarX = 0; tarX < resX; tarX++)
                    {
                        double temp = 0.0;
                        for (int fltY = 0; fltY < fltH; fltY++)
                        {
                            int temY = fltY - fltCntY + tarY;
                            if (temY < 0)
                            {
                                // Out-of-range rows and columns are clamped to the nearest edge,
                                // so the edge value repeats.
                                temY = 0;
                            }
                            else if (temY > resY - 1)
                            {
                                temY = resY - 1;
                            }

                            for (int fltX = 0; fltX < fltW; fltX++)
                            {
                                int temX = fltX - fltCntX + tarX;
                                if (temX < 0)
                                {
                                    temX = 0;
                                }
                                else if (temX > resX - 1)
                                {
                                    temX = resX - 1;
                                }

                                temp += (data[temY, temX] * filter[fltY, fltX]);
                            }
                        }

                        result[tarY, tarX] = temp;
                    }
                }
            }
            else
            {
                for (int tarY = 0; tarY < resY; tarY++)
                {
                    for (int tarX = 0; tarX < resX; tarX++)
                    {
                        double temp = 0.0;
                        for (int fltY = 0; fltY < fltH; fltY++)
                        {
                            int temY = fltY - fltCntY + tarY;
                            for (int fltX = 0; fltX < fltW; fltX++)
                            {
                                int temX = fltX - fltCntX + tarX;
                                // Samples outside the image are skipped, which counts them as 0;
                                // every boundary value other than Symmetric or Replicate takes
                                // this path.
                                if (((0 <= temY) && (temY <= resY - 1)) && ((0 <= temX) && (temX <= resX - 1)))
                                {
                                    temp += (data[temY, temX] * filter[fltY, fltX]);
                                }
                            }
                        }

                        result[tarY, tarX] = temp;
                    }
                }
            }

            return result;
        }
    }
}
