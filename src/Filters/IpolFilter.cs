/*
 * Weight of a sinc windowed by sinc(x/3), nonzero only for |x| below 3.
 */
using System;
using NGPR.Properties;

namespace NGPR.Filters
{
    /// <summary>A sinc windowed by a wider sinc (three lobes).</summary>
    public sealed class IpolFilter : ResizeConvFilter
    {
        public IpolFilter()
        {
            FilterName = Resources.FilterNameIpol;
        }

        public override Double DefaultRadius => 3.0;

        public override Double GetValue(Double x)
        {
            return Math.Abs(x) < DefaultRadius ? Clean(Sinc(x) * Sinc(x / DefaultRadius)) : 0.0;
        }
    }
}
