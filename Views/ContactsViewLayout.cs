/*
 * Shows the contacts panel as one ContactAppControl row per contact from the contacts service,
 * filtered by a flag that toggles between all contacts and favourites. Initialize binds the
 * container and the flag button. Each one-time pass sizes the panel from the launcher settings,
 * labels the button, disposes the old rows and builds new ones. The recurring pass does no work
 * and returns false, and a click on the flag button runs population again through
 * PopulateViewAsync. Dispose unhooks the button and disposes the rows.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using System;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// The contacts panel of the taskbar: the device's contacts from ContactsService as
    /// ContactAppControl rows (a tap views the contact, a long press offers its menu), all of
    /// them or the favourites only. The rows are read again each time the panel is shown.
    /// </summary>
    public class ContactsViewLayout : DynamicViewLayoutBase
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(ContactsViewLayout).Name;

        /// <summary>
        /// Starts at All; its integer value indexes the contacts_displayFlags string array, so the
        /// enum order and that array's order must match.
        /// </summary>
        private ContactsDisplayFlag contactsDisplayFlag = ContactsDisplayFlag.All;
        private LinearLayout contactsContainer;
        private TextView displayFlagButton;

        public ContactsViewLayout(Context context) : base(context)
        {
        }

        public ContactsViewLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ContactsViewLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ContactsViewLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Zero interval; the recurring pass below does no work anyway.
        /// </summary>
        protected override int RecurringIntervalInMilliSeconds => 0;

        protected override void Initialize()
        {
            base.Initialize();
            contactsContainer = FindViewById<LinearLayout>(Resource.Id.contactsContainer);
            displayFlagButton = FindViewById<TextView>(Resource.Id.contactsDisplayFlagButton);
            // Registered through the async helper; Dispose removes the same pair with
            // RemoveButtonHandlers.
            BaseUtilities.ConfigureAsyncButtonHandlers(displayFlagButton, DisplayFlagButton_Click);
        }

        protected override Task OneTimePopulationWorkAsync()
        {
            try
            {
                var layoutParameters = LayoutParameters;
                layoutParameters.Width = MainActivityBase.LauncherSettings.ContactsViewWidth;
                layoutParameters.Height = MainActivityBase.LauncherSettings.ContactsViewHeight;
                // The parameters are assigned back so the new width and height take effect on the
                // view.
                LayoutParameters = layoutParameters;

                displayFlagButton.Text = Resources.GetStringArray(Resource.Array.contacts_displayFlags)[(int)contactsDisplayFlag];
                // Old rows go first, so each pass shows only the current flag's contacts and a
                // toggle does not append duplicates.
                RemoveRows();
                foreach (var contact in MainActivityBase.ContactsService.GetContacts(contactsDisplayFlag))
                {
                    // The activity must be a MainActivity for this cast; if it is not, the
                    // exception is caught and logged and the rows stop there.
                    var row = new ContactAppControl((MainActivity)MainActivityBase);
                    contactsContainer.AddView(row);
                    // Initialize runs after AddView, so the row is already in the container when
                    // it binds the contact.
                    row.Initialize(contact);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OneTimePopulationWorkAsync. Exception: {exception}");
            }
            return Task.CompletedTask;
        }

        protected override Task<bool> RecurringPopulationWorkAsync()
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Switches between all contacts and the favourites.
        /// </summary>
        private async void DisplayFlagButton_Click(object sender, EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync(sender as View);
            // Favorite becomes All and All becomes Favorite; any other value would also become
            // All.
            contactsDisplayFlag = contactsDisplayFlag == ContactsDisplayFlag.All ? ContactsDisplayFlag.Favorite : ContactsDisplayFlag.All;
            // Reruns population with the new flag, which rebuilds the rows and the button text.
            await PopulateViewAsync();
        }

        private void RemoveRows()
        {
            // Walks from the last child down, so each RemoveViewAt(i) leaves the lower indices
            // still to visit unchanged.
            for (int i = contactsContainer.ChildCount - 1; i >= 0; i--)
            {
                var row = contactsContainer.GetChildAt(i);
                contactsContainer.RemoveViewAt(i);
                // Each row is disposed only after it has left the container.
                row.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                BaseUtilities.RemoveButtonHandlers(displayFlagButton, DisplayFlagButton_Click);
                // The null check and the later null assignment keep a second Dispose from touching
                // the rows again.
                if (contactsContainer != null)
                {
                    RemoveRows();
                    contactsContainer = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
