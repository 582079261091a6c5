/*
 * Hosts one Personalize page at a time below a row of page buttons, and switches pages on a button
 * click or a new int input. ShowPage normalizes the index, closes the shown page, creates the new
 * one through CreatePage, latches the matching button and titles the window. currentPage and
 * currentPageIndex always describe the shown page and are reset together in CloseCurrentPage.
 * Dispose unhooks the buttons and closes the page that is shown.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces;
using Com.TalmeRex.Launcher.WinX.Views.Controls;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// The Personalize window: a row of page buttons over one Personalize page (taskbar, start
    /// panel, search, gestures, launcher; pages 8, apps customization, and 17, icon packs, have no
    /// button). An int input picks the page; a page is closed (OnViewClosed) when another one
    /// replaces it or the window closes.
    /// </summary>
    public class PersonalizeView : LinearLayout, Api.Views.Interfaces.IWindow
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(PersonalizeView).Name;

        private LinearLayout pageButtons;
        private FrameLayout pageContainer;
        private PersonalizeSettingsBase currentPage;
        /// <summary>
        /// The value -1 means no page is shown.
        /// </summary>
        private int currentPageIndex = -1;

        /// <summary>
        /// These page numbers have a case in CreatePage and are accepted by ShowPage even when they
        /// lie past the end of the button row.
        /// </summary>
        private const int AppsCustomizationPage = 8;
        private const int IconPacksPage = 17;

        public PersonalizeView(Context context) : base(context) { DrawViews(context); }
        public PersonalizeView(Context context, IAttributeSet attrs) : base(context, attrs) { DrawViews(context); }
        public PersonalizeView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { DrawViews(context); }
        protected PersonalizeView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public MainActivityBase MainActivity => MainActivityBase.MainActivityInstance;

        public IWindowView Shell { get; private set; }

        public string WindowViewId { get; private set; }

        private void DrawViews(Context context)
        {
            Orientation = Orientation.Vertical;
            pageButtons = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            // There is one button per title in the resource array, in order. A button's index in
            // the row is the page number passed to ShowPage.
            foreach (string pageTitle in context.Resources.GetStringArray(Resource.Array.personalize_pageTitles))
            {
                var button = new IconizedButton(context) { ButtonText = pageTitle };
                button.Click += PageButton_Click;
                pageButtons.AddView(button);
            }

            AddView(pageButtons, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
            pageContainer = new FrameLayout(context);
            AddView(pageContainer, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        private void PageButton_Click(object sender, EventArgs e)
        {
            ShowPage(pageButtons.IndexOfChild((View)sender));
        }

        /// <summary>
        /// Numbers 1 to 4, 8 and 17 map to their own pages. Page 0 and any other number give the
        /// taskbar page.
        /// </summary>
        private PersonalizeSettingsBase CreatePage(int pageIndex)
        {
            switch (pageIndex)
            {
                case 1: return new PersonalizeStartPanelSettings(MainActivity);
                case 2: return new PersonalizeSearchSettings(MainActivity);
                case 3: return new PersonalizeGesturesSettings(MainActivity);
                case 4: return new PersonalizeLauncherSettings(MainActivity);
                case AppsCustomizationPage: return new PersonalizeAppsCustomizationSettings(MainActivity);
                case IconPacksPage: return new PersonalizeIconPackSettings(MainActivity);
                default: return new PersonalizeTaskbarSettings(MainActivity);
            }
        }

        /// <summary>
        /// Page numbers of no page show the first page.
        /// </summary>
        private void ShowPage(int pageIndex)
        {
            try
            {
                // Example: with five buttons, 9 and -1 become 0, while 8 and 17 pass unchanged.
                if ((pageIndex < 0 || pageIndex >= pageButtons.ChildCount) && pageIndex != AppsCustomizationPage && pageIndex != IconPacksPage)
                {
                    Log.Info(TAG, $"ShowPage. No page {pageIndex}; showing the first page");
                    pageIndex = 0;
                }

                // Asking for the page already shown keeps it instead of rebuilding it.
                if (pageIndex == currentPageIndex && currentPage != null)
                {
                    return;
                }

                // The former page is removed and disposed before the new one is created.
                CloseCurrentPage();
                currentPage = CreatePage(pageIndex);
                currentPageIndex = pageIndex;
                pageContainer.AddView(currentPage);
                // Only the button whose index equals the page number is latched. For 8 or 17 with
                // fewer buttons than that, none is latched.
                for (int i = 0; i < pageButtons.ChildCount; i++)
                {
                    ((IconizedButton)pageButtons.GetChildAt(i)).Latched = i == pageIndex;
                }

                // The title is the button text when the index has a button; otherwise it is the
                // string for page 8 or page 17.
                string title = pageIndex < pageButtons.ChildCount ? ((IconizedButton)pageButtons.GetChildAt(pageIndex)).ButtonText
                    : Context.GetString(pageIndex == AppsCustomizationPage ? Resource.String.personalize_hiddenApps : Resource.String.personalize_iconPacks);
                Shell?.SetWindowLogo(string.Empty, title);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"ShowPage. Exception: {exception}");
            }
        }

        private void CloseCurrentPage()
        {
            if (currentPage != null)
            {
                pageContainer.RemoveView(currentPage);
                // The page is removed from the container before OnViewClosed disposes it.
                currentPage.OnViewClosed();
                currentPage = null;
                currentPageIndex = -1;
            }
        }

        #region IWindow

        public async Task InitializeWindowAsync(IWindowView shell, string windowId, object input)
        {
            Shell = shell;
            WindowViewId = windowId;
            await UpdateWindowInputAsync(input);
        }

        public Task UpdateWindowInputAsync(object input)
        {
            // A non-int input shows page 0.
            ShowPage(input is int pageIndex ? pageIndex : 0);
            return Task.CompletedTask;
        }

        public void OnViewClosed()
        {
            Dispose();
        }

        /// <summary>
        /// Back is not handled by this window.
        /// </summary>
        public Task<bool> TryToActOnBackbuttonPressAsync()
        {
            return Task.FromResult(false);
        }

        public void OnMoveBackOrMinimizeShell()
        {
        }

        #endregion IWindow

        /// <summary>
        /// The handlers are removed, then the shown page is closed. Setting the fields to null
        /// stops a second Dispose from repeating either step.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (pageButtons != null)
                {
                    for (int i = 0; i < pageButtons.ChildCount; i++)
                    {
                        pageButtons.GetChildAt(i).Click -= PageButton_Click;
                    }

                    pageButtons = null;
                }

                if (pageContainer != null)
                {
                    CloseCurrentPage();
                    pageContainer = null;
                }

                Shell = null;
            }

            base.Dispose(disposing);
        }
    }
}
