/*
 * Runs a multi-level 2-D discrete wavelet transform with symmetric extension, using the filters of
 * one DiscreteWavelet. At each level, Decomposition calls Analysis along dimension 1 and then
 * along dimension 0 on both halves. It keeps the low-low band as the input for the next level and
 * stores the other three bands. Reconstruction walks those levels from coarse to fine. It rebuilds
 * each level with Synthesis, first along dimension 0 and then along dimension 1, after trimming
 * the approximation to the size of that level's details. Only SYMMETRIC mode with DWT_TRANSFORM is
 * accepted.
 */
using System;

namespace Wavelet.DiscreteWavelet
{
	#region DiscreteWaveletTransform

	// DiscreteWaveletTransform

	/// <summary>
	/// 2次元の多重解像度離散ウェーブレット変換（対称拡張、DWT）
	/// </summary>
	public class DiscreteWaveletTransform
	{
		private readonly DiscreteWavelet wavelet;

		public DiscreteWaveletTransform(DiscreteWavelet wavelet, Mode mode, DiscreteTransformType type)
		{
			if (mode != Mode.SYMMETRIC || type != DiscreteTransformType.DWT_TRANSFORM)
				throw new NotSupportedException();

			this.wavelet = wavelet;
		}

		/// <summary>
		/// level 回分解します。Item1 は最も粗いレベルの近似係数、Item2[k] は {水平, 垂直, 対角} の詳細係数で、
		/// k = 0 が最も粗く、level-1 が最も細かいレベルです。
		/// </summary>
		public Tuple<double[,], double[][][,]> Decomposition(double[,] data, int level)
		{
			// The levels are filled from the last index down. As a result details[0] holds the
			// coarsest level, which Reconstruction consumes first.
			var details = new double[level][][,];
			double[,] a = data;
			for (var k = level - 1; k >= 0; --k)
			{
				// 行方向、列方向の順に分解する
				double[,] lo, hi, ll, lh, hl, hh;
				// The band names follow the order of filtering: lh is low along dimension 1 and
				// high along dimension 0.
				Analysis(a, 1, out lo, out hi);
				Analysis(lo, 0, out ll, out lh);
				Analysis(hi, 0, out hl, out hh);
				details[k] = new double[][,] { lh, hl, hh };
				a = ll;
			}
			return new Tuple<double[,], double[][][,]>(a, details);
		}

		/// <summary>
		/// 近似係数と詳細係数（Decomposition の順）から再構成します。
		/// </summary>
		public double[,] Reconstruction(double[,] approximation, double[][][,] details)
		{
			double[,] a = approximation;
			for (var k = 0; k < details.Length; ++k)
			{
				// 次のレベルの詳細係数より1つ大きい行・列は落とす
				double[,] d = details[k][0];
				// The approximation can be one longer than the details. For example, 24 samples
				// decompose as 24→17→14, but synthesising 14 coefficients gives 2*14-10 = 18, one
				// more than the 17 detail coefficients, so the last row or column is dropped.
				a = Trim(a, Math.Min(a.GetLength(0), d.GetLength(0)), Math.Min(a.GetLength(1), d.GetLength(1)));
				double[,] lo = Synthesis(a, details[k][0], 0);
				double[,] hi = Synthesis(details[k][1], details[k][2], 0);
				a = Synthesis(lo, hi, 1);
			}
			return a;
		}

		/// <summary>
		/// dim 方向に1レベル分解します。N 個のサンプルは floor((N+F-1)/2) 個の近似係数と詳細係数になります。
		/// </summary>
		private void Analysis(double[,] data, int dim, out double[,] approx, out double[,] detail)
		{
			var src = new Wavelet2DArray(data);
			int f = wavelet.DecLo.Length;
			int n = src.GetLength(dim);
			// Example with f = 12: n = 24 gives (24+11)/2 = 17, and n = 17 gives 14.
			int m = (n + f - 1) / 2;
			int other = src.GetLength(1 - dim);
			approx = dim == 0 ? new double[m, other] : new double[other, m];
			detail = dim == 0 ? new double[m, other] : new double[other, m];
			var dstA = new Wavelet2DArray(approx);
			var dstD = new Wavelet2DArray(detail);
			var x = new double[n];
			var lo = new double[m];
			var hi = new double[m];
			for (var i = 0; i < other; ++i)
			{
				src.SliceTo(dim, i, x);
				for (var k = 0; k < m; ++k)
				{
					double sl = 0, sh = 0;
					for (var j = 0; j < f; ++j)
					{
						// Output k reads samples 2k+1 down to 2k+2-f. These indices fall below 0
						// and past n-1, and Symmetric folds them back into the row.
						double v = x[Symmetric(2 * k + 1 - j, n)];
						sl += wavelet.DecLo[j] * v;
						sh += wavelet.DecHi[j] * v;
					}
					lo[k] = sl;
					hi[k] = sh;
				}
				dstA.Replace(dim, i, lo);
				dstD.Replace(dim, i, hi);
			}
		}

		/// <summary>
		/// dim 方向に1レベル再構成します。n 個の係数は 2n-F+2 個のサンプルになります。
		/// </summary>
		private double[,] Synthesis(double[,] approx, double[,] detail, int dim)
		{
			var srcA = new Wavelet2DArray(approx);
			var srcD = new Wavelet2DArray(detail);
			int f = wavelet.RecLo.Length;
			int n = srcA.GetLength(dim);
			// For even n, this exactly inverts Analysis: 17 coefficients give 2*17-10 = 24
			// samples. For odd n, an extra sample comes back: 17 samples become 14 coefficients
			// and then 18.
			int len = 2 * n - f + 2;
			int other = srcA.GetLength(1 - dim);
			var output = dim == 0 ? new double[len, other] : new double[other, len];
			var dst = new Wavelet2DArray(output);
			var ca = new double[n];
			var cd = new double[n];
			var x = new double[len];
			for (var i = 0; i < other; ++i)
			{
				srcA.SliceTo(dim, i, ca);
				srcD.SliceTo(dim, i, cd);
				for (var t = 0; t < len; ++t)
				{
					double sum = 0;
					// Only the terms with 0 <= j <= f-1 are summed. At t = 0 and f = 12, k runs
					// 0..5 with j = 10, 8, …, 0. At t = len-1 the top k is n-1, so ca and cd are
					// never read past their end.
					for (var k = t / 2; k <= (t + f - 2) / 2; ++k)
					{
						int j = t + f - 2 - 2 * k;
						sum += wavelet.RecLo[j] * ca[k] + wavelet.RecHi[j] * cd[k];
					}
					x[t] = sum;
				}
				dst.Replace(dim, i, x);
			}
			return output;
		}

		/// <summary>
		/// 半サンプル対称拡張（... x1 x0 | x0 x1 ... xN-1 | xN-1 xN-2 ...）の添字
		/// </summary>
		private static int Symmetric(int i, int n)
		{
			// Folds any integer into [0, n) with a period of 2n. For example, with n = 4, i = -1
			// becomes 7 and then 8-1-7 = 0, and i = 4 becomes 3.
			i %= 2 * n;
			if (i < 0) i += 2 * n;
			return i < n ? i : 2 * n - 1 - i;
		}

		private static double[,] Trim(double[,] data, int rows, int cols)
		{
			// When no trimming is needed, the same array is returned, not a copy.
			if (rows == data.GetLength(0) && cols == data.GetLength(1))
				return data;

			var output = new double[rows, cols];
			for (var y = 0; y < rows; ++y)
				for (var x = 0; x < cols; ++x)
					output[y, x] = data[y, x];
			return output;
		}
	}

	#endregion
}
