/*
 * Wraps a 2D double array, indexed [y, x], as an IWaveletArray so a transform can read and write
 * whole rows or columns as 1D vectors, with element-wise add and scale operators.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace Wavelet
{
	#region Wavelet2DArray

	// Wavelet2DArray

	public class Wavelet2DArray : IWaveletArray
	{
		public readonly double[,] Data;

		// IWaveletArray

		public int Length { get { return this.Data.Length; } }
		public int Rank { get { return this.Data.Rank; } }
		public int GetLength(int dim) { return this.Data.GetLength(dim); }

		// Wavelet2DArray

		public int Height { get { return GetLength(0); } }
		public int Width { get { return GetLength(1); } }

		public double this[int y, int x]
		{
			get { return this.Data[y,x]; }			set { this.Data[y,x] = value; }
		}

		/// <summary>
		/// dim 0 fixes column index and walks y, giving a column of Height values; any other dim
		/// fixes row index and walks x. For a 3×4 array, SliceTo(0, 2, dst) reads [0,2], [1,2],
		/// [2,2] into a 3-element dst.
		/// </summary>
		public void SliceTo(int dim, int index, double[] dst)
		{
			if (dst.Length != GetLength(dim))
				throw new ArgumentException();

			int x;
			int y;
			int dx;
			int dy;

			if (dim == 0)
			{
				x = index;
				y = 0;
				dx = 0;
				dy = 1;
			}
			else
			{
				x = 0;
				y = index;
				dx = 1;
				dy = 0;
			}

			for (var i = 0; i < dst.Length; ++i)
			{
				dst[i] = this.Data[y, x];
				y += dy;
				x += dx;
			}
		}

		/// <summary>
		/// Inverse of SliceTo with the same walk, writing src back along the column or row.
		/// </summary>
		public void Replace(int dim, int index, double[] src)
		{
			if (src.Length != GetLength(dim))
				throw new ArgumentOutOfRangeException();

			int x;
			int y;
			int dx;
			int dy;

			if (dim == 0)
			{
				x = index;
				y = 0;
				dx = 0;
				dy = 1;
			}
			else
			{
				x = 0;
				y = index;
				dx = 1;
				dy = 0;
			}

			for (var i = 0; i < src.Length; ++i)
			{
				this.Data[y, x] = src[i];
				y += dy;
				x += dx;
			}
		}

		public Wavelet2DArray(double[,] data)
		{
			if (data == null)
				throw new ArgumentNullException();

			// Keeps the caller's array itself, so later writes through this wrapper change that
			// array.
			Data = data;
		}

		/// <summary>
		/// Both operands must have equal height and width; the sum goes into a new array and
		/// neither input is changed.
		/// </summary>
		public static Wavelet2DArray operator +(Wavelet2DArray a, Wavelet2DArray b)
		{
			if (a.GetLength(0) != b.GetLength(0) || a.GetLength(1) != b.GetLength(1))
				throw new ArgumentException();

			var c = new Wavelet2DArray(new double[a.GetLength(0), a.GetLength(1)]);
			for (var y = 0; y < a.GetLength(0); ++y)
				for (var x = 0; x < a.GetLength(1); ++x)
					c[y,x] = a[y,x] + b[y,x];

			return c;
		}

		/// <summary>
		/// Returns a new array holding each element times scaler; a is not changed.
		/// </summary>
		public static Wavelet2DArray operator *(Wavelet2DArray a, double scaler)
		{
			var r = new Wavelet2DArray(new double[a.GetLength(0), a.GetLength(1)]);
			for (var y = 0; y < a.GetLength(0); ++y)
				for (var x = 0; x < a.GetLength(1); ++x)
					r[y,x] = a[y,x] * scaler;

			return r;
		}
	}

	#endregion
}
