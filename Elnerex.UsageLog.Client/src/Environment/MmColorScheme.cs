namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// MindManager color scheme, numbered as the DWORD ColorScheme under HKCU ...\Settings stores it
    /// </summary>
    public enum MmColorScheme
    {
        /// <summary>
        /// Kept when the stored scheme can't be read
        /// </summary>
        Unknown = 0,
        Blue = 1,
        Silver = 2,
        Black = 3
    }
}
