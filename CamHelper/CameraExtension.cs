/*
 * Helpers on CamResolution: a width-plus-height sort key (1920x1080 gives 3000) and a check that
 * both sides are non-zero.
 */
namespace CamHelper
{
    public static class CameraExtension
    {
        public static uint DimensionSum(this CamResolution resolution)
        {
            return resolution.Width + resolution.Height;
        }
        public static bool IsValidResolution(this CamResolution res)
        {
            return res.Width > 0 && res.Height != 0;
        }
    }
}
