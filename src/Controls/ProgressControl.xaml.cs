using System.Threading;
using System.Windows;
using System.Windows.Controls;
using NGPR.Helpers;

namespace NGPR.Controls
{
    /// <summary>
    /// Shows the progress and step message of one or two reporters; Cancel cancels the work, whose
    /// owner then closes the modal layer.
    /// </summary>
    public partial class ProgressControl : UserControl
    {
        public ProgressControl()
        {
            InitializeComponent();
        }

        public CancellationTokenSource Cancellation { get; set; }

        public ProgressReporter ProgressReporter1
        {
            get { return Panel1.DataContext as ProgressReporter; }
            set { Show(Panel1, value); }
        }

        public ProgressReporter ProgressReporter2
        {
            get { return Panel2.DataContext as ProgressReporter; }
            set { Show(Panel2, value); }
        }

        private static void Show(FrameworkElement panel, ProgressReporter reporter)
        {
            panel.DataContext = reporter;
            panel.Visibility = reporter == null ? Visibility.Collapsed : Visibility.Visible;
        }

        void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (Cancellation != null)
            {
                Cancellation.Cancel();
            }
        }
    }
}
