/*
 * Resizes a bitmap with a separable convolution whose kernel comes from a subclass through
 * GetValue and DefaultRadius. Pixels are converted to bytes and filtered horizontally into a work
 * buffer with the old height and the new width, then vertically into the output, and finally
 * converted back to floats. Each pass first builds, for every output column or row, a table of
 * source indices and weights, then applies that table in parallel. Each of the four parallel loops
 * adds a quarter of the progress and checks cancellation after every item.
 */
using System;
using System.Threading.Tasks;

namespace NGPR.Filters
{
    public abstract class ResizeConvFilter : ResizeFilter
    {
        protected sealed override BitmapData OnResize(BitmapData source, Double scaleFactor, Helpers.IProgressReporter progressReporter)
        {
            int w = source.Width, h = source.Height;

            // Sizes round up: a width of 10 at scale 0.25 gives 2.5, so 3.
            int newWidth = (int)Math.Ceiling(w * scaleFactor), newHeight = (int)Math.Ceiling(h * scaleFactor);
            if (newWidth < 1 || newHeight < 1)
            {
                // A scale small enough to give a zero size returns an empty bitmap with no pixel
                // array instead of throwing.
                return new BitmapData(null, 0, 0);
            }

            var input = new Byte3[source.Pixels.Length];
            for (int i = source.Pixels.Length - 1; i > -1; i--)
            {
                input[i] = new Byte3(source.Pixels[i]);
            }

            // The work buffer holds the horizontal result as h rows of newWidth pixels.
            Byte3[] work = new Byte3[h * newWidth];
            Byte3[] output = new Byte3[newHeight * newWidth];

            /* Generate offset and weight tables */

            double scaleX = (Double)newWidth / w, scaleY = (Double)newHeight / h;

            #region Do x pass

            ContributorEntry[] contrib = new ContributorEntry[newWidth];
            // When shrinking, the support widens by the inverse scale so each output pixel covers
            // every source pixel it replaces: DefaultRadius 3 at scaleX 0.5 gives 6.
            double support = scaleX < 1 ? DefaultRadius / scaleX : DefaultRadius;
            // Support 6 gives 13 contributor slots per output column.
            int contributorLength = (int)Math.Floor(2 * support + 1);
            // Scaling the kernel argument by scaleX stretches the kernel over the wider support
            // when shrinking; when enlarging the argument is left as is.
            var scaleAdjust = scaleX < 1d ? scaleX : 1d;
            var progress = 0.25 / newWidth;
            Parallel.For(0, newWidth, x =>
            {
                contrib[x].Count = 0;
                contrib[x].Contributors = new Contributor[contributorLength];
                contrib[x].WeightSum = 0.0;

                // Maps the output pixel's centre into source coordinates: x = 0 at scaleX 0.5
                // gives 1.0.
                double center = (x + 0.5) / scaleX;
                int startP = Math.Max((int)Math.Floor(center - support), 0);
                // The range is clamped to the image, so edge pixels get fewer contributors, and
                // dividing by WeightSum later makes up for the missing weight.
                int endP = Math.Min((int)Math.Ceiling(center + support), w - 1);

                for (int j = startP; j <= endP; j++)
                {
                    // The argument is the distance from the centre to source pixel j's centre at j
                    // + 0.5.
                    double weight = GetValue((center - j - 0.5) * scaleAdjust);
                    if (weight != 0)
                    {
                        contrib[x].Contributors[contrib[x].Count].Pixel = j;
                        contrib[x].Contributors[contrib[x].Count].Weight = weight;

                        contrib[x].WeightSum += weight;
                        contrib[x].Count++;
                    }
                }
                // Each column adds 0.25 / newWidth, so this loop adds a quarter of the progress in
                // total.
                progressReporter.AddProgress(progress);
                progressReporter.CancellationToken.ThrowIfCancellationRequested();
            });

            progress = 0.25 / h;

            Parallel.For(0, h, y =>
            {
                // Each iteration writes only its own row of the work buffer, so parallel rows
                // never write to the same pixels.
                for (int x = newWidth - 1; x > -1; x--)
                {
                    Double b = 0.0, g = 0.0, r = 0.0;
                    for (int j = contrib[x].Count - 1; j > -1; j--)
                    {
                        Double weight = contrib[x].Contributors[j].Weight;
                        if (weight == 0)
                        {
                            continue;
                        }

                        int index = (y * w) + contrib[x].Contributors[j].Pixel;
                        b += input[index].B * weight;
                        g += input[index].G * weight;
                        r += input[index].R * weight;
                    }

                    int index2 = (y * newWidth) + x;
                    // Dividing by WeightSum normalises the weights, and clamping keeps results
                    // within 0 to 255, since negative kernel lobes can push sums outside that
                    // range.
                    work[index2].B = (Byte)Math.Min(Math.Max(b / contrib[x].WeightSum, 0.0), 255.0);
                    work[index2].G = (Byte)Math.Min(Math.Max(g / contrib[x].WeightSum, 0.0), 255.0);
                    work[index2].R = (Byte)Math.Min(Math.Max(r / contrib[x].WeightSum, 0.0), 255.0);
                }
                progressReporter.AddProgress(progress);
                progressReporter.CancellationToken.ThrowIfCancellationRequested();
            });

            #endregion

            #region Do y pass

            contrib = new ContributorEntry[newHeight];
            support = scaleY < 1 ? DefaultRadius / scaleY : DefaultRadius;
            contributorLength = (int)Math.Floor(2 * support + 1);
            scaleAdjust = scaleY < 1d ? scaleY : 1d;
            progress = 0.25 / newHeight;

            Parallel.For(0, newHeight, y =>
            {
                contrib[y].Count = 0;
                contrib[y].Contributors = new Contributor[contributorLength];
                contrib[y].WeightSum = 0.0;

                double center = (y + 0.5) / scaleY;
                // Here the bounds are truncated rather than floored and ceilinged as in the
                // horizontal pass, so the range can hold one pixel fewer.
                int startP = Math.Max((int)(center - support), 0);
                int endP = Math.Min((int)(center + support), h - 1);

                for (int j = startP; j <= endP; j++)
                {
                    double weight = GetValue((center - j - 0.5) * scaleAdjust);
                    if (weight != 0)
                    {
                        contrib[y].Contributors[contrib[y].Count].Pixel = j;
                        contrib[y].Contributors[contrib[y].Count].Weight = weight;

                        contrib[y].WeightSum += weight;
                        contrib[y].Count++;
                    }
                }
                progressReporter.AddProgress(progress);
                progressReporter.CancellationToken.ThrowIfCancellationRequested();
            });

            progress = 0.25 / newWidth;

            // Each iteration writes one output column, so parallel columns never share pixels.
            Parallel.For(0, newWidth, x =>
            {
                for (int y = newHeight - 1; y > -1; y--)
                {
                    Double b = 0.0, g = 0.0, r = 0.0;
                    for (int j = contrib[y].Count - 1; j > -1; j--)
                    {
                        double weight = contrib[y].Contributors[j].Weight;
                        if (weight == 0)
                        {
                            continue;
                        }
                        // The work buffer is row-major with newWidth columns, so source row Pixel
                        // at column x is at x + Pixel * newWidth.
                        int index = x + contrib[y].Contributors[j].Pixel * newWidth;
                        b += work[index].B * weight;
                        g += work[index].G * weight;
                        r += work[index].R * weight;
                    }
                    int index2 = x + y * newWidth;
                    output[index2].B = (Byte)Math.Min(Math.Max(b / contrib[y].WeightSum, 0.0), 255.0);
                    output[index2].G = (Byte)Math.Min(Math.Max(g / contrib[y].WeightSum, 0.0), 255.0);
                    output[index2].R = (Byte)Math.Min(Math.Max(r / contrib[y].WeightSum, 0.0), 255.0);
                }
                progressReporter.AddProgress(progress);
                progressReporter.CancellationToken.ThrowIfCancellationRequested();
            });

            #endregion

            var outputBase = new Float3[output.Length];
            for (int i = output.Length - 1; i > -1; i--)
            {
                outputBase[i] = output[i].ToFloat3();
            }

            return new BitmapData(outputBase, newWidth, newHeight);
        }

