// PDF Clown 0.1.2.1 の代替(スタブ)。PDF Clown はどのパッケージレジストリーにも無いため、
// pdfCommandUtility が呼び出すメンバーだけを PDFsharp と PdfPig に委譲して実装する。

using System.Linq;
using System.Text;

namespace org.pdfclown.objects
{
    /// <summary>PDFの名前。名前のバイト列を1バイト1文字で保持する。</summary>
    public sealed class PdfName
    {
        string mName;

        /// <summary><see cref="PdfName"/> オブジェクトを生成する。</summary>
        /// <param name="name">'/' を除いた名前のバイト列(1バイト1文字)。</param>
        public PdfName(string name)
        {
            mName = name;
        }

        /// <summary>PDFsharp のキーから生成する。PDFsharp は名前のバイト列を UTF-8 として復号したキーを使う。</summary>
        internal static PdfName FromKey(string key)
            => new PdfName(new string(Encoding.UTF8.GetBytes(key.Substring(1)).Select(b => (char)b).ToArray()));

        /// <summary>PDFsharp のキー。PDFsharp はキーの文字を UTF-8 で書き出すので、バイト列を UTF-8 として復号して渡す。</summary>
        internal string Key => "/" + Encoding.UTF8.GetString(mName.Select(c => (byte)c).ToArray());

        /// <summary>'/' を除いた名前のバイト列(1バイト1文字)を返す。</summary>
        public override string ToString() => mName;
    }
}
