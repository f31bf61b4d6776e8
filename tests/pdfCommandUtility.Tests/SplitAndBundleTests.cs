/*
 * These end-to-end tests cover splitting a PDF into parts and bundling it into another PDF. They
 * check page order through the extracted texts, the output file names, and which custom property
 * edits reach each output. Most inputs come from WriteNumberedPdf, whose page texts the Numbers
 * helper rebuilds for comparison.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace pdfCommandUtility.Tests
{
    /// <summary>ページ分割と束ね。</summary>
    public class SplitAndBundleTests
    {
        /// <summary>
        /// Builds the expected page texts, for example (1, 3) gives "No.1", "No.2", "No.3".
        /// </summary>
        static string[] Numbers(int first, int last) => Enumerable.Range(first, last - first + 1).Select(n => "No." + n).ToArray();

        [Fact]
        public void SplitByPageNumbersCarriesPropertyEditsOfTheSameRun()
        {
            using (var w = new Workspace())
            {
                w.WriteNumberedPdf("in.pdf", 10);
                // The first run adds "古い" to in.pdf, so the second run's -rcp has something to
                // remove.
                w.Run("-pf", "in.pdf", "-acp", "古い", "値");
                Directory.CreateDirectory(w["out"]);
                // On 10 pages, "3 8 15" starts parts at pages 1, 3 and 8, and 15 adds no part.
                // Each part's name takes "_" plus its first page number, giving new_1, new_3 and
                // new_8.
                Assert.Equal(0, w.Run("-pf", "in.pdf", "-pnf", "out/new.pdf", "-pnp", "3", "8", "15", "-acp", "担当者", "山田", "-rcp", "古い").ExitCode);
                Assert.Equal(new[] { "new_1.pdf", "new_3.pdf", "new_8.pdf" }, Directory.GetFiles(w["out"]).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal(Numbers(1, 2), w.PageTexts("out/new_1.pdf"));
                Assert.Equal(Numbers(3, 7), w.PageTexts("out/new_3.pdf"));
                Assert.Equal(Numbers(8, 10), w.PageTexts("out/new_8.pdf"));
                // The property edits from the same run reach every part and are also saved into
                // in.pdf itself.
                foreach (var name in new[] { "out/new_1.pdf", "out/new_3.pdf", "out/new_8.pdf", "in.pdf" })
                {
                    Assert.Equal("山田", w.Properties(name)["担当者"]);
                    Assert.False(w.Properties(name).ContainsKey("古い"));
                }
            }
        }

        [Fact]
        public void SplitIntoOnePartIsTheWholeEditedDocument()
        {
            using (var w = new Workspace())
            {
                w.WriteNumberedPdf("in.pdf", 3);
                // Without -pnp the whole edited document becomes the single part new_1.pdf.
                Assert.Equal(0, w.Run("-pf", "in.pdf", "-pnf", "new.pdf", "-acp", "担当者", "山田").ExitCode);
                Assert.Equal(Numbers(1, 3), w.PageTexts("new_1.pdf"));
                Assert.Equal("山田", w.Properties("new_1.pdf")["担当者"]);
            }
        }

        [Fact]
        public void SplitByMatchedTextNamesPartsFromCaptures()
        {
            using (var w = new Workspace())
            {
                // There are five pages, and each tuple gives x, y and the text drawn.
                w.WritePdf("in.pdf",
                    new[] { (72.0, 100.0, "Cover") },
                    new[] { (72.0, 100.0, "ID:A1"), (300.0, 100.0, "ID:Z9") },
                    new[] { (72.0, 100.0, "text") },
                    new[] { (72.0, 100.0, "ID:A1") },
                    new[] { (72.0, 100.0, "ID:B2"), (72.0, 700.0, "ID:C3") });
                // A pre-existing B2.pdf forces the part that starts on page 5 to be named
                // B2_5.pdf.
                File.WriteAllText(w["B2.pdf"], "");
                // Parts begin at pages whose text matches the pattern, and $1 names them. The
                // expected names use A1 and B2, the strings at (72, 100), never Z9 or C3. Page 1
                // precedes any match and becomes in_1.pdf. The second A1 part collides with A1.pdf
                // and becomes A1_4.pdf.
                Assert.Equal(0, w.Run("-pf", "in.pdf", "-pntm", @"ID:(\w+)", "-pnf", "$1.pdf", "-tem", "text", "-tea", "0 0 100 100").ExitCode);
                Assert.Equal(new[] { "Cover" }, w.PageTexts("in_1.pdf"));
                Assert.Equal(new[] { "ID:A1ID:Z9", "text" }, w.PageTexts("A1.pdf"));
                Assert.Equal(new[] { "ID:A1" }, w.PageTexts("A1_4.pdf"));
                Assert.Equal(new[] { "ID:B2ID:C3" }, w.PageTexts("B2_5.pdf"));

                // "$$" gives a literal "$". This time page 1 is also named "$.pdf", and the part
                // starting on page 2 collides with it and becomes "$_2.pdf".
                Assert.Equal(0, w.Run("-pf", "in.pdf", "-pntm", "ID:", "-pnf", "$$.pdf").ExitCode);
                Assert.Equal(new[] { "Cover" }, w.PageTexts("$.pdf"));
                Assert.Equal(new[] { "ID:A1ID:Z9", "text" }, w.PageTexts("$_2.pdf"));
            }
        }

        [Fact]
        public void BundleIsCreatedAsACopyWhenMissing()
        {
            using (var w = new Workspace())
            {
                w.WriteNumberedPdf("in.pdf", 2);
                // A missing bundle file is created as a copy of the edited input, properties
                // included.
                Assert.Equal(0, w.Run("-pf", "in.pdf", "-bpf", "bundle.pdf", "-acp", "担当者", "山田").ExitCode);
                Assert.Equal(Numbers(1, 2), w.PageTexts("bundle.pdf"));
                Assert.Equal("山田", w.Properties("bundle.pdf")["担当者"]);
            }
        }

        [Fact]
        public void BundleAppendsAtTailOrHeadAndKeepsItsOwnProperties()
        {
            using (var w = new Workspace())
            {
                w.WriteNumberedPdf("in.pdf", 2);
                w.WritePdf("bundle.pdf", new[] { (72.0, 100.0, "Own") });
                // Gives the bundle a property of its own before any bundling.
                w.Run("-pf", "bundle.pdf", "-acp", "束ね", "元");
                Assert.Equal(0, w.Run("-pf", "in.pdf", "-bpf", "bundle.pdf", "-acp", "担当者", "山田").ExitCode);
                // By default the input pages are appended after the bundle's pages.
                Assert.Equal(new[] { "Own", "No.1", "No.2" }, w.PageTexts("bundle.pdf"));
                // "-bp head" inserts the input pages before the existing ones.
                Assert.Equal(0, w.Run("-pf", "in.pdf", "-bpf", "bundle.pdf", "-bp", "head").ExitCode);
                Assert.Equal(new[] { "No.1", "No.2", "Own", "No.1", "No.2" }, w.PageTexts("bundle.pdf"));
                Assert.Equal("元", w.Properties("bundle.pdf")["束ね"]);
                // The bundle keeps its own properties, and the input's -acp edit does not carry
                // over to an existing bundle.
                Assert.False(w.Properties("bundle.pdf").ContainsKey("担当者"));
            }
        }
    }
}
