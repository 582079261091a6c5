/*
 * Exercises AppsCustomMetadata, the per-app store of custom labels and icon-pack choices keyed by
 * package and activity: a custom label stays only while it differs from the system label, and
 * picking an icon pack records the pack's package and bitmap without touching the label.
 */
using Android.Content.PM;
using Android.Graphics;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Xunit;

namespace Com.TalmeRex.Launcher.WinX.Tests
{
    public class AppsCustomMetadataTests
    {
        private static readonly AppUniqueInfo Mail = new AppUniqueInfo("com.example.mail", "com.example.mail.Main");
        private static readonly LauncherActivityInfo MailInfo = new LauncherActivityInfo { Label = "Mail" };

        [Fact]
        public void CustomLabelIsKeptUntilItEqualsTheSystemLabel()
        {
            var metadata = AppsCustomMetadata.Default;
            metadata.AddLabel(Mail, MailInfo, "Post");
            Assert.Equal("Post", metadata.GetLabel(Mail, "Mail"));
            // Same package, other activity: no entry matches the whole AppUniqueInfo, so the
            // passed system label comes back.
            Assert.Equal("Other", metadata.GetLabel(new AppUniqueInfo("com.example.mail", "Other"), "Other"));

            metadata.AddLabel(Mail, MailInfo, "Mail");
            Assert.Null(metadata.FindMetaData(Mail));
            Assert.Equal("Mail", metadata.GetLabel(Mail, "Mail"));
        }

        [Fact]
        public void IconPackChoiceKeepsItsLabelAndAnEmptyLabelFallsBack()
        {
            var metadata = AppsCustomMetadata.Default;
            var icon = Bitmap.CreateBitmap(48, 48, Bitmap.Config.Argb8888);
            metadata.AddIconPack(Mail, MailInfo, "com.example.icons", icon);
            Assert.Equal("Mail", metadata.GetLabel(Mail, "Mail"));
            Assert.Same(icon, metadata.GetDrawable(Mail));

            metadata.AddLabel(Mail, MailInfo, "Post");
            // A second pack with a null bitmap replaces the package name, and the custom label set
            // just above survives.
            metadata.AddIconPack(Mail, MailInfo, "com.example.other", null);
            Assert.Equal("com.example.other", metadata.GetIconPackPackageName(Mail));
            Assert.Equal("Post", metadata.GetLabel(Mail, "Mail"));

            var grouped = metadata.RegroupAppsCustomMetadataPivotOnIconPackPackage(true);
            Assert.Single(grouped["com.example.other"]);
            Assert.Empty(AppsCustomMetadata.Default.RegroupAppsCustomMetadataPivotOnIconPackPackage(false));
        }
    }
}
