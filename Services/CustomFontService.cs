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
