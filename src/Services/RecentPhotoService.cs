using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using NGPR.Properties;

namespace NGPR.Services
{
    /// <summary>
    /// The recently opened photos, newest first, kept in Settings.RecentFiles.
    /// </summary>
    public static class RecentPhotoService
    {
        private const int MaxCount = 10;

        /// <summary>
        /// Puts the photo's file first in the recent list, once, and keeps the list to MaxCount.
        /// </summary>
        public static void AddPhoto(Photo photo)
        {
            var filename = Path.GetFullPath(photo.Filename);
            var files = Settings.Default.RecentFiles ?? new StringCollection();
            for (var i = files.Count - 1; i >= 0; i--)
            {
                if (string.Equals(files[i], filename, StringComparison.OrdinalIgnoreCase))
                {
                    files.RemoveAt(i);
                }
            }
            files.Insert(0, filename);
            while (files.Count > MaxCount)
            {
                files.RemoveAt(MaxCount);
            }
            Settings.Default.RecentFiles = files;
            Settings.Default.Save();
        }

        /// <summary>
        /// The recent photos whose files still exist, newest first.
        /// </summary>
        public static List<Photo> GetPhotos()
        {
            var files = Settings.Default.RecentFiles ?? new StringCollection();
            return files.Cast<string>().Where(File.Exists).Select(f => new Photo { Filename = f }).ToList();
        }
    }
}
