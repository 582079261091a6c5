using System;

namespace Com.TalmeRex.Launcher.WinX.Utility
{
    /// <summary>
    /// Shared helpers of the launcher.
    /// </summary>
    public static partial class BaseUtilities
    {
        /// <summary>
        /// System folder shortcuts keep their StorageMediaType's name as Name; any other name gives
        /// None.
        /// </summary>
        public static StorageMediaType GetStorageMediaType(string name)
        {
            return Enum.TryParse(name, out StorageMediaType storageMediaType) ? storageMediaType : StorageMediaType.None;
        }
    }
}
