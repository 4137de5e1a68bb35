// Stand-in for the Blend SDK's System.Windows.Interactivity, which is not available here; written
// from the project's callers. XAML: <i:Interaction.Behaviors><b:SomeBehavior /></i:Interaction.Behaviors>.
namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        /// <summary>
        /// Registered under a name other than "Behaviors": the XAML parser then finds no
        /// dependency property for Interaction.Behaviors and reads the collection through
        /// GetBehaviors, which creates it, instead of getting null from GetValue.
        /// </summary>
        private static readonly DependencyProperty BehaviorCollectionProperty =
            DependencyProperty.RegisterAttached("BehaviorCollection", typeof(BehaviorCollection), typeof(Interaction),
            new PropertyMetadata(null, HandleBehaviorCollectionChanged));

        /// <summary>Creates and stores the element's collection on first read.</summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            BehaviorCollection behaviors = (BehaviorCollection)obj.GetValue(BehaviorCollectionProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorCollectionProperty, behaviors);
            }
            return behaviors;
        }

        private static void HandleBehaviorCollectionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
                ((BehaviorCollection)e.OldValue).Detach();
            if (e.NewValue != null)
                ((BehaviorCollection)e.NewValue).Attach(o);
        }
    }
}
