/*
 * Holds the descriptive properties shared by wavelet types; the copy constructor copies every
 * field listed, and a default instance starts with all three flags true and empty names.
 */
using System.Runtime.Serialization.Formatters.Binary;

namespace Wavelet
{
	#region BaseWavelet

	// BaseWavelet

	public abstract class BaseWavelet
	{
		public SYMMETRY Symmetry;
		public int SupportWidth;

		public int _builtin;

		public bool Orthogonal = true;

		public bool Biorthogonal = true;

		public bool CompactSupport = true;

		public string FamilyName = string.Empty;
		public string ShortName = string.Empty;

		public BaseWavelet()
		{
		}

		public BaseWavelet(BaseWavelet bw)
		{
			this.SupportWidth = bw.SupportWidth;
			this.Symmetry = bw.Symmetry;
			this.Orthogonal = bw.Orthogonal;
			this.Biorthogonal = bw.Biorthogonal;
			this.CompactSupport = bw.CompactSupport;

			this._builtin = bw._builtin;
			this.FamilyName = bw.FamilyName;
			this.ShortName = bw.ShortName;
		}
	}

	#endregion
}
