// PDF Clown 0.1.2.1 の代替(スタブ)。PDF Clown はどのパッケージレジストリーにも無いため、
// pdfCommandUtility が呼び出すメンバーだけを PDFsharp と PdfPig に委譲して実装する。

using System;
using org.pdfclown.documents;

namespace org.pdfclown.tools
{
    /// <summary>文書のページを操作する。</summary>
    public sealed class PageManager
    {
        Document mDocument;

        /// <summary><see cref="PageManager"/> オブジェクトを生成する。</summary>
        /// <param name="document">操作する文書。</param>
        public PageManager(Document document)
        {
            mDocument = document;
        }

        public Document Extract(int startIndex, int endIndex) => throw new NotImplementedException();

        public void Add(Document document) => throw new NotImplementedException();

        public void Add(int index, Document document) => throw new NotImplementedException();
    }
}
