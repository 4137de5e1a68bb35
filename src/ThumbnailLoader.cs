/*
 * Loads small thumbnails for photos in the background. QueueLoad adds a photo once to a shared
 * list and wakes a worker; one worker thread per processor waits on that list, takes the most
 * recently queued photo that is visible, decodes its first frame and scales it to fit 128 by 128
 * without enlarging. The frozen bitmap is assigned to photo.Thumbnail on the UI dispatcher. The
 * list itself serves as both the lock and the monitor the workers wait on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NGPR
{
    static class ThumbnailLoader
    {
        /// <summary>
        /// Pending photos, guarded by locking the list itself; Dequeue must only run while that
        /// lock is held.
        /// </summary>
        static readonly List<Photo> Photos;
        /// <summary>
        /// Workers start on first use of the class: ProcessorCount background STA threads at
        /// below-normal priority, which loop forever but do not keep the process alive.
        /// </summary>
        static ThumbnailLoader()
        {
            Photos = new List<Photo>();

            for (int i = Environment.ProcessorCount - 1; i > -1; i--)
            {
                var thread = new Thread(DoWork)
                    {
                        IsBackground = true,
                        Name = "ThumbnailLoader" + i,
                        Priority = ThreadPriority.BelowNormal
                    };

                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
        }

        /// <summary>
        /// Returns per-axis scale factors for fitting contentSize into availableSize. Uniform gives
        /// both axes the smaller ratio, UniformToFill the larger, Fill each its own, and None
        /// leaves 1. A zero or negative content size gives 0 on that axis. StretchDirection then
        /// clamps: UpOnly to at least 1, DownOnly to at most 1.
        /// </summary>
        static Size ComputeScaleFactor(Size availableSize, Size contentSize, Stretch stretch, StretchDirection stretchDirection)
        {
            var scaleX = 1.0;
            var scaleY = 1.0;

            if (stretch == Stretch.Uniform ||
                stretch == Stretch.UniformToFill ||
                stretch == Stretch.Fill)
            {
                scaleX = contentSize.Width <= 0.0 ? 0.0 : availableSize.Width / contentSize.Width;
                scaleY = contentSize.Height <= 0.0 ? 0.0 : availableSize.Height / contentSize.Height;

                switch (stretch)
                {
                    case Stretch.Uniform:
                        scaleX = scaleY = Math.Min(scaleX, scaleY);
                        break;
                    case Stretch.UniformToFill:
                        scaleX = scaleY = Math.Max(scaleX, scaleY);
                        break;
                    case Stretch.Fill:
                        break;
                    default:
                        break;
                }

                // An infinite available dimension copies the other axis's factor, and both
                // infinite gives 1; for example, width infinite, height 200 and content 100 by 50
                // under Uniform gives scaleY 4, so both are 4.
                if (double.IsPositiveInfinity(availableSize.Width))
                {
                    if (double.IsPositiveInfinity(availableSize.Height))
                    {
                        scaleY = 1.0;
                    }

                    scaleX = scaleY;
                }
                else if (double.IsPositiveInfinity(availableSize.Height))
                {
                    scaleY = scaleX;
                }

                switch (stretchDirection)
                {
                    case StretchDirection.UpOnly:
                        if (scaleX < 1.0)
                        {
                            scaleX = 1.0;
                        }

                        if (scaleY < 1.0)
                        {
                            scaleY = 1.0;
                        }
                        break;

                    case StretchDirection.DownOnly:
                        if (scaleX > 1.0)
                        {
                            scaleX = 1.0;
                        }

                        if (scaleY > 1.0)
                        {
                            scaleY = 1.0;
                        }
                        break;

                    default:
                        break;
                }
            }

            return new Size(scaleX, scaleY);
        }

        /// <summary>
        /// Scales to fit 128 by 128 keeping aspect, never enlarging. A 1024 by 768 image gives
        /// min(0.125, 0.1667) = 0.125, so 128 by 96; a 100 by 50 image gives 1.28, clamped to 1,
        /// and is returned unchanged.
        /// </summary>
        static BitmapSource CreateThumbnail(BitmapSource image)
        {
            var pixelSize = new Size(image.PixelWidth, image.PixelHeight);
            var scale = ComputeScaleFactor(new Size(128d, 128d), pixelSize, Stretch.Uniform, StretchDirection.DownOnly);
            if (scale.Width != 1d || scale.Height != 1d)
            {
                return new TransformedBitmap(image, new ScaleTransform(scale.Width, scale.Height));
            }
            return image;
        }

        /// <summary>
        /// Scans from the end so the most recently queued visible photo is taken first; photos with
        /// VisibleCount 0 stay in the list for a later pass.
        /// </summary>
        static Photo Dequeue()
        {
            for (var i = Photos.Count - 1; i > -1; i--)
            {
                var item = Photos[i];
                if (item.VisibleCount > 0)
                {
                    Photos.RemoveAt(i);
                    return item;
                }
            }

            return null;
        }

        static void DoWork()
        {
            while (true)
            {
                Photo item;
                lock (Photos)
                {
                    // Monitor.Wait releases the lock while sleeping; on each wake the list is
                    // scanned again, since a pulse may bring only invisible photos.
                    while ((item = Dequeue()) == null)
                    {
                        Monitor.Wait(Photos);
                    }
                }

                // Loading happens outside the lock, so other workers and QueueLoad are not held up
                // meanwhile.
                Load(item);
            }
        }

        static void Load(Photo photo)
        {
            // Any failure while opening or decoding is swallowed; the photo's queued flag stays
            // set, so QueueLoad will not queue it again.
            try
            {
                BitmapSource image = null;

                using (var stream = new FileStream(photo.Filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // With no caching the decoder reads from the stream, so the pixels are copied
                    // into a WriteableBitmap inside the using block, before the stream closes.
                    var decoder = BitmapDecoder.Create(stream,
                        BitmapCreateOptions.IgnoreColorProfile,
                        BitmapCacheOption.None);

                    var frame = decoder.Frames[0];
                    // The frame's embedded thumbnail is used when present, else the full frame;
                    // Freeze makes the bitmap usable from the UI thread.
                    image = new WriteableBitmap(CreateThumbnail(frame.Thumbnail ?? frame));
                    image.Freeze();
                }

                if (image != null)
                {
                    // photo.Thumbnail is assigned on the UI thread rather than on this worker.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => photo.Thumbnail = image));
                }
            }
            catch (Exception)
            {
                // Do nothing
            }
        }

        public static void QueueLoad(Photo photo)
        {
            // Interlocked.Exchange sets ThumbnailQueued to 1 and returns the old value, so only
            // the first call for a photo queues it, even across threads.
            if (Interlocked.Exchange(ref photo.ThumbnailQueued, 1) != 0)
                return;

            lock (Photos)
            {
                Photos.Add(photo);
                // Pulse wakes one waiting worker; if none is waiting, the next worker to check the
                // list finds the photo before it waits.
                Monitor.Pulse(Photos);
            }
        }
    }
}
