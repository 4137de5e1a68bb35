using System;
using System.Threading.Tasks;

namespace NGPR.Filters
{
    /// <summary>
    /// Wavelet shrinkage: an a-trous decomposition with the [1 2 1]/4 kernel splits the picture into
    /// detail layers, and each detail coefficient is soft-thresholded (moved toward zero by up to a
    /// threshold that grows with the amount and halves on each coarser level).
    /// </summary>
    public static class WaveletDenoiser
    {
        private const int Levels = 3;

        /// <summary>Threshold of the finest level at amount 1 (about 13 of 255 levels).</summary>
        private const float MaxThreshold = 0.05f;

        public static void Denoise(BitmapData data, float amount)
        {
            if (amount <= 0f || data.Pixels == null)
            {
                return;
            }
            Float3[] pixels = data.Pixels;
            int w = data.Width, h = data.Height;
            var c = (Float3[])pixels.Clone();
            var tmp = new Float3[pixels.Length];
            var s = new Float3[pixels.Length];
            float t = MaxThreshold * amount;
            for (int level = 0, step = 1; level < Levels; level++, step *= 2, t /= 2f)
            {
                int d = step;
                // Horizontal then vertical pass of the kernel with holes, borders replicated.
                Parallel.For(0, h, y =>
                {
                    int row = y * w;
                    for (int x = 0; x < w; x++)
                    {
                        tmp[row + x] = (c[row + Math.Max(x - d, 0)] + c[row + x] * 2f + c[row + Math.Min(x + d, w - 1)]) / 4f;
                    }
                });
                float threshold = t;
                Parallel.For(0, h, y =>
                {
                    int up = Math.Max(y - d, 0) * w, row = y * w, down = Math.Min(y + d, h - 1) * w;
                    for (int x = 0; x < w; x++)
                    {
                        Float3 smooth = (tmp[up + x] + tmp[row + x] * 2f + tmp[down + x]) / 4f;
                        Float3 detail = c[row + x] - smooth;
                        // The picture is the coarse layer plus all details: removing the part that
                        // soft thresholding takes off a detail is the same as rebuilding it.
                        Float3 p = pixels[row + x];
                        p.B -= Math.Max(-threshold, Math.Min(threshold, detail.B));
                        p.G -= Math.Max(-threshold, Math.Min(threshold, detail.G));
                        p.R -= Math.Max(-threshold, Math.Min(threshold, detail.R));
                        pixels[row + x] = p;
                        s[row + x] = smooth;
                    }
                });
                var swap = c;
                c = s;
                s = swap;
            }
            for (int i = pixels.Length - 1; i > -1; i--)
            {
                pixels[i].Clip();
            }
        }
    }
}
