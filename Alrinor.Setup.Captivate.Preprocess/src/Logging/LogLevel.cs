/*
 * Severity levels whose names appear as written in each log entry.
 */
namespace Alrinor.Setup.Captivate.Preprocess.Logging
{
    internal enum LogLevel
    {
        Info,
        Warning,
        Error,
    }
}
