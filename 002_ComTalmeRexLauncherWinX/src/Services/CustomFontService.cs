using Android.Graphics;
using Android.Util;
using System;
using System.Collections.Generic;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// Loads the launcher's fonts (the icon fonts and text fonts in the app's assets) once and
    /// hands out the same Typeface for every view that asks for it.
    /// </summary>
    public class CustomFontService : IDisposable
    {
        #region Variables
        private static readonly string TAG = "TalmeRexWinX_" + typeof(CustomFontService).Name;
        private readonly Dictionary<string, Typeface> typefaces = new Dictionary<string, Typeface>();
        private readonly object typefacesLock = new object();
        private MainActivityBase mainActivity;
        private bool disposedValue;
        #endregion

        #region Constructors
        public CustomFontService(MainActivityBase mainActivity)
        {
            this.mainActivity = mainActivity;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// The typeface of a font file in the assets (for example "fonts/x.ttf"); the default
        /// typeface when the file cannot be loaded.
        /// </summary>
        public Typeface GetTypeface(string assetPath)
        {
            if (string.IsNullOrEmpty(assetPath))
            {
                return Typeface.Default;
            }

            lock (typefacesLock)
            {
                if (typefaces.TryGetValue(assetPath, out Typeface typeface))
                {
                    return typeface;
                }

                try
                {
                    typeface = Typeface.CreateFromAsset(mainActivity.Assets, assetPath);
                }
                catch (Exception exception)
                {
                    Log.Error(TAG, $"GetTypeface. Exception: {exception}");
                    typeface = Typeface.Default;
                }

                typefaces[assetPath] = typeface;
                return typeface;
            }
        }
        #endregion

        #region Dispose
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    lock (typefacesLock)
                    {
                        typefaces.Clear();
                    }
                    mainActivity = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
