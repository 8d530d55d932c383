using System;

namespace LyncPlugin
{
    /// <summary>
    /// Logger used while in Microsoft Lync context
    /// </summary>
    public sealed class Logger
    {
        /// <summary>
        /// Size of tag field in log message
        /// </summary>
        private static int tagSize = 25;

        /// <summary>
        /// Delegate used by the logger
        /// </summary>
        /// <param name="level">Log level (the smaller the worse)
        /// 1 - Error
        /// 2 - Warning
        /// 3 - Info
        /// 4 - Debug
        /// 5 - Trace</param>
        /// <param name="tag">Log tag</param>
        /// <param name="message">Message</param>
        public delegate void Log(int level, string tag, string message);

        /// <summary>
        /// Logged event. Other assemblies can subscribe to this event and
        /// receive log information
        /// </summary>
        public static Log Logged;

        /// <summary>
        /// Trace log
        /// </summary>
        /// <param name="tag">Log tag</param>
        /// <param name="message">Message</param>
        public static void Trace(string tag, string message)
        {
            // The delegate is read twice, so a subscriber removed between the check and the call
            // could make it null; each level method has the same shape.
            if (Logged != null)
            {
                // Lib loader present, log to main logger
                Logged(5, tag, message);
            }
            else
            {
                // Running standalone, use local output
                WriteLine(GetMessage("TRACE  ", tag, message));
            }
        }

        /// <summary>
        /// Debug log
        /// </summary>
        /// <param name="tag">Log tag</param>
        /// <param name="message">Message</param>
        public static void Debug(string tag, string message)
        {
            // Level numbers passed to the host are fixed by the delegate's contract: 4 is Debug.
            if (Logged != null)
            {
                // Lib loader present, log to main logger
                Logged(4, tag, message);
            }
            else
            {
                // Running standalone, use local output
                WriteLine(GetMessage("DEBUG  ", tag, message));
            }
        }

        /// <summary>
        /// Info log
        /// </summary>
        /// <param name="tag">Log tag</param>
        /// <param name="message">Message</param>
        public static void Info(string tag, string message)
        {
            // Level 3 is Info.
            if (Logged != null)
            {
                // Lib loader present, log to main logger
                Logged(3, tag, message);
            }
            else
            {
                // Running standalone, use local output
                WriteLine(GetMessage("INFO   ", tag, message));
            }
        }

        /// <summary>
        /// Warning log
        /// </summary>
        /// <param name="tag">Log tag</param>
        /// <param name="message">Message</param>
        public static void Warn(string tag, string message)
        {
            // Level 2 is Warning.
            if (Logged != null)
            {
                // Lib loader present, log to main logger
                Logged(2, tag, message);
            }
            else
            {
                // Running standalone, use local output
                WriteLine(GetMessage("WARNING", tag, message));
            }
        }

        /// <summary>
        /// Error log
        /// </summary>
        /// <param name="tag">Log tag</param>
        /// <param name="message">Message</param>
        public static void Error(string tag, string message)
        {
            // Level 1 is Error, the most severe level.
            if (Logged != null)
            {
                // Lib loader present, log to main logger
                Logged(1, tag, message);
            }
            else
            {
                // Running standalone, use local output
                WriteLine(GetMessage("ERROR  ", tag, message));
            }
        }

        /// <summary>
        /// Write log line locally. Local output is disabled, the line is
        /// discarded.
        /// </summary>
        /// <param name="line">Log line</param>
        private static void WriteLine(string line)
        {
        }

        /// <summary>
        /// Construct log message
        /// </summary>
        /// <param name="type">Type of log</param>
        /// <param name="tag">Log tag</param>
        /// <param name="message">Message</param>
        /// <returns>Log message</returns>
        private static string GetMessage(string type, string tag, string message)
        {
            // Only the standalone path builds this line, and WriteLine discards it, so the format
            // only matters if local output is turned on.
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " | " + type + " | ";
            // The tag field is padded with spaces to a fixed width of tagSize (25) so the message
            // column lines up, e.g. "Lync.Presence" becomes 13 letters plus 12 spaces.
            char[] chars = new string(' ', tagSize).ToCharArray();
            // Tags longer than tagSize are cut to 25 characters rather than widening the column; a
            // null tag throws here.
            tag.CopyTo(0, chars, 0, (tag.Length > tagSize) ? tagSize : tag.Length);
            return line + (new string(chars)) + " | " + message;
        }
    }
}
