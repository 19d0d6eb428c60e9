namespace TelveNo
{
    /// <summary>
    /// OXYZANの原点の座標系
    /// </summary>
    public enum enmOriginType
    {
        /// <summary>
        /// XYZ表色系
        /// </summary>
        XYZ = 0,
        /// <summary>
        /// RGB表色系
        /// </summary>
        sRGB = 1,
        /// <summary>
        /// 99 marks an origin that is neither XYZ nor sRGB. It stays apart from the real values,
        /// which start at 0.
        /// </summary>
        Unknown = 99
    }
}
