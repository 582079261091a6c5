/*
 * Builds and runs the frame of one desktop window: a vertical layout with a title bar (icon,
 * title, minimise and close glyph buttons) above a content frame that holds a view chosen by
 * window type. The host calls Initialize first. It stores the activity that supplies the window
 * manager and launcher settings, and it wires the buttons. AddScenarioViewAsync then creates the
 * content and hands it this shell. SetLocation sizes and places the window within the desktop
 * area, or within its own half when the desktop is split, and can save that place per window type.
 * Minimising or closing notifies the content first, then asks the window manager to minimise or
 * remove the shell.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces;
using Com.TalmeRex.Launcher.WinX.Data;
using Com.TalmeRex.Launcher.WinX.Services;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using System;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// The shell of a window on the desktop (root of Resource.Layout.WindowsViewLayout): a title
    /// bar with the window's icon, name, minimise and close buttons, and the window's content,
    /// made from the window type. It sits at its saved place (full screen, a half, a quarter, the
    /// centre or a free position) within the desktop, or the desktop half it belongs to.
    /// </summary>
    public class WindowsViewLayout : LinearLayout, IWindowView
    {
        static readonly string TAG = "TalmeRexWinX_" + typeof(WindowsViewLayout).Name;

        /// <summary>
        /// Set by Initialize and cleared by Dispose. The window manager and settings are reached
        /// through it, so SetLocation before Initialize ends in an exception that its catch only
        /// logs.
        /// </summary>
        MainActivityBase mainActivity;
        /// <summary>
        /// Built by DrawViews in the public constructors. The JNI-handle constructor skips
        /// DrawViews, so these stay null there, which is why BringBack, BringToFront and Dispose
        /// use ?. on them.
        /// </summary>
        LinearLayout titleBar;
        CustomFontTextView iconView;
        TextView titleView;
        CustomFontTextView minimizeButton;
        CustomFontTextView closeButton;
        FrameLayout contentView;
        /// <summary>
        /// Last place given to SetLocation, with null already replaced by FullScreen;
        /// ReOrientWindow applies it again.
        /// </summary>
        WindowViewLocation currentLocation;
        /// <summary>
        /// Set once by CloseView, so a second close, such as a double tap on the close button,
        /// neither notifies the content again nor asks the manager to remove the view again.
        /// </summary>
        bool isClosed;

        // Segoe MDL2 glyphs of the title bar buttons.
        const string MinimizeGlyph = "\uE921";
        const string CloseGlyph = "\uE8BB";

        public WindowsViewLayout(Context context) : base(context)
        {
            DrawViews(context);
        }

        public WindowsViewLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DrawViews(context);
        }

        public WindowsViewLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            DrawViews(context);
        }

        /// <summary>
        /// Used when the runtime wraps an existing Java object; no title bar or content frame is
        /// built.
        /// </summary>
        protected WindowsViewLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        #region IWindowView

        public string WindowType { get; private set; }

        public Api.Views.Interfaces.IWindow ChildWindow { get; private set; }

        /// <summary>
        /// Assigned from outside; SetWindowLogo passes the current icon and name to it whenever
        /// both it and the window manager exist.
        /// </summary>
        public WindowPegControl PegView { get; set; }

        public string Icon { get; private set; } = string.Empty;

        public string Name { get; private set; } = string.Empty;

        public DesktopAffiliation MyDesktopAffiliation { get; private set; }

        /// <summary>
        /// Null before Initialize and after Dispose, so every use goes through ?. or a null check.
        /// </summary>
        WindowsManagerBase WindowsManager => mainActivity?.WindowsManagerBase;

        public void Initialize(MainActivityBase mainActivity, string windowType, DesktopAffiliation desktopAffiliation)
        {
            this.mainActivity = mainActivity;
            WindowType = windowType;
            MyDesktopAffiliation = desktopAffiliation;
            // Icon is still empty here, so the title shows the window type until a later
            // SetWindowLogo call. PegView is only updated if it was assigned before Initialize.
            SetWindowLogo(Icon, windowType);
            // Legacy Windows 10 mode gives square corners; otherwise the device's narrow radius
            // rounds the shell.
            var radius = mainActivity.LauncherSettings.IsLegacyWindows10Mode ? 0 : mainActivity.DeviceConstants.NarrowRadius;
            this.SetRoundedViewColorAndRadius(ThemeUtilities.WindowColor, radius, ThemeUtilities.OutlineColor1);
            // Handlers are attached here, not in DrawViews, and Dispose removes the same two
            // delegates.
            minimizeButton.ConfigureAsyncButtonHandlers(OnMinimizeButtonClickAsync);
            closeButton.ConfigureAsyncButtonHandlers(OnCloseButtonClickAsync);
        }

        /// <summary>
        /// Makes the content of the window type, hosts it and hands it its id and input.
        /// </summary>
        public async Task AddScenarioViewAsync(string childViewType, string windowId, object input)
        {
            try
            {
                // Each known window type gets a new content view; any other string gives null.
                View content = childViewType switch
                {
                    WindowsManagerBase.FolderWindow => new FileExplorer.FolderView(Context),
                    WindowsManagerBase.MediaViewerWindow => new MediaViewer(Context),
                    WindowsManagerBase.PersonalizeWindow => new PersonalizeView(Context),
                    WindowsManagerBase.HelpPageWindow => new HelpPageView(Context),
                    _ => null,
                };
                // Nothing is hosted and ChildWindow stays null, so later minimise and close skip
                // the content callbacks.
                if (content == null)
                {
                    Log.Error(TAG, $"AddScenarioViewAsync. Unknown window type: {childViewType}");
                    return;
                }
                // The content fills the frame below the title bar.
                contentView.AddView(content, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
                ChildWindow = (Api.Views.Interfaces.IWindow)content;
                // The content is already in the view tree when it initialises, and it receives
                // this shell along with its id and input.
                await ChildWindow.InitializeWindowAsync(this, windowId, input);
            }
            catch (Exception exception)
            {
                // Errors from creating or initialising the content are logged, not rethrown, so an
                // awaiting caller still completes normally.
                Log.Error(TAG, $"AddScenarioViewAsync. Exception: {exception}");
            }
        }

        public void SetWindowLogo(string icon, string name)
        {
            // Null becomes empty, so Icon and Name are never null.
            Icon = icon ?? string.Empty;
            Name = name ?? string.Empty;
            iconView.Text = Icon;
            titleView.Text = Name;
            if (PegView != null && WindowsManager != null)
            {
                PegView.Initialize(WindowsManager, Icon, Name);
            }
        }

        /// <summary>
        /// Places the window; with saveLocation the place is kept for the next window of this type.
        /// </summary>
        public void SetLocation(WindowViewLocation value, bool saveLocation)
        {
            try
            {
                // With no saved place the window goes full screen, which the default arm of the
                // switch below handles.
                currentLocation = value ?? new WindowViewLocation { Location = WindowLocation.FullScreen };
                var settings = mainActivity.LauncherSettings;
                int areaX = 0;
                // Without a window manager the shell's own current size is the area, and that size
                // is 0 before the first layout pass.
                int areaWidth = WindowsManager?.DesktopWidth ?? Width;
                int areaHeight = WindowsManager?.DesktopHeight ?? Height;
                // Example: on a 2000×1200 split desktop a Right-affiliated window gets areaWidth
                // 1000 and areaX 1000, so all its places fall in the right half.
                if (settings.SplitDesktopView && MyDesktopAffiliation != DesktopAffiliation.None)
                {
                    areaWidth /= 2;
                    areaX = MyDesktopAffiliation == DesktopAffiliation.Right ? areaWidth : 0;
                }
                int halfWidth = areaWidth / 2;
                int halfHeight = areaHeight / 2;
                // Each place is a fraction of the area, relative to its left edge. Example with a
                // 1000×1200 area: TopRight gives (500, 0, 500, 600) and Center gives (250, 300,
                // 500, 600).
                var (x, y, width, height) = currentLocation.Location switch
                {
                    WindowLocation.Left => (0, 0, halfWidth, areaHeight),
                    WindowLocation.Right => (halfWidth, 0, halfWidth, areaHeight),
                    WindowLocation.Top => (0, 0, areaWidth, halfHeight),
                    WindowLocation.Bottom => (0, halfHeight, areaWidth, halfHeight),
                    WindowLocation.TopLeft => (0, 0, halfWidth, halfHeight),
                    WindowLocation.TopRight => (halfWidth, 0, halfWidth, halfHeight),
                    WindowLocation.BottomLeft => (0, halfHeight, halfWidth, halfHeight),
                    WindowLocation.BottomRight => (halfWidth, halfHeight, halfWidth, halfHeight),
                    WindowLocation.Center => (areaWidth / 4, areaHeight / 4, halfWidth, halfHeight),
                    WindowLocation.FreeFlow => (currentLocation.X, currentLocation.Y,
                        currentLocation.Width > 0 ? Math.Min(currentLocation.Width, areaWidth) : halfWidth,
                        currentLocation.Height > 0 ? Math.Min(currentLocation.Height, areaHeight) : halfHeight),
                    _ => (0, 0, areaWidth, areaHeight),
                };
                // Only width and height go into the layout parameters; the position comes from
                // SetX and SetY below.
                LayoutParameters = new RelativeLayout.LayoutParams(width, height);
                // The half offset is added here, so the switch values above stay relative to the
                // area.
                SetX(areaX + x);
                SetY(y);
                if (saveLocation)
                {
                    // The place is stored under the window type, not per window.
                    settings.UpdateWindowViewLocation(WindowType, currentLocation);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"SetLocation. Exception: {exception}");
            }
        }

        /// <summary>
        /// After a rotation or a desktop size change the window takes its place again.
        /// </summary>
        public void ReOrientWindow()
        {
            // Not saved again, since the place itself has not changed; a null currentLocation
            // (SetLocation never called) becomes FullScreen.
            SetLocation(currentLocation, false);
        }

        /// <summary>
        /// The window is in front: its title bar shows the theme colour.
        /// </summary>
        void IWindowView.BringToFront()
        {
            // Inside this explicit implementation the call resolves to View.BringToFront, which
            // raises the shell above its siblings; it does not call itself.
            BringToFront();
            titleBar?.SetBackgroundColor(ThemeUtilities.ThemeColor);
        }

        /// <summary>
        /// Another window came to front: the title bar goes plain.
        /// </summary>
        public void BringBack()
        {
            titleBar?.SetBackgroundColor(Color.Transparent);
        }

        /// <summary>
        /// Tells the content, and takes the window and its peg away.
        /// </summary>
        public void CloseView()
        {
            // Guarded before the try, so a failing close is not retried either.
            if (isClosed)
            {
                return;
            }
            isClosed = true;
            try
            {
                // The content hears of the close before the manager takes the shell away.
                ChildWindow?.OnViewClosed();
                WindowsManager?.RemoveView(this);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"CloseView. Exception: {exception}");
            }
        }

        #endregion

        void DrawViews(Context context)
        {
            Orientation = Orientation.Vertical;
            // A clickable root consumes touches on the window's own empty areas instead of passing
            // them to views behind it.
            Clickable = true;

            titleBar = new LinearLayout(context) { Id = Resource.Id.windowTitleBar, Orientation = Orientation.Horizontal };
            titleBar.SetGravity(GravityFlags.CenterVertical);
            iconView = new CustomFontTextView(context) { Id = Resource.Id.windowIcon };
            titleView = new TextView(context) { Id = Resource.Id.windowTitle };
            titleView.SetSingleLine(true);
            minimizeButton = new CustomFontTextView(context) { Id = Resource.Id.windowMinimizeButton, Text = MinimizeGlyph, Clickable = true };
            closeButton = new CustomFontTextView(context) { Id = Resource.Id.windowCloseButton, Text = CloseGlyph, Clickable = true };
            titleBar.AddView(iconView);
            // Zero width with weight 1 gives the title all leftover space, which pushes the two
            // buttons to the right end.
            titleBar.AddView(titleView, new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 1f));
            titleBar.AddView(minimizeButton);
            titleBar.AddView(closeButton);
            AddView(titleBar, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));

            contentView = new FrameLayout(context) { Id = Resource.Id.windowContent };
            // Zero height with weight 1 makes the content fill everything below the title bar.
            AddView(contentView, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0, 1f));
        }

        /// <summary>
        /// A touch on a window behind the active one brings it to front.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            try
            {
                // Only the first touch on a window that is not active brings it to front; later
                // events and touches on the active window are left alone.
                if (ev.Action == MotionEventActions.Down && WindowsManager != null && !WindowsManager.IsActiveView(this))
                {
                    WindowsManager.BringWindowToFront(this);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnInterceptTouchEvent. Exception: {exception}");
            }
            // The base result is returned, so bringing the window to front does not steal the
            // touch from the content or the buttons.
            return base.OnInterceptTouchEvent(ev);
        }

        async void OnMinimizeButtonClickAsync(object sender, EventArgs e)
        {
            await ((View)sender).ShowPressEffectAsync();
            // The content is told before the manager minimises the shell.
            ChildWindow?.OnMoveBackOrMinimizeShell();
            WindowsManager?.MinimizeView(this);
        }

        async void OnCloseButtonClickAsync(object sender, EventArgs e)
        {
            await ((View)sender).ShowPressEffectAsync();
            CloseView();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The same delegates added in Initialize are removed so the buttons no longer
                // reference this shell.
                minimizeButton?.RemoveButtonHandlers(OnMinimizeButtonClickAsync);
                closeButton?.RemoveButtonHandlers(OnCloseButtonClickAsync);
                // References are dropped so a disposed shell does not keep its content, peg or the
                // activity reachable.
                ChildWindow = null;
                PegView = null;
                mainActivity = null;
            }
            base.Dispose(disposing);
        }
    }
}
