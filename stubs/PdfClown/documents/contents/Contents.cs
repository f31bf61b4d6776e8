// PDF Clown 0.1.2.1 の代替(スタブ)。PDF Clown はどのパッケージレジストリーにも無いため、
// pdfCommandUtility が呼び出すメンバーだけを PDFsharp と PdfPig に委譲して実装する。

using System.Drawing;

namespace org.pdfclown.documents.contents
{
    /// <summary>内容(テキストなど)を持つもの。ページが該当する。</summary>
    public interface IContentContext
    {
    }

    /// <summary>ページに描かれた文字列。</summary>
    public interface ITextString
    {
        /// <summary>文字列の矩形。単位はポイント、原点はページの左上で、Y は下向き。X, Y は矩形の左上。</summary>
        RectangleF? Box { get; }

        /// <summary>文字列のテキスト。</summary>
        string Text { get; }
    }
}
