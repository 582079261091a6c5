/*
 * Holds every per-app label and icon-pack override in one dictionary, keyed by a string built from
 * an app's package name and name. Every keyed lookup and edit goes through CreateKey. The add
 * calls create an entry or update the one already there. The remove calls clear one field and drop
 * the entry once neither a label nor an icon pack name is left. The grouping method inverts the
 * map by icon pack so that callers can handle the entries pack by pack.
 */
using Android.Graphics;
using Com.TalmeRex.Launcher.WinX.Services;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Com.TalmeRex.Launcher.WinX.Data.App
{
    public class AppsCustomMetadata
    {
        [JsonProperty("appCustomMetadataDictionary")]
        public Dictionary<string, AppCustomMetadata> AppCustomMetadataDictionary { get; set; }

        /// <summary>
        /// Each read builds a fresh instance with an empty dictionary, so callers never share one
        /// default. The dictionary must not be null, because every method below indexes it
        /// directly.
        /// </summary>
        [JsonIgnore]
        public static AppsCustomMetadata Default => new AppsCustomMetadata { AppCustomMetadataDictionary = new Dictionary<string, AppCustomMetadata>() };

        /// <summary>
        /// Returns the stored entry for the app's key, or null when there is none; this gives the
        /// same result as GetAppCustomMetadata.
        /// </summary>
        public AppCustomMetadata FindMetaData(IAppUniqueInfo appUniqueInfo)
        {
            var key = CreateKey(appUniqueInfo);
            if (AppCustomMetadataDictionary.ContainsKey(key))
            {
                return AppCustomMetadataDictionary[key];
            }
            return null;
        }

        /// <summary>
        /// Inverts the map into icon pack name to list of entries. Entries whose pack name is null,
        /// empty or whitespace are left out. When skipIfBitmapExists is true, entries already
        /// holding a bitmap are skipped as well. Example: entries A and B on pack P and entry C on
        /// pack Q give P with A and B, and Q with C. If B already has a bitmap and the flag is
        /// true, the result is P with A, and Q with C. Order within each list follows the
        /// dictionary's enumeration order.
        /// </summary>
        public Dictionary<string, List<AppCustomMetadata>> RegroupAppsCustomMetadataPivotOnIconPackPackage(bool skipIfBitmapExists)
        {
            var regroupedDictionary = new Dictionary<string, List<AppCustomMetadata>>();
            foreach (var appCustomMetadata in AppCustomMetadataDictionary.Values)
            {
                if (!string.IsNullOrWhiteSpace(appCustomMetadata.IconPackPackageName))
                {
                    // This is checked only after the pack name test, so a skipped entry is one
                    // that has both a pack and a bitmap.
                    if (skipIfBitmapExists && appCustomMetadata.IconBitmap != null)
                    {
                        continue;
                    }

                    // The first entry for a pack starts a new list, and later entries for that
                    // pack are appended to it.
                    if (regroupedDictionary.ContainsKey(appCustomMetadata.IconPackPackageName))
                    {
                        regroupedDictionary[appCustomMetadata.IconPackPackageName].Add(appCustomMetadata);
                    }
                    else
                    {
                        var appCustomMetadataList = new List<AppCustomMetadata>
                        {
                            appCustomMetadata
                        };

                        regroupedDictionary.Add(appCustomMetadata.IconPackPackageName, appCustomMetadataList);
                    }
                }
            }

            return regroupedDictionary;
        }

        /// <summary>
        /// Builds the key through IconPackService.CreateKeyForDictionary from package name and
        /// name, so any change to that helper's output leaves entries saved under the old keys
        /// unfound. A null identity yields string.Empty instead of throwing.
        /// </summary>
        private string CreateKey(IAppUniqueInfo appUniqueInfo)
        {
            if (appUniqueInfo == null)
            {
                return string.Empty;
            }

            return IconPackService.CreateKeyForDictionary(appUniqueInfo.PackageName, appUniqueInfo.Name);
        }

        /// <summary>
        /// Records an icon pack choice. On an existing entry, the pack name, activity info and
        /// bitmap are replaced together only when the pack differs or equals the fixed string
        /// compared below; the label is never touched. Example: an entry on pack P with bitmap B1
        /// keeps B1 when called with P and B2, but stores Q and B2 when called with Q and B2. With
        /// no entry, a new one is created that has no label.
        /// </summary>
        public void AddIconPack(IAppUniqueInfo appUniqueInfo, Android.Content.PM.LauncherActivityInfo launcherActivityInfo, string iconPackPackageName, Bitmap newBitmap)
        {
            var key = CreateKey(appUniqueInfo);
            if (AppCustomMetadataDictionary.ContainsKey(key))
            {
                var existingAppCustomMetadata = AppCustomMetadataDictionary[key];
                if (existingAppCustomMetadata.IconPackPackageName != iconPackPackageName || iconPackPackageName == "Unknown.D4582FC2-293E-47E7-820D-F7852EE6D1C0")
                {
                    existingAppCustomMetadata.IconPackPackageName = iconPackPackageName;
                    existingAppCustomMetadata.LauncherActivityInfo = launcherActivityInfo;
                    existingAppCustomMetadata.IconBitmap = newBitmap;
                }
            }
            else
            {
                var appCustomMetadata = new AppCustomMetadata
                {
                    PackageName = appUniqueInfo.PackageName,
                    Name = appUniqueInfo.Name,
                    LauncherActivityInfo = launcherActivityInfo,
                    IconPackPackageName = iconPackPackageName,
                    IconBitmap = newBitmap
                };
                AppCustomMetadataDictionary.Add(key, appCustomMetadata);
            }
        }

        /// <summary>
        /// Returns the custom label when an entry exists and its Label is non-empty, and otherwise
        /// falls back to originalLabel. An entry that holds only an icon pack therefore never hides
        /// the app's own label.
        /// </summary>
        public string GetLabel(IAppUniqueInfo appUniqueInfo, string originalLabel)
        {
            var key = CreateKey(appUniqueInfo);
            if (AppCustomMetadataDictionary.ContainsKey(key))
            {
                var existingAppCustomMetadata = AppCustomMetadataDictionary[key];
                if (!string.IsNullOrEmpty(existingAppCustomMetadata.Label))
                {
                    return existingAppCustomMetadata.Label;
                }

                return originalLabel;
            }
            return originalLabel;
        }

        /// <summary>
        /// Same lookup as FindMetaData: the entry for the app's key, or null.
        /// </summary>
        public AppCustomMetadata GetAppCustomMetadata(IAppUniqueInfo appUniqueInfo)
        {
            var key = CreateKey(appUniqueInfo);
            if (AppCustomMetadataDictionary.ContainsKey(key))
            {
                return AppCustomMetadataDictionary[key];
            }

            return null;
        }

        /// <summary>
        /// Returns null both when no entry exists and when RemoveIconPack has cleared the pack on
        /// an entry still kept for its label.
        /// </summary>
        public string GetIconPackPackageName(IAppUniqueInfo appUniqueInfo)
        {
            var key = CreateKey(appUniqueInfo);
            if (AppCustomMetadataDictionary.ContainsKey(key))
            {
                return AppCustomMetadataDictionary[key].IconPackPackageName;
            }
            return null;
        }

        /// <summary>
        /// Returns the bitmap stored by AddIconPack, or null when there is no entry or no bitmap
        /// was stored.
        /// </summary>
        public Bitmap GetDrawable(IAppUniqueInfo appUniqueInfo)
        {
            var key = CreateKey(appUniqueInfo);
            if (AppCustomMetadataDictionary.ContainsKey(key))
            {
                return AppCustomMetadataDictionary[key].IconBitmap;
            }
            return null;
        }

        /// <summary>
        /// Sets a custom label. On an existing entry, launcherActivityInfo must not be null,
        /// because its Label is read. A new entry holds only the label and activity info, with no
        /// pack name.
        /// </summary>
        public void AddLabel(IAppUniqueInfo appUniqueInfo, Android.Content.PM.LauncherActivityInfo launcherActivityInfo, string label)
        {
            var key = CreateKey(appUniqueInfo);
            if (AppCustomMetadataDictionary.ContainsKey(key))
            {
                // Setting the label back to the app's own label removes the whole entry, icon pack
                // fields included. Example: for an app labelled Mail whose entry holds Post,
                // calling with Mail removes the entry, while calling with Letters stores Letters.
                if (launcherActivityInfo.Label == label)
                {
                    AppCustomMetadataDictionary.Remove(key);
                }
                else
                {
                    var existingAppCustomMetadata = AppCustomMetadataDictionary[key];
                    existingAppCustomMetadata.Label = label;
                    existingAppCustomMetadata.LauncherActivityInfo = launcherActivityInfo;
                }
            }
            else
            {
                var appCustomMetadata = new AppCustomMetadata
                {
                    PackageName = appUniqueInfo.PackageName,
                    Name = appUniqueInfo.Name,
                    Label = label,
                    LauncherActivityInfo = launcherActivityInfo
                };
                AppCustomMetadataDictionary.Add(key, appCustomMetadata);
            }
        }

        /// <summary>
        /// Clears the pack name but keeps the entry while it still has a label. An entry left with
        /// neither a label nor a pack name is removed.
        /// </summary>
        internal void RemoveIconPack(IAppUniqueInfo appUniqueInfo)
        {
            var key = CreateKey(appUniqueInfo);
            if (AppCustomMetadataDictionary.ContainsKey(key))
            {
                // We shouldn't remove in this application because when an update request comes on next app launch, lookup won't be able to find. 
                // And it will wrongly assume that this is a first time app.
                var existingAppCustomMetadata = AppCustomMetadataDictionary[key];
                existingAppCustomMetadata.IconPackPackageName = null;

                if (string.IsNullOrEmpty(existingAppCustomMetadata.Label))
                {
                    AppCustomMetadataDictionary.Remove(key);
                }
            }
        }

        /// <summary>
        /// Mirror of RemoveIconPack: clears the label and removes the entry only when no pack name
        /// remains, so a pack choice survives the label's removal.
        /// </summary>
        internal void RemoveLabel(IAppUniqueInfo appUniqueInfo)
        {
            var key = CreateKey(appUniqueInfo);
            if (AppCustomMetadataDictionary.ContainsKey(key))
            {
                var existingAppCustomMetadata = AppCustomMetadataDictionary[key];
                existingAppCustomMetadata.Label = null;
                if (string.IsNullOrEmpty(existingAppCustomMetadata.IconPackPackageName))
                {
                    AppCustomMetadataDictionary.Remove(key);
                }
            }
        }
        /// <summary>
        /// Updates the activity info on an existing entry only; an app with no entry is ignored and
        /// not added. It takes the concrete AppUniqueInfo rather than the interface.
        /// </summary>
        internal void SetLauncherActivityInfo(AppUniqueInfo appUniqueInfo, Android.Content.PM.LauncherActivityInfo launcherActivityInfo)
        {
            var key = CreateKey(appUniqueInfo);
            if (AppCustomMetadataDictionary.ContainsKey(key))
            {
                var existingAppCustomMetadata = AppCustomMetadataDictionary[key];
                existingAppCustomMetadata.LauncherActivityInfo = launcherActivityInfo;
            }
        }
    }
}
