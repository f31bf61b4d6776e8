// PDF Clown 0.1.2.1 の代替(スタブ)。PDF Clown はどのパッケージレジストリーにも無いため、
// pdfCommandUtility が呼び出すメンバーだけを PDFsharp と PdfPig に委譲して実装する。

using System;
using System.IO;
using PdfSharp.Pdf.IO;

namespace org.pdfclown.files
{
    /// <summary>保存方式。</summary>
    public enum SerializationModeEnum
    {
        /// <summary>ファイル全体を書き出す。</summary>
        Standard,
    }

    /// <summary>PDFファイル。</summary>
    public sealed class File : IDisposable
    {
        // PDFsharp は PdfDocumentOpenMode.Import で開いた文書からしかページを複製できず、
        // 編集用の文書はページの複製元になれないので、読み込んだバイト列を保持して開き直す。
        byte[] mBytes;
        PdfSharp.Pdf.PdfDocument mImportDocument;
        UglyToad.PdfPig.PdfDocument mTextDocument;

        /// <summary>PDFファイルを読み込む。</summary>
        /// <param name="stream">読み込み元。</param>
        public File(bytes.Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.BaseStream.CopyTo(memory);
                mBytes = memory.ToArray();
            }
            Document = new documents.Document(this, PdfReader.Open(new MemoryStream(mBytes), PdfDocumentOpenMode.Modify));
        }

        /// <summary>新しく作成した文書のファイルを生成する。</summary>
        /// <param name="document">PDFsharp の文書。</param>
        internal File(PdfSharp.Pdf.PdfDocument document)
        {
            Document = new documents.Document(this, document);
        }

        /// <summary>文書。</summary>
        public documents.Document Document { get; }

        /// <summary>ページの複製元として開いた文書。</summary>
        internal PdfSharp.Pdf.PdfDocument ImportDocument
            => mImportDocument ?? (mImportDocument = PdfReader.Open(new MemoryStream(mBytes), PdfDocumentOpenMode.Import));

        /// <summary>テキスト抽出用に開いた文書。</summary>
        internal UglyToad.PdfPig.PdfDocument TextDocument
            => mTextDocument ?? (mTextDocument = UglyToad.PdfPig.PdfDocument.Open(mBytes));

        /// <summary>ファイルに保存する。PDFsharp の文書は一度しか保存できない。</summary>
        /// <param name="fileName">保存先のファイル名。</param>
        /// <param name="mode">保存方式。</param>
        public void Save(string fileName, SerializationModeEnum mode)
            => Document.PdfDocument.Save(fileName);

        /// <summary>文書を閉じる。</summary>
        public void Dispose()
        {
            Document.PdfDocument.Dispose();
            mImportDocument?.Dispose();
            mTextDocument?.Dispose();
        }
    }
}
