using System;
using System.Collections.Generic;
using Android.Util;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    /// <summary>
    /// Opens the colour picker dialog over the launcher; the chosen colour goes to the callback
    /// when OK is pressed.
    /// </summary>
    public class ColorPickerManager
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(ColorPickerManager).Name;

        private const string ColorPickerDialogTag = "ColorPicker_fragment";

        public void ShowColorPickerDialog(IList<string> colorList, string selectedColorInHex, Action<string> callOnColorChange)
        {
            try
            {
                var dialog = new ColorPickerDialog(colorList, selectedColorInHex, callOnColorChange);
                dialog.Show(MainActivityBase.MainActivityInstance.SupportFragmentManager, ColorPickerDialogTag);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"ShowColorPickerDialog. Exception: {exception}");
            }
        }
    }
}
