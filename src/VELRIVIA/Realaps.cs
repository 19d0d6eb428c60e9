/*
 * Converts HDR luminance images and XYZ colour images into brightness estimates and into
 * display-ready linear RGB, built on a wavelet split of log10 luminance into a low-frequency base
 * layer (Ac) and a detail layer (Nc). The AcNf overloads do that split through the DWT object:
 * they pad the image to even size, floor values at 1e-6, take log10, decompose, and reconstruct
 * the approximation and the details separately. The RealAppearance overloads scale the base layer
 * by a coefficient, add the details back, return to linear with 10^x and divide by a display
 * maximum. Colour conversion uses the XYZ2RGB matrix, and pixels outside the triangle of the three
 * primaries are moved onto its edge along the line toward the white point. InitArray must run
 * before AreaCheck, because it fills the three edge-line fields, and every conversion call
 * rewrites those shared fields.
 */
using System;

namespace VELRIVIA
{
   public class Realaps
    {
      
        /// <summary>
        /// Helper for whole-array arithmetic. wl2b, the single-plane RealAppearance and the
        /// remote-viewing RealAppearance use its Multiply, Add and Mean on coefficient planes.
        /// </summary>
        public readonly ArrayUtil Util = new ArrayUtil();

        // 輝度が0(アンダーフロー)の場合の置き換える値
        public readonly double YUnder = 1E-04;//0.0001

        // 標準白色のxy色度
        public readonly double[] D65White = { 0.31270, 0.32900, 0.3583 };

        // 標準赤色のxy色度
        private double[] D65Red = { 0.6400, 0.3300, 0.0300 };

        // 標準緑色のxy色度
        private double[] D65Green = { 0.3000, 0.6000, 0.1000 };

        // 標準青色のxy色度
        private double[] D65Blue = { 0.1500, 0.0600, 0.7900 };

        // 標準赤色と標準緑色の直線
        private double[] D65RGline = new double[2];

        // 標準緑色と標準青色の直線
        private double[] D65GBline = new double[2];

        // 標準青色と標準赤色の直線
        private double[] D65BRline = new double[2];

        private double[] YsxsyUnder = { double.NegativeInfinity, double.NegativeInfinity, double.NegativeInfinity };

        // XYZ→RGB変換行列
        private double[,] XYZ2RGB = {
                    { 3.24096637658435,-1.53737885234726,-0.498611723228325},
                    {-0.969242037979635, 1.87596526849091,0.041555768342051},
                    { 0.0556295671173938 ,-0.203976940895256 ,1.05697169944220 },
                };


        /// <summary>
        /// DWT(離散ウェーブレット変換)クラスのインスタンスを保持するフィールド 
        /// </summary>
        private Wavelet.DiscreteWavelet.DiscreteWaveletTransform DWT;


        /// <summary>
        /// Leaves DWT null, so every path that decomposes an image (AcNf, Brightness, Lm2Br, the
        /// RealAppearance overloads) needs an instance built with the other constructor.
        /// </summary>
        public Realaps() { }


        /// <summary>
        /// Stores the transform that every AcNf and wl2b call uses for Decomposition and
        /// Reconstruction.
        /// </summary>
        public Realaps(Wavelet.DiscreteWavelet.DiscreteWaveletTransform dwt) 
        {
            DWT = dwt;
        } 


        /// <summary>
        /// HDR画像の輝度から明るさを求める
        /// </summary>
        /// <param name="lm">HDR画像の輝度値</param>
        /// <returns>明るさ</returns>
        public double[,] Brightness(float[,] lm)
        {
            // Inputs at or below zero become 1e-6 here, before the log step inside AcNf.
            double[,] escaped = EscapeZero(lm);
            // The number of decomposition levels comes from BrDecLevel of this array, the floor of
            // log2 of its shorter side.
            var acNc = AcNf(escaped);
            double[,] Ac = acNc.Item1;
            double[,] Nc = acNc.Item2;
            // Both layers come from the same even-padded array, so they have the same shape and
            // ac2nb's size check passes.
            return ac2nb(Ac, Nc);
        }


        /// <summary>
        /// Ac成分とNc成分から明るさを求める
        /// </summary>
        /// <param name="A">Ac成分（低周波成分）</param>
        /// <param name="C">Nc成分（高周波成分）</param>
        /// <returns>明るさ（サイズが合わない場合はnull）</returns>
        public double[,] ac2nb(double[,] A, double[,] C)
        {
            // Missing or mismatched inputs give null instead of an exception, so callers must
            // check the result.
            if (A == null || C == null) return null;
            if (A.GetLength(0) != C.GetLength(0) || A.GetLength(1) != C.GetLength(1)) return null;
            double[,] result = new double[A.GetLength(0), A.GetLength(1)];
            double ac, nc;
            for (int i = 0; i < A.GetLength(0); i++)
            {
                for (int j = 0; j < A.GetLength(1); j++)
                {
                    ac = A[i, j];
                    nc = C[i, j];
                    // Per-pixel weighted sum of the two log-domain layers plus a constant. For
                    // example, ac = 2 and nc = 0.1 give 4.635 + 2.99 + 0.2484 = 7.8734.
                    result[i, j] = 4.635 + 1.495 * ac + 2.484 * nc;
                }
            }
            return result;
        }


        /// <summary>
        /// LRGBをsRGBガンマ補正して8bitに変換する
        /// </summary>
        /// <param name="cra">LRGB(配列の長さ3 RGBが配列左側）</param>
        /// <returns>8bitのRGB</returns>
        private byte[][,] ToByteCRA(double[][,] cra)
        {
            // Rejects null and any count of planes other than three with the same exception type.
            if (cra == null) throw new System.ArgumentOutOfRangeException();
            if (cra.Length != 3) { throw new System.ArgumentOutOfRangeException(); }
            // Each output plane is sized from its own input plane, so this check and the
            // allocation below work plane by plane.
            if ((cra[0].GetLength(0) != cra[1].GetLength(0) && cra[1].GetLength(0) != cra[2].GetLength(0)) || (cra[0].GetLength(1) != cra[1].GetLength(1) && cra[1].GetLength(1) != cra[2].GetLength(1))) throw new System.ArgumentOutOfRangeException();
            double value;
            var output = new byte[cra.Length][,];
            for (int i = 0; i < output.Length; i++)
            {
                output[i] = new byte[cra[i].GetLength(0), cra[i].GetLength(1)];
                for (int j = 0; j < output[i].GetLength(0); j++)
                {
                    for (int k = 0; k < output[i].GetLength(1); k++)
                    {
                        // Encodes the linear value, then scales it to 0–255. For example, 0.5
                        // becomes about 0.7354, then 187.5.
                        value = SRGBGammaCorrection(cra[i][j, k]) * 255d;
                        // Clamps to 0–255 before the cast, and the cast truncates, so 187.5 is
                        // stored as 187.
                        output[i][j, k] = (byte)Math.Max(Math.Min(value, 255d), 0d);
                    }
                }
            }
            return output;
        }


        /// <summary>
        /// 輝度をガンマ補正して8bitに変換する
        /// </summary>
        /// <param name="ra">輝度</param>
        /// <param name="gamma">ガンマ</param>
        /// <returns>8bitの輝度</returns>
        private byte[,] ToByteRA(double[,] ra, double gamma)
        {
            // A gamma below 0.0001 is rejected so that 1/gamma stays bounded.
            if (gamma < 0.0001) throw new System.ArgumentOutOfRangeException();
            double invGamma = 1d / gamma;
            double value;
            var output = new byte[ra.GetLength(0), ra.GetLength(1)];
            for (int i = 0; i < output.GetLength(0); i++)
            {
                for (int j = 0; j < output.GetLength(1); j++)
                {
                    // Raises the value to 1/gamma and scales it. For example, gamma 2.2 and a
                    // value of 0.5 give 0.5^0.4545 ≈ 0.7297, then 186.1, which is stored as 186.
                    value = Math.Pow(ra[i, j], invGamma) * 255d;
                    output[i, j] = (byte)Math.Max(Math.Min(value, 255d), 0d);
                }
            }
            return output;
        }


        /// <summary>
        /// sRGB規格のガンマ補正を行う
        /// </summary>
        /// <param name="value">リニア値</param>
        /// <returns>ガンマ補正した値</returns>
        private double SRGBGammaCorrection(double value)
        {
            // Values at or below the threshold take the linear segment. For example, 0.002 becomes
            // 0.02584.
            if (value <= 0.0031308)
            {
                return value * 12.92;
            }
            // Power segment of the curve. An input of 1 gives exactly 1.055 − 0.055 = 1.
            return 1.055 * Math.Pow(value, 1.0 / 2.4) - 0.055;
        }


