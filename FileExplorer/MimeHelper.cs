/*
 * Sorts a file name into image, video, audio or text by comparing its extension, ignoring case,
 * against four fixed lists; IsMediaFile is true when any one of the four matches.
 */
using System;
using System.IO;
using System.Linq;

namespace Com.TalmeRex.Launcher.WinX.FileExplorer
{
    /// <summary>
    /// Tells the kind of a file from the extension of its name, for the media viewer.
    /// </summary>
    public static class MimeHelper
    {
        /// <summary>
        /// Entries keep their leading dot because Path.GetExtension returns it; ".gif" is listed
        /// here, so GIFs also count as images.
        /// </summary>
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".webp", ".gif", ".heic" };
        private static readonly string[] VideoExtensions = { ".mp4", ".3gp", ".mkv", ".webm", ".avi", ".mov" };
        private static readonly string[] AudioExtensions = { ".mp3", ".wav", ".ogg", ".m4a", ".aac", ".flac", ".amr", ".mid" };
        private static readonly string[] TextExtensions = { ".txt", ".log", ".md", ".csv", ".json", ".xml", ".ini", ".cfg" };

        private static bool HasExtension(string fileName, string[] extensions)
        {
            // A null or empty name is never a match.
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            // For "Photo.JPG" this gives ".JPG", which matches ".jpg" below; a name with no
            // extension gives an empty string and matches nothing.
            var extension = Path.GetExtension(fileName);
            return extensions.Any(e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsImageFile(string fileName) => HasExtension(fileName, ImageExtensions);

        /// <summary>
        /// A null name becomes an empty string, so it gives false.
        /// </summary>
        public static bool IsGifImageFile(string fileName) => string.Equals(Path.GetExtension(fileName ?? string.Empty), ".gif", StringComparison.OrdinalIgnoreCase);

        public static bool IsVideoFile(string fileName) => HasExtension(fileName, VideoExtensions);

        public static bool IsAudioFile(string fileName) => HasExtension(fileName, AudioExtensions);

        public static bool IsTextFile(string fileName) => HasExtension(fileName, TextExtensions);

        /// <summary>
        /// True for the files the media viewer shows itself: images, videos, audio and text.
        /// </summary>
        public static bool IsMediaFile(string fileName) => IsImageFile(fileName) || IsVideoFile(fileName) || IsAudioFile(fileName) || IsTextFile(fileName);
    }
}
