/*
 * Collects progress from worker code and forwards it to UI-bound properties on the thread that
 * created the reporter. AddProgress and SetProgress write the private fields and call Invalidate,
 * which starts one background thread on first use and otherwise pulses it. That thread loops,
 * waiting up to half a second when nothing has changed, and uses the captured
 * SynchronizationContext to copy the fields into the public properties and raise one
 * PropertyChanged for all of them, outside the lock. Dispose stops the loop and, except on the
 * creating thread, which a pending Send waits for, waits for the thread to end.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace NGPR.Helpers
{
    public sealed class ProgressReporter : IProgressReporter, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Captured in the constructor, so the reporter must be created on the UI thread for Send
        /// to run updates there.
        /// </summary>
        private readonly SynchronizationContext _context;
        private bool _isCompleted;
        /// <summary>
        /// Set by Invalidate and cleared only in UpdateProperties on the UI thread; while it is
        /// set, further Invalidate calls return at once, which batches rapid updates into one push.
        /// </summary>
        private bool _isDirty;
        private bool _isDisposed;
        private readonly object _lockInstance;
        private double _progress;
        private Thread _thread;
        private readonly Thread _owner;

        public ProgressReporter(CancellationToken cancellationToken)
        {
            this.CancellationToken = cancellationToken;
            this._lockInstance = new object();
            this._context = SynchronizationContext.Current;
            this._owner = Thread.CurrentThread;
        }

        public void AddProgress(double progress)
        {
            this._progress += progress;
            this.Invalidate();
        }

        public void Complete()
        {
            this._isCompleted = true;
            this._isDisposed = true;
            this._progress = 1.0;
            // The loop ends once disposed, so the final values are handed over directly.
            this._context.Post(new SendOrPostCallback(this.UpdateProperties), null);
        }

        public void Dispose()
        {
            this._isDisposed = true;
            Thread thread = null;
            lock (this._lockInstance)
            {
                thread = this._thread;
                if (thread == null)
                {
                    return;
                }
                // Wakes the worker from its timed wait so it sees the disposed flag and leaves its
                // loop before Join waits on it.
                Monitor.Pulse(this._lockInstance);
            }
            if (Thread.CurrentThread != this._owner)
            {
                thread.Join();
            }
        }

        private void Invalidate()
        {
            if (this._isDirty || this._isDisposed)
            {
                return;
            }
            this._isDirty = true;
            lock (this._lockInstance)
            {
                if (!this._isDisposed)
                {
                    if (this._thread == null)
                    {
                        this._thread = new Thread(new ThreadStart(this.Run))
                        {
                            IsBackground = true,
                            Name = "ProgressReporter"
                        };
                        this._thread.Start();
                    }
                    else
                    {
                        Monitor.Pulse(this._lockInstance);
                    }
                }
            }
        }

        public void SetProgress(double progress)
        {
            this._progress = progress;
            this.Invalidate();
        }

        private void Run()
        {
            while (!this._isDisposed)
            {
                lock (this._lockInstance)
                {
                    if (!this._isDirty && !this._isDisposed)
                    {
                        // Waits up to 500 ms unless pulsed; with or without a pulse, it then
                        // pushes the current values.
                        Monitor.Wait(this._lockInstance, 500);
                    }
                }
                if (!this._isDisposed)
                {
                    this._context.Send(new SendOrPostCallback(this.UpdateProperties), null);
                }
            }
        }

        private void UpdateProperties(object state)
        {
            this._isDirty = false;
            this.IsCompleted = this._isCompleted;
            this.Progress = this._progress;
            if (this.UseCurrentProgressForCurrentStepMessage)
            {
                // The "0%" format multiplies by 100, so a progress of 0.42 gives "42%".
                this.CurrentStepMessage = this.Progress.ToString("0%");
            }
            if (PropertyChanged != null)
            {
                // A null property name tells WPF bindings that every property of the object
                // changed.
                PropertyChanged(this, new PropertyChangedEventArgs(null));
            }
        }

        public string CurrentStepMessage { get; set; }
        public CancellationToken CancellationToken { get; private set; }
        public bool IsCompleted { get; private set; }
        public double Progress { get; private set; }
        public bool UseCurrentProgressForCurrentStepMessage { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
