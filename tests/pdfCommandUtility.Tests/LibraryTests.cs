/*
 * These unit tests fix the observable rules of the Library helpers that the jobs depend on. Each
 * test calls the helpers directly with small inputs and asserts exact results. The lock test also
 * uses a Workspace as a temporary folder. Most cases are chosen to pin a boundary: where a
 * wildcard match is anchored, where a range stops, which tokens end a variable-length switch, and
 * how timing tolerances bound retries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Library;
using Xunit;

namespace pdfCommandUtility.Tests
{
    /// <summary>Library の部品と、ジョブが拠り所にする規則。</summary>
    public class LibraryTests
    {
        [Fact]
        public void LockBlocksSecondHolderUntilDisposed()
        {
            using (var w = new Workspace())
            {
                // The test does not create the "sub" folder itself.
                var fileName = w["sub/.lock"];
                var first = new Standard.Lock(fileName);
                var second = Task.Run(() => new Standard.Lock(fileName));
                // After 600 ms the second holder must still be waiting, so acquiring a held lock
                // blocks instead of failing.
                Assert.False(second.Wait(600));
                first.Dispose();
                // Once the first holder disposes, the waiting acquisition must finish within 5
                // seconds.
                Assert.True(second.Wait(5000));
                second.Result.Dispose();
                // Disposing the last holder is expected to leave no lock file behind.
                Assert.False(File.Exists(fileName));
            }
        }

        [Fact]
        public void ManageStandardInputOutputEncodingReplacesAndRestoresRedirectedOutput()
        {
            // This assertion makes the test depend on stdout being redirected. Without redirection
            // the test stops here, before the manager is exercised.
            Assert.True(Console.IsOutputRedirected);
            var original = Console.Out;
            using (var manager = new Standard.ManageStandardInputOutputEncoding(stdoutEncoding: Encoding.Unicode, outputLineFeed: true))
            {
                Assert.Equal(Encoding.Unicode, manager.OutputEncoding);
                Assert.NotSame(original, Console.Out);
                // outputLineFeed: true is expected to switch the replaced writer to a bare "\n"
                // newline.
                Assert.Equal("\n", Console.Out.NewLine);
            }
            // Disposing the manager must put back the very same writer object.
            Assert.Same(original, Console.Out);
        }

        [Fact]
        public void MatchFileNameTreatsOnlyStarAndQuestionAsWildcards()
        {
            var match = new Standard.MatchFileName(new[] { "*.pdf", "a?c.txt" });
            // Matching ignores case, because "Target.PDF" matches "*.pdf".
            Assert.True(match.IsMatch("Target.PDF"));
            Assert.True(match.IsMatch("abc.txt"));
            // The next four cases show that matching is anchored at both ends, that '.' is literal
            // and that '?' stands for exactly one character. An empty pattern list matches
            // nothing.
            Assert.False(match.IsMatch("Target.pdf.bak"));
            Assert.False(match.IsMatch("xabc.txt"));
            Assert.False(match.IsMatch("abctxt"));
            Assert.False(match.IsMatch("ac.txt"));
            Assert.False(new Standard.MatchFileName().IsMatch("a.pdf"));
        }

        [Fact]
        public void ReversedRangeAndReversedWalkBackwards()
        {
            Assert.Equal(new[] { 4, 3, 2, 1, 0 }, Standard.ReversedRange(5));
            // Given start 0, stop 5 or 6 and step 2, the values 0, 2, 4 are yielded from last to
            // first. An exclusive stop of 6 adds nothing.
            Assert.Equal(new[] { 4, 2, 0 }, Standard.ReversedRange(0, 5, 2));
            Assert.Equal(new[] { 4, 2, 0 }, Standard.ReversedRange(0, 6, 2));
            Assert.Equal(new[] { 3, 2, 1 }, Standard.Reversed(new[] { 1, 2, 3 }));
        }

        [Fact]
        public void IsNullOrEmptyAndWhiteSpaceCountOnlyNullAndStrings()
        {
            Assert.True(Standard.IsNullOrEmpty(null));
            Assert.True(Standard.IsNullOrEmpty(""));
            Assert.False(Standard.IsNullOrEmpty(" "));
            Assert.True(Standard.IsNullOrWhiteSpace(" \t"));
            // A non-string value such as 0 counts as neither empty nor white space.
            Assert.False(Standard.IsNullOrWhiteSpace(0));
        }

        [Fact]
        public void ParseArgsCountsValuesAndRecordsUnknownSwitches()
        {
            var excluded = new List<string>();
            var specifications = new Dictionary<string, int> { { "o", 1 }, { "v", int.MaxValue }, { "f", 0 } };
            // "-O" maps to "o" regardless of case and takes one value, even the dash-led "-x".
            // "plain" goes under "". "-v" takes the unquoted "a b" and the unknown "-y", and stops
            // at the known "-f", which takes no values. The trailing "-o" with no value leaves
            // map["o"] as {"-x"}.
            var map = Standard.ParseArgs(new[] { "-O", "-x", "plain", "-v", "'a b'", "-y", "-f", "-o" }, specifications, excluded);
            Assert.Equal(new[] { "-x" }, map["o"]);
            Assert.Equal(new[] { "plain" }, map[""]);
            Assert.Equal(new[] { "a b", "-y" }, map["v"]);
            Assert.Empty(map["f"]);
            Assert.Empty(excluded);

            // With detection on, unknown switches are recorded without their dash, both before any
            // known switch ("-y") and inside a varargs list ("-z").
            Standard.ParseArgs(new[] { "-y", "-v", "-z" }, specifications, excluded, detectInvalidSwitchesForVarargs: true);
            Assert.Equal(new[] { "y", "z" }, excluded);

            // Without specifications, "-a" still takes the quoted value "'1'" and unquotes it.
            // "--" ends switch parsing, so the rest goes verbatim under "", quotes included.
            var free = Standard.ParseArgs(new[] { "-a", "'1'", "--", "-b", "'2'" });
            Assert.Equal(new[] { "1" }, free["a"]);
            Assert.Equal(new[] { "-b", "'2'" }, free[""]);
        }

        [Fact]
        public void RetryGivesUpAfterTimeoutAndStopsOnCancel()
        {
            var calls = 0;
            var watch = Stopwatch.StartNew();
            // With a 600 ms limit and a 100 ms interval, the ranges allow for scheduler slack: 550
            // to 3000 ms elapsed and 2 to 7 calls.
            Assert.False(Standard.Retry(() => { ++calls; return false; }, 600, 100));
            Assert.InRange(watch.ElapsedMilliseconds, 550, 3000);
            Assert.InRange(calls, 2, 7);

            calls = 0;
            // The cancel predicate becomes true after the second call, so retrying stops with
            // exactly two calls and returns false.
            Assert.False(Standard.Retry(() => { ++calls; return false; }, () => calls == 2));
            Assert.Equal(2, calls);
            // calls continues from 2: the third call gives false and the fourth gives true, so
            // Retry returns true.
            Assert.True(Standard.Retry(() => ++calls == 4, 5000, 10));
        }

        [Fact]
        public void PathCombineJoinsWithBackslashAndDropsEmptyParts()
        {
            // The trailing backslash of the first part and the leading '/' of the second collapse
            // into one backslash.
            Assert.Equal(@"C:\a\b", Library.IO.Path.Combine(@"C:\a\", "/b"));
            // An empty middle part adds no extra separator.
            Assert.Equal(@"\root\x.pdf", Library.IO.Path.Combine(@"\root", "", @"x.pdf"));
            Assert.Equal("new_1.pdf", Library.IO.Path.Combine("", "new_1.pdf"));
        }
    }
}