        public abstract Double GetValue(Double x);

        /// <summary>
        /// For example, DefaultRadius 3 gives 6 and DefaultRadius 1.5 gives 3.
        /// </summary>
        public sealed override Int32 KernelRadius => (int)Math.Ceiling(DefaultRadius * 2d);

        public abstract Double DefaultRadius { get; }

        protected static Double BlackmanExactWindow(Double x)
        {
            // At x = 0 the window is 1.0; at x = ±1 it is about 0.0069.
            return 0.42659071 + 0.49656062 * Math.Cos(Math.PI * (x)) + 0.07684867 * Math.Cos(2 * Math.PI * (x));
        }

        protected static Double Clean(Double x)
        {
            // Magnitudes below 1.25e-5 become exactly zero, and zero weights are never stored by
            // the passes.
            return Math.Abs(x) < 0.000012500000 ? 0.0 : x;
        }

        protected static Double Sinc(Double x)
        {
            x *= Math.PI;
            // This is the normalised sinc, so Sinc(1) is about 0. Near zero it uses the series 1 -
            // x²/6 + x⁴/120, which gives 1 at x = 0 instead of 0/0.
            return x < 0.01 && x > -0.01 ? 1 + x * x * (-1d / 6d + x * x * 1d / (1d * 2d * 3d * 4d * 5)) : Math.Sin(x) / x;
        }

        private struct Byte3
        {
            public Byte B, G, R;
            public Byte3(Float3 v)
            {
                // Casting truncates, so a channel of 0.999 becomes 254, not 255.
                B = (Byte)(v.B * 255);
                G = (Byte)(v.G * 255);
                R = (Byte)(v.R * 255);
            }
            public Float3 ToFloat3()
            {
                Float3 v;
                v.B = B / 255f;
                v.G = G / 255f;
                v.R = R / 255f;
                return v;
            }
        }

        private struct Contributor
        {
            public Int32 Pixel;
            public Double Weight;
        }

        private struct ContributorEntry
        {
            /// <summary>
            /// Only the first Count slots of Contributors hold data; the rest stay unused.
            /// </summary>
            public Int32 Count;
            public Contributor[] Contributors;
            public Double WeightSum;
        }
    }
}