        /// <summary>
        /// 行数・列数が偶数になるように端の値を複製して拡張する
        /// </summary>
        /// <param name="array">元の配列</param>
        /// <returns>拡張した配列</returns>
        private double[,] EvenExpand(double[,] array)
        {
            // Rounds each dimension up to the next even number, so 5×7 becomes 6×8 and 6×8 stays
            // 6×8. The decomposition gets even sizes this way.
            int v = array.GetLength(0);
            int h = array.GetLength(1);
            if (v % 2 == 1) { v++; }
            if (h % 2 == 1) { h++; }
            double[,] output = new double[v, h];
            for (int i = 0; i < array.GetLength(0); i++)
            {
                for (int j = 0; j < array.GetLength(1); j++)
                {
                    output[i, j] = array[i, j];
                }
            }
            // The new last column is filled first, and only over the original rows, by copying the
            // column to its left.
            for (int j = array.GetLength(1); j < output.GetLength(1); j++)
            {
                for (int i = 0; i < array.GetLength(0); i++)
                {
                    output[i, j] = output[i, j - 1];
                }
            }
            // The new bottom row then copies the full row above it, including the column just
            // added, so the corner cell also gets a value. Reversing the two loops would leave the
            // corner at zero.
            for (int i = array.GetLength(0); i < output.GetLength(0); i++)
            {
                for (int j = 0; j < output.GetLength(1); j++)
                {
                    output[i, j] = output[i - 1, j];
                }
            }
            return output;
        }


        /// <summary>
        /// 0以下の値を置き換えて常用対数をとる
        /// </summary>
        /// <param name="array">元の配列</param>
        /// <returns>常用対数の配列</returns>
        private double[,] EscapeInfinityLog10(double[,] array)
        {
            // The floor of 1e-6 makes every non-positive input map to log10 = −6 instead of
            // −infinity.
            double escape = 1e-06;
            double value;
            double[,] output = new double[array.GetLength(0), array.GetLength(1)];
            for (int i = 0; i < array.GetLength(0); i++)
            {
                for (int j = 0; j < array.GetLength(1); j++)
                {
                    // NaN also fails the > 0 test, so NaN inputs become 1e-6 and then −6.
                    value = array[i, j] > 0d ? array[i, j] : escape;
                    output[i, j] = Math.Log10(value);
                }
            }
            return output;
        }


        /// <summary>
        /// 0以下の値を置き換えて常用対数をとる
        /// </summary>
        /// <param name="array">元の配列</param>
        /// <returns>常用対数の配列</returns>
        private double[] EscapeInfinityLog10(double[] array)
        {
            // One-dimensional form used by the remote-viewing RealAppearance on a single converted
            // colour triple, with the same floor of 1e-6 (−6 after the log).
            double escape = 1e-06;
            double value;
            double[] output = new double[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                value = array[i] > 0d ? array[i] : escape;
                output[i] = Math.Log10(value);
            }
            return output;
        }


        /// <summary>
        /// 0以下の値を微小な値に置き換える
        /// </summary>
        /// <param name="array">元の配列</param>
        /// <returns>置き換えた配列</returns>
        private double[,] EscapeZero(double[,] array)
        {
            // Same floor as the log helpers, but without the log. Values stay linear and are only
            // kept strictly positive.
            double escape = 1e-06;
            double[,] output = new double[array.GetLength(0), array.GetLength(1)];
            for (int i = 0; i < array.GetLength(0); i++)
            {
                for (int j = 0; j < array.GetLength(1); j++)
                {
                    output[i, j] = array[i, j] > 0d ? array[i, j] : escape;
                }
            }
            return output;
        }


        /// <summary>
        /// 0以下の値を微小な値に置き換える
        /// </summary>
        /// <param name="array">元の配列</param>
        /// <returns>置き換えた配列</returns>
        private double[,] EscapeZero(float[,] array)
        {
            double escape = 1e-06;
            double[,] output = new double[array.GetLength(0), array.GetLength(1)];
            for (int i = 0; i < array.GetLength(0); i++)
            {
                for (int j = 0; j < array.GetLength(1); j++)
                {
                    // Compares in float and widens to double, so the output always has double
                    // precision.
                    output[i, j] = array[i, j] > 0f ? array[i, j] : escape;
                }
            }
            return output;
        }


        /// <summary>
        /// HDR画像から明度を求める
        /// </summary>
        /// <param name="lm">HDR画像の輝度値</param>
        /// <returns>明度</returns>
        public double[,] Lm2Br(double[,] lm) 
        {
            // The level count comes from the unpadded size. wl2b caps it at 11.
            return  wl2b(lm, BrDecLevel(lm));
        }


        /// <summary>
        /// Ac、Ncから明度を求める
        /// </summary>
        /// <param name="K">HDR画像の輝度</param>
        /// <param name="L">レベル</param>
        /// <returns></returns>
        private double[,] wl2b(double[,] K, int L) 
        {
            // The weights are indexed as follows: w[0] is an additive offset, w[1] scales the
            // base, and w[2 + i] scales detail level i. The table has room for 11 detail levels,
            // which is a 2048-pixel short side; a larger image is decomposed to 11 levels.
            double[] w = { 4.653434779, 1.430639643, 4.128975321, 3.857287707, 3.655009241, 3.313641191, 3.816088384, 3.208502381, 3.050865954, 2.973450059, 2.919884016, 2.436252246, 2.430870067 };
            // Pads to even size and floors non-positive values before the log, so the transform
            // sees only finite log10 values.
            double[,] K1 = EscapeInfinityLog10(EvenExpand(K));
            // w.Length − 2 is 11, the number of detail weights, so the index w[i + 2] below always
            // exists.
            var decompose1 = DWT.Decomposition(K1, Math.Min(L, w.Length - 2));
            double[,] Ac = decompose1.Item1;
            double[][][,] Nc = decompose1.Item2;
            // Weights the approximation (base) coefficients by w[1]. The detail levels get their
            // own weights in the loop below.
            Util.Multiply(Ac, w[1]);
            // Nc[i] holds the sub-bands of level i. Every sub-band of that level gets the same
            // weight w[i + 2].
            for (int i = 0; i < Nc.Length; i++)
            {
                for (int j = 0; j < Nc[i].Length; j++)
                    Util.Multiply(Nc[i][j], w[i + 2]);
            }
            // Reconstructs from the weighted coefficients, then adds the offset w[0]. The result
            // stays in the log10 domain and has the even-padded size.
            Ac = DWT.Reconstruction(Ac, Nc);
            Util.Add(Ac, w[0]);
            return Ac;
        }

        /// <summary>
        /// 最大輝度を求める
        /// </summary>
        /// <param name="lm">HDR画像}の輝度値</param>
        /// <returns>最大輝度</returns>
        public double Lm2Max(float[,] lm)
        {
            int x = lm.GetLength(1);
            int y = lm.GetLength(0);
            // Starts from the first element, so an empty array throws IndexOutOfRangeException
            // instead of returning a value.
            double result = lm[0, 0];//比較に用いる要素
            for (int i = 0; i < y; i++)
            {
                for (int j = 0; j < x; j++)
                {
                    if (result < lm[i, j]) result = lm[i, j];
                }
            }
            return result;
        }


        /// <summary>
        /// XYZデータをLRGBデータにする
        /// </summary>
        /// <param name="xyz">Ｘ，Ｙ，Ｚのデータ（配列の次元は左側が[X,Y,Z],右が画像の画素数）</param>
        /// <param name="underflows">カラーになかったものを数える(配列の次元は左側が[X,Y,Z])</param>
        /// <returns>LRGBデータ(配列の次元は左側が[L,R,G,B],右が画像の画素数)</returns>
        public double[][,] Xyz2Lxy2Rgb(float[][,] xyz, out double[] underflows)
        {
            // Widens the three float planes to double and passes them to the double overload. All
            // three planes are assumed to have plane 0's size.
            int v = xyz[0].GetLength(0);
            int h = xyz[0].GetLength(1);
            var xyz2 = new double[3][,];
            xyz2[0] = new double[v, h];
            xyz2[1] = new double[v, h];
            xyz2[2] = new double[v, h];

            for (int i = 0; i < v; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    xyz2[0][i, j] = xyz[0][i, j];
                    xyz2[1][i, j] = xyz[1][i, j];
                    xyz2[2][i, j] = xyz[2][i, j];
                }
            }
            return Xyz2Lxy2Rgb(xyz2, out underflows);
        }


