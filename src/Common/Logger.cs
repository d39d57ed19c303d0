namespace Common
{
    /// <summary>
    /// The program's trace log: the trace listeners App.config names (none by default).
    /// </summary>
    public static class Logger
    {
        public static void Trace(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }
    }
}
