using System;
using NGPR.Properties;

namespace NGPR.Filters
{
    /// <summary>Nearest neighbour: the half-open box puts exactly one sample inside at enlargement.</summary>
    public sealed class BoxFilter : ResizeConvFilter
    {
        public BoxFilter()
        {
            FilterName = Resources.FilterNameBox;
        }

        public override Double DefaultRadius => 0.5;

        public override Double GetValue(Double x)
        {
            return x >= -0.5 && x < 0.5 ? 1.0 : 0.0;
        }
    }
}
