/*
 * Drives the file explorer and the media viewer end to end, as a user would, and checks both the
 * screen and the real files on disk. Each test builds a fresh Launcher and fills a Docs folder in
 * its storage through OpenDocs. It then works the app only through Screen taps, types and swipes.
 * Phone.Idle or Phone.Wait comes before any check on disk or on the screen, so background copy,
 * zip and load work has finished. Check ticks a row's checkbox, and the ribbon buttons then act on
 * every ticked row of the folder that is open.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xunit;

namespace Com.TalmeRex.Launcher.WinX.Tests
{
    /// <summary>One test a job of the file explorer and the media viewer, through MainActivity on the stand-in phone.</summary>
    public class FileExplorerJobsTests
    {
        /// <summary>A file or folder is opened as the user does it: two taps (double click).</summary>
        private static void Open(string label)
        {
            // The label is quoted, so the target matches a view's text rather than an @id; the
            // same text is tapped twice in a row.
            Screen.Tap($"\"{label}\"");
            Screen.Tap($"\"{label}\"");
        }

        /// <summary>Opens This PC and the folder Docs of the storage, which holds the given files.</summary>
        private static string OpenDocs(Launcher phone, params (string Name, byte[] Data)[] files)
        {
            // The folder and its files are written to disk before the explorer opens it, so the
            // listing shows them; the full path is returned so tests can assert on disk.
            string docs = Directory.CreateDirectory(Path.Combine(phone.Storage, "Docs")).FullName;
            foreach (var (name, data) in files)
                File.WriteAllBytes(Path.Combine(docs, name), data);
            Open("This PC");
            Open("Docs");
            return docs;
        }

        private static void Check(string label)
        {
            // The label's text view sits inside its row, so its parent is the row that holds the
            // checkbox.
            var row = (View)Screen.Find($"\"{label}\"").Parent;
            // The checkbox is set on the UI thread rather than tapped, so no tap on the row is
            // made that could count toward opening it.
            Phone.Run(() => row.FindViewById<CheckBox>(Resource.Id.checkBox).Checked = true);
        }

        private static void Rename(string label, string newName)
        {
            // Rename acts on the checked row, so the row must be checked before the rename button
            // is tapped.
            Check(label);
            Screen.Tap("@id/file_explorer_pinned_menu_rename");
            Screen.Type("@id/edittextview", newName);
            // Enter commits the name typed into the edit box.
            Screen.Enter("@id/edittextview");
        }

        /// <summary>
        /// UTF-8 bytes, so File.ReadAllText in the checks reads back the same string.
        /// </summary>
        private static byte[] Text(string text) => System.Text.Encoding.UTF8.GetBytes(text);

        [Fact]
        public void TheRibbonCopiesTwoSelectedFilesIntoAnotherFolderRenamesAndMakesAFolder()
        {
            using var phone = new Launcher();
            string docs = OpenDocs(phone, ("a.txt", Text("a")), ("b.txt", Text("b")), ("c.txt", Text("c")));
            string dest = Directory.CreateDirectory(Path.Combine(phone.Storage, "Dest")).FullName;
            // Before anything is copied, the paste button is not shown.
            Assert.False(Launcher.Shows("@id/file_explorer_pinned_menu_paste"));

            Check("a.txt");
            Check("b.txt");
            Screen.Tap("@id/file_explorer_pinned_menu_copy");
            // The breadcrumb root leads back to the view that lists Dest.
            Screen.Tap("@id/control_breadcrumb_rootImageView");
            Open("Dest");
            Screen.Tap("@id/file_explorer_pinned_menu_paste");
            // The paste finishes in the background, so the test waits for idle before reading
            // Dest.
            Phone.Idle();
            // GetFiles gives no set order, so the names are sorted before comparing.
            Assert.Equal(new[] { "a.txt", "b.txt" }, Directory.GetFiles(dest).Select(Path.GetFileName).OrderBy(n => n));
            // A copy leaves all three sources in Docs.
            Assert.Equal(3, Directory.GetFiles(docs).Length);

            // Dest is still the open folder, so the rename and the new folder both happen there.
            Rename("a.txt", "d.txt");
            Screen.Tap("@id/file_explorer_ribbon_new_folder");
            Assert.Equal(new[] { "b.txt", "d.txt" }, Directory.GetFiles(dest).Select(Path.GetFileName).OrderBy(n => n));
            Assert.True(Directory.Exists(Path.Combine(dest, "New folder")));
            // Besides the folder on disk, the screen dump must list a row described as "New
            // folder".
            Assert.Contains("FileExplorerAppControl desc \"New folder\"", Screen.Dump());
        }

        [Fact]
        public void ShareOfTwoCheckedFilesStartsTheChooserWithSendMultiple()
        {
            using var phone = new Launcher();
            OpenDocs(phone, ("a.txt", Text("a")), ("b.txt", Text("b")));
            Check("a.txt");
            Check("b.txt");
            // Earlier output is dropped, so only lines from the share tap are checked.
            phone.TakeOutput();

            Screen.Tap("@id/file_explorer_pinned_menu_share");
            // Two checked files lead to a chooser that wraps a SEND_MULTIPLE intent.
            Assert.Contains("[activity] android.intent.action.CHOOSER {INTENT=android.intent.action.SEND_MULTIPLE", phone.TakeOutput());
        }

        [Fact]
        public void ARenameToANameThatExistsKeepsTheOldName()
        {
            using var phone = new Launcher();
            string docs = OpenDocs(phone, ("a.txt", Text("a")), ("b.txt", Text("b")));
            // Output is cleared so the toast found below comes from the rename.
            phone.TakeOutput();

            Rename("a.txt", "b.txt");
            // The clash with b.txt is reported by a toast; a.txt keeps its content and the list
            // still shows its name.
            Assert.Contains("[toast]", phone.TakeOutput());
            Assert.Equal("a", File.ReadAllText(Path.Combine(docs, "a.txt")));
            Assert.Contains("a.txt", Launcher.Texts("windowContent"));
        }

        [Fact]
        public void DeleteMovesToTheRecycleBinAndRestorePutsItBack()
        {
            using var phone = new Launcher();
            string docs = OpenDocs(phone, ("a.txt", Text("a")));

            Check("a.txt");
            Screen.Tap("@id/file_explorer_pinned_menu_delete");
            // Deleting takes the file out of Docs on disk.
            Assert.False(File.Exists(Path.Combine(docs, "a.txt")));

            Open("Recycle Bin");
            Assert.Contains("@id/windowTitle \"Recycle Bin\"", Screen.Dump());
            Check("a.txt");
            Screen.Tap("@id/file_explorer_pinned_menu_restore");
            // Restore puts the file back at its first path with its first content.
            Assert.Equal("a", File.ReadAllText(Path.Combine(docs, "a.txt")));
        }

        [Fact]
        public void ZipPacksTheSelectedFileAndUnzipUnpacksIt()
        {
            using var phone = new Launcher();
            string docs = OpenDocs(phone, ("a.txt", Text("a")));

            Check("a.txt");
            Screen.Tap("@id/file_explorer_pinned_menu_create");
            // The archive is made in the background, so the test waits before opening a.txt.zip.
            Phone.Idle();
            using (var zip = ZipFile.OpenRead(Path.Combine(docs, "a.txt.zip")))
                Assert.Equal("a.txt", zip.Entries.Single().FullName);

            // Removing the file frees the path a.txt, where unzip makes a folder named after the
            // archive without ".zip", so the content lands at a.txt/a.txt.
            File.Delete(Path.Combine(docs, "a.txt"));
            Check("a.txt.zip");
            Screen.Tap("@id/file_explorer_pinned_menu_unzip");
            Phone.Idle();
            Assert.Equal("a", File.ReadAllText(Path.Combine(docs, "a.txt", "a.txt")));
        }

        [Fact]
        public void FindSelectsTheNextMatchInATextFile()
        {
            using var phone = new Launcher();
            OpenDocs(phone, ("notes.txt", Text("one two one")));
            // Opening a text file shows it in the viewer's EditText, which the Find dialog
            // searches.
            Open("notes.txt");
            Phone.Idle();

            var notepad = (EditText)Screen.Find("@id/mediaViewerTextView");
            // In "one two one", the first search selects 0 to 3; the next search starts past that
            // selection and selects 8 to 11.
            foreach (var (start, end) in new[] { (0, 3), (8, 11) })
            {
                Screen.Tap("\"Find\"");
                Screen.Type("@id/dialogSearch_EditSearch", "one");
                Screen.Tap("@id/dialogSearch_OkButton");
                Phone.Idle();
                // Selection bounds are read on the UI thread.
                Assert.Equal((start, end), Phone.Run(() => (notepad.SelectionStart, notepad.SelectionEnd)));
            }
        }

        [Fact]
        public void ASaveThatFailsLeavesTheTextUnsaved()
        {
            using var phone = new Launcher();
            string docs = OpenDocs(phone, ("notes.txt", Text("one")));
            Open("notes.txt");
            Phone.Idle();
            Screen.Type("@id/mediaViewerTextView", "two");
            File.Delete(Path.Combine(docs, "notes.txt"));
            // A folder now takes the file's path, so writing the text there fails.
            Directory.CreateDirectory(Path.Combine(docs, "notes.txt"));

            Screen.Tap("\"Save\"");
            // The Save command is still on screen after the failed save.
            Assert.True(Launcher.Shows("\"Save\""));
        }

        [Fact]
        public void AJpegShowsItsSize()
        {
            using var phone = new Launcher();
            byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 0, 0, 0xFF, 0xC0, 0, 17, 8, 1, 224, 2, 128, 3, 1, 0x22, 0, 2, 0x11, 1, 3, 0x11, 1, 0xFF, 0xD9 };
            // The byte array is written as b.jpg, and the viewer's decoded bitmap must be 640 by
            // 480.
            OpenDocs(phone, ("b.jpg", jpeg));
            Open("b.jpg");
            Phone.Idle();

            // The image view is the first child of the image layout and is read on the UI thread.
            var image = (ImageView)Phone.Run(() => ((ViewGroup)Screen.Find("@id/imageViewLinearLayout")).GetChildAt(0));
            var bitmap = Phone.Run(() => ((Android.Graphics.Drawables.BitmapDrawable)image.Drawable).Bitmap);
            Assert.Equal((640, 480), (bitmap.Width, bitmap.Height));
        }

        [Fact]
        public void AnAudioPagePlaysWhenSwipedToAndSwipingGoesOnAfterTheTextPage()
        {
            using var phone = new Launcher();
            var wav = new MemoryStream();
            using (var writer = new BinaryWriter(wav, System.Text.Encoding.ASCII, true))
            {
                // A standard PCM WAV header: the RIFF size is 36 header bytes after the size field
                // plus the 24000 data bytes.
                writer.Write("RIFF".ToCharArray()); writer.Write(36 + 24000); writer.Write("WAVEfmt ".ToCharArray());
                // Format chunk of 16 bytes: PCM, 1 channel, 8000 samples per second, 8000 bytes
                // per second.
                writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(8000); writer.Write(8000);
                // Block align 1, 8 bits per sample, then 24000 silent bytes, which is 24000 / 8000
                // = 3 seconds, shown as 0:03.
                writer.Write((short)1); writer.Write((short)8); writer.Write("data".ToCharArray()); writer.Write(24000); writer.Write(new byte[24000]);
            }
            // The three files sit side by side, so swiping left from a.txt reaches b.wav and then
            // c.wav.
            OpenDocs(phone, ("a.txt", Text("a")), ("b.wav", wav.ToArray()), ("c.wav", wav.ToArray()));
            Open("a.txt");

            Screen.Swipe("@id/mediaViewerTextView", "left");
            // Playback starts on the swipe; after 1.5 seconds the current time reads 0:01.
            Phone.Wait(1500);
            Assert.Equal(new[] { "0:01", "0:03" }, new[] { "mediaPlaybackControlCurrentTime", "mediaPlaybackControlTotalTime" }.Select(id => Launcher.Texts(id).Single()));

            Screen.Swipe("@id/audioViewFrameLayout", "left");
            // A second swipe from the audio page moves on to the next file, c.wav.
            Assert.Contains("@id/windowTitle \"c.wav\"", Screen.Dump());
            Phone.Run(() => new Views.Controls.MediaPlaybackControl(phone.Activity).Dispose());
        }
    }
}
