/*
 * Wraps the device's contacts provider for the launcher, with every call going through the
 * activity given to the constructor: queries and updates use its ContentResolver, and opening a
 * contact goes through its TryStartActivity. Each public method catches every exception and logs
 * it under TAG, so callers never see a throw. Reads then fall back to an empty list or null, and
 * the favourite and delete changes also show the action-failed toast. The activity reference is
 * kept until Dispose sets it to null.
 */
using Android.Content;
using Android.Database;
using Android.Graphics.Drawables;
using Android.Provider;
using Android.Util;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;
using System.Collections.Generic;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// The device's contacts, read and changed through the ContactsContract provider: the list
    /// for the contacts panel (all or favourites), contact photos, and the view, edit, favourite
    /// and delete actions of a contact tile. Without the contacts permission the list is empty
    /// and the changes do nothing.
    /// </summary>
    public class ContactsService : IDisposable
    {
        #region Variables
        private static readonly string TAG = "TalmeRexWinX_" + typeof(ContactsService).Name;

        // Column names of ContactsContract.Contacts.
        private const string IdColumn = "_id";
        /// <summary>
        /// The lookup key is what MarkContactAsFavorite and DeleteContact use to find a contact,
        /// and GetContacts also stores it as the tile's PackageName.
        /// </summary>
        private const string LookupKeyColumn = "lookup";
        private const string DisplayNameColumn = "display_name";
        private const string StarredColumn = "starred";
        private const string PhotoThumbnailUriColumn = "photo_thumb_uri";

        /// <summary>
        /// Set by the constructor and read on every call; Dispose sets it to null.
        /// </summary>
        private MainActivityBase mainActivity;
        private bool disposedValue;
        #endregion

        #region Constructors
        public ContactsService(MainActivityBase mainActivity)
        {
            this.mainActivity = mainActivity;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Contacts sorted by name, all of them or only the starred ones.
        /// </summary>
        public List<ContactApp> GetContacts(ContactsDisplayFlag contactsDisplayFlag)
        {
            var contacts = new List<ContactApp>();
            try
            {
                string[] projection = { IdColumn, LookupKeyColumn, DisplayNameColumn, StarredColumn, PhotoThumbnailUriColumn };
                // With Favorite the query becomes "starred = ?" with the argument "1", so only
                // starred contacts come back; any other flag passes null for both and returns
                // every contact.
                string selection = contactsDisplayFlag == ContactsDisplayFlag.Favorite ? StarredColumn + " = ?" : null;
                string[] selectionArgs = contactsDisplayFlag == ContactsDisplayFlag.Favorite ? new[] { "1" } : null;

                // Rows arrive sorted by display_name ascending, so the list needs no sorting
                // afterwards, and the using block disposes the cursor on every path.
                using (ICursor cursor = mainActivity.ContentResolver.Query(ContactsContract.Contacts.ContentUri, projection, selection, selectionArgs, DisplayNameColumn + " ASC"))
                {
                    // A null cursor gives an empty list rather than an error.
                    if (cursor == null)
                    {
                        return contacts;
                    }

                    while (cursor.MoveToNext())
                    {
                        long contactId = cursor.GetLong(cursor.GetColumnIndex(IdColumn));
                        string lookupKey = cursor.GetString(cursor.GetColumnIndex(LookupKeyColumn));
                        // IsFavorite is true only when starred reads exactly 1, and UriString
                        // stays null for a contact without a thumbnail.
                        contacts.Add(new ContactApp()
                        {
                            contactId = contactId,
                            contactLookup = lookupKey,
                            PackageName = lookupKey,
                            Label = cursor.GetString(cursor.GetColumnIndex(DisplayNameColumn)),
                            IsFavorite = cursor.GetInt(cursor.GetColumnIndex(StarredColumn)) == 1,
                            UriString = cursor.GetString(cursor.GetColumnIndex(PhotoThumbnailUriColumn)),
                            AppType = AppType.Special,
                        });
                    }
                    cursor.Close();
                }
            }
            catch (Exception exception)
            {
                // A failure partway through keeps the contacts already added, so the caller may
                // get a partial list rather than an empty one.
                Log.Error(TAG, $"GetContacts. Exception: {exception}");
            }
            return contacts;
        }

        /// <summary>
        /// The contact's photo thumbnail; null when it cannot be read.
        /// </summary>
        public Drawable GetThumbnailDrawable(string uriString)
        {
            try
            {
                // The URI string is usually the UriString stored by GetContacts. A null stream and
                // any exception both give null, so callers need a fallback image.
                using (var stream = mainActivity.ContentResolver.OpenInputStream(Android.Net.Uri.Parse(uriString)))
                {
                    return stream == null ? null : Drawable.CreateFromStream(stream, uriString);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"GetThumbnailDrawable. Exception: {exception}");
                return null;
            }
        }

        /// <summary>
        /// Opens the contact in the contacts app.
        /// </summary>
        public void ViewContact(long contactId, string lookupKey)
        {
            try
            {
                // The lookup URI is built from both the id and the lookup key.
                var intent = new Intent(Intent.ActionView, ContactsContract.Contacts.GetLookupUri(contactId, lookupKey));
                intent.AddFlags(ActivityFlags.NewTask);
                mainActivity.TryStartActivity(intent, Resource.String.errorMessage_actionFailed, "ViewContact");
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"ViewContact. Exception: {exception}");
            }
        }

        /// <summary>
        /// Opens the contacts app's editor for the contact.
        /// </summary>
        public void EditContact(long contactId, string lookupKey)
        {
            try
            {
                var intent = new Intent(Intent.ActionEdit, ContactsContract.Contacts.GetLookupUri(contactId, lookupKey));
                // Returns to the launcher once the edit is saved.
                intent.PutExtra("finishActivityOnSaveCompleted", true);
                intent.AddFlags(ActivityFlags.NewTask);
                mainActivity.TryStartActivity(intent, Resource.String.errorMessage_actionFailed, "EditContact");
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"EditContact. Exception: {exception}");
            }
        }

        /// <summary>
        /// Toggles the contact's star: isFavorite is the state it has now, so true removes it
        /// from the favourites and false adds it.
        /// </summary>
        public void MarkContactAsFavorite(string lookupKey, bool isFavorite)
        {
            try
            {
                var values = new ContentValues();
                // The value written is the opposite of the state passed in. For example,
                // isFavorite = true writes starred = 0 and isFavorite = false writes 1.
                values.Put(StarredColumn, isFavorite ? 0 : 1);
                // Every Contacts row whose lookup equals the key is updated. If no row matches, no
                // toast is shown, unlike DeleteContact.
                mainActivity.ContentResolver.Update(ContactsContract.Contacts.ContentUri, values, LookupKeyColumn + " = ?", new[] { lookupKey });
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"MarkContactAsFavorite. Exception: {exception}");
                BaseUtilities.ShowToast(mainActivity, Resource.String.errorMessage_actionFailed);
            }
        }

        /// <summary>
        /// Deletes the contact from the device.
        /// </summary>
        public void DeleteContact(string lookupKey, string label)
        {
            try
            {
                // The URI is ContentLookupUri with the lookup key appended as its last path
                // segment.
                var uri = Android.Net.Uri.WithAppendedPath(ContactsContract.Contacts.ContentLookupUri, lookupKey);
                int deleted = mainActivity.ContentResolver.Delete(uri, null, null);
                // The contact's label only goes into the log line and plays no part in the delete
                // itself.
                Log.Info(TAG, $"DeleteContact. '{label}': {deleted} deleted.");
                // A zero count means no contact matched the key, and the user sees the same toast
                // as for an exception.
                if (deleted == 0)
                {
                    BaseUtilities.ShowToast(mainActivity, Resource.String.errorMessage_actionFailed);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"DeleteContact. Exception: {exception}");
                BaseUtilities.ShowToast(mainActivity, Resource.String.errorMessage_actionFailed);
            }
        }
        #endregion

        #region Dispose
        protected virtual void Dispose(bool disposing)
        {
            // disposedValue turns a second Dispose into a no-op.
            if (!disposedValue)
            {
                // Only a call with disposing true drops the activity reference, so that later
                // provider calls stop reaching the activity.
                if (disposing)
                {
                    mainActivity = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already done the cleanup, so the finalizer is suppressed.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
