using System.Windows;
using System.Windows.Controls;
using NGPR.Services;

namespace NGPR.Pages
{
    /// <summary>
    /// The start page: open a photo, several, a sample or a recent one.
    /// </summary>
    public partial class SelectImagePage : UserControl
    {
        public SelectImagePage()
        {
            InitializeComponent();
            RecentList.ItemsSource = RecentPhotoService.GetPhotos();
        }

        /// <summary>
        /// A recent item counts as seen while it is visible, which queues its thumbnail. The photo
        /// counted is kept in Tag, so the same one is released even if the item's data changed.
        /// </summary>
        void HandleRecentItemIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            var photo = (bool)e.NewValue ? element.DataContext as Photo : element.Tag as Photo;
            if (photo == null)
            {
                return;
            }
            photo.VisibleCount += (bool)e.NewValue ? 1 : -1;
            element.Tag = (bool)e.NewValue ? photo : null;
        }
    }
}
