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
            return Math.Abs(x) < 3.0 ? Clean(Sinc(x) * Sinc(x / 3.0)) : 0.0;
        }
    }
}
