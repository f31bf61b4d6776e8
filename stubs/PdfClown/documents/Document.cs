// PDF Clown 0.1.2.1 の代替(スタブ)。PDF Clown はどのパッケージレジストリーにも無いため、
// pdfCommandUtility が呼び出すメンバーだけを PDFsharp と PdfPig に委譲して実装する。

using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PdfSharp.Pdf;
using PdfName = org.pdfclown.objects.PdfName;

namespace org.pdfclown.documents
{
    /// <summary>PDF文書。</summary>
    public sealed class Document
    {
        internal Document(files.File file, PdfDocument document)
        {
            File = file;
            PdfDocument = document;
            Information = new Information(document.Info.Elements);
            Pages = new Pages(this);
        }

        /// <summary>文書のファイル。</summary>
        public files.File File { get; }

        /// <summary>文書情報(Info 辞書)。</summary>
        public Information Information { get; }

        /// <summary>ページの一覧。</summary>
        public Pages Pages { get; }

        /// <summary>PDFsharp の文書。</summary>
        internal PdfDocument PdfDocument { get; }
    }

    /// <summary>ページの一覧。</summary>
    public sealed class Pages : IEnumerable<Page>
    {
        Document mDocument;

        internal Pages(Document document)
        {
            mDocument = document;
        }

        /// <summary>ページ数。</summary>
        public int Count => mDocument.PdfDocument.PageCount;

        /// <summary>0から始まる index のページ。</summary>
        public Page this[int index] => new Page(mDocument, index);

        public IEnumerator<Page> GetEnumerator()
            => Enumerable.Range(0, Count).Select(index => this[index]).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>ページ。</summary>
    public sealed class Page : contents.IContentContext
    {
        internal Page(Document document, int index)
        {
            Document = document;
            Index = index;
        }

        /// <summary>ページの文書。</summary>
        internal Document Document { get; }

        /// <summary>0から始まるページの位置。</summary>
        internal int Index { get; }

        /// <summary>ページの大きさ。単位はポイント。</summary>
        public SizeF Size
        {
            get
            {
                var page = Document.PdfDocument.Pages[Index];
                return new SizeF((float)page.Width.Point, (float)page.Height.Point);
            }
        }
    }

    /// <summary>文書情報(Info 辞書)。</summary>
    public sealed class Information : IEnumerable<KeyValuePair<PdfName, object>>
    {
        PdfDictionary.DictionaryElements mElements;

        internal Information(PdfDictionary.DictionaryElements elements)
        {
            mElements = elements;
        }

        /// <summary>項目を設定する。文字列はPDFのテキスト文字列として、列挙で得た値はそのまま設定する。</summary>
        public object this[PdfName key]
        {
            set { mElements[key.Key] = (value as PdfItem) ?? new PdfString(value.ToString()); }
        }

        /// <summary>項目が存在するかを返す。</summary>
        public bool ContainsKey(PdfName key) => mElements.ContainsKey(key.Key);

        /// <summary>項目を削除する。</summary>
        public bool Remove(PdfName key) => mElements.Remove(key.Key);

        /// <summary>項目を列挙する。テキスト文字列の値は string、それ以外は PDFsharp の値(ToString() がテキスト)。</summary>
        public IEnumerator<KeyValuePair<PdfName, object>> GetEnumerator()
        {
            foreach (var key in mElements.Keys.ToArray())
            {
                var value = mElements[key];
                if (value is PdfSharp.Pdf.Advanced.PdfReference reference)
                {
                    value = reference.Value;
                }
                yield return new KeyValuePair<PdfName, object>(PdfName.FromKey(key), (value is PdfString text) ? text.Value : (object)value);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
