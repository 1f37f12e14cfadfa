namespace CamHelper
{
    /// <summary>
    /// Image source
    /// </summary>
    public enum ImageOriginalSource
    {
        /// <summary>
        /// From import
        /// </summary>
        Import,

        /// <summary>
        /// From Enhance
        /// </summary>
        Enhance,

        /// <summary>
        /// From Camera
        /// </summary>
        Capture,

        /// <summary>
        /// From MGLink
        /// </summary>
        MGLink,

        /// <summary>
        /// From Video
        /// </summary>
        Video,
    }
}
