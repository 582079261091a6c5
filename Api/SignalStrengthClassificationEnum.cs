namespace Com.TalmeRex.Launcher.WinX.Api
{
    /// <summary>
    /// Cell signal buckets, in the order of the platform's signal level (0 to 4).
    /// </summary>
    public enum SignalStrengthClassificationEnum
    {
        NoneOrUnknown,
        Poor,
        Moderate,
        Good,
        GreatSignal,
        ExcellentSignal
    }
}
