// PDF Clown 0.1.2.1 の代替(スタブ)。PDF Clown はどのパッケージレジストリーにも無いため、
// pdfCommandUtility が呼び出すメンバーだけを PDFsharp と PdfPig に委譲して実装する。

namespace org.pdfclown.bytes
{
    /// <summary>PDFファイルの読み込み元。</summary>
    public class Stream
    {
        /// <summary><see cref="Stream"/> オブジェクトを生成する。</summary>
        /// <param name="stream">PDFファイルのストリーム。</param>
        public Stream(System.IO.Stream stream)
        {
            BaseStream = stream;
        }

        /// <summary>PDFファイルのストリーム。</summary>
        internal System.IO.Stream BaseStream { get; }
    }
}
