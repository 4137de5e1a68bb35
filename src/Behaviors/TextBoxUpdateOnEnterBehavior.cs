/*
 * Pushes a TextBox's Text binding to its source when Return, Enter or IME accept is pressed,
 * without waiting for the binding's usual trigger.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace NGPR.Behaviors
{
    public sealed class TextBoxUpdateOnEnterBehavior : Behavior<TextBox>
    {
        #region Methods

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            // Key.Return and Key.Enter share one value, so both checks match the same key.
            if (e.Key != Key.Return && e.Key != Key.Enter && e.Key != Key.ImeAccept) return;

            BindingExpression binding = AssociatedObject.GetBindingExpression(TextBox.TextProperty);

            // A TextBox whose Text is not bound has no expression, and the key press then does
            // nothing.
            if (binding != null) binding.UpdateSource();
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.KeyDown += HandleKeyDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.KeyDown -= HandleKeyDown;
        }

        #endregion
    }
}
