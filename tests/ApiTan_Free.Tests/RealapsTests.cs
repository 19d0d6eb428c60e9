/*
 * Checks the Realaps brightness and colour conversions, built on a sym6 symmetric DWT, together
 * with that transform's exact round trip. Grid, Xyz and ToFloat build small inputs. Xyz lays out
 * each pixel's three values as one-row channel planes, so pixel i sits at [0, i] in every plane.
 * The expected constants are taken from the assertions themselves: luminance, gamut handling,
 * overflow counting and display fitting.
 */
using System;
using VELRIVIA;
using Wavelet.DiscreteWavelet;
using Xunit;

namespace ApiTan_Free.Tests
{
    /// <summary>
    /// 明るさ（ウェーブレット）と色変換
    /// </summary>
    public class RealapsTests
    {
        private static DiscreteWaveletTransform Sym6()
        {
            // Only SYM order 6 with SYMMETRIC and DWT_TRANSFORM is accepted; any other combination
            // throws NotSupportedException.
            return new DiscreteWaveletTransform(new DiscreteWavelet(WaveletName.SYM, 6), Mode.SYMMETRIC, DiscreteTransformType.DWT_TRANSFORM);
        }

        // SaveBin_Bmp.ChangeImage と同じ組み立て
        private static readonly Realaps realaps = new Realaps(Sym6());

        private static float[,] Grid(int rows, int cols, Func<int, int, float> f)
        {
            var g = new float[rows, cols];
            for (int y = 0; y < rows; y++)
                for (int x = 0; x < cols; x++)
                    g[y, x] = f(y, x);
            return g;
        }

        [Fact]
        public void BrightnessOfUniformLuminanceFollowsItsLog()
        {
            // The expected value is 4.635 + 1.495 * log10(100) = 7.625 at every pixel. Only the
            // odd side of 15 rows is padded, to 16, while the 20 columns stay 20.
            var br = realaps.Brightness(Grid(15, 20, (y, x) => 100f));
            // 偶数に拡張した大きさで返る
            Assert.Equal(16, br.GetLength(0));
            Assert.Equal(20, br.GetLength(1));
            foreach (var v in br)
                Assert.Equal(4.635 + 1.495 * 2, v, 9);

            // Lm2Br: 輝度 1 (log10 で 0) は定数の重みだけになる。短辺 4096 画素は 12 レベルだが、重みは 11 レベル分
            var lm = new double[4096, 4096];
            for (int y = 0; y < 4096; y++)
                for (int x = 0; x < 4096; x++)
                    lm[y, x] = 1;
            var lb = realaps.Lm2Br(lm);
            Assert.Equal(4096, lb.GetLength(0));
            Assert.Equal(4.653434779, lb[4095, 4095], 9);
        }

        [Fact]
        public void BrighterHalfGivesHigherBrightness()
        {
            var br = realaps.Brightness(Grid(16, 32, (y, x) => x < 16 ? 10f : 1000f));
            double left = 0, right = 0;
            for (int y = 0; y < 16; y++)
                for (int x = 0; x < 16; x++)
                {
                    left += br[y, x];
                    right += br[y, x + 16];
                }
            // On average, each right-half pixel must exceed its left partner by more than 1.
            // Summed over 16 × 16 pixels, the gap must therefore exceed 256.
            Assert.True(right > left + 16 * 16);
        }

        [Theory]
        [InlineData(24, 32)]
        [InlineData(17, 9)]
        public void DecompositionThenReconstructionIsExact(int rows, int cols)
        {
            var rnd = new Random(1);
            var data = new double[rows, cols];
            for (int y = 0; y < rows; y++)
                for (int x = 0; x < cols; x++)
                    data[y, x] = rnd.NextDouble() * 8 - 4;
            // The level is floor(log2) of the shorter side: 24×32 gives 4 and 17×9 gives 3.
            int level = (int)Math.Log(Math.Min(rows, cols), 2);
            var dwt = Sym6();
            var dec = dwt.Decomposition(data, level);
            Assert.Equal(level, dec.Item2.Length);
            var rec = dwt.Reconstruction(dec.Item1, dec.Item2);
            // 奇数の辺は1つ大きく戻り、元の部分が一致する
            Assert.Equal(rows + rows % 2, rec.GetLength(0));
            Assert.Equal(cols + cols % 2, rec.GetLength(1));
            for (int y = 0; y < rows; y++)
                for (int x = 0; x < cols; x++)
                    Assert.InRange(rec[y, x] - data[y, x], -1e-9, 1e-9);
        }

        private static double[][,] Xyz(params double[][] pixels)
        {
            var xyz = new double[3][,];
            for (int c = 0; c < 3; c++)
            {
                // Each channel is a 1-by-N plane, so the channels of pixel i line up at [0, i].
                xyz[c] = new double[1, pixels.Length];
                for (int i = 0; i < pixels.Length; i++) xyz[c][0, i] = pixels[i][c];
            }
            return xyz;
        }

        private static float[][,] ToFloat(double[][,] a)
        {
            var f = new float[3][,];
            for (int c = 0; c < 3; c++) f[c] = TelveNo.BmpShurinkBySingle.Double2SingleArray(a[c]);
            return f;
        }

