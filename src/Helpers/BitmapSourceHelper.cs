using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NGPR.Filters;

namespace NGPR.Helpers
{
    public static class BitmapSourceHelper
    {
        /// <summary>
        /// Decodes the first frame of a picture fully into memory, so the file is not held open,
        /// and returns it frozen.
        /// </summary>
        public static BitmapSource GetBitmapSourceFromFile(string filename)
        {
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                BitmapSource frame = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
                frame.Freeze();
                return frame;
            }
        }

        /// <summary>
        /// Returns an unstarted task that enlarges a frozen source through the filter and gives a
        /// frozen result at dpi, watermarked in the trial. The reporter gets the progress but is
        /// not completed, so one reporter can follow several resizes.
        /// </summary>
        public static Task<BitmapSource> LargeResize(BitmapSource source, ResizeFilter filter, double scale, int dpi, ProgressReporter progressReporter)
        {
            CancellationToken token = progressReporter.CancellationToken;
            return new Task<BitmapSource>(() =>
            {
                int w = source.PixelWidth, h = source.PixelHeight, stride = (w * 3 + 3) & ~3;
                var bytes = new byte[stride * h];
                new FormatConvertedBitmap(source, PixelFormats.Bgr24, null, 0).CopyPixels(bytes, stride, 0);
                var pixels = new Float3[w * h];
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0, k = y * stride; x < w; x++, k += 3)
                    {
                        pixels[y * w + x] = new Float3(bytes[k] / 255f, bytes[k + 1] / 255f, bytes[k + 2] / 255f);
                    }
                }
                bytes = null;

                Task<BitmapData> resize = filter.Resize(new BitmapData(pixels, w, h), scale, new ShareReporter(progressReporter));
                resize.Start();
                try
                {
                    resize.Wait(token);
                }
                catch (AggregateException)
                {
                    token.ThrowIfCancellationRequested();
                    throw;
                }
                using (BitmapData result = resize.Result)
                {
                    if (result.Pixels == null)
                    {
                        return null;
                    }
                    w = result.Width;
                    h = result.Height;
                    stride = (w * 3 + 3) & ~3;
                    bytes = new byte[stride * h];
                    // The trial's watermark: diagonal bands where the picture is pulled halfway to grey.
                    bool isTrial = AppEnvironment.Current.IsTrial;
                    int period = Math.Max(64, Math.Min(w, h) / 6);
                    for (int y = 0; y < h; y++)
                    {
                        for (int x = 0, k = y * stride; x < w; x++, k += 3)
                        {
                            Float3 p = result.Pixels[y * w + x];
                            p.Clip();
                            if (isTrial && (x + y) % period < period / 5)
                            {
                                p = p * 0.5f + new Float3(0.25f, 0.25f, 0.25f);
                            }
                            bytes[k] = (byte)(p.B * 255f + 0.5f);
                            bytes[k + 1] = (byte)(p.G * 255f + 0.5f);
                            bytes[k + 2] = (byte)(p.R * 255f + 0.5f);
                        }
                    }
                }
                token.ThrowIfCancellationRequested();
                BitmapSource bitmap = BitmapSource.Create(w, h, dpi, dpi, PixelFormats.Bgr24, null, bytes, stride);
                bitmap.Freeze();
                return bitmap;
            }, token);
        }

        /// <summary>
        /// Passes progress on to the caller's reporter; Complete only brings it to the end, since
        /// completing a ProgressReporter ends it for good.
        /// </summary>
        private sealed class ShareReporter : IProgressReporter
        {
            private readonly IProgressReporter _target;

            public ShareReporter(IProgressReporter target)
            {
                _target = target;
            }

            public CancellationToken CancellationToken => _target.CancellationToken;

            public void AddProgress(double progress)
            {
                _target.AddProgress(progress);
            }

            public void SetProgress(double progress)
            {
                _target.SetProgress(progress);
            }

            public void Complete()
            {
                _target.SetProgress(1.0);
            }
        }
    }
}
