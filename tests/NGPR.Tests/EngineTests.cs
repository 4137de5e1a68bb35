/*
 * Tests the engine's building blocks on small synthetic images and fake threading contexts:
 * clamped properties and their binary round trip, undo/redo/reset over registered properties,
 * progress delivered through a synchronization context, wavelet denoising, edge detection and
 * sharpening, and enlargement by four resize filters. The Image helper builds each test picture
 * from a per-pixel function. CountingContext and LoopContext stand in for a UI thread. The
 * enlargement test reaches the non-public OnResize through reflection.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using NGPR.Filters;
using NGPR.Helpers;
using Xunit;

namespace NGPR.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Pixels are stored row by row at index y * w + x, so with w = 40 pixel (19, 10) sits at
        /// 10 * 40 + 19, the index form the asserts below use.
        /// </summary>
        private static BitmapData Image(int w, int h, Func<int, int, Float3> pixel)
        {
            var pixels = new Float3[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    pixels[y * w + x] = pixel(x, y);
                }
            }
            return new BitmapData(pixels, w, h);
        }

        private static Float3 Gray(float v)
        {
            return new Float3(v, v, v);
        }

        [Fact]
        public void PropertiesAreCoercedAndSurviveWriteRead()
        {
            var f = new FloatProperty("F") { Minimum = 0f, Maximum = 3f };
            var i = new IntProperty("I") { Minimum = 1, Maximum = 40 };
            // Values outside Minimum..Maximum are clamped on assignment: 50 becomes 3 and -5
            // becomes 1.
            f.Value = 50f;
            i.Value = -5;
            Assert.Equal(3f, f.Value);
            Assert.Equal(1, i.Value);
            f.Value = 1.5f;

            var stream = new MemoryStream();
            f.Write(new BinaryWriter(stream));
            // Rewinding to the start lets the reader see the bytes just written.
            stream.Position = 0;
            var g = new FloatProperty("F") { Minimum = 0f, Maximum = 3f };
            g.Read(new BinaryReader(stream));
            Assert.Equal(1.5f, g.Value);
        }

        [Fact]
        public void UndoRedoAndReset()
        {
            var undo = new UndoService();
            var f = new FloatProperty("F", 1f) { Minimum = 0f, Maximum = 10f };
            var i = new IntProperty("I", 16) { Minimum = 1, Maximum = 40 };
            var b = new BoolProperty("B");
            undo.RegisterProperty(f);
            undo.RegisterProperty(i);
            undo.RegisterProperty(b);
            // Registering properties records no history, so nothing can be undone, redone or reset
            // yet.
            Assert.False(undo.CanUndo || undo.CanRedo || undo.CanReset);

            f.Value = 2f;
            i.Value = 20;
            b.Value = true;
            // Undo reverses changes newest first, so two steps restore b and then i and leave f at
            // 2.
            undo.Undo();
            undo.Undo();
            Assert.Equal(16, i.Value);
            Assert.False(b.Value);
            Assert.True(undo.CanRedo);
            undo.Redo();
            Assert.Equal(20, i.Value);
            f.Value = 3f; // a new change drops the redo step
            Assert.False(undo.CanRedo);
            // The history is now f 1→2, i 16→20, f 2→3, so three undos walk back to the starting
            // values.
            undo.Undo();
            undo.Undo();
            undo.Undo();
            Assert.Equal(1f, f.Value);
            Assert.False(undo.CanUndo);

            undo.Redo();
            undo.Reset(); // f = 2 is now the reset value
            Assert.False(undo.CanUndo || undo.CanRedo || undo.CanReset);
            i.Value = 30;
            b.Value = true;
            Assert.True(undo.CanReset);
            // ResetUndoRedo returns every property to the baseline taken at Reset (f 2, i 16, b
            // false) and clears all history.
            undo.ResetUndoRedo();
            Assert.Equal(2f, f.Value);
            Assert.Equal(16, i.Value);
            Assert.False(b.Value);
            Assert.False(undo.CanUndo || undo.CanRedo || undo.CanReset);
        }

        /// <summary>
        /// Runs each callback at once on the calling thread and counts Send and Post calls.
        /// Interlocked keeps the counts right when callers are on other threads.
        /// </summary>
        private sealed class CountingContext : SynchronizationContext
        {
            public int Sends;
            public int Posts;

            public override void Send(SendOrPostCallback d, object state)
            {
                Interlocked.Increment(ref Sends);
                d(state);
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                Interlocked.Increment(ref Posts);
                d(state);
            }
        }

        /// <summary>A thread that runs what is sent or posted to it in turn, as a UI thread does.</summary>
        private sealed class LoopContext : SynchronizationContext
        {
            private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

            public LoopContext()
            {
                // The thread makes this context current for itself, so objects created on it
                // capture the loop. It is a background thread, so it does not keep the test
                // process alive.
                new Thread(() =>
                {
                    SetSynchronizationContext(this);
                    foreach (var action in _queue.GetConsumingEnumerable())
                    {
                        action();
                    }
                }) { IsBackground = true }.Start();
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _queue.Add(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                // Send blocks the caller until the loop thread has run the callback, as a UI
                // thread's Send does.
                var done = new ManualResetEventSlim();
                _queue.Add(() => { d(state); done.Set(); });
                done.Wait();
            }
        }

        /// <summary>
        /// Polls up to 500 times at 10 ms, about five seconds, then asserts the condition once more
        /// so that a timeout fails the test.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int n = 0; n < 500 && !condition(); n++)
            {
                Thread.Sleep(10);
            }
            Assert.True(condition());
        }

        [Fact]
        public void ProgressReporterDeliversThroughItsContext()
        {
            var context = new CountingContext();
            var previous = SynchronizationContext.Current;
            // The counting context is current only while the reporter is constructed. The finally
            // block restores the previous one, so the test thread's context is left unchanged.
            SynchronizationContext.SetSynchronizationContext(context);
            ProgressReporter reporter;
            try
            {
                reporter = new ProgressReporter(CancellationToken.None);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            using (reporter)
            {
                reporter.AddProgress(0.25);
                // The test polls instead of asserting at once, so it holds whether the update
                // lands directly or through the context.
                WaitFor(() => reporter.Progress == 0.25);
                reporter.SetProgress(0.5);
                WaitFor(() => reporter.Progress == 0.5);
                reporter.Complete();
                WaitFor(() => reporter.IsCompleted && reporter.Progress == 1.0);
            }
            // Each of the three calls should reach the context at least once, by Send or by Post.
            Assert.True(context.Sends + context.Posts >= 3);

            // Disposed on its own busy thread while the worker waits there in Send, it lets go.
            var loop = new LoopContext();
            ProgressReporter owned = null;
            var disposed = new ManualResetEventSlim();
            // Building the reporter on the loop thread ties it to LoopContext.
            loop.Send(_ => owned = new ProgressReporter(CancellationToken.None), null);
            // The loop thread sleeps 200 ms before disposing, so the AddProgress call below is
            // already waiting on that busy thread.
            loop.Post(_ => { Thread.Sleep(200); owned.Dispose(); disposed.Set(); }, null);
            owned.AddProgress(0.5);
            // Disposal has five seconds to finish.
            Assert.True(disposed.Wait(5000));
        }

        /// <summary>
        /// Gives the population variance of the G channel as the mean of squares minus the squared
        /// mean. For G values 0 and 1 that is 0.5 − 0.25 = 0.25.
        /// </summary>
        private static double Variance(BitmapData data)
        {
            double sum = 0, sum2 = 0;
            foreach (var p in data.Pixels)
            {
                sum += p.G;
                sum2 += p.G * p.G;
            }
            return sum2 / data.Pixels.Length - (sum / data.Pixels.Length) * (sum / data.Pixels.Length);
        }

        [Fact]
        public void WaveletDenoiserLowersNoiseAndKeepsImageAtZero()
        {
            // A fixed seed makes the noise repeatable: each pixel is 0.5 plus or minus at most
            // 0.04.
            var random = new Random(1);
            var noisy = Image(64, 64, (x, y) => Gray(0.5f + (float)(random.NextDouble() - 0.5) * 0.08f));
            var copy = (Float3[])noisy.Pixels.Clone();
            // Strength 0 must leave every pixel exactly unchanged.
            WaveletDenoiser.Denoise(noisy, 0f);
            Assert.Equal(copy, noisy.Pixels);
            double before = Variance(noisy);
            WaveletDenoiser.Denoise(noisy, 1f);
            // Strength 1 must cut the variance by more than a factor of four.
            Assert.True(Variance(noisy) < before / 4);
        }

        [Fact]
        public void EdgeEnhancementFindsAndSharpensAStep()
        {
            // The step goes from 0.2 to 0.8 between columns 19 and 20.
            Func<BitmapData> step = () => Image(40, 20, (x, y) => Gray(x < 20 ? 0.2f : 0.8f));
            // With the first flag true the result is an edge map. Both columns beside the step
            // read 1, and columns far from it read 0.
            var edges = new EdgeEnhancement(step()).Process(true, false, 2.5f, 7.5f, 2f, 16, 0f, 0f, 0f);
            Assert.Equal(1f, edges.Pixels[10 * 40 + 19].G);
            Assert.Equal(1f, edges.Pixels[10 * 40 + 20].G);
            Assert.Equal(0f, edges.Pixels[10 * 40 + 2].G);
            Assert.Equal(0f, edges.Pixels[10 * 40 + 37].G);

            var flat = new EdgeEnhancement(Image(40, 20, (x, y) => Gray(0.5f))).Process(true, false, 2.5f, 7.5f, 2f, 16, 0f, 0f, 0f);
            Assert.All(flat.Pixels, p => Assert.Equal(0f, p.G));

            // With the first flag false the result is the sharpened image. The jump across the
            // step must exceed the original 0.6 by 0.1, values must overshoot below 0.2 and above
            // 0.8 beside it, and far columns stay at 0.2.
            var sharp = new EdgeEnhancement(step()).Process(false, false, 2.5f, 7.5f, 2f, 16, 5f, 0f, 2f);
            Assert.True(sharp.Pixels[10 * 40 + 20].G - sharp.Pixels[10 * 40 + 19].G > 0.6f + 0.1f);
            Assert.True(sharp.Pixels[10 * 40 + 18].G < 0.2f && sharp.Pixels[10 * 40 + 21].G > 0.8f);
            Assert.Equal(0.2f, sharp.Pixels[10 * 40 + 2].G, 4);

            var unblurred = new EdgeEnhancement(step()).Process(false, false, 2.5f, 7.5f, 2f, 16, 5f, 0f, 0f);
            Assert.Equal(0.2f, unblurred.Pixels[10 * 40 + 18].G, 4); // no blur radius, nothing to sharpen from
        }

        /// <summary>
        /// A progress sink that ignores every report and can never be cancelled.
        /// </summary>
        private sealed class NoProgress : IProgressReporter
        {
            public CancellationToken CancellationToken => CancellationToken.None;
            public void AddProgress(double progress) { }
            public void Complete() { }
            public void SetProgress(double progress) { }
        }

        [Fact]
        public void EnlargementKeepsFlatFlatAndStepsInPlace()
        {
            foreach (var filterType in new[] { typeof(BoxFilter), typeof(CatmullRomFilter), typeof(IpolFilter), typeof(EnlargerFilter) })
            {
                // Each filter is created without running any constructor.
                EnlargeFlatAndSteps(FormatterServices.GetUninitializedObject(filterType));
            }
        }

        private static void EnlargeFlatAndSteps(object filter)
        {
            // The non-public instance method is declared on ResizeConvFilter and is invoked on
            // each filter with the source image, scale 2.5 and the silent progress sink.
            var onResize = typeof(ResizeConvFilter).GetMethod("OnResize", BindingFlags.Instance | BindingFlags.NonPublic);
            Func<BitmapData, BitmapData> enlarge = source => (BitmapData)onResize.Invoke(filter, new object[] { source, 2.5, new NoProgress() });

            // B steps along x, G along y, R is flat; 8 x 8 pixels give 20 x 20, the steps at 10.
            var result = enlarge(Image(8, 8, (x, y) => new Float3(x < 4 ? 0.2f : 0.8f, y < 4 ? 0.2f : 0.8f, 0.6f)));
            Assert.Equal(20, result.Width);
            Assert.Equal(20, result.Height);
            // The tolerance is two 8-bit levels.
            const float tolerance = 2f / 255f;
            for (int y = 0; y < 20; y++)
            {
                for (int x = 0; x < 20; x++)
                {
                    Float3 p = result.Pixels[y * 20 + x];
                    Assert.InRange(p.R, 0.6f - tolerance, 0.6f + tolerance);
                    Assert.True(x < 10 ? p.B < 0.5f : p.B > 0.5f);
                    Assert.True(y < 10 ? p.G < 0.5f : p.G > 0.5f);
                    // Columns 0–3 and 16–19 lie far from the step at 10, so B must match the
                    // source level there. Middle columns only need to fall on the correct side of
                    // 0.5.
                    if (x < 4 || x > 15)
                    {
                        Assert.InRange(p.B, (x < 4 ? 0.2f : 0.8f) - tolerance, (x < 4 ? 0.2f : 0.8f) + tolerance);
                    }
                    if (y < 4 || y > 15)
                    {
                        Assert.InRange(p.G, (y < 4 ? 0.2f : 0.8f) - tolerance, (y < 4 ? 0.2f : 0.8f) + tolerance);
                    }
                }
            }
        }
    }
}
