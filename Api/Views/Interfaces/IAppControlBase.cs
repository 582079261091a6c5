/*
 * Contract for a view that shows one app entry, identified by the package name and name it
 * inherits, with calls to set its badge, security flag, sizes, icon and animation.
 */
using Com.TalmeRex.Launcher.WinX.Utility;
using Android.Graphics;
using Android.Views.Animations;

namespace Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces
{
    public interface IAppControlBase : Data.App.IAppUniqueInfo
    {
        AppType AppType { get; }

        int BadgeCount { get; set; }

        bool IsSecure { get; set; }

        void SetAppSize(int size);

        void SetAppLabelSize(int labelSize);

        void SetIconResource(int resource);

        void StartAnimation(Animation animation);

        void RemoveView(Android.Views.View view);

        void InitializeLight(Data.App.App app, bool loadImage = true);
    }
}
