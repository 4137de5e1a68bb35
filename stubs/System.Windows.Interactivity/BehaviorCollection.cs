// Stand-in for the Blend SDK's System.Windows.Interactivity, which is not available here; written
// from the project's callers. The behaviors of one element: each item is attached to the element
// while both the item is in the collection and the collection is on the element.
using System.Collections.Generic;
using System.Collections.Specialized;

namespace System.Windows.Interactivity
{
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly List<Behavior> _attached = new List<Behavior>();
        private DependencyObject _associatedObject;

        internal BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += HandleCollectionChanged;
        }

        internal void Attach(DependencyObject dependencyObject)
        {
            _associatedObject = dependencyObject;
            Update();
        }

        internal void Detach()
        {
            _associatedObject = null;
            Update();
        }

        private void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Detaches the attached behaviors that left the collection (or all, once it has no
        /// element), then attaches the items not attached yet. Comparing with the attached list
        /// also covers Reset, which names no removed items.
        /// </summary>
        private void Update()
        {
            foreach (Behavior behavior in _attached.ToArray())
            {
                if (_associatedObject == null || !Contains(behavior))
                {
                    _attached.Remove(behavior);
                    behavior.Detach();
                }
            }

            if (_associatedObject == null)
                return;

            for (int i = 0; i < Count; i++)
            {
                Behavior behavior = this[i];
                if (!_attached.Contains(behavior))
                {
                    _attached.Add(behavior);
                    behavior.Attach(_associatedObject);
                }
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
    }
}
