/*
 * These end-to-end tests run the program in a Workspace and check what a user sees: help text,
 * exit codes with the result file named by -z, custom property edits, cleanup of temporary files,
 * and the debug log. Each test prepares its input PDFs in the workspace, runs the program and then
 * inspects files, properties or output.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace pdfCommandUtility.Tests
{
    /// <summary>ヘルプ、終了コードと結果ファイル、カスタムプロパティ、一時ファイル削除、デバッグログ。</summary>
    public class PropertyAndResultTests
    {
        [Fact]
        public void HelpAndExitCodeListArePrinted()
        {
            using (var w = new Workspace())
            {
                // Running with no arguments prints the usage text.
                Assert.Contains("使い方", w.Run().Output);
                Assert.Contains("-pnp \"ページ分割ページ\" ...", w.Run("-?").Output);
                // -ec prints only the exit-code list, without the usage text.
                var codes = w.Run("-ec").Output;
                Assert.Contains("終了コードと結果ファイルに出力されるエラーメッセージ", codes);
                Assert.DoesNotContain("使い方", codes);
            }
        }

        /// <summary>
        /// Each row gives the expected code, the expected message and the arguments, and the last
        /// argument is always the result file name. For example, "-tep 0" must exit with 5 and
        /// write "5" followed by the message.
        /// </summary>
        [Theory]
        [InlineData(3, "PDFファイルが指定されていません。", "-z", "r.txt")]
        [InlineData(4, "指定されたPDFファイルは存在しません。 none.pdf", "-pf", "none.pdf", "-z", "r.txt")]
        [InlineData(5, "テキスト抽出ページは1以上の整数を指定してください。 0", "-pf", "in.pdf", "-tef", "o.txt", "-tep", "0", "-z", "r.txt")]
        [InlineData(6, "指定されたテキスト抽出モードは使用できません。 bad", "-pf", "in.pdf", "-tef", "o.txt", "-tem", "bad", "-z", "r.txt")]
        [InlineData(8, "ページ分割ページは1以上の整数を指定してください。 x", "-pf", "in.pdf", "-pnp", "x", "-z", "r.txt")]
        [InlineData(11, "ページ分割テキストの正規表現でエラーが発生しました。 (", "-pf", "in.pdf", "-pntm", "(", "-z", "r.txt")]
        [InlineData(12, "指定された束ね位置は使用できません。 mid", "-pf", "in.pdf", "-bp", "mid", "-z", "r.txt")]
        [InlineData(0, null, "-pf", "in.pdf", "-z", "out/r.txt")]
        public void ErrorsSetExitCodeAndResultFile(int code, string message, params string[] args)
        {
            using (var w = new Workspace())
            {
                // in.pdf always exists, so only the none.pdf row exercises a missing input.
                w.WriteNumberedPdf("in.pdf", 1);
                Assert.Equal(code, w.Run(args).ExitCode);
                // On success the result file holds the single line "0". The last row also writes
                // into "out", which the test does not create.
                var expected = (message == null) ? new[] { "0" } : new[] { code.ToString(), message };
                Assert.Equal(expected, w.ReadLines(args.Last()));
            }
        }

        [Fact]
        public void UnknownSwitchAndMissingResultFileNameWriteNoResultFile()
        {
            using (var w = new Workspace())
            {
                // An unknown switch exits with 1 and reports the switch in the output.
                var unknown = w.Run("-x", "-z", "r.txt");
                Assert.Equal(1, unknown.ExitCode);
                Assert.Contains("対象外のスイッチが指定されています。 -x", unknown.Output);
                // A -z without a file name exits with 2.
                Assert.Equal(2, w.Run("-pf", "in.pdf", "-z").ExitCode);
                // Neither of the two runs above may create r.txt.
                Assert.False(File.Exists(w["r.txt"]));
            }
        }

        [Fact]
        public void AddRemoveAndOutputCustomProperties()
        {
            using (var w = new Workspace())
            {
                w.WriteNumberedPdf("in.pdf", 1);
                // -acp takes name and value pairs. The trailing "名前", which has no value, must not
                // be added.
                Assert.Equal(0, w.Run("-pf", "in.pdf", "-acp", "処理年月日", "2022/09/26", "担当者", "山田", "名前").ExitCode);
                var added = w.Properties("in.pdf");
                Assert.Equal("2022/09/26", added["処理年月日"]);
                Assert.Equal("山田", added["担当者"]);
                Assert.False(added.ContainsKey("名前"));

                // Removing a name that is absent ("無い") still exits with 0. -ocp writes the
                // remaining properties as "name<TAB>value" lines.
                Assert.Equal(0, w.Run("-pf", "in.pdf", "-rcp", "処理年月日", "無い", "-ocp", "props.txt").ExitCode);
                Assert.False(w.Properties("in.pdf").ContainsKey("処理年月日"));
                Assert.Equal(new[] { "担当者\t山田" }, w.ReadLines("props.txt"));
            }
        }

        [Fact]
        public void SavingRunStartsCleanupOfItsTemporaryFiles()
        {
            using (var w = new Workspace())
            {
                w.WriteNumberedPdf("in.pdf", 1);
                var temporaryFolder = Directory.CreateDirectory(w["tmp"]).FullName;
                // TMPDIR points the run's temporary folder into the workspace, so its files can be
                // observed.
                Assert.Equal(0, w.RunWith(new Dictionary<string, string> { { "TMPDIR", temporaryFolder } }, "-pf", "in.pdf", "-acp", "a", "b").ExitCode);
                // Three temporary files still exist right after the run exits, and then they must
                // disappear. The loop waits up to 100 × 100 ms = 10 s.
                Assert.Equal(3, Directory.GetFiles(temporaryFolder).Length);
                for (var i = 0; i < 100 && Directory.GetFiles(temporaryFolder).Any(); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Empty(Directory.GetFiles(temporaryFolder));
            }
        }

        [Fact]
        public void DebugWritesElapsedLinesToLogBesideProgram()
        {
            using (var w = new Workspace())
            {
                w.WriteNumberedPdf("in.pdf", 1);
                var log = Path.ChangeExtension(Workspace.Executable, ".log");
                // The old log is removed first, so the match can only come from this run.
                File.Delete(log);
                Assert.Equal(0, w.Run("-pf", "in.pdf", "-debug").ExitCode);
                // The expected line has the form "[elapsed] message" and lies in the file beside
                // Workspace.Executable.
                Assert.Matches(@"\[\d\d:\d\d:\d\d\.\d+\] PDFファイル読み込み \[in.pdf\]", File.ReadAllText(log));
            }
        }
    }
}
