/*
 * Shows one color setting as a header, a swatch of its current color and a button that opens the
 * picker dialog. The ColorSettingData passed to Initialize is shared state: the dialog reads its
 * list and current color from it. The chosen color is written back into that data before its
 * CallbackFunction receives the setting's Id and the new color. The control must be built with a
 * MainActivityBase as its context.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Api;
using Com.TalmeRex.Launcher.WinX.Data;
using Com.TalmeRex.Launcher.WinX.Services;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class ColorSettingControl : LinearLayout
    {
        #region Constructors

        public ColorSettingControl(Context context) : base(context)
        {
            DrawViews(context);
        }

        public ColorSettingControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DrawViews(context);
        }

        public ColorSettingControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            DrawViews(context);
        }

        protected ColorSettingControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        #endregion Constructors

        #region Properties

        public string SelectedColor { get; private set; }

        /// <summary>
        /// Reads the Id of the data given to Initialize, so it throws before Initialize and after
        /// Dispose.
        /// </summary>
        public int DataId
        {
            get
            {
                return this.colorSettingData.Id;
            }
        }

        #endregion Properties

        #region PrivateMethods

        /// <summary>
        /// The cast throws unless the context is a MainActivityBase. The stored activity supplies
        /// the header string later.
        /// </summary>
        private void DrawViews(Context context)
        {
            mainActivity = (MainActivityBase)context;
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);

            inflater.Inflate(Resource.Layout.ColorSettingControl, this);
            this.Orientation = Orientation.Vertical;
        }

        #endregion PrivateMethods

        #region Public Methods

        /// <summary>
        /// Binds the views and paints the swatch before wiring the button, and a header resource of
        /// 0 hides the header. Color.ParseColor throws for a current color it cannot read, and here
        /// that exception reaches the caller.
        /// </summary>
        public void Initialize(ColorSettingData settingData)
        {
            Android.Util.Log.Info(TAG, "Inside Initialize");

            this.colorPickerManager = new ColorPickerManager();
            this.colorSettingData = settingData;
            this.headerTextView = this.FindViewById<TextView>(Resource.Id.HeaderTextView);
            this.selectedColorPalatte = this.FindViewById<LinearLayout>(Resource.Id.selectedColorPalatte2);
            this.changeColorButton = FindViewById<IconizedButton>(Resource.Id.changeColorButton);

            this.SetSelectedColorInView();

            if (settingData.HeaderTextResource == 0)
            {
                this.headerTextView.Visibility = ViewStates.Gone;
            }
            else
            {
                this.headerTextView.Text = this.mainActivity.GetString(settingData.HeaderTextResource);
            }

            this.changeColorButton.Click += this.ChangeColorButton_Click;
        }

        #endregion Public Methods

        #region EventHandlers

        /// <summary>
        /// The dialog starts from the setting's own list and current color and reports back through
        /// ColorSelectionChangeCallBack.
        /// </summary>
        private void ChangeColorButton_Click(object sender, EventArgs e)
        {
            this.colorPickerManager.ShowColorPickerDialog(this.colorSettingData.InitialColorList, this.colorSettingData.SelectedColor, this.ColorSelectionChangeCallBack);
        }

        /// <summary>
        /// Stores the choice, repaints the swatch, then notifies the setting's owner. Any exception
        /// along the way, including one for an unreadable color, is swallowed.
        /// </summary>
        private void ColorSelectionChangeCallBack(string selectedColor)
        {
            try
            {
                this.colorSettingData.SelectedColor = selectedColor;
                this.SetSelectedColorInView();
                this.colorSettingData?.CallbackFunction?.Invoke(colorSettingData.Id, selectedColor);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shared by Initialize and the dialog callback, so the swatch always shows the color
        /// stored in the data.
        /// </summary>
        private void SetSelectedColorInView()
        {
            this.selectedColorPalatte.SetBackgroundColor(Color.ParseColor(this.colorSettingData.SelectedColor));
        }

        #endregion EventHandlers

        #region ClassOverrides

        /// <summary>
        /// Detaches the button handler before disposing the button. The data, manager and activity
        /// references are only dropped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Android.Util.Log.Debug(TAG, "Disposing");
                this.colorPickerManager = null;
                this.colorSettingData = null;

                this.mainActivity = null;

                if (changeColorButton != null)
                {
                    changeColorButton.Click -= this.ChangeColorButton_Click;
                    changeColorButton?.Dispose();
                }

                Android.Util.Log.Debug(TAG, "Disposed");
            }
            // always call base at the end
            base.Dispose(disposing);
        }

        #endregion ClassOverrides

        #region DataMembers

        protected MainActivityBase mainActivity;
        private ColorPickerManager colorPickerManager;
        private ColorSettingData colorSettingData;

        private TextView headerTextView;
        private LinearLayout selectedColorPalatte;
        private IconizedButton changeColorButton;
        private readonly static string TAG = $"TalmeRexWinX_{nameof(ColorSettingControl)}";

        #endregion DataMembers
    }
}
