namespace CameraUILib
{
    /// <summary>
    /// 画笔模式
    /// </summary>
    public enum PenMode
    {
        /// <summary>
        /// Value 0, so unassigned PenMode fields and default(PenMode) hold None.
        /// </summary>
        None,
        /// <summary>
        /// 指针
        /// </summary>
        POINTER,
        /// <summary>
        /// 画笔
        /// </summary>
        PEN,
        /// <summary>
        /// 橡皮
        /// </summary>
        ERASER
    }
}