        /// <summary>
        /// Converts XYZ to linear RGB. In-gamut pixels go straight through the matrix. Pixels with
        /// a strongly negative component are converted to chromaticity, moved onto the primary
        /// triangle by AreaCheck and converted again. underflows returns, per channel, the fraction
        /// of pixels that were out of gamut.
        /// </summary>
        public double[][,] Xyz2Lxy2Rgb(double[][,] xyz, out double[] underflows)
        {
           
            //各種配列を初期化
            InitArray();
            //LRGB配列作成
            underflows = new double[] { 0, 0, 0 };
            int v = xyz[0].GetLength(0);
            int h = xyz[0].GetLength(1);
            var lrgb = new double[][,] {
                        new double[v,h],
                        new double[v,h],
                        new double[v,h],
                    };

            ProgressWorker.ProgWorker.Job.Init(5, xyz[0].GetLength(0), "XYZデータをLRGBデータに変換します", 0);

            //途中でそれぞれのｘ，ｙを確認するために宣言する．
            double yi = 0;
            double sxi = 0;
            double syi = 0;

            // Progress is counted in rows, and the loop reports each finished row at the end of
            // the outer loop.
            ProgressWorker.ProgWorker.Job.Init(5, v, "XYZデータをLRGBデータに変換します", 0);
            for (int i = 0; i < v; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    // Builds the pixel's [X, Y, Z] vector for matMult.
                    double[] xyz_ary = { xyz[0][i, j], xyz[1][i, j], xyz[2][i, j] };
                    //xyz2rgbをすると，色がカラーになかった場合マイナス値になる．so赤色の直線，緑色の直線，青色の直線を決めて<br>
                    //それぞれの直線を使って色がカラー内なのか外なのかを判定する．
                    double[] rgb = matMult(XYZ2RGB, xyz_ary);
                    // A slightly negative component, between −1 and 0, is treated as zero. For
                    // example, −0.3 becomes 0, but −1.2 stays negative, counts as an underflow and
                    // sends the pixel to the gamut-mapping branch.
                    rgb[0] = rgb[0] > -1.0d && rgb[0] < 0.0d ? 0.0d : rgb[0];
                    rgb[1] = rgb[1] > -1.0d && rgb[1] < 0.0d ? 0.0d : rgb[1];
                    rgb[2] = rgb[2] > -1.0d && rgb[2] < 0.0d ? 0.0d : rgb[2];
                    // Counts pixels per channel. These totals become fractions after the loop.
                    underflows[0] = rgb[0] < 0 ? underflows[0] + 1.0d : underflows[0];
                    underflows[1] = rgb[1] < 0 ? underflows[1] + 1.0d : underflows[1];
                    underflows[2] = rgb[2] < 0 ? underflows[2] + 1.0d : underflows[2];

                    // All three components are now non-negative, so the matrix result is used as
                    // it is.
                    if (rgb[0] >= 0.0d && rgb[1] >= 0.0d && rgb[2] >= 0.0d)
                    {
                        lrgb[0][i, j] = rgb[0];
                        lrgb[1][i, j] = rgb[1];
                        lrgb[2][i, j] = rgb[2];
                    }
                    else
                    {
                        // Chromaticity x = X/(X+Y+Z) and y = Y/(X+Y+Z), with Y kept as luminance.
                        // A zero sum has no chromaticity, so it falls back to the white point with
                        // luminance YUnder.
                        if ((xyz[0][i, j] + xyz[1][i, j] + xyz[2][i, j]) != 0)
                        {
                            yi = xyz[1][i, j];
                            sxi = xyz[0][i, j] / (xyz[0][i, j] + xyz[1][i, j] + xyz[2][i, j]);
                            syi = xyz[1][i, j] / (xyz[0][i, j] + xyz[1][i, j] + xyz[2][i, j]);
                        }
                        else
                        {
                            yi = YUnder;
                            sxi = D65White[0];
                            syi = D65White[1];
                        }
                        // Either leaves an inside point unchanged or moves x, y onto the nearest
                        // edge along the line toward white. An infinite luminance is also
                        // replaced.
                        AreaCheck(ref sxi, ref syi, ref yi);
                        // Rebuilds XYZ from x, y and Y: X = Y/y·x and Z = Y/y·(1 − x − y). For
                        // example, Y = 1 at the white point gives X ≈ 0.9505 and Z ≈ 1.0891.
                        xyz_ary[0] = (yi / syi) * sxi;
                        xyz_ary[1] = yi;
                        xyz_ary[2] = (yi / syi) * (1.0d - sxi - syi);

                        rgb = matMult(XYZ2RGB, xyz_ary);
                        // After the move onto the edge, any negative component left over is
                        // clamped to zero, not counted again.
                        rgb[0] = rgb[0] < 0.0d ? 0.0d : rgb[0];
                        rgb[1] = rgb[1] < 0.0d ? 0.0d : rgb[1];
                        rgb[2] = rgb[2] < 0.0d ? 0.0d : rgb[2];
                        lrgb[0][i, j] = rgb[0];
                        lrgb[1][i, j] = rgb[1];
                        lrgb[2][i, j] = rgb[2];


                    }

                }
                ProgressWorker.ProgWorker.Job.Report(i, "", 0);
            }
            // Turns the counts into fractions of the pixel count. For example, 50 of 10,000 pixels
            // gives 0.005. An empty image divides 0 by 0 and gives NaN.
            underflows[0] /= h * v;
            underflows[1] /= h * v;
            underflows[2] /= h * v;
            return lrgb;
        }

        /// <summary>
        /// Lxy色度からRGBを算出する
        /// </summary>
        /// <param name="lxy">Lxy色度</param>
        /// <returns>RGB</returns>
        public double[][,] Lxy2Rgb(double[][,] lxy)
        {
           
            //各種配列を初期化
            InitArray();
            //LRGB配列作成
            int v = lxy[0].GetLength(0);
            // The result planes take their size from the luminance plane, and the x and y planes
            // are assumed to match it.
            int h = lxy[0].GetLength(1);
            var lrgb = new double[][,] {
                        new double[v,h],
                        new double[v,h],
                        new double[v,h],
                    };

            double yi = 0;
            double sxi = 0;
            double syi = 0;

            for (int i = 0; i < v; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    yi = lxy[0][i, j];
                    sxi = lxy[1][i, j];
                    syi = lxy[2][i, j];

                    // Unlike Xyz2Lxy2Rgb, every pixel goes through AreaCheck, so in-gamut pixels
                    // are only checked and out-of-gamut ones are moved.
                    AreaCheck(ref sxi, ref syi, ref yi);
                    // Same xyY-to-XYZ formula as in Xyz2Lxy2Rgb, followed by clamping any
                    // remaining negative component to zero.
                    double[] xyz = { (yi / syi) * sxi, yi, (yi / syi) * (1.0d - sxi - syi) };
                    double[] rgb_ary = matMult(XYZ2RGB, xyz);
                    rgb_ary[0] = rgb_ary[0] < 0.0d ? 0.0d : rgb_ary[0];
                    rgb_ary[1] = rgb_ary[1] < 0.0d ? 0.0d : rgb_ary[1];
                    rgb_ary[2] = rgb_ary[2] < 0.0d ? 0.0d : rgb_ary[2];

                    lrgb[0][i, j] = rgb_ary[0];
                    lrgb[1][i, j] = rgb_ary[1];
                    lrgb[2][i, j] = rgb_ary[2];
                }
            }
            return lrgb;
        }

        /// <summary>
        /// XYZy座標でアンダーフロー対策のチェックする
        /// </summary>
        /// <param name="sxi">色度座標のx</param>
        /// <param name="syi">色度座標のy</param>
        /// <param name="yi">輝度</param>
        /// <returns>アンダーフローがなかったらtrue</returns>
        private bool AreaCheck(ref double sxi, ref double syi, ref double yi)
        {
            // An infinite luminance resets the whole pixel to white with luminance YUnder. NaN
            // does not match IsInfinity and is not replaced here.
            if (Double.IsInfinity(yi)) {
                sxi = D65White[0];
                syi = D65White[1];
                yi = YUnder;	
                return false;
            }
            // An infinite chromaticity is replaced by white, and the luminance is kept.
            if (Double.IsInfinity(sxi) || Double.IsInfinity(syi)) {
                sxi = D65White[0];
                syi = D65White[1];
                return false;
            }
            bool InnerFlag = true;
            //標準赤色と標準緑色の直線を使い，x,yから直線を上にいくかしたにいくか決める．その直線を使い判定する．
            if (syi > (D65RGline[0] * sxi + D65RGline[1])) {
                InnerFlag = false;
            }
            //標準緑色と標準青色の直線を使い，x,yから直線を上にいくかしたにいくか決める．その直線を使い判定する．
            else if (syi > (D65GBline[0] * sxi + D65GBline[1])) {
                InnerFlag = false;
            }
            //標準青色と標準赤色の直線を使い，x,yから直線を上にいくかしたにいくか決める．その直線を使い判定する．
            else if (syi < (D65BRline[0] * sxi + D65BRline[1])) {
                InnerFlag = false;
            }
            if (InnerFlag) {
                return true;
            }
            // The line through the point and the white point. The point is moved along this line,
            // so its hue direction relative to white is kept.
            double[] linearEquation = new double[2];
            getLinearEquation(sxi, syi, D65White[0], D65White[1], out linearEquation[0], out linearEquation[1]);//xとyぬ対する直線を求める．
            // Crosses that line with all three edge lines, extended without end. Only crossings
            // between white and the point are relevant.
            double[,] crossPoint = new double[3, 2];
            getCrossPoint(D65RGline[0], D65RGline[1], linearEquation[0], linearEquation[1], out crossPoint[0, 0], out crossPoint[0, 1]);
            getCrossPoint(D65GBline[0], D65GBline[1], linearEquation[0], linearEquation[1], out crossPoint[1, 0], out crossPoint[1, 1]);
            getCrossPoint(D65BRline[0], D65BRline[1], linearEquation[0], linearEquation[1], out crossPoint[2, 0], out crossPoint[2, 1]);
            // 1回目のxy座標からの2乗ノルムが一番小さいもの
            double[] distance = new double[3];
            // A crossing counts only if it lies in the box spanned by white and the original
            // point. Its score is then its squared distance from white. The value 200 marks a
            // rejected crossing and is larger than any squared distance inside the unit
            // chromaticity square.
            for (int i = 0; i < 3; i++) {
                //各交点が色度範囲内に収まっているか検知する．（色度範囲外だったらノルムに関係なく消去できるので対策している）
                if (checkInside(D65White[0], D65White[1], sxi, syi, crossPoint[i, 0], crossPoint[i, 1])) {
                    distance[i] = (D65White[0] - crossPoint[i, 0]) * (D65White[0] - crossPoint[i, 0]) + (D65White[1] - crossPoint[i, 1]) * (D65White[1] - crossPoint[i, 1]);
                }
                else {
                    distance[i] = 200.0d;
                }
            }
            //色度範囲内に留まっているかチェックする．	
            if (distance[0] >= 200.0d && distance[1] >= 200.0d && distance[2] >= 200.0d) {
                //2回目はxを変化しyは固定する
                for (int i = 0; i < 3; i++) {
                    distance[i] = (sxi - crossPoint[i, 0]) * (sxi - crossPoint[i, 0]) + (syi - crossPoint[i, 1]) * (syi - crossPoint[i, 1]);
                }
            }
            //標準白色からxyまでの線と交点のノルムを比較し，一番小さいノルムにする．その交点を使う．
            if (distance[0] < distance[1] && distance[0] < distance[2]) {
                sxi = crossPoint[0, 0];
                syi = crossPoint[0, 1];
            }
            else if (distance[1] < distance[0] && distance[1] < distance[2]) {
                sxi = crossPoint[1, 0];
                syi = crossPoint[1, 1];
            }
            else {
                sxi = crossPoint[2, 0];
                syi = crossPoint[2, 1];
            }
            // After a move the method still returns false. Both callers ignore the return value
            // and use only the updated ref arguments.
            return false;
        }

        /// <summary>
        /// １次方程式を求める(a,bが返ってくる．y=ax + b)
        /// </summary>
        /// <param name="x0">直線１のx</param>
        /// <param name="y0">直線１のy</param>
        /// <param name="x1">直線２のx</param>
        /// <param name="y1">直線２のy</param>
        /// <param name="a">y = ax + b</param>
        /// <param name="b">y = ax + b</param>
        private void getLinearEquation(double x0, double y0, double x1, double y1, out double a, out double b)
        {
			// Slope and intercept of the line through the two points. For a vertical line the
			// slope is infinite, so b becomes infinite as well, and a is reused to hold that
			// line's x value.
			a = (y0 - y1) / (x0 - x1) ;
			b = y1 - a * x1;
			if (Double.IsInfinity(b)) {
				a = x0;
			}
        }

        /// <summary>
        /// 直線ａと直線ｂの交点を求める
        /// </summary>
        /// <param name="a0">直線ａのｘの係数</param>
        /// <param name="b0">直線ａのｙの切片</param>
        /// <param name="a1">直線ｂのｘの係数</param>
        /// <param name="b1">直線ｂのｙの切片</param>
        /// <param name="x">交わったｘ</param>
        /// <param name="y">交わったｙ</param>
        /// <returns></returns>
        private void getCrossPoint(double a0, double b0, double a1, double b1, out double x, out double y)
        {
			// Follows getLinearEquation's convention: an infinite intercept means a is the x of a
			// vertical line, so the crossing is at that x on the other line.
			if (Double.IsInfinity(b0))
			{
				x = a0;
				y = a1 * x + b1;
				return;
			}
			if (Double.IsInfinity(b1))
			{
				x = a1;
				y = a0 * x + b0;
				return;
			}
			// The usual intersection of two lines of the form y = a·x + b. Parallel lines (a0 ==
			// a1) give an infinite or NaN x.
			x = (b1 - b0) / (a0 - a1);
			y = a0 * x + b0;
    	}


        /// <summary>
        /// ２つの点の中に、一つの点があるのか判定
        /// </summary>
        /// <param name="x0">１つ目のｘ</param>
        /// <param name="y0">１つ目のｙ</param>
        /// <param name="x1">２つ目のｘ</param>
        /// <param name="y1">２つ目のｙ</param>
        /// <param name="x">３つ目のｘ</param>
        /// <param name="y">３つ目のｙ</param>
        /// <returns>３つの点が２つの点の中に入っているのか判定</returns>
        private bool checkInside(double x0, double y0, double x1, double y1, double x, double y)
        {
            // The test uses only the box spanned by the two points and includes its edges, so a
            // crossing point on a box edge counts as inside.
            double minX = (x0 > x1) ? x1 : x0;
            double maxX = (x0 > x1) ? x0 : x1;
            double minY = (y0 > y1) ? y1 : y0;
            double maxY = (y0 > y1) ? y0 : y1;
            if (x >= minX && x <= maxX && y >= minY && y <= maxY) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 標準赤色と標準緑色の直線，標準緑色と標準青色の直線，標準青色と標準赤色の直線を求める
        /// </summary>
        private void InitArray()
        {
            // Edge lines from the primaries R(0.64, 0.33), G(0.30, 0.60) and B(0.15, 0.06). The
            // red-green line, for example, gets slope −0.27/0.34 ≈ −0.7941 and intercept ≈ 0.8382.
            // Each call writes the same values again.
            D65RGline[0] = (D65Red[1] - D65Green[1]) / (D65Red[0] - D65Green[0]);
            D65RGline[1] = D65Green[1] - ((D65Red[1] - D65Green[1]) / (D65Red[0] - D65Green[0])) * D65Green[0];

            D65GBline[0] = (D65Green[1] - D65Blue[1]) / (D65Green[0] - D65Blue[0]);
            D65GBline[1] = D65Blue[1] - ((D65Green[1] - D65Blue[1]) / (D65Green[0] - D65Blue[0])) * D65Blue[0];

            D65BRline[0] = (D65Blue[1] - D65Red[1]) / (D65Blue[0] - D65Red[0]);
            D65BRline[1] = D65Red[1] - ((D65Blue[1] - D65Red[1]) / (D65Blue[0] - D65Red[0])) * D65Red[0];
        }


        /// <summary>
        /// 行列の乗算
        /// </summary>
        /// <param name="matlix1">行列１</param>
        /// <param name="matlix2">行列２</param>
        /// <returns>行列１と行列２とを掛けた行列</returns>
        private double[] matMult(double[,] matlix1, double[] matlix2)
        {
			// Works only for a square matrix whose row count equals the vector length. Any other
			// size returns null, and only the first l columns are read.
			var l = matlix2.Length;
			if (l != matlix1.GetLength(0))
			{
				return null;
			}
			var result = new double[l];
			for (var i = 0; i < l; i++)
			{
				result[i] = 0;
				for (var j = 0; j < l; j++)
				{
					result[i] += matlix1[i, j] * matlix2[j];
				}
			}
			return result;
        }
        /// <summary>
        /// Lxy自度からXYZへの換算（xyの和hが1以上で使用NG）
        /// </summary>
        /// <param name="lxy">Lxy自度（要素数3）</param>
        /// <returns>XYZデータ（要素数3）</returns>
        public double[] Lxy2Xyz(double[] lxy)
        {
            // Expects the order [L, x, y]. The result is [X, Y, Z] with Y = L. A zero y gives an
            // infinite or NaN result.
            if (lxy.Length != 3) { throw new System.ArgumentException(); }
            return new double[] { (lxy[1] / lxy[2]) * lxy[0], lxy[0], ((1 - lxy[1] - lxy[2]) / lxy[2]) * lxy[0] };
        }

        /// <summary>
        /// Lxy自度からXYZへの換算（xyの和hが1以上で使用NG）
        /// </summary>
        /// <param name="l">輝度</param>
        /// <param name="x">Lxy自度のx</param>
        /// <param name="y">Lxy自度のy</param>
        /// <returns>XYZデータ（要素数3）</returns>
        public double[] Lxy2Xyz(double l, double x, double y)
        {
            // Same formula with separate arguments. For example, l = 1, x = 0.3127 and y = 0.329
            // give about [0.9505, 1, 1.0891].
            return new double[] { (x / y) * l, l, ((1 - x - y) / y) * l };
        }

        /// <summary>
        /// リアルアピアランスを使用してXYZ成分をLRGB成分に変換
        /// </summary>
        /// <param name="LRgb">配列の長さ”3”,配列は左から,LRGB成分の行列データ</param>
        /// <param name="Lmax">輝度の最大値</param>
        /// <param name="keisu">係数(1以上ならリアルアピアランス適応せず，元の行列をそのまま返す)</param>
        /// <returns></returns>
        public double[][,] RealAppearance(double[][,] LRgb,double Lmax, out double keisu)
        {
            //EscapeZeroにて膨大な数の配列になることを防いでいる。
            //Zの数が0に限りなく近づいても退避がするのは主にここ
            var LRGB = new double[LRgb.Length][,];
            // Floors every channel at 1e-6 first, so the luminance maximum below is positive and
            // the log steps stay finite.
            for (int i = 0; i < LRGB.Length; i++)
                LRGB[i] = EscapeZero(LRgb[i]);

            var Lm = new double[LRGB[0].GetLength(0), LRGB[0].GetLength(1)];
            
            double Lm_Max = 0;
            int[] Lm_ML = new int[2];
            
            for (int i = 0; i < Lm.GetLength(0); i++)
            {
                for (int j = 0; j < Lm.GetLength(1); j++)
                {
                    // Weighted sum of R, G and B into one luminance plane. The loop also records
                    // the position of its largest value, so Ac can be sampled at the brightest
                    // pixel.
                    Lm[i, j] = (0.2126) * LRGB[0][i, j] + (0.7152) * LRGB[1][i, j] + (0.0722) * LRGB[2][i, j];
                    if (Lm[i, j] > Lm_Max)
                    {
                        Lm_Max = Lm[i, j];
                        Lm_ML[0] = i;
                        Lm_ML[1] = j;
                    }
                }
            }

            var convertLRGB = new double[][,] {
                        new double[LRGB[0].GetLength(0),LRGB[0].GetLength(1)],
                        new double[LRGB[1].GetLength(0),LRGB[1].GetLength(1)],
                        new double[LRGB[2].GetLength(0),LRGB[2].GetLength(1)]
                    };

            //Lmのベース層低周波成分Acを推定 アクティブコントラスト
            //Lmのデイテール成分Ncを推定 ノーマルコントラスト

            var Ac_NcLm = AcNf(Lm);
            var Ac = Ac_NcLm.Item1;
            var Nc = Ac_NcLm.Item2;
            var Ac_Max = Ac[Lm_ML[0], Lm_ML[1]];

            //最大フロング判定内に入っている
            keisu = Math.Log10(Lmax / Lm_Max) / Ac_Max + 1;
            if (keisu < 1) {
                //キーポイント2：表示デバイスの最大輝度を使って心理物理量を変更する
                var LmAcNcs = AcNf(LRGB);
                for(int i=0;i<LmAcNcs.Length;i++)
                {
                    Ac = LmAcNcs[i].Item1;
                    Nc = LmAcNcs[i].Item2;
                    for (int j = 0; j < Ac.GetLength(0) && j < Nc.GetLength(0) && j < convertLRGB[i].GetLength(0); j++)
                    {
                        for (int k = 0; k < Ac.GetLength(1) && k < Nc.GetLength(1) && k < convertLRGB[i].GetLength(1); k++)
                        {
                            convertLRGB[i][j,k] = Math.Pow(10, (Ac[j,k] * keisu + Nc[j,k]));
                        }
                    }
                }
            }
            else
            {
                // Without compression, the output parameter is reported as exactly 1 and the
                // floored input is copied unchanged.
                keisu = 1.0f;
                for (int i = 0; i < convertLRGB.Length; i++)
                    for (int j = 0; j < convertLRGB[i].GetLength(0); j++)
                        for(int k=0; k< convertLRGB[i].GetLength(1); k++)
                        convertLRGB[i][j, k] = LRGB[i][j, k];
            }
           

            //キーポイント3：RGBをLmaxで割って最大値が1になるようにする。

            for (int i = 0; i < convertLRGB.Length; i++)
                for (int j = 0; j < convertLRGB[i].GetLength(0); j++)
                    for (int k = 0; k < convertLRGB[i].GetLength(1); k++)
                    convertLRGB[i][j, k] = convertLRGB[i][j, k] / Lmax;

            return convertLRGB;
        }

        /// <summary>
        /// リアルアピアランスを使用してLmax,ACの各成分からもLRGBを想定したガンマ補正したものを作成する
        /// </summary>
        /// <param name="ave">LRGB空間中のAc成分</param>
        /// <param name="con">LRGB空間中のNc成分</param>
        /// <param name="displayMaxLuminance">LRGB空間中のLmax成分</param>
        /// <param name="keisu">拡大係数</param>
        /// <param name="underflows"> アンダーフローの回数</param>
        /// <returns>リアルアピアランスを行ったRGB</returns>
        public double[][,] RealAppearance(double[][,] ave, double[][,] con, double displayMaxLuminance, double keisu, out double[] underflows)
        {
			//拡大係数
			if (keisu <= 0.0d) { throw new System.ArgumentOutOfRangeException(); }
			int vsize = ave[0].GetLength(0);
			int hsize = ave[0].GetLength(1);
			var hugePoint = new double[][,] {
						new double[vsize,hsize],
						new double[vsize,hsize],
						new double[vsize,hsize],
					};
			//RGB成分にしてきちんと出力する．
			for (int i = 0; i < ave.Length && i < hugePoint.Length; i++) {
                double[,] outPoint = hugePoint[i];
				for (int j = 0; j < ave[i].GetLength(0) && j < con[i].GetLength(0) && j < outPoint.GetLength(0); j++) {
					for (int k = 0; k < ave[i].GetLength(1) && k < con[i].GetLength(1) && k < outPoint.GetLength(1); k++) {
						// For example, base 3, keisu 0.5 and detail 0.2 give 10^1.7 ≈ 50.1.
						outPoint[j, k] = Math.Pow(10, ((ave[i][j,k] * keisu) + con[i][j,k]));
					}
				}
				hugePoint[i] = outPoint;

			}
			//RGB値からXYZ色空間に変換・・・・a
			var outputXYZ = Xyz2Lxy2Rgb(hugePoint, out underflows);
			for(int i=0;i<3;i++)
			{
                // Channel fractions below 0.001 (0.1 % of pixels) are reported as zero.
                underflows[i] = underflows[i] < 0.001 ? 0 : underflows[i];
			}
		
			//a参照
			for (int i = 0; i < vsize; i++) {
				for (int j = 0; j < hsize; j++) {
					// Divides by the display maximum so that the display peak maps to 1.
					outputXYZ[0][i,j] = outputXYZ[0][i,j] / displayMaxLuminance;
					outputXYZ[1][i,j] = outputXYZ[1][i,j] / displayMaxLuminance;
					outputXYZ[2][i,j] = outputXYZ[2][i,j] / displayMaxLuminance;
				}
			}
			return outputXYZ;
		}


        /// <summary>
        /// リアルアピアランスを使用してLmax,ACの各成分からもLRGBを想定した非ガンマ補正したものを作成する
        /// </summary>
        /// <param name="xyz">XYZの行列</param>
        /// <param name="displayMaxLuminance">LRGB空間中のLmax成分</param>
        /// <param name="keisu">拡大係数</param>
        /// <param name="underflows">アンダーフローの回数</param>
        /// <param name="blnProgWorkerJob">ProgWorkerに行数報告をするかどうか</param>
        /// <returns>RGB(配列の長さ3 RGBが配列左側）</returns>
        public double[][,] RealAppearance(float[][,] xyz, double displayMaxLuminance, double keisu, out double[] underflows, bool blnProgWorkerJob = true)
        {
			if (keisu <= 0.0d) { throw new System.ArgumentOutOfRangeException(); }
			// Decomposes X, Y and Z separately. The planes take Ac's even-padded size, so the
			// result can be one row or column larger than the input.
			var Lxyz = AcNf(xyz);
			int vsize = Lxyz[0].Item1.GetLength(0);
			int hsize = Lxyz[0].Item1.GetLength(1);
			var hugePoint = new double[][,] {
						new double[vsize,hsize],
						new double[vsize,hsize],
						new double[vsize,hsize],
					};
            double[,] inPoint_1, inPoint_2;
			//RGB成分にしてきちんと出力する．
			for (int i = 0; i < Lxyz.Length && i < hugePoint.Length; i++) {
                inPoint_1 = Lxyz[i].Item1;
                inPoint_2 = Lxyz[i].Item2;
                double[,] outPoint = hugePoint[i];
				for (int j = 0; j < inPoint_1.GetLength(0) && j < inPoint_2.GetLength(0) && j < outPoint.GetLength(0); j++) {
					for (int k = 0; k < inPoint_1.GetLength(1) && k < inPoint_2.GetLength(1) && k < outPoint.GetLength(1); k++) {
						outPoint[j,k] = Math.Pow(10, ((inPoint_1[j,k] * keisu) + inPoint_2[j,k]));
				
					}
                    // Reports the row index after each row. The count starts again at zero for
                    // each of the three planes.
                    if (blnProgWorkerJob) ProgressWorker.ProgWorker.Job.Report(j, "", 0);
				}
				hugePoint[i] = outPoint;

			}
			//RGB値からXYZ色空間に変換・・・・a
			var RGB = Xyz2Lxy2Rgb(hugePoint, out underflows);
			for(int i=0;i<3;i++)
			{
				underflows[i] = underflows[i] < 0.001 ? 0 : underflows[i];
			}
			//a参照
			for (int i = 0; i < vsize; i++) {
				for (int j = 0; j < hsize; j++) {
					RGB[0][i,j] = RGB[0][i,j] / displayMaxLuminance;
					RGB[1][i,j] = RGB[1][i,j] / displayMaxLuminance;
					RGB[2][i,j] = RGB[2][i,j] / displayMaxLuminance;
				}
			}
			return RGB;
		}


        /// <summary>
        /// リアルアピアランスを使用してLmax,ACの各成分をLRGBとして作成する
        /// </summary>
        /// <param name="LRgb">LRGBの行列</param>
        /// <param name="displayMaxLuminance">LRGB空間中のLmax成分</param>
        /// <param name="keisu">拡大係数</param>
        /// <param name="blnProgWorkerJob">ProgWorkerに行数報告をするかどうか</param>
        /// <returns>LRGB(配列の長さ3 RGBが配列左側）</returns>
        public double[][,] RealAppearance(double[][,] LRgb, double displayMaxLuminance, double keisu, bool blnProgWorkerJob = true)
        {
			if (keisu <= 0.0d) { throw new System.ArgumentOutOfRangeException(); }
            // Same recombination as the XYZ overload, but the channels are already linear RGB, so
            // there is no colour conversion and the division happens inside the inner loop.
            var LRGB = AcNf(LRgb);
            int vsize = LRGB[0].Item1.GetLength(0);
            int hsize = LRGB[0].Item1.GetLength(1);
            var hugePoint = new double[][,] {
						new double[vsize,hsize],
						new double[vsize,hsize],
						new double[vsize,hsize],
					};
            double[,] inPoint_1, inPoint_2;
            //RGB成分にしてきちんと出力する．
            for (int i = 0; i < LRGB.Length && i < hugePoint.Length; i++)
            {
                inPoint_1 = LRGB[i].Item1;
                inPoint_2 = LRGB[i].Item2;
                double[,] outPoint = hugePoint[i];
                for (int j = 0; j < inPoint_1.GetLength(0) && j < inPoint_2.GetLength(0) && j < outPoint.GetLength(0); j++)
                {
                    for (int k = 0; k < inPoint_1.GetLength(1) && k < inPoint_2.GetLength(1) && k < outPoint.GetLength(1); k++)
                    {
                        // For example, base 2, keisu 0.75, detail 0.1 and a display maximum of 100
                        // give 10^1.6 / 100 ≈ 0.398.
                        outPoint[j, k] = Math.Pow(10, ((inPoint_1[j, k] * keisu) + inPoint_2[j, k])) / displayMaxLuminance;
                    }
                    if (blnProgWorkerJob) ProgressWorker.ProgWorker.Job.Report(j, "", 0);
                }
                hugePoint[i] = outPoint;
            }
            return hugePoint;
        }


        /// <summary>
        /// リアルアピアランスを使用してLmaxの各成分をLRGBを想定した非ガンマ補正したものを作成する
        /// </summary>
        /// <param name="lm">len(j行k列)</param>
        /// <param name="criteriaLuminance">リアルアピアランス条件輝度</param>
        /// <param name="displayMaxLuminance">モニターの輝度</param>
        /// <param name="displayGamma">モニターのガンマ</param>
        /// <param name="correctionFactor">補正係数</param>
        /// <returns>リアルアピアランスを行ったLm成分</returns>
        public double[,] RealAppearance(double[,] lm, double criteriaLuminance, double displayMaxLuminance, double displayGamma, double correctionFactor)
        {
            if (criteriaLuminance <= 0.0001) throw new ArgumentOutOfRangeException();
            if (displayMaxLuminance <= 0.0001) throw new ArgumentOutOfRangeException();
            var AcNf_ = AcNf(lm);
            var Ac = AcNf_.Item1;
            var Nc = AcNf_.Item2;
            // Ratio of the log of the display maximum to the log of the criteria luminance, times
            // the correction factor. For example, 1 × log10(100)/log10(10,000) = 0.5 halves the
            // base layer. A ratio of 1 or more leaves the base unchanged.
            var mn = correctionFactor * Math.Log10(displayMaxLuminance) / Math.Log10(criteriaLuminance);
            if (mn < 1.0)
            {
                Util.Multiply(Ac, mn);
            }

            var clm = new double[Ac.GetLength(0), Ac.GetLength(1)];
            for (int i = 0; i < Ac.GetLength(0); i++)
            {
                for (int j = 0; j < Ac.GetLength(1); j++)
                {
                    // Adds base and detail in the log10 domain. Both come from the same split, so
                    // their shapes match.
                    clm[i, j] = Ac[i, j] + Nc[i, j];
                }

            }

            for (int i = 0; i < clm.GetLength(0); i++)
            {
                for (int j = 0; j < clm.GetLength(1); j++)
                {
                    // Back to linear, normalised so that the display maximum maps to 1.
                    clm[i, j] = Math.Pow(10, clm[i, j]) / displayMaxLuminance;
                }
            }

            return clm;
        }

        /// <summary>
        /// リアルアピアランスを使用したリモートビューイング
        /// </summary>
        /// <param name="rgb">RGB(配列の長さ3 RGBが配列左側）（リアルアピアランスを使用しないもの）</param>
        /// <param name="lxyBack">輝度x,yを含んだ背景の表面輝度の（要素数3）</param>
        /// <param name="lumiMax">輝度画像の最大輝度</param>
        /// <returns>リアルアピアランスを使用したリモートビューイングを行ったRGB</returns>
        public double[][,] RealAppearance(double[][,] rgb, double[] lxyBack, double lumiMax)
        {
			if (rgb.Length != 3) { throw new System.ArgumentException(); }
			if (lxyBack.Length != 3) { throw new System.ArgumentOutOfRangeException(); }
			var hugePoint_ = AcNf(rgb);
			double[,] hugePoint;
			for (int i = 0; i < hugePoint_.Length; i++) {
				hugePoint = hugePoint_[i].Item1;
				// Converts the background's L, x, y to RGB without clamping, takes log10 with the
				// 1e-6 floor, picks channel i and subtracts the mean of that channel's base layer.
				double baseLxyLog = EscapeInfinityLog10(Xyz2Rgb(Lxy2Xyz(lxyBack)))[i] - Util.Mean(hugePoint);
				// Shifts the base by half of that gap, so its mean moves halfway toward the
				// background level. For example, a background log of 2 and a base mean of 1 add
				// 0.5.
				Util.Add(hugePoint, baseLxyLog * 0.5);
			}
			var outPutLRGB = new double[hugePoint_.Length][,];
			double[,] inPoint_1, inPoint_2;
			for (int i = 0; i < hugePoint_.Length; i++) {
				inPoint_1 = hugePoint_[i].Item1;
				inPoint_2 = hugePoint_[i].Item2;
				double[,] outPoint = new double[inPoint_1.GetLength(0), inPoint_1.GetLength(1)];
		
				for (int j = 0; j < inPoint_1.GetLength(0) && j < inPoint_2.GetLength(0) && j < outPoint.GetLength(0); j++) {
					for (int k = 0; k < inPoint_1.GetLength(1) && k < inPoint_2.GetLength(1) && k < outPoint.GetLength(1); k++) {
						// Recombines the shifted base with the unchanged details and divides by
						// the image's maximum luminance.
						outPoint[j,k] = Math.Pow(10, inPoint_1[j,k] + inPoint_2[j,k]) / lumiMax;
					}
				}
				outPutLRGB[i] = outPoint;
			}
			return outPutLRGB;
        }

        /// <summary>
        /// XYZからベース層とデイテール成分を取り出す
        /// </summary>
        /// <param name="images">8bitXYZのY成分</param>
        /// <returns>ベース層と</returns>
        public System.Tuple<double[,], double[,]>[] AcNf(float[][,] images)
        {
            // Each plane is split on its own, with a level count from its own size.
            var output = new System.Tuple<double[,], double[,]>[images.Length];
           for(int i = 0; i < images.Length; i++) {
                output[i] = AcNf(images[i]);
            }
            return output;
        }

        /// <summary>
        /// XYZからベース層とデイテール成分を取り出す
        /// </summary>
        /// <param name="images">8bitXYZのY成分</param>
        /// <returns>ベース層と</returns>
        public System.Tuple<double[,], double[,]>[] AcNf(double[][,] images)
        {
            var output = new System.Tuple<double[,], double[,]>[images.Length];
            for(int i = 0; i < images.Length; i++) {
                output[i] = AcNf(images[i]);
            }
            return output;
        }

        /// <summary>
        /// HDR画像からベース層とデイテール成分を計算して求める
        /// </summary>
        /// <param name="K">HDR画像</param>
        /// <param name="L">レベル</param>
        /// <returns>ベース層とデイテール成分</returns>
        public System.Tuple<double[,], double[,]> AcNf(double[,] K, int L)
        {
            // Uses the given level count instead of one derived from the image size.
            return wl2b_ac_nf(K, L);
        }

        /// <summary>
        /// HDR画像からベース層とデイテール成分を計算して求める
        /// </summary>
        /// <param name="image">HDR画像</param>
        /// <returns>ベース層とデイテール成分</returns>
        public System.Tuple<double[,], double[,]> AcNf(double[,] image)
        {
            return wl2b_ac_nf(image, BrDecLevel(image));
        }

        /// <summary>
        /// HDR画像からベース層とデイテール成分を計算して求める
        /// </summary>
        /// <param name="image">HDR画像</param>
        /// <returns>ベース層とデイテール成分</returns>
        public System.Tuple<double[,], double[,]> AcNf(float[,] image)
        {
            return wl2b_ac_nf(image, BrDecLevel(image));
        }

        /// <summary>
        /// HDR画像からベース層とデイテール成分を計算して求める
        /// </summary>
        /// <param name="K">HDR画像</param>
        /// <param name="L">レベル</param>
        /// <returns>ベース層とデイテール成分</returns>
        private System.Tuple<double[,], double[,]> wl2b_ac_nf(float[,] K, int L)
        {
            // Widens to double and then uses the double version, so both input types follow the
            // same path.
            int x = K.GetLength(1);
            int y = K.GetLength(0);
            double[,] convertOut = new double[y, x];
            for (int i = 0; i < y; i++)
            {
                for (int j = 0; j < x; j++)
                {
                    convertOut[i, j] = K[i, j];
                }
            }
            return wl2b_ac_nf(convertOut, L);
        }

        /// <summary>
        /// Lm画像から低周孔成分Acと高周波成分Ncを計算して求める
        /// </summary>
        /// <param name="K">Lm画像</param>
        /// <param name="L">レベル</param>
        /// <returns>Ac成分（低周波成分）とNc成分（高周波成分）</returns>
        private System.Tuple<double[,], double[,]> wl2b_ac_nf(double[,] K, int L)
        {
            
            //01,255等の無限大の(1+1)/2や(0+0)を実施するとNaNが出る。
            var lm1 = EscapeInfinityLog10(EvenExpand(K));
            
            // Decomposes the log image into the approximation plus, for each level, an array of
            // detail sub-bands.
            var decompose1 = DWT.Decomposition(lm1, L);
            double[,] approximationCoefficients1 = decompose1.Item1;
            double[][][,] detailCoefficients1 = decompose1.Item2;
            // All-zero approximation of the same size, used for the detail-only reconstruction
            // below.
            double[,] Ac = new double[approximationCoefficients1.GetLength(0), approximationCoefficients1.GetLength(1)];

            // All-zero detail sub-bands with the same shapes as the real ones, used for the
            // base-only reconstruction.
            double[][][,] Nc1 = new double[detailCoefficients1.Length][][,];
            for (int j = 0; j < Nc1.Length; j++)
            {
                Nc1[j] = new double[detailCoefficients1[j].Length][,];
                for (int k = 0; k < Nc1[j].Length; k++)
                {
                    Nc1[j][k] = new double[detailCoefficients1[j][k].GetLength(0), detailCoefficients1[j][k].GetLength(1)];
                }
            }
            // Approximation with zeroed details gives the base layer, and zeroed approximation
            // with the real details gives the detail layer. Both stay in the log10 domain.
            var Ac1 = DWT.Reconstruction(approximationCoefficients1, Nc1);
            var Nc1_1 = DWT.Reconstruction(Ac, detailCoefficients1);
            return new System.Tuple<double[,], double[,]>(Ac1, Nc1_1);
        }

        /// <summary>
        /// Ac,Nc mで返す
        /// </summary>
        /// <param name="ac"></param>
        /// <returns></returns>
        private double[,] inv_wl2b_ac_nf(double[][,] ac, int L)
        {
            // Takes the approximation of the first plane and the detail sub-bands of the second
            // plane, reconstructs them together and raises 10 to each value.
            var decAc = DWT.Decomposition(ac[0],L);
            var decNc = DWT.Decomposition(ac[1],L);
            double[,] Ac = decAc.Item1;
            double[][][,] DecompositionLM = decNc.Item2;

            double[,] ReconstC = DWT.Reconstruction(Ac, DecompositionLM);
            int repairV = ReconstC.GetLength(0);
            int repairH = ReconstC.GetLength(1);
            if(repairV%2 == 1) { repairV++; }
            if(repairH%2 == 1) { repairH++; }
            double[,] output = new double[repairV, repairH];
            for (int i = 0; i < repairV; i++)
            {
                for (int j = 0; j < repairH; j++)
                {
                    output[i, j] = Math.Pow(10, ReconstC[i, j]);
                }
            }
            return output;
        }

        /// <summary>
        /// 画像の分解レベルを作る
        /// </summary>
        /// <param name="data">基幹データ</param>
        /// <returns>レベル</returns>
        private int BrDecLevel(double[,] data)
        {
            // Floor of log2 of the shorter side. For example, 480×640 gives log2 480 ≈ 8.9, so 8
            // levels, and a single-pixel side gives 0.
            return (int)Math.Log(Math.Min(data.GetLength(0), data.GetLength(1)), 2);
        }
        private int BrDecLevel(float[,] data)
        {
            return (int)Math.Log(Math.Min(data.GetLength(0), data.GetLength(1)), 2);
        }


        /// <summary>
        /// RGBのオーバーフロが起きている割合を出力する
        /// </summary>
        /// <param name="rgb">RGB(配列の長さ3 RGBが配列左側）</param>
        /// <returns>オーバーフロが起きている割合(0～100)</returns>
		public double GetOverflowPercentage(double[][,] rgb)
        {
            if (rgb == null) throw new System.ArgumentOutOfRangeException();
            if (rgb.Length != 3) { throw new System.ArgumentOutOfRangeException(); }
            if ((rgb[0].GetLength(0) != rgb[1].GetLength(0) && rgb[1].GetLength(0) != rgb[2].GetLength(0)) || (rgb[0].GetLength(1) != rgb[1].GetLength(1) && rgb[1].GetLength(1) != rgb[2].GetLength(1))) throw new System.ArgumentOutOfRangeException();
            int cnt = 0;
			for (int i = 0; i < rgb[0].GetLength(0); i++){
				for (int j = 0; j < rgb[0].GetLength(1); j++)
				{
					// A pixel counts once if any of its three channels is above 1.
					if (rgb[0][i, j] > 1 || rgb[1][i, j] > 1 || rgb[2][i, j] > 1)
					{
						cnt++;
					}
				}
			}
			// rgb[0].Length is the element count of the whole plane. For example, 30 of 1,200
			// pixels gives 2.5.
			return (double)cnt / (double)rgb[0].Length * 100;
        }


        /// <summary>
        /// RGBのオーバーフロが起きている割合をRGB個々に出力する
        /// </summary>
        /// <param name="rgb">RGB(配列の長さ3 RGBが配列左側）</param>
        /// <returns>オーバーフロが起きている割合(0～100)</returns>
        public double[] GetOverflowPercentages(double[][,] rgb)
        {
			double cnt;
			var result = new double[rgb.Length];
			for (int i = 0; i < rgb.Length; i++){
				var arr = rgb[i];
				cnt = 0;
				for (int j = 0; j < arr.GetLength(0); j++){
					for (int k = 0; k < arr.GetLength(1); k++)
					{
						double num = arr[j, k];
						// Counts each channel separately. NaN entries are never counted, so they
						// do not raise the percentage.
						if (!Double.IsNaN(num) && num > 1)
						{
							cnt++;
						}
					}
				}
				result[i] = cnt / (double)arr.Length * 100;
			}
			return result;
        }


        /// <summary>
        /// XYZからLxyへ変換する
        /// </summary>
        /// <param name="xyz">XYZ(配列の長さ3 XYZが配列左側）</param>
        /// <returns>Lxy(配列の長さ3 Lxyが配列左側）</returns>
        public double[][,] Xyz2Lxy(double[][,] xyz)
        {
			int v = xyz[0].GetLength(0);
			int h = xyz[0].GetLength(1);
			var lxy = new double[][,] {
						new double[v,h],
						new double[v,h],
						new double[v,h],
					};
			double X;
			double Y;
			double Z;
			for (int i = 0; i < v; i++) {
				for (int j = 0; j < h; j++) {
					X = xyz[0][i,j];
					Y = xyz[1][i,j];
					Z = xyz[2][i,j];
					// A non-zero sum gives [Y, x, y]. For example, X = 0.5, Y = 0.5 and Z = 0 give
					// x = 0.5 and y = 0.5.
					if ((X + Y + Z) != 0) {
						lxy[0][i,j] = Y;
						lxy[1][i,j] = X / (X + Y + Z);
						lxy[2][i,j] = Y / (X + Y + Z);
					}
					else {
                        //黒の場合（色度が0 白色にしている）
                        lxy[0][i, j] = YUnder;
						lxy[1][i,j] = D65White[0];
						lxy[2][i,j] = D65White[1];
					}
				}
			}
			return lxy;
    	}

        /// <summary>
        /// XYZからLxyへ変換する
        /// </summary>
        /// <param name="xyz">XYZ(配列の長さ3 XYZが配列左側）</param>
        /// <returns>Lxy(配列の長さ3 Lxyが配列左側）</returns>
        public double[][,] Xyz2Lxy(float[][,] xyz)
        {
			int v = xyz[0].GetLength(0);
			int h = xyz[0].GetLength(1);
			var lxy = new double[][,] {
						new double[v,h],
						new double[v,h],
						new double[v,h],
					};
			double X;
			double Y;
			double Z;
			for (int i = 0; i < v; i++) {
				for (int j = 0; j < h; j++) {
					X = xyz[0][i,j];
					Y = xyz[1][i,j];
					Z = xyz[2][i,j];
					// Same rule as the double overload, with float inputs widened when stored.
					if ((X + Y + Z) != 0) {
						lxy[0][i,j] = Y;
						lxy[1][i,j] = X / (X + Y + Z);
						lxy[2][i,j] = Y / (X + Y + Z);
					}
					else {
                        //黒の場合（色度が0,白色にしている）
                        lxy[0][i, j] = YUnder;
						lxy[1][i,j] = D65White[0];
						lxy[2][i,j] = D65White[1];
					}
				}
			}
			return lxy;
    	}
        /// <summary>
        /// XYZ各行列とRGBの変換行列乗算を行い画像行列出力する
        /// </summary>
        /// <param name="xyz">XYZ(配列の長さ3 XYZが配列左側）</param>
        /// <returns>RGB(配列の長さ3 RGBが配列左側）</returns>
        public double[][,] XyzDirect2Rgb(float[][,] xyz)
        {
			var convertLRGB_ary = new double[3][,];
			convertLRGB_ary[0] = new double[xyz[0].GetLength(0),xyz[0].GetLength(1)];
			convertLRGB_ary[1] = new double[xyz[0].GetLength(0),xyz[0].GetLength(1)];
			convertLRGB_ary[2] = new double[xyz[0].GetLength(0),xyz[0].GetLength(1)];
			// Local rounded copy of the conversion matrix. It is used only in this method and is
			// separate from the XYZ2RGB field.
			var XYZ2RGB = new double[,]
				{
					 { 3.240966377, -1.537378852, -0.498611723 },
					 { -0.969242038, 1.875965268, 0.041555768 },
					 { 0.055629567, -0.203976941, 1.056971699 }
				};
			for (int r = 0; r < xyz[0].GetLength(0); r++) {
				for (int c = 0; c < xyz[0].GetLength(1); c++) {
					convertLRGB_ary[0][r,c]=XYZ2RGB[0,0] * xyz[0][r,c] + XYZ2RGB[0,1] * xyz[1][r,c] + XYZ2RGB[0,2] * xyz[2][r,c];
					convertLRGB_ary[1][r,c]=XYZ2RGB[1,0] * xyz[0][r,c] + XYZ2RGB[1,1] * xyz[1][r,c] + XYZ2RGB[1,2] * xyz[2][r,c];
					convertLRGB_ary[2][r,c]=XYZ2RGB[2,0] * xyz[0][r,c] + XYZ2RGB[2,1] * xyz[1][r,c] + XYZ2RGB[2,2] * xyz[2][r,c];
					// Small negative components between −1 and 0 are set to zero, as in
					// Xyz2Lxy2Rgb.
					convertLRGB_ary[0][r,c] = convertLRGB_ary[0][r,c] > -1.0d && convertLRGB_ary[0][r,c] < 0d ? 0d : convertLRGB_ary[0][r,c];
					convertLRGB_ary[1][r,c] = convertLRGB_ary[1][r,c] > -1.0d && convertLRGB_ary[1][r,c] < 0d ? 0d : convertLRGB_ary[1][r,c];
					convertLRGB_ary[2][r,c] = convertLRGB_ary[2][r,c] > -1.0d && convertLRGB_ary[2][r,c] < 0d ? 0d : convertLRGB_ary[2][r,c];
					// The first pixel with a component at or below −1 discards the direct result.
					// The whole image is then converted again through Lxy and AreaCheck, which
					// also applies gamut mapping to pixels already in gamut.
					if (convertLRGB_ary[0][r,c] < 0d || convertLRGB_ary[1][r,c] < 0d || convertLRGB_ary[2][r,c] < 0d) {
						return Lxy2Rgb(Xyz2Lxy(xyz));
					}
				}
			}
			return convertLRGB_ary;
    	}

        /// <summary>
        /// XYZ各行列から追従目的輝度で計算したLRGB画像行列出力する
        /// </summary>
        /// <param name="xyz">XYZ(配列の長さ3 XYZが配列左側）</param>
        /// <returns>RGB(配列の長さ3 RGBが配列左側）</returns>
        public double[][,] Xyz2Rgb(double[][,] xyz)
        {
			// Sends every pixel through chromaticity and gamut mapping, with no direct matrix
			// path.
			return Lxy2Rgb(Xyz2Lxy(xyz));
    	}

        /// <summary>
        /// XYZ各要素からLRGB要素に変換する
        /// </summary>
        /// <param name="xyz">XYZ(配列の長さ3 0がX,1がY,2がZ）</param>
        /// <returns>RGB(配列の長さ3 0がR,1がG,2がB）</returns>
        public double[] Xyz2Rgb(double[] xyz)
        {
			if (xyz.Length != 3) { throw new System.ArgumentException(); }
			var hugePoints = new double[3];
            var XYZ2RGB = new double[,]
                {
                     { 3.240966377, -1.537378852, -0.498611723 },
                     { -0.969242038, 1.875965268, 0.041555768  },
                     {  0.055629567, -0.203976941, 1.056971699 }
                };
			// Plain matrix product for one triple. Negative components are kept, and in the
			// remote-viewing RealAppearance the 1e-6 floor of the log step absorbs them.
			for (int i = 0; i < XYZ2RGB.GetLength(0) && i < hugePoints.Length; i++) {
				hugePoints[i] = 0;
				for (int j = 0; j < XYZ2RGB.GetLength(1); j++) {
					hugePoints[i] += XYZ2RGB[i,j] * xyz[j];
				}
			}
			return hugePoints;
		}

        
    }
}
