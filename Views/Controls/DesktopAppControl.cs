/*
 * A launcher desktop icon or hosted app widget that sits on the desktop grid and turns touches
 * into clicks, long presses, drags and resizes. Grid and span setters convert cell coordinates
 * into pixel position and layout size through the owning DesktopView, so DesktopViewReference must
 * be set before any of them run. A touch goes from OnTouch through Move and SetNewAppPosition into
 * PersistToLocalStorage, and a long press is a callback posted on Down that fires only if the
 * finger has not moved or lifted. Resize arrows from the resize dialog change spans and save the
 * new layout each time.
 */
using System;
using Android.Appwidget;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Widgets;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    /// <summary>
    /// Implements IResizableControl so the resize dialog can drive it through the arrow and reset
    /// callbacks below.
    /// </summary>
    public class DesktopAppControl
        : DesktopAppControlBase
        , IDesktopAppControl
        , IAppUniqueInfo
        , View.IOnTouchListener
        , IResizableControl
    {
        /// <summary>
        /// Set on touch Down. Both the long-press check and the tap-versus-hold check in OnUp
        /// compare against it with a 400 ms threshold.
        /// </summary>
        private DateTime timeOfClickingDown;

        /// <summary>
        /// True from Down until OnUp. A delayed long-press callback that fires after the finger
        /// lifted sees false and does nothing.
        /// </summary>
        private bool touchDownHappened;

        /// <summary>
        /// Raw screen point of the last Down. Both drag detection and long-press rejection measure
        /// distance from it.
        /// </summary>
        private Point rawLocationAtDown;

        /// <summary>
        /// Guards EnableMoveMode so that it runs only on the first Move event of a drag.
        /// </summary>
        private bool isMoving;

        protected WeakHandler handler;

        /// <summary>
        /// Last raw cursor position seen by Move. While it is null the next Move only records a
        /// baseline and does not shift the view.
        /// </summary>
        private int? oldCurserX;

        private int? oldCurserY;

        private int gridX;

        private int gridY;

        private int spanY;

        private int spanX;

        /// <summary>
        /// Latest raw point during a drag. OnUp clears it to null.
        /// </summary>
        private Point rawLocationDuringMove;

        /// <summary>
        /// Time of the first click of a possible double click. It is reset to DateTime.MinValue
        /// after a double click, so a third quick tap starts a new pair.
        /// </summary>
        private DateTime clickTime;

        private ResizeControl resizeControl;

        private TransparentDialogFragment dialogFrag;

        /// <summary>
        /// Filled by DesktopView when a snapped drop is validated. PersistToLocalStorage then
        /// disposes this control once, and SetNewAppPosition clears the flag afterwards.
        /// </summary>
        private bool disposeAppControlAfterMove;

        /// <summary>
        /// Log tag shared by every error log in this class.
        /// </summary>
        private static readonly string TAG = $"TalmeRexWinX_{typeof(DesktopAppControl).Name}";

        public DesktopAppControl(Context context) : base(context) { }

        public DesktopAppControl(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public DesktopAppControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected DesktopAppControl(global::System.IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public View WidgetHostView { get; private set; }

        public int DesktopId { get; set; }

        public DesktopView DesktopViewReference { get; set; }

        #region Configuration

        /// <summary>
        /// Resizing goes one whole cell per arrow press, with no smooth pixel resizing.
        /// </summary>
        public bool SupportSmoothResize => false;

        /// <summary>
        /// Only widgets can change width on their own. For icons, width changes only together with
        /// height, in IncreaseHeight and DecreaseHeight.
        /// </summary>
        public bool IsWidthChangeable => AppType == AppType.Widget;

        /// <summary>
        /// Matches OnResetSize, which resets only non-widget controls.
        /// </summary>
        public bool SupportsResettingSize => !(AppType == AppType.Widget);

        #endregion

        public int GridX
        {
            get => gridX;
            // Out-of-range columns are clamped and saved at once. For example, with 6 columns a
            // stored 8 becomes 5. Negative values are not clamped. The pixel X is the cell width
            // times the column, plus the desktop's left padding.
            set
            {
                if (MainActivity.LauncherSettings.CellsCountX <= value)
                {
                    value = MainActivity.LauncherSettings.CellsCountX - 1;
                    gridX = value;

                    // Make sure App is within proper grid
                    PersistToLocalStorage();
                }

                // Assigned again here so the unclamped path also stores the value before the pixel
                // position is set.
                gridX = value;
                var x = DesktopViewReference.GetCellWidth() * value;
                x += DesktopView.LeftDesktopPadding;
                SetX(x);
            }
        }

        public int GridY
        {
            get => gridY;
            // Same clamping and saving as GridX, using the row count, the cell height and the top
            // padding.
            set
            {
                if (MainActivity.LauncherSettings.CellsCountY <= value)
                {
                    value = MainActivity.LauncherSettings.CellsCountY - 1;
                    gridY = value;

                    // Make sure App is within proper grid
                    PersistToLocalStorage();
                }

                gridY = value;
                var y = DesktopViewReference.GetCellHeight() * value;
                y += DesktopView.TopDesktopPadding;
                SetY(y);
            }
        }

        public virtual int SpanX
        {
            get
            {
                return spanX;
            }
            // The raw value is clamped to at least 1. Widgets get a width of span times cell
            // width. A one-cell icon is one cell wide, and a wider icon wraps its content.
            set
            {
                var sizeChanged = value != spanX;
                spanX = Math.Max(1, value);
                var cellWidthDelta = DesktopViewReference.GetCellWidth();

                var width = SpanX * cellWidthDelta;

                LayoutParameters.Width = AppType == AppType.Widget
                    ? width
                    : spanX == 1 ? cellWidthDelta : ViewGroup.LayoutParams.WrapContent;

                // SetAppSize assigns SpanX again with an unchanged value, so this branch is
                // skipped the second time and the two do not recurse.
                if (sizeChanged)
                {
                    SetAppSize(MainActivity.LauncherSettings.DesktopAppSize);
                }

                RequestLayout();

                // A vertical layout lets the label use the full span width. A horizontal layout
                // takes the margin and icon size out of that width. For example, a width of 400
                // with a margin of 16 and an icon of 48 gives 336.
                if (Orientation == Orientation.Vertical)
                {
                    labelTextView.SetMaxWidth(width);
                }
                else
                {
                    var maxWidth = width - MainActivity.DeviceConstants.ControlMargin - MainActivity.LauncherSettings.DesktopAppSize;
                    labelTextView.SetMaxWidth(maxWidth);
                }
            }
        }

        public int SpanY
        {
            get
            {
                return spanY;
            }
            // Widgets get a height of span times cell height. As with SpanX, a size change also
            // resizes the icon and then requests a layout pass.
            set
            {
                var sizeChanged = value != spanY;
                spanY = Math.Max(1, value);
                var cellHeightDelta = DesktopViewReference.GetCellHeight();

                var height = AppType == AppType.Widget ? SpanY * cellHeightDelta
                    : spanX == 1 ? cellHeightDelta : ViewGroup.LayoutParams.WrapContent;
                LayoutParameters.Height = height;

                if (sizeChanged)
                {
                    SetAppSize(MainActivity.LauncherSettings.DesktopAppSize);
                }

                RequestLayout();
            }
        }

        public override string ToString()
        {
            return string.Format("{0},DesktopId:{1}, GridX:{2}, GridY:{3}", base.ToString(), DesktopId, gridX, gridY);
        }

        /// <summary>
        /// Widgets handle touch events themselves. Icons pass them on to the parent view.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            return AppType == AppType.Widget ? base.OnTouchEvent(e) : ((View)Parent).OnTouchEvent(e);
        }

        /// <summary>
        /// Drag events always go to the owning DesktopView, which handles drops for the whole
        /// desktop.
        /// </summary>
        public override bool OnDragEvent(DragEvent e)
        {
            return DesktopViewReference.OnDragEvent(e);
        }

        /// <summary>
        /// Icons listen on their inner layout and widgets listen on themselves, so that in both
        /// cases the touch reaches OnTouch.
        /// </summary>
        protected override void SetCustomConfiguration()
        {
            base.SetCustomConfiguration();

            if (AppType != AppType.Widget)
            {
                AppControlLayout.SetOnTouchListener(this);
            }
            else
            {
                SetOnTouchListener(this);
            }

            // When the setting asks for it, the label is always placed under the icon whatever the
            // screen orientation.
            if (MainActivity.LauncherSettings.KeepLabelAlwaysBelowIcon)
            {
                Orientation = Orientation.Vertical;
                SetTextViewGravity(global::Android.Content.Res.Orientation.Portrait);
            }
        }

        /// <summary>
        /// Applies the stored desktop placement through the property setters, which position and
        /// size the view. For widgets it also creates and attaches the host view. The touch handler
        /// is created last, and OnTouch needs it to exist by the first Down event.
        /// </summary>
        public override void Initialize(App app, bool loadImage = true)
        {
            base.Initialize(app, loadImage);
            if (app is DesktopApp desktopApp)
            {
                DesktopId = desktopApp.DesktopId;

                GridX = desktopApp.GridX;
                GridY = desktopApp.GridY;
                SpanX = desktopApp.SpanX;
                SpanY = desktopApp.SpanY;

                if (AppType == AppType.Widget)
                {
                    HideOriginalChildControls();

                    // https://developer.android.com/guide/topics/appwidgets/host
                    var widget = MainActivity.AppWidgetHost.CreateView(desktopApp.PackageName);
                    if (widget != null)
                    {
                        // A default span is computed only when both stored spans are 0, which
                        // means the widget has no saved size yet. The result is also written back
                        // to the stored DesktopApp.
                        if (widget.AppWidgetInfo != null && desktopApp.SpanX == 0 && desktopApp.SpanY == 0)
                        {
                            // If you need to query info about the widget, you can do so with the returned AppWidgetInfo object.
                            // E.g. here the span is set as per the widget size.
                            var minWidgetWidth = widget.AppWidgetInfo.MinWidth;
                            var minWidgetHeight = widget.AppWidgetInfo.MinHeight;

                            // Worked example: a desktop 1080 wide with a taskbar of 120 and a
                            // height of 1800 gives min(960, 1800) = 960. With 4 columns a cell is
                            // 240, so a MinWidth of 250 gives 250 / 240 + 1 = 2 columns, capped at
                            // the column count.
                            var availableWidth = Math.Min(DesktopViewReference.GetDesktopWidth(true) - DesktopViewReference.GetTaskbarHeight(),
                                DesktopViewReference.GetDesktopHeight());

                            var cellsCountX = MainActivity.LauncherSettings.CellsCountX;
                            var cellsCountY = MainActivity.LauncherSettings.CellsCountY;

                            var singleCellWidth = availableWidth / cellsCountX;
                            var singleCellHeight = availableWidth / cellsCountY;

                            SpanX = desktopApp.SpanX = Math.Min(cellsCountX, minWidgetWidth / singleCellWidth + 1);
                            SpanY = desktopApp.SpanY = Math.Min(cellsCountY, minWidgetHeight / singleCellHeight + 1);
                        }

                        WidgetHostView = widget;
                        // The link goes both ways, so the widget host view can refer back to this
                        // control.
                        widget.DesktopAppControl = this;
                        AddView(WidgetHostView);
                    }
                }
            }

            handler = new WeakHandler(OnTouchCallback);
        }

        /// <summary>
        /// Every branch except the default first refuses to act while the app layout is frozen. Any
        /// exception is logged and not rethrown.
        /// </summary>
        protected override void OnMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                switch (((PopupMenuItemControl)sender).ItemId)
                {
                    case 2131362400: // Resize App
                        if (BaseUtilities.IsAppLayoutFrozen(MainActivity))
                        {
                            break;
                        }

                        var tag = "appResize_fragment";
                        // An older resize control is disposed before a new one is made. The dialog
                        // fragment and the resize control stay in fields so OnDialogDismiss and
                        // Dispose can release them.
                        resizeControl?.Dispose();

                        resizeControl = new ResizeControl(MainActivity);
                        dialogFrag = new TransparentDialogFragment(resizeControl);
                        resizeControl.Initialize(this);
                        dialogFrag.Show(MainActivity.SupportFragmentManager, tag);

                        break;

                    case 2131362428: // Desktop 2 >
                        if (BaseUtilities.IsAppLayoutFrozen(MainActivity))
                        {
                            break;
                        }

                        // An app is not moved to the next desktop when it is the only one on its
                        // current desktop, and a toast is shown instead. The move passes
                        // incrementDesktopIdIfNeeded as true.
                        if (DesktopViewReference.CountOfApps(DesktopId) <= 1)
                        {
                            BaseUtilities.ShowToast(MainActivity, 2131887083);
                        }
                        else
                        {
                            TryChangingDesktopId(DesktopId + 1, true, true);
                        }

                        break;

                    case 2131362429: // Desktop < 3
                        if (BaseUtilities.IsAppLayoutFrozen(MainActivity))
                        {
                            break;
                        }

                        var result = false;
                        // Desktop 0 has no previous desktop. A refused move and being on desktop 0
                        // both show the same toast.
                        if (DesktopId > 0)
                        {
                            result = TryChangingDesktopId(DesktopId - 1, true);
                        }

                        if (!result)
                        {
                            BaseUtilities.ShowToast(MainActivity, 2131887084);
                        }

                        break;

                    default:
                        base.OnMenuItemClick(sender, e);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, $"OnMenuItemClick. Exception: {ex}");
            }
        }

        /// <summary>
        /// In order to move desktops, tries to change the DesktopId, by first checking the layout
        /// </summary>
        /// <param name="newDesktopId"></param>
        private bool TryChangingDesktopId(int newDesktopId, bool persistToStorage = true, bool incrementDesktopIdIfNeeded = false)
        {
            // Moving to the same desktop returns false without asking DesktopView. Otherwise
            // DesktopView decides the result and does any saving.
            var oldDesktopId = DesktopId;
            if (oldDesktopId == newDesktopId)
            {
                return false;
            }

            return DesktopViewReference.TryUpdateAppDesktopId(this, oldDesktopId, newDesktopId, persistToStorage, incrementDesktopIdIfNeeded);
        }

        /// <summary>
        /// Saves the current label, grid position, spans, desktop, parent and secure flag. When a
        /// validated drop has asked for it, the control then disposes itself after saving, and the
        /// flag is cleared first so this happens only once.
        /// </summary>
        protected override void PersistToLocalStorage()
        {
            MainActivity.AppService.UpdateDesktopAppLocationToLocalStorage(Label, this, GridX, GridY, SpanX, SpanY, DesktopId, ParentId, IsSecure);
            if (disposeAppControlAfterMove)
            {
                disposeAppControlAfterMove = false;
                Dispose();
            }
        }

        /// <summary>
        /// The icon box scales with the spans. For example, spans of 2 by 1 at size 48 give a 96 by
        /// 48 icon. Assigning SpanX again then recomputes the layout width and the label width for
        /// the new icon size.
        /// </summary>
        public override void SetAppSize(int size)
        {
            var iconView = IconView;
            var iconLayoutParams = (FrameLayout.LayoutParams)iconView.LayoutParameters;
            var desiredWidth = SpanX * size;
            var desiredHeight = SpanY * size;

            iconLayoutParams.Width = desiredWidth;
            iconLayoutParams.Height = desiredHeight;
            iconView.LayoutParameters = iconLayoutParams;
            SpanX = spanX;
        }

        #region Mutation from Touch

        /// <summary>
        /// Down starts the long-press timer. Move drags the control only while
        /// CanAppBeMovedWithTouch is set, and Up decides between a drop, a click or nothing. The
        /// return value for Move and Down differs by type: icons return true and widgets return
        /// false.
        /// </summary>
        public virtual bool OnTouch(View v, MotionEvent e)
        {
            var currRawX = (int)e.RawX;
            var currRawY = (int)e.RawY;

            switch (e.Action)
            {
                case MotionEventActions.Move:
                {
                    rawLocationDuringMove = new Point(currRawX, currRawY);
                    if (CanAppBeMovedWithTouch)
                    {
                        if (!isMoving)
                        {
                            isMoving = true;
                            EnableMoveMode();
                            DesktopViewReference.ChangeGridMarksVisibility(true);
                        }

                        // The first Move after Down only records the cursor, because oldCurserX is
                        // still null. Later Move events shift the view by the difference, without
                        // snapping or saving.
                        Move(currRawX, currRawY, false, false);
                        if (BaseUtilities.IsQualifiedForMotion(rawLocationAtDown, rawLocationDuringMove, MainActivity.DeviceConstants.DistanceThresholdForAppMotion))
                        {
                            // Finger moved vertically too much -> This is a drag, cancel menu
                            menu?.DismissMenu();
                            menu = null;
                        }
                    }
                }
                break;
                case MotionEventActions.Down:
                {
                    rawLocationAtDown = new Point(currRawX, currRawY);
                    timeOfClickingDown = DateTime.Now;
                    touchDownHappened = true;
                    // This is a simulation of a lon tap. If there is a dragging of this, skip. 
                    // The runnable will be executed, once the timeout has passed. Call onLongClick - but with the original view
                    const int pressLongRunnableTimeout = 400;
                    // The posted callback is OnTouchCallback, which ends in OnLongClick. That
                    // method repeats the time, distance and down checks, so a tap or a drag that
                    // happens in the meantime cancels the long press.
                    handler.PostDelayed(pressLongRunnableTimeout);
                }
                break;
                case MotionEventActions.Up:
                    return OnUp(currRawX, currRawY, v);
            }
            return AppType != AppType.Widget; // If not intercepted - Return false so that the event will be passed to the Parent DesktopView
        }

        /// <summary>
        /// Move mode is always ended first and the desktop's MovingAppControl is cleared. A move
        /// past the distance threshold snaps and saves. Otherwise a release within 400 ms counts as
        /// a click. A slow release without movement does nothing here.
        /// </summary>
        private bool OnUp(int currRawX, int currRawY, View v)
        {
            try
            {
                touchDownHappened = false;
                CancelMoveMode();

                var rawLocationAtUp = new Point(currRawX, currRawY);
                DesktopViewReference.MovingAppControl = null;
                if (BaseUtilities.IsQualifiedForMotion(rawLocationAtDown, rawLocationAtUp, MainActivity.DeviceConstants.DistanceThresholdForAppMotion))
                {
                    // Finger moved too much -> This is a drag, accept new position
                    Move(currRawX, currRawY, true, true);
                }
                else if (BaseUtilities.IsTimeWithinThreshold(timeOfClickingDown, 400, false))
                {
                    // Don't accept the new position and execute the "click" action instead
                    if (AppType != AppType.Widget)
                    {
                        // Must use the old view -> The one that got the onTouchEvent, since default "OnClick" refers
                        // to the local "v" which in this case is null
                        OnClick(v);
                    }
                    else
                    {
                        // With widgets, next Touch event needs to be with this control and not the parent control
                        // Returning false will allow the widget to repaint itself as "Selected" by calling the super.onTouchEvent(e)
                        return false;
                    }
                }

                oldCurserX = null;
                oldCurserY = null;
                rawLocationDuringMove = null;
            }
            catch (Exception e)
            {
                Log.Error(TAG, $"DesktopAppControl.OnUp. Exception: {e}");
            }

            return true;
        }

        /// <summary>
        /// Runs from the posted handler callback. A control disposed before the timeout ignores it.
        /// Widgets anchor the long press on the label and icons anchor it on the icon.
        /// </summary>
        private void OnTouchCallback()
        {
            if (IsDisposed)
            {
                return;
            }

            if (AppType == AppType.Widget)
            {
                OnLongClick(labelTextView);
            }
            else
            {
                OnLongClick(IconView);
            }
        }

        protected override DesktopAffiliation GetDesktopAffiliation()
        {
            return DesktopViewReference.GetDesktopAffiliation(DesktopId);
        }

        /// <summary>
        /// Desktop 0 hides the item that OnMenuItemClick handles as moving to the previous desktop.
        /// Being the only app on the desktop hides the item for moving to the next one. Widgets
        /// also hide a set of icon-only items and show one extra item.
        /// </summary>
        protected override void CustomMenuSetup()
        {
            if (DesktopId <= 0)
            {
                menu.HideMenuItem(2131362429);
            }

            if (DesktopViewReference.CountOfApps(DesktopId) <= 1)
            {
                menu.HideMenuItem(2131362428);
            }

            if (AppType == AppType.Widget)
            {
                menu.HideMenuItem(2131362452);
                menu.HideMenuItem(2131362434);
                menu.HideMenuItem(2131362454);
                menu.HideMenuItem(2131362403);
                menu.HideMenuItem(2131362401);
                menu.HideMenuItem(2131362443);
                menu.HideMenuItem(2131362438);
                menu.HideMenuItem(Resource.Id.menuitem_showopeninexplorerview);
                menu.HideMenuItem(Resource.Id.menuitem_pintostartmenu);
                menu.HideMenuItem(Resource.Id.menuitem_pintotaskbar);
                menu.HideMenuItem(Resource.Id.menuitem_rename_standardview);
                menu.HideMenuItem(Resource.Id.menuitem_copytoclipboard);

                menu.UnhideMenuItem(2131362416);
            }
        }

        /// <summary>
        /// Reassigning each grid and span property to itself reruns its setter. That recomputes the
        /// pixel position and size from the current cell dimensions, which change with orientation.
        /// </summary>
        public void ChangeOrientation(global::Android.Content.Res.Orientation orientation)
        {
            if (MainActivity.LauncherSettings.KeepLabelAlwaysBelowIcon)
            {
                Orientation = Orientation.Vertical;
                SetTextViewGravity(global::Android.Content.Res.Orientation.Portrait);
            }
            else
            {
                Orientation = orientation == global::Android.Content.Res.Orientation.Landscape
                    ? Orientation.Vertical
                    : Orientation.Horizontal;
                Orientation = orientation == global::Android.Content.Res.Orientation.Landscape
                    ? Orientation.Horizontal
                    : Orientation.Vertical;
                SetTextViewGravity(orientation);
            }

            GridX = GridX;
            GridY = GridY;
            SpanX = SpanX;
            SpanY = SpanY;

            if (AppType == AppType.Widget && WidgetHostView != null)
            {
                // no need to call SetAppSize as the locations have been calculated already
                WidgetHostView.RefreshDrawableState();
            }
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// A null view is ignored, which lets CompleteUnfinishedMove pass null safely. When double
        /// click is turned off, a single click runs the action. Otherwise the first click only
        /// moves focus to this control, and a second click within 400 ms runs the action.
        /// </summary>
        public override void OnClick(View v)
        {
            if (v == null)
            {
                return;
            }

            if (!MainActivity.LauncherSettings.EnableDoubleClick)
            {
                ExecuteOnDoubleClick(v);
                return;
            }

            if (BaseUtilities.IsTimeWithinThreshold(clickTime, 400, false))
            {
                clickTime = DateTime.MinValue;
                ExecuteOnDoubleClick(v);
            }
            else
            {
                clickTime = DateTime.Now;
                BaseUtilities.OnFocusChange(BaseUtilities.InFocusView, new View.FocusChangeEventArgs(false), true);
                BaseUtilities.OnFocusChange(this, new View.FocusChangeEventArgs(true), true);
            }
        }

        /// <summary>
        /// Widgets also forward the click to their hosted view.
        /// </summary>
        private void ExecuteOnDoubleClick(View v)
        {
            base.OnClick(v);
            if (AppType == AppType.Widget)
            {
                WidgetHostView.PerformClick();
            }
        }

        #endregion

        #region Move

        /// <summary>
        /// Works in relative terms. For example, a cursor at (100, 200) that moves to (130, 190)
        /// shifts a view at (400, 500) to (430, 490). The cursor is stored afterwards, so the next
        /// event measures from here.
        /// </summary>
        protected virtual void Move(int newRawX, int newRawY, bool snap, bool persistToLocalStorage)
        {
            if (oldCurserX != null && oldCurserY != null)
            {
                // Calculate new position and use relative magnitude to move View
                var x = newRawX - oldCurserX.Value;
                var y = newRawY - oldCurserY.Value;
                var newX = x + (int)GetX();
                var newY = y + (int)GetY();

                SetNewAppPosition(newX, newY, snap, persistToLocalStorage);
            }

            oldCurserX = newRawX;
            oldCurserY = newRawY;
        }

        /// <summary>
        /// Opens the base long-click menu only when the desktop is not scrolling, the finger is
        /// still down, at least 400 ms have passed since Down, and the finger has not moved past
        /// the motion threshold. Exceptions make it return false.
        /// </summary>
        public override bool OnLongClick(View view)
        {
            try
            {
                isMoving = false;
                var isQualifiedForLongClick = !BaseUtilities.IsTimeWithinThreshold(timeOfClickingDown, 400, false);

                var isQualifiedForMotion = BaseUtilities.IsQualifiedForMotion(rawLocationAtDown, rawLocationDuringMove, MainActivity.DeviceConstants.DistanceThresholdForAppMotion);
                if (!DesktopViewReference.IsInScrollMode() && touchDownHappened && isQualifiedForLongClick && !isQualifiedForMotion)
                {
                    return base.OnLongClick(view);
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Without snap, the view follows the finger directly. With snap, adding half a cell before
        /// the integer division rounds to the nearest cell. For example, with 200 px cells, 290
        /// becomes column 1 and 310 becomes column 2.
        /// </summary>
        private void SetNewAppPosition(int rawX, int rawY, bool snap, bool persistToLocalStorage)
        {
            var desktopChanged = false;
            if (!snap)
            {
                SetX(rawX);
                SetY(rawY);
            }
            else
            {
                var cellWidth = DesktopViewReference.GetCellWidth();
                var cellHeight = DesktopViewReference.GetCellHeight();
                rawX += cellWidth / 2;
                rawY += cellHeight / 2; // Makes it tolerant of small adjustments
                var newGridX = rawX / cellWidth;
                var newGridY = rawY / cellHeight;

                var cellsCountX = MainActivity.LauncherSettings.CellsCountX;
                if (persistToLocalStorage)
                {
                    // Only a saved drop can change desktops. Past the last column means the next
                    // desktop and left of column 0 means the previous one. Dropping above the top
                    // requests removal from the desktop.
                    if (newGridX >= cellsCountX)
                    {
                        desktopChanged = TryChangingDesktopId(DesktopId + 1, persistToLocalStorage, true);
                    }
                    else if (newGridX < 0 || rawX < 0)
                    {
                        desktopChanged = TryChangingDesktopId(DesktopId - 1, persistToLocalStorage, true);
                    }
                    else if (rawY < 0)
                    {
                        RequestRemoveFromDesktop();
                    }
                }

                // When no desktop change happened, DesktopView checks the target cells and
                // surrounding space and places the control. It may also ask for this control to be
                // disposed after it is saved.
                if (!desktopChanged)
                {
                    desktopChanged = DesktopViewReference.ValidateSurrpoundingLocationsForEmptySpaceAndSetIt(this, newGridX, newGridY, out disposeAppControlAfterMove);
                }
            }

            if (persistToLocalStorage && desktopChanged)
            {
                PersistToLocalStorage();
            }

            disposeAppControlAfterMove = false;
        }

        /// <summary>
        /// Highlights the control and registers it as the desktop's moving control. OnUp later
        /// clears that registration.
        /// </summary>
        private void EnableMoveMode()
        {
            isMoving = true;
            CanAppBeMovedWithTouch = true;
            SetBackgroundColor(ThemeUtilities.UnpressedButtonColor);

            DesktopViewReference.MovingAppControl = this;
        }

        public void CancelMoveMode()
        {
            isMoving = false;
            CanAppBeMovedWithTouch = false;
            SetBackgroundColor(Color.Transparent);
            DesktopViewReference.ChangeGridMarksVisibility(false);
        }

        public void CompleteUnfinishedMove()
        {
            // Finishes a drag that never got an Up event, using the last cursor position or 0.
            // Passing a null view means the click branch in OnClick does nothing.
            OnUp(!oldCurserX.HasValue ? 0 : oldCurserX.Value, !oldCurserY.HasValue ? 0 : oldCurserY.Value, null);
        }

        #endregion

        #region IResizableControl callbacks

        /// <summary>
        /// Only widgets grow sideways, and only when DesktopView reports free space for one more
        /// column at the current position.
        /// </summary>
        private void IncreaseWidth()
        {
            if (AppType != AppType.Widget)
            {
                return;
            }

            // In order to resize, want to check to see if the players desired "span" prior to changing it
            if (DesktopViewReference.IsRectangularSpaceAvailable(gridX, gridY, SpanX + 1, SpanY, DesktopId, this, out DesktopAppControl _))
            {
                SpanX += 1;
                PersistToLocalStorage();
            }
        }

        private void DecreaseWidth()
        {
            if (AppType != AppType.Widget)
            {
                return;
            }

            // No space check is needed to shrink. The SpanX setter keeps the span at 1 or more.
            SpanX -= 1;
            PersistToLocalStorage();
        }

        /// <summary>
        /// Icons shrink both spans together so they stay square. Widgets shrink only in height.
        /// </summary>
        private void DecreaseHeight()
        {
            SpanY -= 1;
            if (AppType != AppType.Widget)
            {
                SpanX -= 1;
            }

            PersistToLocalStorage();
        }

        private void IncreaseHeight()
        {
            if (AppType == AppType.Widget)
            {
                // In order to resize, want to check to see if the players desired "span" prior to changing it
                if (DesktopViewReference.IsRectangularSpaceAvailable(gridX, gridY, SpanX, SpanY + 1, DesktopId, this, out DesktopAppControl _))
                {
                    SpanY += 1;
                    PersistToLocalStorage();
                }
            }
            else
            {
                // Icons grow both spans together without a space check, up to a span of 4.
                if (SpanX < 3 + 1)
                {
                    SpanX += 1;
                    SpanY += 1;
                    PersistToLocalStorage();
                }
            }
        }

        public void OnDialogLaunch()
        {
            SetBackgroundColor(ThemeUtilities.UnpressedButtonColor);
        }

        /// <summary>
        /// Each release step has its own try block, so a failed dismiss still disposes the resize
        /// control and clears the highlight.
        /// </summary>
        public void OnDialogDismiss()
        {
            try
            {
                dialogFrag?.Dismiss();
            }
            catch { }

            try
            {
                resizeControl?.Dispose();
            }
            catch { }
            SetBackgroundColor(Color.Transparent);
        }

        /// <summary>
        /// The up arrow has opposite effects by type. It shrinks a widget's height but grows an
        /// icon, and the down arrow mirrors this.
        /// </summary>
        public void OnPressUpArrow()
        {
            if (AppType == AppType.Widget)
            {
                DecreaseHeight();
            }
            else
            {
                IncreaseHeight();
            }
        }

        public void OnPressDownArrow()
        {
            if (AppType == AppType.Widget)
            {
                IncreaseHeight();
            }
            else
            {
                DecreaseHeight();
            }
        }

        public void OnPressLeftArrow()
        {
            DecreaseWidth();
        }

        public void OnPressRightArrow()
        {
            IncreaseWidth();
        }

        /// <summary>
        /// Returns an icon to a single cell and saves it. Widgets ignore a reset.
        /// </summary>
        public void OnResetSize()
        {
            if (AppType != AppType.Widget)
            {
                SpanX = 1;
                SpanY = 1;

                PersistToLocalStorage();
            }
        }

        #endregion

        /// <summary>
        /// Releases the long-press handler, the resize control and the dialog, and drops the
        /// desktop reference. OnTouchCallback checks IsDisposed for a callback that still fires
        /// after this.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                handler?.Dispose();
                handler = null;

                resizeControl?.Dispose();
                dialogFrag?.Dispose();
                DesktopViewReference = null;
            }

            base.Dispose(disposing);
        }
    }
}
