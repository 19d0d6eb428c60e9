/*
 * Builds the four sym6 filters, each of length 12, from one stored reconstruction low-pass filter.
 * The decomposition low-pass is that filter reversed, the reconstruction high-pass is the reversed
 * filter with alternating signs, and the decomposition high-pass is the reconstruction high-pass
 * reversed. Any name other than SYM, or any order other than 6, throws NotSupportedException
 * before any array is filled.
 */
using System;

namespace Wavelet.DiscreteWavelet
{
	#region DiscreteWavelet

	// DiscreteWavelet

	/// <summary>
	/// 離散ウェーブレットのフィルタバンクを保持します（sym6 のみ）。
	/// </summary>
	public class DiscreteWavelet : BaseWavelet
	{
		/// <summary>
		/// sym6 の再構成ローパスフィルタ
		/// </summary>
		private static readonly double[] Sym6RecLo = {
			0.015404109327027373, 0.0034907120842174702, -0.11799011114819057, -0.048311742585633,
			0.4910559419267466, 0.787641141030194, 0.3379294217276218, -0.07263752278646252,
			-0.021060292512300564, 0.04472490177066578, 0.0017677118642428036, -0.007800708325034148 };

		internal readonly double[] DecLo;
		internal readonly double[] DecHi;
		internal readonly double[] RecLo;
		internal readonly double[] RecHi;

		public DiscreteWavelet(WaveletName name, int order)
		{
			if (name != WaveletName.SYM || order != 6)
				throw new NotSupportedException();

			int f = Sym6RecLo.Length;
			// Cloned, so writes through RecLo cannot alter the shared static table.
			RecLo = (double[])Sym6RecLo.Clone();
			DecLo = new double[f];
			RecHi = new double[f];
			DecHi = new double[f];
			for (var i = 0; i < f; ++i)
			{
				// 分解ローパスは再構成ローパスの逆順、再構成ハイパスは rec_hi[i] = (-1)^(i+1) * rec_lo[F-1-i]
				DecLo[i] = RecLo[f - 1 - i];
				// Even i takes the minus sign. For example, RecHi[0] = -RecLo[11] and RecHi[1] =
				// +RecLo[10].
				RecHi[i] = (i % 2 == 0 ? -1 : 1) * RecLo[f - 1 - i];
			}
			for (var i = 0; i < f; ++i)
				DecHi[i] = RecHi[f - 1 - i];
		}
	}

	#endregion
}
