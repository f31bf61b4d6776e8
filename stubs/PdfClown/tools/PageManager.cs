// PDF Clown 0.1.2.1 の代替(スタブ)。PDF Clown はどのパッケージレジストリーにも無いため、
// pdfCommandUtility が呼び出すメンバーだけを PDFsharp と PdfPig に委譲して実装する。

using org.pdfclown.documents;

namespace org.pdfclown.tools
{
    /// <summary>文書のページを操作する。ページの複製は PDFsharp で行う。</summary>
    public sealed class PageManager
    {
        Document mDocument;

        /// <summary><see cref="PageManager"/> オブジェクトを生成する。</summary>
        /// <param name="document">操作する文書。</param>
        public PageManager(Document document)
        {
            mDocument = document;
        }

        /// <summary>startIndex から endIndex の前までのページ(0から始まる位置)を複製した新しい文書を返す。</summary>
        /// <param name="startIndex">最初のページの位置。</param>
        /// <param name="endIndex">最後のページの次の位置。</param>
        public Document Extract(int startIndex, int endIndex)
        {
            var source = mDocument.File.ImportDocument;
            var document = new PdfSharp.Pdf.PdfDocument();
            for (var index = startIndex; index < endIndex; ++index)
            {
                document.Pages.Add(source.Pages[index]);
            }
            return new files.File(document).Document;
        }

        /// <summary>document の全ページを最後のページの後に追加する。</summary>
        /// <param name="document">追加する文書。</param>
        public void Add(Document document)
            => Add(mDocument.Pages.Count, document);

        /// <summary>document の全ページを index の位置のページの前に挿入する。</summary>
        /// <param name="index">挿入する位置。</param>
        /// <param name="document">挿入する文書。</param>
        public void Add(int index, Document document)
            => mDocument.PdfDocument.Pages.InsertRange(index, document.File.ImportDocument);
    }
}
