/*
 * A media viewer page for files that have no viewer. It starts hidden. On selection it waits for
 * the viewer's delayed page change plus 50 ms before showing itself, and on unselection it hides
 * after 60 ms. The public overrides start this async work without awaiting it.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class MediaViewNotSupportedPage : MediaViewPageBase
    {
        public MediaViewNotSupportedPage(Context context) : base(context)
        {
        }

        public MediaViewNotSupportedPage(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public MediaViewNotSupportedPage(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected MediaViewNotSupportedPage(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void InitializeChild()
        {
            Visibility = ViewStates.Gone;
        }

        private async Task OnSelectionAsync()
        {
            await mediaViewer.ChangeCurrentPageDelayedAsync();
            await Task.Delay(50);
            this.Visibility = ViewStates.Visible;
        }

        private async Task OnUnselectionAsync()
        {
            await Task.Delay(60);
            this.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Discards the task, so the caller returns at once and any exception from the async method
        /// goes unobserved.
        /// </summary>
        public override void OnSelection()
        {
            _ = OnSelectionAsync();
        }

        public override void OnUnselection()
        {
            _ = OnUnselectionAsync();
        }
    }
}
