/*
 * Appends lines to a log file: the date and time, the level's name and the text. Lines below the
 * logger's level are dropped. The file is kept from one run to the next and is started afresh
 * when the next line would make it larger than the given number of bytes.
 */
using System;
using System.IO;
using System.Text;

namespace MiritiaCommonFunctions
{
    public class Logger
    {
        /// <summary>
        /// Levels in order of weight; a logger writes its own level and the heavier ones.
        /// </summary>
        public enum Level { DEBUG, INFO, WARN, ERROR, FATAL }

        private readonly string m_path;
        private readonly Level m_level;
        private readonly int m_maxBytes;

        public Logger(string path, Level level, int maxBytes)
        {
            m_path = path;
            m_level = level;
            m_maxBytes = maxBytes;
        }

        public void LogDebug(string text) { Log(Level.DEBUG, text, true); }

        /// <summary>
        /// With bPrefix false the text is written alone, without date, time and level.
        /// </summary>
        public void LogDebug(string text, bool bPrefix) { Log(Level.DEBUG, text, bPrefix); }

        public void LogInfo(string text) { Log(Level.INFO, text, true); }

        public void LogWarn(string text) { Log(Level.WARN, text, true); }

        public void LogError(string text) { Log(Level.ERROR, text, true); }

        public void LogFatal(string text) { Log(Level.FATAL, text, true); }

        private void Log(Level level, string text, bool bPrefix)
        {
            if (level < m_level)
                return;
            string line = (bPrefix ? string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} ", DateTime.Now, level) : "")
                + text + Environment.NewLine;
            // A missing file is created; a file that the line would take past the limit is
            // overwritten.
            FileInfo file = new FileInfo(m_path);
            bool bAppend = file.Exists && file.Length + Encoding.UTF8.GetByteCount(line) <= m_maxBytes;
            using (StreamWriter writer = new StreamWriter(m_path, bAppend))
            {
                writer.Write(line);
            }
        }
    }
}
