namespace VideoShow.controls
{
    /// <summary>
    /// 摄像头对比列表项（listboxCam）：index、可绑定的 IsSelected 沿用 CompareItem
    /// </summary>
    public class CamCompareItem : CompareItem
    {
        /// <summary>
        /// Serves as the ID for compare and close; matching is by name.
        /// </summary>
        public string CamName { get; set; }
    }
}
