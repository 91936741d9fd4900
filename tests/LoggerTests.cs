/*
 * Checks Logger against a temporary file: dropping lines below its level, the unprefixed debug
 * form, and appending to the file versus starting it afresh at the byte limit. Each test builds
 * its loggers on m_path and then reads the whole file back.
 */
using System;
using System.IO;
using MiritiaCommonFunctions;
using Xunit;

namespace PrivaVan.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test writes to its own temporary file
    /// and Dispose deletes it afterwards.
    /// </summary>
    public class LoggerTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates the file empty, so the first Log call finds it there and
        /// appends, since 0 plus the line's bytes is within the limit.
        /// </summary>
        private readonly string m_path = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(m_path);
        }

        [Fact]
        public void LinesBelowTheLevelAreDropped()
        {
            Logger logger = new Logger(m_path, Logger.Level.WARN, 100000);

            logger.LogDebug("debug");
            logger.LogInfo("info");
            logger.LogWarn("warn");
            logger.LogError("error");
            logger.LogFatal("fatal");

            string[] lines = File.ReadAllLines(m_path);
            // Debug and info are lighter than WARN and are dropped, which leaves WARN, ERROR and
            // FATAL at indexes 0, 1 and 2.
            Assert.Equal(3, lines.Length);
            Assert.EndsWith(" WARN warn", lines[0]);
            Assert.EndsWith(" FATAL fatal", lines[2]);
        }

        [Fact]
        public void DebugWithoutPrefixWritesTheTextAlone()
        {
            Logger logger = new Logger(m_path, Logger.Level.DEBUG, 100000);

            logger.LogDebug("Company A", false);
            logger.LogDebug("Company B");

            string[] lines = File.ReadAllLines(m_path);
            Assert.Equal("Company A", lines[0]);
            // The prefix is the time in yyyy-MM-dd HH:mm:ss, a space, the level's enum name and a
            // space.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d DEBUG Company B$", lines[1]);
        }

        [Fact]
        public void FileIsAppendedToAndStartedAfreshAtTheLimit()
        {
            // A second Logger on the same path keeps this line, because the size check reads the
            // file's length from disk rather than anything held by a logger instance.
            new Logger(m_path, Logger.Level.DEBUG, 60).LogDebug("first", false);
            Logger logger = new Logger(m_path, Logger.Level.DEBUG, 60);

            // "first" plus a newline is 6 or 7 bytes and "second" plus a newline is 7 or 8, so at
            // most 15 bytes, well within 60, and the line is appended.
            logger.LogDebug("second", false);
            Assert.Equal(new[] { "first", "second" }, File.ReadAllLines(m_path));

            // Fifty x's plus a newline is 51 or 52 bytes, and adding it to the file's 13 to 15
            // bytes gives more than 60, so the file is overwritten and holds this line alone.
            logger.LogDebug(new string('x', 50), false);
            Assert.Equal(new[] { new string('x', 50) }, File.ReadAllLines(m_path));
            Assert.True(new FileInfo(m_path).Length <= 60);
        }
    }
}
