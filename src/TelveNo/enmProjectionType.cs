namespace TelveNo
{
    /// <summary>
    /// カメラの投影方法（全方位カメラか透視投影方式か）
    /// </summary>
    public enum enmProjectionType
    {
        /// <summary>
        /// 透視投影方式
        /// </summary>
        Perspective = 0,
        /// <summary>
        /// 全方位カメラ
        /// </summary>
        Omni = 1,
        /// <summary>
        /// 99 marks a projection that is neither perspective nor omnidirectional.
        /// </summary>
        Unknown = 99
    }
}
