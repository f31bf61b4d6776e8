/*
 * Supports end-to-end tests that run the built command-line program inside a throwaway temporary
 * folder and inspect the files it leaves there. Workspace creates the folder, writes minimal
 * hand-built PDFs into it, starts the program with that folder as working directory, and reads
 * results back as Shift_JIS text, document info via PdfSharp or page text via PdfPig. Run pairs
 * the exit code with standard output, which is read in the background and only awaited when Output
 * is read. Disposing the workspace deletes the folder and everything written to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace pdfCommandUtility.Tests
{
    /// <summary>プログラムの実行結果。</summary>
    internal sealed class Run
    {
        /// <summary>
        /// Started before the process is waited on, so output is collected while the program runs.
        /// </summary>
        readonly Task<string> mOutput;

        public Run(int exitCode, Task<string> output)
        {
            ExitCode = exitCode;
            mOutput = output;
        }

        public int ExitCode { get; }

        /// <summary>
        /// Blocks until the output stream closes, which can be later than the program's exit.
        /// </summary>
        public string Output => mOutput.Result;
    }

    /// <summary>テスト毎の作業フォルダー。ビルドした pdfCommandUtility.exe をこのフォルダーで実行する。</summary>
    internal sealed class Workspace : IDisposable
    {
        public static readonly Encoding ShiftJis = Encoding.GetEncoding("Shift_JIS");

        public static string Executable => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pdfCommandUtility.exe");

        /// <summary>
        /// A new GUID per instance keeps parallel tests from sharing files.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "pdfCommandUtility.Tests", Guid.NewGuid().ToString("N"));

        public Workspace() => Directory.CreateDirectory(Folder);

        public string this[string name] => Path.Combine(Folder, name);

        /// <summary>README の起動コマンドと同じ環境変数で実行し、終了コードと標準出力を返す。</summary>
        public Run Run(params string[] args) => RunWith(null, args);

        public Run RunWith(IDictionary<string, string> environment, params string[] args)
        {
            // Each argument is wrapped in double quotes so values containing spaces, such as area
            // lists, arrive as one argument.
            var startInfo = new ProcessStartInfo(Executable, string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            startInfo.EnvironmentVariables["LANG"] = "C.UTF-8";
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Caller-supplied variables are applied last, so they can override LANG and
            // MONO_IOMAP.
            foreach (var pair in environment ?? new Dictionary<string, string>())
            {
                startInfo.EnvironmentVariables[pair.Key] = pair.Value;
            }
            // 一時ファイル削除用の別プロセスが標準出力を引き継ぐので、出力の終わりは待たずに終了を待つ。
            var process = Process.Start(startInfo);
            // Reading starts before WaitForExit so a full pipe buffer cannot stall the program.
            var output = process.StandardOutput.ReadToEndAsync();
            process.WaitForExit();
            return new Run(process.ExitCode, output);
        }

        /// <summary>Shift_JIS のファイルの行を返す。</summary>
        public string[] ReadLines(string name) => File.ReadAllLines(this[name], ShiftJis);

        /// <summary>文字列を置いたページからなるPDFを書き出す。
        /// 各ページの文字列は (x, y, テキスト)。単位はポイント、y はページ上端からのベースライン位置。
        /// フォントは幅 600/1000 em の空のグリフだけの Type3 で、全ての文字を /ToUnicode で1バイトの符号から対応付けるので、日本語も書ける。</summary>
        public void WritePdf(string name, params (double X, double Y, string Text)[][] pages)
        {
            // Character-to-code table: ASCII keeps its own value, and other characters get 0x80,
            // 0x81 and so on in order of first appearance; for the third test page "⼀⼈ 日本", ⼀→80,
            // ⼈→81, space→20, 日→82, 本→83.
            var codes = new Dictionary<char, int>();
            foreach (var c in pages.SelectMany(p => p).SelectMany(s => s.Text).Distinct())
            {
                // The number of non-ASCII characters must stay at or below 128 so every code fits
                // the one-byte range declared in the CMap.
                codes[c] = (c < 0x80) ? c : 0x80 + codes.Values.Count(v => 0x80 <= v);
            }
            // One bfchar line per character, for example 'L' becomes "<4C> <004C>", which is how
            // text extractors recover the real characters.
            var map = string.Join("\n", codes.Select(p => string.Format("<{0:X2}> <{1:X4}>", p.Value, (int)p.Key)));
            // Object numbers are fixed by position: 1 catalog, 2 page tree, 3 font, 4 ToUnicode
            // CMap, then per page i a page at 5+2i and its contents at 6+2i, and the glyph last;
            // with two pages that is 5, 7, 6, 8 and glyph 9.
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (5 + 2 * i) + " 0 R")) + "] /Count " + pages.Length + " >>",
                "<< /Type /Font /Subtype /Type3 /FontBBox [0 0 600 1000] /FontMatrix [0.001 0 0 0.001 0 0] /CharProcs << /g " + (5 + 2 * pages.Length) + " 0 R >>"
                    + " /Encoding << /Differences [0" + string.Concat(Enumerable.Repeat(" /g", 256)) + "] >> /FirstChar 0 /LastChar 255"
                    + " /Widths [" + string.Concat(Enumerable.Repeat("600 ", 256)) + "] /Resources << >> /ToUnicode 4 0 R >>",
                Stream("/CIDInit /ProcSet findresource begin 12 dict begin begincmap /CMapName /Adobe-Identity-UCS def /CMapType 2 def\n"
                    + "1 begincodespacerange <00> <FF> endcodespacerange\n" + codes.Count + " beginbfchar\n" + map + "\nendbfchar\n"
                    + "endcmap CMapName currentdict /CMap defineresource pop end end"),
            };
            foreach (var (page, index) in pages.Select((p, i) => (p, i)))
            {
                // The MediaBox is 595×842 points, the A4 size.
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (6 + 2 * index) + " 0 R >>");
                // PDF y runs upward from the bottom edge, so a baseline 100 points below the top
                // becomes 842−100=742; the text is written as hex codes from the table above.
                objects.Add(Stream(string.Join("\n", page.Select(s => string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "BT /F1 12 Tf {0} {1} Td <{2}> Tj ET", s.X, 842 - s.Y, string.Concat(s.Text.Select(c => codes[c].ToString("X2"))))))));
            }

            // The single glyph sets a 600-unit advance and draws nothing, so the text is invisible
            // but still extractable.
            objects.Add(Stream("600 0 d0"));

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            foreach (var (body, index) in objects.Select((o, i) => (o, i)))
            {
                // Character offsets equal byte offsets because the file is saved as ISO-8859-1,
                // one byte per character.
                offsets.Add(pdf.Length);
                pdf.AppendFormat("{0} 0 obj\n{1}\nendobj\n", index + 1, body);
            }
            var xref = pdf.Length;
            // Entry 0 is the mandatory free entry, so ten objects give "0 11".
            pdf.AppendFormat("xref\n0 {0}\n0000000000 65535 f \n", objects.Count + 1);
            offsets.ForEach(o => pdf.AppendFormat("{0:D10} 00000 n \n", o));
            pdf.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Count + 1, xref);
            File.WriteAllBytes(this[name], Encoding.GetEncoding("ISO-8859-1").GetBytes(pdf.ToString()));
        }

        /// <summary>
        /// Length counts characters, which equals bytes under the ISO-8859-1 save.
        /// </summary>
        static string Stream(string data) => "<< /Length " + data.Length + " >>\nstream\n" + data + "\nendstream";

        /// <summary>1ページに1行、「No.ページ番号」を置いた pageCount ページのPDFを書き出す。</summary>
        public void WriteNumberedPdf(string name, int pageCount)
            => WritePdf(name, Enumerable.Range(1, pageCount).Select(n => new[] { (72.0, 100.0, "No." + n) }).ToArray());

        /// <summary>PDFの文書情報を '/' を除いた名前とテキストで返す。</summary>
        public Dictionary<string, string> Properties(string name)
        {
            using (var document = PdfReader.Open(this[name], PdfDocumentOpenMode.Import))
            {
                // Keys such as "/Title" become "Title"; string values are unwrapped, and any other
                // value uses its ToString text.
                return document.Info.Elements.Keys.ToDictionary(k => k.Substring(1), k => (document.Info.Elements[k] as PdfString)?.Value ?? document.Info.Elements[k].ToString());
            }
        }

        /// <summary>PDFの各ページのテキストを返す。</summary>
        public string[] PageTexts(string name)
        {
            using (var document = UglyToad.PdfPig.PdfDocument.Open(this[name]))
            {
                return document.GetPages().Select(p => p.Text).ToArray();
            }
        }

        public void Dispose()
        {
            // Failures are ignored so cleanup cannot fail a test, for example while a helper
            // process still holds a file.
            try { Directory.Delete(Folder, true); } catch { }
        }
    }
}
