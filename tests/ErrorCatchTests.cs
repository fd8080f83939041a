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
            get { return Path.Combine("C:", "ErrorCatch", DateTime.Now.ToString("yyyy-MM-dd")); }
        }

        private static string[] Files()
        {
            return Directory.Exists(DayFolder) ? Directory.GetFiles(DayFolder) : new string[0];
        }

        [Fact]
        public void ExceptionIsWrittenAsJsonIntoTheDayFolder()
        {
            var before = Files();

            Error.Catch.Exception(new InvalidOperationException("matter 1001 could not be filed"));

            var written = Files().Except(before).Single();
            Assert.Matches(@"\d\d-\d\d-\d\d-\d+\.txt$", written);
            var text = File.ReadAllText(written);
            Assert.Contains("\"Exception\"", text);
            Assert.Contains("matter 1001 could not be filed", text);
            Assert.Contains("\"Environment\"", text);
        }

        [Fact]
        public void FirstChanceExceptionTaggedSelfExceptionIsNotWritten()
        {
            var before = Files();

            Error.Catch.FirstChanceExceptions(null, new FirstChanceExceptionEventArgs(new Exception("[SelfException] own failure")));

            Assert.Empty(Files().Except(before));
        }
    }
}
