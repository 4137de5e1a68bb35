/*
 * Weight of a sinc under a Blackman window, nonzero only for |x| below 4.
 */
using System;
using NGPR.Properties;

namespace NGPR.Filters
{
    /// <summary>A sinc under an exact Blackman window of four lobes.</summary>
    public sealed class EnlargerFilter : ResizeConvFilter
    {
        public EnlargerFilter()
        {
            FilterName = Resources.FilterNameInPixioEnlarger;
        }

        public override Double DefaultRadius => 4.0;

        public override Double GetValue(Double x)
        {
            // The window's argument x/4 runs from -1 to 1 across the support.
            return Math.Abs(x) < DefaultRadius ? Clean(Sinc(x) * BlackmanExactWindow(x / DefaultRadius)) : 0.0;
        }
    }
}
