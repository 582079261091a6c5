/*
 * Lets the user pick, rotate or reset a custom icon described by an IconChangeSettingData.
 * Initialize finds the child views, shows the current image or the default resource, and wires the
 * three button handlers plus the activity's ActivityResultCalled event. Picking an image starts an
 * image picker through the wallpaper service; the result arrives through that shared activity
 * event and is decoded and scaled. Picking, rotating and resetting all end in
 * MakeCallToCallbackFunction, which stores the bitmap, refreshes the preview and reports the new
 * image to the data's callback. Initialize must run before any button is pressed, and Dispose
 * detaches the handlers.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Data;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Utility;
using Java.IO;
using System;
using Debug = System.Diagnostics.Debug;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class IconChangeSettingControl : LinearLayout
    {
        static readonly string TAG = $"TalmeRexWinX_{typeof(IconChangeSettingControl).Name}";
        /// <summary>
        /// Static, so it is shared by every instance. It holds the DataId of the control that last
        /// opened the picker, because all instances receive the same activity result event. Its
        /// starting value is 0, so a control whose DataId is 0 matches before any picker has been
        /// opened.
        /// </summary>
        private static int SelectedFolderId = 0;

        protected MainActivity mainActivity;
        private IconChangeSettingData iconChangeSettingData;
        private TextView iconHeaderTextView;
        private IconizedButton changeIconButton;
        private IconizedButton rotateIconButton;
        private IconizedButton changeIconResetButton;
        private ImageView selectedIconView;
        #region Properties

        /// <summary>
        /// Reads through the setting data, so it throws if called before Initialize or after
        /// Dispose has cleared the data.
        /// </summary>
        public int DataId
        {
            get { return iconChangeSettingData.Id; }
        }

        #endregion

        public IconChangeSettingControl(Context context) : base(context)
        {
            DrawViews(context);
        }

        public IconChangeSettingControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DrawViews(context);
        }

        public IconChangeSettingControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            DrawViews(context);
        }

        protected IconChangeSettingControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Casts the context to MainActivity, so these constructors require that activity as host.
        /// The layout is inflated into this control as its root. The JNI handle constructor skips
        /// this method, leaving mainActivity null.
        /// </summary>
        private void DrawViews(Context context)
        {
            mainActivity = (MainActivity)context;
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.icon_selector_setting_control, this, true);
            this.Orientation = Orientation.Vertical;
        }

        /// <summary>
        /// Each call subscribes the handlers again, so a second call on the same control makes each
        /// click and each activity result run its handler twice.
        /// </summary>
        public void Initialize(IconChangeSettingData settingData)
        {
            Log.Info(TAG,"Inside Initialize");
            this.iconChangeSettingData = settingData;
            iconHeaderTextView = FindViewById<TextView>(Resource.Id.iconHeaderTextView);
            changeIconButton = FindViewById<IconizedButton>(Resource.Id.changeIconButton);
            rotateIconButton = FindViewById<IconizedButton>(Resource.Id.rotateIconButton);
            selectedIconView = FindViewById<ImageView>(Resource.Id.selectedIconView);
            changeIconResetButton = FindViewById<IconizedButton>(Resource.Id.changeIconResetButton);

            SetSelectedIconInView();

            // A HeaderTextResource of 0 means no header, so the text view is hidden rather than
            // given a string.
            if (settingData.HeaderTextResource == 0)
            {
                iconHeaderTextView.Visibility = ViewStates.Gone;
            }
            else
            {
                iconHeaderTextView.Text = mainActivity.GetString(settingData.HeaderTextResource);
            }

            changeIconButton.Click += ChangeIconButton_Click;
            rotateIconButton.Click += RotateIconButton_Click;
            changeIconResetButton.Click += ChangeIconResetButton_Click;
            mainActivity.ActivityResultCalled += MainActivity_ActivityResultCalled;
        }

        private void RotateIconButton_Click(object sender, EventArgs e)
        {
            // Rotates the current image by 90 degrees and stores the result as the new current
            // image. This button is only enabled while CurrentImage is non-null (see
            // SetSelectedIconInView).
            Bitmap rotatedImage = BaseUtilities.RotateBitmap(iconChangeSettingData.CurrentImage, 90, true);
            MakeCallToCallbackFunction(rotatedImage);
        }

        private void ChangeIconResetButton_Click(object sender, EventArgs e)
        {
            // Passing null clears the custom image. The preview then falls back to
            // DefaultIconResource, and reset and rotate are disabled.
            if (iconChangeSettingData.CurrentImage != null)
            {
                MakeCallToCallbackFunction(null);
            }
        }

        private void ChangeIconButton_Click(object sender, EventArgs e)
        {
            // Record which control started the picker so that only this one handles request code
            // PICK_IMAGE_FOR_CHANGE_ICON_SETTING.
            SelectedFolderId = DataId;
            mainActivity.WinXWallpaperService.SelectImage(ActivityRequestCodes.PICK_IMAGE_FOR_CHANGE_ICON_SETTING);
        }

        /// <summary>
        /// Ignores results with other request codes and results meant for other controls. A null
        /// Data means the picker returned nothing, and nothing changes.
        /// </summary>
        private void MainActivity_ActivityResultCalled(System.Object sender, ActivityResultEventArgs e)
        {
            if (e.RequestCode == ActivityRequestCodes.PICK_IMAGE_FOR_CHANGE_ICON_SETTING && DataId == SelectedFolderId)
            {
                if (e.Data != null)
                {
                    try
                    {
                        var uri = e.Data.Data;
                        using (var newImageStream = this.mainActivity.ContentResolver.OpenInputStream(uri))
                        {
                            // The picked image is decoded and scaled to app icon size before it is
                            // stored, so the callback receives the scaled bitmap, not the
                            // original.
                            Bitmap bitmap = BitmapFactory.DecodeStream(newImageStream);
                            Bitmap scaledBitmap = BaseUtilities.CreateScaledBitmapForAppIcon(mainActivity, bitmap, true);
                            MakeCallToCallbackFunction(scaledBitmap);
                        }
                    }
                    catch (Exception ex)
                    {
                        // If opening or decoding the stream fails, the current image stays as it
                        // was; a toast is shown and the exception is reported.
                        BaseUtilities.ShowToast(mainActivity, Resource.String.CouldNotUpdateFolderIcon);
                        BaseUtilities.SendEmailForBenignException(mainActivity, ex, "Method:IconChangeSettingControl.MainActivity_ActivityResultCalled");
                    }
                }
            }
        }
        /// <summary>
        /// The order matters. The data is updated first so that SetSelectedIconInView reads the new
        /// image; then the callback receives DataId and the bitmap, which is null for a reset. When
        /// StartLauncher is set, the user is asked to confirm a launcher restart.
        /// </summary>
        private void MakeCallToCallbackFunction(Bitmap newBitmap)
        {
            iconChangeSettingData.CurrentImage = newBitmap;
            SetSelectedIconInView();
            iconChangeSettingData.CallbackFunction(DataId, newBitmap);
            if (iconChangeSettingData.StartLauncher)
            {
                BaseUtilities.ShowConfirmationDialogForRestartingLauncher(mainActivity, Resource.String.IconUpdated);
            }
        }

        /// <summary>
        /// Keeps the buttons in step with the image: rotate and reset are enabled only while
        /// CurrentImage is non-null.
        /// </summary>
        private void SetSelectedIconInView()
        {
            if (iconChangeSettingData.CurrentImage == null)
            {
                selectedIconView.SetImageResource(iconChangeSettingData.DefaultIconResource);
                changeIconResetButton.Enabled = false;
                rotateIconButton.Enabled = false;
            }
            else
            {
                selectedIconView.SetImageBitmap(iconChangeSettingData.CurrentImage);
                changeIconResetButton.Enabled = true;
                rotateIconButton.Enabled = true;
            }
        }

        #region IDisposable

        /// <summary>
        /// Unsubscribing from ActivityResultCalled matters because the activity's event holds a
        /// reference to this handler and would keep calling it after the control is gone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            //Lets do this in Dispose() method to prevent memory leak
            if (disposing)
            {
                Log.Debug(TAG,"Disposing");
                mainActivity.ActivityResultCalled -= MainActivity_ActivityResultCalled;
                if (changeIconButton != null)
                {
                    changeIconButton.Click -= ChangeIconButton_Click;
                    changeIconButton?.Dispose();
                }

                if (changeIconResetButton != null)
                {
                    changeIconResetButton.Click -= ChangeIconResetButton_Click;
                    changeIconResetButton?.Dispose();
                }

                if (changeIconResetButton != null)
                {
                    rotateIconButton.Click -= RotateIconButton_Click;
                    rotateIconButton?.Dispose();
                }

                selectedIconView?.Dispose();
                {
                    selectedIconView = null;
                    iconChangeSettingData = null;   
                    mainActivity = null;
                }
                Log.Debug(TAG,"Disposed");
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
