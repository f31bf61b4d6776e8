// PDF Clown 0.1.2.1 の代替(スタブ)。PDF Clown はどのパッケージレジストリーにも無いため、
// pdfCommandUtility が呼び出すメンバーだけを PDFsharp と PdfPig に委譲して実装する。

using System;
using System.Collections.Generic;
using System.Drawing;
using org.pdfclown.documents.contents;

namespace org.pdfclown.tools
{
    /// <summary>ページのテキストを抽出する。</summary>
    public sealed class TextExtractor
    {
        /// <summary>ページ全体を表す範囲。</summary>
        public static readonly RectangleF? DefaultArea = RectangleF.Empty;

        /// <summary>true で見た目の行単位、false で描画の順。</summary>
        public bool Sorted { get; set; }

        /// <summary>テキストを抽出する。</summary>
        public IDictionary<RectangleF?, IList<ITextString>> Extract(IContentContext context)
            => throw new NotImplementedException();
    }
}
