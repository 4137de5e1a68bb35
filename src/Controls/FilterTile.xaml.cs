/*
 * Shows one enlarged preview whose result is rebuilt only for the part in view. A change of
 * filter, source, scale or filter setting clears the requested area, while scrolling and becoming
 * visible only queue an update. QueueUpdate folds repeated requests into one background dispatcher
 * call to UpdateResult. That call turns the viewport into source pixels, pads it, crops the source
 * and runs LargeResize on a task. Each run gets its own CancellationTokenSource, so a newer run
 * cancels the older one and a stale result is dropped. PlaceResult positions the finished part on
 * a canvas sized to the whole enlargement.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using NGPR.Commands;
using NGPR.Filters;
using NGPR.Helpers;
using NGPR.Pages;

namespace NGPR.Controls
{
    /// <summary>
    /// One preview of the resize page: BitmapSource enlarged by SelectedFilter at Scale, shown at
    /// full size in ScrollViewer. Only the part in view (with a margin) is computed, again whenever
    /// the view leaves it or the source, filter, scale or a filter setting changes.
    /// </summary>
    public partial class FilterTile : UserControl
    {
        /// <summary>
        /// Two-way by default; its change callback moves the PropertyChanged subscription to the
        /// new filter.
        /// </summary>
        public static readonly DependencyProperty SelectedFilterProperty =
            DependencyProperty.Register("SelectedFilter", typeof(ResizeFilter), typeof(FilterTile),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, HandleSelectedFilterChanged));

        public static readonly DependencyProperty BitmapSourceProperty =
            DependencyProperty.Register("BitmapSource", typeof(BitmapSource), typeof(FilterTile),
            new UIPropertyMetadata(null, HandleBitmapSourceChanged));

        /// <summary>
        /// Zero or a negative value makes UpdateResult compute nothing.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register("Scale", typeof(double), typeof(FilterTile), new UIPropertyMetadata(3.0d, HandleScaleChanged));

        /// <summary>
        /// Has no change callback, so a new value takes effect at the next computation.
        /// </summary>
        public static readonly DependencyProperty DpiProperty =
            DependencyProperty.Register("Dpi", typeof(int), typeof(FilterTile), new UIPropertyMetadata(240));

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(FilterTile), new UIPropertyMetadata(false, HandleIsSelectedChanged));

        static readonly DependencyPropertyKey PresetsPropertyKey =
            DependencyProperty.RegisterReadOnly("Presets", typeof(ListCollectionView), typeof(FilterTile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty PresetsProperty = PresetsPropertyKey.DependencyProperty;

        /// <summary>
        /// One view per filter, so the chosen preset is kept when switching back to a filter.
        /// </summary>
        readonly Dictionary<ResizeFilter, ListCollectionView> _presetViews = new Dictionary<ResizeFilter, ListCollectionView>();
        BitmapSource _resultBitmapSource;
        /// <summary>
        /// The source-pixel rectangle that ResultBitmapSource covers; Empty means no result is
        /// placed.
        /// </summary>
        Rect _resultRect = Rect.Empty;
        /// <summary>
        /// The padded view last requested. Empty makes the next update compute even if the view has
        /// not moved.
        /// </summary>
        Rect _requestedRect = Rect.Empty;
        /// <summary>
        /// Belongs to the newest run; continuations compare against it to tell that they are stale.
        /// </summary>
        CancellationTokenSource _cancellation;
        /// <summary>
        /// Makes the many scroll events of one dispatcher turn queue a single update.
        /// </summary>
        bool _isUpdateQueued;

        public FilterTile()
        {
            // Each tile has its own filter instances, so settings changed on one tile's filter do
            // not reach the other tiles.
            ResizeFilters = new List<ResizeFilter> { new EnlargerFilter(), new BoxFilter(), new CatmullRomFilter(), new IpolFilter() };

            InitializeComponent();
            SelectionBorder.DataContext = this;

            // Preview events tunnel, so a press on any child also selects the tile.
            PreviewMouseDown += (s, e) => Select();
            // Hidden tiles compute nothing, so becoming visible must queue an update.
            IsVisibleChanged += (s, e) => QueueUpdate();
        }

        public event RoutedPropertyChangedEventHandler<ResizeFilter> SelectedFilterChanged;

        public event EventHandler ResultBitmapSourceChanged;

        #region Properties

        public List<ResizeFilter> ResizeFilters { get; private set; }

        public ResizeFilter SelectedFilter
        {
            get { return (ResizeFilter)GetValue(SelectedFilterProperty); }
            set { SetValue(SelectedFilterProperty, value); }
        }

        public BitmapSource BitmapSource
        {
            get { return (BitmapSource)GetValue(BitmapSourceProperty); }
            set { SetValue(BitmapSourceProperty, value); }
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

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>The presets of SelectedFilter; the one made current is loaded into it.</summary>
        public ListCollectionView Presets
        {
            get { return (ListCollectionView)GetValue(PresetsProperty); }
            private set { SetValue(PresetsPropertyKey, value); }
        }

        /// <summary>The size of the whole result: the source's size times Scale.</summary>
        public Size FullSize
        {
            // For example, a 1000×800 source at Scale 3 gives 3000×2400.
            get { return BitmapSource == null ? new Size() : new Size(BitmapSource.PixelWidth * Scale, BitmapSource.PixelHeight * Scale); }
        }

        /// <summary>The computed part of the result (the part in view).</summary>
        public BitmapSource ResultBitmapSource
        {
            get { return _resultBitmapSource; }
            private set
            {
                _resultBitmapSource = value;
                ResultImage.Source = value;
                if (ResultBitmapSourceChanged != null)
                    ResultBitmapSourceChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Methods

        ResizePage Page
        {
            get
            {
                var mainWindow = Window.GetWindow(this) as MainWindow;
                return mainWindow == null ? null : mainWindow.ResizePage;
            }
        }

        void Select()
        {
            var page = Page;
            if (page == null) return;

            // Sets the flag on the page's four tiles, so only this one stays selected.
            foreach (var tile in new[] { page.FilterTile1, page.FilterTile2, page.FilterTile3, page.FilterTile4 })
                tile.IsSelected = tile == this;
            page.SelectedFilterTile = this;
        }

        /// <summary>Takes the selection when the selected tile is no longer visible.</summary>
        public void UpdateIsSelected()
        {
            var page = Page;
            if (page != null && (page.SelectedFilterTile == null || page.SelectedFilterTile.Visibility != Visibility.Visible))
                Select();
        }

        static void InvalidateCommands()
        {
            UndoCommand.Invalidate();
            RedoCommand.Invalidate();
            ResetCommand.Invalidate();
        }

        void InvalidateResult()
        {
            // Clearing this makes the Contains test in UpdateResult fail, which forces a new
            // computation.
            _requestedRect = Rect.Empty;
            QueueUpdate();
        }

        void QueueUpdate()
        {
            if (_isUpdateQueued) return;
            _isUpdateQueued = true;
            // Background priority runs after layout, so the ScrollViewer's offsets and viewport
            // are current by then.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(UpdateResult));
        }

        /// <summary>Computes the part in view, with a margin, unless it is computed already.</summary>
        void UpdateResult()
        {
            // Cleared first, so any request made from now on queues another update.
            _isUpdateQueued = false;
            var source = BitmapSource;
            var filter = SelectedFilter;
            double scale = Scale;
            if (source == null || filter == null || scale <= 0 || !IsVisible)
                return;

            var bounds = new Rect(0, 0, source.PixelWidth, source.PixelHeight);
            // Turns display pixels into source pixels: an offset of 600 at Scale 3 is source
            // column 200.
            var view = new Rect(ScrollViewer.HorizontalOffset / scale, ScrollViewer.VerticalOffset / scale,
                                ScrollViewer.ViewportWidth / scale, ScrollViewer.ViewportHeight / scale);
            view.Intersect(bounds);
            // A view still inside the last padded request needs no work, so small scrolls cost
            // nothing.
            if (view.IsEmpty || view.Width <= 0 || view.Height <= 0 || _requestedRect.Contains(view))
                return;

            // A quarter of the view on each side spares a computation per scroll step; the
            // kernel's margin keeps the requested part exact.
            view.Inflate(view.Width / 4, view.Height / 4);
            // Whatever padding falls outside the image is clipped off here.
            view.Intersect(bounds);
            var part = view;
            // The extra kernel margin feeds the filter the neighbouring pixels it reads. That
            // margin is computed but is not stored as requested.
            part.Inflate(filter.KernelRadius + 8, filter.KernelRadius + 8);
            part.Intersect(bounds);
            // Rounds outward to whole pixels: a part from 64.5 to 235.2 gives x 64 and width 236 −
            // 64 = 172.
            int x = (int)Math.Floor(part.X), y = (int)Math.Floor(part.Y);
            var rect = new Int32Rect(x, y, (int)Math.Ceiling(part.Right) - x, (int)Math.Ceiling(part.Bottom) - y);
            // Stores the padded view, not the wider crop, because only inside it is the result
            // exact.
            _requestedRect = view;

            BitmapSource input = source;
            // When the crop covers the whole image, the source is used as it is.
            if (rect.Width != source.PixelWidth || rect.Height != source.PixelHeight)
                input = new CroppedBitmap(source, rect);
            // An unfrozen WPF bitmap is tied to the thread that made it, so it is frozen for the
            // task to read.
            if (!input.IsFrozen && input.CanFreeze)
                input.Freeze();

            if (_cancellation != null)
                _cancellation.Cancel();
            var cancellation = _cancellation = new CancellationTokenSource();
            var reporter = new ProgressReporter(cancellation.Token);
            BusyBar.DataContext = reporter;
            BusyBar.Visibility = Visibility.Visible;

            // The task comes back unstarted: it is started only after both continuations are
            // attached.
            var task = BitmapSourceHelper.LargeResize(input, filter, scale, Dpi, reporter);
            // Not on this thread: the reporter's thread may be waiting for it.
            task.ContinueWith(t => reporter.Dispose(), TaskScheduler.Default);
            // Runs on the UI thread, as it touches controls.
            task.ContinueWith(t =>
                {
                    // A newer run owns the busy bar and the result, so a superseded run leaves
                    // both alone.
                    if (cancellation != _cancellation)
                        return;
                    BusyBar.Visibility = Visibility.Collapsed;
                    if (t.Status != TaskStatus.RanToCompletion)
                    {
                        // A cancelled or failed run clears the request, so the same view is tried
                        // again at the next update.
                        _requestedRect = Rect.Empty;
                        return;
                    }
                    // The result covers the whole crop, kernel margin included, not only the
                    // requested view.
                    _resultRect = new Rect(rect.X, rect.Y, rect.Width, rect.Height);
                    // The image is placed before its source is set, so it never shows at its old
                    // position.
                    PlaceResult();
                    ResultBitmapSource = t.Result;
                }, TaskScheduler.FromCurrentSynchronizationContext());
            task.Start();
        }

        /// <summary>Sizes the canvas to FullSize and puts the computed part where it belongs.</summary>
        void PlaceResult()
        {
            var fullSize = FullSize;
            // Sized even with no result, so the scroll extent always matches the full enlargement.
            ResultCanvas.Width = fullSize.Width;
            ResultCanvas.Height = fullSize.Height;
            if (_resultRect.IsEmpty)
                return;

            // Source pixels times Scale: with a crop at x 64 and Scale 3, the image sits at 192.
            Canvas.SetLeft(ResultImage, _resultRect.X * Scale);
            Canvas.SetTop(ResultImage, _resultRect.Y * Scale);
            ResultImage.Width = _resultRect.Width * Scale;
            ResultImage.Height = _resultRect.Height * Scale;
        }

        ListCollectionView GetPresetView(ResizeFilter filter)
        {
            ListCollectionView view;
            if (_presetViews.TryGetValue(filter, out view))
                return view;

            _presetViews.Add(filter, view = new ListCollectionView(filter.Presets));
            // No preset is current at first, so creating the view loads nothing into the filter.
            view.MoveCurrentToPosition(-1);
            // Each view keeps its own last current preset in this captured variable.
            Preset current = null;
            view.CurrentChanged += (s, e) =>
                {
                    var previous = current;
                    current = view.CurrentItem as Preset;
                    // Deleting the current preset moves the currency to another one: load none then.
                    if (previous != null && !filter.Presets.Contains(previous))
                        Dispatcher.BeginInvoke(new Action(() => view.MoveCurrentToPosition(-1)));
                    else if (current != null)
                        current.Load(filter);
                };
            return view;
        }

        #endregion

        #region Event Handlers

        static void HandleSelectedFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tile = (FilterTile)d;
            var oldFilter = (ResizeFilter)e.OldValue;
            var newFilter = (ResizeFilter)e.NewValue;

            // Unsubscribing keeps a filter that is no longer shown from invalidating this tile.
            if (oldFilter != null)
                oldFilter.PropertyChanged -= tile.HandleFilterPropertyChanged;
            if (newFilter != null)
                newFilter.PropertyChanged += tile.HandleFilterPropertyChanged;

            tile.Presets = newFilter == null ? null : tile.GetPresetView(newFilter);
            tile.InvalidateResult();
            InvalidateCommands();

            if (tile.SelectedFilterChanged != null)
                tile.SelectedFilterChanged(tile, new RoutedPropertyChangedEventArgs<ResizeFilter>(oldFilter, newFilter));
        }

        static void HandleBitmapSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tile = (FilterTile)d;
            // The old part belongs to the old source, so it is dropped and the canvas resized
            // before the new computation.
            tile._resultRect = Rect.Empty;
            tile.PlaceResult();
            tile.ResultBitmapSource = null;
            tile.InvalidateResult();
        }

        static void HandleScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tile = (FilterTile)d;
            // The existing part is stretched to the new scale at once, while the exact result is
            // queued.
            tile.PlaceResult();
            tile.InvalidateResult();
        }

        static void HandleIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tile = (FilterTile)d;
            // A transparent brush keeps the border's space, so selecting a tile does not shift its
            // layout.
            tile.SelectionBorder.BorderBrush = (bool)e.NewValue ? (Brush)tile.FindResource("AccentBrush") : Brushes.Transparent;
        }

        void HandleFilterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any filter setting changes the output, so the whole result is recomputed and the
            // undo, redo and reset commands are refreshed.
            InvalidateResult();
            InvalidateCommands();
        }

        void HandleScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only queues an update; UpdateResult decides whether the new view needs work.
            QueueUpdate();
        }

        #endregion
    }
}