        [Fact]
        public void InGamutConvertsWithTheMatrixAndOutOfGamutMovesToTheEdgeKeepingY()
        {
            // White at luminance 50 with chromaticity 0.3127, 0.329 is expected to lie inside the
            // gamut. Its result must therefore equal the direct matrix conversion.
            double[] white = realaps.Lxy2Xyz(50, 0.3127, 0.329);
            double[] green = { 10, 50, 5 };   // 色域の外
            double[] underflows;
            var rgb = realaps.Xyz2Lxy2Rgb(Xyz(white, green), out underflows);

            double[] direct = realaps.Xyz2Rgb(white);
            for (int c = 0; c < 3; c++) Assert.Equal(direct[c], rgb[c][0, 0], 6);
            Assert.True(realaps.Xyz2Rgb(green)[0] <= -1);
            // With two pixels, 0.5 means one of them. Only the out-of-gamut pixel is expected to
            // be counted, and only in the first and third channels.
            Assert.Equal(new[] { 0.5, 0, 0.5 }, underflows);
            Assert.True(rgb[0][0, 1] >= 0 && rgb[1][0, 1] >= 0 && rgb[2][0, 1] >= 0);
            // The BT.709 luminance weights must give back 50, the input Y, within 0.01. So the
            // moved colour keeps its luminance while becoming non-negative.
            Assert.InRange(0.2126 * rgb[0][0, 1] + 0.7152 * rgb[1][0, 1] + 0.0722 * rgb[2][0, 1], 49.99, 50.01);

            // Lxy2Rgb は同じ色度の経路
            var viaLxy = realaps.Lxy2Rgb(realaps.Xyz2Lxy(Xyz(white, green)));
            for (int c = 0; c < 3; c++) Assert.Equal(rgb[c][0, 1], viaLxy[c][0, 1], 6);
        }

        [Fact]
        public void XyzDirect2RgbFallsBackToTheChromaticityPathOnOneOutOfGamutPixel()
        {
            double[] white = realaps.Lxy2Xyz(50, 0.3127, 0.329);
            var inGamut = ToFloat(Xyz(white, white));
            var direct = realaps.XyzDirect2Rgb(inGamut);
            // Compared to 3 places only, because the inputs were cast to float.
            Assert.Equal(realaps.Xyz2Rgb(white)[1], direct[1][0, 1], 3);

            var mixed = ToFloat(Xyz(white, new double[] { 10, 50, 5 }));
            var result = realaps.XyzDirect2Rgb(mixed);
            // A single out-of-gamut pixel sends the whole image down the chromaticity path,
            // including the in-gamut white at index 0.
            var expected = realaps.Lxy2Rgb(realaps.Xyz2Lxy(mixed));
            for (int c = 0; c < 3; c++)
                for (int i = 0; i < 2; i++)
                    Assert.Equal(expected[c][0, i], result[c][0, i], 9);
        }

        [Fact]
        public void OverflowCountsAPixelOnceAndEachChannelApart()
        {
            var rgb = new[] { new double[,] { { 2, 0 }, { 0, 0.5 } }, new double[,] { { 3, 0 }, { 0, 1 } }, new double[,] { { 0, 0 }, { 0, double.NaN } } };
            // Pixel [0,0] exceeds 1 in two channels but counts once: 1 of 4 pixels is 25%. Pixel
            // [1,1], which holds exactly 1 and a NaN, does not count.
            Assert.Equal(25, realaps.GetOverflowPercentage(rgb));
            // Per channel, red and green each have one overflowing pixel out of four, and blue has
            // none.
            Assert.Equal(new double[] { 25, 25, 0 }, realaps.GetOverflowPercentages(rgb));
        }

        [Fact]
        public void RealAppearanceLeavesASceneThatFitsTheDisplay()
        {
            var lrgb = new double[3][,];
            for (int c = 0; c < 3; c++) lrgb[c] = new double[,] { { 10, 20, 30, 40 }, { 40, 30, 20, 10 } };
            double keisu;
            var shown = realaps.RealAppearance(lrgb, 100, out keisu);
            // The brightest value, 40, fits within the display value 100. So the factor stays 1
            // and values are divided by 100, turning 40 into 0.4.
            Assert.Equal(1, keisu);
            Assert.Equal(0.4, shown[1][1, 0], 12);
            Assert.Equal(40, realaps.Lm2Max(TelveNo.BmpShurinkBySingle.Double2SingleArray(lrgb[0])));

            // 表示より明るい場面は圧縮される（奇数の大きさでも元の大きさで返る）
            for (int c = 0; c < 3; c++) lrgb[c] = new double[,] { { 10, 2000, 30, 4000, 50 }, { 40, 3000, 20, 1000, 60 }, { 1, 2, 3, 4, 5 } };
            shown = realaps.RealAppearance(lrgb, 100, out keisu);
            // A peak of 4000 is above 100, so the factor drops below 1.
            Assert.True(keisu < 1);
            Assert.Equal(new[] { 3, 5 }, new[] { shown[0].GetLength(0), shown[0].GetLength(1) });
        }
    }
}
