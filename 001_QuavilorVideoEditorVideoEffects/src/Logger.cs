using System.Diagnostics;

namespace Quavilor.LoggerService
{
    /// <summary>
    /// Kinds of log entries; the effects name all three.
    /// </summary>
    public enum Category
    {
        Error,
        Exception,
        ERROR,
    }

    /// <summary>
    /// Writes the effects' log entries to the trace listeners, with the category as the trace
    /// category and the calling method, when given, before the message.
    /// </summary>
    public static class Logger
    {
        public static void Log(string message, Category category = Category.Error, string method = null)
        {
            Trace.WriteLine(method == null ? message : method + ": " + message, category.ToString());
        }
    }
}
