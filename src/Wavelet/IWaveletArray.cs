namespace Wavelet
{
    /// <summary>
    /// Wavelet手法をDoubleの一次元配列に適用するためのインターフェースを定義します。
    /// </summary>
    public interface IWaveletArray
    {
        /// <summary>
        /// 配列の長さを取得します。
        /// </summary>
        int Length
        {
            // The total number of elements across all dimensions is expected here, while GetLength
            // gives one dimension.
            get;
        }

        /// <summary>
        /// 配列の階数を取得します。
        /// </summary>
        int Rank
        {
            // The number of dimensions, which is the valid range for the dim argument of SliceTo
            // and Replace.
            get;
        }

        /// <summary>
        /// 配列の長さを取得します。
        /// </summary>
        int GetLength(int dimension);

        /// <summary>
        /// 配列の抽出を行ないます。
        /// </summary>
        void SliceTo(int dim, int index, double[] dst);

        /// <summary>
        /// 配列の置換を行ないます。
        /// </summary>
        void Replace(int dim, int index, double[] src);
    }

    /// <summary>
    /// 対称性を格納した列挙体です。
    /// </summary>
    public enum SYMMETRY
    {
        /// <summary>
        /// 不明
        /// </summary>
        UNKNOWN = -1,

        /// <summary>
        /// 非対称
        /// </summary>
        ASYMMETRIC = 0,

        /// <summary>
        /// おおよそ対称
        /// </summary>
        NEAR_SYMMETRIC = 1,

        /// <summary>
        /// 対称
        /// </summary>
        SYMMETRIC,

        /// <summary>
        /// 反対称
        /// </summary>
        ANTI_SYMMETRIC
    }
}
