using System;

namespace Com.TalmeRex.Launcher.WinX.FileExplorer
{
    /// <summary>
    /// The breadcrumb segment that was tapped; null stands for the root folder.
    /// </summary>
    public class BreadcrumbClickedEventArgs : EventArgs
    {
        public BreadcrumbClickedEventArgs(int? segmentIndex)
        {
            SegmentIndex = segmentIndex;
        }

        public int? SegmentIndex { get; }
    }
}
