using System;
using System.Collections.Generic;
using System.Reflection;

namespace NGPR.Helpers
{
    /// <summary>
    /// An event whose handlers do not keep their targets alive: each handler is kept as its method
    /// and a weak reference to its target, and is dropped once the target is collected.
    /// </summary>
    public sealed class WeakEvent<TEventHandler> where TEventHandler : class
    {
        private sealed class Entry
        {
            public MethodInfo Method;
            public WeakReference Target;

            public bool IsStatic
            {
                get { return Target == null; }
            }
        }

        private readonly List<Entry> _entries = new List<Entry>();

        public void AddHandler(TEventHandler handler)
        {
            var d = handler as Delegate;
            if (d == null) return;

            foreach (Delegate item in d.GetInvocationList())
                _entries.Add(new Entry { Method = item.Method, Target = item.Target == null ? null : new WeakReference(item.Target) });
        }

        public void RemoveHandler(TEventHandler handler)
        {
            var d = handler as Delegate;
            if (d == null) return;

            foreach (Delegate item in d.GetInvocationList())
            {
                int i = _entries.FindIndex(en => en.Method == item.Method &&
                    (en.IsStatic ? item.Target == null : en.Target.Target == item.Target));
                if (i != -1) _entries.RemoveAt(i);
            }
        }

        public void InvokeEventHandler(object sender, EventArgs e)
        {
            // Dead entries go first; a handler may add or remove handlers while being called.
            _entries.RemoveAll(en => !en.IsStatic && !en.Target.IsAlive);

            var args = new[] { sender, e };
            foreach (Entry en in _entries.ToArray())
            {
                object target = en.IsStatic ? null : en.Target.Target;
                if (en.IsStatic || target != null)
                    en.Method.Invoke(target, args);
            }
        }
    }
}
