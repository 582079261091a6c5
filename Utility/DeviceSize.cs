namespace Com.TalmeRex.Launcher.WinX.Utility
{
    /// <summary>
    /// The screen-size class of this device: its number (Resource.Integer.deviceSize) keys the
    /// per-screen caches and settings, its name (Resource.Array.deviceSize_names at that number)
    /// is what the About page shows.
    /// </summary>
    public readonly struct DeviceSize
    {
        private readonly int value;
        private readonly string name;

        public DeviceSize(int value, string name)
        {
            this.value = value;
            this.name = name;
        }

        public static implicit operator int(DeviceSize deviceSize) => deviceSize.value;

        public static implicit operator string(DeviceSize deviceSize) => deviceSize.name;
    }
}
