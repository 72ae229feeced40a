/*
 * Three log severities, from Info to Error.
 */
namespace Syrenor.Spider.Controls
{
    public enum LogType
    {
        Info,
        Warning,
        Error
    }
}
