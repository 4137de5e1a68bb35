/*
 * Checks that WeakEvent calls handlers whose targets are still alive, drops handlers whose targets
 * were garbage-collected, and stops calling a handler once it is removed.
 */
using System;
using System.Runtime.CompilerServices;
using NGPR.Helpers;
using Xunit;

namespace NGPR.Tests
{
    public class ResizePageTests
    {
        sealed class Listener
        {
            public int Calls;

            public void Handle(object sender, EventArgs e)
            {
                Calls++;
            }
        }

        /// <summary>
        /// NoInlining keeps the listener local to this frame, so nothing reaches it once the method
        /// returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static WeakReference AddDeadListener(WeakEvent<EventHandler> weakEvent)
        {
            var listener = new Listener();
            weakEvent.AddHandler(listener.Handle);
            return new WeakReference(listener);
        }

        [Fact]
        public void WeakEventCallsLiveHandlersAndLetsCollectedTargetsGo()
        {
            var weakEvent = new WeakEvent<EventHandler>();
            var live = new Listener();
            weakEvent.AddHandler(live.Handle);
            WeakReference dead = null;
            // A thread of its own leaves no stale reference to the dead listener on this stack.
            var thread = new System.Threading.Thread(() => dead = AddDeadListener(weakEvent));
            thread.Start();
            thread.Join();

            // A second collection after finalizers run reclaims anything that finalization kept
            // alive.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            Assert.False(dead.IsAlive);
            weakEvent.InvokeEventHandler(this, EventArgs.Empty);
            // Only the live listener ran, exactly once.
            Assert.Equal(1, live.Calls);

            weakEvent.RemoveHandler(live.Handle);
            weakEvent.InvokeEventHandler(this, EventArgs.Empty);
            Assert.Equal(1, live.Calls);
            // This keeps the live listener reachable up to this point, so the earlier collections
            // could not take it.
            GC.KeepAlive(live);
        }
    }
}
