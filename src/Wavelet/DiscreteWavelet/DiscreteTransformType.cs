namespace Wavelet.DiscreteWavelet
{
    /// <summary>
    /// 離散ウェーブレット変換の種類を格納した列挙体です。
    /// </summary>
    public enum DiscreteTransformType
    {
        /// <summary>
        /// 離散ウェーブレット変換
        /// </summary>
        DWT_TRANSFORM = 0,

        /// <summary>
        /// 定常離散ウェーブレット変換
        /// </summary>
        SWT_TRANSFORM
    }

    /// <summary>
    /// 離散ウェーブレットのタイプを格納した列挙体です。
    /// </summary>
    public enum WaveletName
    {
        /// <summary>
        /// Haar
        /// </summary>
        HAAR = 0,

        /// <summary>
        /// Reverse Biorthogonal(6 TAPS)
        /// </summary>
        RBIO,

        /// <summary>
        /// Daubechies
        /// </summary>
        DB,

        /// <summary>
        /// Symlets
        /// </summary>
        SYM,

        /// <summary>
        /// Coiflets
        /// </summary>
        COIF,

        /// <summary>
        /// Biorthogonal
        /// </summary>
        BIOR,

        /// <summary>
        /// Discrete Meyer
        /// </summary>
        DMEY
    }

    /// <summary>
    /// 係数を格納した列挙体です。
    /// 離散ウェーブレット変換の場合は、以下のような定義になります。
    /// Approx:Low Pass Band
    /// Detail:High Pass Band
    /// </summary>
    public enum Coefficient
    {
        /// <summary>
        /// 近似係数
        /// </summary>
        APPROX = 0,

        /// <summary>
        /// 詳細係数
        /// </summary>
        DETAIL
    }

    /// <summary>
    /// 離散ウェーブレット変換の信号値拡張モードを格納した列挙体です。
    /// </summary>
    public enum Mode
    {
        /// <summary>
        /// 無効なモード
        /// </summary>
        INVALID = -1,

        /// <summary>
        /// ゼロ拡張
        /// </summary>
        ZEROPAD = 0,

        /// <summary>
        /// 対称拡張
        /// </summary>
        SYMMETRIC,

        /// <summary>
        /// 定数拡張
        /// </summary>
        CONSTANT_EDGE,

        /// <summary>
        /// 滑らかに拡張
        /// </summary>
        SMOOTH,

        /// <summary>
        /// 周期的に拡張
        /// </summary>
        PERIODIC,

        /// <summary>
        /// 周期的な折り返し
        /// </summary>
        PERIODIZATION,

        /// <summary>
        /// 引き伸ばし
        /// </summary>
        REFLECT,

        /// <summary>
        /// 保持
        /// </summary>
        MAX
    };
}
