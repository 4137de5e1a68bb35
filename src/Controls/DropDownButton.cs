namespace NGPR.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// This button control has a drop-down popup.
    /// It uses the ToggleButton's check state to show and hide the popup.
    /// The button itself and another control in the popup can be the parent of the drop-down menu.
    /// </summary>
    public class DropDownButton : ToggleButton
    {
        public static readonly DependencyProperty DropDownContextMenuProperty =
            DependencyProperty.Register(
                "DropDownContextMenu",
                typeof(ContextMenu),
                typeof(DropDownButton),
                new UIPropertyMetadata(HandleDropDownContextMenuChanged));

        public static readonly DependencyProperty DropDownPopupProperty =
            DependencyProperty.Register(
                "DropDownPopup",
                typeof(Popup),
                typeof(DropDownButton),
                new UIPropertyMetadata(HandleDropDownPopupChanged));


        private Window _mainWindow;


        /// <summary>
        /// Gets or sets a context menu shown as the drop-down of this button.
        /// </summary>
        public ContextMenu DropDownContextMenu
        {
            get
            {
                return this.GetValue(DropDownContextMenuProperty) as ContextMenu;
            }

            set
            {
                this.SetValue(DropDownContextMenuProperty, value);
            }
        }


        /// <summary>
        /// Gets or sets a popup for this button... These are other controls that are not part of the context menupopup
        /// </summary>
        public Popup DropDownPopup
        {
            get
            {
                return (Popup)this.GetValue(DropDownPopupProperty);
            }

            set
            {
                this.SetValue(DropDownPopupProperty, value);
            }
        }

        /// <summary>
        /// Handles checked event to drop the menu down.
        /// </summary>
        /// <param name="sender">parameter is required but not used</param>
        /// <param name="e">parameter is required but not used</param>
        private void HandleCheckedChanged(object sender, RoutedEventArgs e)
        {
            if (DropDownPopup != null)
            {
                DropDownPopup.IsOpen = true;
            }
            if (DropDownContextMenu != null)
            {
                DropDownContextMenu.IsOpen = true;
            }
        }


        /// <summary>
        /// Handles closing of popup by other means than (un)checking the drop-down button.
        /// </summary>
        /// <param name="sender">parameter is required but not used</param>
        /// <param name="e">parameter is required but not used</param>
        private void HandlePopupContentClosed(object sender, System.EventArgs e)
        {
            if (_mainWindow != null)
            {
                _mainWindow.PreviewMouseDown -= OnMainWindowPreviewMouseDown;
            }

            this.IsChecked = false;
        }


        /// <summary>
        /// Handles opening of popup by hooking up to the main window's mouse clicks.
        /// </summary>
        /// <param name="sender">parameter is required but not used</param>
        /// <param name="e">parameter is required but not used</param>
        private void HandlePopupContentOpened(object sender, System.EventArgs e)
        {
            _mainWindow = Window.GetWindow(this);
            if (_mainWindow != null)
            {
                _mainWindow.PreviewMouseDown += OnMainWindowPreviewMouseDown;
            }
        }


        /// <summary>
        /// Handles unchecked event to drop the menu up.
        /// </summary>
        /// <param name="sender">parameter is required but not used</param>
        /// <param name="e">parameter is required but not used</param>
        private void HandleUncheckedChanged(object sender, RoutedEventArgs e)
        {
            if (DropDownPopup != null)
            {
                DropDownPopup.IsOpen = false;
            }

            if (DropDownContextMenu != null)
            {
                DropDownContextMenu.IsOpen = false;
            }
        }


        /// <summary>
        /// Handles PreviewMouseDown on the main window to collapse the drop down control when something outside of the control is clicked.
        /// At first glance setting StaysOpen = false looks attractive. However that can't be used because the Popup control places the
        /// Content control that holds the drop-down in the visual tree outside of the main window. when this happens "InputHitTest" of the main window
        /// doesn't see clicks inside of the Popup control.
        /// </summary>
        /// <param name="sender">parameter is required but not used</param>
        /// <param name="e">parameter is required but not used</param>
        private void OnMainWindowPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsMouseOver)
            {
                return;
            }

            this.IsChecked = false;

            if (_mainWindow != null)
            {
                _mainWindow.PreviewMouseDown -= OnMainWindowPreviewMouseDown;
            }
        }


        /// <summary>
        /// Handles attaching the button to a context menu that has the dropdown popup.
        /// </summary>
        /// <param name="o">required but unused parameter</param>
        /// <param name="e">old and new values for context menu</param>
        private static void HandleDropDownContextMenuChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DropDownButton ddb = (DropDownButton)o;
            ContextMenu oldMenu = (ContextMenu)e.OldValue;
            ContextMenu newMenu = (ContextMenu)e.NewValue;
            if (oldMenu != null)
            {
                oldMenu.Opened -= ddb.HandlePopupContentOpened;
                oldMenu.Closed -= ddb.HandlePopupContentClosed;
                ddb.Checked -= ddb.HandleCheckedChanged;
                ddb.Unchecked -= ddb.HandleUncheckedChanged;
            }

            if (newMenu != null)
            {
                newMenu.PlacementTarget = ddb;
                newMenu.Placement = PlacementMode.Bottom;

                newMenu.Opened += ddb.HandlePopupContentOpened;
                newMenu.Closed += ddb.HandlePopupContentClosed;
                newMenu.StaysOpen = true;


                ddb.Checked += ddb.HandleCheckedChanged;
                ddb.Unchecked += ddb.HandleUncheckedChanged;
            }
        }


        /// <summary>
        /// Handles attaching the button to a popup.
        /// </summary>
        /// <param name="d">required but unused parameter</param>
        /// <param name="e">old and new values for popup</param>
        private static void HandleDropDownPopupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DropDownButton ddb = (DropDownButton)d;
            Popup oldPopup = (Popup)e.OldValue;
            Popup newPopup = (Popup)e.NewValue;

            if (oldPopup != null)
            {
                oldPopup.Opened -= ddb.HandlePopupContentOpened;
                oldPopup.Closed -= ddb.HandlePopupContentClosed;

                ddb.Checked -= ddb.HandleCheckedChanged;
                ddb.Unchecked -= ddb.HandleUncheckedChanged;
            }

            if (newPopup != null)
            {
                newPopup.PlacementTarget = ddb;
                newPopup.Placement = PlacementMode.Bottom;

                newPopup.Opened += ddb.HandlePopupContentOpened;
                newPopup.Closed += ddb.HandlePopupContentClosed;


                newPopup.StaysOpen = true;

                newPopup.AllowsTransparency = true;

                ddb.Checked += ddb.HandleCheckedChanged;
                ddb.Unchecked += ddb.HandleUncheckedChanged;
            }
        }
    }
}
