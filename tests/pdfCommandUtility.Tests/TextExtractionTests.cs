/*
 * Checks the program's text extraction from the command line against a three-page PDF built by
 * Workspace. Each test runs the executable with a different mix of page, mode and area options and
 * compares the Shift_JIS output files with the expected lines. Coordinates in the expectations are
 * millimetres derived from the points used to place the text.
 */
using System.IO;
using Xunit;

namespace pdfCommandUtility.Tests
{
    /// <summary>テキスト抽出、ユーザーデータファイル、康熙部首の変換。</summary>
    public class TextExtractionTests
    {
        /// <summary>1ページ目は下の行から、右の文字列を先に描く。3ページ目は康熙部首(⼀⼈)を含む。</summary>
        static Workspace Prepare()
        {
            // Page 1 draws L2 first although it sits lowest, so line mode and drawing order give
            // different results.
            var w = new Workspace();
            w.WritePdf("in.pdf",
                new[] { (72.0, 200.0, "L2"), (300.0, 100.0, "L1b"), (72.0, 100.0, "L1a") },
                new[] { (72.0, 100.0, "No.2"), (72.0, 130.0, "second") },
                new[] { (0.0, 12.0, "⼀⼈ 日本") });
            return w;
        }

        [Fact]
        public void LineModeWritesVisualLinesOfFirstPage()
        {
            using (var w = Prepare())
            {
                // Line mode orders by position: top line first, left to right within a line,
                // joined by a space.
                Assert.Equal(0, w.Run("-pf", "in.pdf", "-tef", "out.txt").ExitCode);
                Assert.Equal(new[] { "L1a L1b", "L2" }, w.ReadLines("out.txt"));
            }
        }

        [Fact]
        public void TextModeJoinsStringsInDrawingOrder()
        {
            using (var w = Prepare())
            {
                w.Run("-pf", "in.pdf", "-tef", "out.txt", "-tem", "text");
                // Text mode keeps drawing order and separates strings with a tab.
                Assert.Equal(new[] { "L2\tL1b\tL1a" }, w.ReadLines("out.txt"));
            }
        }

        [Fact]
        public void TextPositionWritesTopLeftCornerInMillimetres()
        {
            using (var w = Prepare())
            {
                w.Run("-pf", "in.pdf", "-tef", "out.txt", "-tem", "textposition");
                // Top-left corner = baseline minus the 12-point font size, converted at 25.4/72 mm
                // per point: L2 at x 72, y 200 gives 25.40 and (200−12)×25.4/72 = 66.32; L1b at x
                // 300 gives 105.83.
                Assert.Equal(new[] { "25.40\t66.32\tL2", "105.83\t31.04\tL1b", "25.40\t31.04\tL1a" }, w.ReadLines("out.txt"));
            }
        }

        [Fact]
        public void AreasKeepStringsWhoseCornerLiesInsideOrOnTheEdge()
        {
            using (var w = Prepare())
            {
                // The expectations fit each set as left, top, width, height in mm: L1b at (105.83,
                // 31.04) lies in 100–120 × 20–40, L2 at (25.40, 66.32) lies in 20–40 × 60–80, and
                // the page-3 string's corner (0, 0) lies on the edge of 0–10.
                w.Run("-pf", "in.pdf", "-tef", "one.txt", "two.txt", "edge.txt", "-tep", "1", "1", "3", "-tem", "text", "text", "text",
                    "-tea", "100 20 20 20", "100 20 20 20 20 60 20 20", "0 0 10 10");
                Assert.Equal(new[] { "L1b" }, w.ReadLines("one.txt"));
                Assert.Equal(new[] { "L2\tL1b" }, w.ReadLines("two.txt"));
                Assert.Equal(new[] { "一人 日本" }, w.ReadLines("edge.txt"));
            }
        }

        [Theory]
        [InlineData("1 2 3")]
        [InlineData("-10 20 30 40")]
        public void AreaThatIsNotSetsOfFourNumbersGivesCode7(string area)
        {
            using (var w = Prepare())
            {
                // The first value has three numbers instead of a multiple of four, and the second
                // contains a negative number; neither run may create the output file.
                Assert.Equal(7, w.Run("-pf", "in.pdf", "-tef", "out.txt", "-tea", area).ExitCode);
                Assert.False(File.Exists(w["out.txt"]));
            }
        }

        [Fact]
        public void MissingPageModeAndAreaValuesAreFilledAndPagesPastTheEndAreSkipped()
        {
            using (var w = Prepare())
            {
                // Only one page, mode and area are given for three files: b.txt gets page 3, c.txt
                // would be page 4, which does not exist, and "second" is left out because its top
                // at 118 pt is 41.63 mm, beyond the 40 mm area.
                Assert.Equal(0, w.Run("-pf", "in.pdf", "-tef", "a.txt", "b.txt", "c.txt", "-tep", "2", "-tem", "text", "-tea", "0 0 300 40").ExitCode);
                Assert.Equal(new[] { "No.2" }, w.ReadLines("a.txt"));
                Assert.Equal(new[] { "一人 日本" }, w.ReadLines("b.txt"));
                Assert.False(File.Exists(w["c.txt"]));
            }
        }

        [Fact]
        public void UserDataFileHoldsPropertiesAndPageTexts()
        {
            using (var w = Prepare())
            {
                // Adds a custom property to in.pdf itself, so the next run reads it back.
                w.Run("-pf", "in.pdf", "-acp", "担当者", "山田");
                // The user-data run writes neither the custom property file nor the extraction
                // file, which is why "dummy" must not exist.
                Assert.Equal(0, w.Run("-pf", "in.pdf", "-ouf", "user.txt", "-ocp", "dummy", "-tef", "dummy").ExitCode);
                Assert.Equal(new[]
                {
                    "FileName\tin.pdf", "CustomProperty", "\t担当者\t山田", "PageCount\t3", "Pages",
                    "\t1", "\t\tText\tL1a L1b[!CrLf]L2[!CrLf]", "\t2", "\t\tText\tNo.2[!CrLf]second[!CrLf]", "\t3", "\t\tText\t一人 日本[!CrLf]",
                }, w.ReadLines("user.txt"));
                Assert.False(File.Exists(w["dummy"]));

                // Only the listed pages appear, and the page in text mode shows its tab as [!Tab]
                // rather than line breaks as [!CrLf].
                w.Run("-pf", "in.pdf", "-ouf", "user.txt", "-tef", "dummy", "-tep", "1", "2", "-tem", "line", "text");
                Assert.Equal(new[]
                {
                    "FileName\tin.pdf", "PageCount\t3", "Pages", "\t1", "\t\tText\tL1a L1b[!CrLf]L2[!CrLf]", "\t2", "\t\tText\tNo.2[!Tab]second",
                }, w.ReadLines("user.txt"));
            }
        }

        [Fact]
        public void KangxiConversionCanBeTurnedOff()
        {
            using (var w = Prepare())
            {
                w.Run("-pf", "in.pdf", "-tef", "on.txt", "-tep", "3", "-kangxitocjk", "on");
                Assert.Equal(new[] { "一人 日本" }, w.ReadLines("on.txt"));
                w.Run("-pf", "in.pdf", "-tef", "off.txt", "-tep", "3", "-kangxitocjk", "off");
                // With conversion off, the Kangxi radicals are not replaced by the unified
                // ideographs 一人.
                Assert.DoesNotContain("一人", File.ReadAllText(w["off.txt"], Workspace.ShiftJis));
            }
        }
    }
}
