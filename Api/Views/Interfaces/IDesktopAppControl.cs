/*
 * Extends the desktop app control contract with grid placement: the cells it spans, its cell
 * coordinates, the desktop it sits on, a widget host view and orientation changes.
 */
using Android.Views;
using Android.Content.Res;
using Android.Content;

namespace Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces
{
    public interface IDesktopAppControl : IDesktopAppControlBase
    {
        int SpanX { get; }

        int SpanY { get; }

        int GridX { get; }

        int GridY { get; }

        int DesktopId { get; set; }

        View WidgetHostView { get; }

        void ChangeOrientation(Orientation orientation);
    }
}
