using Android.Graphics;
using Android.OS;
using Android.Util;
using Com.TalmeRex.Launcher.WinX.Data.Settings;
using System;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Services.LiveWallpaper
{
    /// <summary>
    /// The animated (GIF) wallpaper: loads the GIF kept in the app's files folder as a Movie and
    /// draws the frame due now onto a canvas, stretched to it or, with KeepAspect, fitted and
    /// centred.
    /// </summary>
    public static class LiveWallpaperService
    {
        private static readonly string TAG = "TalmeRexWinX_" + nameof(LiveWallpaperService);

        /// <summary>
        /// File name of the live wallpaper GIF in the app's files folder.
        /// </summary>
        public const string LiveWallpaperFileName = "liveWallpaper.gif";

        /// <summary>
        /// The GIF as a Movie; null when no live wallpaper file is there or it cannot be decoded.
        /// </summary>
        public static async Task<Movie> CreateMovieAsync()
        {
            try
            {
                var context = MainActivityBase.MainActivityInstance;
                string path = System.IO.Path.Combine(context.FilesDir.AbsolutePath, LiveWallpaperFileName);
                if (!System.IO.File.Exists(path))
                {
                    return null;
                }
                return await Task.Run(() => Movie.DecodeFile(path));
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"CreateMovieAsync. Exception: {exception}");
                return null;
            }
        }

        /// <summary>
        /// Draws the frame of the movie for the current time. Without a movie the canvas is
        /// cleared to black.
        /// </summary>
        public static void DrawMovieFrameToCanvas(Movie movie, Canvas canvas, LiveWallperSettings liveWallperSettings, Paint paint)
        {
            try
            {
                if (canvas == null)
                {
                    return;
                }

                canvas.DrawColor(Color.Black);
                if (movie == null || movie.Width() <= 0 || movie.Height() <= 0)
                {
                    return;
                }

                int duration = movie.Duration();
                movie.SetTime(duration > 0 ? (int)(SystemClock.UptimeMillis() % duration) : 0);

                float scaleX = (float)canvas.Width / movie.Width();
                float scaleY = (float)canvas.Height / movie.Height();
                if (liveWallperSettings != null && liveWallperSettings.KeepAspect)
                {
                    scaleX = scaleY = Math.Min(scaleX, scaleY);
                }

                float left = (canvas.Width - movie.Width() * scaleX) / 2f;
                float top = (canvas.Height - movie.Height() * scaleY) / 2f;

                canvas.Save();
                canvas.Translate(left, top);
                canvas.Scale(scaleX, scaleY);
                movie.Draw(canvas, 0, 0, paint);
                canvas.Restore();
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"DrawMovieFrameToCanvas. Exception: {exception}");
            }
        }
    }
}
