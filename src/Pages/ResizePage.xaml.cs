/*
 * Shows one photo through up to four filter tiles, steps the user through a wizard and keeps the
 * user's choices in application settings. Photos come from SetPhotos or from dropped files into an
 * observable collection wrapped in a collection view. When the current item changes, the file is
 * loaded into BitmapSource, and its change callback hands the image to every tile. The selected
 * tile drives a shared pan view. Scroll offsets from any visible tile, from the pan view or from a
 * newly loaded photo are pushed to all visible tiles by DoScroll. Display mode, per-tile filter,
 * wizard visibility and panel toggles are read in the constructor and the Loaded handler, and
 * saved again whenever they change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.IO;
using System.Windows.Controls;
using NGPR.Commands;
using NGPR.Controls;
using System.Collections.Specialized;
using NGPR.Filters;
using NGPR.Helpers;
using NGPR.Properties;
using NGPR.Services;
using Avanquest.Tools;
using NGPR;
using Size = System.Windows.Size;

namespace NGPR.Pages
{
    public partial class ResizePage : UserControl
    {
        Size _imageSize;
        /// <summary>
        /// Holds the properties toggle state captured when F11 hides the scaling grid, so the next
        /// F11 can restore it.
        /// </summary>
        bool _wasPropertiesChecked;
        /// <summary>
        /// Set when a new photo becomes current or the page loads. While it is true, DoScroll
        /// ignores the offsets it is given and centres each visible tile. It is cleared once the
        /// selected tile reports a new result bitmap.
        /// </summary>
        bool _isLocateToCenter;
        /// <summary>
        /// Window whose PreviewMouseDown is hooked in HandleLoaded and unhooked in HandleUnloaded,
        /// kept so the handler is removed from the same window it was added to.
        /// </summary>
        Window _mainWindow;

        /// <summary>
        /// Starts at 0, which matches no step, so the constructor's assignment of 1 or 4 always
        /// raises OnWizardStepChanged and sets the step flags.
        /// </summary>
        public static readonly DependencyProperty WizardStepProperty =
            DependencyProperty.Register("WizardStep", typeof(int), typeof(ResizePage),
            new FrameworkPropertyMetadata(0, OnWizardStepPropertyChanged));

        /// <summary>
        /// The four step flags are written only by OnWizardStepChanged. It keeps exactly one of
        /// them true for steps 1 to 4 and none true for any other value.
        /// </summary>
        public static readonly DependencyProperty IsInStep1Property =
            DependencyProperty.Register("IsInStep1", typeof(bool), typeof(ResizePage),
                new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsInStep2Property =
            DependencyProperty.Register("IsInStep2", typeof(bool), typeof(ResizePage),
                new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsInStep3Property =
            DependencyProperty.Register("IsInStep3", typeof(bool), typeof(ResizePage),
                new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsInStep4Property =
            DependencyProperty.Register("IsInStep4", typeof(bool), typeof(ResizePage),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The three panel flags below are also derived only in OnWizardStepChanged.
        /// </summary>
        public static readonly DependencyProperty IsPresetListVisibleProperty =
            DependencyProperty.Register("IsPresetListVisible", typeof(bool), typeof(ResizePage),
            new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsMultiViewSelectorVisibleProperty =
            DependencyProperty.Register("IsMultiViewSelectorVisible", typeof(bool), typeof(ResizePage),
            new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsScalerVisibleProperty =
            DependencyProperty.Register("IsScalerVisible", typeof(bool), typeof(ResizePage),
            new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsHintVisibleProperty =
            DependencyProperty.Register("IsHintVisible", typeof(bool), typeof(ResizePage),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Null at start. The change callback ignores null, so clearing it leaves the tiles showing
        /// the previous image.
        /// </summary>
        public static readonly DependencyProperty BitmapSourceProperty =
            DependencyProperty.Register("BitmapSource", typeof(BitmapSource), typeof(ResizePage),
            new UIPropertyMetadata(null, HandleBitmapSourceChanged));

        public static readonly DependencyProperty IsBatchModeProperty =
            DependencyProperty.Register("IsBatchMode", typeof(bool), typeof(ResizePage),
            new UIPropertyMetadata(false, HandleIsBatchModeChanged));

        public static readonly DependencyProperty SelectedFilterTileProperty =
            DependencyProperty.Register("SelectedFilterTile", typeof(FilterTile), typeof(ResizePage),
            new UIPropertyMetadata(null, HandleSelectedFilterTileChanged));

        /// <summary>
        /// The default of -1 is also the settings value meaning no saved mode; HandleLoaded
        /// replaces it with the saved mode or the single mode.
        /// </summary>
        public static readonly DependencyProperty SelectedViewProperty =
            DependencyProperty.Register("SelectedView", typeof(int),
                typeof(ResizePage), new UIPropertyMetadata(-1, HandleSelectedViewChanged));

        public static readonly DependencyProperty ScaleProperty =
           DependencyProperty.Register("Scale", typeof(double), typeof(ResizePage), new UIPropertyMetadata(3.0d));

        public static readonly DependencyProperty DpiProperty =
            DependencyProperty.Register("Dpi", typeof(int), typeof(ResizePage), new UIPropertyMetadata(240));

        public ResizePage()
        {
            // Drag events such as OnDragEnter and OnDrop are only raised for this control while
            // AllowDrop is true.
            AllowDrop = true;

            // The commands and the photo view are created before InitializeComponent. These
            // properties raise no change notification, so anything that binds to them while the
            // XAML loads already sees the final objects.
            NextCommand = new RelayCommand(HandleNextCommand);
            PreviousCommand = new RelayCommand(HandlePreviousCommand);

            PhotoCollection = new ObservableCollection<Photo>();
            Photos = new ListCollectionView(PhotoCollection);
            // CurrentChanged loads the current photo. CollectionChanged updates batch mode and
            // picks a first photo after adds.
            Photos.CurrentChanged += HandlePhotosCurrentChanged;
            PhotoCollection.CollectionChanged += HandlePhotoCollectionChanged;

            InitializeComponent();

            // The checkbox means skip the wizard, so it is the inverse of IsWizardVisible. With
            // the wizard hidden, the page opens directly in step 4.
            WizardCheckBox.IsChecked = !Settings.Default.IsWizardVisible;
            WizardStep = Settings.Default.IsWizardVisible ? 1 : 4;
            ToggleProperties.IsChecked = Settings.Default.LastPropertiesVisible;

            // Pro-only controls are shown when AppEnvironment.Current.IsPro is true.
            // NoPresetStdTextBox uses the inverse mapping, so it shows only when IsPro is false.
            LoadMultipleImagesButton.SetBinding(VisibilityProperty, CreateIsProBinding(new BooleanToVisibilityConverter()));
            SavePresetsButton.SetBinding(VisibilityProperty, CreateIsProBinding(new BooleanToVisibilityConverter()));
            NoPresetTextBox.SetBinding(VisibilityProperty, CreateIsProBinding(new BooleanToVisibilityConverter()));
            NoPresetButton.SetBinding(VisibilityProperty, CreateIsProBinding(new BooleanToVisibilityConverter()));
            NoPresetStdTextBox.SetBinding(VisibilityProperty, CreateIsProBinding(new BoolValueConverter
                {
                    TrueValue = Visibility.Collapsed,
                    FalseValue = Visibility.Visible
                }));

            Loaded += HandleLoaded;
            Unloaded += HandleUnloaded;
            KeyDown += HandleKeyDown;
        }

        /// <summary>
        /// Returns a new binding on each call, using the converter passed in, with the shared
        /// AppEnvironment.Current object as source.
        /// </summary>
        static Binding CreateIsProBinding(IValueConverter converter)
        {
            return new Binding("IsPro") { Source = AppEnvironment.Current, Converter = converter };
        }

        public int WizardStep
        {
            get { return (int)GetValue(WizardStepProperty); }
            set { SetValue(WizardStepProperty, value); }
        }

        #region HandleDependecyProperty

        /// <summary>
        /// Static callback required by the property metadata. It forwards to the virtual instance
        /// method so a subclass can change the reaction.
        /// </summary>
        private static void OnWizardStepPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pg = (ResizePage)d;
            pg.OnWizardStepChanged((int)e.OldValue, (int)e.NewValue);
        }

        /// <summary>
        /// Panel visibility per step: step 1 shows only the scaler, step 2 only the preset list,
        /// step 3 only the multi-view selector, and step 4 shows all three. A value outside 1 to 4,
        /// such as 0, clears every step flag and shows all three panels.
        /// </summary>
        protected virtual void OnWizardStepChanged(int oldValue, int newValue)
        {
            IsInStep1 = (newValue == 1);
            IsInStep2 = (newValue == 2);
            IsInStep3 = (newValue == 3);
            IsInStep4 = (newValue == 4);

            IsScalerVisible = (newValue != 2 && newValue != 3);
            IsPresetListVisible = (newValue != 1 && newValue != 3);
            IsMultiViewSelectorVisible = (newValue != 1 && newValue != 2);

            // Reaching step 4 finishes the wizard. The preset list gets its normal template and
            // the skip checkbox is persisted, so a checked box hides the wizard next time.
            if (IsInStep4)
            {
                if (PresetListBox != null)
                    PresetListBox.ItemTemplate = Resources["PresetTemplate"] as DataTemplate;
                Settings.Default.IsWizardVisible = !(WizardCheckBox.IsChecked.Value);
                Settings.Default.Save();
            }
        }

        public bool IsInStep1
        {
            get { return (bool)GetValue(IsInStep1Property); }
            set { SetValue(IsInStep1Property, value); }
        }

        public bool IsInStep2
        {
            get { return (bool)GetValue(IsInStep2Property); }
            set { SetValue(IsInStep2Property, value); }
        }

        public bool IsInStep3
        {
            get { return (bool)GetValue(IsInStep3Property); }
            set { SetValue(IsInStep3Property, value); }
        }

        public bool IsInStep4
        {
            get { return (bool)GetValue(IsInStep4Property); }
            set { SetValue(IsInStep4Property, value); }
        }

        public bool IsPresetListVisible
        {
            get { return (bool)GetValue(IsPresetListVisibleProperty); }
            set { SetValue(IsPresetListVisibleProperty, value); }
        }

        public bool IsMultiViewSelectorVisible
        {
            get { return (bool)GetValue(IsMultiViewSelectorVisibleProperty); }
            set { SetValue(IsMultiViewSelectorVisibleProperty, value); }
        }

        public bool IsScalerVisible
        {
            get { return (bool)GetValue(IsScalerVisibleProperty); }
            set { SetValue(IsScalerVisibleProperty, value); }
        }

        public bool IsHintVisible
        {
            get { return (bool)GetValue(IsHintVisibleProperty); }
            set { SetValue(IsHintVisibleProperty, value); }
        }

        /// <summary>
        /// Formats the SaveAndReturnTo resource with the caller name after shortening one fixed
        /// substring of it. A null or empty name is passed to string.Format unchanged.
        /// </summary>
        public string SaveAndReturnToCaller
        {
            get
            {
                var callerName = AppEnvironment.CallerName;
                if (!string.IsNullOrEmpty(callerName))
                    callerName = callerName.Replace("PS Photoshop", "Photoshop");
                return string.Format(Properties.Resources.SaveAndReturnTo, callerName);
            }
        }

        /// <summary>
        /// Subscribes the tile's scroll viewer while the tile is visible and unsubscribes it
        /// otherwise, so hidden tiles do not drive DoScroll. A tile without a scroll viewer is
        /// skipped.
        /// </summary>
        void BindScrollEvents(FilterTile filterTile)
        {
            if (filterTile.ScrollViewer == null) return;

            if (filterTile.Visibility == Visibility.Visible)
                filterTile.ScrollViewer.ScrollChanged += HandleScrollChanged;
            else
                filterTile.ScrollViewer.ScrollChanged -= HandleScrollChanged;
        }

        /// <summary>
        /// Applies one scroll position to every visible tile so they stay aligned, then refreshes
        /// the pan view from the selected tile. While _isLocateToCenter is set, each tile's offsets
        /// are replaced by half of that tile's scrollable extent. For example, a tile with 600
        /// scrollable pixels across and 400 down is scrolled to 300 and 200.
        /// </summary>
        void DoScroll(double hOffset, double vOffset)
        {
            if (FilterTile1.Visibility == Visibility.Visible)
            {
                if (_isLocateToCenter)
                {
                    hOffset = FilterTile1.ScrollViewer.ScrollableWidth / 2.0;
                    vOffset = FilterTile1.ScrollViewer.ScrollableHeight / 2.0;
                }

                FilterTile1.ScrollViewer.ScrollToHorizontalOffset(hOffset);
                FilterTile1.ScrollViewer.ScrollToVerticalOffset(vOffset);
            }


            // Without centering, every tile receives the caller's offsets unchanged, because
            // hOffset and vOffset are only reassigned inside the centering branches.
            if (FilterTile2.Visibility == Visibility.Visible)
            {
                if (_isLocateToCenter)
                {
                    hOffset = FilterTile2.ScrollViewer.ScrollableWidth / 2.0;
                    vOffset = FilterTile2.ScrollViewer.ScrollableHeight / 2.0;
                }

                FilterTile2.ScrollViewer.ScrollToHorizontalOffset(hOffset);
                FilterTile2.ScrollViewer.ScrollToVerticalOffset(vOffset);
            }


            if (FilterTile3.Visibility == Visibility.Visible)
            {
                if (_isLocateToCenter)
                {
                    hOffset = FilterTile3.ScrollViewer.ScrollableWidth / 2.0;
                    vOffset = FilterTile3.ScrollViewer.ScrollableHeight / 2.0;
                }

                FilterTile3.ScrollViewer.ScrollToHorizontalOffset(hOffset);
                FilterTile3.ScrollViewer.ScrollToVerticalOffset(vOffset);
            }


            if (FilterTile4.Visibility == Visibility.Visible)
            {
                if (_isLocateToCenter)
                {
                    hOffset = FilterTile4.ScrollViewer.ScrollableWidth / 2.0;
                    vOffset = FilterTile4.ScrollViewer.ScrollableHeight / 2.0;
                }

                FilterTile4.ScrollViewer.ScrollToHorizontalOffset(hOffset);
                FilterTile4.ScrollViewer.ScrollToVerticalOffset(vOffset);
            }

            UpdatePanView(SelectedFilterTile);
        }

        /// <summary>
        /// Loads the current photo from its file, or sets null when there is no current item, which
        /// the BitmapSource callback ignores. The window title is reset to the application name,
        /// the file name is appended, and centering is requested for the next scroll.
        /// </summary>
        void HandlePhotosCurrentChanged(object sender, EventArgs e)
        {
            var current = (Photo)Photos.CurrentItem;
            BitmapSource = current == null ? null : BitmapSourceHelper.GetBitmapSourceFromFile(current.Filename);

            Application.Current.MainWindow.Title = Settings.Default.ApplicationName;
            if (current != null)
            {
                Application.Current.MainWindow.Title += " - " + Path.GetFileName(current.Filename);
                _isLocateToCenter = true;
            }
        }

        /// <summary>
        /// F11 toggles the scaling grid. The properties toggle is saved only while the grid is
        /// visible, forced off while the grid is hidden and restored when it is shown. Visible and
        /// checked: F11 hides the grid and unchecks the toggle; a second F11 shows the grid and
        /// checks the toggle again.
        /// </summary>
        void HandleKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.F11)
                return;
            if (GridScaling.Visibility == Visibility.Visible)
                _wasPropertiesChecked = ToggleProperties.IsChecked.GetValueOrDefault();

            GridScaling.Visibility = GridScaling.Visibility == Visibility.Visible
                                         ? Visibility.Collapsed
                                         : Visibility.Visible;
            ToggleProperties.IsChecked = GridScaling.Visibility == Visibility.Visible && _wasPropertiesChecked;
        }

        void HandleLoaded(object sender, RoutedEventArgs e)
        {
            // Make sure nothing is binded twice.
            if (_mainWindow != null) 
                _mainWindow.PreviewMouseDown -= HandlePreviewMouseDown;
            _mainWindow = Window.GetWindow(this);
            if (_mainWindow != null) 
                _mainWindow.PreviewMouseDown += HandlePreviewMouseDown;

            // A value of -1 in settings means no saved mode, so the single view is used, and
            // writing it back keeps the setting valid. Any value other than the property's -1
            // default raises HandleSelectedViewChanged, which lays out the tiles.
            SelectedView = Settings.Default.LastDisplayMode != -1 ? Settings.Default.LastDisplayMode : (int)DisplayModes.Single;
            Settings.Default.LastDisplayMode = SelectedView;

            PanView.PanViewPositionChanged += HandlePanViewPositionChanged;

            // Each tile restores its saved filter index when that index is in range. Otherwise it
            // picks a default filter by its resource name; First throws InvalidOperationException
            // if no filter has that name.
            if (Settings.Default.LastFilter1 != -1 && Settings.Default.LastFilter1 < FilterTile1.ResizeFilters.Count)
                FilterTile1.SelectedFilter = FilterTile1.ResizeFilters[Settings.Default.LastFilter1];
            else
                FilterTile1.SelectedFilter = FilterTile1.ResizeFilters.First(f =>
                                                       f.FilterName == Properties.Resources.FilterNameInPixioEnlarger);

            if (Settings.Default.LastFilter2 != -1 && Settings.Default.LastFilter2 < FilterTile2.ResizeFilters.Count)
                FilterTile2.SelectedFilter = FilterTile2.ResizeFilters[Settings.Default.LastFilter2];
            else
                FilterTile2.SelectedFilter = FilterTile2.ResizeFilters.First(f =>
                                                       f.FilterName == Properties.Resources.FilterNameBox);

            if (Settings.Default.LastFilter3 != -1 && Settings.Default.LastFilter3 < FilterTile3.ResizeFilters.Count)
                FilterTile3.SelectedFilter = FilterTile3.ResizeFilters[Settings.Default.LastFilter3];
            else
                FilterTile3.SelectedFilter = FilterTile3.ResizeFilters.First(f =>
                                                       f.FilterName == Properties.Resources.FilterNameCatmullRom);

            if (Settings.Default.LastFilter4 != -1 && Settings.Default.LastFilter4 < FilterTile4.ResizeFilters.Count)
                FilterTile4.SelectedFilter = FilterTile4.ResizeFilters[Settings.Default.LastFilter4];
            else
                FilterTile4.SelectedFilter = FilterTile4.ResizeFilters.First(f =>
                                                       f.FilterName == Properties.Resources.FilterNameIpol);

            // Writing the indices back replaces missing or out-of-range values with the ones
            // actually chosen.
            Settings.Default.LastFilter1 = FilterTile1.ResizeFilters.IndexOf(FilterTile1.SelectedFilter);
            Settings.Default.LastFilter2 = FilterTile2.ResizeFilters.IndexOf(FilterTile2.SelectedFilter);
            Settings.Default.LastFilter3 = FilterTile3.ResizeFilters.IndexOf(FilterTile3.SelectedFilter);
            Settings.Default.LastFilter4 = FilterTile4.ResizeFilters.IndexOf(FilterTile4.SelectedFilter);

            // The change handlers are attached only after the initial assignments, so restoring
            // filters does not trigger one save per tile; a single Save follows.
            FilterTile1.SelectedFilterChanged += FilterTile1_SelectedFilterChanged;
            FilterTile2.SelectedFilterChanged += FilterTile2_SelectedFilterChanged;
            FilterTile3.SelectedFilterChanged += FilterTile3_SelectedFilterChanged;
            FilterTile4.SelectedFilterChanged += FilterTile4_SelectedFilterChanged;

            Settings.Default.Save();

            // The first tile starts selected with centering requested. DoScroll(0, 0) then centres
            // every visible tile and updates the pan view for FilterTile1.
            SelectedFilterTile = FilterTile1;
            FilterTile1.IsSelected = true;
            FilterTile2.IsSelected = false;
            FilterTile3.IsSelected = false;
            FilterTile4.IsSelected = false;
            _isLocateToCenter = true;

            DoScroll(0, 0);
        }

        /// <summary>
        /// Each tile handler stores that tile's selected filter as an index into its own filter
        /// list and saves at once.
        /// </summary>
        void FilterTile1_SelectedFilterChanged(object sender, RoutedPropertyChangedEventArgs<ResizeFilter> e)
        {
            Settings.Default.LastFilter1 = FilterTile1.ResizeFilters.IndexOf(FilterTile1.SelectedFilter);
            Settings.Default.Save();
        }

        void FilterTile2_SelectedFilterChanged(object sender, RoutedPropertyChangedEventArgs<ResizeFilter> e)
        {
            Settings.Default.LastFilter2 = FilterTile2.ResizeFilters.IndexOf(FilterTile2.SelectedFilter);
            Settings.Default.Save();
        }

        void FilterTile3_SelectedFilterChanged(object sender, RoutedPropertyChangedEventArgs<ResizeFilter> e)
        {
            Settings.Default.LastFilter3 = FilterTile3.ResizeFilters.IndexOf(FilterTile3.SelectedFilter);
            Settings.Default.Save();
        }

        void FilterTile4_SelectedFilterChanged(object sender, RoutedPropertyChangedEventArgs<ResizeFilter> e)
        {
            Settings.Default.LastFilter4 = FilterTile4.ResizeFilters.IndexOf(FilterTile4.SelectedFilter);
            Settings.Default.Save();
        }

        /// <summary>
        /// Batch mode follows the view count on every change, including the reset raised by Clear.
        /// Only adds are recorded with RecentPhotoService, and the first photo becomes current if
        /// none is.
        /// </summary>
        void HandlePhotoCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsBatchMode = Photos.Count > 1;
            if (e.Action != NotifyCollectionChangedAction.Add)
                return;

            foreach (Photo photo in e.NewItems)
                RecentPhotoService.AddPhoto(photo);

            if (Photos.CurrentItem == null)
                Photos.MoveCurrentToFirst();
        }

        /// <summary>
        /// Hooked on the main window as a preview event, so it sees each click before the controls
        /// handle it. A click outside the menu tray and its button unchecks the menu button. A
        /// click outside the opened-images panel and its toggle unchecks that toggle.
        /// </summary>
        void HandlePreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var o = (DependencyObject)e.OriginalSource;
            
            if (!TrayBorder.IsAncestorOf(o) && !mainMenuButton.IsAncestorOf(o))
                mainMenuButton.IsChecked = false;

            if (!OpenedImagesBorder.IsAncestorOf(o) && !ToggleOpenedImages.IsAncestorOf(o))
                ToggleOpenedImages.IsChecked = false;
        }

        /// <summary>
        /// Closes both menus no matter where the pointer is.
        /// </summary>
        internal void CloseSubMenus()
        {
            mainMenuButton.IsChecked = false;
            ToggleOpenedImages.IsChecked = false;
        }

        /// <summary>
        /// Wraps around: with three photos at position 2, Next moves to position 0. With an empty
        /// view, CurrentPosition is -1, which also takes the first branch.
        /// </summary>
        void HandleNextCommand(object obj)
        {
            if (Photos.CurrentPosition >= Photos.Count - 1)
                Photos.MoveCurrentToFirst();
            else
                Photos.MoveCurrentToNext();
        }

        /// <summary>
        /// Pan view drags become scroll offsets for all visible tiles.
        /// </summary>
        void HandlePanViewPositionChanged(object sender, PanViewPositionEventArgs e)
        {
            DoScroll(e.Position.X, e.Position.Y);
        }

        /// <summary>
        /// Wraps the other way: at position 0, Previous moves to the last photo.
        /// </summary>
        void HandlePreviousCommand(object obj)
        {
            if (Photos.CurrentPosition <= 0)
                Photos.MoveCurrentToLast();
            else
                Photos.MoveCurrentToPrevious();
        }

        /// <summary>
        /// Centering ends only when the selected tile reports a new result. The pan view is
        /// refreshed in either case.
        /// </summary>
        void HandleResultBitmapSourceChanged(object sender, EventArgs e)
        {
            if (_isLocateToCenter && sender == SelectedFilterTile)
                _isLocateToCenter = false;
            UpdatePanView(SelectedFilterTile);
        }

        /// <summary>
        /// A scroll in any subscribed tile is copied to the other visible tiles through DoScroll.
        /// </summary>
        void HandleScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var vOffset = ((ScrollViewer)sender).VerticalOffset;
            var hOffset = ((ScrollViewer)sender).HorizontalOffset;

            DoScroll(hOffset, vOffset);
        }

        /// <summary>
        /// Undoes the PreviewMouseDown hook made in HandleLoaded.
        /// </summary>
        void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            if (_mainWindow != null) _mainWindow.PreviewMouseDown -= HandlePreviewMouseDown;
        }

        /// <summary>
        /// Accepts only file drops and shows them as a copy; other data keeps the default effects.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);

            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        /// <summary>
        /// Dropped paths are wrapped as Photo objects and passed to the GoToResizePageCommand
        /// application resource. If that resource has another type, the drop is ignored.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            var filenames = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (filenames == null) return;

            var c = Application.Current.FindResource("GoToResizePageCommand") as GoToResizePageCommand;
            if (c != null) c.Execute(filenames.Select(f => new Photo { Filename = f }).ToArray());
        }

        /// <summary>
        /// Called after each display mode change so the subscriptions match the new tile
        /// visibility.
        /// </summary>
        void SetScrollEvents()
        {
            BindScrollEvents(FilterTile1);
            BindScrollEvents(FilterTile2);
            BindScrollEvents(FilterTile3);
            BindScrollEvents(FilterTile4);
        }

        #endregion

        #region methods

        /// <summary>
        /// Replaces the list. Clear raises a reset that turns batch mode off, and each Add then
        /// registers the photo and makes the first one current if none is.
        /// </summary>
        public void SetPhotos(Photo[] photos)
        {
            PhotoCollection.Clear();
            foreach (var photo in photos)
                PhotoCollection.Add(photo);
        }

        /// <summary>
        /// Hands the same bitmap to all four tiles, hidden ones included, so switching the display
        /// mode shows the current image. BitmapSource must not be null here; the change callback
        /// only calls this for non-null values.
        /// </summary>
        public void UpdateBitmapSource()
        {
            _imageSize = new Size(BitmapSource.PixelWidth, BitmapSource.PixelHeight);

            FilterTile1.BitmapSource = BitmapSource;
            FilterTile2.BitmapSource = BitmapSource;
            FilterTile3.BitmapSource = BitmapSource;
            FilterTile4.BitmapSource = BitmapSource;
        }

        /// <summary>
        /// The viewport is clamped to the tile's full size, so a small image reads as fully
        /// visible. For example, a full size of 800 by 600 in a 1000 by 400 viewport gives 800 by
        /// 400, placed at the current scroll offsets.
        /// </summary>
        void UpdatePanView(FilterTile filterTile)
        {
            var fullSize = filterTile.FullSize;

            var viewportSize = new Size(filterTile.ScrollViewer.ViewportWidth, filterTile.ScrollViewer.ViewportHeight);

            viewportSize.Width = Math.Min(fullSize.Width, viewportSize.Width);
            viewportSize.Height = Math.Min(fullSize.Height, viewportSize.Height);

            var position = new System.Windows.Point(filterTile.ScrollViewer.HorizontalOffset,
                                                  filterTile.ScrollViewer.VerticalOffset);

            PanView.UpdateRectangleView(fullSize, viewportSize, position);
        }
        #endregion

        #region properties

        public ICommand NextCommand { get; private set; }

        public ICommand PreviousCommand { get; private set; }

        public BitmapSource BitmapSource
        {
            get { return (BitmapSource)GetValue(BitmapSourceProperty); }
            set { SetValue(BitmapSourceProperty, value); }
        }

        static void HandleBitmapSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (ResizePage)d;
            var bitmapSource = (BitmapSource)e.NewValue;
            if (bitmapSource == null)
                return;

            c.UpdateBitmapSource();
        }

        public bool IsBatchMode
        {
            get { return (bool)GetValue(IsBatchModeProperty); }
            set { SetValue(IsBatchModeProperty, value); }
        }

        /// <summary>
        /// Leaving batch mode closes the opened-images panel; entering it changes nothing.
        /// </summary>
        static void HandleIsBatchModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (ResizePage)d;
            var batchMode = (bool)e.NewValue;
            if (batchMode)
                return;

            if (c.ToggleOpenedImages.IsChecked == true)
                c.ToggleOpenedImages.IsChecked = false;
        }

        /// <summary>
        /// Photos is a view over PhotoCollection: the view tracks the current photo, and the
        /// collection holds the items.
        /// </summary>
        public ListCollectionView Photos { get; private set; }
        public ObservableCollection<Photo> PhotoCollection { get; private set; }

        public FilterTile SelectedFilterTile
        {
            get { return (FilterTile)GetValue(SelectedFilterTileProperty); }
            set { SetValue(SelectedFilterTileProperty, value); }
        }

        /// <summary>
        /// Moves the ResultBitmapSourceChanged subscription from the old tile to the new one, so
        /// only the selected tile drives the pan view. The undo, redo and reset commands are
        /// invalidated before the null check, so this also happens when the selection is cleared.
        /// </summary>
        static void HandleSelectedFilterTileChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pg = (ResizePage)d;
            var newFilterTile = (FilterTile)e.NewValue;
            var oldFilterTile = (FilterTile)e.OldValue;

            if (oldFilterTile != null)
                oldFilterTile.ResultBitmapSourceChanged -= pg.HandleResultBitmapSourceChanged;

            RedoCommand.Invalidate();
            UndoCommand.Invalidate();
            ResetCommand.Invalidate();

            if (newFilterTile == null)
                return;

            newFilterTile.ResultBitmapSourceChanged += pg.HandleResultBitmapSourceChanged;

            // The pan view is refreshed at once only if the new tile already has a result.
            if (newFilterTile.ResultBitmapSource != null)
                pg.UpdatePanView(newFilterTile);
        }

        public int SelectedView
        {
            get { return (int)GetValue(SelectedViewProperty); }
            set { SetValue(SelectedViewProperty, value); }
        }

        /// <summary>
        /// Single and Double use one row, Quadruple uses two, and FilterTile1 is never hidden. A
        /// value outside the three modes leaves the layout as it was but is still saved.
        /// </summary>
        static void HandleSelectedViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pg = (ResizePage)d;
            var selectedView = e.NewValue as int? ?? (int)DisplayModes.Single;

            switch (selectedView)
            {
                case (int)DisplayModes.Single:
                    pg.FilterTilesGrid.Rows = 1;

                    pg.FilterTile2.Visibility = Visibility.Collapsed;
                    pg.FilterTile3.Visibility = Visibility.Collapsed;
                    pg.FilterTile4.Visibility = Visibility.Collapsed;
                    break;

                case (int)DisplayModes.Double:
                    pg.FilterTilesGrid.Rows = 1;

                    pg.FilterTile2.Visibility = Visibility.Visible;
                    pg.FilterTile3.Visibility = Visibility.Collapsed;
                    pg.FilterTile4.Visibility = Visibility.Collapsed;
                    break;

                case (int)DisplayModes.Quadruple:
                    pg.FilterTilesGrid.Rows = 2;

                    pg.FilterTile2.Visibility = Visibility.Visible;
                    pg.FilterTile3.Visibility = Visibility.Visible;
                    pg.FilterTile4.Visibility = Visibility.Visible;
                    break;
            }

            Settings.Default.LastDisplayMode = selectedView;
            Settings.Default.Save();

            // After the layout change, FilterTile1 updates its selection state and the scroll
            // subscriptions are rebuilt for the new visibility.
            pg.FilterTile1.UpdateIsSelected();
            pg.SetScrollEvents();
        }

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }
        
        public int Dpi
        {
            get { return (int)GetValue(DpiProperty); }
            set { SetValue(DpiProperty, value); }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The wizard buttons move between steps 1, 2 and 3 by setting WizardStep, whose callback
        /// updates the step and panel flags.
        /// </summary>
        void Step12_Click(object sender, RoutedEventArgs e)
        {
            WizardStep = 2;
        }

        void Step21_Click(object sender, RoutedEventArgs e)
        {
            WizardStep = 1;
        }

        void Step23_Click(object sender, RoutedEventArgs e)
        {
            WizardStep = 3;
        }

        void Step32_Click(object sender, RoutedEventArgs e)
        {
            WizardStep = 2;
        }

        /// <summary>
        /// Finishing the wizard goes to step 4. In trial mode the main window also shows an
        /// activation control, whose callback runs the ActivateCommand resource if it has that
        /// type.
        /// </summary>
        void StepFinal_Click(object sender, RoutedEventArgs e)
        {
            WizardStep = 4;

            if (AppEnvironment.Current.IsTrial)
            {
                var mainWindow = (MainWindow)Application.Current.MainWindow;
                mainWindow.ModalLayerContent = new ActivationControl { ActivateCallback = () =>
                    {
                        var c = Application.Current.FindResource("ActivateCommand") as ActivateCommand;
                        if (c != null) c.Execute(null);
                    } };
            }
        }

        void ScalingControl_IsSliderPressedChanged(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
        }

        /// <summary>
        /// Persists at once that the zone info was dismissed.
        /// </summary>
        void CloseZoneInfo_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.IsZoneInfoVisible = false;
            Settings.Default.Save();
        }

        /// <summary>
        /// The properties toggle state is saved on every change and restored by the constructor.
        /// </summary>
        void ToggleProperties_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.LastPropertiesVisible = true;
            Settings.Default.Save();
        }

        void ToggleProperties_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.LastPropertiesVisible = false;
            Settings.Default.Save();
        }
        #endregion
    }
}
