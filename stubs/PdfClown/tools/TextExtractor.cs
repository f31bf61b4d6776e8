// PDF Clown 0.1.2.1 の代替(スタブ)。PDF Clown はどのパッケージレジストリーにも無いため、
// pdfCommandUtility が呼び出すメンバーだけを PDFsharp と PdfPig に委譲して実装する。

using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using org.pdfclown.documents;
using org.pdfclown.documents.contents;
using Letter = UglyToad.PdfPig.Content.Letter;

namespace org.pdfclown.tools
{
    /// <summary>ページのテキストを抽出する。テキストと位置は PdfPig で読み取る。</summary>
    public sealed class TextExtractor
    {
        /// <summary>ページ全体を表す範囲。</summary>
        public static readonly RectangleF? DefaultArea = RectangleF.Empty;

        /// <summary>true で見た目の行単位(上の行から、行内は左から)、false で描画の順。</summary>
        public bool Sorted { get; set; }

        /// <summary>テキストを抽出し、<see cref="DefaultArea"/> にページの文字列の一覧を入れて返す。</summary>
        /// <param name="context">ページ。</param>
        public IDictionary<RectangleF?, IList<ITextString>> Extract(IContentContext context)
        {
            var page = (Page)context;
            var pdfPage = page.Document.File.TextDocument.GetPage(page.Index + 1);

            // 文字列は、1回の文字列描画の操作で描かれた文字の並び。
            var strings = new List<TextString>();
            foreach (var letter in pdfPage.Letters)
            {
                if (strings.Count == 0 || strings[strings.Count - 1].Sequence != letter.TextSequence)
                {
                    strings.Add(new TextString(letter.TextSequence, pdfPage.MediaBox.Bounds));
                }
                strings[strings.Count - 1].Letters.Add(letter);
            }

            var result = Sorted ? SortIntoLines(strings) : strings.ToList<ITextString>();
            return new Dictionary<RectangleF?, IList<ITextString>> { { DefaultArea, result } };
        }

        /// <summary>ベースラインの高さが文字の大きさの半分以内で揃う文字列を1行にまとめ、上の行から並べる。
        /// 行内は左から並べ、離れた文字列の間には空白を入れる。</summary>
        static IList<ITextString> SortIntoLines(IEnumerable<TextString> strings)
        {
            var lines = new List<List<TextString>>();
            foreach (var textString in strings.OrderByDescending(s => s.Baseline))
            {
                var line = lines.LastOrDefault();
                if (line == null || line[0].Baseline - textString.Baseline > line[0].Size / 2)
                {
                    lines.Add(line = new List<TextString>());
                }
                line.Add(textString);
            }

            var result = new List<ITextString>();
            foreach (var line in lines)
            {
                var sorted = line.OrderBy(s => s.Left).ToList();
                var merged = new TextString(sorted[0].Sequence, sorted[0].PageBounds);
                foreach (var textString in sorted)
                {
                    var gap = merged.Letters.Any() && (textString.Left - merged.Right > textString.Size / 4);
                    if (gap && !merged.Text.EndsWith(" ") && !textString.Text.StartsWith(" "))
                    {
                        merged.Separators.Add(merged.Letters.Count);
                    }
                    merged.Letters.AddRange(textString.Letters);
                }
                result.Add(merged);
            }
            return result;
        }

        /// <summary>文字列。</summary>
        sealed class TextString : ITextString
        {
            public TextString(int sequence, UglyToad.PdfPig.Core.PdfRectangle pageBounds)
            {
                Sequence = sequence;
                PageBounds = pageBounds;
            }

            public int Sequence { get; }

            public UglyToad.PdfPig.Core.PdfRectangle PageBounds { get; }

            public List<Letter> Letters { get; } = new List<Letter>();

            /// <summary>この位置の文字の前に空白を入れる。</summary>
            public List<int> Separators { get; } = new List<int>();

            public double Left => Letters.Min(l => l.StartBaseLine.X);

            public double Right => Letters.Max(l => l.EndBaseLine.X);

            public double Baseline => Letters[0].StartBaseLine.Y;

            public double Size => Letters.Max(l => l.PointSize);

            /// <summary>ベースラインから文字の大きさまでの矩形。単位はポイント、原点はページの左上で、Y は下向き。</summary>
            public RectangleF? Box
                => new RectangleF((float)(Left - PageBounds.Left), (float)(PageBounds.Top - (Baseline + Size)), (float)(Right - Left), (float)Size);

            public string Text
                => string.Concat(Letters.Select((l, i) => (Separators.Contains(i) ? " " : "") + l.Value));
        }
    }
}
