/*
 * Tests the exception catcher that writes to a dated folder. One test throws and catches an
 * exception whose message is unique, passes it to Error.Catch.Exception, and then expects exactly
 * one file in today's folder to hold that message. The other test feeds the first-chance handler
 * an exception tagged [SelfException] and expects no file to hold its text. Both tests read the
 * folder through DayFolder and Files.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using Xunit;

namespace Cyvanor.Pritenia.Tests
{
    /// <summary>
    /// J3: exceptions are written as JSON files into C:\ErrorCatch\yyyy-MM-dd\ (under Mono with
    /// MONO_IOMAP=all, a "C:" folder in the working directory).
    /// </summary>
    public class ErrorCatchTests
    {
        private static string DayFolder
        {
            // The date is read on each access, so a run that crosses midnight looks in the new
            // day's folder.
            get { return Path.Combine("C:", "ErrorCatch", DateTime.Now.ToString("yyyy-MM-dd")); }
        }

        /// <summary>
        /// A missing folder gives an empty array. The DoesNotContain check then passes, and the
        /// Single lookup fails on "no element" rather than throwing DirectoryNotFoundException.
        /// </summary>
        private static string[] Files()
        {
            return Directory.Exists(DayFolder) ? Directory.GetFiles(DayFolder) : new string[0];
        }

        [Fact]
        public void ExceptionIsWrittenAsJsonIntoTheDayFolder()
        {
            // The Guid keeps the message unique, so files from earlier runs on the same day never
            // match the Single lookup.
            string message = "matter " + Guid.NewGuid() + " could not be filed";

            // The exception is thrown rather than only constructed, so it carries a stack trace
            // when it reaches the catcher.
            try
            {
                throw new InvalidOperationException(message);
            }
            catch (InvalidOperationException ex)
            {
                Error.Catch.Exception(ex);
            }

            var written = Files().Single(f => File.ReadAllText(f).Contains(message));
            // The file name must end in three two-digit groups, a dash, digits and ".txt"; for
            // example, "14-05-09-123.txt" matches.
            Assert.Matches(@"\d\d-\d\d-\d\d-\d+\.txt$", written);
            var text = File.ReadAllText(written);
            Assert.Contains("\"Exception\"", text);
            Assert.Contains("\"Environment\"", text);
        }

        [Fact]
        public void FirstChanceExceptionTaggedSelfExceptionIsNotWritten()
        {
            string message = "[SelfException] own failure " + Guid.NewGuid();

            // The handler is called directly with a null sender, so the exception is never
            // actually thrown here.
            Error.Catch.FirstChanceExceptions(null, new FirstChanceExceptionEventArgs(new Exception(message)));

            Assert.DoesNotContain(Files(), f => File.ReadAllText(f).Contains(message));
        }
    }
}
