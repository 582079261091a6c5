/*
 * Shows one contact as an app tile. Initialize or InitializeLight copies the contact's id, lookup
 * key and favorite flag from a ContactApp into fields, and the click handlers later pass those
 * fields to MainActivity.ContactsService. LoadImageAsync sets the icon from the contact's
 * thumbnail URI. When there is no URI, InitializeLight instead draws a first-letter text icon on a
 * background colour derived from the contact id. A long press builds a popup menu that hides
 * either the favorite add or the favorite remove item according to the stored flag, and every
 * action except edit refreshes the taskbar's contacts list afterwards.
 */
using Com.TalmeRex.Launcher.WinX.Data.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Com.TalmeRex.Launcher.WinX.Utility;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Provider;
using Android.Text;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Java.Util;
using Uri = Android.Net.Uri;
using System.Threading.Tasks;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class ContactAppControl : AppControlBase
    {
        /// <summary>
        /// These three fields are copied from the ContactApp by InitializeContact and read by
        /// OnClick and the menu actions, so they keep their defaults until Initialize or
        /// InitializeLight runs with a ContactApp.
        /// </summary>
        long contactId;
        string contactLookup;
        bool isFavorite;

        public ContactAppControl(MainActivity context) : base(context)
        {
        }

        public ContactAppControl(MainActivity context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ContactAppControl(MainActivity context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ContactAppControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Awaiting Task.Delay(0) completes at once, so the whole method runs synchronously. A
        /// non-ContactApp argument or an empty UriString leaves Icon unchanged.
        /// </summary>
        public override async Task LoadImageAsync(App app)
        {
            await Task.Delay(0);
            var contactApp = app as ContactApp;
            if (contactApp == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(contactApp.UriString))
            {
                Icon = MainActivity.ContactsService.GetThumbnailDrawable(contactApp.UriString);
            }
        }
        public override void Initialize(App app, bool loadImage = true)
        {
            base.Initialize(app, loadImage);
            this.InitializeContact(app);
        }

        /// <summary>
        /// Falls back to a text icon when the contact has no thumbnail URI. For Label "Anna",
        /// TextIcon becomes "A". A null or empty label leaves the text icon unset, but the
        /// background is still coloured from contactId.
        /// </summary>
        public override void InitializeLight(App app, bool loadImage = true)
        {
            base.InitializeLight(app, loadImage);
            this.InitializeContact(app);
            var contactApp = app as ContactApp;
            if (contactApp == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(contactApp.UriString))
            {
                if (app.Label != null && app.Label.Length >= 1)
                {
                    TextIcon = app.Label.Substring(0, 1);
                    TextIconView.TextSize = MainActivity.DeviceConstants.LargeTextSize;
                }

                IconView.SetBackgroundColor(BaseUtilities.GetColorForContactThumbnails(contactApp.contactId));
            }
        }
        private void InitializeContact(App app)
        {
            var contactApp = app as ContactApp;
            if (contactApp == null)
            {
                return;
            }

            this.contactId = contactApp.contactId;
            this.contactLookup = contactApp.contactLookup;
            this.isFavorite = contactApp.IsFavorite;
        }

        public override void OnClick(View v)
        {
            MainActivity.ContactsService.ViewContact(this.contactId, this.contactLookup);
        }

        /// <summary>
        /// Returns true in every case, so the long press is reported as consumed even when building
        /// or showing the menu throws and the empty catch swallows the error.
        /// </summary>
        public override bool OnLongClick(View v)
        {
            try
            {
                menu = new IconizedMenu(MainActivity, v);
                menu.SetMenuItemClickedEventHandler(delegate (object sender, EventArgs e)
                {
                    // The edit case returns before the refresh below, so only delete, the favorite
                    // changes and unknown item ids reach the ShowContacts call.
                    switch ((sender as PopupMenuItemControl).ItemId)
                    {
                        case Resource.Id.menu_edit_contact:
                            MainActivity.ContactsService.EditContact(contactId, contactLookup);
                            return;
                        case Resource.Id.menu_contact_delete:
                            this.DeleteContact();
                            break;
                        case Resource.Id.menu_favorite_remove:
                            MainActivity.ContactsService.MarkContactAsFavorite(contactLookup, true);
                            break;
                        case Resource.Id.menu_favorite_add:
                            MainActivity.ContactsService.MarkContactAsFavorite(contactLookup, false);
                            break;
                    }
                    // The contacts panel lists the contacts again, so the change shows at once.
                    MainActivity.WindowsTaskBarLayout?.ShowContacts();
                });
                menu.Inflate(Resource.Menu.contact_action_menu);

                // Only one of the two favorite items stays visible. It is chosen by the flag
                // captured at initialization, not by a fresh query.
                if (this.isFavorite)
                {
                    menu.HideMenuItem(Resource.Id.menu_favorite_add);
                }
                else
                {
                    menu.HideMenuItem(Resource.Id.menu_favorite_remove);
                }

                menu.Show();
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// Deletes by lookup key rather than by contactId, and passes the tile's Label to the
        /// service as well.
        /// </summary>
        private void DeleteContact()
        {
            MainActivity.ContactsService.DeleteContact(contactLookup, this.Label);
        }
    }
}
