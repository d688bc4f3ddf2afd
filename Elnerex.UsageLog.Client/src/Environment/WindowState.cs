namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// State of a MindManager window
    /// </summary>
    public enum WindowState
    {
        Normal,
        Minimized,
        Maximized
    }
}
