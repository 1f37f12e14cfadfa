/*
 * Value type for a capture size; equality and hash use only Width and Height, so Friendlyname
 * never affects matching or de-duplication.
 */
using System;
using System.Linq.Expressions;

namespace CamHelper
{
    public struct CamResolution
    {
        public string Friendlyname { get; set; }

        public uint Width { get; set; }
        public uint Height { get; set; }

        public override string ToString()
        {
            return $"{Width}*{Height}";
        }

        #region Overrides of ValueType

        public override bool Equals(object obj)
        {
            // A null obj also lands here and returns false.
            if (obj?.GetType().Name != nameof(CamResolution))
            {
                return false;
            }
            var resolution = (CamResolution)obj;
            return resolution.Width == Width && resolution.Height == Height;
        }

        public override int GetHashCode()
        {
            // Example: 640x480 hashes to 640 XOR 480 = 864.
            return (int)(Width ^ Height);
        }

        #endregion
    }
}
