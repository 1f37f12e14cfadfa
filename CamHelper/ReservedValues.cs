/*
 * Fixed camera resolutions: a default, named 4K and 1080p presets, and an ordered list of choices
 * from largest to smallest.
 */
using System.Collections.Generic;

namespace CamHelper
{
    public static class ReservedValues
    {
        /// <summary>
        /// InitResolution and OneKResolution hold the same 1920 by 1080 values but are separate
        /// instances.
        /// </summary>
        public static readonly CamResolution InitResolution = new CamResolution { Width = 1920, Height = 1080 };
        public static readonly CamResolution FourKResolution = new CamResolution { Width = 3840, Height = 2160 };
        public static readonly CamResolution OneKResolution = new CamResolution { Width = 1920, Height = 1080 };

        public static readonly IReadOnlyList<CamResolution> Resolutions =
            new List<CamResolution>
            {
                new CamResolution(){ Width =3840, Height = 2160 },
                new CamResolution{  Width = 2592, Height = 1944},
                new CamResolution(){Width =1920,Height = 1080 },
            };
    }
}
