using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NGPR.Filters
{
    /// <summary>
    /// Finds the edges of a Gaussian-smoothed copy of a picture (gradient magnitude of its
    /// luminance in 0..255 units, kept by low/high hysteresis) and sharpens, blurs or raises the
    /// local contrast along them.
    /// </summary>
    public sealed class EdgeEnhancement
    {
        private readonly BitmapData _source;

        public EdgeEnhancement(BitmapData source)
        {
            _source = source;
        }

        private static float Luminance(Float3 p)
        {
            return 255f * (0.114f * p.B + 0.587f * p.G + 0.299f * p.R);
        }

        /// <summary>Gaussian blur of sigma radius over 2 r + 1 taps, borders replicated.</summary>
        private static Float3[] Smooth(Float3[] input, int w, int h, float radius, int r)
        {
            var kernel = new float[2 * r + 1];
            float sum = 0f;
            for (int t = -r; t <= r; t++)
            {
                sum += kernel[t + r] = (float)Math.Exp(-t * t / (2.0 * radius * radius));
            }
            for (int t = 0; t < kernel.Length; t++)
            {
                kernel[t] /= sum;
            }

            var output = new Float3[input.Length];
            var smooth = new Float3[input.Length];
            Parallel.For(0, h, y =>
            {
                for (int x = 0; x < w; x++)
                {
                    var v = new Float3();
                    for (int t = -r; t <= r; t++)
                    {
                        v += input[y * w + Math.Min(Math.Max(x + t, 0), w - 1)] * kernel[t + r];
                    }
                    output[y * w + x] = v;
                }
            });
            Parallel.For(0, h, y =>
            {
                for (int x = 0; x < w; x++)
                {
                    var v = new Float3();
                    for (int t = -r; t <= r; t++)
                    {
                        v += output[Math.Min(Math.Max(y + t, 0), h - 1) * w + x] * kernel[t + r];
                    }
                    smooth[y * w + x] = v;
                }
            });
            return smooth;
        }

        /// <param name="edgeBlurRadius">Sigma of the blur that the sharpening and blurring along the
        /// edges work from.</param>
        public BitmapData Process(bool isShowEdge, bool isNormalizeEdgeContrast, float lowEdgeThreshold, float highEdgeThreshold,
                                  float gaussianKernelEdgeRadius, int gaussianKernelEdgeWidth, float edgeBlurSharpen, float edgeContrast, float edgeBlurRadius)
        {
            int w = _source.Width, h = _source.Height;
            Float3[] input = _source.Pixels;
            if (input == null)
            {
                return new BitmapData(null, w, h);
            }

            var output = new Float3[input.Length];
            var smooth = Smooth(input, w, h, gaussianKernelEdgeRadius, Math.Max(gaussianKernelEdgeWidth, 1) / 2);
            // The blur and sharpening along the edges use their own radius; 0 leaves the pixels as they are.
            var blurred = edgeBlurRadius > 0f ? Smooth(input, w, h, edgeBlurRadius, (int)Math.Ceiling(3 * edgeBlurRadius)) : input;

            // Gradient magnitude by central differences, borders replicated.
            var magnitude = new float[input.Length];
            Parallel.For(0, h, y =>
            {
                int up = Math.Max(y - 1, 0) * w, down = Math.Min(y + 1, h - 1) * w;
                for (int x = 0; x < w; x++)
                {
                    float gx = Luminance(smooth[y * w + Math.Min(x + 1, w - 1)]) - Luminance(smooth[y * w + Math.Max(x - 1, 0)]);
                    float gy = Luminance(smooth[down + x]) - Luminance(smooth[up + x]);
                    magnitude[y * w + x] = (float)Math.Sqrt(gx * gx + gy * gy) / 2f;
                }
            });

            // Hysteresis: edges are the pixels above the high threshold and those above the low one
            // connected to them.
            var isEdge = new bool[input.Length];
            var stack = new Stack<int>();
            for (int i = 0; i < input.Length; i++)
            {
                if (magnitude[i] >= highEdgeThreshold)
                {
                    isEdge[i] = true;
                    stack.Push(i);
                }
            }
            while (stack.Count > 0)
            {
                int i = stack.Pop(), x0 = i % w, y0 = i / w;
                for (int y = Math.Max(y0 - 1, 0); y <= Math.Min(y0 + 1, h - 1); y++)
                {
                    for (int x = Math.Max(x0 - 1, 0); x <= Math.Min(x0 + 1, w - 1); x++)
                    {
                        int j = y * w + x;
                        if (!isEdge[j] && magnitude[j] >= lowEdgeThreshold)
                        {
                            isEdge[j] = true;
                            stack.Push(j);
                        }
                    }
                }
            }

            var white = new Float3(1f, 1f, 1f);
            // Sharpening pushes a pixel away from its blurred value (up to twice the difference),
            // blurring pulls it toward it (all the way at -10).
            float blurSharpen = edgeBlurSharpen > 0f ? edgeBlurSharpen / 5f : edgeBlurSharpen / 10f;
            Parallel.For(0, h, y =>
            {
                for (int x = 0; x < w; x++)
                {
                    int i = y * w + x;
                    if (isShowEdge)
                    {
                        output[i] = isEdge[i] ? white : new Float3();
                        continue;
                    }
                    Float3 p = input[i];
                    if (isEdge[i])
                    {
                        p += (input[i] - blurred[i]) * blurSharpen;
                        // Local contrast: the luminance moves away from its local mean; normalized,
                        // the gain shrinks on strong edges and grows on weak ones.
                        float gain = edgeContrast / 10f;
                        if (isNormalizeEdgeContrast)
                        {
                            gain *= highEdgeThreshold / Math.Max(magnitude[i], lowEdgeThreshold);
                        }
                        float delta = gain * (Luminance(input[i]) - Luminance(smooth[i])) / 255f;
                        p += new Float3(delta, delta, delta);
                        p.Clip();
                    }
                    output[i] = p;
                }
            });
            return new BitmapData(output, w, h);
        }
    }
}
