/*
 * A value type holding a pixel's three channels, with per-channel arithmetic used by the filters.
 * The operators never clamp, so Clip is applied where a value must end up in 0..1.
 */
namespace NGPR.Filters
{
    /// <summary>
    /// One pixel as blue, green and red channels, each 0..1.
    /// </summary>
    public struct Float3
    {
        /// <summary>
        /// Field order blue, green, red matches the Bgr24 bytes that the pixels are converted from.
        /// </summary>
        public float B, G, R;

        public Float3(float b, float g, float r)
        {
            B = b;
            G = g;
            R = r;
        }

        public static Float3 operator +(Float3 a, Float3 b)
        {
            return new Float3(a.B + b.B, a.G + b.G, a.R + b.R);
        }

        public static Float3 operator -(Float3 a, Float3 b)
        {
            return new Float3(a.B - b.B, a.G - b.G, a.R - b.R);
        }

        /// <summary>
        /// The float must be on the right: p * 0.5f compiles, 0.5f * p does not.
        /// </summary>
        public static Float3 operator *(Float3 a, float f)
        {
            return new Float3(a.B * f, a.G * f, a.R * f);
        }

        public static Float3 operator /(Float3 a, float f)
        {
            return new Float3(a.B / f, a.G / f, a.R / f);
        }

        /// <summary>Clamps each channel to 0..1 in place.</summary>
        public void Clip()
        {
            B = B < 0f ? 0f : B > 1f ? 1f : B;
            G = G < 0f ? 0f : G > 1f ? 1f : G;
            R = R < 0f ? 0f : R > 1f ? 1f : R;
        }
    }
}
