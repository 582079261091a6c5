/*
 * Hosts ColorPickerControl in a dialog with OK and Cancel buttons. The constructor that takes a
 * list, a color and a callback supplies the control's starting state. OK passes the control's
 * current SelectedColor to that callback before dismissing; Cancel dismisses without calling it.
 * OnDestroyView detaches the button handlers and releases the views and the callback.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Api;
using Com.TalmeRex.Launcher.WinX.Utility;
using AndroidX.Fragment.App;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class ColorPickerDialog : LauncherDialogBase
    {
        #region Constructors

        /// <summary>
        /// Leaves the list empty and sets no callback, so OK only dismisses.
        /// </summary>
        public ColorPickerDialog()
        {
            this.colorList = new List<string>();
            this.selectedColor = string.Empty;
        }

        protected ColorPickerDialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// OnCreateView reads the stored values later. callOnColorChange may be null, because OK
        /// invokes it only when set.
        /// </summary>
        public ColorPickerDialog(IList<string> colorList, string selectedColorInHex, Action<string> callOnColorChange)
        {
            this.colorList = colorList;
            this.selectedColor = selectedColorInHex;
            this.callBackActionOnSelectionChanged = callOnColorChange;
        }

        #endregion Constructors

        /// <summary>
        /// Builds the view tree and initializes the control with the stored list and color before
        /// wiring the buttons. Any exception makes it return null, leaving the dialog without a
        /// view.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                this.colorPickerDialogView = (ScrollView)inflater.Inflate(Resource.Layout.ColorPickerDialog, container, false);
                this.colorPickerControl = colorPickerDialogView.FindViewById<ColorPickerControl>(Resource.Id.colorPickerControl);
                this.colorPickerControl.Initialize(this.MainActivity, this.colorList, this.selectedColor);

                this.cancelButton = colorPickerDialogView.FindViewById<IconizedButton>(Resource.Id.cancel_button);
                this.cancelButton.Click += this.CancelButton_Click;

                this.okButton = colorPickerDialogView.FindViewById<IconizedButton>(Resource.Id.ok_button);
                this.okButton.Click += this.OkButton_Click;

                RelativeLayout dialogView = colorPickerDialogView.FindViewById<RelativeLayout>(Resource.Id.mainDialogLayout);
                // Corners are square in legacy Windows 10 mode and use WideRadius otherwise.
                int radius = this.MainActivity.LauncherSettings.IsLegacyWindows10Mode ? 0 : this.MainActivity.DeviceConstants.WideRadius;
                dialogView.SetRoundedViewColorAndRadius(ThemeUtilities.WindowColor, radius, ThemeUtilities.OutlineColor1);

                return this.colorPickerDialogView;
            }
            catch
            {
                return null;
            }
        }

        #region EventHandlers

        /// <summary>
        /// The callback receives the color before Dismiss, while the control still exists.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            this.callBackActionOnSelectionChanged?.Invoke(this.colorPickerControl.SelectedColor);
            this.Dismiss();
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            this.Dismiss();
        }

        #endregion EventHandlers

        /// <summary>
        /// Handlers are removed before the buttons are disposed. The callback reference is dropped
        /// along with the views, so nothing here keeps the caller's delegate alive.
        /// </summary>
        public override void OnDestroyView()
        {
            if (this.cancelButton != null)
            {
                this.cancelButton.Click -= this.CancelButton_Click;
                this.cancelButton.Dispose();
                this.cancelButton = null;
            }

            if (this.okButton != null)
            {
                this.okButton.Click -= this.OkButton_Click;
                this.okButton.Dispose();
                this.okButton = null;
            }

            this.colorPickerControl?.Dispose();
            this.colorPickerControl = null;

            this.callBackActionOnSelectionChanged = null;

            this.colorPickerDialogView?.Dispose();
            this.colorPickerDialogView = null;

            base.OnDestroyView();
        }

        private readonly IList<string> colorList;
        private readonly string selectedColor;
        private ScrollView colorPickerDialogView;
        private static readonly string TAG = $"X:{typeof(ColorPickerDialog).Name}";
        private ColorPickerControl colorPickerControl;
        private Action<string> callBackActionOnSelectionChanged;
        private IconizedButton cancelButton;
        private IconizedButton okButton;
    }
}
