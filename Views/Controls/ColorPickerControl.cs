/*
 * Lets the user pick a color in three ways, kept in step with each other: from a grid of
 * predefined swatches, from red, green and blue seek bars, or by typing a color code. Initialize
 * must run before anything else, because it binds the child views and the owning activity that the
 * other methods use. Swatch clicks, bar moves and committed text all end in
 * InitializeCustomColorSection. That method repaints the preview, moves the bars, writes the hex
 * labels and re-marks the matching swatch. SelectedColor holds the current pick as a string, and
 * colorDictionary finds a predefined swatch by that exact string.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Com.TalmeRex.Launcher.WinX.Api;
using Com.TalmeRex.Launcher.WinX.Utility;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class ColorPickerControl : LinearLayout, TextView.IOnEditorActionListener, SeekBar.IOnSeekBarChangeListener
    {
        #region Constructors

        public ColorPickerControl(Context context) : base(context)
        {
            DrawViews(context);
        }

        public ColorPickerControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DrawViews(context);
        }

        public ColorPickerControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            DrawViews(context);
        }

        /// <summary>
        /// The runtime uses this to wrap an existing Java object. It inflates nothing and does not
        /// call DrawViews.
        /// </summary>
        protected ColorPickerControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Swatch clicks, bar moves and committed text all write this value. A swatch shows as
        /// selected only when its string equals this value exactly, so "#ff0000" does not match a
        /// swatch for "#FF0000".
        /// </summary>
        public string SelectedColor { get; private set; }

        /// <summary>
        /// Maps each predefined color string to its swatch. It stays null until Initialize runs,
        /// and Dispose checks for that before releasing the swatches.
        /// </summary>
        private Dictionary<string, ThumbnailColorControl> colorDictionary;

        protected MainActivityBase mainActivity;
        private IList<string> colorList;
        private ThumbnailColorControl selectedColorView;
        private LinearLayout selectedColorPalatte;
        private AppCompatSeekBar redColorBar;
        private TextView redColorView;
        private AppCompatSeekBar greenColorBar;
        private TextView greenColorView;
        private TextView blueColorView;
        private TextView selectedColorTextView;
        private IconizedButton editColorButton;
        private bool inEditMode;

        /// <summary>
        /// Switching the mode swaps the read-only code label for the edit box and relabels the edit
        /// button as edit or submit. It does not touch the keyboard or the edit box text; callers
        /// handle those.
        /// </summary>
        public bool InEditMode
        {
            get
            {
                return inEditMode;
            }
            set
            {
                inEditMode = value;
                if (!inEditMode)
                {
                    editColorValue.Visibility = ViewStates.Gone;
                    selectedColorTextView.Visibility = ViewStates.Visible;
                    editColorButton.ButtonText = mainActivity.GetString(Resource.String.quick_action_editQuickActions);
                    editColorButton.ButtonIcon = mainActivity.GetString(Resource.String.icon_edit);
                }
                else
                {
                    editColorValue.Visibility = ViewStates.Visible;
                    selectedColorTextView.Visibility = ViewStates.Gone;
                    editColorButton.ButtonText = mainActivity.GetString(Resource.String.colorPickerEditColor_submit);
                    editColorButton.ButtonIcon = mainActivity.GetString(Resource.String.icon_submit);
                }
            }
        }
        private EditText editColorValue;

        private AppCompatSeekBar blueColorBar;
        private GridLayout colorsContainer;

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Call this once after inflation. It stores the activity, the list and the starting color,
        /// binds the child views, starts outside edit mode, and wires the button, the editor action
        /// and the three bar listeners. Swatches are built before InitializeCustomColorSection
        /// runs, so the starting color can be marked among them.
        /// </summary>
        public void Initialize(MainActivityBase mainActivity, IList<string> colorList, string selectedColorInHex)
        {
            this.mainActivity = mainActivity;
            this.colorDictionary = new Dictionary<string, ThumbnailColorControl>();
            this.colorList = colorList;
            this.SelectedColor = selectedColorInHex;

            this.selectedColorPalatte = this.FindViewById<LinearLayout>(Resource.Id.selectedColorPalatte1);
            this.redColorBar = this.FindViewById<AppCompatSeekBar>(Resource.Id.redColorBar);
            this.redColorView = this.FindViewById<TextView>(Resource.Id.redColor);
            this.greenColorBar = this.FindViewById<AppCompatSeekBar>(Resource.Id.greenColorBar);
            this.greenColorView = this.FindViewById<TextView>(Resource.Id.greenColor);
            this.blueColorBar = this.FindViewById<AppCompatSeekBar>(Resource.Id.blueColorBar);
            this.blueColorView = this.FindViewById<TextView>(Resource.Id.blueColor);
            this.selectedColorTextView = this.FindViewById<TextView>(Resource.Id.selectedColorTextView);
            this.editColorButton = this.FindViewById<IconizedButton>(Resource.Id.editColorButton);
            this.editColorValue = this.FindViewById<EditText>(Resource.Id.editColorValue);

            this.InEditMode = false;
            this.editColorValue.SetBackgroundColor(ThemeUtilities.MyTextColor);
            this.editColorValue.SetTextColor(ThemeUtilities.MyTextContrastColor);
            this.editColorValue.SetOnEditorActionListener(this);

            BaseUtilities.ConfigureAsyncButtonHandlers(this.editColorButton, this.OnEditColorButtonClick);

            // The control itself listens to all three bars, so OnProgressChanged rebuilds the
            // color from every bar whichever one moved.
            this.redColorBar.SetOnSeekBarChangeListener(this);
            this.greenColorBar.SetOnSeekBarChangeListener(this);
            this.blueColorBar.SetOnSeekBarChangeListener(this);

            this.PopulatePredefinedColors();
            this.InitializeCustomColorSection(this.SelectedColor);
        }

        #endregion Public Methods

        #region Event Handlers

        /// <summary>
        /// The first press opens edit mode, puts the current code in the edit box and shows the
        /// keyboard. The next press tries to commit, and the keyboard is hidden only when the typed
        /// code parses, so an invalid code leaves the user editing.
        /// </summary>
        private async void OnEditColorButtonClick(object sender, EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync((View)sender);

            if (!InEditMode)
            {
                editColorValue.Visibility = ViewStates.Visible;
                selectedColorTextView.Visibility = ViewStates.Gone;
                editColorValue.Text = selectedColorTextView.Text;
                BaseUtilities.ShowSoftKeyboard(mainActivity, editColorValue);
                InEditMode = true;
            }
            else
            {
                if (TryUpdateColor())
                {
                    BaseUtilities.HideSoftKeyboard(mainActivity, editColorValue);
                }
            }
        }

        /// <summary>
        /// Shows colorString in every part of the control. Any exception, such as a string
        /// Color.ParseColor cannot read, is swallowed and the remaining steps are skipped, so the
        /// views keep whatever they showed before.
        /// </summary>
        private void InitializeCustomColorSection(string colorString)
        {
            try
            {
                Color color = Color.ParseColor(colorString);
                this.selectedColorPalatte.SetBackgroundColor(color);

                // Setting Progress raises OnProgressChanged, which re-enters this method with a
                // color built from all three bars. The inequality checks end that chain once every
                // bar already holds its channel; moving from #000000 to #FF0000 sets only the red
                // bar.
                if (this.redColorBar.Progress != color.R)
                {
                    this.redColorBar.Progress = color.R;
                }

                if (this.greenColorBar.Progress != color.G)
                {
                    this.greenColorBar.Progress = color.G;
                }

                if (this.blueColorBar.Progress != color.B)
                {
                    this.blueColorBar.Progress = color.B;
                }

                // Each channel is shown as two hex digits, so a red of 10 becomes "0A".
                this.redColorView.Text = string.Format(mainActivity.GetString(Resource.String.colorPickerDialog_redTintFormat), string.Format("{0:X2}", (int)color.R));
                this.greenColorView.Text = string.Format(mainActivity.GetString(Resource.String.colorPickerDialog_greenTintFormat), string.Format("{0:X2}", (int)color.G));
                this.blueColorView.Text = string.Format(mainActivity.GetString(Resource.String.colorPickerDialog_blueTintFormat), string.Format("{0:X2}", (int)color.B));
                this.selectedColorTextView.Text = colorString;

                // Keeps the edit box in step while the user is editing, for example when a bar
                // moves during edit mode.
                if (editColorValue.Visibility == ViewStates.Visible)
                {
                    this.editColorValue.Text = colorString;
                }

                // Runs last so that the highlight follows SelectedColor, which the bar callbacks
                // above may have changed.
                this.MarkMatchingPredefinedColorPaletteSelected();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds one swatch per entry of colorList to the grid, in list order, and selects the
        /// swatch whose string equals SelectedColor. colorDictionary.Add throws on a repeated
        /// string, so colorList must hold no duplicates.
        /// </summary>
        private void PopulatePredefinedColors()
        {
            this.colorDictionary.Clear();
            this.colorsContainer = this.FindViewById<GridLayout>(Resource.Id.colorsGridLayout);

            int count = this.colorList.Count;
            for (int i = 0; i < count; i++)
            {
                ThumbnailColorControl colorView = new ThumbnailColorControl(mainActivity);
                string themeColor = this.colorList[i];
                colorView.Initialize(themeColor);
                this.colorsContainer.AddView(colorView);
                colorView.Click += this.ColorView_Click;

                if (this.SelectedColor == themeColor)
                {
                    colorView.Selected = true;
                    this.selectedColorView = colorView;
                }

                this.colorDictionary.Add(themeColor, colorView);
            }

            // Fits the columns now, although SetGridColumnCount returns at once while the control
            // has no measured width. DispatchDraw fits them again later.
            this.SetGridColumnCount();
        }

        /// <summary>
        /// Moves the highlight to the clicked swatch and makes its color the selection.
        /// InitializeCustomColorSection then updates the bars and labels and re-marks the swatch by
        /// its string.
        /// </summary>
        private void ColorView_Click(object sender, EventArgs e)
        {
            ThumbnailColorControl colorView = (ThumbnailColorControl)sender;
            if (this.selectedColorView != null)
            {
                this.selectedColorView.Selected = false;
            }

            this.selectedColorView = colorView;
            this.selectedColorView.Selected = true;
            this.SelectedColor = colorView.ThemeColor;

            this.InitializeCustomColorSection(this.SelectedColor);
        }

        #endregion Event Handlers

        #region Overrides

        /// <summary>
        /// The width is known only after measuring, so the grid columns are refitted after every
        /// draw.
        /// </summary>
        protected override void DispatchDraw(Canvas canvas)
        {
            base.DispatchDraw(canvas);
            this.SetGridColumnCount();
        }

        #endregion Overrides

        #region Private Methods

        /// <summary>
        /// Gets the inflater from the activity's static instance, not from the context passed in.
        /// The layout's children are added to this control.
        /// </summary>
        private void DrawViews(Context context)
        {
            LayoutInflater inflater = (LayoutInflater)MainActivityBase.MainActivityInstance.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.ColorPickerControl, this);
        }

        /// <summary>
        /// Clears the current highlight first, then highlights the swatch for SelectedColor if one
        /// exists. A custom color therefore leaves no swatch selected.
        /// </summary>
        private void MarkMatchingPredefinedColorPaletteSelected()
        {
            if (this.selectedColorView != null)
            {
                this.selectedColorView.Selected = false;
                this.selectedColorView = null;
            }

            if (this.colorDictionary.ContainsKey(this.SelectedColor))
            {
                ThumbnailColorControl colorView = this.colorDictionary[this.SelectedColor];
                colorView.Selected = true;
                this.selectedColorView = colorView;
            }
        }

        /// <summary>
        /// With a measured width of 1080 and a WideMargin of 24, the grid gets 1080 - 48 = 1032
        /// pixels, passed to OrganizeGridLayoutColumns together with ThumbnailPalatteSize. Returns
        /// at once while the control is unmeasured.
        /// </summary>
        protected void SetGridColumnCount()
        {
            if (this.MeasuredWidth == 0)
            {
                return;
            }

            int MAX_WIDTH = MeasuredWidth - 2 * mainActivity.DeviceConstants.WideMargin;
            int COLOR_BOX_MIN_WIDTH = mainActivity.DeviceConstants.ThumbnailPalatteSize;
            BaseUtilities.OrganizeGridLayoutColumns(this.FindViewById<GridLayout>(Resource.Id.colorsGridLayout), MAX_WIDTH, COLOR_BOX_MIN_WIDTH);
        }

        /// <summary>
        /// Handles Done or Enter from the edit box. It returns true, which consumes the action,
        /// only when the commit fails, so an invalid code keeps the user in the box. Other actions
        /// and a successful commit return false and fall through to the default handling.
        /// </summary>
        bool TextView.IOnEditorActionListener.OnEditorAction(TextView v, ImeAction actionId, KeyEvent e)
        {
            return (actionId == ImeAction.Done || (e != null && e.KeyCode == Keycode.Enter)) && !TryUpdateColor();
        }

        /// <summary>
        /// Commits the edit box text, adding a '#' when the code has none, so "FF8800" becomes
        /// "#FF8800". A code that Color.ParseColor rejects shows a toast, returns false and leaves
        /// edit mode on.
        /// </summary>
        private bool TryUpdateColor()
        {
            try
            {
                string editValueText = editColorValue.Text;
                if (!editValueText.Contains('#'))
                {
                    editValueText = $"#{editValueText}";
                }

                Color.ParseColor(editValueText);
                // The views show the typed code, and the code as typed is the selected color.
                InitializeCustomColorSection(editValueText);
                // This is assigned after InitializeCustomColorSection because the bar moves inside
                // that call rewrite SelectedColor from the bars through OnProgressChanged.
                SelectedColor = editValueText;
                InEditMode = false;
                return true;
            }
            catch
            {
                BaseUtilities.ShowToast(mainActivity, Resource.String.colorPickerDialog_editColorInvalid);
                return false;
            }
        }

        /// <summary>
        /// Detaches the button handler and the bar listeners before their views are disposed. The
        /// swatches are released only if Initialize ever built the map.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Remove button click handler
                BaseUtilities.RemoveButtonHandlers(editColorButton, this.OnEditColorButtonClick);
                editColorButton?.Dispose();
                editColorButton = null;

                // Dispose SeekBar listeners and views; a control never initialized has none
                redColorBar?.SetOnSeekBarChangeListener(null);
                greenColorBar?.SetOnSeekBarChangeListener(null);
                blueColorBar?.SetOnSeekBarChangeListener(null);

                if (colorDictionary != null)
                {
                    RemovePredefinedColorsEventHandlers();
                }

                redColorBar?.Dispose();
                greenColorBar?.Dispose();
                blueColorBar?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Detaches and disposes every swatch and empties the map, then removes and disposes the
        /// grid itself.
        /// </summary>
        private void RemovePredefinedColorsEventHandlers()
        {
            foreach (var colorView in colorDictionary.Values)
            {
                colorView.Click -= this.ColorView_Click; // remove click event handler
                colorView.Dispose();
            }

            colorDictionary.Clear();
            colorsContainer?.RemoveAllViews(); // release references to child views
            colorsContainer?.Dispose();
        }

        /// <summary>
        /// Runs for user drags and for Progress set in code alike. In both cases the selection
        /// becomes the hex string of the three bar values and the whole control is refreshed, which
        /// can re-enter this listener.
        /// </summary>
        void SeekBar.IOnSeekBarChangeListener.OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
        {
            Color color = Color.Rgb(this.redColorBar.Progress, this.greenColorBar.Progress, this.blueColorBar.Progress);
            this.SelectedColor = BaseUtilities.GetHexString(color, true);
            this.InitializeCustomColorSection(this.SelectedColor);
        }

        /// <summary>
        /// Drag start and drag end need no handling, because every change arrives through
        /// OnProgressChanged.
        /// </summary>
        void SeekBar.IOnSeekBarChangeListener.OnStartTrackingTouch(SeekBar seekBar)
        {
        }

        void SeekBar.IOnSeekBarChangeListener.OnStopTrackingTouch(SeekBar seekBar)
        {
        }

    }

    #endregion Private Methods
}
