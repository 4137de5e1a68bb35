// Stand-in for the Blend SDK's System.Windows.Interactivity, which is not available here; written
// from the project's callers. A behavior is a Freezable, so as an item of the Interaction.Behaviors
// collection it gets an inheritance context and bindings on its properties work.
namespace System.Windows.Interactivity
{
    public abstract class Behavior : Freezable
    {
        private readonly Type _associatedType;
        private DependencyObject _associatedObject;

        internal Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }

        protected DependencyObject AssociatedObject
        {
            get { return _associatedObject; }
        }

        internal void Attach(DependencyObject dependencyObject)
        {
            if (_associatedObject != null)
                throw new InvalidOperationException(GetType().Name + " is already attached to an element.");
            if (!_associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException(GetType().Name + " can only be attached to a " + _associatedType.Name + ".");

            _associatedObject = dependencyObject;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            _associatedObject = null;
        }

        /// <summary>Called once AssociatedObject is set.</summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>Called while AssociatedObject is still set.</summary>
        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
