/*
 * Gives the Catmull-Rom weight at distance x, reaching two samples on each side.
 */
using System;
using NGPR.Properties;

namespace NGPR.Filters
{
    /// <summary>The Catmull-Rom cubic spline.</summary>
    public sealed class CatmullRomFilter : ResizeConvFilter
    {
        public CatmullRomFilter()
        {
            FilterName = Resources.FilterNameCatmullRom;
        }

        public override Double DefaultRadius => 2.0;

        public override Double GetValue(Double x)
        {
            x = Math.Abs(x);
            if (x < 1.0)
            {
                return (1.5 * x - 2.5) * x * x + 1.0;
            }
            // At x=1.5 this gives ((-0.75+2.5)*1.5-4)*1.5+2 = -0.0625, a negative lobe. At x=0.5
            // the inner piece gives 0.5625.
            return x < 2.0 ? ((-0.5 * x + 2.5) * x - 4.0) * x + 2.0 : 0.0;
        }
    }
}
