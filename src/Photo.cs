/*
 * Keeps a recents entry's file name and thumbnail; a positive VisibleCount queues the entry with
 * ThumbnailLoader, and Thumbnail changes notify views through PropertyChanged.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace NGPR
{
	/// <summary>
	/// Represents an entry in the recents list.
	/// </summary>
	public sealed class Photo : INotifyPropertyChanged
	{
#region Events
	#region INotifyPropertyChanged events

		/// <summary>
		/// One shared instance serves every Thumbnail notification, so none allocates.
		/// </summary>
		static readonly PropertyChangedEventArgs ThumbnailChangedEventArgs = new PropertyChangedEventArgs("Thumbnail");

		public event PropertyChangedEventHandler PropertyChanged;

		void RaisePropertyChanged(PropertyChangedEventArgs e)
		{
			// Reading the event into a local first means a handler removed after the null check
			// cannot cause a call on null.
			var ev = PropertyChanged;
			if(ev != null)
				ev(this, e);
		}
	#endregion
#endregion
#region Properties
	#region Public properties
		public bool IsRecentVisible
		{
			get;
			set;
		}

		BitmapSource _thumbnail;

		public string Filename
		{
			get;
			set;
		}

		internal int ThumbnailQueued;

		int _visibleCount;
		public int VisibleCount
		{
			get
			{
				return _visibleCount;
			}

			set
			{
				// Only a real change to a positive count queues a load, e.g. 0 to 1 or 1 to 2;
				// setting 1 again does nothing.
				if(_visibleCount == value)
					return;

				_visibleCount = value;
				if(_visibleCount > 0)
					ThumbnailLoader.QueueLoad(this);
			}
		}

		public BitmapSource Thumbnail
		{
			get
			{
				return _thumbnail;
			}

			set
			{
				// Assigning the same bitmap again raises no notification.
				if(ReferenceEquals(_thumbnail, value))
					return;

				_thumbnail = value;
				RaisePropertyChanged(ThumbnailChangedEventArgs);
			}
		}
	#endregion
#endregion
	}
}
