/*
 * Shows a text file in an editable view inside the media viewer and tracks unsaved edits.
 * InitializeChild hooks the text view's swipe events to the viewer and loads the file
 * asynchronously. Loading sets the text with the change handler detached and then clears the dirty
 * flag, while later edits set it. The dirty flag drives the viewer's ribbon buttons, the
 * save-or-discard dialog shown when the page is left or disposed, and a reload on selection.
 * Disposal runs through that dialog, so when there are unsaved edits the cleanup in PrivateDispose
 * happens only after the user answers.
 */
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using AndroidX.Fragment.App;
using Java.Lang;
using System;
using System.IO;
using System.Threading.Tasks;
using Com.TalmeRex.Launcher.WinX.FileExplorer;
using Com.TalmeRex.Launcher.WinX.Views.Popups;
using Com.TalmeRex.Launcher.WinX.Utility;
using Exception = System.Exception;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class MediaViewNotepadPage : MediaViewPageBase
    {
        private SwipableEditText notepadControl;
        /// <summary>
        /// Kept between searches so the search dialog reopens with the last term and match-case
        /// choice.
        /// </summary>
        private string oldSearchText;
        private bool matchCaseDuringSearch;

        private bool isNotePadTextDirty;
        /// <summary>
        /// The setter acts only on a real change, then asks the viewer to refresh its ribbon
        /// buttons without awaiting it.
        /// </summary>
        public bool IsNotePadTextDirty
        {
            get { return isNotePadTextDirty; }
            private set
            {
                if (isNotePadTextDirty != value)
                {
                    isNotePadTextDirty = value;
                    _ = mediaViewer.UpdateRibbonButtonsVisibility();
                }
            }
        }

        public MediaViewNotepadPage(Context context) : base(context)
        {
        }

        public MediaViewNotepadPage(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            //Required for inflating xml as a view
        }

        public MediaViewNotepadPage(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected MediaViewNotepadPage(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void InitializeChild()
        {
            notepadControl = FindViewById<SwipableEditText>(Resource.Id.mediaViewerTextView);
            notepadControl.OnSwipeLeft += mediaViewer.OnSwipeLeft;
            notepadControl.OnSwipeRight += mediaViewer.OnSwipeRight;
            _ = TryPopulatingMediaViewAsync(fileName, fileUri, mediaType);
        }

        /// <summary>
        /// Returns true only when a non-empty stream was loaded. A null or empty stream, or any
        /// exception, returns false and leaves the text as it was. The progress bar is hidden in
        /// finally unless the page has been disposed, because disposal releases it.
        /// </summary>
        private async Task<bool> TryPopulatingMediaViewAsync(string fileName, string fileUri, StorageMediaType storageMediaType)
        {
            try
            {
                mediaViewerProgressBar.Visibility = ViewStates.Visible;
                using (var fileStream = await FileExplorerService.LoadStreamAsync(mainActivity, fileUri, storageMediaType))
                {
                    if (fileStream != null && fileStream.Length > 0)
                    {
                        await SetEditViewInsideContainer(fileStream);
                        return true;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (isDisposed == false)
                {
                    mediaViewerProgressBar.Visibility = ViewStates.Gone;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the whole stream into one string. Detaching the handler around the assignment
        /// keeps the loaded text from marking the page dirty.
        /// </summary>
        private async Task SetEditViewInsideContainer(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                string fileContents = reader.ReadToEnd();
                notepadControl.TextChanged -= EditTextView_TextChanged;
                notepadControl.Text = fileContents;
                notepadControl.TextChanged += EditTextView_TextChanged;
                notepadControl.Visibility = ViewStates.Visible;
                await Task.Delay(10); //Value assignment is being triggered. Wait for the action to complete, then only reset the boolean flag.
                this.IsNotePadTextDirty = false;
            }
        }

        private void EditTextView_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.IsNotePadTextDirty = true;
        }

        /// <summary>
        /// If the page is still dirty when reselected because the edits were not saved, it reloads
        /// the file and drops them. Pager swiping is turned off while the notepad is shown, and
        /// swipes on the text view go to the viewer's handlers instead.
        /// </summary>
        public override void OnSelection()
        {
            if (this.IsNotePadTextDirty)
            {
                _ = TryPopulatingMediaViewAsync(fileName, fileUri, mediaType);
            }

            mediaViewer.EnableViewPagerSwiping(false);
        }

        public override void OnUnselection()
        {
            ShowDialogToSaveNotePadAndCleanContainer();
            mediaViewer?.EnableViewPagerSwiping(true);
        }

        /// <summary>
        /// When duringDispose is set, PrivateDispose runs on every path: at once if nothing is
        /// dirty, otherwise after either dialog button. Without it, a clean page only hides the
        /// keyboard and returns.
        /// </summary>
        private void ShowDialogToSaveNotePadAndCleanContainer(bool duringDispose = false, bool disposingFlag = false)
        {
            BaseUtilities.HideSoftKeyboard(mainActivity, this);

            if (this.IsNotePadTextDirty == false)
            {
                if (duringDispose)
                {
                    PrivateDispose(disposingFlag);
                }

                return;
            }

            BaseUtilities.ShowDialogForConfirmation(
                mainActivity,
                () =>
                {
                    SaveNotepadData();

                    if (duringDispose)
                    {
                        PrivateDispose(disposingFlag);
                    }
                },
                () =>
                {
                    if (duringDispose)
                    {
                        PrivateDispose(disposingFlag);
                    }
                },
                Resource.String.ConfirmSaveNotepad,
                Resource.String.Save,
                Resource.String.DontSave);
        }

        public void SearchNotepadData()
        {
            try
            {
                string searchDialogFragmentTag = "SearchNotepad_fragment";

                // The dialog calls SearchDialogResultCallback with the chosen term. Errors while
                // creating or showing it are swallowed.
                SearchDialog fragment = new SearchDialog(oldSearchText, matchCaseDuringSearch, SearchDialogResultCallback);
                fragment.Show(mainActivity.SupportFragmentManager, searchDialogFragmentTag);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Searches forward from the end of the current selection, so repeating a search finds the
        /// next match. In "cat cat" with 0–3 selected, the next search for "cat" starts at 3 and
        /// selects 4–7. SelectionEnd is clamped to 0 for the no-selection case. There is no
        /// wrap-around: past the last match a no-results toast is shown.
        /// </summary>
        private void SearchDialogResultCallback(string searchTerm, bool matchCase)
        {
            try
            {
                // The dialog can answer after the page is disposed; the result is then dropped.
                if (isDisposed)
                {
                    return;
                }

                this.oldSearchText = searchTerm;
                matchCaseDuringSearch = matchCase;
                if (!string.IsNullOrEmpty(searchTerm))
                {
                    var content = this.notepadControl.Text;
                    var start = System.Math.Max(this.notepadControl.SelectionEnd, 0);
                    var index = content.IndexOf(searchTerm, start, matchCase ? StringComparison.CurrentCulture : StringComparison.OrdinalIgnoreCase);

                    if (index == -1)
                    {
                        BaseUtilities.ShowToast(mainActivity, Resource.String.NoResults);
                    }
                    else
                    {
                        this.notepadControl.SetSelection(index, index + searchTerm.Length);
                        notepadControl.RequestFocus();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Does nothing when the text is clean. An exception thrown by the write is swallowed and
        /// leaves the flag set.
        /// </summary>
        public void SaveNotepadData()
        {
            try
            {
                if (this.IsNotePadTextDirty)
                {
                    // A failed write keeps the text unsaved, so it is offered again on leaving.
                    if (notepadControl != null && !mainActivity.FileExplorerService.WriteToFile(fileUri, notepadControl.Text))
                    {
                        return;
                    }

                    this.IsNotePadTextDirty = false;
                    mediaViewer.UpdateRibbonButtonsVisibility();
                }
            }
            catch
            {
            }
        }

        #region IDisposable

        /// <summary>
        /// Does not call the base Dispose directly but hands cleanup to the save dialog. isDisposed
        /// therefore stays false until PrivateDispose reaches base.Dispose after the user answers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            ShowDialogToSaveNotePadAndCleanContainer(true, disposing);
        }

        /// <summary>
        /// Detaches the swipe handlers (when the viewer is still set) and the text handler before
        /// releasing the edit view. The base class then marks the page disposed and releases the
        /// shared fields.
        /// </summary>
        private void PrivateDispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            //Lets do this in Dispose() method to prevent memory leak
            if (disposing)
            {
                if (mediaViewer != null)
                {
                    notepadControl.OnSwipeLeft -= mediaViewer.OnSwipeLeft;
                    notepadControl.OnSwipeRight -= mediaViewer.OnSwipeRight;
                }
                notepadControl.TextChanged -= EditTextView_TextChanged;
                notepadControl?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
